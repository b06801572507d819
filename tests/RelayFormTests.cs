using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using HelperLibrary.Keyboard;
using Microsoft.Win32;
using RelayFormApp;
using Xunit;
using static Tests.TestHelpers;

namespace Tests
{
    public class RelayFormTests
    {
        /// <summary>Runs the form's messages until the condition holds (async handlers finish on them).</summary>
        private static bool Pump(Func<bool> condition, int milliseconds = 15000)
        {
            var sw = Stopwatch.StartNew();
            while (!condition() && sw.ElapsedMilliseconds < milliseconds)
            {
                Application.DoEvents();
                Thread.Sleep(20);
            }
            return condition();
        }

        private static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        private static Process StartBoard(int port)
        {
            var exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "RelayBoard.exe");
            var board = Process.Start(new ProcessStartInfo("mono", "\"" + exe + "\" " + port) { UseShellExecute = false, RedirectStandardOutput = true });
            board.StandardOutput.ReadLine();
            return board;
        }

        private static frmRelay ShowForm(int port)
        {
            var form = new frmRelay { ActiveDeviceSys = 7 };
            form.RelaySettings.Add(new IOTDevice { IOTDeviceSys = 7, IOTDeviceName = "Front door", IpAddress = "127.0.0.1", Port = port.ToString() });
            form.Show();
            return form;
        }

        /// <summary>Asks the board directly, off the form's synchronization context.</summary>
        private static string BoardStates(int port) =>
            new AsynchronousClient().StartClient("127.0.0.1", port, "{\"get\":\"relayStatus\"}").Resp;

        [Fact]
        public void StatusFireAdvancedCommandAndClose_AgainstTheBoard()
        {
            var port = FreePort();
            var board = StartBoard(port);
            try
            {
                using (var form = ShowForm(port))
                {
                    var relay1 = Get<Button>(form, "Relay1");
                    var relay3 = Get<Button>(form, "Relay3");
                    var response = Get<TextBox>(form, "lbl_Response");
                    Assert.Equal("This IP Address is valid.", response.Text);

                    Get<Button>(form, "RelayStatus").PerformClick();
                    Assert.True(Pump(() => relay1.Text == "Relay 1 Off"));
                    Assert.Equal(0, relay1.ImageIndex);

                    relay3.PerformClick();
                    Assert.True(Pump(() => relay3.Text == "Relay 3 On"));
                    Assert.Equal(1, relay3.ImageIndex);
                    Assert.Contains("\"relay3\":\"on\"", BoardStates(port));

                    var advCmd = Get<TextBox>(form, "advCmd");
                    Get<CheckBox>(form, "advMode").Checked = true;
                    Assert.True(advCmd.Visible && Get<Button>(form, "advRun").Visible);
                    advCmd.Text = "{\"relay5\":\"on\"}";
                    Get<Button>(form, "advRun").PerformClick();
                    Assert.True(Pump(() => Get<Button>(form, "Relay5").Text == "Relay 5 On"));
                    Assert.Contains("\"relay5\":\"on\"", response.Text);
                    advCmd.Text = "{\"relay5\":\"off\"}";
                    typeof(frmRelay).GetMethod("advCmd_KeyPress", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(form, new object[] { advCmd, new KeyPressEventArgs('\r') });
                    Assert.True(Pump(() => Get<Button>(form, "Relay5").Text == "Relay 5 Off"));

                    typeof(frmRelay).GetField("AreRelaysOpen", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(form, true);
                    Get<CheckBox>(form, "relayCondition").Checked = false;
                    Get<NumericUpDown>(form, "numRelayTerminal").Value = 4;
                    Get<Button>(form, "CloseAll").PerformClick();
                    Assert.Equal(DialogResult.OK, form.DialogResult);
                    Assert.Equal("Front door", form.SelectedRelay.IOTDeviceName);
                    Assert.Equal("4", form.SelectedRelay.Terminal);
                    Assert.True(Pump(() => Enumerable.Range(1, 8).All(i => BoardStates(port).Contains("\"relay" + i + "\":\"on\""))));
                }
            }
            finally
            {
                board.Kill();
            }
        }

        [Fact]
        public void Status_AsksForAnAddress()
        {
            using (var form = ShowForm(502))
            {
                Get<TextBox>(form, "txtRelayIPAddr").Text = "";
                Get<Button>(form, "RelayStatus").PerformClick();
                Assert.Equal("Provide a valid IP Address and Port Number.", Get<TextBox>(form, "lbl_Response").Text);
            }
        }

        [Fact]
        public void DeviceList_SelectUpdateAddAndDelete()
        {
            using (var form = ShowForm(502))
            {
                var combo = Get<ComboBox>(form, "cmbDeviceIP");
                var name = Get<TextBox>(form, "txtRelayName");
                var address = Get<TextBox>(form, "txtRelayIPAddr");
                var update = Get<Button>(form, "btnUpdateRelay");
                Assert.Equal(1, combo.SelectedIndex);
                Assert.Equal("Front door", name.Text);
                Assert.Equal(502m, Get<NumericUpDown>(form, "numPrtNumber").Value);

                name.Text = "Main door";
                update.PerformClick();
                Assert.Equal(2, form.RelaySettings.Count);
                Assert.Equal("Main door", form.RelaySettings[1].IOTDeviceName);

                combo.SelectedIndex = 0;
                name.Text = "Side door";
                address.Text = "not-an-address";
                update.PerformClick();
                Assert.Equal(3, form.RelaySettings.Count);
                Assert.Equal(2, combo.SelectedIndex);
                Assert.Equal("Invalid IP Address entered.", Get<TextBox>(form, "lbl_Response").Text);

                // Side door is the last board: Mono's ComboBox throws while the shorter list is
                // rebound, so the return to the placeholder is only seen on Windows.
                Get<Button>(form, "btnDeleteRelay").PerformClick();
                Assert.Equal("Side door", form.DeleteRelays.Single().IOTDeviceName);
                Assert.Equal(2, form.RelaySettings.Count);
            }
        }

        [Fact]
        public void Keyboard_RaisesEachKeyAndShiftAndCapsLockToggle()
        {
            using (var form = ShowForm(502))
            {
                var keyboard = Get<KeyboardControl>(form, "kybdRelayManager");
                Func<string, Button> key = text => keyboard.Controls.OfType<Button>().First(b => ((KeyboardKey)b.Tag).Text == text);
                var pressed = new System.Collections.Generic.List<KeyboardKey>();
                keyboard.KeyboardKeyClick += (s, e) => pressed.Add(e.KeyboardKey);

                key("a").PerformClick();
                key("Shift").PerformClick();
                Assert.True(keyboard.IsShiftPressed);
                Assert.Equal("B", key("b").Text);
                key("Shift").PerformClick();
                key("Caps Lock").PerformClick();
                Assert.False(keyboard.IsShiftPressed);
                Assert.True(keyboard.IsCapsLockPressed);
                key("9").PerformClick();

                Assert.Equal(new[] { "a", "Shift", "Shift", "Caps Lock", "9" }, pressed.Select(k => k.Text).ToArray());
                Assert.Equal(KeyboardControl.AdvancedKeyType.Standard, pressed[0].KeyType);
                Assert.Equal(KeyboardControl.AdvancedKeyType.Shift, pressed[1].KeyType);
                Assert.Equal("{(}", pressed[4].UpperValue);
            }
        }

        [Fact]
        public void DeviceTable_WritesAFullDeviceAndOnlyIntoExistingKeys()
        {
            Registry.CurrentUser.DeleteSubKeyTree(@"SOFTWARE\Sytaria\EIOBoardKiosk\Relay", false);
            var table = new DeviceTbl();
            table.WriteSubKeyValue("CurrentValue", "on", true);
            Assert.Null(Registry.CurrentUser.OpenSubKey(@"SOFTWARE\Sytaria\EIOBoardKiosk\Relay"));

            table.SetDevices(new IOTDevice { IOTDeviceName = "Front door", IpAddress = "127.0.0.1", Port = "502", Terminal = "3", DeviceTypeId = "1", CurrentValue = "off" });
            table.WriteSubKeyValue("CurrentValue", "on", true);
            using (var key = Registry.CurrentUser.OpenSubKey(@"SOFTWARE\Sytaria\EIOBoardKiosk\Relay"))
            {
                Assert.Equal("Front door", key.GetValue("Device Name"));
                Assert.Equal("502", key.GetValue("Port Address"));
                Assert.Equal("3", key.GetValue("Relay Terminal"));
                Assert.Equal("on", key.GetValue("CurrentValue"));
            }
            Registry.CurrentUser.DeleteSubKeyTree(@"SOFTWARE\Sytaria\EIOBoardKiosk\Relay", false);
        }
    }
}
