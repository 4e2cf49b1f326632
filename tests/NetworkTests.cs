/*
 * Tests the client networking stack against real local sockets and against a fake channel. Net
 * bundles a driver, a TCP channel and a server on free ports. The server is either a full
 * StandInServer or a TestServer that answers both handshakes and then hands each connection to a
 * callback supplied by the test. Responses and notifications are dispatched inside driver.Update,
 * so Pump calls Update in a loop until a condition holds or a time limit passes. FakeChannel
 * records outbound messages and injects inbound ones for the budget, error and dispatch tests, and
 * the parser tests feed the frame and handshake readers directly.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Web;
using com.garrarel.snowstorm.communication.application;
using com.garrarel.snowstorm.communication.channel;
using com.garrarel.snowstorm.communication.channel.config;
using com.garrarel.snowstorm.communication.channel.http.exception;
using com.garrarel.snowstorm.communication.channel.tcp;
using com.garrarel.snowstorm.communication.channel.tcp.config;
using com.garrarel.snowstorm.communication.channel.tcp.exception;
using com.garrarel.snowstorm.communication.channel.tcp.readers;
using com.garrarel.snowstorm.communication.codec;
using com.garrarel.snowstorm.communication.contenttype;
using com.garrarel.snowstorm.communication.driver;
using com.garrarel.snowstorm.communication.driver.configuration;
using com.garrarel.snowstorm.communication.driver.utils;
using com.garrarel.snowstorm.communication.frame;
using com.garrarel.snowstorm.communication.messaging.exceptions;
using com.garrarel.snowstorm.communication.processable;
using com.garrarel.snowstorm.communication.protocol;
using com.garrarel.snowstorm.communication.session;
using com.garrarel.snowstorm.communication.session.exception;
using com.garrarel.snowstorm.communication.task;
using com.garrarel.snowstorm.communication.utils;
using com.garrarel.snowstorm.rpc;
using com.garrarel.snowstorm.rpc.messaging;
using GameServer;
using Xunit;
using Task = com.garrarel.snowstorm.communication.task.RequestTask<com.garrarel.snowstorm.rpc.messaging.RemoteProcedureRequest, com.garrarel.snowstorm.rpc.messaging.RemoteProcedureResponse>;

namespace Client.Tests
{
    internal sealed class Net : IDisposable
    {
        /// <summary>
        /// Taken from TEST_SERVER_HOST when it is set, otherwise loopback. Every listener and
        /// endpoint in these tests uses it.
        /// </summary>
        public static readonly string Host = Environment.GetEnvironmentVariable("TEST_SERVER_HOST") ?? "127.0.0.1";
        public readonly int HttpPort = FreePort(), TcpPort = FreePort();
        public readonly IDisposable Server;
        /// <summary>
        /// Each Update may spend up to 1000 ms.
        /// </summary>
        public readonly UpdateLoopCommunicationDriver Driver = NewDriver(1000);
        public readonly TcpChannel Channel;

        /// <summary>
        /// Runs a full server with optional compression and named procedures, and opens a channel
        /// with heartbeat delay and timeout both set to 0.
        /// </summary>
        public Net(bool compression = false, params string[] procedures)
        {
            var server = new StandInServer(Host, HttpPort, TcpPort, compression, procedures);
            server.Start();
            Server = server;
            Channel = NewChannel(0, 0);
        }

        /// <summary>
        /// Uses a TestServer whose connections go to serve. The heartbeat tests pass their own
        /// delay and timeout.
        /// </summary>
        public Net(Action<TcpClient> serve, uint heartbeatDelay = 0, uint heartbeatTimeout = 0)
        {
            Server = new TestServer(HttpPort, TcpPort, serve);
            Channel = NewChannel(heartbeatDelay, heartbeatTimeout);
        }

        private TcpChannel NewChannel(uint heartbeatDelay, uint heartbeatTimeout) =>
            new TcpChannel(Driver, new Application("tests", "1"), new AMFCodec(), new TcpChannelConfiguration.Builder { ConnectionPollRate = 5, WriteTimeout = 2000, HeartbeatDelay = heartbeatDelay, HeartbeatTimeout = heartbeatTimeout }.Build(), false);

        public static UpdateLoopCommunicationDriver NewDriver(int budgetMs) => new UpdateLoopCommunicationDriver(new UpdateLoopDriverConfiguration(TimeSpan.FromMilliseconds(budgetMs)));

        /// <summary>
        /// Binding port 0 lets the operating system choose a free port, which is read back and
        /// released so the caller can bind it.
        /// </summary>
        public static int FreePort()
        {
            var listener = new TcpListener(IPEndPointUtils.GetEndPoint(Host, 0));
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        /// <summary>
        /// Returns the exception passed to the connect callback, which is null on success, and
        /// asserts that the callback arrived within Pump's limit.
        /// </summary>
        public Exception Connect(bool reuseExistingSession = true)
        {
            Exception result = null;
            bool done = false;
            Channel.Connect(new SessionAuthenticator(Host, HttpPort), e => { result = e; done = true; }, reuseExistingSession);
            Assert.True(Pump(Driver, () => done));
            return result;
        }

        /// <summary>
        /// Updates the driver every 2 ms until done is true or limitMs (10 s by default) has
        /// passed. It returns a last check of done, so a condition met on the final pass still
        /// counts.
        /// </summary>
        public static bool Pump(CommunicationDriverBase driver, Func<bool> done, int limitMs = 10000)
        {
            for (long end = Environment.TickCount64 + limitMs; !done() && Environment.TickCount64 < end; Thread.Sleep(2)) driver.Update();
            return done();
        }

        /// <summary>
        /// Disconnects the channel before stopping the server.
        /// </summary>
        public void Dispose() { Channel.Disconnect(); Server.Dispose(); }
    }

    /// <summary>
    /// Answers both handshakes (the HTTP one with answer, when given), then hands the connection to serve.
    /// </summary>
    internal sealed class TestServer : IDisposable
    {
        private readonly HttpListener http = new HttpListener();
        private readonly TcpListener tcp;
        /// <summary>
        /// Accepted clients are kept so that Dispose can close them. The list is locked because the
        /// accept thread adds to it while Dispose may be iterating over it.
        /// </summary>
        private readonly List<TcpClient> clients = new List<TcpClient>();

        public TestServer(int httpPort, int tcpPort, Action<TcpClient> serve, string answer = null)
        {
            tcp = new TcpListener(IPEndPointUtils.GetEndPoint(Net.Host, tcpPort));
            tcp.Start();
            http.Prefixes.Add(string.Format("http://{0}:{1}/", Net.Host, httpPort));
            http.Start();
            Run(() =>
            {
                while (true)
                {
                    var context = http.GetContext();
                    // Echoes the token the client posted, so a reused session keeps its token; a
                    // new random token is issued when none is sent.
                    string token = HttpUtility.ParseQueryString(new StreamReader(context.Request.InputStream).ReadToEnd())["token"] ?? Guid.NewGuid().ToString("N");
                    context.Response.ContentType = EContentType.TildeSeparatedString.HeaderRepresentation;
                    // The fields are the token, the host, the TCP port, a timestamp of 0 and a
                    // compression flag of false, in the order the parser tests check, joined by
                    // '~'. A given answer replaces the whole text.
                    context.Response.Close(Encoding.UTF8.GetBytes(answer ?? string.Join("~", token, Net.Host, tcpPort, 0, false)), false);
                }
            });
            Run(() =>
            {
                while (true)
                {
                    var client = tcp.AcceptTcpClient();
                    lock (clients) clients.Add(client);
                    Run(() =>
                    {
                        int b;
                        // Reads the client's handshake one byte at a time until a blank line ends
                        // it or the stream closes, then replies 200 OK.
                        for (string head = ""; !head.EndsWith("\r\n\r\n") && (b = client.GetStream().ReadByte()) >= 0; head += (char)b) { }
                        client.GetStream().Write(Encoding.ASCII.GetBytes("200 OK\r\n\r\n"));
                        // serve runs on this connection's own thread, so a blocking callback holds
                        // up only this client.
                        serve(client);
                    });
                }
            });
        }

        /// <summary>
        /// Background threads that swallow their exceptions, so closing the listeners in Dispose
        /// ends the blocking loops without failing the run.
        /// </summary>
        private static void Run(Action action) => new Thread(() => { try { action(); } catch (Exception) { } }) { IsBackground = true }.Start();

        public void Dispose()
        {
            http.Close();
            tcp.Stop();
            lock (clients) clients.ForEach(c => c.Close());
        }
    }

    /// <summary>
    /// A channel without a socket: connecting and disconnecting call back at once, and sends go to
    /// Sent.
    /// </summary>
    internal sealed class FakeChannel : AbstractChannel
    {
        public readonly List<ProcessableOutboundMessage> Sent = new List<ProcessableOutboundMessage>();
        public Func<Exception> Fail = () => null;
        /// <summary>
        /// Delay in milliseconds slows each send, so the budget test can run past the driver's time
        /// limit.
        /// </summary>
        public int Delay;

        public FakeChannel(CommunicationDriverBase driver) : base(driver, new Application("tests", "1"), new AMFCodec(), EProtocol.Tcp, new ChannelConfiguration.Builder().Build(), false) { }
        /// <summary>
        /// Raises an inbound application message with the given sequence id, as if it came from the
        /// server.
        /// </summary>
        public void Receive(int seq, object data) => RaiseMessageReceived(new ProcessedInboundMessage(this, seq, EMessageTypes.ApplicationMessage, data));
        protected override void ConnectImpl(Action<Exception> callback) => callback(null);
        protected override void DisconnectImpl(Action callback) => callback();

        protected override void SendMessageImpl(ProcessableOutboundMessage message)
        {
            Thread.Sleep(Delay);
            if (Fail() != null) throw Fail();
            Sent.Add(message);
        }
    }

    [Collection("network")]
    public class NetworkTests
    {
        /// <summary>
        /// Every request asks provider p for echo with the parameters 7 and "x", which the exchange
        /// test expects back as the result.
        /// </summary>
        private static Task Send(CommunicationDriverBase driver, AbstractChannel channel) =>
            driver.SendRequest<RemoteProcedureRequest, RemoteProcedureResponse>(new RemoteProcedureRequest { providerCName = "p", procedureName = "echo", parameters = new List<object> { 7, "x" } }, channel);

        [Fact]
        public void HandshakeGivesSessionEndPointCompressionAndTcpRefusesTokenNotIssued()
        {
            using (var f = new Net(true))
            {
                SessionAuthenticationResponse answer = null;
                var got = new ManualResetEventSlim();
                // Authenticates over HTTP directly, outside Connect, and waits up to 10 s for the
                // callback.
                new SessionAuthenticator(Net.Host, f.HttpPort).Authenticate(f.Channel, (status, e, r) => { answer = r; got.Set(); });
                Assert.True(got.Wait(10000));
                Assert.Equal(f.TcpPort, answer.GameServerAddress.Port);
                Assert.True(answer.UseCompression);
                // The server time must be within 5 s of the local UTC time.
                Assert.InRange((answer.ServerTime.CurrentTime - DateTime.UtcNow).TotalSeconds, -5, 5);
                // A session token the server never issued makes the TCP handshake fail with 401.
                f.Driver.Session = new Session("forged");
                Assert.Equal(401, Assert.IsType<TCPHandshakeException>(f.Connect()).ErrorCode);

                // A malformed answer reaches the handler as its exception.
                int port = Net.FreePort();
                Exception error = null;
                got.Reset();
                // The answer t~h has only two fields, so parsing it fails with a format exception.
                using (new TestServer(port, Net.FreePort(), c => { }, "t~h"))
                {
                    new SessionAuthenticator(Net.Host, port).Authenticate(f.Channel, (status, e, r) => { error = e; got.Set(); });
                    Assert.True(got.Wait(10000));
                }
                Assert.IsType<InvalidAuthenticationResponseFormatException>(error);
            }
        }

        [Fact]
        public void TcpChannelExchangesFrames()
        {
            using (var f = new Net())
            {
                Assert.Null(f.Connect());
                RemoteProcedureResponse response = null;
                Send(f.Driver, f.Channel).AddResponseHandler(r => response = r);
                Assert.True(Net.Pump(f.Driver, () => response != null));
                Assert.Equal(new object[] { 7, "x" }, response.result.value);
            }
        }

        [Fact]
        public void DisconnectBeforeAnyConnectAndAfterAFailedOne()
        {
            using (var f = new Net(c => { }))
            {
                // Disconnect must work on a client that never connected, and again after a connect
                // to a free port where nothing listens has failed.
                var client = new SnowstormTcpClient(f.Channel);
                client.Disconnect();
                Exception failure = null;
                client.Connect(IPEndPointUtils.GetEndPoint(Net.Host, Net.FreePort()), e => failure = e);
                Assert.True(Net.Pump(f.Driver, () => failure != null));
                client.Disconnect();
            }
        }

        [Fact]
        public void HeartbeatTimeoutWhenTheServerStopsAnswering()
        {
            // The server reads and discards everything and never writes, so heartbeats (delay 100,
            // timeout 500) go unanswered and the channel is lost with HeartbeatTimeout.
            using (var f = new Net(c => c.GetStream().CopyTo(Stream.Null), 100, 500))
            {
                EConnectionLossCause? lost = null;
                f.Channel.OnConnectionLost += (c, cause) => lost = cause;
                Assert.Null(f.Connect());
                Assert.True(Net.Pump(f.Driver, () => lost == EConnectionLossCause.HeartbeatTimeout && !f.Channel.Connected));
            }
        }

        [Fact]
        public void FramesFromTheServerKeepTheChannelAlivePastTheTimeout()
        {
            // The server echoes every frame, so each heartbeat comes back.
            using (var f = new Net(c => c.GetStream().CopyTo(c.GetStream()), 100, 1000))
            {
                bool lost = false;
                f.Channel.OnConnectionLost += (c, cause) => lost = true;
                Assert.Null(f.Connect());
                // Pump must reach its 3000 limit with no loss, three times the heartbeat timeout.
                Assert.False(Net.Pump(f.Driver, () => lost, 3000));
                Assert.True(f.Channel.Connected);
            }
        }

        [Fact]
        public void LossClosesTheSocketAndALaterConnectWorks()
        {
            // The server closes its side, then waits for the client to close its own.
            var closed = new SemaphoreSlim(0);
            // Shutting down the send side gives the client end-of-stream. Receive returning 0
            // means the client has closed its side too, which releases the semaphore.
            using (var f = new Net(c => { c.Client.Shutdown(SocketShutdown.Send); c.ReceiveTimeout = 10000; if (c.Client.Receive(new byte[1]) == 0) closed.Release(); }))
            {
                EConnectionLossCause? lost = null;
                f.Channel.OnConnectionLost += (c, cause) => lost = cause;
                Assert.Null(f.Connect());
                Assert.True(closed.Wait(10000));
                // The loss is reported as IOError, and the next Connect on the same channel
                // succeeds.
                Assert.True(Net.Pump(f.Driver, () => lost == EConnectionLossCause.IOError));
                Assert.Null(f.Connect());
            }
        }

        [Fact]
        public void ConnectWithoutReusingTheSessionAsksForANewOne()
        {
            using (var f = new Net(c => c.GetStream().CopyTo(Stream.Null)))
            {
                Assert.Null(f.Connect());
                var first = f.Driver.Session;
                f.Channel.Disconnect();
                Assert.Null(f.Connect());
                // Reconnecting with reuse keeps the session, while passing false gets a new one
                // from the HTTP handshake.
                Assert.Equal(first, f.Driver.Session);
                f.Channel.Disconnect();
                Assert.Null(f.Connect(false));
                Assert.NotEqual(first, f.Driver.Session);
            }
        }

        [Fact]
        public void DriverDispatchesResponseAndNotificationOnlyDuringUpdate()
        {
            using (var f = new Net())
            {
                Assert.Null(f.Connect());
                var got = new List<object>();
                f.Driver.AddNotificationListener<RemoteProcedureNotification>(n => got.Add(n));
                Send(f.Driver, f.Channel).AddResponseHandler(got.Add);
                // One Update sends the request. The answer arrives during the sleep, but no
                // handler runs until the later Updates inside Pump.
                f.Driver.Update();
                Thread.Sleep(300);
                Assert.Empty(got);
                Assert.True(Net.Pump(f.Driver, () => got.Count == 2));
                Assert.IsType<RemoteProcedureResponse>(got[0]);
                // The response is handled before the notification.
                Assert.IsType<RemoteProcedureNotification>(got[1]);
            }
        }

        [Fact]
        public void DriverStopsAtItsTimeBudget()
        {
            // A 20 ms budget against 60 ms per send: one Update sends one request and then stops.
            var driver = Net.NewDriver(20);
            var channel = new FakeChannel(driver) { Delay = 60 };
            var first = Send(driver, channel);
            Send(driver, channel);
            bool answered = false;
            first.AddResponseHandler(r => answered = true);

            driver.Update();
            Assert.Single(channel.Sent);
            // The response is queued, but the next Update spends its budget sending the second
            // request, so the handler runs only on the third Update.
            channel.Receive(first.SequenceId, new RemoteProcedureResponse());
            driver.Update();
            Assert.Equal(2, channel.Sent.Count);
            Assert.False(answered);
            driver.Update();
            Assert.True(answered);
        }

        [Fact]
        public void DriverKeepsCallsOnIgnoredExceptionTypesOnly()
        {
            var driver = Net.NewDriver(1000);
            // IOException is ignored, so the calls stay queued after the first Update.
            // FileNotFoundException derives from IOException yet escapes Update, so the match is
            // on the exact type; the calls are then dropped, and the last Update sends nothing.
            driver.IgnoreExceptionType<IOException>();
            var channel = new FakeChannel(driver) { Fail = () => new IOException() };
            Send(driver, channel);
            Send(driver, channel);

            driver.Update();
            channel.Fail = () => new FileNotFoundException();
            Assert.Throws<FileNotFoundException>(() => driver.Update());
            channel.Fail = () => null;
            driver.Update();
            Assert.Empty(channel.Sent);
        }

        /// <summary>
        /// Collects every exception passed to the global listener, in order.
        /// </summary>
        private class Listener : List<AppException>, IGlobalExceptionListener
        {
            public void OnUserException(UserException e, RequestTask task) => Add(e);
            public void OnClientException(ClientException e, RequestTask task) => Add(e);
            public void OnServerException(ServerException e, RequestTask task) => Add(e);
        }

        [Fact]
        public void InboundMessageHandlerDispatchesEachKind()
        {
            RpcAssembly.Initialize();
            var driver = Net.NewDriver(1000);
            var listener = new Listener();
            driver.AddGlobalExceptionListener(listener);
            var channel = new FakeChannel(driver);
            var got = new List<object>();
            // A listener that removes itself and adds another while handling; the one after it still hears.
            Action<RemoteProcedureNotification> once = null;
            // Removes itself and adds a new listener while the driver is notifying.
            once = n => { driver.RemoveNotificationListener(once); driver.AddNotificationListener<RemoteProcedureNotification>(m => { }); };
            driver.AddNotificationListener(once);
            driver.AddNotificationListener<RemoteProcedureNotification>(n => got.Add(n));
            Action<int, object> deliver = (seq, data) => { channel.Receive(seq, data); driver.Update(); };

            // One task per message. The response handler records r.exception when it is set,
            // otherwise the response itself.
            var sent = new object[] { new RemoteProcedureResponse(), new UserException(), new ServerException(), new ClientException() };
            foreach (var message in sent)
            {
                var task = new Task(new RemoteProcedureRequest(), SequenceId.GetNextId(), null, channel);
                // Putting the task in the cache lets the inbound sequence id find it.
                RequestTaskCache.Put(task);
                task.AddResponseHandler(r => got.Add(r.exception ?? (object)r));
                task.AddServerExceptionHandler(got.Add);
                task.AddClientExceptionHandler(got.Add);
                deliver(task.SequenceId, message);
            }
            var notification = new RemoteProcedureNotification();
            deliver(SequenceId.NO_RESPONSE_ID, notification);
            // The raw notification, the exception on id -5 and the string on id 0 add nothing to
            // got or to the listener.
            deliver(SequenceId.NO_RESPONSE_ID, new com.garrarel.snowstorm.communication.messaging.raw.RawNotification(new byte[0]));
            deliver(-5, new ServerException());
            deliver(0, "unknown");

            // Each of the four messages reaches its task once, and the notification reaches the
            // recording listener once. The three exceptions also reach the global listener, in the
            // order they were sent.
            Assert.Equal(sent.Append(notification), got);
            Assert.Equal(sent.Skip(1), listener);
        }

        [Theory]
        [InlineData(1)]
        [InlineData(100)]
        public void FramesSplitAcrossReadsOrSeveralInOneRead(int chunk)
        {
            // An empty frame (length 4) carries nothing, and the frames after it still come.
            byte[] bytes = { 0, 0, 0, 7, 1, 2, 3, 0, 0, 0, 4, 0, 0, 0, 6, 4, 5, 0, 0, 0, 5, 9 };
            var reader = new TCPMessageReader();
            // With chunk 1 each read is a single byte; with chunk 100 every byte comes in one
            // read. Together they cover frames split across reads and several frames in one read.
            for (int i = 0; i < bytes.Length; i += chunk)
                reader.ReadFromStream(new MemoryStream(bytes, i, Math.Min(chunk, bytes.Length - i)));
            Assert.Equal(new[] { new byte[] { 1, 2, 3 }, new byte[] { 4, 5 }, new byte[] { 9 } }, reader.ParsedMessages);
        }

        [Theory]
        [InlineData("200 OK\r\nA: b\r\n\r\nNEXT", 1, 200)]
        [InlineData("200 OK\r\nA: b\r\n\r\nNEXT", 99, 200)]
        [InlineData("401 Unauthorized\r\n\r\n", 3, 401)]
        [InlineData("200 OK\n", 9, 0)]
        [InlineData("200 OK\r\r", 9, 0)]
        [InlineData("200 OK\rX", 9, 0)]
        [InlineData("20\r\n\r\n", 9, 0)]
        public void HandshakeReplyAcrossReadsAndBadReplies(string reply, int chunk, int status)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(reply);
            var reader = new TCPHandshakeReader();
            long consumed = -1;
            var e = Record.Exception(() =>
            {
                // Stops at the first chunk on which the reader reports completion. consumed is the
                // absolute offset of the first byte the reader did not take.
                for (int i = 0; i < bytes.Length && consumed < 0; i += chunk)
                {
                    var stream = new MemoryStream(bytes, i, Math.Min(chunk, bytes.Length - i));
                    if (reader.ReadFromStream(stream)) consumed = i + stream.Position;
                }
            });
            // On 200 the reader stops after the blank line and leaves the 4 bytes of NEXT unread.
            if (status == 200) Assert.Equal(bytes.Length - 4, consumed);
            else Assert.Equal((status > 0 ? "TCPHandshakeException" : "TCPHandshakeReaderException", status), (e.GetType().Name, ((TCPHandshakeException)e).ErrorCode));
        }

        [Theory]
        [InlineData("", typeof(ArgumentNullException))]
        [InlineData("t~h", typeof(InvalidAuthenticationResponseFormatException))]
        [InlineData("503 Service Unavailable\r", typeof(HttpHandshakeException))]
        [InlineData("~HOST~1~2~true", "SessionAccessToken")]
        [InlineData("t~~1~2~true", "GameServerHostName")]
        [InlineData("t~HOST~~2~true", "GameServerConnectionPort")]
        [InlineData("t~HOST~1~~true", "GameServerTimeStamp")]
        [InlineData("t~HOST~x~y~true", "GameServerTimeStamp")]
        [InlineData("t~HOST~x~2~true", "GameServerConnectionPort")]
        [InlineData("t~HOST~1~2~", "UseCompression")]
        public void HandshakeAnswerParserErrors(string text, object expected)
        {
            // A Type means that exception type is expected, while a string means a data exception
            // naming that field key. HOST is replaced by the real host so that only the broken
            // field causes the error.
            var e = Assert.Throws(expected as Type ?? typeof(InvalidAuthenticationResponseDataException), () => { new SessionAuthenticationResponse.Builder().Build(text.Replace("HOST", Net.Host)); });
            if (expected is string) Assert.Equal(expected, ((InvalidAuthenticationResponseDataException)e).Key);
            // For an HTTP handshake failure, the 503 status line becomes the error code.
            if (e is HttpHandshakeException) Assert.Equal(503, ((HttpHandshakeException)e).ErrorCode);
        }
    }
}
