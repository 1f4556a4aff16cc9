/*
 * Numeric entry form for a price. Show(info, value) puts the wrapped info text and current value
 * on screen with the value selected. A postback then checks the entered value: a negative value is
 * refused with a warning, and any other is returned to the orders form. Cancel returns to the
 * orders form without a value.
 */
using ORDERMAN.OmanDRV.Hermes;
using ORDERMAN.OmanDRV.Hermes.Forms;
using System;

namespace Garverio.LaserSol
{
    internal class MFE_PriceEditorForm : MFE_BaseForm
    {
        #region Widgets

        private Label lblTitle;

        private Button btnCancel;

        private Button btnConfirm;

        private Label lblInfo;

        private Textbox txtValue;

        private Keyboard keybInput;

        #endregion Widgets

        #region Constructor

        public MFE_PriceEditorForm(IHermesDevice device)
            : base(device)
        {
        }

        #endregion Constructor

        #region Event Handlers

        protected override void OnLoad()
        {
            base.OnLoad();

            this.Shown += MFE_PriceEditorForm_Shown;
            PostbackComplete += MFE_PriceEditorForm_PostbackComplete;
            // Only Cancel has a click handler; the entered price is handled in PostbackComplete.
            this.btnCancel.Click += this.btnCancel_Click;
        }

        #endregion Event Handlers

        #region Private methods

        private void MFE_PriceEditorForm_Shown(object sender, EventArgs e)
        {
            this.SetTheme(this.AppCore.Theme);
            this.keybInput.SetDefinition(this.AppCore.KeyboardDefinition);
            // The keyboard definition is loaded on every Shown before the numeric layout is
            // enabled.
            this.keybInput.EnableLayout(KeyboardMode.Numeric);
        }

        internal void Show(string info, decimal value)
        {
            // The info text is wrapped with a width of 30 by StringsUtils.WrapText.
            this.lblInfo.SetText(Garverio.Utils.StringsUtils.WrapText(info, 30));
            // ToString and the TryParse below both use the current culture, so an unchanged value
            // parses back to the same number.
            this.txtValue.Text = value.ToString();
            this.AppCore.SelectTextBoxContent(this, this.txtValue);
            this.Show();
        }

        private void btnCancel_Click(object sender, EventArgs e)
        {
            // torna indietro alla selezione
            AppCore.ShowOrdersFormBack(this);
        }
        private void MFE_PriceEditorForm_PostbackComplete(object sender, EventArgs e)
        {
            decimal tmpPrice;
            // Text that fails to parse, such as "" or "abc", becomes 0, which passes the sign
            // check and is returned as a price of 0.
            if (!decimal.TryParse(this.txtValue.Text, out tmpPrice))
            {
                tmpPrice = default(decimal);
            }

            // controlla che sia positivo
            if (tmpPrice < decimal.Zero)
            {
                AppCore.ShowMessageBox("Impossibile inserire un valore negativo.", CustomMessageBoxType.Warning, CustomMessageBoxButtons.Ok);
            }
            else
            {
                this.AppCore.ShowOrdersFormAfterPriceEdit(this, tmpPrice);
            }
        }
        #endregion Private methods

        #region Base override

        protected override string GetResourceFormName()
        {
            return nameof(MFE_PriceEditorForm);
        }
        #endregion Base override

    }
}
