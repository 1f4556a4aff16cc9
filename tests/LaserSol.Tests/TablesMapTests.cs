/*
 * Plays login, the tables map and the actions on a single table as terminal scripts. It then
 * checks the printed screens, the TAVOLI and MOVTAV rows and the saved settings file. Login builds
 * the steps most scripts here and in OrdersTests begin with: power on a terminal by serial, pick a
 * waiter, type the password and wait for the map. Tests that need an occupied table first build it
 * with the fixture's Order and pass it to OLEUtils.DestroyTableOleObject. When the lock between
 * waiters is tested, two terminals play in the same script.
 */
using System.IO;
using System.Linq;
using Garverio.OLE.HotelAutomationWrap;
using Xunit;
using static Garverio.LaserSol.Tests.Terminals;

namespace Garverio.LaserSol.Tests
{
    /// <summary>Login, the tables map and the table functions, as a waiter does them on a terminal.</summary>
    [Collection("Hotel")]
    public class TablesMapTests
    {
        private readonly HotelFixture _hotel;

        public TablesMapTests(HotelFixture hotel)
        {
            _hotel = hotel;
            // xUnit builds a new instance for each test, so every test starts from freshly reset
            // tables.
            _hotel.ResetTables();
        }

        /// <summary>
        /// The serial becomes the "[serial]" prefix that Screen searches for. A second terminal
        /// passes 1002 so that its screens can be told apart from those of 1001.
        /// </summary>
        internal static string[] Login(string waiter = "Mario", string password = "1234", int serial = 1001)
        {
            return new[] { "on " + serial, "wait MFE_LoginForm", "pick lstUsers " + waiter, "type txtPassword " + password, "press btnConfirm", "wait MFE_TablesMapForm" };
        }

        /// <summary>
        /// Reads one TAVOLI column by table code. The ORAOCCUPAZ and TAVPRINC checks expect null
        /// when the table is free or unlinked.
        /// </summary>
        private string Table(int code, string column) => _hotel.Value("SELECT " + column + " FROM TAVOLI WHERE CODICE = " + code);

        [Fact]
        public void LoginRefusesNoWaiterAndAWrongPasswordThenShowsTheMap()
        {
            // Four parts are played as one session. Confirm with no waiter chosen, then a wrong
            // password, and after each message box a final regular Login that must reach the map.
            string output = RunToEnd(Steps("on 1001", "wait MFE_LoginForm", "press btnConfirm", "wait MFE_MessageBox"),
                Steps("press btnConfirm", "pick lstUsers Mario", "type txtPassword 12345", "press btnConfirm", "wait MFE_MessageBox"),
                Steps("press btnConfirm"), Login());
            Assert.Contains("lblMessage: Selezionare un cameriere.", output);
            Assert.Contains("lblMessage: Password non corretta.", output);
            Assert.Contains("- [img8] | T1", Terminals.Screen(output, "[1001] MFE_TablesMapForm"));
        }

        [Fact]
        public void LoginOptionsChangeThemeAndKeyboardAndSyncTheLists()
        {
            // The three options are played before any login. The settings file is read only after
            // the run, once the options have been saved under the "Sol.1001." prefix.
            string output = RunToEnd(Steps("on 1001", "wait MFE_LoginForm", "press btnChangeTheme", "press btnKeyBoardLayout", "press btnForceDataSynch",
                "wait MFE_MessageBox", "press btnConfirm", "wait MFE_LoginForm"));
            string settings = File.ReadAllText(AppStatic.GetSettingsFilePath());
            Assert.Contains("Sol.1001.Theme=lasersol_light", settings);
            Assert.Contains("Sol.1001.KeyboardLayout=ABC", settings);
            Assert.Contains("lblMessage: Sincronizzare liste?", output);
            // The sync form is already printed at power on, so LastIndexOf is needed to prove that
            // one is printed again after the echoed "> press" line.
            Assert.True(output.LastIndexOf("[1001] MFE_SynchDataForm") > output.IndexOf("> press btnForceDataSynch"));
        }

        [Fact]
        public void LogoutAsksAndReturnsToTheLogin()
        {
            string output = RunToEnd(Login(), Steps("press btnLogout", "wait MFE_MessageBox", "press btnConfirm", "wait MFE_LoginForm"));
            Assert.Contains("lblMessage: Effettuare il Logout?", output);
            // The login form is printed before the first login as well, so only its last
            // occurrence after the logout step proves the return.
            Assert.True(output.LastIndexOf("[1001] MFE_LoginForm") > output.IndexOf("> press btnLogout"));
        }

        [Fact]
        public void MapShowsEachZoneBusyAndLinkedTables()
        {
            // Table 2 is occupied and table 4 is linked to it, which the map prints as "T4 >> T2".
            // The zone is pressed between prints. The last print, read by Screen, comes after two
            // zone presses and is expected back on Sala, while the Terrazza label and T7 are
            // looked for in the whole output. The columns choice is saved as lstTables=4.
            OLEUtils.DestroyTableOleObject(_hotel.Order(2));
            _hotel.Ha.LinkTables(2, 4);
            string output = RunToEnd(Login(), Steps("print", "press btnZone", "print", "press btnZone", "press btnColumns", "press btnRefresh", "print"));
            string map = Terminals.Screen(output, "[1001] MFE_TablesMapForm");
            Assert.Contains("- [img7] | T2", map);
            Assert.Contains("- [img7] | T4 >> T2", map);
            Assert.Contains("- [img8] | T1", map);
            Assert.Contains("btnZone: Sala", map);
            Assert.Contains("btnZone: Terrazza", output);
            Assert.Contains("- [img8] | T7", output);
            Assert.Contains("Sol.1001.MFE_TablesMapForm.lstTables=4", File.ReadAllText(AppStatic.GetSettingsFilePath()));
        }

        [Fact]
        public void PriceListChosenOnTheMapIsTheListOfTheNextTable()
        {
            // The price list chosen on the map shows only on its button until a table is opened.
            // Opening T1 afterwards is what writes list 2 into LCORRENTE.
            string output = RunToEnd(Login(), Steps("press btnPriceList", "wait MFE_SelectPriceListPopup", "pick lstPriceList Listino Terrazza", "wait MFE_TablesMapForm",
                "gesture lstTables T1 LongPress region=1", "wait MFE_CoverChargeForm"));
            Assert.Contains("btnPriceList: L 2", Terminals.Screen(output, "[1001] MFE_TablesMapForm"));
            Assert.Equal("2", Table(1, "LCORRENTE"));
        }

        [Fact]
        public void DoubleTapShowsTheBillTotal()
        {
            OLEUtils.DestroyTableOleObject(_hotel.Order(1));
            string output = RunToEnd(Login(), Steps("gesture lstTables T1 DoubleTap", "wait MFE_MessageBox"));
            // 2 x 8.00 spaghetti, 2 x 1.00 parmigiano, 1 x 2.00 water.
            Assert.Contains("Totale conto: ¤20.00", Terminals.Screen(output, "[1001] MFE_MessageBox"));
        }

        [Fact]
        public void OpenTableLocksItForTheWaiterAndRefusesAnother()
        {
            // Terminal 1001 opens T1 and keeps it open while terminal 1002 logs in as another
            // waiter and long-presses the same table. Each terminal's screens are then read under
            // its own prefix.
            OLEUtils.DestroyTableOleObject(_hotel.Order(1));
            string output = RunToEnd(Login(), Steps("gesture lstTables T1 LongPress region=1", "wait MFE_OrdersForm"),
                Login("Luigi", "5678", 1002), Steps("gesture lstTables T1 LongPress region=1", "wait MFE_MessageBox"));
            Assert.Equal("Mario", Table(1, "LOCKEDBY"));
            Assert.Equal("1", Table(1, "CCORRENTE"));
            string orders = Terminals.Screen(output, "[1001] MFE_OrdersForm");
            Assert.Contains("2 | Spaghetti al pomodoro", orders);
            Assert.Contains("Il tavolo 1(T1) è aperto da / Mario(Mario)", Terminals.Screen(output, "[1002] MFE_MessageBox"));
        }

        [Fact]
        public void SearchOpensTheTableNamedAndRefusesEmptyOrUnknownNames()
        {
            // Three searches run in one popup. An empty name and T99 are each refused with a
            // message box, while the lowercase "t8" still finds T8 and opens it, which locks it
            // for the waiter.
            string output = RunToEnd(Login(), Steps("press btnSearch", "wait MFE_TableSearchPopup", "press btnSearch", "wait MFE_MessageBox", "press btnConfirm",
                "type txtBoxTable T99", "press btnSearch", "wait MFE_MessageBox", "press btnConfirm", "type txtBoxTable t8", "press btnSearch", "wait MFE_CoverChargeForm"));
            Assert.Contains("lblMessage: Inserire descrizione tavolo", output);
            Assert.Contains("lblMessage: Tavolo non trovato.", output);
            Assert.Equal("Mario", Table(8, "LOCKEDBY"));
        }

        [Fact]
        public void FreeTableNeedsTheRight()
        {
            // The first run uses the second waiter, who is refused. The table must still be
            // occupied afterwards. The second run frees it with the default waiter after two
            // confirmations, emptying its MOVTAV rows as well.
            OLEUtils.DestroyTableOleObject(_hotel.Order(3));
            string output = RunToEnd(Login("Luigi", "5678", 1002), Steps("gesture lstTables T3 SlideRight", "wait MFE_MessageBox", "press btnConfirm"));
            Assert.Contains("Utente non abilitato a liberare / un tavolo.", output);
            Assert.NotNull(Table(3, "ORAOCCUPAZ"));
            output = RunToEnd(Login(), Steps("gesture lstTables T3 SlideRight", "wait MFE_MessageBox", "press btnConfirm", "wait MFE_MessageBox", "press btnConfirm",
                "wait MFE_TablesMapForm", "print"));
            Assert.Contains("Liberare il tavolo selezionato?", output);
            Assert.Contains("lblMessage: Liberato tavolo T3", output);
            Assert.Contains("[img8] | T3", Terminals.Screen(output, "[1001] MFE_TablesMapForm"));
            Assert.Null(Table(3, "ORAOCCUPAZ"));
            Assert.Equal("0", _hotel.Value("SELECT COUNT(*) AS N FROM MOVTAV WHERE TAVOLO = 3"));
        }

        [Fact]
        public void TableFunctionsFreeAndMoveTheMarkedTable()
        {
            OLEUtils.DestroyTableOleObject(_hotel.Order(3));
            OLEUtils.DestroyTableOleObject(_hotel.Order(1));
            // A long press marks a table for btnTableFunctions. T3 is freed, and T1 is then moved
            // onto T4. Next, T4's SlideUp is left with Cancel after a table in the other zone is
            // tapped. The zone is switched back, and the last SlideUp confirms with OK and no tap,
            // which gives the no-table message.
            string output = RunToEnd(Login(), Steps("gesture lstTables T3 LongPress", "press btnTableFunctions", "wait MFE_TableFunctionsPopup",
                "pick lstTableFunctions Libera tavolo", "wait MFE_MessageBox", "press btnConfirm", "wait MFE_MessageBox", "press btnConfirm", "wait MFE_TablesMapForm",
                "gesture lstTables T1 LongPress", "press btnTableFunctions", "wait MFE_TableFunctionsPopup", "pick lstTableFunctions Sposta tavolo",
                "wait MFE_TableSelectForm", "gesture lstTables T4 Tap", "press btnOK", "wait MFE_MessageBox", "press btnConfirm", "wait MFE_TablesMapForm",
                "gesture lstTables T4 SlideUp", "wait MFE_TableSelectForm", "press btnZone", "gesture lstTables T7 Tap", "press btnCancel", "wait MFE_TablesMapForm",
                "press btnZone", "gesture lstTables T4 SlideUp", "wait MFE_TableSelectForm", "press btnZone", "press btnOK", "wait MFE_MessageBox"));
            Assert.Contains("lblMessage: Liberato tavolo T3", output);
            Assert.Null(Table(3, "ORAOCCUPAZ"));
            Assert.Contains("lblMessage: Spostato il conto del tavolo T1 / al tavolo T4", output);
            Assert.Null(Table(1, "ORAOCCUPAZ"));
            // A table marked on the other zone and left with Annulla is not chosen the next time.
            Assert.Contains("lblMessage: Nessun tavolo selezionato.", output);
            Assert.Null(Table(7, "ORAOCCUPAZ"));
        }

        [Fact]
        public void MoveTableIntoTheSubBillOfTheDestination()
        {
            OLEUtils.DestroyTableOleObject(_hotel.Order(1));
            OLEUtils.DestroyTableOleObject(_hotel.Order(5, "Ospite"));
            // The first SlideUp is on T2, a free table, and is refused. T1 is then moved onto T5,
            // whose set-up gave it the "Ospite" sub-bill, and that sub-bill is picked in the bill
            // reference popup.
            string output = RunToEnd(Login(), Steps("gesture lstTables T2 SlideUp", "wait MFE_MessageBox", "press btnConfirm", "wait MFE_TablesMapForm",
                "gesture lstTables T1 SlideUp", "wait MFE_TableSelectForm", "gesture lstTables T5 Tap", "press btnOK", "wait MFE_BillReferencePopup",
                "pick lstBillReferences Ospite", "wait MFE_MessageBox", "press btnConfirm", "wait MFE_TablesMapForm"));
            Assert.Contains("lblMessage: Impossibile spostare un tavolo / libero.", output);
            Assert.Contains("lblMessage: Spostato il conto del tavolo T1 / al tavolo T5", output);
            Assert.Equal("6", _hotel.Value("SELECT COUNT(*) AS N FROM MOVTAV WHERE TAVOLO = 5 AND IDCONTOSEP = 'Ospite'"));
            Assert.Null(Table(1, "ORAOCCUPAZ"));
        }

        [Fact]
        public void LinkAnEmptyTableThenUnlinkIt()
        {
            OLEUtils.DestroyTableOleObject(_hotel.Order(1));
            // SlideDown on the occupied T1 is refused. T6, which is free, is then linked to T1
            // under the PRINCIPALE bill, and TAVPRINC of T6 is expected to hold T1's code.
            string output = RunToEnd(Login(), Steps("gesture lstTables T1 SlideDown", "wait MFE_MessageBox", "press btnConfirm", "wait MFE_TablesMapForm",
                "gesture lstTables T6 SlideDown", "wait MFE_TableSelectForm", "gesture lstTables T1 Tap", "press btnOK", "wait MFE_BillReferencePopup",
                "pick lstBillReferences PRINCIPALE", "wait MFE_MessageBox", "press btnConfirm", "wait MFE_TablesMapForm"));
            Assert.Contains("Solo un tavolo vuoto e non già", output);
            Assert.Contains("[img7] | T6 >> T1", Terminals.Screen(output, "[1001] MFE_TablesMapForm"));
            Assert.Equal("1", Table(6, "TAVPRINC"));
            // SlideLeft on the linked table asks twice before it separates it, and the link is
            // expected to be cleared.
            output = RunToEnd(Login(), Steps("gesture lstTables T6 SlideLeft", "wait MFE_MessageBox", "press btnConfirm", "wait MFE_MessageBox", "press btnConfirm",
                "wait MFE_TablesMapForm"));
            Assert.Contains("lblMessage: Separato tavolo T6", output);
            Assert.Null(Table(6, "TAVPRINC"));

            // T2 cannot be linked to T6, which is linked to T2 itself.
            _hotel.Ha.LinkTables(2, 6);
            // LinkTables(2, 6) links T6 to T2, as LinkTables(2, 4) shows "T4 >> T2" on the map.
            // Linking T2 onto T6 is therefore refused, and T2 stays unlinked.
            output = RunToEnd(Login(), Steps("gesture lstTables T2 SlideDown", "wait MFE_TableSelectForm", "gesture lstTables T6 Tap", "press btnOK", "wait MFE_MessageBox"));
            Assert.Contains("non può essere lo stesso tavolo", output);
            Assert.Null(Table(2, "TAVPRINC"));
        }
    }
}
