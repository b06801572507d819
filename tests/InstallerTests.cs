using System;
using System.Collections.Generic;
using System.Drawing;
using System.Net;
using System.Reflection;
using System.Windows.Forms;
using EBInstaller;
using HelperLibrary;
using Microsoft.Win32;
using Xunit;
using static Tests.TestHelpers;

namespace Tests
{
    public class InstallerTests
    {
        /// <summary>
        /// The key name is static, so it is set before each session, and it stays set for any later
        /// test.
        /// </summary>
        private static InstallationSession NewSession()
        {
            InstallationSession.InstallationInfoKeyName = @"HKEY_CURRENT_USER\Software\Sytaria\InstallerTests";
            return new InstallationSession(EBInterfaces.Database);
        }

        /// <summary>
        /// The licence server's stand-in refuses with a WebException; on Mono the session's own
        /// encryption (PasswordDeriveBytes.CryptDeriveKey) is not supported and fails first.
        /// </summary>
        private static void AssertRefused(Action call)
        {
            var ex = Record.Exception(call);
            // A call that threw nothing gets the reason "no exception" instead of a null message.
            Assert.True(ex is WebException || ex is NotSupportedException, ex?.ToString() ?? "no exception");
        }

        [Fact]
        public void InstallationInfo_RoundTripsThroughItsString()
        {
            // Field 4 decides IsUpgrade: 11 is an upgrade and 1 is not. Field 5 parses to Version
            // 2.1.0, the last field gives InstallationHistorySys 42, and ToString rebuilds the
            // same string.
            var info = new InstallationInfo("CODE|7|Clinic|11|2.1.0|PC|DEV|KEY|601|nurse|42");
            Assert.True(info.IsUpgrade);
            Assert.Equal(new Version(2, 1, 0), info.EBVersion);
            Assert.Equal(42, info.InstallationHistorySys);
            Assert.Equal("CODE|7|Clinic|11|2.1.0|PC|DEV|KEY|601|nurse|42", info.ToString());
            Assert.False(new InstallationInfo("CODE|7|Clinic|1|2.1.0").IsUpgrade);

            var ex = new InstallationInfoEx(info, EBInterfaces.Database);
            // The extended form adds the interface as one more field, 0 for EBInterfaces.Database.
            // Parsing it back gives both the interface and the user name, "nurse", from field 10.
            Assert.Equal(info.ToString() + "|0", ex.ToString());
            var parsed = new InstallationInfoEx(ex.ToString());
            Assert.Equal(EBInterfaces.Database, parsed.EBInterface);
            Assert.Equal("nurse", parsed.UserName);

            // Without a version (too few fields): written with an empty field, copied and read back.
            var copy = new InstallationInfoEx(new InstallationInfo("CODE|7|Clinic"));
            // Trace: three given fields, then 1 in field 4, six empty fields (5 to 10), and 0 for
            // field 11 and for the interface, twelve fields in all.
            Assert.Equal("CODE|7|Clinic|1|||||||0|0", copy.ToString());
            Assert.Null(copy.EBVersion);
        }

        [Fact]
        public void Session_DeviceIdRegistryAndSessionChecks()
        {
            using (var session = NewSession())
            {
                var macs = HardwareInfo.GetMacAddresses(null);
                Assert.True(session.DeviceID.Length <= 50);
                // The last characters of the device ID equal the first MAC address, cut to at most
                // 50 characters.
                Assert.StartsWith(macs[0].Substring(0, Math.Min(macs[0].Length, 50)), session.DeviceID.Substring(session.DeviceID.Length - Math.Min(macs[0].Length, 50)));

                Assert.True(session.CanWriteToRegistry());
                // Saving when no info is held writes an empty value, and reading it back gives
                // null.
                session.SaveInstallationInfoToRegistry();
                Assert.Equal(string.Empty, Registry.GetValue(InstallationSession.InstallationInfoKeyName, session.InstallationInfoKeyValue, null));
                Assert.Null(session.GetRegistryInstallationInfo());
                // A non-empty value is written so the delete has something to remove.
                Registry.SetValue(InstallationSession.InstallationInfoKeyName, session.InstallationInfoKeyValue, "x");
                session.DeleteInstallationInfoFromRegistry();
                Assert.Null(session.GetRegistryInstallationInfo());

                Assert.Equal("You must start the session first", Assert.Throws<Exception>(() => session.UpdateInstallStatus(InstallStatus.InstalledSuccessfully)).Message);
                // This exact-type check passes only for a plain Exception, not a subclass.
                Assert.Throws<Exception>(() => session.UpdateInstallStatusUsingMAC(InstallStatus.InstalledSuccessfully));
            }
        }

        [Fact]
        public void ActivationAndTrialCalls_AreRefused()
        {
            using (var session = NewSession())
            {
                AssertRefused(() => session.StartSession("REG-CODE", new Version(1, 0)));
                AssertRefused(() => session.GetTrialDaysLeft());
                AssertRefused(() => session.InsertUpdateTrialSession(new Version(1, 0), string.Empty));
                // Unlike the InstalledSuccessfully call above, which fails with a plain Exception
                // before any session, Repair goes on to the refused server call.
                AssertRefused(() => session.UpdateInstallStatusUsingMAC(InstallStatus.Repair));
                // No refused call leaves the session opened.
                Assert.False(session.IsSessionOpened);
            }
        }

        [Fact]
        public void FormTrial_ShowsTheTrialStateAndOpensActivationInItsMode()
        {
            using (var session = NewSession())
            {
                // 5 and 0 each give their own text and null gives none; only null leaves btnTrial
                // enabled.
                foreach (var days in new int?[] { 5, 0, null })
                {
                    using (var form = new FormTrial { InstSess = session, TrialDaysLeft = days })
                    {
                        form.Show();
                        var text = Get<RichTextBox>(form, "rtfErrorInfo").Text;
                        if (days == 5) Assert.Equal("Your Trial will be expired in 5 day(s)", text);
                        else if (days == 0) Assert.EndsWith("Device ID: " + session.DeviceID, text);
                        else Assert.Equal(string.Empty, text);
                        Assert.Equal(days == null, Get<Button>(form, "btnTrial").Enabled);
                    }
                }

                var modes = new List<FormActivation.FormMode>();
                var messages = new List<string>();
                // Each box's caption is recorded and the box is cancelled, so none blocks the
                // test.
                EventHandler<AdvMessageBoxEventArgs> cancelBoxes = (s, e) => { messages.Add(((Form)s).Text); e.Cancel = true; };
                AdvMessageBox.BeforeShow += cancelBoxes;
                // The timer's interval is 200 ms.
                var timer = new Timer { Interval = 200 };
                timer.Tick += (s, e) =>
                {
                    var activation = FormActivation.CurrentForm;
                    // Ticks before the activation form exists, after it closed or while it is
                    // hidden do nothing.
                    if (activation == null || activation.IsDisposed || !activation.Visible) return;
                    modes.Add(Get<FormActivation.FormMode>(activation, "formMode"));
                    var ok = Get<Button>(activation, "btnOK");
                    ok.PerformClick();
                    Get<TextBox>(activation, "txtRegistrationCode").Text = "REG-CODE";
                    ok.PerformClick();
                    Assert.True(activation.Visible);
                    activation.Close();
                };
                timer.Start();
                try
                {
                    using (var form = new FormTrial { InstSess = session, AppVersion = new Version(1, 0) })
                    {
                        form.Show();
                        // Activate opens the activation form in Full mode and Trial opens it in
                        // Trial mode; neither succeeds, so FormModeResult stays null.
                        Get<Button>(form, "btnActivate").PerformClick();
                        Get<Button>(form, "btnTrial").PerformClick();
                        Assert.Null(form.FormModeResult);
                    }
                }
                finally
                {
                    timer.Dispose();
                    AdvMessageBox.BeforeShow -= cancelBoxes;
                }
                Assert.Equal(new[] { FormActivation.FormMode.Full, FormActivation.FormMode.Trial }, modes.ToArray());
                // Full: the empty code, then the refused activation; Trial: two refused trials.
                Assert.Equal(4, messages.Count);
            }
        }
    }
}
