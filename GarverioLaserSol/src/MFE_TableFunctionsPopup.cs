/*
 * A popup of table functions for the table chosen on the map. Show(table, previousForm) stores the
 * table, which may be null, and the opener. On Shown, the list handler is registered behind the
 * base gate. A tap removes the handlers, then dispatches on the row's TablesMapFunction tag. Free,
 * link and unlink check the logged waiter's right and the table, and ask for confirmation through
 * message-box callbacks. Move and link hand off to the table select form using PreviousForm, and
 * fax opens the fax message form.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ORDERMAN.OmanDRV.Hermes;
using ORDERMAN.OmanDRV.Hermes.Forms;

namespace Garverio.LaserSol
{
    internal class MFE_TableFunctionsPopup : MFE_BasePopupNew
    {
        private List lstTableFunctions;
        /// <summary>
        /// May be null when no table is selected. Move, link, unlink and free check for this before
        /// acting.
        /// </summary>
        private Metadata.Table _table;
        private Button btnTitle;

        public MFE_TableFunctionsPopup(IHermesDevice device) : base(device)
        {
        }

        public void Show(Metadata.Table table, Form previousForm)
        {
            _table = table;
            PreviousForm = previousForm;
            this.Show();
        }

        protected override void OnLoad()
        {
            base.OnLoad();
            Shown += MFE_TableFunctionsPopup_Shown;
            lstTableFunctions.Group.Append(AppData.RecordSets[AppDefinitions.RDF_TABLE_FUNCTIONS]);
            // Each row is 25 pixels, capped at 450.
            int itemsHeight = Math.Min(450, 25 * lstTableFunctions.Group.Count);
            // 36 pixels are added for the title button.
            Height = itemsHeight + 36;
            lstTableFunctions.Height = itemsHeight;
            // Aligns the bottom edge at 444; for example, 8 functions give 200 + 36 = 236 and Top
            // = 208.
            Top = 444 - Height;
        }

        private void MFE_TableFunctionsPopup_Shown(object sender, EventArgs e)
        {
            this.SetTheme(AppCore.Theme);
            RegisterEventHandlers();
        }

        private void RegisterEventHandlers()
        {
            // The list handler is added only when the base registration returns true, so it stays
            // paired with the base handlers.
            if(!base.RegisterEventHandlers())
            {
                return;
            }
            lstTableFunctions.CellButtonClick += lstTableFunctions_CellButtonClick;
        }

        private void UnregisterEventHandlers()
        {
            // The list handler is removed only when the base unregistration returns true, matching
            // RegisterEventHandlers.
            if (!base.UnregisterEventHandlers())
            {
                return;
            }
            lstTableFunctions.CellButtonClick -= lstTableFunctions_CellButtonClick;
        }

        private void lstTableFunctions_CellButtonClick(object sender, ListCellButtonClickEventArgs e)
        {
            // Handlers are removed before dispatch, so further taps are ignored until the next
            // Shown registers them again.
            UnregisterEventHandlers();
            TablesMapFunction function = (TablesMapFunction)e.Item.Tag;
            switch (function)
            {
                case TablesMapFunction.FreeTable:
                    FreeTable();
                    break;
                case TablesMapFunction.MoveTable:
                    MoveTable();
                    break;
                case TablesMapFunction.SendFax:
                    SendFax();
                    break;
                case TablesMapFunction.LinkTables:
                    LinkTables();
                    break;
                case TablesMapFunction.UnlinkTables:
                    UnlinkTable();
                    break;
                default:
                    // Any tag that is not one of the five functions throws.
                    throw new Exception(string.Format("unknown MenuTablesItem {0}", function));
            }
        }

        private void UnlinkTable()
        {
            if (AppCore.LoggedWaiter.CheckRight(OperatorRights.LinkTables))
            {
                if(_table != null)
                {
                    AppCore.ShowMessageBox("Dividi tavolo?", CustomMessageBoxType.Question, CustomMessageBoxButtons.OkCancel, MessageBoxConfirmUnlink);
                }
                else
                {
                    AppCore.ShowMessageBox("Nessun tavolo selezionato.", CustomMessageBoxType.Warning, CustomMessageBoxButtons.Ok);
                }
                // The tables map is shown right after the question is raised, before the user
                // answers.
                AppCore.ShowTablesMapForm(this);
            }
            else
            {
                AppCore.ShowMessageBox("Utente non abilitato a collegare o separare un tavolo.", CustomMessageBoxType.Warning, CustomMessageBoxButtons.Ok);
            }
        }

        /// <summary>
        /// On Ok, the table is unlinked and a success message is shown, whose callback reloads the
        /// map and hides the popup. On Cancel or on any exception, the popup goes straight back to
        /// the tables map.
        /// </summary>
        private void MessageBoxConfirmUnlink(object sender, CustomMessageBoxDialogResult dialogResult, object state, EventArgs e)
        {
            if (dialogResult == CustomMessageBoxDialogResult.Ok)
            {
                try
                {
                    AppCore.UnlinkTable(_table);
                    AppCore.ShowMessageBox("Separato tavolo " + _table.Description, CustomMessageBoxType.Ok, CustomMessageBoxButtons.Ok, MessageBoxTableUnlinked);
                }
                catch
                {
                    AppCore.ShowMessageBox("Impossibile separare il tavolo selezionato", CustomMessageBoxType.Error, CustomMessageBoxButtons.Ok);
                    AppCore.ShowTablesMapForm(this);
                    return;
                }
            }
            else
            {
                AppCore.ShowTablesMapForm(this);
                return;
            }
        }

        private void MessageBoxTableUnlinked(object sender, CustomMessageBoxDialogResult dialogResult, object state, EventArgs e)
        {
            AppCore.ShowTablesMapFormAfterTablesUnlink(this, _table);
            Hide();
        }

        private void SendFax()
        {
            AppCore.ShowFaxMessageForm(PreviousForm);
            Hide();
        }

        private void FreeTable()
        {
            if (AppCore.LoggedWaiter.CheckRight(OperatorRights.FreeTable))
            {
                if (_table != null)
                {
                    // The map shown below is displayed before the answer arrives, so
                    // MessageBoxFreeTable only needs to act on Ok.
                    AppCore.ShowMessageBox("Liberare il tavolo selezionato?", CustomMessageBoxType.Question, CustomMessageBoxButtons.OkCancel, MessageBoxFreeTable);
                }
                else
                {
                    AppCore.ShowMessageBox("Nessun tavolo selezionato.", CustomMessageBoxType.Warning, CustomMessageBoxButtons.Ok);
                }
            }
            else
            {
                AppCore.ShowMessageBox("Utente non abilitato a liberare un tavolo.", CustomMessageBoxType.Warning, CustomMessageBoxButtons.Ok);
            }
            AppCore.ShowTablesMapForm(this);
        }

        private void MessageBoxFreeTable(object sender, CustomMessageBoxDialogResult dialogResult, object state, EventArgs e)
        {
            if (dialogResult != CustomMessageBoxDialogResult.Ok)
            {
                return;
            }
            try
            {

                // An exception from freeing or logging leads to the error message; the map is not
                // shown again here.
                AppData.HAObj.FreeTable(_table.Id);
                AppStatic.LogManager.Add("Liberato tavolo " + _table.Description + " da " + AppCore.LoggedWaiter.Name);
                AppCore.ShowMessageBox("Liberato tavolo " + _table.Description, CustomMessageBoxType.Ok, CustomMessageBoxButtons.Ok, MessageBoxAfterFreeTable);
            }
            catch
            {
                AppCore.ShowMessageBox("Impossibile liberare il tavolo selezionato in quanto aperto o bloccato.", CustomMessageBoxType.Error, CustomMessageBoxButtons.Ok);
                return;
            }
        }

        private void MessageBoxAfterFreeTable(object sender, CustomMessageBoxDialogResult dialogResult, object state, EventArgs e)
        {
            // Any close of the success message reloads the map through the free-table variant.
            AppCore.ShowTablesMapFormAfterFreeTable(this);
        }

        private void MoveTable()
        {
            if (_table != null)
            {
                // PreviousForm is passed, so the table select form works from the form that opened
                // this popup.
                AppCore.ShowTableSelectForm(PreviousForm, _table, TableSelectType.MoveTableContent);
                Hide();
            }
            else
            {
                AppCore.ShowMessageBox("Nessun tavolo selezionato.", CustomMessageBoxType.Warning, CustomMessageBoxButtons.Ok);
                AppCore.ShowTablesMapForm(this);
            }
        }

        private void LinkTables()
        {
            if (AppCore.LoggedWaiter.CheckRight(OperatorRights.LinkTables))
            {
                if(_table != null)
                {
                    // Only an empty table whose MasterTableId is 0, meaning it is not already
                    // linked, may be linked to another table.
                    if ((AppData.IsTableEmpty(_table.Id) && (_table.MasterTableId == 0)))
                    {
                        AppCore.ShowTableSelectForm(PreviousForm, _table, TableSelectType.LinkTable);
                        Hide();
                        return;
                    }
                    else
                    {
                        AppCore.ShowMessageBox("Solo un tavolo vuoto e non già unito può essere unito ad un altro tavolo.", CustomMessageBoxType.Info, CustomMessageBoxButtons.Ok);
                    }
                }
                else
                {
                    AppCore.ShowMessageBox("Nessun tavolo selezionato.", CustomMessageBoxType.Warning, CustomMessageBoxButtons.Ok);
                }
                AppCore.ShowTablesMapForm(this);
            }
            else
            {
                AppCore.ShowMessageBox("Utente non abilitato a collegare o separare un tavolo.", CustomMessageBoxType.Warning, CustomMessageBoxButtons.Ok);
            }
        }

        protected override string GetResourceFormName()
        {
            return "MFE_TableFunctionsPopup";
        }
    }
}
