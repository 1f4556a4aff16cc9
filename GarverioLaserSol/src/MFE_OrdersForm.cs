/*
 * Runs the table-ordering screen: lstPlates lists the plates of the current category, or a
 * favourites panel laid over it, and tapping one adds an Order row to lstOrders. That list is a
 * tree. Top rows are dishes, and their children are variations, menu components or mix components.
 * Cell gestures on a row change its amount, sequence, description or price. Most edits act on
 * _selectedOrderItem, which is set both by gestures and by AddOrderToOrdersList. New orders take
 * _insertSequence, and rows below _currentSequence count as sent. Every action that opens another
 * form first calls UnregisterEventHandlers, and the ShowAfter* entry points call Show again.
 */
using Garverio.LaserSol.Metadata;
using ORDERMAN.OmanDRV.Devices;
using ORDERMAN.OmanDRV.Hermes;
using ORDERMAN.OmanDRV.Hermes.Data;
using ORDERMAN.OmanDRV.Hermes.Forms;
using System;
using System.Collections.Generic;

namespace Garverio.LaserSol
{
	internal class MFE_OrdersForm : MFE_BaseForm
	{
		/// <summary>
		/// Overlay with the same bounds as lstPlates. It is only created when FavouritesList has
		/// entries at construction, so every user checks it for null.
		/// </summary>
		private Panel _favPanel;

		/// <summary>
		/// Category whose plates fill lstPlates. Null means the root listing, loaded from
		/// RDF_PLATES_DEFAULT.
		/// </summary>
		private Category _currentCategory;

		/// <summary>
		/// Sequence the table has reached, read from CurrentHATableInfo.Sequence. Orders with a
		/// lower sequence are treated as sent: they are hidden unless _showSentSequences is set,
		/// and they are locked against sequence and amount edits.
		/// </summary>
		private int _currentSequence;

		/// <summary>
		/// Sequence given to new orders whose plate has no DefaultSeq. The button handlers keep it
		/// in the range 0 to 9, wrapping from 9 back to 0.
		/// </summary>
		private int _insertSequence;

		/// <summary>
		/// Row that amount, sequence, price, description, fax and variation edits apply to. The
		/// gesture handlers and AddOrderToOrdersList set it, and InitForm resets it to null.
		/// </summary>
		private ListItem _selectedOrderItem;

		/// <summary>
		/// Device setting read in InitForm. When false, LoadOrderListItems hides orders below
		/// _currentSequence.
		/// </summary>
		private bool _showSentSequences;

		/// <summary>
		/// Makes LoadOrderListItems move the list down for btnShowSentOrders only once per load.
		/// LoadOrders clears it before each load.
		/// </summary>
		private bool _sentOrdersButtonShown;

		/// <summary>
		/// When true, the NO_PRINT record definitions are used, which add a print-icon cell: cell 3
		/// for dishes and cell 2 for variations.
		/// </summary>
		private bool _showNoPrintColumn;

		private Button btn0;

		private Button btnCatPrior;

		private Button btnCatVar;

		private Button btnC;

		private Button btnFavourites;

		private Button btnCurrentSequence;

		private Button btnCategory;

		private Button btnShowSentOrders;

		private Button btn1;

		private Button btn2;

		private Button btn3;

		private Button btn4;

		private Button btn5;

		private Button btnInsertSequence;

		private Button btn6;

		private Button btn9;

		private Button btn8;

		private Button btn7;

		private List lstPlates;

		private Button btnPriceList;

		private Button btnPrint;

		private Button btnCancel;

		private Button btnConfirm;

		private List lstOrders;

		private Button btnFunctions;

		private Button btnSettings;

		private Button btnView;

		private Button btnTableBill;

		private Button btnSearchPlate;

		private Button btnOpenCardReader;

		/// <summary>
		/// Bounds passed to SwitchItemsPerRow when btnView toggles how many plates lstPlates shows
		/// per row.
		/// </summary>
		private int _maxColumns = 2;

		private int _minColumns = 1;

		/// <summary>
		/// Digit buttons plus btnC. InitButtons stores each button's value in its Tag: the digit,
		/// or -1 for a clear button.
		/// </summary>
		private List<Button> _btnsNumPad;

		/// <summary>
		/// Card bound to the bill. Null means no card. UpdateCardInfo and btnPrint_Click test
		/// TransponderId and CardType before treating it as present.
		/// </summary>
		private CardInfo _cardInfo;

		/// <summary>
		/// Digits typed on the mini numpad, at most two. GetMiniNumpadAmount reads them and, by
		/// default, clears them.
		/// </summary>
		private string _miniNumpadString = string.Empty;

		/// <summary>
		/// SetupFavourites runs in the constructor and reads lstPlates' bounds and btnCatPrior's
		/// width, so those controls must be usable as soon as the base constructor has run.
		/// </summary>
		public MFE_OrdersForm(IHermesDevice device) : base(device)
		{
			SetupFavourites();
		}

		/// <summary>
		/// Wires the handlers that stay attached for the form's whole life. The five buttons in
		/// RegisterEventHandlers are attached and detached separately, because those are disabled
		/// while another form is open. btnCategory shares btnCatPrior_Click, so tapping the
		/// category title also steps up a level.
		/// </summary>
		protected override void OnLoad()
		{
			base.OnLoad();
			Shown += new EventHandler(MFE_OrdersForm_Shown);
			lstPlates.CellButtonClick += new EventHandler<ListCellButtonClickEventArgs>(lstPlates_CellButtonClick);
			lstPlates.CellRegionClick += new EventHandler<ListCellRegionClickEventArgs>(lstPlates_CellRegionClick);
			btnCatPrior.Click += new EventHandler(btnCatPrior_Click);
			btnCategory.Click += new EventHandler(btnCatPrior_Click);
			btnView.Click += new EventHandler(btnView_Click);
			btnFavourites.Click += new EventHandler(btnFavourites_Click);
			btnInsertSequence.Gesture += new EventHandler<ButtonGestureEventArgs>(btnInsertSequence_Gesture);
			btnCurrentSequence.Gesture += new EventHandler<ButtonGestureEventArgs>(btnCurrentSequence_Gesture);
			lstOrders.CellRegionGesture += new EventHandler<ListCellRegionGestureEventArgs>(lstOrders_CellRegionGesture);
			lstOrders.CellGesture += new EventHandler<ListCellGestureEventArgs>(lstOrders_CellGesture);
			lstOrders.CellButtonClick += new EventHandler<ListCellButtonClickEventArgs>(lstOrders_CellButtonClick);
			btnFunctions.Click += new EventHandler(btnFunctions_Click);
			btnTableBill.Click += new EventHandler(btnTableBill_Click);
			btnSettings.Click += new EventHandler(btnSettings_Click);
			btnShowSentOrders.Click += new EventHandler(btnShowSentOrders_Click);
			btnOpenCardReader.Click += new EventHandler(btnOpenCardReader_Click);
			InitButtons();
		}

		/// <summary>
		/// Detaches the removable handlers before passing the card, table, price list and current
		/// rows to the card form. ShowAfterOrdersCardSelection then applies the chosen card.
		/// </summary>
		private void btnOpenCardReader_Click(object sender, EventArgs e)
		{
			UnregisterEventHandlers();
			OrdersList ordersFromListBox = GetOrdersFromListBox();
			AppCore.ShowOrdersCardForm(this, _cardInfo, AppCore.Table, AppCore.PriceList, ordersFromListBox);
		}

		private void btnSearchPlate_Click(object sender, EventArgs e)
		{
			SearchPlate();
		}

		private void SearchPlate()
		{
			UnregisterEventHandlers();
			AppCore.ShowPlateSearchForm(this);
		}

		private void btnShowSentOrders_Click(object sender, EventArgs e)
		{
			LoadOrders(null, true);
		}

		/// <summary>
		/// Derives each button's value from its caption. A digit caption such as "7" parses to 7. A
		/// caption that does not parse, as btnC's presumably does, gets -1, which
		/// SetMiniNumpadValue treats as clear.
		/// </summary>
		private void InitButtons()
		{
			_btnsNumPad = new List<Button>(new Button[] { btn0, btn1, btn2, btn3, btn4, btn5, btn6, btn7, btn8, btn9, btnC });
			for (int i = 0; i < _btnsNumPad.Count; i++)
			{
				int result;
				if (!int.TryParse(_btnsNumPad[i].Text, out result))
				{
					result = -1;
				}
				_btnsNumPad[i].Tag = result;
				_btnsNumPad[i].Click += new EventHandler(btnMiniNumPad_Click);
			}
		}

		private void ShowSummary(bool showDetails, bool showPrices)
		{
			UnregisterEventHandlers();
			OrdersList ordersFromListBox = GetOrdersFromListBox();
			AppCore.ShowBillSummaryForm(this, "RIEPILOGO CONTO", ordersFromListBox, showDetails, showPrices);
		}

		/// <summary>
		/// Builds the bill total from the stored orders for the table plus only those list rows
		/// whose IdMovTav is not positive. Rows that carry a stored id are therefore taken from the
		/// stored list alone.
		/// </summary>
		private void ShowTotal()
		{
			OrdersList orders = AppData.GetOrders(AppData.CurrentHATableInfo.TableId);
			orders.AppendOrders(GetOrdersFromListBox(true));
			AppData.ShowBillTotal(AppCore.Table, orders, AppCore.PriceList);
		}

		private void btnMiniNumPad_Click(object sender, EventArgs e)
		{
			int tagValue = (int)(sender as Button).Tag;
			SetMiniNumpadValue(tagValue);
		}

		/// <summary>
		/// Appends a digit and keeps only the last two. Pressing 1, 2, 3 gives "1", then "12", then
		/// "123", which is cut to "23". A -1 tag empties the string.
		/// </summary>
		private void SetMiniNumpadValue(int tagValue)
		{
			if (tagValue == -1)
			{
				_miniNumpadString = string.Empty;
				return;
			}
			_miniNumpadString += tagValue;
			if (_miniNumpadString.Length > 2)
			{
				_miniNumpadString = _miniNumpadString.Substring(1);
			}
		}

		/// <summary>
		/// The base result gates the local changes, so these five buttons are attached only when
		/// the base call reports success. Removing a new delegate for the same method detaches the
		/// earlier one, because delegates compare equal by target and method.
		/// </summary>
		public void RegisterEventHandlers()
		{
			if (!base.RegisterEventHandlers())
			{
				return;
			}
			btnPrint.Click += new EventHandler(btnPrint_Click);
			btnConfirm.Click += new EventHandler(btnConfirm_Click);
			btnCancel.Click += new EventHandler(btnCancel_Click);
			btnCatVar.Click += new EventHandler(btnCatVar_Click);
			btnSearchPlate.Click += new EventHandler(btnSearchPlate_Click);
		}

		public void UnregisterEventHandlers()
		{
			if (!base.UnregisterEventHandlers())
			{
				return;
			}
			btnPrint.Click -= new EventHandler(btnPrint_Click);
			btnConfirm.Click -= new EventHandler(btnConfirm_Click);
			btnCancel.Click -= new EventHandler(btnCancel_Click);
			btnCatVar.Click -= new EventHandler(btnCatVar_Click);
			btnSearchPlate.Click -= new EventHandler(btnSearchPlate_Click);
		}

		/// <summary>
		/// Runs when the form is displayed. It applies the theme and numpad layout, refreshes the
		/// card button from the stored _cardInfo, and re-enables the removable buttons.
		/// </summary>
		private void MFE_OrdersForm_Shown(object sender, EventArgs e)
		{
			this.SetTheme(AppCore.Theme);
			SetMiniNumpadVisible();
			UpdateCardInfo(_cardInfo);
			RegisterEventHandlers();
		}

		/// <summary>
		/// The plate list is 175 px tall with the numpad shown and 200 px without it. The height is
		/// only assigned when it actually changes.
		/// </summary>
		private void SetMiniNumpadVisible()
		{
			bool showMiniNumpad = AppStatic.GetShowMiniNumpad(Device, true);
			foreach (Button button in _btnsNumPad)
			{
				button.SetVisible(showMiniNumpad);
			}
			int plateListHeight = (showMiniNumpad ? 175 : 200);
			if (lstPlates.Height != plateListHeight)
			{
				lstPlates.Height = plateListHeight;
			}
		}

		/// <summary>
		/// Does nothing unless the R_AbilitaSottoConti parameter is set. With unsent or changed
		/// rows, it first asks for confirmation and lets MessageBoxChangeBillReference open the
		/// same popup on Ok.
		/// </summary>
		private void btnTableBill_Click(object sender, EventArgs e)
		{
			if (!AppCore.AppData.HaParameters.GetAsBool("R_AbilitaSottoConti"))
			{
				return;
			}
			if (OrderIsChanged(lstOrders.Group))
			{
				AppCore.ShowMessageBox("Annullare le modifiche e cambiare sottoconto?", CustomMessageBoxType.Warning, CustomMessageBoxButtons.OkCancel, MessageBoxChangeBillReference);
				return;
			}
			OrdersList orders = AppData.GetOrders(AppCore.Table.Id);
			if (orders != null)
			{
				List<string> billReferencesList = AppStatic.GetBillReferences(orders);
				AppCore.ShowBillReferencePopup(this, billReferencesList, EditMode.Edit);
			}
		}

		private void MessageBoxChangeBillReference(object sender, CustomMessageBoxDialogResult dialogResult, object state, EventArgs e)
		{
			if (dialogResult == CustomMessageBoxDialogResult.Ok)
			{
				OrdersList orders = AppData.GetOrders(AppCore.Table.Id);
				if (orders != null)
				{
					List<string> billReferencesList = AppStatic.GetBillReferences(orders);
					AppCore.ShowBillReferencePopup(this, billReferencesList, EditMode.Edit);
				}
			}
		}

		/// <summary>
		/// Saves the old description in DescriptionDB before replacing it, and shows the new text
		/// in cell 1 as a StringManager id. It returns without showing the form when no row is
		/// selected.
		/// </summary>
		internal void ShowAfterChangeDescription(string description)
		{
			if (_selectedOrderItem == null)
			{
				return;
			}
			object stringID = StringManager.Instance.GetStringID(description);
			_selectedOrderItem.Cells[1].SetValue(stringID);
			Order order = _selectedOrderItem.Tag as Order;
			order.DescriptionDB = order.Description;
			order.Description = description;
			Show();
		}

		internal void ShowAfterAmountEdit(double value)
		{
			if (_selectedOrderItem == null)
			{
				return;
			}
			Order selectedOrder = _selectedOrderItem.Tag as Order;
			SetAmount(selectedOrder, value);
			Show();
		}

		internal void ShowAfterPriceEdit(decimal value)
		{
			if (_selectedOrderItem == null)
			{
				return;
			}
			(_selectedOrderItem.Tag as Order).Price = value;
			Show();
		}

		/// <summary>
		/// Adds a cover-charge order only when a charge is configured and at least one cover is
		/// chosen. If the charge id is missing from CoverChargeList, a local Plate is built with
		/// that id. The form is shown in every case.
		/// </summary>
		internal void ShowAfterSelectCoverCharge(int selectedAmount)
		{
			int currentCoverCharge = AppData.HAObj.GetCurrentCoverCharge();
			if (currentCoverCharge > 0 && selectedAmount > 0)
			{
				Plate plate = AppData.CoverChargeList.GetPlateById(currentCoverCharge);
				if (plate == null)
				{
					plate = new Plate(-1, -1, currentCoverCharge, 0, "Coperto", "Coperto", variation: false, 0, isMenu: false, PlateMixMode.Unset, 0, "", askPrice: false, 0.0, 0.0);
				}
				Order order = AppStatic.CreateOrderFromPlate(plate, selectedAmount, string.Empty, _insertSequence, AppCore.Table.CurrentBillRef);
				AddOrderToOrdersList(order);
			}
			Show();
		}

		private void lstOrders_CellButtonClick(object sender, ListCellButtonClickEventArgs e)
		{
			SwitchPrintImage(e.Item);
		}

		/// <summary>
		/// Updates NoPrint and the icon on this row, then on every descendant recursively, so a
		/// dish and its variations always share the print state. The cell is only written when its
		/// value actually changes.
		/// </summary>
		private void SetPrintImage(ListItem listItem, bool showPrintIcon)
		{
			Order order = listItem.Tag as Order;
			order.NoPrint = !showPrintIcon;
			int index = (order.Plate.IsVariation ? 2 : 3);
			if (showPrintIcon)
			{
				if (listItem.Cells[index].Value == null)
				{
					listItem.Cells[index].Value = Device.Resources.Images[(int)AppImages.TablePrint];
				}
			}
			else if (listItem.Cells[index].Value != null)
			{
				listItem.Cells[index].Value = null;
			}
			foreach (ListItem child in listItem.ChildGroup)
			{
				SetPrintImage(child, showPrintIcon);
			}
		}

		/// <summary>
		/// Flips NoPrint on the row's order and then pushes the new state down the subtree through
		/// SetPrintImage.
		/// </summary>
		private void SwitchPrintImage(ListItem listItem)
		{
			Order order = listItem.Tag as Order;
			order.NoPrint = !order.NoPrint;
			SetPrintImage(listItem, !order.NoPrint);
		}

		/// <summary>
		/// Menu plates open the menu form instead of adding a row. The stock check peeks at the
		/// numpad (reset: false) so that AddPlateToOrdersList can still read the same value.
		/// Tapping region 1 of a plate that is not a mix main plate then opens variations for the
		/// row that AddOrderToOrdersList has just selected.
		/// </summary>
		private void lstPlates_CellRegionClick(object sender, ListCellRegionClickEventArgs e)
		{
			Plate plate = e.Item.Tag as Plate;
			if (plate.IsMenu)
			{
				ShowPlateMenuForm(plate);
				return;
			}
			if (!AppData.CheckStockInfo(plate, GetMiniNumpadAmount(1, reset: false), AppStatic.GetOrders(lstOrders)))
			{
				return;
			}
			AddPlateToOrdersList(plate);
			if (e.Region == 1 && !plate.IsMainPlateMix())
			{
				UnregisterEventHandlers();
				AppCore.ShowVariationsForm(this, _selectedOrderItem.Tag as Order);
			}
		}

		/// <summary>
		/// Variations can only be edited on unsent orders (IdMovTav of 0) that are plain dishes:
		/// not mix main plates, menus or variations.
		/// </summary>
		private void btnCatVar_Click(object sender, EventArgs e)
		{
			if (_selectedOrderItem != null)
			{
				Order order = _selectedOrderItem.Tag as Order;
				if (order.IdMovTav == 0 && !order.Plate.IsMainPlateMix() && !order.Plate.IsMenu && !order.Plate.IsVariation)
				{
					UnregisterEventHandlers();
					AppCore.ShowVariationsForm(this, order);
				}
			}
		}

		/// <summary>
		/// Selects and marks the row first, then reads and clears the numpad for every gesture. On
		/// dish rows only cell 1 reacts: Drag with typed digits sets the amount, and Tap,
		/// DoubleTap, Navigate, SlideLeft and ButtonPress edit the price, edit the description,
		/// show info, attach a fax message and zero the amount respectively.
		/// </summary>
		private void lstOrders_CellGesture(object sender, ListCellGestureEventArgs e)
		{
			_selectedOrderItem = e.Item;
			lstOrders.Mark(e.Item);
			double miniNumpadAmount = GetMiniNumpadAmount(-1);
			Order order = e.Item.Tag as Order;
			if (!order.Plate.IsVariation)
			{
				if (e.CellIndex != 1)
				{
					return;
				}
				switch (e.Gesture.Type)
				{
				case GestureType.Drag:
					if (miniNumpadAmount != -1)
					{
						SetAmount(order, miniNumpadAmount);
					}
					return;
				case GestureType.SlideLeft:
					SetOrderFax();
					return;
				case GestureType.ButtonPress:
					SetAmount(order, 0.0);
					return;
				case GestureType.Navigate:
					ShowOrderInfo();
					return;
				case GestureType.DoubleTap:
					ChangeDescription();
					return;
				case GestureType.Tap:
					EditPrice();
					return;
				}
				return;
			}
			// Variation rows react on any cell, with the same mapping as dish rows, except that
			// Drag only toggles the +/- modifier and only on cell 0.
			switch (e.Gesture.Type)
			{
			case GestureType.Drag:
				if (e.CellIndex == 0)
				{
					ToggleModifier(e.Item);
				}
				break;
			case GestureType.SlideLeft:
				SetOrderFax();
				break;
			case GestureType.ButtonPress:
				SetAmount(order, 0.0);
				break;
			case GestureType.Navigate:
				ShowOrderInfo();
				break;
			case GestureType.DoubleTap:
				ChangeDescription();
				break;
			case GestureType.Tap:
				EditPrice();
				break;
			}
		}

		/// <summary>
		/// Cell 0 holds the modifier text. "+" becomes "-" and anything else becomes "+", after
		/// trimming the padded result. The same string is copied to Order.Modifier.
		/// </summary>
		private void ToggleModifier(ListItem item)
		{
			string modifier = item.Cells[0].ToString();
			item.Cells[0].Value = SwitchModifier(modifier).Trim();
			(item.Tag as Order).Modifier = (string)item.Cells[0].Value;
		}

		private string SwitchModifier(string modifier)
		{
			if (modifier.Contains("+"))
			{
				return " - ";
			}
			return " + ";
		}

		/// <summary>
		/// Handles region gestures on dish rows only; variation rows are ignored. Cell 0 is the
		/// amount: typed digits set it directly, and otherwise region 0 decreases and any other
		/// region increases. Cell 2 is the sequence, with the same split between regions. The
		/// numpad is cleared whatever the gesture.
		/// </summary>
		private void lstOrders_CellRegionGesture(object sender, ListCellRegionGestureEventArgs e)
		{
			int miniNumpadAmount = GetMiniNumpadAmount(-1);
			_selectedOrderItem = e.Item;
			lstOrders.Mark(e.Item);
			Order order = _selectedOrderItem.Tag as Order;
			if (!order.Plate.IsVariation)
			{
				if (e.CellIndex == 0)
				{
					switch (e.Gesture.Type)
					{
					default:
						return;
					case GestureType.Drag:
						// A typed 0 counts as a value here, so dragging with "0" on the pad sets
						// the amount to zero rather than decreasing it.
						if (miniNumpadAmount > -1)
						{
							SetAmount(order, miniNumpadAmount);
						}
						else if (e.Region == 0)
						{
							DecreaseAmount();
						}
						else
						{
							IncreaseAmount();
						}
						return;
					case GestureType.SlideLeft:
						DecreaseAmount();
						return;
					case GestureType.ButtonPress:
						SetAmount(order, 0.0);
						return;
					case GestureType.Navigate:
						ShowOrderInfo();
						return;
					case GestureType.DoubleTap:
						EditAmount();
						return;
					case GestureType.Tap:
						IncreaseAmount();
						return;
					}
				}
				if (e.CellIndex == 2)
				{
					switch (e.Gesture.Type)
					{
					default:
						return;
					case GestureType.Drag:
						if (e.Region == 0)
						{
							if (miniNumpadAmount == -1)
							{
								DecreaseOrderSequence();
								return;
							}
							SetOrderSequence(miniNumpadAmount);
						}
						else if (miniNumpadAmount == -1)
						{
							IncreaseOrderSequence();
						}
						else
						{
							SetOrderSequence(miniNumpadAmount);
						}
						return;
					case GestureType.SlideLeft:
						DecreaseOrderSequence();
						return;
					case GestureType.ButtonPress:
						SetOrderSequence(0);
						return;
					case GestureType.Navigate:
						ShowOrderInfo();
						return;
					case GestureType.DoubleTap:
						EditOrderSequence();
						return;
					case GestureType.Tap:
						// Tap leaves the switch through this break so that it reaches the
						// IncreaseOrderSequence call below.
						break;
					}
					IncreaseOrderSequence();
				}
			}
		}

		/// <summary>
		/// Opens the fax-message form with handlers detached. The overload taking faxData stores
		/// the result on the selected order's ImgData.
		/// </summary>
		private void SetOrderFax()
		{
			UnregisterEventHandlers();
			AppCore.ShowFaxMessageForm(this);
		}

		internal void SetOrderFax(string faxData)
		{
			if (_selectedOrderItem != null)
			{
				(_selectedOrderItem.Tag as Order).ImgData = faxData;
			}
		}

		private void ChangeDescription()
		{
			if (_selectedOrderItem == null)
			{
				return;
			}
			if (AppCore.LoggedWaiter.CheckRight(OperatorRights.EditDescription))
			{
				Order order = _selectedOrderItem.Tag as Order;
				AppCore.ShowDescriptionChange(this, order.Description);
				return;
			}
			AppCore.ShowMessageBox("Utente non abilitato alla modifica della descrizione.", CustomMessageBoxType.Warning, CustomMessageBoxButtons.Ok);
		}

		/// <summary>
		/// Shows description, unit price, quantity and line total. For example, a price of 2.50
		/// with an amount of 3 gives a line total of 7.50. The price comes from GetOrderPrice with
		/// the current price list.
		/// </summary>
		private void ShowOrderInfo()
		{
			if (_selectedOrderItem == null)
			{
				return;
			}
			Order order = _selectedOrderItem.Tag as Order;
			decimal orderPrice = AppData.GetOrderPrice(order, AppCore.PriceList, null);
			double selectedOrderAmount = GetSelectedOrderAmount();
			string text = "";
			text = text + $"{order.Description}" + Environment.NewLine;
			text = text + $"Prezzo unit.: {orderPrice:C}" + Environment.NewLine;
			text = text + $"Quantità: {selectedOrderAmount:F}" + Environment.NewLine;
			text += "---" + Environment.NewLine;
			decimal lineTotal = orderPrice * Convert.ToDecimal(selectedOrderAmount);
			text += $"Totale linea: {lineTotal:C}";
			AppCore.ShowMessageBox(text, CustomMessageBoxType.Info, CustomMessageBoxButtons.Ok, null, wrapText: false);
		}

		/// <summary>
		/// Returns 0 when nothing is selected. Any exception while reading the amount, such as a
		/// Tag that is not an Order, also yields 0.
		/// </summary>
		private double GetSelectedOrderAmount()
		{
			try
			{
				double result = 0.0;
				if (_selectedOrderItem != null)
				{
					Order order = _selectedOrderItem.Tag as Order;
					result = order.Amount;
				}
				return result;
			}
			catch
			{
				return 0.0;
			}
		}

		private void EditOrderSequence()
		{
			AppCore.ShowMessageBox("Funzionalità non attiva in questa versione.", CustomMessageBoxType.Info, CustomMessageBoxButtons.Ok);
		}

		private void SetOrderSequence(int miniNumPadAmount)
		{
			AppCore.ShowMessageBox("Funzionalità non attiva in questa versione.", CustomMessageBoxType.Info, CustomMessageBoxButtons.Ok);
		}

		/// <summary>
		/// Stepping up moves an order below the current sequence straight to it, wraps 9 to 0, and
		/// otherwise adds one. With _currentSequence 3, sequence 1 becomes 3, 3 becomes 4, and 9
		/// becomes 0.
		/// </summary>
		private void IncreaseOrderSequence()
		{
			if (_selectedOrderItem == null)
			{
				return;
			}
			Order order = _selectedOrderItem.Tag as Order;
			if (CheckCanEditOrderSequence(order))
			{
				int sequence = order.Sequence;
				if (sequence < _currentSequence)
				{
					sequence = _currentSequence;
				}
				else if (sequence == 9)
				{
					sequence = 0;
				}
				else
				{
					sequence++;
				}
				UpdateOrderSequence(order, sequence);
			}
		}

		/// <summary>
		/// Refuses only stored orders (IdMovTav &gt; 0) whose sequence lies between 1 and the
		/// current sequence minus one, since those sequences have already been reached.
		/// </summary>
		private bool CheckCanEditOrderSequence(Order selectedOrder)
		{
			if (selectedOrder.IdMovTav > 0 && selectedOrder.Sequence > 0 && selectedOrder.Sequence < _currentSequence)
			{
				return false;
			}
			return true;
		}

		/// <summary>
		/// Stepping down wraps 0 to 9, jumps from the current sequence to 0, and otherwise
		/// subtracts one. With _currentSequence 3, sequence 5 goes to 4, then 3, then 0, then 9.
		/// </summary>
		private void DecreaseOrderSequence()
		{
			if (_selectedOrderItem == null)
			{
				return;
			}
			Order order = _selectedOrderItem.Tag as Order;
			if (CheckCanEditOrderSequence(order))
			{
				int sequence = order.Sequence;
				if (sequence == 0)
				{
					sequence = 9;
				}
				else if (sequence == _currentSequence)
				{
					sequence = 0;
				}
				else
				{
					sequence--;
				}
				UpdateOrderSequence(order, sequence);
			}
		}

		/// <summary>
		/// Writes the new sequence to the order and to cell 2 of _selectedOrderItem, so
		/// selectedOrder must be that row's Tag. The value is copied only to variation children,
		/// not to other child rows.
		/// </summary>
		private void UpdateOrderSequence(Order selectedOrder, int orderSequence)
		{
			if (_selectedOrderItem != null)
			{
				selectedOrder.Sequence = orderSequence;
				_selectedOrderItem.Cells[2].Value = orderSequence.ToString();
				UpdateTemplateOnChange(selectedOrder);
				for (int i = 0; i < _selectedOrderItem.ChildGroup.Count; i++)
				{
					Order order = _selectedOrderItem.ChildGroup[i].Tag as Order;
					if (order.Plate.IsVariation)
					{
						order.Sequence = orderSequence;
					}
				}
			}
		}

		private bool CheckCanEditOrderPrice(Order selectedOrder)
		{
			return AppCore.LoggedWaiter.CheckRight(OperatorRights.EditPrices);
		}

		private bool CheckCanEditOrderDescription(Order selectedOrder)
		{
			return AppCore.LoggedWaiter.CheckRight(OperatorRights.EditDescription);
		}

		/// <summary>
		/// Rules for stored orders: EditAmount permission is needed, and reductions are refused
		/// when there are linked orders unless the new amount is 0 (stored 3 to 2 is refused, 3 to
		/// 0 is allowed). Mix and menu components are refused. For every order, menu pool
		/// components and orders in an earlier sequence are refused.
		/// </summary>
		private bool CheckCanEditOrderAmount(Order selectedOrder, double newAmount)
		{
			if (selectedOrder.IdMovTav > 0 && !AppCore.LoggedWaiter.CheckRight(OperatorRights.EditAmount))
			{
				return false;
			}
			double amountDelta = newAmount - selectedOrder.Amount;
			if (selectedOrder.IdMovTav > 0 && selectedOrder.LinkedOrders.Count > 0 && amountDelta < 0.0 && newAmount != 0.0)
			{
				return false;
			}
			if (selectedOrder.IdMovTav > 0)
			{
				if (selectedOrder.IdMainPMix > 0 || selectedOrder.IdMovMenu > 0)
				{
					return false;
				}
			}
			if (selectedOrder.IdPoolMenu > 0)
			{
				return false;
			}
			if (selectedOrder.Sequence > 0 && selectedOrder.Sequence < _currentSequence)
			{
				return false;
			}
			return true;
		}

		/// <summary>
		/// The next value comes from the displayed cell 0 text, not from Order.Amount, so the two
		/// must agree. Mix components (IdMainPMix &gt; 0) are left alone because their share is
		/// computed by GetAmountCompPMix.
		/// </summary>
		private void IncreaseAmount()
		{
			if (_selectedOrderItem == null)
			{
				return;
			}
			Order order = _selectedOrderItem.Tag as Order;
			if (order.IdMainPMix <= 0)
			{
				double amount = Convert.ToDouble(_selectedOrderItem.Cells[0].Value);
				SetAmount(order, ++amount);
			}
		}

		/// <summary>
		/// Only applies to orders loaded from storage. A changed stored row gets the default or
		/// marked template and its print icon back. An unchanged one returns to the OLD templates
		/// and loses its icon, so the template shows whether a stored row will be sent again.
		/// </summary>
		private void UpdateTemplateOnChange(Order selectedOrder)
		{
			if (_selectedOrderItem == null)
			{
				return;
			}
			if (selectedOrder.IsFromDB)
			{
				if (selectedOrder.IsChanged)
				{
					if (_showNoPrintColumn && selectedOrder.NoPrint)
					{
						SwitchPrintImage(_selectedOrderItem);
					}
					if (_selectedOrderItem.TemplateName == AppDefinitions.TPL_MARKED_OLD)
					{
						_selectedOrderItem.TemplateName = AppDefinitions.TPL_MARKED;
					}
					if (_selectedOrderItem.TemplateName == AppDefinitions.TPL_OLD)
					{
						_selectedOrderItem.TemplateName = AppDefinitions.TPL_DEFAULT;
					}
				}
				else
				{
					if (_showNoPrintColumn && !selectedOrder.NoPrint)
					{
						SwitchPrintImage(_selectedOrderItem);
					}
					if (_selectedOrderItem.TemplateName == AppDefinitions.TPL_MARKED)
					{
						_selectedOrderItem.TemplateName = AppDefinitions.TPL_MARKED_OLD;
					}
					if (_selectedOrderItem.TemplateName == AppDefinitions.TPL_DEFAULT)
					{
						_selectedOrderItem.TemplateName = AppDefinitions.TPL_OLD;
					}
				}
			}
		}

		/// <summary>
		/// The permission check uses the current value, and SetAmount checks again with the
		/// decremented one. An amount already at 0 is not decreased further.
		/// </summary>
		private void DecreaseAmount()
		{
			if (_selectedOrderItem == null)
			{
				return;
			}
			Order order = _selectedOrderItem.Tag as Order;
			if (order.IdMainPMix > 0)
			{
				return;
			}
			double amount = Convert.ToDouble(_selectedOrderItem.Cells[0].Value);
			if (CheckCanEditOrderAmount(order, amount) && amount != 0.0)
			{
				SetAmount(order, --amount);
			}
		}

		/// <summary>
		/// There are three outcomes. Raising a stored order that has child rows adds a clone from
		/// OrderCloning.CreateAmountIncreaseClone, with its linked orders, as new rows. Setting an
		/// unsent order to 0 removes its row. Any other change updates the cell and Amount in
		/// place, and a zero amount also zeros every child. It works on _selectedOrderItem, so
		/// selectedOrder must be that row's Tag.
		/// </summary>
		private void SetAmount(Order selectedOrder, double amount)
		{
			if (selectedOrder == null || !CheckCanEditOrderAmount(selectedOrder, amount))
			{
				return;
			}
			double currentAmount = selectedOrder.Amount;
			if (amount > currentAmount && selectedOrder.IdMovTav > 0 && _selectedOrderItem.ChildGroup.Count > 0)
			{
				Order order = OrderCloning.CreateAmountIncreaseClone(selectedOrder, amount);
				AddOrderAndChildsToOrdersList(order);
			}
			else if (amount == 0.0 && selectedOrder.IdMovTav <= 0)
			{
				_selectedOrderItem.Group.Remove(_selectedOrderItem);
			}
			else
			{
				_selectedOrderItem.Cells[0].Value = amount.ToString();
				selectedOrder.Amount = amount;
				if (amount == 0.0)
				{
					for (int i = 0; i < _selectedOrderItem.ChildGroup.Count; i++)
					{
						ListItem listItem = _selectedOrderItem.ChildGroup[i];
						Order childOrder = listItem.Tag as Order;
						if (childOrder.Amount != 0.0)
						{
							childOrder.Amount = 0.0;
							listItem.Cells[0].Value = amount.ToString();
						}
					}
				}
			}
			UpdateTemplateOnChange(selectedOrder);
		}

		/// <summary>
		/// Adds the order, then its LinkedOrders depth-first. Each child finds its parent row
		/// through GetListItemOwner as AddOrderToOrdersList runs.
		/// </summary>
		private void AddOrderAndChildsToOrdersList(Order order)
		{
			AddOrderToOrdersList(order);
			for (int i = 0; i < order.LinkedOrders.Count; i++)
			{
				Order linkedOrder = order.LinkedOrders[i];
				AddOrderAndChildsToOrdersList(linkedOrder);
			}
		}

		/// <summary>
		/// Tap or double tap asks whether to advance the table's sequence. Other gestures ask
		/// whether to send now, and only when OrderIsChanged finds unsent or changed rows.
		/// </summary>
		private void btnCurrentSequence_Gesture(object sender, ButtonGestureEventArgs e)
		{
			if (e.GestureType == GestureType.DoubleTap || e.GestureType == GestureType.Tap)
			{
				AppCore.ShowMessageBox("Avanzare alla sequenza successiva?", CustomMessageBoxType.Question, CustomMessageBoxButtons.OkCancel, MessageBoxIncreaseCurrentSequence);
			}
			else if (OrderIsChanged(lstOrders.Group))
			{
				AppCore.ShowMessageBox("Inviare subito le comande?", CustomMessageBoxType.Question, CustomMessageBoxButtons.OkCancel, MessageBoxSendCurrentSequence);
			}
		}

		internal void ShowAfterOrdersCardSelection(CardInfo cardInfo, OrdercardDialogResult result)
		{
			Show();
			if (result == OrdercardDialogResult.Ok)
			{
				UpdateCardInfo(cardInfo);
			}
		}

		/// <summary>
		/// Rebuilds all variations of the selected order. Its LinkedOrders and child rows are
		/// cleared, and a fresh Order is made for each choice. That Order takes the plate's
		/// DefaultSeq or else the parent's sequence, and copies the parent's IdMainPMix and
		/// BillRef. Only the last one is marked, and replaceVariation adds each one to
		/// LinkedOrders.
		/// </summary>
		internal void ShowAfterSelectVariations(OrdersList selectedVariations)
		{
			Show();
			if (_selectedOrderItem == null)
			{
				return;
			}
			Order order = _selectedOrderItem.Tag as Order;
			order.LinkedOrders.Clear();
			_selectedOrderItem.ChildGroup.Clear();
			for (int i = 0; i < selectedVariations.Count; i++)
			{
				Order variation = selectedVariations[i];
				Order variationOrder = new Order(variation.Plate, variation.Description, variation.Amount, variation.Modifier, variation.IdMovTav, (variation.Plate.DefaultSeq > 0) ? variation.Plate.DefaultSeq : order.Sequence, 0, 0, "", order.IdMainPMix, 0, AppDefinitions.DEF_PRICE, order.BillRef, false);
				variationOrder.DescriptionDB = variation.DescriptionDB;
				AddOrderToOrdersList(variationOrder, i == selectedVariations.Count - 1, replaceVariation: true);
			}
		}

		/// <summary>
		/// Adds the menu row first and then each component carrying its IdPoolMenu, which makes
		/// GetListItemOwner attach it under the last menu row. Each component's linked orders
		/// follow straight after it, while AddOrderToOrdersList has that component as
		/// _selectedOrderItem.
		/// </summary>
		internal void ShowAfterSelectPlateMenu(Plate plateMenu, OrdersList menuComponents)
		{
			Show();
			if (menuComponents.Count <= 0)
			{
				return;
			}
			int sequence = ((plateMenu.DefaultSeq > 0) ? plateMenu.DefaultSeq : _insertSequence);
			Order order = AppStatic.CreateOrderFromPlate(plateMenu, 1.0, "", sequence, AppCore.Table.CurrentBillRef);
			AddOrderToOrdersList(order);
			for (int i = 0; i < menuComponents.Count; i++)
			{
				int componentSequence = ((menuComponents[i].Plate.DefaultSeq > 0) ? menuComponents[i].Plate.DefaultSeq : _insertSequence);
				Order componentOrder = AppStatic.CreateOrderFromPlate(menuComponents[i].Plate, 1.0, "", componentSequence, menuComponents[i].IdPoolMenu, AppCore.Table.CurrentBillRef);
				AddOrderToOrdersList(componentOrder, mark: false, replaceVariation: true);
				for (int j = 0; j < menuComponents[i].LinkedOrders.Count; j++)
				{
					AddOrderToOrdersList(menuComponents[i].LinkedOrders[j], mark: false);
				}
			}
		}

		internal void ShowAfterPlateSearch(Plate plate)
		{
			Show();
			if (plate != null)
			{
				int sequence = ((plate.DefaultSeq > 0) ? plate.DefaultSeq : _insertSequence);
				Order order = AppStatic.CreateOrderFromPlate(plate, 1.0, "", sequence, AppCore.Table.CurrentBillRef);
				AddOrderToOrdersList(order);
			}
			else
			{
				AppCore.ShowMessageBox("Nessun piatto selezionato.", CustomMessageBoxType.Warning, CustomMessageBoxButtons.Ok);
			}
		}

		internal CardInfo GetCardInfo()
		{
			return _cardInfo;
		}

		internal void ShowBack()
		{
			Show();
		}

		/// <summary>
		/// InitForm reloads sequences, orders and categories, so this is the entry used when a
		/// table is opened, unlike ShowBack, which only redisplays the form.
		/// </summary>
		internal void ShowTable()
		{
			Show();
			InitForm();
			SetMiniNumpadVisible();
		}

		/// <summary>
		/// False when the orders could not be sent; the error has then been shown.
		/// </summary>
		private bool SendCurrentSequence()
		{
			try
			{
				OrdersList orders = AppStatic.GetOrders(lstOrders);
				if (!AppData.SendTableImmediately(AppCore.Table, orders))
					throw new Exception("Impossibile chiudere la sessione sul tavolo.");
				LoadOrders();
				return true;
			}
			catch (Exception ex)
			{
				AppCore.ShowMessageBox($"Errore durante l'invio sequenza del tavolo {AppCore.Table.Id}", CustomMessageBoxType.Warning, CustomMessageBoxButtons.Ok);
				AppStatic.LogManager.Add("Errore durante l'invio sequenza del tavolo {0} [{1}]", AppCore.Table.Id, ex.Message);
				return false;
			}
		}

		/// <summary>
		/// IncreaseSequenceOnTable updates CurrentHATableInfo, and both sequences are read back
		/// from it afterwards. If the call throws, _insertSequence is left at the old current
		/// sequence and the error is shown and logged.
		/// </summary>
		private void IncreaseCurrentSequence()
		{
			try
			{
				OrdersList orders = AppStatic.GetOrders(lstOrders);
				_insertSequence = _currentSequence;
				AppData.IncreaseSequenceOnTable(AppCore.Table, orders);
				_currentSequence = AppData.CurrentHATableInfo.Sequence;
				_insertSequence = AppData.CurrentHATableInfo.ProgrSequence;
				UpdateSequenceButtons();
				LoadOrders();
			}
			catch (Exception ex)
			{
				AppCore.ShowMessageBox($"Errore durante l'avanzamento sequenza del tavolo {AppCore.Table.Id}", CustomMessageBoxType.Warning, CustomMessageBoxButtons.Ok);
				AppStatic.LogManager.Add("Errore durante l'avanzamento sequenza del tavolo {0} [{1}]", AppCore.Table.Id, ex.Message);
			}
		}

		/// <summary>
		/// The current-sequence button shows an "S " prefix; the insert button shows the bare
		/// number.
		/// </summary>
		private void UpdateSequenceButtons()
		{
			btnCurrentSequence.Text = $"S {_currentSequence}";
			btnInsertSequence.Text = _insertSequence.ToString();
		}

		/// <summary>
		/// A long press toggles back through ResetInsertSequence; every other gesture advances.
		/// </summary>
		private void btnInsertSequence_Gesture(object sender, ButtonGestureEventArgs e)
		{
			if (e.GestureType == GestureType.ButtonPress)
			{
				ResetInsertSequence();
			}
			else
			{
				IncreaseInsertSequence();
			}
		}

		/// <summary>
		/// Same stepping as IncreaseOrderSequence. With _currentSequence 2, the insert sequence
		/// goes 0 to 2, then 3, and from 9 to 0.
		/// </summary>
		private void IncreaseInsertSequence()
		{
			if (_insertSequence < _currentSequence)
			{
				_insertSequence = _currentSequence;
			}
			else if (_insertSequence == 9)
			{
				_insertSequence = 0;
			}
			else
			{
				_insertSequence++;
			}
			UpdateSequenceButtons();
		}

		/// <summary>
		/// Toggles between the current sequence and 0. From 2 with current 2 it goes to 0, and from
		/// any other value it returns to the current sequence.
		/// </summary>
		private void ResetInsertSequence()
		{
			if (_insertSequence == _currentSequence)
			{
				_insertSequence = 0;
			}
			else
			{
				_insertSequence = _currentSequence;
			}
			UpdateSequenceButtons();
		}

		private void btnFavourites_Click(object sender, EventArgs e)
		{
			ToggleFavourites();
		}

		/// <summary>
		/// The new visibility is saved per device and form, and InitForm restores it.
		/// </summary>
		private void ToggleFavourites()
		{
			if (_favPanel != null)
			{
				_favPanel.Visible = !_favPanel.Visible;
				AppStatic.SetFavouritesShow(Device, this, _favPanel.Visible);
			}
		}

		private void btnView_Click(object sender, EventArgs e)
		{
			lstPlates.Group.SwitchItemsPerRow(_minColumns, _maxColumns);
			AppStatic.SetItemsPerRow(Device, this, lstPlates);
		}

		/// <summary>
		/// With card support, the card button is 36 px wide and the bill button 128 px, together
		/// the 164 px the bill button takes alone when card support is off. The icon shows a card
		/// as present only with a non-empty TransponderId and a known CardType.
		/// </summary>
		private void UpdateCardInfo(CardInfo cardInfo)
		{
			_cardInfo = cardInfo;
			if (AppCore.IsOrderCardAvailable())
			{
				if (_cardInfo != null && _cardInfo.TransponderId != null && _cardInfo.TransponderId.Bytes.Length != 0 && _cardInfo.CardType != CardType.Unknown)
				{
					btnOpenCardReader.Icon = Device.Resources.Images[(int)AppImages.CardPresent];
				}
				else
				{
					btnOpenCardReader.Icon = Device.Resources.Images[(int)AppImages.CardNotPresent];
				}
				btnOpenCardReader.Width = 36;
				btnTableBill.Width = 128;
				btnOpenCardReader.Enabled = true;
				return;
			}
			btnOpenCardReader.Width = 0;
			btnTableBill.Width = 164;
			btnOpenCardReader.Icon = null;
			btnOpenCardReader.Enabled = false;
		}

		/// <summary>
		/// The sequences must be read before LoadOrders, because LoadOrderListItems compares each
		/// order with _currentSequence. If favourites are saved as shown but none exist, the saved
		/// flag is turned off. The cover-charge prompt appears only when R_GestioneCoperto is set,
		/// the table has no rows and a charge is configured.
		/// </summary>
		private void InitForm()
		{
			try
			{
				_showSentSequences = AppStatic.GetLoadSentSequences(Device, defaultValue: false);
				_insertSequence = AppData.CurrentHATableInfo.ProgrSequence;
				_selectedOrderItem = null;
				_currentSequence = AppData.CurrentHATableInfo.Sequence;
				UpdateCardInfo(null);
				LoadOrders();
				UpdateSequenceButtons();
				SetCategory(null);
				// An empty CurrentBillRef is shown as DEF_MAIN_BILL_REF.
				string text = ((AppCore.Table.CurrentBillRef != string.Empty) ? AppCore.Table.CurrentBillRef : AppDefinitions.DEF_MAIN_BILL_REF);
				btnTableBill.Text = $"TAV {AppCore.Table.Description} - {text}";
				btnPriceList.Text = AppCore.GetPriceListDescription();
				lstPlates.Group.ItemsPerRow = AppStatic.GetItemsPerRow(Device, this, lstPlates, 2);
				bool favouritesShow = AppStatic.GetFavouritesShow(Device, this);
				if (AppCore.AppData.FavouritesList.Count > 0)
				{
					if (_favPanel != null)
					{
						_favPanel.Visible = favouritesShow;
					}
				}
				else if (favouritesShow)
				{
					AppStatic.SetFavouritesShow(Device, this, show: false);
				}
				if (AppData.HaParameters.GetAsBool("R_GestioneCoperto"))
				{
					int currentCoverCharge = AppData.HAObj.GetCurrentCoverCharge();
					if (lstOrders.Group.Count == 0 && currentCoverCharge > 0)
					{
						AppCore.ShowCoverChargeForm(this, "Selezionare il numero dei coperti per il tavolo selezionato.");
					}
				}
			}
			catch (Exception ex)
			{
				AppStatic.LogManager.Add("Si è verificato un errore durante l'inizializzazione del tavolo {0} [{1}]", AppCore.Table.Id, ex.Message);
				AppCore.ShowMessageBox("Si è verificato un errore durante l'inizializzazione del tavolo.", CustomMessageBoxType.Warning, CustomMessageBoxButtons.Ok);
			}
		}

		private void LoadOrders()
		{
			LoadOrders(null, _showSentSequences);
		}

		/// <summary>
		/// Resets the list layout and the _sentOrdersButtonShown flag before reloading, so
		/// LoadOrderListItems can show the sent-orders button again when needed. When orders is
		/// null, the stored orders for the table are used. If those are also null, the list is left
		/// unchanged.
		/// </summary>
		private void LoadOrders(OrdersList orders, bool showSentSequences)
		{
			if (orders == null)
			{
				orders = AppData.GetOrders(AppData.CurrentHATableInfo.TableId);
			}
			if (orders != null)
			{
				lstOrders.Group.Clear();
				_showNoPrintColumn = AppStatic.GetShowNoPrintColumn(Device, defaultValue: false);
				if (_showNoPrintColumn)
				{
					lstOrders.Group.Definition = Device.Resources.RecordDefinitions[AppDefinitions.RDF_ORDERS_NO_PRINT];
				}
				else
				{
					lstOrders.Group.Definition = Device.Resources.RecordDefinitions[AppDefinitions.RDF_ORDERS];
				}
				// The list is reset to top 36 and height 180. When sent orders are hidden,
				// LoadOrderListItems moves it to 56 and 160, keeping the same bottom edge at 216
				// and freeing 20 px for btnShowSentOrders.
				_sentOrdersButtonShown = false;
				btnShowSentOrders.Visible = false;
				lstOrders.Top = 36;
				lstOrders.Height = 180;
				LoadOrderListItems(orders, showSentSequences);
				lstOrders.SelectLastItem();
			}
		}

		private void btnFunctions_Click(object sender, EventArgs e)
		{
			AppCore.ShowOrdersFunctionsPopup();
		}

		private void btnSettings_Click(object sender, EventArgs e)
		{
			if (OrderIsChanged(lstOrders.Group))
			{
				AppCore.ShowMessageBox("Annullare le modifiche e aprire le opzioni?", CustomMessageBoxType.Warning, CustomMessageBoxButtons.OkCancel, MessageBoxSettings);
			}
			else
			{
				AppCore.ShowOrderSettingsPopup();
			}
		}

		private void MessageBoxSettings(object sender, CustomMessageBoxDialogResult dialogResult, object state, EventArgs e)
		{
			if (dialogResult == CustomMessageBoxDialogResult.Ok)
			{
				AppCore.ShowOrderSettingsPopup();
			}
		}

		/// <summary>
		/// Handlers stay detached while the confirmation is open. MessageBoxCancel re-registers
		/// them only if the user declines.
		/// </summary>
		private void btnCancel_Click(object sender, EventArgs e)
		{
			UnregisterEventHandlers();
			if (OrderIsChanged(lstOrders.Group))
			{
				AppCore.ShowMessageBox("Annullare le modifiche e chiudere il tavolo?", CustomMessageBoxType.Warning, CustomMessageBoxButtons.OkCancel, MessageBoxCancel);
			}
			else
			{
				CancelTable();
			}
		}

		private void MessageBoxCancel(object sender, CustomMessageBoxDialogResult dialogResult, object state, EventArgs e)
		{
			if (dialogResult == CustomMessageBoxDialogResult.Ok)
			{
				CancelTable();
			}
			else
			{
				RegisterEventHandlers();
			}
		}

		/// <summary>
		/// Recurses into children before testing the row itself. Any order that is not from
		/// storage, or that is changed, makes the whole table count as changed. An empty group
		/// returns false.
		/// </summary>
		private bool OrderIsChanged(ListGroup group)
		{
			foreach (ListItem item in group)
			{
				if (OrderIsChanged(item.ChildGroup))
				{
					return true;
				}
				Order order = item.Tag as Order;
				if (!order.IsFromDB || order.IsChanged)
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// A failed CancelTable is only logged. The list is still cleared and the tables map shown.
		/// </summary>
		private void CancelTable()
		{
			if (!AppCore.AppData.CancelTable(AppCore.Table))
			{
				string message = $"Errore durante la chiusura del tavolo {AppCore.Table.Id}({AppCore.Table.Description}) in CancelTable(): CancelTable() = false";
				AppStatic.LogManager.Add(message);
			}
			lstOrders.Group.Clear();
			AppCore.ShowTablesMapForm(this);
		}

		/// <summary>
		/// After the map is shown, it is refreshed only when R_MostraSequenzaDaAvanzare is set and
		/// the insert sequence differs from the current one.
		/// </summary>
		private void ShowTablesMapAndRefresh()
		{
			AppCore.ShowTablesMapForm(this);
			if (AppData.HaParameters.GetAsBool("R_MostraSequenzaDaAvanzare") && _currentSequence != _insertSequence)
			{
				AppCore.RefreshTablesMapForm();
			}
		}

		/// <summary>
		/// Incomplete mix plates block closing, and the handlers are re-enabled. Otherwise the map
		/// is shown and the list cleared before OLECloseTable runs. On failure the error is shown
		/// and logged, handlers come back and Device.Transmit is called.
		/// </summary>
		private void btnConfirm_Click(object sender, EventArgs e)
		{
			UnregisterEventHandlers();
			OrdersList ordersFromListBox = GetOrdersFromListBox();
			if (!CheckPMixPlates(ordersFromListBox))
			{
				AppCore.ShowMessageBox("Ipossibile chiudere la sessione, ci sono piatti mix non correttamente inseriti", CustomMessageBoxType.Error, CustomMessageBoxButtons.Ok);
				RegisterEventHandlers();
				return;
			}
			AppCore.HideLoadingForm();
			ShowTablesMapAndRefresh();
			lstOrders.Group.Clear();
			if (!AppData.OLECloseTable(AppCore.Table, ordersFromListBox, false))
			{
				string text = $"Errore durante la chiusura del tavolo {AppCore.Table.Id}({AppCore.Table.Description}) in btnConfirm_Click(): OLECloseTable() = false";
				AppCore.ShowMessageBox(text, CustomMessageBoxType.Warning, CustomMessageBoxButtons.Ok);
				AppStatic.LogManager.Add(text);
				RegisterEventHandlers();
				AppCore.HideLoadingForm();
				Device.Transmit();
			}
		}

		/// <summary>
		/// Checks run in order: print permission, a mandatory card when R_CardObbligatoria is set,
		/// card credit, and then unsent rows, which must be sent before the print popup. Each
		/// refusal re-registers the handlers before returning.
		/// </summary>
		private void btnPrint_Click(object sender, EventArgs e)
		{
			UnregisterEventHandlers();
			if (!AppCore.LoggedWaiter.CheckRight(OperatorRights.PrintBill))
			{
				AppCore.ShowMessageBox("Utente non abilitato per la stampa.", CustomMessageBoxType.Error, CustomMessageBoxButtons.Ok);
				RegisterEventHandlers();
				return;
			}
			bool cardPresent = _cardInfo != null && _cardInfo.TransponderId != null && _cardInfo.TransponderId.Bytes.Length != 0 && _cardInfo.CardType != CardType.Unknown;
			if (AppData.HAObj.GetHABoolParameter("R_CardObbligatoria") && !cardPresent)
			{
				AppCore.ShowMessageBox("Nessuna card associata al conto. Impossibile avviare la stampa.", CustomMessageBoxType.Error, CustomMessageBoxButtons.Ok);
				RegisterEventHandlers();
				return;
			}
			// Credit is compared with the total under the card's own price list after its
			// percentage discount. A total of 50 with Discount 10 needs 45, so AvailableCredit of
			// 40 is refused.
			if (_cardInfo != null && _cardInfo.TransponderId.GetHalfByteEncoding() != 0)
			{
				decimal billTotal = AppData.GetBillTotal(AppCore.Table, AppStatic.GetOrders(lstOrders), AppData.PriceLists.GetPriceListById(_cardInfo.PriceListId));
				decimal discountedTotal = billTotal * (100m - _cardInfo.Discount) / 100m;
				if (_cardInfo.AvailableCredit < discountedTotal)
				{
					AppCore.ShowMessageBox("È stata selezionata una card la cui disponibilità non copre l'importo del conto. Impossibile avviare la stampa.", CustomMessageBoxType.Error, CustomMessageBoxButtons.Ok);
					RegisterEventHandlers();
					return;
				}
			}
			if (OrderIsChanged(lstOrders.Group))
			{
				AppCore.ShowMessageBox("È necessario inviare le comande prima di poter stampare un conto. Inviarle ora?", CustomMessageBoxType.Question, CustomMessageBoxButtons.OkCancel, MessageBoxStartPrint);
				RegisterEventHandlers();
			}
			else
			{
				ShowPrintFunctionsPopup();
			}
		}

		/// <summary>
		/// The print popup opens only if SendCurrentSequence succeeded. On failure its error
		/// message has already been shown.
		/// </summary>
		private void MessageBoxStartPrint(object sender, CustomMessageBoxDialogResult dialogResult, object state, EventArgs e)
		{
			if (dialogResult == CustomMessageBoxDialogResult.Ok)
			{
				AppCore.ShowLoadingForm(LoadingBoxType.Send, "Invio comande", "Invio comande in corso...");
				Device.Transmit();
				bool sent = SendCurrentSequence();
				AppCore.HideLoadingForm();
				if (sent)
					ShowPrintFunctionsPopup();
			}
		}

		private void MessageBoxIgnoreCard(object sender, CustomMessageBoxDialogResult dialogResult, object state, EventArgs e)
		{
			if (dialogResult == CustomMessageBoxDialogResult.Ok)
			{
				ShowPrintFunctionsPopup();
			}
		}

		/// <summary>
		/// The total shown here uses AppCore.PriceList, not the card's price list used for the
		/// credit check. Handlers are registered again once the popup has been shown.
		/// </summary>
		private void ShowPrintFunctionsPopup()
		{
			decimal billTotal = AppData.GetBillTotal(AppCore.Table, AppStatic.GetOrders(lstOrders), AppCore.PriceList);
			string total = $"TOT. {billTotal:C}";
			AppCore.ShowPrintFunctionsPopup(this, total);
			RegisterEventHandlers();
		}

		/// <summary>
		/// Hides the favourites panel if it is open instead of navigating. Otherwise it moves to
		/// the parent category and scrolls to the entry of the category just left. In a child of
		/// "Drinks", for example, it returns to the parent listing and scrolls to "Drinks".
		/// </summary>
		private void btnCatPrior_Click(object sender, EventArgs e)
		{
			Category cat = _currentCategory;
			if (_favPanel != null && _favPanel.Visible)
			{
				ToggleFavourites();
				return;
			}
			if (_currentCategory != null)
			{
				Category categoryById = AppData.Categories.GetCategoryById(_currentCategory.FatherId);
				SetCategory(categoryById);
			}
			CategoryEnsureVisibile(cat);
		}

		/// <summary>
		/// Scrolls the plate list so that the entry whose Tag is a Category with the same
		/// CategoryId is visible. A null category does nothing.
		/// </summary>
		private void CategoryEnsureVisibile(Category category)
		{
			if (category == null)
			{
				return;
			}
			for (int i = 0; i < lstPlates.Group.Count; i++)
			{
				if (lstPlates.Group[i].Tag is Category category2 && category2.CategoryId == category.CategoryId)
				{
					lstPlates.Group[i].FirstVisibleItem();
					break;
				}
			}
		}

		private void lstPlates_CellButtonClick(object sender, ListCellButtonClickEventArgs e)
		{
			Category category = e.Item.Tag as Category;
			SetCategory(category);
		}

		/// <summary>
		/// Variation plates get a "+" modifier. The amount comes from GetNextOrderAmount and the
		/// sequence from the plate's DefaultSeq, or else _insertSequence. The amount or price
		/// editors that follow act on _selectedOrderItem, which AddOrderToOrdersList has just set.
		/// </summary>
		private void AddPlateToOrdersList(Plate plate)
		{
			string modifier = (plate.IsVariation ? "+" : "");
			double amount = GetNextOrderAmount();
			int sequence = ((plate.DefaultSeq > 0) ? plate.DefaultSeq : _insertSequence);
			Order order = AppStatic.CreateOrderFromPlate(plate, amount, modifier, sequence, AppCore.Table.CurrentBillRef);
			AddOrderToOrdersList(order);
			// Weight-sold plates ask for a quantity only when the 2Ext_Palm_Om_AskQuantPiattiAPeso
			// parameter is set. AskPrice is tested only when they do not.
			if (plate.IsWeigthSold() && AppData.HaParameters.GetAsBool("2Ext_Palm_Om_AskQuantPiattiAPeso"))
			{
				EditAmount();
			}
			else if (plate.AskPrice)
			{
				EditPrice();
			}
		}

		private void EditPrice()
		{
			if (_selectedOrderItem == null)
			{
				return;
			}
			Order order = _selectedOrderItem.Tag as Order;
			if (CheckCanEditOrderPrice(order))
			{
				UnregisterEventHandlers();
				decimal currentPrice = AppData.GetOrderPrice(order, AppCore.PriceList, null);
				AppCore.ShowPriceEditForm(this, "Inserire il prezzo per \"" + order.Description + "\"", currentPrice);
			}
		}

		private void EditAmount()
		{
			if (_selectedOrderItem == null)
			{
				return;
			}
			Order order = _selectedOrderItem.Tag as Order;
			// The permission check uses an amount of 1 as the candidate new value. The editor
			// itself starts from the order's current amount.
			if (CheckCanEditOrderAmount(order, 1.0))
			{
				UnregisterEventHandlers();
				AppCore.ShowAmountEditForm(this, "Inserire la quantità per \"" + order.Description + "\"", order.Amount);
			}
		}

		/// <summary>
		/// Returns the typed number or defaultValue when nothing was typed, so -1 from gesture
		/// handlers means "no digits". Typed digits always parse, so result's starting value of 1
		/// never survives. Pass reset: false to read without consuming.
		/// </summary>
		private int GetMiniNumpadAmount(int defaultValue, bool reset = true)
		{
			if (_miniNumpadString.Length > 0)
			{
				int result = 1;
				int.TryParse(_miniNumpadString, out result);
				if (reset)
				{
					_miniNumpadString = string.Empty;
				}
				return result;
			}
			return defaultValue;
		}

		/// <summary>
		/// While the last open mix is incomplete, a new row gets the mix share and the numpad is
		/// not read, so typed digits stay for later. Otherwise the numpad value is consumed,
		/// defaulting to 1.
		/// </summary>
		private double GetNextOrderAmount()
		{
			if (lstOrders.Group.Count > 0)
			{
				int mainPMixIndex = GetMainPMixIndex(lstOrders.Group.Count - 1);
				if (mainPMixIndex >= 0 && !IsCompleteMainPMix(mainPMixIndex))
				{
					return GetAmountCompPMix(mainPMixIndex);
				}
			}
			return GetMiniNumpadAmount(1);
		}

		/// <summary>
		/// Each part gets 1/PlateMixComps rounded to two places, and the last part takes the
		/// remainder. With 3 parts, the first two get 0.33 each and the third gets 1 - 0.66 = 0.34,
		/// so the parts always total 1.
		/// </summary>
		private double GetAmountCompPMix(int mainPMixIndex)
		{
			Order order = lstOrders.Group[mainPMixIndex].Tag as Order;
			double componentAmount = Math.Round(1.0 / order.Plate.PlateMixComps, 2);
			int count = lstOrders.Group[mainPMixIndex].ChildGroup.Count;
			double assignedAmount = 0.0;
			for (int i = 0; i < count; i++)
			{
				assignedAmount += (lstOrders.Group[mainPMixIndex].ChildGroup[i].Tag as Order).Amount;
			}
			if (order.Plate.PlateMixComps - count == 1.0)
			{
				return Math.Round(1.0 - assignedAmount, 2);
			}
			return Math.Round(componentAmount, 2);
		}

		private void MessageBoxCloseError(MessageBoxCloseReason reason, object state)
		{
			AppCore.ShowTablesMapForm(this);
		}

		/// <summary>
		/// Selecting the category already shown is a no-op, so its list position is kept. Plate
		/// records are loaded from RecordSets by formatting RDF_PLATES_PREFIX with the node id.
		/// </summary>
		private void SetCategory(Category category)
		{
			if (_currentCategory != null && category != null && _currentCategory.CategoryId == category.CategoryId)
			{
				return;
			}
			_currentCategory = category;
			lstPlates.Group.Clear();
			if (_currentCategory != null)
			{
				btnCategory.Text = _currentCategory.Description;
				lstPlates.Group.Append(AppData.RecordSets[string.Format(AppDefinitions.RDF_PLATES_PREFIX, _currentCategory.NodeId)]);
			}
			else
			{
				btnCategory.Text = "CATEGORIE";
				lstPlates.Group.Append(AppData.RecordSets[string.Format(AppDefinitions.RDF_PLATES_PREFIX, AppDefinitions.RDF_PLATES_DEFAULT)]);
			}
		}

		/// <summary>
		/// Without favourites the button is hidden and the category buttons shift left to fill its
		/// place. Otherwise a hidden panel with lstPlates' bounds gets one button per favourite.
		/// </summary>
		private void SetupFavourites()
		{
			if (AppData.FavouritesList.Count == 0)
			{
				btnFavourites.Visible = false;
				btnCatPrior.Left = 0;
				btnCategory.Left = btnCatPrior.Width;
				btnCategory.Width = 200;
				return;
			}
			(_favPanel = new Panel(this)).Top = lstPlates.Top;
			_favPanel.Left = lstPlates.Left;
			_favPanel.Height = lstPlates.Height;
			_favPanel.Width = lstPlates.Width;
			_favPanel.Visible = false;
			foreach (Favourite favourites in AppData.FavouritesList)
			{
				CreateButton(favourites);
			}
		}

		/// <summary>
		/// The favourite's rectangle gives the button's position inside the panel. An ImageId above
		/// 0 shows an icon with no text; otherwise the plate's ShortDescription is shown.
		/// </summary>
		private void CreateButton(Favourite favourite)
		{
			if (_favPanel == null)
			{
				return;
			}
			Button button = new Button(_favPanel);
			button.Top = favourite.Rectangle.Y;
			button.Width = favourite.Rectangle.Width;
			button.Left = favourite.Rectangle.X;
			button.Height = favourite.Rectangle.Height;
			if (favourite.ImageId > 0)
			{
				button.Icon = AppStatic.GetImage(Device, favourite.ImageId);
				button.Text = string.Empty;
			}
			else
			{
				button.Text = favourite.Plate.ShortDescription;
			}
			button.Tag = favourite;
			button.Style = AppDefinitions.TPL_DEFAULT10PT;
			button.Click += new EventHandler(btnFav_Click);
		}

		/// <summary>
		/// Menus cannot go into an incomplete mix. The owner of the selected row is checked, so
		/// selecting a mix or one of its parts blocks the menu until the mix has all its parts.
		/// </summary>
		private void ShowPlateMenuForm(Plate plate)
		{
			if (_selectedOrderItem != null)
			{
				ListItem listItemOwner = GetListItemOwner(_selectedOrderItem.Tag as Order);
				if (listItemOwner != null && (listItemOwner.Tag as Order).Plate.IsMainPlateMix() && !IsCompleteMainPMix(listItemOwner))
				{
					AppCore.ShowMessageBox("Impossibile aggiungere un piatto menu ad un piatto mix.", CustomMessageBoxType.Warning, CustomMessageBoxButtons.Ok);
					return;
				}
			}
			AppCore.ShowPlateMenuForm(this, plate);
		}

		/// <summary>
		/// Any exception from adding the favourite is shown to the user instead of escaping the
		/// click handler.
		/// </summary>
		private void btnFav_Click(object sender, EventArgs e)
		{
			try
			{
				Favourite favourite = (sender as Button).Tag as Favourite;
				Plate plate = favourite.Plate;
				if (plate.IsMenu)
				{
					ShowPlateMenuForm(plate);
				}
				else
				{
					AddPlateToOrdersList(plate);
				}
			}
			catch (Exception ex)
			{
				AppCore.ShowMessageBox("Si è verificato un errore: " + ex.Message, CustomMessageBoxType.Error, CustomMessageBoxButtons.Ok);
			}
		}

		/// <summary>
		/// Finds the parent row through GetListItemOwner. A row goes at the top level only when it
		/// has no owner, and a variation with no owner is dropped. The new row is selected when it
		/// is top-level or sits under a menu or mix. A variation under a dish selects the dish, so
		/// following edits keep targeting the dish.
		/// </summary>
		private void AddOrderToOrdersList(Order order, bool mark = true, bool replaceVariation = false)
		{
			try
			{
				ListItem listItem = CreateListItemFromOrder(order);
				ListItem listItemOwner = GetListItemOwner(order);
				Order ownerOrder = null;
				if (listItemOwner != null)
				{
					ownerOrder = listItemOwner.Tag as Order;
					// Mix parts must be plain dishes. The part takes the mix's stored IdMovTav, or
					// 1 while the mix is unsent, so that GetListItemOwner and amount rules see it
					// as a component.
					if (ownerOrder.Plate.IsMainPlateMix())
					{
						if (order.Plate.IsMainPlateMix() || order.Plate.IsMenu || order.Plate.IsVariation)
						{
							return;
						}
						int idMainPMix = 1;
						if (ownerOrder.IdMovTav > 0)
						{
							idMainPMix = ownerOrder.IdMovTav;
						}
						order.IdMainPMix = idMainPMix;
						listItem.Tag = order;
					}
					if (ownerOrder.Plate.IsMenu && (order.Plate.IsMainPlateMix() || order.Plate.IsMenu || order.Plate.IsVariation))
					{
						return;
					}
					// The first child decides the child group's layout: variation definitions,
					// with or without the print column, or else the same definition as the
					// top-level list.
					if (listItemOwner.ChildGroup.Count == 0)
					{
						if (order.Plate.IsVariation)
						{
							if (_showNoPrintColumn)
							{
								listItemOwner.ChildGroup.Definition = Device.Resources.RecordDefinitions[AppDefinitions.RDF_VARIATIONS_NO_PRINT];
							}
							else
							{
								listItemOwner.ChildGroup.Definition = Device.Resources.RecordDefinitions[AppDefinitions.RDF_VARIATIONS];
							}
						}
						else
						{
							listItemOwner.ChildGroup.Definition = lstOrders.Group.Definition;
						}
					}
					listItemOwner.Expand(ExpandCollapseMode.OneLevel);
					// Removes an earlier variation with the same PlateId before adding the new
					// one. The same index is used in LinkedOrders and ChildGroup, so this relies
					// on both being kept in the same order.
					if (replaceVariation)
					{
						for (int i = ownerOrder.LinkedOrders.Count - 1; i >= 0; i--)
						{
							if (ownerOrder.LinkedOrders[i].Plate.IsVariation && ownerOrder.LinkedOrders[i].Plate.PlateId == order.Plate.PlateId)
							{
								ownerOrder.LinkedOrders.RemoveAt(i);
								listItemOwner.ChildGroup.RemoveAt(i);
								break;
							}
						}
						ownerOrder.LinkedOrders.Add(order);
					}
					listItemOwner.ChildGroup.Add(listItem);
					if (_showNoPrintColumn)
					{
						SetPrintImage(listItemOwner, !ownerOrder.NoPrint);
					}
				}
				else if (!order.Plate.IsVariation)
				{
					lstOrders.Group.Add(listItem);
				}
				if (listItemOwner == null || ownerOrder.Plate.IsMenu || ownerOrder.Plate.IsMainPlateMix())
				{
					if (mark)
					{
						listItem.Mark();
					}
					_selectedOrderItem = listItem;
				}
				else
				{
					if (mark)
					{
						listItemOwner.Mark();
					}
					_selectedOrderItem = listItemOwner;
				}
				if (mark)
				{
					listItem.EnsureVisible();
				}
			}
			catch (Exception ex)
			{
				AppCore.ShowMessageBox("Si è verificato un errore: " + ex.Message, CustomMessageBoxType.Error, CustomMessageBoxButtons.Ok);
			}
		}

		private void LoadOrderListItems(OrdersList orders)
		{
			LoadOrderListItems(orders, _showSentSequences);
		}

		/// <summary>
		/// Orders below the current sequence are skipped when sent orders are hidden, together with
		/// their linked orders, and the first one found makes the sent-orders button appear. Only
		/// orders on the table's CurrentBillRef are listed. Linked orders are added straight after
		/// their parent so that they find it as owner.
		/// </summary>
		private void LoadOrderListItems(OrdersList orders, bool showSentSequences)
		{
			for (int i = 0; i < orders.Count; i++)
			{
				Order order = orders[i];
				if (!showSentSequences && order.Sequence < _currentSequence)
				{
					if (!_sentOrdersButtonShown)
					{
						btnShowSentOrders.Visible = true;
						lstOrders.Top = 56;
						lstOrders.Height = 160;
						_sentOrdersButtonShown = true;
					}
				}
				else if (order.BillRef.Equals(AppCore.Table.CurrentBillRef))
				{
					AddOrderToOrdersList(order, mark: false);
					LoadOrderListItems(order.LinkedOrders, showSentSequences);
				}
			}
		}

		/// <summary>
		/// Sent orders find their owner by id: a menu through IdMovMenu, a mix through IdMainPMix,
		/// a variation through IdMainMovTav. Variations of components are searched one level down.
		/// Unsent orders attach to an open mix first (a variation, with no row selected, to its last
		/// part), then to the last menu when IdPoolMenu is set, and variations attach to the
		/// selected dish.
		/// </summary>
		private ListItem GetListItemOwner(Order order)
		{
			if (order.IdMovTav > 0)
			{
				if (order.IdMovMenu > 0)
				{
					for (int i = 0; i < lstOrders.Group.Count; i++)
					{
						if ((lstOrders.Group[i].Tag as Order).IdMovTav == order.IdMovMenu)
						{
							if (order.Plate.IsVariation)
							{
								for (int j = 0; j < lstOrders.Group[i].ChildGroup.Count; j++)
								{
									if ((lstOrders.Group[i].ChildGroup[j].Tag as Order).IdMovTav == order.IdMainMovTav)
									{
										return lstOrders.Group[i].ChildGroup[j];
									}
								}
							}
							else
							{
								return lstOrders.Group[i];
							}
						}
					}
				}
				else if (order.IdMainPMix > 0)
				{
					for (int k = 0; k < lstOrders.Group.Count; k++)
					{
						if ((lstOrders.Group[k].Tag as Order).IdMovTav == order.IdMainPMix)
						{
							if (order.Plate.IsVariation)
							{
								for (int l = 0; l < lstOrders.Group[k].ChildGroup.Count; l++)
								{
									if ((lstOrders.Group[k].ChildGroup[l].Tag as Order).IdMovTav == order.IdMainMovTav)
									{
										return lstOrders.Group[k].ChildGroup[l];
									}
								}
							}
							else
							{
								return lstOrders.Group[k];
							}
						}
					}
				}
				else if (order.Plate.IsVariation)
				{
					for (int m = 0; m < lstOrders.Group.Count; m++)
					{
						if ((lstOrders.Group[m].Tag as Order).IdMovTav == order.IdMainMovTav)
						{
							return lstOrders.Group[m];
						}
					}
				}
			}
			else
			{
				// For unsent orders, an incomplete mix at the end of the list takes priority. A
				// new dish becomes its next part, and a variation goes to the selected row or,
				// with nothing selected, to the mix's last part.
				int mainPMixIndex = GetMainPMixIndex(lstOrders.Group.Count - 1);
				if (mainPMixIndex >= 0 && !IsCompleteMainPMix(mainPMixIndex))
				{
					if (order.Plate.IsVariation)
					{
						if (_selectedOrderItem != null)
						{
							if (!(_selectedOrderItem.Tag as Order).Plate.IsVariation)
							{
								return _selectedOrderItem;
							}
						}
						else if (lstOrders.Group[mainPMixIndex].ChildGroup.Count > 0)
						{
							return lstOrders.Group[mainPMixIndex].ChildGroup[lstOrders.Group[mainPMixIndex].ChildGroup.Count - 1];
						}
					}
					else
					{
						return lstOrders.Group[mainPMixIndex];
					}
				}
				if (order.IdPoolMenu > 0)
				{
					// Components with IdPoolMenu attach to the nearest menu row searching back
					// from the end of the list.
					return lstOrders.Group[GetMainPMenuIndex(lstOrders.Group.Count - 1)];
				}
				if (order.Plate.IsVariation)
				{
					if (_selectedOrderItem != null)
					{
						Order selectedOrder = _selectedOrderItem.Tag as Order;
						// When the selection is the order itself or another variation,
						// FindRootItem climbs to its parent, so successive variations all attach
						// to the same dish. With no selection, the last top-level dish row is
						// used.
						if (selectedOrder == order || selectedOrder.Plate.IsVariation)
						{
							return FindRootItem(_selectedOrderItem);
						}
						if (!selectedOrder.Plate.IsVariation)
						{
							return _selectedOrderItem;
						}
					}
					else
					{
						return lstOrders.Group[GetMainPlateIndex(lstOrders.Group.Count - 1)];
					}
				}
			}
			return null;
		}

		/// <summary>
		/// Searches backwards from refIndex for a menu row and returns -1 when there is none.
		/// </summary>
		private int GetMainPMenuIndex(int refIndex)
		{
			for (int i = refIndex; i >= 0; i--)
			{
				if ((lstOrders.Group[i].Tag as Order).Plate.IsMenu)
				{
					return i;
				}
			}
			return -1;
		}

		/// <summary>
		/// A mix is complete when its child count equals PlateMixComps. Variation children also
		/// count towards this.
		/// </summary>
		private bool IsCompleteMainPMix(ListItem mainPMixItem)
		{
			return mainPMixItem.ChildGroup.Count == (mainPMixItem.Tag as Order).Plate.PlateMixComps;
		}

		private bool IsCompleteMainPMix(int mainPMixIndex)
		{
			// An index outside the list counts as complete, so callers treat "no mix" and "full
			// mix" alike.
			if (mainPMixIndex >= 0 && mainPMixIndex < lstOrders.Group.Count)
			{
				return IsCompleteMainPMix(lstOrders.Group[mainPMixIndex]);
			}
			return true;
		}

		/// <summary>
		/// Finds the nearest mix row at or before refIndex, counting the non-variation top-level
		/// rows after it. If that count equals PlateMixComps it returns -1. For example, [Mix(2),
		/// Dish, Dish] gives -1, while [Mix(2), Dish] gives 0.
		/// </summary>
		private int GetMainPMixIndex(int refIndex)
		{
			int mainPMixIndex = -1;
			int componentCount = 0;
			for (int i = refIndex; i >= 0; i--)
			{
				Order order = lstOrders.Group[i].Tag as Order;
				if (order.Plate.IsMainPlateMix())
				{
					mainPMixIndex = i;
					break;
				}
				if (!order.Plate.IsVariation)
				{
					componentCount++;
				}
			}
			if (mainPMixIndex >= 0 && (lstOrders.Group[mainPMixIndex].Tag as Order).Plate.PlateMixComps == componentCount)
			{
				return -1;
			}
			return mainPMixIndex;
		}

		/// <summary>
		/// For each mix order in the given list, completeness is checked on the lstOrders top-level
		/// row at the same position.
		/// </summary>
		private bool CheckPMixPlates(OrdersList orders)
		{
			for (int i = 0; i < orders.Count; i++)
			{
				if (orders[i].Plate.IsMainPlateMix() && !IsCompleteMainPMix(i))
				{
					return false;
				}
			}
			return true;
		}

		/// <summary>
		/// Returns the last non-variation top-level row at or before refIndex, or -1 when there is
		/// none.
		/// </summary>
		private int GetMainPlateIndex(int refIndex)
		{
			for (int i = refIndex; i >= 0; i--)
			{
				if (!(lstOrders.Group[i].Tag as Order).Plate.IsVariation)
				{
					return i;
				}
			}
			return -1;
		}

		/// <summary>
		/// Returns the parent of a child row, or the child that holds a grandchild. It returns null
		/// for top-level rows and for rows not in the list. The search goes only two levels deep.
		/// </summary>
		private ListItem FindRootItem(ListItem listItem)
		{
			for (int i = 0; i < lstOrders.Group.Count; i++)
			{
				if (lstOrders.Group[i] == listItem)
				{
					return null;
				}
				for (int j = 0; j < lstOrders.Group[i].ChildGroup.Count; j++)
				{
					if (lstOrders.Group[i].ChildGroup[j] == listItem)
					{
						return lstOrders.Group[i];
					}
					for (int k = 0; k < lstOrders.Group[i].ChildGroup[j].ChildGroup.Count; k++)
					{
						if (lstOrders.Group[i].ChildGroup[j].ChildGroup[k] == listItem)
						{
							return lstOrders.Group[i].ChildGroup[j];
						}
					}
				}
			}
			return null;
		}

		/// <summary>
		/// Variation rows hold the modifier, a description id and, with the print column, a print
		/// icon in cell 2. Dish rows hold the amount, a short-description id, the sequence and, for
		/// new orders only, a print icon in cell 3. Orders with an IdMovTav start with the OLD
		/// template.
		/// </summary>
		private ListItem CreateListItemFromOrder(Order order)
		{
			ListItem listItem;
			if (order.Plate.IsVariation)
			{
				if (_showNoPrintColumn)
				{
					listItem = new ListItem(Device.Resources.RecordDefinitions[AppDefinitions.RDF_VARIATIONS_NO_PRINT]);
					listItem.Cells[2].Value = Device.Resources.Images[(int)AppImages.TablePrint];
				}
				else
				{
					listItem = new ListItem(Device.Resources.RecordDefinitions[AppDefinitions.RDF_VARIATIONS]);
				}
				listItem.Cells[0].Value = order.Modifier;
				listItem.Cells[1].Value = StringManager.Instance.GetStringID(order.Description);
			}
			else
			{
				listItem = new ListItem(lstOrders.Group.Definition);
				listItem.Cells[0].Value = order.Amount.ToString();
				listItem.Cells[1].Value = StringManager.Instance.GetStringID(order.Plate.ShortDescription);
				listItem.Cells[2].Value = order.Sequence.ToString();
				if (_showNoPrintColumn && !order.IsFromDB)
				{
					listItem.Cells[3].Value = Device.Resources.Images[(int)AppImages.TablePrint];
				}
			}
			listItem.Tag = order;
			if (order.IdMovTav > 0)
			{
				listItem.TemplateName = AppDefinitions.TPL_OLD;
			}
			return listItem;
		}

		/// <summary>
		/// Dispatches a choice from the functions popup. Sending and advancing ask first through
		/// the same message boxes as the sequence button. Any value not listed here throws.
		/// </summary>
		internal void ShowFunction(OrderFunction function)
		{
			switch (function)
			{
			case OrderFunction.SendSequence:
				AppCore.ShowMessageBox("Inviare subito le comande?", CustomMessageBoxType.Question, CustomMessageBoxButtons.OkCancel, MessageBoxSendCurrentSequence);
				break;
			case OrderFunction.IncreaseSequence:
				AppCore.ShowMessageBox("Avanzare alla sequenza successiva?", CustomMessageBoxType.Question, CustomMessageBoxButtons.OkCancel, MessageBoxIncreaseCurrentSequence);
				break;
			case OrderFunction.SplitBill:
				SplitBill();
				break;
			case OrderFunction.InfoOrder:
				ShowOrderInfo();
				break;
			case OrderFunction.ChangePrice:
				EditPrice();
				break;
			case OrderFunction.ChangeDescription:
				ChangeDescription();
				break;
			case OrderFunction.EditPlateMenu:
				EditPlateMenu();
				break;
			case OrderFunction.AddFaxMessage:
				SetOrderFax();
				break;
			case OrderFunction.ShowTotal:
				ShowTotal();
				break;
			case OrderFunction.ShowSummary:
				ShowSummary(showDetails: false, showPrices: false);
				break;
			case OrderFunction.ShowDetailedSummary:
				ShowSummary(showDetails: true, showPrices: false);
				break;
			case OrderFunction.ShowPricesSummary:
				ShowSummary(showDetails: true, showPrices: true);
				break;
			case OrderFunction.MoveOrder:
				MoveOrder();
				break;
			default:
				throw new Exception($"unknown order function {function}");
			}
		}

		/// <summary>
		/// Only stored, top-level orders can be moved. Unsent orders, variations and menu or mix
		/// components are refused with a message. The form is hidden while the table-select form is
		/// open.
		/// </summary>
		private void MoveOrder()
		{
			if (_selectedOrderItem != null)
			{
				Order order = _selectedOrderItem.Tag as Order;
				if (order.IdMovTav <= 0)
				{
					AppCore.ShowMessageBox("Non è possibile spostare comande non inviate.", CustomMessageBoxType.Warning, CustomMessageBoxButtons.Ok);
				}
				else if (order.Plate.IsVariation)
				{
					AppCore.ShowMessageBox("Non è possibile spostare variazioni.", CustomMessageBoxType.Warning, CustomMessageBoxButtons.Ok);
				}
				else if (order.IdMovMenu > 0)
				{
					AppCore.ShowMessageBox("Non è possibile spostare componenti di piatti menu.", CustomMessageBoxType.Warning, CustomMessageBoxButtons.Ok);
				}
				else if (order.IdMainPMix > 0)
				{
					AppCore.ShowMessageBox("Non è possibile spostare componenti di piatti mix.", CustomMessageBoxType.Warning, CustomMessageBoxButtons.Ok);
				}
				else
				{
					AppCore.ShowTableSelectForm(this, AppCore.Table, order, TableSelectType.MoveOrder);
					Hide();
				}
			}
			else
			{
				AppCore.ShowMessageBox("Nessuna comanda selezionata.", CustomMessageBoxType.Warning, CustomMessageBoxButtons.Ok);
			}
		}

		internal void ShowReload()
		{
			LoadOrders();
			Show();
		}

		/// <summary>
		/// If the move left the table with no orders, the table is closed with an empty list and
		/// the tables map is shown. Otherwise the list is reloaded.
		/// </summary>
		internal void ShowAfterMoveOrder()
		{
			OrdersList orders = AppData.GetOrders(AppCore.Table.Id);
			if (orders != null && orders.Count > 0)
			{
				ShowReload();
				return;
			}
			UnregisterEventHandlers();
			AppCore.ShowTablesMapFormAfterFreeTable(this);
			if (!AppData.OLECloseTable(AppCore.Table, new OrdersList(), false))
			{
				string message = $"Errore durante la chiusura del tavolo {AppCore.Table.Id}({AppCore.Table.Description}) in ShowAfterMoveOrder(): OLECloseTable() = false";
				AppCore.ShowMessageBox(message, CustomMessageBoxType.Warning, CustomMessageBoxButtons.Ok);
				AppStatic.LogManager.Add(message);
			}
			lstOrders.Group.Clear();
		}

		/// <summary>
		/// The loading box is shown and transmitted before the sequence work and hidden afterwards.
		/// IncreaseCurrentSequence shows its own error.
		/// </summary>
		private void MessageBoxIncreaseCurrentSequence(object sender, CustomMessageBoxDialogResult dialogResult, object state, EventArgs e)
		{
			if (dialogResult == CustomMessageBoxDialogResult.Ok)
			{
				AppCore.ShowLoadingForm(LoadingBoxType.Send, "Avanzamento sequenza", "Avanzamento sequenza in corso...");
				Device.Transmit();
				IncreaseCurrentSequence();
				AppCore.HideLoadingForm();
			}
		}

		private void MessageBoxSendCurrentSequence(object sender, CustomMessageBoxDialogResult dialogResult, object state, EventArgs e)
		{
			if (dialogResult == CustomMessageBoxDialogResult.Ok)
			{
				AppCore.ShowLoadingForm(LoadingBoxType.Send, "Invio comande", "Invio comande in corso...");
				Device.Transmit();
				SendCurrentSequence();
				AppCore.HideLoadingForm();
			}
		}

		private void EditPlateMenu()
		{
			AppStatic.LogManager.Add("Modifica piatto menu non implementata.");
		}

		/// <summary>
		/// Handlers are re-enabled while the send question is open. MessageBoxShowSplitBill opens
		/// the split form only if sending succeeds.
		/// </summary>
		private void SplitBill()
		{
			UnregisterEventHandlers();
			if (OrderIsChanged(lstOrders.Group))
			{
				AppCore.ShowMessageBox("È necessario inviare le comande prima di poter passare al conto separato. Inviarle ora?", CustomMessageBoxType.Question, CustomMessageBoxButtons.OkCancel, MessageBoxShowSplitBill);
				RegisterEventHandlers();
			}
			else
			{
				AppCore.ShowOrderSplitForm(this, ShowOrderSplitFormMode.SplitBill);
			}
		}

		private void MessageBoxShowSplitBill(object sender, CustomMessageBoxDialogResult dialogResult, object state, EventArgs e)
		{
			if (dialogResult == CustomMessageBoxDialogResult.Ok)
			{
				AppCore.ShowLoadingForm(LoadingBoxType.Send, "Invio comande", "Invio comande in corso...");
				Device.Transmit();
				bool sent = SendCurrentSequence();
				AppCore.HideLoadingForm();
				if (sent)
					AppCore.ShowOrderSplitForm(this, ShowOrderSplitFormMode.SplitBill);
			}
		}

		internal OrdersList GetOrdersFromListBox()
		{
			return GetOrdersFromListBox(onlyNewOrders: false);
		}

		/// <summary>
		/// Walks backwards so that RemoveAt does not shift items still to be checked. With
		/// onlyNewOrders set, only rows without a positive IdMovTav are kept.
		/// </summary>
		internal OrdersList GetOrdersFromListBox(bool onlyNewOrders)
		{
			OrdersList ordersList = AppStatic.GetOrders(lstOrders);
			if (onlyNewOrders)
			{
				for (int i = ordersList.Count - 1; i >= 0; i--)
				{
					if (ordersList[i].IdMovTav > 0)
					{
						ordersList.RemoveAt(i);
					}
				}
			}
			return ordersList;
		}

		protected override string GetResourceFormName()
		{
			return "MFE_OrdersForm";
		}
	}
}
