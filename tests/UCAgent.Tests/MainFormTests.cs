using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using UCAgent.Controller;
using UCAgent.Controller.Agent;
using UCAgent.Model.Messaging;
using UCAgent.Properties;
using UCAgent.Utils;
using UCAgent.View;
using Xunit;

namespace UCAgent.Tests
{
    /// <summary>
    /// Each test builds its own MainForm over the shared static agents. Dispose clears the agents'
    /// events so a disposed form is never called back.
    /// </summary>
    public class MainFormTests : IDisposable
    {
        const BindingFlags Private = BindingFlags.NonPublic | BindingFlags.Instance;
        readonly MainForm form;

        public MainFormTests()
        {
            UpdateSite.Init();
            // Update checks and authentication are off, so no balloon or dialog gets in the way
            // unless a test turns them on.
            Settings.Default.checkForUpdates = false;
            Settings.Default.lastVersionAvailable = -1;
            UCSystem.AuthenticationEnabled = false;
            // As at the program's start, MainForm_Load starts the agents.
            Stop(UCSystem.NetAgent);
            Stop(UCSystem.BluetoothAgent);
            // Both agents start enabled, so Show waits for both checkboxes to tick.
            Settings.Default.netAgentEnabled = Settings.Default.bluetoothAgentEnabled = true;
            form = new MainForm();
        }

        static void Stop(DeviceAgent agent)
        {
            // Starts true when the agent is already stopped, so the wait does not hinge on an
            // event.
            bool stopped = !agent.Running;
            agent.OnStateChanged += state => stopped |= state == AgentState.Disabled;
            agent.Running = false;
            Wait.Until(() => stopped);
        }

        /// <summary>
        /// The handlers these tests add are never removed one by one; clearing the backing fields
        /// drops them all.
        /// </summary>
        public void Dispose()
        {
            // The program has one window for its whole life; each test here has its own.
            foreach (DeviceAgent agent in new DeviceAgent[] { UCSystem.NetAgent, UCSystem.BluetoothAgent })
                foreach (string name in new[] { "OnStateChanged", "OnNewConnection" })
                    typeof(DeviceAgent).GetField(name, Private).SetValue(agent, null);
            form.Dispose();
        }

        T Field<T>(string name)
        {
            // Reads a private field of the form by reflection.
            return (T)typeof(MainForm).GetField(name, Private).GetValue(form);
        }

        void Show()
        {
            form.Show();
            // Ready once both agents are up and both progress images are hidden again.
            Wait.Until(() => form.Visible && Field<CheckBox>("checkBoxWifi").Checked && Field<CheckBox>("checkBoxBluetooth").Checked
                && !Field<PictureBox>("pictureBoxWifiProgress").Visible && !Field<PictureBox>("pictureBoxBluetoothProgress").Visible);
        }

        static void Click(LinkLabel link)
        {
            // LinkLabel has no PerformClick, so the protected OnLinkClicked is invoked with its
            // first link.
            typeof(LinkLabel).GetMethod("OnLinkClicked", Private).Invoke(link, new object[] { new LinkLabelLinkClickedEventArgs(link.Links[0]) });
        }

        /// <summary>
        /// Hands each modal dialog that shows to act, until act returns true.
        /// </summary>
        static void OnDialog(Func<Form, bool> act)
        {
            // A WinForms timer ticks on the UI thread, so it reaches a modal dialog while
            // ShowDialog blocks the test's call.
            var timer = new System.Windows.Forms.Timer { Interval = 50 };
            timer.Tick += delegate
            {
                // Copied to a list because act may close a dialog and so change OpenForms.
                foreach (Form dialog in Application.OpenForms.Cast<Form>().Where(f => f.Modal && f.Visible).ToList())
                    if (act(dialog))
                    {
                        // Disposing stops polling; a handler that never returns true keeps
                        // polling.
                        timer.Dispose();
                        return;
                    }
            };
            timer.Start();
        }

        /// <summary>
        /// Fills the dialog's text boxes in order and clicks OK; true when the dialog took it.
        /// </summary>
        static bool Answer(Form dialog, params string[] texts)
        {
            // Boxes are filled in the order of the dialog's Controls collection.
            var boxes = dialog.Controls.OfType<TextBox>().ToArray();
            for (int i = 0; i < texts.Length; i++)
                boxes[i].Text = texts[i];
            // A refused OK leaves DialogResult at None, so this returns false.
            dialog.AcceptButton.PerformClick();
            return dialog.DialogResult == DialogResult.OK;
        }

        static IEnumerable<Control> All(Control parent)
        {
            // Depth first, each parent after its children, with the form itself last.
            return parent.Controls.Cast<Control>().SelectMany(c => All(c)).Concat(new[] { parent });
        }

        [Fact]
        public void WindowOpensLaidOut()
        {
            Show();
            foreach (Control parent in All(form))
            {
                var shown = parent.Controls.Cast<Control>().Where(c => c.Visible).ToList();
                foreach (Control control in shown)
                {
                    // Each visible control must lie inside its parent, overlap no visible sibling,
                    // and, for labels and buttons, have text.
                    Assert.True(parent.ClientRectangle.Contains(control.Bounds), control.Name);
                    Assert.False(shown.Any(other => other != control && other.Bounds.IntersectsWith(control.Bounds)), control.Name);
                    Assert.False(control is Label || control is ButtonBase ? control.Text == "" : false, control.Name);
                }
            }
            // Icon 0 is Bluetooth and 1 is Wi-Fi, as the connection test below expects.
            Assert.Equal(2, Field<ImageList>("imageList").Images.Count);
            Assert.False(Field<TextBox>("textBoxAgentName").Focused);
        }

        [Fact]
        public void HiddenModeShowsOnlyTheTrayUntilShowSettings()
        {
            typeof(Program).GetProperty("HiddenMode").SetValue(null, true);
            try
            {
                form.Show();
                // In hidden mode the form hides itself once shown, and only the tray icon stays.
                Wait.Until(() => !form.Visible);
                Assert.True(Field<NotifyIcon>("notifyIcon").Visible);
                Field<ToolStripMenuItem>("showSettingsToolStripMenuItem").PerformClick();
                Assert.True(form.Visible);
            }
            finally
            {
                typeof(Program).GetProperty("HiddenMode").SetValue(null, false);
            }
        }

        [Fact]
        public void DoneAndTheCloseBoxHideTheWindow()
        {
            Show();
            Field<Button>("buttonDone").PerformClick();
            Assert.False(form.Visible);
            Show();
            form.Close();
            // Close hides the window; it must not dispose it.
            Assert.False(form.Visible || form.IsDisposed);
        }

        [Fact]
        public void NameBoxOpensNameInputFormAndTheNameIsKept()
        {
            Show();
            bool refused = false;
            OnDialog(dialog =>
            {
                if (!(dialog is NameInputForm)) return false;
                // An empty name must leave the same dialog open, which then takes the real name.
                refused = !Answer(dialog, "");
                return Answer(dialog, "Living room");
            });
            // Entering the name box opens the name dialog.
            Field<TextBox>("textBoxAgentName").Select();
            Wait.Until(() => Field<TextBox>("textBoxAgentName").Text == "Living room");
            // Reload rereads stored settings, so this proves the name was saved and not only held
            // in memory.
            Settings.Default.Reload();
            Assert.Equal("Living room", UCSystem.Name);
            Assert.True(refused);
        }

        [Fact]
        public void ProtectionAsksForCredentialsAndChangeSetsThem()
        {
            // With no stored key, ticking protection must ask for credentials.
            UCSystem.AuthenticationKey = null;
            Show();
            var accepted = new List<bool>();
            OnDialog(dialog =>
            {
                if (!(dialog is AuthenticationForm)) return false;
                accepted.Add(Answer(dialog, "phone", ""));
                // Both an empty password and this 17-byte name are refused before the valid pair
                // is taken.
                accepted.Add(Answer(dialog, "seventeen-bytes-x", "secret"));
                accepted.Add(Answer(dialog, "phone", "secret"));
                return true;
            });
            Field<CheckBox>("checkBoxAuthEnabled").Checked = true;
            Assert.Equal(new[] { false, false, true }, accepted);
            Settings.Default.Reload();
            Assert.True(UCSystem.AuthenticationEnabled);
            // The stored key is SHA-1 of the password's UTF-8 bytes.
            Assert.Equal(CryptographicUtils.hashSHA1(Encoding.UTF8.GetBytes("secret")), UCSystem.AuthenticationKey);
            Assert.Equal("phone", Field<TextBox>("textBoxAuthName").Text);

            OnDialog(dialog => dialog is AuthenticationForm && Answer(dialog, "tablet", "other"));
            Field<Button>("buttonAuthChange").PerformClick();
            Assert.Equal("tablet", Field<TextBox>("textBoxAuthName").Text);
        }

        [Fact]
        public void AutomaticUpdatesChoiceIsKept()
        {
            Show();
            Field<CheckBox>("checkBoxAutomaticUpdates").Checked = true;
            Settings.Default.Reload();
            Assert.True(Settings.Default.checkForUpdates);
        }

        [Fact]
        public void CheckNowSaysUpToDateShowsTheUpdateOrTheError()
        {
            Show();
            // With "4" served the agent counts as up to date; "5" is newer and is remembered.
            Assert.Equal(Localizable.updater_updated_title, CheckNow("4"));
            Assert.IsType<UpdateForm>(CheckNowDialog("5"));
            Assert.Equal(5, Settings.Default.lastVersionAvailable);
            // With the site stopped the check must end in the error dialog.
            Assert.Equal(Localizable.updater_error_title, CheckNow(null));
        }

        string CheckNow(string version)
        {
            return CheckNowDialog(version).Text;
        }

        Form CheckNowDialog(string version)
        {
            if (version == null)
                UpdateSite.Stop();
            else
                UpdateSite.Serve(version);
            Form shown = null;
            OnDialog(dialog =>
            {
                // The progress dialog is skipped; the first other dialog is the result.
                if (dialog is UpdateCheckForm) return false;
                shown = dialog;
                dialog.Close();
                return true;
            });
            Click(Field<LinkLabel>("linkLabelCheckNow"));
            return shown;
        }

        [Fact]
        public void BalloonShowsAtStartWhenAnEarlierCheckSawANewerVersion()
        {
            Settings.Default.checkForUpdates = true;
            Settings.Default.lastVersionAvailable = 5;
            Show();
            Assert.Contains(Application.OpenForms.Cast<Form>(), f => f.GetType().Name == "BalloonWindow");
        }

        [Fact]
        public void QuitAsksAndEndsTheProgram()
        {
            // Quit ends the process, so it runs in a program of its own, driven through the display.
            var program = Process.Start(new ProcessStartInfo("mono", "\"" + typeof(MainForm).Assembly.Location + "\"") { UseShellExecute = false });
            try
            {
                // 254, 453: the middle of the Quit button in MainForm.resx's layout.
                Assert.True(Xdotool("search --sync --onlyvisible --name ^UCAgent$ mousemove --window %1 254 453 click 1"));
                // Enter confirms the quit question, and the process must then exit on its own
                // within 15 s.
                Assert.True(Xdotool("search --sync --onlyvisible --name ^" + Localizable.quit_title + "$ windowfocus --sync %1 key Return"));
                Assert.True(program.WaitForExit(15000));
            }
            finally
            {
                // Killed only if it outlived the wait, so no agent is left holding the ports.
                if (!program.HasExited) program.Kill();
            }
        }

        static bool Xdotool(string arguments)
        {
            var xdotool = Process.Start(new ProcessStartInfo("xdotool", arguments) { UseShellExecute = false });
            // search --sync blocks until a window matches, so a missing window counts as a failure
            // after 15 s.
            if (xdotool.WaitForExit(15000)) return xdotool.ExitCode == 0;
            xdotool.Kill();
            return false;
        }

        [Fact]
        public void AboutOpens()
        {
            Show();
            bool opened = false;
            // Returns true only for AboutForm, which records it and ends this poll.
            OnDialog(dialog => dialog is AboutForm && (opened = true));
            // Closes any modal dialog and keeps polling until the About dialog has been seen.
            OnDialog(dialog => { dialog.Close(); return opened; });
            Click(Field<LinkLabel>("linkLabelAbout"));
            Assert.True(opened);
        }

        [Theory]
        [InlineData(false, "checkBoxWifi", "wifiLocalNetworkToolStripMenuItem", "pictureBoxWifiProgress")]
        [InlineData(true, "checkBoxBluetooth", "bluetoothToolStripMenuItem", "pictureBoxBluetoothProgress")]
        public void AgentSwitchesFromTheCheckboxAndTheTrayItem(bool bluetooth, string checkBox, string menuItem, string progress)
        {
            DeviceAgent agent = bluetooth ? (DeviceAgent)UCSystem.BluetoothAgent : UCSystem.NetAgent;
            Show();
            Assert.True(Field<ToolStripMenuItem>(menuItem).Checked);
            Field<CheckBox>(checkBox).Checked = false;
            // Unticking must stop the agent, uncheck the tray item and save the choice.
            Wait.Until(() => !agent.Running && !Field<ToolStripMenuItem>(menuItem).Checked);
            Assert.False(bluetooth ? Settings.Default.bluetoothAgentEnabled : Settings.Default.netAgentEnabled);

            bool progressShown = false;
            // The progress image must show while the agent starts and hide once it is up.
            Field<PictureBox>(progress).VisibleChanged += delegate { progressShown |= Field<PictureBox>(progress).Visible; };
            Field<ToolStripMenuItem>(menuItem).PerformClick();
            Wait.Until(() => agent.Running && Field<CheckBox>(checkBox).Checked && progressShown && !Field<PictureBox>(progress).Visible);
        }

        [Theory]
        [InlineData(NetAgent.PORT, 1, false)]
        [InlineData(BluetoothAgentTests.PORT, 0, false)]
        [InlineData(NetAgent.PORT, 1, true)]
        public void ConnectionIsListedWithItsIconAndTimeAndDisconnectEndsIt(int port, int icon, bool arrivesHidden)
        {
            Show();
            // In hidden mode the client connects with the window away, and the list must still
            // fill.
            if (arrivesHidden) Field<Button>("buttonDone").PerformClick();
            var list = Field<ListView>("listViewConnections");
            using (var phone = Phone.Connect(port))
            {
                // Discards the connection ack.
                phone.Read(32);
                if (arrivesHidden)
                {
                    Wait.Until(() => list.Items.Count == 1);
                    Field<ToolStripMenuItem>("showSettingsToolStripMenuItem").PerformClick();
                }
                // The phone keeps talking: a Wi-Fi connection ends after 250 ms without a message.
                Wait.Until(() =>
                {
                    phone.Send(new ScreenInfoMessage().getBytes());
                    phone.Read(32);
                    // The listed time reaches 00:00:01 only after the connection has been open
                    // about a second.
                    return list.Items.Count == 1 && list.Items[0].Text == "00:00:01";
                });
                Assert.Equal(icon, list.Items[0].ImageIndex);
                list.Items[0].Selected = true;
                Field<ToolStripMenuItem>("disconnectToolStripMenuItem").PerformClick();
                // After Disconnect the client must read end of stream.
                Assert.Empty(phone.Read(32));
                // updateThread is cleared once no connection is listed.
                Wait.Until(() => list.Items.Count == 0 && Field<Thread>("updateThread") == null);
            }
        }
    }
}
