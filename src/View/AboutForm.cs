using System.Reflection;
using System.Windows.Forms;

namespace UCAgent.View
{
    public class AboutForm : DialogForm
    {
        public AboutForm() : base("About", 260, 90)
        {
            AssemblyName assembly = typeof(AboutForm).Assembly.GetName();
            // Shows the assembly's own name and version.
            Add(new Label(), assembly.Name + " " + assembly.Version, 12, 15, 236, 20);
            // OK closes through its DialogResult, and Enter presses it.
            AcceptButton = Add(new Button { DialogResult = DialogResult.OK }, "OK", 173, 55, 75, 23);
        }
    }
}
