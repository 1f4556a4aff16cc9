// Stand-in for the Hotel management program: a table and its edit session. Lines given to
// AggiungiPiatto are kept until Conferma writes them and prints the kitchen ticket.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace Hotel
{
    public class Tavolo
    {
        private class PendingLine
        {
            public int Id, Piatto, Seq, IdPoolMenu;
            public string Descr, Card, RifConto, ImgData;
            public double Quant;
            public decimal Prezzo;
            public TipoStampaComanda TipoStampa;
            public bool IsCompPMix;
        }

        private const decimal ListPrice = 0.001M;
        private static string Company => HotelAutomation.Company;
        private readonly HotelAutomation _owner;
        private readonly List<PendingLine> _pending = new List<PendingLine>();
        private bool _open;

        internal Tavolo(HotelAutomation owner, int code)
        {
            _owner = owner;
            codice = code;
        }

        private string SessionName => "Hotel#" + _owner.Session;

        internal static void Require(int table)
        {
            if (HotelDatabase.Scalar(Company, "SELECT CODICE FROM TAVOLI WHERE CODICE = @p0", table) == null)
                throw new Exception("Tavolo " + table + " inesistente.");
        }

        /// <summary>Gives a free table the occupancy of another (its time, waiter and list).</summary>
        internal static void Occupy(int table, int fromTable)
        {
            HotelDatabase.Execute(Company,
                "UPDATE TAVOLI t JOIN TAVOLI f ON f.CODICE = @p1 SET t.ORAOCCUPAZ = COALESCE(NULLIF(f.ORAOCCUPAZ, ''), @p2), " +
                "t.CCORRENTE = f.CCORRENTE, t.LCORRENTE = f.LCORRENTE, t.PROGR = f.PROGR " +
                "WHERE t.CODICE = @p0 AND (t.ORAOCCUPAZ IS NULL OR t.ORAOCCUPAZ = '')",
                table, fromTable, DateTime.Now.ToString("HH:mm:ss", CultureInfo.InvariantCulture));
        }

        /// <summary>Leaves a table free: no occupancy, no lock.</summary>
        internal static void Release(int table)
        {
            HotelDatabase.Execute(Company,
                "UPDATE TAVOLI SET ORAOCCUPAZ = NULL, LOCKEDBY = NULL, CCORRENTE = NULL, LCORRENTE = NULL, PROGR = NULL, " +
                "STATO = 0, AVANZSEQ = 0, PROGRSEQ = 0, SESSIONUNIQUEID = NULL WHERE CODICE = @p0", table);
        }

        /// <summary>Opens the edit session; refused while another session holds the table.</summary>
        public void Apri()
        {
            Require(codice);
            if (_open)
                return;
            int locked = HotelDatabase.Execute(Company,
                "UPDATE TAVOLI SET LOCKEDBY = @p0 WHERE CODICE = @p1 AND (LOCKEDBY IS NULL OR LOCKEDBY = '')", SessionName, codice);
            if (locked == 0)
            {
                throw new Exception(string.Format("Il tavolo {0} è bloccato da {1}.", codice,
                    HotelDatabase.Scalar(Company, "SELECT LOCKEDBY FROM TAVOLI WHERE CODICE = @p0", codice)));
            }
            _open = true;
        }

        private void RequireOpen()
        {
            if (!_open)
                throw new Exception("Tavolo " + codice + " non aperto.");
        }

        public void AggiungiPiatto(int id, int piatto, string descr, double quant, int seq, decimal prezzo, TipoStampaComanda tipoStampa,
            string card, int idPoolMenu, bool isCompPMix, string rifConto, string imgData,
            int u13, int u14, int u15, string u16, int u17, int u18, int u19)
        {
            RequireOpen();
            _pending.Add(new PendingLine
            {
                Id = id, Piatto = piatto, Descr = descr, Quant = quant, Seq = seq, Prezzo = prezzo, TipoStampa = tipoStampa,
                Card = card, IdPoolMenu = idPoolMenu, IsCompPMix = isCompPMix, RifConto = rifConto ?? "", ImgData = imgData
            });
        }

        private decimal ListinoPrice(int plate, decimal ownerPrice, bool percentage)
        {
            var result = HotelDatabase.Query(Company, "SELECT PREZZO, PREZZOPERCENTUALE FROM LISTINIPIATTI WHERE CODICEPIATTO = @p0 AND CODICELISTINO = @p1", plate, Listino);
            if (result.Rows.Count == 0)
                return 0;
            if (percentage)
                return Math.Round(ownerPrice * Convert.ToDecimal(result.Rows[0][1] ?? 0M) / 100, 2);
            return Convert.ToDecimal(result.Rows[0][0] ?? 0M);
        }

        /// <summary>
        /// Prices a mix plate from its parts by PIATTI.MODPIATTIMIX: 1 the sum of each part's price
        /// by its quantity, 2 the highest part price; 3 (fixed price) keeps its own list price.
        /// </summary>
        private void PriceMix(int id, int mode)
        {
            decimal price = 0;
            foreach (object[] part in HotelDatabase.Query(Company, "SELECT PIATTO, QUANT FROM MOVTAV WHERE IDPIATTOMIX = @p0", id).Rows)
            {
                decimal partPrice = ListinoPrice(Convert.ToInt32(part[0]), 0, false);
                price = mode == 1 ? price + partPrice * Convert.ToDecimal(part[1]) : Math.Max(price, partPrice);
            }
            HotelDatabase.Execute(Company, "UPDATE MOVTAV SET PREZZO = @p0 WHERE ID = @p1", Math.Round(price, 2), id);
        }

        /// <summary>
        /// Writes the lines given since the last call. The owner of a line comes from the order of
        /// the calls: a variation belongs to the line before it, a course (idPoolMenu) to the last
        /// menu, a mix part to the last main line. Prints one kitchen ticket of the lines that print;
        /// a table left with no lines is freed.
        /// </summary>
        public void Conferma()
        {
            RequireOpen();
            int lastLine = 0, lastMain = 0, lastMenu = 0;
            decimal lastLinePrice = 0;
            var mixes = new Dictionary<int, int>();
            var ticket = new StringBuilder();
            foreach (PendingLine line in _pending)
            {
                var plate = HotelDatabase.Query(Company, "SELECT VARIAZIONE, MENU, UNMIS, USAPERCENTUALE, MODPIATTIMIX FROM PIATTI WHERE CODICE = @p0", line.Piatto);
                bool isVariation = plate.Rows.Count > 0 && Convert.ToString(plate.Rows[0][0]) == "S";
                bool isMenu = plate.Rows.Count > 0 && Convert.ToString(plate.Rows[0][1]) == "S";
                bool isPart = !isVariation && (line.IdPoolMenu > 0 || line.IsCompPMix);
                int id = line.Id;
                decimal price;
                double quant;
                if (id == 0)
                {
                    price = line.Prezzo != ListPrice ? line.Prezzo
                        : isPart ? 0 : ListinoPrice(line.Piatto, lastLinePrice, isVariation && Convert.ToString(plate.Rows[0][3]) == "S");
                    id = HotelDatabase.Insert(Company,
                        "INSERT INTO MOVTAV (TAVOLO, PIATTO, DESCRIZIONE, QUANT, PREZZO, SEQ, IDMOVCOLLEG, IDMOVMENU, IDPOOLMENU, IMGDATA, IDPIATTOMIX, UNMIS, IDCONTOSEP, TIPOSTAMPA, CARD) " +
                        "VALUES (@p0, @p1, @p2, @p3, @p4, @p5, @p6, @p7, @p8, @p9, @p10, @p11, @p12, @p13, @p14)",
                        codice, line.Piatto, line.Descr, line.Quant, price, line.Seq,
                        isVariation ? lastLine : 0, !isVariation && line.IdPoolMenu > 0 ? lastMenu : 0, line.IdPoolMenu, line.ImgData,
                        !isVariation && line.IsCompPMix && line.IdPoolMenu == 0 ? lastMain : 0,
                        plate.Rows.Count > 0 ? plate.Rows[0][2] : null, line.RifConto, (int)line.TipoStampa, line.Card);
                    quant = line.Quant;
                    int mixMode = plate.Rows.Count > 0 ? Convert.ToInt32(plate.Rows[0][4] ?? 0) : 0;
                    if (line.Prezzo == ListPrice && (mixMode == 1 || mixMode == 2))
                        mixes[id] = mixMode;
                }
                else
                {
                    HotelDatabase.Execute(Company,
                        "UPDATE MOVTAV SET QUANT = QUANT + @p0, SEQ = SEQ + @p1, DESCRIZIONE = @p2, PREZZO = CASE WHEN @p3 = 0.001 THEN PREZZO ELSE @p3 END, " +
                        "IDCONTOSEP = @p4, IMGDATA = COALESCE(@p5, IMGDATA), TIPOSTAMPA = @p6 WHERE ID = @p7 AND TAVOLO = @p8",
                        line.Quant, line.Seq, line.Descr, line.Prezzo, line.RifConto, line.ImgData, (int)line.TipoStampa, id, codice);
                    var stored = HotelDatabase.Query(Company, "SELECT QUANT, PREZZO, SEQ FROM MOVTAV WHERE ID = @p0", id);
                    if (stored.Rows.Count == 0)
                        continue;
                    price = Convert.ToDecimal(stored.Rows[0][1]);
                    quant = line.Quant;
                    if (Convert.ToDouble(stored.Rows[0][0]) == 0)
                    {
                        HotelDatabase.Execute(Company, "DELETE FROM MOVTAV WHERE ID = @p0 OR IDMOVCOLLEG = @p0 OR IDMOVMENU = @p0 OR IDPIATTOMIX = @p0", id);
                        ticket.AppendLine("ANNULLATO: " + line.Descr);
                        continue;
                    }
                }
                if (!isVariation)
                {
                    lastLine = id;
                    lastLinePrice = price;
                    if (!isPart)
                        lastMain = id;
                    if (isMenu)
                        lastMenu = id;
                }
                if (line.TipoStampa == TipoStampaComanda.tcNormale && (line.Id == 0 || quant != 0))
                {
                    ticket.AppendFormat(CultureInfo.InvariantCulture, "{0}{1} x {2} (seq. {3}){4}{5}", isVariation || isPart ? "   " : "",
                        quant, line.Descr, line.Seq, line.RifConto != "" ? " [" + line.RifConto + "]" : "",
                        string.IsNullOrEmpty(line.ImgData) ? "" : " [nota disegnata]").AppendLine();
                }
            }
            _pending.Clear();
            foreach (var mix in mixes)
                PriceMix(mix.Key, mix.Value);
            if (Cameriere > 0)
                HotelDatabase.Execute(Company, "UPDATE TAVOLI SET CCORRENTE = @p0 WHERE CODICE = @p1", Cameriere, codice);
            if (Convert.ToInt32(HotelDatabase.Scalar(Company, "SELECT COUNT(*) FROM MOVTAV WHERE TAVOLO = @p0", codice)) > 0)
            {
                HotelDatabase.Execute(Company, "UPDATE TAVOLI SET ORAOCCUPAZ = @p0, LCORRENTE = COALESCE(LCORRENTE, @p1) WHERE CODICE = @p2 AND (ORAOCCUPAZ IS NULL OR ORAOCCUPAZ = '')",
                    DateTime.Now.ToString("HH:mm:ss", CultureInfo.InvariantCulture), Listino, codice);
            }
            else
                Release(codice);
            if (AvanzaSeq)
                HotelDatabase.Execute(Company, "UPDATE TAVOLI SET AVANZSEQ = AVANZSEQ + 1 WHERE CODICE = @p0", codice);
            if (ticket.Length > 0)
            {
                string header = string.Format("COMANDA tavolo {0} {1}{2}Cameriere: {3}{2}Data: {4:dd/MM/yyyy HH:mm:ss}{2}",
                    codice, HotelDatabase.Scalar(Company, "SELECT POSIZIONE FROM TAVOLI WHERE CODICE = @p0", codice), Environment.NewLine,
                    HotelDatabase.Scalar(Company, "SELECT NOMINATIVO FROM ANAGRAF WHERE ID = @p0", Cameriere), DateTime.Now);
                Spool.Write(string.Format("comanda-{0}-{1:yyyyMMddHHmmssfff}-{2}", codice, DateTime.Now, _owner.Session), header + ticket);
            }
        }

        /// <summary>Ends the session and releases its lock.</summary>
        public void Chiudi()
        {
            _pending.Clear();
            if (_open)
                HotelDatabase.Execute(Company, "UPDATE TAVOLI SET LOCKEDBY = NULL WHERE CODICE = @p0 AND LOCKEDBY = @p1", codice, SessionName);
            _open = false;
        }

        /// <summary>With liberaTavolo, frees the table: its lines go and it is no longer occupied.</summary>
        public void Azzera(bool liberaTavolo, bool inviaComande, int u3, string u4, bool u5, string u6)
        {
            RequireOpen();
            _pending.Clear();
            if (liberaTavolo)
            {
                HotelDatabase.Execute(Company, "DELETE FROM MOVTAV WHERE TAVOLO = @p0", codice);
                Release(codice);
                _open = false;
            }
        }

        public int this[int piatto, string descr, double quant, int seq, decimal prezzo, TipoStampaComanda tipoStampa, string card,
            int idPoolMenu, int u9, int u10, int u11, string u12, int u13]
        {
            get
            {
                AggiungiPiatto(0, piatto, descr, quant, seq, prezzo, tipoStampa, card, idPoolMenu, false, "", null, 0, 0, 0, "", 0, 0, 0);
                return _pending.Count;
            }
        }

        public void AggiungiTavPre(int idTavolo) { }
        public void ApriPrenotaz(bool u1, int u2, TipoPagPrenotaz u3) { }
        public void CancellaPrenotazioniScadute(int daOre) { }
        public void ControllaReportMessaggi(int idDest) { }
        public void ImportaMovCard(string tCode) { }
        public void RistampaComande(int daSeq, int aSeq, int idDest, bool u4) { }

        public bool AvanzaSeq { get; set; }
        public int Cameriere { get; set; }
        public int CodCli { get; set; }
        public int codice { get; }
        public int Colore { get; set; }
        public DateTime DataFine { get; set; }
        public DateTime DataInizio { get; set; }
        public int Listino { get; set; }
        public string Note { get; set; }
        public int Persone { get; set; }
        public int ProgrSeq => Convert.ToInt32(HotelDatabase.Scalar(Company, "SELECT PROGRSEQ FROM TAVOLI WHERE CODICE = @p0", codice) ?? 0);
        public int Seq => Convert.ToInt32(HotelDatabase.Scalar(Company, "SELECT AVANZSEQ FROM TAVOLI WHERE CODICE = @p0", codice) ?? 0);
        public TipoPrenotaz Tipo { get; set; }
    }
}
