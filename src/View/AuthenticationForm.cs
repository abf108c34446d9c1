using System;
using System.Text;
using System.Windows.Forms;
using UCAgent.Controller;
using UCAgent.Utils;

namespace UCAgent.View
{
    /// <summary>
    /// Asks for the name and password that the phone must give; OK stores the name and the
    /// password's SHA-1 in UCSystem.
    /// </summary>
    public class AuthenticationForm : DialogForm
    {
        // The name's field in ConnectionAckMessage holds 16 bytes.
        private const int NAME_MAX_BYTES = 16;

        private TextBox textBoxName;
        private TextBox textBoxPassword;

        public AuthenticationForm() : base("Protection", 280, 110)
        {
            Add(new Label(), "Name:", 12, 15, 70, 20);
            textBoxName = Add(new TextBox(), UCSystem.AuthenticationName, 88, 12, 180, 20);
            Add(new Label(), "Password:", 12, 41, 70, 20);
            textBoxPassword = Add(new TextBox { PasswordChar = '*' }, "", 88, 38, 180, 20);
            Button buttonOk = Add(new Button(), "OK", 112, 75, 75, 23);
            buttonOk.Click += new EventHandler(buttonOk_Click);
            AcceptButton = buttonOk;
            CancelButton = Add(new Button { DialogResult = DialogResult.Cancel }, "Cancel", 193, 75, 75, 23);
        }

        private void buttonOk_Click(object sender, EventArgs e)
        {
            string name = textBoxName.Text;
            if (name == "" || textBoxPassword.Text == "" || Encoding.UTF8.GetByteCount(name) > NAME_MAX_BYTES)
                return;
            UCSystem.AuthenticationName = name;
            UCSystem.AuthenticationKey = CryptographicUtils.hashSHA1(Encoding.UTF8.GetBytes(textBoxPassword.Text));
            DialogResult = DialogResult.OK;
        }
    }
}
