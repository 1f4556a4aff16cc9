/*
 * Shows the table map for the current zone and keeps one list control per zone in _lists, keyed by
 * zone id, with _currentList as the visible one. UpdateTables is the central refresh: LoadTables
 * switches to the zone's list or creates it, then RefreshCurrentList brings its rows in line with
 * the server's tables. Gestures on a row go through two handlers to open, free, move, link, unlink
 * or total a table, and most of these finish in message box callbacks. The ShowAfter methods are
 * re-entry points that refresh the map and then patch row icons or descriptions. Handlers are
 * detached before popups or other forms and attached again afterwards, and every zone list cloned
 * later follows the same registration as lstTables.
 */
using ORDERMAN.OmanDRV.Hermes.Forms;
using System;
using System.Collections.Generic;
using System.Drawing;

namespace Garverio.LaserSol
{
    /// <summary>
    /// Il form principale del software: contiene la mappa tavoli suddivisa per zone.
    /// </summary>
    internal class MFE_TablesMapForm : MFE_BaseForm
    {
        #region Fields

        /// <summary>
        /// The zone list now on screen. It stays null until the first LoadTables, and
        /// ShowAfterTableFree, ShowAfterPrint, btnTableFunctions_Click and Select dereference it,
        /// so they need UpdateTables to have loaded a zone first.
        /// </summary>
        private List _currentList;
        /// <summary>
        /// The list placed on the form. The first zone loaded uses it directly, and later zones use
        /// clones of it, so its gesture wiring and layout are the pattern for all of them.
        /// </summary>
        private List lstTables;
        private Button btnZone;
        private Button btnRefresh;
        private Button btnPriceList;
        private Button btnSearch;
        private Button btnLogout;
        private Button btnTableFunctions;
        private Button btnColumns;
        /// <summary>
        /// One list per zone id. A list is filled from its record set only when it is created;
        /// after that, only RefreshCurrentList updates it, and only while it is current.
        /// </summary>
        private readonly Dictionary<int, List> _lists = new Dictionary<int, List>();

        /// <summary>
        /// These bounds go to SwitchItemsPerRow on every list when the columns button is pressed.
        /// </summary>
        private int _maxColumns = 4;
        private int _minColumns = 1;

        #endregion Fields

        #region Constructors

        public MFE_TablesMapForm(ORDERMAN.OmanDRV.Hermes.IHermesDevice device)
            : base(device)
        {
        }

        #endregion Constructors

        #region Methods

        /// <summary>
        /// These button handlers are wired once and stay attached for the form's lifetime. The list
        /// gestures and logout are wired in RegisterEventHandlers instead, so they can be detached
        /// while popups and other forms are open. Theme and first load wait for the Shown event.
        /// </summary>
        protected override void OnLoad()
        {
            base.OnLoad();
            this.Shown += MFE_TablesMapForm_Shown;
            btnRefresh.Click += btnRefresh_Click;
            btnZone.Click += btnZone_Click;
            btnPriceList.Click += btnPriceList_Click;
            btnColumns.Click += btnColumns_Click;
            btnTableFunctions.Click += btnTableFunctions_Click;
            btnSearch.Click += btnSearch_Click;
        }

        /// <summary>
        /// Registra gli eventi del form.
        /// </summary>
        private void RegisterEventHandlers()
        {
            // Nothing is attached here unless the base call returns true, so the base decides
            // whether this call registers anything.
            if (!base.RegisterEventHandlers())
            {
                return;
            }
            lstTables.CellGesture += lstTables_CellGesture;
            lstTables.CellRegionGesture += lstTables_CellRegionGesture;
            // The zone lists cloned from lstTables follow it.
            foreach (List list in _lists.Values)
            {
                // lstTables is also stored in _lists as the first zone's list and was wired just
                // above. Without this skip it would get every handler twice, and each gesture
                // would run twice.
                if (list == lstTables) continue;
                list.CellGesture += lstTables_CellGesture;
                list.CellRegionGesture += lstTables_CellRegionGesture;
            }
            btnLogout.Click += btnLogout_Click;
        }


        /// <summary>
        ///  Annulla la registrazione degli eventi del form.
        /// </summary>
        private void UnregisterEventHandlers()
        {
            if (!base.UnregisterEventHandlers())
            {
                return;
            }
            lstTables.CellGesture -= lstTables_CellGesture;
            lstTables.CellRegionGesture -= lstTables_CellRegionGesture;
            // The zone lists cloned from lstTables follow it.
            foreach (List list in _lists.Values)
            {
                // Same skip as in RegisterEventHandlers, so the remove calls match the add calls
                // one to one.
                if (list == lstTables) continue;
                list.CellGesture -= lstTables_CellGesture;
                list.CellRegionGesture -= lstTables_CellRegionGesture;
            }
            btnLogout.Click -= btnLogout_Click;

        }

        /// <summary>
        /// The theme is applied before handlers are registered and before the first load. The base
        /// Theme text is written only when it differs from the current theme's description.
        /// </summary>
        private void MFE_TablesMapForm_Shown(object sender, EventArgs e)
        {
            this.SetTheme(AppCore.Theme);
            RegisterEventHandlers();
            if (base.Theme != AppStatic.GetThemeDescription(AppCore.Theme))
                base.Theme = AppStatic.GetThemeDescription(AppCore.Theme);
            UpdateTables();
        }

        /// <summary>
        /// UpdateTables picks up any change to AppCore.Zone and switches the visible list before
        /// the form is shown.
        /// </summary>
        internal void ShowZone()
        {
            UpdateTables();
            this.Show();
        }

        /// <summary>
        /// Il form viene mostrato dopo uno spostamento di un tavolo.
        /// </summary>
        /// <param name="tables"></param>
        internal void ShowAfterTableMove(List<Metadata.Table> tables)
        {
            UpdateTables();
            this.Show();
            // Index 0 is the table moved from and index 1 the table moved to, so the list must
            // hold at least two tables.
            var source = tables[0];
            var dest = tables[1];
            bool sourceFound = false;
            bool destFound = false;
            // Every zone list is searched, because either table may sit in a list that is not
            // visible. The source row gets the empty icon; the destination row gets the occupied
            // icon and is marked. Each flag is set as one of the two ids is met, and the scan
            // returns once both have been seen, even across different lists.
            foreach (var tablesMap in _lists.Values)
            {
                foreach (var item in tablesMap.Group)
                {
                    var t = item.Tag as Metadata.Table;
                    if (t.Id == source.Id)
                    {
                        destFound = true;
                        item.Cells[0].Value = Device.Resources.Images[AppStatic.GetTableImage(true)];
                    }
                    if (t.Id == dest.Id)
                    {
                        sourceFound = true;
                        item.Cells[0].Value = Device.Resources.Images[AppStatic.GetTableImage(false)];
                        item.Mark();
                    }

                    if (sourceFound && destFound) return;
                }
            }
        }

        /// <summary>
        /// The source row's table object gets the destination id as its master, and its description
        /// is rebuilt by GetTableDescription. The break leaves only the inner loop, so every zone
        /// list is still checked.
        /// </summary>
        internal void ShowAfterTablesLink(List<Metadata.Table> tables)
        {
            UpdateTables();
            this.Show();

            var source = tables[0];
            var dest = tables[1];
            foreach (var tablesMap in _lists.Values)
            {
                foreach (var item in tablesMap.Group)
                {
                    var t = item.Tag as Metadata.Table;
                    if (t.Id == source.Id)
                    {
                        t.MasterTableId = dest.Id;
                        item.Cells[1].Value = AppCore.GetTableDescription(t);
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// MasterTableId 0 is the unlinked value that OpenTable and LinkTable test. The description
        /// goes back to the table's own Description.
        /// </summary>
        internal void ShowAfterTablesUnlink(Metadata.Table linkedTable)
        {
            UpdateTables();
            this.Show();
            foreach (var tablesMap in _lists.Values)
            {
                foreach (var item in tablesMap.Group)
                {
                    var t = item.Tag as Metadata.Table;
                    if (t.Id == linkedTable.Id)
                    {
                        t.MasterTableId = 0;
                        item.Cells[1].Value = t.Description;
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Changes only the icon, true for TableStatus.Empty, in whichever zone list holds the
        /// table. It neither reloads the map nor shows the form.
        /// </summary>
        internal void UpdateTableStatus(Metadata.Table table, TableStatus tableStatus)
        {
            foreach (var item in _lists.Values)
            {
                foreach (var li in item.Group)
                {
                    if ((li.Tag as Metadata.Table).Id == table.Id)
                    {
                        li.Cells[0].Value = Device.Resources.Images[AppStatic.GetTableImage(tableStatus == TableStatus.Empty)];
                        break;
                    }
                }
            }
        }
        /// <summary>
        /// Il form viene mostrato dopo il rilascio di un tavolo.
        /// </summary>
        internal void ShowAfterTableFree()
        {
            // The row patched is the selected row of the current list, not one found by id, so
            // this relies on the gesture handlers having marked the freed table.
            UpdateTables();
            this.Show();
            this._currentList.GetSelectedItem().Cells[0].Value = Device.Resources.Images[AppStatic.GetTableImage(true)];
        }

        /// <summary>
        /// Il form viene mostrato dopo la stampa di un conto.
        /// </summary>
        internal void ShowAfterPrint()
        {
            // The icon is recomputed by asking AppData whether the selected table is now empty.
            UpdateTables();
            this.Show();

            var li = this._currentList.GetSelectedItem();
            var t = li.Tag as Metadata.Table;
            li.Cells[0].Value = Device.Resources.Images[AppStatic.GetTableImage(AppData.IsTableEmpty(t.Id))];
        }

        /// <summary>
        /// The button text is refreshed so it shows the price list now active in AppCore.
        /// </summary>
        internal void ShowPriceList()
        {
            btnPriceList.Text = AppCore.GetPriceListDescription();
            this.Show();
        }
        

        #endregion Methods

        private void btnSearch_Click(object sender, EventArgs e)
        {
            AppCore.ShowTableSearchPopup(this);
        }

        private void btnTableFunctions_Click(object sender, EventArgs e)
        {
            // Gestures are detached for the popup and attached again as soon as the call returns;
            // the popup gets the table selected in the current list.
            UnregisterEventHandlers();
            AppCore.ShowTableFunctionsPopup(this, _currentList.GetSelectedTable());
            RegisterEventHandlers();
        }

        /// <summary>
        /// Each zone list switches its row width between _minColumns and _maxColumns.
        /// SetItemsPerRow then runs with lstTables as its list argument.
        /// </summary>
        private void btnColumns_Click(object sender, EventArgs e)
        {
            foreach (var item in _lists.Values)
            {
                item.Group.SwitchItemsPerRow(_minColumns, _maxColumns);
            }
            AppStatic.SetItemsPerRow(Device, this, lstTables);
        }

        private void btnPriceList_Click(object sender, EventArgs e)
        {
            // The choice depends on the count. With one price list nothing happens. With two, the
            // button flips to the other one: if the lists are A and B and A is current, B becomes
            // current and the button text is updated. With zero or three or more, the selection
            // popup opens.
            var plCount = AppData.PriceLists.Count;
            switch (plCount)
            {
                case 1:
                    return;
                case 2:
                    foreach (var item in AppData.PriceLists)
                    {
                        if (item.Id != AppCore.PriceList.Id)
                        {
                            AppCore.PriceList = item;
                            break;
                        }
                    }
                    btnPriceList.Text = AppCore.GetPriceListDescription();
                    break;
                default:
                    AppCore.ShowSelectPriceListPopup();
                    break;
            }
        }

        private void btnZone_Click(object sender, EventArgs e)
        {
            // Works like the price list button: one zone does nothing, two flip straight to the
            // other zone and reload the map, and any other count opens the zone popup with this
            // form.
            int zonesCount = AppData.MapZones.Count;
            switch (zonesCount)
            {
                case 1:
                    return;
                case 2:
                    foreach (var item in AppData.MapZones)
                    {
                        if (item.Id != AppCore.Zone.Id)
                        {
                            AppCore.Zone = item;
                            UpdateTables();
                            break;
                        }
                    }
                    break;
                default:
                    AppCore.ShowSelectZonePopup(this);
                    break;
            }
        }

        private void btnRefresh_Click(object sender, EventArgs e)
        {
            // Gestures are off while the lists are rebuilt, so a touch cannot act on rows being
            // changed. The request is logged with the device serial.
            UnregisterEventHandlers();
            AppStatic.LogManager.Add("Palmare {0}: Richiesto aggiornamento mappa tavoli.", Device.SerialNumber);
            UpdateTables();
            RegisterEventHandlers();
        }


        /// <summary>
        /// Gestisce la pressione lunga su un tavolo, consente di mostrare il menu di scelta delle funzioni disponibili sul tavolo.
        /// </summary>
        private void lstTables_CellRegionGesture(object sender, ListCellRegionGestureEventArgs e)
        {
            // The row is marked first, so code that reads the selected item later
            // (ShowAfterTableFree, ShowAfterPrint, the table functions button) acts on this table.
            e.Item.Mark();
            Metadata.Table table = e.Item.Tag as Metadata.Table;
            
            switch (e.Gesture.Type)
            {
                case GestureType.LongPress:
                    // A long press opens the table only on region 1; long presses on other regions
                    // do nothing. The other gestures behave as in lstTables_CellGesture.
                    if (e.Region == 1)
                    {
                        OpenTable(table);
                    }
                    break;
                case GestureType.SlideLeft:
                    UnlinkTable(table);
                    break;
                case GestureType.SlideRight:
                    FreeTable(table);
                    break;
                case GestureType.DoubleTap:
                    ShowTableBillTotal(table);
                    break;
                case GestureType.SlideUp:
                    MoveTable(table);
                    break;
                case GestureType.SlideDown:
                    LinkTable(table);
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Apre il tavolo selezionato.
        /// </summary>
        private void OpenTable(Metadata.Table table)
        {
            try
            {
                // Handlers are detached here. On success they stay detached while the orders form
                // is shown; only the catch path attaches them again here.
                UnregisterEventHandlers();
                // Apre il tavolo collegato se si sta cercando di aprire un tavolo unito ad un altro.
                if (table.MasterTableId != 0)
                {
                    // A linked table is opened through its master. If the master id resolves to no
                    // table, the linked table itself is opened.
                    var mt = AppCore.GetTableById(table.MasterTableId);
                    if (mt != null)
                    {
                        table = mt;
                    }
                }
                // Any exception from CheckTable, and the one thrown when OpenTable returns false,
                // ends in the catch block. It reloads the map, reattaches handlers and shows the
                // exception message as a warning.
                AppData.CheckTable(table.Id);

                if (AppCore.AppData.OpenTable(table.Id))
                {
                    AppCore.ShowOrdersForm(this, table);
                    return;
                }
                throw new Exception(string.Format("Impossibile aprire il tavolo {0}", table.Description));
            }
            catch(Exception ex)
            {
                UpdateTables();
                RegisterEventHandlers();
                AppCore.ShowMessageBox(ex.Message, CustomMessageBoxType.Warning, CustomMessageBoxButtons.Ok);
            }
        }

        private void FreeTable(Metadata.Table table)
        {
            // The table goes to the confirmation box as state, and MessageBoxFreeTable reads it
            // back when the user answers.
            if (AppCore.LoggedWaiter.CheckRight(OperatorRights.FreeTable))
            {
                AppCore.ShowMessageBox("Liberare il tavolo selezionato?", 
                    CustomMessageBoxType.Question, 
                    CustomMessageBoxButtons.OkCancel,
                    table,
                    MessageBoxFreeTable);
            }
            else
            {
                AppCore.ShowMessageBox("Utente non abilitato a liberare un tavolo.", 
                    CustomMessageBoxType.Warning, 
                    CustomMessageBoxButtons.Ok);
            }
            
            // Runs right after the box is requested, whatever the user answers, and before any
            // free has happened.
            UpdateTables();
        }

        private void MessageBoxFreeTable(object sender, CustomMessageBoxDialogResult dialogResult, object state, EventArgs e)
        {
            // Only Ok acts. Any failure, including a null state, is replaced by one generic error
            // message, and the original exception is dropped.
            if (dialogResult == CustomMessageBoxDialogResult.Ok)
            {
                try
                {
                    if (state == null)
                    {
                        throw new Exception("Tavolo da liberare non specificato.");
                    }
                    Metadata.Table table = state as Metadata.Table;
                    AppData.HAObj.FreeTable(table.Id);
                    AppStatic.LogManager.Add("Liberato tavolo " + table.Description + " da " + AppCore.LoggedWaiter.Name);
                    AppCore.ShowMessageBox("Liberato tavolo " + table.Description, CustomMessageBoxType.Info, CustomMessageBoxButtons.Ok);
                    // Patches the selected row, which is the one marked by the gesture that
                    // started the free.
                    ShowAfterTableFree();
                }
                catch
                {
                    AppCore.ShowMessageBox("Impossibile liberare il tavolo selezionato in quanto aperto o bloccato.", CustomMessageBoxType.Error, CustomMessageBoxButtons.Ok);
                }
            }
        }

        private void MoveTable(Metadata.Table table)
        {
            // Handlers are detached and nothing here attaches them again; the table select form
            // opens in move mode.
            UnregisterEventHandlers();
            AppCore.ShowTableSelectForm(this, table, TableSelectType.MoveTableContent);
        }

        private void LinkTable(Metadata.Table table)
        {
            // Linking is allowed only when the table has no open bill and is not already linked
            // (MasterTableId 0). Otherwise the user only gets the info box.
            if (AppData.IsTableEmpty(table.Id) && table.MasterTableId == 0)
            {
                UnregisterEventHandlers();
                AppCore.ShowTableSelectForm(this, table, TableSelectType.LinkTable);
            }
            else
            {
                AppCore.ShowMessageBox("Solo un tavolo vuoto e non già unito può essere unito ad un altro tavolo.", CustomMessageBoxType.Info, CustomMessageBoxButtons.Ok);
            }
        }

        private void UnlinkTable(Metadata.Table table)
        {
            // The table travels as the box state to MessageBoxUnlink.
            AppCore.ShowMessageBox("Scollegare il tavolo selezionato?", CustomMessageBoxType.Question, CustomMessageBoxButtons.OkCancel, table, MessageBoxUnlink);
        }

        private void MessageBoxUnlink(object sender, CustomMessageBoxDialogResult dialogResult, object state, EventArgs e)
        {
            if (dialogResult != CustomMessageBoxDialogResult.Ok)
            {
                return;
            }
            try
            {
                if (state == null)
                {
                    throw new Exception("Tavolo da separare non specificato.");
                }
                Metadata.Table table = state as Metadata.Table;
                // The success box carries the table as state, so MessageBoxAfterTableUnlink runs
                // ShowAfterTablesUnlink for it. Any exception here, including a null state, ends
                // in the generic error box.
                AppCore.UnlinkTable(table);
                AppCore.ShowMessageBox("Separato tavolo " + table.Description,
                    CustomMessageBoxType.Ok, CustomMessageBoxButtons.Ok, table, MessageBoxAfterTableUnlink);
            }
            catch
            {
                AppCore.ShowMessageBox("Impossibile separare il tavolo selezionato", CustomMessageBoxType.Error, CustomMessageBoxButtons.Ok);
            }
        }

        private void MessageBoxAfterTableUnlink(object sender, CustomMessageBoxDialogResult dialogResult, object state, EventArgs e)
        {
            // Without a table in the state, it falls back to a plain reload of the map.
            if(state == null)
            {
                UpdateTables();
            }
            else
            {
                ShowAfterTablesUnlink(state as Metadata.Table);
            }
        }

        /// <summary>
        /// Gestisce le gesture su un tavolo: pressione casuale consente di mostrare il totale del conto.
        /// </summary>
        private void lstTables_CellGesture(object sender, ListCellGestureEventArgs e)
        {
            // Same mapping as lstTables_CellRegionGesture, except that a long press is ignored
            // here.
            e.Item.Mark();
            Metadata.Table table = e.Item.Tag as Metadata.Table;
            
            switch (e.Gesture.Type)
            {
                case GestureType.SlideLeft:
                    UnlinkTable(table);
                    break;
                case GestureType.SlideRight:
                    FreeTable(table);
                    break;
                case GestureType.DoubleTap:
                    ShowTableBillTotal(table);
                    break;
                case GestureType.SlideUp:
                    MoveTable(table);
                    break;
                case GestureType.SlideDown:
                    LinkTable(table);
                    break;
                default:
                    break;
            }
        }


        /// <summary>
        /// Visualizza il totale del conto per il tavolo selezionato.
        /// </summary>
        private void ShowTableBillTotal(Metadata.Table table)
        {
            // The orders are read fresh for the table and shown with the price list active in
            // AppCore.
            Metadata.OrdersList orders = AppData.GetOrders(table.Id);
            AppData.ShowBillTotal(table, orders, AppCore.PriceList);
        }

        /// <summary>
        /// Log out.
        /// </summary>
        private void btnLogout_Click(object sender, EventArgs e)
        {
            // Gestures stay off while the confirmation is open. Cancel reattaches them; Ok clears
            // the logged waiter and opens the login form without reattaching.
            this.UnregisterEventHandlers();
            AppCore.ShowMessageBox("Effettuare il Logout?", CustomMessageBoxType.Question, CustomMessageBoxButtons.OkCancel, MessageBoxLogout);
        }

        private void MessageBoxLogout(object sender, CustomMessageBoxDialogResult dialogResult, object state, EventArgs e)
        {
            if (dialogResult != CustomMessageBoxDialogResult.Ok)
            {
                RegisterEventHandlers();
                return;
            }
            AppCore.LoggedWaiter = null;
            AppCore.ShowLoginForm(this);
        }

        /// <summary>
        /// Brings the visible zone list in line with the server's tables: updates the icon and
        /// description of known rows, adds rows for new tables and removes rows no longer present.
        /// For example, rows 1, 2, 3 against server tables 1 and 3 leave rows 1 and 3.
        /// </summary>
        private void RefreshCurrentList()
        {
            var tables = AppData.GetTables(AppCore.Zone);
            // First pass: each server table updates its matching row or, when no row matches,
            // appends a new row built from the list's own definition.
            foreach (Metadata.Table item in tables)
            {
                bool found = false;
               
                foreach (ListItem li in this._currentList.Group)
                {
                    if((li.Tag as Metadata.Table).Id == item.Id)
                    {
                        // The image is assigned only when it differs from the one already in the
                        // cell; the description is handled the same way.
                        if (li.Cells[0].Value != Device.Resources.Images[AppStatic.GetTableImage(item.Empty)])
                            li.Cells[0].Value = Device.Resources.Images[AppStatic.GetTableImage(item.Empty)];

                        string newdescr = AppCore.GetTableDescription(item);
                        if ((string)li.Cells[1].Value != newdescr)
                            li.Cells[1].Value = newdescr;
                        found = true;
                        break;
                    }
                }

                if(!found)
                {
                    var li = new ListItem(_currentList.Group.Definition);
                    li.Cells[0].Value = Device.Resources.Images[AppStatic.GetTableImage(item.Empty)];
                    li.Cells[1].Value = AppCore.GetTableDescription(item);
                    li.Tag = item;
                    _currentList.Group.Add(li);
                }
            }
            // Second pass: rows whose table id is missing from the server result are gathered
            // first and removed afterwards, so the Group is never changed while it is being
            // enumerated.
            var lst = new List<ListItem>(); 
            foreach (ListItem item in this._currentList.Group)
            {
                bool found = false;
                var listTable = item.Tag as Metadata.Table;
                foreach (var table in tables)
                {
                    if (listTable.Id == table.Id)
                    {
                        found = true;
                        break;
                    }
                }
                if(!found)
                {
                    lst.Add(item);
                }
            }
            foreach (var item in lst)
            {
                item.Group.Remove(item);
            }
        }

        /// <summary>
        /// Errors are logged only and never shown. If LoadTables fails before _currentList is set,
        /// the previous zone's list stays on screen.
        /// </summary>
        internal void UpdateTables()
        {
            try
            {
                LoadTables();
                RefreshCurrentList();
            }
            catch(Exception ex)
            {
                AppStatic.LogManager.Add("Errore durante l'aggiornamento della lista tavoli. (" + ex.Message + ")");
            }
        }


        private void LoadTables()
        {
            if(this._currentList != null)
            {
                // If the visible list already belongs to AppCore.Zone, nothing is loaded or
                // switched, and RefreshCurrentList does all the updating.
                if ((this._currentList.Tag as Metadata.MapZone).Id.Equals(AppCore.Zone.Id)) return;
            }
            
            List newlist;
            if (_lists.ContainsKey(AppCore.Zone.Id))
            {
                newlist = _lists[AppCore.Zone.Id];
            }
            else
            {
                // The first zone uses the list from the form itself. Later zones get a clone, with
                // gestures wired here while the form's handlers are registered; afterwards
                // RegisterEventHandlers and UnregisterEventHandlers cover it too.
                if (_lists.Count == 0)
                {
                    newlist = lstTables;
                }
                else
                {
                    // Example: after zone 5 has used lstTables, switching to zone 7 clones it,
                    // wires its gestures if the flag shows handlers are registered, fills it, and
                    // stores it under key 7.
                    newlist = lstTables.Clone();
                    if (_eventHandlersRegistered)
                    {
                        newlist.CellGesture += lstTables_CellGesture;
                        newlist.CellRegionGesture += lstTables_CellRegionGesture;
                    }
                }
                // The row width comes from the helper, based on lstTables, with 3 as its last
                // argument.
                newlist.Group.ItemsPerRow = AppStatic.GetItemsPerRow(Device, this, lstTables, 3);

                // The record set key is the zone-tables format filled with the zone id.
                newlist.Group.Append(AppData.RecordSets[string.Format(AppDefinitions.RDF_TABLES_ZONE, AppCore.Zone.Id)]);

                // The zone stored in Tag is what the early return above compares with
                // AppCore.Zone.
                newlist.Tag = AppCore.Zone;
                _lists.Add(AppCore.Zone.Id, newlist);
            }

            // Visibility is swapped only when a previous list exists, so the first list keeps the
            // visibility it already had.
            if(_currentList != null)
            {
                _currentList.Visible = false;
                newlist.Visible = true;
            }
            btnZone.Text = AppCore.Zone.Description;
            this._currentList = newlist;
        }

        /// <summary>
        /// Evidenzia il tavolo selezionato.
        /// </summary>
        /// <param name="table"></param>
        internal void Select(Metadata.Table table)
        {
            // After the reload, only the current zone's list is searched. If no row matches,
            // nothing is marked.
            UpdateTables();
            foreach (ListItem item in _currentList.Group)
            {
                if((item.Tag as Metadata.Table).Id == table.Id)
                {
                    item.Mark();
                    return;
                }
            }
        }

        /// <summary>
        /// The fixed name the base form uses to look up this form's resources.
        /// </summary>
        protected override string GetResourceFormName()
        {
            return "MFE_TablesMapForm";
        }
    }
}
