namespace RelayFormApp
{
    partial class frmRelay
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(frmRelay));
            this.cmbDeviceIP = new System.Windows.Forms.ComboBox();
            this.label1 = new System.Windows.Forms.Label();
            this.lbl_Port = new System.Windows.Forms.Label();
            this.numPrtNumber = new System.Windows.Forms.NumericUpDown();
            this.Relay1 = new System.Windows.Forms.Button();
            this.statusImgList = new System.Windows.Forms.ImageList(this.components);
            this.RelayStatus = new System.Windows.Forms.Button();
            this.CloseAll = new System.Windows.Forms.Button();
            this.Relay3 = new System.Windows.Forms.Button();
            this.Relay2 = new System.Windows.Forms.Button();
            this.Relay4 = new System.Windows.Forms.Button();
            this.Relay8 = new System.Windows.Forms.Button();
            this.Relay6 = new System.Windows.Forms.Button();
            this.Relay7 = new System.Windows.Forms.Button();
            this.Relay5 = new System.Windows.Forms.Button();
            this.numRelayTerminal = new System.Windows.Forms.NumericUpDown();
            this.lbl_Relay = new System.Windows.Forms.Label();
            this.header = new System.Windows.Forms.Label();
            this.advMode = new System.Windows.Forms.CheckBox();
            this.advCmd = new System.Windows.Forms.TextBox();
            this.linkToManual = new System.Windows.Forms.LinkLabel();
            this.lbl_Response = new System.Windows.Forms.TextBox();
            this.advRun = new System.Windows.Forms.Button();
            this.relayCondition = new System.Windows.Forms.CheckBox();
            this.kybdRelayManager = new HelperLibrary.Keyboard.KeyboardControl();
            this.btnUpdateRelay = new System.Windows.Forms.Button();
            this.label2 = new System.Windows.Forms.Label();
            this.label3 = new System.Windows.Forms.Label();
            this.txtRelayName = new System.Windows.Forms.TextBox();
            this.txtRelayIPAddr = new System.Windows.Forms.TextBox();
            this.btnCancel = new System.Windows.Forms.Button();
            this.btnDeleteRelay = new System.Windows.Forms.Button();
            ((System.ComponentModel.ISupportInitialize)(this.numPrtNumber)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.numRelayTerminal)).BeginInit();
            this.SuspendLayout();
            // 
            // cmbDeviceIP
            // 
            resources.ApplyResources(this.cmbDeviceIP, "cmbDeviceIP");
            this.cmbDeviceIP.Cursor = System.Windows.Forms.Cursors.Default;
            this.cmbDeviceIP.DisplayMember = "IOTDeviceName";
            this.cmbDeviceIP.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbDeviceIP.FormattingEnabled = true;
            this.cmbDeviceIP.Name = "cmbDeviceIP";
            this.cmbDeviceIP.ValueMember = "IOTDeviceSys";
            this.cmbDeviceIP.SelectedIndexChanged += new System.EventHandler(this.DeviceIP_SelectedIndexChanged);
            // 
            // label1
            // 
            resources.ApplyResources(this.label1, "label1");
            this.label1.Name = "label1";
            // 
            // lbl_Port
            // 
            resources.ApplyResources(this.lbl_Port, "lbl_Port");
            this.lbl_Port.Name = "lbl_Port";
            // 
            // numPrtNumber
            // 
            resources.ApplyResources(this.numPrtNumber, "numPrtNumber");
            this.numPrtNumber.Cursor = System.Windows.Forms.Cursors.IBeam;
            this.numPrtNumber.Maximum = new decimal(new int[] {
            65535,
            0,
            0,
            0});
            this.numPrtNumber.Name = "numPrtNumber";
            this.numPrtNumber.Tag = "PortNumber";
            this.numPrtNumber.Enter += new System.EventHandler(this.ControlEnterFocus);
            // 
            // Relay1
            // 
            this.Relay1.AllowDrop = true;
            resources.ApplyResources(this.Relay1, "Relay1");
            this.Relay1.ImageList = this.statusImgList;
            this.Relay1.Name = "Relay1";
            this.Relay1.TabStop = false;
            this.Relay1.Tag = "relaybuttons";
            this.Relay1.UseVisualStyleBackColor = true;
            this.Relay1.Click += new System.EventHandler(this.Relay1_Click);
            // 
            // statusImgList
            // 
            this.statusImgList.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("statusImgList.ImageStream")));
            this.statusImgList.TransparentColor = System.Drawing.Color.Transparent;
            this.statusImgList.Images.SetKeyName(0, "StatusOFF.jpg");
            this.statusImgList.Images.SetKeyName(1, "StatusON.jpg");
            // 
            // RelayStatus
            // 
            resources.ApplyResources(this.RelayStatus, "RelayStatus");
            this.RelayStatus.Name = "RelayStatus";
            this.RelayStatus.UseVisualStyleBackColor = true;
            this.RelayStatus.Click += new System.EventHandler(this.TestConfig_Click);
            // 
            // CloseAll
            // 
            resources.ApplyResources(this.CloseAll, "CloseAll");
            this.CloseAll.Name = "CloseAll";
            this.CloseAll.UseVisualStyleBackColor = true;
            this.CloseAll.Click += new System.EventHandler(this.CloseAll_Click);
            // 
            // Relay3
            // 
            this.Relay3.AllowDrop = true;
            resources.ApplyResources(this.Relay3, "Relay3");
            this.Relay3.ImageList = this.statusImgList;
            this.Relay3.Name = "Relay3";
            this.Relay3.TabStop = false;
            this.Relay3.Tag = "relaybuttons";
            this.Relay3.UseVisualStyleBackColor = true;
            this.Relay3.Click += new System.EventHandler(this.Relay3_Click);
            // 
            // Relay2
            // 
            this.Relay2.AllowDrop = true;
            resources.ApplyResources(this.Relay2, "Relay2");
            this.Relay2.ImageList = this.statusImgList;
            this.Relay2.Name = "Relay2";
            this.Relay2.TabStop = false;
            this.Relay2.Tag = "relaybuttons";
            this.Relay2.UseVisualStyleBackColor = true;
            this.Relay2.Click += new System.EventHandler(this.Relay2_Click);
            // 
            // Relay4
            // 
            this.Relay4.AllowDrop = true;
            resources.ApplyResources(this.Relay4, "Relay4");
            this.Relay4.ImageList = this.statusImgList;
            this.Relay4.Name = "Relay4";
            this.Relay4.TabStop = false;
            this.Relay4.Tag = "relaybuttons";
            this.Relay4.UseVisualStyleBackColor = true;
            this.Relay4.Click += new System.EventHandler(this.Relay4_Click);
            // 
            // Relay8
            // 
            this.Relay8.AllowDrop = true;
            resources.ApplyResources(this.Relay8, "Relay8");
            this.Relay8.ImageList = this.statusImgList;
            this.Relay8.Name = "Relay8";
            this.Relay8.Tag = "relaybuttons";
            this.Relay8.UseVisualStyleBackColor = true;
            this.Relay8.Click += new System.EventHandler(this.Relay8_Click);
            // 
            // Relay6
            // 
            this.Relay6.AllowDrop = true;
            resources.ApplyResources(this.Relay6, "Relay6");
            this.Relay6.ImageList = this.statusImgList;
            this.Relay6.Name = "Relay6";
            this.Relay6.Tag = "relaybuttons";
            this.Relay6.UseVisualStyleBackColor = true;
            this.Relay6.Click += new System.EventHandler(this.Relay6_Click);
            // 
            // Relay7
            // 
            this.Relay7.AllowDrop = true;
            resources.ApplyResources(this.Relay7, "Relay7");
            this.Relay7.ImageList = this.statusImgList;
            this.Relay7.Name = "Relay7";
            this.Relay7.Tag = "relaybuttons";
            this.Relay7.UseVisualStyleBackColor = true;
            this.Relay7.Click += new System.EventHandler(this.Relay7_Click);
            // 
            // Relay5
            // 
            this.Relay5.AllowDrop = true;
            resources.ApplyResources(this.Relay5, "Relay5");
            this.Relay5.ImageList = this.statusImgList;
            this.Relay5.Name = "Relay5";
            this.Relay5.Tag = "relaybuttons";
            this.Relay5.UseVisualStyleBackColor = true;
            this.Relay5.Click += new System.EventHandler(this.Relay5_Click);
            // 
            // numRelayTerminal
            // 
            resources.ApplyResources(this.numRelayTerminal, "numRelayTerminal");
            this.numRelayTerminal.Cursor = System.Windows.Forms.Cursors.IBeam;
            this.numRelayTerminal.Maximum = new decimal(new int[] {
            8,
            0,
            0,
            0});
            this.numRelayTerminal.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.numRelayTerminal.Name = "numRelayTerminal";
            this.numRelayTerminal.Tag = "RelayNumber";
            this.numRelayTerminal.Value = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.numRelayTerminal.Enter += new System.EventHandler(this.ControlEnterFocus);
            // 
            // lbl_Relay
            // 
            resources.ApplyResources(this.lbl_Relay, "lbl_Relay");
            this.lbl_Relay.Name = "lbl_Relay";
            // 
            // header
            // 
            resources.ApplyResources(this.header, "header");
            this.header.Name = "header";
            this.header.Leave += new System.EventHandler(this.Header_Leave);
            // 
            // advMode
            // 
            resources.ApplyResources(this.advMode, "advMode");
            this.advMode.Name = "advMode";
            this.advMode.UseVisualStyleBackColor = true;
            this.advMode.CheckedChanged += new System.EventHandler(this.AdvMode_CheckedChanged);
            // 
            // advCmd
            // 
            resources.ApplyResources(this.advCmd, "advCmd");
            this.advCmd.Cursor = System.Windows.Forms.Cursors.IBeam;
            this.advCmd.Name = "advCmd";
            this.advCmd.Tag = "AdvQueries";
            this.advCmd.Enter += new System.EventHandler(this.ControlEnterFocus);
            this.advCmd.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.advCmd_KeyPress);
            // 
            // linkToManual
            // 
            resources.ApplyResources(this.linkToManual, "linkToManual");
            this.linkToManual.Name = "linkToManual";
            this.linkToManual.TabStop = true;
            this.linkToManual.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.LinkToManual_LinkClicked);
            // 
            // lbl_Response
            // 
            resources.ApplyResources(this.lbl_Response, "lbl_Response");
            this.lbl_Response.BackColor = System.Drawing.SystemColors.Window;
            this.lbl_Response.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.lbl_Response.Cursor = System.Windows.Forms.Cursors.IBeam;
            this.lbl_Response.Name = "lbl_Response";
            this.lbl_Response.ReadOnly = true;
            // 
            // advRun
            // 
            resources.ApplyResources(this.advRun, "advRun");
            this.advRun.Name = "advRun";
            this.advRun.UseVisualStyleBackColor = true;
            this.advRun.Click += new System.EventHandler(this.advRun_Click);
            // 
            // relayCondition
            // 
            resources.ApplyResources(this.relayCondition, "relayCondition");
            this.relayCondition.Checked = true;
            this.relayCondition.CheckState = System.Windows.Forms.CheckState.Checked;
            this.relayCondition.Name = "relayCondition";
            this.relayCondition.UseVisualStyleBackColor = true;
            this.relayCondition.CheckedChanged += new System.EventHandler(this.relayCondition_CheckedChanged);
            // 
            // kybdRelayManager
            // 
            resources.ApplyResources(this.kybdRelayManager, "kybdRelayManager");
            this.kybdRelayManager.KeyboardKeyDown = null;
            this.kybdRelayManager.KeyboardKeyHover = null;
            this.kybdRelayManager.KeyboardType = HelperLibrary.Keyboard.KeyboardControl.KeyboardTypes.Full;
            ((System.Windows.Forms.Control)(this.kybdRelayManager)).Name = "kybdRelayManager";
            this.kybdRelayManager.KeyboardKeyClick += new System.EventHandler<HelperLibrary.Keyboard.KeyboardEventArgs>(this.kybdRelayManager_KeyboardKeyClick);
            // 
            // btnUpdateRelay
            // 
            resources.ApplyResources(this.btnUpdateRelay, "btnUpdateRelay");
            this.btnUpdateRelay.Name = "btnUpdateRelay";
            this.btnUpdateRelay.UseVisualStyleBackColor = true;
            this.btnUpdateRelay.Click += new System.EventHandler(this.btnUpdateRelay_Click);
            // 
            // label2
            // 
            resources.ApplyResources(this.label2, "label2");
            this.label2.Name = "label2";
            // 
            // label3
            // 
            resources.ApplyResources(this.label3, "label3");
            this.label3.Name = "label3";
            // 
            // txtRelayName
            // 
            resources.ApplyResources(this.txtRelayName, "txtRelayName");
            this.txtRelayName.Name = "txtRelayName";
            this.txtRelayName.Tag = "RelayName";
            this.txtRelayName.Enter += new System.EventHandler(this.ControlEnterFocus);
            // 
            // txtRelayIPAddr
            // 
            resources.ApplyResources(this.txtRelayIPAddr, "txtRelayIPAddr");
            this.txtRelayIPAddr.Name = "txtRelayIPAddr";
            this.txtRelayIPAddr.Tag = "IPAddress";
            this.txtRelayIPAddr.Enter += new System.EventHandler(this.ControlEnterFocus);
            // 
            // btnCancel
            // 
            resources.ApplyResources(this.btnCancel, "btnCancel");
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.UseVisualStyleBackColor = true;
            // 
            // btnDeleteRelay
            // 
            resources.ApplyResources(this.btnDeleteRelay, "btnDeleteRelay");
            this.btnDeleteRelay.Name = "btnDeleteRelay";
            this.btnDeleteRelay.UseVisualStyleBackColor = true;
            this.btnDeleteRelay.Click += new System.EventHandler(this.btnDeleteRelay_Click);
            // 
            // frmRelay
            // 
            this.AcceptButton = this.CloseAll;
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.BackColor = System.Drawing.SystemColors.Window;
            this.CancelButton = this.btnCancel;
            this.Controls.Add(this.btnDeleteRelay);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.txtRelayIPAddr);
            this.Controls.Add(this.txtRelayName);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.btnUpdateRelay);
            this.Controls.Add(this.kybdRelayManager);
            this.Controls.Add(this.relayCondition);
            this.Controls.Add(this.advRun);
            this.Controls.Add(this.lbl_Response);
            this.Controls.Add(this.linkToManual);
            this.Controls.Add(this.advCmd);
            this.Controls.Add(this.advMode);
            this.Controls.Add(this.header);
            this.Controls.Add(this.numRelayTerminal);
            this.Controls.Add(this.lbl_Relay);
            this.Controls.Add(this.Relay8);
            this.Controls.Add(this.Relay6);
            this.Controls.Add(this.Relay7);
            this.Controls.Add(this.Relay5);
            this.Controls.Add(this.Relay4);
            this.Controls.Add(this.Relay2);
            this.Controls.Add(this.Relay3);
            this.Controls.Add(this.CloseAll);
            this.Controls.Add(this.RelayStatus);
            this.Controls.Add(this.Relay1);
            this.Controls.Add(this.numPrtNumber);
            this.Controls.Add(this.lbl_Port);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.cmbDeviceIP);
            this.ForeColor = System.Drawing.SystemColors.ControlText;
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.MinimizeBox = false;
            this.Name = "frmRelay";
            this.ShowInTaskbar = false;
            this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
            this.TopMost = true;
            this.WindowState = System.Windows.Forms.FormWindowState.Maximized;
            this.Load += new System.EventHandler(this.FrmRelay_Load);
            ((System.ComponentModel.ISupportInitialize)(this.numPrtNumber)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.numRelayTerminal)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.ComboBox cmbDeviceIP;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Label lbl_Port;
        private System.Windows.Forms.NumericUpDown numPrtNumber;
        private System.Windows.Forms.Button Relay1;
        private System.Windows.Forms.Button RelayStatus;
        private System.Windows.Forms.Button CloseAll;
        private System.Windows.Forms.Button Relay3;
        private System.Windows.Forms.Button Relay2;
        private System.Windows.Forms.Button Relay4;
        private System.Windows.Forms.Button Relay8;
        private System.Windows.Forms.Button Relay6;
        private System.Windows.Forms.Button Relay7;
        private System.Windows.Forms.Button Relay5;
        private System.Windows.Forms.NumericUpDown numRelayTerminal;
        private System.Windows.Forms.Label lbl_Relay;
        private System.Windows.Forms.ImageList statusImgList;
        private System.Windows.Forms.Label header;
        private System.Windows.Forms.CheckBox advMode;
        private System.Windows.Forms.TextBox advCmd;
        private System.Windows.Forms.LinkLabel linkToManual;
        private System.Windows.Forms.TextBox lbl_Response;
        private System.Windows.Forms.Button advRun;
        private System.Windows.Forms.CheckBox relayCondition;
        private HelperLibrary.Keyboard.KeyboardControl kybdRelayManager;
        private System.Windows.Forms.Button btnUpdateRelay;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.TextBox txtRelayName;
        private System.Windows.Forms.TextBox txtRelayIPAddr;
        private System.Windows.Forms.Button btnCancel;
        private System.Windows.Forms.Button btnDeleteRelay;
    }
}
