// Stand-in for the Android head project: the start command. It starts App on a text screen and
// reads one command a line from standard input (see README).
using System;

namespace ZenneBex.Host
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            string server = Tablet.DefaultServer;
            for (int i = 0; i < args.Length - 1; i++)
            {
                if (args[i] == "--server")
                {
                    server = args[i + 1];
                }
                if (args[i] == "--network" && args[i + 1] == "off")
                {
                    Xamarin.Essentials.Connectivity.NetworkAccess = Xamarin.Essentials.NetworkAccess.None;
                }
            }
            var tablet = Tablet.Start(server);
            Console.WriteLine(tablet.Show());
            string line;
            while ((line = Console.ReadLine()) != null && line.Trim() != "quit")
            {
                Console.WriteLine("> " + line);
                Console.WriteLine(tablet.Do(line));
            }
        }
    }
}
