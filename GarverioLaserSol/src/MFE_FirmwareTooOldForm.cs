/*
 * Fixed screen telling the user that the handheld's firmware must be updated. The constructor
 * takes the minimum required version from AppStatic and the current version from the device. It
 * then lays out six centered labels, 252 pixels wide from y 10 to y 200: the title lines, the
 * business name, a yellow-styled warning, and both versions.
 */
using ORDERMAN.OmanDRV.Hermes;
using ORDERMAN.OmanDRV.Hermes.Forms;
using System;
using ORDERMAN.OmanDRV.Devices;

namespace Garverio.LaserSol
{
    public class MFE_FirmwareTooOldForm : Form
    {
        #region Properties
        Version _minRequiredVersion;
        Version _detectedVersion;
        #endregion

        #region Controls

        Label _garverioLabel;
        Label _minVersionLabel;
        Label _currVersionLabel;
        Label _softwareNameLabel;
        Label _restaurantNameLabel;
        Label _messageLabel;

        #endregion Controls

        
        public MFE_FirmwareTooOldForm(IHermesDevice device)
            : base(device)
        {
            _minRequiredVersion = AppStatic.GetMinimumRequiredFirmware();
            _detectedVersion = device.Version;

            _garverioLabel = this.CreateLabel(10, 10, 252, 40, "GARVERIO", HorizontalAlignment.Center, "Default_30px");
            _softwareNameLabel = this.CreateLabel(10, 60, 252, 30, "LaserSol", HorizontalAlignment.Center);
            _restaurantNameLabel = this.CreateLabel(10, 90, 252, 40, AppStatic.CompanyInfo[CompanyInfo.BusinessName], HorizontalAlignment.Center);
            _messageLabel = this.CreateLabel(10, 140, 252, 30, "È necessario aggiornare il" + Environment.NewLine + "firmware del palmare!", HorizontalAlignment.Center, "Yellow");
            // Each version appears on its own line below its caption, formatted with
            // Version.ToString.
            _minVersionLabel = this.CreateLabel(10, 170, 252, 30, "Versione minima richiesta: " + Environment.NewLine + _minRequiredVersion.ToString(), HorizontalAlignment.Center);
            _currVersionLabel = this.CreateLabel(10, 200, 252, 30, "Versione rilevata: " + Environment.NewLine + _detectedVersion.ToString(), HorizontalAlignment.Center);
        }

    }
}
