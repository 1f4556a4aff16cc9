/*
 * Edits the variations attached to an order: it lists the preset variations for the dish's
 * category, lets the user mark each with a "+" or "-" modifier, and returns the marked ones as new
 * orders to the form that opened it. Show(previousForm, order) fills the list from
 * AppData.RecordSets, overlays the order's existing linked orders and then shows the form. Cell
 * gestures cycle or clear a row's modifier, and SingleSelect switches the row's template between
 * default and marked. A long press can open the description editor, and the edited text comes back
 * through ShowAfterChangeDescription into _lastSelectedItem. Confirm and Cancel both pick the
 * return path from the type of _previousForm.
 */
using Garverio.LaserSol.Metadata;
using Garverio.Utils;
using ORDERMAN.OmanDRV.Hermes;
using ORDERMAN.OmanDRV.Hermes.Forms;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Garverio.LaserSol
{
    internal class MFE_PlateVariationsForm : MFE_BaseForm
    {
        #region Private members

        /// <summary>
        /// Row last passed to SingleSelect; ShowAfterChangeDescription writes the edited
        /// description into it, and OnLoad resets it to null.
        /// </summary>
        private ListItem _lastSelectedItem;

        /// <summary>
        /// Form passed to Show; Confirm and Cancel return to it only when it is an MFE_OrdersForm
        /// or MFE_PlateMenuForm and throw for anything else, including null.
        /// </summary>
        private Form _previousForm;

        /// <summary>
        /// Upper and lower items-per-row values passed to SwitchItemsPerRow by btnColumns_Click.
        /// </summary>
        private int _maxColumns = 2;

        private int _minColumns = 1;

        #endregion Private members

        #region Widgets

        /// <summary>
        /// Variation rows: Cells[0] holds the modifier text (" + ", " - " or empty), Cells[1] the
        /// description's string id, and Tag an Order whose Plate identifies the variation.
        /// </summary>
        private List lstVariations;

        private Button btnCancel;

        private Button btnTitle;

        private Button btnConfirm;

        private Button btnColumns;

        #endregion Widgets

        #region Constructor

        public MFE_PlateVariationsForm(IHermesDevice device)
            : base(device)
        {
        }

        #endregion Constructor

        #region Event Handlers

        protected override void OnLoad()
        {
            base.OnLoad();
            
            // CellGesture and btnColumns are hooked once here and are not touched by
            // UnregisterEventHandlers, so they stay active while Confirm and Cancel are unhooked.
            Shown += MFE_PlateVariationsForm_Shown;
            this._lastSelectedItem = null;
            this.lstVariations.CellGesture += lstVariations_CellGesture;
            btnColumns.Click += btnColumns_Click;
        }

        #endregion Event Handlers

        #region Form handler

        internal void Show(Form previousForm, Order order)
        {
            _previousForm = previousForm;
            // The list is cleared on every call, so rows from a previous order never carry over.
            this.lstVariations.Group.ItemsPerRow = AppStatic.GetItemsPerRow(this.Device, this, this.lstVariations, 1);
            this.lstVariations.Group.Clear();

            // variazioni preimpostate
            // legge le variazioni dai recordset in base alla categoria del piatto
            string rsKey = string.Format(AppDefinitions.RDF_VARIATIONS_PREFIX, AppData.GetCatNodeId(order.Plate));
            // The record-set key is RDF_VARIATIONS_PREFIX formatted with the dish's category node
            // id; with no matching record set the list stays empty and the loop below marks
            // nothing.
            if (AppData.RecordSets.ContainsKey(rsKey))
                this.lstVariations.Group.Append(AppData.RecordSets[rsKey]);

            // For each linked order, only the first row with the same PlateId is updated; linked
            // orders with no matching row are not shown.
            foreach (Order varOrder in order.LinkedOrders)
            {
                foreach (ListItem li in this.lstVariations.Group)
                {
                    // Every row's Tag is cast to Order, so each record-set row must carry one.
                    if (((Order)li.Tag).Plate.PlateId == varOrder.Plate.PlateId)
                    {
                        // The modifier is padded with spaces, e.g. "+" becomes " + ", the same
                        // form SwitchModifier returns; btnConfirm_Click trims it again.
                        li.Cells[0].Value = $" {varOrder.Modifier} ";
                        // The description cell is rewritten only when its string id differs from
                        // the linked order's description.
                        if (!li.Cells[1].Value.Equals(StringManager.Instance.GetStringID(varOrder.Description)))
                        {
                            li.Cells[1].Value = StringManager.Instance.GetStringID(varOrder.Description);
                        }
                        SingleSelect(li, varOrder.Modifier);
                        break;
                    }
                }
            }

            Show();
        }
        private void MFE_PlateVariationsForm_Shown(object sender, EventArgs e)
        {
            this.SetTheme(this.AppCore.Theme);
            // Confirm and Cancel are registered again each time the form is shown, after they were
            // removed by leaving or by ChangeDescription.
            RegisterEventHandlers();
        }

        private void RegisterEventHandlers()
        {
            if (!base.RegisterEventHandlers())
            {
                return;
            }

            this.btnConfirm.Click += btnConfirm_Click;
            this.btnCancel.Click += btnCancel_Click;
        }

        private void UnregisterEventHandlers()
        {
            if (!base.UnregisterEventHandlers())
            {
                return;
            }

            this.btnConfirm.Click -= btnConfirm_Click;
            this.btnCancel.Click -= btnCancel_Click;
        }

        private void btnCancel_Click(object sender, EventArgs e)
        {
            // Handlers come off before navigation; if the throw below is reached, they stay
            // removed.
            UnregisterEventHandlers();

            if (_previousForm is MFE_OrdersForm) // torna indietro alla form degli ordini
            {
                this.AppCore.ShowOrdersFormBack(this);
            }
            else if (_previousForm is MFE_PlateMenuForm) // torna indietro alla form del menu elettronico
            {
                this.AppCore.ShowPlateMenuFormBack(this);
            }
            else
            {
                string previousFormName = string.Empty;
                if (_previousForm != null)
                {
                    previousFormName = _previousForm.Name;
                }
                // The message includes the previous form's name, or nothing when _previousForm is
                // null.
                throw new Exception($"{this.Name}: unknown previousForm {previousFormName}");
            }
        }

        private void btnConfirm_Click(object sender, EventArgs e)
        {
            UnregisterEventHandlers();

            OrdersList variations = new OrdersList();
            foreach (ListItem li in this.lstVariations.Group)
            {
                // Trim removes the display padding, so " - " compares as "-"; rows with an empty
                // modifier are skipped.
                string modifier = li.Cells[0].Value.ToString().Trim();
                if (modifier.Contains("+") || modifier.Contains("-"))
                {
                    Order tagOrder = li.Tag as Order;
                    // Quantity is -1 only when the trimmed modifier is exactly "-" and 1
                    // otherwise, so "+" gives 1 and "-" gives -1; the new Order reuses the row's
                    // Plate, Description and IdMovTav with the default price.
                    Order order = new Order(tagOrder.Plate, tagOrder.Description, modifier == "-" ? -1 : 1, modifier, tagOrder.IdMovTav, 0, 0, 0, null, 0, 0, AppDefinitions.DEF_PRICE, string.Empty, false);
                    // DescriptionDB is copied from the row's Order, where
                    // ShowAfterChangeDescription stores the text it had before an edit.
                    order.DescriptionDB = tagOrder.DescriptionDB;
                    variations.Add(order);
                }
            }

            // Same dispatch as Cancel, now passing the built list, which may be empty if no row is
            // marked.
            if (_previousForm is MFE_OrdersForm) // torna indietro alla form degli ordini
            {
                this.AppCore.ShowOrdersFormAfterSelectVariations(this, variations);
            }
            else if (_previousForm is MFE_PlateMenuForm) // torna indietro alla form del menu elettronico
            {
                this.AppCore.ShowPlateMenuFormAfterSelectVariations(this, variations);
            }
            else
            {
                string previousFormName = string.Empty;
                if (_previousForm != null)
                {
                    previousFormName = _previousForm.Name;
                }
                throw new Exception($"{this.Name}: unknown previousForm {previousFormName}");
            }
        }

        private void lstVariations_CellGesture(object sender, ListCellGestureEventArgs e)
        {
            string modifier;
            // A double tap always clears the modifier, and SingleSelect then removes the marking.
            if (e.Gesture.Type == GestureType.DoubleTap)
                e.Item.Cells[0].Value = modifier = string.Empty;
            else if (e.Gesture.Type == GestureType.LongPress)
            {
                // A long press sets " + " when the cell holds neither sign and keeps an existing
                // sign, then always offers the description change.
                modifier = e.Item.Cells[0].ToString();
                if (!modifier.Contains("+") && !modifier.Contains("-"))
                    e.Item.Cells[0].Value = modifier = SwitchModifier(modifier);

                ChangeDescription(e.Item.Tag as Order);
            }
            else
            {
                // Any other gesture cycles the modifier: empty to " + ", " + " to " - ", " - " to
                // empty.
                modifier = e.Item.Cells[0].ToString();
                e.Item.Cells[0].Value = modifier = SwitchModifier(modifier);
            }

            // This runs after ChangeDescription returns, so _lastSelectedItem points at the
            // pressed row by the time the edited description comes back.
            SingleSelect(e.Item, modifier);
        }
        #endregion Form handler

        #region Private methods

        private void ChangeDescription(Order variation)
        {
            // Without the EditDescription right, only a warning is shown; the modifier already set
            // by the long press stays.
            if (AppCore.LoggedWaiter.CheckRight(OperatorRights.EditDescription))
            {
                // Handlers are removed while the description form is open; Shown registers them
                // again when this form reappears.
                UnregisterEventHandlers();
                AppCore.ShowDescriptionChange(this, variation.Description);
            }
            else
            {
                AppCore.ShowMessageBox("Utente non abilitato alla modifica della descrizione.", CustomMessageBoxType.Warning, CustomMessageBoxButtons.Ok);
            }
        }

        /// <summary>
        /// Switch between modifiers
        /// </summary>
        /// <param name="modifier"></param>
        /// <returns></returns>
        private string SwitchModifier(string modifier)
        {
            // "-" is checked before "+", so " - " returns empty, " + " returns " - ", and any
            // other text returns " + ".
            if (modifier.Contains("-"))
            {
                return string.Empty;
            }
            if (modifier.Contains("+"))
            {
                return " - ";
            }
            return " + ";
        }

        /// <summary>
        /// Changes only the given row: a non-empty modifier switches a default template to its
        /// marked pair, an empty one switches back, and other template names are left alone.
        /// </summary>
        private void SingleSelect(ListItem item, string modifier)
        {
            this._lastSelectedItem = item;

            if (modifier != string.Empty)
            {
                if (item.TemplateName == AppDefinitions.TPL_DEFAULT)
                {
                    // marca il prodotto
                    item.TemplateName = AppDefinitions.TPL_MARKED;
                }
                else if (item.TemplateName == AppDefinitions.TPL_DEFAULT_OLD)
                {
                    item.TemplateName = AppDefinitions.TPL_MARKED_OLD;
                }
            }
            else
            {
                if (item.TemplateName == AppDefinitions.TPL_MARKED)
                {
                    // togli la marcatura del prodotto
                    item.TemplateName = AppDefinitions.TPL_DEFAULT;
                }
                else if (item.TemplateName == AppDefinitions.TPL_MARKED_OLD)
                {
                    item.TemplateName = AppDefinitions.TPL_DEFAULT_OLD;
                }
            }
        }

        private void btnColumns_Click(object sender, EventArgs e)
        {
            this.lstVariations.Group.SwitchItemsPerRow(this._minColumns, this._maxColumns);
            AppStatic.SetItemsPerRow(this.Device, this, this.lstVariations);
        }

        internal void ShowAfterChangeDescription(string description)
        {
            // With no remembered row the edit is only logged, but the form is still shown.
            if (_lastSelectedItem != null)
            {
                var val = StringManager.Instance.GetStringID(description);
                // Stores the string id of the new text, as Show does for linked orders.
                _lastSelectedItem.Cells[1].SetValue(val);
                Order order = this._lastSelectedItem.Tag as Order;
                // The current description moves to DescriptionDB before being replaced; after two
                // edits DescriptionDB holds the first edited text.
                order.DescriptionDB = order.Description;
                order.Description = description;
            }
            else
            {
                AppStatic.LogManager.Add("variations form: item not found");
            }
            this.Show();
        }

        /// <summary>
        /// Shows the form again without changing the list or any order.
        /// </summary>
        internal void ShowBack()
        {
            Show();
        }
        #endregion Private methods

        #region Override base
        /// <summary>
        /// The resource name is the class name itself.
        /// </summary>
        protected override string GetResourceFormName()
        {
            return nameof(MFE_PlateVariationsForm);
        }
        #endregion Override base
    }
}
