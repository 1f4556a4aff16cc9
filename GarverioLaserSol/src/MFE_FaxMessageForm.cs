/*
 * Lets the user draw a handwritten message on a fax canvas, then either send it to a chosen print
 * destination or attach it to the order. Show(previousForm, useDestinations) records the caller
 * and hides the destination list when it is not needed. Shown wires confirm and cancel and clears
 * the canvas. Confirm checks the destination, returns to the previous form, transmits and raises a
 * postback. PostbackComplete then reads the bitmap, packs it into a string of column bytes and
 * hands it to AppCore. Handlers are unwired during each step and rewired on any rejected input.
 */
using Garverio.LaserSol.Metadata;
using ORDERMAN.OmanDRV.Hermes;
using ORDERMAN.OmanDRV.Hermes.Forms;
using System;
using System.Collections;
using System.Drawing;
using System.Text;

namespace Garverio.LaserSol {
    internal class MFE_FaxMessageForm : MFE_BaseForm {
        #region Properties

        bool _useDestinations;
        /// <summary>
        /// Read from the list on confirm and used later by PostbackComplete when sending.
        /// </summary>
        Destination _destination;
        public Form PreviousForm;
        #endregion Properties

        #region Controls

        Label lblTitle;
        Fax faxMsg;
        Label lblDestTitle;
        Button btnCancel;
        Button btnConfirm;
        List lstDestinations;
        Button btnClear;

        #endregion Controls


        /// <summary>
        /// MFE_FaxMessage
        /// </summary>
        /// <param name="device">
        ///    Oggetto che rappresenta il palmare acceso.    
        /// </param>
        public MFE_FaxMessageForm(IHermesDevice device)
            : base(device) {
        }

        /// <summary>
        ///   Caricamento.
        /// </summary>        
        protected override void OnLoad() {
            base.OnLoad();

            // registrazione eventi form
            Shown += MFE_FaxMessageForm_Shown;
            // registrazione eventi widgets
            btnClear.Click += btnClear_Click;
            lstDestinations.CellButtonClick += lstDestinations_CellButtonClick;
            PostbackComplete += MFE_FaxMessageForm_PostbackComplete;

            // Destinations are appended only once, on load, from the shared print destination
            // record set.
            lstDestinations.Group.Append(AppData.RecordSets[AppDefinitions.RDF_PRINT_DESTINATIONS]);
        }

        /// <summary>
        /// Conferma selezione.
        /// </summary>

        private void btnConfirm_Click(object sender, EventArgs e) {
            // deregistrazione eventi widgets
            UnregisterEventHandlers();

            // lettura dati
            _destination = lstDestinations.GetSelectedDestination();

            // validazione dati
            if (_useDestinations && _destination == null) {
                AppCore.ShowMessageBox("Nessuna destinazione selezionata", CustomMessageBoxType.Warning, CustomMessageBoxButtons.Ok);
                RegisterEventHandlers();
                return;
            }            

            // back
            AppCore.ShowPreviousFormBack(PreviousForm, this);

            // Invio dati e postback
            Device.Transmit();
            DoPostback();
        }

        /// <summary>
        /// Selezione destinazioni.
        /// </summary>
        private void lstDestinations_CellButtonClick(object sender, ListCellButtonClickEventArgs e) {
            // imposta selezione
            ListItem item = e.Item;
            item.Mark();
        }

        /// <summary>
        ///   Registrazione eventi widgets.
        /// </summary>        
        private void RegisterEventHandlers() {
            if (!base.RegisterEventHandlers()) return;
            // registrazione eventi widgets
            btnCancel.Click += btnCancel_Click;
            btnConfirm.Click += btnConfirm_Click;
        }

        /// <summary>
        ///   Deregistrazione eventi widgets.
        /// </summary>
        private void UnregisterEventHandlers() {
            if (!base.UnregisterEventHandlers()) return;
            // deregistrazione eventi widgets
            btnCancel.Click -= btnCancel_Click;
            btnConfirm.Click -= btnConfirm_Click;
        }

        public void Show(Form previousForm) {
            // Defaults to sending to a destination.
            Show(previousForm, true);
        }
        
        public void Show(Form previousForm, bool useDestinations) {
            this.PreviousForm = previousForm;
            _useDestinations = useDestinations;
            lstDestinations.Visible = useDestinations;
            lblDestTitle.Visible = useDestinations;

            this.Show();
        }

        /// <summary>
        ///   Evento occorrente quando viene mostrato il form.
        /// </summary>        
        private void MFE_FaxMessageForm_Shown(object sender, EventArgs e) {
            // impostazioni visualizzazione
            this.SetTheme(AppCore.Theme);

            // registrazione eventi widgets
            RegisterEventHandlers();

            // Each show starts from a blank canvas.
            faxMsg.Clear();
        }

        private void MFE_FaxMessageForm_PostbackComplete(object sender, EventArgs e) {
            Bitmap faxBitmap = faxMsg.GetFaxBitmap();

            // A missing image rewires confirm and cancel so the user can try again.
            if (faxBitmap == null) {
                AppCore.ShowMessageBox("Immagine non valida.", CustomMessageBoxType.Warning, CustomMessageBoxButtons.Ok);
                RegisterEventHandlers();
                return;
            }

            string faxMessage = BitmapToFaxMsgString(faxBitmap);

            // With destinations, the string goes to the one picked on confirm; otherwise it is
            // stored on the order.
            if (_useDestinations) AppCore.SendFax(faxMessage, _destination);
            else AppCore.SetOrderFax(faxMessage);
        }

        /// <summary>
        /// Cancellazione fax.
        /// </summary>
        private void btnClear_Click(object sender, EventArgs e) {
            faxMsg.Clear();
        }

        private void btnCancel_Click(object sender, EventArgs e) {
            UnregisterEventHandlers();
            AppCore.ShowPreviousFormBack(PreviousForm, this);
        }

        private byte BitArrayToByte(BitArray bits) {
            // Requires exactly 8 bits. Bit i adds 2 to the power i, so bits 0 and 7 set give 1 +
            // 128 = 129.
            if (bits.Count != 8) {
                throw new ArgumentException("ConvertToByte can only work with a BitArray containing a maximum of 8 values");
            }

            double value = 0;
            for (int i = 0; i < 8; i++) {
                value += bits[i] ? Math.Pow(2, i) : 0;
            }

            return Convert.ToByte(value);
        }

        private string BitmapToFaxMsgString(Bitmap bmp) 
        {
            // Two pixels are dropped from each dimension, and only whole 8-row bands of the
            // remaining height are read. For a 258 x 66 bitmap, w = 256 and h = 64, giving 1 + 8
            // bands x 256 columns = 2049 bytes, the array's full size.
            int h = bmp.Height - 2;
            int w = bmp.Width - 2;
            byte[] retstring = new byte[w * h / 8 + 1];
            Color c2 = Color.Black;
            int m = 0;
            // The first byte is the width in bytes: 256 / 8 = 32 in the example.
            retstring[m++] = (byte)(w / 8);
            for (int n = 0; n < h / 8; n++)
            {
                for (int i = 0; i < w; i++)
                {
                    int l = i;
                    BitArray ba = new BitArray(8, false);
                    int k = 0;
                    int ii = 0;
                    // Bits are filled from the band's bottom row upward: row 8n+7 becomes bit 0
                    // and row 8n becomes bit 7. A column that is black only in its top row
                    // therefore gives 128.
                    for (k = 7; k >= 0; k--)
                    {
                        int row = k + 8 * n;
                        // A pixel counts as set only when its ARGB value is exactly black.
                        bool bl = bmp.GetPixel(l, row).ToArgb() == c2.ToArgb();
                        ba[ii++] = bl;
                    }
                    byte b = BitArrayToByte(ba);
                    retstring[m++] = b;
                }
            }
            // The bytes are turned into a string with the Windows-1252 code page, so the
            // receiver must decode it with the same one.
            return Encoding.GetEncoding(1252).GetString(retstring);
        }

        protected override string GetResourceFormName() {
            return "MFE_FaxMessageForm";
        }         
    }
}
