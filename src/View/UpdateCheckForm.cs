using System.Threading;
using System.Windows.Forms;
using UCAgent.Controller;
using UCAgent.Properties;
using UCAgent.Utils;

namespace UCAgent.View
{
    /// <summary>
    /// Asks the update site for the last version while it shows, then closes with Yes when it is
    /// newer than this one, No when not, and Abort when the check fails.
    /// </summary>
    public class UpdateCheckForm : DialogForm
    {
        // The version of this program, as MainForm compares it.
        public const int CURRENT_VERSION = 4;

        public UpdateCheckForm() : base("Updates", 260, 50)
        {
            Add(new Label(), "Checking for updates...", 12, 15, 236, 20);
            Shown += delegate { new Thread(CheckForUpdates) { IsBackground = true }.Start(); };
        }

        private void CheckForUpdates()
        {
            DialogResult result;
            try
            {
                int lastVersion = Updater.GetLastVersionAvailable();
                Settings.Default.lastVersionAvailable = lastVersion;
                Settings.Default.Save();
                result = lastVersion > CURRENT_VERSION ? DialogResult.Yes : DialogResult.No;
            }
            catch
            {
                result = DialogResult.Abort;
            }
            try
            {
                Invoke(new DefaultDelegate(delegate { DialogResult = result; }));
            }
            catch { }
        }
    }
}
