/*
 * Shows the order settings as a list of toggles, each marked by a check image in its first cell.
 * OnLoad fills the rows and sizes the popup once. Each Shown reads the current values through
 * AppStatic and sets or clears the check image in each row. Tapping a row stores the opposite of
 * what that row shows and then reopens the orders form for the current table.
 */
using ORDERMAN.OmanDRV.Hermes;
using ORDERMAN.OmanDRV.Hermes.Forms;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Garverio.LaserSol
{
    internal class MFE_OrderSettingsPopup : MFE_BasePopupNew
    {
        private Button btnSettings;
        private List lstOrderSettings;

        #region ** constructors **

        public MFE_OrderSettingsPopup(IHermesDevice device)
            : base(device)
        {
        }

        #endregion

        #region ** MFE_BaseForm override **

        protected override void OnLoad()
        {
            base.OnLoad();

            Shown += new EventHandler(MFE_OrderSettingsPopup_Shown);

            lstOrderSettings.Group.Append(AppData.RecordSets[AppDefinitions.RDF_SETTINGS]);
            lstOrderSettings.CellButtonClick += new EventHandler<ListCellButtonClickEventArgs>(lstOrderSettings_CellButtonClick);
            btnSettings.Click += new EventHandler(btnSettings_Click);

            // The size is fixed once here in OnLoad: 25 per row, a list capped at 450, and 36
            // added for the form. For example, 3 rows give a list of 75, a form height of 111 and
            // Top 333.
            var lstHeight = Math.Min(450, 25 * lstOrderSettings.Group.Count);
            this.Height = lstHeight + 36;
            lstOrderSettings.Height = lstHeight;

            Top = 444 - this.Height;
        }

        void btnSettings_Click(object sender, EventArgs e)
        {
            Hide();
        }

        #endregion

        #region ** event handlers **

        void MFE_OrderSettingsPopup_Shown(object sender, EventArgs e)
        {
            this.SetTheme(AppCore.Theme);

            foreach (var item in lstOrderSettings.Group)
            {
                var setting = (OrderSetting)item.Tag;
                var value = false;

                switch (setting)
                {
                    case OrderSetting.ShowPrintIcon:
                        // The mini numpad setting is read with true as its second argument, while
                        // the other two settings pass false.
                        value = AppStatic.GetShowNoPrintColumn(Device, false);
                        break;
                    case OrderSetting.ShowSentOrders:
                        value = AppStatic.GetLoadSentSequences(Device, false);
                        break;
                    case OrderSetting.ShowMiniNumpad:
                        value = AppStatic.GetShowMiniNumpad(Device, true);
                        break;
                    default:
                        // A row tag outside the three known settings throws while the check marks
                        // are being built.
                        throw new Exception(string.Format("unknown order setting {0}", setting));
                }

                // Cell 0 holds the check image when the setting is on and null when it is off. It
                // is written only when it differs from the stored value.
                if (value)
                {
                    if (item.Cells[0].Value == null)
                        item.Cells[0].Value = Device.Resources.Images[(int)AppImages.SettingsCheck];
                }
                else if (item.Cells[0].Value != null)
                {
                    item.Cells[0].Value = null;
                }
            }
        }

        void lstOrderSettings_CellButtonClick(object sender, ListCellButtonClickEventArgs e)
        {
            var setting = (OrderSetting)e.Item.Tag;
            
            switch (setting)
            {
                case OrderSetting.ShowPrintIcon:
                    // A null cell means the setting currently shows as off, so passing Value ==
                    // null flips it. An unchecked row saves true and a checked row saves false.
                    AppStatic.SetShowNoPrintColumn(Device, e.Item.Cells[0].Value == null);
                    break;
                case OrderSetting.ShowSentOrders:
                    AppStatic.SetLoadSentSequences(Device, e.Item.Cells[0].Value == null);
                    break;
                case OrderSetting.ShowMiniNumpad:
                    AppStatic.SetShowMiniNumpad(Device, e.Item.Cells[0].Value == null);
                    break;
                default:
                    throw new Exception(string.Format("unknown order setting {0}", setting));
            }

            // The check marks are not updated here. They are rebuilt from the stored values the
            // next time the popup is shown.
            AppCore.ShowOrdersForm(this, AppCore.Table);
        }

        #endregion

        #region ** private methods **

        protected override string GetResourceFormName()
        {
            return "MFE_OrderSettingsPopup";
        }

        #endregion
    }
}
