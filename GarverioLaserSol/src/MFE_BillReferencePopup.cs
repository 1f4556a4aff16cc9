/*
 * Popup listing bill references to choose from. Show adds one row per reference, adds a
 * new-reference row in edit mode, and sizes the popup to fit its rows. A tap on the new-reference
 * row opens the description popup with empty text. Any other tap stores the reference on the
 * current table, if there is one, then returns either to the table selection form with the chosen
 * reference or to PreviousForm with a reload.
 */
using ORDERMAN.OmanDRV.Hermes;
using ORDERMAN.OmanDRV.Hermes.Data;
using ORDERMAN.OmanDRV.Hermes.Forms;
using System.Collections.Generic;

namespace Garverio.LaserSol
{
    internal class MFE_BillReferencePopup : MFE_BasePopupNew
    {
        #region Fields

        EditMode _mode;

        List lstBillReferences;
        Button btnTitle;

        #endregion

        #region Constructors

        public MFE_BillReferencePopup(IHermesDevice device)
            : base(device)
        {
        }

        #endregion

        #region Methods

        protected override void OnLoad()
        {
            base.OnLoad();

            lstBillReferences.CellButtonClick += lstBillReferences_CellButtonClick;
        }

        void lstBillReferences_CellButtonClick(object sender, ListCellButtonClickEventArgs e)
        {
            // Each row's Tag is its reference string; the new-reference row is tagged with
            // DEF_NEW_BILL_REF.
            string ref_desc = e.Item.Tag.ToString();

            if (ref_desc == AppDefinitions.DEF_NEW_BILL_REF)
            {
                this.AppCore.ShowChangeBillRefDescriptionPopup(this, string.Empty);
            }
            else
            {
                // Assegnamento il ref_desc alla Table
                if (AppCore.Table != null)
                {
                    AppCore.Table.CurrentBillRef = ref_desc;
                }

                if (this.PreviousForm is MFE_TableSelectForm)
                {
                    this.AppCore.ShowTableSelectFormAfterSelectBillRef(this, ref_desc);
                }
                else
                {
                    this.AppCore.ShowPreviousFormReload(PreviousForm, this);
                }
            }
        }

        internal void Show(ORDERMAN.OmanDRV.Hermes.Forms.Form previousForm, List<string> billReferences, EditMode mode)
        {
            _mode = mode;

            Show();

            PreviousForm = previousForm;
            lstBillReferences.Group.Clear();

            // A null list becomes a single empty reference, which means only the main-bill row is
            // shown.
            if (billReferences == null)
            {
                billReferences = new List<string>();
                billReferences.Add(string.Empty);
            }

            foreach (string ref_desc in billReferences)
            {
                ListItem li = new ListItem(lstBillReferences.Group.Definition);
                // An empty reference is displayed with the DEF_MAIN_BILL_REF string id, while its
                // Tag stays empty.
                li.Cells[0].Value = StringManager.Instance.GetStringID(ref_desc != string.Empty ? ref_desc : AppDefinitions.DEF_MAIN_BILL_REF);
                li.Tag = ref_desc;
                lstBillReferences.Group.Add(li);
            }

            // The entry for a new reference is offered only in edit mode.
            if (_mode == EditMode.Edit)
            {
                ListItem li = new ListItem(lstBillReferences.Group.Definition);
                li.Cells[0].Value = StringManager.Instance.GetStringID(AppDefinitions.DEF_NEW_BILL_REF);
                li.Tag = AppDefinitions.DEF_NEW_BILL_REF;

                lstBillReferences.Group.Add(li);
            }

            // Rows are 25 high and the list is capped at 420. Two references plus the edit row
            // give a list of 75, a popup of 115, and the title button at 75, directly below the
            // list.
            var totalHeight = lstBillReferences.GetHeightByRows(420, 25);
            Height = totalHeight + 40;

            lstBillReferences.Height = totalHeight;
            btnTitle.Top = lstBillReferences.Height;
        }

        protected override string GetResourceFormName()
        {
            return "MFE_BillReferencePopup";
        }

        #endregion
    }
}
