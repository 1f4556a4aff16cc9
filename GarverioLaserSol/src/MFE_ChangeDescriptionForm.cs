/*
 * Full-screen form for editing a description with the on-screen keyboard, then returning to the
 * form that opened it. Show(previousForm, description) fills the textbox and remembers the caller
 * before showing. Shown applies the theme, restores the device's saved keyboard layout and selects
 * the text. All handlers are wired once in OnLoad, so they stay live for the form's whole life. On
 * postback, a non-empty trimmed description goes to AppCore together with the previous form.
 * Cancel returns to that form without changes, and hiding saves the keyboard layout for the
 * device.
 */
using ORDERMAN.OmanDRV.Hermes;
using ORDERMAN.OmanDRV.Hermes.Forms;
using System;

namespace Garverio.LaserSol {
    internal class MFE_ChangeDescriptionForm : MFE_BaseForm {
        #region Properties

        KeyboardMode currentKeyboardLayout;
        /// <summary>
        /// Form to return to on confirm or cancel; it is set only through Show.
        /// </summary>
        public Form PreviousForm { get; private set; }

        #endregion Properties

        #region Controls

        Button btnTitle;
        Button btnCancel;
        Button btnConfirm;
        Keyboard keybInput;
        Textbox txtDescription;
        Button btnKeybLayout;

        #endregion Controls


        /// <summary>
        /// MFE_ChangeDescription
        /// </summary>
        /// <param name="device">
        ///    Oggetto che rappresenta il palmare acceso.    
        /// </param>
        public MFE_ChangeDescriptionForm(IHermesDevice device)
            : base(device) {
        }

        /// <summary>
        ///   Caricamento.
        /// </summary>        
        protected override void OnLoad() {
            base.OnLoad();

            // registrazione eventi form
            Shown += MFE_ChangeDescriptionForm_Shown;
            Hidden += MFE_ChangeDescriptionForm_Hidden;
            // Wired once here and never removed, so every postback is handled, including repeated
            // attempts.
            PostbackComplete += MFE_ChangeDescriptionForm_PostbackComplete;
            // registrazione eventi widgets
            btnCancel.Click += btnCancel_Click;
            btnKeybLayout.Click += btnKeybLayout_Click;

            currentKeyboardLayout = KeyboardMode.AlphaUpper;
        }

        /// <summary>
        ///   Evento occorrente quando viene mostrato il form.
        /// </summary>        
        private void MFE_ChangeDescriptionForm_Shown(object sender, EventArgs e) {
            // impostazioni visualizzazione
            this.SetTheme(AppCore.Theme);
            keybInput.SetDefinition(AppCore.KeyboardDefinition);
            // impostazioni tastiera
            currentKeyboardLayout = AppStatic.GetKeyboardMode(Device, KeyboardMode.AlphaUpper);
            keybInput.EnableLayout(currentKeyboardLayout);

            // caricamento dati
            AppCore.SelectTextBoxContent(this, txtDescription);
        }

        private void MFE_ChangeDescriptionForm_Hidden(object sender, EventArgs e) {
            AppStatic.SetKeyboardMode(Device, currentKeyboardLayout);
        }

        internal void Show(Form previousForm, string description) {                        
            this.txtDescription.Text = description;
            PreviousForm = previousForm;
            
            Show();
        }

        private void MFE_ChangeDescriptionForm_PostbackComplete(object sender, EventArgs e) {
            string orderDescription = txtDescription.Text.Trim();
            // Empty or all-space text does nothing and leaves the form open for another try.
            // Otherwise AppCore handles the return with the new text.
            if (orderDescription.Length > 0) AppCore.ShowAfterDescriptionChange(this, PreviousForm, orderDescription);
        }

        private void btnKeybLayout_Click(object sender, EventArgs e) {
            // Same four-step cycle: AlphaUpper, AlphaLower, Numeric, SpecialChar, and then default
            // back to AlphaUpper.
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
        /// Annullamento selezione.
        /// </summary>
        private void btnCancel_Click(object sender, EventArgs e) {
            // Leaves the description unchanged and returns to PreviousForm.
            AppCore.ShowDescriptionBack(this, PreviousForm);
        }

        protected override string GetResourceFormName() {
            return "MFE_ChangeDescriptionForm";
        }       
    }
}
