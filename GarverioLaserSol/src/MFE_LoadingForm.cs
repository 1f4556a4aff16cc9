/*
 * Shows a waiting box with a title, a wrapped message and an icon chosen by the box type.
 * Show(type, title, message) only stores the three values and shows the form. The Shown handler
 * then fills the controls from them, so the values must be set before showing.
 */
using Garverio.LaserSol.Metadata;
using Garverio.Utils;
using ORDERMAN.OmanDRV.Hermes;
using ORDERMAN.OmanDRV.Hermes.Forms;
using System;

namespace Garverio.LaserSol {
    internal class MFE_LoadingForm : MFE_BaseForm {
        #region Properties

        LoadingBoxType _loadingBoxType;
        string _title;
        string _message;
        public Form PreviousForm { get; set; }

        #endregion Properties

        #region Controls

        Button btnTitle;
        PaintTouch imgBox;
        Label lblMessage;

        #endregion Controls

        /// <summary>
        /// MFE_LoadingForm
        /// </summary>
        /// <param name="device">
        ///    Oggetto che rappresenta il palmare acceso.    
        /// </param>
        public MFE_LoadingForm(IHermesDevice device)
            : base(device) {
        }

        /// <summary>
        ///   Caricamento.
        /// </summary>        
        protected override void OnLoad() {
            base.OnLoad();

            // registrazione eventi form
            Shown += MFE_LoadingForm_Shown;
        }

        /// <summary>
        ///   Evento occorrente quando viene mostrato il form.
        /// </summary>        
        private void MFE_LoadingForm_Shown(object sender, EventArgs e) {            
            btnTitle.SetText(_title);
            // The stored message is replaced by its wrapped form, cut at MSGBOX_MAX_LINE_CHARS per
            // line. The wrapped text is then passed through the string manager for its ID.
            _message = StringsUtils.WrapText(_message, AppDefinitions.MSGBOX_MAX_LINE_CHARS);
            lblMessage.SetText(StringManager.Instance.GetStringID(_message));

            // caricamento immagine
            imgBox.Clear();
            // The icon index comes from the box type, and the icon is drawn at 128 x 128 from the
            // top-left of the cleared canvas.
            imgBox.DrawImage(Device.Resources.Images[(int)AppStatic.GetLoadingBoxIcon(_loadingBoxType)], 0, 0, 128, 128);

            // Show and BringToFront run again after the content is set, keeping the box above
            // other forms.
            this.Show();
            this.BringToFront();
        }

        internal void Show(LoadingBoxType loadingBoxType, string title, string message) {
            _loadingBoxType = loadingBoxType;
            _title = title;
            _message = message;

            this.Show();
        }

        protected override string GetResourceFormName() {
            return "MFE_LoadingForm";
        }
    }
}
