using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.ServiceModel;
using AllaTor;
using PelviLin;
using Xunit;

namespace Tests
{
    public class ActivationServiceTests
    {
        private class RecordingListener : TraceListener
        {
            public readonly List<string> Lines = new List<string>();
            public override void Write(string message) => Lines.Add(message);
            public override void WriteLine(string message) => Lines.Add(message);
        }

        private class Callback : ClientChannel, IAppUtilityCallbackService
        {
            public readonly List<string> AppIds = new List<string>();
            public void ActivateAppCallback(string appId) => AppIds.Add(appId);
        }

        /// <summary>AppUtilityService under a name the tests' App.config gives no named-pipe endpoint.</summary>
        private class TcpOnlyService : AppUtilityService { }

        private static List<string> Traced(Action action)
        {
            var listener = new RecordingListener();
            Trace.Listeners.Add(listener);
            try { action(); }
            finally { Trace.Listeners.Remove(listener); }
            return listener.Lines;
        }

        [Fact]
        public void HostManager_OpensClosesAndReopensWithANewHost()
        {
            var manager = new AppUtilityServiceHostManager { HostName = "Tests" };
            Assert.False(manager.RaiseActivateAppCallback("app"));

            manager.Open();
            var first = TestHelpers.Get<ServiceHost>(manager, "appUtilityHostService");
            Assert.Equal(CommunicationState.Opened, first.State);
            Assert.Equal("net.pipe://localhost/AppUtilityService/Tests", first.BaseAddresses[0].ToString());
            manager.Open();
            Assert.Same(first, TestHelpers.Get<ServiceHost>(manager, "appUtilityHostService"));
            Assert.False(manager.RaiseActivateAppCallback("app"));

            manager.Close();
            Assert.Equal(CommunicationState.Closed, first.State);
            manager.Open();
            var second = TestHelpers.Get<ServiceHost>(manager, "appUtilityHostService");
            Assert.NotSame(first, second);
            Assert.Equal(CommunicationState.Opened, second.State);
            manager.Close();
        }

        [Fact]
        public void ActivateApp_ReachesTheHostManagersSubscribersAndAThrowingHandlerIsTraced()
        {
            var manager = new AppUtilityServiceHostManager();
            var received = new List<string>();
            manager.ActivateAppReceived += (s, e) => received.Add(e.AppId);
            manager.Open();
            try
            {
                var service = TestHelpers.Get<AppUtilityService>(manager, "appUtilityService");
                service.ActivateApp("kiosk");
                Assert.Equal(new[] { "kiosk" }, received.ToArray());

                manager.ActivateAppReceived += (s, e) => throw new InvalidOperationException("handler failed");
                var traced = Traced(() => service.ActivateApp("again"));
                Assert.Contains(traced, l => l.Contains("handler failed"));
                Assert.Equal(new[] { "kiosk", "again" }, received.ToArray());
            }
            finally
            {
                manager.Close();
            }
        }

        [Fact]
        public void Subscription_KeepsOneSubscriber()
        {
            var service = new AppUtilityService();
            var traced = Traced(service.Subscribe);
            Assert.NotEmpty(traced);
            Assert.False(service.IsSubscribed());

            var callback = new Callback();
            typeof(AppUtilityService).GetField("callback", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(service, callback);
            Assert.True(service.IsSubscribed());
            Assert.True(service.RaiseActivateAppCallback("kiosk"));
            Assert.Equal(new[] { "kiosk" }, callback.AppIds.ToArray());

            service.Unsubscribe();
            Assert.False(service.IsSubscribed());
            Assert.False(service.RaiseActivateAppCallback("kiosk"));

            // A second client replaces the first; the first one leaving keeps the second's callback.
            var second = new Callback();
            callback.Call(service.Subscribe);
            second.Call(service.Subscribe);
            callback.Call(service.Unsubscribe);
            callback.Close();
            Assert.True(service.RaiseActivateAppCallback("second"));
            Assert.Equal(new[] { "second" }, second.AppIds.ToArray());
            second.Close();
            Assert.False(service.IsSubscribed());
        }

        [Fact]
        public void ClientManager_CloseAbortsAClientWhoseServiceHasGone()
        {
            // In a domain of its own: after TCP use, Mono's named-pipe hosts in the same domain can
            // take a minute to close.
            var domain = AppDomain.CreateDomain("ServiceGone", null, AppDomain.CurrentDomain.SetupInformation);
            try
            {
                domain.DoCallBack(CloseAfterTheServiceHasGone);
                Assert.Equal(CommunicationState.Closed, domain.GetData("client state"));
                Assert.Null(domain.GetData("client kept"));
            }
            finally
            {
                AppDomain.Unload(domain);
            }
        }

        /// <summary>
        /// A subscribed client whose service end goes away, as with the service's process, then the
        /// manager's Close. Over TCP on a free local port, since Mono's named-pipe client can't connect.
        /// </summary>
        private static void CloseAfterTheServiceHasGone()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var address = "net.tcp://localhost:" + ((IPEndPoint)listener.LocalEndpoint).Port + "/AppUtilityService";
            listener.Stop();
            var service = new TcpOnlyService();
            var host = new ServiceHost(service, new Uri(address));
            host.AddServiceEndpoint(typeof(IAppUtilityService), new NetTcpBinding(SecurityMode.None), "");
            host.Open();
            try
            {
                var manager = new AppUtilityServiceClientManager();
                var client = new AllaTor.AppUtilityServiceReference.AppUtilityServiceClient(new InstanceContext(manager),
                    new NetTcpBinding(SecurityMode.None) { SendTimeout = TimeSpan.FromSeconds(2) }, new EndpointAddress(address));
                client.Subscribe();
                if (!client.IsSubscribed()) throw new InvalidOperationException("not subscribed");
                typeof(AppUtilityServiceClientManager).GetField("appUtilityServiceClient", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(manager, client);

                ((ICommunicationObject)typeof(AppUtilityService).GetField("callback", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(service)).Abort();
                try { client.IsSubscribed(); } catch (TimeoutException) { }
                manager.Close();
                AppDomain.CurrentDomain.SetData("client state", client.State);
                AppDomain.CurrentDomain.SetData("client kept", TestHelpers.Get<object>(manager, "appUtilityServiceClient"));
            }
            finally
            {
                host.Close();
            }
        }

        [Fact]
        public void ClientManager_CallbackRaisesActivateAppReceivedAndTracesAThrowingHandler()
        {
            var client = new AppUtilityServiceClientManager();
            var received = new List<string>();
            client.ActivateAppReceived += (s, e) => received.Add(e.AppId);
            client.ActivateAppCallback("kiosk");
            Assert.Equal(new[] { "kiosk" }, received.ToArray());

            client.ActivateAppReceived += (s, e) => throw new InvalidOperationException("handler failed");
            var traced = Traced(() => client.ActivateAppCallback("again"));
            Assert.Contains(traced, l => l.Contains("handler failed"));
        }
    }
}
