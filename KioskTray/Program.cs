using System;
using System.Windows.Forms;
using System.Diagnostics;
using System.Net.Sockets;
using Microsoft.Win32;

using KioskTray;

namespace KioskTray
{
    static class Program {
        /// <summary>
        /// Counts processes with this process name; a count above 1 means another copy is running.
        /// Under the debug host the name ends in ".vshost", so copies under the plain name are
        /// counted as well.
        /// </summary>
        public static bool IsCurrentProcessAlreadyRunning
        {
            get
            {
                string appName;
                int count = 0;

                appName = Process.GetCurrentProcess().ProcessName;
                count += Process.GetProcessesByName(appName).Length;
                if (appName.EndsWith(".vshost"))
                {
                    count += Process.GetProcessesByName(appName.Replace(".vshost", "")).Length;
                }

                return count > 1;    
            }    
        }
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main() {
            // Only one tray per session; a second start exits before any handler or log file is
            // set up.
            if (IsCurrentProcessAlreadyRunning) {
                return;    
            }

            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            // Must run before the form is created so the exception handlers and the log listener
            // exist before the first error.
            KioskGlobals.Init();

            Application.Run(new TrayForm());

        }
    }
}    
