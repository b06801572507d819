using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;

using HelperLibrary;

using DAEIOBoard;

namespace KioskTray
{
    public class AdvMessageBoxExt {
        /// <summary>
        /// Logs the exception chain first, then shows it unless suppressed. IgnoreSuppressMessage
        /// skips every suppression check, including the closing check.
        /// </summary>
        public static void Show(Exception Ex, string Title = "Error", AdvMessageBoxIcon Icon = AdvMessageBoxIcon.Error, bool IgnoreSuppressMessage = false) {
            string msg = string.Empty;
            try {
                // Built before the dialog so the fallback MessageBox in the catch can still show
                // the text if AdvMessageBox fails.
                msg = PrintExceptionRec(Ex);
                
                System.Diagnostics.Trace.WriteLine(string.Format("[Handled Exception]{0}: {1}", Title, msg));
                
                if (!IgnoreSuppressMessage) {
                    // No dialogs once closing has begun; a modal box here could hold up shutdown.
                    if (KioskGlobals.IsClosing) {
                        return;
                    }
                    if (ProgramSettings.SuppressMessages) {
                        return;
                    }
                    // Connection errors are matched anywhere in the InnerException chain, so a
                    // wrapped WebException or SocketException is also silenced.
                    if (ProgramSettings.SuppressConnectionErrors) {
                        if (HasTException(Ex, typeof(WebException)) || HasTException(Ex, typeof(SocketException))) {
                            return;
                        }
                    }
                    // Thread aborts are matched through the whole chain;
                    // AppDomainUnloadedException only when it is the outer exception.
                    if (HasTException(Ex, typeof(ThreadAbortException)) || Ex is AppDomainUnloadedException) {
                        return;
                    }
                    // Note: { System.AccessViolationException: Attempted to read or write protected memory. This is often an indication that other memory is corrupt }
                    if (Ex is AccessViolationException && Ex.Message == "Attempted to read or write protected memory. This is often an indication that other memory is corrupt.") {
                        return;
                    }
                }
                
                AdvMessageBox amb = new AdvMessageBox() {
                    StrExceptionRec = msg
                };
                // The product name is appended, e.g. "Error" becomes "Error (<ProductName>)".
                amb.Init(Ex, Title + string.Format(" ({0})", Globals.ProductName), Icon);
                amb.ShowDialog();
            }
            catch (Exception ex) {
                System.Diagnostics.Trace.WriteLine("[Partially Handled Exception]: " + PrintExceptionRec(ex));
                try {
                    // With an empty msg, nothing is shown and the original error only reaches the
                    // log.
                    if (!string.IsNullOrEmpty(msg)) {
                        System.Windows.Forms.MessageBox.Show(msg, Title);
                    }
                }
                catch (Exception exDisplayMessage) {
                    System.Diagnostics.Trace.WriteLine("[Unhandled Exception]: " + PrintExceptionRec(exDisplayMessage));
                }
            }
        }
        /// <summary>
        /// The default is true, so plain messages always show unless the caller passes false.
        /// </summary>
        public static void Show(String Message, String Title = "Info", AdvMessageBoxIcon Icon = AdvMessageBoxIcon.Information, bool IgnoreSuppressMessage = true) {
            try {
                System.Diagnostics.Trace.WriteLine(string.Format("[Handled Exception]{0}: {1}", Title, Message));

                // Only an Error-icon message is suppressed, and only when the caller opts in and
                // SuppressMessages is set.
                if (!IgnoreSuppressMessage && Icon == AdvMessageBoxIcon.Error && ProgramSettings.SuppressMessages) {
                    return;
                }

                AdvMessageBox amb = new AdvMessageBox();
                amb.Init(Message, Title + string.Format(" ({0})", Globals.ProductName), Icon);
                amb.ShowDialog();
            }
            catch (Exception ex) {
                System.Diagnostics.Trace.WriteLine("[Partially Handled Exception]: " + PrintExceptionRec(ex));
                try {
                    System.Windows.Forms.MessageBox.Show(Message, Title);
                }
                catch (Exception exDisplayMessage) {
                    System.Diagnostics.Trace.WriteLine("[Unhandled Exception]: " + PrintExceptionRec(exDisplayMessage));
                }
            }
        }
        public static string PrintExceptionRec(Exception ex) {
            return AdvMessageBox.PrintExceptionRec(ex);
        }
        /// <summary>
        /// True when any exception in the InnerException chain is of this type or derives from it.
        /// A null ex gives false.
        /// </summary>
        public static bool HasTException(Exception ex, Type type) {
            for (Exception iEx = ex; iEx != null; iEx = iEx.InnerException) {
                Type exType = iEx.GetType();
                Type exBaseType = exType.BaseType;
                if (exType == type) {
                    return true;
                }
                // Walks up the base types so that a subclass counts too.
                while (exBaseType != null) {
                    if (exBaseType == type) {
                        return true;
                    }
                    exBaseType = exBaseType.BaseType;
                }
            }
            return false;
        }
    }

    [Serializable()]
    public class NonEmailedException : Exception {
        public NonEmailedException() : base() {
        }
        public NonEmailedException(string message) : base(message) {
        }
        public NonEmailedException(string message, Exception inner) : base(message, inner) {
        }
        protected NonEmailedException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context) {
        }
    }
}
