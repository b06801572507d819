/*
 * Lets the user keep a list of networked relay modules and drive an eight-relay module through
 * NetworkComm. RelaySettings is bound to the drop-down with a placeholder at index 0; choosing an
 * entry fills the name, address and port fields, which the update and delete buttons write back to
 * the list. Each relay button sends a command, reads the status back and passes it to
 * SetRelayModuleStatus, which redraws the buttons and stores the reply in the shared relayStatic.
 * On accepting, CloseAll_Click may first set all relays on or off, then returns the chosen device
 * and terminal through SelectedRelay. An on-screen keyboard types into whichever tagged field was
 * entered last.
 */
using HelperLibrary;
using HelperLibrary.Keyboard;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace RelayFormApp
{
    public partial class frmRelay : Form
    {
         
        /// <summary>
        /// Created in FrmRelay_Load, so the relay and command handlers rely on the form having
        /// loaded first; every send and status check goes through it.
        /// </summary>
        public NetworkComm networkComm { get; set; }
        public DeviceTbl DeviceTable { get; set; } = new DeviceTbl();
        /// <summary>
        /// Bound to the device drop-down. FrmRelay_Load puts a placeholder with IOTDeviceSys -1 at
        /// index 0, so list and drop-down indexes line up and every real device sits at index 1 or
        /// above.
        /// </summary>
        public List<IOTDevice> RelaySettings { get; set; } = new List<IOTDevice>();
        /// <summary>
        /// Entries removed by btnDeleteRelay_Click are moved here; this form's code only adds to
        /// it.
        /// </summary>
        public List<IOTDevice> DeleteRelays { get; set; } = new List<IOTDevice>();
        /// <summary>
        /// Static, so it is shared by every frmRelay instance; SetRelayModuleStatus stores each
        /// reply here, including a null reply after a failed status check.
        /// </summary>
        public static RelayReturn relayStatic { get; set; }
        /// <summary>
        /// Replaced in CloseAll_Click by the chosen list entry when a real device is selected;
        /// otherwise it stays the empty device created here.
        /// </summary>
        public IOTDevice SelectedRelay { get; set; } = new IOTDevice();
        /// <summary>
        /// Set before the form loads to preselect the device with this IOTDeviceSys; zero or below
        /// selects nothing.
        /// </summary>
        public int ActiveDeviceSys { get; set; }
        /// <summary>
        /// The last tagged input field the user entered, recorded by ControlEnterFocus; the
        /// on-screen keyboard types into it. Null until one has been entered.
        /// </summary>
        private Control FocusedItem { get; set; }
        /// <summary>
        /// The address the relay and command buttons send to: the text box's address, taken when
        /// a status check, relay button or command runs, or a device whose address parses is
        /// selected. The switch-all command on leaving goes to the last one taken.
        /// </summary>
        private string SelectedIpAddress;
        /// <summary>
        /// Set only by TestConfig_Click, and nothing in this class sets it back to false; while
        /// true, CloseAll_Click sends the switch-all command before closing.
        /// </summary>
        private bool AreRelaysOpen = false;

        public frmRelay()
        {
            InitializeComponent();
        }
        private void FrmRelay_Load(object sender, EventArgs e)
        {
            networkComm = new NetworkComm();
            relayStatic = new RelayReturn();
            // The placeholder goes in before binding so it becomes the first item. Its
            // IOTDeviceSys of -1 is what btnUpdateRelay_Click checks to add a new entry instead of
            // editing one.
            RelaySettings.Insert(0, new IOTDevice { IOTDeviceSys = -1, IOTDeviceName = "Select or Add a New Relay Device" });
            cmbDeviceIP.DataSource = RelaySettings;
            if (ActiveDeviceSys > 0)
            {
                int index = RelaySettings.FindIndex(r => r.IOTDeviceSys == ActiveDeviceSys);
                // FindIndex gives -1 when no entry matches and 0 only for the placeholder, so both
                // leave the default selection. E.g. ActiveDeviceSys 7 held by the second real
                // device selects index 2.
                if (index > 0)
                {
                    cmbDeviceIP.SelectedIndex = index;
                }
            }
        }

        #region Button Events

        /// <summary>
        /// Queries the module at the typed address and port, shows the reply, and decides whether
        /// closing should send the switch-all command. The eight relay buttons are disabled while
        /// it waits.
        /// </summary>
        private async void TestConfig_Click(object sender, EventArgs e)    
        {
            Cursor.Current = Cursors.AppStarting;
            ToggleEnableButton(false);
            lbl_Response.Text = "Checking Relay Status...\r\n\r\n Refer to the log file for more information. \r\n%localappdata%\\Temp\\RelayModuleDeviceManager.log\r\n";
            if (!string.IsNullOrWhiteSpace(txtRelayIPAddr.Text))
            {
                // Like the relay buttons, the status check addresses what was typed, even if it
                // differs from the selected device.
                SelectedIpAddress = txtRelayIPAddr.Text;
                // SetRelayModuleStatus returns the reply it was given, or null when the check
                // returned null, so the null test below covers a failed check.
                RelayReturn relayReturn = SetRelayModuleStatus(await networkComm.StatusCheckAsync(txtRelayIPAddr.Text, (int)numPrtNumber.Value));
                if (relayReturn != null)
                {
                    // Both the response text and relay 1's state must be blank for this; a reply
                    // that reports states leaves the flag as it was.
                    if (string.IsNullOrWhiteSpace(relayReturn.Resp) && string.IsNullOrWhiteSpace(relayReturn.Relay1))
                        AreRelaysOpen = true;
                }
            }
            else
            {
                lbl_Response.Text = "Provide a valid IP Address and Port Number.";
            }
            ToggleEnableButton(true);
            Cursor.Current = Cursors.Default;
        }

        /// <summary>
        /// Sends the button's name, "Relay1", to FireRelay at the typed address and port, then
        /// reads the status back so all eight buttons show the module's state after the command.
        /// The other relay handlers follow the same steps with their own button.
        /// </summary>
        private async void Relay1_Click(object sender, EventArgs e)
        {
            Cursor.Current = Cursors.AppStarting;
            ToggleEnableButton(false);
            lbl_Response.Text = " Relay 1 \r\nWaiting for a Response";
            if (!string.IsNullOrWhiteSpace(txtRelayIPAddr.Text))
            {
                SelectedIpAddress = txtRelayIPAddr.Text;
                // The address is stored before sending, so a later switch-all on leaving targets
                // this module.
                await networkComm.FireRelay(SelectedIpAddress, (int)numPrtNumber.Value, Relay1.Name);
                // The state is read back from the module rather than assumed from the command, so
                // the buttons show what the module reports.
                RelayReturn r = await networkComm.StatusCheckAsync(SelectedIpAddress, (int)numPrtNumber.Value);
                SetRelayModuleStatus(r);
            }
            else
            {
                lbl_Response.Text = "Provide a valid IP Address and Port Number.";
            }
            // The buttons come back on whether or not an address was given.
            ToggleEnableButton(true);
            Cursor.Current = Cursors.Default;
        }

        /// <summary>
        /// Same steps as Relay1_Click, sending "Relay2".
        /// </summary>
        private async void Relay2_Click(object sender, EventArgs e)
        {
            Cursor.Current = Cursors.AppStarting;
            ToggleEnableButton(false);
            lbl_Response.Text = " Relay 2 \r\nWaiting for a Response";
            if (!string.IsNullOrWhiteSpace(txtRelayIPAddr.Text))
            {
                SelectedIpAddress = txtRelayIPAddr.Text;
                await networkComm.FireRelay(SelectedIpAddress, (int)numPrtNumber.Value, Relay2.Name);
                RelayReturn r = await networkComm.StatusCheckAsync(SelectedIpAddress, (int)numPrtNumber.Value);
                SetRelayModuleStatus(r);
            }
            else
            {
                lbl_Response.Text = "Provide a valid IP Address and Port Number.";
            }
            ToggleEnableButton(true);
            Cursor.Current = Cursors.Default;
        }

        /// <summary>
        /// Same steps as Relay1_Click, sending "Relay3".
        /// </summary>
        private async void Relay3_Click(object sender, EventArgs e)
        {

            Cursor.Current = Cursors.AppStarting;
            ToggleEnableButton(false);
            lbl_Response.Text = " Relay 3 \r\nWaiting for a Response";
            if (!string.IsNullOrWhiteSpace(txtRelayIPAddr.Text))
            {
                SelectedIpAddress = txtRelayIPAddr.Text;
                await networkComm.FireRelay(SelectedIpAddress, (int)numPrtNumber.Value, Relay3.Name);
                RelayReturn r = await networkComm.StatusCheckAsync(SelectedIpAddress, (int)numPrtNumber.Value);
                SetRelayModuleStatus(r);
            }
            else
            {
                lbl_Response.Text = "Provide a valid IP Address and Port Number.";
            }
            ToggleEnableButton(true);
            Cursor.Current = Cursors.Default;
        }

        /// <summary>
        /// Same steps as Relay1_Click, sending "Relay4".
        /// </summary>
        private async void Relay4_Click(object sender, EventArgs e)
        {
            Cursor.Current = Cursors.AppStarting;
            ToggleEnableButton(false);
            lbl_Response.Text = " Relay 4 \r\nWaiting for a Response";
            if (!string.IsNullOrWhiteSpace(txtRelayIPAddr.Text))
            {
                SelectedIpAddress = txtRelayIPAddr.Text;
                await networkComm.FireRelay(SelectedIpAddress, (int)numPrtNumber.Value, Relay4.Name);
                RelayReturn r = await networkComm.StatusCheckAsync(SelectedIpAddress, (int)numPrtNumber.Value);
                SetRelayModuleStatus(r);
            }
            else
            {
                lbl_Response.Text = "Provide a valid IP Address and Port Number.";
            }
            ToggleEnableButton(true);
            Cursor.Current = Cursors.Default;
        }

        /// <summary>
        /// Same steps as Relay1_Click, sending "Relay5".
        /// </summary>
        private async void Relay5_Click(object sender, EventArgs e)
        {
            Cursor.Current = Cursors.AppStarting;
            ToggleEnableButton(false);
            lbl_Response.Text = " Relay 5 \r\nWaiting for a Response";
            if (!string.IsNullOrWhiteSpace(txtRelayIPAddr.Text))
            {
                SelectedIpAddress = txtRelayIPAddr.Text;
                await networkComm.FireRelay(SelectedIpAddress, (int)numPrtNumber.Value, Relay5.Name);
                RelayReturn r = await networkComm.StatusCheckAsync(SelectedIpAddress, (int)numPrtNumber.Value);
                SetRelayModuleStatus(r);
            }
            else
            {
                lbl_Response.Text = "Provide a valid IP Address and Port Number.";
            }
            ToggleEnableButton(true);
            Cursor.Current = Cursors.Default;
        }

        /// <summary>
        /// Same steps as Relay1_Click, sending "Relay6".
        /// </summary>
        private async void Relay6_Click(object sender, EventArgs e)
        {
            Cursor.Current = Cursors.AppStarting;
            ToggleEnableButton(false);
            lbl_Response.Text = " Relay 6 \r\nWaiting for a Response";
            if (!string.IsNullOrWhiteSpace(txtRelayIPAddr.Text))
            {
                SelectedIpAddress = txtRelayIPAddr.Text;
                await networkComm.FireRelay(SelectedIpAddress, (int)numPrtNumber.Value, Relay6.Name);
                RelayReturn r = await networkComm.StatusCheckAsync(SelectedIpAddress, (int)numPrtNumber.Value);
                SetRelayModuleStatus(r);
            }
            else
            {
                lbl_Response.Text = "Provide a valid IP Address and Port Number.";
            }
            ToggleEnableButton(true);
            Cursor.Current = Cursors.Default;
        }

        /// <summary>
        /// Same steps as Relay1_Click, sending "Relay7".
        /// </summary>
        private async void Relay7_Click(object sender, EventArgs e)
        {
            Cursor.Current = Cursors.AppStarting;
            ToggleEnableButton(false);
            lbl_Response.Text = " Relay 7 \r\nWaiting for a Response";
            if (!string.IsNullOrWhiteSpace(txtRelayIPAddr.Text))
            {
                SelectedIpAddress = txtRelayIPAddr.Text;
                await networkComm.FireRelay(SelectedIpAddress, (int)numPrtNumber.Value, Relay7.Name);
                RelayReturn r = await networkComm.StatusCheckAsync(SelectedIpAddress, (int)numPrtNumber.Value);
                SetRelayModuleStatus(r);
            }
            else
            {
                lbl_Response.Text = "Provide a valid IP Address and Port Number.";
            }
            ToggleEnableButton(true);
            Cursor.Current = Cursors.Default;
        }

        /// <summary>
        /// Same steps as Relay1_Click, sending "Relay8".
        /// </summary>
        private async void Relay8_Click(object sender, EventArgs e)
        {
            Cursor.Current = Cursors.AppStarting;
            ToggleEnableButton(false);
            lbl_Response.Text = " Relay 8 \r\nWaiting for a Response";
            if (!string.IsNullOrWhiteSpace(txtRelayIPAddr.Text))
            {
                SelectedIpAddress = txtRelayIPAddr.Text;
                await networkComm.FireRelay(SelectedIpAddress, (int)numPrtNumber.Value, Relay8.Name);
                RelayReturn r = await networkComm.StatusCheckAsync(SelectedIpAddress, (int)numPrtNumber.Value);
                SetRelayModuleStatus(r);
            }
            else
            {
                lbl_Response.Text = "Provide a valid IP Address and Port Number.";
            }
            ToggleEnableButton(true);
            Cursor.Current = Cursors.Default;
        }

        /// <summary>
        /// This is also the form's AcceptButton, so pressing Enter on the form runs it.
        /// </summary>
        private async void CloseAll_Click(object sender, EventArgs e)
        {
            if (AreRelaysOpen)
            {
                // Awaited, so the command and the status refresh finish on the open dialog; a
                // failure is logged and the dialog still closes.
                try
                {
                    await CloseRelays();
                }
                catch (Exception ex)
                {
                    WriteLogFile.WriteLog(ex.ToString());
                }
            }
            this.DialogResult = DialogResult.OK;
            // Index 0 is the placeholder, so only a real device becomes SelectedRelay. The
            // terminal is the spinner's 1 to 8 value as text, e.g. "3"; since SelectedRelay is the
            // list entry itself, that entry carries the terminal too.
            if (cmbDeviceIP.SelectedIndex > 0)
            {
                SelectedRelay = RelaySettings[cmbDeviceIP.SelectedIndex];
                SelectedRelay.Terminal = numRelayTerminal.Value.ToString();
            }
            Close();
        }

        /// <summary>
        /// Sends one JSON command setting all eight relays to the same state, chosen by the
        /// checkbox: checked sends "off" to each, unchecked sends "on". The message is set before
        /// the send, and an exception from the send goes up to CloseAll_Click.
        /// </summary>
        private async Task CloseRelays()
        {
            Cursor.Current = Cursors.AppStarting;
            lbl_Response.Text = "Relay Closed All Endpoints.";
            string CMD = null;
            if (relayCondition.Checked)
            {
                CMD = @"{""relay1"":""off"",""relay2"":""off"",""relay3"":""off"",""relay4"":""off"",""relay5"":""off"",""relay6"":""off"",""relay7"":""off"",""relay8"":""off""}";
            }
            else
            {
                lbl_Response.Text = "Relay Opened All Endpoints.";
                CMD = @"{""relay1"":""on"",""relay2"":""on"",""relay3"":""on"",""relay4"":""on"",""relay5"":""on"",""relay6"":""on"",""relay7"":""on"",""relay8"":""on""}";
            }
            // Goes to SelectedIpAddress, the last address taken, which need not match what the
            // text box shows now.
            await networkComm.FireCmd(SelectedIpAddress, (int)numPrtNumber.Value, CMD);
            RelayReturn r = await networkComm.StatusCheckAsync(SelectedIpAddress, (int)numPrtNumber.Value);
            SetRelayModuleStatus(r);
            // Leaves the relay buttons disabled; the dialog closes straight after in
            // CloseAll_Click.
            ToggleEnableButton(false);
            Cursor.Current = Cursors.Default;
        }

        private void Header_Leave(object sender, EventArgs e)
        {
            header.ForeColor = Color.Gray;
        }

        #endregion Button Events

        /// <summary>
        /// Flips the command box and its run button from their current visibility, not from the
        /// checkbox value, and clears the command when hiding it.
        /// </summary>
        private void AdvMode_CheckedChanged(object sender, EventArgs e)
        {
            if (advCmd.Visible)
            {
                advCmd.Visible = false;
                advRun.Visible = false;
                advCmd.Text = null;
            }
            else
            {
                advCmd.Visible = true;
                advRun.Visible = true;
            }
            linkToManual.Visible = !linkToManual.Visible;
        }

        /// <summary>
        /// Hands three manual addresses to Process.Start, then hides the link; the next
        /// AdvMode_CheckedChanged flips it back.
        /// </summary>
        private void LinkToManual_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            System.Diagnostics.Process.Start("https://www.dfrobot.com/product-1218.html");
            System.Diagnostics.Process.Start("https://wiki.dfrobot.com/RLY-8-POE_Relay_Controller_DFR0289");
            System.Diagnostics.Process.Start("https://docs.example/relay-module-manual");
            linkToManual.Visible = false;
        }

        /// <summary>
        /// Enter in the command box runs the command; Handled stops the key from reaching the text
        /// box.
        /// </summary>
        private void advCmd_KeyPress(object sender, KeyPressEventArgs e)
        {
            if (e.KeyChar == (char)Keys.Enter)
            {
                advRun_Click(sender, e);
                e.Handled = true;
            }
        }

        /// <summary>
        /// Sends the command box text as typed, with no blank check on address or text, and shows
        /// the reply through SetRelayModuleStatus, so a reply with relay states also redraws the
        /// buttons. A command can take the form of the JSON objects CloseRelays builds.
        /// </summary>
        private async void advRun_Click(object sender, EventArgs e)
        {
            SelectedIpAddress = txtRelayIPAddr.Text;
            SetRelayModuleStatus(await networkComm.FireCmd(SelectedIpAddress, (int)numPrtNumber.Value, advCmd.Text));
        }

        /// <summary>
        /// Only relabels the checkbox; CloseRelays reads Checked when the dialog closes to pick off
        /// or on for all relays.
        /// </summary>
        private void relayCondition_CheckedChanged(object sender, EventArgs e)
        {
            Cursor.Current = Cursors.AppStarting;
            if (relayCondition.Checked)
            {
                relayCondition.Text = "Normally Closed"; 
            }
            else
            {
                relayCondition.Text = "Normally Open";
            }
          
            Cursor.Current = Cursors.Default;
        }

        /// <summary>
        /// Enables or disables only buttons tagged "relaybuttons", which are the eight relay
        /// buttons; the status, close, run and edit buttons are left alone. OfType walks the form's
        /// direct controls, which is where all the buttons are added.
        /// </summary>
        private void ToggleEnableButton(bool enable)
        {
            try
            {
                foreach (Button ctl in this.Controls.OfType<Button>())
                {
                    if (ctl.Tag!=null && (string) ctl.Tag == "relaybuttons")
                    {
                        ctl.Enabled = enable;
                    }
                }
            }
            catch (Exception e)
            {
                WriteLogFile.WriteLog(e.ToString());
                lbl_Response.Text = e.ToString();
            }
        }

        /// <summary>
        /// Shows a status reply on the relay buttons and the response box, stores it in relayStatic
        /// and returns it. When Relay1 is null only the response text is shown.
        /// </summary>
        private RelayReturn SetRelayModuleStatus(RelayReturn relayReturn)
        {
            try
            {
                if (relayReturn.Relay1 != null)
                {
                    // Name.Substring(0, 5) is "Relay"; the state loses its first letter behind a
                    // capital O, so "on" reads "Relay 1 On" and "off" reads "Relay 1 Off".
                    // ImageIndex 1 is the ON image, 0 the OFF image.
                    Relay1.Text = $"{Relay1.Name.Substring(0, 5)} 1 O{relayReturn.Relay1.Substring(1)}";
                    Relay1.ImageIndex = relayReturn.Relay1 == "on" ? 1 : 0; //Check Relay 1 Status then Update Image on Relay Button   
                    // Relays 2 to 8 are not tested for null; a null or empty state throws here,
                    // stops the updates part way and goes to the catch.
                    Relay2.Text = $"{Relay2.Name.Substring(0, 5)} 2 O{relayReturn.Relay2.Substring(1)}";
                    Relay2.ImageIndex = relayReturn.Relay2 == "on" ? 1 : 0; //Check Relay 2 Status then Update Image on Relay Button   
                    Relay3.Text = $"{Relay3.Name.Substring(0, 5)} 3 O{relayReturn.Relay3.Substring(1)}";
                    Relay3.ImageIndex = relayReturn.Relay3 == "on" ? 1 : 0; //Check Relay 3 Status then Update Image on Relay Button   
                    Relay4.Text = $"{Relay4.Name.Substring(0, 5)} 4 O{relayReturn.Relay4.Substring(1)}";
                    Relay4.ImageIndex = relayReturn.Relay4 == "on" ? 1 : 0; //Check Relay 4 Status then Update Image on Relay Button   
                    Relay5.Text = $"{Relay5.Name.Substring(0, 5)} 5 O{relayReturn.Relay5.Substring(1)}";
                    Relay5.ImageIndex = relayReturn.Relay5 == "on" ? 1 : 0; //Check Relay 5 Status then Update Image on Relay Button   
                    Relay6.Text = $"{Relay6.Name.Substring(0, 5)} 6 O{relayReturn.Relay6.Substring(1)}";
                    Relay6.ImageIndex = relayReturn.Relay6 == "on" ? 1 : 0; //Check Relay 6 Status then Update Image on Relay Button   
                    Relay7.Text = $"{Relay7.Name.Substring(0, 5)} 7 O{relayReturn.Relay7.Substring(1)}";
                    Relay7.ImageIndex = relayReturn.Relay7 == "on" ? 1 : 0; //Check Relay 7 Status then Update Image on Relay Button   
                    Relay8.Text = $"{Relay8.Name.Substring(0, 5)} 8 O{relayReturn.Relay8.Substring(1)}";
                    Relay8.ImageIndex = relayReturn.Relay8 == "on" ? 1 : 0; //Check Relay 8 Status then Update Image on Relay Button   
                }
                else
                {
                    lbl_Response.Text = relayReturn.Resp;
                }
                // Runs in both branches, so the response box always ends showing Resp, even when
                // the states were drawn.
                lbl_Response.Text = relayReturn.Resp;
                return relayStatic = relayReturn;

            }
            catch (Exception e)
            {
                // A null reply lands here too: the exception text is shown and null is stored and
                // returned, which is what TestConfig_Click tests for.
                WriteLogFile.WriteLog(e.ToString());
                lbl_Response.Text = e.ToString();
                return relayStatic = relayReturn;
            }
          
        }

        /// <summary>
        /// Fills the name, address and port fields from the selected entry. The range check skips
        /// index -1, which the drop-down reports while the update and delete handlers have set its
        /// DataSource to null.
        /// </summary>
        private void DeviceIP_SelectedIndexChanged(object sender, EventArgs e)
        {
            try
            {
                if (cmbDeviceIP.SelectedIndex > -1 && cmbDeviceIP.SelectedIndex < RelaySettings.Count)
                {
                    IOTDevice SelectedRelayModule = RelaySettings[cmbDeviceIP.SelectedIndex];
                    txtRelayName.Text = SelectedRelayModule.IOTDeviceName;
                    txtRelayIPAddr.Text = SelectedRelayModule.IpAddress;
                    int port;
                    // A missing or non-numeric port shows as 0. A value above the control's
                    // maximum of 65535 throws on assignment and is only logged, which leaves the
                    // fields partly filled.
                    if (int.TryParse(SelectedRelayModule.Port, out port))
                    {
                        numPrtNumber.Value = port;
                    }
                    else
                    {
                        numPrtNumber.Value = 0;
                    }

                    // IPAddress.TryParse also accepts short forms such as a bare number, so "5"
                    // passes. On failure SelectedIpAddress keeps its previous value.
                    IPAddress.TryParse(SelectedRelayModule.IpAddress, out IPAddress address);
                    if (address != null)
                    {
                        lbl_Response.Text = "This IP Address is valid.";
                        SelectedIpAddress = SelectedRelayModule.IpAddress;
                    }
                    else
                    {
                        lbl_Response.Text = "Invalid IP Address entered.";
                    }
                }
            }
            catch (Exception ex)
            {
                WriteLogFile.WriteLog(ex.ToString());
            }
        
        }

        /// <summary>
        /// Saves the name, address and port fields into the list, then rebinds so the drop-down
        /// shows the new text. The address is stored as typed, without parsing.
        /// </summary>
        private void btnUpdateRelay_Click(object sender, EventArgs e)
        {
            if (!string.IsNullOrWhiteSpace(txtRelayName.Text) && !string.IsNullOrWhiteSpace(txtRelayIPAddr.Text))
            {
              
                IOTDevice relay = RelaySettings[cmbDeviceIP.SelectedIndex];
                int selectedindex = cmbDeviceIP.SelectedIndex;
                // Unbinding and rebinding makes the drop-down redraw the edited names; the
                // selection is restored afterwards from selectedindex.
                cmbDeviceIP.DataSource = null;

                //Current Relay Update It
                if (relay.IOTDeviceSys >= 0)
                {
                    // Loaded entries and entries added in this session (0) are edited in place;
                    // only the placeholder (-1) leads to a new entry.
                    relay.IOTDeviceName= txtRelayName.Text;
                    relay.IpAddress = txtRelayIPAddr.Text;
                    relay.Port = numPrtNumber.Value.ToString();
                }//Add New Relay
                else
                {
                    IOTDevice Newrelay = new IOTDevice();
                    Newrelay.IOTDeviceSys = 0;
                    Newrelay.IOTDeviceName = txtRelayName.Text;
                    Newrelay.IpAddress = txtRelayIPAddr.Text;
                    Newrelay.Port = numPrtNumber.Value.ToString();
                    RelaySettings.Add(Newrelay);
                    // The new entry goes last: with the placeholder and two devices it lands at
                    // index 3, which is then selected.
                    selectedindex = RelaySettings.Count - 1;
                }

                cmbDeviceIP.DataSource = RelaySettings;
                cmbDeviceIP.DisplayMember = "IOTDeviceName";
                // Setting the index raises the selection handler, which reloads the fields from
                // the saved entry.
                cmbDeviceIP.SelectedIndex = selectedindex;
            }
            else
            {
                lbl_Response.Text = "\nEnter values for all required fields.";
            }
        }

        /// <summary>
        /// Moves the selected entry from RelaySettings to DeleteRelays and returns the drop-down to
        /// the placeholder. Index 0 is excluded, so the placeholder is never deleted. E.g.
        /// [placeholder, A, B] with A selected leaves [placeholder, B], and DeleteRelays gains A.
        /// </summary>
        private void btnDeleteRelay_Click(object sender, EventArgs e)
        {
            try
            {
                if (cmbDeviceIP.SelectedIndex > 0)
                {
                    int selectedindex = cmbDeviceIP.SelectedIndex;
                    cmbDeviceIP.DataSource = null;
                    DeleteRelays.Add(RelaySettings[selectedindex]);
                    RelaySettings.RemoveAt(selectedindex);
                    cmbDeviceIP.DataSource = RelaySettings;
                    cmbDeviceIP.DisplayMember = "IOTDeviceName";
                    cmbDeviceIP.SelectedIndex = 0;
                }
            }
            catch (Exception ex)
            {
                WriteLogFile.WriteLog(ex.ToString());
            }
        }

        #region KeyBoard Methods

        /// <summary>
        /// Turns a click on the on-screen keyboard into a keystroke for the field last entered.
        /// Only enabled standard keys type; Shift or Caps Lock picks UpperValue, falling back to
        /// UpperText, otherwise Value then Text.
        /// </summary>
        private void kybdRelayManager_KeyboardKeyClick(object sender, KeyboardEventArgs e)
        {
            try
            {
                if (e.KeyboardKey != null)
                {
                    if (e.KeyboardKey.Enabled)
                    {
                        if (e.KeyboardKey.KeyType == KeyboardControl.AdvancedKeyType.Standard)
                        {
                            string keyValue = null;

                            if (kybdRelayManager.IsShiftPressed || kybdRelayManager.IsCapsLockPressed)
                            {
                                if (!string.IsNullOrEmpty(e.KeyboardKey.UpperValue)) keyValue = e.KeyboardKey.UpperValue;
                                else if (!string.IsNullOrEmpty(e.KeyboardKey.UpperText)) keyValue = e.KeyboardKey.UpperText;
                            }
                            else
                            {
                                if (!string.IsNullOrEmpty(e.KeyboardKey.Value)) keyValue = e.KeyboardKey.Value;
                                else if (!string.IsNullOrEmpty(e.KeyboardKey.Text)) keyValue = e.KeyboardKey.Text;
                            }

                            if (!string.IsNullOrEmpty(keyValue))
                            {
                                // Focus goes back to the recorded field first, since SendKeys
                                // types into whichever control has focus. If no tagged field has
                                // been entered, FocusedItem is null, the throw is logged and no
                                // key is sent.
                                switch (FocusedItem.Tag.ToString())
                                {
                                    case "RelayName":
                                        txtRelayName.Focus();
                                        break;
                                    case "IPAddress":
                                        txtRelayIPAddr.Focus();
                                        break;
                                    case "PortNumber":
                                        numPrtNumber.Focus();
                                        break;
                                    case "RelayNumber":
                                        numRelayTerminal.Focus();
                                        break;
                                    case "AdvQueries":
                                        advCmd.Focus();
                                        break;
                                    default:
                                        break;
                                }
                                //Send the Key
                                SendKeys.Send(keyValue);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                WriteLogFile.WriteLog(ex.ToString());
            }
        }

        /// <summary>
        /// Wired to the Enter event of the name, address, port, terminal and command fields, each
        /// tagged with a value the keyboard handler's switch handles.
        /// </summary>
        private void ControlEnterFocus(object sender, EventArgs e)
        {
            FocusedItem = sender as Control;
        }

        #endregion KeyBoard Methods


    }
}
