/*
 * Exposes a bill through English-named members that forward straight to a Hotel.Conto COM object.
 * The constructor takes that object from a connected HotelAutomationObj. Methods then add, edit,
 * remove or clear lines, set the customer or company, confirm, and transfer the bill to a room,
 * lounge or table, while properties read or write the bill's fields. Lines come back as OrderLine
 * wrappers. The Conto reference is given up by Close or by the finalizer, whichever runs first,
 * and no other member may be used after Close.
 */
using System;
using System.Runtime.InteropServices;

namespace Garverio.OLE.HotelAutomationWrap
{
    /// <summary>
    /// Wraps the Conto object that the instance returns at construction; every member works on that
    /// object.
    /// </summary>
    public class ContoObj : BaseOLEObject
    {
        /// <summary>
        /// Set once in the constructor and never replaced, so every member shares this one COM
        /// object.
        /// </summary>
        Hotel.Conto _haConto;

        /// <summary>
        /// HotelAutomationInstance stays null until ConnectToServer succeeds, so building a
        /// ContoObj before that throws NullReferenceException here.
        /// </summary>
        public ContoObj(HotelAutomationObj hotelAutomationObj)
        {
            this._haConto = hotelAutomationObj.HotelAutomationInstance.Conto;
        }

        public void AddMealVoucher(int Id, int Quant)
        {
            // The amount is fixed at 0.0M and the flag at false; only Id and Quant reach the COM
            // call.
            this._haConto.AddBuoniPasto(Id, Quant, 0.0M, false);
        }

        /// <summary>
        /// The int from AddLinea is returned as it is.
        /// </summary>
        public int AddLine(int Id, int Piatto, string descrizione, double Quant, decimal Prezzo, int IdMovColleg, bool IsCompPMix, string RifConto)
        {
            // The trailing arguments, including -1 and "", are fixed defaults for COM parameters
            // this method does not expose.
            return this._haConto.AddLinea(Id, Piatto, descrizione, Quant, Prezzo, IdMovColleg, IsCompPMix, RifConto, 0, 0, -1, "", 0);
        }

        /// <summary>
        /// Returns the int from AddLineaDescr unchanged; ClearLinesDescription calls the matching
        /// ClearLineeDescr.
        /// </summary>
        public int AddLineDescription(string descrizione)
        {
            return this._haConto.AddLineaDescr(descrizione);
        }

        public void ClearLines()
        {
            this._haConto.ClearLinee();
        }

        public void ClearLinesDescription()
        {
            this._haConto.ClearLineeDescr();
        }

        /// <summary>
        /// The complete flag goes to Conferma as it is; this wrapper checks no lines or amounts
        /// before confirming.
        /// </summary>
        public void Confirm(bool complete)
        {
            this._haConto.Conferma(complete);
        }

        /// <summary>
        /// The code is checked by reading the COM indexed property CheckCF with CodFisc as its
        /// argument; the string it yields is returned unchanged, and reading it is left to the
        /// caller.
        /// </summary>
        public string CheckTaxCode(string CodFisc)
        {
            return this._haConto.get_CheckCF(CodFisc);
        }

        /// <summary>
        /// Works the same way as CheckTaxCode, through the CheckPIVA indexed property.
        /// </summary>
        public string CheckVAT(string PartIva)
        {
            return this._haConto.get_CheckPIVA(PartIva);
        }

        /// <summary>
        /// Index is passed through unchanged. Each call returns a new OrderLine that holds its own
        /// reference.
        /// </summary>
        public OrderLine GetLineAt(int Index)
        {
            return new OrderLine(this._haConto[Index]);
        }

        /// <summary>
        /// Index goes straight to RemoveLinea; no range check is made on this side.
        /// </summary>
        public void RemoveLineAt(int Index)
        {
            this._haConto.RemoveLinea(Index);
        }

        /// <summary>
        /// Amount is passed to ModificaLinea for the line at Index, with no range or sign check
        /// here.
        /// </summary>
        public void EditLineAt(int Index, double Amount)
        {
            this._haConto.ModificaLinea(Index, Amount);
        }

        public void SetCompany(int Id, string RagSoc, string Indirizzo, string Cap, string Citta, string Provincia, string Nazione, string PartIva, string CodFisc, string Telefono, string EMailPEC, string CodDestPA)
        {
            this._haConto.SetAgenzia(Id, RagSoc, Indirizzo, Cap, Citta, Provincia, Nazione, PartIva, CodFisc, Telefono, EMailPEC, CodDestPA);
        }

        /// <summary>
        /// The last four COM arguments are fixed at false, false, false and "", so those options of
        /// SetCliente cannot be set through this method.
        /// </summary>
        public void SetCustomer(int Id, string Cognome, string nome, string Indirizzo, string Cap, string Citta, string Provincia, string Nazione, string PartIva, string CodFisc, string Telefono, string Cellulare, int Tessera, string Sesso)
        {
            this._haConto.SetCliente(Id, Cognome, nome, Indirizzo, Cap, Citta, Provincia, Nazione, PartIva, CodFisc, Telefono, Cellulare, Tessera, Sesso, false, false, false, "");
        }

        /// <summary>
        /// CodPre, CodCam and CentroRic pass through, and the two trailing COM arguments are fixed
        /// at 0 and "".
        /// </summary>
        public void TrasfRoom(int CodPre, int CodCam, int CentroRic)
        {
            this._haConto.TrasfCam(CodPre, CodCam, CentroRic, 0, "");
        }

        public void TrasfLounge(int CodPre, int CodSala, int CentroRic, int VoceAddeb)
        {
            this._haConto.TrasfSala(CodPre, CodSala, CentroRic, VoceAddeb);
        }

        public void TrasfTable(int CodTavDest)
        {
            this._haConto.TrasfTav(CodTavDest);
        }

        /// <summary>
        /// Print is a read of the Stampa property. Each call reads it again and returns the value
        /// as it is.
        /// </summary>
        public int Print()
        {
            return this._haConto.Stampa;
        }


        public string Card
        {
            get { return this._haConto.Card; }
            set { this._haConto.Card = value; }
        }

        public string TaxCode
        {
            get { return this._haConto.CodiceFiscale; }
            set { this._haConto.CodiceFiscale = value; }
        }

        public int LinesCount
        {
            get { return this._haConto.CountLinee; }
        }

        public DateTime DocDate
        {
            get { return this._haConto.DataDoc; }
            set { this._haConto.DataDoc = value; }
        }

        public string DutchTreatData
        {
            get { return this._haConto.DatiContoRomMan; }
            set { this._haConto.DatiContoRomMan = value; }
        }
        /// <summary>
        /// Destination is a plain int with no cast to GeriDestinationType, so callers pass the
        /// numeric value themselves.
        /// </summary>
        public int Destination
        {
            get { return this._haConto.Destinazione; }
            set { this._haConto.Destinazione = value; }
        }

        public bool IsHeadedDocument
        {
            get { return this._haConto.DocIntestato; }
            set { this._haConto.DocIntestato = value; }
        }

        /// <summary>
        /// IdCompany and IdCustomer have setters only; they are read back through other members,
        /// not here.
        /// </summary>
        public int IdCompany
        {
            set { this._haConto.IdAgenzia = value; }
        }
        public int IdCcr
        {
            get { return this._haConto.IdCcr; }
            set { this._haConto.IdCcr = value; }
        }

        public int IdCustomer
        {
            set { this._haConto.IdCliente = value; }
        }
        public decimal CardAmount
        {
            get { return this._haConto.ImpCard; }
            set { this._haConto.ImpCard = value; }
        }
        public decimal CcrAmount
        {
            get { return this._haConto.ImpCcr; }
            set { this._haConto.ImpCcr = value; }
        }

        public decimal PaidAmount
        {
            get { return this._haConto.ImpPagato; }
            set { this._haConto.ImpPagato = value; }
        }

        public decimal CashPaidAmount
        {
            get { return this._haConto.ImpPagatoContanti; }
            set { this._haConto.ImpPagatoContanti = value; }
        }

        public decimal SuspendedAmount
        {
            get { return this._haConto.ImpSospeso; }
            set { this._haConto.ImpSospeso = value; }
        }

        public string DiscountReason
        {
            get { return this._haConto.MotivazioneSconto; }
            set { this._haConto.MotivazioneSconto = value; }
        }

        /// <summary>
        /// NoPrint can only be written; its current value cannot be read back through this wrapper.
        /// </summary>
        public bool NoPrint
        {
            set { this._haConto.NonStampare = value; }
        }

        public string Notes
        {
            get { return this._haConto.Note; }
            set { this._haConto.Note = value; }
        }

        /// <summary>
        /// DocId has no setter; it reads NumDoc from the COM bill on each access.
        /// </summary>
        public int DocId
        {
            get { return this._haConto.NumDoc; }
        }

        public int InvoiceCount
        {
            get { return this._haConto.NumFatture; }
            set { this._haConto.NumFatture = value; }
        }

        public int ProformaCount
        {
            get { return this._haConto.NumProforme; }
            set { this._haConto.NumProforme = value; }
        }

        public int ReceiptCount
        {
            get { return this._haConto.NumRicevute; }
            set { this._haConto.NumRicevute = value; }
        }

        public int TillReceiptCount
        {
            get { return this._haConto.NumScontrini; }
            set { this._haConto.NumScontrini = value; }
        }

        public string VAT
        {
            get { return this._haConto.PartitaIVA; }
            set { this._haConto.PartitaIVA = value; }
        }

        public bool Regroup
        {
            get { return this._haConto.Raggruppa; }
            set { this._haConto.Raggruppa = value; }
        }

        public bool RegroupCategory
        {
            get { return this._haConto.RaggruppaCategoria; }
            set { this._haConto.RaggruppaCategoria = value; }
        }

        /// <summary>
        /// Discount is read-only here, while DiscountVoice and DiscountReason can be written.
        /// </summary>
        public decimal Discount
        {
            get { return this._haConto.Sconto; }
        }

        /// <summary>
        /// The setter writes the same _haConto field as the getter, only without the this
        /// qualifier.
        /// </summary>
        public int TableId
        {
            get { return this._haConto.Tavolo; }
            set { _haConto.Tavolo = value; }
        }

        public int EcrHostDest
        {
            get { return this._haConto.EcrHostDest; }
            set { this._haConto.EcrHostDest = value; }
        }

        public GeriDocumentType DocType
        {
            get { return (GeriDocumentType)this._haConto.TipoDoc; }
            // The casts in both directions assume GeriDocumentType matches Hotel.TipoDocumento
            // number for number.
            set { this._haConto.TipoDoc = (Hotel.TipoDocumento)value; }
        }

        public decimal MealVoucherTotalAmount
        {
            get { return this._haConto.TotaleBuoniPasto; }
        }

        /// <summary>
        /// Read fresh from TotaleConto on each access; nothing is cached in this wrapper.
        /// </summary>
        public decimal BillTotal
        {
            get { return this._haConto.TotaleConto; }
        }

        public int DiscountVoice
        {
            get { return this._haConto.VoceSconto; }
            set { this._haConto.VoceSconto = value; }
        }

        /// <summary>
        /// Close releases the object and drops the reference. After it, any other member throws.
        /// </summary>
        public void Close()
        {
            // The IsComObject check keeps ReleaseComObject from being called on a non-COM object.
            // A second Close finds the field null and does nothing.
            if (this._haConto != null && Marshal.IsComObject(this._haConto))
                Marshal.ReleaseComObject(this._haConto);
            this._haConto = null;
        }

        /// <summary>
        /// The finalizer repeats the release for a wrapper whose Close was never called. After
        /// Close the field is null, so the reference is not released twice. It runs on the garbage
        /// collector's finalizer thread, at a time this code does not control.
        /// </summary>
        ~ContoObj()
        {
            if (this._haConto != null && Marshal.IsComObject(this._haConto))
                Marshal.ReleaseComObject(this._haConto);

            this._haConto = null;
        }
    }
}
