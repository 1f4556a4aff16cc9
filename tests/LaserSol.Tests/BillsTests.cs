/*
 * Drives terminal 1001 of the waiter program through scripts and checks what the runs leave
 * behind: spooled documents, printed screens, and the TAVOLI, MOVTAV and HS_DOCUMENTI rows. Each
 * test passes script fragments to Terminals in order. Order logs in and orders at T5, Print walks
 * the print popup to a document type, and the test appends its own steps. Document and Table then
 * read the results back. The constructor resets the tables, and the shared "Hotel" collection
 * keeps these tests from running alongside others on the same database.
 */
using System.IO;
using System.Linq;
using Xunit;

namespace Garverio.LaserSol.Tests
{
    /// <summary>Bills, split bill, belt printer, order card and messages, as a waiter does them.</summary>
    [Collection("Hotel")]
    public class BillsTests
    {
        private readonly HotelFixture _hotel;

        /// <summary>
        /// xUnit builds a new instance for each test, so every test starts from reset tables. A
        /// test that changes some other setting restores it itself, as the cash-register test does.
        /// </summary>
        public BillsTests(HotelFixture hotel)
        {
            _hotel = hotel;
            _hotel.ResetTables();
        }

        /// <summary>The waiter opens T5 (10% service) with two covers and a lasagne.</summary>
        private static string[] Order(string waiter = "Mario", string password = "1234", string options = "")
        {
            // Traced through the script actions: "on 1001" plus the options powers the terminal,
            // and "beltprinter" or "ordercard" adds that device. The gesture line becomes a
            // LongPress on the row showing T5 with region 1. Two covers at 2.00 plus the 10.00
            // lasagne make 14.00, and 10% service brings it to 15.40.
            return new[]
            {
                "on 1001 " + options, "wait MFE_LoginForm", "pick lstUsers " + waiter, "type txtPassword " + password, "press btnConfirm", "wait MFE_TablesMapForm",
                "gesture lstTables T5 LongPress region=1", "wait MFE_CoverChargeForm", "type txtValue 2", "press btnConfirm", "wait MFE_OrdersForm",
                "pick lstPlates Primi", "click lstPlates Lasagne"
            };
        }

        private static string[] Print(string document)
        {
            // The message box is confirmed before the popup shows. The fragment stops at the
            // document pick, so each caller appends whatever it waits for next.
            return new[] { "press btnPrint", "wait MFE_MessageBox", "press btnConfirm", "wait MFE_PrintFunctionsPopup", "pick lstDocumentTypes " + document };
        }

        private static string Document(string type)
        {
            // Picks the newest spool file of that type by UTC write time, with ties broken by
            // name. Last throws when nothing of that type was spooled, which fails the test.
            return File.ReadAllText(Directory.GetFiles(HotelFixture.SpoolDir, "documento-" + type + "-*").OrderBy(File.GetLastWriteTimeUtc).ThenBy(f => f).Last());
        }

        /// <summary>
        /// Reads one column of the TAVOLI row for table 5, the table every script here uses.
        /// </summary>
        private string Table(string column) => _hotel.Value("SELECT " + column + " FROM TAVOLI WHERE CODICE = 5");

        [Fact]
        public void PrintedReceiptClosesTheBillAndPrecontoLeavesTheTableBusy()
        {
            // The receipt closes the bill: 15.40 as traced in Order. T5 gets a different map image
            // and its occupation time is cleared.
            string output = Terminals.RunToEnd(Order(), Print("Ricevuta"), new[] { "wait MFE_TablesMapForm" });
            string receipt = Document("tdRicevuta");
            Assert.Contains("1 x Lasagne alla bolognese 10.00 = 10.00", receipt);
            Assert.Contains("Servizio: 10.00%", receipt);
            Assert.Contains("TOTALE 15.40", receipt);
            Assert.Contains("[img8] | T5", Terminals.Screen(output, "[1001] MFE_TablesMapForm"));
            Assert.Null(Table("ORAOCCUPAZ"));

            // The same order printed as a preconto leaves the table busy, with STATO 1 and another
            // image on the map.
            output = Terminals.RunToEnd(Order(), Print("Preconto"), new[] { "wait MFE_TablesMapForm" });
            Assert.Contains("TOTALE 15.40", Document("tdProforma"));
            Assert.Contains("[img7] | T5", Terminals.Screen(output, "[1001] MFE_TablesMapForm"));
            Assert.Equal("1", Table("STATO"));
        }

        [Fact]
        public void WaiterWithoutTheRightIsRefusedThatDocument()
        {
            // Anna with password 0000 is refused the Proforma, so the run ends on the message box
            // with the refusal.
            string output = Terminals.RunToEnd(Order("Anna", "0000"), Print("Proforma"), new[] { "wait MFE_MessageBox" });
            Assert.Contains("Utente non abilitato alla stampa / del documento selezionato", output);
        }

        [Fact]
        public void CashRegisterIsChosenFirstWhenThereAreTwo()
        {
            // With two cash registers in this parameter, the popup asks for one before the
            // document type. The finally block puts NULL back so later tests in the collection see
            // none.
            _hotel.Execute("UPDATE HS_PARAMETRI SET VALORE = '2_Cassa1_0_0|3_Cassa2_0_0' WHERE NOME = '7Ext_Rc_EthECRList'");
            try
            {
                string output = Terminals.RunToEnd(Order(), new[] { "press btnPrint", "wait MFE_MessageBox", "press btnConfirm", "wait MFE_PrintFunctionsPopup",
                    "pick lstECRDestinations Cassa2", "pick lstDocumentTypes Scontrino", "wait MFE_TablesMapForm" });
                // The screen printed on reaching the popup lists Cassa1 as well, even though
                // Cassa2 is the one picked.
                Assert.Contains("- Cassa1", Terminals.Screen(output, "[1001] MFE_PrintFunctionsPopup"));
                Assert.Contains("TOTALE 15.40", Document("tdCassaElettronica"));
            }
            finally
            {
                _hotel.Execute("UPDATE HS_PARAMETRI SET VALORE = NULL WHERE NOME = '7Ext_Rc_EthECRList'");
            }
        }

        [Fact]
        public void SplitBillPrintsThePartToPayAndTheRestStays()
        {
            // Adds half a fiorentina, saves, reopens T5 and splits the bill. The Tap goes on cell
            // 2 of the Coperto row and of the row whose text contains "fiorentina"; no cell equals
            // that word, so the row is matched by substring. On the split form, print goes
            // straight to the popup.
            Terminals.RunToEnd(Order(), new[] { "press btnCategory", "pick lstPlates Secondi", "click lstPlates Fiorentina", "wait MFE_AmountEditorForm",
                "type txtValue 0.5", "press btnConfirm", "wait MFE_OrdersForm", "press btnConfirm", "wait MFE_TablesMapForm",
                "gesture lstTables T5 LongPress region=1", "wait MFE_OrdersForm",
                "press btnFunctions", "wait MFE_OrderFunctionsPopup", "pick lstOrderFunctions Dividi conto", "wait MFE_OrdersSplitForm",
                "gesture lstOrders Coperto Tap cell=2", "gesture lstOrders fiorentina Tap cell=2", "press btnPrint", "wait MFE_PrintFunctionsPopup",
                "pick lstDocumentTypes Ricevuta", "wait MFE_OrdersSplitForm" });
            string receipt = Document("tdRicevuta");
            Assert.Contains("1 x Coperto 2.00", receipt);
            // 45.00 at 0.5 gives 22.50. The lasagne stays on the table, off this receipt.
            Assert.Contains("0.5 x Bistecca alla fiorentina 45.00 = 22.50", receipt);
            Assert.DoesNotContain("Lasagne", receipt);
            // After the split receipt, MOVTAV still holds rows for table 5: what was left unpaid.
            Assert.Equal("1.000", _hotel.Value("SELECT QUANT FROM MOVTAV WHERE TAVOLO = 5 AND PIATTO = 901"));
            Assert.NotNull(_hotel.Value("SELECT ID FROM MOVTAV WHERE TAVOLO = 5 AND PIATTO = 202"));
        }

        [Fact]
        public void BeltPrinterPrintsTheSlipAndRetriesWhenOutOfPaper()
        {
            // The count is taken before the run, so the check below is relative to whatever
            // earlier tests registered.
            int registered = int.Parse(_hotel.Value("SELECT COUNT(*) AS N FROM HS_DOCUMENTI WHERE TAVOLO = 5"));
            // "printer OutOfPaper" makes only the next job fail, because the printer resets its
            // result to Success after each job; confirming the message box prints again. "sleep
            // 600" outlasts the 300 ms a simulated job takes before it reports.
            string output = Terminals.RunToEnd(Order(options: "beltprinter"), new[] { "printer OutOfPaper" }, Print("Preconto BT"),
                new[] { "wait MFE_MessageBox", "press btnConfirm", "sleep 600" });
            Assert.Contains("[1001] BELTPRINTER OutOfPaper", output);
            Assert.Contains("carta mancante", output);
            // The failure line is "BELTPRINTER OutOfPaper", with a space after the header.
            // Searching for the header followed by a newline therefore lands on the slip of the
            // successful job.
            Assert.Contains("TOTALE: ¤15.40", output.Substring(output.IndexOf("[1001] BELTPRINTER" + System.Environment.NewLine)));
            // The slip printed twice is still registered only once.
            Assert.Equal((registered + 1).ToString(), _hotel.Value("SELECT COUNT(*) AS N FROM HS_DOCUMENTI WHERE TAVOLO = 5"));

            _hotel.ResetTables();
            // Without the beltprinter option on the "on" line, a BT document ends in the
            // not-configured message.
            output = Terminals.RunToEnd(Order(), Print("Proforma BT"), new[] { "wait MFE_MessageBox" });
            Assert.Contains("Stampante Bluetooth non / configurata o non connessa.", output);
        }

        [Fact]
        public void ProformaAndTillReceiptWithPrecontoOnTheBeltPrinter()
        {
            // Two belt-printer runs at T5: first the Proforma, then a new order of one cover and
            // spaghetti printed as till receipt plus preconto. Each "sleep 600" waits past the 300
            // ms job.
            string output = Terminals.RunToEnd(Order(options: "beltprinter"), Print("Proforma BT"), new[] { "sleep 600", "wait MFE_TablesMapForm",
                "gesture lstTables T5 LongPress region=1", "wait MFE_CoverChargeForm", "type txtValue 1", "press btnConfirm", "wait MFE_OrdersForm",
                "pick lstPlates Primi", "click lstPlates Spaghetti" }, Print("Scontrino + Preconto BT"), new[] { "sleep 600", "wait MFE_TablesMapForm" });
            // Splitting on the end marker gives one more piece than there are markers, so 2 means
            // both jobs printed.
            Assert.Equal(2, output.Split(new[] { "[1001] END BELTPRINTER" }, System.StringSplitOptions.None).Length - 1);
            Assert.Contains("TOTALE: ¤15.40", output.Substring(output.IndexOf("[1001] BELTPRINTER" + System.Environment.NewLine)));
            Assert.Contains("Registrazione Proforma per il tavolo 5.", output);
            // The till receipt belongs to the second order: 10.00 plus 10% service is 11.00.
            Assert.Contains("TOTALE 11.00", Document("tdCassaElettronica"));
        }

        [Fact]
        public void OrderCardDiscountAndMinimumChargeReachTheBill()
        {
            // "card 0A1B2C3D" hands the reader 8 / 2 = 4 bytes parsed from hex. "print" puts the
            // card form, with its holder, into the output.
            string output = Terminals.RunToEnd(Order(options: "ordercard"), new[] { "press btnOpenCardReader", "wait MFE_OrdersCardForm", "card 0A1B2C3D", "print",
                "press btnConfirm", "wait MFE_OrdersForm" }, Print("Ricevuta"), new[] { "wait MFE_TablesMapForm" });
            Assert.Contains("Titolare: Bianchi Carla", Terminals.Screen(output, "[1001] MFE_OrdersCardForm"));
            string receipt = Document("tdRicevuta");
            Assert.Contains("Sconto card: 10.00%", receipt);
            // 15.40 less 10% is 13.86, raised to the card's minimum charge of 20.
            Assert.Contains("Servizio card", receipt);
            Assert.Contains("TOTALE 20.00", receipt);
            Assert.Contains("Card 680894467: 20.00", receipt);
        }

        [Fact]
        public void CardThatDoesNotCoverTheBillIsRefusedAndNoReaderNoCard()
        {
            // Reads a good card, then a failed read, then a second card, printing the form after
            // each. Confirming and pressing print then ends on a message box.
            string output = Terminals.RunToEnd(Order(options: "ordercard"), new[] { "press btnOpenCardReader", "wait MFE_OrdersCardForm", "card 0A1B2C3D", "card fail", "print",
                "card 11223344", "print", "press btnConfirm", "wait MFE_OrdersForm", "press btnPrint", "wait MFE_MessageBox" });
            // A failed read after a good one leaves no card, not the credit of the card read before.
            string afterFail = output.Substring(output.IndexOf("> card fail"), output.IndexOf("> card 11223344") - output.IndexOf("> card fail"));
            // The slice runs from the echo of the fail action to the echo of the next card action,
            // so it holds only the screen printed after the failed read.
            Assert.Contains("Card non presente", afterFail);
            Assert.DoesNotContain("Bianchi", afterFail);
            // These messages follow the second card, whose available credit does not cover the
            // bill.
            Assert.Contains("POSSIBILE", output);
            Assert.Contains("disponibilità non copre", output);
            // Ordered without the ordercard option, the card button is shown disabled.
            output = Terminals.Run(Order().Concat(new[] { "press btnOpenCardReader" }).ToArray());
            Assert.Contains("btnOpenCardReader: Card (disabled)", Terminals.Screen(output, "[1001] MFE_OrdersForm"));
        }

        [Fact]
        public void HandDrawnMessageReachesItsDestination()
        {
            // Three attempts to send a message. The first has no destination, the second picks Bar
            // but draws nothing, and the third draws and then picks Bar. Each confirm is answered
            // on a message box before the next step.
            string output = Terminals.RunToEnd(TablesMapTests.Login(), new[] { "press btnTableFunctions", "wait MFE_TableFunctionsPopup",
                "pick lstTableFunctions Invia messaggio", "wait MFE_FaxMessageForm", "press btnConfirm", "wait MFE_MessageBox", "press btnConfirm",
                "wait MFE_FaxMessageForm", "pick lstDestinations Bar", "press btnConfirm", "wait MFE_MessageBox", "press btnConfirm",
                "press btnTableFunctions", "wait MFE_TableFunctionsPopup", "pick lstTableFunctions Invia messaggio", "wait MFE_FaxMessageForm",
                "draw faxMsg", "pick lstDestinations Bar", "press btnConfirm", "wait MFE_MessageBox" });
            Assert.Contains("lblMessage: Nessuna destinazione selezionata", output);
            Assert.Contains("lblMessage: Immagine non valida.", output);
            Assert.Contains("Messaggio inviato", Terminals.Screen(output, "[1001] MFE_MessageBox"));
            // Picks the newest message file, the same way Document picks documents.
            string message = File.ReadAllText(Directory.GetFiles(HotelFixture.SpoolDir, "messaggio-*").OrderBy(File.GetLastWriteTimeUtc).ThenBy(f => f).Last());
            Assert.Contains("MESSAGGIO DISEGNATO", message);
            Assert.Contains("Destinazione: 2 Bar", message);
            Assert.Contains("Mittente: 1001", message);
        }
    }
}
