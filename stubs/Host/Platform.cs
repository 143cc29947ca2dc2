// Stand-in for the Android head project and Xamarin.Forms' Android platform, which cannot be
// built here: one main thread, the platform services Xamarin.Forms asks for, and the dependency
// services the head project registers.
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Net.Http;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace ZenneBex.Host
{
    /// <summary>
    /// The app's UI thread: a queue of work run one item at a time, with a SynchronizationContext
    /// that posts back to it, so awaits in the app return to this thread as on a phone.
    /// </summary>
    public class UiThread : SynchronizationContext
    {
        private readonly BlockingCollection<Action> queue = new BlockingCollection<Action>();
        private int threadId = -1;

        public bool IsCurrent => Thread.CurrentThread.ManagedThreadId == threadId;

        public override void Post(SendOrPostCallback d, object state)
        {
            queue.Add(() => d(state));
        }

        public override void Send(SendOrPostCallback d, object state)
        {
            if (IsCurrent)
            {
                d(state);
                return;
            }
            var done = new ManualResetEventSlim();
            queue.Add(() => { try { d(state); } finally { done.Set(); } });
            done.Wait();
        }

        public override SynchronizationContext CreateCopy()
        {
            return this;
        }

        public void Post(Action action)
        {
            queue.Add(action);
        }

        /// <summary>
        /// Makes the calling thread the main thread.
        /// </summary>
        public void Enter()
        {
            threadId = Thread.CurrentThread.ManagedThreadId;
            SetSynchronizationContext(this);
        }

        /// <summary>
        /// Runs queued work until none has come for quiet milliseconds, or until limit passes.
        /// </summary>
        public void RunUntilQuiet(int quiet, int limit)
        {
            var end = DateTime.UtcNow.AddMilliseconds(limit);
            while (DateTime.UtcNow < end && queue.TryTake(out Action action, quiet))
            {
                Run(action);
            }
        }

        /// <summary>
        /// Runs queued work for the given time.
        /// </summary>
        public void RunFor(int milliseconds)
        {
            var end = DateTime.UtcNow.AddMilliseconds(milliseconds);
            for (var left = milliseconds; left > 0; left = (int)(end - DateTime.UtcNow).TotalMilliseconds)
            {
                if (queue.TryTake(out Action action, left))
                {
                    Run(action);
                }
            }
        }

        /// <summary>
        /// Runs queued work until the task ends; the task's result or exception is returned.
        /// </summary>
        public T RunUntil<T>(Task<T> task, int limit = 30000)
        {
            var end = DateTime.UtcNow.AddMilliseconds(limit);
            while (!task.IsCompleted && DateTime.UtcNow < end)
            {
                if (queue.TryTake(out Action action, 10))
                {
                    Run(action);
                }
            }
            if (!task.IsCompleted)
            {
                throw new TimeoutException("the app did not finish in " + limit + " ms");
            }
            return task.GetAwaiter().GetResult();
        }

        private static void Run(Action action)
        {
            try
            {
                action();
            }
            catch (Exception ex)
            {
                // An exception thrown into the UI loop would end the app on a phone; here it is
                // shown and the loop goes on.
                Console.WriteLine("! " + ex.GetType().Name + ": " + ex.Message);
            }
        }
    }

    public class HostPlatformServices : IPlatformServices
    {
        private readonly UiThread main;

        public HostPlatformServices(UiThread main)
        {
            this.main = main;
        }

        public bool IsInvokeRequired => !main.IsCurrent;

        public string RuntimePlatform => Device.Android;

        public OSAppTheme RequestedTheme => OSAppTheme.Light;

        public void BeginInvokeOnMainThread(Action action)
        {
            main.Post(action);
        }

        public Ticker CreateTicker()
        {
            return new HostTicker(main);
        }

        public Assembly[] GetAssemblies()
        {
            return AppDomain.CurrentDomain.GetAssemblies();
        }

        public string GetHash(string input)
        {
            return GetMD5Hash(input);
        }

        public string GetMD5Hash(string input)
        {
            using (var md5 = MD5.Create())
            {
                return Convert.ToHexString(md5.ComputeHash(Encoding.UTF8.GetBytes(input))).ToLowerInvariant();
            }
        }

        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes)
        {
            switch (size)
            {
                case NamedSize.Micro: return 10;
                case NamedSize.Small: return 14;
                case NamedSize.Large: return 22;
                case NamedSize.Title: return 24;
                case NamedSize.Header: return 96;
                case NamedSize.Subtitle: return 16;
                case NamedSize.Caption: return 12;
                default: return 16;
            }
        }

        public Color GetNamedColor(string name)
        {
            return Color.Default;
        }

        public async Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken)
        {
            using (var client = new HttpClient())
            {
                return new MemoryStream(await client.GetByteArrayAsync(uri, cancellationToken));
            }
        }

        public IIsolatedStorageFile GetUserStoreForApplication()
        {
            throw new NotSupportedException("No isolated storage on this host.");
        }

        public void OpenUriAction(Uri uri)
        {
            Console.WriteLine("(opens " + uri + ")");
        }

        public void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            Timer timer = null;
            timer = new Timer(_ => main.Post(() =>
            {
                if (!callback())
                {
                    timer.Dispose();
                }
            }), null, interval, interval);
        }

        public void QuitApplication()
        {
            Environment.Exit(0);
        }

        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint)
        {
            return new SizeRequest(new Size(100, 40));
        }
    }

    /// <summary>
    /// Drives Xamarin.Forms animations at about 60 frames a second on the main thread.
    /// </summary>
    public class HostTicker : Ticker
    {
        private readonly UiThread main;
        private Timer timer;

        public HostTicker(UiThread main)
        {
            this.main = main;
        }

        protected override void EnableTimer()
        {
            timer = new Timer(_ => main.Post(() => SendSignals()), null, 16, 16);
        }

        protected override void DisableTimer()
        {
            timer?.Dispose();
            timer = null;
        }
    }

    /// <summary>
    /// A 10-inch tablet in landscape.
    /// </summary>
    public class HostDeviceInfo : DeviceInfo
    {
        public override Size PixelScreenSize => new Size(1920, 1200);

        public override Size ScaledScreenSize => new Size(1280, 800);

        public override double ScalingFactor => 1.5;
    }

    public class SystemResources : ISystemResourcesProvider
    {
        public IResourceDictionary GetSystemResources()
        {
            return new ResourceDictionary();
        }
    }
}
