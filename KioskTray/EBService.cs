/*
 * Exposes a TWAIN ID-card scanner to one client process through a WCF duplex service and pushes
 * results back through the client's callback channel. A client calls RegisterCallback first, and
 * every later report goes through the shared ShCallback field; sends are skipped or fail quietly
 * while it is null. Start and stop requests are re-posted to MainForm's UI thread, because the
 * Twain object hooks that form's window messages. The tray form's timer calls Scan, which checks
 * the feeder and starts a scan. The Twain error, message and completion events are then forwarded
 * to the client. Most operations catch exceptions and report them instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;
using System.ServiceModel;
using System.Windows.Forms;

using HelperLibrary;

using TwainDotNet;
using TwainDotNet.WinFroms;

namespace KioskTray
{
    /// <summary>
    /// Every operation is one-way, so replies arrive as calls on IEBServiceCallback; for example,
    /// GetSourceNames is answered by SourceNamesReady.
    /// </summary>
    [ServiceContract(CallbackContract = typeof(IEBServiceCallback))]
    public interface IEBService : IRegisterCallback
    {
        [OperationContract(IsOneWay = true)]
        void ExitTrayApplication();

        [OperationContract(IsOneWay = true)]
        void IDCardScannerStartDevice();

        [OperationContract(IsOneWay = true)]
        void IDCardScannerStopDevice();

        /// <summary>
        /// Answered through the IDCardScannerDeviceState callback rather than a return value.
        /// </summary>
        [OperationContract(IsOneWay = true)]
        void GetIDCardScannerDeviceState();

        // Get image sources list
        [OperationContract(IsOneWay = true)]
        void GetSourceNames();

        [OperationContract(IsOneWay = true)]
        void ActivateApplicationRemote();
    }

    /// <summary>
    /// Implemented by the connected client; EBService calls it through ShCallback.
    /// </summary>
    public interface IEBServiceCallback
    {
        [OperationContract(IsOneWay = true)]
        void ErrorOccured(string message, string details);

        [OperationContract(IsOneWay = true)]
        void MessageLogged(string message);

        [OperationContract(IsOneWay = true)]
        void ExitApplication();

        [OperationContract(IsOneWay = true)]
        void ActivateApplication();

        /// <summary>
        /// The only caller in this service passes null for both image arguments and sends just the
        /// two barcode strings.
        /// </summary>
        [OperationContract(IsOneWay = true)]
        void IDCardScannerScanningComplete(string strTopImage, string strBottomImage, string barcode1D, string barcode2D);

        [OperationContract(IsOneWay = true)]
        void IDCardScannerDeviceState(DeviceState e);

        // Return Image sources list
        [OperationContract(IsOneWay = true)]
        void SourceNamesReady(List<string> devicesList);
    }

    [ServiceContract]
    public interface IRegisterCallback
    {
        [OperationContract(IsOneWay = true)]
        void RegisterCallback();

        [OperationContract(IsOneWay = true)]
        void UnregisterCallback();

        /// <summary>
        /// Two-way, so the client blocks until it gets the bool.
        /// </summary>
        [OperationContract(IsOneWay = false)]
        bool IsCallbackRegistered();
    }

    /// <summary>
    /// With Single, the one instance handed to ServiceHost serves every client, so its fields are
    /// shared by all of them. Multiple lets calls on that instance run at the same time.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Multiple)]

    public class EBService : IEBService, IRegisterCallback, IDisposable
    {
        /// <summary>
        /// Starts as greyscale at 300 dpi; Scan overwrites colour and dpi from ProgramSettings
        /// before each scan.
        /// </summary>
        private ScanSettings scanSettings;

        /// <summary>
        /// Channel of the most recently registered client; null means nobody receives reports.
        /// </summary>
        public IEBServiceCallback ShCallback { get; protected set; }
        public Form MainForm { get; set; }

        public event EventHandler ExitTrayApplicationRequested;

        private Twain idCardDevice;
        /// <summary>
        /// Set by IDCardScannerStartDevice and cleared by IDCardScannerStopDevice; Scan does
        /// nothing while it is false.
        /// </summary>
        private bool deviceStarted;

        /// <summary>
        /// Set by the Twain error event and cleared on start and just before the feeder check in
        /// Scan. If it is set again by the time the feeder reads empty, Scan rebuilds the device.
        /// </summary>
        private Exception lastIdCardScannerError;

        public EBService()
        {
            scanSettings = new ScanSettings();

            // If ScanSettings leaves Resolution null, one is created so the next lines can assign
            // to it.
            if (scanSettings.Resolution == null) scanSettings.Resolution = new ResolutionSettings();
            scanSettings.Resolution.ColourSetting = ColourSetting.GreyScale;
            scanSettings.Resolution.Dpi = 300;

            scanSettings.ShowTwainUI = false;
        }

        public void ExitTrayApplication()
        {
            ExitTrayApplicationRequested?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Null exceptions are ignored. A failure while sending to the client is only traced, so
        /// this can be called from catch blocks without throwing again.
        /// </summary>
        private void ReportError(Exception ex)
        {
            try
            {
                if (ex == null) return;

                Trace.WriteLine(ex);

                if (ShCallback != null)
                {
                    ShCallback.ErrorOccured(ex.Message, ex.ToStringRecursive());
                }
            }
            catch (Exception ex1)
            {
                Trace.WriteLine(ex1);
            }
        }

        private void ReportMessage(string message)
        {
            try
            {
                if (string.IsNullOrWhiteSpace(message)) return;

                Trace.WriteLine(message);

                if (ShCallback != null)
                {
                    ShCallback.MessageLogged(message);
                }
            }
            catch (Exception ex1)
            {
                Trace.WriteLine(ex1);
            }
        }

        /// <summary>
        /// Asks the client to close itself; a failed send is reported instead of propagated.
        /// </summary>
        public void ExitApplication()
        {
            try
            {
                // Close KIOSH app
                ShCallback?.ExitApplication();
            }
            catch (Exception ex)
            {
                ReportError(ex);
            }
        }

        public void ActivateApplication()
        {
            try
            {
                ShCallback?.ActivateApplication();
            }
            catch (Exception ex)
            {
                ReportError(ex);
            }
        }

        public void ActivateApplicationRemote()
        {
            ActivateApplication();
        }

        /// <summary>
        /// When called off the UI thread, it re-posts itself and returns. The Twain object is
        /// created only once, so repeated calls while it exists only set deviceStarted again.
        /// </summary>
        public void IDCardScannerStartDevice()
        {
            try
            {
                if (MainForm.IsDisposed) return;

                if (MainForm.InvokeRequired)
                {
                    // BeginInvoke does not wait, so the remote caller returns at once and the
                    // posted call handles its own exceptions.
                    MainForm.BeginInvoke(new MethodInvoker(IDCardScannerStartDevice));
                    return;
                }

                if (idCardDevice == null)
                {
                    ReportMessage("[IdCardScanner]: Start Monitoring Id Card Scanner Device");

                    lastIdCardScannerError = null;
                    // Twain is bound to MainForm's message loop, which is why this must run on the
                    // UI thread.
                    idCardDevice = new Twain(new WinFormsWindowMessageHook(MainForm));
                    // Must come after the assignment above, because the state handler drops
                    // notifications while idCardDevice is null.
                    idCardScanner_DeviceStateChanged(this, new EventArgs<DeviceState>(DeviceState.Connected));
                    idCardDevice.ErrorOccurred += new EventHandler<ErrorEventArgs>(idCardScanner_Error);
                    idCardDevice.MessageLogged += new EventHandler<MessageEventArgs>(idCardDevice_MessageLogged);
                    idCardDevice.ScanningComplete += idCardDevice_ScanningComplete;

                    ReportMessage("[IdCardScanner]: Start Monitoring Id Card Scanner Device (operation done successfully)");
                }

                deviceStarted = true;
            }
            catch (Exception ex)
            {
                ReportError(ex);
                // The Error state reaches the client only if the Twain object was assigned before
                // the failure.
                idCardScanner_DeviceStateChanged(this, new EventArgs<DeviceState>(DeviceState.Error));
            }
        }

        /// <summary>
        /// Forwards only the two barcode strings and disposes the event args in the finally block,
        /// whether or not the send succeeds.
        /// </summary>
        private void idCardDevice_ScanningComplete(object sender, ScanningCompleteEventArgs e)
        {
            try
            {
                Trace.WriteLine($"[DataReceived]: Source: ID, PDF417 2D Data: {e.Barcode2D}{Environment.NewLine}Barcode 1D Data: {e.Barcode1D}");
                if ((idCardDevice == null) || (ShCallback == null)) return;
                try
                {
                    ShCallback.IDCardScannerScanningComplete(null, null, e.Barcode1D, e.Barcode2D);
                }
                catch (Exception ex)
                {
                    ReportError(ex);
                    ShCallback.IDCardScannerScanningComplete(null, null, e.Barcode1D, e.Barcode2D);
                }
            }
            catch (Exception ex)
            {
                ReportError(ex);
            }
            finally
            {
                e?.Dispose();
            }
        }

        /// <summary>
        /// Sets up and starts one scan pass; the tray form's timer calls it every few seconds.
        /// </summary>
        public void Scan()
        {
            try
            {
                // Returns with no state sent when there is no device, it is disposed, or it was
                // stopped.
                if ((idCardDevice == null) || idCardDevice.IsDisposed || !deviceStarted) return;

                // An empty source name, or one starting with "[", skips the pass entirely,
                // including the Ready notification.
                if (!string.IsNullOrWhiteSpace(ProgramSettings.IDCardScannerSourceName) &&
                    !ProgramSettings.IDCardScannerSourceName.StartsWith("["))
                {
                    scanSettings.Resolution.ColourSetting = ProgramSettings.IDCardScannerColorSetting;
                    scanSettings.Resolution.Dpi = ProgramSettings.IDCardScannerDpi;

                    // The source is reselected only when the name differs from the current one, so
                    // an unchanged source is not reopened on every pass.
                    if (!string.IsNullOrWhiteSpace(ProgramSettings.IDCardScannerSourceName) &&
                        (idCardDevice.CurrentSourceName != ProgramSettings.IDCardScannerSourceName))
                    {
                        idCardDevice.SelectSource(ProgramSettings.IDCardScannerSourceName);
                    }

                    lastIdCardScannerError = null;
                    // With the feeder loaded, the client sees Scan then Ready. With it empty and
                    // no error, only Ready is sent.
                    if (idCardDevice.IsFeederLoaded())
                    {
                        idCardScanner_DeviceStateChanged(this, new EventArgs<DeviceState>(DeviceState.Scan));
                        try
                        {
                            idCardDevice.StartScanning(scanSettings);
                        }
                        catch (Exception ex)
                        {
                            // A failed StartScanning is reported, and Ready is still sent below.
                            ReportError(ex);
                        }
                    }
                    else
                    {
                        if (lastIdCardScannerError != null)
                        {
                            // Stop then start disposes and recreates the Twain object. When Scan
                            // runs on the UI thread, neither call is re-posted, so they run in
                            // this order immediately.
                            IDCardScannerStopDevice();
                            IDCardScannerStartDevice();
                        }
                    }

                    // always show Ready
                    idCardScanner_DeviceStateChanged(this, new EventArgs<DeviceState>(DeviceState.Ready));
                }
            }
            catch (Exception ex)
            {
                ReportError(ex);
            }
        }

        /// <summary>
        /// deviceStarted is cleared before the null check, so Scan stops even when no device was
        /// created.
        /// </summary>
        public void IDCardScannerStopDevice()
        {
            try
            {
                if (MainForm.IsDisposed) return;

                if (MainForm.InvokeRequired)
                {
                    MainForm.BeginInvoke(new MethodInvoker(IDCardScannerStopDevice));
                    return;
                }

                deviceStarted = false;
                if (idCardDevice == null) return;

                ReportMessage("[IdCardScanner]: Stop Monitoring Id Card Scanner Device");

                // Removing a newly built delegate works because delegate equality compares the
                // target and method, not the instance.
                idCardDevice.ErrorOccurred -= new EventHandler<ErrorEventArgs>(idCardScanner_Error);
                idCardDevice.MessageLogged -= new EventHandler<MessageEventArgs>(idCardDevice_MessageLogged);
                idCardDevice.ScanningComplete -= idCardDevice_ScanningComplete;
                idCardDevice.Dispose();
                idCardDevice = null;

                ReportMessage("[IdCardScanner]: Stop Monitoring Id Card Scanner Device (operation done successfully)");
            }
            catch (Exception ex)
            {
                ReportError(ex);
            }
        }

        /// <summary>
        /// Replies NotReady without looking at the device. With no callback registered, the
        /// resulting exception is caught and only traced.
        /// </summary>
        public void GetIDCardScannerDeviceState()
        {
            try
            {
                ShCallback.IDCardScannerDeviceState(DeviceState.NotReady);
            }
            catch (Exception ex)
            {
                ReportError(ex);
            }
        }

        /// <summary>
        /// Uses a temporary Twain object just to list sources and disposes it right away. If
        /// listing fails, an empty list is still sent so the client gets a reply.
        /// </summary>
        public void GetSourceNames()
        {
            try
            {
                if (ShCallback == null) return;

                var sourceNames = new List<string>();
                try
                {
                    // The device in idCardDevice is not touched, so listing does not disturb an
                    // active scanner.
                    using (var sourcesTwain = new Twain(new WinFormsWindowMessageHook(MainForm)))
                        sourceNames.AddRange(sourcesTwain.SourceNames);
                }
                catch (Exception ex)
                {
                    Trace.WriteLine(ex.ToStringRecursive());
                }

                ShCallback.SourceNamesReady(sourceNames);
            }
            catch (Exception ex)
            {
                ReportError(ex);
            }
        }

        /// <summary>
        /// Ready is left out of the trace because Scan sends it on each pass that gets past the
        /// source check. The client is told only while a device object exists and a callback is
        /// registered.
        /// </summary>
        private void idCardScanner_DeviceStateChanged(object sender, EventArgs<DeviceState> e)
        {
            try
            {
                if (e.Tag != DeviceState.Ready) Trace.WriteLine($"[IdCardScanner]: State: {e.Tag.ToString()}");
                if ((idCardDevice == null) || (ShCallback == null)) return;
                ShCallback.IDCardScannerDeviceState(e.Tag);
            }
            catch (Exception ex)
            {
                ReportError(ex);
            }
        }

        private void idCardScanner_Error(object sender, ErrorEventArgs e)
        {
            try
            {
                // Stored before the guards below so Scan's restart check sees the error even when
                // no client is connected.
                lastIdCardScannerError = e.Error;
                Trace.WriteLine($"[IdCardScanner]: {e.Error.ToStringRecursive()}");
                if ((idCardDevice == null) || (ShCallback == null) || (e == null)) return;
                ShCallback.ErrorOccured(e.Error.Message, e.Error.ToStringRecursive());
            }
            catch (Exception ex)
            {
                ReportError(ex);
            }
        }

        /// <summary>
        /// Relays Twain log messages to the trace and, while a device and client exist, to the
        /// client.
        /// </summary>
        private void idCardDevice_MessageLogged(object sender, MessageEventArgs e)
        {
            try
            {
                Trace.WriteLine($"[IdCardScanner]: {e.Message}");
                if ((idCardDevice == null) || (ShCallback == null) || (e == null)) return;
                ShCallback.MessageLogged(e.Message);
            }
            catch (Exception ex)
            {
                ReportError(ex);
            }
        }

        /// <summary>
        /// Same teardown as IDCardScannerStopDevice but without UI-thread marshalling, log messages
        /// or clearing deviceStarted; Dispose uses it.
        /// </summary>
        private void DisposeIdCardScanner()
        {
            if (idCardDevice != null)
            {
                idCardDevice.ErrorOccurred -= new EventHandler<ErrorEventArgs>(idCardScanner_Error);
                idCardDevice.MessageLogged -= new EventHandler<MessageEventArgs>(idCardDevice_MessageLogged);
                idCardDevice.ScanningComplete -= idCardDevice_ScanningComplete;
                idCardDevice.Dispose();
                idCardDevice = null;
            }
        }

        /// <summary>
        /// A later caller replaces the previous client's callback, since only one is kept.
        /// </summary>
        public void RegisterCallback()
        {
            try
            {
                // Taken from the current operation context, so it is the channel of the client
                // making this call.
                var callback = OperationContext.Current.GetCallbackChannel<IEBServiceCallback>();
                ShCallback = callback;

                // Clears the callback when the channel closes, so later sends do not target a
                // closed channel; a later client's callback is left in place.
                OperationContext.Current.Channel.Closed += (s, e) =>
                {
                    if (ShCallback == callback) ShCallback = null;
                };
            }
            catch (Exception ex)
            {
                ReportError(ex);
            }
        }

        public void UnregisterCallback()
        {
            try
            {
                // A client replaced by a later RegisterCallback leaves that client's callback.
                var context = OperationContext.Current;
                // With no operation context (an in-process call), the callback is cleared
                // unconditionally.
                if (context == null || ShCallback == context.GetCallbackChannel<IEBServiceCallback>())
                    ShCallback = null;
            }
            catch (Exception ex)
            {
                ReportError(ex);
            }
        }

        public bool IsCallbackRegistered()
        {
            try
            {
                // The try only guards a field read; the fallback below returns false.
                return ShCallback != null;
            }
            catch (Exception ex)
            {
                ReportError(ex);
            }

            return false;
        }

        /// <summary>
        /// Called from TrayForm's Disposed handler before the service host is closed.
        /// </summary>
        public void Dispose()
        {
            DisposeIdCardScanner();
            ShCallback = null;
        }
    }
}
