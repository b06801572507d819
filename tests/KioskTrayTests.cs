/*
 * Tests the kiosk tray program in two ways: two tests start the built tray program under mono and
 * watch its log and the kiosk process it launches, and the others drive the service, tray form,
 * settings, message boxes and info report inside the test host. RecordingCallback stands in for
 * the client side of the service and collects each callback into lists that the asserts read. The
 * tests share process-wide state: the current user's registry settings, the TWAIN_SOURCES_FOLDER
 * variable, Trace listeners and the static closing flag. That is why several of them put things
 * back in finally blocks or at their end.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Reflection;
using System.Windows.Forms;
using HelperLibrary;
using KioskTray;
using Microsoft.Win32;
using TwainDotNet;
using Xunit;
using ZXing;

namespace Tests
{
    public class KioskTrayTests
    {
        /// <summary>
        /// ClientChannel supplies the Call and Close that register this object with a real service,
        /// as the callback test does. ExitApplication and ActivateApplication land in Messages as
        /// marker strings, so one list shows their order next to the logged messages.
        /// </summary>
        private class RecordingCallback : ClientChannel, IEBServiceCallback
        {
            public readonly List<string> Messages = new List<string>();
            public readonly List<string> Errors = new List<string>();
            public readonly List<DeviceState> States = new List<DeviceState>();
            public readonly List<string[]> Scans = new List<string[]>();
            /// <summary>
            /// Stays null until SourceNamesReady runs, and each call replaces the list instead of
            /// adding to it.
            /// </summary>
            public List<string> Sources;
            public void ErrorOccured(string message, string details) => Errors.Add(message);
            public void MessageLogged(string message) => Messages.Add(message);
            public void ExitApplication() => Messages.Add("ExitApplication");
            public void ActivateApplication() => Messages.Add("ActivateApplication");
            /// <summary>
            /// Only the two barcode strings are kept and the images are dropped, so each entry is
            /// the pair { 1D, 2D }.
            /// </summary>
            public void IDCardScannerScanningComplete(string strTopImage, string strBottomImage, string barcode1D, string barcode2D) => Scans.Add(new[] { barcode1D, barcode2D });
            public void IDCardScannerDeviceState(DeviceState e) => States.Add(e);
            public void SourceNamesReady(List<string> devicesList) => Sources = devicesList;
        }

        /// <summary>RegisterCallback needs a WCF call; this sets the callback directly.</summary>
        private class ServiceWithCallback : EBService
        {
            public ServiceWithCallback(IEBServiceCallback callback) { ShCallback = callback; }
        }

        /// <summary>
        /// Keeps each Write and WriteLine as its own entry, so a test can look for one message by
        /// its prefix without parsing a stream.
        /// </summary>
        private class RecordingListener : TraceListener
        {
            public readonly List<string> Lines = new List<string>();
            public override void Write(string message) => Lines.Add(message);
            public override void WriteLine(string message) => Lines.Add(message);
        }

        /// <summary>
        /// Deletes every value under the kiosk's key but keeps the key, and does nothing when the
        /// key is missing; afterwards the settings read their defaults, as the settings test
        /// checks.
        /// </summary>
        private static void ClearSettings()
        {
            using (var key = Registry.CurrentUser.OpenSubKey(@"Software\Sytaria\EIOBoardKiosk", true))
                if (key != null) foreach (var name in key.GetValueNames()) key.DeleteValue(name);
        }

        /// <summary>
        /// Draws a PDF417 symbol at (50,20) sized 600x200 and a Code 128 symbol at (100,350) sized
        /// 500x120 on a white card; the first ends at y 220, so the two don't overlap. The scanning
        /// tests expect them back as barcode1D and barcode2D.
        /// </summary>
        private static Bitmap Card(string code128, string pdf417)
        {
            var card = new Bitmap(700, 500);
            using (var g = Graphics.FromImage(card))
            {
                g.Clear(Color.White);
                var writer = new BarcodeWriter { Format = BarcodeFormat.PDF_417, Options = { Width = 600, Height = 200, Margin = 10 } };
                g.DrawImage(writer.Write(pdf417), 50, 20);
                writer = new BarcodeWriter { Format = BarcodeFormat.CODE_128, Options = { Width = 500, Height = 120, Margin = 10 } };
                g.DrawImage(writer.Write(code128), 100, 350);
            }
            return card;
        }

        /// <summary>The tray program as the README starts it, with the kiosk program beside it.</summary>
        private static Process StartTray(string workingFolder)
        {
            // The path is built from the repo root, the build configuration and the net48 target;
            // the working folder given here is where the test then looks for the session log.
            var exe = Path.Combine(TestHelpers.RepoRoot, "KioskTray", "bin", TestHelpers.Configuration, "net48", "KioskTray.exe");
            return Process.Start(new ProcessStartInfo("mono", "\"" + exe + "\"") { WorkingDirectory = workingFolder, UseShellExecute = false });
        }

        /// <summary>
        /// Ends the kiosk program with the tray's own kill while the tray, its parent, is there to
        /// reap it (Mono still finds an unreaped one by name), then the tray by its process id.
        /// </summary>
        private static void StopTray(Process tray)
        {
            KioskGlobals.KillMainKioskProcess();
            TestHelpers.WaitFor(() => !KioskGlobals.IsMainKioskProcessRunning);
            // The tray may already have ended, and Process.Kill on an exited process throws.
            if (!tray.HasExited) tray.Kill();
        }

        [Fact]
        public void Start_WritesTheLogOpensTheHostAndStartsTheMainKioskProgram()
        {
            var dir = TestHelpers.NewTempFolder();
            var tray = StartTray(dir);
            try
            {
                var log = Path.Combine(dir, "KioskTraySession.log");
                // The log is written by another process, so this polls: first until the file
                // exists, then until the endpoint line has reached it.
                Assert.True(TestHelpers.WaitFor(() => File.Exists(log) && File.ReadAllText(log).Contains("Endpoint address:\tnet.pipe://localhost/EBKioskService")));
                Assert.True(TestHelpers.WaitFor(() => KioskGlobals.IsMainKioskProcessRunning));
                Assert.False(tray.HasExited);
            }
            finally
            {
                // Runs even when an assert fails, so no kiosk process is left behind for the tests
                // that count kiosk processes by name.
                StopTray(tray);
            }
        }

        /// <summary>
        /// The tray program's own Load starts the kiosk program; the form shown here, in the test
        /// host, looks for it beside the host (Application.StartupPath), so it only finds it running.
        /// </summary>
        [Fact]
        public void TrayMenu_LaunchActivatesTheKioskAndExitClosesIt()
        {
            var tray = StartTray(TestHelpers.NewTempFolder());
            var callback = new RecordingCallback();
            var form = new TrayForm();
            try
            {
                // The separately started tray launches the kiosk; it must be up, and it must be
                // the only instance, before the form in this host is used.
                Assert.True(TestHelpers.WaitFor(() => KioskGlobals.IsMainKioskProcessRunning));
                Assert.Single(Process.GetProcessesByName(KioskGlobals.MainKioskProcessName));
                form.Show();
                // The form's private service has no client connected here, so the recorder is put
                // in as its callback by reflection to catch what the menu items send.
                var service = (EBService)typeof(TrayForm).GetField("ebService", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);
                typeof(EBService).GetProperty("ShCallback").SetValue(service, callback);
                var menu = (ContextMenuStrip)typeof(TrayForm).GetField("contextMenuStrip", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);

                // No kiosk program lies beside the test host, so true means it was found running.
                Assert.True(KioskGlobals.StartMainKioskProcess());
                // The first menu item should activate the running kiosk without starting a second
                // one, which the next assert checks.
                menu.Items[0].PerformClick();
                Assert.Single(Process.GetProcessesByName(KioskGlobals.MainKioskProcessName));
                // The second menu item should end the kiosk, send ExitApplication and set the
                // closing flag.
                menu.Items[1].PerformClick();
                Assert.True(TestHelpers.WaitFor(() => !KioskGlobals.IsMainKioskProcessRunning));

                Assert.Equal(new[] { "ActivateApplication", "ExitApplication" }, callback.Messages.ToArray());
                Assert.True(KioskGlobals.IsClosing);
            }
            finally
            {
                StopTray(tray);
                // The closing flag is static, and the message box code reads it to hide errors, so
                // leaving it set would change the error test.
                KioskGlobals.isClosing = false;
                form.Dispose();
                // Application.Exit posted a quit to this thread; a throwaway dialog takes it, so
                // later tests' dialogs run their own loops.
                using (var drain = new Form())
                {
                    // Closing on Shown ends the dialog's loop right after it has consumed the
                    // pending quit message.
                    drain.Shown += (s, e) => drain.Close();
                    drain.ShowDialog();
                }
            }
        }

        [Fact]
        public void Scanning_SendsTheCardsBarcodesRestartsOnAnErrorAndStops()
        {
            var sources = TestHelpers.NewTempFolder();
            // The scanner library reads its sources from this folder: each subfolder is a source,
            // and an image file inside it is a page waiting to be scanned.
            Environment.SetEnvironmentVariable("TWAIN_SOURCES_FOLDER", sources);
            var feeder = Directory.CreateDirectory(Path.Combine(sources, "Card")).FullName;
            Directory.CreateDirectory(Path.Combine(sources, "Other"));
            Card("DL12345678", "ANSI 636000 DAQ12345678").Save(Path.Combine(feeder, "card.png"));
            // Stored in the registry, so the service picks the Card source when it starts the
            // device.
            ProgramSettings.IDCardScannerSourceName = "Card";

            var callback = new RecordingCallback();
            using (var form = new Form())
            {
                // Forces the form's handle to exist before the service is given the form as
                // MainForm.
                form.CreateControl();
                var service = new ServiceWithCallback(callback) { MainForm = form };

                // Before IDCardScannerStartDevice, Scan reports no device state at all.
                service.Scan();
                Assert.Empty(callback.States);

                service.IDCardScannerStartDevice();
                service.Scan();
                // One page gives one scan with both barcodes, the 1D text first, and the states
                // Connected, Scan, Ready in that order.
                Assert.Equal(new[] { "DL12345678", "ANSI 636000 DAQ12345678" }, callback.Scans.Single());
                Assert.Equal(new[] { DeviceState.Connected, DeviceState.Scan, DeviceState.Ready }, callback.States.ToArray());
                // The scanned page file is used up, so the feeder folder is empty and can be
                // deleted next.
                Assert.False(File.Exists(Path.Combine(feeder, "card.png")));

                // With the selected source gone, the next Scan should report an error naming it
                // and restart monitoring, logging a stop and then a start.
                Directory.Delete(feeder);
                callback.Messages.Clear();
                service.Scan();
                Assert.Contains(callback.Errors, e => e.Contains("Card"));
                Assert.Contains("[IdCardScanner]: Stop Monitoring Id Card Scanner Device", callback.Messages);
                Assert.Contains("[IdCardScanner]: Start Monitoring Id Card Scanner Device", callback.Messages);

                service.GetSourceNames();
                // Only the folder that still exists is reported as a source.
                Assert.Equal(new[] { "Other" }, callback.Sources);

                service.IDCardScannerStopDevice();
                callback.States.Clear();
                // After IDCardScannerStopDevice, a Scan should again report no state.
                service.Scan();
                Assert.Empty(callback.States);
            }
            Environment.SetEnvironmentVariable("TWAIN_SOURCES_FOLDER", null);
        }

        [Fact]
        public void ScanTimer_RunsOnAfterAPassThatFails()
        {
            var sources = TestHelpers.NewTempFolder();
            Environment.SetEnvironmentVariable("TWAIN_SOURCES_FOLDER", sources);
            var feeder = Directory.CreateDirectory(Path.Combine(sources, "Card")).FullName;
            Card("DL12345678", "ANSI 636000 DAQ12345678").Save(Path.Combine(feeder, "card.png"));
            ProgramSettings.IDCardScannerSourceName = "Card";
            // The log's folder is gone, so the pass's trace lines and its error report all throw.
            var log = new TextLogWriterTraceListener(Path.Combine(sources, "gone", "KioskTraySession.log"), "log");
            using (var host = new Form())
            using (var tray = new TrayForm())
            {
                host.CreateControl();
                // The service is started here and then swapped in for the tray form's own service,
                // so the tick works against this device.
                var service = new ServiceWithCallback(new RecordingCallback()) { MainForm = host };
                service.IDCardScannerStartDevice();
                typeof(TrayForm).GetField("ebService", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(tray, service);
                var timer = TestHelpers.Get<Timer>(tray, "timerScan");
                // Started so the assert can show whether a failing tick leaves the timer running.
                timer.Start();
                Trace.Listeners.Add(log);
                try
                {
                    // Reflection wraps anything the tick throws in TargetInvocationException; it
                    // is caught so the assert on the timer still runs.
                    typeof(TrayForm).GetMethod("timerScan_Tick", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(tray, new object[] { timer, EventArgs.Empty });
                }
                catch (TargetInvocationException) { }
                finally { Trace.Listeners.Remove(log); }
                // The timer must still be enabled after a pass that threw.
                Assert.True(timer.Enabled);
                timer.Stop();
            }
            Environment.SetEnvironmentVariable("TWAIN_SOURCES_FOLDER", null);
        }

        [Fact]
        public void Callback_AnEarlierClientLeavingKeepsTheLaterRegistration()
        {
            var service = new EBService();
            var first = new RecordingCallback();
            var second = new RecordingCallback();
            // The first client registers, then the second; the first unregistering and closing
            // must leave the second in place, and only the second closing leaves none registered.
            first.Call(service.RegisterCallback);
            second.Call(service.RegisterCallback);
            first.Call(service.UnregisterCallback);
            first.Close();
            Assert.Same(second, service.ShCallback);
            second.Close();
            Assert.False(service.IsCallbackRegistered());
        }

        [Fact]
        public void Settings_ReadDefaultsRoundTripAndFallBackToGreyScale()
        {
            ClearSettings();
            // With every value deleted, these are the defaults the program reads.
            Assert.True(ProgramSettings.SuppressConnectionErrors);
            Assert.True(ProgramSettings.SuppressMessages);
            Assert.False(ProgramSettings.EnableIDCardScanner);
            Assert.True(ProgramSettings.EnableLogging);
            Assert.Equal("", ProgramSettings.IDCardScannerSourceName);
            Assert.Equal(ColourSetting.GreyScale, ProgramSettings.IDCardScannerColorSetting);
            Assert.Equal(300, ProgramSettings.IDCardScannerDpi);

            ProgramSettings.SuppressMessages = false;
            ProgramSettings.EnableIDCardScanner = true;
            ProgramSettings.IDCardScannerSourceName = "Front";
            ProgramSettings.IDCardScannerColorSetting = ColourSetting.Colour;
            ProgramSettings.IDCardScannerDpi = 600;
            Assert.False(ProgramSettings.SuppressMessages);
            Assert.True(ProgramSettings.EnableIDCardScanner);
            Assert.Equal("Front", ProgramSettings.IDCardScannerSourceName);
            Assert.Equal(ColourSetting.Colour, ProgramSettings.IDCardScannerColorSetting);
            Assert.Equal(600, ProgramSettings.IDCardScannerDpi);

            // A stored value of -1 is outside the enum, and it must read back as GreyScale instead
            // of throwing.
            Registry.SetValue(ProgramSettings.EBRegistryKey, "IDCardScannerColorSetting", "-1");
            Assert.Equal(ColourSetting.GreyScale, ProgramSettings.IDCardScannerColorSetting);
            ClearSettings();
        }

        [Fact]
        public void Errors_AreLoggedAndShownUnlessSuppressed()
        {
            var shown = new List<string>();
            // Records each box's title and cancels it, so nothing is shown while the test runs.
            EventHandler<AdvMessageBoxEventArgs> recorder = (s, e) => { shown.Add(((Form)s).Text); e.Cancel = true; };
            var listener = new RecordingListener();
            Trace.Listeners.Add(listener);
            AdvMessageBox.BeforeShow += recorder;
            try
            {
                ClearSettings();
                ProgramSettings.SuppressMessages = false;

                AdvMessageBoxExt.Show(new InvalidOperationException("plain"), "Error");
                // The socket error inside the outer exception makes it count as a connection
                // error, which the cleared default setting hides.
                AdvMessageBoxExt.Show(new Exception("wrapped", new SocketException(10061)), "Error");
                KioskGlobals.isClosing = true;
                AdvMessageBoxExt.Show(new Exception("closing"), "Error");
                KioskGlobals.isClosing = false;
                ProgramSettings.SuppressMessages = true;
                AdvMessageBoxExt.Show(new Exception("suppressed"), "Error");
                AdvMessageBoxExt.Show(new Exception("forced"), "Warning", AdvMessageBoxIcon.Warning, true);

                // Only the plain error and the forced warning are shown: the connection error, the
                // one raised while closing and the one under SuppressMessages are hidden, and the
                // true argument forces the warning through. Every one of the five is still logged.
                Assert.Equal(new[] { "Error (EIOBoard Kiosk)", "Warning (EIOBoard Kiosk)" }, shown);
                foreach (var text in new[] { "plain", "wrapped", "closing", "suppressed", "forced" })
                    Assert.Contains(listener.Lines, l => l.StartsWith("[Handled Exception]") && l.Contains(text));
            }
            finally
            {
                AdvMessageBox.BeforeShow -= recorder;
                Trace.Listeners.Remove(listener);
                KioskGlobals.isClosing = false;
                ClearSettings();
            }

            var beforeShow = typeof(KioskGlobals).GetMethod("AdvMessageBox_BeforeShow", BindingFlags.NonPublic | BindingFlags.Static);
            var second = new AdvMessageBoxEventArgs { Count = 1, Icontype = AdvMessageBoxIcon.Error };
            var first = new AdvMessageBoxEventArgs { Count = 0, Icontype = AdvMessageBoxIcon.Error };
            // Run in reverse order to show that the decision rests on each box's Count, not on
            // call order: Count 1 is cancelled and Count 0 is not.
            beforeShow.Invoke(null, new object[] { null, second });
            beforeShow.Invoke(null, new object[] { null, first });
            Assert.True(second.Cancel);
            Assert.False(first.Cancel);
        }

        [Fact]
        public void GetMainInfo_ReportsVersionSettingsAndGdiTotal()
        {
            // The report has to hold the version line, the kiosk process name setting and the
            // session's GDI total label.
            var info = KioskGlobals.GetMainInfo();
            Assert.Contains("EIOBoard Kiosk Version: " + KioskGlobals.Version, info);
            Assert.Contains(" MainKioskProcessName: EIOBoardKioskPC", info);
            Assert.Contains("Total GDI count (Windows Session): ", info);
        }
    }
}
