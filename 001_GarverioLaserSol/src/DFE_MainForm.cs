using System;
using System.Drawing;
using System.Windows.Forms;
using Garverio.LaserSol.Properties;
using ORDERMAN.OmanDRV;
using ORDERMAN.OmanDRV.HermesManager;

namespace Garverio.LaserSol
{
    /// <summary>
    /// Finestra principale: collega il server Hotel e la rete Orderman, e mostra le righe del log
    /// con i loro eventi.
    /// </summary>
    public class DFE_MainForm : Form
    {
        private readonly ListBox _lstLog = new ListBox();
        private OmanFrontEnd _omanFrontEnd;

        public DFE_MainForm()
        {
            Size = new Size(800, 500);
            _lstLog.Dock = DockStyle.Fill;
            _lstLog.HorizontalScrollbar = true;
            Controls.Add(_lstLog);
            try
            {
                AppStatic.LogManager.LineAdded += OnLogLineAdded;
            }
            catch (TypeInitializationException ex)
            {
                MessageBox.Show((ex.InnerException ?? ex).Message, AppDefinitions.APPNAME);
                Environment.Exit(1);
            }
            AppStatic.SetAppLanguage(AppStatic.SettingsFile.GetValue("Language", AppDefinitions.DEF_LANGUAGE));
            Text = AppDefinitions.APPNAME + " - " + string.Format(ResourcesData.INFO_PROGRAM_VERSION, AppStatic.GetProgramVersion())
                + " - " + AppStatic.CompanyInfo[CompanyInfo.BusinessName];
            AppStatic.LogManager.Add(Text);
            AppStatic.CalculateResourcesChecksum();
            var settings = AppStatic.SettingsFile;
            _omanFrontEnd = new OmanFrontEnd(settings.GetValue("ComPort", AppDefinitions.DEF_COMPORT), AppStatic.GetResourcesDir(),
                settings.GetValue("EnableEthernet", false), settings.GetValue("EnableRadio", true), settings.GetValue("BridgeMode", false),
                settings.GetValue("EnableOmb4", false));
            _omanFrontEnd.AfterConnect += (s, e) => AppStatic.LogManager.Add(ResourcesData.INFO_OMAN_CONNECTED);
            _omanFrontEnd.AfterDisconnect += (s, e) => AppStatic.LogManager.Add(ResourcesData.INFO_OMAN_DISCONNECTED);
            _omanFrontEnd.OnErrorProvided += (s, e) => AppStatic.LogManager.Add(ResourcesData.OMAN_ERROR, e);
            _omanFrontEnd.AfterHermesDevicePowerOn += (s, e) => AppStatic.LogManager.Add(ResourcesData.INFO_TERMINAL_CONNECTED, AppStatic.BuildDeviceDesc(e.Device));
        }

        private void OnLogLineAdded(string line)
        {
            if (IsDisposed)
                return;
            if (IsHandleCreated && InvokeRequired)
            {
                BeginInvoke(new Action<string>(OnLogLineAdded), line);
                return;
            }
            _lstLog.Items.Add(line);
            _lstLog.TopIndex = _lstLog.Items.Count - 1;
        }
    }
}
