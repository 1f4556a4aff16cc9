// Stand-in for the Hotel management program: a bill. Setting Tavolo loads the table's lines;
// reading Stampa issues the document (its number, and the printout in the spool); Conferma(true)
// closes the bill, taking its lines off the table.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace Hotel
{
    public class LineaConto
    {
        internal double Stored;

        public string Card { get; internal set; }
        public string descrizione { get; internal set; }
        public int Id { get; internal set; }
        public int IdMovColleg { get; internal set; }
        public bool IsCompPMix { get; internal set; }
        public bool NoSconto { get; internal set; }
        public bool NoServizio { get; internal set; }
        public int Piatto { get; internal set; }
        public decimal Prezzo { get; internal set; }
        public double Quant { get; internal set; }
        public string RifConto { get; internal set; }
        public string UnMis { get; internal set; }
    }

    public class Conto
    {
        private static string Company => HotelAutomation.Company;
        private readonly List<LineaConto> _lines = new List<LineaConto>();
        private int _table;
        private bool _noPrint;
        private int _number;

        internal Conto()
        {
        }

        public int Tavolo
        {
            get { return _table; }
            set
            {
                _table = value;
                _lines.Clear();
                foreach (object[] row in HotelDatabase.Query(Company,
                    "SELECT ID, PIATTO, DESCRIZIONE, QUANT, PREZZO, IDMOVCOLLEG, IDPIATTOMIX, UNMIS, IDCONTOSEP, CARD FROM MOVTAV WHERE TAVOLO = @p0 ORDER BY ID", value).Rows)
                {
                    _lines.Add(new LineaConto
                    {
                        Id = Convert.ToInt32(row[0]), Piatto = Convert.ToInt32(row[1] ?? 0), descrizione = Convert.ToString(row[2]),
                        Quant = Convert.ToDouble(row[3] ?? 0), Stored = Convert.ToDouble(row[3] ?? 0), Prezzo = Convert.ToDecimal(row[4] ?? 0M),
                        IdMovColleg = Convert.ToInt32(row[5] ?? 0), IsCompPMix = Convert.ToInt32(row[6] ?? 0) > 0,
                        UnMis = Convert.ToString(row[7]), RifConto = Convert.ToString(row[8]), Card = Convert.ToString(row[9])
                    });
                }
            }
        }

        public int CountLinee => _lines.Count;

        public LineaConto this[int index] => _lines[index];

        public void ModificaLinea(int index, double quant) => _lines[index].Quant = quant;

        public void RemoveLinea(int index) => _lines.RemoveAt(index);

        public int AddLinea(int id, int piatto, string descrizione, double quant, decimal prezzo, int idMovColleg, bool isCompPMix,
            string rifConto, int u9, int u10, int u11, string u12, int u13)
        {
            _lines.Add(new LineaConto
            {
                Id = id, Piatto = piatto, descrizione = descrizione, Quant = quant, Prezzo = prezzo, IdMovColleg = idMovColleg,
                IsCompPMix = isCompPMix, RifConto = rifConto, Card = "", UnMis = ""
            });
            return _lines.Count - 1;
        }

        public decimal TotaleConto
        {
            get
            {
                decimal total = 0;
                foreach (LineaConto line in _lines)
                    total += line.Prezzo * (decimal)line.Quant;
                return Math.Round(total, 2);
            }
        }

        /// <summary>Issues the document: the next number of its type, printed unless NonStampare.</summary>
        public int Stampa
        {
            get
            {
                _number = Convert.ToInt32(HotelDatabase.Scalar(Company, "SELECT COALESCE(MAX(NUMERO), 0) + 1 FROM HS_DOCUMENTI WHERE TIPODOC = @p0", (int)TipoDoc));
                HotelDatabase.Execute(Company, "INSERT INTO HS_DOCUMENTI (TIPODOC, NUMERO, TAVOLO, TOTALE, PAGATO, CARD, DATA) VALUES (@p0, @p1, @p2, @p3, @p4, @p5, @p6)",
                    (int)TipoDoc, _number, _table, TotaleConto, ImpPagato, Card, DataDoc);
                if (!_noPrint)
                {
                    var text = new StringBuilder();
                    text.AppendLine(string.Format("{0} N. {1}", TipoDoc, _number));
                    text.AppendLine(string.Format("Tavolo {0} {1}", _table, HotelDatabase.Scalar(Company, "SELECT POSIZIONE FROM TAVOLI WHERE CODICE = @p0", _table)));
                    text.AppendLine("Data: " + DataDoc.ToString("dd/MM/yyyy"));
                    foreach (LineaConto line in _lines)
                    {
                        text.AppendLine(string.Format(CultureInfo.InvariantCulture, "{0} x {1} {2:0.00} = {3:0.00}",
                            line.Quant, line.descrizione, line.Prezzo, Math.Round(line.Prezzo * (decimal)line.Quant, 2)));
                    }
                    text.AppendLine(string.Format(CultureInfo.InvariantCulture, "TOTALE {0:0.00}", TotaleConto));
                    text.AppendLine(string.Format(CultureInfo.InvariantCulture, "Pagato {0:0.00}", ImpPagato));
                    if (!string.IsNullOrEmpty(Card))
                        text.AppendLine(string.Format(CultureInfo.InvariantCulture, "Card {0}: {1:0.00}", Card, ImpCard));
                    Spool.Write(string.Format("documento-{0}-{1}", TipoDoc, _number), text.ToString());
                }
                return _number;
            }
        }

        /// <summary>
        /// complete: the bill is closed, its lines (or the units billed) leave the table, and a
        /// table with no lines left is free. Otherwise (a preconto) the table stays as it is.
        /// </summary>
        public void Conferma(bool complete)
        {
            if (!complete)
                return;
            foreach (LineaConto line in _lines)
            {
                if (line.Id <= 0)
                    continue;
                if (line.Quant >= line.Stored)
                    HotelDatabase.Execute(Company, "DELETE FROM MOVTAV WHERE ID = @p0", line.Id);
                else
                    HotelDatabase.Execute(Company, "UPDATE MOVTAV SET QUANT = QUANT - @p0 WHERE ID = @p1", line.Quant, line.Id);
            }
            if (Convert.ToInt32(HotelDatabase.Scalar(Company, "SELECT COUNT(*) FROM MOVTAV WHERE TAVOLO = @p0", _table)) == 0)
                Hotel.Tavolo.Release(_table);
        }

        public bool NonStampare { set { _noPrint = value; } }
        public int NumDoc => _number;
        public string Card { get; set; }
        public DateTime DataDoc { get; set; } = DateTime.Today;
        public int Destinazione { get; set; }
        public int EcrHostDest { get; set; }
        public TipoDocumento TipoDoc { get; set; }
        public decimal ImpCard { get; set; }
        public decimal ImpPagato { get; set; }
        public decimal ImpSospeso { get; set; }
        public int NumFatture { get; set; }
        public int NumProforme { get; set; }
        public int NumRicevute { get; set; }
        public int NumScontrini { get; set; }

        // Members that no job of LaserSol reaches: they keep what they are given.
        public void AddBuoniPasto(int id, int quant, decimal importo, bool u4) { }
        public int AddLineaDescr(string descrizione) => AddLinea(0, -1, descrizione, 0, 0, 0, false, "", 0, 0, -1, "", 0);
        public void ClearLinee() => _lines.Clear();
        public void ClearLineeDescr() { }
        public string get_CheckCF(string codFisc) => codFisc;
        public string get_CheckPIVA(string partIva) => partIva;
        public void SetAgenzia(int id, string ragSoc, string indirizzo, string cap, string citta, string provincia, string nazione,
            string partIva, string codFisc, string telefono, string emailPec, string codDestPA) { }
        public void SetCliente(int id, string cognome, string nome, string indirizzo, string cap, string citta, string provincia,
            string nazione, string partIva, string codFisc, string telefono, string cellulare, int tessera, string sesso,
            bool u15, bool u16, bool u17, string u18) { }
        public void TrasfCam(int codPre, int codCam, int centroRic, int u4, string u5) { }
        public void TrasfSala(int codPre, int codSala, int centroRic, int voceAddeb) { }
        public void TrasfTav(int codTavDest) { }
        public string CodiceFiscale { get; set; }
        public string DatiContoRomMan { get; set; }
        public bool DocIntestato { get; set; }
        public int IdAgenzia { set { } }
        public int IdCcr { get; set; }
        public int IdCliente { set { } }
        public decimal ImpCcr { get; set; }
        public decimal ImpPagatoContanti { get; set; }
        public string MotivazioneSconto { get; set; }
        public string Note { get; set; }
        public string PartitaIVA { get; set; }
        public bool Raggruppa { get; set; }
        public bool RaggruppaCategoria { get; set; }
        public decimal Sconto => 0;
        public decimal TotaleBuoniPasto => 0;
        public int VoceSconto { get; set; }
    }
}
