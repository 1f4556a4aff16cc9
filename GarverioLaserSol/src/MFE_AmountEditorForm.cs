/*
 * Numeric entry form for an amount. Show fills in the wrapped info text and the current value,
 * selects the text box content and displays the form; when shown, it applies the theme, the
 * keyboard definition and the numeric layer. On postback, a negative amount raises a warning and
 * keeps the form open, and any other value goes to AppCore with the amount. Cancel returns to the
 * orders form.
 */
using ORDERMAN.OmanDRV.Hermes;
using ORDERMAN.OmanDRV.Hermes.Forms;
using System;
using Garverio.Utils;

namespace Garverio.LaserSol
{
    internal class MFE_AmountEditorForm : MFE_BaseForm
    {
        #region Fields

        Label lblTitle;
        Button btnCancel;
        Button btnConfirm;
        Label lblInfo;
        Textbox txtValue;
        Keyboard keybInput;

        #endregion

        #region Constructors

        public MFE_AmountEditorForm(IHermesDevice device)
            : base(device)
        {
        }

        #endregion

        #region Methods

        protected override void OnLoad()
        {
            base.OnLoad();

            this.Shown += MFE_AmountEditorForm_Shown;
            this.PostbackComplete += MFE_AmountEditorForm_PostbackComplete;

            btnCancel.Click += btnCancel_Click;
        }

        private void MFE_AmountEditorForm_Shown(object sender, EventArgs e)
        {
            this.SetTheme(AppCore.Theme);
            keybInput.SetDefinition(AppCore.KeyboardDefinition);
            keybInput.EnableLayout(KeyboardMode.Numeric);
        }

        /// <summary>
        /// Mostra la maschera.
        /// </summary>
        internal void Show(string info, double value)
        {
            lblInfo.SetText(StringsUtils.WrapText(info, 30));
            // The value is written with the current culture, which is the same culture that
            // double.TryParse reads on postback.
            txtValue.Text = value.ToString();

            AppCore.SelectTextBoxContent(this, txtValue);

            Show();
        }

        void btnCancel_Click(object sender, EventArgs e)
        {
            AppCore.ShowOrdersFormBack(this);
        }

        void MFE_AmountEditorForm_PostbackComplete(object sender, EventArgs e)
        {
            // When the text does not parse, TryParse leaves amount at 0, the negative check is
            // skipped, and 0 is passed on as the edited amount.
            if (double.TryParse(txtValue.Text, out var amount) && amount < 0)
            {
                AppCore.ShowMessageBox("Impossibile inserire un valore negativo.", CustomMessageBoxType.Warning, CustomMessageBoxButtons.Ok);
                return;
            }

            AppCore.ShowOrdersFormAfterAmountEdit(this, amount);
        }

        protected override string GetResourceFormName()
        {
            return "MFE_AmountEditorForm";
        }

        #endregion
    }
}
