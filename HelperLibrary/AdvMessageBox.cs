using System;
using System.Drawing;
using System.Windows.Forms;

namespace HelperLibrary
{
    public enum AdvMessageBoxIcon
    {
        Error,
        Warning,
        Information
    }

    public class AdvMessageBoxEventArgs : EventArgs
    {
        /// <summary>Number of message boxes open when this one is about to show.</summary>
        public int Count { get; set; }
        public AdvMessageBoxIcon Icontype { get; set; }
        public bool Cancel { get; set; }
    }

    /// <summary>
    /// A message box that shows a message with its icon and, for an exception, the printed
    /// exception chain under a details box.
    /// </summary>
    public class AdvMessageBox : Form
    {
        private static int openCount;

        /// <summary>Raised before every box shows; a handler may cancel it.</summary>
        public static event EventHandler<AdvMessageBoxEventArgs> BeforeShow;

        private readonly PictureBox picIcon = new PictureBox();
        private readonly Label lblMessage = new Label();
        private readonly TextBox txtDetails = new TextBox();
        private readonly Button btnOK = new Button();
        private AdvMessageBoxIcon iconType = AdvMessageBoxIcon.Information;

        /// <summary>The printed exception chain shown as details; Init fills it when empty.</summary>
        public string StrExceptionRec { get; set; }

        public AdvMessageBox()
        {
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterScreen;
            MaximizeBox = false;
            MinimizeBox = false;
            ClientSize = new Size(460, 260);

            picIcon.SetBounds(12, 12, 32, 32);
            lblMessage.SetBounds(56, 12, 392, 60);
            txtDetails.SetBounds(12, 80, 436, 130);
            txtDetails.Multiline = true;
            txtDetails.ReadOnly = true;
            txtDetails.ScrollBars = ScrollBars.Both;
            btnOK.SetBounds(373, 222, 75, 26);
            btnOK.Text = "OK";
            btnOK.DialogResult = DialogResult.OK;
            AcceptButton = btnOK;
            Controls.AddRange(new Control[] { picIcon, lblMessage, txtDetails, btnOK });
        }

        public void Init(Exception ex, string title, AdvMessageBoxIcon icon)
        {
            if (string.IsNullOrEmpty(StrExceptionRec))
                StrExceptionRec = PrintExceptionRec(ex);
            Init(ex == null ? string.Empty : ex.Message, title, icon);
            txtDetails.Text = StrExceptionRec;
        }

        public void Init(string message, string title, AdvMessageBoxIcon icon)
        {
            Text = title;
            lblMessage.Text = message;
            iconType = icon;
            picIcon.Image = (icon == AdvMessageBoxIcon.Error ? SystemIcons.Error : icon == AdvMessageBoxIcon.Warning ? SystemIcons.Warning : SystemIcons.Information).ToBitmap();
            txtDetails.Visible = !string.IsNullOrEmpty(StrExceptionRec);
        }

        /// <summary>
        /// Raises BeforeShow with the number of boxes open; a cancelled box is not shown and
        /// answers Cancel.
        /// </summary>
        public new DialogResult ShowDialog()
        {
            var args = new AdvMessageBoxEventArgs { Count = openCount, Icontype = iconType };
            BeforeShow?.Invoke(this, args);
            if (args.Cancel)
                return DialogResult.Cancel;

            openCount++;
            try
            {
                return base.ShowDialog();
            }
            finally
            {
                openCount--;
            }
        }

        public static string PrintExceptionRec(Exception ex)
        {
            return ex.ToStringRecursive();
        }

        public static DialogResult Show(Exception ex)
        {
            using (var amb = new AdvMessageBox())
            {
                amb.Init(ex, "Error", AdvMessageBoxIcon.Error);
                return amb.ShowDialog();
            }
        }
    }
}
