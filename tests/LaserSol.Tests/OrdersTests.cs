/*
 * Plays a waiter's work on the orders screen as terminal scripts and checks the result in three
 * places: the printed terminal output, the MOVTAV and TAVOLI rows read back through the shared
 * hotel fixture, and the ticket files spooled for table 1. Most tests start from OpenTable, which
 * logs in and opens table 1 with covers. They append their own steps with Steps and play
 * everything with RunToEnd, which also requires the script to reach its end. Tables are reset
 * before every test, and tests that play a second, unrelated scenario reset them again midway.
 */
using System.IO;
using System.Linq;
using Garverio.OLE.HotelAutomationWrap;
using Xunit;
using static Garverio.LaserSol.Tests.Terminals;

namespace Garverio.LaserSol.Tests
{
    /// <summary>The orders screen and sending the orders, as a waiter does them on a terminal.</summary>
    [Collection("Hotel")]
    public class OrdersTests
    {
        /// <summary>
        /// Injected by xUnit for the Hotel collection, so every test class in that collection works
        /// against the same hotel database.
        /// </summary>
        private readonly HotelFixture _hotel;

        public OrdersTests(HotelFixture hotel)
        {
            _hotel = hotel;
            // xUnit builds a new instance for each test, so this reset runs before every test and
            // each one starts from the same tables.
            _hotel.ResetTables();
        }

        /// <summary>Mario opens table 1 with two covers and hides the favourites.</summary>
        internal static string[] OpenTable(string waiter = "Mario", string password = "1234", int covers = 2)
        {
            // Appends to the login steps a long press on T1, the covers typed in the cover charge
            // form, and a wait for the orders form. With the default of 2 covers, a later ticket
            // lists "2 x Coperto". The defaults match Login's own, so OpenTable() and Login() use
            // the same waiter.
            return TablesMapTests.Login(waiter, password).Concat(new[]
            {
                "gesture lstTables T1 LongPress region=1", "wait MFE_CoverChargeForm", "type txtValue " + covers, "press btnConfirm", "wait MFE_OrdersForm"
            }).ToArray();
        }

        /// <summary>
        /// Reads one column of table 1's line for a plate code. Values come back as database text,
        /// such as "1.000" for a quantity or "45.0000" for a price, and the tests expect null where
        /// no such line was written.
        /// </summary>
        private string Line(int plate, string column) => _hotel.Value("SELECT " + column + " FROM MOVTAV WHERE TAVOLO = 1 AND PIATTO = " + plate);

        private static string LastTicket()
        {
            // Takes the newest ticket for table 1 in the spool directory by last write time, with
            // the file name breaking ties so that tickets written within the same clock tick still
            // give a fixed choice. Last() throws when no ticket exists, which fails the test.
            return File.ReadAllText(Directory.GetFiles(HotelFixture.SpoolDir, "comanda-1-*").OrderBy(File.GetLastWriteTimeUtc).ThenBy(f => f).Last());
        }

        [Fact]
        public void AddByCategoryRefusesSoldOutChecksStockAndAsksWeightAndPrice()
        {
            // One session covers four ways a plate is added. The sold-out plate is only answered
            // with a message box. The stock summary is confirmed and its plate is still added. A
            // weighed plate asks for its amount, so the typed 1.2 comes back as 1.200. An
            // open-priced plate asks for its price, so the typed 18 comes back as 18.0000. In the
            // printed output the message box lines appear joined by " / ", which is how the
            // expected texts are written.
            string output = RunToEnd(OpenTable(), Steps("pick lstPlates Antipasti", "click lstPlates Ostriche", "wait MFE_MessageBox", "press btnConfirm",
                "click lstPlates Prosciutto", "wait MFE_MessageBox", "press btnConfirm", "press btnCategory", "pick lstPlates Secondi",
                "click lstPlates Fiorentina", "wait MFE_AmountEditorForm", "type txtValue 1.2", "press btnConfirm", "wait MFE_OrdersForm",
                "click lstPlates Pesce", "wait MFE_PriceEditorForm", "type txtValue 18", "press btnConfirm", "wait MFE_OrdersForm", "press btnConfirm", "wait MFE_TablesMapForm"));
            Assert.Contains("PIATTO ESAURITO / *** / Ostriche", output);
            Assert.Contains("RIEPILOGO GIACENZA / *** / Prosciutto / Disponibile: 2 / Richiesta: 1", output);
            Assert.Null(Line(103, "ID"));
            Assert.Equal("1.000", Line(102, "QUANT"));
            Assert.Equal("1.200", Line(301, "QUANT"));
            Assert.Equal("45.0000", Line(301, "PREZZO"));
            Assert.Equal("18.0000", Line(302, "PREZZO"));
        }

        [Fact]
        public void FavouriteAddsItsPlate()
        {
            // Cancel on the cover charge form opens the table without covers. The favourite is
            // then pressed by its own button name, with no list pick.
            RunToEnd(TablesMapTests.Login(), Steps("gesture lstTables T1 LongPress region=1", "wait MFE_CoverChargeForm", "press btnCancel", "wait MFE_OrdersForm",
                "press btnFavourites", "press Bruschetta", "press btnConfirm", "wait MFE_TablesMapForm"));
            Assert.Equal("5.0000", Line(101, "PREZZO"));
        }

        [Fact]
        public void SearchNeedsThreeCharactersAndAddsTheResultChosen()
        {
            // Three searches run in one form. Two characters are refused, "xyz" finds nothing, and
            // "coca" lists the drink, which is picked and confirmed. Each refusal needs its
            // message box confirmed before the next text is typed.
            string output = RunToEnd(OpenTable(), Steps("press btnSearchPlate", "wait MFE_PlateSearchForm", "type txtTextToSearch co", "press btnSearch", "wait MFE_MessageBox",
                "press btnConfirm", "type txtTextToSearch xyz", "press btnSearch", "wait MFE_MessageBox", "press btnConfirm", "type txtTextToSearch coca",
                "press btnSearch", "pick lstSearchResults Coca Cola", "press btnConfirm", "wait MFE_OrdersForm", "press btnConfirm", "wait MFE_TablesMapForm"));
            Assert.Contains("Sono necessari almeno tre / caratteri", output);
            Assert.Contains("lblMessage: Nessun risultato.", output);
            Assert.Equal("1.000", Line(402, "QUANT"));
        }

        [Fact]
        public void SetMenuAddsTheCourseChosenInEachPool()
        {
            // In the pools, region=1 on an item opens its variations and region=0 only chooses it.
            // This matches the scripts here, where only the region=1 taps wait for
            // MFE_PlateVariationsForm. A second choice is made in the Primo pool after the first.
            RunToEnd(OpenTable(), Steps("pick lstPlates Menu", "click lstPlates Menu giorno", "wait MFE_PlateMenuForm", "gesture lstPlateMenuComponents Primo Tap",
                "gesture lstSelectionPool Spaghetti Tap region=1", "wait MFE_PlateVariationsForm", "gesture lstVariations Parmigiano Tap", "press btnConfirm",
                "wait MFE_PlateMenuForm", "gesture lstSelectionPool Lasagne Tap region=0", "gesture lstPlateMenuComponents Secondo Tap", "gesture lstSelectionPool Pollo Tap region=0",
                "press btnConfirm", "wait MFE_OrdersForm", "press btnConfirm", "wait MFE_TablesMapForm"));
            // The menu line's ID is read first, and each course chosen is expected to point back
            // to it through IDMOVMENU.
            string menu = Line(501, "ID");
            Assert.Equal(menu, Line(202, "IDMOVMENU"));
            Assert.Equal(menu, Line(304, "IDMOVMENU"));
            Assert.Equal("25.0000", Line(501, "PREZZO"));
            // The parmesan chosen for the spaghetti went with them.
            Assert.Null(Line(251, "ID"));
        }

        [Fact]
        public void VariationsAreAddedAndRemovedOnTheirPlate()
        {
            // Each variation is tapped once on one plate and twice on another. The parmesan added
            // to the lasagne is afterwards dragged off the orders list. The asserts expect a
            // positive and a negative line for the same variation, each tied to its own plate
            // through IDMOVCOLLEG, and a -1.000 line for the dragged parmesan rather than no line
            // at all.
            RunToEnd(OpenTable(), Steps("pick lstPlates Secondi", "click lstPlates Cotoletta region=1", "wait MFE_PlateVariationsForm", "gesture lstVariations Patatine Tap",
                "press btnConfirm", "wait MFE_OrdersForm", "click lstPlates Pollo region=1", "wait MFE_PlateVariationsForm", "gesture lstVariations Patatine Tap",
                "gesture lstVariations Patatine Tap", "press btnConfirm", "wait MFE_OrdersForm", "press btnCategory", "pick lstPlates Primi",
                "click lstPlates Lasagne region=1", "wait MFE_PlateVariationsForm", "gesture lstVariations Parmigiano Tap", "press btnConfirm",
                "wait MFE_OrdersForm", "gesture lstOrders Parmigiano Drag cell=0", "press btnConfirm", "wait MFE_TablesMapForm"));
            Assert.Equal("-1.000", Line(251, "QUANT"));
            Assert.Equal(Line(303, "ID"), _hotel.Value("SELECT IDMOVCOLLEG FROM MOVTAV WHERE PIATTO = 351 AND QUANT > 0"));
            Assert.Equal(Line(304, "ID"), _hotel.Value("SELECT IDMOVCOLLEG FROM MOVTAV WHERE PIATTO = 351 AND QUANT < 0"));
            // The variation is priced at 10% of its plate (Cotoletta 14.00).
            Assert.Equal("1.4000", _hotel.Value("SELECT PREZZO FROM MOVTAV WHERE PIATTO = 351 AND QUANT > 0"));
        }

        [Fact]
        public void MixPlateIsRefusedUntilComplete()
        {
            // The first Confirm comes with only one half of the mix chosen and is refused. After
            // the second half is added, the next Confirm closes the table. The halves point back
            // to the mix line through IDPIATTOMIX, each at a quantity of 0.500.
            string output = RunToEnd(OpenTable(), Steps("pick lstPlates Primi", "click lstPlates Pizza mista", "click lstPlates Margherita", "press btnConfirm",
                "wait MFE_MessageBox", "press btnConfirm", "click lstPlates Diavola", "press btnConfirm", "wait MFE_TablesMapForm"));
            Assert.Contains("Ipossibile chiudere la sessione, / ci sono piatti mix non", output);
            string mix = Line(203, "ID");
            Assert.Equal(mix, Line(204, "IDPIATTOMIX"));
            Assert.Equal("0.500", Line(205, "QUANT"));
            Assert.Equal("6.5000", Line(203, "PREZZO"));
        }

        [Fact]
        public void AmountChangesByGesturesAndEditorRefusingNegativeValues()
        {
            // The expected 3 follows from the 2 covers OpenTable types, two taps that add one each
            // and a slide left that takes one away: 2 + 1 + 1 - 1 = 3. The -3 typed in the editor
            // is refused and the editor is cancelled, so it changes nothing. The print steps show
            // the form state without waiting on a new form.
            string output = RunToEnd(OpenTable(), Steps("gesture lstOrders Coperto Tap cell=0 region=1", "gesture lstOrders Coperto Tap cell=0 region=1",
                "gesture lstOrders Coperto SlideLeft cell=0 region=1", "gesture lstOrders Coperto DoubleTap cell=0 region=1", "wait MFE_AmountEditorForm",
                "type txtValue -3", "press btnConfirm", "wait MFE_MessageBox", "press btnConfirm", "print", "press btnCancel", "wait MFE_OrdersForm", "print",
                "press btnConfirm", "wait MFE_TablesMapForm"));
            Assert.Contains("Impossibile inserire un valore / negativo.", output);
            Assert.Equal("3.000", Line(901, "QUANT"));

            // A sent lasagne with parmesan raised to 3 adds 2 more of both.
            _hotel.ResetTables();
            // After the first Confirm the table is opened again straight on the orders form. The
            // DoubleTap then opens the amount editor for the lasagne line that was already sent.
            RunToEnd(OpenTable(), Steps("pick lstPlates Primi", "click lstPlates Lasagne region=1", "wait MFE_PlateVariationsForm", "gesture lstVariations Parmigiano Tap",
                "press btnConfirm", "wait MFE_OrdersForm", "press btnConfirm", "wait MFE_TablesMapForm", "gesture lstTables T1 LongPress region=1", "wait MFE_OrdersForm",
                "gesture lstOrders Lasagne DoubleTap cell=0 region=1", "wait MFE_AmountEditorForm", "type txtValue 3", "press btnConfirm", "wait MFE_OrdersForm",
                "press btnConfirm", "wait MFE_TablesMapForm"));
            // SUM over the rows is needed because the sent line of 1 remains and the further 2
            // come as separate rows: 1 + 2 = 3, for the plate and for its variation alike.
            Assert.Equal("3.000", _hotel.Value("SELECT SUM(QUANT) AS N FROM MOVTAV WHERE TAVOLO = 1 AND PIATTO = 202"));
            Assert.Equal("3.000", _hotel.Value("SELECT SUM(QUANT) AS N FROM MOVTAV WHERE TAVOLO = 1 AND PIATTO = 251"));
        }

        [Fact]
        public void PriceChangeNeedsTheRight()
        {
            // The same Tap on the price cell is played first with the second waiter's credentials.
            // No editor form appears and nothing is typed, so the price is expected to stay at the
            // list 10.0000. The print step stands in for a wait, because no new form is shown.
            RunToEnd(OpenTable("Luigi", "5678"), Steps("pick lstPlates Primi", "click lstPlates Lasagne", "gesture lstOrders Lasagne Tap cell=1", "print",
                "press btnConfirm", "wait MFE_TablesMapForm"));
            Assert.Equal("10.0000", Line(202, "PREZZO"));
            _hotel.ResetTables();
            // With the default waiter, the same Tap opens the price editor, and the typed 7.5 is
            // stored as 7.5000.
            RunToEnd(OpenTable(), Steps("pick lstPlates Primi", "click lstPlates Lasagne", "gesture lstOrders Lasagne Tap cell=1", "wait MFE_PriceEditorForm",
                "type txtValue 7.5", "press btnConfirm", "wait MFE_OrdersForm", "press btnConfirm", "wait MFE_TablesMapForm"));
            Assert.Equal("7.5000", Line(202, "PREZZO"));
        }

        [Fact]
        public void DescriptionChangeIsSent()
        {
            // DoubleTap on the description cell, cell=1, opens the description editor. The new
            // text is expected in DESCRIZIONE once the orders are confirmed.
            RunToEnd(OpenTable(), Steps("pick lstPlates Primi", "click lstPlates Lasagne", "gesture lstOrders Lasagne DoubleTap cell=1", "wait MFE_ChangeDescriptionForm",
                "type txtDescription Lasagne vegetariane", "press btnConfirm", "wait MFE_OrdersForm", "press btnConfirm", "wait MFE_TablesMapForm"));
            Assert.Equal("Lasagne vegetariane", Line(202, "DESCRIZIONE"));
        }

        [Fact]
        public void SequenceOfALineAndInsertSequence()
        {
            // A line added without touching its sequence is printed as "(seq. 2)" in the ticket
            // test, and the single tap on the sequence cell precedes the expected SEQ of 3. The
            // print step puts the final orders screen into the output so that Screen can read the
            // insert-sequence button label.
            string output = RunToEnd(OpenTable(), Steps("pick lstPlates Primi", "click lstPlates Lasagne", "gesture lstOrders Lasagne Tap cell=2 region=1",
                "gesture btnInsertSequence Tap", "gesture btnInsertSequence Tap", "print", "press btnConfirm", "wait MFE_TablesMapForm"));
            Assert.Equal("3", Line(202, "SEQ"));
            // Screen returns the last printed orders screen of terminal 1001, so the label is the
            // one shown after both taps.
            Assert.Contains("btnInsertSequence: 2", Terminals.Screen(output, "[1001] MFE_OrdersForm"));
        }

        [Fact]
        public void SendNowAndAdvanceKeepTheTableOpen()
        {
            // The script ends with the orders form still open. The asserts therefore show that the
            // send-now button already writes the line and advances the sequence, while the table
            // stays locked by the waiter.
            string output = RunToEnd(OpenTable(), Steps("pick lstPlates Primi", "click lstPlates Lasagne", "gesture btnCurrentSequence Tap", "wait MFE_MessageBox",
                "press btnConfirm", "wait MFE_OrdersForm"));
            Assert.Contains("Avanzare alla sequenza / successiva?", output);
            Assert.Contains("btnCurrentSequence: S 1", Terminals.Screen(output, "[1001] MFE_OrdersForm"));
            Assert.Equal("1", _hotel.Value("SELECT AVANZSEQ FROM TAVOLI WHERE CODICE = 1"));
            Assert.Equal("Mario", _hotel.Value("SELECT LOCKEDBY FROM TAVOLI WHERE CODICE = 1"));
            Assert.Equal("1.000", Line(202, "QUANT"));

            // Older sequences shown on request come with their variations.
            _hotel.ResetTables();
            RunToEnd(OpenTable(), Steps("pick lstPlates Secondi", "click lstPlates Cotoletta region=1", "wait MFE_PlateVariationsForm", "gesture lstVariations Patatine Tap",
                "press btnConfirm", "wait MFE_OrdersForm", "press btnConfirm", "wait MFE_TablesMapForm"));
            // The sequence advance is set straight in TAVOLI, with no terminal step, before the
            // table is opened again from the map.
            _hotel.Execute("UPDATE TAVOLI SET AVANZSEQ = 5 WHERE CODICE = 1");
            // Cancel skips the cover charge form again. The print step shows the orders screen
            // after the sent orders are asked for.
            output = RunToEnd(TablesMapTests.Login(), Steps("gesture lstTables T1 LongPress region=1", "wait MFE_CoverChargeForm", "press btnCancel",
                "wait MFE_OrdersForm", "press btnShowSentOrders", "print"));
            Assert.Contains("Patatine", Terminals.Screen(output, "[1001] MFE_OrdersForm"));
        }

        [Fact]
        public void ConfirmSendsTheLinesPrintsTheTicketAndReleasesTheTable()
        {
            // A plain Confirm sends the lasagne, returns to the map and releases the lock. The
            // ticket is expected to hold both the covers from OpenTable and the new plate.
            string output = RunToEnd(OpenTable(), Steps("pick lstPlates Primi", "click lstPlates Lasagne", "press btnConfirm", "wait MFE_TablesMapForm"));
            Assert.Contains("[img7] | T1", Terminals.Screen(output, "[1001] MFE_TablesMapForm"));
            Assert.Null(_hotel.Value("SELECT LOCKEDBY FROM TAVOLI WHERE CODICE = 1"));
            Assert.Equal("10.0000", Line(202, "PREZZO"));
            string ticket = LastTicket();
            Assert.Contains("2 x Coperto", ticket);
            Assert.Contains("1 x Lasagne alla bolognese (seq. 2)", ticket);
        }

        [Fact]
        public void CancelSendsNothingAndReleasesTheTable()
        {
            // The covers typed at opening are dropped as well. No MOVTAV rows are expected for
            // table 1, and its occupation time is cleared along with the lock.
            string output = RunToEnd(OpenTable(), Steps("pick lstPlates Primi", "click lstPlates Lasagne", "press btnCancel", "wait MFE_MessageBox", "press btnConfirm",
                "wait MFE_TablesMapForm"));
            Assert.Contains("Annullare le modifiche e / chiudere il tavolo?", output);
            Assert.Null(_hotel.Value("SELECT LOCKEDBY FROM TAVOLI WHERE CODICE = 1"));
            Assert.Null(_hotel.Value("SELECT ORAOCCUPAZ FROM TAVOLI WHERE CODICE = 1"));
            Assert.Equal("0", _hotel.Value("SELECT COUNT(*) AS N FROM MOVTAV WHERE TAVOLO = 1"));
        }

        [Fact]
        public void CoversAreAddedAndRefusedWhenMandatoryAndEmpty()
        {
            // The mandatory-covers parameter is set in the shared database. The finally block puts
            // it back to 'NO' even when an assert fails, so the tests that follow open tables with
            // covers optional.
            _hotel.Execute("UPDATE HS_PARAMETRI SET VALORE = 'SI' WHERE NOME = 'R_CopertoObbligatorio'");
            try
            {
                // Typing 0 is refused with a message box, and the cover charge form returns. The 4
                // typed next is then stored as 4.000.
                string output = RunToEnd(TablesMapTests.Login(), Steps("gesture lstTables T1 LongPress region=1", "wait MFE_CoverChargeForm", "type txtValue 0",
                    "press btnConfirm", "wait MFE_MessageBox", "press btnConfirm", "wait MFE_CoverChargeForm", "type txtValue 4", "press btnConfirm",
                    "wait MFE_OrdersForm", "press btnConfirm", "wait MFE_TablesMapForm"));
                Assert.Contains("L'inserimento dei coperti è / obbligatorio.", output);
                Assert.Equal("4.000", Line(901, "QUANT"));
            }
            finally
            {
                _hotel.Execute("UPDATE HS_PARAMETRI SET VALORE = 'NO' WHERE NOME = 'R_CopertoObbligatorio'");
            }
        }

        [Fact]
        public void NewSubBillGetsItsOwnLines()
        {
            // Choosing NUOVO asks for descriptions twice, and the second text becomes the sub-bill
            // the table is opened on. The doubled backslash in the C# literal is a single
            // backslash in the script. The same text is expected back in the button label and in
            // IDCONTOSEP.
            string output = RunToEnd(OpenTable(), Steps("press btnTableBill", "wait MFE_MessageBox", "press btnConfirm", "wait MFE_BillReferencePopup",
                "pick lstBillReferences NUOVO", "wait MFE_ChangeBillRefDescriptionPopup", "type txtDescription PRINCIPALE", "press btnConfirm",
                "wait MFE_ChangeBillRefDescriptionPopup", "type txtDescription Os\\pi", "press btnConfirm",
                "wait MFE_CoverChargeForm", "press btnCancel", "wait MFE_OrdersForm", "pick lstPlates Primi", "click lstPlates Lasagne", "press btnConfirm",
                "wait MFE_TablesMapForm"));
            Assert.Contains("btnTableBill: TAV T1 - Os\\pi", output);
            Assert.Equal("Os\\pi", Line(202, "IDCONTOSEP"));
        }

        [Fact]
        public void DoNotPrintLineIsLeftOffTheTicket()
        {
            // The settings choice brings the cover charge form back, which is cancelled again.
            // Picking the Spaghetti row after the print icon is shown is the step that marks it,
            // and the ticket must then list the lasagne but not the spaghetti.
            RunToEnd(TablesMapTests.Login(), Steps("gesture lstTables T1 LongPress region=1", "wait MFE_CoverChargeForm", "press btnCancel", "wait MFE_OrdersForm",
                "press btnSettings", "wait MFE_OrderSettingsPopup", "pick lstOrderSettings Mostra icona stampa", "wait MFE_CoverChargeForm",
                "press btnCancel", "wait MFE_OrdersForm", "pick lstPlates Primi", "click lstPlates Lasagne", "click lstPlates Spaghetti", "pick lstOrders Spaghetti", "press btnConfirm", "wait MFE_TablesMapForm"));
            string ticket = LastTicket();
            Assert.Contains("Lasagne", ticket);
            Assert.DoesNotContain("Spaghetti", ticket);
        }

        [Fact]
        public void HandDrawnNoteReachesTheTicket()
        {
            // The first SlideLeft confirms the drawing form empty and gets the invalid-image
            // message. The second one draws before it confirms.
            string output = RunToEnd(OpenTable(), Steps("pick lstPlates Primi", "click lstPlates Lasagne", "gesture lstOrders Lasagne SlideLeft cell=1",
                "wait MFE_FaxMessageForm", "press btnConfirm", "wait MFE_MessageBox", "press btnConfirm", "gesture lstOrders Lasagne SlideLeft cell=1",
                "wait MFE_FaxMessageForm", "draw faxMsg", "press btnConfirm", "wait MFE_OrdersForm", "press btnConfirm", "wait MFE_TablesMapForm"));
            Assert.Contains("lblMessage: Immagine non valida.", output);
            Assert.Contains("Lasagne alla bolognese (seq. 2) [nota disegnata]", LastTicket());
            string drawing = Line(202, "IMGDATA");
            // The stored drawing is checked only by its length and by the absence of U+FFFD, the
            // character a text decoder puts in place of bytes it cannot map.
            Assert.Equal(856, drawing.Length);
            Assert.DoesNotContain('\uFFFD', drawing);
        }

        [Fact]
        public void OrderInfoTotalAndSummaries()
        {
            // Navigate on the line shows a message box that is only confirmed. Two entries of the
            // functions popup follow: the bill total in a message box, and the priced summary in
            // its own form.
            string output = RunToEnd(OpenTable(), Steps("pick lstPlates Primi", "click lstPlates Lasagne", "gesture lstOrders Lasagne Navigate cell=1", "wait MFE_MessageBox",
                "press btnConfirm", "press btnFunctions", "wait MFE_OrderFunctionsPopup", "pick lstOrderFunctions Totale conto", "wait MFE_MessageBox", "press btnConfirm",
                "press btnFunctions", "wait MFE_OrderFunctionsPopup", "pick lstOrderFunctions Riepilogo con prezzi", "wait MFE_BillSummaryForm", "press btnConfirm",
                "wait MFE_OrdersForm"));
            Assert.Contains("Lasagne", Terminals.Screen(output, "[1001] MFE_BillSummaryForm"));
            // The amount is expected with the generic currency sign ¤ in front.
            Assert.Contains("Totale conto: ¤14.00", output);
        }

        [Fact]
        public void DisplaySettingsAreSaved()
        {
            // The toggle is stored under the terminal's serial. The table is then left with
            // Cancel, so the setting is saved even when the orders are not.
            RunToEnd(TablesMapTests.Login(), Steps("gesture lstTables T1 LongPress region=1", "wait MFE_CoverChargeForm", "press btnCancel", "wait MFE_OrdersForm",
                "press btnSettings", "wait MFE_OrderSettingsPopup", "pick lstOrderSettings Mostra ordini inviati", "wait MFE_CoverChargeForm",
                "press btnCancel", "wait MFE_OrdersForm", "press btnCancel", "wait MFE_TablesMapForm"));
            Assert.Contains("Sol.1001.LoadSentSequences=True", File.ReadAllText(AppStatic.GetSettingsFilePath()));
        }

        [Fact]
        public void MoveOneSentLineToAnotherTable()
        {
            // After this set-up, table 1 opens straight on the orders form with sent lines, so the
            // script waits for no cover charge form.
            OLEUtils.DestroyTableOleObject(_hotel.Order(1));
            string output = RunToEnd(TablesMapTests.Login(), Steps("gesture lstTables T1 LongPress region=1", "wait MFE_OrdersForm",
                "pick lstOrders Spaghetti", "press btnFunctions", "wait MFE_OrderFunctionsPopup", "pick lstOrderFunctions Sposta piatto", "wait MFE_TableSelectForm",
                "gesture lstTables T6 Tap", "press btnOK", "wait MFE_MessageBox", "press btnConfirm", "wait MFE_OrdersForm", "press btnCancel", "wait MFE_TablesMapForm"));
            Assert.Contains("Spostato il piatto", output);
            // Counts every row on table 6 after the move, and the picked plate is a sent line of
            // table 1.
            Assert.Equal("2", _hotel.Value("SELECT COUNT(*) AS N FROM MOVTAV WHERE TAVOLO = 6"));
        }
    }
}
