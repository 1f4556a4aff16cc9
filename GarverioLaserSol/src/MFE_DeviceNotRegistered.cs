/*
 * Fixed screen for a handheld that is not registered. Its constructor places four centered labels,
 * 252 pixels wide at x 10: two fixed title lines, the business name from the company info, and a
 * yellow-styled warning that includes the device serial number.
 */
using ORDERMAN.OmanDRV.Hermes;
using ORDERMAN.OmanDRV.Hermes.Forms;

namespace Garverio.LaserSol {
    public class MFE_DeviceNotRegistered : Form {
        #region Controls

        Label _garverioLabel;
        Label _softwareNameLabel;
        Label _restaurantNameLabel;
        Label _messageLabel;

        #endregion Controls


        public MFE_DeviceNotRegistered(IHermesDevice device)
            : base(device) {
            _garverioLabel = this.CreateLabel(10, 10, 252, 40, "GARVERIO", HorizontalAlignment.Center, "Default_30px");
            _softwareNameLabel = this.CreateLabel(10, 60, 252, 40, "LaserSol", HorizontalAlignment.Center);
            _restaurantNameLabel = this.CreateLabel(10, 100, 252, 30, AppStatic.CompanyInfo[CompanyInfo.BusinessName], HorizontalAlignment.Center);
            _messageLabel = this.CreateLabel(10, 140, 252, 30, string.Format("Palmare {0} non registrato!", Device.SerialNumber), HorizontalAlignment.Center, "Yellow");
        }
    }
}
