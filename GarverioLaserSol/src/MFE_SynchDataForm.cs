/*
 * Copies every record set in AppData.RecordSets to the device and shows progress after each one.
 * When shown, the form resets the application's forms and deletes the device's "data" file object
 * before the loop starts. SetProgress ends every update with Device.Transmit. At 100% it also asks
 * for the data checksum, whose callback stores the absolute value and opens the login form.
 */
using ORDERMAN.OmanDRV.Hermes;
using ORDERMAN.OmanDRV.Hermes.Data;
using ORDERMAN.OmanDRV.Hermes.FileIO;
using ORDERMAN.OmanDRV.Hermes.Forms;
using ORDERMAN.OmanDRV.Hermes.Resources;
using System;

namespace Garverio.LaserSol
{
    internal class MFE_SynchDataForm : MFE_BaseForm
    {
        private ProgressBar progressBar;
        private Label lblPercentage;
        private Label lblSoftwareName;
        private Label lblListCounter;
        private PaintTouch imgLogo;
        private Label lblVersion;
        private Label lblCompanyName;

        public MFE_SynchDataForm(IHermesDevice device) : base(device)
        {
        }

        protected override void OnLoad()
        {
            base.OnLoad();
            Shown += MFE_SynchDataForm_Shown;
            // Starts the bar at 0% and transmits it before any download begins.
            SetProgress(0);
        }

        private void MFE_SynchDataForm_Shown(object sender, EventArgs e)
        {
            this.SetTheme(AppCore.Theme);
            AppStatic.LogManager.Add("Palmare {0}, sync dei dati in corso... ", Device.SerialNumber);
            lblVersion.Text = AppStatic.GetProgramVersion();
            lblCompanyName.Text = AppStatic.CompanyInfo[CompanyInfo.BusinessName];
            AppCore.ResetForms();
            AppCore.Sol.FileIO.DeleteFileObject("data");
            imgLogo.DrawImage(Device.Resources.Images[45], 0, 0, 252, 62);

            // The counter label shows lists done out of this total.
            int total = AppData.RecordSets.Values.Count;
            SetListProgress(0, total);

            // The counter starts at 1 because it is reported after each download has finished.
            int progress = 1;
            foreach (RecordSet recordSet in AppData.RecordSets.Values)
            {
                Device.Data.Download(recordSet);
                SetListProgress(progress, total);
                // Integer division: with 3 record sets this gives 33, 66 and then exactly 100 on
                // the last one, which triggers the checksum request. With no record sets the loop
                // never runs and no checksum is requested.
                SetProgress(100 * progress / total);
                ++progress;
            }
        }

        private void SetProgress(int percentage)
        {
            lblPercentage.Text = string.Format("{0}%", percentage);
            progressBar.Value = percentage;
            if (percentage == 100)
            {
                // The checksum is requested only once, when the final record set reaches 100%.
                Device.Data.GetChecksum(ChecksumReceived);
            }
            Device.Transmit();
        }

        private void SetListProgress(int progress, int total)
        {
            lblListCounter.Text = string.Format("Caricamento liste {0}/{1}", progress, total);
        }

        private void ChecksumReceived(int checksum)
        {
            // Only the non-negative value is stored.
            ChecksumManager.Instance.SetDataChecksum(Device, Math.Abs(checksum));
            AppCore.ShowLoginForm(this);
        }

        protected override string GetResourceFormName()
        {
            return "MFE_SynchDataForm";
        }
    }
}
