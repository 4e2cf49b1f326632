/*
 * Tests how the RPC router delivers responses, notifications and exceptions to provider methods
 * tagged with a procedure name. Both test providers record what they hear in a Heard list, so each
 * test can assert the order of deliveries. The shared singleton manager gets EchoProvider once, in
 * the static constructor, so the tests reuse it and clear its list first. The network tests
 * install a Net fixture's channel, connect, then pump the driver until the expected number of
 * deliveries arrive.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using allalor.common.patterns;
using com.garrarel.snowstorm.communication.messaging.exceptions;
using com.garrarel.snowstorm.communication.task;
using com.garrarel.snowstorm.rpc;
using com.garrarel.snowstorm.rpc.attributes;
using com.garrarel.snowstorm.rpc.messaging;
using com.garrarel.snowstorm.rpc.request;
using com.garrarel.snowstorm.rpc.router;
using Xunit;

namespace Client.Tests
{
    public class EchoProvider : BaseRPCProvider
    {
        /// <summary>
        /// The full type name is the provider name that the router tests pass as providerCName.
        /// </summary>
        public static readonly string Name = typeof(EchoProvider).FullName;
        public readonly List<string> Heard = new List<string>();
        public int ThreadId;

        public void Call(RequestInfo info) => RPC(info);

        /// <summary>
        /// Stores the thread id so the test can check that responses run on the thread that pumps
        /// the driver.
        /// </summary>
        [Response("echo")] private void OnEcho(int a, string b) { Heard.Add("response " + a + b); ThreadId = Thread.CurrentThread.ManagedThreadId; }
        [Notification("echo")] private void OnEchoNotification(int a, string b) => Heard.Add("notification " + a + b);
        [ExceptionHandler("echo")] private void OnEchoError(AppException e) => Heard.Add(e.GetType().Name);
        /// <summary>
        /// The theory shows a ServerException for "other" reaches no handler, while a
        /// UserDisconnectedException reaches this one.
        /// </summary>
        [ExceptionHandler("other")] private void OnOtherError(RequestTask task, UserException e) => Heard.Add("other " + e.GetType().Name);
    }

    public class FoldProvider : BaseRPCProvider
    {
        public readonly List<int> Heard = new List<int>();

        /// <summary>
        /// While requests are queued offline, "sum" calls are merged by adding their first
        /// arguments: sum 1 then sum 2 become one request with 3.
        /// </summary>
        public FoldProvider() { AddRequestCompressionMethod("sum", (queued, next) => new List<object> { (int)queued[0] + (int)next[0] }); }

        public void Call(string procedure, int value) => RPC(RequestInfo.OfflineAllowed(procedure, value));

        [Response("sum")] private void OnSum(int total) => Heard.Add(total);
        [Response("echo")] private void OnEcho(int value) => Heard.Add(-value);
        [Notification("sum")] private void OnSumNotification(int total) { }
        [Notification("echo")] private void OnEchoNotification(int value) { }
    }

    /// <summary>
    /// Tests in one xUnit collection run one after another, so they do not share the singleton
    /// manager at the same time.
    /// </summary>
    [Collection("network")]
    public class RpcTests
    {
        /// <summary>
        /// One manager shared by every test, so channels and registrations carry over between
        /// tests.
        /// </summary>
        private static readonly RPCManager Manager = Singleton<RPCManager>.Instance;
        private static readonly EchoProvider Provider = new EchoProvider();

        static RpcTests() { Manager.Router.Register(Provider); }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void ProviderCallsOfflineAndOnline(bool compression)
        {
            using (var f = new Net(compression, "echo"))
            {
                Manager.SetChannel(f.Channel);
                Provider.Heard.Clear();
                // Before connecting, the online-only call fails at once with
                // UnhandledOfflineRequestException, while the offline-allowed call is queued and
                // adds nothing yet.
                Provider.Call(RequestInfo.OnlineOnly("echo", 1, "a"));
                Provider.Call(RequestInfo.OfflineAllowed("echo", 2, "b"));
                Assert.Equal(new[] { "UnhandledOfflineRequestException" }, Provider.Heard);

                Assert.Null(f.Connect());
                Assert.Equal(compression, f.Channel.GameMessagesCodec.UseCompression);
                Provider.Call(RequestInfo.OnlineOnly("other"));
                // Connecting sends the queued echo, which brings back a response and a
                // notification, and the "other" error makes four entries.
                Assert.True(Net.Pump(f.Driver, () => Provider.Heard.Count == 4));
                Assert.Equal(new[] { "UnhandledOfflineRequestException", "response 2b", "notification 2b", "other UserException" }, Provider.Heard);
                Assert.Equal(Thread.CurrentThread.ManagedThreadId, Provider.ThreadId);
            }
        }

        [Fact]
        public void CompressionMethodFoldsOnlyItsOwnProcedureWhileQueued()
        {
            var provider = new FoldProvider();
            Manager.Router.Register(provider);
            using (var f = new Net())
            {
                Manager.SetChannel(f.Channel);
                provider.Call("sum", 1);
                provider.Call("sum", 2);
                provider.Call("echo", 3);
                provider.Call("echo", 4);
                // Four calls leave three queued requests: one merged sum and two separate echoes.
                Assert.Equal(3, Manager.RPCRequestQueue.Count);

                Assert.Null(f.Connect());
                Assert.True(Net.Pump(f.Driver, () => provider.Heard.Count == 3));
                // The merged sum gives 3, then each echo is recorded negated, in the order it was
                // sent.
                Assert.Equal(new[] { 3, -3, -4 }, provider.Heard);
            }
        }

        [Fact]
        public void RouteConflictKeepsFirstProvider()
        {
            var router = new RPCRouter();
            EchoProvider first = new EchoProvider(), second = new EchoProvider();
            router.Register(first);
            // Registering a second provider under the same name does not take over the route.
            router.Register(second);
            // The long 5 reaches the int parameter as 5, as the assertion shows.
            router.RouteResponse(new RemoteProcedureResponse { providerCName = EchoProvider.Name, procedureName = "echo", result = new RemoteProcedureResult { value = new List<object> { 5L, "z" } } }, null);
            Assert.Equal(new[] { "response 5z" }, first.Heard);
        }

        [Theory]
        [InlineData("echo", typeof(UserDisconnectedException), "UserDisconnectedException")]
        [InlineData("other", typeof(UserDisconnectedException), "other UserDisconnectedException")]
        [InlineData("other", typeof(ServerException), "")]
        public void ExceptionRoutingWalksUpToAppException(string procedure, Type exceptionType, string expected)
        {
            var router = new RPCRouter();
            var provider = new EchoProvider();
            router.Register(provider);
            var task = new RequestTask<RemoteProcedureRequest, RemoteProcedureResponse>(new RemoteProcedureRequest(), 1, null, null);
            // Each exception type is built with its parameterless constructor and routed for the
            // given procedure.
            router.RouteException(new FakeExceptionResponse(EchoProvider.Name, procedure, (AppException)Activator.CreateInstance(exceptionType)), task);
            Assert.Equal(expected, string.Join(",", provider.Heard));
        }
    }
}
