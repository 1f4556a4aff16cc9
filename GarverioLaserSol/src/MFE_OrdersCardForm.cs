/*
 * Reads a customer order card and previews whether that card can pay the current bill. Setup
 * builds the form's own card info and stores the table, price list and orders. Shown registers the
 * handlers, draws the info and turns on the reader. Results from the shared OrderCard reader
 * replace the card data. The form is left either through Cancel or through PostbackComplete. Both
 * paths remove the handlers, turn off the reader and call AppCore.ShowAfterCardOrdersSelection. If
 * the device cannot use order cards, OnLoad reports an error and cancels straight away.
 */
using Garverio.LaserSol.Metadata;
using Garverio.Utils;
using ORDERMAN.OmanDRV.Hermes;
using ORDERMAN.OmanDRV.Hermes.Forms;
using ORDERMAN.OmanDRV.Hermes.Ordercard;
using System;

namespace Garverio.LaserSol
{
    internal class MFE_OrdersCardForm : MFE_BaseForm
    {
        /// <summary>
        /// Setup builds a new CardInfo here instead of keeping the caller's reference. The field is
        /// not null until PostbackComplete sets it to null for an Unknown card.
        /// </summary>
        private CardInfo _cardInfo;
        /// <summary>
        /// Holds the name of the last failed read result, and is cleared on Shown and after a
        /// successful read.
        /// </summary>
        private string _lastErrorMessage;
        /// <summary>
        /// The table, price list and orders must all be set before payment information can be
        /// calculated.
        /// </summary>
        private Table _table;
        private PriceList _priceList;
        private OrdersList _orders;

        private Button btnTitle;
        private Button btnConfirm;
        private Button btnCancel;
        private PaintTouch imgBox;
        private Button btnReadCard;
        private Button btnClearData;
        private Label lblCardInfo;
        private Label lblPaymentInfo;

        #region ** constructors **

        public MFE_OrdersCardForm(IHermesDevice device)
            : base(device)
        {
            // Shown is hooked in the constructor, so it is attached once for each instance.
            Shown += new EventHandler(MFE_OrdersCardForm_Shown);

            _table = null;
            _priceList = null;
            _orders = null;
        }

        void ShowReceivingImage(bool show)
        {
            // The area is always cleared, and the 100x100 radio image is drawn only when show is
            // true.
            imgBox.Clear();

            if (show)
                imgBox.DrawImage(Device.Resources.Images[(int)AppImages.Radio], 0, 0, 100, 100);
        }

        #endregion

        #region ** event handlers **

        void MFE_OrdersCardForm_Shown(object sender, EventArgs e)
        {
            this.SetTheme(AppCore.Theme);

            RegisterEventHandlers();

            _lastErrorMessage = "";

            UpdateCardInfoBox();

            EnableCardReader();
        }

        private void SetupOrderCard()
        {
            // This runs from OnLoad, before Shown registers any handlers. The message is shown and
            // the selection is then closed with Cancel and no card.
            if (!AppCore.IsOrderCardAvailable())
            {
                AppCore.ShowMessageBox(
                    "L'utilizzo delle ordercards è disponibile solo sui dispositivi Sol+.",
                    CustomMessageBoxType.Error,
                    CustomMessageBoxButtons.Ok);

                UnregisterEventHandlers();

                DisableCardReader();

                AppCore.ShowAfterCardOrdersSelection(this, null, OrdercardDialogResult.Cancel);
            }
        }

        #endregion

        #region ** MFE_BaseForm override **

        protected override void OnLoad()
        {
            base.OnLoad();

            SetupOrderCard();
        }

        #endregion

        #region ** properties **

        internal void Setup(CardInfo cardInfo, Table table, PriceList priceList, OrdersList orders)
        {
            // A null argument becomes an empty card, so the read-result handler can call Reset
            // without a null check.
            if (cardInfo != null)
                _cardInfo = new CardInfo(cardInfo);
            else
                _cardInfo = new CardInfo();

            _table = table;
            _priceList = priceList;
            _orders = orders;
        }

        #endregion

        #region ** private methods **

        private void EnableCardReader()
        {
            AppCore.EnableOrderCard(true);

            ShowReceivingImage(true);
        }

        private void DisableCardReader()
        {
            AppCore.EnableOrderCard(false);

            ShowReceivingImage(false);
        }

        private void RegisterEventHandlers()
        {
            if (!base.RegisterEventHandlers())
                return;

            // PostbackComplete is the confirming exit path that returns the card with Ok.
            PostbackComplete += new EventHandler(MFE_OrdersCardForm_PostbackComplete);
            btnCancel.Click += new EventHandler(btnCancel_Click);
            btnReadCard.Click += new EventHandler(BtnReadCard_Click);
            btnClearData.Click += new EventHandler(BtnClearData_Click);

            // This subscribes to a reader event owned by AppCore.Sol, so it must be removed on
            // every exit or later reads would still reach this form.
            AppCore.Sol.OrderCard.ResultReceived += new EventHandler<ResultEventArgs>(OrderCard_ResultReceived);
        }

        private void UnregisterEventHandlers()
        {
            if (!base.UnregisterEventHandlers())
                return;

            PostbackComplete -= new EventHandler(MFE_OrdersCardForm_PostbackComplete);
            btnCancel.Click -= new EventHandler(btnCancel_Click);
            btnReadCard.Click -= new EventHandler(BtnReadCard_Click);
            btnClearData.Click -= new EventHandler(BtnClearData_Click);

            AppCore.Sol.OrderCard.ResultReceived -= new EventHandler<ResultEventArgs>(OrderCard_ResultReceived);
        }

        #endregion

        #region ** events handlers **

        void BtnClearData_Click(object sender, EventArgs e)
        {
            if (_cardInfo != null)
                _cardInfo.Reset();

            UpdateCardInfoBox();
        }

        void BtnReadCard_Click(object sender, EventArgs e)
        {
            EnableCardReader();
        }

        void MFE_OrdersCardForm_PostbackComplete(object sender, EventArgs e)
        {
            UnregisterEventHandlers();

            DisableCardReader();

            // A card whose type is still Unknown is passed on as null, so the caller receives no
            // card.
            if (_cardInfo != null && _cardInfo.CardType == CardType.Unknown)
                _cardInfo = null;

            AppCore.ShowAfterCardOrdersSelection(this, _cardInfo, OrdercardDialogResult.Ok);
        }

        void btnCancel_Click(object sender, EventArgs e)
        {
            UnregisterEventHandlers();

            DisableCardReader();

            AppCore.ShowAfterCardOrdersSelection(this, null, OrdercardDialogResult.Cancel);
        }

        void UpdateCardInfoBox()
        {
            // Both labels and the payment style are reset first, so every call rebuilds the text
            // from scratch.
            lblCardInfo.Text = "";
            lblPaymentInfo.Text = "";
            lblPaymentInfo.Style = AppDefinitions.TPL_DEFAULT;

            if (_cardInfo != null)
            {
                String customerInfo;
                switch (_cardInfo.CardType)
                {
                    case CardType.Promotional:
                        customerInfo = "Promozionale";
                        break;
                    case CardType.CompanyCredit:
                        customerInfo = "Aziendale a credito";
                        break;
                    case CardType.CompanyPrepaid:
                        customerInfo = "Aziendale prepagata";
                        break;
                    case CardType.PrivateCredit:
                        customerInfo = "Privata a credito";
                        break;
                    case CardType.PrivatePrepaid:
                        customerInfo = "Privata prepagata";
                        break;
                    case CardType.CompanyCreditAndPrepaid:
                        customerInfo = "Aziendale a credito/prepagata";
                        break;
                    case CardType.Unknown:
                    default:
                        customerInfo = "Tipologia non riconosciuta";
                        break;
                }

                String maxChargeStr, creditStr;
                // decimal.MaxValue stands for no limit. Any other value is formatted as currency
                // in the current culture.
                maxChargeStr = (_cardInfo.MaxCharge == decimal.MaxValue) ? "Nessun limite" : String.Format("{0:C}", _cardInfo.MaxCharge);
                creditStr = (_cardInfo.AvailableCredit == decimal.MaxValue) ? "Nessun limite" : String.Format("{0:C}", _cardInfo.AvailableCredit);

                // The transponder ID is shown twice: once as its half-byte encoding and once as an
                // integer.
                lblCardInfo.Text += "ID card: " + _cardInfo.TransponderId.GetHalfByteEncoding().ToString() +
                    "\r\nID reale: " + _cardInfo.TransponderId.GetIntValue().ToString() +
                    "\r\n***\r\nTitolare: " + _cardInfo.CustomerName +
                    "\r\nTipo: " + customerInfo +
                    "\r\nAddebito max: " + maxChargeStr +
                    "\r\nResiduo: " + creditStr + "\r\n";

                if (_table != null && _priceList != null && _orders != null)
                {
                    // The bill is priced with the card's own price list, looked up by PriceListId.
                    // _priceList only has to be non-null for this block to run.
                    var cardPriceList = AppData.PriceLists.GetPriceListById(_cardInfo.PriceListId);
                    var total = AppData.GetBillTotal(_table, _orders, cardPriceList);
                    // For example, a total of 40.00 with Discount 10 gives 40 × 90 / 100 = 36.00.
                    // With Discount 0 the result equals the total and the discounted line is left
                    // out.
                    var discTotal = total * (100 - _cardInfo.Discount) / 100;

                    lblPaymentInfo.Text += "Totale conto: " + String.Format("{0:C}", total) + "\r\n";
                    if (_cardInfo.Discount > 0)
                        lblPaymentInfo.Text += "Totale scontato: " + String.Format("{0:C}", discTotal) + "\r\n";

                    // The check uses the discounted total. Unlimited credit (decimal.MaxValue)
                    // always passes. Otherwise a transponder ID above zero shows the not-possible
                    // message, and zero or below is shown as no card present.
                    if (_cardInfo.AvailableCredit >= discTotal)
                    {
                        lblPaymentInfo.Text += "Utilizzo della card di pagamento POSSIBILE\r\n";
                        lblPaymentInfo.Style = AppDefinitions.TPL_LIGHTBLUE;
                    }
                    else if (_cardInfo.TransponderId.GetIntValue() > 0)
                    {
                        lblPaymentInfo.Text += "Utilizzo della card di pagamento NON POSSIBILE\r\n";
                        lblPaymentInfo.Style = AppDefinitions.TPL_ORANGE;
                    }
                    else
                    {
                        lblPaymentInfo.Text += "Card non presente\r\n";
                        lblPaymentInfo.Style = AppDefinitions.TPL_DEFAULT;
                    }
                }
                else
                {
                    lblPaymentInfo.Text += "Impossibile calcolare le informazioni di pagamento.\r\n";
                }
            }
            else
            {
                lblCardInfo.Text = "Nessuna carta letta";
            }
        }

        void OrderCard_ResultReceived(object sender, ResultEventArgs e)
        {
            // The receiving icon goes away on any result. The Read button calls EnableCardReader
            // to show it again.
            ShowReceivingImage(false);

            // A successful read sets the transponder bytes on an emptied card. The rest of the card
            // data is then filled in from application data using that ID.
            if (e.Result == ResultEventArgs.ReadOrdercardResult.Success)
            {
                _cardInfo.Reset();
                _cardInfo.TransponderId.Bytes = e.TransponderId;

                UpdateCardInfoData();

                _lastErrorMessage = "";
            }
            else
            {
                // A failed read clears the card, so no data of a card read before stays.
                _cardInfo.Reset();

                _lastErrorMessage = e.Result.ToString();
            }

            UpdateCardInfoBox();
        }
        
        void UpdateCardInfoData()
        {
            // Passed by ref, so AppData may replace the CardInfo instance itself rather than only
            // fill it.
            AppData.UpdateOrdersCardInfo(ref _cardInfo);
        }

        protected override string GetResourceFormName()
        {
            return "MFE_OrdersCardForm";
        }
        #endregion
    }
}
