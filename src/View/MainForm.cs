/*
 * Main settings window and tray presence for an agent that accepts device connections over a local
 * network and over Bluetooth. The agents raise state and connection events on other threads. Each
 * handler passes the event through Invoke to a method on the UI thread, which syncs the
 * checkboxes, the tray menu items and the progress pictures, or adds a row to the connection list.
 * A background refresher thread rewrites each row's elapsed time every 500 ms and drops rows whose
 * connection has stopped. Closing the window only hides it; quitEvent is the path that ends the
 * process.
 */
using InTheHand.Net.Sockets;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using System.Threading;
using UCAgent.Controller;
using UCAgent.Controller.Agent;
using UCAgent.Model;
using UCAgent.Properties;
using UCAgent.Utils;

namespace UCAgent.View
{
    public class MainForm : Form
    {
        /// <summary>
        /// While true, FormClosing cancels the close and hides the window instead; quitEvent sets
        /// it to false just before closing for real.
        /// </summary>
        private bool preventClosing = true;
        /// <summary>
        /// Created on first use by ShowUpdateForm and reused on later calls.
        /// </summary>
        private UpdateForm updateForm = null;
        /// <summary>
        /// The running refresher thread, or null when none runs; it is set and cleared under
        /// lock(listViewConnections).
        /// </summary>
        private Thread updateThread = null;

        /// <summary>
        /// Control values are filled from UCSystem before the state events are wired, so later
        /// agent state changes keep the controls in step.
        /// </summary>
        public MainForm()
        {
            InitializeComponent();

            textBoxAgentName.Text = UCSystem.Name;
            string authName = UCSystem.AuthenticationName;
            textBoxAuthName.Text = authName == null ? "" : authName;
            checkBoxAuthEnabled.Checked = UCSystem.AuthenticationEnabled;
            // Makes every character except the first and the last clickable; for text of length
            // 12, the link starts at index 1 and spans 10 characters.
            linkLabelCheckNow.LinkArea = new LinkArea(1, linkLabelCheckNow.Text.Length - 2);

            UCSystem.NetAgent.OnStateChanged += new AgentStateDelegate(OnNetStateChangedAction);
            UCSystem.BluetoothAgent.OnStateChanged += new AgentStateDelegate(OnBluetoothStateChangedAction);
        }

        /// <summary>
        /// Hides Form.Visible with new, so the update check below runs only when the property is
        /// set through a MainForm reference, not through Show() or a base-typed reference. Setting
        /// it to true starts a background fetch of the latest version, then compares the stored
        /// version right away, so the prompt can rely on the result of an earlier check.
        /// </summary>
        public new bool Visible
        {
            get
            {
                return base.Visible;
            }
            set
            {
                base.Visible = value;

                if (value)
                {
                    // check for updates
                    if (Settings.Default.checkForUpdates)
                    {
                        new Thread(new ThreadStart(UpdateLastVersionAvailable)).Start();
                        int lastVersion = Settings.Default.lastVersionAvailable;
                        if (lastVersion >= 0 && lastVersion > UpdateCheckForm.CURRENT_VERSION)
                            ShowUpdateForm();
                    }
                }
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MainForm));
            this.flowLayoutPanel = new System.Windows.Forms.FlowLayoutPanel();
            this.buttonDone = new System.Windows.Forms.Button();
            this.buttonQuit = new System.Windows.Forms.Button();
            this.panelFill = new System.Windows.Forms.Panel();
            this.groupBoxMain = new System.Windows.Forms.GroupBox();
            this.listViewConnections = new System.Windows.Forms.ListView();
            this.columnHeader1 = ((System.Windows.Forms.ColumnHeader)(new System.Windows.Forms.ColumnHeader()));
            this.contextMenuStripConnections = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.disconnectToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.imageList = new System.Windows.Forms.ImageList(this.components);
            this.tableLayoutPanel2 = new System.Windows.Forms.TableLayoutPanel();
            this.checkBoxAutomaticUpdates = new System.Windows.Forms.CheckBox();
            this.linkLabelAbout = new System.Windows.Forms.LinkLabel();
            this.linkLabelCheckNow = new System.Windows.Forms.LinkLabel();
            this.groupBoxSecurity = new System.Windows.Forms.GroupBox();
            this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
            this.labelAuthName = new System.Windows.Forms.Label();
            this.label1 = new System.Windows.Forms.Label();
            this.textBoxAuthName = new System.Windows.Forms.TextBox();
            this.textBoxAuthPassword = new System.Windows.Forms.TextBox();
            this.buttonAuthChange = new System.Windows.Forms.Button();
            this.checkBoxAuthEnabled = new System.Windows.Forms.CheckBox();
            this.groupBoxSettings = new System.Windows.Forms.GroupBox();
            this.tableLayoutPanel3 = new System.Windows.Forms.TableLayoutPanel();
            this.pictureBoxBluetoothProgress = new System.Windows.Forms.PictureBox();
            this.checkBoxWifi = new System.Windows.Forms.CheckBox();
            this.pictureBoxWifiProgress = new System.Windows.Forms.PictureBox();
            this.checkBoxBluetooth = new System.Windows.Forms.CheckBox();
            this.labelConnections = new System.Windows.Forms.Label();
            this.panelName = new System.Windows.Forms.Panel();
            this.textBoxAgentName = new System.Windows.Forms.TextBox();
            this.labelAgentName = new System.Windows.Forms.Label();
            this.notifyIcon = new System.Windows.Forms.NotifyIcon(this.components);
            this.contextMenuStrip = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.showSettingsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this.wifiLocalNetworkToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.bluetoothToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator3 = new System.Windows.Forms.ToolStripSeparator();
            this.quitToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.flowLayoutPanel.SuspendLayout();
            this.panelFill.SuspendLayout();
            this.groupBoxMain.SuspendLayout();
            this.contextMenuStripConnections.SuspendLayout();
            this.tableLayoutPanel2.SuspendLayout();
            this.groupBoxSecurity.SuspendLayout();
            this.tableLayoutPanel1.SuspendLayout();
            this.groupBoxSettings.SuspendLayout();
            this.tableLayoutPanel3.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBoxBluetoothProgress)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBoxWifiProgress)).BeginInit();
            this.panelName.SuspendLayout();
            this.contextMenuStrip.SuspendLayout();
            this.SuspendLayout();
            // 
            // flowLayoutPanel
            // 
            resources.ApplyResources(this.flowLayoutPanel, "flowLayoutPanel");
            this.flowLayoutPanel.BackColor = System.Drawing.SystemColors.ScrollBar;
            this.flowLayoutPanel.Controls.Add(this.buttonDone);
            this.flowLayoutPanel.Controls.Add(this.buttonQuit);
            this.flowLayoutPanel.Name = "flowLayoutPanel";
            // 
            // buttonDone
            // 
            resources.ApplyResources(this.buttonDone, "buttonDone");
            this.buttonDone.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.buttonDone.Name = "buttonDone";
            this.buttonDone.UseVisualStyleBackColor = true;
            this.buttonDone.Click += new System.EventHandler(this.buttonDone_Click);
            // 
            // buttonQuit
            // 
            resources.ApplyResources(this.buttonQuit, "buttonQuit");
            this.buttonQuit.Name = "buttonQuit";
            this.buttonQuit.UseVisualStyleBackColor = true;
            this.buttonQuit.Click += new System.EventHandler(this.quitEvent);
            // 
            // panelFill
            // 
            resources.ApplyResources(this.panelFill, "panelFill");
            this.panelFill.Controls.Add(this.groupBoxMain);
            this.panelFill.Controls.Add(this.tableLayoutPanel2);
            this.panelFill.Controls.Add(this.groupBoxSecurity);
            this.panelFill.Controls.Add(this.groupBoxSettings);
            this.panelFill.Name = "panelFill";
            // 
            // groupBoxMain
            // 
            resources.ApplyResources(this.groupBoxMain, "groupBoxMain");
            this.groupBoxMain.Controls.Add(this.listViewConnections);
            this.groupBoxMain.Name = "groupBoxMain";
            this.groupBoxMain.TabStop = false;
            // 
            // listViewConnections
            // 
            resources.ApplyResources(this.listViewConnections, "listViewConnections");
            this.listViewConnections.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnHeader1});
            this.listViewConnections.ContextMenuStrip = this.contextMenuStripConnections;
            this.listViewConnections.FullRowSelect = true;
            this.listViewConnections.Name = "listViewConnections";
            this.listViewConnections.SmallImageList = this.imageList;
            this.listViewConnections.UseCompatibleStateImageBehavior = false;
            this.listViewConnections.View = System.Windows.Forms.View.List;
            // 
            // columnHeader1
            // 
            resources.ApplyResources(this.columnHeader1, "columnHeader1");
            // 
            // contextMenuStripConnections
            // 
            resources.ApplyResources(this.contextMenuStripConnections, "contextMenuStripConnections");
            this.contextMenuStripConnections.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.disconnectToolStripMenuItem});
            this.contextMenuStripConnections.Name = "contextMenuStripConnections";
            this.contextMenuStripConnections.Opening += new System.ComponentModel.CancelEventHandler(this.contextMenuStripConnections_Opening);
            // 
            // disconnectToolStripMenuItem
            // 
            resources.ApplyResources(this.disconnectToolStripMenuItem, "disconnectToolStripMenuItem");
            this.disconnectToolStripMenuItem.Name = "disconnectToolStripMenuItem";
            this.disconnectToolStripMenuItem.Click += new System.EventHandler(this.disconnectToolStripMenuItem_Click);
            // 
            // imageList
            // 
            this.imageList.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageList.ImageStream")));
            this.imageList.TransparentColor = System.Drawing.Color.Transparent;
            this.imageList.Images.SetKeyName(0, "bluetooth_icon.png");
            this.imageList.Images.SetKeyName(1, "wifi_icon.png");
            // 
            // tableLayoutPanel2
            // 
            resources.ApplyResources(this.tableLayoutPanel2, "tableLayoutPanel2");
            this.tableLayoutPanel2.Controls.Add(this.checkBoxAutomaticUpdates, 0, 0);
            this.tableLayoutPanel2.Controls.Add(this.linkLabelAbout, 2, 0);
            this.tableLayoutPanel2.Controls.Add(this.linkLabelCheckNow, 1, 0);
            this.tableLayoutPanel2.Name = "tableLayoutPanel2";
            // 
            // checkBoxAutomaticUpdates
            // 
            resources.ApplyResources(this.checkBoxAutomaticUpdates, "checkBoxAutomaticUpdates");
            this.checkBoxAutomaticUpdates.Name = "checkBoxAutomaticUpdates";
            this.checkBoxAutomaticUpdates.UseVisualStyleBackColor = true;
            this.checkBoxAutomaticUpdates.CheckedChanged += new System.EventHandler(this.checkBoxAutomaticUpdates_CheckedChanged);
            // 
            // linkLabelAbout
            // 
            resources.ApplyResources(this.linkLabelAbout, "linkLabelAbout");
            this.linkLabelAbout.Name = "linkLabelAbout";
            this.linkLabelAbout.TabStop = true;
            this.linkLabelAbout.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.linkLabelAbout_LinkClicked);
            // 
            // linkLabelCheckNow
            // 
            resources.ApplyResources(this.linkLabelCheckNow, "linkLabelCheckNow");
            this.linkLabelCheckNow.Name = "linkLabelCheckNow";
            this.linkLabelCheckNow.TabStop = true;
            this.linkLabelCheckNow.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.linkLabelCheckNow_LinkClicked);
            // 
            // groupBoxSecurity
            // 
            resources.ApplyResources(this.groupBoxSecurity, "groupBoxSecurity");
            this.groupBoxSecurity.Controls.Add(this.tableLayoutPanel1);
            this.groupBoxSecurity.Name = "groupBoxSecurity";
            this.groupBoxSecurity.TabStop = false;
            // 
            // tableLayoutPanel1
            // 
            resources.ApplyResources(this.tableLayoutPanel1, "tableLayoutPanel1");
            this.tableLayoutPanel1.Controls.Add(this.labelAuthName, 0, 1);
            this.tableLayoutPanel1.Controls.Add(this.label1, 0, 2);
            this.tableLayoutPanel1.Controls.Add(this.textBoxAuthName, 1, 1);
            this.tableLayoutPanel1.Controls.Add(this.textBoxAuthPassword, 1, 2);
            this.tableLayoutPanel1.Controls.Add(this.buttonAuthChange, 1, 3);
            this.tableLayoutPanel1.Controls.Add(this.checkBoxAuthEnabled, 0, 0);
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            // 
            // labelAuthName
            // 
            resources.ApplyResources(this.labelAuthName, "labelAuthName");
            this.labelAuthName.Name = "labelAuthName";
            // 
            // label1
            // 
            resources.ApplyResources(this.label1, "label1");
            this.label1.Name = "label1";
            // 
            // textBoxAuthName
            // 
            resources.ApplyResources(this.textBoxAuthName, "textBoxAuthName");
            this.textBoxAuthName.Name = "textBoxAuthName";
            // 
            // textBoxAuthPassword
            // 
            resources.ApplyResources(this.textBoxAuthPassword, "textBoxAuthPassword");
            this.textBoxAuthPassword.Name = "textBoxAuthPassword";
            // 
            // buttonAuthChange
            // 
            resources.ApplyResources(this.buttonAuthChange, "buttonAuthChange");
            this.buttonAuthChange.Name = "buttonAuthChange";
            this.buttonAuthChange.UseVisualStyleBackColor = true;
            this.buttonAuthChange.Click += new System.EventHandler(this.buttonAuthChange_Click);
            // 
            // checkBoxAuthEnabled
            // 
            resources.ApplyResources(this.checkBoxAuthEnabled, "checkBoxAuthEnabled");
            this.tableLayoutPanel1.SetColumnSpan(this.checkBoxAuthEnabled, 2);
            this.checkBoxAuthEnabled.Name = "checkBoxAuthEnabled";
            this.checkBoxAuthEnabled.UseVisualStyleBackColor = true;
            this.checkBoxAuthEnabled.CheckedChanged += new System.EventHandler(this.checkBoxAuthEnabled_CheckedChanged);
            // 
            // groupBoxSettings
            // 
            resources.ApplyResources(this.groupBoxSettings, "groupBoxSettings");
            this.groupBoxSettings.Controls.Add(this.tableLayoutPanel3);
            this.groupBoxSettings.Controls.Add(this.labelConnections);
            this.groupBoxSettings.Controls.Add(this.panelName);
            this.groupBoxSettings.Controls.Add(this.labelAgentName);
            this.groupBoxSettings.Name = "groupBoxSettings";
            this.groupBoxSettings.TabStop = false;
            // 
            // tableLayoutPanel3
            // 
            resources.ApplyResources(this.tableLayoutPanel3, "tableLayoutPanel3");
            this.tableLayoutPanel3.Controls.Add(this.pictureBoxBluetoothProgress, 1, 1);
            this.tableLayoutPanel3.Controls.Add(this.checkBoxWifi, 0, 0);
            this.tableLayoutPanel3.Controls.Add(this.pictureBoxWifiProgress, 1, 0);
            this.tableLayoutPanel3.Controls.Add(this.checkBoxBluetooth, 0, 1);
            this.tableLayoutPanel3.Name = "tableLayoutPanel3";
            // 
            // pictureBoxBluetoothProgress
            // 
            resources.ApplyResources(this.pictureBoxBluetoothProgress, "pictureBoxBluetoothProgress");
            this.pictureBoxBluetoothProgress.Name = "pictureBoxBluetoothProgress";
            this.pictureBoxBluetoothProgress.TabStop = false;
            // 
            // checkBoxWifi
            // 
            resources.ApplyResources(this.checkBoxWifi, "checkBoxWifi");
            this.checkBoxWifi.Name = "checkBoxWifi";
            this.checkBoxWifi.UseVisualStyleBackColor = true;
            this.checkBoxWifi.CheckedChanged += new System.EventHandler(this.checkBoxWifi_CheckedChanged);
            // 
            // pictureBoxWifiProgress
            // 
            resources.ApplyResources(this.pictureBoxWifiProgress, "pictureBoxWifiProgress");
            this.pictureBoxWifiProgress.Name = "pictureBoxWifiProgress";
            this.pictureBoxWifiProgress.TabStop = false;
            // 
            // checkBoxBluetooth
            // 
            resources.ApplyResources(this.checkBoxBluetooth, "checkBoxBluetooth");
            this.checkBoxBluetooth.Name = "checkBoxBluetooth";
            this.checkBoxBluetooth.UseVisualStyleBackColor = true;
            this.checkBoxBluetooth.CheckedChanged += new System.EventHandler(this.checkBoxBluetooth_CheckedChanged);
            // 
            // labelConnections
            // 
            resources.ApplyResources(this.labelConnections, "labelConnections");
            this.labelConnections.Name = "labelConnections";
            // 
            // panelName
            // 
            resources.ApplyResources(this.panelName, "panelName");
            this.panelName.Controls.Add(this.textBoxAgentName);
            this.panelName.Name = "panelName";
            // 
            // textBoxAgentName
            // 
            resources.ApplyResources(this.textBoxAgentName, "textBoxAgentName");
            this.textBoxAgentName.Name = "textBoxAgentName";
            this.textBoxAgentName.Enter += new System.EventHandler(this.textBoxAgentName_Enter);
            // 
            // labelAgentName
            // 
            resources.ApplyResources(this.labelAgentName, "labelAgentName");
            this.labelAgentName.Name = "labelAgentName";
            // 
            // notifyIcon
            // 
            this.notifyIcon.BalloonTipIcon = System.Windows.Forms.ToolTipIcon.Info;
            resources.ApplyResources(this.notifyIcon, "notifyIcon");
            this.notifyIcon.ContextMenuStrip = this.contextMenuStrip;
            this.notifyIcon.BalloonTipClicked += new System.EventHandler(this.showMainFormEvent);
            this.notifyIcon.DoubleClick += new System.EventHandler(this.showMainFormEvent);
            // 
            // contextMenuStrip
            // 
            resources.ApplyResources(this.contextMenuStrip, "contextMenuStrip");
            this.contextMenuStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.showSettingsToolStripMenuItem,
            this.toolStripSeparator1,
            this.wifiLocalNetworkToolStripMenuItem,
            this.bluetoothToolStripMenuItem,
            this.toolStripSeparator3,
            this.quitToolStripMenuItem});
            this.contextMenuStrip.Name = "contextMenuStrip";
            // 
            // showSettingsToolStripMenuItem
            // 
            resources.ApplyResources(this.showSettingsToolStripMenuItem, "showSettingsToolStripMenuItem");
            this.showSettingsToolStripMenuItem.Name = "showSettingsToolStripMenuItem";
            this.showSettingsToolStripMenuItem.Click += new System.EventHandler(this.showMainFormEvent);
            // 
            // toolStripSeparator1
            // 
            resources.ApplyResources(this.toolStripSeparator1, "toolStripSeparator1");
            this.toolStripSeparator1.Name = "toolStripSeparator1";
            // 
            // wifiLocalNetworkToolStripMenuItem
            // 
            resources.ApplyResources(this.wifiLocalNetworkToolStripMenuItem, "wifiLocalNetworkToolStripMenuItem");
            this.wifiLocalNetworkToolStripMenuItem.CheckOnClick = true;
            this.wifiLocalNetworkToolStripMenuItem.Name = "wifiLocalNetworkToolStripMenuItem";
            this.wifiLocalNetworkToolStripMenuItem.CheckStateChanged += new System.EventHandler(this.wifiLocalNetworkToolStripMenuItem_CheckStateChanged);
            // 
            // bluetoothToolStripMenuItem
            // 
            resources.ApplyResources(this.bluetoothToolStripMenuItem, "bluetoothToolStripMenuItem");
            this.bluetoothToolStripMenuItem.CheckOnClick = true;
            this.bluetoothToolStripMenuItem.Name = "bluetoothToolStripMenuItem";
            this.bluetoothToolStripMenuItem.CheckStateChanged += new System.EventHandler(this.bluetoothToolStripMenuItem_CheckStateChanged);
            // 
            // toolStripSeparator3
            // 
            resources.ApplyResources(this.toolStripSeparator3, "toolStripSeparator3");
            this.toolStripSeparator3.Name = "toolStripSeparator3";
            // 
            // quitToolStripMenuItem
            // 
            resources.ApplyResources(this.quitToolStripMenuItem, "quitToolStripMenuItem");
            this.quitToolStripMenuItem.Name = "quitToolStripMenuItem";
            this.quitToolStripMenuItem.Click += new System.EventHandler(this.quitEvent);
            // 
            // MainForm
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.buttonDone;
            this.Controls.Add(this.panelFill);
            this.Controls.Add(this.flowLayoutPanel);
            this.Name = "MainForm";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.MainForm_FormClosing);
            this.Load += new System.EventHandler(this.MainForm_Load);
            this.Shown += new System.EventHandler(this.MainForm_Shown);
            this.flowLayoutPanel.ResumeLayout(false);
            this.panelFill.ResumeLayout(false);
            this.panelFill.PerformLayout();
            this.groupBoxMain.ResumeLayout(false);
            this.contextMenuStripConnections.ResumeLayout(false);
            this.tableLayoutPanel2.ResumeLayout(false);
            this.tableLayoutPanel2.PerformLayout();
            this.groupBoxSecurity.ResumeLayout(false);
            this.groupBoxSecurity.PerformLayout();
            this.tableLayoutPanel1.ResumeLayout(false);
            this.tableLayoutPanel1.PerformLayout();
            this.groupBoxSettings.ResumeLayout(false);
            this.groupBoxSettings.PerformLayout();
            this.tableLayoutPanel3.ResumeLayout(false);
            this.tableLayoutPanel3.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBoxBluetoothProgress)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBoxWifiProgress)).EndInit();
            this.panelName.ResumeLayout(false);
            this.panelName.PerformLayout();
            this.contextMenuStrip.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        /// <summary>
        /// Owns the tray icon, both context menus and the image list, which Dispose releases
        /// together.
        /// </summary>
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.FlowLayoutPanel flowLayoutPanel;
        private System.Windows.Forms.Button buttonDone;
        private System.Windows.Forms.Button buttonQuit;
        private System.Windows.Forms.Panel panelFill;
        private System.Windows.Forms.GroupBox groupBoxSettings;
        private System.Windows.Forms.CheckBox checkBoxBluetooth;
        private System.Windows.Forms.CheckBox checkBoxWifi;
        private System.Windows.Forms.Label labelAgentName;
        private System.Windows.Forms.GroupBox groupBoxSecurity;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel1;
        private System.Windows.Forms.Label labelAuthName;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.TextBox textBoxAuthName;
        private System.Windows.Forms.TextBox textBoxAuthPassword;
        private System.Windows.Forms.Label labelConnections;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel2;
        private System.Windows.Forms.CheckBox checkBoxAutomaticUpdates;
        private System.Windows.Forms.LinkLabel linkLabelAbout;
        private System.Windows.Forms.LinkLabel linkLabelCheckNow;
        private System.Windows.Forms.GroupBox groupBoxMain;
        private System.Windows.Forms.ListView listViewConnections;
        private System.Windows.Forms.Button buttonAuthChange;
        private System.Windows.Forms.CheckBox checkBoxAuthEnabled;
        private System.Windows.Forms.NotifyIcon notifyIcon;
        private System.Windows.Forms.ContextMenuStrip contextMenuStrip;
        private System.Windows.Forms.ToolStripMenuItem wifiLocalNetworkToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem bluetoothToolStripMenuItem;
        private System.Windows.Forms.PictureBox pictureBoxWifiProgress;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel3;
        private System.Windows.Forms.PictureBox pictureBoxBluetoothProgress;
        private System.Windows.Forms.ToolStripMenuItem showSettingsToolStripMenuItem;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator1;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator3;
        private System.Windows.Forms.ToolStripMenuItem quitToolStripMenuItem;
        private System.Windows.Forms.TextBox textBoxAgentName;
        private System.Windows.Forms.Panel panelName;
        /// <summary>
        /// Image index 0 is the Bluetooth icon and index 1 is the Wi-Fi icon; AddConnection picks
        /// rows' icons by these indexes.
        /// </summary>
        private System.Windows.Forms.ImageList imageList;
        private System.Windows.Forms.ColumnHeader columnHeader1;
        private System.Windows.Forms.ContextMenuStrip contextMenuStripConnections;
        private System.Windows.Forms.ToolStripMenuItem disconnectToolStripMenuItem;

        #endregion

        /// <summary>
        /// Starts each agent according to its saved setting and wires the new-connection events.
        /// Assigning checkBoxAutomaticUpdates also runs its CheckedChanged handler, which saves the
        /// settings. When a stored newer version exists, a balloon tip is shown for 20000 ms, and
        /// clicking it opens this window.
        /// </summary>
        private void MainForm_Load(object sender, EventArgs e)
        {
            UCSystem.NetAgent.Running = Settings.Default.netAgentEnabled;
            UCSystem.BluetoothAgent.Running = Settings.Default.bluetoothAgentEnabled;
            UCSystem.NetAgent.OnNewConnection += new DeviceConnectionDelegate(OnNewConnectionAction);
            UCSystem.BluetoothAgent.OnNewConnection += new DeviceConnectionDelegate(OnNewConnectionAction);
            checkBoxAutomaticUpdates.Checked = Settings.Default.checkForUpdates;

            if (Settings.Default.checkForUpdates)
            {
                new Thread(new ThreadStart(UpdateLastVersionAvailable)).Start();
                int lastVersion = Settings.Default.lastVersionAvailable;
                if (lastVersion >= 0 && lastVersion > UpdateCheckForm.CURRENT_VERSION)
                    notifyIcon.ShowBalloonTip(20000);                
            }
        }

        /// <summary>
        /// Runs on its own thread. If fetching or saving throws, the exception is dropped and the
        /// earlier stored version stays.
        /// </summary>
        private void UpdateLastVersionAvailable()
        {
            try
            {
                Settings.Default.lastVersionAvailable = Updater.GetLastVersionAvailable();
                Settings.Default.Save();
            }
            catch { }
        }

        /// <summary>
        /// Called on an agent thread; Invoke blocks that thread until AddConnection has run on the
        /// UI thread.
        /// </summary>
        private void OnNewConnectionAction(DeviceConnection connection)
        {
            Invoke(new DeviceConnectionDelegate(AddConnection), connection);
        }

        private void AddConnection(DeviceConnection connection)
        {
            string name = "00:00:00";
            ListViewItem item;

            // Network connections get the Wi-Fi icon (index 1); every other connection gets the
            // Bluetooth icon (index 0).
            if (connection is NetConnection)
                item = new ListViewItem(name, 1);
            else
                item = new ListViewItem(name, 0);

            // The refresher and the disconnect menu item read the connection back from Tag.
            item.Tag = connection;

            listViewConnections.Items.Add(item);

            // The refresher starts only while the window is shown and none is already running.
            // Connections added while hidden show "00:00:00" until the next refresh, for example
            // the one in showMainFormEvent, which then starts it.
            lock (listViewConnections)
                if (Visible && updateThread == null)
                {
                    updateThread = new Thread(UpdateConnectionListLoop);
                    updateThread.Start();
                }
        }

        /// <summary>
        /// Each pass waits 500 ms, then refreshes on the UI thread. The loop ends once an empty
        /// list has cleared updateThread, so it no longer equals this thread. Hiding the window
        /// does not stop it.
        /// </summary>
        private void UpdateConnectionListLoop()
        {
            do
            {
                Thread.Sleep(500);
                Invoke(new DefaultDelegate(UpdateConnectionList));

                // Cleared under the lock AddConnection takes, so that the next AddConnection sees
                // no refresher and starts one again.
                lock (listViewConnections)
                    if (listViewConnections.Items.Count == 0)
                        updateThread = null;
            } while (updateThread == Thread.CurrentThread);
        }

        /// <summary>
        /// Sets each row's text from the connection's ElapsedTime and removes rows whose connection
        /// is no longer Running. Any exception ends the pass quietly, and the loop tries again on
        /// its next pass.
        /// </summary>
        private void UpdateConnectionList()
        {
            try
            {
                DeviceConnection connection;
                foreach (ListViewItem item in listViewConnections.Items)
                {
                    connection = (UCAgent.Model.DeviceConnection)item.Tag;

                    item.Text = FormatElapsedTime(connection.ElapsedTime);

                    if (!connection.Running)
                        item.Remove();
                }
            }
            catch { }
        }

        /// <summary>
        /// Builds a zero-padded h:m:s string. For example, 1 h 5 m 7 s gives "01:05:07".
        /// </summary>
        private string FormatElapsedTime(TimeSpan time)
        {
            string result = "";
            // TotalHours is truncated rather than taken modulo 24, so 26 h 3 m 0 s gives
            // "26:03:00" and 100 hours gives three hour digits, while minutes and seconds stay
            // within 0–59.
            int hours = (int)time.TotalHours;
            
            result += hours > 9 ? hours.ToString() : "0" + hours;
            result += ":";
            result += time.Minutes > 9 ? time.Minutes.ToString() : "0" + time.Minutes;
            result += ":";
            result += time.Seconds > 9 ? time.Seconds.ToString() : "0" + time.Seconds;

            return result;
        }

        /// <summary>
        /// The same dialog instance is shown on every call; any exception from ShowDialog is
        /// dropped.
        /// </summary>
        private void ShowUpdateForm()
        {
            if (updateForm == null)
                updateForm = new UpdateForm();
            try
            {
                updateForm.ShowDialog(this);
            }
            catch { }
        }

        /// <summary>
        /// The name is read back from UCSystem whatever the dialog returned, so the box always
        /// shows the stored value.
        /// </summary>
        private void buttonAuthChange_Click(object sender, EventArgs e)
        {
            new AuthenticationForm().ShowDialog(this);
            string authName = UCSystem.AuthenticationName;
            textBoxAuthName.Text = authName == null ? "" : authName;
        }

        /// <summary>
        /// The Done button, Escape (through CancelButton) and the title-bar close button all end
        /// here. Because this goes through MainForm's Visible with false, no update check is
        /// triggered.
        /// </summary>
        private void MainForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            if (!preventClosing) return;

            Visible = false;
            e.Cancel = true;
        }

        /// <summary>
        /// Asks for confirmation only while the window is visible, so Quit from the tray menu of a
        /// hidden window exits at once. Removing a handler with a new delegate works because
        /// delegates compare equal by target and method. Environment.Exit ends the process along
        /// with any background threads still running.
        /// </summary>
        private void quitEvent(object sender, EventArgs e)
        {
            if (Visible)
            {
                DialogResult d = MessageBox.Show(this, Localizable.quit_message, Localizable.quit_title, MessageBoxButtons.OKCancel);

                if (d == DialogResult.Cancel)
                    return;
            }

            UCSystem.NetAgent.OnStateChanged -= new AgentStateDelegate(OnNetStateChangedAction);
            UCSystem.BluetoothAgent.OnStateChanged -= new AgentStateDelegate(OnBluetoothStateChangedAction);
            notifyIcon.Visible = false;
            preventClosing = false;
            Close();
            Environment.Exit(0);
        }

        /// <summary>
        /// Setting Visible to true through MainForm's property also runs the update check.
        /// </summary>
        private void showMainFormEvent(object sender, EventArgs e)
        {
            // Refreshes the rows before showing, and starts the refresher that AddConnection
            // leaves off while the window is hidden.
            UpdateConnectionList();
            Visible = true;
            lock (listViewConnections)
                if (listViewConnections.Items.Count > 0 && updateThread == null)
                {
                    updateThread = new Thread(UpdateConnectionListLoop);
                    updateThread.Start();
                }
            WindowState = FormWindowState.Normal;
            BringToFront();
        }

        /// <summary>
        /// Close is cancelled by MainForm_FormClosing, so this only hides the window.
        /// </summary>
        private void buttonDone_Click(object sender, EventArgs e)
        {
            Close();
        }

        private void linkLabelAbout_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            new AboutForm().ShowDialog(this);
        }

        /// <summary>
        /// The agent name is edited in a dialog rather than in the box itself. Moving focus to the
        /// auth checkbox afterwards lets a later click or tab into the box raise Enter again, since
        /// Enter fires only when focus arrives.
        /// </summary>
        private void textBoxAgentName_Enter(object sender, EventArgs e)
        {
            NameInputForm nameInputForm = new NameInputForm(textBoxAgentName.Text);
            nameInputForm.ShowDialog(this);

            if (nameInputForm.DialogResult != DialogResult.Cancel)
            {
                textBoxAgentName.Text = nameInputForm.AgentName;
                UCSystem.Name = nameInputForm.AgentName;
            }
            nameInputForm.Dispose();

            checkBoxAuthEnabled.Select();
        }

        /// <summary>
        /// Enabling authentication without a stored key first requires the key dialog. Cancelling
        /// it unchecks the box, which runs this handler again with Checked false and disables
        /// authentication. The constructor's assignment of Checked also runs this handler when it
        /// changes the value.
        /// </summary>
        private void checkBoxAuthEnabled_CheckedChanged(object sender, EventArgs e)
        {
            if (checkBoxAuthEnabled.Checked)
            {
                if (UCSystem.AuthenticationKey == null)
                {
                    if (new AuthenticationForm().ShowDialog(this) == DialogResult.Cancel)
                    {
                        checkBoxAuthEnabled.Checked = false;
                        return;
                    }
                    textBoxAuthName.Text = UCSystem.AuthenticationName;
                }
                UCSystem.AuthenticationEnabled = true;
            }
            else
                UCSystem.AuthenticationEnabled = false;
        }

        /// <summary>
        /// The checkbox and the tray menu item each set Running. The agent's state events then
        /// write both back, so the other control follows. A control that already holds the value
        /// raises no change event.
        /// </summary>
        private void checkBoxWifi_CheckedChanged(object sender, EventArgs e)
        {
            UCSystem.NetAgent.Running = checkBoxWifi.Checked;
        }

        /// <summary>
        /// Invoke throws when the window has no handle or has been disposed; such events are
        /// dropped.
        /// </summary>
        private void OnNetStateChangedAction(AgentState state)
        {
            try
            {
                Invoke(new AgentStateDelegate(ChangeNetStateAux), state);
            }
            catch { }
        }

        /// <summary>
        /// Every state except Disabled counts as on; the progress picture shows only while
        /// Connecting.
        /// </summary>
        private void ChangeNetStateAux(AgentState state)
        {
            checkBoxWifi.Checked = state != AgentState.Disabled;
            wifiLocalNetworkToolStripMenuItem.Checked = state != AgentState.Disabled;
            pictureBoxWifiProgress.Visible = state == AgentState.Connecting;
        }

        private void checkBoxBluetooth_CheckedChanged(object sender, EventArgs e)
        {
            UCSystem.BluetoothAgent.Running = checkBoxBluetooth.Checked;
        }

        /// <summary>
        /// Same pattern as the network handler, applied to the Bluetooth agent.
        /// </summary>
        private void OnBluetoothStateChangedAction(AgentState state)
        {
            try
            {
                Invoke(new AgentStateDelegate(ChangeBluetoothStateAux), state);
            }
            catch { }
        }

        /// <summary>
        /// Same mapping as ChangeNetStateAux, applied to the Bluetooth controls.
        /// </summary>
        private void ChangeBluetoothStateAux(AgentState state)
        {
            checkBoxBluetooth.Checked = state != AgentState.Disabled;
            bluetoothToolStripMenuItem.Checked = state != AgentState.Disabled;
            pictureBoxBluetoothProgress.Visible = state == AgentState.Connecting;
        }

        /// <summary>
        /// Feeds the tray item's state into the agent; ChangeNetStateAux then brings checkBoxWifi
        /// in line.
        /// </summary>
        private void wifiLocalNetworkToolStripMenuItem_CheckStateChanged(object sender, EventArgs e)
        {
            UCSystem.NetAgent.Running = wifiLocalNetworkToolStripMenuItem.Checked;
        }

        private void bluetoothToolStripMenuItem_CheckStateChanged(object sender, EventArgs e)
        {
            UCSystem.BluetoothAgent.Running = bluetoothToolStripMenuItem.Checked;
        }

        /// <summary>
        /// Disconnect is enabled only while a row is selected.
        /// </summary>
        private void contextMenuStripConnections_Opening(object sender, CancelEventArgs e)
        {
            disconnectToolStripMenuItem.Enabled = listViewConnections.SelectedItems.Count > 0;
        }

        /// <summary>
        /// Only stops the connection; the row itself is removed by the next refresh that finds it
        /// not Running.
        /// </summary>
        private void disconnectToolStripMenuItem_Click(object sender, EventArgs e)
        {
            try
            {
                DeviceConnection connection = (UCAgent.Model.DeviceConnection)listViewConnections.SelectedItems[0].Tag;
                connection.Running = false;
            }
            catch
            {
            }
        }

        /// <summary>
        /// Saved at once; Load's assignment from settings also runs this handler.
        /// </summary>
        private void checkBoxAutomaticUpdates_CheckedChanged(object sender, EventArgs e)
        {
            Settings.Default.checkForUpdates = checkBoxAutomaticUpdates.Checked;
            Settings.Default.Save();
        }

        /// <summary>
        /// Yes opens the update dialog, No reports that the agent is up to date, Abort reports an
        /// error, and any other result does nothing. The check dialog is disposed before acting,
        /// because only its result is used.
        /// </summary>
        private void linkLabelCheckNow_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            UpdateCheckForm updateCheckerForm = new UpdateCheckForm();      
            DialogResult result = updateCheckerForm.ShowDialog(this);
            updateCheckerForm.Dispose();

            switch (result)
            {
                case DialogResult.Yes:
                    ShowUpdateForm();
                    break;

                case DialogResult.No:
                    MessageBox.Show(this, Localizable.updater_updated_message,
                        Localizable.updater_updated_title, MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                    break;

                case DialogResult.Abort:
                    MessageBox.Show(this, Localizable.updater_error_message,
                        Localizable.updater_error_title, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    break;
            }
        }

        /// <summary>
        /// In hidden mode the window is hidden right after it is first shown, leaving only the tray
        /// icon. Setting Visible to false skips the update check.
        /// </summary>
        private void MainForm_Shown(object sender, EventArgs e)
        {
            if (UCAgent.Program.HiddenMode)
                Visible = false;
        }
    }
}
