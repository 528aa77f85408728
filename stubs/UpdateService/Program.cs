// Stand-in for the vendor's update web service: console host for UpdateServer.
// Usage: UpdateService.exe [prefix] [release file]
//   prefix defaults to http://127.0.0.1:8731/ (the address in SollaZa's App.config);
//   the release file defaults to updates.txt beside the program.
using System;
using System.IO;
using System.Threading;

namespace UpdateService
{
    public static class Program
    {
        public const string DefaultPrefix = "http://127.0.0.1:8731/";

        public static int Main(string[] args)
        {
            string prefix = args.Length > 0 ? args[0] : DefaultPrefix;
            string file = args.Length > 1 ? args[1] : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "updates.txt");
            var releases = ProductRelease.Load(file);
            using (var server = new UpdateServer(releases))
            {
                server.Start(prefix);
                Console.WriteLine("Serving QueryForProductUpdate for {0} product(s) from {1} at {2}; press Enter to stop.", releases.Count, file, prefix);
                if (Console.ReadLine() == null)
                {
                    // No console input (started in the background): serve until the process is ended.
                    Thread.Sleep(Timeout.Infinite);
                }
            }
            return 0;
        }
    }
}
