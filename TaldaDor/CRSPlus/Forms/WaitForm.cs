/*
 * Shows a fixed, centred dialog with a message label and a progress bar, driven through Message,
 * MaxVal and Val. With ControlBox off, the title bar shows no buttons.
 */
using System.Drawing;
using System.Windows.Forms;

namespace TaldaDor.CRSPlus.Forms
{
    /// <summary>
    /// A small window that shows what a long job is doing and how far it has got.
    /// </summary>
    public class WaitForm : Form
    {
        private readonly Label lblMessage = new Label { Location = new Point(12, 12), Size = new Size(460, 60) };
        private readonly ProgressBar progress = new ProgressBar { Location = new Point(12, 80), Size = new Size(460, 20) };

        public WaitForm()
        {
            Text = "Please wait";
            ClientSize = new Size(484, 112);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            ControlBox = false;
            StartPosition = FormStartPosition.CenterScreen;
            Controls.Add(lblMessage);
            Controls.Add(progress);
        }

        public string Message { get { return lblMessage.Text; } set { lblMessage.Text = value; } }
        public int MaxVal { get { return progress.Maximum; } set { progress.Maximum = value; } }
        /// <summary>
        /// Val must lie between the bar's Minimum (0 unless changed) and MaxVal, or ProgressBar
        /// throws; set MaxVal first.
        /// </summary>
        public int Val { get { return progress.Value; } set { progress.Value = value; } }
    }
}
