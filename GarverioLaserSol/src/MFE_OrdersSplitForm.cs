/*
 * Lets a waiter split a table's bill by moving item quantities, row by row, between a remaining
 * column and a to-pay column of a list. Show(mode) calls ShowReload, which loads the table's
 * orders for the current bill reference into rows whose two columns hold integers as strings.
 * Taps, holds and the Reset and Pay all buttons shift units between the two columns while keeping
 * each row's sum fixed. GetOrdersFromListBox turns the rows back into an order list holding only
 * what is to be paid, and btnPrint_Click totals that list for the print popup. The print and
 * cancel handlers are attached on each Shown and detached while a handler runs.
 */
using Garverio.LaserSol.DataManager;
using Garverio.LaserSol.Metadata;
using ORDERMAN.OmanDRV;
using ORDERMAN.OmanDRV.Hermes;
using ORDERMAN.OmanDRV.Hermes.Data;
using ORDERMAN.OmanDRV.Hermes.Forms;
using System;
using System.Collections.Generic;
using Button = ORDERMAN.OmanDRV.Hermes.Forms.Button;
using Control = ORDERMAN.OmanDRV.Hermes.Forms.Control;
using Panel = ORDERMAN.OmanDRV.Hermes.Forms.Panel;

namespace Garverio.LaserSol
{
    internal class MFE_OrdersSplitForm : MFE_BaseForm
    {
        private ShowOrderSplitFormMode _mode;

        private ORDERMAN.OmanDRV.Hermes.Forms.Button btnTableBill;
        private ORDERMAN.OmanDRV.Hermes.Forms.Button btnPrint;
        private ORDERMAN.OmanDRV.Hermes.Forms.Button btnCancel;
        private ORDERMAN.OmanDRV.Hermes.Forms.Button btnReset;
        private ORDERMAN.OmanDRV.Hermes.Forms.List lstOrders;
        private ORDERMAN.OmanDRV.Hermes.Forms.Button btnPayAll;

        public MFE_OrdersSplitForm(IHermesDevice device) : base(device) { }

        protected override void OnLoad()
        {
            base.OnLoad();

            // Handlers attached here stay on for the form's life, while print and cancel are
            // attached on each Shown through RegisterEventHandlers so they can be detached while
            // their own work runs.
            this.Shown += MFE_OrdersSplitForm_Shown;

            this.btnReset.Click += btnReset_Click;
            this.btnPayAll.Click += btnPayAll_Click;
            this.lstOrders.CellGesture += lstOrders_CellGesture;
            this.btnTableBill.Click += btnTableBill_Click;
        }

        void MFE_OrdersSplitForm_Shown(object sender, EventArgs e)
        {
            this.SetTheme(AppCore.Theme);

            RegisterEventHandlers();
        }
        /// <summary>
        /// Attaches the print and cancel handlers only when the base registration returns true;
        /// btnPrint_Click detaches them first and calls this again on every exit, so a second tap
        /// during printing reaches no handler.
        /// </summary>
        private void RegisterEventHandlers()
        {
            if (!base.RegisterEventHandlers()) { return; }

            btnPrint.Click += btnPrint_Click;
            this.btnCancel.Click += btnCancel_Click;
        }

        private void UnregisterEventHandlers()
        {
            if (!base.UnregisterEventHandlers()) { return; }

            btnPrint.Click -= this.btnPrint_Click;
            this.btnCancel.Click -= this.btnCancel_Click;
        }

        private void btnTableBill_Click(object sender, EventArgs e)
        {
            // Any row with units in the to-pay column counts as a pending split, so switching bill
            // reference first asks for confirmation, and MessageBoxOrderSplitChanged opens the
            // popup only on Ok.
            if (OrderSplitChanged())
            {
                this.AppCore.ShowMessageBox("Annullare le modifiche e cambiare sottoconto?", CustomMessageBoxType.Warning, CustomMessageBoxButtons.OkCancel, MessageBoxOrderSplitChanged);
                return;
            }

            this.ChangeBillReference();
        }

        /// <summary>
        /// Collects bill references from all of the table's orders, not only the rows shown, and
        /// opens the reference popup read-only; nothing happens when the table has no order list.
        /// </summary>
        private void ChangeBillReference()
        {
            OrdersList _orders = this.AppData.GetOrders(AppCore.Table.Id);

            if (_orders != null)
            {
                List<string> billReferences = AppStatic.GetBillReferences(_orders);
                AppCore.ShowBillReferencePopup(this, billReferences, EditMode.Readonly);
            }
        }

        private void MessageBoxOrderSplitChanged(object sender, CustomMessageBoxDialogResult dialogResult, object state, System.EventArgs e)
        {
            if (dialogResult == CustomMessageBoxDialogResult.Ok)
            {
                ChangeBillReference();
            }
        }

        /// <summary>
        /// Returns true as soon as one row's to-pay cell parses above zero; an empty list gives
        /// false.
        /// </summary>
        private bool OrderSplitChanged()
        {
            foreach (ListItem _listItem in this.lstOrders.Group)
            {
                if (int.Parse(_listItem.Cells[(int)ORDERSSPLIT.COLUMN_TOPAY].Value.ToString()) > 0)
                {
                    return true;
                }

            }

            return false;
        }

        private void btnPrint_Click(object sender, System.EventArgs e)
        {
            UnregisterEventHandlers();

            // Each early return re-registers the handlers detached above, otherwise print and
            // cancel would stay dead until the form is shown again.
            if(!AppCore.LoggedWaiter.CheckRight(OperatorRights.PrintBill))
            {
                AppCore.ShowMessageBox("Utente non abilitato per la stampa.", CustomMessageBoxType.Error, CustomMessageBoxButtons.Ok);
                RegisterEventHandlers();
                return;
            }

            OrdersList _orders = GetOrdersFromListBox();            
            if (_orders.Count == 0)
            {
                this.AppCore.ShowMessageBox("Nessun ordine selezionato.", CustomMessageBoxType.Warning, CustomMessageBoxButtons.Ok);
                RegisterEventHandlers();
                return;
            }
            // The total covers only the to-pay quantities and is shown as "TOT. " followed by the
            // amount in the current culture's currency format.
            decimal totalAmount = this.AppData.GetBillTotal(this.AppCore.Table,  _orders, AppCore.PriceList);
            string totalCaption = string.Format("TOT. {0:C}", totalAmount);

            this.AppCore.ShowPrintFunctionsPopup(this, totalCaption);

            RegisterEventHandlers();
        }

        private void btnCancel_Click(object sender, EventArgs e)
        {
            // Handlers are not re-attached here; the next Shown does that.
            UnregisterEventHandlers();

            this.AppCore.ShowOrdersFormAfterSplitBill(this);
        }
        private void btnReset_Click(object sender, EventArgs e)
        {

            // Moves every row's units back to remaining, the opposite of the Pay all button below.
            foreach (ListItem _listItem in this.lstOrders.Group)
            {
                ResetOrder(_listItem);
            }
        }
        private void btnPayAll_Click(object sender, EventArgs e)
        {
            foreach (ListItem _listItem in this.lstOrders.Group)
            {
                PayWholeOrder(_listItem);
            }
        }

        private void lstOrders_CellGesture(object sender, ORDERMAN.OmanDRV.Hermes.Forms.ListCellGestureEventArgs e)
        {
            // Column is tested before gesture type, so any gesture on the remaining cell moves one
            // unit back to remaining and any on the to-pay cell moves one unit to pay; only
            // gestures on other cells reach the double-tap reset and short-hold pay-all branches,
            // and other gestures there are ignored.
            if (e.CellIndex == (int)ORDERSSPLIT.COLUMN_REMAINING)
            {
                DecreaseOrderToPay(e.Item);
                return;
            }

            if (e.CellIndex == (int)ORDERSSPLIT.COLUMN_TOPAY)
            {
                IncreaseOrderToPay(e.Item);
                return;
            }

            if (e.Gesture.Type == GestureType.DoubleTap)
            {
                ResetOrder(e.Item);
                return;
            }

            if (e.Gesture.Type == GestureType.ShortHold)
            {
                PayWholeOrder(e.Item);
                return;
            }

        }

        /// <summary>
        /// Moves all remaining units to the to-pay column: remaining 3 and to-pay 1 become 0 and 4.
        /// </summary>
        private void PayWholeOrder(ListItem listItem)
        {
            int _remainderAmount = int.Parse(listItem.Cells[(int)ORDERSSPLIT.COLUMN_REMAINING].Value.ToString());
            int _splitAmount = int.Parse(listItem.Cells[(int)ORDERSSPLIT.COLUMN_TOPAY].Value.ToString());
            listItem.Cells[(int)ORDERSSPLIT.COLUMN_REMAINING].Value = "0";
            listItem.Cells[(int)ORDERSSPLIT.COLUMN_TOPAY].Value = (_remainderAmount + _splitAmount).ToString();
        }

        /// <summary>
        /// Inverse of PayWholeOrder: remaining 0 and to-pay 4 become 4 and 0.
        /// </summary>
        private void ResetOrder(ListItem listItem)
        {
            int _remainderAmount = int.Parse(listItem.Cells[(int)ORDERSSPLIT.COLUMN_REMAINING].Value.ToString());
            int _splitAmount = int.Parse(listItem.Cells[(int)ORDERSSPLIT.COLUMN_TOPAY].Value.ToString());
            listItem.Cells[(int)ORDERSSPLIT.COLUMN_REMAINING].Value = (_remainderAmount + _splitAmount).ToString();
            listItem.Cells[(int)ORDERSSPLIT.COLUMN_TOPAY].Value = "0";
        }

        private void IncreaseOrderToPay(ListItem listItem)
        {
            int _remainderAmount = int.Parse(listItem.Cells[(int)ORDERSSPLIT.COLUMN_REMAINING].Value.ToString());
            int _splitAmount = int.Parse(listItem.Cells[(int)ORDERSSPLIT.COLUMN_TOPAY].Value.ToString());

            // A row with nothing left is unchanged, so to-pay never exceeds the row's starting
            // total.
            if (_remainderAmount == 0)
            {
                return;
            }

            _remainderAmount--;
            _splitAmount++;

            listItem.Cells[(int)ORDERSSPLIT.COLUMN_REMAINING].Value = _remainderAmount.ToString();
            listItem.Cells[(int)ORDERSSPLIT.COLUMN_TOPAY].Value = _splitAmount.ToString();
        }

        private void DecreaseOrderToPay(ListItem listItem)
        {
            Order _order = listItem.Tag as Order;

            int _remainderAmount = int.Parse(listItem.Cells[(int)ORDERSSPLIT.COLUMN_REMAINING].Value.ToString());
            int _splitAmount = int.Parse(listItem.Cells[(int)ORDERSSPLIT.COLUMN_TOPAY].Value.ToString());


            // Stops when remaining is back at the order's Amount or to-pay is zero; with Amount 3,
            // remaining 1 and to-pay 2, one tap gives 2 and 1. A weight-sold row starts remaining
            // at 1 rather than Amount, so the to-pay check is what keeps it from going past 1.
            if (_remainderAmount == _order.Amount || _splitAmount <= 0)
            {
                return;
            }

            _remainderAmount++;
            _splitAmount--;

            listItem.Cells[(int)ORDERSSPLIT.COLUMN_REMAINING].Value = _remainderAmount.ToString();
            listItem.Cells[(int)ORDERSSPLIT.COLUMN_TOPAY].Value = _splitAmount.ToString();
        }

        internal void ShowReload()
        {
            // Rows are rebuilt from data on every call, discarding any split in progress.
            lstOrders.Group.Clear();

            // An empty CurrentBillRef is shown as the main bill reference in the caption, but
            // LoadOrders still compares orders against CurrentBillRef as it is.
            string _billRef = this.AppCore.Table.CurrentBillRef != string.Empty ? this.AppCore.Table.CurrentBillRef : AppDefinitions.DEF_MAIN_BILL_REF;
            this.btnTableBill.Text = string.Format("TAV {0} - {1}", AppCore.Table.Description, _billRef);
            OrdersList _orders = this.AppData.GetOrders(AppCore.Table.Id);

            if(_orders != null)
            {
                // A null order list leaves the form hidden; an empty one shows it and then moves
                // straight to the tables map.
                Show();

                if (_orders.Count > 0)
                {
                    LoadOrders(_orders);
                }
                else
                {
                    AppCore.ShowTablesMapForm(this);
                }
            }
        }

        internal void Show(ShowOrderSplitFormMode mode)
        {
            _mode = mode;
            ShowReload();
        }

        private void LoadOrders(OrdersList orders)
        {
            foreach (Order _order in orders)
            {
                // Only orders of the table's current bill reference become rows; orders on other
                // references stay out of the split.
                if(_order.BillRef.Equals(this.AppCore.Table.CurrentBillRef))
                {
                    AddOrderListItem(_order);
                }
            }
        }

        private void AddOrderListItem(Order order)
        {
            ORDERMAN.OmanDRV.Hermes.Forms.ListItem _listItem = new ORDERMAN.OmanDRV.Hermes.Forms.ListItem(lstOrders.Group.Definition);

            // Normal items split unit by unit, so remaining starts at the integer part of Amount
            // (2.0 gives "2"). A weight-sold item is one unit with its weight in the description,
            // e.g. Amount 0.35 and unit kg put "[0.35kg]" (in the current number format) before
            // the text.
            if (!order.Plate.IsWeigthSold())
            {
                _listItem.Cells[(int)ORDERSSPLIT.COLUMN_REMAINING].Value = ((int)order.Amount).ToString();
                _listItem.Cells[(int)ORDERSSPLIT.COLUMN_DESCRIPTION].Value = StringManager.Instance.GetStringID(order.Description);
            }
            else
            {
                _listItem.Cells[(int)ORDERSSPLIT.COLUMN_REMAINING].Value = "1";
                _listItem.Cells[(int)ORDERSSPLIT.COLUMN_DESCRIPTION].Value = string.Format("[{1}{2}] {0}", order.Description, order.Amount, order.Plate.MeasurementUnit);
            }

            _listItem.Cells[(int)ORDERSSPLIT.COLUMN_TOPAY].Value = "0";
            _listItem.Tag = order;

            this.lstOrders.Group.Add(_listItem);


            // Linked orders appear as child rows for context; they carry no quantity cells, and
            // the split code reads only top-level rows.
            if (order.LinkedOrders.Count > 0)
            {
                AddChildren(_listItem, order.LinkedOrders);
            }
        }

        private void AddChildren(ListItem listItem, OrdersList ordersList)
        {
            foreach (Order _subOrder in ordersList)
            {
                // The child record definition is set when the first child is added, so rows
                // without linked orders keep an empty child group.
                if (listItem.ChildGroup.Count == 0)
                {
                    listItem.ChildGroup.Definition = this.Device.Resources.RecordDefinitions[AppDefinitions.RDF_SPLIT_ORDER_CHILDREN];
                }
                ListItem _subListItem = new ListItem(listItem.ChildGroup.Definition);
                _subListItem.Cells[(int) ORDERSSPLIT.COLUMN_DESCRIPTION].Value = StringManager.Instance.GetStringID(_subOrder.Description);
                _subListItem.Tag = _subOrder;

                listItem.ChildGroup.Add(_subListItem);
                if (_subOrder.LinkedOrders.Count > 0)
                {
                    // Recurses so each level of LinkedOrders nesting gets its own child group.
                    AddChildren(_subListItem, _subOrder.LinkedOrders);
                }                    
            }
        }


        internal OrdersList GetOrdersFromListBox()
        {
            // Indices collected here are in descending order because the loop below runs
            // backwards, so removing them in list order never shifts one still waiting: with
            // to-pay 0 at indices 0 and 2 the list is [2, 0], removing index 2 and then 0.
            List<int> ordersToDelete = new List<int>();

            OrdersList _orders = AppStatic.GetOrders(lstOrders);

            // Each order is matched to a top-level row by IdMovTav; an order with no matching row
            // is kept with its Amount unchanged, and to-pay 2 on a row of Amount 3 returns that
            // order with Amount 2.
            for (int i = _orders.Count - 1; i >= 0; i--)
            {
                foreach (ListItem _listItem in lstOrders.Group)
                {
                    if ((_listItem.Tag as Order).IdMovTav == _orders[i].IdMovTav)
                    {
                        double _topay = double.Parse(_listItem.Cells[(int)ORDERSSPLIT.COLUMN_TOPAY].Value.ToString());
                        if (_topay > 0)
                        {
                            // Each kept order's Amount is replaced by its to-pay quantity. A
                            // weight-sold row, paid as 1, keeps its weighed amount.
                            if (!_orders[i].Plate.IsWeigthSold())
                                _orders[i].Amount = _topay;
                        }
                        else
                        {
                            ordersToDelete.Add(i);
                        }
                    }
                }
            }


            for (int i = 0; i < ordersToDelete.Count; i++)
            {
                _orders.RemoveAt(ordersToDelete[i]);
            }

            return _orders;

        }

        protected override string GetResourceFormName() { return "MFE_OrdersSplitForm"; }

    }
}
