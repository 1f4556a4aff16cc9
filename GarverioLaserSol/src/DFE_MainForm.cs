/*
 * Builds the main window: a log list fed by the LineAdded event of AppStatic.LogManager, the
 * application and tools menus, and a tray icon for running hidden. The constructor lays out the
 * controls and subscribes to the log through AttachLog, showing the error and exiting if AppStatic
 * fails to initialize. It then calls Start, which applies the saved language, sets the menu texts
 * and title, and creates the OmanFrontEnd from the settings with its events sent to the log. The
 * menu handlers switch language, hide to the tray, start file logging, reset terminal checksums or
 * empty the settings file. Closing asks for confirmation once, then releases the Orderman facade,
 * the OLE objects of each device and the Hotel automation object.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Runtime.CompilerServices;
using System.Windows.Forms;
using Garverio.LaserSol.Properties;
using Garverio.OLE.HotelAutomationWrap;
using ORDERMAN.OmanDRV;
using ORDERMAN.OmanDRV.HermesManager;

namespace Garverio.LaserSol
{
    /// <summary>
    /// Finestra principale: collega il server Hotel e la rete Orderman, mostra le righe del log
    /// con i loro eventi e offre i menu dell'applicazione e degli strumenti.
    /// </summary>
    public class DFE_MainForm : Form
    {
        private readonly ListBox _lstLog = new ListBox();
        private readonly MenuStrip _menu = new MenuStrip();
        private readonly ToolStripMenuItem _menuApp = new ToolStripMenuItem();
        private readonly ToolStripMenuItem _menuLang = new ToolStripMenuItem();
        private readonly ToolStripMenuItem _menuLangIt = new ToolStripMenuItem();
        private readonly ToolStripMenuItem _menuLangEn = new ToolStripMenuItem();
        private readonly ToolStripMenuItem _menuSendToTray = new ToolStripMenuItem();
        private readonly ToolStripMenuItem _menuQuit = new ToolStripMenuItem();
        private readonly ToolStripMenuItem _menuTools = new ToolStripMenuItem();
        private readonly ToolStripMenuItem _menuActivateLog = new ToolStripMenuItem();
        private readonly ToolStripMenuItem _menuForceUpdate = new ToolStripMenuItem();
        private readonly ToolStripMenuItem _menuResetSettings = new ToolStripMenuItem();
        private readonly NotifyIcon _trayIcon = new NotifyIcon();
        /// <summary>
        /// Created near the end of Start; OnFormClosing disposes its facade once the user confirms
        /// closing.
        /// </summary>
        private OmanFrontEnd _omanFrontEnd;
        /// <summary>
        /// Set once closing is confirmed, so any later FormClosing goes straight to the base
        /// without asking again or repeating the teardown.
        /// </summary>
        private bool _quitting;

        public DFE_MainForm()
        {
            Size = new Size(800, 500);
            _lstLog.Dock = DockStyle.Fill;
            _lstLog.HorizontalScrollbar = true;
            Controls.Add(_lstLog);
            // Items are built without text here; SetMenuTexts fills them from ResourcesData once
            // Start has applied the language, and again on each language change.
            _menuLang.DropDownItems.AddRange(new ToolStripItem[] { _menuLangIt, _menuLangEn });
            _menuApp.DropDownItems.AddRange(new ToolStripItem[] { _menuLang, _menuSendToTray, _menuQuit });
            _menuTools.DropDownItems.AddRange(new ToolStripItem[] { _menuActivateLog, _menuForceUpdate, _menuResetSettings });
            _menu.Items.AddRange(new ToolStripItem[] { _menuApp, _menuTools });
            _menuLangIt.Click += (s, e) => ChangeLanguage(AppDefinitions.LANG_IT);
            _menuLangEn.Click += (s, e) => ChangeLanguage(AppDefinitions.LANG_EN);
            _menuSendToTray.Click += (s, e) => SendToTray();
            // Quit goes through Close, so it meets the same confirmation in OnFormClosing as the
            // window's close button.
            _menuQuit.Click += (s, e) => Close();
            _menuActivateLog.Click += (s, e) => ActivateLog();
            _menuForceUpdate.Click += (s, e) => ForceUpdate();
            _menuResetSettings.Click += (s, e) => ResetSettings();
            _trayIcon.Icon = SystemIcons.Application;
            _trayIcon.ContextMenuStrip = new ContextMenuStrip();
            // The tray menu has this single item; SetMenuTexts reaches it as Items[0], so an item
            // added ahead of it would receive the recover text instead.
            _trayIcon.ContextMenuStrip.Items.Add(new ToolStripMenuItem("", null, (s, e) => RecoverFromTray()));
            _trayIcon.DoubleClick += (s, e) => RecoverFromTray();
            Controls.Add(_menu);
            MainMenuStrip = _menu;
            // The type initializer of AppStatic runs inside AttachLog; a failure there arrives as
            // TypeInitializationException, whose inner exception holds the cause, and the process
            // exits with code 1 before Start runs.
            try
            {
                AttachLog();
            }
            catch (TypeInitializationException ex)
            {
                MessageBox.Show((ex.InnerException ?? ex).Message, AppDefinitions.APPNAME);
                Environment.Exit(1);
            }
            // Start runs before the window has a handle, so the log lines it adds reach
            // OnLogLineAdded on this thread and go into the list directly.
            Start();
        }

        /// <summary>Joins the Hotel server and the Orderman network, once AppStatic is up.</summary>
        private void Start()
        {
            // The saved language is applied first so the menu texts and title read next use it;
            // AppDefinitions.DEF_LANGUAGE is the default given to GetValue.
            AppStatic.SetAppLanguage(AppStatic.SettingsFile.GetValue("Language", AppDefinitions.DEF_LANGUAGE));
            SetMenuTexts();
            // The title joins the program name, the formatted version and the company's business
            // name, and is the first line Start logs.
            Text = AppDefinitions.APPNAME + " - " + string.Format(ResourcesData.INFO_PROGRAM_VERSION, AppStatic.GetProgramVersion())
                + " - " + AppStatic.CompanyInfo[CompanyInfo.BusinessName];
            AppStatic.LogManager.Add(Text);
            AppStatic.CalculateResourcesChecksum();
            var settings = AppStatic.SettingsFile;
            // Defaults given to GetValue: AppDefinitions.DEF_COMPORT for the port, Ethernet off,
            // radio on, bridge mode off and Omb4 off; these keys are read only here, so a change
            // takes effect at the next launch.
            _omanFrontEnd = new OmanFrontEnd(settings.GetValue("ComPort", AppDefinitions.DEF_COMPORT), AppStatic.GetResourcesDir(),
                settings.GetValue("EnableEthernet", false), settings.GetValue("EnableRadio", true), settings.GetValue("BridgeMode", false),
                settings.GetValue("EnableOmb4", false));
            // Handlers are attached after the OmanFrontEnd constructor returns, so they see only
            // events raised from then on.
            _omanFrontEnd.AfterConnect += (s, e) => AppStatic.LogManager.Add(ResourcesData.INFO_OMAN_CONNECTED);
            _omanFrontEnd.AfterDisconnect += (s, e) => AppStatic.LogManager.Add(ResourcesData.INFO_OMAN_DISCONNECTED);
            _omanFrontEnd.OnErrorProvided += (s, e) => AppStatic.LogManager.Add(ResourcesData.OMAN_ERROR, e);
            _omanFrontEnd.AfterHermesDevicePowerOn += (s, e) => AppStatic.LogManager.Add(ResourcesData.INFO_TERMINAL_CONNECTED, AppStatic.BuildDeviceDesc(e.Device));
        }

        /// <summary>
        /// First use of AppStatic, in a method of its own: Mono runs a type initializer when the
        /// method that uses the type is compiled, so the constructor's catch can report its error.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void AttachLog()
        {
            AppStatic.LogManager.LineAdded += OnLogLineAdded;
        }

        /// <summary>
        /// Called by Start and by ChangeLanguage; every text here comes from ResourcesData or
        /// AppDefinitions, so it can be run again after a language switch.
        /// </summary>
        private void SetMenuTexts()
        {
            _menuApp.Text = ResourcesData.MENU_APP;
            _menuLang.Text = ResourcesData.MENU_APP_LANG;
            _menuLangIt.Text = ResourcesData.MENU_APP_LANGIT;
            _menuLangEn.Text = ResourcesData.MENU_APP_LANGEN;
            _menuSendToTray.Text = ResourcesData.MENU_APP_SENDTOTRAY;
            _menuQuit.Text = ResourcesData.MENU_APP_QUIT;
            _menuTools.Text = ResourcesData.MENU_TOOLS;
            _menuActivateLog.Text = ResourcesData.MENU_TOOLS_ACTIVATELOG;
            _menuForceUpdate.Text = ResourcesData.MENU_TOOLS_FORCEUPDNEXT;
            _menuResetSettings.Text = ResourcesData.MENU_TOOLS_RESETSETTINGS;
            _trayIcon.Text = AppDefinitions.APPNAME;
            _trayIcon.ContextMenuStrip.Items[0].Text = ResourcesData.TXT_RECOVERCONTENT;
        }

        /// <summary>
        /// Both resource sets switch at once; the terminals keep the texts they already received
        /// until they sync again.
        /// </summary>
        private void ChangeLanguage(string language)
        {
            AppStatic.SetAppLanguage(language);
            // Saved so that Start applies it at the next launch; the window title, which only
            // Start sets, keeps the old language until the restart the message asks for.
            AppStatic.SettingsFile.SetValue("Language", language);
            SetMenuTexts();
            MessageBox.Show(ResourcesData.INFO_NEED_RESTART, AppDefinitions.APPNAME);
        }

        private void SendToTray()
        {
            // The icon is shown before the window hides, so the program stays reachable from the
            // notification area; RecoverFromTray hides it again.
            _trayIcon.Visible = true;
            Hide();
            _trayIcon.ShowBalloonTip(3000, AppDefinitions.APPNAME, ResourcesData.INFO_PROGRAM_RUNNING, ToolTipIcon.Info);
            AppStatic.LogManager.Add(ResourcesData.INFO_PROGRAM_RUNNING);
        }

        private void RecoverFromTray()
        {
            Show();
            // Restores the normal size in case the window was minimized when it was sent to the
            // tray.
            WindowState = FormWindowState.Normal;
            _trayIcon.Visible = false;
        }

        private void ActivateLog()
        {
            // Once FilePath is set, every later log line is also appended to that file; the item
            // is checked and disabled because the menu offers no way to turn file logging off.
            AppStatic.LogManager.FilePath = AppStatic.GetLogFilePath();
            _menuActivateLog.Checked = true;
            _menuActivateLog.Enabled = false;
            // Replace drops the '&' that marks the menu mnemonic, so the log shows the plain item
            // text followed by the file path.
            AppStatic.LogManager.Add(_menuActivateLog.Text.Replace("&", "") + ": " + AppStatic.LogManager.FilePath);
        }

        private void ForceUpdate()
        {
            // Both start true: Yes to the first question resets everything; any other answer leads
            // to two more questions that choose data and resources separately.
            bool data = true, resources = true;
            if (MessageBox.Show(ResourcesData.ASK_FORCE_UPDATE_ALL_TERMINALS, AppDefinitions.APPNAME, MessageBoxButtons.YesNo) != DialogResult.Yes)
            {
                data = MessageBox.Show(ResourcesData.ASK_FORCE_UPDATEDATA_ALL_TERMINALS, AppDefinitions.APPNAME, MessageBoxButtons.YesNo) == DialogResult.Yes;
                resources = MessageBox.Show(ResourcesData.ASK_FORCE_UPDATERES_ALL_TERMINALS, AppDefinitions.APPNAME, MessageBoxButtons.YesNo) == DialogResult.Yes;
            }
            if (data)
                ChecksumManager.Instance.ResetAppDataChecksum();
            if (resources)
                ChecksumManager.Instance.ResetAppResourcesChecksum();
            // Example: No, Yes, No resets only the data checksum, logs INFO_RESETDATACHECKSUMS and
            // shows INFO_FORCE_UPDATEDATA_ALL_TERMINALS; No to all three leaves both texts null,
            // so nothing is logged or shown.
            string reset = data && resources ? ResourcesData.INFO_RESETALLCHECKSUMS : data ? ResourcesData.INFO_RESETDATACHECKSUMS : resources ? ResourcesData.INFO_RESETRESCHECKSUMS : null;
            string info = data && resources ? ResourcesData.INFO_FORCE_UPDATE_ALL_TERMINALS : data ? ResourcesData.INFO_FORCE_UPDATEDATA_ALL_TERMINALS : resources ? ResourcesData.INFO_FORCE_UPDATERES_ALL_TERMINALS : null;
            // reset and info are null in exactly the same case, so the log never receives a null
            // message.
            if (info == null)
                return;
            AppStatic.LogManager.Add(reset);
            MessageBox.Show(info, AppDefinitions.APPNAME);
        }

        private void ResetSettings()
        {
            // Empties the file instead of deleting it; values already read in this run, such as
            // those passed to OmanFrontEnd, stay in effect until the restart the message asks for.
            File.WriteAllText(AppStatic.GetSettingsFilePath(), "");
            AppStatic.LogManager.Add(_menuResetSettings.Text.Replace("&", ""));
            MessageBox.Show(ResourcesData.INFO_NEED_RESTART, AppDefinitions.APPNAME);
        }

        /// <summary>Closing the window, or Quit, ask first; then the terminals and the Hotel are let go.</summary>
        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            // The first close asks OK or Cancel; Cancel sets e.Cancel and returns without calling
            // base.OnFormClosing, so the FormClosing event is not raised for that attempt.
            if (!_quitting)
            {
                if (MessageBox.Show(ResourcesData.ASK_CLOSE_HOST, AppDefinitions.APPNAME, MessageBoxButtons.OKCancel, MessageBoxIcon.Question) != DialogResult.OK)
                {
                    e.Cancel = true;
                    return;
                }
                _quitting = true;
                AppStatic.LogManager.Add(ResourcesData.INFO_TERMINATING_APP);
                // Teardown order: the Orderman facade, then the OLE objects of each device in
                // AppStatic.DeviceInstances, then the Hotel automation object in
                // AppStatic.HAMainObject.
                _omanFrontEnd.DisposeOmanFacade();
                foreach (AppCore appCore in AppStatic.DeviceInstances.Values)
                    appCore.DestroyOleObjects();
                OLEUtils.DestroyHotelAutomationOleObject(AppStatic.HAMainObject);
                // Hidden here so the icon leaves the notification area when the process ends
                // instead of lingering there.
                _trayIcon.Visible = false;
            }
            base.OnFormClosing(e);
        }

        private void OnLogLineAdded(string line)
        {
            // The form never unsubscribes from LineAdded, so lines logged after it is disposed
            // still arrive here and are dropped.
            if (IsDisposed)
                return;
            // Lines from other threads are queued to the UI thread with BeginInvoke, which does
            // not make the logging thread wait; before the handle exists the line is added
            // directly.
            if (IsHandleCreated && InvokeRequired)
            {
                BeginInvoke(new Action<string>(OnLogLineAdded), line);
                return;
            }
            _lstLog.Items.Add(line);
            // Scrolls so the newest line stays in view.
            _lstLog.TopIndex = _lstLog.Items.Count - 1;
        }
    }
}
