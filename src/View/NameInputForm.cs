using System;
using System.Windows.Forms;

namespace UCAgent.View
{
    /// <summary>
    /// Asks for the agent's name; OK with an empty name is refused.
    /// </summary>
    public class NameInputForm : DialogForm
    {
        private TextBox textBoxName;

        public string AgentName
        {
            // Trimmed, so a name of only spaces counts as empty.
            get { return textBoxName.Text.Trim(); }
        }

        public NameInputForm(string name) : base("Agent name", 280, 80)
        {
            textBoxName = Add(new TextBox(), name, 12, 12, 256, 20);
            Button buttonOk = Add(new Button(), "OK", 112, 45, 75, 23);
            // OK has no DialogResult of its own. The handler sets it, so an empty name leaves the
            // dialog open.
            buttonOk.Click += new EventHandler(buttonOk_Click);
            AcceptButton = buttonOk;
            CancelButton = Add(new Button { DialogResult = DialogResult.Cancel }, "Cancel", 193, 45, 75, 23);
        }

        private void buttonOk_Click(object sender, EventArgs e)
        {
            if (AgentName != "")
                DialogResult = DialogResult.OK;
        }
    }
}
