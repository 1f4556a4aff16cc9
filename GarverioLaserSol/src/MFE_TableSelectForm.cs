/*
 * Lets the user pick a destination table from a per-zone grid of tables, then moves the source
 * table's content, links the source table to it, or moves one order to it, depending on
 * TableSelectType. Callers set TableSelectType and pass the source table (and the order, for
 * MoveOrder) through a Show overload before the form appears, because the Shown handler reads
 * both. On showing, the grid for the active zone is built or refreshed from AppData, and the OK
 * button checks the selection before dispatching to the chosen action. While an action or a dialog
 * is pending, OK and Cancel are unsubscribed, and they are re-subscribed on every path that leaves
 * the user on this form.
 */
using ORDERMAN.OmanDRV.Hermes;
using ORDERMAN.OmanDRV.Hermes.Forms;
using System;
using System.Collections.Generic;

namespace Garverio.LaserSol
{
    internal class MFE_TableSelectForm : MFE_BaseForm
    {

        /// <summary>
        /// One list control per zone, keyed by zone Id, so switching zones reuses an already filled
        /// grid instead of rebuilding it.
        /// </summary>
        readonly Dictionary<int, List> _lists = new Dictionary<int, List>();
        /// <summary>
        /// The list of the active zone; UpdateTables and btnOK_Click read the rows and the
        /// selection from it.
        /// </summary>
        List _currentList;
        /// <summary>
        /// Upper and lower bounds handed to SwitchItemsPerRow when the columns button cycles the
        /// grid layout.
        /// </summary>
        int _maxColumns = 4;
        int _minColumns = 1;
        TableSelectType _tableSelectType;
        /// <summary>
        /// Source table set by a Show overload; the title, the same-table checks and every action
        /// use it.
        /// </summary>
        Garverio.LaserSol.Metadata.Table _table;
        /// <summary>
        /// Order to move; set only by the two-argument Show overload and used only in MoveOrder
        /// mode.
        /// </summary>
        Garverio.LaserSol.Metadata.Order _order;

        #region Form Controls
        private List lstTables;
        private Button btnZone;
        private Button btnSearch;
        private Button btnColumns;
        private Button btnCancel;
        private Button btnOK;
        private Label lblTitle;
        #endregion

        public MFE_TableSelectForm(IHermesDevice device)
            : base(device)
        {
        }

        /// <summary>
        /// Subscribes only the zone, columns and cell gesture handlers here; OK and Cancel are
        /// wired later in the Shown handler through RegisterEventHandlers.
        /// </summary>
        protected override void OnLoad()
        {
            base.OnLoad();

            this.Shown += MFE_TableSelectForm_Shown;
            btnZone.Click += btnZone_Click;
            lstTables.CellGesture += lstTables_CellGesture;
            lstTables.CellRegionGesture += lstTables_CellRegionGesture;
            btnColumns.Click += btnColumns_Click;
        }

        /// <summary>
        /// Wires OK and Cancel only when the base registration returns true, so these two handlers
        /// follow the base handlers' state.
        /// </summary>
        private void RegisterEventHandlers()
        {
            if (!base.RegisterEventHandlers())
                return;

            btnOK.Click += btnOK_Click;
            btnCancel.Click += btnCancel_Click;
        }

        /// <summary>
        /// Unsubscribes OK and Cancel only when the base call returns true, mirroring
        /// RegisterEventHandlers.
        /// </summary>
        private void UnregisterEventHandlers()
        {
            if (!base.UnregisterEventHandlers())
                return;

            btnOK.Click -= btnOK_Click;
            btnCancel.Click -= btnCancel_Click;
        }

        /// <summary>
        /// Cancel goes back to the orders form in MoveOrder mode and to the tables map in the other
        /// modes.
        /// </summary>
        void btnCancel_Click(object sender, EventArgs e)
        {
            if (_tableSelectType == TableSelectType.MoveOrder)
                this.AppCore.ShowOrdersFormBack(this);
            else
                this.AppCore.ShowTablesMapForm(this);
        }

        #region Form Load

        void MFE_TableSelectForm_Shown(object sender, EventArgs e)
        {
            // Subscribes OK and Cancel when the form becomes visible, then sets the title from the
            // mode and the source table's description.
            this.SetTheme(AppCore.Theme);
            this.RegisterEventHandlers();

            switch (this.TableSelectType)
            {
                case TableSelectType.MoveTableContent:
                    lblTitle.Text = string.Format(Properties.ResourcesData.TXT_TABLESELECT_MOVETABLE, _table.Description);
                    break;

                case TableSelectType.LinkTable:
                    lblTitle.Text = string.Format(Properties.ResourcesData.TXT_TABLESELECT_LINKTABLE, _table.Description);
                    break;

                case TableSelectType.MoveOrder:
                    lblTitle.Text = string.Format(Properties.ResourcesData.TXT_TABLESELECT_MOVEORDER, _table.Description);
                    break;
                default:
                    // A mode outside the three handled cases stops the form here, before any table
                    // is loaded.
                    throw new Exception(string.Format("Unknown table select type {0}", this.TableSelectType));
            }

            // Builds or refreshes the grid of the active zone and returns that zone's entry for
            // the source table, so its current Empty flag is read.
            Garverio.LaserSol.Metadata.Table masterTable = UpdateTables();

            // Marks left from an earlier display are cleared in every cached zone list, not only
            // the visible one.
            foreach (List list in _lists.Values)
                list.UnMarkAll();

            if (this.TableSelectType == TableSelectType.MoveTableContent ||
                this.TableSelectType == TableSelectType.MoveOrder)
            {
                // Moving from a table that is now free is refused: the buttons stay unsubscribed
                // and the message box callback returns to the tables map.
                if (masterTable.Empty)
                {
                    this.AppCore.ShowMessageBox(
                        Properties.ResourcesData.ERR_CANNOTMOVEFREETABLE,
                        CustomMessageBoxType.Info,
                        CustomMessageBoxButtons.Ok,
                        MessageBoxMoveEmptyTable);
                    this.UnregisterEventHandlers();
                }
            }
        }

        void MessageBoxMoveEmptyTable(object sender, CustomMessageBoxDialogResult dialogResult, object state, EventArgs e)
        {
            this.AppCore.ShowTablesMapForm(this);
        }

        /// <summary>
        /// Stores the source table before showing, because the Shown handler formats the title from
        /// _table.Description.
        /// </summary>
        public void Show(Garverio.LaserSol.Metadata.Table table)
        {
            if (table == null)
                throw new ArgumentNullException("table cannot be null");

            _table = table;

            this.Show();
        }

        /// <summary>
        /// Overload for MoveOrder mode; both arguments are required and are stored before Show
        /// triggers the Shown handler.
        /// </summary>
        public void Show(Garverio.LaserSol.Metadata.Table table, Garverio.LaserSol.Metadata.Order order)
        {
            if (table == null)
                throw new ArgumentNullException("table cannot be null");

            if (order == null)
                throw new ArgumentNullException("order cannot be null");

            _table = table;
            _order = order;

            this.Show();
        }

        void btnColumns_Click(object sender, EventArgs e)
        {
            // Applies the same column switch to every zone's list so they stay consistent when the
            // user changes zone.
            foreach (List list in _lists.Values)
            {
                list.Group.SwitchItemsPerRow(_minColumns, _maxColumns);
            }

            // Passes lstTables as the reference control, whichever zone list is currently shown.
            AppStatic.SetItemsPerRow(this.Device, this, lstTables);
        }
        #endregion

        void btnZone_Click(object sender, EventArgs e)
        {
            // With one zone there is nothing to switch to; with exactly two, the button flips to
            // the other zone and reloads; with more, a zone picker popup is shown.
            if (this.AppData.MapZones.Count == 1)
                return;

            if (this.AppData.MapZones.Count == 2)
            {
                foreach (Garverio.LaserSol.Metadata.MapZone zone in this.AppData.MapZones)
                {
                    if (zone.Id != this.AppCore.Zone.Id)
                    {
                        // Passa all'altra zona e ricarica
                        this.AppCore.Zone = zone;
                        // UpdateTables calls LoadTables, which swaps the visible list to the new
                        // zone before reconciling its rows.
                        this.UpdateTables();
                        break;
                    }
                }
            }
            else
            {
                this.AppCore.ShowSelectZonePopup(this);
            }
        }

        void lstTables_CellRegionGesture(object sender, ListCellRegionGestureEventArgs e)
        {
            // Both gesture kinds just mark the touched item; the OK handler later reads the
            // selection through GetSelectedTable.
            e.Item.Mark();
        }

        void lstTables_CellGesture(object sender, ListCellGestureEventArgs e)
        {
            e.Item.Mark();
        }

        /// <summary>
        /// Ricerca nel dataset dei tavoli che sono stati caricati e li mette nella lista
        /// Ricerca anche nel dataset presente nel dataset dell'ActiveX i tavoli da cancellare dalla lista.
        /// </summary>
        Garverio.LaserSol.Metadata.Table UpdateTables()
        {
            // Stays null when the source table's Id is not among the active zone's tables.
            Garverio.LaserSol.Metadata.Table masterTable = null;

            this.LoadTables();

            Garverio.LaserSol.Metadata.TablesList tables = this.AppData.GetTables(this.AppCore.Zone);

            foreach (Garverio.LaserSol.Metadata.Table table in tables)
            {
                bool found = false;

                if (table.Id == _table.Id)
                    masterTable = table;

                // Each table is looked up among the existing rows by Id; a matching row has its
                // image and description rewritten only when they differ, otherwise a new row is
                // appended with the table as its Tag.
                foreach (ListItem item in _currentList.Group)
                {
                    Garverio.LaserSol.Metadata.Table oldTable = item.Tag as Garverio.LaserSol.Metadata.Table;

                    if (oldTable.Id == table.Id)
                    {
                        // The image is picked from the table's Empty flag, so a row shows whether
                        // its table is free or occupied.
                        if (item.Cells[0].Value != this.Device.Resources.Images[AppStatic.GetTableImage(table.Empty)])
                            item.Cells[0].Value = this.Device.Resources.Images[AppStatic.GetTableImage(table.Empty)];

                        if ((string)item.Cells[1].Value != table.Description)
                            item.Cells[1].Value = table.Description;

                        found = true;

                        break;
                    }
                }

                if (!found)
                {
                    ListItem newItem = new ListItem(_currentList.Group.Definition);

                    newItem.Cells[0].Value = this.Device.Resources.Images[AppStatic.GetTableImage(table.Empty)];
                    newItem.Cells[1].Value = table.Description;
                    newItem.Tag = table;
                    _currentList.Group.Add(newItem);
                }
            }

            // Iterates a copy of the group so rows can be removed without changing the collection
            // being enumerated. Example: rows for tables 1, 2 and 3 with AppData now returning 2,
            // 3 and 4 leave 2 and 3 refreshed, 4 added and 1 removed.
            foreach (ListItem item in new List<ListItem>(_currentList.Group))
            {
                bool found = false;
                Garverio.LaserSol.Metadata.Table oldTable = item.Tag as Garverio.LaserSol.Metadata.Table;

                foreach (Garverio.LaserSol.Metadata.Table table in tables)
                {
                    if (oldTable.Id == table.Id)
                    {
                        found = true;

                        break;
                    }
                }

                if (!found)
                    item.Group.Remove(item);
            }

            return masterTable;
        }

        /// <summary>
        /// Imposta la lista correntemente visibile a quella relativa alla zona di sala dovuta o la crea se mancante
        /// </summary>
        void LoadTables()
        {
            if (_currentList != null)
            {
                // Returns early when the current list already belongs to the active zone, leaving
                // the zone button text as it was.
                if ((_currentList.Tag as Garverio.LaserSol.Metadata.MapZone).Id.Equals(this.AppCore.Zone.Id))
                    return;
            }

            List list;

            if (_lists.ContainsKey(this.AppCore.Zone.Id))
            {
                list = _lists[this.AppCore.Zone.Id];
            }
            else
            {
                // The first zone loaded uses the designer's lstTables; each later zone gets a
                // clone, subscribed to the same gesture handlers that OnLoad attaches to
                // lstTables.
                if (_lists.Count == 0)
                {
                    list = lstTables;
                }
                else
                {
                    list = lstTables.Clone();
                    list.CellGesture += lstTables_CellGesture;
                    list.CellRegionGesture += lstTables_CellRegionGesture;
                }

                // A new list starts with the value GetItemsPerRow returns for lstTables, with 3
                // given as the fallback argument.
                list.Group.ItemsPerRow = AppStatic.GetItemsPerRow(this.Device, this, lstTables, 3);

                // Initial rows come from the record set whose key is formatted from the zone Id;
                // UpdateTables then reconciles them against AppData's table list.
                list.Group.Append(this.AppData.RecordSets[string.Format(AppDefinitions.RDF_TABLES_ZONE, this.AppCore.Zone.Id)]);
                // The zone is kept in the list's Tag so the next LoadTables call can tell which
                // zone the current list shows.
                list.Tag = this.AppCore.Zone;
                _lists.Add(this.AppCore.Zone.Id, list);
            }

            // Visibility is swapped only when a previous list exists; the first list keeps its
            // designer visibility.
            if (_currentList != null)
            {
                _currentList.Visible = false;
                list.Visible = true;
            }

            btnZone.Text = this.AppCore.Zone.Description;
            _currentList = list;
        }

        /// <summary>
        /// Must be set before the form is shown, since the Shown handler and btnOK_Click branch on
        /// it.
        /// </summary>
        public TableSelectType TableSelectType
        {
            get { return _tableSelectType; }
            set { _tableSelectType = value; }
        }

        #region OK button logic

        void btnOK_Click(object sender, EventArgs e)
        {
            // Handlers come off first so OK and Cancel cannot fire again while a dialog or action
            // is pending; every early return below subscribes them again.
            this.UnregisterEventHandlers();

            Garverio.LaserSol.Metadata.Table destinationTable = null;

            destinationTable = _currentList.GetSelectedTable();

            if (destinationTable == null)
            {
                this.AppCore.ShowMessageBox(
                        "Nessun tavolo selezionato.",
                        CustomMessageBoxType.Warning,
                        CustomMessageBoxButtons.Ok);
                this.RegisterEventHandlers();
                return;
            }

            // Compares only Ids; in LinkTable mode a second check runs after the target is
            // resolved to its master.
            if (destinationTable.Id == _table.Id)
            {
                this.AppCore.ShowMessageBox(
                    "Il tavolo di destinazione non può essere lo stesso tavolo",
                    CustomMessageBoxType.Warning,
                    CustomMessageBoxButtons.Ok);
                this.RegisterEventHandlers();
                return;
            }

            bool isDestinationTableEmpty = this.AppData.IsTableEmpty(destinationTable.Id);

            // Both OpenTable calls must succeed before any move; if either fails the action is
            // abandoned and the buttons are enabled again.
            if (this.TableSelectType == TableSelectType.MoveOrder && isDestinationTableEmpty)
            {
                // Il comportamento di spostare il piatto verso un tavolo non occupato apre
                // il tavolo di destinazione e riapre quello di origine per permettere alle regole di comportarsi
                // come se un'operatore avesse operato sulle due tavole distintamente.

                if (!this.AppData.OpenTable(destinationTable.Id))
                {
                    this.AppCore.ShowMessageBox(
                        string.Format("Impossibile accedere al tavolo di destinazione ({0}).", destinationTable.Description),
                        CustomMessageBoxType.Error,
                        CustomMessageBoxButtons.Ok);
                    this.RegisterEventHandlers();
                    return;
                }

                if (!this.AppData.OpenTable(_table.Id))
                {
                    this.AppCore.ShowMessageBox(
                        string.Format("Impossibile riaprire il tavolo di origine ({0}).", _table.Description),
                        CustomMessageBoxType.Error,
                        CustomMessageBoxButtons.Ok);
                    this.RegisterEventHandlers();
                    return;
                }
            }

            List<string> billReferences = new List<string>();

            // Bill references are collected from the destination table's orders; with no orders
            // the list stays empty.
            Garverio.LaserSol.Metadata.OrdersList orders = AppData.GetOrders(destinationTable.Id);

            if (orders != null)
            {
                billReferences = AppStatic.GetBillReferences(orders);
            }

            // When the parameter is on and the destination already has bill references, the action
            // is deferred: a read-only popup is shown and the work resumes in
            // ShowAfterSelectBillRef with the chosen reference.
            if (AppData.HaParameters.GetAsBool("R_AbilitaSottoConti") && billReferences != null && billReferences.Count > 0)
            {
                AppCore.ShowBillReferencePopup(this, billReferences, EditMode.Readonly);
                RegisterEventHandlers();
                return;
            }

            // Without bill references the action runs with moveToBillRef false and an empty
            // reference.
            this.PerformTableAction(TableSelectType, destinationTable, _order, false, "");
            return;
        }

        /// <summary>
        /// Dispatches on the mode; the bill reference arguments reach MoveTable and MoveOrder,
        /// while LinkTable ignores them.
        /// </summary>
        private void PerformTableAction(TableSelectType selectType, Garverio.LaserSol.Metadata.Table destinationTable, Garverio.LaserSol.Metadata.Order order, bool moveToBillRef, string billRef)
        {
            switch (selectType)
            {
                case TableSelectType.MoveTableContent:
                    this.MoveTable(destinationTable, moveToBillRef, billRef);
                    return;

                case TableSelectType.LinkTable:
                    this.LinkTable(destinationTable);
                    return;

                case TableSelectType.MoveOrder:
                    this.MoveOrder(destinationTable, order, moveToBillRef, billRef);
                    return;

                default:
                    throw new Exception(string.Format("Unknown table select type {0}", selectType));
            }
        }

        /// <summary>
        /// Resumes a deferred OK action after the bill reference popup, reading the destination
        /// again from the current list's selection and passing moveToBillRef true.
        /// </summary>
        internal void ShowAfterSelectBillRef(string billRef)
        {
            Garverio.LaserSol.Metadata.Table destinationTable = null;

            destinationTable = _currentList.GetSelectedTable();
            this.PerformTableAction(TableSelectType, destinationTable, _order, true, billRef);
        }

        /// <summary>
        /// On success the buttons stay unsubscribed, and the message box callback leaves the form
        /// with the source and destination tables as state.
        /// </summary>
        private void MoveTable(Garverio.LaserSol.Metadata.Table destinationTable, bool moveToBillRef, string billRef)
        {
            try
            {
                this.AppData.HAObj.MoveTable(_table.Id, destinationTable.Id, moveToBillRef, billRef);

                // State order is source first, destination second; MessageBoxAfterTableMove passes
                // this list on unchanged.
                List<Garverio.LaserSol.Metadata.Table> state = new List<Garverio.LaserSol.Metadata.Table>();

                state.Add(_table);
                state.Add(destinationTable);

                string message = string.Format("Spostato il conto del tavolo {0} al tavolo {1}", _table.Description, destinationTable.Description);
                AppStatic.LogManager.Add(message);

                this.AppCore.ShowMessageBox(
                    message,
                    CustomMessageBoxType.Ok,
                    CustomMessageBoxButtons.Ok,
                    state,
                    true,
                    MessageBoxAfterTableMove);
                return;
            }
            catch (Exception err)
            {
                this.RegisterEventHandlers();
                string message = string.Format("Errore durante spostamento del tavolo {0}({1}) al tavolo {2}({3}): {4}",
                    _table.Description,
                    _table.Id,
                    destinationTable.Description,
                    destinationTable.Id,
                    err.Message);

                AppStatic.LogManager.Add(message);

                this.AppCore.ShowMessageBox(
                    message,
                    CustomMessageBoxType.Error,
                    CustomMessageBoxButtons.Ok
                    );
                return;
            }
        }

        /// <summary>
        /// The parameter arrives as the selected table and may be replaced by its master before
        /// linking.
        /// </summary>
        private void LinkTable(Garverio.LaserSol.Metadata.Table masterTable)
        {
            try
            {
                // A non-zero MasterTableId means the chosen table is already linked, so the link
                // targets its master instead. Example: source table 5 choosing table 7 whose
                // master is 5 resolves to 5 and is rejected by the next check.
                if (masterTable.MasterTableId != 0)
                    masterTable = this.AppCore.GetTableById(masterTable.MasterTableId);
                if (masterTable.Id == _table.Id)
                    throw new Exception("Il tavolo di destinazione non può essere lo stesso tavolo");

                // State holds the source then the resolved master and is handed back in
                // MessageBoxAfterTableLink.
                List<Garverio.LaserSol.Metadata.Table> state = new List<Garverio.LaserSol.Metadata.Table>();

                state.Add(_table);
                state.Add(masterTable);

                // The master Id goes first and the source table's Id second.
                this.AppData.HAObj.LinkTables(masterTable.Id, _table.Id);

                string message = string.Format("Unito tavolo {0} al tavolo {1}", _table.Description, masterTable.Description);
                AppStatic.LogManager.Add(message);

                this.AppCore.ShowMessageBox(
                    message,
                    CustomMessageBoxType.Ok,
                    CustomMessageBoxButtons.Ok,
                    state,
                    MessageBoxAfterTableLink);
                return;
            }
            catch (Exception err)
            {
                this.RegisterEventHandlers();
                string message = string.Format("Errore durante l'unione del tavolo {0}({1}) al tavolo {2}({3}): {4}",
                    _table.Description,
                    _table.Id,
                    masterTable.Description,
                    masterTable.Id,
                    err.Message);

                AppStatic.LogManager.Add(message);

                this.AppCore.ShowMessageBox(
                    message,
                    CustomMessageBoxType.Error,
                    CustomMessageBoxButtons.Ok
                    );
                return;
            }
        }

        /// <summary>
        /// The order is identified by its IdMovTav and Sequence; no state list is passed, since the
        /// follow-up only returns to the orders form.
        /// </summary>
        private void MoveOrder(Garverio.LaserSol.Metadata.Table destinationTable, Garverio.LaserSol.Metadata.Order orderToMove, bool moveToBillRef, string billRef)
        {
            try
            {
                this.AppData.HAObj.MoveOrder(
                    orderToMove.IdMovTav,
                    destinationTable.Id,
                    orderToMove.Sequence,
                    moveToBillRef, billRef);

                string message = string.Format(
                    "Spostato il piatto dal tavolo {0} al tavolo {1} ",
                    _table.Description,
                    destinationTable.Description);
                AppStatic.LogManager.Add(message);

                this.AppCore.ShowMessageBox(
                    message,
                    CustomMessageBoxType.Ok,
                    CustomMessageBoxButtons.Ok,
                    MessageBoxAfterTableMoveOrder);
                return;
            }
            catch (Exception err)
            {
                this.RegisterEventHandlers();

                string message = string.Format("Errore durante spostamento del piatto dal tavolo {0}({1}) al tavolo {2}({3}): {4}",
                    _table.Description,
                    _table.Id,
                    destinationTable.Description,
                    destinationTable.Id,
                    err.Message);

                AppStatic.LogManager.Add(message);

                this.AppCore.ShowMessageBox(
                    message,
                    CustomMessageBoxType.Error,
                    CustomMessageBoxButtons.Ok);
                return;
            }
        }

        void MessageBoxAfterTableLink(object sender, CustomMessageBoxDialogResult dialogResult, object state, EventArgs e)
        {
            // The state is the two-table list built in LinkTable, so the cast relies on that
            // callback pairing.
            List<Garverio.LaserSol.Metadata.Table> tables = (List<Garverio.LaserSol.Metadata.Table>)state;
            this.AppCore.ShowTablesMapFormAfterTablesLink(this, tables);
        }

        void MessageBoxAfterTableMove(object sender, CustomMessageBoxDialogResult dialogResult, object state, EventArgs e)
        {
            // Receives the source and destination list built in MoveTable.
            List<Garverio.LaserSol.Metadata.Table> tables = (List<Garverio.LaserSol.Metadata.Table>)state;
            this.AppCore.ShowTablesMapFormAfterMoveTable(this, tables);
        }

        void MessageBoxAfterTableMoveOrder(object sender, CustomMessageBoxDialogResult dialogResult, object state, EventArgs e)
        {
            AppCore.ShowOrdersFormAfterMoveOrder(this);
        }
        #endregion

        /// <summary>
        /// Refreshes the grid for whatever zone AppCore.Zone now holds, then shows the form through
        /// the base Show.
        /// </summary>
        internal void ShowZone()
        {
            UpdateTables();
            base.Show();
        }

        /// <summary>
        /// Returns the name used as this form's resource key.
        /// </summary>
        protected override string GetResourceFormName()
        {
            return "MFE_TableSelectForm";
        }
    }
}
