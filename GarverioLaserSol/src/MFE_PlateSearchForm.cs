/*
 * Lets the user search dishes by part of their short description and hand the chosen one back to
 * the orders form. OnLoad hooks Shown and PostbackComplete. Shown lays out the result list,
 * applies the theme, registers the button handlers and clears any previous search. Either search
 * button only triggers a postback, and the query runs in PostbackComplete once at least three
 * characters are typed. Each matching row becomes a Plate stored in a list item's Tag. Confirm and
 * Cancel remove the handlers before navigating, and Confirm adds them back whenever it stays on
 * this form.
 */
using Garverio.LaserSol.Metadata;
using ORDERMAN.OmanDRV.Hermes;
using ORDERMAN.OmanDRV.Hermes.Forms;
using System;
using System.Collections.Generic;

namespace Garverio.LaserSol
{
    internal class MFE_PlateSearchForm : MFE_BaseForm
    {
        #region Widgets

        private Button btnSearch;

        /// <summary>
        /// Search text read in PostbackComplete; fewer than three characters only produce a
        /// warning.
        /// </summary>
        private Textbox txtTextToSearch;

        private Keyboard keybInput;

        /// <summary>
        /// Result rows: Cells[0] shows the dish's short description and Tag holds the Plate built
        /// from the query row, which btnConfirm_Click casts back.
        /// </summary>
        private List lstSearchResults;

        private Button btnConfirm;

        private Button btnCancel;

        private Button btnTitle;

        private Button btnResults;

        private Button btnColumns;

        /// <summary>
        /// Second search button; RegisterEventHandlers binds it to the same btnSearch_Click as
        /// btnSearch, so both start the same postback.
        /// </summary>
        private Button btnSearch2;

        #endregion Widgets

        #region Constructor

        public MFE_PlateSearchForm(IHermesDevice device)
            : base(device)
        {
        }

        #endregion Constructor

        #region Event Handlers

        protected override void OnLoad()
        {
            base.OnLoad();

            // These two subscriptions are made once here, not in RegisterEventHandlers, so
            // UnregisterEventHandlers leaves PostbackComplete attached while the buttons are
            // unhooked.
            this.Shown += MFE_PlateSearchForm_Shown;
            PostbackComplete += MFE_PlateSearchForm_PostbackComplete;
        }

        #endregion Event Handlers

        #region Private methods

        /// <summary>
        /// Reset the search components
        /// </summary>
        private void ResetSearch()
        {
            // Clears the text, selects the textbox content and empties the results, so each time
            // the form is shown it starts with no query and no stale rows.
            this.txtTextToSearch.Text = string.Empty;
            this.AppCore.SelectTextBoxContent(this, this.txtTextToSearch);
            this.lstSearchResults.Group.Clear();
        }

        private void MFE_PlateSearchForm_Shown(object sender, EventArgs e)
        {
            this.lstSearchResults.Group.ItemsPerRow = AppStatic.GetItemsPerRow(this.Device, this, this.lstSearchResults, 1);
            this.SetTheme(this.AppCore.Theme);
            // Registration runs on every Shown; the handlers removed by Confirm or Cancel are
            // attached again when the form is shown next.
            this.RegisterEventHandlers();
            this.ResetSearch();
        }

        private void RegisterEventHandlers()
        {
            // The six subscriptions below are added only when base.RegisterEventHandlers returns
            // true; otherwise none of them is added.
            if (!base.RegisterEventHandlers())
            {
                return;
            }

            this.btnCancel.Click += this.btnCancel_Click;
            this.btnConfirm.Click += this.btnConfirm_Click;
            this.btnSearch.Click += this.btnSearch_Click;
            // btnSearch2 shares btnSearch's handler; UnregisterEventHandlers must remove both.
            this.btnSearch2.Click += this.btnSearch_Click;
            this.lstSearchResults.CellButtonClick += this.lstSearchResults_CellButtonClick;
            this.btnColumns.Click += this.btnColumns_Click;
        }

        private void UnregisterEventHandlers()
        {
            // Mirrors RegisterEventHandlers: the same six subscriptions are removed only when the
            // base call returns true.
            if (!base.UnregisterEventHandlers())
            {
                return;
            }

            this.btnCancel.Click -= this.btnCancel_Click;
            this.btnConfirm.Click -= this.btnConfirm_Click;
            this.btnSearch.Click -= this.btnSearch_Click;
            this.btnSearch2.Click -= this.btnSearch_Click;
            this.lstSearchResults.CellButtonClick -= this.lstSearchResults_CellButtonClick;
            this.btnColumns.Click -= this.btnColumns_Click;
        }

        private void btnColumns_Click(object sender, EventArgs e)
        {
            // Passes 1 and 2 as the two items-per-row values to switch between, then hands the
            // list to AppStatic.SetItemsPerRow.
            this.lstSearchResults.Group.SwitchItemsPerRow(1, 2);
            AppStatic.SetItemsPerRow(this.Device, this, this.lstSearchResults);
        }

        private void lstSearchResults_CellButtonClick(object sender, ListCellButtonClickEventArgs e)
        {
            // Marking the tapped row is what btnConfirm_Click later picks up through
            // GetSelectedItem.
            e.Item.Mark();
        }

        private void btnSearch_Click(object sender, EventArgs e)
        {
            StartSearch();
        }

        private void StartSearch()
        {
            // No query runs here; the search happens in the PostbackComplete handler, which reads
            // txtTextToSearch after the postback finishes.
            base.DoPostback();
        }

        private void MFE_PlateSearchForm_PostbackComplete(object sender, EventArgs e)
        {
            // Minimum of three characters: "ab" shows the warning below and leaves the list as it
            // was, while "abc" runs the query.
            if (this.txtTextToSearch.Text.Length >= 3)
            {
                this.lstSearchResults.Group.Clear();
                // The definition is set before any ListItem is created, because each new item is
                // built from Group.Definition.
                this.lstSearchResults.Group.Definition = this.Device.Resources.RecordDefinitions[AppDefinitions.RDF_GENERIC];
                // Upper-cased to match UPPER(p.DESCBREVE), with single quotes doubled so the text
                // stays inside the quoted LIKE literal; e.g. "l'olio" becomes "L''OLIO".
                string strToSearch = this.txtTextToSearch.Text.ToUpper().Replace("'", "''");
                // Matches the text anywhere in the short description, drops dishes flagged 'S' as
                // OBSOLETO, VARIAZIONE or ESCDAPULS, and left-joins the category only to get
                // SEQDEF, sorting by upper-cased short description.
                Garverio.OLE.HotelAutomationWrap.GenericOLEQuery searchQuery = new Garverio.OLE.HotelAutomationWrap.GenericOLEQuery(AppData.HAObj, "SELECT " +
                    "p.CODICE, p.DESCRIZIONE, p.DESCBREVE, p.DESCVG, p.DESC_ESTESA, p.VARIAZIONE, " +
                    "c.SEQDEF, p.MENU, p.MODPIATTIMIX, p.NUMPIATTIMIX, p.UNMIS, p.CHIEDIPREZZO, " +
                    "p.CATEGORIA, p.GIACENZASTANDARD, p.GIACENZAATTUALE, p.ESCDAPULS " +
                    "FROM PIATTI p LEFT JOIN CPIATTI c ON c.CODICE = p.CATEGORIA " +
                    "WHERE p.OBSOLETO <> 'S' AND p.VARIAZIONE <> 'S' AND p.ESCDAPULS <> 'S' " +
                    "AND UPPER(p.DESCBREVE) LIKE '%" + strToSearch + "%' " +
                    "ORDER BY UPPER(p.DESCBREVE) ");
                // The finally block releases the OLE query object whether Open or row reading
                // succeeds or throws.
                try
                {
                    searchQuery.Open();
                    while (!searchQuery.Eof())
                    {
                        // The first two Plate arguments are fixed at 0; each 'S' flag column
                        // becomes true and any other value, including the "" default, becomes
                        // false, while MODPIATTIMIX is cast directly to PlateMixMode.
                        Plate plate = new Plate(0, 0,
                            searchQuery.GetFieldValue("CODICE", 0),
                            searchQuery.GetFieldValue("CATEGORIA", 0),
                            searchQuery.GetFieldValue<string>("DESCRIZIONE", ""),
                            searchQuery.GetFieldValue<string>("DESCBREVE", ""),
                            searchQuery.GetFieldValue<string>("VARIAZIONE", "") == "S",
                            searchQuery.GetFieldValue("SEQDEF", 0),
                            searchQuery.GetFieldValue<string>("MENU", "") == "S",
                            (PlateMixMode)searchQuery.GetFieldValue("MODPIATTIMIX", 0),
                            searchQuery.GetFieldValue("NUMPIATTIMIX", 0),
                            searchQuery.GetFieldValue<string>("UNMIS", ""),
                            searchQuery.GetFieldValue<string>("CHIEDIPREZZO", "") == "S",
                            searchQuery.GetFieldValue("GIACENZASTANDARD", 0),
                            searchQuery.GetFieldValue("GIACENZAATTUALE", 0));

                        ListItem li = new ListItem(this.lstSearchResults.Group.Definition);
                        li.Cells[0].Value = plate.ShortDescription;
                        li.Tag = plate;
                        this.lstSearchResults.Group.Add(li);

                        // Advancing the cursor is what lets the Eof loop end.
                        searchQuery.Next();
                    }

                    // The list was cleared before the loop, so a count of zero means the query
                    // returned no rows.
                    if (this.lstSearchResults.Group.Count == 0)
                    {
                        this.AppCore.ShowMessageBox("Nessun risultato.", CustomMessageBoxType.Warning, CustomMessageBoxButtons.Ok);
                    }
                }
                finally
                {
                    Garverio.OLE.HotelAutomationWrap.OLEUtils.FinalizeOLEObject(searchQuery);
                }
            }
            else
            {
                this.AppCore.ShowMessageBox("Sono necessari almeno tre caratteri per iniziare la ricerca.", CustomMessageBoxType.Warning, CustomMessageBoxButtons.Ok);
            }
        }

        private void btnConfirm_Click(object sender, EventArgs e)
        {
            // Handlers come off first; both failure branches add them back so the form stays
            // usable, while the success path leaves them off until Shown registers them again.
            UnregisterEventHandlers();
            ListItem selectedPlate = this.lstSearchResults.GetSelectedItem();
            if (selectedPlate != null)
            {
                // Only PostbackComplete adds rows, and each of them carries a Plate in Tag.
                Plate plate = (Plate)selectedPlate.Tag;
                if (plate != null)
                {
                    this.AppCore.ShowOrdersFormAddAfterPlateSearch(this, plate);
                }
                else
                {
                    this.AppCore.ShowMessageBox("Piatto selezionato non valido.", CustomMessageBoxType.Warning, CustomMessageBoxButtons.Ok);
                    RegisterEventHandlers();
                }
            }
            else
            {
                this.AppCore.ShowMessageBox("Nessun piatto selezionato.", CustomMessageBoxType.Warning, CustomMessageBoxButtons.Ok);
                RegisterEventHandlers();
            }
        }

        private void btnCancel_Click(object sender, EventArgs e)
        {
            // Unhooks the buttons before leaving; Shown adds them back when the form is shown
            // again.
            UnregisterEventHandlers();

            // torna indietro alla form di selezione
            this.AppCore.ShowOrdersFormBack(this);
        }
        #endregion Private methods

        #region Base override

        protected override string GetResourceFormName()
        {
            // The resource name is the class name itself.
            return nameof(MFE_PlateSearchForm);
        }
        #endregion Base override
    }
}
