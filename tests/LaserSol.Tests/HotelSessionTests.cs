/*
 * Checks table sessions against the running server. Confirming an order writes lines, prices,
 * links, occupancy and spool tickets, and a table held by one connection refuses others. Tables
 * can also be freed, moved, linked, split and billed. The constructor resets all tables before
 * each test. Most tests place the fixture's standard three-line order and release the session with
 * OLEUtils.DestroyTableOleObject before acting on the table. Results are read back with SQL on the
 * company database and from files the server writes to the spool directory, and each test works on
 * its own table numbers.
 */
using System;
using System.IO;
using System.Linq;
using Garverio.OLE;
using Garverio.OLE.HotelAutomationWrap;
using Xunit;

namespace Garverio.LaserSol.Tests
{
    [Collection("Hotel")]
    public class HotelSessionTests
    {
        private readonly HotelFixture _hotel;

        public HotelSessionTests(HotelFixture hotel)
        {
            _hotel = hotel;
            _hotel.ResetTables();
        }

        private static string[] Spool(string prefix)
        {
            // Files are sorted by last write time, with the file name breaking ties, so Last gives
            // the newest file with that prefix.
            return Directory.GetFiles(HotelFixture.SpoolDir, prefix + "*").OrderBy(f => File.GetLastWriteTimeUtc(f)).ThenBy(f => f).ToArray();
        }

        private TableObj Order(int table, string billRef = "")
        {
            return _hotel.Order(table, billRef);
        }

        private int LineId(int table, int plate)
        {
            // Returns the ID of the table's line for that plate. int.Parse throws if no such line
            // is found.
            return int.Parse(_hotel.Value("SELECT ID FROM MOVTAV WHERE TAVOLO = " + table + " AND PIATTO = " + plate));
        }

        [Fact]
        public void SessionWritesTheLinesWithListPricesLinksAndATicket()
        {
            // Tickets are counted first because other files with this prefix may already be in the
            // spool directory, so only the increase by one is checked.
            int tickets = Spool("comanda-1-").Length;
            var session = Order(1);
            Assert.NotEqual("", _hotel.Value("SELECT LOCKEDBY FROM TAVOLI WHERE CODICE = 1"));
            int spaghetti = LineId(1, 201);
            // The session uses price list 1, and spaghetti is stored at 8.0000 from it.
            Assert.Equal("8.0000", _hotel.Value("SELECT PREZZO FROM MOVTAV WHERE ID = " + spaghetti));
            // The Parmigiano line points back to the spaghetti line through IDMOVCOLLEG. MoveOrder
            // relies on this link to move the two lines together.
            Assert.Equal(spaghetti.ToString(), _hotel.Value("SELECT IDMOVCOLLEG FROM MOVTAV WHERE PIATTO = 251 AND TAVOLO = 1"));
            Assert.NotNull(_hotel.Value("SELECT ORAOCCUPAZ FROM TAVOLI WHERE CODICE = 1"));
            string ticket = File.ReadAllText(Spool("comanda-1-").Last());
            Assert.Equal(tickets + 1, Spool("comanda-1-").Length);
            Assert.Contains("2 x Spaghetti al pomodoro", ticket);
            Assert.Contains("Parmigiano", ticket);
            Assert.DoesNotContain("Acqua", ticket);

            // A second confirm changes the stored line by the delta given, and advances the sequence.
            session.AddPlate(spaghetti, 201, "Spaghetti al pomodoro", 1, 0, AppDefinitions.DEF_PRICE, PrintLineType.tcNormale, "0", 0, false, "", null);
            session.StepSeq = true;
            session.Confirm();
            // The stored quantity 2 plus the delta 1 gives 3.000, and StepSeq moves the table's
            // AVANZSEQ from 0 to 1.
            Assert.Equal("3.000", _hotel.Value("SELECT QUANT FROM MOVTAV WHERE ID = " + spaghetti));
            Assert.Equal("1", _hotel.Value("SELECT AVANZSEQ FROM TAVOLI WHERE CODICE = 1"));
            // Destroying the session object releases the table, so LOCKEDBY reads null again.
            OLEUtils.DestroyTableOleObject(session);
            Assert.Null(_hotel.Value("SELECT LOCKEDBY FROM TAVOLI WHERE CODICE = 1"));
        }

        [Fact]
        public void TableHeldByAnotherSessionIsRefused()
        {
            var first = new TableObj(_hotel.Ha, 2);
            first.Open();
            // The second session comes through a new connection. While the first session holds
            // table 2, the second one's Open throws, and so does FreeTable through the holding
            // connection. After the first session closes, the second can open, and it is closed
            // again so the table is not left held.
            var other = new TableObj(HotelFixture.Connect(), 2);
            Assert.ThrowsAny<Exception>(() => other.Open());
            Assert.ThrowsAny<Exception>(() => _hotel.Ha.FreeTable(2));
            first.Close();
            other.Open();
            other.Close();
        }

        [Fact]
        public void FreeTableRemovesItsLinesAndOccupancy()
        {
            // The session is destroyed before FreeTable because a held table refuses to be freed,
            // as TableHeldByAnotherSessionIsRefused shows.
            OLEUtils.DestroyTableOleObject(Order(3));
            _hotel.Ha.FreeTable(3);
            // The "AS N" alias lets Value find the count column by name.
            Assert.Equal("0", _hotel.Value("SELECT COUNT(*) AS N FROM MOVTAV WHERE TAVOLO = 3"));
            Assert.Null(_hotel.Value("SELECT ORAOCCUPAZ FROM TAVOLI WHERE CODICE = 3"));
        }

        [Fact]
        public void MoveTableIntoASubBill()
        {
            OLEUtils.DestroyTableOleObject(Order(4));
            _hotel.Ha.MoveTable(4, 8, true, "Ospite");
            // All three lines land on table 8 under the sub-bill "Ospite". Table 4 loses its
            // occupancy time and table 8 gains one.
            Assert.Equal("3", _hotel.Value("SELECT COUNT(*) AS N FROM MOVTAV WHERE TAVOLO = 8 AND IDCONTOSEP = 'Ospite'"));
            Assert.Null(_hotel.Value("SELECT ORAOCCUPAZ FROM TAVOLI WHERE CODICE = 4"));
            Assert.NotNull(_hotel.Value("SELECT ORAOCCUPAZ FROM TAVOLI WHERE CODICE = 8"));
            // Moving a table onto itself fails with the Italian message, the language the tests
            // run in. MainWindowTests checks the English one.
            var error = Assert.ThrowsAny<Exception>(() => _hotel.Ha.MoveTable(8, 8));
            Assert.StartsWith("Impossibile spostare il tavolo", error.Message);
        }

        [Fact]
        public void LinkAndUnlinkTables()
        {
            // The second table is linked to the first: table 6 records 5 as its TAVPRINC, and
            // UnlinkTable clears it.
            _hotel.Ha.LinkTables(5, 6);
            Assert.Equal("5", _hotel.Value("SELECT TAVPRINC FROM TAVOLI WHERE CODICE = 6"));
            _hotel.Ha.UnlinkTable(6);
            Assert.Null(_hotel.Value("SELECT TAVPRINC FROM TAVOLI WHERE CODICE = 6"));
        }

        [Fact]
        public void MoveOneOrderLineWithTheLinesLinkedToIt()
        {
            OLEUtils.DestroyTableOleObject(Order(9));
            int spaghetti = LineId(9, 201);
            // Moving the spaghetti line also moves the Parmigiano line linked to it. Two lines go
            // to table 10 with sequence 3 and sub-bill "Bambini", and only the water stays on
            // table 9.
            _hotel.Ha.MoveOrder(spaghetti, 10, 3, true, "Bambini");
            Assert.Equal("2", _hotel.Value("SELECT COUNT(*) AS N FROM MOVTAV WHERE TAVOLO = 10 AND SEQ = 3 AND IDCONTOSEP = 'Bambini'"));
            Assert.Equal("1", _hotel.Value("SELECT COUNT(*) AS N FROM MOVTAV WHERE TAVOLO = 9"));
        }

        [Fact]
        public void SendMessageReachesItsDestination()
        {
            // Sends to printer destination 2 from terminal 1001. The spool file shows the
            // destination number with its description, the sender and the text.
            _hotel.Ha.SendMessage(GeriDestinationType.tdStampante, 2, 1001, "Tavolo 3 senza glutine", false);
            string message = File.ReadAllText(Spool("messaggio-").Last());
            Assert.Contains("Destinazione: 2 Bar", message);
            Assert.Contains("Mittente: 1001", message);
            Assert.Contains("Tavolo 3 senza glutine", message);
        }

        [Fact]
        public void BillIsEditedPrintedAndConfirmed()
        {
            OLEUtils.DestroyTableOleObject(Order(7));
            var bill = new ContoObj(_hotel.Ha);
            bill.TableId = 7;
            // The three ordered lines total 20. The first line is then cut to one unit (8.00), the
            // third line is removed and a 1.50 service line is added. With the remaining ordered
            // line's 2.00, this gives 8.00 + 2.00 + 1.50 = 11.50.
            Assert.Equal(3, bill.LinesCount);
            Assert.Equal(20M, bill.BillTotal);
            bill.EditLineAt(0, 1);
            bill.RemoveLineAt(2);
            bill.AddLine(0, -1, "Servizio", 1, 1.5M, 0, false, "");
            Assert.Equal(11.5M, bill.BillTotal);
            bill.DocType = GeriDocumentType.tdRicevuta;
            bill.PaidAmount = bill.BillTotal;
            // Print returns the document number, which names the single spool file for this
            // receipt. Another receipt printed on the same table gets the next number.
            int number = bill.Print();
            string document = File.ReadAllText(Spool("documento-tdRicevuta-" + number).Single());
            Assert.Contains("TOTALE 11.50", document);
            Assert.Contains("1 x Spaghetti al pomodoro 8.00", document);
            Assert.Equal(number + 1, new ContoObj(_hotel.Ha) { TableId = 7, DocType = GeriDocumentType.tdRicevuta }.Print());
            bill.Confirm(true);
            // The unit billed of two and the variation leave the table; the water and one spaghetti stay.
            Assert.Equal("1.000", _hotel.Value("SELECT QUANT FROM MOVTAV WHERE TAVOLO = 7 AND PIATTO = 201"));
            Assert.Equal("2", _hotel.Value("SELECT COUNT(*) AS N FROM MOVTAV WHERE TAVOLO = 7"));

            // A second bill over what is left is printed and confirmed. This empties the table and
            // clears its occupancy time.
            var rest = new ContoObj(_hotel.Ha) { TableId = 7, DocType = GeriDocumentType.tdRicevuta };
            rest.Print();
            rest.Confirm(true);
            Assert.Null(_hotel.Value("SELECT ORAOCCUPAZ FROM TAVOLI WHERE CODICE = 7"));
        }
    }
}
