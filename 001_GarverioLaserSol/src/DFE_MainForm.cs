using System;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;
using Garverio.LaserSol.Properties;
using Garverio.Utils;

namespace Garverio.LaserSol
{
    /// <summary>
    /// Finestra principale: mostra le righe del log con la versione del programma.
    /// </summary>
    public class DFE_MainForm : Form
    {
        private readonly ListBox _lstLog = new ListBox();
        private readonly LogManager _logManager = new LogManager(true, true, "");

        public DFE_MainForm()
        {
            Text = AppDefinitions.APPNAME + " - " + string.Format(ResourcesData.INFO_PROGRAM_VERSION, Assembly.GetExecutingAssembly().GetName().Version);
            Size = new Size(800, 500);
            _lstLog.Dock = DockStyle.Fill;
            _lstLog.HorizontalScrollbar = true;
            Controls.Add(_lstLog);
            _logManager.LineAdded += OnLogLineAdded;
            _logManager.Add(Text);
        }

        private void OnLogLineAdded(string line)
        {
            if (IsDisposed)
                return;
            if (InvokeRequired)
            {
                BeginInvoke(new Action<string>(OnLogLineAdded), line);
                return;
            }
            _lstLog.Items.Add(line);
            _lstLog.TopIndex = _lstLog.Items.Count - 1;
        }
    }
}
