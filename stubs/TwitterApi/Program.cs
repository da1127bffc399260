// Stand-in for Twitter's REST API v1: starts the server on 127.0.0.1.
// Usage: TwitterApi.exe [port] [consumer key] [consumer secret]
using System;

namespace TwitterApi
{
    static class Program
    {
        static void Main(string[] args)
        {
            int port = args.Length > 0 ? int.Parse(args[0]) : 8731;
            var server = new Server(port, args.Length > 1 ? args[1] : "YOUR_CONSUMER_KEY", args.Length > 2 ? args[2] : "YOUR_CONSUMER_SECRET");
            server.Start();
            Console.WriteLine("Twitter API stand-in at " + server.root + " (Ctrl+C stops it)");
            System.Threading.Thread.Sleep(System.Threading.Timeout.Infinite);
        }
    }
}
