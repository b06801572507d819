/*
 * Tests the activation service pieces: opening and closing the host manager, passing ActivateApp
 * calls to the host manager's and the client manager's subscribers, and the service keeping one
 * subscriber. A recording trace listener is attached for the length of a call, so a test can check
 * that an exception thrown by an event handler is traced and does not escape the call. Private
 * fields are read through TestHelpers.Get, and one test sets the service's callback field by
 * reflection.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;
using System.ServiceModel;
using AllaTor;
using PelviLin;
using Xunit;

namespace Tests
{
    public class ActivationServiceTests
    {
        /// <summary>
        /// Keeps every Write and WriteLine message, in order, so a test can search them.
        /// </summary>
        private class RecordingListener : TraceListener
        {
            public readonly List<string> Lines = new List<string>();
            public override void Write(string message) => Lines.Add(message);
            public override void WriteLine(string message) => Lines.Add(message);
        }

        /// <summary>
        /// Plays a client's duplex callback and appends each app id it receives to AppIds; as a
        /// ClientChannel, it can run Subscribe and Unsubscribe through Call as if that client made
        /// them.
        /// </summary>
        private class Callback : ClientChannel, IAppUtilityCallbackService
        {
            public readonly List<string> AppIds = new List<string>();
            public void ActivateAppCallback(string appId) => AppIds.Add(appId);
        }

        /// <summary>
        /// The listener is removed in finally, so a throwing action does not leave it in the
        /// process-wide Trace.Listeners for later tests.
        /// </summary>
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
            // Before Open there is no host, so raising the callback gives false.
            Assert.False(manager.RaiseActivateAppCallback("app"));

            manager.Open();
            var first = TestHelpers.Get<ServiceHost>(manager, "appUtilityServiceHost");
            Assert.Equal(CommunicationState.Opened, first.State);
            Assert.Equal("net.pipe://localhost/AppUtilityService/Tests", first.BaseAddresses[0].ToString());
            // Opening again while opened keeps the same host.
            manager.Open();
            Assert.Same(first, TestHelpers.Get<ServiceHost>(manager, "appUtilityServiceHost"));
            // Once opened but with no client subscribed, the callback still gives false.
            Assert.False(manager.RaiseActivateAppCallback("app"));

            manager.Close();
            Assert.Equal(CommunicationState.Closed, first.State);
            // A new ServiceHost is built here, since a closed WCF communication object cannot be
            // opened again.
            manager.Open();
            var second = TestHelpers.Get<ServiceHost>(manager, "appUtilityServiceHost");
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

                // The throwing handler is added after the recording one, which still gets "again";
                // the exception ends up in the trace and ActivateApp returns normally.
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
            // A Subscribe outside any client call writes to the trace and leaves no subscriber.
            var traced = Traced(service.Subscribe);
            Assert.NotEmpty(traced);
            Assert.False(service.IsSubscribed());

            var callback = new Callback();
            // Sets the private callback field directly to act as a subscribed client without
            // opening a channel.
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
            // Closing the second client's channel is enough to end its subscription, without an
            // Unsubscribe call.
            second.Close();
            Assert.False(service.IsSubscribed());
        }

        [Fact]
        public void ClientManager_CallbackRaisesActivateAppReceivedAndTracesAThrowingHandler()
        {
            // No channel is opened; ActivateAppCallback is called directly, as the service would
            // call it.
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
