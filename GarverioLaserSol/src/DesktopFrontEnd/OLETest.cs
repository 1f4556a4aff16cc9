/*
 * Runs a repeated load test against a hotel-automation back end through OLE queries. The
 * constructor loads one waiter by name and random pools of 40 tables and 100 plates.
 * TestOpenCloseRandomTable then repeats open, fill and close cycles on randomly chosen tables.
 * Each cycle locks a table row with a direct UPDATE, builds random orders, and hands them to a
 * TableObj that adds or updates movement rows and confirms them; it can also print a proforma bill
 * through a second automation object. Each query object is released in a finally block, and
 * outcomes and errors go to AppStatic.LogManager rather than back to the caller.
 */
using System;
using System.Windows.Forms;

using Garverio.Utils;
using Garverio.LaserSol.Metadata;
using Garverio.OLE;
using Garverio.OLE.HotelAutomationWrap;
using Garverio.LaserSol.Properties;

namespace Garverio.LaserSol.DesktopFrontEnd
{
    public class OLETest
    {
        /// <summary>
        /// Target sizes of the random pools: LoadTestTables and LoadTestPlates keep drawing until
        /// their lists reach these counts.
        /// </summary>
        private static int MAX_TEST_TABLES = 40;
        private static int MAX_TEST_PLATES = 100;

        /// <summary>
        /// _hotelAutomationObj serves every query, update and TableObj here;
        /// _hotelAutomationPrintObj is passed only to PrintManager.PrintBill when printing is on.
        /// </summary>
        private HotelAutomationObj _hotelAutomationObj,
                                   _hotelAutomationPrintObj;
        private Waiter _testWaiter;
        private PlatesList _testPlates;
        private TablesList _testTables;
        /// <summary>
        /// _maxOrdersCount caps the orders per cycle in GenerateRandomOrdersList; _testCount is the
        /// number of open/close cycles.
        /// </summary>
        private int _maxOrdersCount,
                    _testCount;
        private string _testWaiterName;
        /// <summary>
        /// Used only as the device number in log messages.
        /// </summary>
        private int _testDeviceSNR;
        /// <summary>
        /// Pause after each cycle, in seconds; converted to milliseconds for WaitMilliSeconds.
        /// </summary>
        private int _waitSeconds;
        private bool _print;
        /// <summary>
        /// One generator shared by the table, plate and order-count draws.
        /// </summary>
        private Random _randomGenerator;

        #region Constructor
        public OLETest(HotelAutomationObj hotelAutomationObj, HotelAutomationObj hotelAutomationPrintObj,
                        int maxOrdersCount, int testCount,
                        string testWaiterName, int testDeviceSNR, int waitSeconds, bool print)
        {
            _hotelAutomationObj = hotelAutomationObj;
            _hotelAutomationPrintObj = hotelAutomationPrintObj;
            _maxOrdersCount = maxOrdersCount;
            _testCount = testCount;
            _testWaiterName = testWaiterName;
            _testDeviceSNR = testDeviceSNR;
            _waitSeconds = waitSeconds;
            _print = print;

            // Must exist before the loads below, because LoadTestPlates and LoadTestTables draw
            // their codes from it.
            _randomGenerator = new Random();

            AppStatic.LogManager.Add("LoadTestWaiter (" + _testWaiterName + ")...");
            // Throws when no waiter with that name is read, so construction fails before any
            // plates or tables are loaded.
            _testWaiter = LoadTestWaiter();

            AppStatic.LogManager.Add("LoadTestPlates (" + _testWaiterName + ")...");
            _testPlates = LoadTestPlates();

            AppStatic.LogManager.Add("LoadTestTables (" + _testWaiterName + ")...");
            _testTables = LoadTestTables();
        }
        #endregion

        #region Public methods
        public void TestOpenCloseRandomTable()
        {
            AppStatic.LogManager.Add("TestOpenCloseRandomTable (" + _testWaiterName + ") BEGIN");
            // Zero means no explicit list: OpenTable writes 0 into LCORRENTE for a table without
            // movements, and OLECloseTable falls back to GetDefaultPriceList.
            int priceListId = 0;
            for (int i = 0; i < _testCount; i++)
            {
                // Next(Count) yields 0 to Count-1, so with 40 tables any index from 0 to 39; the
                // same table can be picked in several cycles.
                int rndTable = _randomGenerator.Next(_testTables.Count);
                Table testTable = _testTables[rndTable];

                // OpenTable and OLECloseTable catch and log their own failures and return false
                // instead of throwing, so a failed cycle still prints (if enabled), waits and
                // continues.
                OpenTable(testTable.Id, priceListId, _testWaiter);

                OrdersList testOrders = GenerateRandomOrdersList();
                OLECloseTable(testTable, testOrders, false, priceListId, _testWaiter);

                if (_print)
                {
                    AppStatic.LogManager.Add("Print (" + _testWaiterName + ") BEGIN");

                    // Passed by ref, so PrintBill may change it.
                    TableStatus tableStatus = TableStatus.Busy;
                    PrintDocumentType docType = PrintDocumentType.Proforma;
                    PrintManager printManager = new PrintManager();
                    printManager.PrintBill(_hotelAutomationPrintObj, testTable, _testWaiter, testOrders, docType, null, 0, ref tableStatus);

                    AppStatic.LogManager.Add("Print (" + _testWaiterName + ") END");
                }

                // With _waitSeconds = 2 this waits 2000 ms; 0 or less skips the wait.
                WaitMilliSeconds(_waitSeconds * 1000);
            }

            AppStatic.LogManager.Add("TestOpenCloseRandomTable (" + _testWaiterName + ") END");
        }

        private void WaitMilliSeconds(int milliSeconds)
        {
            if (milliSeconds < 1)
            {
                return;
            }

            DateTime stopDateTime = DateTime.Now.AddMilliseconds(milliSeconds);
            // Spins until the deadline, calling Application.DoEvents on each pass so the window
            // keeps processing messages during the pause.
            while (DateTime.Now < stopDateTime)
            {
                Application.DoEvents();
            }
        }

        /// <summary>
        /// Builds one cycle's orders from random plates of _testPlates, each made by
        /// AppStatic.CreateOrderFromPlate with the fixed arguments 1, empty strings and 0; the same
        /// plate may appear more than once.
        /// </summary>
        private OrdersList GenerateRandomOrdersList()
        {
            OrdersList ordersList = new OrdersList();

            // The upper bound is exclusive, hence the + 1: with _maxOrdersCount = 5 this gives 1
            // to 5 orders. A value of 0 or 1 gives 1.
            int ordersCount = _randomGenerator.Next(1, _maxOrdersCount + 1);
            for (int i = 0; i < ordersCount; i++)
            {
                int rndPlateId = _randomGenerator.Next(_testPlates.Count);
                Plate plate = _testPlates[rndPlateId];
                Order order = AppStatic.CreateOrderFromPlate(plate, 1, "", 0, "");

                ordersList.Add(order);
            }

            return ordersList;
        }

        /// <summary>
        /// Fills the plate pool by drawing random codes between the lowest and highest PIATTI code
        /// and keeping rows that pass the filter: not a variation, MODPIATTIMIX zero, negative or
        /// null, and not a menu. Codes absent from the range, or rows failing the filter, return no
        /// record and just cost another draw.
        /// </summary>
        private PlatesList LoadTestPlates()
        {
            PlatesList platesList = new PlatesList();

            int minPlateId = GetMinPlateId();
            int maxPlateId = GetMaxPlateId();
            while (platesList.Count < MAX_TEST_PLATES)
            {
                // The upper bound is exclusive, hence the + 1: with min 1 and max 50 the codes
                // drawn are 1 to 50.
                int randPlateId = _randomGenerator.Next(minPlateId, maxPlateId + 1);
                string sqlString = string.Format("SELECT p.* FROM PIATTI p WHERE p.VARIAZIONE <> 'S' AND (p.MODPIATTIMIX <= 0 or p.MODPIATTIMIX IS NULL) AND (p.MENU <> 'S') AND p.CODICE = {0} ", randPlateId);
                GenericOLEQuery oleQuery = new GenericOLEQuery(_hotelAutomationObj, sqlString);
                try
                {
                    oleQuery.Open();
                    // A record counts as found unless the query reports both Eof and Bof.
                    if (!oleQuery.Eof() || !oleQuery.Bof())
                    {
                        // Flags are stored as 'S' strings and become booleans by comparison;
                        // MODPIATTIMIX is cast to PlateMixMode.
                        Plate plate = new Plate(0, 0, oleQuery.GetFieldValue("CODICE", 0),
                                                   oleQuery.GetFieldValue("CATEGORIA", 0), oleQuery.GetFieldValue("DESCRIZIONE", ""),
                                                   oleQuery.GetFieldValue("DESCBREVE", ""), oleQuery.GetFieldValue("VARIAZIONE", "") == "S",
                                                    0, oleQuery.GetFieldValue("MENU", "") == "S",
                                                    (PlateMixMode)oleQuery.GetFieldValue("MODPIATTIMIX", 0), oleQuery.GetFieldValue("NUMPIATTIMIX", 0),
                                                    oleQuery.GetFieldValue("UNMIS", ""), oleQuery.GetFieldValue("CHIEDIPREZZO", "") == "S", 0, 0);
                        platesList.Add(plate);
                    }
                }
                finally
                {
                    // Released after every draw, whether or not a row was found, and also when
                    // Open throws.
                    OLEUtils.FinalizeOLEObject(oleQuery);
                }
            }

            return platesList;
        }

        /// <summary>
        /// Lowest plate code, the inclusive lower bound of the draws in LoadTestPlates.
        /// </summary>
        private int GetMinPlateId()
        {
            string sqlString = "SELECT MIN(p.CODICE) AS LOWER_ID FROM PIATTI p";
            GenericOLEQuery oleQuery = new GenericOLEQuery(_hotelAutomationObj, sqlString);
            try
            {
                oleQuery.Open();
                return oleQuery.GetFieldValue("LOWER_ID", 0);
            }
            finally
            {
                OLEUtils.FinalizeOLEObject(oleQuery);
            }
        }

        /// <summary>
        /// Highest plate code; LoadTestPlates adds 1 because Random.Next excludes its upper bound.
        /// </summary>
        private int GetMaxPlateId()
        {
            string sqlString = "SELECT MAX(p.CODICE) AS HIGHER_ID FROM PIATTI p";
            GenericOLEQuery oleQuery = new GenericOLEQuery(_hotelAutomationObj, sqlString);
            try
            {
                oleQuery.Open();
                return oleQuery.GetFieldValue("HIGHER_ID", 0);
            }
            finally
            {
                OLEUtils.FinalizeOLEObject(oleQuery);
            }
        }

        /// <summary>
        /// Lowest table code, the inclusive lower bound of the draws in LoadTestTables.
        /// </summary>
        private int GetMinTableId()
        {
            string sqlString = "SELECT MIN(t.CODICE) AS LOWER_ID FROM TAVOLI t";
            GenericOLEQuery oleQuery = new GenericOLEQuery(_hotelAutomationObj, sqlString);
            try
            {
                oleQuery.Open();
                return oleQuery.GetFieldValue("LOWER_ID", 0);
            }
            finally
            {
                OLEUtils.FinalizeOLEObject(oleQuery);
            }
        }

        /// <summary>
        /// Highest table code; LoadTestTables adds 1 because Random.Next excludes its upper bound.
        /// </summary>
        private int GetMaxTableId()
        {
            string sqlString = "SELECT MAX(t.CODICE) AS HIGHER_ID FROM TAVOLI t";
            GenericOLEQuery oleQuery = new GenericOLEQuery(_hotelAutomationObj, sqlString);
            try
            {
                oleQuery.Open();
                return oleQuery.GetFieldValue("HIGHER_ID", 0);
            }
            finally
            {
                OLEUtils.FinalizeOLEObject(oleQuery);
            }
        }

        /// <summary>
        /// Reads the ANAGRAF row whose NOMINATIVO equals the configured name, quoted with
        /// EscapeSqlString so an apostrophe does not end the SQL literal.
        /// </summary>
        private Waiter LoadTestWaiter()
        {
            string sqlString = string.Format("SELECT a.* FROM ANAGRAF a WHERE a.NOMINATIVO = '{0}'", EscapeSqlString(_testWaiterName));
            GenericOLEQuery oleQuery = new GenericOLEQuery(_hotelAutomationObj, sqlString);
            try
            {
                oleQuery.Open();
                // The name goes through SetMaxLength with 12, matching how CheckTable and
                // IsTableLocked treat names; the password is empty, rights and allowed docs
                // Unknown, default destination -1.
                Waiter waiter = new Waiter(oleQuery.GetFieldValue("ID", 0), StringsUtils.SetMaxLength(oleQuery.GetFieldValue("NOMINATIVO", ""), 12, false),
                                           "", false, OperatorRights.Unknown, OperatorAllowedDocs.Unknown, -1);

                // An empty name is taken as no matching row; the exception propagates out of the
                // constructor.
                if (waiter.Name == "")
                {
                    throw new Exception(string.Format("Utente {0} non trovato", _testWaiterName));
                }
                return waiter;
            }
            finally
            {
                OLEUtils.FinalizeOLEObject(oleQuery);
            }
        }
        #endregion


        #region Private methods
        /// <summary>
        /// Doubles each single quote for use inside a quoted SQL literal, so O'Hara becomes
        /// O''Hara; null stays null.
        /// </summary>
        private static string EscapeSqlString(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }

        /// <summary>
        /// Same random-draw method as LoadTestPlates: duplicates are possible, and the loop never
        /// stops if fewer than MAX_TEST_TABLES codes exist.
        /// </summary>
        private TablesList LoadTestTables()
        {
            TablesList tablesList = new TablesList();

            int minTableId = GetMinTableId();
            int maxTableId = GetMaxTableId();
            while (tablesList.Count < MAX_TEST_TABLES)
            {
                int randTableId = _randomGenerator.Next(minTableId, maxTableId + 1);
                string sqlString = string.Format("SELECT t.* FROM TAVOLI t WHERE t.CODICE = {0}", randTableId);
                GenericOLEQuery oleQuery = new GenericOLEQuery(_hotelAutomationObj, sqlString);
                try
                {
                    oleQuery.Open();
                    if (!oleQuery.Eof() || !oleQuery.Bof())
                    {
                        // Only CODICE and POSIZIONE are read; the table is marked empty, with zone
                        // 0 and master table 0.
                        Table table = new Table(oleQuery.GetFieldValue("CODICE", 0),
                                                   oleQuery.GetFieldValue("POSIZIONE", ""),
                                                   true, 0, 0);
                        tablesList.Add(table);
                    }
                }
                finally
                {
                    OLEUtils.FinalizeOLEObject(oleQuery);
                }
            }

            return tablesList;
        }

        /// <summary>
        /// True when at least one MOVTAV row references the table; OpenTable uses it to choose
        /// between a lock-only update and a full reset of the occupancy fields.
        /// </summary>
        private bool HasMovements(int tableId)
        {
            string sqlString = string.Format("SELECT COUNT(*) AS MOVTAVCOUNT FROM MOVTAV mt WHERE mt.TAVOLO = {0}", tableId);
            GenericOLEQuery oleQuery = new GenericOLEQuery(_hotelAutomationObj, sqlString);
            try
            {
                oleQuery.Open();
                return oleQuery.GetFieldValue("MOVTAVCOUNT", 0) > 0;
            }
            finally
            {
                OLEUtils.FinalizeOLEObject(oleQuery);
            }
        }

        /// <summary>
        /// Locks a table for the waiter by writing LOCKEDBY and CCORRENTE directly into TAVOLI,
        /// then logs the open; any exception is logged and turned into false.
        /// </summary>
        private bool OpenTable(int tableId, int priceListId, Waiter waiter)
        {
            try
            {
                // A table that already has movement rows keeps its occupancy time, cover count,
                // sequence fields and state; only the lock owner and current waiter change.
                if (HasMovements(tableId))
                {
                    string sqlString = string.Format("UPDATE TAVOLI t " +
                                                     "   SET     t.LOCKEDBY = '{0}', " +
                                                     "        t.CCORRENTE = {1} " +
                                                     "WHERE t.CODICE = {2} ", EscapeSqlString(waiter.Name), waiter.Id, tableId);
                    ExecuteOLEQuery oleQuery = new ExecuteOLEQuery(_hotelAutomationObj, sqlString);
                    try
                    {
                        oleQuery.Execute();
                    }
                    finally
                    {
                        OLEUtils.FinalizeOLEObject(oleQuery);
                    }
                }
                else
                {
                    // Builds the occupancy time with the current culture's separator, e.g.
                    // 14:05:09 at 2:05:09 PM when the separator is ':'.
                    DateTime now = DateTime.Now;
                    string timeSeparator = System.Globalization.CultureInfo.CurrentCulture.DateTimeFormat.TimeSeparator;
                    string timeOccupService = now.ToString("HH") + timeSeparator + now.ToString("mm") + timeSeparator + now.ToString("ss");

                    // A table without movements also gets price list, covers 1, both sequence
                    // fields 0 and STATO 0.
                    string sqlString = string.Format("UPDATE TAVOLI t " +
                                                     "   SET     t.LOCKEDBY = '{0}', " +
                                                     "        t.ORAOCCUPAZ = '{1}', " +
                                                     "        t.CCORRENTE = {2}, " +
                                                     "        t.LCORRENTE = {3}, " +
                                                     "        t.PROGR = {4}, " +
                                                     "        t.AVANZSEQ = {5}, " +
                                                     "        t.PROGRSEQ = {6}, " +
                                                     "        t.STATO = {7} " +
                                                     "WHERE t.CODICE = {8} ",
                                                          EscapeSqlString(waiter.Name),
                                                          timeOccupService,
                                                          waiter.Id,
                                                          priceListId,
                                                          1, // nPax
                                                          0, // Avanz. Sequenza
                                                          0, // Prog. Sequenza
                                                          0, // Stato = Libero
                                                          tableId);
                    ExecuteOLEQuery oleQuery = new ExecuteOLEQuery(_hotelAutomationObj, sqlString);
                    try
                    {
                        oleQuery.Execute();
                    }
                    finally
                    {
                        OLEUtils.FinalizeOLEObject(oleQuery);
                    }
                }

                // controlliamo il contenuto dei campi (test)
                GenericOLEQuery s = new GenericOLEQuery(_hotelAutomationObj, "SELECT t.AVANZSEQ, t.PROGRSEQ FROM TAVOLI t WHERE t.CODICE = " + tableId.ToString());
                try
                {
                    s.Open();
                    int tableCurrentStep = s.GetFieldValue("AVANZSEQ", 0);
                    int tableGoalStep = s.GetFieldValue("PROGRSEQ", 0);

                    // The resource message receives table id, waiter name and device number as
                    // format arguments 0 to 2.
                    string message = string.Format(ResourcesData.INFO_RESOURCESESSION_OPENED, tableId, waiter.Name, _testDeviceSNR);
                    AppStatic.LogManager.Add(message);
                    return true;
                }
                finally
                {
                    OLEUtils.FinalizeOLEObject(s);
                }
            }
            catch (Exception ex)
            {
                // Covers failures of the count, the update and the read-back alike.
                AppStatic.LogManager.Add(string.Format("Impossibile lockare il tavolo {0}: {1}", tableId, ex.Message));
                return false;
            }
        }

        /// <summary>
        /// Throws when the table is held by a different waiter and releases the lock through
        /// UnlockTable when it is held by this waiter; an unlocked table is left as it is. The
        /// owner name comes from joining CCORRENTE to ANAGRAF.ID, not from the LOCKEDBY text.
        /// </summary>
        private void CheckTable(int tableId, Waiter waiter)
        {
            string sqlString = string.Format("SELECT t.POSIZIONE, t.AVANZSEQ, t.PROGRSEQ, t.LOCKEDBY, t.CCORRENTE, a.NOMINATIVO " +
                                             "FROM TAVOLI t LEFT JOIN ANAGRAF a ON a.ID = t.CCORRENTE " +
                                             "WHERE t.CODICE = {0}", tableId);
            GenericOLEQuery oleQuery = new GenericOLEQuery(_hotelAutomationObj, sqlString);
            try
            {
                oleQuery.Open();
                string lockedBy = oleQuery.GetFieldValue("LOCKEDBY", string.Empty);
                lockedBy = StringsUtils.SetMaxLength(lockedBy, 12, false);
                if (lockedBy != "")
                {
                    // nel db il campo LockedBy è impostato
                    string orderer = oleQuery.GetFieldValue("NOMINATIVO", string.Empty);
                    orderer = StringsUtils.SetMaxLength(orderer, 12, false);
                    // After OpenTable, CCORRENTE holds this waiter's id, so the names normally
                    // match and the row is unlocked; OLECloseTable then requires LOCKEDBY to be
                    // set again after TableObj.Open.
                    if (orderer != waiter.Name)
                    {
                        // il tavolo è lockato da un cameriere diverso
                        throw new Exception(string.Format("Il tavolo {0} è aperto da {1}({2})", tableId, orderer, lockedBy));
                    }
                    else
                    {
                        // il tavolo è locckato dallo stesso cameriere
                        // in teoria può capitare se ho già fatto un'operazione sul tavolo 
                        // nello stesso evento del palmare. In questo caso unlockiamo il tavolo e lo lockamo da capo
                        _hotelAutomationObj.UnlockTable(tableId, false);
                    }
                }
            }
            finally
            {
                OLEUtils.FinalizeOLEObject(oleQuery);
            }
        }

        /// <summary>
        /// Works in two phases: first it checks the lock, opens a TableObj, sets waiter and price
        /// list and requires the row to be locked; then it writes every exploded order and
        /// confirms. Either phase logs its error and returns false; true means Confirm ran and the
        /// object was released.
        /// </summary>
        private bool OLECloseTable(Table table, OrdersList orders, bool stepSequence, int priceListId, Waiter waiter)
        {
            // Declared outside both try blocks so each catch can release it; it is still null if
            // CheckTable throws.
            TableObj haTable = null;
            try
            {
                CheckTable(table.Id, waiter);

                haTable = new TableObj(_hotelAutomationObj, table.Id);
                haTable.Open();

                haTable.Cameriere = waiter.Id;
                // A priceListId of 0 or less falls back to the table's default, e.g. 0 with a
                // default of 3 gives 3.
                int priceList = (priceListId > 0 ? priceListId : _hotelAutomationObj.GetDefaultPriceList(table.Id));
                haTable.Listino = priceList;

                // Checked after Open, since CheckTable may just have unlocked the row.
                bool tableLocked = IsTableLocked(table.Id);
                if (!tableLocked)
                {
                    throw new Exception(string.Format("Tavolo {0} non aperto correttamente", table.Id));
                }
            }
            catch (Exception ex)
            {
                OLEUtils.FinalizeOLEObject(haTable);
                AppStatic.LogManager.Add(string.Format("Impossibile aprire tavolo: {0}", ex.Message));
                return false;
            }

            try
            {
                // Turns true once any order reports a written row and then stays true.
                bool newRows = false;

                try
                {
                    // Orders are expanded by AppStatic.ExplodeOrders first; each result with
                    // IdMovTav above 0 updates an existing movement, the others add a new one.
                    OrdersList totalOrders = AppStatic.ExplodeOrders(orders);
                    for (int i = 0; i < totalOrders.Count; i++)
                    {
                        if (totalOrders[i].IdMovTav > 0)
                        {
                            bool tmpNewRows = UpdateOrder(haTable, table, totalOrders[i]);
                            if (!newRows)
                            {
                                newRows = tmpNewRows;
                            }
                        }
                        else
                        {
                            bool tmpNewRows = AddNewOrder(haTable, table, totalOrders[i]);
                            if (!newRows)
                            {
                                newRows = tmpNewRows;
                            }
                        }
                    }

                    // TestOpenCloseRandomTable always passes false here.
                    haTable.StepSeq = stepSequence;
                    haTable.Confirm();

                    string message = string.Format(ResourcesData.INFO_RESOURCESESSION_CLOSED, haTable.Codice,
                                                                                    table.Description, waiter.Name, _testDeviceSNR);
                    // The suffix is added only for a non-null, non-empty list that produced at
                    // least one written row.
                    if (orders != null)
                    {
                        if ((orders.Count > 0) && newRows)
                        {
                            message += " e ricevute comande.";
                        }
                    }
                    AppStatic.LogManager.Add(message);
                }
                catch (Exception ex)
                {
                    // Wraps the error with table id and device number; the outer catch logs it.
                    throw new Exception("Chiusura tavolo " + table.Id.ToString() + " (Palmare: " + _testDeviceSNR.ToString() + ") (" + ex.Message + ")");
                }

                // Released here on success, and by the catch below after an error.
                OLEUtils.FinalizeOLEObject(haTable);
            }
            catch (Exception ex)
            {
                // After an error the object goes through DestroyTableOleObject rather than
                // FinalizeOLEObject.
                OLEUtils.DestroyTableOleObject(haTable);
                AppStatic.LogManager.Add("Errore durante la chiusura del tavolo: {0}", ex.Message);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Compares the stored movement row with the order and, only when IsComChanged reports a
        /// change, sends AddPlate with the existing movement id and the quantity and sequence
        /// deltas instead of absolute values; returns whether a row was sent.
        /// </summary>
        private bool UpdateOrder(TableObj haTable, Table table, Order order)
        {
            bool newRows = false;

            // si deve aggiornare una riga
            OrderMovementInfo omi = LoadOrderMovementInfo(order);
            if (omi.IsComChanged())
            {
                // NoPrint orders are sent as tcNoStampa_Attesa, the others as tcNormale; an
                // IdMainPMix above 0 is passed as true.
                haTable.AddPlate(order.IdMovTav, omi.MovPlate, omi.ComDesc, omi.GetComQuantDelta(), omi.GetComSeqDelta(),
                                 omi.ComPrice, order.NoPrint ? PrintLineType.tcNoStampa_Attesa : PrintLineType.tcNormale, "0",
                                 order.IdPoolMenu, order.IdMainPMix > 0, omi.ComBillRef,
                                 order.ImgData);

                newRows = true;
            }

            return newRows;
        }

        /// <summary>
        /// Adds a movement with id 0 and the order's absolute values; always returns true.
        /// </summary>
        private bool AddNewOrder(TableObj haTable, Table table, Order order)
        {
            decimal price = order.Price;
            string billRef = order.BillRef;
            double amount = order.Amount;
            // A '-' modifier forces a negative amount: 2 becomes -2, and -2 stays -2.
            if (order.Modifier == "-")
            {
                if (amount > 0)
                {
                    amount *= -1;
                }
            }
            haTable.AddPlate(0, order.Plate.PlateId, order.Description, amount, order.Sequence, price, order.NoPrint ? PrintLineType.tcNoStampa_Attesa :
                        PrintLineType.tcNormale, "0", order.IdPoolMenu, (order.IdMainPMix > 0), billRef, order.ImgData);

            return true;
        }

        /// <summary>
        /// Resets STATO to 0 only when it currently equals status; e.g. status 2 clears a table in
        /// state 2 and leaves one in state 1 unchanged.
        /// </summary>
        private void SetTableStatus(Table table, int status)
        {
            string sqlString = "UPDATE TAVOLI t SET t.STATO = 0 WHERE t.CODICE = " + table.Id.ToString() + " AND t.STATO = " + status.ToString() + " ";
            ExecuteOLEQuery oleQuery = new ExecuteOLEQuery(_hotelAutomationObj, sqlString);
            try
            {
                oleQuery.Execute();
            }
            finally
            {
                OLEUtils.FinalizeOLEObject(oleQuery);
            }
        }

        /// <summary>
        /// Pairs the stored PIATTO, QUANT, SEQ and DESCRIZIONE of the order's movement row with the
        /// order's amount, sequence and description, plus price, bill reference and variation flag,
        /// for the change check in UpdateOrder.
        /// </summary>
        private OrderMovementInfo LoadOrderMovementInfo(Order order)
        {
            string sqlString = "SELECT mt.PIATTO, mt.QUANT, mt.UNMIS, mt.SEQ, mt.DESCRIZIONE FROM MOVTAV mt " +
                                          "WHERE mt.ID = " + order.IdMovTav.ToString();
            GenericOLEQuery oleQuery = new GenericOLEQuery(_hotelAutomationObj, sqlString);
            try
            {
                oleQuery.Open();
                return new OrderMovementInfo(oleQuery.GetFieldValue("PIATTO", 0), oleQuery.GetFieldValue("QUANT", 0.0),
                                             order.Amount, oleQuery.GetFieldValue("SEQ", 0), order.Sequence,
                                             oleQuery.GetFieldValue("DESCRIZIONE", ""), order.Description, order.Price,
                                             order.BillRef, order.Plate.IsVariation);
            }
            finally
            {
                OLEUtils.FinalizeOLEObject(oleQuery);
            }
        }

        /// <summary>
        /// True when LOCKEDBY, after SetMaxLength with 12, is non-empty; OLECloseTable calls it
        /// after TableObj.Open.
        /// </summary>
        private bool IsTableLocked(int tableId)
        {
            string sqlString = string.Format("SELECT t.LOCKEDBY FROM TAVOLI t WHERE t.CODICE = {0}", tableId);
            GenericOLEQuery s = new GenericOLEQuery(_hotelAutomationObj, sqlString);
            try
            {
                s.Open();

                string lockedByWaiter = s.GetFieldValue("LOCKEDBY", string.Empty);
                lockedByWaiter = StringsUtils.SetMaxLength(lockedByWaiter, 12, false);
                return (lockedByWaiter != string.Empty);
            }
            finally
            {
                OLEUtils.FinalizeOLEObject(s);
            }
        }

        /// <summary>
        /// True when no MOVTAV rows reference the table, the converse of HasMovements.
        /// </summary>
        private bool IsTableEmpty(int tableId)
        {
            string sqlString = string.Format("SELECT COUNT(*) AS MOVCOUNT FROM MOVTAV mt WHERE mt.TAVOLO = {0}", tableId);
            GenericOLEQuery s = new GenericOLEQuery(_hotelAutomationObj, sqlString);
            try
            {
                s.Open();
                int movCount = s.GetFieldValue("MOVCOUNT", 0);
                return (movCount == 0);
            }
            finally
            {
                OLEUtils.FinalizeOLEObject(s);
            }
        }
        #endregion

    }
}
