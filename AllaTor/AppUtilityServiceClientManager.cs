/*
 * Keeps one duplex named-pipe connection to the app utility service and raises the service's
 * activate-app callbacks as a .NET event. The AppUtilityServiceClient property creates and
 * subscribes a client when the cached one is missing, faulted, closing or closed. That cached
 * field is the state that SetInstanceContext, Close and the property share. SetInstanceContext
 * stores a context and reads the property to connect at once. Close unsubscribes and clears the
 * field, so the next property read reconnects.
 */
using System;
using System.Diagnostics;
using System.ServiceModel;
using AllaTor.AppUtilityServiceReference;
using PelviLin;

namespace AllaTor
{
    public class AppUtilityServiceClientManager : IAppUtilityServiceCallback
    {
        private AppUtilityServiceClient appUtilityServiceClient = null;
        private AppUtilityServiceClient appUtilityClient = null;
        public string HostName { get; set; }

        public InstanceContext AppUtilityInstanceContext { get; set; }
        public event EventHandler<ActivateAppEventArgs> ActivateAppReceived;

        public AppUtilityServiceClient AppUtilityServiceClient
        {
            get
            {
                if (appUtilityServiceClient == null || appUtilityServiceClient.State == CommunicationState.Faulted ||
                    appUtilityServiceClient.State == CommunicationState.Closed ||
                    appUtilityServiceClient.State == CommunicationState.Closing)
                {
                    // A faulted client still holds its channel until it is aborted.
                    appUtilityServiceClient?.Abort();

                    // The callback context wraps this manager, so service callbacks arrive at
                    // ActivateAppCallback.
                    var context = new InstanceContext(this);

                    // The name must match a named endpoint in the application configuration.
                    var client = new AppUtilityServiceClient(context, "NetNamedPipeBinding_IAppUtilityService");

                    Trace.WriteLine($"AppUtilityServiceClientManager Endpoint Address:\t{client.Endpoint.Address}{Environment.NewLine}Binding: {client.Endpoint.Binding}{Environment.NewLine}Contract: {client.Endpoint.Contract}{Environment.NewLine}");
                    // Subscribe runs before the field is set; if it throws, the new client is
                    // aborted, the field keeps its old value and the next access tries again.
                    try
                    {
                        client.Subscribe();
                    }
                    catch
                    {
                        client.Abort();
                        throw;
                    }
                    appUtilityServiceClient = client;
                }
                return appUtilityServiceClient;
            }
        }

        public void SetInstanceContext(InstanceContext context)
        {
            // Runs only while no context is stored; once one is set, later calls do nothing.
            if (AppUtilityInstanceContext == null)
            {
                AppUtilityInstanceContext = context;
                try
                {
                    // Reading the property forces connect and subscribe; the reply is ignored and
                    // any failure is swallowed, leaving the next access to retry.
                    AppUtilityServiceClient.IsSubscribed();
                }
                catch (Exception)
                {
                }
            }
        }

        public void Close()
        {
            if (appUtilityServiceClient != null)
            {
                // Unsubscribe is a terminating operation, so it must come before Close ends the
                // session. A channel whose service has gone fails both; it is then aborted.
                try
                {
                    appUtilityServiceClient.Unsubscribe();
                    appUtilityServiceClient.Close();
                }
                catch (Exception ex)
                {
                    Trace.WriteLine(ex);
                    appUtilityServiceClient.Abort();
                }
                // Cleared whether closing succeeded or not, so a later property read builds a
                // fresh client.
                appUtilityServiceClient = null;
            }
        }

        /// <summary>
        /// Handler exceptions are traced here rather than propagated back into the service channel.
        /// </summary>
        public void ActivateAppCallback(string appId)
        {
            try
            {
                ActivateAppReceived?.Invoke(this, new ActivateAppEventArgs()
                {
                    AppId = appId
                });
            }
            catch (Exception e)
            {
                Trace.WriteLine(e);
            }
        }
    }
}
