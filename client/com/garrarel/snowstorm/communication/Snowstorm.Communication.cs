/*
 * Authenticates a client session over an HTTP handshake, and routes the replies and errors of
 * later requests to handlers that callers register. SessionAuthenticator.AuthenticateImpl builds a
 * SessionAuthenticationRequest from the channel's application and, if asked, the driver's current
 * Session. It POSTs that request as a form body and waits asynchronously for the reply. A reply
 * with the tilde-separated content type goes to SessionAuthenticationResponse.Builder, which
 * checks five fields and resolves the game server endpoint through IPEndPointUtils. Outcomes and
 * most failures reach a single result handler rather than the caller. RequestTask objects hold
 * per-request handler lists, and RequestTaskCache, a static dictionary shared by every caller,
 * maps sequence ids to them until the typed task's Dispose removes its entry.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using com.garrarel.snowstorm.communication.application;
using com.garrarel.snowstorm.communication.channel;
using com.garrarel.snowstorm.communication.channel.http.exception;
using com.garrarel.snowstorm.communication.contenttype;
using com.garrarel.snowstorm.communication.headers;
using com.garrarel.snowstorm.communication.messaging.amf;
using com.garrarel.snowstorm.communication.messaging.exceptions;
using com.garrarel.snowstorm.communication.session.exception;
using com.garrarel.snowstorm.communication.task;
using com.garrarel.snowstorm.communication.utils;
using allalor.common.id;
using allalor.common.log;
using allalor.common.time;

namespace com.garrarel.snowstorm.communication.session.exception
{
    /// <summary>
    /// Thrown by the response builder when a field is present but empty or cannot be parsed; Key
    /// names the field and Value keeps the raw text that was received.
    /// </summary>
    public class InvalidAuthenticationResponseDataException : Exception
    {
        public string Key
        {
            get;
            protected set;
        }

        public string Value
        {
            get;
            protected set;
        }

        public InvalidAuthenticationResponseDataException(string key, string value, string message) : base(message)
        {
            Key = key;
            Value = value;
        }
    }

    /// <summary>
    /// Thrown when the handshake reply does not split into the expected number of fields and cannot
    /// be read as an HTTP status line either.
    /// </summary>
    public class InvalidAuthenticationResponseFormatException : FormatException
    {
        public InvalidAuthenticationResponseFormatException(string message) : base(message)
        {
        }
    }
}

namespace com.garrarel.snowstorm.communication.session
{
    /// <summary>
    /// This Session class is NOT comparable with the IChannelSession interface.
    /// This is hold on the driver side whereas the SessionProvider class is hold on the application side
    /// </summary>
    public sealed class Session
    {
        public string AccessToken
        {
            get;
            private set;
        }

        /// <summary>
        /// Empty tokens are rejected with ArgumentNullException just like null ones, so every
        /// instance holds a non-empty token that equality and hashing can rely on.
        /// </summary>
        public Session(string accessToken)
        {
            if(string.IsNullOrEmpty(accessToken))
                throw new ArgumentNullException("accessToken");
            
            AccessToken = accessToken;
        }

        /// <summary>
        /// Equality depends only on the token value, so two separate instances that carry the same
        /// token compare equal.
        /// </summary>
        public override bool Equals(object obj)
        {
            if(obj == null)
            {
                return false;
            }

            var sessionToCompareWith = obj as Session;

            // The cast to object makes this a plain reference check instead of a call through the
            // overloaded == operator.
            if ((object)sessionToCompareWith == null)
            {
                return false;
            }

            return AccessToken == sessionToCompareWith.AccessToken;
        }

        public bool Equals(Session other)
        {
            if ((object)other == null)
            {
                return false;
            }

            return AccessToken == other.AccessToken;
        }

        /// <summary>
        /// This agrees with Equals because both use only AccessToken, which the constructor
        /// guarantees is not null.
        /// </summary>
        public override int GetHashCode()
        {
            return AccessToken.GetHashCode();
        }

        /// <summary>
        /// ReferenceEquals covers both the same instance and the case where both are null, which
        /// returns true; after that, if exactly one side is null the result is false.
        /// </summary>
        public static bool operator ==(Session first, Session second)
        {
            if (System.Object.ReferenceEquals(first, second))
            {
                return true;
            }

            if (((object)first == null) || ((object)second == null))
            {
                return false;
            }

            return first.AccessToken == second.AccessToken;
        }

        public static bool operator !=(Session first, Session second)
        {
            return !(first == second);
        }
    }
}

namespace com.garrarel.snowstorm.communication.session
{
    /// <summary>
    /// Builds the form-encoded body that the handshake POST sends.
    /// </summary>
    public class SessionAuthenticationRequest
    {
        public Application Application;

        public Session ExistingSession;

        public SessionAuthenticationRequest()
        {
        }

        /// <summary>
        /// Worked example: token abc, application Game, version 1.2 gives
        /// "token=abc&amp;application=Game&amp;version=1.2"; with no ExistingSession the token part
        /// and its trailing &amp; are left out. Values are inserted as they stand.
        /// </summary>
        public string Build()
        {
            if(Application == null)
            {
                throw new InvalidOperationException("'Application' needs to be set before building the request string.");
            }

            var result = new StringBuilder();

            if(ExistingSession != null)
            {
                result.AppendFormat("token={0}&", ExistingSession.AccessToken);
            }

            result.AppendFormat("application={0}&version={1}", Application.Name, Application.Version);
            return result.ToString();
        }
    }
}

namespace com.garrarel.snowstorm.communication.session
{
    /// <summary>
    /// Immutable result of a successful handshake; the private constructor means it can only be
    /// created through Builder.
    /// </summary>
    public class SessionAuthenticationResponse
    {
        public const char DataSeparator = '~';
        /// <summary>
        /// A valid reply has exactly five fields, in this order: access token, host, port,
        /// timestamp and compression flag.
        /// </summary>
        protected const short InboundValueAmount = 5;

        public readonly Session Session;
        public readonly IPEndPoint GameServerAddress;
        public readonly Clock ServerTime;
        public readonly bool UseCompression;

        private SessionAuthenticationResponse(Session session,
                                              IPEndPoint endPoint,
                                              Clock serverTime,
                                              bool useCompression)
        {
            Session = session;
            GameServerAddress = endPoint;
            ServerTime = serverTime;
            UseCompression = useCompression;
        }

        /// <summary>
        /// The fields hold the raw strings of the most recent Build call and are overwritten on
        /// each call.
        /// </summary>
        public class Builder
        {
            private string sessionAccessToken;
            private string gameServerHostName;
            private string gameServerConnectionPort;
            private string gameServerTimeStamp;
            private string useCompression;

            public Builder()
            {
            }

            /// <summary>
            /// Reads the whole reader to its end and then parses the text with the string overload.
            /// </summary>
            public SessionAuthenticationResponse Build(TextReader responseReader)
            {
                if (responseReader == null) throw new ArgumentNullException("responseReader");

                return Build(responseReader.ReadToEnd());
            }

            public SessionAuthenticationResponse Build(string responseText)
            {
                // An empty reply is rejected with the same ArgumentNullException as a null one.
                if(string.IsNullOrEmpty(responseText)) throw new ArgumentNullException("responseText");

                Log.Debug("Received {0} characters from server.", responseText.Length);

                // Split keeps empty entries, so "a~~80~1~true" still gives five fields with an
                // empty host; that is reported below as a data error, not a format error.
                var splittedResponseTxt = responseText.Split(DataSeparator);

                // On a wrong field count, the first field is read as an HTTP status line. For "503
                // Service Unavailable\r", TrimEnd removes the CR and the first three characters
                // parse to 503. If the text is shorter than three characters or not numeric, the
                // catch turns the failure into a format exception. A six-field reply whose first
                // field starts with three digits also becomes a handshake exception.
                if(splittedResponseTxt.Length != InboundValueAmount)
                {
                    HttpHandshakeException exception = null;

                    try
                    {
                        var sanitizedResponseTxt = splittedResponseTxt[0].TrimEnd('\r');

                        var code = Int32.Parse(sanitizedResponseTxt.Substring(0, 3));

                        exception = new HttpHandshakeException(sanitizedResponseTxt, code);
                    }
                    catch(Exception) //<= The original exception is dropped, the response could not be read as an HTTP status either
                    {
                        throw new InvalidAuthenticationResponseFormatException(string.Format("Expected to receive '{0}' values from server, received '{1}'.", InboundValueAmount, splittedResponseTxt.Length));
                    }

                    // This throw sits outside the try, so the catch above does not turn the
                    // handshake exception into a format exception.
                    throw exception;
                }

                sessionAccessToken = splittedResponseTxt[0];
                gameServerHostName = splittedResponseTxt[1];
                gameServerConnectionPort = splittedResponseTxt[2];
                gameServerTimeStamp = splittedResponseTxt[3];
                useCompression = splittedResponseTxt[4];

                // All four text fields are checked for emptiness before any parsing, and only the
                // first failing field is reported.
                if(string.IsNullOrEmpty(sessionAccessToken))
                {
                    throw new InvalidAuthenticationResponseDataException("SessionAccessToken", sessionAccessToken, "Received invalid (null or empty) access token");
                }

                if(string.IsNullOrEmpty(gameServerHostName))
                {
                    throw new InvalidAuthenticationResponseDataException("GameServerHostName", gameServerHostName, "Received invalid (null or empty) server host name/ip");
                }

                if(string.IsNullOrEmpty(gameServerConnectionPort))
                {
                    throw new InvalidAuthenticationResponseDataException("GameServerConnectionPort", gameServerConnectionPort, "Received invalid (null or empty) server connection port");
                }

                if(string.IsNullOrEmpty(gameServerTimeStamp))
                {
                    throw new InvalidAuthenticationResponseDataException("GameServerTimeStamp", gameServerTimeStamp, "Received invalid (null or empty) server timestamp");
                }

                long longTimestamp;
                // The timestamp is checked before the port, and both are checked before the DNS
                // lookup, so a bad timestamp is reported even when the port is also wrong.
                if(!Int64.TryParse(gameServerTimeStamp, out longTimestamp))
                {
                    throw new InvalidAuthenticationResponseDataException("GameServerTimeStamp", gameServerTimeStamp, "Received invalid (wrongly formatted) server timestamp. It should be a 'long' represented as a string");
                }

                var serverTime = new Clock();
                // The parsed number goes through TimeUtils and is then converted to UTC before it
                // is stored on a new Clock.
                serverTime.CurrentTime = TimeUtils.TimeStampToDateTime(longTimestamp).ToUniversalTime();

                int gameServerPort;
                // TryParse accepts any int, including negative values or values above 65535; the
                // IPEndPoint constructor rejects those with ArgumentOutOfRangeException instead of
                // the data exception.
                if (!Int32.TryParse(gameServerConnectionPort, out gameServerPort))
                {
                    throw new InvalidAuthenticationResponseDataException("GameServerConnectionPort", gameServerConnectionPort, "Received invalid (wrongly formatted) server connection port. It should be an 'int' represented as a string");
                }

                // This can block on a DNS lookup, and it runs before the compression flag is
                // checked, so a reply with a bad flag still triggers the lookup.
                var serverEndPoint = IPEndPointUtils.GetEndPoint(gameServerHostName, gameServerPort);

                bool compression;
                // Only "true" or "false" in any letter case are accepted; "1", "yes" or an empty
                // field throw the data exception.
                if(!bool.TryParse(useCompression.ToLower(), out compression))
                {
                    throw new InvalidAuthenticationResponseDataException("UseCompression", useCompression, "Received invalid (wrongly formatted) compression flag. It should be a 'bool' represented as a string");
                }

                return new SessionAuthenticationResponse(new Session(sessionAccessToken),
                                                         serverEndPoint,
                                                         serverTime,
                                                         compression);
            }
        }
    }
}

namespace com.garrarel.snowstorm.communication.session
{
    /// <summary>
    /// Sends the HTTP handshake and reports its outcome through a callback, never through a return
    /// value.
    /// </summary>
    public class SessionAuthenticator
    {
        public const string HandshakePath = "/handshake";

        public string HandshakeHost
        {
            get;
            private set;
        }

        public int HandshakePort
        {
            get;
            private set;
        }

        public bool UseSSL
        {
            get;
            private set;
        }

        /// <summary>
        /// Only the host is checked; the port is stored as given.
        /// </summary>
        public SessionAuthenticator(string handshakeHost, int handshakePort, bool useSsl = false)
        {
            if(string.IsNullOrEmpty(handshakeHost)) throw new ArgumentNullException("handshakeHost");

            HandshakeHost = handshakeHost;
            HandshakePort = handshakePort;

            UseSSL = useSsl;
        }

        /// <summary>
        /// Builds the scheme http, or https when UseSSL is set, followed by the host, a colon, the
        /// port and HandshakePath. Subclasses can override it to point somewhere else.
        /// </summary>
        protected virtual string BuildRequestAddress()
        {
            return string.Format("http{0}://{1}:{2}{3}", UseSSL ? "s" : string.Empty, HandshakeHost, HandshakePort, HandshakePath);
        }

        /// <summary>
        /// Checks the arguments and then hands off to the virtual implementation, so an override
        /// still gets these null checks.
        /// </summary>
        internal void Authenticate(AbstractChannel channel, Action<HttpStatusCode, Exception, SessionAuthenticationResponse> resultHandler, bool reuseExistingSession = true)
        {
            if(channel == null) throw new ArgumentNullException("channel");
            if(resultHandler == null) throw new ArgumentNullException("resultHandler");

            AuthenticateImpl(channel, resultHandler, reuseExistingSession);
        }

        protected virtual void AuthenticateImpl(AbstractChannel channel, Action<HttpStatusCode, Exception, SessionAuthenticationResponse> resultHandler, bool reuseExistingSession)
        {
            var endPoint = BuildRequestAddress();

            var authReq = new SessionAuthenticationRequest();

            // The driver's session is sent as a token only when reuse is requested and a session
            // exists; otherwise the server receives just the application name and version.
            if (reuseExistingSession && (channel.Driver.Session != null))
            {
                authReq.ExistingSession = channel.Driver.Session;
            }

            authReq.Application = channel.Application;

            var request = authReq.Build();

            Log.Debug("Sending HTTP handshake to '{0}'", endPoint);

            var webRequest = (HttpWebRequest)WebRequest.Create(endPoint);
            // The form content type matches the key=value&... body built above.
            webRequest.Method = "POST";
            webRequest.Headers.Add(HttpRequestHeader.Pragma, "no-cache");
            webRequest.Headers.Add(EManticoreHeaders.COMMUNICATION_PROTOCOL, channel.Protocol.Name);
            webRequest.ContentType = EContentType.UrlEncodedForm.HeaderRepresentation;
            webRequest.ContentLength = request.Length;
            // With keep-alive off and no Expect 100-continue, each handshake uses its own
            // connection and the body is sent without waiting for an interim reply.
            webRequest.KeepAlive = false;
            webRequest.ServicePoint.Expect100Continue = false;

            // Shared by the synchronous failure while writing the body and the asynchronous
            // failure while reading the reply. It logs the error and, for a text/plain error body,
            // logs that text too. It then reports the response's HTTP status, or NotFound when no
            // HTTP response exists.
            Action<WebException> handleWebException = exception =>
            {
                const string errorMessageTemplate = "Failed to handshake server. Exception='{0}', message='{1}'";
                Log.Error(errorMessageTemplate, exception, exception.Message);

                if ( ( exception.Response != null ) && ( exception.Response.ContentType == EContentType.TextPlain.HeaderRepresentation ) )
                {
                    // Reading the error body is best effort: any failure is swallowed so that
                    // resultHandler is still called.
                    try
                    {
                        using (var eStream = exception.Response.GetResponseStream())
                        {
                            using (var reader = new StreamReader(eStream, true))
                            {
                                var txt = reader.ReadToEnd();

                                Log.Error("Received server message '{0}'", txt);
                            }
                        }
                    }
                    catch (Exception) { }
                }

                resultHandler(StatusCodeUtils.GetStatusCode(exception, HttpStatusCode.NotFound), exception, null);
            };

            try
            {
                // The body is written synchronously on the caller's thread before the asynchronous
                // read of the reply begins.
                using (var stream = webRequest.GetRequestStream())
                {
                    using (var writer = new StreamWriter(stream))
                    {
                        writer.Write(request);
                        writer.Flush();
                    }
                }

                // The callback runs on a thread-pool thread, so resultHandler is invoked there and
                // not on the caller's thread. Any exception is caught inside it and handed on.
                webRequest.BeginGetResponse(result =>
                {
                    try
                    {
                        // Disposed on every path, so the connection is released.
                        using var response = webRequest.EndGetResponse(result);

                        // The content type header must equal the expected value exactly; a value
                        // with an added parameter such as a charset goes to the else branch.
                        if (response.Headers[HttpResponseHeader.ContentType] == EContentType.TildeSeparatedString.HeaderRepresentation)
                        {
                            var stream = response.GetResponseStream();

                            using (var reader = new StreamReader(stream, true))
                            {
                                var responseBuilder = new SessionAuthenticationResponse.Builder();
                                // Format, data and handshake exceptions from the builder, as well
                                // as DNS failures, are not WebExceptions, so the general catch
                                // below reports them.
                                var authenticationResponse = responseBuilder.Build(reader);

                                resultHandler(HttpStatusCode.OK, null, authenticationResponse);
                            }

                        }
                        else
                        {
                            // Unexpected content type: reported as NotFound, and the exception
                            // carries both the received and the expected content type.
                            resultHandler(HttpStatusCode.NotFound, new InvalidAuthenticationResponseContentTypeException(response.Headers[HttpResponseHeader.ContentType], EContentType.TildeSeparatedString.HeaderRepresentation, string.Format("Received unhandled content type for authentication response.")), null);
                        }
                        
                    }
                    catch (WebException exception)
                    {
                        handleWebException(exception);
                    }
                    catch (Exception exception)
                    {
                        // The status here is OK even though the call failed, so handlers must
                        // check the exception and not only the status. An exception thrown by
                        // resultHandler itself in the success path also lands here, which calls
                        // the handler a second time.
                        resultHandler(HttpStatusCode.OK, exception, null);
                    }
                }, null);
            }
            catch(WebException exception)
            {
                // Catches WebExceptions raised synchronously while opening or writing the request
                // stream.
                handleWebException(exception);
            }
        }
    }
}

namespace com.garrarel.snowstorm.communication.task
{
    /// <summary>
    /// Holds the state of one outgoing request: its sequence id, the call stack captured when it
    /// was made, and handler lists for client and server errors.
    /// </summary>
    public abstract class RequestTask : IDisposable
    {
        private List<Action<ClientException>> clientExceptionHandlers;
        private List<Action<ServerException>> serverExceptionHandlers;

        public int SequenceId
        {
            get;
            private set;
        }

        public AbstractRequest Request
        {
            get;
            protected set;
        }

        public StackTrace RequestStack
        {
            get;
            private set;
        }

        public AbstractChannel Channel
        {
            get;
            private set;
        }

        /// <summary>
        /// requestStack may be null; the error message and ToString both handle that case.
        /// </summary>
        protected RequestTask(int sequenceId,
                              StackTrace requestStack,
                              AbstractChannel channel)
        {
            SequenceId = sequenceId;

            RequestStack = requestStack;

            Channel = channel;

            clientExceptionHandlers = new List<Action<ClientException>>();
            serverExceptionHandlers = new List<Action<ServerException>>();
        }

        /// <summary>
        /// The lists are set to null here, so adding or dispatching handlers afterwards fails, and
        /// so does a second call to Dispose.
        /// </summary>
        public virtual void Dispose()
        {
            clientExceptionHandlers.Clear();
            clientExceptionHandlers = null;

            serverExceptionHandlers.Clear();
            serverExceptionHandlers = null;

            Channel = null;
            RequestStack = null;
            Request = null;
        }

        /// <summary>
        /// Returns this so that several registrations can be chained.
        /// </summary>
        public RequestTask AddClientExceptionHandler(Action<ClientException> handler)
        {
            if(handler == null) throw new ArgumentNullException("handler");

            clientExceptionHandlers.Add(handler);
            
            return this;
        }

        internal void OnClientException(ClientException exception)
        {
            DispatchException(clientExceptionHandlers, exception);
        }

        public RequestTask AddServerExceptionHandler(Action<ServerException> handler)
        {
            if(handler == null) throw new ArgumentNullException("handler");

            serverExceptionHandlers.Add(handler);

            return this;
        }

        internal abstract void OnRequestDone(AbstractResponse response);

        internal void OnServerException(ServerException exception)
        {
            DispatchException(serverExceptionHandlers, exception);
        }

        /// <summary>
        /// With no handlers registered, the error is only logged in full. Otherwise every handler
        /// runs in the order it was added, nothing is logged, and an exception from one handler
        /// stops the rest.
        /// </summary>
        private void DispatchException<T>(List<Action<T>> handlers, T exception) where T : AppException
        {
            if(!handlers.Any())
            {
                Log.Error(BuildExceptionErrorMessage(exception));
                return;
            }

            foreach(var handler in handlers)
            {
                handler(exception);
            }
        }

        /// <summary>
        /// Builds a framed block with the error name and message, the request's ToString, the
        /// backend stack from the exception's stackMessage, and the local stack captured when the
        /// request was made.
        /// </summary>
        public string BuildExceptionErrorMessage(AppException exception)
        {
            var result = new StringBuilder();

            result.AppendLine(string.Format("RequestTask #{0} - Received unhandled exception from server :", SequenceId));
            result.AppendLine("###########################################################################");
            result.AppendLine(string.Format("'{0}' : '{1}'", exception.name, exception.message));
            result.AppendLine(string.Format("Original request : '{0}'", Request));
            result.AppendLine("Backend stack :");
            result.AppendLine(CleanupStackTrace(exception.stackMessage));
            result.AppendLine("Frontend stack :");
            result.AppendLine(CleanupStackTrace(RequestStack));
            result.AppendLine("###########################################################################");

            return result.ToString();
        }

        /// <summary>
        /// A null stack becomes an empty string, which the string overload replaces with the
        /// unavailable marker.
        /// </summary>
        private static string CleanupStackTrace(StackTrace stackTrace)
        {
            if(stackTrace == null)
            {
                return CleanupStackTrace(string.Empty);
            }

            return CleanupStackTrace(stackTrace.ToString());
        }

        /// <summary>
        /// The text is split on CR only; Trim removes the LF left at the start of each piece, blank
        /// pieces are skipped, and every line gets a tab. Example: "at A\r\nat B\r\n" becomes "\tat
        /// A" and "\tat B". Text that uses only LF stays one piece, so only its first line is
        /// indented.
        /// </summary>
        private static string CleanupStackTrace(string stackTrace)
        {
            if(string.IsNullOrEmpty(stackTrace))
            {
                return "\tSTACK UNAVAILABLE";
            }

            var cleanedUp = new StringBuilder();

            var messages = stackTrace.Split('\r');

            foreach(var message in messages)
            {
                var cleanedUpMessage = message.Trim();

                if(string.IsNullOrEmpty(cleanedUpMessage))
                {
                    continue;
                }

                var adjustedLine = "\t" + cleanedUpMessage;

                cleanedUp.AppendLine(adjustedLine);
            }

            return cleanedUp.ToString();
        }

        /// <summary>
        /// The stack is appended only when one was captured.
        /// </summary>
        public override string ToString()
        {
            var stringBuilder = new StringBuilder();

            stringBuilder.AppendFormat("[RequestTask SequenceId='{0}', Request='{1}']", SequenceId, Request);

            if(RequestStack != null)
            {
                stringBuilder.AppendFormat("\tStack trace : \r\n{0}", RequestStack);
            }
            

            return stringBuilder.ToString();
        }
    }

    /// <summary>
    /// Typed request task: it adds response handlers and removes itself from the cache on Dispose.
    /// </summary>
    public sealed class RequestTask<TRequestType, TResponseType> : RequestTask
        where TRequestType : AbstractRequest
        where TResponseType : AbstractResponse
    {
        private List<Action<TResponseType>> actions = new List<Action<TResponseType>>();

        /// <summary>
        /// The typed Request property hides the base one, so both are assigned; the base copy is
        /// what BuildExceptionErrorMessage and the base ToString print.
        /// </summary>
        public RequestTask(TRequestType request, int sequenceId, StackTrace requestStack, AbstractChannel channel)
            : base(sequenceId, requestStack, channel)
        {
            Request = request;
            base.Request = request;
        }

        public TRequestType Request
        {
            get;
            private set;
        }

        /// <summary>
        /// Every handler runs in the order it was added. A response that is not a TResponseType
        /// throws InvalidCastException at the first handler, and with no handlers nothing happens.
        /// </summary>
        internal override void OnRequestDone(AbstractResponse response)
        {
            foreach(var action in actions)
            {
                action((TResponseType)response);
            }
        }

        public void AddResponseHandler(Action<TResponseType> handler)
        {
            if(handler == null) throw new ArgumentNullException("handler");

            actions.Add(handler);
        }

        public override void Dispose()
        {
            // The cache entry is removed first, while SequenceId is still set, so later lookups
            // for this id return null.
            RequestTaskCache.Remove(SequenceId);

            actions.Clear();
            actions = null;

            Request = null;

            base.Dispose();
        }
    }
}

namespace com.garrarel.snowstorm.communication.task
{
    /// <summary>
    /// Maps sequence ids to pending tasks so that an incoming response or error can be matched to
    /// the request that caused it.
    /// </summary>
    public static class RequestTaskCache
    {
        private static Dictionary<int, RequestTask> cache;

        static RequestTaskCache()
        {
            cache = new Dictionary<int, RequestTask>();
        }

        internal static void Clear()
        {
            cache.Clear();
        }

        /// <summary>
        /// The no-response id is refused, and Dictionary.Add throws ArgumentException if a task
        /// with the same id is already stored.
        /// </summary>
        internal static void Put(RequestTask task)
        {
            if(task.SequenceId == SequenceId.NO_RESPONSE_ID)
            {
                throw new InvalidOperationException(string.Format("Cannot cache RequestTasks with the default '{0}' id", SequenceId.NO_RESPONSE_ID));
            }

            cache.Add(task.SequenceId, task);
        }

        public static bool HasRequestCached(int sequenceId)
        {
            return cache.ContainsKey(sequenceId);
        }

        /// <summary>
        /// Returns null and writes a debug log line when no task has that id.
        /// </summary>
        internal static RequestTask GetTask(int sequenceId)
        {
            if(HasRequestCached(sequenceId))
            {
                return cache[sequenceId];
            }

            Log.Debug("No task found with sequenceId #{0}", sequenceId);
            
            return null;
        }

        /// <summary>
        /// Also returns null when a task exists but has other type arguments, because the as cast
        /// fails.
        /// </summary>
        public static RequestTask<TRequestType, TResponseType> GetTask<TRequestType, TResponseType>(int sequenceId)
            where TRequestType : AbstractRequest
            where TResponseType : AbstractResponse
        {
            return GetTask(sequenceId) as RequestTask<TRequestType, TResponseType>;
        }

        /// <summary>
        /// Returns false when no entry had that id.
        /// </summary>
        internal static bool Remove(int sequenceId)
        {
            return cache.Remove(sequenceId);
        }
    }
}

namespace com.garrarel.snowstorm.communication.utils
{
    public static class IPEndPointUtils
    {
        /// <summary>
        /// Both families are allowed, with IPv4 ranked ahead of IPv6.
        /// </summary>
        public static IPEndPoint GetEndPoint(string hostName, int port)
        {
            return GetEndPoint(hostName, port, AddressFamily.InterNetwork, AddressFamily.InterNetworkV6);
        }

        /// <summary>
        /// The order of allowedAddressFamilies is also the order of preference.
        /// </summary>
        public static IPEndPoint GetEndPoint(string hostName, int port, params AddressFamily[] allowedAddressFamilies)
        {
            IPAddress hostIp;
            // An IP literal in an allowed family is used directly with no DNS lookup; a literal in
            // any other family falls through to Dns.GetHostEntry with the same text.
            if(IPAddress.TryParse(hostName, out hostIp))
            {
                if(Array.IndexOf(allowedAddressFamilies, hostIp.AddressFamily) != -1)
                {
                    return new IPEndPoint(hostIp, port);
                }
            }

            var hostEntry = Dns.GetHostEntry(hostName);

            var validEntries = hostEntry.AddressList.Where(ip => Array.IndexOf(allowedAddressFamilies, ip.AddressFamily) != -1);

            if(!validEntries.Any())
            {
                var allowedFamilies = string.Join(", ", allowedAddressFamilies.Select(f => f.ToString()).ToArray());

                // The message lists the allowed families joined by commas, for example
                // "InterNetwork, InterNetworkV6".
                throw new ArgumentException(string.Format("No valid DNS host entries for '{0}' in '{1}' familiy(ies).", hostName, allowedFamilies), "hostName");
            }

            // OrderBy is stable, so DNS order is kept within each family. Example: with IPv4
            // first, the list [v6a, v4a, v4b] yields v4a.
            var priorityOrderedEntries = validEntries.OrderBy(ip => Array.IndexOf(allowedAddressFamilies, ip.AddressFamily));
            
            return new IPEndPoint(priorityOrderedEntries.First(), port);
        }
    }
}

namespace com.garrarel.snowstorm.communication.utils
{
    public static class SequenceId
    {
        /// <summary>
        /// Reserved for requests that expect no response; RequestTaskCache.Put refuses tasks with
        /// this id.
        /// </summary>
        public const int NO_RESPONSE_ID = -1;

        internal static int GetNextId()
        {
            return UniqueId.Next;
        }
    }
}

namespace com.garrarel.snowstorm.communication.utils
{
    public static class StatusCodeUtils
    {
        /// <summary>
        /// Only an HttpWebResponse carries a status code. Otherwise the default is returned, which,
        /// when not given, is 0, a value no named HttpStatusCode member has.
        /// </summary>
        public static HttpStatusCode GetStatusCode(WebException exception, HttpStatusCode defaultValue = default(HttpStatusCode))
        {
            if(exception.Response is HttpWebResponse)
            {
                return ((HttpWebResponse)exception.Response).StatusCode;
            }

            return defaultValue;
        }

        /// <summary>
        /// Takes the first header whose key is "status" in any letter case and parses the second
        /// space-separated token. "HTTP/1.1 404 Not Found" gives NotFound, while "404 Not Found"
        /// parses "Not", fails and returns the default. Any integer is cast, even one no enum
        /// member has.
        /// </summary>
        public static HttpStatusCode GetStatusCode(ICollection<KeyValuePair<string, string>> headers, HttpStatusCode defaultValue = default(HttpStatusCode))
        {
            var statusHeader = headers.Where(kv => kv.Key.ToLower() == "status");

            if(statusHeader.Any())
            {
                var splittedHeader = statusHeader.First().Value.Split(' ');

                if(splittedHeader.Length > 1)
                {
                    var statusString = splittedHeader[1];

                    int statusCode;
                    if(Int32.TryParse(statusString, out statusCode))
                    {
                        return (HttpStatusCode)statusCode;
                    }
                }
            }

            return defaultValue;
        }
    }
}

namespace com.garrarel.snowstorm.communication.channel
{
    /// <summary>
    /// Byte-backed, with implicit values 0 to 3 in declaration order.
    /// </summary>
    public enum EConnectionDropCause : byte
    {
        /// <summary>
        /// Game server received a communication frame with an unknown AccessToken
        /// This will happen when a user double logs in, since the last login will invalidate the previous session id
        /// </summary>
        SessionExpired,

        /// <summary>
        /// Used when the session is disconnected due to idle connection
        /// This is also used by the game server to do load balancing connections
        /// </summary>
        Idle,

        Close,

        /// <summary>
        /// Same session was used on 2 or more connections
        /// Used by game server to notify the client that another client was logged in with the same session data
        /// </summary>
        DuplicateAuthentication
    }

    /// <summary>
    /// Byte-backed: IOError is 0 and HeartbeatTimeout is 1.
    /// </summary>
    public enum EConnectionLossCause : byte
    {
        IOError,
        HeartbeatTimeout,
    }
}

namespace com.garrarel.snowstorm.communication.driver.utils
{
    /// <summary>
    /// Callbacks for each error category, each receiving the task whose request failed.
    /// </summary>
    public interface IGlobalExceptionListener
    {
        void OnUserException(UserException exception, RequestTask task);
        void OnClientException(ClientException exception, RequestTask task);
        void OnServerException(ServerException exception, RequestTask task);
    }
}

namespace com.garrarel.snowstorm.communication.frame
{
    /// <summary>
    /// MessageType used by an AMF message frame
    /// </summary>
    public enum EMessageTypes : byte
    {
        /// <summary>
        /// Implicit byte values: ApplicationMessage is 0 and DriverMessage is 1.
        /// </summary>
        ApplicationMessage,
        DriverMessage
    }
}

namespace com.garrarel.snowstorm.communication.headers
{
    /// <summary>
    /// Names of custom request headers; the handshake sends COMMUNICATION_PROTOCOL with the
    /// channel's protocol name.
    /// </summary>
    public static class EManticoreHeaders
    {
        public const string APPLICATION_VERSION     = "X-Manticore-Version";    //<= The version of the APP
        public const string APPLICATION_NAME        = "X-Manticore-Application";//<= The name of the APP
        public const string ACCESS_TOKEN            = "X-Access-Token";         //<= Id of the connection
        public const string MESSAGE_TYPE            = "X-Manticore-Type-Id";
        public const string SEQUENCE_ID             = "TODO";                   //<= Mapping ID
        public const string COMMUNICATION_PROTOCOL  = "X-Manticore-Protocol";   //<= Kind of way of communicating for the client
        public const string CONTENT_TYPE            = "Content-Type";           //<= Format or protocol
    }
}

namespace com.garrarel.snowstorm.communication.messaging.driver
{
    /// <summary>
    /// Explicit byte values, so reordering the members does not change their numbers.
    /// </summary>
    public enum DriverMessageTypes : byte
    {
        ConnectionDrop = 0,
        GetQueuedMessages = 1,
        Heartbeat = 2
    }
}
