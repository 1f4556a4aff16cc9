/*
 * Login screen where the user picks a waiter from the list and types the password on the on-screen
 * keyboard. Shown applies the theme and keyboard, reloads the users and clears the password.
 * PostbackComplete checks the selection and the password; on success it logs the login, stores the
 * waiter in AppCore and opens the tables map. Extra buttons switch the theme, switch the keyboard
 * layout or force a data sync. The sync button is the only handler wired and unwired at run time,
 * so it is off while a sync question or login check is pending.
 */
using Garverio.LaserSol.Metadata;
using Garverio.OLE.Cryptography;
using ORDERMAN.OmanDRV.Hermes;
using ORDERMAN.OmanDRV.Hermes.Forms;
using System;
using System.Linq;

namespace Garverio.LaserSol {
    internal class MFE_LoginForm : MFE_BaseForm {
        #region Controls

        List lstUsers;
        Label lblPassword;
        Keyboard keybInput;
        Textbox txtPassword;
        Button btnConfirm;
        #endregion Controls

        #region Debug

        Button btnChangeTheme;
        Button btnForceDataSynch;
        Button btnKeyBoardLayout;
        Button Button331;
        #endregion Debug


        /// <summary>
        /// MFE_Login
        /// </summary>
        /// <param name="device">
        ///    Oggetto che rappresenta il palmare acceso.    
        /// </param>
        public MFE_LoginForm(IHermesDevice device)
            : base(device) {
        }

        /// <summary>
        ///   Caricamento.
        /// </summary>        
        protected override void OnLoad() {
            base.OnLoad();

            // registrazione eventi form
            Shown += MFE_LoginForm_Shown;
            // registrazione eventi widgets
            lstUsers.CellButtonClick += lstUsers_CellButtonClick;
            PostbackComplete += MFE_LoginForm_PostbackComplete;
            btnChangeTheme.Click += btnChangeTheme_Click;
            btnKeyBoardLayout.Click += btnKeyBoardLayout_Click;
        }

        /// <summary>
        /// Cambio layout tastiera
        /// </summary>

        private void btnKeyBoardLayout_Click(object sender, EventArgs e) {
            SwitchKeyboardLayout();
        }

        /// <summary>
        /// Cambio tema
        /// </summary>

        private void btnChangeTheme_Click(object sender, EventArgs e) {
            // Picks the first enum value that differs from the current theme. With two themes this
            // toggles; with more, it moves from the first to the second, but from any other back
            // to the first.
            foreach (Theme theme in Enum.GetValues(typeof(Theme))) {
                if (theme != AppCore.Theme) {
                    AppCore.Theme = theme;
                    this.SetTheme(AppCore.Theme);
                    keybInput.SetDefinition(AppCore.KeyboardDefinition);

                    break;
                }
            }
        }

        /// <summary>
        ///   Impostazione ingrasso di lavoro.
        /// </summary>        
        private void ResetInput() {
            txtPassword.Text = string.Empty;

            AppCore.SelectTextBoxContent(this, txtPassword);
        }

        /// <summary>
        ///   Caricamento recordsets.
        /// </summary>
        private void LoadData() {
            // caricamento camerieri
            lstUsers.Group.Clear();
            // The list is cleared first so each show holds one copy of the users record set.
            lstUsers.Group.Append(AppData.RecordSets[AppDefinitions.RDF_USERS]);
        }

        /// <summary>
        ///   Deregistrazione eventi widgets.
        /// </summary>        
        private void UnregisterEventHandler() {
            // Only the sync button is managed here; the other handlers stay wired from OnLoad.
            btnForceDataSynch.Click -= btnForceDataSynch_Click;
        }

        /// <summary>
        ///   Registrazione eventi widgets.
        /// </summary>
        private void RegisterEventHandler() {
            btnForceDataSynch.Click += btnForceDataSynch_Click;
        }

        private void SwitchKeyboardLayout() {
            KeyboardLayout currLayout = AppCore.KeyboardLayout;

            // Same rule as the theme switch: the first layout different from the current one is
            // chosen, and its name is shown on the button.
            foreach (KeyboardLayout kbb in Enum.GetValues(typeof(KeyboardLayout))) {
                if (kbb != currLayout) {
                    AppCore.KeyboardLayout = kbb;
                    btnKeyBoardLayout.Text = kbb.ToString();
                    break;
                }
            }

            // caricamento dati
            keybInput.SetDefinition(AppCore.KeyboardDefinition);
        }

        /// <summary>
        ///   Evento occorrente quando viene mostrato il form.
        /// </summary>        
        private void MFE_LoginForm_Shown(object sender, EventArgs e) {
            // impostazioni visualizzazione
            this.SetTheme(AppCore.Theme);
            keybInput.SetDefinition(AppCore.KeyboardDefinition);
            btnKeyBoardLayout.Text = AppCore.KeyboardLayout.ToString();
            // Each show wires the sync button. Paths that unwire it either rewire it on failure or
            // leave the form.
            RegisterEventHandler();

            // caricamento dati
            LoadData();
            ResetInput();
        }

        private void btnForceDataSynch_Click(object sender, EventArgs e) {
            // deregistrazione eventi widgets
            UnregisterEventHandler();

            // domanda
            AppCore.ShowMessageBox("Sincronizzare liste?", CustomMessageBoxType.Question,
                CustomMessageBoxButtons.OkCancel, MessageBoxSynchData);
        }

        /// <summary>
        /// Secondo passaggio forza aggiornamento recordsets dati
        /// </summary>
        private void MessageBoxSynchData(object sender, CustomMessageBoxDialogResult dialogResult,
                object state, EventArgs e) {
            // validazione dati
            if (dialogResult != CustomMessageBoxDialogResult.Ok) {
                // registrazione eventi widgets
                RegisterEventHandler();
                return;
            }

            AppCore.ShowSynchDataForm(this);
        }

        private void lstUsers_CellButtonClick(object sender, ListCellButtonClickEventArgs e) {
            // imposta selezione
            ListItem item = e.Item;
            item.Mark();

            // Choosing another user clears any password already typed.
            txtPassword.Text = string.Empty;
        }

        private void MFE_LoginForm_PostbackComplete(object sender, EventArgs e) {
            // deregistrazione eventi form
            UnregisterEventHandler();

            // lettura dati
            Waiter waiter = lstUsers.GetSelectedWaiter();

            // validazione dati
            if (waiter == null) {
                RegisterEventHandler();
                AppCore.ShowMessageBox("Selezionare un cameriere.", CustomMessageBoxType.Warning, CustomMessageBoxButtons.Ok);
                return;
            }            
            // The stored password is decrypted from Base64 and compared to the typed text exactly,
            // including case.
            if (waiter.Password.DecryptBase64() != txtPassword.Text) {
                RegisterEventHandler();
                AppCore.ShowMessageBox("Password non corretta.", CustomMessageBoxType.Error, CustomMessageBoxButtons.Ok);
                return;
            }           

            // impostizoni
            AppStatic.LogManager.Add(AppStatic.BuildDeviceDesc(Device) + " Login " + waiter.Name);
            AppCore.LoggedWaiter = waiter;
            AppCore.ShowTablesMapForm(this);
        }

        protected override string GetResourceFormName() {
            return "MFE_LoginForm";
        }        

    }
}
