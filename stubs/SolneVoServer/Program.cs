// A plain stand-in for the SolneVo web server: a game's server, not rebuilt.
// Usage: dotnet run --project stubs/SolneVoServer -- [--port 8080] [--data path/to/data.json]
using System;
using System.Threading;

namespace SolneVoServer
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            int port = 8080;
            string data = null;
            for (int i = 0; i < args.Length; i++)
            {
                if (args[i] == "--port" && i + 1 < args.Length && int.TryParse(args[i + 1], out port))
                {
                    i++;
                }
                else if (args[i] == "--data" && i + 1 < args.Length)
                {
                    data = args[++i];
                }
                else
                {
                    Console.Error.WriteLine("usage: SolneVoServer [--port 8080] [--data path/to/data.json]");
                    return 2;
                }
            }
            using (Server server = new Server(port, data))
            {
                ManualResetEvent stop = new ManualResetEvent(false);
                Console.CancelKeyPress += (sender, e) =>
                {
                    e.Cancel = true;
                    stop.Set();
                };
                AppDomain.CurrentDomain.ProcessExit += (sender, e) => stop.Set();
                server.Start();
                Console.WriteLine("SolneVo server listening on " + server.Url);
                stop.WaitOne();
            }
            return 0;
        }
    }
}
