// Stand-in for the game server: command line front of StandInServer.
using System;
using System.Collections.Generic;
using System.Threading;

namespace GameServer
{
    public static class Program
    {
        private const string Usage = "usage: GameServer --http-port N --tcp-port N [--host NAME] [--compression] [--procedures a,b,...]";

        public static int Main(string[] args)
        {
            string host = "127.0.0.1";
            int httpPort = 0, tcpPort = 0;
            bool compression = false;
            var procedures = new List<string>();

            for (int i = 0; i < args.Length; i++)
            {
                string value = i + 1 < args.Length ? args[i + 1] : null;
                switch (args[i])
                {
                    case "--host": host = value; i++; break;
                    case "--http-port": int.TryParse(value, out httpPort); i++; break;
                    case "--tcp-port": int.TryParse(value, out tcpPort); i++; break;
                    case "--compression": compression = true; break;
                    case "--procedures": procedures.AddRange((value ?? string.Empty).Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries)); i++; break;
                    default: Console.Error.WriteLine(Usage); return 1;
                }
            }

            if (httpPort <= 0 || tcpPort <= 0)
            {
                Console.Error.WriteLine(Usage);
                return 1;
            }

            using (var server = new StandInServer(host, httpPort, tcpPort, compression, procedures))
            {
                server.Start();
                Console.WriteLine("Game server stand-in: handshake http://{0}:{1}/handshake, game channel tcp {0}:{2}, compression {3}, procedures {4}. Ctrl+C stops it.",
                    host, httpPort, tcpPort, compression ? "on" : "off", procedures.Count > 0 ? string.Join(",", procedures) : "all");

                var stop = new ManualResetEvent(false);
                Console.CancelKeyPress += (s, e) => { e.Cancel = true; stop.Set(); };
                stop.WaitOne();
            }
            return 0;
        }
    }
}
