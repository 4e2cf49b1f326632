/*
 * Sends RPC calls to a game server over TCP with AMF encoding, with no engine loop. Pump calls the
 * update-loop driver's Update every 10 ms until a condition holds or a time limit passes. Run
 * reads the host, port and calls from arguments and environment variables. It plugs a TcpChannel
 * into the RPCManager singleton and registers ExampleProvider, whose attributed methods receive
 * responses, notifications and errors. The calls are first issued before connecting, and the
 * RPCRequestQueue count is printed. After Connect succeeds it pumps until every call is answered,
 * optionally stays longer, then disconnects. Exit is 0 when the answer count equals the call
 * count, errors included.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Threading;
using allalor.common.patterns;
using com.garrarel.snowstorm.communication.application;
using com.garrarel.snowstorm.communication.channel.tcp;
using com.garrarel.snowstorm.communication.channel.tcp.config;
using com.garrarel.snowstorm.communication.codec;
using com.garrarel.snowstorm.communication.driver;
using com.garrarel.snowstorm.communication.driver.configuration;
using com.garrarel.snowstorm.communication.messaging.exceptions;
using com.garrarel.snowstorm.communication.session;
using com.garrarel.snowstorm.communication.task;
using com.garrarel.snowstorm.rpc;
using com.garrarel.snowstorm.rpc.attributes;
using com.garrarel.snowstorm.rpc.request;

namespace Example
{
    /// <summary>
    /// rpc: plays the game's part against the game server (stand-in): calls procedures through a
    /// provider and pumps the driver's Update() as the game loop would.
    /// </summary>
    public static class RpcCommand
    {
        private const string Usage = "usage: rpc [--host NAME] [--port HANDSHAKE_PORT] [--stay SECONDS] PROCEDURE[:VALUE,VALUE...]...  (procedures: echo, greet; host and port also from GAME_SERVER_HOST, GAME_SERVER_PORT)";

        public static int Run(string[] args)
        {
            string host = Environment.GetEnvironmentVariable("GAME_SERVER_HOST") ?? "127.0.0.1";
            string port = Environment.GetEnvironmentVariable("GAME_SERVER_PORT");
            var calls = new List<RequestInfo>();
            int stay = 0;

            for (int i = 0; i < args.Length; i++)
            {
                // A flag whose value is missing, or a --stay value that is not an integer, falls
                // through to the procedure branch. There it is not a known procedure, so usage is
                // printed.
                if (args[i] == "--host" && i + 1 < args.Length) host = args[++i];
                else if (args[i] == "--port" && i + 1 < args.Length) port = args[++i];
                else if (args[i] == "--stay" && i + 1 < args.Length && int.TryParse(args[i + 1], out stay)) i++;
                else
                {
                    // Splits at the first colon only. "echo:1,2.5,true,hi" gives echo with 1
                    // (int), 2.5 (double), true (bool) and "hi" (string).
                    string[] parts = args[i].Split(new[] { ':' }, 2);
                    if (!ExampleProvider.Procedures.Contains(parts[0])) { Console.WriteLine(Usage); return 1; }
                    object[] values = parts.Length > 1 ? parts[1].Split(',').Select(Parse).ToArray() : new object[0];
                    // Every call given on the command line is OfflineAllowed.
                    calls.Add(RequestInfo.OfflineAllowed(parts[0], values));
                }
            }

            int handshakePort;
            // A null or non-numeric port fails TryParse and prints usage.
            if (calls.Count == 0 || !int.TryParse(port, out handshakePort)) { Console.WriteLine(Usage); return 1; }

            var driver = new UpdateLoopCommunicationDriver(new UpdateLoopDriverConfiguration(TimeSpan.FromMilliseconds(20)));
            var configuration = new TcpChannelConfiguration.Builder { ConnectionPollRate = 10, WriteTimeout = 1000, HeartbeatDelay = 1000, HeartbeatTimeout = 3000 }.Build();
            var channel = new TcpChannel(driver, new Application("example", "1.0"), new AMFCodec(), configuration, false);
            channel.OnConnectionLost += (c, cause) => Console.WriteLine("OnConnectionLost: {0}", cause);
            var manager = Singleton<RPCManager>.Instance;
            manager.SetChannel(channel);
            var provider = new ExampleProvider();
            manager.Router.Register(provider);

            Console.WriteLine("Before connecting:");
            // An extra OnlineOnly copy of the first call is sent before connecting, alongside the
            // OfflineAllowed calls that follow.
            provider.Call(RequestInfo.OnlineOnly(calls[0].ProcedureName, calls[0].ServerParameters));
            foreach (var call in calls) provider.Call(call);
            Console.WriteLine("  {0} OfflineAllowed request(s) waiting in the RPCRequestQueue", manager.RPCRequestQueue.Count);
            // Reset so that only answers arriving from here on are compared with calls.Count.
            provider.Answers = 0;

            Exception failure = null;
            bool done = false;
            // A non-null exception in the callback counts as failure; done ends the wait either
            // way.
            channel.Connect(new SessionAuthenticator(host, handshakePort), e => { failure = e; done = true; });
            // Uses the default 10 s limit; if it runs out, done stays false and the connection is
            // reported as timed out.
            Pump(driver, () => done);
            if (!done || failure != null)
            {
                Console.WriteLine("Connect failed: {0}", failure != null ? failure.GetType().Name + ": " + failure.Message : "timed out");
                return 1;
            }

            Console.WriteLine("Connected: session {0}, game server {1}, compression {2}", driver.Session.AccessToken, channel.RemoteEndPoint, channel.GameMessagesCodec.UseCompression ? "on" : "off");
            // Waits, up to 10 s, until Answers equals the number of calls and Notifications equals
            // Responses.
            Pump(driver, () => provider.Answers == calls.Count && provider.Notifications == provider.Responses);
            if (stay > 0) Console.WriteLine("Staying {0} s", stay);
            // With stay 0 the limit is 0 ms, so the loop body never runs.
            Pump(driver, () => false, stay * 1000);
            channel.Disconnect();
            return provider.Answers == calls.Count ? 0 : 1;
        }

        /// <summary>
        /// Tries int, then double, both with invariant culture, then bool, which ignores case;
        /// anything else stays a string. "3" is int, "3.0" is double and "TRUE" is bool.
        /// </summary>
        private static object Parse(string text)
        {
            int i; double d; bool b;
            if (int.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out i)) return i;
            if (double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out d)) return d;
            if (bool.TryParse(text, out b)) return b;
            return text;
        }

        /// <summary>
        /// The condition is checked before every pass, and each pass is one driver Update followed
        /// by a 10 ms sleep.
        /// </summary>
        private static void Pump(CommunicationDriverBase driver, Func<bool> done, int limitMs = 10000)
        {
            var watch = Stopwatch.StartNew();
            while (!done() && watch.ElapsedMilliseconds < limitMs)
            {
                driver.Update();
                Thread.Sleep(10);
            }
        }

        private class ExampleProvider : BaseRPCProvider
        {
            public static readonly string[] Procedures = { "echo", "greet" };
            /// <summary>
            /// Set at construction, on the thread that runs Run and Pump, so Print can tell whether
            /// a callback came on that thread.
            /// </summary>
            private readonly int updateThread = Thread.CurrentThread.ManagedThreadId;

            /// <summary>
            /// Answers counts responses plus errors, one per finished call; Run compares it with
            /// the call count and compares Responses with Notifications.
            /// </summary>
            public int Answers, Responses, Notifications;

            public void Call(RequestInfo call)
            {
                Console.WriteLine("  RPC {0}({1}) {2}", call.ProcedureName, string.Join(", ", call.ServerParameters), call.QueueOfflineRequest ? "OfflineAllowed" : "OnlineOnly");
                RPC(call);
            }

            [Response("echo")] private void OnEcho(params object[] values) { Print("Response", "echo", values); Responses++; Answers++; }
            [Response("greet")] private void OnGreet(params object[] values) { Print("Response", "greet", values); Responses++; Answers++; }
            [Notification("echo")] private void OnEchoNotification(params object[] values) { Print("Notification", "echo", values); Notifications++; }
            [Notification("greet")] private void OnGreetNotification(params object[] values) { Print("Notification", "greet", values); Notifications++; }

            /// <summary>
            /// One handler for both procedures; an error counts as an answer, so Run's wait and
            /// exit code treat the call as finished.
            /// </summary>
            [ExceptionHandler("echo"), ExceptionHandler("greet")]
            private void OnError(RequestTask task, AppException exception)
            {
                Console.WriteLine("  [ExceptionHandler] {0} for {1}: {2}", exception.GetType().Name, task.Request, exception.message);
                Answers++;
            }

            private void Print(string kind, string procedure, object[] values)
            {
                string where = Thread.CurrentThread.ManagedThreadId == updateThread ? "on the Update() thread" : "on another thread";
                // Each value is printed with its runtime type name, which shows how the codec
                // decoded it.
                Console.WriteLine("  [{0} {1}] {2} {3}", kind, procedure, string.Join(", ", values.Select(v => v + " (" + v.GetType().Name + ")")), where);
            }
        }
    }
}
