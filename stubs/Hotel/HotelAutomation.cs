// Stand-in for the Hotel management program: its automation object, the entry point that the
// Garverio.OLE wrapper creates. It works on the databases of HotelDatabase, on this machine.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace Hotel
{
    public enum TipoDestMessaggio { tdConto, tdStampante, tdCassa, tdTerminale, tdStampantePrimaNota = 10, tdCassaRemota, tds3ep_COMBO_XP_XS, tdFatturazioneElettr }

    public enum TipoStampaComanda { tcNormale, tcSoloAttesa, tcAnannoNoStampa, tcNoStampa_Attesa }

    public enum TipoPagPrenotaz { tppDefault }

    public enum TipoPrenotaz { trtNone, trtPreOrdine, trtPrenotazPasto, trtChiusuraTavolo, trtPreConto, trtSpostamento, trtMigliorabile, trtCoperti }

    public enum TipoDocumento
    {
        tdConto, tdFattura, tdRicevuta, tdDocProfessionistaInAtt, tdCorrConPA, tdDDT, tdProforma, tdDocRiepilogativoFatture,
        tdOrdineCli, tdBolla, tdEsportFatturaNoIVA, tdCassaElettronica, tdMovIntFatturaPassiva, tdCommProvvigione,
        tdEstrattoConto, tdMovIntInvioNuovoVenduto, tdCongedo, tdOrdineFor, tdRiscossioneDaFattPass
    }

    public class HotelAutomation
    {
        private static int _lastSession;

        /// <summary>Connects to the company database; throws when the server cannot be reached.</summary>
        public HotelAutomation()
        {
            Session = System.Threading.Interlocked.Increment(ref _lastSession);
            HotelDatabase.Scalar(Company, "SELECT COUNT(*) FROM TAVOLI");
        }

        internal int Session { get; }

        internal static string Company => HotelDatabase.CompanyDatabase;

        /// <summary>Raised when the server shuts down (this stand-in keeps running).</summary>
        public event Action OnQuit;

        public Tavolo this[int tableId] => new Tavolo(this, tableId);

        public QuerySQL get_QuerySQL(string sql) => new QuerySQL(HotelDatabase.Query(Company, HotelDatabase.SeparateTokens(sql)));

        public QuerySQL get_CfgQuerySQL(string sql) => new QuerySQL(HotelDatabase.Query(HotelDatabase.ConfigDatabase, HotelDatabase.SeparateTokens(sql)));

        public string Azienda => Company;

        public string Utente => Convert.ToString(HotelDatabase.Scalar(HotelDatabase.ConfigDatabase, "SELECT MIN(USERNAME) FROM UTENTI"));

        internal static string State(string key) => Convert.ToString(HotelDatabase.Scalar(Company, "SELECT VALORE FROM HS_STATO WHERE CHIAVE = @p0", key));

        public DateTime DataCorrente
        {
            get
            {
                DateTime date;
                return DateTime.TryParse(State("DATACORRENTE"), CultureInfo.InvariantCulture, DateTimeStyles.None, out date) ? date : DateTime.Today;
            }
        }

        public int CopertoCorrente
        {
            get
            {
                int code;
                return int.TryParse(State("COPERTO"), out code) ? code : 0;
            }
        }

        public int get_ListinoDefault(int tableId)
        {
            object list = HotelDatabase.Scalar(Company, "SELECT LISTINO FROM HS_MAPPA WHERE TAVOLO = @p0", tableId);
            int code;
            if (list != null)
                return Convert.ToInt32(list);
            return int.TryParse(State("LISTINODEFAULT"), out code) ? code : 1;
        }

        public string get_Palmari(string terminalType)
        {
            var serials = new StringBuilder();
            foreach (object[] row in HotelDatabase.Query(Company, "SELECT SERIALE FROM HS_PALMARI WHERE TIPO = @p0 ORDER BY SERIALE", terminalType).Rows)
                serials.Append(row[0]).Append('\0');
            return serials.ToString();
        }

        public string get_ValParametro(string paramName)
        {
            object value = HotelDatabase.Scalar(Company, "SELECT VALORE FROM HS_PARAMETRI WHERE NOME = @p0", paramName);
            return value == null ? null : Convert.ToString(value);
        }

        public string get_DBFileHex(string fileName)
        {
            return Convert.ToString(HotelDatabase.Scalar(Company, "SELECT CONTENUTO FROM HS_FILES WHERE NOME = @p0", fileName));
        }

        public string get_DBFile(string fileName)
        {
            string hex = get_DBFileHex(fileName);
            var bytes = new byte[hex.Length / 2];
            for (int i = 0; i < bytes.Length; i++)
                bytes[i] = Convert.ToByte(hex.Substring(i * 2, 2), 16);
            return Encoding.Default.GetString(bytes);
        }

        public Mappa Mappa => new Mappa();

        public string MappaToStr
        {
            get
            {
                var pairs = new List<string>();
                foreach (object[] row in HotelDatabase.Query(Company, "SELECT TAVOLO, ZONA FROM HS_MAPPA ORDER BY TAVOLO").Rows)
                    pairs.Add(row[0] + "," + row[1]);
                return string.Join(";", pairs);
            }
        }

        public Destinazioni Destinazioni => new Destinazioni();

        public Conto Conto => new Conto();

        public void SpostaTavolo(int fromTable, int toTable, bool toBillRef, string billRef)
        {
            if (fromTable == toTable)
                throw new Exception("Tavolo di origine e destinazione coincidono.");
            Tavolo.Require(toTable);
            HotelDatabase.Execute(Company, "UPDATE MOVTAV SET TAVOLO = @p0, IDCONTOSEP = CASE WHEN @p1 THEN @p2 ELSE IDCONTOSEP END WHERE TAVOLO = @p3",
                toTable, toBillRef, billRef, fromTable);
            Tavolo.Occupy(toTable, fromTable);
            Tavolo.Release(fromTable);
        }

        public void CollegaTavolo(int masterTable, int table)
        {
            if (masterTable == table)
                throw new Exception("Un tavolo non può essere unito a se stesso.");
            Tavolo.Require(masterTable);
            HotelDatabase.Execute(Company, "UPDATE TAVOLI SET TAVPRINC = @p0 WHERE CODICE = @p1", masterTable, table);
        }

        public void ScollegaTavolo(int table)
        {
            HotelDatabase.Execute(Company, "UPDATE TAVOLI SET TAVPRINC = NULL WHERE CODICE = @p0", table);
        }

        /// <summary>Moves one line and the lines linked to it (variations, courses, mix parts).</summary>
        public void SpostaPiatto(int movTavId, int toTable, int toSeq, bool toBillRef, string billRef)
        {
            object fromTable = HotelDatabase.Scalar(Company, "SELECT TAVOLO FROM MOVTAV WHERE ID = @p0", movTavId);
            if (fromTable == null)
                throw new Exception("Riga " + movTavId + " non trovata.");
            Tavolo.Require(toTable);
            var ids = new List<int> { movTavId };
            for (int i = 0; i < ids.Count; i++)
            {
                foreach (object[] row in HotelDatabase.Query(Company, "SELECT ID FROM MOVTAV WHERE IDMOVCOLLEG = @p0 OR IDMOVMENU = @p0 OR IDPIATTOMIX = @p0", ids[i]).Rows)
                    ids.Add(Convert.ToInt32(row[0]));
            }
            foreach (int id in ids)
            {
                HotelDatabase.Execute(Company, "UPDATE MOVTAV SET TAVOLO = @p0, SEQ = @p1, IDCONTOSEP = CASE WHEN @p2 THEN @p3 ELSE IDCONTOSEP END WHERE ID = @p4",
                    toTable, toSeq, toBillRef, billRef, id);
            }
            Tavolo.Occupy(toTable, Convert.ToInt32(fromTable));
            if (Convert.ToInt32(HotelDatabase.Scalar(Company, "SELECT COUNT(*) FROM MOVTAV WHERE TAVOLO = @p0", fromTable)) == 0)
                Tavolo.Release(Convert.ToInt32(fromTable));
        }

        /// <summary>Stores the message and prints it on its destination (the spool).</summary>
        public void SendMessage(TipoDestMessaggio destType, int destId, int fromId, string message, bool isFax, bool u6)
        {
            object destination = HotelDatabase.Scalar(Company, "SELECT DESCRIZIONE FROM HS_DESTINAZIONI WHERE ID = @p0", destId);
            if (destination == null)
                throw new Exception("Destinazione " + destId + " non trovata.");
            int id = HotelDatabase.Insert(Company, "INSERT INTO HS_MESSAGGI (TIPODEST, DESTINAZIONE, MITTENTE, FAX, TESTO, DATA) VALUES (@p0, @p1, @p2, @p3, @p4, @p5)",
                (int)destType, destId, fromId, isFax ? "S" : "N", message, DateTime.Now);
            var text = new StringBuilder();
            text.AppendLine((isFax ? "MESSAGGIO DISEGNATO" : "MESSAGGIO") + " N. " + id);
            text.AppendLine("Destinazione: " + destId + " " + destination + " (" + destType + ")");
            text.AppendLine("Mittente: " + fromId);
            text.AppendLine("Data: " + DateTime.Now.ToString("dd/MM/yyyy HH:mm:ss"));
            text.AppendLine(isFax ? "Disegno: " + (message ?? "").Length + " caratteri" : message);
            Spool.Write("messaggio-" + id, text.ToString());
        }
    }

    /// <summary>Printed documents: one text file per document in the spool folder.</summary>
    internal static class Spool
    {
        public static string Write(string name, string text)
        {
            string path = Path.Combine(HotelSettings.SpoolDir, name + ".txt");
            File.WriteAllText(path, text, new UTF8Encoding(false));
            return path;
        }
    }

    /// <summary>A query result held in memory, already open on its first row.</summary>
    public class QuerySQL
    {
        private readonly ResultSet _result;
        private int _position;

        internal QuerySQL(ResultSet result)
        {
            _result = result;
        }

        public void First() => _position = 0;

        public void Next()
        {
            if (_position < _result.Rows.Count)
                _position++;
        }

        public bool Bof => _result.Rows.Count == 0 || _position == 0;

        public bool Eof => _position >= _result.Rows.Count;

        public int RecordCount => _result.Rows.Count;

        private int Column(string fieldName)
        {
            for (int i = 0; i < _result.Columns.Length; i++)
            {
                if (string.Equals(_result.Columns[i], fieldName, StringComparison.OrdinalIgnoreCase))
                    return i;
            }
            return -1;
        }

        public bool Locate(string keyField, object keyValue)
        {
            int column = Column(keyField);
            for (int i = 0; column >= 0 && i < _result.Rows.Count; i++)
            {
                if (Convert.ToString(_result.Rows[i][column]) == Convert.ToString(keyValue))
                {
                    _position = i;
                    return true;
                }
            }
            return false;
        }

        /// <summary>Null for SQL NULL, an unknown field or no current row.</summary>
        public object this[string fieldName]
        {
            get
            {
                int column = Column(fieldName);
                return column < 0 || Eof ? null : _result.Rows[_position][column];
            }
        }
    }

    public class Destinazione
    {
        internal Destinazione(int id, string description, TipoDestMessaggio type)
        {
            Id = id;
            descrizione = description;
            Tipo = type;
        }

        public int Id { get; }
        public string descrizione { get; }
        public TipoDestMessaggio Tipo { get; }
    }

    public class Destinazioni
    {
        private readonly List<Destinazione> _items = new List<Destinazione>();

        internal Destinazioni()
        {
            foreach (object[] row in HotelDatabase.Query(HotelAutomation.Company, "SELECT ID, DESCRIZIONE, TIPO FROM HS_DESTINAZIONI ORDER BY ID").Rows)
                _items.Add(new Destinazione(Convert.ToInt32(row[0]), Convert.ToString(row[1]), (TipoDestMessaggio)Convert.ToInt32(row[2])));
        }

        public int Count => _items.Count;

        public Destinazione this[int index] => _items[index];
    }

    public class Zona
    {
        internal Zona(int id, string description)
        {
            Id = id;
            descrizione = description;
        }

        public int Id { get; }
        public string descrizione { get; }
    }

    public class Mappa
    {
        private readonly List<Zona> _zones = new List<Zona>();

        internal Mappa()
        {
            foreach (object[] row in HotelDatabase.Query(HotelAutomation.Company, "SELECT ID, DESCRIZIONE FROM HS_ZONE ORDER BY ID").Rows)
                _zones.Add(new Zona(Convert.ToInt32(row[0]), Convert.ToString(row[1])));
        }

        public int CountZone => _zones.Count;

        public Zona this[int index] => _zones[index];

        public int GetZonaOggetto(int objectId)
        {
            object zone = HotelDatabase.Scalar(HotelAutomation.Company, "SELECT ZONA FROM HS_MAPPA WHERE TAVOLO = @p0", objectId);
            return zone == null ? -1 : Convert.ToInt32(zone);
        }
    }
}
