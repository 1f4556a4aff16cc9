/*
 * Builds its labels and progress bar in code and then downloads the device resources. In radio
 * mode it first shows a warning message box and downloads once that box closes; otherwise it
 * downloads as soon as it is shown. The download reports percentages to SetProgress, which updates
 * the display, logs fixed milestones once each, and at 100% requests the resources checksum. The
 * checksum callback stores the absolute value, then opens the data sync form if AppCore reports
 * that a data sync is needed, or the login form if not.
 */
using ORDERMAN.OmanDRV.Hermes;
using ORDERMAN.OmanDRV.Hermes.FileIO;
using ORDERMAN.OmanDRV.Hermes.Forms;
using System;
using System.Collections.Generic;

namespace Garverio.LaserSol
{
    public class MFE_SynchResourcesForm : Form
    {
        private Label _garverioLabel;
        private Label _softwareNameLabel;
        private Label _companyNameLabel;
        private Label _titleLabel;
        private Label _percentageLabel;
        private Label _pleaseWaitLabel;
        private ProgressBar _progressBar;
        private readonly AppCore _appCore;
        private bool _radio;
        private List<int> _logProgressValues;

        public MFE_SynchResourcesForm(IHermesDevice device, bool radio) : base(device)
        {
            // The device's Tag must hold the AppCore instance; a Tag of any other type makes this
            // cast throw.
            _appCore = (AppCore)device.Tag;
            _radio = radio;
        }

        protected override void OnLoad()
        {
            base.OnLoad();
            Shown += MFE_SynchResourcesForm_Shown;
            _garverioLabel = this.CreateLabel(10, 10, 252, 40, "GARVERIO", HorizontalAlignment.Center, "Default_30px");
            _softwareNameLabel = this.CreateLabel(10, 60, 252, 40, "LaserSol", HorizontalAlignment.Center);
            _companyNameLabel = this.CreateLabel(10, 100, 252, 30, AppStatic.CompanyInfo[CompanyInfo.BusinessName], HorizontalAlignment.Center);
            _titleLabel = this.CreateLabel(10, 140, 252, 30, "Caricamento risorse", HorizontalAlignment.Center, "Yellow");
            _pleaseWaitLabel = this.CreateLabel(10, 180, 252, 30, "Attendere prego", HorizontalAlignment.Center);
            _percentageLabel = this.CreateLabel(10, 220, 252, 30, "0%", HorizontalAlignment.Center, AppDefinitions.TPL_LIGHTBLUE);
            // Percentages that are logged. Each one is removed once it has been logged, so a value
            // reported twice is logged only once.
            _logProgressValues = new List<int> { 1, 25, 50, 75, 100 };
            _progressBar = new ProgressBar(this) { Left = 10, Top = 250, Width = 252, Height = 30 };
            // Shows 0% and transmits before the download starts.
            SetProgress(0);            
        }

        private void MFE_SynchResourcesForm_Shown(object sender, EventArgs e)
        {
            if (_radio)
            {
                string message = "RISORSE NON SINCRONIZZATE" + Environment.NewLine +
                "Collocare il palmare sulla ServiceStation." + Environment.NewLine +
                "***" + Environment.NewLine +
                "E' possibile aggiornare via radio premendo \"OK\"" + Environment.NewLine +
                "ATTENZIONE!" + Environment.NewLine + "L'operazione potrebbe richiedere parecchi minuti";
                
                // There is only an Ok button, and MessageBoxClosed starts the download whatever
                // the close reason.
                MessageBox.Show(Device, message, MessageBoxButtons.Ok, null, MessageBoxClosed);
            }
            else
            {
                DownloadResources();
            }
        }

        private void MessageBoxClosed(MessageBoxCloseReason reason, object state)
        {
            DownloadResources();
        }

        private void DownloadResources()
        {
            (Device as ISol).FileIO.DeleteFileObject("res");
            Device.Resources.Download(SetProgress);
        }

        private void SetProgress(int percentage)
        {
            _percentageLabel.Text = string.Format("{0}%", percentage);
            _progressBar.Value = percentage;
            // For example, reports of 1, 25, 25 and 50 log 1, 25 and 50 once each, while 30 is
            // never logged.
            if(_logProgressValues.IndexOf(percentage) >= 0)
            {
                AppStatic.LogManager.Add("Palmare {0}, sync delle risorse in corso... ({1}%)", Device.SerialNumber, percentage);
                _logProgressValues.Remove(percentage);
            }
            if (percentage == 100)
            {
                // The checksum callback decides which form comes next.
                Device.Resources.GetChecksum(ResourcesChecksumRecieved);
            }
            Device.Transmit();
        }

        private void ResourcesChecksumRecieved(int checksum)
        {
            ChecksumManager.Instance.SetResourcesChecksum(Device, Math.Abs(checksum));
            if (_appCore.DataSynchNeeded())
            {
                _appCore.ShowSynchDataForm(this);
            }
            else
            {
                _appCore.ShowLoginForm(this);
            }
        }
    }
}
