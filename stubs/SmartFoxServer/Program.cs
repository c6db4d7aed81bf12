// A plain stand-in for a SmartFoxServer 2X server (a game's server, not rebuilt): the command line, `-- [--port 9933]`.
using System;
using System.Threading;

namespace SmartFoxServer
{
    internal static class Program
    {
        private static void Main(string[] args)
        {
            int port = 9933;
            for (int i = 0; i + 1 < args.Length; i++)
            {
                if (args[i] == "--port")
                {
                    port = int.Parse(args[i + 1]);
                }
            }
            Server server = new Server(port);
            server.Start();
            Console.WriteLine("SmartFoxServer stand-in listening on 127.0.0.1:" + server.Port);
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
