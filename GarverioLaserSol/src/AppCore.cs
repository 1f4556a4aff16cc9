/*
 * Runs one handheld terminal session. It holds the device, the shared AppData, the current
 * selection (waiter, zone, table, price list) and one cached instance of each form. Navigation
 * goes through the Show methods: each creates its target form if needed, shows it and usually
 * hides the calling form. Power-on goes through PerformPoweron, which checks firmware,
 * registration and the resource and data checksums before login. Showing the login, tables map and
 * orders screens preloads the forms reachable from them. Bill printing closes the table session,
 * prints on the host and, for belt-printer types, also on a Bluetooth printer on a separate thread
 * whose result arrives in BeltPrintComplete.
 */
using System.Collections.Generic;
using ORDERMAN.OmanDRV;
using ORDERMAN.OmanDRV.Hermes;
using ORDERMAN.OmanDRV.Hermes.Bluetooth;
using ORDERMAN.OmanDRV.Hermes.Data;
using ORDERMAN.OmanDRV.Hermes.Forms;
using ORDERMAN.OmanDRV.Hermes.Resources;
using ORDERMAN.OmanDRV.HermesManager;
using System;
using Garverio.IO;
using Garverio.LaserSol.Metadata;
using Garverio.OLE;
using Garverio.OLE.HotelAutomationWrap;
using Garverio.Utils;

namespace Garverio.LaserSol
{
	public class AppCore
	{
		/// <summary>
		/// The terminal that every form is built on. Sol casts it, so the device is expected to
		/// implement ISol.
		/// </summary>
		private IHermesDevice _device;
		/// <summary>
		/// Stays null when the device has no Bluetooth stack, because SetupBeltPrinter returns
		/// before InitBeltPrinter in that case.
		/// </summary>
		private BeltPrinterManager _beltPrinter;
		/// <summary>
		/// Each form field starts null and is filled by its Preload or Show method. The same
		/// instance is then reused for later shows instead of being built again.
		/// </summary>
		private MFE_SynchDataForm _synchDataForm;
		private MFE_MessageBox _messageBoxForm;
		private MFE_LoginForm _loginForm;
		private MFE_TablesMapForm _tablesForm;
		private MFE_OrdersForm _ordersForm;
		private MFE_FaxMessageForm _faxMessageForm;
		private MFE_ChangeDescriptionForm _changeDescriptionForm;
		private MFE_SelectZonePopup _selectZonePopup;
		private MFE_SelectPriceListPopup _selectPricePopup;
		private MFE_TableFunctionsPopup _tableFunctionsPopup;
		private MFE_TableSelectForm _tableSelectForm;
		private MFE_TableSearchPopup _tableSearchPopup;
		private MFE_PlateVariationsForm _variationsForm;
		private MFE_BillReferencePopup _billReferencePopup;
		private MFE_ChangeBillRefDescriptionPopup _changeBillRefDescriptionPopup;
		private MFE_OrderFunctionsPopup _orderFunctionsPopup;
		private MFE_OrderSettingsPopup _orderSettingsPopup;
		private MFE_OrdersSplitForm _ordersSplitForm;
		private MFE_PrintFunctionsPopup _printFunctionsPopup;
		private MFE_PlateMenuForm _plateMenuForm;
		private MFE_BillSummaryForm _billSummaryForm;
		private MFE_CoverChargeForm _coverChargeForm;
		private MFE_AmountEditorForm _amountEditorForm;
		private MFE_PriceEditorForm _priceEditorForm;
		private MFE_PlateSearchForm _plateSearchForm;
		private MFE_LoadingForm _loadingForm;
		private MFE_OrdersCardForm _ordersCardForm;
		private Theme _theme;
		private KeyboardLayout _keyboardLayout;

        /// <summary>
        /// A direct cast, so it throws InvalidCastException if the device is not an ISol.
        /// IsOrderCardAvailable uses a pattern test instead.
        /// </summary>
        public ISol Sol => (ISol)_device;

        /// <summary>
        /// The order of steps matters. The belt printer is set up from Sol.Bluetooth before AppData
        /// exists, and AppData receives this instance so it can reach back into the core. Theme and
        /// KeyboardLayout go through their setters, so AppStatic is written only when the loaded
        /// value differs from the field's default.
        /// </summary>
        public AppCore(IHermesDevice device)
		{
			_device = device;
            SetupBeltPrinter();
			AppData = new AppData(device, this);
			Theme = AppStatic.GetTheme(device);
			KeyboardLayout = AppStatic.GetKeyboardLayout(device, KeyboardLayout.QWERTY);
		}

		/// <summary>
		/// Releases the OLE objects held by AppData when the instance is collected. The same work
		/// is available earlier through DestroyOleObjects.
		/// </summary>
		~AppCore()
		{
			DestroyOleObjects();
		}

		#region Public Properties

		/// <summary>
		/// The setter replaces the manager outright. InitBeltPrinter builds one only when this
		/// field is still null.
		/// </summary>
		public BeltPrinterManager BeltPrinter
		{
			get => _beltPrinter;
        	set => _beltPrinter = value;
        }

		public void DestroyOleObjects() => AppData.DestroyOleObjects();
        #endregion

        #region Belt printer

        /// <summary>
        /// With no Bluetooth stack nothing is created. Otherwise the manager is created once and
        /// the Bluetooth stack fills its service list.
        /// </summary>
        private void SetupBeltPrinter()
        {
            if(Sol.Bluetooth == null)
                return;
            InitBeltPrinter();
            Sol.Bluetooth.GetBTServices(_beltPrinter.BluetoothServiceList);
        }
        #endregion
        #region Order card

        /// <summary>
        /// Enabling starts the card reader at READCARD_INTERVAL_SECONDS. Sol.OrderCard is used
        /// without a null test, so callers can check IsOrderCardAvailable first.
        /// </summary>
        public void EnableOrderCard(bool enable)
        {
            if (enable)
                Sol.OrderCard.Enable(AppDefinitions.READCARD_INTERVAL_SECONDS);
            else
                Sol.OrderCard.Disable();
        }

        /// <summary>
        /// Safe to call on any device: it is false both when the device is not an ISol and when it
        /// has no order card.
        /// </summary>
        public bool IsOrderCardAvailable() => _device is ISol sol && sol.OrderCard != null;
        #endregion

        /// <summary>
        /// Shared session state that the forms and the printing code read back. ShowOrdersForm sets
        /// Table, SelectZone and the map methods set Zone, and DataSynchNeeded seeds Zone and
        /// PriceList with the first entries.
        /// </summary>
        public AppData AppData { get; }
        public Waiter LoggedWaiter{ get; set; }
        public MapZone Zone{ get; set; }
        public Table Table{ get; set; }
        public PriceList PriceList{ get; set; }

		#region Forms Management
		/// <summary>
		/// Calls Destroy on each cached form and nulls its field, so the next Show or Preload
		/// builds a fresh instance. The synch data form and the orders card form are not in this
		/// list and keep their instances.
		/// </summary>
		internal void ResetForms()
		{
			if (_messageBoxForm != null)
			{
				_messageBoxForm.Destroy();
				_messageBoxForm = null;
			}

			if (_loginForm != null)
			{
				_loginForm.Destroy();
				_loginForm = null;
			}

			if (_tablesForm != null)
			{
				_tablesForm.Destroy();
				_tablesForm = null;
			}

			if (_ordersForm != null)
			{
				_ordersForm.Destroy();
				_ordersForm = null;
			}

			if (_selectZonePopup != null)
			{
				_selectZonePopup.Destroy();
				_selectZonePopup = null;
			}

			if (_selectPricePopup != null)
			{
				_selectPricePopup.Destroy();
				_selectPricePopup = null;
			}

			if (_tableFunctionsPopup != null)
			{
				_tableFunctionsPopup.Destroy();
				_tableFunctionsPopup = null;
			}

			if (_tableSelectForm != null)
			{
				_tableSelectForm.Destroy();
				_tableSelectForm = null;
			}

			if (_tableSearchPopup != null)
			{
				_tableSearchPopup.Destroy();
				_tableSearchPopup = null;
			}

			if (_faxMessageForm != null)
			{
				_faxMessageForm.Destroy();
				_faxMessageForm = null;
			}

			if (_variationsForm != null)
			{
				_variationsForm.Destroy();
				_variationsForm = null;
			}

			if (_billReferencePopup != null)
			{
				_billReferencePopup.Destroy();
				_billReferencePopup = null;
			}

			if (_changeBillRefDescriptionPopup != null)
			{
				_changeBillRefDescriptionPopup.Destroy();
				_changeBillRefDescriptionPopup = null;
			}

			if (_orderSettingsPopup != null)
			{
				_orderSettingsPopup.Destroy();
				_orderSettingsPopup = null;
			}

			if (_orderFunctionsPopup != null)
			{
				_orderFunctionsPopup.Destroy();
				_orderFunctionsPopup = null;
			}

			if (_changeDescriptionForm != null)
			{
				_changeDescriptionForm.Destroy();
				_changeDescriptionForm = null;
			}

			if (_ordersSplitForm != null)
			{
				_ordersSplitForm.Destroy();
				_ordersSplitForm = null;
			}

			if (_printFunctionsPopup != null)
			{
				_printFunctionsPopup.Destroy();
				_printFunctionsPopup = null;
			}
			if (_plateMenuForm != null)
			{
				_plateMenuForm.Destroy();
				_plateMenuForm = null;
			}

			if (_billSummaryForm != null)
			{
				_billSummaryForm.Destroy();
				_billSummaryForm = null;
			}

			if (_coverChargeForm != null)
			{
				_coverChargeForm.Destroy();
				_coverChargeForm = null;
			}


			if (_amountEditorForm != null)
			{
				_amountEditorForm.Destroy();
				_amountEditorForm = null;
			}

			if (_priceEditorForm != null)
			{
				_priceEditorForm.Destroy();
				_priceEditorForm = null;
			}

			if (_plateSearchForm != null)
			{
				_plateSearchForm.Destroy();
				_plateSearchForm = null;
			}

			if (_loadingForm != null)
			{
				_loadingForm.Destroy();
				_loadingForm = null;
			}
		}

		/// <summary>
		/// Idempotent: a second call keeps the existing manager and its Bluetooth service list.
		/// </summary>
		private void InitBeltPrinter()
        {
            if(_beltPrinter != null)
                return;
            _beltPrinter = new BeltPrinterManager(_device);
        }

		/// <summary>
		/// Each Preload method builds its form only when the field is null. This pays the
		/// construction cost ahead of the first show and costs nothing afterwards.
		/// </summary>
		private void PreloadMessageBoxForm()
		{
			if (_messageBoxForm != null)
				return;
			_messageBoxForm = new MFE_MessageBox(_device);
		}

		private void PreloadTableSelectForm()
		{
			if (_tableSelectForm != null)
				return;
			_tableSelectForm = new MFE_TableSelectForm(_device);
		}

		private void PreloadPlateMenuForm()
		{
			if (_plateMenuForm != null)
				return;
			_plateMenuForm = new MFE_PlateMenuForm(_device);
		}

		private void PreloadPrintFunctionsPopup()
		{
			if (_printFunctionsPopup != null)
				return;
			_printFunctionsPopup = new MFE_PrintFunctionsPopup(_device);
		}

		private void PreloadTableSearchPopup()
		{
			if (_tableSearchPopup != null)
				return;
			_tableSearchPopup = new MFE_TableSearchPopup(_device);
		}

		private void PreloadTableFunctionsPopup()
		{
			if (_tableFunctionsPopup != null)
				return;
			_tableFunctionsPopup = new MFE_TableFunctionsPopup(_device);
		}

		private void PreloadSelectPriceListPopup()
		{
			if (_selectPricePopup != null)
				return;
			_selectPricePopup = new MFE_SelectPriceListPopup(_device);
		}

		private void PreloadZonePopup()
		{
			if (_selectZonePopup != null)
				return;
			_selectZonePopup = new MFE_SelectZonePopup(_device);
		}

		private void PreloadFaxMessageForm()
		{
			if (_faxMessageForm != null)
				return;
			_faxMessageForm = new MFE_FaxMessageForm(_device);
		}

		private void PreloadSynchDataForm()
		{
			if (_synchDataForm != null)
				return;
			_synchDataForm = new MFE_SynchDataForm(_device);
		}

		private void PreloadOrderForm()
		{
			if (_ordersForm != null)
				return;
			_ordersForm = new MFE_OrdersForm(_device);
		}

		private void PreloadTablesMapForm()
		{
			if (_tablesForm != null)
				return;
			_tablesForm = new MFE_TablesMapForm(_device);
		}

		private void PreloadLoginForm()
		{
			if (_loginForm != null)
				return;
			_loginForm = new MFE_LoginForm(_device);
		}

		private void PreloadVariationsForm()
		{
			if (_variationsForm != null)
				return;
			_variationsForm = new MFE_PlateVariationsForm(_device);
		}

		private void PreloadBillReferencePopup()
		{
			if (_billReferencePopup != null)
				return;
			_billReferencePopup = new MFE_BillReferencePopup(_device);
		}

		private void PreloadChangeBillRefDescriptionPopup()
		{
			if (_changeBillRefDescriptionPopup != null)
				return;
			_changeBillRefDescriptionPopup = new MFE_ChangeBillRefDescriptionPopup(_device);
		}

		private void PreloadOrderFunctionsPopup()
		{
			if (_orderFunctionsPopup != null)
				return;
			_orderFunctionsPopup = new MFE_OrderFunctionsPopup(_device);
		}

		private void PreloadOrderSettingsPopup()
		{
			if (_orderSettingsPopup != null)
				return;
			_orderSettingsPopup = new MFE_OrderSettingsPopup(_device);
		}

		private void PreloadOrdersSplitForm()
		{
			if (_ordersSplitForm != null)
				return;
			_ordersSplitForm = new MFE_OrdersSplitForm(_device);
		}

		private void PreloadChangeDescriptionForm()
		{
			if (_changeDescriptionForm != null)
				return;
			_changeDescriptionForm = new MFE_ChangeDescriptionForm(_device);
		}

		private void PreloadBillSummaryForm()
		{
			if (_billSummaryForm != null)
				return;
			_billSummaryForm = new MFE_BillSummaryForm(_device);
		}

		private void PreloadCoverChargeForm()
		{
			if (_coverChargeForm != null)
				return;
			_coverChargeForm = new MFE_CoverChargeForm(_device);
		}

		private void PreloadAmountEditorForm()
		{
			if (_amountEditorForm != null)
				return;
			_amountEditorForm = new MFE_AmountEditorForm(_device);
		}

		private void PreloadPriceEditorForm()
		{
			if (_priceEditorForm != null)
				return;
			_priceEditorForm = new MFE_PriceEditorForm(_device);
		}

		private void PreloadPlateSearchForm()
		{
			if (_plateSearchForm != null)
				return;
			_plateSearchForm = new MFE_PlateSearchForm(_device);
		}

		private void PreloadLoadingForm()
		{
			if (_loadingForm != null)
				return;
			_loadingForm = new MFE_LoadingForm(_device);
		}

		private void PreloadOrdersCardForm()
		{
			if (_ordersCardForm != null)
				return;
			_ordersCardForm = new MFE_OrdersCardForm(_device);
		}

		/// <summary>
		/// Reloads the split form's content rather than showing it fresh, then hides the caller.
		/// </summary>
		private void ShowOrderSplitFormReload(Form currentForm)
		{
			if (_ordersSplitForm == null)
				_ordersSplitForm = new MFE_OrdersSplitForm(_device);
			_ordersSplitForm.ShowReload();
			HideForm(currentForm);
		}

		/// <summary>
		/// Passes the chosen bill reference back to the table select form and then hides the popup
		/// that supplied it.
		/// </summary>
		internal void ShowTableSelectFormAfterSelectBillRef(Form currentForm, string billRef)
		{
			if (_tableSelectForm == null)
				_tableSelectForm = new MFE_TableSelectForm(_device);
			_tableSelectForm.ShowAfterSelectBillRef(billRef);
			HideForm(currentForm);
		}

		/// <summary>
		/// Every overload funnels into the six-argument version with these defaults: state null,
		/// wrapText true, callback null.
		/// </summary>
		internal void ShowMessageBox(string message, CustomMessageBoxType type, CustomMessageBoxButtons buttons)
		{
			ShowMessageBox(message, type, buttons, null);
		}

		internal void ShowMessageBox(string message, CustomMessageBoxType type, CustomMessageBoxButtons buttons, object state)
		{
			ShowMessageBox(message, type, buttons, state, true, null);
		}

		internal void ShowMessageBox(string message, CustomMessageBoxType type, CustomMessageBoxButtons buttons, MFE_MessageBox.MessageBoxCallback callback)
		{
			ShowMessageBox(message, type, buttons, null, true, callback);
		}

		internal void ShowMessageBox(string message, CustomMessageBoxType type, CustomMessageBoxButtons buttons, object state, bool wrapText)
		{
			ShowMessageBox(message, type, buttons, state, wrapText, null);
		}

		internal void ShowMessageBox(string message, CustomMessageBoxType type, CustomMessageBoxButtons buttons, object state, MFE_MessageBox.MessageBoxCallback callback)
		{
			ShowMessageBox(message, type, buttons, state, true, callback);
		}

		/// <summary>
		/// A single message box is created once and reused. No form is hidden, so the box appears
		/// over whatever is current. The state object is handed back to the callback, which is how
		/// RetryPrintBill receives its print data.
		/// </summary>
		internal void ShowMessageBox(string message, CustomMessageBoxType type, CustomMessageBoxButtons buttons, object state, bool wrapText, MFE_MessageBox.MessageBoxCallback callback)
		{
			PreloadMessageBoxForm();
			_messageBoxForm.ShowMessage(message, type, buttons, state, wrapText, callback);
		}

		/// <summary>
		/// The mode tells the split form how to open. The caller is hidden only after the split
		/// form is shown.
		/// </summary>
		internal void ShowOrderSplitForm(Form currentForm, ShowOrderSplitFormMode mode)
		{
			if (_ordersSplitForm == null)
				_ordersSplitForm = new MFE_OrdersSplitForm(_device);
			_ordersSplitForm.Show(mode);
			HideForm(currentForm);
		}

		internal void ShowChangeBillRefDescriptionPopup(Form currentForm, string billRefDescription)
		{
			if (_changeBillRefDescriptionPopup == null)
				_changeBillRefDescriptionPopup = new MFE_ChangeBillRefDescriptionPopup(_device);
			_changeBillRefDescriptionPopup.Show(billRefDescription);
			HideForm(currentForm);
		}

		/// <summary>
		/// Popups such as this one receive the previous form instead of hiding it, so it stays
		/// visible beneath them.
		/// </summary>
		internal void ShowBillReferencePopup(Form previousForm, List<string> billReferences, EditMode mode)
		{
			if (_billReferencePopup == null)
				_billReferencePopup = new MFE_BillReferencePopup(_device);
			_billReferencePopup.Show(previousForm, billReferences, mode);
		}

		internal void ShowTableSelectForm(Form previousForm, Table table, TableSelectType tableSelectType)
		{
			if (_tableSelectForm == null)
				_tableSelectForm = new MFE_TableSelectForm(_device);
			// The select type is set before Show so the form already knows its purpose when it
			// displays the table.
			_tableSelectForm.TableSelectType = tableSelectType;
			_tableSelectForm.Show(table);
			HideForm(previousForm);
		}

		internal void ShowTableSelectForm(Form previousForm, Table table, Order order, TableSelectType tableSelectType)
		{
			if (_tableSelectForm == null)
				_tableSelectForm = new MFE_TableSelectForm(_device);
			_tableSelectForm.TableSelectType = tableSelectType;
			_tableSelectForm.Show(table, order);
			HideForm(previousForm);
		}

		internal void ShowFaxMessageForm(Form previousForm)
		{
			if (_faxMessageForm == null)
				_faxMessageForm = new MFE_FaxMessageForm(_device);

			// The tables map gets the one-argument Show. Every other caller gets the overload with
			// false, and in both cases the caller is hidden afterwards.
			if(previousForm is MFE_TablesMapForm)
				_faxMessageForm.Show(previousForm);
			else
				_faxMessageForm.Show(previousForm, false);
			HideForm(previousForm);
		}

		/// <summary>
		/// Reuses the table select form and switches it to its zone view. SelectZone sets Zone just
		/// before calling this, and no form is hidden here.
		/// </summary>
		internal void ShowMoveOrderForm(Form previousForm, MapZone zone)
        {
			if (_tableSelectForm == null)
				_tableSelectForm = new MFE_TableSelectForm(_device);
			_tableSelectForm.ShowZone();
		}

		internal void ShowTableFunctionsPopup(Form currentForm, Table table)
		{
			if (_tableFunctionsPopup == null)
				_tableFunctionsPopup = new MFE_TableFunctionsPopup(_device);
			_tableFunctionsPopup.Show(table, currentForm);
		}

		internal void ShowTableSearchPopup(Form currentForm)
		{
			if (_tableSearchPopup == null)
				_tableSearchPopup = new MFE_TableSearchPopup(_device);
			_tableSearchPopup.Show(currentForm);
		}

		internal void ShowOrdersFunctionsPopup()
		{
			if (_orderFunctionsPopup == null)
				_orderFunctionsPopup = new MFE_OrderFunctionsPopup(_device);
			_orderFunctionsPopup.Show();
		}

		internal void ShowOrderSettingsPopup()
		{
			if (_orderSettingsPopup == null)
				_orderSettingsPopup = new MFE_OrderSettingsPopup(_device);
			_orderSettingsPopup.Show();
		}

		internal void ShowDescriptionChange(Form currentForm, string description)
		{
			if (_changeDescriptionForm == null)
				_changeDescriptionForm = new MFE_ChangeDescriptionForm(_device);
			_changeDescriptionForm.Show(currentForm, description);
			HideForm(currentForm);
		}

		/// <summary>
		/// Sends the edited description back to whichever form opened the editor: the variations
		/// form when it was the previous form, otherwise the orders form. Both fields are used
		/// without a null test, so the target must already exist.
		/// </summary>
		internal void ShowAfterDescriptionChange(Form currentForm, Form previousForm, string description)
		{
			if (previousForm is MFE_PlateVariationsForm)
				_variationsForm.ShowAfterChangeDescription(description);
			else
				_ordersForm.ShowAfterChangeDescription(description);
			HideForm(currentForm);
		}

		internal void ShowOrdersFormAfterAmountEdit(Form currentForm, Form previousForm, double amount)
		{
			_ordersForm.ShowAfterAmountEdit(amount);
			HideForm(currentForm);
		}

		/// <summary>
		/// Same routing as ShowAfterDescriptionChange, but the target form is restored unchanged
		/// because nothing was edited.
		/// </summary>
		internal void ShowDescriptionBack(Form currentForm, Form previousForm)
		{
			if (previousForm is MFE_PlateVariationsForm)
				_variationsForm.ShowBack();
			else
				_ordersForm.ShowBack();
			HideForm(currentForm);
		}

		internal void ShowVariationsForm(Form currentForm, Order order)
		{
			if (_variationsForm == null)
				_variationsForm = new MFE_PlateVariationsForm(_device);
			_variationsForm.Show(currentForm, order);
			HideForm(currentForm);
		}

		internal void ShowCoverChargeForm(Form currentForm, string info)
		{
			if (_coverChargeForm == null)
				_coverChargeForm = new MFE_CoverChargeForm(_device);
			_coverChargeForm.Show(info);
			HideForm(currentForm);
		}

		/// <summary>
		/// Setup runs before Show so the card form displays the given card, table, price list and
		/// orders on its first paint.
		/// </summary>
		internal void ShowOrdersCardForm(Form currentForm, CardInfo cardInfo, Table table, PriceList priceList, OrdersList orders)
		{
			if (_ordersCardForm == null)
				_ordersCardForm = new MFE_OrdersCardForm(_device);
            _ordersCardForm.Setup(cardInfo, table, priceList, orders);
            _ordersCardForm.Show();
			HideForm(currentForm);
		}

        /// <summary>
        /// Hands the card selection result to the orders form, creating that form if it is missing.
        /// </summary>
        internal void ShowAfterCardOrdersSelection(Form currentForm, CardInfo cardInfo, OrdercardDialogResult result)
        {
            if (_ordersForm == null)
                _ordersForm = new MFE_OrdersForm(_device);
            _ordersForm.ShowAfterOrdersCardSelection(cardInfo, result);
            HideForm(currentForm);
        }

        internal void ShowAmountEditForm(Form currentForm, string info, double value)
		{
			if (_amountEditorForm == null)
				_amountEditorForm = new MFE_AmountEditorForm(_device);
			_amountEditorForm.Show(info, value);
			HideForm(currentForm);
		}

		internal void ShowPriceEditForm(Form currentForm, string info, decimal value)
		{
			if (_priceEditorForm == null)
				_priceEditorForm = new MFE_PriceEditorForm(_device);
			_priceEditorForm.Show(info, value);
			HideForm(currentForm);
		}

		/// <summary>
		/// Assumes the orders form already exists, which holds when the cover charge form was
		/// opened from it.
		/// </summary>
		internal void ShowOrdersFormAfterCoverCharge(Form currentForm, int selectedAmount)
		{
			_ordersForm.ShowAfterSelectCoverCharge(selectedAmount);
			HideForm(currentForm);
		}

		internal void ShowOrdersFormAfterAmountEdit(Form currentForm, double value)
		{
			_ordersForm.ShowAfterAmountEdit(value);
			HideForm(currentForm);
		}

		internal void ShowOrdersFormAfterPriceEdit(Form currentForm, decimal value)
		{
			_ordersForm.ShowAfterPriceEdit(value);
			HideForm(currentForm);
		}

		internal void ShowOrdersFormAddAfterPlateSearch(Form currentForm, Plate plate)
		{
			_ordersForm.ShowAfterPlateSearch(plate);
			HideForm(currentForm);
		}

		internal void ShowBillSummaryForm(Form currentForm, string title, OrdersList orders, bool showDetails, bool showPrices)
		{
			if (_billSummaryForm == null)
				_billSummaryForm = new MFE_BillSummaryForm(_device);
			_billSummaryForm.Show(title, orders, showDetails, showPrices);
			HideForm(currentForm);
		}

		/// <summary>
		/// Table is set before ShowTable, which takes no table argument. After the caller is
		/// hidden, Transmit sends the screen change to the terminal. The sold-out list is then
		/// refreshed, and every form reachable from the orders screen is preloaded so later
		/// navigation skips construction.
		/// </summary>
		internal void ShowOrdersForm(Form currentForm, Table table)
		{
			if (_ordersForm == null)
				_ordersForm = new MFE_OrdersForm(_device);

			Table = table;
			_ordersForm.ShowTable();

			HideForm(currentForm);
			_device.Transmit();
			AppData.RefreshSoldOutPlatesList();
			// precarica le altre form
			PreloadZonePopup();
			PreloadSelectPriceListPopup();
			PreloadTableFunctionsPopup();
			PreloadVariationsForm();
			PreloadBillReferencePopup();
			PreloadChangeBillRefDescriptionPopup();
			PreloadOrderFunctionsPopup();
			PreloadOrderSettingsPopup();
			PreloadOrdersSplitForm();
			PreloadChangeDescriptionForm();
			PreloadPrintFunctionsPopup();
			PreloadTableSelectForm();
			PreloadBillSummaryForm();
			PreloadCoverChargeForm();
			PreloadAmountEditorForm();
			PreloadPriceEditorForm();
			PreloadLoadingForm();
			PreloadOrdersCardForm();
		}

		internal void ShowOrdersFormFunction(Form currentForm, OrderFunction function)
		{
			if (_ordersForm == null)
				_ordersForm = new MFE_OrdersForm(_device);

			_ordersForm.ShowFunction(function);

			HideForm(currentForm);
		}

		/// <summary>
		/// When select is true, a second Transmit follows and the tables map marks the table.
		/// _tablesForm must already exist, as it does after login.
		/// </summary>
		internal void ShowOrdersForm(Form currentForm, Table table, bool select)
		{
			ShowOrdersForm(currentForm, table);
			if (select)
			{
				_device.Transmit();
				_tablesForm.Select(table);
			}
		}

		internal void ShowPlateMenuForm(Form currentForm, Plate menuPlate)
		{
			// The name of the components record set is built from the menu plate's id. If AppData
			// holds no record set by that name, a warning is shown and the menu form never opens.
			var recordSetPlates = string.Format(AppDefinitions.RDF_MENU_PLATES_RS, menuPlate.PlateId);
			if (!AppData.RecordSets.ContainsKey(recordSetPlates))
			{
				ShowMessageBox("Non ci sono componenti configurati per il piatto menu selezionato.", CustomMessageBoxType.Warning, CustomMessageBoxButtons.Ok);
				return;
			}

			if (_plateMenuForm == null)
				_plateMenuForm = new MFE_PlateMenuForm(_device);
			// The menu form opens over the caller, so currentForm is not hidden here.
			_plateMenuForm.Show(menuPlate);
		}

		internal void ShowPlateSearchForm(Form currentForm)
		{
			if (_plateSearchForm == null)
				_plateSearchForm = new MFE_PlateSearchForm(_device);
			_plateSearchForm.Show();
			HideForm(currentForm);
		}

		/// <summary>
		/// The orders form is created on demand so it can still receive variations when this is its
		/// first use.
		/// </summary>
		internal void ShowOrdersFormAfterSelectVariations(Form currentForm, OrdersList selectedVariations)
		{
			if (_ordersForm == null)
				_ordersForm = new MFE_OrdersForm(_device);

			// riceve la lista delle variazioni già composta
			// deve solo aggiungere gli ordini e mostrare la form
			_ordersForm.ShowAfterSelectVariations(selectedVariations);
			// cambia form
			HideForm(currentForm);
		}

		internal void ShowPlateMenuFormAfterSelectVariations(Form currentForm,  OrdersList selectedVariations)
        {
			if (_plateMenuForm == null)
				_plateMenuForm = new MFE_PlateMenuForm(_device);

			// riceve la lista delle variazioni già composta
			// deve solo aggiungere gli ordini e mostrare la form
			_plateMenuForm.ShowAfterSelectVariations(selectedVariations);
			// cambia form
			HideForm(currentForm);
		}

		internal void ShowOrdersFormAddPlateMenu(Form currentForm, Plate plateMenu, OrdersList menuComps)
		{
			if (_ordersForm == null)
				_ordersForm = new MFE_OrdersForm(_device);

			_ordersForm.ShowAfterSelectPlateMenu(plateMenu, menuComps);

			// cambia form
			HideForm(currentForm);
		}

		internal void ShowOrdersFormBack(Form currentForm)
		{
			if (_ordersForm == null)
				_ordersForm = new MFE_OrdersForm(_device);
			_ordersForm.ShowBack();
			HideForm(currentForm);
		}

		/// <summary>
		/// Shows the menu form again with its current content, then hides the caller.
		/// </summary>
		internal void ShowPlateMenuFormBack(Form currentForm)
        {
			if (_plateMenuForm == null)
				_plateMenuForm = new MFE_PlateMenuForm(_device);

			_plateMenuForm.Show();
			HideForm(currentForm);
		}
		/// <summary>
		/// Requires the tables map to exist already. There is no on-demand creation here.
		/// </summary>
		internal void RefreshTablesMapForm()
		{
			_tablesForm.UpdateTables();
		}

		/// <summary>
		/// After showing the map and transmitting, the forms reachable from the map (orders, fax
		/// and table search) are preloaded.
		/// </summary>
		internal void ShowTablesMapForm(Form currentForm)
		{
			if (_tablesForm == null)
				_tablesForm = new MFE_TablesMapForm(_device);
			_tablesForm.Show();
			HideForm(currentForm);
			_device.Transmit();
			PreloadOrderForm();
			PreloadFaxMessageForm();
			PreloadTableSearchPopup();
		}

		/// <summary>
		/// Zone is stored first. null is passed as the current form, so HideForm has nothing to
		/// hide on either route.
		/// </summary>
		internal void SelectZone(Form previousForm, MapZone zone)
		{
			Zone = zone;
			if (previousForm is MFE_TablesMapForm)
				ShowTablesMapForm(null, zone);
			else
				ShowMoveOrderForm(null, zone);
		}

		/// <summary>
		/// Zone is set before ShowZone, which takes no argument.
		/// </summary>
		internal void ShowTablesMapForm(Form currentForm, MapZone zone)
		{
			if (_tablesForm == null)
				_tablesForm = new MFE_TablesMapForm(_device);
			Zone = zone;
			_tablesForm.ShowZone();
			HideForm(currentForm);
		}

		/// <summary>
		/// The list must hold at least two tables, and index 1 is the destination. For [source,
		/// target], Zone switches to the target's zone so the map opens where the table went.
		/// </summary>
		internal void ShowTablesMapFormAfterMoveTable(Form currentForm, List<Table> tables)
		{
			if (_tablesForm == null)
				_tablesForm = new MFE_TablesMapForm(_device);
			var targetTable = tables[1];
			Zone = AppData.MapZones.GetMapZoneById(targetTable.ZoneId);
			_tablesForm.ShowAfterTableMove(tables);
			HideForm(currentForm);
		}

		internal void ShowOrdersFormAfterMoveOrder(Form currentForm)
		{
			if (_ordersForm == null)
				_ordersForm = new MFE_OrdersForm(_device);
			_ordersForm.ShowAfterMoveOrder();
			HideForm(currentForm);
		}

		internal void ShowOrdersFormAfterSplitBill(Form currentForm)
		{
			if (_ordersForm == null)
				_ordersForm = new MFE_OrdersForm(_device);
			_ordersForm.ShowReload();
			HideForm(currentForm);
		}

		/// <summary>
		/// Index 1 is taken as the master table, so the map opens on the master's zone.
		/// </summary>
		internal void ShowTablesMapFormAfterTablesLink(Form currentForm, List<Table> tables)
		{
			if (_tablesForm == null)
				_tablesForm = new MFE_TablesMapForm(_device);
			var masterTable = tables[1];
			Zone = AppData.MapZones.GetMapZoneById(masterTable.ZoneId);
			_tablesForm.ShowAfterTablesLink(tables);
			HideForm(currentForm);
		}


		/// <summary>
		/// After unlinking, the map moves to the zone of the table that was separated.
		/// </summary>
		internal void ShowTablesMapFormAfterTablesUnlink(Form currentForm, Table table)
		{
			if (_tablesForm == null)
				_tablesForm = new MFE_TablesMapForm(_device);
			Zone = AppData.MapZones.GetMapZoneById(table.ZoneId);
			_tablesForm.ShowAfterTablesUnlink(table);
			HideForm(currentForm);
		}

		internal void ShowTablesMapFormAfterFreeTable(Form currentForm)
		{
			if (_tablesForm == null)
				_tablesForm = new MFE_TablesMapForm(_device);
			_tablesForm.ShowAfterTableFree();
			HideForm(currentForm);
		}

        /// <summary>
        /// The bill reference is refreshed before ShowAfterPrint, so the map shows the reference
        /// that applies after printing.
        /// </summary>
        internal void ShowTablesMapFormAfterPrint(Form currentForm)
        {
            if (_tablesForm == null)
                _tablesForm = new MFE_TablesMapForm(_device);
            UpdateCurrentBillRef();
            _tablesForm.ShowAfterPrint();
            HideForm(currentForm);
        }

        /// <summary>
        /// The reference comes from the last order of the current table. For orders with references
        /// A, A, B it becomes B. With no orders (or a null list) it becomes an empty string, and
        /// with no current table nothing changes.
        /// </summary>
        private void UpdateCurrentBillRef()
        {
            if(Table == null)
                return;
            var orders = AppData.GetOrders(Table.Id);
            if (orders != null && orders.Count > 0)
                Table.CurrentBillRef = orders[orders.Count - 1].BillRef;
            else
                Table.CurrentBillRef = string.Empty;
        }

        /// <summary>
        /// Reloads the split form after printing. The caller is left as it is.
        /// </summary>
        internal void ShowOrdersSplitFormAfterPrint(Form currentForm)
		{
			if (_ordersSplitForm == null)
				_ordersSplitForm = new MFE_OrdersSplitForm(_device);
			_ordersSplitForm.ShowReload();
		}

		/// <summary>
		/// PriceList is stored before ShowPriceList, which reads the selection back rather than
		/// taking it as an argument.
		/// </summary>
		internal void ShowTablesMapForm(Form currentForm, PriceList priceList)
		{
			if (_tablesForm == null)
				_tablesForm = new MFE_TablesMapForm(_device);
			PriceList = priceList;
			_tablesForm.ShowPriceList();
			HideForm(currentForm);
		}

		internal void ShowSelectZonePopup(Form previousForm)
		{
			if (_selectZonePopup == null)
				_selectZonePopup = new MFE_SelectZonePopup(_device);
			_selectZonePopup.Show(previousForm);
		}

		internal void ShowSelectPriceListPopup()
		{
			if (_selectPricePopup == null)
				_selectPricePopup = new MFE_SelectPriceListPopup(_device);
			_selectPricePopup.Show();
		}

		internal void ShowSynchDataForm(Form currentForm)
		{
			if (_synchDataForm == null)
				_synchDataForm = new MFE_SynchDataForm(_device);

			_synchDataForm.Show();

			HideForm(currentForm);
		}

		/// <summary>
		/// The string table is loaded before the login form appears. After the transmit, the synch
		/// data form and the tables map are preloaded because they follow login.
		/// </summary>
		internal void ShowLoginForm(Form currentForm)
		{
			SetStringTable();

			if (_loginForm == null)
				_loginForm = new MFE_LoginForm(_device);

			_loginForm.Show();

			HideForm(currentForm);
			_device.Transmit();

			PreloadSynchDataForm();
			PreloadTablesMapForm();
		}

		internal void ShowPrintFunctionsPopup(Form previousForm, string info)
		{
			if (_printFunctionsPopup == null)
				_printFunctionsPopup = new MFE_PrintFunctionsPopup(_device);
			_printFunctionsPopup.Show(previousForm, info);
		}

		/// <summary>
		/// Shown over the current screen without hiding it. HideLoadingForm does nothing if this
		/// form was never created.
		/// </summary>
		internal void ShowLoadingForm(LoadingBoxType loadingBoxType, string title, string message)
        {
            if (_loadingForm == null)
				_loadingForm = new MFE_LoadingForm(_device);

			_loadingForm.Show(loadingBoxType, title, message);
		}

		internal void HideLoadingForm()
		{
			if (_loadingForm == null)
				return;
			_loadingForm.Hide();
		}
		/// <summary>
		/// Both methods create the orders form if needed, so its event handlers can be toggled
		/// before it has ever been shown.
		/// </summary>
		internal void RegisterOrdersFormEventHandler()
		{
			if(_ordersForm == null)
				_ordersForm = new MFE_OrdersForm(_device);

			_ordersForm.RegisterEventHandlers();
		}

		internal void UnregisterOrdersFormEventHandler()
		{
			if (_ordersForm == null)
				_ordersForm = new MFE_OrdersForm(_device);

			_ordersForm.UnregisterEventHandlers();
		}

		/// <summary>
		/// Coming from the split form, orders are read from that form's list, there is no card info
		/// and no session close is attempted. From any other form, orders and card info come from
		/// the orders form and the table session must close first: if OLECloseTable returns false,
		/// a warning is shown and nothing prints. Afterwards the user returns to the split form or
		/// the tables map.
		/// </summary>
		internal void PrintBill(Form previousForm, PrintDocumentType type, int ecrHostDestid)
		{
			OrdersList orders;
			CardInfo cardInfo = null;
			if (previousForm is MFE_OrdersSplitForm)
			{
				orders = _ordersSplitForm.GetOrdersFromListBox();
			}
			else
			{
				orders = _ordersForm.GetOrdersFromListBox();
				cardInfo = _ordersForm.GetCardInfo();

				if (AppData.OLECloseTable(Table, orders, false) == false)
				{
					ShowMessageBox("Errore durante la stampa. Impossibile chiudere la sessione sul tavolo.", CustomMessageBoxType.Warning, CustomMessageBoxButtons.Ok);
					return;
				}
			}

			// Failures are handled inside the private PrintBill, so the return navigation below
			// runs even when printing failed.
			PrintBill(orders, type, cardInfo, ecrHostDestid);

			// torna al form precedente
			if (previousForm is MFE_OrdersSplitForm)
				// mostra la form orders split
				ShowOrdersSplitFormAfterPrint(previousForm);
			else
				// mostra la form tables map
				ShowTablesMapFormAfterPrint(previousForm);
		}

		/// <summary>
		/// Belt-printer types start a thread for the Bluetooth copy, and host printing runs for
		/// every type. Any exception from host printing is turned into an OK/Cancel box that
		/// carries the arguments. Choosing OK reruns this whole method, including the belt-printer
		/// thread.
		/// </summary>
		private void PrintBill(OrdersList orders, PrintDocumentType type, CardInfo cardInfo, int ecrHostDestid)
        {
			try
			{
				if (type == PrintDocumentType.PrecontoBT || type == PrintDocumentType.ProformaBT || type == PrintDocumentType.ScontrinoAndPrecontoBT)
				{
					// Exceptions thrown on this thread are not caught by the surrounding try; belt
					// printer results come back through BeltPrintComplete. The thread gets its own
					// copy, since PrintBillOnHost changes the orders in place.
					var beltOrders = OrderCloning.CloneOrders(orders);
					new System.Threading.Thread(() => { PrintBillOnBeltPrinter(beltOrders, type); }).Start();
				}

				PrintBillOnHost(orders, type, cardInfo, ecrHostDestid);
			}
			catch (Exception exc)
			{
                // salva per ritentare la stampa in caso di errore
                var printListData = new PrintOrdersListData(orders, type, cardInfo, ecrHostDestid);
                var message = $"Impossibile portare a termine la stampa. Riprovare? \n[{exc.Message}]";
                ShowMessageBox(message, CustomMessageBoxType.Warning,
					CustomMessageBoxButtons.OkCancel, printListData, RetryPrintBill);
			}
		}

        /// <summary>
        /// Only OK retries with the saved arguments. Cancel drops the print job.
        /// </summary>
        private void RetryPrintBill(object sender, CustomMessageBoxDialogResult dialogResult, object state, EventArgs e)
        {
	        if(dialogResult == CustomMessageBoxDialogResult.Ok)
	        {
				var printListData = (PrintOrdersListData)state;
				PrintBill(printListData.Orders, printListData.PrintType, printListData.CardInfo, printListData.ECRHostDestId);
	        }
        }

		/// <summary>
		/// ScontrinoAndPrecontoBT and PrecontoBT are logged as "Preconto" and ProformaBT as
		/// "Proforma". Prices are loaded into the cloned orders before the total is computed. This
		/// runs on the worker thread and reads Table, PriceList and LoggedWaiter when it executes.
		/// </summary>
		private void PrintBillOnBeltPrinter(OrdersList orders, PrintDocumentType type)
        {
			var printDesc = type == PrintDocumentType.ScontrinoAndPrecontoBT || type == PrintDocumentType.PrecontoBT ? "Preconto" : "Proforma";
			AppStatic.LogManager.Add("Richiesta stampa {0} per il tavolo {1}, su stampante Bluetooth.", printDesc, Table.Id);

			AppData.LoadOrdersPrices(orders);
			var totalBill = AppData.GetBillTotal(Table, orders, PriceList);
			// Whether subtotals print comes from the R_AbilitaSottoConti parameter. The outcome is
			// reported through BeltPrintComplete.
			BeltPrinter.Print(Table, orders, LoggedWaiter, totalBill, AppData.HaParameters.GetAsBool("R_AbilitaSottoConti"), BeltPrintComplete);
		}

	    /// <summary>
	    /// A locked table is unlocked before printing. tableStatus starts as Busy, and PrintManager
	    /// can change it through the ref parameter. The final value decides how the map shows the
	    /// table.
	    /// </summary>
	    private void PrintBillOnHost(OrdersList orders, PrintDocumentType type, CardInfo cardInfo, int ecrHostDestid)
	    {
		    // controlla lo stato del tavolo
		    if (AppData.IsTableLocked(Table.Id))
			    AppData.HAObj.UnlockTable(Table.Id, false);

		    var tableStatus = TableStatus.Busy;
		    var printManager = new PrintManager();
		    printManager.PrintBill(AppData.PrintHAObj, Table, LoggedWaiter, orders, type, cardInfo, ecrHostDestid, ref tableStatus);

		    // ricarica la mappa
		    UpdateTablesMapForm(Table, tableStatus);
	    }

	    /// <summary>
	    /// Creates the map on demand so a table status can be recorded even before the map was
	    /// first shown.
	    /// </summary>
	    private void UpdateTablesMapForm(Table table, TableStatus tableStatus)
		{
			if (_tablesForm == null)
				_tablesForm = new MFE_TablesMapForm(_device);
			_tablesForm.UpdateTableStatus(table, tableStatus);
		}

		/// <summary>
		/// Each listed error code shows its own error box, and codes not in the switch show
		/// nothing. The OutOfPaper case returns without closing the job, so the job can be printed
		/// again once paper is loaded. Every other path closes the current job.
		/// </summary>
		private void BeltPrintComplete(object sender, BeltprinterEventArgs e)
        {
			AppStatic.LogManager.Add("BeltPrintComplete (Code:{0})", e.ErrorCode.ToString());

			switch (e.ErrorCode)
			{
				case BeltPrinterJobResultCode.DeviceNotFound:
					ShowMessageBox("Stampante BT non trovata.", CustomMessageBoxType.Error, CustomMessageBoxButtons.Ok);
					break;
				case BeltPrinterJobResultCode.Cancelled:
					ShowMessageBox("Stampante BT, operazione annullata dall'utente.", CustomMessageBoxType.Error, CustomMessageBoxButtons.Ok);
					break;
				case BeltPrinterJobResultCode.BT_GeneralError:
					ShowMessageBox("Stampante BT, errore generale.", CustomMessageBoxType.Error, CustomMessageBoxButtons.Ok);
					break;
				case BeltPrinterJobResultCode.MCU_UnknownError:
					ShowMessageBox("Stampante BT, errore MCU.", CustomMessageBoxType.Error, CustomMessageBoxButtons.Ok);
					break;
				case BeltPrinterJobResultCode.MemoryError:
					ShowMessageBox("Stampante BT, errore di memoria.", CustomMessageBoxType.Error, CustomMessageBoxButtons.Ok);
					break;
				case BeltPrinterJobResultCode.NoResponse:
					ShowMessageBox("Stampante BT, nessuna risposta.", CustomMessageBoxType.Error, CustomMessageBoxButtons.Ok);
					break;
				case BeltPrinterJobResultCode.OutOfPaper:
					ShowMessageBox("Stampante BT, carta mancante, sostituire il rotolo e poi cliccare su OK.", CustomMessageBoxType.Error, CustomMessageBoxButtons.OkCancel, BeltPrinterOutOfPaper);
					return;
				case BeltPrinterJobResultCode.PrintCoverOpen:
					ShowMessageBox("Stampante BT, coperchio aperto.", CustomMessageBoxType.Error, CustomMessageBoxButtons.Ok);
					break;
				case BeltPrinterJobResultCode.MarkerNotFound:
					ShowMessageBox("Stampante BT, marker non trovato.", CustomMessageBoxType.Error, CustomMessageBoxButtons.Ok);
					break;
				case BeltPrinterJobResultCode.AbnormalTemperature:
					ShowMessageBox("Stampante BT, temperatura anormale.", CustomMessageBoxType.Error, CustomMessageBoxButtons.Ok);
					break;
			}

			// chiude la stampa
			BeltPrinter.CloseCurrentJob();
        }

		/// <summary>
		/// OK prints the pending job again. Any other answer closes it.
		/// </summary>
		private void BeltPrinterOutOfPaper(object sender, CustomMessageBoxDialogResult dialogResult, object state, EventArgs e)
        {
			if(dialogResult == CustomMessageBoxDialogResult.Ok)
				BeltPrinter.PrintOutCurrentJob();
			else
				BeltPrinter.CloseCurrentJob();
		}

		/// <summary>
		/// Built fresh on every call rather than cached. HideForm destroys this form type instead
		/// of only hiding it.
		/// </summary>
		internal void ShowSynchResourcesForm(bool radio)
		{
			new MFE_SynchResourcesForm(_device, radio).Show();
		}

		/// <summary>
		/// The device serial, its current firmware and the required firmware are logged before the
		/// notice form appears.
		/// </summary>
		private void ShowFirmwareNotUpToDate()
		{
			AppStatic.LogManager.Add("Firmware del terminale {0} non aggiornato (Corrente: {1}, Richiesto: {2}).", 
				_device.SerialNumber, _device.Version.ToString(), AppStatic.GetMinimumRequiredFirmware().ToString());
			new MFE_FirmwareTooOldForm(_device).Show();
		}

		private void ShowDeviceNotRegistered()
		{
			AppStatic.LogManager.Add("Terminale {0} non registrato.", _device.SerialNumber);
			new MFE_DeviceNotRegistered(_device).Show();
		}

		/// <summary>
		/// The tables map returns to its normal view. Any other previous form returns to the orders
		/// form's back view.
		/// </summary>
		internal void ShowPreviousFormBack(Form previousForm, Form currentForm)
		{
			if (previousForm is MFE_TablesMapForm)
				ShowTablesMapForm(currentForm);
			else
				ShowOrdersFormBack(currentForm);
		}

		/// <summary>
		/// An orders form is rebuilt through ShowOrdersForm with the current Table, which also
		/// transmits and preloads again. Anything else reloads the split form.
		/// </summary>
		internal void ShowPreviousFormReload(Form previousForm, Form currentForm)
		{
			if (previousForm is MFE_OrdersForm)
				ShowOrdersForm(currentForm, Table);
			else
				ShowOrderSplitFormReload(currentForm);
		}

		/// <summary>
		/// Requires the orders form to exist. There is no on-demand creation here.
		/// </summary>
		internal void SetOrderFax(string faxBitString)
		{
			_ordersForm.SetOrderFax(faxBitString);
		}

		/// <summary>
		/// Sends to a printer destination (tdStampante) with this terminal's serial as sender.
		/// Failures are logged and shown, never rethrown.
		/// </summary>
		internal void SendFax(string faxBitString, Destination destination)
		{
			try
			{
				AppData.HAObj.SendMessage(GeriDestinationType.tdStampante, destination.Id, _device.SerialNumber, faxBitString, true);
				// The confirmation appears only after SendMessage has returned without throwing.
				ShowMessageBox("Messaggio inviato", CustomMessageBoxType.Info, CustomMessageBoxButtons.Ok);
				AppStatic.LogManager.Add("Inviato messaggio da palmare " + AppStatic.BuildDeviceDesc(_device) + " a " + destination.Description);
			}
			catch (Exception exc)
			{
				AppStatic.LogManager.Add(string.Format("Errore durante l'invio messaggio alla destinazione {0}: {1}", destination.Description, exc.Message));
				ShowMessageBox(string.Format("Errore durante l'invio messaggio alla destinazione {0}", destination.Description), CustomMessageBoxType.Error, CustomMessageBoxButtons.Ok);
			}
		}

		/// <summary>
		/// null is accepted and skipped. A synch resources form is destroyed and then hidden, since
		/// a new one is made for each use.
		/// </summary>
		private void HideForm(Form currentForm)
		{
			if (currentForm is MFE_SynchResourcesForm)
				currentForm.Destroy();

			if (currentForm != null)
				currentForm.Hide();
		}


		internal void SelectTextBoxContent(Form form, Textbox textBox)
		{
			// Focus moves to a temporary textbox on the form and then back to textBox. The
			// temporary box stays on the form, invisible.
			var t = new Textbox(form) { Visible = true };
			t.SetFocus();
			t.Visible = false;

			textBox.SetFocus();
		}


		#endregion


		#region Properties
		/// <summary>
		/// The setter persists through AppStatic only when the value changes. DataSynchNeeded
		/// writes _theme directly, which skips that step.
		/// </summary>
		public Theme Theme
		{
			get { return _theme; }
			set
			{
				if (_theme != value)
				{
					_theme = value;
					AppStatic.SetTheme(_device, value);
				}
			}
		}

		public KeyboardLayout KeyboardLayout
		{
			get { return _keyboardLayout; }
			set
			{
				if (_keyboardLayout != value)
				{
					_keyboardLayout = value;
					AppStatic.SetKeyboardLayout(_device, value);
				}
			}
		}
		/// <summary>
		/// The definition name is built from the current layout and theme. On any failure the name
		/// is logged, or "?" if building the name itself threw, and the THEME_DARK definition is
		/// returned without a guard.
		/// </summary>
		public KeyboardDefinition KeyboardDefinition
		{
			get
			{
				var name = "?";
				try
				{
					name = AppStatic.GetKeyboardDefinition(KeyboardLayout, Theme);
					return _device.Resources.KeyboardDefinitions[name];
				}
				catch (Exception exc)
				{
					AppStatic.LogManager.Add(name + ": " + exc.Message);
				}

				return _device.Resources.KeyboardDefinitions[AppDefinitions.THEME_DARK];
			}
		}
		#endregion

		/// <summary>
		/// The position in the price list collection becomes the label: index 0 gives "L A", and
		/// index 2 gives "L 2".
		/// </summary>
		internal string GetPriceListDescription()
		{
			var index = AppData.PriceLists.IndexOf(PriceList);
			if (index == 0)
				return "L A";

			return string.Format("L {0}", index);
		}

		/// <summary>
		/// LoggedWaiter must be set, because its name is written to the log after the unlink.
		/// </summary>
		public void UnlinkTable(Table table)
        {
			// unlink table
			AppData.HAObj.UnlinkTable(table.Id);
			AppStatic.LogManager.Add("Separato tavolo " + table.Description + " da " + LoggedWaiter.Name);
		}

		/// <summary>
		/// A linked table shows its own and its master's description, for example "5 &gt;&gt; 3".
		/// If the master is not found, only the table's own description is returned. Any exception
		/// yields an empty string.
		/// </summary>
		internal string GetTableDescription(Table tab)
		{
			try
			{
				if(tab.MasterTableId != 0)
				{
					var targetTable = GetTableById(tab.MasterTableId);
					if (targetTable != null)
						return $"{tab.Description} >> {targetTable.Description}";
				}
				return tab.Description;
			}
			catch
			{
				return "";
			}
		}

		/// <summary>
		/// Scans each zone's tables record set in zone order and returns the first table with a
		/// matching id. No match, or any exception while scanning, gives null.
		/// </summary>
		internal Table GetTableById(int id)
		{
			try 
			{ 
				foreach (var zone in AppData.MapZones)
				{
					RecordSet rs = AppData.RecordSets[string.Format(AppDefinitions.RDF_TABLES_ZONE, zone.Id)];
					foreach (Record rec in rs)
					{
						var t = rec.Tag as Table;
						if (t.Id == id)
							return t;
					}
				}
				return null;
			}
			catch
			{
				return null;
			}
		}

		/// <summary>
		/// Both sides are lowercased, so "T5" matches "t5". Like GetTableById, any exception gives
		/// null.
		/// </summary>
		internal Table GetTableByDescription(string description)
		{
			try
			{
				foreach (var zone in AppData.MapZones)
				{
					RecordSet rs = AppData.RecordSets[string.Format(AppDefinitions.RDF_TABLES_ZONE, zone.Id)];
					foreach (Record rec in rs)
					{
						var t = rec.Tag as Table;
						if (t.Description.ToLower().Equals(description.ToLower()))
							return t;
					}
				}
				return null;
			}
			catch
			{
				return null;
			}
		}

		/// <summary>
		/// The checks run in a fixed order: firmware (unless the skip flag is set), registration,
		/// resource checksum, data checksum, then login. The first failing check shows its screen
		/// and stops. Because DataSynchNeeded also loads data and seeds Zone and PriceList, login
		/// is reached only after that has run.
		/// </summary>
		internal void PerformPoweron(PowerOnEventArgs e)
		{
			if (!AppStatic.GetSkipFirmwareCheck(false) && !FirmwareUpToDate())
			{
				ShowFirmwareNotUpToDate();
				return;
			}

			if (!DeviceAllowed())
			{
				ShowDeviceNotRegistered();
				return;
			}

			if (ResSynchNeeded())
			{
				// The flag passed is true only when the device connected over USB.
				ShowSynchResourcesForm(e.ConnectionType == ConnectionType.PortUsb);
				return;
			}

			if (DataSynchNeeded())
			{
				ShowSynchDataForm(null);
				return;
			}

			SetStringTable();
			ShowLoginForm(null);
		}

		internal void SetStringTable()
		{
			_device.Data.SetStringTable(AppData.RecordSets[AppDefinitions.RDF_STRING_LIST]);
		}

		/// <summary>
		/// The application's resource CRC is registered first, then the absolute value of the
		/// device's checksum is compared with the manager's. A device value of -1234 against 1234
		/// counts as equal, so no synch is needed.
		/// </summary>
		internal bool ResSynchNeeded()
		{
			ChecksumManager.Instance.SetAppResourcesChecksum(_device, AppStatic.CurrentCrcResources);
			return !(Math.Abs(Sol.ResourceChecksum) == ChecksumManager.Instance.GetResourcesChecksum(_device));
		}


		/// <summary>
		/// InitData runs first, because the first zone and the first price list become the
		/// defaults. Both lists must be non-empty. The data checksum is compared by absolute value,
		/// as for resources.
		/// </summary>
		internal bool DataSynchNeeded()
		{
			AppData.InitData();

			Zone = AppData.MapZones[0];
			_theme = AppStatic.GetTheme(_device);
			PriceList = AppData.PriceLists[0];

			int sentdatacrc = Math.Abs(Sol.DataChecksum);
			int mydatacrc = ChecksumManager.Instance.GetDataChecksum(_device);

			return !(sentdatacrc == mydatacrc);
		}

		/// <summary>
		/// The serial's string form must appear in the allowed list for MFE terminals.
		/// </summary>
		private bool DeviceAllowed()
		{
			return AppStatic.HAMainObject.AllowedTerminals(GeriTerminalType.Mfe).Contains(_device.SerialNumber.ToString());
		}

		/// <summary>
		/// The check passes when the required version is not greater than the device's, so an exact
		/// match passes.
		/// </summary>
		private bool FirmwareUpToDate()
		{
			return AppStatic.GetMinimumRequiredFirmware().CompareTo(_device.Version) <= 0;
		}
	}
}
