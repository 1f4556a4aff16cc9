/*
 * Lists the map zones and, when shown, marks the one equal to the current zone. Tapping a row
 * passes that zone, together with the form that opened the popup, to AppCore.SelectZone, then
 * hides the popup. Callers should open it through Show(Form), so that PreviousForm is set before
 * the click handler reads it.
 */
using Garverio.Utils;
using ORDERMAN.OmanDRV.Hermes;
using ORDERMAN.OmanDRV.Hermes.Forms;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Garverio.LaserSol
{
    internal class MFE_SelectZonePopup : MFE_BasePopupNew
    {
        private List lstZones;
        private Button btnTitle;

        public MFE_SelectZonePopup(IHermesDevice device) : base(device)
        {
        }

        protected override void OnLoad()
        {
            base.OnLoad();
            lstZones.Group.Append(AppData.RecordSets[AppDefinitions.RDF_ZONES]);
            // Each row is 25 pixels, capped at 425, and 36 pixels are kept for the title button;
            // for example, 20 zones give 425 + 36 = 461.
            lstZones.Height = Math.Min(425, 25 * lstZones.Group.Count) + 36;
            btnTitle.Top = lstZones.Height - 36;
            // The popup is 5 pixels taller than the list.
            this.Height = lstZones.Height + 5;
            lstZones.CellButtonClick += lstZones_CellButtonClick;
            Shown += MFE_SelectZonePopup_Shown;
        }

        private void MFE_SelectZonePopup_Shown(object sender, EventArgs e)
        {
            this.SetTheme(AppCore.Theme);
            foreach (ListItem item in lstZones.Group)
            {
                // Zones are compared with Equals, not by Id as the price-list popup does.
                if ((item.Tag as Metadata.MapZone).Equals(AppCore.Zone))
                {
                    item.Mark();
                }
            }
        }

        private void lstZones_CellButtonClick(object sender, ListCellButtonClickEventArgs e)
        {
            Garverio.LaserSol.Metadata.MapZone mapZone = e.Item.Tag as Metadata.MapZone;
            AppCore.SelectZone(PreviousForm, mapZone);
            Hide();
        }

        internal void Show(Form previousForm)
        {
            // PreviousForm is stored first, because the click handler hands it to SelectZone.
            PreviousForm = previousForm;
            Show();
        }

        protected override string GetResourceFormName()
        {
            return "MFE_SelectZonePopup";
        }
    }
}
