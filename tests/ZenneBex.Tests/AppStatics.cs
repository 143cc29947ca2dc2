using System.Runtime.CompilerServices;
using System.Threading;
using Xunit;

// The app keeps its state in statics (Application.Current, App.cGame, the popup stack): one test
// at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ZenneBex.Tests
{
    internal static class AppStatics
    {
        /// <summary>
        /// App's static DataSenderPool starts a BackgroundWorker that never completes; started
        /// under xunit's per-test context, that test would wait for it forever.
        /// </summary>
        [ModuleInitializer]
        internal static void Start()
        {
            var context = SynchronizationContext.Current;
            SynchronizationContext.SetSynchronizationContext(null);
            RuntimeHelpers.RunClassConstructor(typeof(App).TypeHandle);
            // A test step the host cannot carry out fails its test.
            Host.Tablet.Strict = true;
            SynchronizationContext.SetSynchronizationContext(context);
        }
    }
}
