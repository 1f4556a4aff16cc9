/*
 * Fills a popup list with the price-list record set, sizes the popup to fit it, and marks the
 * entry whose Id matches the current price list. OnLoad builds the list and subscribes to Shown,
 * where theming and marking happen. Tapping a row's cell button passes that row's price list to
 * the tables map form.
 */
using Garverio.Utils;
using ORDERMAN.OmanDRV.Hermes;
using ORDERMAN.OmanDRV.Hermes.Forms;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Garverio.LaserSol
{
    internal class MFE_SelectPriceListPopup : MFE_BasePopupNew
    {
        private List lstPriceList;
        private Button btnTitle;

        public MFE_SelectPriceListPopup(IHermesDevice device) : base(device)
        {
        }

        protected override void OnLoad()
        {
            base.OnLoad();
            Shown += MFE_SelectPriceListPopup_Shown;
            lstPriceList.Group.Append(AppData.RecordSets[AppDefinitions.RDF_PRICE_LIST]);
            lstPriceList.CellButtonClick += lstPriceList_CellButtonClick;
            // Each row takes 25 pixels, capped at 450, plus room for the title button; for
            // example, 10 price lists give 250 plus the title height.
            lstPriceList.Height = Math.Min(450, 25 * lstPriceList.Group.Count) + btnTitle.Height;
            Height = lstPriceList.Height;
            // The title button is pinned to the bottom edge of the resized popup.
            btnTitle.Top = Height - btnTitle.Height;
        }

        private void lstPriceList_CellButtonClick(object sender, ListCellButtonClickEventArgs e)
        {
            var priceList = e.Item.Tag as Metadata.PriceList;
            AppCore.ShowTablesMapForm(this, priceList);
        }

        private void MFE_SelectPriceListPopup_Shown(object sender, EventArgs e)
        {
            this.SetTheme(AppCore.Theme);
            foreach (ListItem item in lstPriceList.Group)
            {
                // Matching is by Id, so the entry for the current price list is marked even when
                // the two are different objects.
                if ((item.Tag as Metadata.PriceList).Id == AppCore.PriceList.Id)
                {
                    item.Mark();
                }
            }
        }

        protected override string GetResourceFormName()
        {
            return "MFE_SelectPriceListPopup";
        }
    }
}
