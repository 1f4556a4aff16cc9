/*
 * A keyboard popup that looks up a table by its typed description and opens it. Shown loads the
 * keyboard definition, applies the theme and selects the textbox content. Each completed postback
 * runs the search. A linked table is replaced by its master when that master exists. If opening
 * succeeds, the current zone is set from the table and the orders form opens from PreviousForm, so
 * callers should use Show(Form).
 */
using Garverio.Utils;
using ORDERMAN.OmanDRV.Hermes;
using ORDERMAN.OmanDRV.Hermes.Forms;
using System;

namespace Garverio.LaserSol
{
    internal class MFE_TableSearchPopup : MFE_BasePopupNew
    {
        private Keyboard keybInput;
        private Textbox txtBoxTable;
        private Button btnSearch;
        private Button Button345;

        public MFE_TableSearchPopup(IHermesDevice device) : base(device)
        {
        }

        public void Show(Form previousForm)
        {
            PreviousForm = previousForm;
            Show();
        }

        protected override void OnLoad()
        {
            base.OnLoad();
            Shown += MFE_TableSearchPopup_Shown;
            PostbackComplete += MFE_TableSearchPopup_PostbackComplete;
        }

        private void MFE_TableSearchPopup_Shown(object sender, EventArgs e)
        {
            this.keybInput.SetDefinition(AppCore.KeyboardDefinition);
            this.SetTheme(AppCore.Theme);
            AppCore.SelectTextBoxContent(this, txtBoxTable);
        }

        private void MFE_TableSearchPopup_PostbackComplete(object sender, EventArgs e)
        {
            string description = txtBoxTable.Text;
            // Empty or whitespace-only input is rejected, but the untrimmed text is what gets
            // looked up.
            if (description.Trim().Length == 0)
            {
                AppCore.ShowMessageBox("Inserire descrizione tavolo", CustomMessageBoxType.Warning, CustomMessageBoxButtons.Ok);
                return;
            }
            Metadata.Table table = AppCore.GetTableByDescription(description);
            if (table != null)
            {
                // A non-zero MasterTableId marks a linked table, and the master is opened instead.
                // If the master is not found, the table itself is kept.
                if (table.MasterTableId != 0)
                {
                    Metadata.Table masterTable = AppCore.GetTableById(table.MasterTableId);
                    if (masterTable != null)
                    {
                        table = masterTable;
                    }
                }
                // On failure, an error is shown and the tables map is displayed.
                if (AppCore.AppData.OpenTable(table.Id))
                {
                    AppCore.Zone = AppData.MapZones.GetMapZoneById(table.ZoneId);
                    AppCore.ShowOrdersForm(PreviousForm, table, true);
                    Hide();
                }
                else
                {
                    AppCore.ShowMessageBox(string.Format("Impossibile aprire tavolo {0}", table.Description), CustomMessageBoxType.Error, CustomMessageBoxButtons.Ok);
                    AppCore.ShowTablesMapForm(this);
                }
            }
            else
            {
                // The popup stays open here, so the user can correct the description.
                AppCore.ShowMessageBox("Tavolo non trovato.", CustomMessageBoxType.Warning, CustomMessageBoxButtons.Ok);
            }
        }

        protected override string GetResourceFormName()
        {
            return "MFE_TableSearchPopup";
        }
    }
}
