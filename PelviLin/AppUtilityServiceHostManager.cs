/*
 * Manages the lifetime of the service and its host. The host is built lazily at the named-pipe
 * base address, optionally suffixed with HostName, and activation events from the service are
 * re-raised from the manager. Close shuts the host down and drops it, so the next Open builds a
 * fresh host around the same service instance.
 */
using System;
using System.Diagnostics;
using System.ServiceModel;

namespace PelviLin
{
    public class AppUtilityServiceHostManager
    {
        private ServiceHost appUtilityServiceHost;
        private AppUtilityService appUtilityService;

        /// <summary>
        /// Read only when the host is first built, so set it before Open; a HostName of "Main"
        /// appends "/Main" to the base address, while a blank or whitespace name leaves the base
        /// address unchanged.
        /// </summary>
        public string HostName { get; set; }

        protected ServiceHost AppUtilityServiceHost
        {
            get
            {
                // The service is created once and kept across Close, so its subscriber and event
                // wiring survive a reopen.
                if (appUtilityService == null)
                {
                    appUtilityService = new AppUtilityService();
                    appUtilityService.ActivateAppReceived += AppUtilityService_ActivateAppReceived;
                }

                if (appUtilityServiceHost == null)
                {
                    appUtilityServiceHost = new ServiceHost(appUtilityService,
                        new Uri(AppUtilityService.BaseNetPipeServiceAddress + (!string.IsNullOrWhiteSpace(HostName) ? @"/" + HostName : "")));
                }

                return appUtilityServiceHost;
            }
        }

        private void AppUtilityService_ActivateAppReceived(object sender, ActivateAppEventArgs e)
        {
            try
            {
                ActivateAppReceived?.Invoke(this, e);

            }
            catch (Exception ex)
            {
                Trace.WriteLine(HelperLibrary.ExceptionEx.ToStringRecursive(ex));
            }
        }

        public event EventHandler<ActivateAppEventArgs> ActivateAppReceived;

        public bool RaiseActivateAppCallback(string appId)
        {
            // Before the first Open no service exists, so this reports false.
            return appUtilityService == null ? false : appUtilityService.RaiseActivateAppCallback(appId);

        }

        public void Open()
        {

            // Skipping the Opening and Opened states lets Open be called again without reopening a
            // host that is already live.
            if (AppUtilityServiceHost.State != CommunicationState.Opening &&
                    AppUtilityServiceHost.State != CommunicationState.Opened)
            {
                AppUtilityServiceHost.Open();

                foreach (var endpoint in AppUtilityServiceHost.Description.Endpoints)
                {
                    Trace.WriteLine($"AppUtilityServiceHostManager Endpoint Address:\t{endpoint.Address}{Environment.NewLine}Binding: {endpoint.Binding}{Environment.NewLine}Contract: {endpoint.Contract}{Environment.NewLine}");
                }
            }
        }

        public void Close()
        {
            appUtilityServiceHost?.Close();
            appUtilityServiceHost = null;
        }
    }
}
