/*
 * Modal dialog that offers either starting a trial or a full activation. The static ShowForm
 * copies the session, version and days left onto a new instance before ShowDialog, and it disposes
 * the instance afterwards. On load, the days-left value decides the status text and whether the
 * trial button is enabled. Each action button first raises its cancelable event, then opens
 * FormActivation in the matching mode. An OK result from there is copied to this dialog's
 * DialogResult, records the chosen mode in FormModeResult and closes the dialog. Callers read
 * CurrentForm after ShowForm returns to get FormModeResult and TrialDaysLeft.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;
using HelperLibrary;
using EBInstaller.Properties;
namespace EBInstaller
{
    public partial class FormTrial : Form
    {
        /// <summary>
        /// Holds the latest instance made by ShowForm and is replaced on each call. It stays set
        /// after that instance is disposed, so its plain field-backed properties can still be read.
        /// </summary>
        public static FormTrial CurrentForm
        {
            get { return currentForm; }
            protected set { currentForm = value; }
        }



        private static FormTrial currentForm;

        /// <summary>
        /// Set only when FormActivation ends with OK. It is Full after activation, Trial after a
        /// trial that has days left, and null after a trial without days left.
        /// </summary>
        public FormActivation.FormMode? FormModeResult
        {
            get { return formModeResult; }
            set { formModeResult = value; }
        }

        private InstallationSession instSess;
        private Version appVersion;
        /// <summary>
        /// Null enables the trial button. Any value is shown either as days remaining or, when zero
        /// or less, as an expired trial.
        /// </summary>
        private int? trialDaysLeft;
        private FormActivation.FormMode? formModeResult;

        public InstallationSession InstSess { get => instSess; set => instSess = value; }
        public Version AppVersion { get => appVersion; set => appVersion = value; }
        public int? TrialDaysLeft { get => trialDaysLeft; set => trialDaysLeft = value; }

        /// <summary>
        /// Both events are raised before FormActivation opens. A handler that sets Cancel to true
        /// stops the click there, and the dialog's result stays unchanged.
        /// </summary>
        public event EventHandler<CancelEventArgs> ActivateButtonClicked;
        public event EventHandler<CancelEventArgs> TrialButtonClicked;

        /// <summary>
        /// Values are assigned to the fields before ShowDialog, because FormTrial_Load reads them
        /// when the form first shows. The returned value is the dialog result captured before
        /// Dispose.
        /// </summary>
        public static DialogResult ShowForm(string title, InstallationSession instSess, Version appVersion, int? trialDaysLeft)
        {
            currentForm = new FormTrial();
            currentForm.Text = title;
            currentForm.instSess = instSess;
            currentForm.appVersion = appVersion;
            currentForm.trialDaysLeft = trialDaysLeft;

            var dlgResult = currentForm.ShowDialog();
            currentForm.Dispose();
            return dlgResult;
        }

        public FormTrial()
        {
            InitializeComponent();

            Icon = Resources.Key;
        }

        /// <summary>
        /// Handles LinkClicked for both rich text boxes. Process.Start opens the link text with its
        /// default shell handler, and any failure is shown in a message box instead of escaping the
        /// event.
        /// </summary>
        private void rtbHelpInfo_LinkClicked(object sender, LinkClickedEventArgs e)
        {
            try
            {
                if (e.LinkText != null)
                    Process.Start(e.LinkText);
            }
            catch (Exception ex)
            {
                AdvMessageBox.Show(ex);
            }
        }

        private void FormTrial_Load(object sender, EventArgs e)
        {
            try
            {
                BringToFront();

                // Example: 5 shows the days-left message. 0 or -2 shows red expired text followed
                // by the device ID on a new line. Null clears the box.
                if (trialDaysLeft != null)
                {
                    if (trialDaysLeft > 0)
                    {
                        rtfErrorInfo.Text = string.Format("Your Trial will be expired in {0} day(s)",
                            trialDaysLeft);
                    }
                    else
                    {
                        rtfErrorInfo.ForeColor = Color.Red;
                        rtfErrorInfo.Text =
                            "Sorry, your trial is expired, if you want to extend your trial please contact us at http://www.product-portal.example/contact";
                        // Reading DeviceID here makes the session compute and cache it if it has
                        // not done so already.
                        rtfErrorInfo.AppendText(string.Format("{0}Device ID: {1}", Environment.NewLine,
                            instSess.DeviceID));
                    }
                }
                else
                {
                    rtfErrorInfo.Clear();
                }

                // Runs after the text is set, so the trial button follows the same trialDaysLeft
                // value.
                HandleControls();
            }
            catch (Exception ex)
            {
                AdvMessageBox.Show(ex);
            }
        }

        private void btnExit_Click(object sender, EventArgs e)
        {
            try
            {
                // Setting Cancel before Close makes ShowForm return Cancel.
                DialogResult = DialogResult.Cancel;
                Close();
            }
            catch (Exception ex)
            {
                AdvMessageBox.Show(ex);
            }
        }

        private void btnTrial_Click(object sender, EventArgs e)
        {
            try
            {
                var handler = TrialButtonClicked;
                var cancelArgs = new CancelEventArgs(false);
                if (handler != null)
                    handler(this, cancelArgs);

                if (cancelArgs.Cancel)
                    return;

                // The nested dialog's result becomes this form's result.
                DialogResult = FormActivation.ShowForm(this.Text, instSess, appVersion, FormActivation.FormMode.Trial);
                // Read from the FormActivation instance after it has closed, so the value reflects
                // what that dialog found.
                TrialDaysLeft = FormActivation.CurrentForm.TrialDaysLeft;

                if (DialogResult == DialogResult.OK)
                {
                    // Example: 14 days left gives Trial. 0 or null gives null, because a lifted
                    // comparison with null is false.
                    FormModeResult = TrialDaysLeft > 0 ? (FormActivation.FormMode?)FormActivation.FormMode.Trial : null;
                    Close();
                }
            }
            catch (Exception ex)
            {
                AdvMessageBox.Show(ex);
            }
        }

        private void FormTrial_FormClosing(object sender, FormClosingEventArgs e)
        {
        }

        private void btnActivate_Click(object sender, EventArgs e)
        {
            try
            {
                var handler = ActivateButtonClicked;
                var cancelArgs = new CancelEventArgs(false);
                if (handler != null)
                    handler(this, cancelArgs);

                if (cancelArgs.Cancel)
                    return;

                DialogResult = FormActivation.ShowForm(this.Text, instSess, appVersion, FormActivation.FormMode.Full);
                if (DialogResult == DialogResult.OK)
                {
                    // Full activation sets the mode without checking any day count.
                    FormModeResult = FormActivation.FormMode.Full;
                    Close();
                }
            }
            catch (Exception ex)
            {
                AdvMessageBox.Show(ex);
            }
        }

        /// <summary>
        /// A trial can be started only while no days-left value is known. With any number,
        /// including zero, only activation remains available.
        /// </summary>
        private void HandleControls()
        {
            btnTrial.Enabled = trialDaysLeft == null;
        }
    }
}
