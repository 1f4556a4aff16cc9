/*
 * Popup for renaming the table's current bill reference on the handheld, using an on-screen
 * keyboard whose layout is remembered per device. The caller passes the starting text through
 * Show(string). The Shown handler then applies the theme and keyboard, selects the text and wires
 * the postback and cancel handlers through the base class's registration call. On postback, an
 * accepted name is stored and the orders form opened; otherwise the handlers are rewired so the
 * user can edit again. Both hiding and postback write the active layout back for the device.
 */
using Garverio.LaserSol.Metadata;
using Garverio.Utils;
using ORDERMAN.OmanDRV.Hermes;
using ORDERMAN.OmanDRV.Hermes.Forms;
using System;

namespace Garverio.LaserSol {
    internal class MFE_ChangeBillRefDescriptionPopup : MFE_BasePopupNew {
        #region Properties

        /// <summary>
        /// Layout the keyboard shows now. It is read from the device setting on each show, changed
        /// by the layout button, and written back when the popup is hidden or after postback.
        /// </summary>
        KeyboardMode currentKeyboardLayout;

        #endregion Properties

        #region Controls

        Button btnCancel;
        Button btnConfirm;
        Keyboard keybInput;
        Textbox txtDescription;
        Button btnKeybLayout;

        #endregion Controls


        /// <summary>
        /// MFE_ChangeBillRefDescription
        /// </summary>
        /// <param name="device">
        ///    Oggetto che rappresenta il palmare acceso.    
        /// </param>
        public MFE_ChangeBillRefDescriptionPopup(IHermesDevice device)
            : base(device) {
        }

        /// <summary>
        ///   Caricamento.
        /// </summary>        
        protected override void OnLoad() {
            base.OnLoad();

            // registrazione eventi form
            Shown += MFE_ChangeBillRefDescriptionPopup_Shown;
            Hidden += MFE_ChangeBillRefDescriptionPopup_Hidden;

            // registrazione eventi widgets
            btnKeybLayout.Click += btnKeybLayout_Click;

            // Starting value only; Shown replaces it with the layout saved for the device.
            currentKeyboardLayout = KeyboardMode.AlphaUpper;            
        }

        /// <summary>
        ///   Evento occorrente quando viene mostrato il form.
        /// </summary>        
        private void MFE_ChangeBillRefDescriptionPopup_Shown(object sender, EventArgs e) {
            // impostazioni visualizzazione
            this.SetTheme(AppCore.Theme);
            keybInput.SetDefinition(AppCore.KeyboardDefinition);

            // impostazioni tastiera
            currentKeyboardLayout = AppStatic.GetKeyboardMode(Device, KeyboardMode.AlphaUpper);
            keybInput.EnableLayout(currentKeyboardLayout);

            // caricamento dati
            AppCore.SelectTextBoxContent(this, txtDescription);            

            // registrazione eventi widgets            
            RegisterEventHandlers();
        }

        /// <summary>
        /// Runs on every hide, including cancel, so the layout chosen here carries over to the next
        /// keyboard form on this device.
        /// </summary>
        private void MFE_ChangeBillRefDescriptionPopup_Hidden(object sender, EventArgs e) {
            AppStatic.SetKeyboardMode(Device, currentKeyboardLayout);
        }

        /// <summary>
        ///   Registrazione eventi widgets.
        /// </summary>        
        private void RegisterEventHandlers() {            
            // When the base call returns false, postback and cancel are not wired here. This
            // method and UnregisterEventHandlers together decide whether they are live.
            if (!base.RegisterEventHandlers()) return;
            // registrazione eventi form
            PostbackComplete += MFE_ChangeBillRefDescriptionPopup_PostbackComplete;
            // registrazione eventi widgets
            btnCancel.Click += btnCancel_Click;
        }

        /// <summary>
        ///   Deregistrazione eventi widgets.
        /// </summary>
        private void UnregisterEventHandlers() {
            if (!base.UnregisterEventHandlers()) return;
            // deregistrazione eventi form
            PostbackComplete -= MFE_ChangeBillRefDescriptionPopup_PostbackComplete;
            // deregistrazione eventi widgets
            btnCancel.Click -= btnCancel_Click;
        }

        /// <summary>
        /// Annullamento selezione.
        /// </summary>

        private void btnCancel_Click(object sender, EventArgs e) {
            // Handlers are removed before hiding, so later clicks or postbacks no longer reach
            // this popup.
            UnregisterEventHandlers();

            Hide();
        }

        private void MFE_ChangeBillRefDescriptionPopup_PostbackComplete(object sender, EventArgs e) {
            // deregistrazione eventi widgets
            UnregisterEventHandlers();

            // imposta modalità tastiera
            AppStatic.SetKeyboardMode(Device, currentKeyboardLayout);

            // impostazioni
            string refDesc = txtDescription.Text.Trim();

            // Empty text and the two reserved bill reference names are rejected. For example, "
            // " trims to length 0 and falls to the else branch.
            if (refDesc.Length > 0 && refDesc != AppDefinitions.DEF_MAIN_BILL_REF && refDesc != AppDefinitions.DEF_NEW_BILL_REF)
            {
                // Only an accepted name reaches the shared table state, and then the orders form
                // is shown for that table.
                AppCore.Table.CurrentBillRef = refDesc;
                AppCore.ShowOrdersForm(this, AppCore.Table);
            }
            else
            {
                // Rewires the handlers removed at the top so the next confirm is handled again,
                // while the popup stays open with the rejected text.
                RegisterEventHandlers();
            }
        }

        /// <summary>
        /// Text is set before Show, so the Shown handler selects the new description.
        /// </summary>
        internal void Show(string description) {// impostazioni visualizzazione            
            this.txtDescription.Text = description;
            this.Show();
        }

        private void btnKeybLayout_Click(object sender, EventArgs e) {
            // Cycles AlphaUpper to AlphaLower to Numeric to SpecialChar. SpecialChar, or any other
            // value, hits default and returns to AlphaUpper.
            switch (currentKeyboardLayout) {
                case KeyboardMode.AlphaUpper:
                    currentKeyboardLayout = KeyboardMode.AlphaLower; break;

                case KeyboardMode.AlphaLower:
                    currentKeyboardLayout = KeyboardMode.Numeric; break;

                case KeyboardMode.Numeric:
                    currentKeyboardLayout = KeyboardMode.SpecialChar; break;

                default:
                    currentKeyboardLayout = KeyboardMode.AlphaUpper; break;
            }

            keybInput.EnableLayout(currentKeyboardLayout);
        }

        /// <summary>
        /// Returns the class name as this form's resource form name for the base class.
        /// </summary>
        protected override string GetResourceFormName() {
            return "MFE_ChangeBillRefDescriptionPopup";
        }                
    }
}
