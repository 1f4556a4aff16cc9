/*
 * Popup for choosing a print document type and, when more than one is configured, an ECR
 * destination. OnLoad fills both lists from AppData.RecordSets and sizes the popup, hiding the
 * destination section when it has at most one entry. Tapping a destination stores its Id in
 * ecrHostDestId and moves the check image to that row. Tapping a document type first checks the
 * Bluetooth printer and the operator's rights, then hides the popup, shows a loading form and
 * calls AppCore.PrintBill with PreviousForm, the type and ecrHostDestId. Show sets optional header
 * text and stores the form PrintBill is given.
 */
using Garverio.LaserSol.Metadata;
using Garverio.OLE.HotelAutomationWrap;
using ORDERMAN.OmanDRV.Hermes;
using ORDERMAN.OmanDRV.Hermes.Forms;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Garverio.LaserSol
{
    internal class MFE_PrintFunctionsPopup : MFE_BasePopupNew
    {
        #region Private members

        /// <summary>
        /// Id destinazione ECR
        /// </summary>
        private int ecrHostDestId;

        #endregion Private members

        #region Widgets

        private Button btnPrintType;

        private List lstDocumentTypes;

        private Button btnECRDestinations;

        private List lstECRDestinations;

        #endregion Widgets

        #region Constructor

        public MFE_PrintFunctionsPopup(IHermesDevice device)
            : base(device)
        {
        }

        #endregion Constructor

        #region Event Handlers

        protected override void OnLoad()
        {
            base.OnLoad();

            Shown += MFE_PrintFunctionsPopup_Shown;
            
            // fills document types
            this.lstDocumentTypes.Group.Append(this.AppData.RecordSets[AppDefinitions.RDF_PRINT_DOCUMENT_TYPES]);
            this.lstECRDestinations.Group.Append(this.AppData.RecordSets[AppDefinitions.RDF_ECR_DESTINATIONS]);
            // Height of the document-type section: the list height from GetHeightByRows plus its
            // header button.
            int halfPopupHeight = lstDocumentTypes.GetHeightByRows(200, 25) + btnPrintType.Height;
            int popupBottom = 0;
            ecrHostDestId = 0;
            // With zero or one destination the whole section is hidden and emptied, popupBottom
            // stays 0, and the popup covers only the document types.
            if(lstECRDestinations.Group.Count <= 1)
            {
                // non mostra i dispositivi di stampa cpi
                btnECRDestinations.Visible = false;
                lstECRDestinations.Visible = false;
                lstECRDestinations.Group.Clear();
            }
            else
            {
                // The destination header sits directly under the document section and its list
                // directly under the header.
                popupBottom = lstECRDestinations.GetHeightByRows(200, 25) + btnECRDestinations.Height;
                btnECRDestinations.Top = halfPopupHeight;
                lstECRDestinations.Top = halfPopupHeight + btnECRDestinations.Height;
            }

            // Height is both sections plus 4; e.g. with halfPopupHeight 200 and no destinations,
            // Height is 204 and Top is 480 - 204 - 36 = 240.
            Height = popupBottom + halfPopupHeight + 4;
            lstECRDestinations.Height = popupBottom;
            lstDocumentTypes.Height = halfPopupHeight;

            Top = 480 - Height - 36;
        }

        #endregion Event Handlers

        #region Private methods

        private void MFE_PrintFunctionsPopup_Shown(object sender, EventArgs e)
        {
            this.SetTheme(this.AppCore.Theme);
            RegisterEventHandlers();
        }

        private void RegisterEventHandlers()
        {
            if (!base.RegisterEventHandlers())
            {
                return;
            }
            // Registration only goes ahead when base.RegisterEventHandlers returns true.
            this.lstDocumentTypes.CellButtonClick += lstDocumentTypes_CellButtonClick;
            this.lstECRDestinations.CellButtonClick += lstECRDestinations_CellButtonClick;
        }

        private void UnregisterEventHandlers()
        {
            if (!base.UnregisterEventHandlers())
            {
                return;
            }
            this.lstDocumentTypes.CellButtonClick -= lstDocumentTypes_CellButtonClick;
            this.lstECRDestinations.CellButtonClick -= lstECRDestinations_CellButtonClick;
        }

        private void lstDocumentTypes_CellButtonClick(object sender, ListCellButtonClickEventArgs e)
        {
            // toglie il gesture temporaneamente per precedenti fiscalizzazioni
            AppCore.UnregisterOrdersFormEventHandler();

            UnregisterEventHandlers();

            // Each document-type row carries its PrintDocumentType in Tag.
            PrintDocumentType checkedType = (PrintDocumentType)e.Item.Tag;
            // The printer check comes before the rights check; each one hides the popup and shows
            // its own message before returning false.
            if (!CheckDocType(checkedType))
            {
                AppCore.RegisterOrdersFormEventHandler();
                RegisterEventHandlers();
                return;
            }
            // verifica diritti specifici documento
            else if (!CheckDocRights(checkedType))
            {
                AppCore.RegisterOrdersFormEventHandler();
                RegisterEventHandlers();
                return;
            }

            Hide();
            AppCore.ShowLoadingForm(LoadingBoxType.Print, "Stampa", "Stampa in corso...");
            // Transmit follows the loading form, so it is sent out before printing starts.
            Device.Transmit();

            // Chiamare a chiamare metodo per stampa conto passando il tipo di documento selezionato
            AppCore.PrintBill(this.PreviousForm, checkedType, ecrHostDestId);

            // hides loading
            AppCore.HideLoadingForm();
        }

        private void lstECRDestinations_CellButtonClick(object sender, ListCellButtonClickEventArgs e)
        {
            ecrHostDestId = 0;
            // Clearing Cells[0] on every row in the group leaves at most one row with the check
            // image.
            for (int i = 0; i < e.Item.Group.Count; i++)
                e.Item.Group[i].Cells[0].Value = null;

            EthECRInfo info = (EthECRInfo)e.Item.Tag;
            // A row with a null Tag leaves ecrHostDestId at 0 and no row checked.
            if(info != null)
            {
                ecrHostDestId = info.Id;
                e.Item.Cells[0].Value = Device.Resources.Images[(int)AppImages.SettingsCheck];
            }
        }

        /// <summary>
        /// Controlla e verifica i diritti in relazione al tipo di documento
        /// </summary>
        /// <param name="type"></param>
        /// <returns></returns>
        private bool CheckDocRights(PrintDocumentType type)
        {
            // A list because ScontrinoAndPrecontoBT needs two rights; types not in the switch add
            // nothing and pass the check.
            List<OperatorAllowedDocs> checkableTypes = new List<OperatorAllowedDocs>();

            // converte il tipo di documento nella classe operatore
            switch (type)
            {
                case PrintDocumentType.Preconto:
                    checkableTypes.Add(OperatorAllowedDocs.PC);
                    break;
                case PrintDocumentType.Ricevuta:
                    checkableTypes.Add(OperatorAllowedDocs.RF);
                    break;
                case PrintDocumentType.Proforma:
                    checkableTypes.Add(OperatorAllowedDocs.PR);
                    break;
                case PrintDocumentType.Scontrino:
                    checkableTypes.Add(OperatorAllowedDocs.SC);
                    break;
                case PrintDocumentType.PrecontoBT:
                    checkableTypes.Add(OperatorAllowedDocs.PC);
                    break;
                case PrintDocumentType.ProformaBT:
                    checkableTypes.Add(OperatorAllowedDocs.PR);
                    break;
                case PrintDocumentType.ScontrinoAndPrecontoBT:
                    checkableTypes.Add(OperatorAllowedDocs.SC);
                    checkableTypes.Add(OperatorAllowedDocs.PC);
                    break;
            }

            foreach (OperatorAllowedDocs docType in checkableTypes)
            {
                // The first missing right hides the popup, shows the type's description in the
                // warning and stops the check.
                if (!AppCore.LoggedWaiter.CheckDoc(docType))
                {
                    Hide();
                    AppCore.ShowMessageBox($"Utente non abilitato alla stampa del documento selezionato ({type.GetDescription()}).", CustomMessageBoxType.Warning, CustomMessageBoxButtons.Ok);
                    return false;
                }
            }

            return true;
        }

        private bool CheckDocType(PrintDocumentType type)
        {
            // se si vuole stampare su bluetooth ma la stampante non è connessa
            if (type == PrintDocumentType.PrecontoBT
                || type == PrintDocumentType.ProformaBT
                || type == PrintDocumentType.ScontrinoAndPrecontoBT)
            {
                // Only the three BT types need the belt printer, which must exist and report
                // itself connected.
                if (AppCore.BeltPrinter == null || !AppCore.BeltPrinter.BeltPrinterConnected)
                {
                    Hide();
                    AppCore.ShowMessageBox("Stampante Bluetooth non configurata o non connessa.", CustomMessageBoxType.Error, CustomMessageBoxButtons.Ok);
                    return false;
                }
            }

            return true;
        }

        internal void Show(Form previousForm, string info)
        {
            // An empty info keeps the header's current text.
            if (info != string.Empty)
            {
                this.btnPrintType.SetText(info);
            }

            // shows the fake transparent background
            this.Show();
            // PreviousForm is set after Show(), and lstDocumentTypes_CellButtonClick reads it when
            // printing.
            PreviousForm = previousForm;
        }
        #endregion Private methods

        #region Base override

        protected override string GetResourceFormName()
        {
            // The resource name is the class name itself.
            return nameof(MFE_PrintFunctionsPopup);
        }

        #endregion Base override

    }
}
