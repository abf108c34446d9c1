using System.Drawing;
using System.Windows.Forms;

namespace UCAgent.View
{
    /// <summary>
    /// Base of the settings window's dialogs: a fixed dialog, centred on its owner.
    /// </summary>
    public class DialogForm : Form
    {
        public DialogForm(string title, int width, int height)
        {
            Text = title;
            ClientSize = new Size(width, height);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            ShowInTaskbar = false;
            // CenterParent takes effect only when the dialog is shown with ShowDialog and an
            // owner.
            StartPosition = FormStartPosition.CenterParent;
        }

        /// <summary>
        /// Returns the control typed, so callers can keep it or wire its events.
        /// </summary>
        protected T Add<T>(T control, string text, int x, int y, int width, int height) where T : Control
        {
            control.Text = text;
            control.SetBounds(x, y, width, height);
            Controls.Add(control);
            return control;
        }
    }
}
