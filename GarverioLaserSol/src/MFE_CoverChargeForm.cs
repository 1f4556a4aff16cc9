/*
 * Asks for the number of covers on a numeric keyboard before the orders form is shown. Show(info)
 * reads the two cover settings from the parameters and sizes the buttons before showing. Shown
 * resets the value to 1 and selects it. On postback the text is parsed into the count, which is
 * refused when covers are mandatory and the count is not positive. Cancel is ignored whenever
 * covers are mandatory.
 */
using Garverio.LaserSol.Metadata;
using Garverio.Utils;
using ORDERMAN.OmanDRV.Hermes;
using ORDERMAN.OmanDRV.Hermes.Forms;
using System;

namespace Garverio.LaserSol {
    internal class MFE_CoverChargeForm : MFE_BaseForm {
        #region Properties

        /// <summary>
        /// Both flags are refreshed on every Show and then read by the postback and cancel
        /// handlers.
        /// </summary>
        bool _coverChargeEnabled;
        bool _coverChargeMandatory;

        #endregion Properties

        #region Controls

        Label lblTitle;
        Button btnCancel;
        Button btnConfirm;
        Keyboard keybInput;
        Label lblInfo;
        Textbox txtValue;

        #endregion Controls


        /// <summary>
        /// MFE_CoverCharge
        /// </summary>
        /// <param name="device">
        ///    Oggetto che rappresenta il palmare acceso.    
        /// </param>
        public MFE_CoverChargeForm(IHermesDevice device)
            : base(device) {
        }

        /// <summary>
        ///   Caricamento.
        /// </summary>        
        protected override void OnLoad() {
            base.OnLoad();

            // registrazione eventi form
            Shown += MFE_CoverChargeForm_Shown;
            PostbackComplete += MFE_CoverChargeForm_PostbackComplete;
            // registrazione eventi widgets
            btnCancel.Click += btnCancel_Click;
        }

        /// <summary>
        ///   Evento occorrente quando viene mostrato il form.
        /// </summary>        
        private void MFE_CoverChargeForm_Shown(object sender, EventArgs e) {
            // impostazioni visualizzazione
            this.SetTheme(AppCore.Theme);
            keybInput.SetDefinition(AppCore.KeyboardDefinition);

            // impostazioni tastiera
            keybInput.EnableLayout(KeyboardMode.Numeric);

            // caricamento dati
            txtValue.Text = "1";
            AppCore.SelectTextBoxContent(this, txtValue);
        }

        /// <summary>
        /// Visualizzazione dialog.
        /// </summary>        
        internal void Show(string info) {
            // lettura parametri
            _coverChargeEnabled = AppData.HaParameters.GetAsBool("R_GestioneCoperto");
            _coverChargeMandatory = AppData.HaParameters.GetAsBool("R_CopertoObbligatorio");

            // impostazioni visualizzazione
            lblInfo.SetText(StringsUtils.WrapText(info, 30));
            // Only when covers are both enabled and mandatory does confirm stretch over the full
            // 272-pixel width, with cancel at zero width. Otherwise each button takes half, 136
            // pixels, with confirm on the right.
            if (_coverChargeEnabled && _coverChargeMandatory) {
                btnConfirm.Left = 0;
                btnConfirm.Width = 272;
                btnCancel.Width = 0;
            }
            else {
                btnConfirm.Left = 136;
                btnConfirm.Width = 136;
                btnCancel.Width = 136;
            }
            this.Show();
        }

        private void MFE_CoverChargeForm_PostbackComplete(object sender, EventArgs e) {
            int coverCharge = 0;
            // Non-numeric text such as "" or "abc" becomes 0, which the mandatory check then
            // rejects.
            if (!int.TryParse(txtValue.Text, out coverCharge)) coverCharge = 0;

            // When covers are not mandatory, 0 or a negative count passes straight through to the
            // orders form.
            if (_coverChargeMandatory && coverCharge <= 0) {
                AppCore.ShowMessageBox("L'inserimento dei coperti è obbligatorio.", CustomMessageBoxType.Warning, CustomMessageBoxButtons.Ok);
                return;
            }

            AppCore.ShowOrdersFormAfterCoverCharge(this, coverCharge);
        }

        /// <summary>
        /// Annullamento selezione.
        /// </summary>
        private void btnCancel_Click(object sender, EventArgs e) {
            // Depends only on the mandatory flag, so cancel does nothing even when cover handling
            // is not enabled and the button is visible.
            if (_coverChargeMandatory) return;
            AppCore.ShowOrdersFormBack(this);
        }

        protected override string GetResourceFormName() {
            return "MFE_CoverChargeForm";
        }       
    }
}
