/*
 * Loads, from a hotel automation server, the lists a handheld ordering device shows: waiters,
 * tables by zone, categories with their dishes and variations, favourites, pool menus, price
 * lists, zones, print and cash register destinations, and the fixed enum-based lists. It stores
 * them as named record sets in one dictionary. InitData opens two server connections, reads a
 * fixed set of parameters and then runs LoadData, whose loaders each add record sets and append
 * text to one shared string. The CRC of that string is registered as the device's data checksum.
 * Runtime methods then read table occupancy, open, close and cancel tables, rebuild a table's
 * orders and price them, all through the first connection.
 */
using System;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using System.Collections.Generic;
using System.Globalization;
using System.Drawing;
using ORDERMAN.OmanDRV.Hermes.Data;
using ORDERMAN.OmanDRV.Hermes;
using ORDERMAN.OmanDRV.Devices;
using Garverio.Utils;
using Garverio.IO.Cryptography;
using Garverio.OLE;
using Garverio.OLE.HotelAutomationWrap;
using Garverio.LaserSol.Metadata;

namespace Garverio.LaserSol
{
    /// <summary>
    /// Owns two HotelAutomationObj connections that are created in InitData. The first serves every
    /// query and table operation in this class. The second is only handed out through PrintHAObj.
    /// Most of the loaded lists are rebuilt into fresh objects by InitData, but the record set
    /// dictionary, the table-zone map and the CRC text all depend on InitData running before
    /// LoadData.
    /// </summary>
    public class AppData
    {
        #region "Private variables"
        /// <summary>
        /// Id for the next record set. InitData resets it to 0, and the AddRecordSet overloads
        /// raise it by one after each successful add, so ids follow the order in which the loaders
        /// run.
        /// </summary>
        int _lastRecordSetId;
        /// <summary>
        /// Read from "2Ext_Palm_UseMapZones" in InitData. When false, LoadTables puts every table
        /// in zone 1 and LoadMapZones builds the single default zone.
        /// </summary>
        bool _useMapZones = false;
        /// <summary>
        /// Table code left out of both TAVOLI queries (GetTables and LoadTables), read from
        /// "R_TavContoImmed". A value of 0 leaves nothing out in practice, because the queries
        /// already require CODICE &gt; 0.
        /// </summary>
        int _immediateBillTable1 = 0;
        /// <summary>
        /// Second excluded table code, read from "R_TavContoImmed2" and used the same way as the
        /// first.
        /// </summary>
        int _immediateBillTable2 = 0;
        /// <summary>
        /// Text collected for the checksum. LoadData clears it, each loader appends to it through
        /// AppStatic.AppendCRCData, and its CRC32 is taken once CreateStringList has run. Changing
        /// the order of the loaders, or what they append, changes the checksum the device receives.
        /// </summary>
        StringBuilder _currentCrcListsString;

        /// <summary>
        /// The device this data is built for. It supplies the record definitions, images and serial
        /// number used below, and it is the key under which the checksum is registered.
        /// </summary>
        IHermesDevice _device;
        ParameterList _haParameters;
        /// <summary>
        /// Every record set built for the device, keyed by set name. Dictionary.Add throws on a
        /// repeated name, so each loader must produce distinct names. LoadTables and
        /// LoadPoolMenuPlates check ContainsKey first to avoid that.
        /// </summary>
        Dictionary<string, RecordSet> _recordSets;
        HotelAutomationObj _deviceHaObj;
        HotelAutomationObj _devicePrintHaObj;
        PriceLists _priceLists;
        FavouritesList _favouritesList;
        PlatesList _soldOutPlates;
        MapZoneList _mapZones;
        /// <summary>
        /// Table code mapped to zone id. LoadTables fills it once per InitData, and GetTables uses
        /// it both to filter by zone and to skip tables that were not present at load time.
        /// </summary>
        Dictionary<int /* TableId */, int /* Zone Id */> _tableZones;
        EthECRList _ecrHostDestList;
        CategoryList _categories;
        PlatesList _coverChargeList;
        PlateMenuList _plateMenuList;
        AppCore _appCore;
        /// <summary>
        /// Dish code mapped to the node id of the category that lists it. LoadCategoryPlates fills
        /// it, and GetCatNodeId and LoadFavourites read it. InitData does not recreate it, unlike
        /// the other lists.
        /// </summary>
        Dictionary<int, int> _platesCatNodes = new Dictionary<int, int>();
        /// <summary>
        /// Starts as (0, 0, 0) in the constructor. OpenTable replaces it with the opened table's
        /// id, AVANZSEQ and PROGRSEQ.
        /// </summary>
        HaTableInfo _currentHATableInfo;
        public HaTableInfo CurrentHATableInfo { get { return _currentHATableInfo; } set { _currentHATableInfo = value; } }
        #endregion

        #region "Constructor/destructor"
        /// <summary>
        /// Only stores its arguments. No server connection exists and no list is loaded until
        /// InitData is called.
        /// </summary>
        public AppData(IHermesDevice device, AppCore appCore)
        {
            _device = device;
            _appCore = appCore;
            _currentHATableInfo = new HaTableInfo(0, 0, 0);
        }
        
        /// <summary>
        /// The finalizer releases the two connections in case DestroyOleObjects was never called.
        /// </summary>
        ~AppData()
        {
            DestroyOleObjects();
        }
        #endregion

        #region "Public members"
        /// <summary>
        /// Hands both connections to OLEUtils for release. The finalizer also calls this, so it can
        /// run a second time after an explicit call, or before InitData while both fields are still
        /// null.
        /// </summary>
        public void DestroyOleObjects()
        { 
            OLEUtils.DestroyHotelAutomationOleObject(_deviceHaObj);
            OLEUtils.DestroyHotelAutomationOleObject(_devicePrintHaObj);
        }
        #endregion

        #region "Private members"
        /// <summary>
        /// Blocks the caller for roughly the given time while still processing UI messages. For
        /// example, 200 loops until DateTime.Now passes the start time plus 200 ms, calling
        /// DoEvents on every turn, so the CPU stays busy for the whole wait.
        /// </summary>
        private void WaitMilliSeconds(int milliSeconds)
        {
            if (milliSeconds < 1) return;
            // This busy-waits while still pumping Windows messages, so the UI keeps responding.
            // Values below 1 return at once.
            DateTime goalTime = DateTime.Now.AddMilliseconds(milliSeconds);
            while (DateTime.Now < goalTime)
            {
                System.Windows.Forms.Application.DoEvents();
            }
        }
        #endregion

        /// <summary>
        /// The order here matters. Both connections must exist before LoadHAParameters, which reads
        /// through the first one. The parameters must be loaded before the fields derived from them
        /// and before LoadECRHostDestList. The empty lists must exist before LoadData fills them.
        /// Any exception from the parameter read or from LoadData leaves this method.
        /// </summary>
        internal void InitData()
        {
            _lastRecordSetId = 0;
            _currentCrcListsString = new StringBuilder();
            _recordSets = new Dictionary<string, RecordSet>();
            _deviceHaObj = new HotelAutomationObj();
            // The connection used for every query, update and table object in this class.
            _deviceHaObj.ConnectToServer();
            _devicePrintHaObj = new HotelAutomationObj();
            // A second connection, opened here and exposed only through PrintHAObj. Nothing in
            // this class queries through it.
            _devicePrintHaObj.ConnectToServer();
            _haParameters = LoadHAParameters();
            // GetAs* reads the snapshot built by LoadHAParameters, not the server, so any key read
            // here must be one of those loaded there.
            _useMapZones = _haParameters.GetAsBool("2Ext_Palm_UseMapZones");
            _immediateBillTable1 = _haParameters.GetAsInteger("R_TavContoImmed");
            _immediateBillTable2 = _haParameters.GetAsInteger("R_TavContoImmed2");
            _soldOutPlates = new PlatesList();
            _mapZones = new MapZoneList();
            _tableZones = new Dictionary<int, int>();
            // Built before LoadData because LoadECRHostDestinations iterates this list to build
            // its record set.
            _ecrHostDestList = LoadECRHostDestList();
            _categories = new CategoryList();
            _coverChargeList = new PlatesList();
            _plateMenuList = new PlateMenuList();
            // Fills every list and record set and registers the checksum. Exceptions from the
            // loaders that throw propagate to the caller of InitData.
            LoadData();
        }

        /// <summary>
        /// Builds the cash register list: an optional default entry followed by the entries parsed
        /// from "7Ext_Rc_EthECRList". For example, with a host IP set and an empty default
        /// description, the result starts with id 1 "Default". With no host IP, it holds only the
        /// parsed entries.
        /// </summary>
        private EthECRList LoadECRHostDestList()
        {
            try
            {
                // Only the IP is trimmed, so an IP made of spaces counts as absent. The
                // description is used as stored.
                string defHostIP = _haParameters.GetAsString("7Ext_Rc_HostIP").Trim();
                string defEthECRDesc = _haParameters.GetAsString("7Ext_Rc_EthECRDefaultDesc");
                // The default cash register gets id 1 only when a host IP is configured, and it is
                // listed first.
                EthECRInfo defEthECRInfo = new EthECRInfo(0, String.Empty);
                if (defHostIP != "")
                {
                    defEthECRInfo.Id = 0x01;
                    defEthECRInfo.Description = defEthECRDesc == "" ? "Default" : defEthECRDesc;
                }
                string ecrHostDestListString = _haParameters.GetAsString("7Ext_Rc_EthECRList");
                EthECRList tmpEthECRList = new EthECRList(ecrHostDestListString);
                EthECRList result = new EthECRList(String.Empty);
                // An id still at 0 means no host IP was found, so the placeholder is left out.
                if (defEthECRInfo.Id > 0) result.Add(defEthECRInfo);
                if (tmpEthECRList.Count > 0)
                {
                    foreach (EthECRInfo item in tmpEthECRList)
                    {
                        result.Add(item);
                    }
                }
                return result;
            }
            catch
            {
                // Any error gives an empty register list.
                return new EthECRList(String.Empty);
            }
        }

        public IHermesDevice Device { get { return _device; } set { _device = value; } }
        public HotelAutomationObj HAObj { get { return _deviceHaObj; } }

        /// <summary>
        /// Fills cardInfo from the first TESSERE row that matches the transponder. It tries TCODE
        /// against two half-byte encodings, GetHalfByteEncoding() and GetHalfByteEncoding(true),
        /// and REALTCODE against the integer value as text. The numbers are concatenated straight
        /// into the SQL.
        /// </summary>
        internal void UpdateOrdersCardInfo(ref CardInfo cardInfo)
        {
            string sql = "SELECT " +
                            "IMPORTO, RESIDUO, LISTINO, SCONTO, CREDITO, RESIDUOCREDITO, " +
                            "TIPO, ADDEBITOMIN, ADDEBITOMAX, COGNOME, NOME, TCODE " +
                            "FROM TESSERE " +
                            "WHERE TCODE = " + cardInfo.TransponderId.GetHalfByteEncoding().ToString() + " " +
                            "OR REALTCODE = '" + cardInfo.TransponderId.GetIntValue().ToString() + "' " +
                            "OR TCODE = " + cardInfo.TransponderId.GetHalfByteEncoding(true).ToString() + " ";
            GenericOLEQuery oleQry = new GenericOLEQuery(_deviceHaObj, sql);
            try
            {
                oleQry.Open();
                // A card row exists unless the query is at both BOF and EOF. If no row is found,
                // cardInfo is left untouched.
                if (!oleQry.Bof() || !oleQry.Eof())
                {
                    // TIPO is cast to CardType without a range check. A value outside the enum
                    // goes to the default branch of the switch below.
                    cardInfo.CardType = (CardType)oleQry.GetFieldValue("TIPO", 0);
                    // Surname and first name joined with one space. Two empty fields give a single
                    // space.
                    cardInfo.CustomerName = oleQry.GetFieldValue("COGNOME", "") + " " + oleQry.GetFieldValue("NOME", "");
                    cardInfo.MaxCharge = oleQry.GetFieldValue("ADDEBITOMAX", decimal.Zero);
                    cardInfo.Discount = oleQry.GetFieldValue("SCONTO", decimal.Zero);
                    cardInfo.PriceListId = oleQry.GetFieldValue("LISTINO", 0);
                    cardInfo.MinCharge = oleQry.GetFieldValue("ADDEBITOMIN", 0);
                    // RecordId holds whichever TCODE the matched row has, so later code refers to
                    // the card by that value, not by the transponder encoding.
                    cardInfo.RecordId = oleQry.GetFieldValue("TCODE", 0);

                    // Zero or a negative max charge means no limit, which is represented as
                    // decimal.MaxValue.
                    if (cardInfo.MaxCharge <= 0) cardInfo.MaxCharge = decimal.MaxValue;

                    // These three are read before the switch because different card types use
                    // different ones.
                    decimal creditAmount = oleQry.GetFieldValue("CREDITO", decimal.Zero);
                    decimal availableCredit = oleQry.GetFieldValue("RESIDUOCREDITO", decimal.Zero);
                    decimal prepaidRemain = oleQry.GetFieldValue("RESIDUO", decimal.Zero);

                    switch (cardInfo.CardType)
                    {
                        case CardType.CompanyCredit:
                        case CardType.PrivateCredit:
                            // A credit card has its full max charge available when it has no
                            // credit ceiling (CREDITO 0) or still has remaining credit. Otherwise
                            // nothing is available.
                            cardInfo.AvailableCredit = creditAmount == 0 || availableCredit > 0 ? cardInfo.MaxCharge : decimal.Zero;
                            break;
                        case CardType.CompanyPrepaid:
                        case CardType.PrivatePrepaid:
                            // A prepaid card can spend the smaller of its max charge and its
                            // remaining balance. Example: max 50, remaining 30, available 30.
                            cardInfo.AvailableCredit = cardInfo.MaxCharge < prepaidRemain ? cardInfo.MaxCharge : prepaidRemain;
                            break;
                        case CardType.CompanyCreditAndPrepaid:
                            // Here AvailableCredit is decided from the max charge before the
                            // prepaid remainder is added to it. Example: max 50, CREDITO 0,
                            // RESIDUO 20 gives available 50 and max 70.
                            cardInfo.AvailableCredit = creditAmount == 0 || availableCredit > 0 ? cardInfo.MaxCharge : decimal.Zero; ;
                            // The prepaid remainder is added on top of the max charge unless the
                            // max charge is already unlimited. Adding to decimal.MaxValue would
                            // overflow.
                            cardInfo.MaxCharge = (cardInfo.MaxCharge < decimal.MaxValue) ? cardInfo.MaxCharge + (prepaidRemain > 0 ? prepaidRemain : decimal.Zero) : decimal.MaxValue;
                            break;
                        // Unknown and any unlisted type get no spending power, but their max
                        // charge and discount are still copied.
                        case CardType.Unknown:
                        default:
                            cardInfo.AvailableCredit = decimal.Zero;
                            break;
                    }
                }
            }
            finally
            {
                // Releases the query object on both success and failure. An exception from Open or
                // from a field read still leaves this method.
                OLEUtils.FinalizeOLEObject(oleQry);
            }
        }
        public HotelAutomationObj PrintHAObj { get { return _devicePrintHaObj; } }
        public FavouritesList FavouritesList { get { return _favouritesList; } }
        public PriceLists PriceLists { get { return _priceLists; } }
        public MapZoneList MapZones { get { return _mapZones; } }
        public CategoryList Categories { get { return _categories; } }

        /// <summary>
        /// Returns the node id recorded by LoadCategoryPlates. The catch also covers a null plate,
        /// which gives 0 as well.
        /// </summary>
        public int GetCatNodeId(Plate plate)
        {
            try
            {
                // An unknown dish gives node 0.
                return _platesCatNodes[plate.PlateId];
            }
            catch
            {
                return 0;
            }
        }

        public Dictionary<string, RecordSet> RecordSets { get { return _recordSets; } }
        public ParameterList HaParameters { get { return _haParameters; } set { _haParameters = value; } }
        public EthECRList EcrHostDestList { get { return _ecrHostDestList; } set { _ecrHostDestList = value; } }
        public PlatesList CoverChargeList { get { return _coverChargeList; } set { _coverChargeList = value; } }
        public PlateMenuList PlateMenuList { get { return _plateMenuList; } set { _plateMenuList = value; } }
        /// <summary>
        /// Reads each listed parameter once from the server. The result is a snapshot: later server
        /// changes are not seen until InitData runs again. Any read failure is wrapped with the
        /// original as the inner exception and ends InitData.
        /// </summary>
        private ParameterList LoadHAParameters()
        {
            try
            {
                // The collection initializer calls Add once per pair, top to bottom, so each
                // parameter is one synchronous server read over the first connection.
                ParameterList parameters = new ParameterList
                {
                    { "2Ext_Palm_UseMapZones", _deviceHaObj.GetHABoolParameter("2Ext_Palm_UseMapZones") },
                    { "R_CopertoObbligatorio", _deviceHaObj.GetHABoolParameter("R_CopertoObbligatorio") },
                    { "R_AbilitaPiattiMIX", _deviceHaObj.GetHABoolParameter("R_AbilitaPiattiMIX") },
                    { "R_CodCoperto", _deviceHaObj.GetHAIntParameter("R_CodCoperto") },
                    { "R_CopertoColazione", _deviceHaObj.GetHAIntParameter("R_CopertoColazione") },
                    { "R_CopertoPranzo", _deviceHaObj.GetHAIntParameter("R_CopertoPranzo") },
                    { "R_CopertoCena", _deviceHaObj.GetHAIntParameter("R_CopertoCena") },
                    { "R_ConsentiPreconto", _deviceHaObj.GetHABoolParameter("R_ConsentiPreconto") },
                    { "R_ConsentiProforma", _deviceHaObj.GetHABoolParameter("R_ConsentiProforma") },
                    { "R_ConsentiFattura", _deviceHaObj.GetHABoolParameter("R_ConsentiFattura") },
                    { "R_ConsentiScontrino", _deviceHaObj.GetHABoolParameter("R_ConsentiScontrino") },
                    { "7Ext_Rc_HostIP", _deviceHaObj.GetHAStringParameter("7Ext_Rc_HostIP") },
                    { "7Ext_Rc_EthECRDefaultDesc", _deviceHaObj.GetHAStringParameter("7Ext_Rc_EthECRDefaultDesc") },
                    { "7Ext_Rc_EthECRList", _deviceHaObj.GetHAStringParameter("7Ext_Rc_EthECRList") },
                    { "R_TavContoImmed", _deviceHaObj.GetHAIntParameter("R_TavContoImmed") },
                    { "R_TavContoImmed2", _deviceHaObj.GetHAIntParameter("R_TavContoImmed2") },
                    { "2Ext_Palm_Om_AskQuantPiattiAPeso", _deviceHaObj.GetHABoolParameter("2Ext_Palm_Om_AskQuantPiattiAPeso") },
                    { "R_AbilitaSottoConti", _deviceHaObj.GetHABoolParameter("R_AbilitaSottoConti") },
                    { "G_OmanSolDirImmagini", _deviceHaObj.GetHAStringParameter("G_OmanSolDirImmagini") },
                    { "R_AbilitaGiacenzaPiatti", _deviceHaObj.GetHABoolParameter("R_AbilitaGiacenzaPiatti") },
                    { "R_SegnalaGiacenzaPiatti", _deviceHaObj.GetHABoolParameter("R_SegnalaGiacenzaPiatti") },
                    { "R_MostraSequenzaDaAvanzare", _deviceHaObj.GetHABoolParameter("R_MostraSequenzaDaAvanzare") },
                    { "R_GestioneCoperto", _deviceHaObj.GetHABoolParameter("R_GestioneCoperto") },
                    { "R_CardObbligatoria", _deviceHaObj.GetHABoolParameter("R_CardObbligatoria") },
                    { "R_DisabilitaRaggruppamentoConto", _deviceHaObj.GetHABoolParameter("R_DisabilitaRaggruppamentoConto") }
                };
                return parameters;
            }
            catch(Exception ex)
            {
                throw new Exception("AppData.LoadHAParameters Error", ex);
            }
        }

        /// <summary>
        /// The name must exist among the device's record definitions; the lookup goes straight
        /// through the device resource indexer.
        /// </summary>
        private RecordDefinition GetRecordDefinition(string name)
        {
            return _device.Resources.RecordDefinitions[name];
        }

        /// <summary>
        /// Uses the definition name as the record set name too, so it suits definitions that back
        /// exactly one set.
        /// </summary>
        private RecordSet AddRecordSet(string recDefName)
        {
            return AddRecordSet(recDefName, recDefName);
        }

        private RecordSet AddRecordSet(string recDefName, string recSetName)
        {
            return AddRecordSet(GetRecordDefinition(recDefName), recSetName);
        }

        /// <summary>
        /// The overload for definitions built in code, such as the string table in
        /// CreateStringList, rather than looked up on the device.
        /// </summary>
        private RecordSet AddRecordSet(RecordDataDefinition recDef, string recSetName)
        {
            RecordSet rs = new RecordSet(_lastRecordSetId, recDef, recSetName);
            // Add throws on a repeated name before the id is increased, so a failed add does not
            // use up an id.
            _recordSets.Add(rs.Name, rs);
            _lastRecordSetId++;
            return rs;
        }

        private RecordSet AddRecordSet(RecordDefinition recDef, string recSetName)
        {
            // Same steps as the RecordDataDefinition overload, for definitions taken from the
            // device.
            RecordSet rs = new RecordSet(_lastRecordSetId, recDef, recSetName);
            _recordSets.Add(rs.Name, rs);
            _lastRecordSetId++;
            return rs;
        }

        /// <summary>
        /// Runs every loader in a fixed order. Users and tables come first, categories must run
        /// before favourites, and CreateStringList must follow every loader that registers strings,
        /// because it copies the string table as it stands at that moment.
        /// </summary>
        private void LoadData()
        {
            try
            {
                // Clear data
                _currentCrcListsString.Length = 0;

                LoadUsers();
                // Builds the zone map and one table record set per zone. Errors are logged inside,
                // so a failure here does not stop the later loaders.
                LoadTables(ReloadTableMapMode.FirstLoad);
                LoadCategoriesAndPlates();
                LoadFavourites();
                // Menu and pool dishes reach the string table and the checksum through this call,
                // so it has to run before CreateStringList.
                LoadPoolMenuPlates();
                LoadMapZones();
                // Errors in this loader are logged rather than thrown, so a bad price list table
                // still lets the device load.
                LoadPriceLists();
                LoadTableFunctions();
                LoadPrintDestinations();
                LoadOrdersFunctions();
                LoadOrdersSettings();
                LoadCustomMessageBoxTypes();
                LoadECRHostDestinations();
                LoadDocumentTypes();
                // Copies every string registered so far into one record set and appends them all
                // to the CRC text. Any string registered after this call is not sent with this
                // load.
                CreateStringList();

                // The checksum covers everything appended to the CRC string by the loaders above,
                // so a loader that runs later, such as LoadCoverChargesList below, does not affect
                // it.
                int devChecksum = Math.Abs(CRC32.Compute(_currentCrcListsString.ToString()));
                // The checksum is stored per device through the ChecksumManager singleton. A
                // change to any list covered by the CRC text gives the device a different value.
                ChecksumManager.Instance.SetAppDataChecksum(_device, devChecksum);
                LoadCoverChargesList();
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Loads the dishes whose codes are the four cover charge parameters. ShowBillTotal uses
        /// this list to count covers. The dishes get node ids 0 and a default mix mode, because
        /// only their code and descriptions are used.
        /// </summary>
        private void LoadCoverChargesList()
        {
            _coverChargeList.Clear();
            // The four codes are formatted as integers into an IN list. Repeated codes, or 0 for
            // an unset parameter, simply match fewer rows.
            string sql = String.Format(
                "SELECT p.* " +
                "FROM PIATTI p " +
                "WHERE p.CODICE IN ({0}, {1}, {2}, {3}) "
                , _haParameters.GetAsInteger("R_CodCoperto")
                , _haParameters.GetAsInteger("R_CopertoColazione")
                , _haParameters.GetAsInteger("R_CopertoPranzo")
                , _haParameters.GetAsInteger("R_CopertoCena")
            );
            GenericOLEQuery oleQry = new GenericOLEQuery(_deviceHaObj, sql);
            try
            {
                oleQry.Open();
                while (!oleQry.Eof())
                {
                    _coverChargeList.Add(new Plate(
                        0,
                        0,
                        oleQry.GetFieldValue("CODICE", 0),
                        oleQry.GetFieldValue("CATEGORIA", 0),
                        oleQry.GetFieldValue("DESCRIZIONE", ""),
                        oleQry.GetFieldValue("DESCBREVE", ""),
                        false,
                        0,
                        false,
                        PlateMixMode.Unset,
                        0,
                        "",
                        false, 0, 0
                    ));
                    oleQry.Next();
                }
            }
            finally
            {
                OLEUtils.FinalizeOLEObject(oleQry);
            }
        }

        /// <summary>
        /// One record per PrintDocumentType value, in enum order, with the enum value as its tag.
        /// This loader adds nothing to the CRC text, so changing these descriptions does not change
        /// the checksum.
        /// </summary>
        private void LoadDocumentTypes()
        {
            RecordSet docTypesRs = AddRecordSet(AppDefinitions.RDF_GENERIC, AppDefinitions.RDF_PRINT_DOCUMENT_TYPES);
            Array docTypes = Enum.GetValues(typeof(PrintDocumentType));
            foreach(PrintDocumentType type in docTypes)
            {
                Record rStringList = new Record(docTypesRs.Definition);
                // Cell 0 gets whatever StringManager.AddString returns for the description, not
                // the text itself. The text reaches the device through the string list built by
                // CreateStringList.
                rStringList.Cells[0].Value = StringManager.Instance.AddString(type.GetDescription());
                rStringList.Tag = type;
                docTypesRs.Add(rStringList);
            }
        }

        

        /// <summary>
        /// One record per entry of the list built by LoadECRHostDestList, in that order. Only the
        /// description goes into the CRC text, so a change in the ids alone does not alter the
        /// checksum.
        /// </summary>
        private void LoadECRHostDestinations()
        {
            RecordSet ecrHostDestRs = AddRecordSet(AppDefinitions.RDF_SETTINGS, AppDefinitions.RDF_ECR_DESTINATIONS);
            foreach (EthECRInfo ecrDest in _ecrHostDestList)
            {
                // CRC
                AppStatic.AppendCRCData(ref _currentCrcListsString, ecrDest.Description);
                Record rEcrDest = new Record(ecrHostDestRs.Definition);
                // Uses cell 1 of the settings definition, matching LoadOrdersSettings, which
                // shares that definition under a different set name.
                rEcrDest.Cells[1].Value = StringManager.Instance.AddString(ecrDest.Description);
                rEcrDest.Tag = ecrDest;
                ecrHostDestRs.Add(rEcrDest);
            }
        }

        /// <summary>
        /// Builds no record set. It only registers each message box description, so those texts are
        /// part of the string list, and adds them to the CRC text.
        /// </summary>
        private void LoadCustomMessageBoxTypes()
        {
            Array mbTypes = Enum.GetValues(typeof(CustomMessageBoxType));
            foreach (CustomMessageBoxType type in mbTypes)
            {
                string mbDesc = type.GetDescription();
                AppStatic.AppendCRCData(ref _currentCrcListsString, mbDesc);
                StringManager.Instance.AddString(mbDesc);
            }
        }

        /// <summary>
        /// The set name equals RDF_SETTINGS. LoadECRHostDestinations uses the same definition under
        /// RDF_ECR_DESTINATIONS, so the two sets do not clash.
        /// </summary>
        private void LoadOrdersSettings()
        {
            RecordSet rs = AddRecordSet(AppDefinitions.RDF_SETTINGS);
            Array orderSettingValues = Enum.GetValues(typeof(OrderSetting));
            foreach (OrderSetting item in orderSettingValues)
            {
                // CRC
                AppStatic.AppendCRCData(ref _currentCrcListsString, item.ToString());
                Record rSettingList = new Record(rs.Definition);
                rSettingList.Cells[1].Value = StringManager.Instance.AddString(AppStatic.GetDescription(item));
                rSettingList.Tag = item;
                rs.Add(rSettingList);
            }
        }

        /// <summary>
        /// Lists every OrderFunction sorted by description. The dictionary is keyed by description,
        /// so two values with the same description make Add throw, and the exception leaves
        /// LoadData.
        /// </summary>
        private void LoadOrdersFunctions()
        {
            Dictionary<string, OrderFunction> functions = new Dictionary<string, OrderFunction>();
            Array functionValues = Enum.GetValues(typeof(OrderFunction));
            foreach (OrderFunction item in functionValues)
            {
                functions.Add(AppStatic.GetDescription(item), item);
            }
            List<string> itemNames = functions.Keys.ToList();
            // Sorting string keys with List<string>.Sort uses the default string comparer, which
            // follows the current culture.
            itemNames.Sort();
            RecordSet rs = AddRecordSet(AppDefinitions.RDF_GENERIC, AppDefinitions.RDF_ORDER_FUNCTIONS);
            foreach (string key in itemNames)
            {
                OrderFunction value = functions[key];
                // CRC
                AppStatic.AppendCRCData(ref _currentCrcListsString, value.ToString());

                Record rPrintDestination = new Record(rs.Definition);
                rPrintDestination.Cells[0].Value = StringManager.Instance.AddString(AppStatic.GetDescription(value));
                rPrintDestination.Tag = value;
                rs.Add(rPrintDestination);
            }
        }

        /// <summary>
        /// Copies StringManager's key and text pairs into a two-column table, key in cell 0 and
        /// text in cell 1. Every text is also appended to the CRC text, so any registered string
        /// affects the checksum.
        /// </summary>
        private void CreateStringList()
        {
            RecordSet rsStrList = AddRecordSet(RecordDataDefinition.CreateStringTable(), AppDefinitions.RDF_STRING_LIST);
            foreach (KeyValuePair<int, string> kvp in StringManager.Instance.GetKeyValuePairs())
            {
                // CRC
                AppStatic.AppendCRCData(ref _currentCrcListsString, kvp.Value);

                Record rStringList = new Record(rsStrList.Definition);
                rStringList.Cells[0].Value = kvp.Key;
                rStringList.Cells[1].Value = kvp.Value;
                rsStrList.Add(rStringList);
            }
        }

        /// <summary>
        /// One record per server print destination, in the server's index order. Each
        /// DestinationObj is released right after use, and the collection is released last, even
        /// when a step throws.
        /// </summary>
        private void LoadPrintDestinations()
        {
            RecordSet rs = AddRecordSet(AppDefinitions.RDF_GENERIC, AppDefinitions.RDF_PRINT_DESTINATIONS);
            DestinationsObj destObjs = _deviceHaObj.GetDestinations();
            try
            {
                int destCount = destObjs.GetCount();
                for (int i = 0; i < destCount; i++)
                {
                    DestinationObj destObj = destObjs.GetItem(i);
                    try
                    {
                        // The description is read twice, once for the Destination tag and once for
                        // the cell and the CRC text.
                        Destination dest = new Destination(destObj.GetId(), destObj.GetDescription(), destObj.GetDestinationType());
                        Record rPrintDestination = new Record(rs.Definition);
                        string destDesc = destObj.GetDescription();
                        AppStatic.AppendCRCData(ref _currentCrcListsString, destDesc);
                        rPrintDestination.Cells[0].Value = destDesc;
                        rPrintDestination.Tag = dest;
                        rs.Add(rPrintDestination);
                    }
                    finally
                    {
                        OLEUtils.FinalizeOLEObject(destObj);
                    }
                }
            }
            finally
            {
                OLEUtils.FinalizeOLEObject(destObjs);
            }
        }

        /// <summary>
        /// One record per TablesMapFunction value. Unlike most loaders, the cell holds the
        /// description text itself, not a string table entry.
        /// </summary>
        private void LoadTableFunctions()
        {
            RecordSet rstf = AddRecordSet(AppDefinitions.RDF_GENERIC, AppDefinitions.RDF_TABLE_FUNCTIONS);
            Array tableMapFunctions = Enum.GetValues(typeof(TablesMapFunction));
            foreach (TablesMapFunction fnc in tableMapFunctions)
            {
                Record rTabFunction = new Record(rstf.Definition);
                rTabFunction.Cells[0].Value = fnc.GetDescription();
                // CRC
                AppStatic.AppendCRCData(ref _currentCrcListsString, fnc.GetDescription());
                rTabFunction.Tag = fnc;
                rstf.Add(rTabFunction);
            }
        }

        /// <summary>
        /// Rebuilds the sold-out list from PIATTI rows with ESAURITO 'S' that are not OBSOLETO 'S'.
        /// LoadData does not call this, so the list stays empty until this runs.
        /// </summary>
        public void RefreshSoldOutPlatesList()
        {
            _soldOutPlates.Clear();
            SelectOLEQuery oleQry = new SelectOLEQuery(_deviceHaObj, "PIATTI", new string[]
                {
                    String.Format("ESAURITO = {0} ", "'S'"),
                    String.Format("OBSOLETO <> {0} ", "'S'")
                }
            );
            try
            {
                oleQry.Open();
                while (!oleQry.Eof())
                {
                    // Only the code and the descriptions matter here. IsPlateSoldOut compares
                    // nothing but PlateId.
                    _soldOutPlates.Add(new Plate(
                        0,
                        0,
                        oleQry.GetFieldValue("CODICE", 0),
                        oleQry.GetFieldValue("CATEGORIA", 0),
                        oleQry.GetFieldValue("DESCRIZIONE", ""),
                        oleQry.GetFieldValue("DESCBREVE", ""),
                        false,
                        0,
                        false,
                        PlateMixMode.Unset,
                        0,
                        "",
                        false, 0, 0));
                    oleQry.Next();
                }
            }
            finally
            {
                OLEUtils.FinalizeOLEObject(oleQry);
            }
        }

        /// <summary>
        /// A linear scan of the last refreshed list, so it costs one pass per call and reflects the
        /// server state only as of the last RefreshSoldOutPlatesList.
        /// </summary>
        public bool IsPlateSoldOut(int plateId)
        {
            for (int i = 0; i < _soldOutPlates.Count; i++)
            {
                if (_soldOutPlates[i].PlateId == plateId) return true;
            }
            return false;
        }

        /// <summary>
        /// Returns true when the dish may be ordered. The checks run in order: sold out (refuse),
        /// stock tracking off or no standard stock (accept), and finally the live GIACENZAATTUALE
        /// minus unsent lines for the same dish, compared with the request. Every refusal, and
        /// every accepted stock check, shows a message box.
        /// </summary>
        public bool CheckStockInfo(Plate plate, double requestedAmount, OrdersList orders)  // Return false when it's not possible to send the plate's orders
        {
            // Sold-out dishes are refused before any stock logic. This relies on
            // RefreshSoldOutPlatesList having been called.
            if (IsPlateSoldOut(plate.PlateId))
            {
                string messageText = String.Format("PIATTO ESAURITO" + Environment.NewLine + "***" + Environment.NewLine + "{0}", plate.ShortDescription);
                _appCore.ShowMessageBox(messageText, CustomMessageBoxType.Warning, CustomMessageBoxButtons.Ok);
                return false;
            }

            // Stock is checked only when both stock parameters are on and the dish has a standard
            // stock above zero. Otherwise only the sold-out check applies.
            if (!_haParameters.GetAsBool("R_AbilitaGiacenzaPiatti") ||
                !_haParameters.GetAsBool("R_SegnalaGiacenzaPiatti") ||
                plate.StandardStock <= 0)
            {
                return true;
            }

            string sql = String.Format(
                "SELECT p.GIACENZAATTUALE " +
                "FROM PIATTI p " +
                "WHERE p.CODICE = {0} "
                , plate.PlateId
            );
            // Reads live stock at call time, so two devices ordering at once can each see the same
            // available amount.
            GenericOLEQuery oleQry = new GenericOLEQuery(_deviceHaObj, sql);
            double currentAmount = 0;
            try
            {
                oleQry.Open();
                oleQry.First();
                currentAmount = oleQry.GetFieldValue("GIACENZAATTUALE", 0);
            }
            finally
            {
                OLEUtils.FinalizeOLEObject(oleQry);
            }

            double biggerPlateAmount = 0;
            foreach (Order order in orders)
            {
                // Only lines not yet stored (IdMovTav <= 0) are summed. Stored lines are assumed
                // to be already reflected in the server stock.
                if (order.IdMovTav <= 0 && order.Plate.PlateId == plate.PlateId)
                {
                    biggerPlateAmount += order.Amount;
                }
            }

            // Unsent lines for the same dish (IdMovTav <= 0) already count against stock. Example:
            // stock 10, 3 pending, 4 requested, 3 left.
            currentAmount -= biggerPlateAmount;

            // A remainder of exactly 0 is accepted. Example: available 3 and requested 3 gives
            // remainder 0 and returns true.
            if (currentAmount - requestedAmount >= 0)
            {
                string messageText = String.Format("RIEPILOGO GIACENZA" + Environment.NewLine + "***" + Environment.NewLine + "{0}" + Environment.NewLine + "Disponibile: {1}" + Environment.NewLine + "Richiesta: {2}" + Environment.NewLine + "Rimanenza: {3}", plate.ShortDescription, currentAmount, requestedAmount, currentAmount - requestedAmount);
                _appCore.ShowMessageBox(messageText, CustomMessageBoxType.Info, CustomMessageBoxButtons.Ok, null, false);
                return true;
            }
            else
            {
                string messageText = String.Format("NON DISPONIBILE" + Environment.NewLine + "***" + Environment.NewLine + "{0}" + Environment.NewLine + "Disponibile: {1}" + Environment.NewLine + "Richiesta: {2}", plate.ShortDescription, currentAmount, requestedAmount);
                _appCore.ShowMessageBox(messageText, CustomMessageBoxType.Warning, CustomMessageBoxButtons.Ok, null, false);
                return false;
            }
        }

        /// <summary>
        /// Loads waiter accounts (TIPOCONTO 'D' and CAMERIERE 'S') in ID order into one record set,
        /// each tagged with a Waiter. Any failure is rethrown with only the original message, which
        /// ends InitData.
        /// </summary>
        private void LoadUsers()
        {
            try
            {
                string recDefName = AppDefinitions.RDF_USERS;
                RecordSet rs = AddRecordSet(recDefName);
                GenericOLEQuery oleQry = new GenericOLEQuery(_deviceHaObj,
                   "SELECT " +
                   "   a.ID, a.NOMINATIVO, a.PASSWD, a.MANCINO, a.MODQUANTITA, a.MODPREZZI, " +
                   "   a.STAMP_REC_CONTI, a.LIBERATAVOLO, a.DESTINAZ1, a.STAMPAPRECONTO, a.STAMPAPROFORMA, " +
                   "   a.STAMPARICEVUTA, a.STAMPASCONTRINO, a.MODDESCRIZIONE, a.UNISCI_SEPARA " +
                   "FROM ANAGRAF a " +
                   "WHERE a.TIPOCONTO = 'D' AND a.CAMERIERE = 'S' " +
                   "ORDER BY a.ID "
                );
                try
                {
                    oleQry.Open();
                    oleQry.First();

                    while (!oleQry.Eof())
                    {
                        // Rights start at Unknown and each column equal to "S" adds one flag.
                        // Example: MODQUANTITA and LIBERATAVOLO set gives Unknown | EditAmount |
                        // FreeTable.
                        OperatorRights rights = OperatorRights.Unknown;
                        if (oleQry.GetFieldValue("MODQUANTITA", "") == "S") rights |= OperatorRights.EditAmount;
                        if (oleQry.GetFieldValue("MODPREZZI", "") == "S") rights |= OperatorRights.EditPrices;
                        if (oleQry.GetFieldValue("STAMP_REC_CONTI", "") == "S") rights |= OperatorRights.PrintBill;
                        if (oleQry.GetFieldValue("LIBERATAVOLO", "") == "S") rights |= OperatorRights.FreeTable;
                        if (oleQry.GetFieldValue("MODDESCRIZIONE", "") == "S") rights |= OperatorRights.EditDescription;
                        if (oleQry.GetFieldValue("UNISCI_SEPARA", "") == "S") rights |= OperatorRights.LinkTables;

                        OperatorAllowedDocs allowedDocs = OperatorAllowedDocs.Unknown;
                        if (oleQry.GetFieldValue("STAMPAPRECONTO", "") == "S") allowedDocs |= OperatorAllowedDocs.PC;
                        if (oleQry.GetFieldValue("STAMPAPROFORMA", "") == "S") allowedDocs |= OperatorAllowedDocs.PR;
                        if (oleQry.GetFieldValue("STAMPARICEVUTA", "") == "S") allowedDocs |= OperatorAllowedDocs.RF;
                        if (oleQry.GetFieldValue("STAMPASCONTRINO", "") == "S") allowedDocs |= OperatorAllowedDocs.SC;

                        // The same SetMaxLength(12, false) call is applied in OpenTable,
                        // IsTableLocked and CheckTable, so names written as locks and names
                        // compared to locks are shortened the same way.
                        string name = oleQry.GetFieldValue("NOMINATIVO", "").SetMaxLength(12, false);
                        Waiter waiter = new Waiter(
                            oleQry.GetFieldValue("ID", 0),
                            name,
                            oleQry.GetFieldValue("PASSWD", ""),
                            oleQry.GetFieldValue("MANCINO", "") == "S",
                            rights,
                            allowedDocs,
                            oleQry.GetFieldValue("DESTINAZ1", -1));
                        // CRC
                        AppStatic.AppendCRCData(ref _currentCrcListsString, waiter.Id.ToString(), waiter.Name, waiter.Password);
                        // Built from the definition looked up by name, which is the same one the
                        // record set was created with.
                        Record r = new Record(GetRecordDefinition(recDefName));
                        r.Cells[0].Value = AppStatic.GetImage(_device, AppImages.Operator);
                        r.Cells[1].Value = waiter.Name;
                        r.Tag = waiter;
                        rs.Add(r);
                        oleQry.Next();
                    }
                }
                finally
                {
                    OLEUtils.FinalizeOLEObject(oleQry);
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Errore durante il caricamento degli utenti (" + ex.Message + ")");
            }
        }

        /// <summary>
        /// Returns the tables of one zone with their live free or busy state. Only tables mapped by
        /// LoadTables are considered, so tables added on the server after load do not appear. On
        /// any error it logs the message with the SQL and returns an empty list, never null.
        /// </summary>
        public TablesList GetTables(MapZone zone)
        {
            string sql = "";
            try
            {
                TablesList tables = new TablesList();
                // The self join gives each linked table its master's ORAOCCUPAZ as
                // MASTER_ORAOCCUPAZ. A table with no master gets an empty value there, which is
                // not read.
                sql =
                    "SELECT " +
                    "t.CODICE, t.POSIZIONE, t.ORAOCCUPAZ, t.TAVPRINC, mt.ORAOCCUPAZ as MASTER_ORAOCCUPAZ, " +
                    "t.AVANZSEQ, t.PROGRSEQ " +
                    "FROM TAVOLI t " +
                    "LEFT JOIN TAVOLI mt ON mt.CODICE = t.TAVPRINC " +
                    "WHERE (t.CODICE > 0) AND (t.TAVTEMP <> 'S') AND (t.NOEXPTERMINALI <> 'S') AND t.CODICE <> " +
                    _immediateBillTable1 + " AND t.CODICE <> " + _immediateBillTable2 +
                    " ORDER BY t.CODICE ";
                GenericOLEQuery oleQry = new GenericOLEQuery(_deviceHaObj, sql);
                try
                {
                    oleQry.Open();
                    oleQry.First();

                    while (!oleQry.Eof())
                    {
                        int currId = oleQry.GetFieldValue("CODICE", 0);
                        // Tables not seen at load time have no zone and are never shown.
                        if (_tableZones != null && _tableZones.Count > 0 && _tableZones.ContainsKey(currId))
                        {
                            int currZoneId = _tableZones[currId];
                            int currMasterId = oleQry.GetFieldValue("TAVPRINC", 0);
                            if (currZoneId == zone.Id)
                            {
                                // An empty ORAOCCUPAZ means free.
                                bool currEmpty = oleQry.GetFieldValue("ORAOCCUPAZ", "") == "";
                                // A table linked to a master table takes its free or busy state
                                // from the master's occupancy time.
                                if (currMasterId != 0) currEmpty = oleQry.GetFieldValue("MASTER_ORAOCCUPAZ", "") == "";
                                string currDescription = oleQry.GetFieldValue("POSIZIONE", "");
                                // The marker is added only for occupied tables, and only when
                                // "R_MostraSequenzaDaAvanzare" is set.
                                if (_haParameters.GetAsBool("R_MostraSequenzaDaAvanzare") && !currEmpty)
                                {
                                    int tableCurrentStep = oleQry.GetFieldValue("AVANZSEQ", 0);
                                    int tableGoalStep = oleQry.GetFieldValue("PROGRSEQ", 0);
                                    // "(*)" marks an occupied table whose sequence has not yet
                                    // reached its goal step.
                                    if (tableCurrentStep < tableGoalStep) currDescription += "(*)";
                                }
                                tables.Add(new Table(
                                    currId,
                                    currDescription,
                                    currEmpty,
                                    currZoneId,
                                    currMasterId)
                                );
                            }
                        }
                        oleQry.Next();
                    }
                }
                finally
                {
                    OLEUtils.FinalizeOLEObject(oleQry);
                }
                return tables;
            }
            catch (Exception ex)
            {
                AppStatic.LogManager.Add("Errore durante l'aggiornamento della lista tavoli ({0}, '{1}')", ex.Message, sql);
                return new TablesList();
            }
        }

        /// <summary>
        /// Runs in two phases. The first reads the zone map and the table rows and fills
        /// _tableZones; the second builds one record set per zone. Each phase catches and logs its
        /// own errors, so tables read before a failure still get records.
        /// </summary>
        private void LoadTables(ReloadTableMapMode refreshMode)
        {
            TablesList tables = new TablesList();
            try
            {
                Dictionary<int, int> tablesZonesMap = new Dictionary<int, int>();
                if (_useMapZones)
                {
                    // Used only when zones are on. With zones off, every table lands in zone 1,
                    // matching the single zone built by LoadMapZones.
                    string mapObjectText = _deviceHaObj.GetMapObjectString();
                    // The map string is "table,zone" pairs separated by ';'. Pieces without
                    // exactly two fields are ignored. A failed parse yields 0.
                    string[] zonePart = mapObjectText.Split(new char[] { ';' });
                    for (int i = 0; i < zonePart.Count(); i++)
                    {
                        string[] tableZoneMapCoupler = zonePart[i].Split(',');
                        if (tableZoneMapCoupler.Length == 2)
                        {
                            int tableId = 0;
                            int.TryParse(tableZoneMapCoupler[0], out tableId);
                            int mapId = 1;
                            int.TryParse(tableZoneMapCoupler[1], out mapId);
                            // A table id that appears twice makes Add throw. The catch below then
                            // logs the error and leaves the table list empty.
                            tablesZonesMap.Add(tableId, mapId);
                        }
                    }
                }
                string sql = "SELECT " +
                    "t.CODICE, t.POSIZIONE, t.ORAOCCUPAZ, t.TAVPRINC " +
                    "FROM TAVOLI t " +
                    "WHERE (t.CODICE > 0) AND (t.TAVTEMP <> 'S') AND (t.NOEXPTERMINALI <> 'S') AND t.CODICE <> " +
                    _immediateBillTable1 + " AND t.CODICE <> " + _immediateBillTable2 +
                    " ORDER BY t.CODICE ";
                GenericOLEQuery oleQry = new GenericOLEQuery(_deviceHaObj, sql);
                try
                {
                    oleQry.Open();

                    while (!oleQry.Eof())
                    {
                        int currId = oleQry.GetFieldValue("CODICE", 0);
                        int masterTableId = oleQry.GetFieldValue("TAVPRINC", 0);
                        // A table that is missing from the map string gets zone 0.
                        int currZoneId = 0;
                        if (_useMapZones)
                        {
                            currZoneId = 0;
                            if (tablesZonesMap.ContainsKey(currId)) currZoneId = tablesZonesMap[currId];
                            // _tableZones is created fresh in InitData, so each table id is added
                            // once per load. A duplicate CODICE would throw here.
                            _tableZones.Add(currId, currZoneId);
                        }
                        else _tableZones.Add(currId, 1);
                        currZoneId = _tableZones[currId];
                        // Every table starts as free here. Live occupancy only comes from
                        // GetTables.
                        tables.Add(new Table(oleQry.GetFieldValue("CODICE", 0), oleQry.GetFieldValue("POSIZIONE", ""), true, currZoneId, masterTableId));
                        oleQry.Next();
                    }
                }
                finally
                {
                    OLEUtils.FinalizeOLEObject(oleQry);
                }
            }
            catch (Exception ex)
            {
                AppStatic.LogManager.Add("Errore durante il caricamento della lista tavoli (" + ex.Message + ")");
            }

            // The tables read before a failure in the first phase still reach this loop, so a
            // partial load yields a partial map rather than none.
            try
            {
                for (int i = 0; i < tables.Count; i++)
                {
                    // CRC
                    AppStatic.AppendCRCData(ref _currentCrcListsString, tables[i].Id.ToString(), tables[i].Description);

                    // The set name is built from the zone id, so the first table of each zone
                    // creates that zone's set and later tables reuse it.
                    string rsName = String.Format(AppDefinitions.RDF_TABLES_ZONE, tables[i].ZoneId);
                    RecordSet rs;
                    if (_recordSets.ContainsKey(rsName))
                    {
                        rs = _recordSets[rsName];
                    }
                    else
                    {
                        rs = AddRecordSet(AppDefinitions.RDF_TABLES, rsName);
                    }
                    Record r = new Record(rs.Definition);
                    // Since every table was built as free above, this always picks the free image
                    // at load time.
                    r.Cells[0].Value = (tables[i].Empty) ? AppStatic.GetImage(_device, AppImages.TableFree) : AppStatic.GetImage(_device, AppImages.TableBusy);
                    r.Cells[1].Value = tables[i].Description;
                    r.TemplateName = AppDefinitions.TPL_DEFAULT;
                    r.Tag = tables[i];
                    rs.Add(r);
                }
            }
            catch (Exception ex)
            {
                AppStatic.LogManager.Add("Errore durante l'aggiornamento della lista tavoli (Recset) (" + ex.Message + ")");
            }
        }

        /// <summary>
        /// Builds, for each menu dish in POOLMENU, a PlateMenu with its pools and dishes. It
        /// creates one record set of pool selection rows per menu dish, and one dish record set per
        /// (menu dish, pool) pair. Errors are not caught here, so they end LoadData.
        /// </summary>
        private void LoadPoolMenuPlates()
        {
            _plateMenuList.Clear();
            // DISTINCT over the menu dish and its joined columns gives one row per menu dish. The
            // rows follow POOLMENU ID order.
            string poolMenusSql =
                "SELECT distinct pm.IDPIATTOMENU, p.DESCRIZIONE, p.DESCBREVE, p.CATEGORIA, c.SEQDEF " +
                "FROM POOLMENU pm " +
                "LEFT JOIN PIATTI p ON p.CODICE = pm.IDPIATTOMENU " +
                "LEFT JOIN CPIATTI c ON c.CODICE = p.CATEGORIA " +
                "ORDER BY pm.ID ";
            GenericOLEQuery oleQryPoolMenus = new GenericOLEQuery(_deviceHaObj, poolMenusSql);
            try
            {
                oleQryPoolMenus.Open();
                while (!oleQryPoolMenus.Eof())
                {
                    int plateId = oleQryPoolMenus.GetFieldValue("IDPIATTOMENU", 0);
                    int platecat = oleQryPoolMenus.GetFieldValue("CATEGORIA", 0);
                    string plateDesc = oleQryPoolMenus.GetFieldValue("DESCRIZIONE", "");
                    string plateShortDesc = oleQryPoolMenus.GetFieldValue("DESCBREVE", "");
                    int plateSeqDef = oleQryPoolMenus.GetFieldValue("SEQDEF", 0);
                    Plate plate = new Plate(
                        0,
                        0,
                        plateId,
                        platecat,
                        plateDesc,
                        plateShortDesc,
                        false,
                        plateSeqDef,
                        false,
                        PlateMixMode.Unset,
                        0,
                        "",
                        false, 0, 0);

                    PlateMenu plateMenu = new PlateMenu(plate, new PoolMenuList());
                    _plateMenuList.Add(plateMenu);
                    // One selection set per menu dish, named from its code. A second row for the
                    // same code would make AddRecordSet throw on the repeated name.
                    RecordSet rs = AddRecordSet(AppDefinitions.RDF_MENU_PLATES, String.Format(AppDefinitions.RDF_MENU_PLATES_RS, plateId));

                    // The pools of this menu dish, in ID order. The code is concatenated straight
                    // into the SQL.
                    string poolsSql =
                        "SELECT pm.ID, pm.DESCRIZIONE, pm.RICORRENZE " +
                        "FROM POOLMENU pm " +
                        "WHERE pm.IDPIATTOMENU = " + (plateId).ToString() + " ORDER BY pm.ID ";
                    GenericOLEQuery oleQryPools = new GenericOLEQuery(_deviceHaObj, poolsSql);
                    try
                    {
                        oleQryPools.Open();
                        while (!oleQryPools.Eof())
                        {
                            int poolId = oleQryPools.GetFieldValue("ID", 0);
                            int poolReps = oleQryPools.GetFieldValue("RICORRENZE", 0);
                            string poolDesc = oleQryPools.GetFieldValue("DESCRIZIONE", "");
                            // A pool with RICORRENZE n gives n selection rows, one per choice the
                            // guest makes. Zero or a negative value gives none.
                            for (int i = 0; i < poolReps; i++)
                            {
                                Record r = new Record(rs.Definition);
                                r.Cells[0].Value = StringManager.Instance.AddString(poolDesc);
                                r.Tag = new PlateMenuPoolSelectionItem(plate, poolId);
                                rs.Add(r);
                                // CRC
                                AppStatic.AppendCRCData(ref _currentCrcListsString, poolDesc, poolId.ToString());
                            }

                            // Each (menu dish, pool) pair gets one dishes record set. A repeated
                            // pair skips both the set and the pool entry.
                            if (!_recordSets.ContainsKey(String.Format(AppDefinitions.RDF_POOLMENUPLATES_RS, plateId, poolId)))
                            {
                                // The pool is given the menu dish's description, not the pool's
                                // own DESCRIZIONE.
                                PoolMenu pm = new PoolMenu(poolId, poolReps, plateDesc, new PlatesList());
                                plateMenu.Pools.Add(pm);
                                RecordSet poolRs = AddRecordSet(AppDefinitions.RDF_POOLMENUPLATES, String.Format(AppDefinitions.RDF_POOLMENUPLATES_RS, plateId, poolId));

                                // The dishes that may be chosen in this pool, in dish code order.
                                // LEFT JOIN keeps rows whose dish is missing from PIATTI, giving
                                // code 0 and empty text.
                                string platesSql =
                                    "SELECT p.*, c.SEQDEF " +
                                    "FROM PIATTIPOOLMENU ppm " +
                                    "LEFT JOIN PIATTI p ON p.CODICE = ppm.IDPIATTO " +
                                    "LEFT JOIN CPIATTI c ON c.CODICE = p.CATEGORIA " +
                                    "WHERE ppm.IDPOOLMENU = " + (poolId).ToString() + " ORDER BY ppm.IDPIATTO ";
                                GenericOLEQuery oleQryPlates = new GenericOLEQuery(_deviceHaObj, platesSql);
                                try
                                {
                                    oleQryPlates.Open();
                                    while (!oleQryPlates.Eof())
                                    {
                                        Plate poolPlate = new Plate(
                                            0,
                                            0,
                                            oleQryPlates.GetFieldValue("CODICE", 0),
                                            oleQryPlates.GetFieldValue("CATEGORIA", 0),
                                            oleQryPlates.GetFieldValue("DESCRIZIONE", ""),
                                            oleQryPlates.GetFieldValue("DESCBREVE", ""),
                                            false,
                                            oleQryPlates.GetFieldValue("SEQDEF", 0),
                                            false,
                                            PlateMixMode.Unset,
                                            0,
                                            "",
                                            false, 0, 0);
                                        pm.Plates.Add(poolPlate);
                                        // CRC
                                        AppStatic.AppendCRCData(ref _currentCrcListsString,
                                            poolPlate.PlateId.ToString(),
                                            poolPlate.ShortDescription);

                                        // Each dish record is tagged with the dish itself, while
                                        // the selection rows above carry a
                                        // PlateMenuPoolSelectionItem naming the menu dish and
                                        // pool.
                                        Record r = new Record(GetRecordDefinition(AppDefinitions.RDF_POOLMENUPLATES));
                                        r.Cells[0].Value = StringManager.Instance.AddString(poolPlate.ShortDescription);
                                        StringManager.Instance.AddString(poolPlate.ShortDescription);
                                        r.Tag = poolPlate;
                                        poolRs.Add(r);
                                        oleQryPlates.Next();
                                    }
                                }
                                finally
                                {
                                    OLEUtils.FinalizeOLEObject(oleQryPlates);
                                }
                                oleQryPools.Next();
                            }
                        }
                    }
                    finally
                    {
                        OLEUtils.FinalizeOLEObject(oleQryPools);
                    }
                    oleQryPoolMenus.Next();
                }
            }
            finally
            {
                OLEUtils.FinalizeOLEObject(oleQryPoolMenus);
            }
        }

        /// <summary>
        /// Reads the category export file through the server as hex text and turns it into a list.
        /// It returns an empty list when the file text is null or blank, which makes
        /// LoadCategoriesAndPlates export every category, placed by its code.
        /// </summary>
        private GeriCategoryList GetConfiguredCategoryList()
        {
            GeriCategoryList categoryOrder = new GeriCategoryList();
            // Each non-blank line of the file is "code;position;flag". The category is exported
            // only when the flag is "1". A short or non-numeric line throws.
            string catOrderListString = _deviceHaObj.GetDBFileEx(AppDefinitions.EXPCATEGORIES_FILENAME).HexStringToString();
            if (catOrderListString != null && catOrderListString.Trim() != "")
            {
                // Only Environment.NewLine separates lines. On Windows that is CR LF, so a file
                // using bare LF stays a single line.
                catOrderListString = catOrderListString.Replace(Environment.NewLine, "~");
                string[] lines = catOrderListString.Split('~');
                int linesCount = lines.Count();
                for (int i = 0; i < linesCount; i++)
                {
                    if (lines[i].Trim() != "")
                    {
                        string[] fields = lines[i].Split(';');
                        string code = fields[0];
                        // Example: the line "12;3;1" gives code 12, position 3 and export true.
                        // The line "12;3;0" keeps category 12 out of the export.
                        categoryOrder.Add(new GeriCategoryData(
                            Convert.ToInt32(code),
                            0,
                            0,
                            "",
                            Convert.ToInt32(fields[1]),
                            fields[2] == "1")
                        );
                    }
                }
            }
            return categoryOrder;
        }

        /// <summary>
        /// Builds the category tree and its dishes. Categories come from CPIATTI, filtered and
        /// positioned by the export file and sorted by position. Subcategories from SUBCPIATTI are
        /// inserted after their parents. The result is then turned into one category record set,
        /// plus a dish set and a variation set per entry. Any failure is rethrown with only its
        /// message, which ends LoadData.
        /// </summary>
        private void LoadCategoriesAndPlates()
        {
            try
            {
                // Get Categories List from file
                GeriCategoryList configC = new GeriCategoryList();
                GeriCategoryList orderC = GetConfiguredCategoryList();
                GenericOLEQuery oleQryCategories = new GenericOLEQuery(_deviceHaObj,
                    "SELECT c.CODICE, c.CATEGORIA " +
                    "FROM CPIATTI c " +
                    "ORDER BY c.CODICE "
                );
                try
                {
                    oleQryCategories.Open();
                    // Only CODICE and CATEGORIA are read, so each top-level entry has MainCatCode
                    // and SubCatCode 0.
                    oleQryCategories.First();
                    while (!oleQryCategories.Eof())
                    {
                        int catCode = oleQryCategories.GetFieldValue("CODICE", 0);
                        GeriCategoryData filteredCategory = orderC.GetById(catCode);
                        // Categories absent from the file are exported by default. Listed ones are
                        // exported only when their flag is set.
                        if (filteredCategory == null || filteredCategory.Export)
                        {
                            string catDescription = oleQryCategories.GetFieldValue("CATEGORIA", "");
                            int orderPosition = 0;
                            // A category missing from the configuration file is placed by its own
                            // code, so new categories still get a stable position.
                            if (filteredCategory == null) { orderPosition = catCode; } else { orderPosition = filteredCategory.Position; }    // New category case
                            configC.Add(new GeriCategoryData(catCode, 0, 0, catDescription, orderPosition, true));
                        }
                        oleQryCategories.Next();
                    }
                }
                finally
                {
                    OLEUtils.FinalizeOLEObject(oleQryCategories);
                }

                // Order category list
                configC.Sort(delegate(GeriCategoryData e1, GeriCategoryData e2)
                {
                    return e1.Position.CompareTo(e2.Position);
                });

                // Reached when CPIATTI is empty or every category is switched off in the file.
                if (configC.Count() == 0)
                {
                    throw new Exception("Nessuna categoria impostata.");
                }

                // Move Sub Categories into list
                GeriCategoryList subCategories = new GeriCategoryList();
                // Subcategories are read only for categories that survived the filter, so those of
                // a hidden category are never shown.
                for (int i = 0; i < configC.Count(); i++)
                {
                    GenericOLEQuery oleQrySubCat = new GenericOLEQuery(_deviceHaObj,
                        "SELECT sc.ID, sc.DESCRIZIONE, sc.CODCPIATTI, sc.IDSUBCPIATTI " +
                        "FROM SUBCPIATTI sc " +
                        "WHERE sc.CODCPIATTI = " + (configC[i].Code).ToString() + " " +
                        "ORDER BY sc.IDSUBCPIATTI, sc.DESCRIZIONE "
                    );
                    try
                    {
                        oleQrySubCat.Open();
                        oleQrySubCat.First();
                        while (!oleQrySubCat.Eof())
                        {
                            // For a subcategory, Code holds its own ID, MainCatCode the parent
                            // category and SubCatCode IDSUBCPIATTI. It takes the parent's position
                            // and is always exported.
                            subCategories.Add(new GeriCategoryData(
                                oleQrySubCat.GetFieldValue("ID", 0),
                                oleQrySubCat.GetFieldValue("CODCPIATTI", 0),
                                oleQrySubCat.GetFieldValue("IDSUBCPIATTI", 0),
                                oleQrySubCat.GetFieldValue("DESCRIZIONE", ""),
                                configC[i].Position,
                                true)
                            );
                            oleQrySubCat.Next();
                        }
                    }
                    finally
                    {
                        OLEUtils.FinalizeOLEObject(oleQrySubCat);
                    }
                }
                // Walk the subcategories backwards and insert each one right after its parent
                // category. Later siblings are then pushed down, so the query order survives.
                // Example: parent at index 2 with subs A then B; B goes to index 3, then A goes to
                // index 3, giving A, B.
                for (int i = subCategories.Count() - 1; i >= 0; i--)
                {
                    int subCatTopIndex = -1;
                    for (int n = 0; n < configC.Count(); n++)
                    {
                        if (configC[n].Code == subCategories[i].MainCatCode)
                        {
                            subCatTopIndex = n;
                            break;
                        }
                    }
                    if (subCatTopIndex < -1) subCatTopIndex = configC.Count() - 1;
                    int subCatInsertOn = subCatTopIndex + 1;
                    configC.Insert(subCatInsertOn, subCategories[i]);
                }

                // Ordered category list
                int nodeId = 0;
                int currCatListId = 0;

                // The top-level category list is record set 0.
                RecordSet rs = AddRecordSet(AppDefinitions.RDF_PLATES, String.Format(AppDefinitions.RDF_PLATES_PREFIX, currCatListId.ToString()));
                for (int i = 0; i < configC.Count(); i++)
                {
                    // nodeId is shared by categories and dishes and is pre-incremented, so ids
                    // start at 1 and never repeat within a load.
                    Category cat = new Category(++nodeId, currCatListId, configC[i].Code, configC[i].Description);
                    _categories.Add(cat);
                    // CRC
                    AppStatic.AppendCRCData(ref _currentCrcListsString, cat.CategoryId.ToString(), cat.Description);

                    Record r = new Record(GetRecordDefinition(AppDefinitions.RDF_PLATES));
                    r.Cells[0].Value = AppStatic.GetImage(_device, AppImages.Category);
                    r.TemplateName = AppDefinitions.TPL_CATEGORY;
                    string catDescr = cat.Description;
                    if (configC[i].SubCatCode > 0)
                    {
                        // A non-zero SubCatCode gets the deeper marker. Any other row with a
                        // parent category gets the single-level marker.
                        catDescr = "  └ " + catDescr;
                    }
                    else if (configC[i].MainCatCode > 0)
                    {
                        catDescr = "└ " + catDescr;
                    }
                    r.Cells[1].Value = StringManager.Instance.AddString(catDescr);
                    r.Tag = cat;
                    rs.Add(r);

                    // Both calls advance the shared counter. Example: category node 1 with three
                    // dishes and two variations gives dishes 2 to 4 and variations 5 and 6, so the
                    // next category gets node 7.
                    LoadCategoryPlates(cat.NodeId, configC[i].Code, configC[i].MainCatCode, configC[i].SubCatCode, ref nodeId);
                    LoadCategoryVariations(cat.NodeId, configC[i].Code, configC[i].MainCatCode, configC[i].SubCatCode, ref nodeId);
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Errore durante il caricamento dei piatti (" + ex.Message + ")");
            }
        }

        /// <summary>
        /// Adds the orderable dishes of one category or subcategory to a new set named after the
        /// category node. Each dish is numbered from the shared counter and recorded in
        /// _platesCatNodes. Errors are rethrown with the identifying values and the counter as it
        /// stood at the failure.
        /// </summary>
        private void LoadCategoryPlates(int catNodeId, int code, int mainCategoryCode, int subCategoryCode, ref int nodeId)
        {
            try
            {
                string catCodeSQL = "";
                string subCatCodeSQL = "";
                // For a subcategory, code is the subcategory id and the dish must also belong to
                // the parent category.
                if (mainCategoryCode > 0)
                {
                    catCodeSQL = "AND p.CATEGORIA = " + mainCategoryCode.ToString() + " ";
                    subCatCodeSQL = "AND p.SUBCATEGORIA = " + code.ToString() + " ";
                }
                else
                {
                    catCodeSQL = "AND p.CATEGORIA = " + code.ToString() + " ";
                    subCatCodeSQL = "AND p.SUBCATEGORIA IS NULL ";
                }

                // nodeId here still equals the category's node id, so each category's dishes
                // record set is named after that node.
                RecordSet rs = AddRecordSet(AppDefinitions.RDF_PLATES, String.Format(AppDefinitions.RDF_PLATES_PREFIX, nodeId.ToString()));

                // Only non-obsolete dishes with ESCDAPULS not 'S' are listed, and variations are
                // left out. They are sorted by upper-cased short description, then by upper-cased
                // full description.
                string sql =
                    "SELECT " +
                    "  p.CODICE, p.DESCRIZIONE, p.DESCBREVE, p.DESCVG, p.DESC_ESTESA, p.VARIAZIONE, " +
                    "  c.SEQDEF, p.MENU, p.MODPIATTIMIX, p.NUMPIATTIMIX, p.UNMIS, p.CHIEDIPREZZO, " +
                    "  p.CATEGORIA, p.GIACENZASTANDARD, p.GIACENZAATTUALE, p.ESCDAPULS " +
                    "FROM PIATTI p " +
                    "LEFT JOIN CPIATTI c ON c.CODICE = p.CATEGORIA " +
                    "WHERE p.OBSOLETO <> 'S' AND p.ESCDAPULS <> 'S' AND p.VARIAZIONE <> 'S' " + catCodeSQL + subCatCodeSQL +
                    "ORDER BY UPPER(p.DESCBREVE), UPPER(p.DESCRIZIONE) ";
                GenericOLEQuery oleQry = new GenericOLEQuery(_deviceHaObj, sql);
                try
                {
                    oleQry.Open();
                    oleQry.First();

                    while (!oleQry.Eof())
                    {
                        // Pre-increment, so the first dish gets the number after the category's
                        // node.
                        Plate plate = new Plate(
                            ++nodeId,
                            catNodeId,
                            oleQry.GetFieldValue("CODICE", 0),
                            oleQry.GetFieldValue("CATEGORIA", 0),
                            oleQry.GetFieldValue("DESCRIZIONE", ""),
                            oleQry.GetFieldValue("DESCBREVE", ""),
                            oleQry.GetFieldValue("VARIAZIONE", "") == "S",
                            oleQry.GetFieldValue("SEQDEF", 0),
                            oleQry.GetFieldValue("MENU", "") == "S",
                            (PlateMixMode)oleQry.GetFieldValue("MODPIATTIMIX", 0),
                            oleQry.GetFieldValue("NUMPIATTIMIX", 0),
                            oleQry.GetFieldValue("UNMIS", ""),
                            oleQry.GetFieldValue("CHIEDIPREZZO", "") == "S",
                            oleQry.GetFieldValue("GIACENZASTANDARD", 0),
                            oleQry.GetFieldValue("GIACENZAATTUALE", 0));

                        // Add throws if a dish id appears in two categories. GetCatNodeId and
                        // LoadFavourites read this map, so categories must load before favourites.
                        _platesCatNodes.Add(plate.PlateId, catNodeId);
                        // The four descriptions are joined for the CRC text, so editing any of
                        // them changes the checksum.
                        string platesConcatenatedDesc = oleQry.GetFieldValue("DESCRIZIONE", "") + oleQry.GetFieldValue("DESCBREVE", "") + oleQry.GetFieldValue("DESCVG", "") + oleQry.GetFieldValue("DESC_ESTESA", "");
                        // CRC
                        AppStatic.AppendCRCData(ref _currentCrcListsString, plate.PlateId.ToString(), plate.IsVariation.ToString(), platesConcatenatedDesc);
                        Record r = new Record(GetRecordDefinition(AppDefinitions.RDF_PLATES));
                        if (plate.IsVariation)
                        {
                            r.Cells[0].Value = AppStatic.GetImage(_device, AppImages.Variation);
                            r.TemplateName = AppDefinitions.TPL_DEFAULT_12PTYELLOW;
                        }
                        else
                        {
                            r.Cells[0].Value = AppStatic.GetImage(_device, AppImages.Plate);
                            r.TemplateName = AppDefinitions.TPL_DEFAULT;
                        }
                        // Cell 1 holds the value returned by AddString for the short description.
                        r.Cells[1].Value = StringManager.Instance.AddString(plate.ShortDescription);
                        StringManager.Instance.AddString(plate.ShortDescription);
                        r.Tag = plate;
                        rs.Add(r);
                        oleQry.Next();
                    }
                }
                finally
                {
                    OLEUtils.FinalizeOLEObject(oleQry);
                }
            }
            catch (Exception ex)
            {
                throw new Exception(String.Format("Cat.Node Id:{0}, Code:{1}, Main Cat.Id:{2}, Sub.Cat.Id:{3}, Node Id:{4}, Message:{5}",
                    catNodeId,
                    code,
                    mainCategoryCode,
                    subCategoryCode,
                    nodeId,
                    ex.Message));
            }
        }

        /// <summary>
        /// Adds the variations of one category or subcategory to a set named after the category
        /// node. Each variation is tagged with a ready-made order rather than a Plate. These
        /// variations are not added to _platesCatNodes, and errors are not caught here.
        /// </summary>
        private void LoadCategoryVariations(int catNodeId, int code, int mainCategoryCode, int subCategoryCode, ref int nodeId)
        {
            string catCodeSQL = "";
            string subCatCodeSQL = "";
            if (mainCategoryCode > 0)
            {
                // A subcategory also shows the parent category's variations that have no
                // subcategory.
                catCodeSQL = "AND ((p.CATEGORIA = " + mainCategoryCode.ToString() + " AND p.SUBCATEGORIA IS NULL) OR (p.CATEGORIA = " + mainCategoryCode.ToString() + " AND p.SUBCATEGORIA = " + code.ToString() + "))";
                subCatCodeSQL = "";
            }
            else
            {
                catCodeSQL = "AND p.CATEGORIA = " + code.ToString() + " ";
                subCatCodeSQL = "AND p.SUBCATEGORIA IS NULL ";
            }

            RecordSet rs = AddRecordSet(AppDefinitions.RDF_VARIATIONS, String.Format(AppDefinitions.RDF_VARIATIONS_PREFIX, catNodeId.ToString()));

            string sql =
                "SELECT " +
                "  p.CODICE, p.DESCRIZIONE, p.DESCBREVE, p.DESCVG, p.DESC_ESTESA, p.VARIAZIONE, " +
                "  c.SEQDEF, p.MENU, p.MODPIATTIMIX, p.NUMPIATTIMIX, p.UNMIS, p.CHIEDIPREZZO, " +
                "  p.CATEGORIA, p.GIACENZASTANDARD, p.GIACENZAATTUALE, p.ESCDAPULS " +
                "FROM PIATTI p " +
                "LEFT JOIN CPIATTI c ON c.CODICE = p.CATEGORIA " +
                "WHERE p.OBSOLETO <> 'S' AND p.VARIAZIONE = 'S' AND p.ESCDAPULS <> 'S' " + catCodeSQL + subCatCodeSQL +
                "ORDER BY UPPER(p.DESCBREVE), UPPER(p.DESCRIZIONE) ";
            GenericOLEQuery oleQry = new GenericOLEQuery(_deviceHaObj, sql);
            try
            {
                oleQry.Open();
                oleQry.First();

                while (!oleQry.Eof())
                {
                    // Variations also take numbers from the shared counter, so they push back the
                    // node ids of later categories.
                    Plate plate = new Plate(
                        ++nodeId,
                        catNodeId,
                        oleQry.GetFieldValue("CODICE", 0),
                        oleQry.GetFieldValue("CATEGORIA", 0),
                        oleQry.GetFieldValue("DESCRIZIONE", ""),
                        oleQry.GetFieldValue("DESCBREVE", ""),
                        oleQry.GetFieldValue("VARIAZIONE", "") == "S",
                        oleQry.GetFieldValue("SEQDEF", 0),
                        oleQry.GetFieldValue("MENU", "") == "S",
                        (PlateMixMode)oleQry.GetFieldValue("MODPIATTIMIX", 0),
                        oleQry.GetFieldValue("NUMPIATTIMIX", 0),
                        oleQry.GetFieldValue("UNMIS", ""),
                        oleQry.GetFieldValue("CHIEDIPREZZO", "") == "S",
                        oleQry.GetFieldValue("GIACENZASTANDARD", 0),
                        oleQry.GetFieldValue("GIACENZAATTUALE", 0));
                    string platesConcatenatedDesc = oleQry.GetFieldValue("DESCRIZIONE", "") + oleQry.GetFieldValue("DESCBREVE", "") + oleQry.GetFieldValue("DESCVG", "") + oleQry.GetFieldValue("DESC_ESTESA", "");
                    // CRC
                    AppStatic.AppendCRCData(ref _currentCrcListsString, plate.PlateId.ToString(), plate.IsVariation.ToString(), platesConcatenatedDesc);
                    Record r = new Record(GetRecordDefinition(AppDefinitions.RDF_VARIATIONS));
                    r.TemplateName = AppDefinitions.TPL_DEFAULT;
                    // Cell 0 gets an empty string instead of an image.
                    r.Cells[0].Value = "";
                    r.Cells[1].Value = StringManager.Instance.AddString(plate.ShortDescription);
                    // A variation is tagged with a ready-made "+" order of quantity 1, no database
                    // line (-1) and the default price.
                    Order varOrder = new Order(plate, plate.ShortDescription, 1, "+", -1, 0, 0, 0, "", 0, 0, AppDefinitions.DEF_PRICE, "", false);
                    r.Tag = varOrder;
                    rs.Add(r);
                    oleQry.Next();
                }
            }
            finally
            {
                OLEUtils.FinalizeOLEObject(oleQry);
            }
        }
        
        /// <summary>
        /// Builds the favourites list from OMANSOL_MENU in SEQUENZA then CODICE order. Each entry
        /// gets its dish, its icon id and its button rectangle. This runs after the category
        /// loaders so that each dish can find its category node. Any failure is rethrown with only
        /// its message.
        /// </summary>
        private void LoadFavourites()
        {
            try
            {
                _favouritesList = new FavouritesList();
                GenericOLEQuery oleQry = new GenericOLEQuery(_deviceHaObj,
                    "SELECT " +
                    "  om.ID_PIATTO, om.BTN_LEFT, om.BTN_TOP, om.BTN_WIDTH, om.BTN_HEIGHT, p.DESCRIZIONE, " +
                    "  om.ID_ICONA, p.DESCBREVE, p.VARIAZIONE, c.SEQDEF, p.UNMIS, oi.FILE_PATH, p.CHIEDIPREZZO, " +
                    "  p.CATEGORIA, p.GIACENZASTANDARD, p.GIACENZAATTUALE, p.MENU, p.MODPIATTIMIX, p.NUMPIATTIMIX " +
                    "FROM OMANSOL_MENU om " +
                    "LEFT JOIN OMANSOL_IMG oi ON oi.RES_ID = om.ID_ICONA " +
                    "LEFT JOIN PIATTI p ON p.CODICE = om.ID_PIATTO " +
                    "LEFT JOIN CPIATTI c ON c.CODICE = p.CATEGORIA " +
                    "ORDER BY om.SEQUENZA, om.CODICE "
                );
                try
                {
                    oleQry.Open();
                    oleQry.First();

                    while (!oleQry.Eof())
                    {
                        int plateId = oleQry.GetFieldValue("ID_PIATTO", 0);
                        // A favourite whose dish is in no loaded category gets node 0.
                        int plateNodeId = 0;
                        if (_platesCatNodes.ContainsKey(plateId)) { plateNodeId = _platesCatNodes[plateId]; }
                        // Unlike category dishes, a favourite's first argument is 0. Only the
                        // category node comes from the map.
                        Plate plate = new Plate(
                            0,
                            plateNodeId,
                            plateId,
                            oleQry.GetFieldValue("CATEGORIA", 0),
                            oleQry.GetFieldValue("DESCRIZIONE", ""),
                            oleQry.GetFieldValue("DESCBREVE", ""),
                            oleQry.GetFieldValue("VARIAZIONE", "") == "S",
                            oleQry.GetFieldValue("SEQDEF", 0),
                            oleQry.GetFieldValue("MENU", "") == "S",
                            (PlateMixMode)oleQry.GetFieldValue("MODPIATTIMIX", 0),
                            oleQry.GetFieldValue("NUMPIATTIMIX", 0),
                            oleQry.GetFieldValue("UNMIS", ""),
                            oleQry.GetFieldValue("CHIEDIPREZZO", "") == "S",
                            oleQry.GetFieldValue("GIACENZASTANDARD", 0),
                            oleQry.GetFieldValue("GIACENZAATTUALE", 0));
                        // CRC
                        AppStatic.AppendCRCData(ref _currentCrcListsString,
                            plate.PlateId.ToString(),
                            plate.IsVariation.ToString(), plate.ShortDescription);
                        // The rectangle uses BTN_LEFT, BTN_TOP, BTN_WIDTH and BTN_HEIGHT as
                        // stored, with 0 for any missing value.
                        Rectangle r = new Rectangle(
                            oleQry.GetFieldValue("BTN_LEFT", 0),
                            oleQry.GetFieldValue("BTN_TOP", 0),
                            oleQry.GetFieldValue("BTN_WIDTH", 0),
                            oleQry.GetFieldValue("BTN_HEIGHT", 0));
                        int imgId;
                        try
                        {
                            // A failed icon read means no icon (0).
                            imgId = oleQry.GetFieldValue("ID_ICONA", 0);
                        }
                        catch
                        {
                            imgId = 0;
                        }
                        // The favourite is tagged only through FavouritesList. No record set is
                        // built here.
                        Favourite fav = new Favourite(plate, imgId, r);
                        _favouritesList.Add(fav);
                        oleQry.Next();
                    }
                }
                finally
                {
                    OLEUtils.FinalizeOLEObject(oleQry);
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Errore durante il caricamento dei preferiti (" + ex.Message + ")");
            }
        }

        /// <summary>
        /// Builds the price lists: entry 0 followed by DESCLISTPIATTI rows in code order. Errors
        /// are only logged, so the list keeps whatever was added before the failure, at least entry
        /// 0.
        /// </summary>
        private void LoadPriceLists()
        {
            _priceLists = new PriceLists();
            // Entry 0 "Auto" is always first. The record set is built only when there are at least
            // two real lists (Count > 2).
            _priceLists.Add(new PriceList(0, "Auto"));
            try
            {
                GenericOLEQuery oleQry = new GenericOLEQuery(_deviceHaObj,
                    "SELECT dl.CODICE, dl.DESCRIZIONE FROM DESCLISTPIATTI dl ORDER BY dl.CODICE "
                );
                try
                {
                    oleQry.Open();
                    // An empty table skips the loop and leaves only entry 0, so no record set is
                    // built.
                    if (oleQry.RecordCount() > 0)
                    {
                        oleQry.First();
                        while (!oleQry.Eof())
                        {
                            int currId = oleQry.GetFieldValue("CODICE", 0);
                            string description = oleQry.GetFieldValue("DESCRIZIONE", "");
                            PriceList pl = new PriceList(currId, description);
                            _priceLists.Add(pl);
                            // CRC
                            AppStatic.AppendCRCData(ref _currentCrcListsString,
                                pl.Id.ToString(),
                                pl.Description);
                            oleQry.Next();
                        }
                    }
                }
                finally
                {
                    OLEUtils.FinalizeOLEObject(oleQry);
                }
                // Example: one DESCLISTPIATTI row gives Count 2 and no set; two rows give Count 3
                // and a set of three records including "Auto".
                if (_priceLists.Count > 2)
                {
                    RecordSet rsPriceList = AddRecordSet(AppDefinitions.RDF_GENERIC, AppDefinitions.RDF_PRICE_LIST);
                    foreach (PriceList pl in _priceLists)
                    {
                        Record rr = new Record(rsPriceList.Definition);
                        rr.Cells[0].Value = pl.Description;
                        rr.Tag = pl;
                        rsPriceList.Add(rr);
                    }
                }
            }
            catch (Exception ex)
            {
                AppStatic.LogManager.Add(ex.Message);
            }
        }

        /// <summary>
        /// Builds the zone list from the server map object. With zones off or at most one zone, it
        /// holds a single zone 1. Otherwise it holds one MapZone per server zone. Errors are
        /// logged, not thrown, which can leave the list empty.
        /// </summary>
        private void LoadMapZones()
        {
            _mapZones = new MapZoneList();
            try
            {
                MapObj mapObj = _deviceHaObj.GetMapObject();
                List<MapZoneObj> zoneObjs = mapObj.GetMapZoneList();
                try
                {
                    // With zones off, or with at most one map zone, there is a single zone with id
                    // 1. This matches LoadTables, which assigns zone 1 when zones are off.
                    if (!_useMapZones || zoneObjs.Count <= 1)
                    {
                        _mapZones.Add(new MapZone(1, "Piano principale"));
                        // The finally below still releases the zone objects and the map object on
                        // this early return.
                        return;
                    }

                    foreach (MapZoneObj zoneObj in zoneObjs)
                    {
                        // With zones on, table zone ids come from the map string in LoadTables.
                        // They only match these zones if the server uses the same ids in both
                        // places.
                        MapZone mz = new MapZone(zoneObj.GetId(), zoneObj.GetDescription());
                        _mapZones.Add(mz);
                    }
                    // The zone record set is built only with more than two zones.
                    if (_mapZones.Count > 2)
                    {
                        RecordSet rsMapZones = AddRecordSet(AppDefinitions.RDF_GENERIC, AppDefinitions.RDF_ZONES);
                        foreach (MapZone mz in _mapZones)
                        {
                            // CRC
                            AppStatic.AppendCRCData(ref _currentCrcListsString, mz.Description);

                            Record rr = new Record(rsMapZones.Definition);
                            rr.Cells[0].Value = mz.Description;
                            rr.Tag = mz;
                            rsMapZones.Add(rr);
                        }
                    }
                }
                finally
                {
                    // Every zone object, then the map object, is released whether the loop
                    // finished or threw.
                    if (zoneObjs != null)
                    {
                        for (int i = 0; i < zoneObjs.Count; i++)
                        {
                            OLEUtils.FinalizeOLEObject(zoneObjs[i]);
                        }
                    }
                    if (mapObj != null) OLEUtils.FinalizeOLEObject(mapObj);
                }
            }
            catch (Exception ex)
            {
                AppStatic.LogManager.Add(ex.Message);
            }
        }

        #region "OmanSol table and orders operations"

        /// <summary>
        /// Prices a menu whose mix mode is set, by its mode. FixedPrice uses the menu dish's own
        /// list price. HigherPrice uses the highest unit price among the linked courses.
        /// Proportional sums each course price times its quantity. GetOrderPrice calls this for a
        /// menu dish, and any error is logged and gives 0.
        /// </summary>
        public decimal GetPlateMixOrderPrice(Order order, PriceList currentPriceList)
        {
            try
            {
                decimal result = 0m;
                Order subOrder = null;
                switch (order.Plate.PlateMixMode)
                {
                    case PlateMixMode.FixedPrice:
                        // Calcola il prezzo del menù
                        //   Price(1) = Offerta(1) + Variazioni(1) + Sovrapprezzi(1) + (Portata(2) * NumeroComponenti(1))
                        subOrder = AppStatic.CloneOrder(order);
                        // Clearing the mix mode on the clone makes GetOrderPrice read the menu
                        // dish's own list price, instead of coming back here.
                        subOrder.Plate.PlateMixComps = 0;
                        subOrder.Plate.PlateMixMode = PlateMixMode.Unset;
                        // No owner is passed, so a percentage price never applies to the menu line
                        // itself.
                        result = this.GetOrderPrice(subOrder, currentPriceList, null);
                        break;
                    case PlateMixMode.HigherPrice:
                        // Calcola il prezzo menù
                        //   Price(n) = Prezzo_Portata_Max(n)
                        for (int i = 0; i < order.LinkedOrders.Count; i++)
                        {
                            subOrder = AppStatic.CloneOrder(order.LinkedOrders[i]);
                            // The clone's IdMainPMix must be zero, or GetOrderPrice would return
                            // zero for the course.
                            subOrder.IdMainPMix = 0;    // Clear stop, per chiamata ricorsiva
                            // Example: courses at 8.00 and 5.00 give 8.00. Quantities play no part
                            // in this mode.
                            result = Math.Max(result, this.GetOrderPrice(subOrder, currentPriceList, null));
                        }
                        break;
                    case PlateMixMode.Proportional:
                        // Calcola il prezzo del menù
                        //   Price(n) = Somma((Prezzo_Portata(n) * Quantità(n)))
                        for (int i = 0; i < order.LinkedOrders.Count; i++)
                        {
                            subOrder = AppStatic.CloneOrder(order.LinkedOrders[i]);
                            subOrder.IdMainPMix = 0;    // Clear stop, per chiamata ricorsiva
                            // Example: courses at 8.00 x 2 and 5.00 x 1 give 21.00.
                            decimal subOrderPrice = this.GetOrderPrice(subOrder, currentPriceList, null) * Convert.ToDecimal(subOrder.Amount);
                            result = result + subOrderPrice;
                        }
                        break;
                    // An unset or unknown mix mode prices the menu at zero.
                    default: result = 0; break;
                }
                return result;
            }
            catch (Exception ex)
            {
                AppStatic.LogManager.Add("GetPlateMixOrderPrice() error [OrderId: {0}, Message: {1}]", order.IdMovTav, ex.Message);
                return decimal.Zero;
            }
        }

        /// <summary>
        /// Picks one price source, in this order: an explicit price on the order. Then 0 for menu
        /// repetitions, pool lines and mix courses. Then the stored MOVTAV price for a line already
        /// on the table. Then the mix menu price for a menu dish. Finally the list price for the
        /// dish, possibly as a percentage of the owner. Errors are logged and give 0.
        /// </summary>
        public decimal GetOrderPrice(Order order, PriceList currentPriceList, Order orderOwner)
        {
            try
            {
                decimal currPrice = decimal.Zero;
                // An explicit price on the order always wins over any database lookup.
                if(order.Price != AppDefinitions.DEF_PRICE)
                {
                    currPrice = order.Price;
                }
                else
                {
                    // Menu repetitions and pool sub-lines are priced as part of their menu, so
                    // each counts as zero here.
                    if (order.IdMovMenu > 0 ||  //Ricorrenze di Menu a Prezzo fisso
                        order.IdPoolMenu > 0)   //Sottocomande di Menu a Prezzo fisso
                    {
                        return decimal.Zero;
                    }
                    else if (order.IdMainPMix > 0)    //Portate di Menu a Prezzo Proporzionale, Maggiorato
                    {
                        return decimal.Zero;
                    }
                    else if (order.IdMovTav > 0)      //Piatto esistente
                    {
                        // An existing line keeps the price stored with it, whatever price list is
                        // now chosen.
                        GenericOLEQuery oleQryMovTav = new GenericOLEQuery(_deviceHaObj,
                            "SELECT mt.QUANT, mt.PREZZO FROM MOVTAV mt WHERE mt.ID = " + order.IdMovTav.ToString()
                        );
                        try
                        {
                            oleQryMovTav.Open();
                            // Only PREZZO is used. QUANT is selected but not read.
                            currPrice = oleQryMovTav.GetFieldValue("PREZZO", decimal.Zero);
                        }
                        finally
                        {
                            OLEUtils.FinalizeOLEObject(oleQryMovTav);
                        }
                    }
                    else if(order.Plate.PlateId > 0)
                    {
                        if (order.Plate.IsMainPlateMix())    //Ricorrenze di Portate a Prezzo Proporzionale, Maggiorato
                        {
                            currPrice = this.GetPlateMixOrderPrice(order, currentPriceList);
                        }
                        else
                        {
                            // Price list 0 is the "Auto" entry. For plain dishes it falls back to
                            // list 1.
                            int currPriceListId = currentPriceList.Id > 0 ? currentPriceList.Id : 1;
                            GenericOLEQuery oleQryPrice = new GenericOLEQuery(_deviceHaObj,
                               "SELECT " +
                               "lp.PREZZO, lp.PREZZOPERCENTUALE, p.USAPERCENTUALE " +
                               "FROM LISTINIPIATTI lp " +
                               "LEFT JOIN PIATTI p ON p.CODICE = lp.CODICEPIATTO " +
                               "WHERE lp.CODICEPIATTO = " + order.Plate.PlateId.ToString() + "AND lp.CODICELISTINO = " + currPriceListId.ToString()
                            );
                            try
                            {
                                oleQryPrice.Open();
                                currPrice = oleQryPrice.GetFieldValue("PREZZO", decimal.Zero);
                                // The percentage form applies only to a variation that is given an
                                // owner and whose dish has USAPERCENTUALE 'S'. Otherwise the plain
                                // list price stays.
                                if (order.Plate.IsVariation && orderOwner != null && oleQryPrice.GetFieldValue("USAPERCENTUALE", "") == "S")
                                {
                                    // The owner is priced with no owner of its own, so this
                                    // recursion goes one level deep.
                                    decimal ownerOrderPrice = this.GetOrderPrice(orderOwner, currentPriceList, null);
                                    decimal ownerPercent = oleQryPrice.GetFieldValue("PREZZOPERCENTUALE", decimal.Zero);
                                    // A percentage variation is priced from its owner's price.
                                    // Example: owner 12.00 at 10 percent gives 1.20.
                                    currPrice = (ownerOrderPrice * ownerPercent) / 100;
                                }
                            }
                            finally
                            {
                                OLEUtils.FinalizeOLEObject(oleQryPrice);
                            }
                        }
                    }
                }
                return currPrice;
            }
            catch (Exception ex)
            {
                AppStatic.LogManager.Add("GetOrderPrice() error [OrderId: {0}, Message: {1}]", order.IdMovTav, ex.Message);
                return decimal.Zero;
            }
        }

        /// <summary>
        /// True when LOCKEDBY is not empty for the table. A table code with no row depends on the
        /// default passed to GetFieldValue.
        /// </summary>
        internal bool IsTableLocked(int tableId)
        {
            string sql = String.Format(
               "SELECT t.LOCKEDBY " +
               "FROM TAVOLI t " +
               "WHERE t.CODICE = {0}",
               tableId
            );
            GenericOLEQuery oleQry = new GenericOLEQuery(_deviceHaObj, sql);
            try
            {
                oleQry.Open();
                string res = oleQry.GetFieldValue("LOCKEDBY", string.Empty);
                // Names are cut to 12 characters on both sides so that the comparisons match.
                res = res.SetMaxLength(12, false);
                return (res != string.Empty);
            }
            finally
            {
                OLEUtils.FinalizeOLEObject(oleQry);
            }
        }

        /// <summary>
        /// Counts every MOVTAV row for the table, so it is true only when the table has no lines at
        /// all. It gives the opposite result of HasMovements.
        /// </summary>
        internal bool IsTableEmpty(int tableId)
        {
            string sql = String.Format(
                "SELECT COUNT(*) AS MOVCOUNT " +
                "FROM MOVTAV mt " +
                "WHERE mt.TAVOLO = {0}",
                tableId
            );
            GenericOLEQuery oleQry = new GenericOLEQuery(_deviceHaObj, sql);
            try
            {
                oleQry.Open();
                return (oleQry.GetFieldValue("MOVCOUNT", 0) == 0);
            }
            finally
            {
                OLEUtils.FinalizeOLEObject(oleQry);
            }
        }

        /// <summary>
        /// Ensures the table is not held by someone else before it is closed. The name compared is
        /// the NOMINATIVO of the table's CCORRENTE account, not the LOCKEDBY text, so a lock by the
        /// same waiter is released on the server and the call returns.
        /// </summary>
        internal void CheckTable(int tableId)
        {
            string sql = String.Format(
               "SELECT " +
               "  t.POSIZIONE, t.AVANZSEQ, t.PROGRSEQ, t.LOCKEDBY, t.CCORRENTE, a.NOMINATIVO " +
               "FROM TAVOLI t LEFT JOIN ANAGRAF a ON a.ID = t.CCORRENTE " +
               "WHERE t.CODICE = {0} "
               , tableId
            );
            GenericOLEQuery oleQry = new GenericOLEQuery(_deviceHaObj, sql);
            try
            {
                oleQry.Open();
                string lockedBy = oleQry.GetFieldValue("LOCKEDBY", string.Empty);
                lockedBy = lockedBy.SetMaxLength(12, false);
                if (lockedBy != "")
                {
                    string waiterName = oleQry.GetFieldValue("NOMINATIVO", string.Empty);
                    waiterName = waiterName.SetMaxLength(12, false);
                    // A lock held by the same waiter name is released and the call returns
                    // normally. A lock held by anyone else throws.
                    if (waiterName == _appCore.LoggedWaiter.Name)
                    {
                        _deviceHaObj.UnlockTable(tableId, false);
                    }
                    else
                    {
                        string tableDesc = oleQry.GetFieldValue("POSIZIONE", string.Empty);
                        throw new Exception(string.Format("Il tavolo {0}({1}) è aperto da {2}({3})", tableId, tableDesc, waiterName, lockedBy));
                    }
                }
            }
            finally
            {
                OLEUtils.FinalizeOLEObject(oleQry);
            }
        }

        /// <summary>
        /// True when the table has at least one MOVTAV row. OpenTable uses it to decide between
        /// resuming a session and starting a new one.
        /// </summary>
        internal bool HasMovements(int tableId)
        {
            string sql = String.Format(
                "SELECT COUNT(*) AS MOVTAVCOUNT FROM MOVTAV mt WHERE mt.TAVOLO = {0}",
                tableId
            );
            GenericOLEQuery oleQry = new GenericOLEQuery(_deviceHaObj, sql);
            try
            {
                oleQry.Open();
                return oleQry.GetFieldValue("MOVTAVCOUNT", 0) > 0;
            }
            finally
            {
                OLEUtils.FinalizeOLEObject(oleQry);
            }
        }

        /// <summary>
        /// Locks the table for the logged waiter. If the table already has lines, only LOCKEDBY and
        /// CCORRENTE are updated. Otherwise a new session is started with occupancy time, price
        /// list, counters and a session id. Both paths then read the sequence values into
        /// CurrentHATableInfo. Any failure is logged and returns false.
        /// </summary>
        internal bool OpenTable(int tableId)
        {
            try
            {
                string waiterName = _appCore.LoggedWaiter.Name.SetMaxLength(12, false);
                // Price list 0 means "Auto" and falls back to the server's default list for this
                // table.
                int currPriceListId = _appCore.PriceList.Id > 0 ? _appCore.PriceList.Id : _deviceHaObj.GetDefaultPriceList(tableId);
                string opMessage;

                // Aggiorna il conto attivo solo se il tavolo conteneva già qualche riga
                if (this.HasMovements(tableId))
                {
                    // IMPORTANTE: AvanzSeq ed in generale l'accesso al conto non viene effettuato
                    string sql = String.Format(
                        "UPDATE TAVOLI t " +
                        "   SET     t.LOCKEDBY = '{0}', " +
                        "    t.CCORRENTE = {1} " +
                        "WHERE t.CODICE = {2} "
                        , waiterName.Replace("'", "''"), _appCore.LoggedWaiter.Id, tableId
                    );
                    ExecuteOLEQuery oleQry = new ExecuteOLEQuery(_deviceHaObj, sql);
                    try
                    {
                        oleQry.Execute();
                    }
                    finally
                    {
                        OLEUtils.FinalizeOLEObject(oleQry);
                    }
                }
                else
                {
                    DateTime currDateTimeValue = DateTime.Now;
                    string timeSep = CultureInfo.CurrentCulture.DateTimeFormat.TimeSeparator;
                    // The occupancy time uses the current culture's time separator, as HH sep mm
                    // sep ss.
                    string currTimeFormatted = currDateTimeValue.ToString("HH") + timeSep + currDateTimeValue.ToString("mm") + timeSep + currDateTimeValue.ToString("ss");
                    // Only the first 35 characters of the 36-character GUID text are stored.
                    string sessionId = System.Guid.NewGuid().ToString();

                    string sql = String.Format(
                        "UPDATE TAVOLI t " +
                        "   SET     t.LOCKEDBY = '{0}', " +
                        "    t.ORAOCCUPAZ = '{1}', " +
                        "    t.CCORRENTE = {2}, " +
                        "    t.LCORRENTE = {3}, " +
                        "    t.PROGR = {4}, " +
                        "    t.AVANZSEQ = {5}, " +
                        "    t.PROGRSEQ = {6}, " +
                        "    t.STATO = {7}, " +
                        "    t.SESSIONUNIQUEID = '{8}' " +
                        "WHERE t.CODICE = {9} "
                        , waiterName.Replace("'", "''"), currTimeFormatted, _appCore.LoggedWaiter.Id, currPriceListId, 1, 0, 0, 0, sessionId.Substring(0, 35), tableId
                    );
                    ExecuteOLEQuery oleQry = new ExecuteOLEQuery(_deviceHaObj, sql);
                    try
                    {
                        oleQry.Execute();
                    }
                    finally
                    {
                        OLEUtils.FinalizeOLEObject(oleQry);
                    }
                }
                
                // Get HA Info
                GenericOLEQuery selectQry = new GenericOLEQuery(_deviceHaObj,
                    "SELECT t.AVANZSEQ, t.PROGRSEQ FROM TAVOLI t WHERE t.CODICE = " + tableId.ToString()
                );
                try
                {
                    selectQry.Open();
                    int tableCurrentStep = selectQry.GetFieldValue("AVANZSEQ", 0);
                    int tableGoalStep = selectQry.GetFieldValue("PROGRSEQ", 0);
                    _currentHATableInfo = new HaTableInfo(tableId, tableCurrentStep, tableGoalStep);
                }
                finally
                {
                    OLEUtils.FinalizeOLEObject(selectQry);
                }
                opMessage = String.Format(Garverio.LaserSol.Properties.ResourcesData.INFO_RESOURCESESSION_OPENED, tableId, _appCore.LoggedWaiter.Name, _device.SerialNumber);

                AppStatic.LogManager.Add(opMessage);
                return true;
            }
            catch (Exception ex)
            {
                string tableDesc = _appCore.GetTableById(tableId).Description;
                AppStatic.LogManager.Add(string.Format("Impossibile accedere al tavolo {0}({1}): {2}", tableId, tableDesc, ex.Message));
                return false;
            }
        }

        /// <summary>
        /// Rebuilds a table's orders from MOVTAV in SEQ then ID order. Top-level lines go into the
        /// list and the others are attached to their owner. Every order starts with the default
        /// price, so prices come later through LoadOrdersPrices or GetOrderPrice. Any failure is
        /// logged and returns null.
        /// </summary>
        internal OrdersList GetOrders(int tableId)
        {
            try
            {
                OrdersList orders = new OrdersList();
                string sql = String.Format(
                    "SELECT " +
                    "  mt.DESCRIZIONE, mt.QUANT, mt.IDMOVCOLLEG, mt.SEQ, mt.IDMOVMENU, " +
                    "  mt.ID, mt.UNMIS, mt.PIATTO, p.VARIAZIONE, c.SEQDEF, p.MENU, " +
                    "  mt.IDPOOLMENU, mt.IMGDATA, p.MODPIATTIMIX, p.NUMPIATTIMIX, " +
                    "  mt.IDPIATTOMIX, p.UNMIS, p.CHIEDIPREZZO, mt.IDCONTOSEP, p.CATEGORIA, " +
                    "  p.GIACENZASTANDARD, p.GIACENZAATTUALE " +
                    "FROM MOVTAV mt " +
                    "LEFT JOIN PIATTI p ON p.CODICE = mt.PIATTO " +
                    "LEFT JOIN CPIATTI c ON c.CODICE = p.CATEGORIA " +
                    "WHERE mt.TAVOLO = {0} ORDER BY mt.SEQ, mt.ID ", tableId
                );
                GenericOLEQuery oleQry = new GenericOLEQuery(_deviceHaObj, sql);

                try
                {
                    oleQry.Open();
                    oleQry.First();
                    while (!oleQry.Eof())
                    {
                        int orderId = oleQry.GetFieldValue("ID", 0);
                        int platePlateId = oleQry.GetFieldValue("PIATTO", 0);
                        int platecatId = oleQry.GetFieldValue("CATEGORIA", 0);
                        bool isMenu = oleQry.GetFieldValue("MENU", "") == "S";
                        int idMovMenu = oleQry.GetFieldValue("IDMOVMENU", 0);
                        int idPoolMenu = oleQry.GetFieldValue("IDPOOLMENU", 0);
                        bool isSubCourse = idMovMenu > 0;
                        bool isVariation = oleQry.GetFieldValue("VARIAZIONE", "") == "S";
                        PlateMixMode plateMixMode = (PlateMixMode)oleQry.GetFieldValue("MODPIATTIMIX", 0);
                        bool isMainPMCourse = plateMixMode != PlateMixMode.Unset;
                        int idPiattoMix = oleQry.GetFieldValue("IDPIATTOMIX", 0);
                        bool isPlateMixCourse = idPiattoMix > 0;

                        string plateDesc = oleQry.GetFieldValue("DESCRIZIONE", "");
                        // A blank description becomes a single space.
                        if (plateDesc.Trim() == "") plateDesc = " ";
                        string quantity = "";
                        // A missing QUANT counts as 1.
                        double mqty = oleQry.GetFieldValue("QUANT", 1d);
                        if (isVariation)
                        {
                            // A variation's quantity sign becomes its "+" or "-" modifier.
                            quantity = mqty >= 0 ? "+" : "-";
                        }
                        int seqDef = oleQry.GetFieldValue("SEQDEF", 0);
                        int partCount = oleQry.GetFieldValue("NUMPIATTIMIX", 0);
                        string umis = oleQry.GetFieldValue("UNMIS", "");
                        int seq = oleQry.GetFieldValue("SEQ", 0);
                        string imgData = oleQry.GetFieldValue("IMGDATA", "");
                        int idMovColleg = oleQry.GetFieldValue("IDMOVCOLLEG", 0);
                        bool askForPrice = oleQry.GetFieldValue("CHIEDIPREZZO", "") == "S";
                        string billRef = oleQry.GetFieldValue("IDCONTOSEP", "");
                        double avbStock = oleQry.GetFieldValue("GIACENZASTANDARD", 0);
                        double currStock = oleQry.GetFieldValue("GIACENZAATTUALE", 0);

                        // The node ids are -1, and the stored line description is used as both the
                        // full and the short text.
                        Plate plate = new Plate(
                            -1,
                            -1,
                            platePlateId,
                            platecatId,
                            plateDesc,
                            plateDesc,
                            isVariation,
                            seqDef,
                            isMenu,
                            plateMixMode,
                            partCount,
                            umis,
                            askForPrice,
                            avbStock, currStock);

                        Order order = CreateOrderFromDB(
                            orderId,
                            idMovMenu,
                            idPoolMenu,
                            idPiattoMix,
                            plateDesc,
                            quantity,
                            mqty,
                            seq,
                            imgData,
                            idMovColleg,
                            billRef,
                            plate);

                        // Primary orders and single Orders
                        if ((isMenu || isMainPMCourse || !isVariation) && !isSubCourse && !isPlateMixCourse)
                        {
                            orders.Add(order);
                        }
                        else
                        {
                            Order orderOwner = GetOrderOwner(order, orders);
                            if(orderOwner != null)
                            {
                                orderOwner.AddLinkedOrder(order);
                            }
                        }
                        oleQry.Next();
                    }
                }
                finally
                {
                    OLEUtils.FinalizeOLEObject(oleQry);
                }

                return orders;
            }
            catch (Exception ex)
            {
                string tableDesc = _appCore.GetTableById(tableId).Description;
                AppStatic.LogManager.Add("OrdersList GetOrders table {0}({1}): {2}", tableId.ToString(), tableDesc, ex.Message);
                // Any failure returns null, not an empty list.
                return null;
            }
        }

        /// <summary>
        /// Wraps one stored line as an Order with the default price. The *DB copies let later code
        /// compare what the waiter changed against what was read.
        /// </summary>
        private static Order CreateOrderFromDB(int idMovTav,
                                               int idMovMenu,
                                               int idPoolMenu,
                                               int idPiattoMix,
                                               string sDesc,
                                               string sModifier,
                                               double dAmount,
                                               int nSeq,
                                               string imgData,
                                               int idMovColleg,
                                               string sBillRef,
                                               Plate ordPlate)
        {
            Order order = new Order(ordPlate, sDesc, dAmount, sModifier, idMovTav, nSeq, idMovMenu, idPoolMenu, imgData, idPiattoMix, idMovColleg, AppDefinitions.DEF_PRICE, sBillRef, false);
            // Backup original data of the sended order
            order.AmountDB = order.Amount;
            order.DescriptionDB = order.Description;
            order.PriceDB = order.Price;
            order.SequenceDB = order.Sequence;
            return order;
        }

        /// <summary>
        /// Finds the order a linked line belongs to. Menu repetitions go to the menu line named by
        /// IdMovMenu; a variation inside a menu goes to one of that menu's courses. Mix courses go
        /// to the line named by IdMainPMix, and plain variations go to the line named by
        /// IdMainMovTav. Returns null when none matches.
        /// </summary>
        private Order GetOrderOwner(Order linkedOrder, OrdersList orders)
        {
            if (linkedOrder.IdMovMenu > 0)  // Ricorrenza
            {
                for (int i = 0; i < orders.Count; i++)
                {
                    if (linkedOrder.IdMovMenu == orders[i].IdMovTav)
                    {
                        // A variation inside a menu attaches to the menu course named by
                        // IdMainMovTav, not to the menu itself.
                        if (linkedOrder.Plate.IsVariation)
                        {
                            for (int j = 0; j < orders[i].LinkedOrders.Count; j++ )
                            {
                                if (linkedOrder.IdMainMovTav == orders[i].LinkedOrders[j].IdMovTav)
                                {
                                    return orders[i].LinkedOrders[j];
                                }
                            }
                        }
                        else
                        {
                            return orders[i];
                        }
                    }
                }
                return null;
            }
            else if (linkedOrder.IdMainPMix > 0)   // Portata
            {
                for (int i = 0; i < orders.Count; i++)
                {
                    if (linkedOrder.IdMainPMix == orders[i].IdMovTav)
                    {
                        return orders[i];
                    }
                }
                return null;
            }
            else if (linkedOrder.Plate.IsVariation)     // Variazione
            {
                for (int i = 0; i < orders.Count; i++)
                {
                    if (linkedOrder.IdMainMovTav == orders[i].IdMovTav)
                    {
                        return orders[i];
                    }
                }
                return null;
            }
            return null;
        }

        /// <summary>
        /// Closes the table with a sequence step and sends its lines, then reopens it only if the
        /// close worked. The result is false if either step fails.
        /// </summary>
        internal bool IncreaseSequenceOnTable(Table table, OrdersList orders)
        {
            bool ordersSended = false;
            // Closing, then reopening, leaves the table locked by this waiter.
            ordersSended = this.OLECloseTable(table, orders, true);
            if (ordersSended) ordersSended = OpenTable(table.Id);
            return ordersSended;
        }

        /// <summary>
        /// The same close and reopen as IncreaseSequenceOnTable, but without advancing the
        /// sequence.
        /// </summary>
        internal bool SendTableImmediately(Table table, OrdersList orders)
        {
            bool ordersSended = false;
            ordersSended = this.OLECloseTable(table, orders, false);
            if (ordersSended) ordersSended = OpenTable(table.Id);
            return ordersSended;
        }

        internal bool CancelTable(Table table)
        {
            // Cancelling is a close that sends no lines.
            return this.OLECloseTable(table, new OrdersList(), false);
        }

        /// <summary>
        /// Sums the lines from AppStatic.ExplodeOrders and then adds the table's SERVIZIO
        /// percentage. Each line is priced from an explicit price, else from the stored MOVTAV
        /// price, else from the chosen list, with list 0 falling back to the table default. Query
        /// errors are not caught here.
        /// </summary>
        internal decimal GetBillTotal(Table table, OrdersList orders, PriceList currentPriceList)
        {
            OrdersList exOrders = AppStatic.ExplodeOrders(orders);
            decimal totalPrice = 0m;
            for (int i = 0; i < exOrders.Count; i++)
            {
                decimal currTotal = 0m;
                // Menu repetitions and pool lines add nothing to the total on their own.
                if (exOrders[i].IdPoolMenu == 0 && exOrders[i].IdMovMenu == 0)
                {
                    if (exOrders[i].Price != AppDefinitions.DEF_PRICE)
                    {
                        // Explicit price times amount. Example: 2 at 3.50 gives 7.00.
                        currTotal = Convert.ToDecimal(exOrders[i].Amount) * exOrders[i].Price;
                    }
                    else if (exOrders[i].IdMovTav > 0)
                    {
                        GenericOLEQuery oleQryMovTav = new GenericOLEQuery(_deviceHaObj,
                            "SELECT mt.QUANT, mt.PREZZO FROM MOVTAV mt WHERE mt.ID = " + exOrders[i].IdMovTav.ToString()
                        );
                        try
                        {
                            oleQryMovTav.Open();
                            double oldExistingQuantity = oleQryMovTav.GetFieldValue("QUANT", 0d, 2);
                            decimal oldExistingFixPrice = oleQryMovTav.GetFieldValue("PREZZO", decimal.Zero);
                            // (amount - stored) + stored is just the current amount, priced at the
                            // stored line price. Example: amount 3, stored price 4.50, total
                            // 13.50.
                            currTotal = (Convert.ToDecimal(exOrders[i].Amount - oldExistingQuantity) + Convert.ToDecimal(oldExistingQuantity)) * oldExistingFixPrice;
                        }
                        finally
                        {
                            OLEUtils.FinalizeOLEObject(oleQryMovTav);
                        }
                    }
                    else if (exOrders[i].Plate.PlateId > 0)
                    {
                        // Price list 0 falls back to the table's default list.
                        PriceList pl = new PriceList(currentPriceList.Id > 0 ? currentPriceList.Id : _deviceHaObj.GetDefaultPriceList(table.Id)
                            , currentPriceList.Description);
                        // GetOrderPrice is called with no owner, so a percentage variation here
                        // gets its plain list price.
                        decimal plPrice = this.GetOrderPrice(exOrders[i], pl, null);
                        currTotal = Convert.ToDecimal(exOrders[i].Amount) * plPrice;
                    }
                }
                totalPrice += currTotal;
            }
            GenericOLEQuery oleQryBillTotal = new GenericOLEQuery(_deviceHaObj,
                "SELECT t.SERVIZIO FROM TAVOLI t WHERE t.CODICE = " + table.Id.ToString()
            );
            try
            {
                oleQryBillTotal.Open();
                // Read with the same three-argument GetFieldValue form used for QUANT above.
                double surchargePercent = oleQryBillTotal.GetFieldValue("SERVIZIO", 0d, 2);
                if (surchargePercent > 0)
                {
                    // The service charge is applied once, to the whole total. Example: 40.00 with
                    // SERVIZIO 10 gives 44.00.
                    totalPrice += totalPrice * Convert.ToDecimal(surchargePercent) / 100;
                }
                return totalPrice;
            }
            finally
            {
                OLEUtils.FinalizeOLEObject(oleQryBillTotal);
            }
        }

        /// <summary>
        /// Shows the bill total and, when cover charge dishes are on the bill, the total per cover.
        /// Cover dishes are found through AppCore's AppData CoverChargeList. Any error from
        /// GetBillTotal is shown as an error message instead of being thrown.
        /// </summary>
        internal void ShowBillTotal(Table table, OrdersList orders, PriceList currentPriceList)
        {
            try
            {
                decimal totalPrice = this.GetBillTotal(table, orders, currentPriceList);

                OrdersList exOrders = AppStatic.ExplodeOrders(orders);

                // Get cover charge people count
                double people = 0;
                for (int i = 0; i < exOrders.Count; i++)
                {
                    if (exOrders[i].Plate.PlateId > 0 && _appCore.AppData.CoverChargeList.GetPlateById(exOrders[i].Plate.PlateId) != null)
                    {
                        // Quantities are added, so two cover lines of 2 and 3 count as 5 covers.
                        people += exOrders[i].Amount;
                    }

                }


                string dialogueString = String.Format("Totale conto: {0:C}", totalPrice) + Environment.NewLine;
                // Cover-charge quantities are counted as people, so the per-head figure is total /
                // people. Example: 44.00 over 4 covers is 11.00.
                if (people > 0) dialogueString += String.Format("Totale per coperto ({0:G}): {1:C}", people, (totalPrice / Convert.ToDecimal(people)));
                _appCore.ShowMessageBox(dialogueString, CustomMessageBoxType.Info, CustomMessageBoxButtons.Ok);
            }
            catch (Exception ex)
            {
                _appCore.ShowMessageBox(ex.Message, CustomMessageBoxType.Error, CustomMessageBoxButtons.Ok);
            }
        }

        /// <summary>
        /// Pairs the stored MOVTAV values of one line with the order's current values, so
        /// OrderMovementInfo can tell what changed and by how much.
        /// </summary>
        private OrderMovementInfo LoadOrderMovementInfo(Order order)
        {
            GenericOLEQuery oleQry = new GenericOLEQuery(_deviceHaObj,
                "SELECT mt.PIATTO, mt.QUANT, mt.UNMIS, mt.SEQ, mt.DESCRIZIONE FROM MOVTAV mt WHERE mt.ID = " + order.IdMovTav.ToString()
            );
            try
            {
                oleQry.Open();
                OrderMovementInfo omi = new OrderMovementInfo(oleQry.GetFieldValue("PIATTO", 0),
                                                                oleQry.GetFieldValue("QUANT", 0d),
                                                                order.Amount,
                                                                oleQry.GetFieldValue("SEQ", 0),
                                                                order.Sequence,
                                                                oleQry.GetFieldValue("DESCRIZIONE", ""),
                                                                order.Description,
                                                                order.Price,
                                                                order.BillRef,
                                                                order.Plate.IsVariation);
                return omi;
            }
            finally
            {
                OLEUtils.FinalizeOLEObject(oleQry);
            }
        }

        /// <summary>
        /// Works in two stages. The first checks the lock, opens a TableObj with the logged waiter
        /// and price list, and confirms the lock is held. The second sends each exploded line and
        /// confirms with the sequence flag. The table object is released on every path, and
        /// failures are logged and return false.
        /// </summary>
        internal bool OLECloseTable(Table table, OrdersList orders, bool stepSequence)
        {
            TableObj tO = null;
            try
            {
                // Controlla la correttezza della sequenza
                CheckTable(table.Id);

                // Apre il tavolo e prepara i dati per la successiva chiusura
                tO = new TableObj(_deviceHaObj, table.Id);
                // The waiter and price list are set right after Open, before any line is added.
                tO.Open();
                tO.Cameriere = _appCore.LoggedWaiter.Id;
                tO.Listino = _appCore.PriceList.Id > 0 ? _appCore.PriceList.Id : _deviceHaObj.GetDefaultPriceList(table.Id);

                // Controlla la corretta apertura del tavolo
                if (IsTableLocked(table.Id) == false)
                {
                    throw new Exception(String.Format("Tavolo {0}({1}) non aperto correttamente", table.Id, table.Description));
                }
            }
            catch (Exception ex)
            {
                OLEUtils.DestroyTableOleObject(tO);
                AppStatic.LogManager.Add(string.Format("Impossibile aprire il tavolo {0}({1}): {2}", table.Id, table.Description, ex.Message));
                return false;
            }

            try
            {
                bool ordersAdded = false;

                try
                {
                    // Add lines
                    OrdersList exOrders = AppStatic.ExplodeOrders(orders);
                    for (int i = 0; i < exOrders.Count; i++)
                    {
                        // Lines already on the table are updated only when they changed, and new
                        // lines are always added.
                        if (exOrders[i].IdMovTav > 0)
                        {
                            Boolean orderAddedToReceipt = UpdateOrder(tO, table, exOrders[i]);
                            // ordersAdded stays true once any line has been sent.
                            if (!ordersAdded) ordersAdded = orderAddedToReceipt;
                        }
                        else
                        {
                            bool orderAddedToReceipt = AddNewOrder(tO, table, exOrders[i]);
                            if (!ordersAdded) ordersAdded = orderAddedToReceipt;
                        }
                    }

                    // Set just before Confirm, so the step is applied when the changes are
                    // committed.
                    tO.StepSeq = stepSequence;
                    tO.Confirm();

                    string opMessage = String.Format(Garverio.LaserSol.Properties.ResourcesData.INFO_RESOURCESESSION_CLOSED, tO.Codice, table.Description, _appCore.LoggedWaiter.Name, _device.SerialNumber);
                    // The suffix is added only when there were orders and at least one was
                    // actually sent.
                    if (((orders != null && orders.Count > 0) && ordersAdded)) opMessage += " e ricevute comande.";
                    AppStatic.LogManager.Add(opMessage);
                }
                catch (Exception ex)
                {
                    throw new Exception(String.Format("Chiusura tavolo {0}({1}), palmare {2}: {3}", table.Id, table.Description, _device.SerialNumber, ex.Message));
                }

                OLEUtils.DestroyTableOleObject(tO);
            }
            catch (Exception ex)
            {
                OLEUtils.DestroyTableOleObject(tO);
                AppStatic.LogManager.Add("Errore durante la chiusura del tavolo {0}({1}): {2}", table.Id, table.Description, ex.Message);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Sends a changed stored line to the TableObj with its own IdMovTav, using the quantity
        /// and sequence differences and the current price and bill reference from
        /// OrderMovementInfo. Returns false, and sends nothing, when nothing changed.
        /// </summary>
        private bool UpdateOrder(TableObj haTable, Table table, Order order)
        {
            bool result = false;
            OrderMovementInfo omi = LoadOrderMovementInfo(order);
            if (omi.IsComChanged())
            {
                haTable.AddPlate(order.IdMovTav,
                                omi.MovPlate,
                                omi.ComDesc,
                                omi.GetComQuantDelta(),
                                omi.GetComSeqDelta(),
                                omi.ComPrice,
                                order.NoPrint ? PrintLineType.tcNoStampa_Attesa : PrintLineType.tcNormale,
                                "0",
                                order.IdPoolMenu,
                                order.IdMainPMix > 0,
                                omi.ComBillRef,
                                order.ImgData);
                result = true;
            }
            return result;
        }

        /// <summary>
        /// Adds a line with id 0 as a new row and always returns true. Example: amount 2 with
        /// modifier "-" is sent as -2, while an amount that is already negative is left as it is.
        /// </summary>
        private bool AddNewOrder(TableObj haTable, Table table, Order order)
        {
            decimal kPrice = order.Price;
            string billRef = order.BillRef;
            double quant = order.Amount;
            // A "-" modifier makes a positive quantity negative.
            if (order.Modifier == "-" && quant > 0)
            {
                quant *= -1;
            }
            string description = order.Plate.Description;
            // The edited description is used only when the order has a database description and it
            // was changed.
            if (order.DescriptionDB != "" && order.DescriptionDB != order.Description)
            {
                description = order.Description;
            }

            // Aggiunge il piatto richiesto anche se non appare nella lista
            haTable.AddPlate(
                0,
                order.Plate.PlateId,
                description,
                quant,
                order.Sequence,
                kPrice,
                order.NoPrint ? PrintLineType.tcNoStampa_Attesa : PrintLineType.tcNormale,
                "0",
                order.IdPoolMenu,
                order.IdMainPMix > 0,
                billRef,
                order.ImgData);
            return true;
        }

        /// <summary>
        /// Sets STATO to 0 only when the table's current STATO equals status, so a table in any
        /// other state is left alone.
        /// </summary>
        private void SetTableStatus(Table table, int status)
        {
            string sql =
                "UPDATE TAVOLI t " +
                "SET t.STATO = 0 WHERE t.CODICE = " + table.Id.ToString() + " AND t.STATO = " + status.ToString() + " ";
            ExecuteOLEQuery oleQry = new ExecuteOLEQuery(_deviceHaObj, sql);
            try
            {
                oleQry.Execute();
            }
            finally
            {
                OLEUtils.FinalizeOLEObject(oleQry);
            }
        }

        /// <summary>
        /// Overwrites every order's price using AppCore's AppData and current price list, with no
        /// owner, so percentage variations get their plain list price here.
        /// </summary>
        internal void LoadOrdersPrices(OrdersList orders)
        {
            for(int i = 0; i < orders.Count; i++)
            {
                // This overwrites any price already set on the orders.
                orders[i].Price = _appCore.AppData.GetOrderPrice(orders[i], _appCore.PriceList, null);
            }
        }
        #endregion
    }
}
