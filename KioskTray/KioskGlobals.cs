using System;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using System.Drawing;
using System.Reflection;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Microsoft.Win32;


using HelperLibrary;
using DAEIOBoard;

namespace KioskTray
{
    public sealed class KioskGlobals {

        private static ReportError reportError = new ReportError();

        #region Variables >>>
        /// <summary>
        /// This field is public and can be set directly, which skips the trace in the setter.
        /// </summary>
        public static bool isClosing = false;
        public static bool IsClosing {
            get {
                return isClosing;
            }
            private set {
                isClosing = value;
                // Logs the stack trace, so the log shows what started the shutdown.
                if (isClosing) {
                    System.Diagnostics.Trace.WriteLine(string.Format("[IsClosing = true]: {0}", Environment.StackTrace));
                }
            }
        }
        #endregion
        #region Events >>>
        public static event PowerModeChangedEventHandler PowerModeChanged;
        public static event EventHandler BeforeExitingApplication;
        #endregion
        #region Properties >>>
        private static TextLogWriterTraceListener traceListener;
        public static TextLogWriterTraceListener TraceListener {
            get {
                return traceListener;
            }
        }
        public static ReportError ReportError {
            get {
                return reportError;
            }
            set {
                reportError = value;
            }
        }
        public static string Version {
            get {
                return Assembly.GetExecutingAssembly().GetName().Version.ToString(3);
            }
        }
        #endregion
        #region Init function >>>
        /// <summary>
        /// Call once per process: each call subscribes the handlers again, so they would fire
        /// twice.
        /// </summary>
        public static void Init() {

            try {

                #region Events >>> ...
                try {
                    // Automatic mode lets the app config decide whether UI-thread exceptions reach
                    // Application_ThreadException.
                    Application.SetUnhandledExceptionMode(UnhandledExceptionMode.Automatic);
                    Application.ThreadException += new System.Threading.ThreadExceptionEventHandler(Application_ThreadException);
                    AppDomain.CurrentDomain.UnhandledException += new UnhandledExceptionEventHandler(CurrentDomain_UnhandledException);
                    AppDomain.CurrentDomain.DomainUnload += new EventHandler(CurrentDomain_DomainUnload);
                    AppDomain.CurrentDomain.ProcessExit += new EventHandler(CurrentDomain_ProcessExit);
                    Application.ApplicationExit += new EventHandler(Application_ApplicationExit);
                    AdvMessageBox.BeforeShow += new EventHandler<AdvMessageBoxEventArgs>(AdvMessageBox_BeforeShow);
                    SystemEvents.SessionEnding += new SessionEndingEventHandler(SystemEvents_SessionEnding);
                    SystemEvents.PowerModeChanged += new PowerModeChangedEventHandler(SystemEvents_PowerModeChanged);
                    SystemEvents.TimeChanged += new EventHandler(SystemEvents_TimeChanged);
                    // SessionSwitch is subscribed only on versions above Windows 2000. The same
                    // check in ApplicationClosing keeps the unsubscribe matched.
                    if ((new PVersion(Environment.OSVersion.Version.Major, Environment.OSVersion.Version.Minor)) > (new PVersion(Globals.OSWin2000))) {
                        SystemEvents.SessionSwitch += new SessionSwitchEventHandler(SystemEvents_SessionSwitch);
                    }
                }
                catch (Exception) {
                }
                #endregion

                #region Settings >>> (create traceListener & ... )
                try {
                    // The log goes to the current working directory, which may differ from the
                    // executable's folder.
                    traceListener = new TextLogWriterTraceListener(Environment.CurrentDirectory + @"\KioskTraySession.log", Process.GetCurrentProcess().ProcessName);
                    traceListener.TraceOutputOptions = (TraceOptions.Callstack | TraceOptions.ThreadId | TraceOptions.DateTime);
                    // 10485760 bytes = 10 * 1024 * 1024, i.e. 10 MB per piece; with 4 pieces the
                    // log is kept to about 40 MB.
                    traceListener.MaxFileSize = 10485760; // Max File Size: 10 MB
                    traceListener.PiecesCount = 4;
                    // With EnableLogging off the listener stays attached but disabled. The value
                    // is read only here, so a registry change takes effect on the next start.
                    traceListener.Enabled = ProgramSettings.EnableLogging;
                    traceListener.IsAttachedToTraceListeners = true;
                    // AutoFlush writes each line at once, so entries survive a crash or a kill.
                    System.Diagnostics.Trace.AutoFlush = true;
                    System.Diagnostics.Trace.WriteLine(string.Format("************** Set Working File '{0}' with max size= {1} **************", traceListener.FileName, traceListener.MaxFileSize));
                    System.Diagnostics.Trace.WriteLine(string.Format("[Version]: {0} Version: {1}", "Sytaria Health Patient Check-In Tray", Version));
                }
                catch (Exception ex) {
                    // IgnoreSuppressMessage is false, so with the default SuppressMessages a
                    // logging setup failure shows no dialog.
                    AdvMessageBoxExt.Show(ex, "Warning", AdvMessageBoxIcon.Warning, false);
                }
                #endregion

                #region D P I >>> ...
                {
                    float dpiX = 0, dpiY = 0;
                    GetDPI(out dpiX, out dpiY);
                    System.Diagnostics.Trace.WriteLine(string.Format("[DPI]: X= {0}, Y= {1}", dpiX, dpiY));
                }
                #endregion

            }
            catch (Exception ex) {
                AdvMessageBoxExt.Show(ex, "Error", AdvMessageBoxIcon.Error, false);
            }
        }
        #endregion

        #region System events >>> ...
        private static void SystemEvents_SessionSwitch(object sender, SessionSwitchEventArgs e) {
            try {
                System.Diagnostics.Trace.WriteLine("[System Events]: SessionSwitch = " + e.Reason.ToString());
            }
            catch (Exception ex) {
                AdvMessageBoxExt.Show(ex, "Error", AdvMessageBoxIcon.Error, false);
            }
        }
        private static void SystemEvents_TimeChanged(object sender, EventArgs e) {
            try {
                System.Diagnostics.Trace.WriteLine("[System Events]: Time Changed= " + DateTime.Now.ToString(Globals.DateTimeEBFormat));
                System.Diagnostics.Trace.Flush();
            }
            catch (Exception ex) {
                System.Diagnostics.Trace.WriteLine(AdvMessageBoxExt.PrintExceptionRec(ex));
            }
        }
        private static void SystemEvents_PowerModeChanged(object sender, PowerModeChangedEventArgs e) {
            try {
                System.Diagnostics.Trace.WriteLine("[System Events]: Power Mode Changed= " + e.Mode.ToString());

                if (PowerModeChanged != null) {
                    PowerModeChanged(sender, e);
                }

                System.Diagnostics.Trace.Flush();
            }
            catch (Exception ex) {
                System.Diagnostics.Trace.WriteLine(AdvMessageBoxExt.PrintExceptionRec(ex));
            }
        }
        private static void SystemEvents_SessionEnding(object sender, SessionEndingEventArgs e) {
            try {

                System.Diagnostics.Trace.WriteLine(string.Format("[System Events]: Session Ending= {0}", e.Reason));
                System.Diagnostics.Trace.Flush();

            }
            catch (Exception ex) {
                System.Diagnostics.Trace.WriteLine(AdvMessageBoxExt.PrintExceptionRec(ex));
            }
        }
        private static void AdvMessageBox_BeforeShow(object sender, AdvMessageBoxEventArgs e) {
            try {

                // An error box is cancelled when Count is above 0, so repeated errors do not open
                // more dialogs.
                if (e.Count > 0 && e.Icontype == AdvMessageBoxIcon.Error) {
                    e.Cancel = true;
                }

            }
            catch (Exception ex) {
                System.Diagnostics.Trace.WriteLine(AdvMessageBox.PrintExceptionRec(ex));
            }
        }
        #endregion

        #region Misc methods >>> ...
        private static void Application_ApplicationExit(object sender, EventArgs e) {
            try {

                // ApplicationExit, ProcessExit and DomainUnload can all fire; the IsClosing check
                // lets the cleanup run only once.
                if (!IsClosing) {
                    ApplicationClosing();
                }

            }
            catch (Exception ex) {
                try {
                    System.Diagnostics.Trace.WriteLine(AdvMessageBoxExt.PrintExceptionRec(ex));
                }
                catch (Exception) {
                    try {
                        // nothing more can be done
                    }
                    catch {
                    }
                }
            }
        }
        public static void ApplicationClosing() {
            try {

                // Set first, so dialogs are suppressed and a re-entrant exit event does not repeat
                // the cleanup.
                IsClosing = true;

                System.Diagnostics.Trace.WriteLine("[Events]: Application Closing");

                // A new delegate for the same static method compares equal, so these lines remove
                // the handlers added in Init.
                SystemEvents.SessionEnding -= new SessionEndingEventHandler(SystemEvents_SessionEnding);
                SystemEvents.PowerModeChanged -= new PowerModeChangedEventHandler(SystemEvents_PowerModeChanged);
                SystemEvents.TimeChanged -= new EventHandler(SystemEvents_TimeChanged);
                if ((new PVersion(Environment.OSVersion.Version.Major, Environment.OSVersion.Version.Minor)) > (new PVersion(Globals.OSWin2000))) {
                    SystemEvents.SessionSwitch -= new SessionSwitchEventHandler(SystemEvents_SessionSwitch);
                }

                // Subscribers run after the system event handlers are removed and before the
                // closing log line.
                if (BeforeExitingApplication != null) {
                    BeforeExitingApplication(null, EventArgs.Empty);
                }

                System.Diagnostics.Trace.WriteLine("************** Closing **************" + Environment.NewLine);

            }
            catch (ThreadAbortException exTAbort) {
                // Note: May happen when closing the application
                System.Diagnostics.Trace.WriteLine("[Handled Exception]: " + AdvMessageBox.PrintExceptionRec(exTAbort));
            }
            catch (Exception ex) {
                AdvMessageBoxExt.Show(ex, "Error", AdvMessageBoxIcon.Error, false);
            }
        }
        private static void CurrentDomain_ProcessExit(object sender, EventArgs e) {
            try {

                if (!IsClosing) {
                    ApplicationClosing();
                }

            }
            catch (Exception ex) {
                try {
                    System.Diagnostics.Trace.WriteLine(AdvMessageBoxExt.PrintExceptionRec(ex));
                }
                catch (Exception) {
                    try {
                        // nothing more can be done
                    }
                    catch {
                    }
                }
            }
        }
        private static void CurrentDomain_DomainUnload(object sender, EventArgs e) {
            try {

                if (!IsClosing) {
                    ApplicationClosing();
                }

            }
            catch (Exception ex) {
                try {
                    System.Diagnostics.Trace.WriteLine(AdvMessageBoxExt.PrintExceptionRec(ex));
                }
                catch (Exception) {
                    try {
                        // nothing more can be done
                    }
                    catch {
                    }
                }
            }
        }
        private static void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e) {
            Exception ex = null;
            try {

                // Returns an empty string if the resource is missing, so the text is never null.
                string strMsg = e.IsTerminating ? GetResourceString("ErrUnhandledExceptionTerminating") : GetResourceString("ErrUnhandledException");
                ex = e.ExceptionObject as Exception;

                if (ex != null) {
                    System.Diagnostics.Trace.WriteLine(AdvMessageBoxExt.PrintExceptionRec(new PException(strMsg, ex)));
                    // For a terminating exception the shown exception is wrapped with the
                    // terminating message, since the process ends after this handler.
                    if (!e.IsTerminating) {
                        AdvMessageBoxExt.Show(ex, "Error", AdvMessageBoxIcon.Error, false);
                    }
                    else {
                        AdvMessageBoxExt.Show(new PException(strMsg, ex), "Fatal Error", AdvMessageBoxIcon.Error, false);
                    }
                }
                else {
                    // A non-Exception object is turned into text and wrapped so that it can still
                    // be logged and shown.
                    System.Diagnostics.Trace.WriteLine(AdvMessageBoxExt.PrintExceptionRec(new PException(strMsg, new PException(Convert.ToString(e.ExceptionObject)))));
                    AdvMessageBoxExt.Show(new PException(strMsg, new PException(Convert.ToString(e.ExceptionObject))), "Fatal Error", AdvMessageBoxIcon.Error, false);
                }

            }
            catch (Exception ex2) {
                try {
                    if (ex != null) {
                        System.Diagnostics.Trace.WriteLine(AdvMessageBoxExt.PrintExceptionRec(new PException(GetResourceString("ErrUnhandledExceptionTerminating"), ex)));
                    }
                    System.Diagnostics.Trace.WriteLine(AdvMessageBoxExt.PrintExceptionRec(ex2));
                }
                catch (Exception) {
                    try {
                        // nothing more can be done
                    }
                    catch {
                    }
                }
            }
        }
        private static void Application_ThreadException(object sender, System.Threading.ThreadExceptionEventArgs e) {
            try {

                System.Diagnostics.Trace.WriteLine(AdvMessageBoxExt.PrintExceptionRec(new PException(GetResourceString("ErrUnhandledException"), e.Exception)));
                AdvMessageBoxExt.Show(e.Exception, "Error", AdvMessageBoxIcon.Error, false);

            }
            catch (Exception ex) {
                try {
                    System.Diagnostics.Trace.WriteLine(AdvMessageBoxExt.PrintExceptionRec(new PException(GetResourceString("ErrUnhandledException"), e.Exception)));
                    System.Diagnostics.Trace.WriteLine(AdvMessageBoxExt.PrintExceptionRec(ex));
                }
                catch (Exception) {
                    try {
                        // nothing more can be done
                    }
                    catch {
                    }
                }
            }
        }
        #endregion

        #region GetMainInfo
        public static string GetMainInfo() {
            StringBuilder strBuilder = new StringBuilder();
            uint GdiUsage = 0;

            try {

                #region Main Information >>>
                strBuilder.AppendLine("Main Information");
                strBuilder.AppendLine("________________");
                strBuilder.AppendLine();

                strBuilder.AppendLine(string.Format("{2}{0} Version: {1}", Globals.ProductName, Version, Environment.NewLine));
                strBuilder.AppendLine();

                strBuilder.Append("Settings >>> ");
                strBuilder.AppendLine();
                PropertyInfo[] infos = typeof(KioskGlobals).GetProperties();
                Array.Sort(infos, new PropertyInfoComparer());
                foreach (PropertyInfo info in infos) {
                    // Properties whose names contain "password" or "developerkey" are left out of
                    // the report.
                    if (!info.Name.ToLower().Contains("password") && !info.Name.ToLower().Contains("developerkey")) {
                        // Only static properties are read, since the target passed is null.
                        strBuilder.AppendLine(string.Format(" {0}: {1}", info.Name, info.GetValue(null, null)));
                    }
                }
                strBuilder.AppendLine();
                strBuilder.AppendLine("GDI Info >>> ");
                try {

                    User32.GUIResourcesMode mode = User32.GUIResourcesMode.GR_GDIOBJECTS;
                    Process[] processes = Process.GetProcesses();
                    foreach (Process p in processes) {
                        try {
                            // Processes the caller cannot query throw and are skipped; they are
                            // not counted in the total.
                            uint result = User32.GetGuiResources(p, mode);

                            GdiUsage += result;

                            // Only processes above 1000 GDI objects are listed by name, to keep
                            // the report short; every process counts toward the total.
                            if (result > 1000) {
                                strBuilder.AppendLine(string.Format(" Process: {0}, GDI count: {1}", p.ProcessName, result));
                            }

                        }
                        catch (System.ComponentModel.Win32Exception) {
                        }
                        catch (Exception) {
                           
                        }
                        finally {
                            p.Dispose();
                        }
                    }
                    strBuilder.AppendLine(" Total GDI count (Windows Session): " + GdiUsage);

                    
                }
                catch (Exception ex) {
                    System.Diagnostics.Trace.WriteLine(AdvMessageBox.PrintExceptionRec(ex));
                }

                strBuilder.AppendLine();
                #endregion

            }
            catch (Exception ex) {
                strBuilder.AppendLine();
                strBuilder.AppendLine(string.Format("Exception: {0}", AdvMessageBox.PrintExceptionRec(ex)));
                System.Diagnostics.Trace.WriteLine("[Handled Exception]: " + AdvMessageBox.PrintExceptionRec(ex));
            }
            // Trim removes the trailing blank lines.
            return strBuilder.ToString().Trim();
        }
        #endregion

        #region Misc.
        public static void GetDPI(out float dpiX, out float dpiY) {
            // A hidden temporary form supplies a Graphics that reports the screen DPI; both are
            // disposed straight away.
            using (Form f = new Form()) {
                using (Graphics g = f.CreateGraphics()) {
                    dpiX = g.DpiX;
                    dpiY = g.DpiY;
                }
            }
        }
        #endregion

        #region Main Kiosk process functions >>> 
        public static string MainKioskProcessName {
            get {
                return "EIOBoardKioskPC";
            }
        }

        public static string MainKioskDebugProcessName {
            get {
                return MainKioskProcessName + ".vshost";    
            }
        }
        public static bool IsMainKioskProcessRunning
        {
            get
            {
                // Also matches the debug host name, so a copy running under the debugger counts as
                // running.
                return (Process.GetProcessesByName(MainKioskProcessName).Length > 0 || Process.GetProcessesByName(MainKioskDebugProcessName).Length > 0);
            }
        }
        public static string GetResourceString(string name) {
            return GetResourceString(name, language);

        }
        public static string GetResourceString(string name, Languages lang) {
            string str;
            if (lang == Languages.English) {
                str = global::KioskTray.Properties.Resources.ResourceManager.GetString(name);
            }
            else {
                // Any language other than English uses the "es-MX" resources.
                System.Globalization.CultureInfo esMX = new System.Globalization.CultureInfo("es-MX");
                str = global::KioskTray.Properties.Resources.ResourceManager.GetString(name, esMX);
            }
            return str == null ? string.Empty : str;
        }
        public static Languages language = Languages.English;
        /// <summary>
        /// Process.Start takes a URL or a file path and opens it with the shell.
        /// </summary>
        public static void LaunchURL(string url) {
            if (string.IsNullOrEmpty(url)) {
                return;
            }
            try {
                Process.Start(url);
            }
            catch (Exception ex) {
                AdvMessageBoxExt.Show(ex, "Error", AdvMessageBoxIcon.Error, false);
            }
        }

        public static bool StartMainKioskProcess() {
            if (IsMainKioskProcessRunning) {
                return true;
            }
            try {
                // Launches only the exe next to this tray's own executable. Returns false if it is
                // missing.
                string startProcess = Application.StartupPath + @"\" + MainKioskProcessName + ".exe";
                if (!File.Exists(startProcess)) {
                    return false;
                }
                LaunchURL(startProcess);
                // True means a start was attempted; LaunchURL handles its own errors, so a failed
                // start still returns true.
                return true;
            }
            catch (Exception ex) {
                Trace.WriteLine(AdvMessageBox.PrintExceptionRec(ex));
                return false;
            }
        }

        /// <summary>
        /// Asks each window to close. This does not wait for the process to exit; only an exception
        /// here falls back to a kill.
        /// </summary>
        public static void CloseMainKioskProcess() {
            try {
                Process[] processArray = Process.GetProcessesByName(MainKioskProcessName);
                if (processArray != null) {
                    foreach (Process p in processArray) {
                        p.CloseMainWindow();
                    }
                }

                processArray = Process.GetProcessesByName(MainKioskDebugProcessName);
                if (processArray != null) {
                    foreach (Process p in processArray) {
                        p.CloseMainWindow();
                    }
                }

            }
            catch (Exception ex) {
                Trace.WriteLine(AdvMessageBox.PrintExceptionRec(ex));
                KillMainKioskProcess();
            }
        }
        /// <summary>
        /// An exception stops the loop and any later processes are not killed; it is logged only.
        /// </summary>
        public static void KillMainKioskProcess() {
            try {
                Process[] processArray = Process.GetProcessesByName(MainKioskProcessName);
                if (processArray != null) {
                    foreach (Process p in processArray) {
                        p.Kill();
                    }
                }

                processArray = Process.GetProcessesByName(MainKioskDebugProcessName);
                if (processArray != null) {
                    foreach (Process p in processArray) {
                        p.Kill();
                    }
                }

            }
            catch (Exception ex) {
                Trace.WriteLine(AdvMessageBox.PrintExceptionRec(ex));
            }
        }
        #endregion
    }
}
