/*
 * Lets the waiter compose a set menu: rows in lstPlateMenuComponents, each tied to a menu pool by
 * IdPoolMenu, are filled by picking a plate from lstSelectionPool, optionally with variations as
 * child rows. Show(Plate) loads the rows from the menu plate's record set, stores _menuPlate and
 * preselects pools that offer a single plate. Tapping a row loads that pool's plates, and tapping
 * a plate assigns it to the selected row. The variations form comes back through
 * ShowAfterSelectVariations, which rebuilds the row's children, and confirm turns every filled row
 * into an Order with its variations linked and hands the list to the orders form.
 */
using Garverio.LaserSol.DataManager;
using Garverio.LaserSol.Metadata;
using ORDERMAN.OmanDRV;
using ORDERMAN.OmanDRV.Hermes;
using ORDERMAN.OmanDRV.Hermes.Data;
using ORDERMAN.OmanDRV.Hermes.Forms;
using System;
using System.Collections.Generic;
using System.Drawing;

namespace Garverio.LaserSol
{
    internal class MFE_PlateMenuForm : MFE_BaseForm
    {
        private ORDERMAN.OmanDRV.Hermes.Forms.Button btnConfirm;
        private ORDERMAN.OmanDRV.Hermes.Forms.Button btnCancel;
        private ORDERMAN.OmanDRV.Hermes.Forms.Button btnTitle;
        private ORDERMAN.OmanDRV.Hermes.Forms.List lstPlateMenuComponents;
        private ORDERMAN.OmanDRV.Hermes.Forms.List lstSelectionPool;

        /// <summary>
        /// The menu plate being composed; its PlateId keys both record sets, and confirm passes it
        /// on to the orders form.
        /// </summary>
        private Plate _menuPlate;

        private ORDERMAN.OmanDRV.Hermes.Forms.Button btnPool;

        private ORDERMAN.OmanDRV.Hermes.Forms.Button btnColumns;
        /// <summary>
        /// Bounds for the pool list's items-per-row toggle in btnColumns_Click.
        /// </summary>
        private int _maxColumns = 2;
        private int _minColumns = 1;

        private ORDERMAN.OmanDRV.Hermes.Forms.Button btnVariations;

        public MFE_PlateMenuForm(IHermesDevice device) : base(device) { }

        protected override void OnLoad()
        {
            base.OnLoad();

            this.Shown += MFE_PlateMenuForm_Shown;

            this.btnColumns.Click += btnColumns_Click;
            this.lstPlateMenuComponents.CellGesture += this.listBox_CellGesture;
            // A region gesture on the pool list lets a tap in region 1 also open variations, while
            // other regions only pick the plate.
            this.lstSelectionPool.CellRegionGesture += this.listBoxPlateChoice_CellRegionGesture;
        }

        /// <summary>
        /// For each pool offering exactly one plate, that plate is chosen up front on every row
        /// with the same IdPoolMenu and its short description shown in cell 1; pools with several
        /// plates, or none, are left for the waiter.
        /// </summary>
        void PreselectComponents()
        {
            PlateMenu _platemenu = AppData.PlateMenuList.GetPlateMenu(_menuPlate);
            if (_platemenu != null)
            {
                PoolMenuList _pools = _platemenu.Pools;

                if (_pools != null)
                {
                    for (int i = 0; i < _pools.Count; i++)
                    {
                        PlatesList _plates = _pools[i].Plates;

                        if (_plates != null)
                        {
                            if (_plates.Count == 1)
                            {
                                Plate _plate = _plates[0];
                                for (int j = 0; j < lstPlateMenuComponents.Group.Count; j++)
                                {
                                    ListItem _listItem = lstPlateMenuComponents.Group[j];
                                    PlateMenuPoolSelectionItem _item = _listItem.Tag as PlateMenuPoolSelectionItem;

                                    if (_pools[i].Id == _item.IdPoolMenu)
                                    {
                                        _listItem.Cells[1].Value = StringManager.Instance.GetStringID(_plate.ShortDescription);
                                        _item.SelectedPlate = _plate;
                                    }
                                }
                            }
                        }
                    }
                }
            }

        }


        private void btnColumns_Click(object sender, EventArgs e)
        {
            // Toggles between one and two plates per row and passes the new layout to
            // AppStatic.SetItemsPerRow; MFE_PlateMenuForm_Shown reads it back through
            // AppStatic.GetItemsPerRow.
            lstSelectionPool.Group.SwitchItemsPerRow(_minColumns, _maxColumns);
            AppStatic.SetItemsPerRow(Device, this, this.lstSelectionPool);
        }

        void MFE_PlateMenuForm_Shown(object sender, EventArgs e)
        {
            lstSelectionPool.Group.ItemsPerRow = AppStatic.GetItemsPerRow(Device, this, this.lstSelectionPool, 1);

            this.SetTheme(AppCore.Theme);

            RegisterEventHandlers()
                ;
        }

        private void RegisterEventHandlers()
        {
            // Confirm, cancel and variations handlers are attached on each Shown and detached by
            // confirm and cancel before they navigate away; the base result gates both steps.
            if (!base.RegisterEventHandlers()) { return; }

            this.btnCancel.Click += btnCancel_Click;
            this.btnConfirm.Click += btnConfirm_Click;

            this.btnVariations.Click += btnVariations_Click;

        }

        private void btnVariations_Click(object sender, System.EventArgs e)
        {
            ListItem _listItem = lstPlateMenuComponents.GetSelectedItem();
            if (_listItem != null)
            {
                Plate _plate = (_listItem.Tag as PlateMenuPoolSelectionItem).SelectedPlate;

                if (_plate != null)
                {
                    // Variation plates get no variations of their own. The temporary order carries
                    // the row's current child orders as linked orders, so the variations form
                    // receives them, and its result returns through ShowAfterSelectVariations.
                    if (_plate.IsVariation == false)
                    {

                        Order _temporaryOrder = AppStatic.CreateOrderFromPlate(_plate, 1, "", 0, "");

                        for (int i = 0; i < _listItem.ChildGroup.Count; i++)
                        {
                            Order _order = _listItem.ChildGroup[i].Tag as Order;
                            if (_order != null)
                            {
                                _temporaryOrder.AddLinkedOrder(_order);
                            }
                            
                        }

                        AppCore.ShowVariationsForm(this, _temporaryOrder);

                    }
                }
            }
        }

        private void UnregisterEventHandlers()
        {
            if (!base.UnregisterEventHandlers()) { return; }

            this.btnCancel.Click -= btnCancel_Click;
            this.btnConfirm.Click -= btnConfirm_Click;

            this.btnVariations.Click -= btnVariations_Click;
        }

        /// <summary>
        /// Builds one Order per row whose plate is chosen and whose plate-code cell is set, passing
        /// the row's IdPoolMenu and AppDefinitions.DEF_PRICE and linking the row's child orders;
        /// rows cleared by a double tap are skipped, and an empty list is still passed on by
        /// confirm.
        /// </summary>
        private OrdersList GetMenuComponents()
        {
            OrdersList _pmcomponents = new OrdersList();

            for (int i = 0; i < this.lstPlateMenuComponents.Group.Count; i++)
            {
                ListItem _item = this.lstPlateMenuComponents.Group[i];
                PlateMenuPoolSelectionItem _plateselected = _item.Tag as PlateMenuPoolSelectionItem;

                Plate _containerPlate = _plateselected.SelectedPlate;


                if (_containerPlate != null)
                {
                    if (_item.Cells[(int)MENUITEMSCOLUMNS.PLATECODE].Value != null)
                    {
                        string s = _containerPlate.Description;
                        Order _order = new Order(_containerPlate, s, 1, string.Empty, 0, _containerPlate.DefaultSeq, 0, _plateselected.IdPoolMenu, string.Empty, 0, 0, AppDefinitions.DEF_PRICE, string.Empty, false);

                        for (int j = 0; j < _item.ChildGroup.Count; j++)
                        {
                            // Child rows come from ShowAfterSelectVariations, whose Tags are the
                            // selected variation orders.
                            Order _suborder = _item.ChildGroup[j].Tag as Order;
                            _order.AddLinkedOrder(_suborder);
                        }

                        _pmcomponents.Add(_order);
                    }
                }
            }

            return _pmcomponents;
        }



        private void btnConfirm_Click(object sender, EventArgs e)
        {
            UnregisterEventHandlers();

            OrdersList _pmcomponents = GetMenuComponents();

            AppCore.ShowOrdersFormAddPlateMenu(this, _menuPlate, _pmcomponents);
        }

        private void btnCancel_Click(object sender, EventArgs e)
        {
            UnregisterEventHandlers();

            AppCore.ShowOrdersFormBack(this);
        }

        private void listBoxPlateChoice_CellRegionGesture(object sender, ListCellRegionGestureEventArgs e)
        {

            // Needs a selected component row, into which the tapped plate is written.
            Plate _plate = e.Item.Tag as Plate;
            ListItem _listItem = this.lstPlateMenuComponents.GetSelectedItem();
            // Another plate for the course drops the variations chosen for the previous one.
            if ((_listItem.Tag as PlateMenuPoolSelectionItem).SelectedPlate?.PlateId != _plate.PlateId)
                _listItem.ChildGroup.Clear();
            _listItem.Cells[(int)MENUITEMSCOLUMNS.PLATECODE].Value = StringManager.Instance.GetStringID(_plate.ShortDescription);
            (_listItem.Tag as PlateMenuPoolSelectionItem).SelectedPlate = _plate;


            // Region 1 of a plate cell also opens the variations form for a temporary order of
            // that plate; any other region only selects the plate.
            if (e.Region == 1)
            {
                Order _order = AppStatic.CreateOrderFromPlate(_plate, 1, "", 0, "");
                AppCore.ShowVariationsForm(this, _order);
            }
        }

        private void listBox_CellGesture(object sender, ListCellGestureEventArgs e)
        {
            // Only the tapped row stays marked, so a single component row is marked at a time.
            this.lstPlateMenuComponents.UnMarkAll();
            e.Item.Mark();

            PlateMenuPoolSelectionItem _MenuItem = e.Item.Tag as PlateMenuPoolSelectionItem;

            if (_MenuItem != null)
            {
                // The pool list is refilled from the record set keyed by menu plate and pool id
                // unless the row holds a variation plate; this runs before the double-tap check,
                // so a double tap also reloads the pool's plates.
                if (_MenuItem.SelectedPlate == null || _MenuItem.SelectedPlate.IsVariation == false)
                {

                    string poolRecordSetRef = string.Format(AppDefinitions.RDF_POOLMENUPLATES_RS, _menuPlate.PlateId, _MenuItem.IdPoolMenu);
                    this.lstSelectionPool.Group.Clear();
                    this.lstSelectionPool.Group.Append(this.AppData.RecordSets[poolRecordSetRef]);
                }


                // A double tap undoes the row's choice: its variations, its selected plate and its
                // plate-code cell, so GetMenuComponents skips it.
                if (e.Gesture.Type == GestureType.DoubleTap)
                {               
                    e.Item.ChildGroup.Clear();
                    _MenuItem.SelectedPlate = null;
                    e.Item.Cells[(int) MENUITEMSCOLUMNS.PLATECODE].Value = null;

                }
            }
        }

        internal void Show(Plate menuPlate)
        {
            this.Show();

            this.btnTitle.SetText(StringManager.Instance.GetStringID(menuPlate.ShortDescription));

            // Rows come from the record set keyed by the menu plate's id; if that set is missing
            // the list stays empty and confirm yields no components.
            this.lstPlateMenuComponents.Group.Clear();

            string recordSetRef = string.Format(AppDefinitions.RDF_MENU_PLATES_RS, menuPlate.PlateId);

            if (this.AppData.RecordSets.ContainsKey(recordSetRef))
            {
                lstPlateMenuComponents.Group.Append(this.AppData.RecordSets[recordSetRef]);
            }

            this.lstSelectionPool.Group.Clear();

            // Must precede PreselectComponents, which looks up the menu through _menuPlate.
            _menuPlate = menuPlate;
            PreselectComponents();
        }

        /// <summary>
        /// Only shows the form; rows and selections are left as they were.
        /// </summary>
        internal void Show(Order menuPlateOrder)
        {
            this.Show();
        }

        internal void ShowAfterSelectVariations(OrdersList selectedVariations)
        {
            ListItem _listItem = lstPlateMenuComponents.GetSelectedItem();
            if (_listItem != null)
            { 
                PlateMenuPoolSelectionItem _MenuItem = _listItem.Tag as PlateMenuPoolSelectionItem;

                // Variations attach only to a selected non-variation plate; otherwise the form is
                // just shown again.
                if (_MenuItem.SelectedPlate != null && _MenuItem.SelectedPlate.IsVariation == false)
                {
                    if (_listItem.ChildGroup.Definition == null)
                    {
                        _listItem.ChildGroup.Definition = this.Device.Resources.RecordDefinitions[AppDefinitions.RDF_VARIATIONS];
                    }

                    // The returned list replaces the earlier variations rather than adding to
                    // them; each child row shows modifier and description and keeps the variation
                    // order in Tag for GetMenuComponents.
                    _listItem.ChildGroup.Clear();

                    for (int i = 0; i < selectedVariations.Count; i++)
                    {
                        ListItem _variationListItem = new ListItem(this.Device.Resources.RecordDefinitions[AppDefinitions.RDF_VARIATIONS]);

                        _variationListItem.Cells[0].Value = selectedVariations[i].Modifier;
                        _variationListItem.Cells[1].Value = StringManager.Instance.GetStringID(selectedVariations[i].Description);
                        _variationListItem.Tag = selectedVariations[i];

                        _listItem.ChildGroup.Add(_variationListItem);
                        _listItem.Expand(ExpandCollapseMode.AUTOMATIC);
                    }
                }
            }
            this.Show();
        }

        protected override string GetResourceFormName() { return "MFE_PlateMenuForm"; }

    }
}
