/*
 * Drives the relay manager form and its network client against a relay board program started under
 * mono, and against one-shot socket stubs. Pump keeps the form's message loop running so that
 * async handlers resuming on it can finish before the asserts. BoardStates and Exchange talk to a
 * board without going through the form, so the tests can check the board's real state or time a
 * single exchange. The later tests cover the device list, the on-screen keyboard and the registry
 * device table, which need no board.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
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
            // Port 0 lets the system pick a free port, and the listener is stopped at once so the
            // board or a refused connect can use that number.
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
            // Blocks until the board prints its first line, so the test only connects after that.
            board.StandardOutput.ReadLine();
            return board;
        }

        private static frmRelay ShowForm(int port)
        {
            // ActiveDeviceSys matches the added device's IOTDeviceSys, which is how the form comes
            // up with that device selected.
            var form = new frmRelay { ActiveDeviceSys = 7 };
            form.RelaySettings.Add(new IOTDevice { IOTDeviceSys = 7, IOTDeviceName = "Front door", IpAddress = "127.0.0.1", Port = port.ToString() });
            form.Show();
            return form;
        }

        /// <summary>Asks the board directly, off the form's synchronization context.</summary>
        private static string BoardStates(int port) =>
            new AsynchronousClient().StartClient("127.0.0.1", port, "{\"get\":\"relayStatus\"}").Resp;

        /// <summary>A device that takes one connection, reads the command, then answers with the action.</summary>
        private static int Device(Action<Socket> answer)
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            // Accepts a single client, reads its command once (up to 256 bytes), runs the answer,
            // then closes the socket and stops listening.
            Task.Run(() =>
            {
                using (var socket = listener.AcceptSocket())
                {
                    socket.Receive(new byte[256]);
                    answer(socket);
                }
                listener.Stop();
            });
            // The listener is already started, so a client may connect as soon as the port is
            // returned.
            return ((IPEndPoint)listener.LocalEndpoint).Port;
        }

        /// <summary>A status request through StartClient, which must end within 10 s.</summary>
        private static RelayReturn Exchange(int port, string address = "127.0.0.1")
        {
            // Run as a task with a 10 s limit, so a StartClient that never returns fails the test
            // instead of hanging it.
            var exchange = Task.Run(() => new AsynchronousClient().StartClient(address, port, "{\"get\":\"relayStatus\"}"));
            Assert.True(exchange.Wait(10000), "StartClient is still waiting");
            return exchange.Result;
        }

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
                    // Showing the form checks the selected device's address and reports the
                    // result.
                    Assert.Equal("This IP Address is valid.", response.Text);

                    Get<Button>(form, "RelayStatus").PerformClick();
                    Assert.True(Pump(() => relay1.Text == "Relay 1 Off"));
                    // Image index 0 goes with Off and index 1 with On.
                    Assert.Equal(0, relay1.ImageIndex);

                    relay3.PerformClick();
                    Assert.True(Pump(() => relay3.Text == "Relay 3 On"));
                    Assert.Equal(1, relay3.ImageIndex);
                    // The board itself must report relay 3 on, not only the button label.
                    Assert.Contains("\"relay3\":\"on\"", BoardStates(port));

                    var advCmd = Get<TextBox>(form, "advCmd");
                    // Advanced mode shows the command box and its run button.
                    Get<CheckBox>(form, "advMode").Checked = true;
                    Assert.True(advCmd.Visible && Get<Button>(form, "advRun").Visible);
                    advCmd.Text = "{\"relay5\":\"on\"}";
                    Get<Button>(form, "advRun").PerformClick();
                    Assert.True(Pump(() => Get<Button>(form, "Relay5").Text == "Relay 5 On"));
                    Assert.Contains("\"relay5\":\"on\"", response.Text);
                    advCmd.Text = "{\"relay5\":\"off\"}";
                    // Pressing Enter in the command box must run the command just as the button
                    // does.
                    typeof(frmRelay).GetMethod("advCmd_KeyPress", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(form, new object[] { advCmd, new KeyPressEventArgs('\r') });
                    Assert.True(Pump(() => Get<Button>(form, "Relay5").Text == "Relay 5 Off"));

                    // Sets the private flag so that CloseAll sends the switch-all command before
                    // the dialog closes.
                    typeof(frmRelay).GetField("AreRelaysOpen", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(form, true);
                    Get<CheckBox>(form, "relayCondition").Checked = false;
                    Get<NumericUpDown>(form, "numRelayTerminal").Value = 4;
                    Get<Button>(form, "CloseAll").PerformClick();
                    // CloseAll ends the dialog with OK, and the selected relay carries the
                    // terminal chosen here as a string.
                    Assert.True(Pump(() => form.DialogResult == DialogResult.OK));
                    Assert.Equal("Front door", form.SelectedRelay.IOTDeviceName);
                    Assert.Equal("4", form.SelectedRelay.Terminal);
                    // The switch-all command and its status refresh finished before the dialog closed.
                    Assert.Equal("Relay 1 On", relay1.Text);
                    Assert.True(Enumerable.Range(1, 8).All(i => BoardStates(port).Contains("\"relay" + i + "\":\"on\"")));
                }
            }
            finally
            {
                board.Kill();
            }
        }

        [Fact]
        public void RelayButton_FiresAtTheTypedAddress()
        {
            var port = FreePort();
            var board = StartBoard(port);
            try
            {
                // The saved device is at 127.0.0.2, where no board listens; the board's address is typed.
                var form = new frmRelay { ActiveDeviceSys = 7 };
                form.RelaySettings.Add(new IOTDevice { IOTDeviceSys = 7, IOTDeviceName = "Old board", IpAddress = "127.0.0.2", Port = port.ToString() });
                using (form)
                {
                    form.Show();
                    // The typed address, not the saved one, is where a relay button sends its
                    // command.
                    Get<TextBox>(form, "txtRelayIPAddr").Text = "127.0.0.1";
                    var relay2 = Get<Button>(form, "Relay2");
                    relay2.PerformClick();
                    Assert.True(Pump(() => relay2.Text == "Relay 2 On"));
                    Assert.Contains("\"relay2\":\"on\"", BoardStates(port));
                }
            }
            finally
            {
                board.Kill();
            }
        }

        [Fact]
        public void Exchange_JoinsASegmentedReplyAndEndsOnEachFailure()
        {
            // The board's reply in two segments, the second after a pause.
            var states = "{" + string.Join(",", Enumerable.Range(1, 8).Select(i => "\"relay" + i + "\":\"" + (i == 8 ? "on" : "off") + "\"")) + "}";
            var reply = Exchange(Device(socket =>
            {
                socket.Send(Encoding.ASCII.GetBytes(states.Substring(0, 60)));
                // The pause makes the second segment arrive in a separate read.
                Thread.Sleep(300);
                socket.Send(Encoding.ASCII.GetBytes(states.Substring(60)));
            }));
            Assert.False(reply.Error);
            Assert.Equal("on", reply.Relay8);

            // A refused connect, a connection reset while the reply is awaited, an address that isn't an IP.
            Assert.True(Exchange(FreePort()).Error);
            // A zero linger time makes closing the socket reset the connection while the client is
            // still waiting for the reply.
            Assert.True(Exchange(Device(socket => { Thread.Sleep(300); socket.LingerState = new LingerOption(true, 0); })).Error);
            // A host name is rejected as an invalid IP address.
            Assert.Equal("Invalid IP Address entered.", Exchange(502, "relay.local").Resp);
        }

        [Fact]
        public void TimeoutAfter_GivesTheFinishedTasksResult()
        {
            var done = new RelayReturn { Resp = "done" };
            // When the task has already finished, the same result object comes back.
            Assert.Same(done, NetworkComm.TimeoutAfter(Task.FromResult(done), 5000).Result);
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
                // Index 0 is the placeholder entry, so the device selected on show sits at index
                // 1, with its port shown in the number box.
                Assert.Equal(1, combo.SelectedIndex);
                Assert.Equal("Front door", name.Text);
                Assert.Equal(502m, Get<NumericUpDown>(form, "numPrtNumber").Value);

                name.Text = "Main door";
                // Update with a device selected edits it in place, so the list still holds two
                // entries.
                update.PerformClick();
                Assert.Equal(2, form.RelaySettings.Count);
                Assert.Equal("Main door", form.RelaySettings[1].IOTDeviceName);

                combo.SelectedIndex = 0;
                name.Text = "Side door";
                address.Text = "not-an-address";
                // Update with the placeholder selected adds a new device and selects it, even
                // though its address is then reported as invalid.
                update.PerformClick();
                Assert.Equal(3, form.RelaySettings.Count);
                Assert.Equal(2, combo.SelectedIndex);
                Assert.Equal("Invalid IP Address entered.", Get<TextBox>(form, "lbl_Response").Text);

                // Side door is the last board: Mono's ComboBox throws while the shorter list is
                // rebound, so the return to the placeholder is only seen on Windows.
                Get<Button>(form, "btnDeleteRelay").PerformClick();
                // Delete moves the selected device from RelaySettings into DeleteRelays.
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
                // Each key is a Button whose Tag holds its KeyboardKey, and this finds the button
                // by that key's text.
                Func<string, Button> key = text => keyboard.Controls.OfType<Button>().First(b => ((KeyboardKey)b.Tag).Text == text);
                var pressed = new System.Collections.Generic.List<KeyboardKey>();
                keyboard.KeyboardKeyClick += (s, e) => pressed.Add(e.KeyboardKey);

                key("a").PerformClick();
                key("Shift").PerformClick();
                Assert.True(keyboard.IsShiftPressed);
                // With Shift down, the letter keys relabel themselves in upper case.
                Assert.Equal("B", key("b").Text);
                key("Shift").PerformClick();
                key("Caps Lock").PerformClick();
                // The second Shift click releases Shift, and Caps Lock then stays on.
                Assert.False(keyboard.IsShiftPressed);
                Assert.True(keyboard.IsCapsLockPressed);
                key("9").PerformClick();

                // Every click raises the event, the modifier keys included.
                Assert.Equal(new[] { "a", "Shift", "Shift", "Caps Lock", "9" }, pressed.Select(k => k.Text).ToArray());
                Assert.Equal(KeyboardControl.AdvancedKeyType.Standard, pressed[0].KeyType);
                Assert.Equal(KeyboardControl.AdvancedKeyType.Shift, pressed[1].KeyType);
                // The upper value is in SendKeys form, with the parenthesis wrapped in braces.
                Assert.Equal("{(}", pressed[4].UpperValue);
            }
        }

        [Fact]
        public void DeviceTable_WritesAFullDeviceAndOnlyIntoExistingKeys()
        {
            // The false argument lets this run when the key is already gone.
            Registry.CurrentUser.DeleteSubKeyTree(@"SOFTWARE\Sytaria\EIOBoardKiosk\Relay", false);
            var table = new DeviceTbl();
            // Before any device is set, writing a value creates no key.
            table.WriteSubKeyValue("CurrentValue", "on", true);
            Assert.Null(Registry.CurrentUser.OpenSubKey(@"SOFTWARE\Sytaria\EIOBoardKiosk\Relay"));

            table.SetDevices(new IOTDevice { IOTDeviceName = "Front door", IpAddress = "127.0.0.1", Port = "502", Terminal = "3", DeviceTypeId = "1", CurrentValue = "off" });
            // After SetDevices has written the device, this write only updates the existing value.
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
