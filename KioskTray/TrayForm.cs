/*
 * Runs a hidden tray window that hosts EBService on a named pipe, starts the main kiosk process,
 * and drives scanning from a timer. On load it creates the service and gives it this form for
 * UI-thread marshalling. It then opens the ServiceHost and starts timerScan, whose ticks call
 * EBService.Scan. The tray icon and menu launch or activate the main process, or shut everything
 * down. Disposing the form disposes the service and closes the host.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.ServiceModel;
using System.Windows.Forms;

using HelperLibrary;
using TwainDotNet;

namespace KioskTray
{
    public enum Languages
    {
        Spanish = 0,
        English = 1
    }

    public partial class TrayForm : Form
    {
        [Browsable(false)]
        public virtual string BaseNetPipeServiceAddress { get { return @"net.pipe://localhost/{0}"; } }

        private ServiceHost shHost;

        EBService ebService;

        public TrayForm()
        {
            InitializeComponent();

            this.Disposed += TrayForm_Disposed;
        }

        /// <summary>
        /// If Close throws, Abort tears the host down without waiting for open channels.
        /// </summary>
        private void TrayForm_Disposed(object sender, EventArgs e)
        {
            ebService.Dispose();
            try
            {
                shHost?.Close();
            }
            catch (Exception ex)
            {
                Trace.WriteLine(ex.ToStringRecursive());
                shHost.Abort();
            }
            shHost = null;
        }

        private void TrayForm_Load(object sender, EventArgs e)
        {
            try
            {
                ebService = new EBService();
                ebService.MainForm = this;
                ebService.ExitTrayApplicationRequested += ebService_ExitTrayApplicationRequested;

                // Passing an instance to ServiceHost requires InstanceContextMode.Single, which
                // EBService declares.
                shHost = new ServiceHost(ebService, new Uri(string.Format(BaseNetPipeServiceAddress, "EBKioskService")));
                shHost.Open();
                foreach (var ep in shHost.Description.Endpoints)
                {
                    Trace.WriteLine(string.Format("Endpoint address:\t{0}", ep.Address));
                    Trace.WriteLine(string.Format("Endpoint binding:\t{0}", ep.Binding));
                    Trace.WriteLine(string.Format("Endpoint contract:\t{0}\n", ep.Contract.ContractType.Name));
                    Trace.WriteLine("");
                }

                Hide();

                if (!KioskGlobals.IsMainKioskProcessRunning)
                {
                    KioskGlobals.StartMainKioskProcess();
                }

                // Started last, so Scan runs only after the host is open and the main process has
                // been started.
                timerScan.Start();
            }
            catch (Exception ex)
            {
                Trace.WriteLine(ex.ToString());
            }
        }

        /// <summary>
        /// Raised when a client calls ExitTrayApplication; unlike the Exit menu item, this does not
        /// close the main kiosk process.
        /// </summary>
        private void ebService_ExitTrayApplicationRequested(object sender, EventArgs e)
        {
            KioskGlobals.ApplicationClosing();
            Application.Exit();
        }

        private void notifyIconTray_MouseDoubleClick(object sender, MouseEventArgs e)
        {
            launchMainProcessMenuItem_Click(sender, e);
        }

        private void launchMainProcessMenuItem_Click(object sender, EventArgs e)
        {
            try
            {
                KioskGlobals.StartMainKioskProcess();
                // Reaches the main process only if it has already registered its callback.
                ebService.ActivateApplication();
            }
            catch (Exception ex)
            {
                AdvMessageBoxExt.Show(ex, "Error");
            }
        }

        private void exitToolStripMenuItem_Click(object sender, EventArgs e)
        {
            try
            {
                // A failed exit request is shown to the user, and shutdown continues: close, kill,
                // then exit.
                try
                {
                    ebService.ExitApplication();
                }
                catch (Exception ex)
                {
                    AdvMessageBoxExt.Show(ex, "Error");
                }

                KioskGlobals.CloseMainKioskProcess();
                KioskGlobals.KillMainKioskProcess();
                KioskGlobals.ApplicationClosing();
                Application.Exit();
            }
            catch (Exception ex)
            {
                AdvMessageBoxExt.Show(ex, "Error");
            }
        }

        /// <summary>
        /// The timer is stopped during Scan so ticks cannot pile up; the next pass comes 5 s after
        /// this one ends, even when the pass failed. It is not restarted if closing began meanwhile.
        /// </summary>
        private void timerScan_Tick(object sender, EventArgs e)
        {
            try
            {
                if (KioskGlobals.IsClosing) return;

                timerScan.Stop();

                // WinForms timers tick on the UI thread, so start and stop calls made inside Scan
                // run directly rather than being re-posted.
                ebService?.Scan();

                if (KioskGlobals.IsClosing) return;
                timerScan.Start();
            }
            catch (Exception ex)
            {
                if (!KioskGlobals.IsClosing) timerScan.Start();
                Trace.WriteLine(ex.ToStringRecursive());
            }
        }

        private void timerTestIdCardScanner_Tick(object sender, EventArgs e)
        {
        }
    }
}
