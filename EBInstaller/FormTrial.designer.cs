namespace EBInstaller
{
    partial class FormTrial
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.btnExit = new System.Windows.Forms.Button();
            this.btnTrial = new System.Windows.Forms.Button();
            this.btnActivate = new System.Windows.Forms.Button();
            this.rtbHelpInfo = new System.Windows.Forms.RichTextBox();
            this.lblTitle = new System.Windows.Forms.Label();
            this.rtfErrorInfo = new System.Windows.Forms.RichTextBox();
            this.SuspendLayout();
            // 
            // btnExit
            // 
            this.btnExit.Anchor = System.Windows.Forms.AnchorStyles.Bottom;
            this.btnExit.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnExit.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.btnExit.Location = new System.Drawing.Point(173, 211);
            this.btnExit.Name = "btnExit";
            this.btnExit.Size = new System.Drawing.Size(75, 35);
            this.btnExit.TabIndex = 2;
            this.btnExit.Text = "&Exit";
            this.btnExit.UseVisualStyleBackColor = true;
            this.btnExit.Click += new System.EventHandler(this.btnExit_Click);
            // 
            // btnTrial
            // 
            this.btnTrial.Anchor = System.Windows.Forms.AnchorStyles.Bottom;
            this.btnTrial.Font = new System.Drawing.Font("Tahoma", 11.25F, System.Drawing.FontStyle.Bold);
            this.btnTrial.Image = global::EBInstaller.Properties.Resources.OK16;
            this.btnTrial.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.btnTrial.Location = new System.Drawing.Point(248, 158);
            this.btnTrial.Name = "btnTrial";
            this.btnTrial.Size = new System.Drawing.Size(127, 42);
            this.btnTrial.TabIndex = 1;
            this.btnTrial.Text = "   &Start Trial!";
            this.btnTrial.UseVisualStyleBackColor = true;
            this.btnTrial.Click += new System.EventHandler(this.btnTrial_Click);
            // 
            // btnActivate
            // 
            this.btnActivate.Anchor = System.Windows.Forms.AnchorStyles.Bottom;
            this.btnActivate.Font = new System.Drawing.Font("Tahoma", 11.25F, System.Drawing.FontStyle.Bold);
            this.btnActivate.Image = global::EBInstaller.Properties.Resources.Key16;
            this.btnActivate.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.btnActivate.Location = new System.Drawing.Point(48, 158);
            this.btnActivate.Name = "btnActivate";
            this.btnActivate.Size = new System.Drawing.Size(127, 42);
            this.btnActivate.TabIndex = 0;
            this.btnActivate.Text = "&Activate!";
            this.btnActivate.UseVisualStyleBackColor = true;
            this.btnActivate.Click += new System.EventHandler(this.btnActivate_Click);
            // 
            // rtbHelpInfo
            // 
            this.rtbHelpInfo.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.rtbHelpInfo.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.rtbHelpInfo.Location = new System.Drawing.Point(14, 38);
            this.rtbHelpInfo.Name = "rtbHelpInfo";
            this.rtbHelpInfo.ReadOnly = true;
            this.rtbHelpInfo.Size = new System.Drawing.Size(392, 47);
            this.rtbHelpInfo.TabIndex = 4;
            this.rtbHelpInfo.TabStop = false;
            this.rtbHelpInfo.Text = "To activate your E-Board you need to register after downloading your license key " +
    "from \"my e-board\" section at \"http://www.product-portal.example/register\"";
            this.rtbHelpInfo.LinkClicked += new System.Windows.Forms.LinkClickedEventHandler(this.rtbHelpInfo_LinkClicked);
            // 
            // lblTitle
            // 
            this.lblTitle.Anchor = System.Windows.Forms.AnchorStyles.Top;
            this.lblTitle.Font = new System.Drawing.Font("Tahoma", 12F, System.Drawing.FontStyle.Bold);
            this.lblTitle.Location = new System.Drawing.Point(-10, 9);
            this.lblTitle.Name = "lblTitle";
            this.lblTitle.Size = new System.Drawing.Size(440, 19);
            this.lblTitle.TabIndex = 3;
            this.lblTitle.Text = "Software Activation!";
            this.lblTitle.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // rtfErrorInfo
            // 
            this.rtfErrorInfo.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.rtfErrorInfo.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.rtfErrorInfo.Location = new System.Drawing.Point(14, 91);
            this.rtfErrorInfo.Name = "rtfErrorInfo";
            this.rtfErrorInfo.ReadOnly = true;
            this.rtfErrorInfo.Size = new System.Drawing.Size(392, 61);
            this.rtfErrorInfo.TabIndex = 5;
            this.rtfErrorInfo.TabStop = false;
            this.rtfErrorInfo.Text = "Your Trial will be Expired in 00 Day(s)";
            this.rtfErrorInfo.LinkClicked += new System.Windows.Forms.LinkClickedEventHandler(this.rtbHelpInfo_LinkClicked);
            // 
            // FormTrial
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.btnExit;
            this.ClientSize = new System.Drawing.Size(420, 258);
            this.Controls.Add(this.rtfErrorInfo);
            this.Controls.Add(this.rtbHelpInfo);
            this.Controls.Add(this.lblTitle);
            this.Controls.Add(this.btnActivate);
            this.Controls.Add(this.btnExit);
            this.Controls.Add(this.btnTrial);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.Fixed3D;
            this.MaximizeBox = false;
            this.Name = "FormTrial";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Software Activation";
            this.Load += new System.EventHandler(this.FormTrial_Load);
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.FormTrial_FormClosing);
            this.ResumeLayout(false);

        }

        #endregion

        public System.Windows.Forms.Label lblTitle;
        private System.Windows.Forms.Button btnExit;
        private System.Windows.Forms.Button btnTrial;
        private System.Windows.Forms.Button btnActivate;
        private System.Windows.Forms.RichTextBox rtbHelpInfo;
        private System.Windows.Forms.RichTextBox rtfErrorInfo;
    }
}
