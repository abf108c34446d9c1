using System;
using System.Diagnostics;
using System.Windows.Forms;
using UCAgent.Properties;

namespace UCAgent.View
{
    /// <summary>
    /// Says which version is available, with a link to its download page.
    /// </summary>
    public class UpdateForm : DialogForm
    {
        private const string DOWNLOAD_URL = "http://www.updates.example/ucontrol/";

        private Label labelVersion;

        public UpdateForm() : base("Update available", 300, 90)
        {
            labelVersion = Add(new Label(), "", 12, 12, 276, 20);
            // The link text is the download address itself.
            LinkLabel linkLabelDownload = Add(new LinkLabel(), DOWNLOAD_URL, 12, 35, 276, 20);
            linkLabelDownload.LinkClicked += new LinkLabelLinkClickedEventHandler(linkLabelDownload_LinkClicked);
            CancelButton = Add(new Button { DialogResult = DialogResult.Cancel }, "Close", 213, 60, 75, 23);
        }

        protected override void OnVisibleChanged(EventArgs e)
        {
            // Read again on each visibility change, so a reused form shows the latest version
            // found.
            labelVersion.Text = "Version " + Settings.Default.lastVersionAvailable + " is available.";
            base.OnVisibleChanged(e);
        }

        private void linkLabelDownload_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            // A failure to open the browser is ignored and the form stays open.
            try
            {
                Process.Start(DOWNLOAD_URL);
            }
            catch { }
        }
    }
}
