/*
 * Read-only summary of orders as a three-level list: bill reference, then category with its count,
 * then optionally one line per plate. BuildListData groups the orders, LoadLines turns the result
 * into expanded rows, and Show clears the list, shows the form and loads it. Confirm returns to
 * the orders form.
 */
using System;
using System.Collections.Generic;
using ORDERMAN.OmanDRV.Hermes;
using ORDERMAN.OmanDRV.Hermes.Data;
using ORDERMAN.OmanDRV.Hermes.Forms;
using ORDERMAN.OmanDRV.Hermes.Resources;
using Garverio.Utils;
using Garverio.LaserSol.Metadata;

namespace Garverio.LaserSol
{
    internal class MFE_BillSummaryForm : MFE_BaseForm
    {
        #region Fields

        Button btnTitle;

        Button btnConfirm;

        List lstSummary;

        #endregion

        #region Constructors

        public MFE_BillSummaryForm(IHermesDevice device)
            : base(device)
        {
        }

        #endregion

        #region Methods

        protected override void OnLoad()
        {
            base.OnLoad();

            this.Shown += MFE_BillSummaryForm_Shown;

            this.btnConfirm.Click += btnConfirm_Click;
        }

        void btnConfirm_Click(object sender, EventArgs e)
        {
            AppCore.ShowOrdersFormBack(this);
        }

        private void MFE_BillSummaryForm_Shown(object sender, EventArgs e)
        {
            this.SetTheme(AppCore.Theme);
        }

        internal void Show(string sTitle,
                           OrdersList orders,
                           bool showDetails,
                           bool showPrices)
        {
            // The list is emptied before the form is shown and refilled afterwards, so rows from
            // an earlier call do not remain.
            lstSummary.Group.Clear();

            Show();

            LoadLines(orders, showDetails, showPrices);
        }

        BillSummaryRefs BuildListData(OrdersList orders,
                                      bool showDetails,
                                      bool showPrices)
        {
            BillSummaryRefs refs = new BillSummaryRefs();

            // Each reference gets a full pass over all orders. A null result means there are no
            // references, and so the summary is empty.
            List<string> billsRef = AppStatic.GetBillReferences(orders);

            if (billsRef == null)
            {
                billsRef = new List<string>();
            }

            for (int j = 0; j < billsRef.Count; j++)
            {
                BillSummaryGroups groups = new BillSummaryGroups();
                for (int i = 0; i < orders.Count; i++)
                {
                    // Only orders with this reference count, and orders whose plate is a variation
                    // are skipped.
                    if (orders[i].BillRef == billsRef[j] && !orders[i].Plate.IsVariation)
                    {
                        int cat_id = orders[i].Plate.CategoryId;
                        Category category = this.AppData.Categories.GetCategoryById(orders[i].Plate.CategoryId);

                        // A category id with no matching category still gets its own group,
                        // labelled "???".
                        string sCategoryDesc = "???";

                        if (category != null)
                        {
                            sCategoryDesc = category.Description;
                        }

                        if (!groups.ContainsKey(cat_id))
                        {
                            groups.Add(cat_id, new BillSummaryLine(sCategoryDesc, 0));
                        }

                        double dAmount = orders[i].Amount;

                        // A plate with a measurement unit counts as one piece in the category
                        // total, whatever its amount; other plates add their amount. The detail
                        // lines below still add the raw amount, so 0.5 of a plate with a unit adds
                        // 1 to the category but 0.5 to its plate line.
                        if (orders[i].Plate.MeasurementUnit != string.Empty)
                        {
                            dAmount = 1;
                        }

                        groups[cat_id].Amount += dAmount;

                        string sPlateDesc = orders[i].Description;

                        // With prices on, the description is cut to 12 characters. The price of
                        // the order plus its linked orders is then appended in parentheses, in the
                        // current culture's currency format. Because the price becomes part of the
                        // description, the same plate at two different prices forms two separate
                        // lines.
                        if (showPrices)
                        {
                            sPlateDesc = StringsUtils.SetMaxLength(sPlateDesc, 12, true);

                            var price = this.AppData.GetOrderPrice(orders[i], this.AppCore.PriceList, null);

                            for (int k = 0; k < orders[i].LinkedOrders.Count; k++)
                            {
                                price += this.AppData.GetOrderPrice(orders[i].LinkedOrders[k], this.AppCore.PriceList, orders[i]);
                            }

                             var sPrices = $"{price:C}";

                            sPlateDesc = $"{sPlateDesc} ({sPrices})";
                        }

                        if (showDetails)
                        {
                            // Detail lines are merged by exact description text within a category:
                            // two orders of the same plate with amounts 2 and 1 give one line of
                            // 3.
                            bool bFound = false;
                            for (int k = 0; k < groups[cat_id].SubLines.Count; k++)
                            {
                                if (groups[cat_id].SubLines[k].Description == sPlateDesc)
                                {
                                    groups[cat_id].SubLines[k].Amount += orders[i].Amount;
                                    bFound = true;
                                    break;
                                }
                            }
                            if (!bFound)
                            {
                                groups[cat_id].SubLines.Add(new BillSummaryLine(sPlateDesc, orders[i].Amount));
                            }
                        }
                    }
                }

                // The empty reference is listed under a fixed main-bill label; every other
                // reference is listed under its own text.
                string sBillRefDesc = (billsRef[j] == "" ? "Conto principale" : billsRef[j]);
                refs.Add(sBillRefDesc, groups);
            }

            return refs;
        }

        void LoadLines(OrdersList orders,
                       bool showDetails,
                       bool showPrices)
        {
            BillSummaryRefs revisionArray = BuildListData(orders, showDetails, showPrices);

            foreach (KeyValuePair<string, BillSummaryGroups> pair in revisionArray)
            {
                ListItem groupItem = new ListItem(lstSummary.Group.Definition);

                groupItem.Cells[0].Value = pair.Key;

                // A new row's child group gets the list's top-level definition, so all three
                // levels share one row layout. Rows are expanded deeply so the whole tree shows
                // open.
                if (groupItem.ChildGroup.Count == 0)
                {
                    groupItem.ChildGroup.Definition = lstSummary.Group.Definition;
                }

                groupItem.Expand(ExpandCollapseMode.Deep);

                foreach (KeyValuePair<int, BillSummaryLine> sublinePair in pair.Value)
                {
                    ListItem categoryItem = new ListItem(groupItem.ChildGroup.Definition);

                    // Category rows show the description in upper case followed by the total in
                    // parentheses, and plate rows show the amount, then " x ", then the
                    // description.
                    categoryItem.Cells[0].Value = sublinePair.Value.Description.ToUpper() + "  (" + sublinePair.Value.Amount.ToString() + ")";

                    if (categoryItem.ChildGroup.Count == 0)
                    {
                        categoryItem.ChildGroup.Definition = lstSummary.Group.Definition;
                    }

                    categoryItem.Expand(ExpandCollapseMode.Deep);

                    for (int i = 0; i < sublinePair.Value.SubLines.Count; i++)
                    {
                        ListItem itemLines = new ListItem(categoryItem.ChildGroup.Definition);
                        itemLines.Cells[0].Value = sublinePair.Value.SubLines[i].Amount.ToString() + " x " + sublinePair.Value.SubLines[i].Description;

                        categoryItem.ChildGroup.Add(itemLines);
                    }

                    groupItem.ChildGroup.Add(categoryItem);
                }

                lstSummary.Group.Add(groupItem);
            }
        }

        protected override string GetResourceFormName()
        {
            return "MFE_BillSummaryForm";
        }

        #endregion
    }
}
