// Stand-in for the game server: the HTTP session handshake and the TCP game channel, answering
// remote procedure requests with the project's own frame reader, decoder, encoder and codec.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Web;
using allalor.common.log;
using allalor.common.typeregistry;
using com.garrarel.snowstorm.communication.channel.tcp.readers;
using com.garrarel.snowstorm.communication.codec;
using com.garrarel.snowstorm.communication.contenttype;
using com.garrarel.snowstorm.communication.frame;
using com.garrarel.snowstorm.communication.frame.decoder.tcp;
using com.garrarel.snowstorm.communication.frame.encoder.tcp;
using com.garrarel.snowstorm.communication.messaging.amf;
using com.garrarel.snowstorm.communication.messaging.driver;
using com.garrarel.snowstorm.communication.messaging.exceptions;
using com.garrarel.snowstorm.communication.processable;
using com.garrarel.snowstorm.communication.session;
using com.garrarel.snowstorm.communication.utils;
using com.garrarel.snowstorm.rpc;
using com.garrarel.snowstorm.rpc.messaging;
using Snowstorm.Serialization.Amf;

namespace GameServer
{
    public sealed class StandInServer : IDisposable
    {
        private readonly string host;
        private readonly int httpPort;
        private readonly int tcpPort;
        private readonly bool compression;
        private readonly HashSet<string> procedures;
        private readonly HashSet<string> issuedTokens = new HashSet<string>();
        private readonly List<TcpClient> clients = new List<TcpClient>();
        private HttpListener httpListener;
        private TcpListener tcpListener;

        /// <param name="procedures">Procedures answered; empty answers every one.</param>
        public StandInServer(string host, int httpPort, int tcpPort, bool compression, ICollection<string> procedures)
        {
            this.host = host;
            this.httpPort = httpPort;
            this.tcpPort = tcpPort;
            this.compression = compression;
            this.procedures = procedures.Count > 0 ? new HashSet<string>(procedures) : null;
        }

        public void Start()
        {
            RpcAssembly.Initialize();

            tcpListener = new TcpListener(IPEndPointUtils.GetEndPoint(host, tcpPort));
            tcpListener.Start();
            httpListener = new HttpListener();
            httpListener.Prefixes.Add(string.Format("http://{0}:{1}/", host, httpPort));
            httpListener.Start();

            StartThread(ServeHttp);
            StartThread(AcceptTcp);
        }

        public void Dispose()
        {
            if (httpListener != null) httpListener.Close();
            if (tcpListener != null) tcpListener.Stop();
            lock (clients)
            {
                foreach (var client in clients) client.Close();
                clients.Clear();
            }
        }

        private static void StartThread(ThreadStart start)
        {
            new Thread(start) { IsBackground = true }.Start();
        }

        private void ServeHttp()
        {
            while (true)
            {
                HttpListenerContext context;
                try
                {
                    context = httpListener.GetContext();
                }
                catch (Exception)
                {
                    return; // closed
                }

                try
                {
                    Handshake(context);
                }
                catch (Exception e)
                {
                    Log.Warning("Handshake failed: {0}", e.Message);
                }
            }
        }

        private void Handshake(HttpListenerContext context)
        {
            using (var response = context.Response)
            {
                string body = new StreamReader(context.Request.InputStream).ReadToEnd();
                string token = HttpUtility.ParseQueryString(body)["token"];
                if (string.IsNullOrEmpty(token))
                {
                    token = Guid.NewGuid().ToString("N");
                    lock (issuedTokens) issuedTokens.Add(token);
                }

                string answer = string.Join(SessionAuthenticationResponse.DataSeparator.ToString(), token, host, tcpPort,
                    DateTimeOffset.UtcNow.ToUnixTimeMilliseconds(), compression ? "true" : "false");
                byte[] bytes = Encoding.UTF8.GetBytes(answer);
                response.ContentType = EContentType.TildeSeparatedString.HeaderRepresentation;
                response.ContentLength64 = bytes.Length;
                response.OutputStream.Write(bytes, 0, bytes.Length);
                Log.Debug("Handshake answered '{0}'.", answer);
            }
        }

        private void AcceptTcp()
        {
            while (true)
            {
                TcpClient client;
                try
                {
                    client = tcpListener.AcceptTcpClient();
                }
                catch (Exception)
                {
                    return; // stopped
                }

                lock (clients) clients.Add(client);
                StartThread(() =>
                {
                    try
                    {
                        Serve(client);
                    }
                    catch (Exception e)
                    {
                        Log.Debug("Connection ended: {0}", e.Message);
                    }
                    finally
                    {
                        lock (clients) clients.Remove(client);
                        client.Close();
                    }
                });
            }
        }

        private void Serve(TcpClient client)
        {
            NetworkStream stream = client.GetStream();
            var buffer = new byte[4096];
            var received = new MemoryStream();
            int headerEnd;

            // Handshake lines up to the empty line.
            while ((headerEnd = IndexOfEmptyLine(received)) < 0)
            {
                int read = stream.Read(buffer, 0, buffer.Length);
                if (read <= 0) return;
                received.Write(buffer, 0, read);
            }

            string token = null;
            foreach (string line in Encoding.UTF8.GetString(received.GetBuffer(), 0, headerEnd).Split(new[] { "\r\n" }, StringSplitOptions.None))
            {
                if (line.StartsWith("Token:", StringComparison.OrdinalIgnoreCase)) token = line.Substring(6).Trim();
            }

            bool issued;
            lock (issuedTokens) issued = token != null && issuedTokens.Contains(token);
            byte[] status = Encoding.UTF8.GetBytes(issued ? "200 OK\r\n\r\n" : "401 Unauthorized\r\n\r\n");
            stream.Write(status, 0, status.Length);
            Log.Debug("TCP handshake for token '{0}': {1}.", token, issued ? "accepted" : "refused");
            if (!issued) return;

            var connection = new Connection(this, stream);
            connection.Receive(received.GetBuffer(), headerEnd + 4, (int)received.Length - headerEnd - 4);

            int count;
            while ((count = stream.Read(buffer, 0, buffer.Length)) > 0)
            {
                connection.Receive(buffer, 0, count);
            }
        }

        private static int IndexOfEmptyLine(MemoryStream stream)
        {
            byte[] bytes = stream.GetBuffer();
            for (int i = 0; i + 3 < stream.Length; i++)
            {
                if (bytes[i] == '\r' && bytes[i + 1] == '\n' && bytes[i + 2] == '\r' && bytes[i + 3] == '\n') return i;
            }
            return -1;
        }

        private sealed class Connection
        {
            private readonly StandInServer server;
            private readonly NetworkStream stream;
            private readonly TCPMessageReader reader = new TCPMessageReader();
            private readonly TcpFrameDecoder decoder = new TcpFrameDecoder();
            private readonly TcpFrameEncoder encoder = new TcpFrameEncoder();
            private readonly ServerCodec codec = new ServerCodec();
            private readonly ServerCodec driverCodec = new ServerCodec();

            public Connection(StandInServer server, NetworkStream stream)
            {
                this.server = server;
                this.stream = stream;
                codec.UseCompression = server.compression;
            }

            public void Receive(byte[] bytes, int offset, int count)
            {
                reader.ReadFromStream(new MemoryStream(bytes, offset, count));
                while (reader.ParsedMessages.Count > 0)
                {
                    Answer(decoder.Decode(reader.ParsedMessages.Dequeue()));
                }
            }

            private void Answer(TcpFrameDecoder.Frame frame)
            {
                if (frame.MessageType == EMessageTypes.DriverMessage)
                {
                    var message = driverCodec.Deserialize(frame.MessageContent, null) as DriverMessage;
                    if (message != null && message.Type == DriverMessageTypes.Heartbeat) Send(frame.SequenceId, message, message, EMessageTypes.DriverMessage);
                    return;
                }

                var request = codec.Deserialize(frame.MessageContent, null) as RemoteProcedureRequest;
                Log.Debug("Received {0}", request);
                if (server.procedures != null && !server.procedures.Contains(request.procedureName))
                {
                    Send(frame.SequenceId, request, new UserException
                    {
                        name = TypeRegistry.GetRegisteredClassName(typeof(UserException)),
                        message = string.Format("Unknown remote procedure '{0}.{1}'.", request.providerCName, request.procedureName)
                    });
                    return;
                }

                var values = request.parameters;
                Send(frame.SequenceId, request, new RemoteProcedureResponse { providerCName = request.providerCName, procedureName = request.procedureName, result = new RemoteProcedureResult { value = values } });
                Send(SequenceId.NO_RESPONSE_ID, request, new RemoteProcedureNotification { providerCName = request.providerCName, procedureName = request.procedureName, result = new RemoteProcedureResult { value = values } });
            }

            /// <summary>
            /// The encoder reads only the carrier's sequence id and type. Driver messages go
            /// uncompressed, as the client sends them.
            /// </summary>
            private void Send(int sequenceId, AbstractRequest carrier, object payload, EMessageTypes type = EMessageTypes.ApplicationMessage)
            {
                using (var frame = new MemoryStream())
                {
                    using (var writer = new BinaryWriter(frame))
                    {
                        encoder.EncodeFrame(writer, new ProcessableOutboundMessage(sequenceId, carrier, type), (type == EMessageTypes.DriverMessage ? driverCodec : codec).Encode(payload));
                    }

                    byte[] bytes = frame.ToArray();
                    stream.Write(bytes, 0, bytes.Length);
                }
            }
        }

        /// <summary>
        /// Compresses any payload as the client compresses requests.
        /// </summary>
        private sealed class ServerCodec : AMFCodec
        {
            public byte[] Encode(object payload)
            {
                return TryCompress(AmfUtils.Serialize(payload));
            }
        }
    }
}
