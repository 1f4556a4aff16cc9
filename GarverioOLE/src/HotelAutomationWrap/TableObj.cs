/*
 * Wraps one table of the Hotel automation server, fetched by id, so callers can open it, add
 * plates and movements, handle reservations and reset it. Open calls the server's Apri, which
 * HotelAutomationObj.FreeTable also calls before resetting a table. Close calls the server's
 * Chiudi and releases the COM reference, and OLEUtils.DestroyTableOleObject does this Close for
 * callers. After Close every member but IsOpen throws NullReferenceException. A TableObj that is
 * never closed is released only by its finalizer, without Chiudi.
 */
using Garverio.OLE.Properties;
using System;
using System.Runtime.InteropServices;

namespace Garverio.OLE.HotelAutomationWrap
{
    public class TableObj : BaseOLEObject
    {
        Hotel.Tavolo _haTable;

        public TableObj(HotelAutomationObj hotelAutomationObj, int tableId)
        {
            // Needs a connected HotelAutomationObj; the table is fetched at construction, not at
            // Open.
            this._haTable = hotelAutomationObj.HotelAutomationInstance[tableId];
        }

        public void Open()
        {
            this._haTable.Apri();
        }

        public void AddPlate(int Id, int Piatto, string Descr, double Quant, int Seq, decimal Prezzo, PrintLineType TipoStampa, string Card, int IdPoolMenu, bool IsCompPMix, string RifConto, string ImgData)
        {
            // The trailing arguments the server takes are passed as fixed zeros and an empty
            // string.
            this._haTable.AggiungiPiatto(Id, Piatto, Descr, Quant, Seq, Prezzo, (Hotel.TipoStampaComanda)TipoStampa, Card, IdPoolMenu, IsCompPMix, RifConto, ImgData, 0, 0, 0, "", 0, 0, 0);
        }

        public void AddReservation(int idTavolo)
        {
            this._haTable.AggiungiTavPre(idTavolo);
        }

        public void OpenReservation()
        {
            this._haTable.ApriPrenotaz(false, 0, Hotel.TipoPagPrenotaz.tppDefault);
        }

        public void Reset(bool liberaTavolo, bool inviaComande)
        {
            // -1, "" and false are fixed for the remaining arguments of Azzera;
            // HotelAutomationObj.FreeTable makes the same call with liberaTavolo true and
            // inviaComande false.
            this._haTable.Azzera(liberaTavolo, inviaComande, -1, "", false, "");
        }

        public void DeleteObsoleteReservations(int DaOre)
        {
            this._haTable.CancellaPrenotazioniScadute(DaOre);
        }

        public void Confirm()
        {
            this._haTable.Conferma();
        }

        public void CheckMessagesReport(int idDest)
        {
            this._haTable.ControllaReportMessaggi(idDest);
        }

        public int AddTableMov(int Piatto, string Descr, double Quant, int Seq, decimal Prezzo, PrintLineType TipoStampa, string Card, int IdPoolMenu)
        {
            // The movement is added through the server table's indexer, and its result is returned
            // as the int; trailing arguments are fixed as in AddPlate.
            return this._haTable[Piatto, Descr, Quant, Seq, Prezzo, (Hotel.TipoStampaComanda)TipoStampa, Card, IdPoolMenu, 0, 0, 0, "", 0];
        }

        public void ImportMovCard(string tCode)
        {
            this._haTable.ImportaMovCard(tCode);
        }

        public void ReprintLines(int daSeq, int aSeq, int idDest)
        {
            this._haTable.RistampaComande(daSeq, aSeq, idDest, false);
        }

        public bool IsOpen()
        {
            // True from construction on, even before Open is called, until Close; it does not ask
            // the server.
            return this._haTable != null;
        }

        public void Close()
        {
            // The object is released here; once the field is null, every member except IsOpen
            // throws NullReferenceException.
            this._haTable.Chiudi();
            if (Marshal.IsComObject(this._haTable))
                Marshal.ReleaseComObject(this._haTable);
            this._haTable = null;
        }

        public bool StepSeq
        {
            // StepSeq and AvanzaSeq read and write the same server property.
            get { return _haTable.AvanzaSeq; }
            set { _haTable.AvanzaSeq = value; }
        }

        public int Cameriere
        {
            get { return _haTable.Cameriere; }
            set { _haTable.Cameriere = value; }
        }

        public int CodCli
        {
            get { return _haTable.CodCli; }
            set { _haTable.CodCli = value; }
        }

        public int Codice
        {
            get { return _haTable.codice; }
        }

        public int Colore
        {
            get { return _haTable.Colore; }
            set { _haTable.Colore = value; }
        }

        public DateTime DataFine
        {
            get { return _haTable.DataFine; }
            set { _haTable.DataFine = value; }
        }

        public DateTime DataInizio
        {
            get { return _haTable.DataInizio; }
            set { _haTable.DataInizio = value; }
        }
        public int Listino
        {
            get { return _haTable.Listino; }
            set { _haTable.Listino = value; }
        }

        public string Note
        {
            get { return _haTable.Note; }
            set { _haTable.Note = value; }
        }

        public int Persone
        {
            get { return _haTable.Persone; }
            set { _haTable.Persone = value; }
        }

        public int ProgrSeq
        {
            get { return _haTable.ProgrSeq; }
        }

        public int Seq
        {
            get { return _haTable.Seq; }
        }

        public GeriReservationType Tipo
        {
            // Converted by number in both directions, so GeriReservationType must keep the order
            // of the server's TipoPrenotaz.
            get { return (GeriReservationType)_haTable.Tipo; }
            set { _haTable.Tipo = (Hotel.TipoPrenotaz)value; }
        }

        public bool AvanzaSeq
        {
            get { return _haTable.AvanzaSeq; }
            set { _haTable.AvanzaSeq = value; }
        }

        ~TableObj()
        {
            // Skipped after Close, which has already nulled the field.
            if (this._haTable != null && Marshal.IsComObject(this._haTable))
                Marshal.ReleaseComObject(this._haTable);

            this._haTable = null;
        }
    }
}
