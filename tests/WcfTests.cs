/*
 * Defines an echo WCF service with its contract, hosts and proxies, and tests hosting, fault
 * handling, proxies for one or several hosts, binding configuration and host lists. The
 * constructor copies the service configuration to the test assembly's .config, so proxies and host
 * read the same settings, and then opens the shared EchoHost; Dispose closes it. xUnit builds a
 * new instance for each test, so each test starts with a freshly opened host.
 */
using System;
using System.ServiceModel;
using Bratatra.Framework.Core.WCF;
using Bratatra.Framework.WCF.Proxy.MultipleServices;
using Bratatra.Framework.WCF.Proxy.SingleService;
using Bratatra.Framework.WCF.Service;
using Bratatra.Framework.WCF.Service.ErrorHandler;
using Xunit;

// The host reads "<service namespace>.dll.config" beside Bratatra.Framework.WCF.dll; the proxies read
// the test assembly's own .config.
namespace Bratatra.Framework.Tests.Echo
{
    [ServiceContract]
    public interface IEcho : IBratatraServiceContract
    {
        [OperationContract, FaultContract(typeof(BratatraFaultDetail))]
        string Echo(string pText);
    }

    public sealed class EchoService : IEcho
    {
        /// <summary>
        /// The hosting test expects the host's ServiceInstance to be exactly this object.
        /// </summary>
        public static EchoService This { get; } = new EchoService();

        public string Echo(string pText)
        {
            // "fail" throws InvalidOperationException, "plain" throws a plain Exception with an
            // inner exception, and any other text is prefixed, so "hi" gives "echo hi".
            return pText == "fail" ? throw new InvalidOperationException("boom") : pText == "plain" ? throw new Exception("boom", new Exception("inner")) : "echo " + pText;
        }
    }

    [ServiceContract]
    public interface IUnconfigured : IBratatraServiceContract
    {
        /// <summary>
        /// This contract has no fault contract; it is used to check an endpoint that names no
        /// binding configuration.
        /// </summary>
        [OperationContract]
        string Echo(string pText);
    }

    /// <summary>
    /// This service is not listed in the configuration, so building a host for it must fail with
    /// its full name in the message.
    /// </summary>
    public sealed class UnlistedService : IEcho
    {
        public string Echo(string pText) { return pText; }
    }

    public class EchoHost : BratatraServiceHost<IEcho>
    {
        public EchoHost() : base(typeof(EchoService)) { }
    }

    public class UnlistedHost : BratatraServiceHost<IEcho>
    {
        public UnlistedHost() : base(typeof(UnlistedService)) { }
    }

    public class EchoProxy : BratatraProxySingleService<IEcho>
    {
        /// <summary>
        /// Invokes the operation by its name, passing the text as the only argument.
        /// </summary>
        public string Echo(string pText) { return Invoke<string>("Echo", pText); }
    }

    public class EchoProxies : BratatraProxyMultipleServices<IEcho>
    {
        /// <summary>
        /// SettingHosts returns this array, and the multi-host test compares the proxy's Hosts list
        /// with it.
        /// </summary>
        public static string[] EchoHosts = { "127.0.0.1", "localhost" };

        protected override string[] SettingHosts { get { return EchoHosts; } }

        /// <summary>
        /// The host argument chooses which of the setting's hosts is called.
        /// </summary>
        public string Echo(string pHost, string pText) { return Invoke<string>(pHost, "Echo", pText); }
    }

    public class WcfTests : IDisposable
    {
        private readonly EchoHost _host = new EchoHost();

        public WcfTests()
        {
            // The final true overwrites a config left by an earlier test.
            System.IO.File.Copy(System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, typeof(EchoService).Namespace + ".dll.config"), typeof(EchoProxy).Assembly.Location + ".config", true);
            _host.Open();
        }

        public void Dispose()
        {
            _host.Close();
        }

        [Fact]
        public void HostOpensOnItsOwnConfigurationAndTheProxyReachesIt()
        {
            Assert.Equal(CommunicationState.Opened, _host.State);
            Assert.Same(EchoService.This, _host.ServiceInstance);
            using (EchoProxy lProxy = new EchoProxy())
            {
                Assert.Equal("echo hi", lProxy.Echo("hi"));
                // The proxy reports the host it reached, here the first one.
                Assert.Equal("127.0.0.1", lProxy.Host);
            }
        }

        [Fact]
        public void AnUnhandledServiceErrorComesBackAsAFault()
        {
            // A raw channel factory skips the proxy, so faults reach the test as exceptions
            // instead of null.
            ChannelFactory<IEcho> lFactory = new ChannelFactory<IEcho>(new BasicHttpBinding(), "http://127.0.0.1:8733/Echo");
            FaultException<BratatraFaultDetail> lFault = Assert.Throws<FaultException<BratatraFaultDetail>>(() => lFactory.CreateChannel().Echo("fail"));
            Assert.Equal("System.InvalidOperationException: boom", lFault.Detail.Exception.Message);
            // A plain exception is sent the same way: its stack trace and inner exception stay on the server.
            lFault = Assert.Throws<FaultException<BratatraFaultDetail>>(() => lFactory.CreateChannel().Echo("plain"));
            Assert.Equal("System.Exception: boom", lFault.Detail.Exception.Message);
            Assert.Null(lFault.Detail.Exception.StackTrace);
            Assert.Null(lFault.Detail.Exception.InnerException);
            // Abort discards the factory without a graceful close.
            lFactory.Abort();

            // The proxy gives null for a fault, and the host still counts as reached.
            using (EchoProxy lProxy = new EchoProxy())
            {
                Assert.Null(lProxy.Echo("fail"));
                Assert.True(lProxy.WasConnectedLastTry);
            }
        }

        [Fact]
        public void MultipleServicesCallEachHostOfTheSetting()
        {
            using (EchoProxies lProxies = new EchoProxies())
            {
                Assert.Equal(EchoProxies.EchoHosts, lProxies.Hosts);
                Assert.Equal("echo one", lProxies.Echo("127.0.0.1", "one"));
                Assert.Equal("echo two", lProxies.Echo("localhost", "two"));

                // Closing the host mid-test makes the next call fail: the proxy returns null and
                // records that it could not connect.
                _host.Close();
                Assert.Null(lProxies.Echo("localhost", "three"));
                Assert.False(lProxies.ProxyInfos["localhost"].WasConnectedLastTry);

                // Removing a host leaves only the others in Hosts.
                lProxies.RemoveHost("localhost");
                Assert.Equal(new[] { "127.0.0.1" }, lProxies.Hosts);
            }
        }

        [Fact]
        public void TheEndpointTakesTheBindingItsConfigurationNames()
        {
            string lPath = typeof(EchoProxy).Assembly.Location + ".config";
            // The file's first basicHttpBinding is OtherBinding; the echo endpoint names EchoBinding.
            Assert.Equal(TimeSpan.FromSeconds(42), new Bratatra.Framework.WCF.Proxy.BratatraChannelFactory<IEcho>(lPath, "127.0.0.1").Endpoint.Binding.SendTimeout);
            // An endpoint that names no binding configuration gets the default binding of its kind.
            Assert.Equal(new BasicHttpBinding().SendTimeout, new Bratatra.Framework.WCF.Proxy.BratatraChannelFactory<IUnconfigured>(lPath, "127.0.0.1").Endpoint.Binding.SendTimeout);
        }

        [Fact]
        public void AHostWhoseAddressIsTakenDoesNotOpen()
        {
            // The constructor's host already holds the address, so opening a second one on it
            // throws.
            Assert.ThrowsAny<Exception>(() => new EchoHost().Open());
        }

        [Fact]
        public void ASettingHostIsAddedOnceAndRemovedWhole()
        {
            // Adding "SRV1" to a list that already holds "srv1" leaves it unchanged, so the
            // comparison ignores case.
            string[] lHosts = BratatraProxyMultipleServicesUtility.AddSettingHost(null, new[] { "srv1" }, "SRV1");
            Assert.Equal(new[] { "srv1" }, lHosts);
            // Removing "srv1" takes out the whole entry and leaves an empty list.
            Assert.Empty(BratatraProxyMultipleServicesUtility.RemoveSettingHost(null, lHosts, "srv1"));
        }

        [Fact]
        public void AServiceTheFileDoesNotListCannotBeHosted()
        {
            Exception lException = Assert.ThrowsAny<Exception>(() => new UnlistedHost());
            Assert.Contains(typeof(UnlistedService).FullName, lException.Message);
        }
    }
}
