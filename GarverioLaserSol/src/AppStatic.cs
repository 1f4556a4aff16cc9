/*
 * Holds the application's process-wide state and helpers. It covers the logger, the INI settings
 * file, the OLE connection to the hotel automation server, company data read through that
 * connection, and per-device instances. The static field initialisers run in declaration order,
 * and each one relies on those above it: the logger, then MD5, settings, server connection and
 * company data. A failed server connection therefore fails the whole type's initialisation. It
 * also flattens order trees from the device UI for sending, builds MD5 checksums of folders and
 * object lists, finds installed .NET versions in the registry, and reads and writes per-device UI
 * settings under keys prefixed with the device name.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using Garverio.IO;
using Garverio.OLE;
using Garverio.OLE.HotelAutomationWrap;
using Garverio.Utils;
using ORDERMAN.OmanDRV;
using ORDERMAN.OmanDRV.Devices;
using ORDERMAN.OmanDRV.Hermes;
using ORDERMAN.OmanDRV.Hermes.Forms;
using DRVListItem = ORDERMAN.OmanDRV.Hermes.Forms.ListItem;
using DRVListItemCollection = System.Collections.ObjectModel.Collection<ORDERMAN.OmanDRV.Hermes.Forms.ListItem>;
using Microsoft.Win32;
using Garverio.LaserSol.Properties;
using Garverio.LaserSol.Metadata;

namespace Garverio.LaserSol
{
    /// <summary>
    /// Static holder whose fields are initialised on first use. An exception in any initialiser
    /// surfaces as a TypeInitializationException on every later access to the class.
    /// </summary>
    public static class AppStatic
    {
        #region Fields

        public static object HotelAutomationLock = new object();
        /// <summary>
        /// Declared before every other initialised field because the initialisers below log through
        /// it. Moving it lower would leave it null when they run.
        /// </summary>
        public static LogManager LogManager = InitLogManager();

        /// <summary>
        /// One MD5 instance shared by every checksum method in this class. Its initialiser also
        /// logs, so it must stay below LogManager.
        /// </summary>
        private static MD5 _md5 = InitMD5();
        /// <summary>
        /// The path comes from the executable's folder (GetSettingsFilePath). The field must
        /// precede HAMainObject and CloseSessionInBackground, whose initialisers read it.
        /// </summary>
        public static IniFile SettingsFile = InitSettingsFile();
        /// <summary>
        /// InitHAMainObject rethrows when no connection is made, so a missing server stops
        /// AppStatic from initialising at all. The initialiser also sets _disableGroupOrders.
        /// </summary>
        public static HotelAutomationObj HAMainObject = InitHAMainObject();

        /// <summary>
        /// Filled from the connected server, so it must stay below HAMainObject.
        /// </summary>
        public static Dictionary<CompanyInfo, string> CompanyInfo = InitCompanyInfo();
        /// <summary>
        /// Read once at type initialisation. Later edits to the settings file do not change it
        /// until the process restarts.
        /// </summary>
        public static bool CloseSessionInBackground = ReadCloseSessionInBackgroundParam();
        /// <summary>
        /// Backing field of CurrentCrcResources. It holds 0 until CalculateResourcesChecksum stores
        /// a value.
        /// </summary>
        private static int _currentCrcResources = 0;
        
        /// <summary>
        /// Starts empty. This class only creates the dictionary and never adds to it.
        /// </summary>
        public static Dictionary<int, AppCore> DeviceInstances = InitDeviceInstances();
        /// <summary>
        /// Set as a side effect of InitHAMainObject, which runs during field initialisation. It
        /// keeps no initialiser, which would run later and overwrite the server's value.
        /// </summary>
        private static bool _disableGroupOrders;

        #endregion

        #region Initialize

        /// <summary>
        /// Runs as a field initialiser, so the log line appears during type initialisation.
        /// </summary>
        private static MD5 InitMD5()
        {
            LogManager.Add("Inizializzazione MD5...");
            return MD5.Create();
        }

        /// <summary>
        /// Yields a connected object or null. Both a false ConnectToServer result and any exception
        /// while creating or connecting give null, so the caller can simply retry.
        /// </summary>
        private static HotelAutomationObj CreateHaObject()
        {
            try
            {
                var ha = new HotelAutomationObj();
                if (ha.ConnectToServer())
                {
                    return ha;
                }
                return null;
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Waits delay milliseconds once, then tries up to attempts times, sleeping interval after
        /// each failure, including the last one. With the defaults from InitHAMainObject (15000,
        /// 20, 3000), total waiting before giving up is 15000 + 20 × 3000 = 75000 ms plus the time
        /// spent in the connection attempts. Zero attempts returns null straight away after the
        /// delay.
        /// </summary>
        private static HotelAutomationObj TryCreateHaObject(int attempts, int interval, int delay)
        {
            System.Threading.Thread.Sleep(delay);
            for (int i = 0; i < attempts; i++)
            {
                HotelAutomationObj haObject = CreateHaObject();
                if (haObject != null)
                {
                    return haObject;
                }

                // try again later
                System.Threading.Thread.Sleep(interval);
            }

            return null;
        }

        /// <summary>
        /// The retry settings come from the INI keys ComConnectionAttempts, ComConnectionInterval
        /// and ComConnectionDelay, with defaults 20, 3000 and 15000. On success the server's
        /// boolean parameter is read into _disableGroupOrders before returning. That value later
        /// chooses the ExplodeOrders strategy.
        /// </summary>
        private static HotelAutomationObj InitHAMainObject()
        {
            LogManager.Add("Inizializzazione del server OLE...");
            try
            {
                int attempts = SettingsFile.GetValue("ComConnectionAttempts", 20);
                int interval = SettingsFile.GetValue("ComConnectionInterval", 3000);
                int delay = SettingsFile.GetValue("ComConnectionDelay", 15000);
                HotelAutomationObj ha = TryCreateHaObject(attempts, interval, delay);
                if (ha != null)
                {
                    _disableGroupOrders = ha.GetHABoolParameter("R_DisabilitaRaggruppamentoConto");
                    return ha;
                }
                else
                {
                    // Thrown inside the try so the catch below logs it and rethrows it in the same
                    // form as connection exceptions.
                    throw new Exception("Server OLE non connesso.");
                }
            }
            catch (Exception e)
            {
                // Any failure, including the one just above, is logged and then rethrown as a new
                // Exception carrying only the message. The original exception type is not passed
                // on.
                var msg = "Errore durante l'inizializzazione del server OLE: " + e.Message;
                LogManager.Add(msg);
                throw new Exception(msg);
            }
        }

        private static Dictionary<int, AppCore> InitDeviceInstances()
        {
            return new Dictionary<int, AppCore>();
        }

        private static LogManager InitLogManager()
        {
            // Must not log or touch other fields, because it runs first of all the initialisers.
            return new LogManager(true, true, "");
        }

        private static IniFile InitSettingsFile()
        {
            LogManager.Add("Inizializzazione del gestore del file di configurazione...");
            // GetSettingsFilePath depends on GetExeDir only, so it needs no other field to be
            // ready.
            return new IniFile(GetSettingsFilePath());
        }

        /// <summary>
        /// Reads the current company's row from the server's configuration database. Each
        /// CompanyInfo key is added exactly once. Name comes straight from the server call, and the
        /// other six keys come from the AZIENDE row's columns, each read with "" as its second
        /// argument.
        /// </summary>
        private static Dictionary<CompanyInfo, string> InitCompanyInfo()
        {
            LogManager.Add("Inizializzazione dei dati aziendali...");

            var data = new Dictionary<CompanyInfo, string>();
            data.Add(Garverio.LaserSol.CompanyInfo.Name, HAMainObject.GetCurrentCompanyDBName());

            // Single quotes in the company name are doubled so the name stays inside the SQL
            // string literal. For example O'Brien becomes O''Brien. A null name is queried as an
            // empty string.
            var query = string.Format("SELECT * FROM AZIENDE WHERE NOME = '{0}' ", (HAMainObject.GetCurrentCompanyDBName() ?? string.Empty).Replace("'", "''"));

            var oleQuery = new GenericOLEQuery(AppStatic.HAMainObject, HotelDBType.Config, query);
            try
            {
                oleQuery.Open();
                data.Add(Garverio.LaserSol.CompanyInfo.BusinessName, oleQuery.GetFieldValue("RAGSOC", ""));
                data.Add(Garverio.LaserSol.CompanyInfo.Address, oleQuery.GetFieldValue("INDIRIZZO", ""));
                data.Add(Garverio.LaserSol.CompanyInfo.PostalCode, oleQuery.GetFieldValue("CAP", ""));
                data.Add(Garverio.LaserSol.CompanyInfo.City, oleQuery.GetFieldValue("CITTA", ""));
                data.Add(Garverio.LaserSol.CompanyInfo.FiscalCode, oleQuery.GetFieldValue("CODFISC", ""));
                data.Add(Garverio.LaserSol.CompanyInfo.VatNumber, oleQuery.GetFieldValue("PARTITAIVA", ""));
                return data;
            }
            finally
            {
                // Runs whether Open or a field read throws, so the OLE query object is finalised
                // on every path. An exception still propagates and fails type initialisation.
                OLEUtils.FinalizeOLEObject(oleQuery);
            }
        }

        private static bool ReadCloseSessionInBackgroundParam()
        {
            // Defaults to true when the key is absent.
            return AppStatic.SettingsFile.GetValue("CloseSessionInBackground", true);
        }
        #endregion
        
        /// <summary>
        /// Stores data under definition in a Dictionary&lt;string, object&gt; kept in device.Tag,
        /// replacing any earlier value for the same definition. Tag must be null or already such a
        /// dictionary, otherwise the cast throws InvalidCastException.
        /// </summary>
        public static void AddTagData(IHermesDevice device, string definition, object data)
        {
            Dictionary<string, object> dictionary;
            if (device.Tag == null)
            {
                dictionary = new Dictionary<string, object>();
            }
            else
            {
                dictionary = (Dictionary<string, object>)device.Tag;
            }

            if (dictionary.ContainsKey(definition))
            {
                dictionary[definition] = data;
            }
            else
            {
                dictionary.Add(definition, data);
            }

            // Needed when Tag was null, so the newly created dictionary is attached to the device.
            device.Tag = dictionary;
        }

        /// <summary>
        /// Overload for orders outside a pool menu; it passes idPoolMenu 0.
        /// </summary>
        internal static Order CreateOrderFromPlate(Plate plate, double amount, string modifier, int sequence, string billRef)
        {
            return CreateOrderFromPlate(plate, amount, modifier, sequence, 0, billRef);
        }

        /// <summary>
        /// Builds a new, unsent order line: idmovtav 0, empty image data, price
        /// AppDefinitions.DEF_PRICE and noPrint false. A positive plate.DefaultSeq overrides the
        /// sequence argument. For example, DefaultSeq 2 with sequence 1 gives sequence 2, and
        /// DefaultSeq 0 keeps sequence 1.
        /// </summary>
        internal static Order CreateOrderFromPlate(Plate plate, double amount, string modifier, int sequence, int idPoolMenu, string billRef)
        {
            Order order = new Order(
                plate,
                plate.ShortDescription,
                amount,
                modifier,
                idmovtav: 0,
                sequence: plate.DefaultSeq > 0 ? plate.DefaultSeq : sequence,
                idMovMenu: 0,
                idPoolMenu: idPoolMenu,
                "",
                idMainPMix: 0,
                idMainMovTav: 0,
                price: AppDefinitions.DEF_PRICE,
                billRef,
                noPrint: false);

            return order;
        }

        /// <summary>
        /// Returns a new list with a deep copy of each order, in the same order.
        /// </summary>
        internal static OrdersList CloneOrders(OrdersList orders)
        {
            var _orders = new OrdersList();

            for (int i = 0; i < orders.Count; i++)
            {
                _orders.Add(CloneOrder(orders[i]));
            }

            return _orders;
        }

        /// <summary>
        /// Copies the constructor fields and then recurses into LinkedOrders, so the whole tree of
        /// linked orders is rebuilt. The same Plate reference is passed to the copy.
        /// </summary>
        internal static Order CloneOrder(Order order)
        {
            Order _order = new Order(
                    order.Plate,
                    order.Description,
                    order.Amount,
                    order.Modifier,
                    order.IdMovTav,
                    order.Sequence,
                    order.IdMovMenu,
                    order.IdPoolMenu,
                    order.ImgData,
                    order.IdMainPMix,
                    order.IdMainMovTav,
                    order.Price,
                    order.BillRef,
                    order.NoPrint);

            for (int i = 0; i < order.LinkedOrders.Count; i++)
            {
                Order linkedOrder = CloneOrder(order.LinkedOrders[i]);
                _order.AddLinkedOrder(linkedOrder);
            }

            return _order;
        }

        /// <summary>
        /// Produces APPNAME, a 14-digit local timestamp (two-digit day, month, hour, minute, second
        /// and four-digit year) and the log extension. Two calls within the same second give the
        /// same name.
        /// </summary>
        private static object GetLogFileName()
        {
            return string.Format("{0}{1:ddMMyyyyHHmmss}.{2}", AppDefinitions.APPNAME, DateTime.Now, AppDefinitions.DEF_LOGFILEEXT);
        }

        /// <summary>
        /// Deletes depth-first: the files first, then each subfolder recursively, then the
        /// now-empty folder itself. The non-recursive DirectoryInfo.Delete works only because
        /// everything below has already gone.
        /// </summary>
        private static void DeleteFolderWithFiles(string folder)
        {
            foreach (var file in Directory.GetFiles(folder))
            {
                var fileInfo = new System.IO.FileInfo(file);
                // The ReadOnly flag is cleared because FileInfo.Delete refuses read-only files.
                fileInfo.Attributes &= ~System.IO.FileAttributes.ReadOnly;
                fileInfo.Delete();
            }

            foreach (var subFolder in Directory.GetDirectories(folder))
            {
                DeleteFolderWithFiles(subFolder);
            }

            var dir = new DirectoryInfo(folder);

            // A directory always carries the Directory attribute, so the ReadOnly flag is tested
            // on its own.
            if ((dir.Attributes & FileAttributes.ReadOnly) == FileAttributes.ReadOnly)
            {
                dir.Attributes &= ~FileAttributes.ReadOnly;
            }

            dir.Delete();
        }

        /// <summary>
        /// Builds one string from the folder path, each subfolder's result and every file's MD5
        /// plus path, then hashes it. Because checksum is passed into and appended from the
        /// recursive call, earlier text is fed back in, so the result depends on directory
        /// enumeration order. When relativePath is empty, paths are taken whole.
        /// </summary>
        private static string CalculateChecksum(string folder, string checksum, string relativePath)
        {
            // With a relative base, every occurrence of the base path is removed, not only the
            // prefix. For example, base C:\Res\ turns C:\Res\img\ into img\, and the root folder
            // contributes an empty string.
            checksum += relativePath.Length > 0 ? folder.Replace(relativePath, string.Empty) : folder;

            var dirs = Directory.GetDirectories(folder);
            foreach (var subFolder in dirs)
            {
                checksum += CalculateChecksum(subFolder, checksum, relativePath);
            }

            var files = Directory.GetFiles(folder);
            foreach (var file in files)
            {
                using (FileStream fs = File.OpenRead(file))
                {
                    byte[] hashData = _md5.ComputeHash(fs);

                    // The file's content hash is written as 32 uppercase hex digits without
                    // dashes, followed by its path, so both renaming and editing a file change the
                    // result.
                    checksum += BitConverter.ToString(hashData).Replace("-", string.Empty);
                    checksum += relativePath.Length > 0 ? file.Replace(relativePath, string.Empty) : file;
                }
            }

            // Collapses the accumulated text into a single 32-character hex MD5, so every level of
            // recursion returns a fixed-length string.
            checksum = BitConverter.ToString(_md5.ComputeHash(Encoding.UTF8.GetBytes(checksum))).Replace("-", string.Empty);

            return checksum;
        }

        public static void SetAppLanguage(string lang)
        {
            // GetCultureInfo throws CultureNotFoundException for an unknown culture name such as a
            // misspelt tag.
            Localization.ChangeLanguage(CultureInfo.GetCultureInfo(lang));
        }

        #region Methods
        public static string GetExeDir()
        {
            try
            {
                string exeDir = Path.GetDirectoryName(Assembly.GetExecutingAssembly().GetName().CodeBase);
                if (Environment.OSVersion.Platform != PlatformID.WinCE)
                {
                    exeDir = exeDir.Substring(exeDir.StartsWith("file:\\") ? 6 : 5);
                }
                return exeDir;
            }
            catch (Exception ex)
            {
                // Any failure is rethrown as a plain Exception whose message is prefixed with
                // "Error. ".
                throw new Exception("Error. " + ex.Message);
            }
        }

        /// <summary>
        /// Same folder with one trailing separator, for callers that append a file or folder name
        /// directly.
        /// </summary>
        public static string GetExeDirPath()
        {
            return GetExeDir() + System.IO.Path.DirectorySeparatorChar;
        }

        public static ORDERMAN.OmanDRV.Hermes.Resources.Image GetImage(IHermesDevice device, AppImages appImage)
        {
            // Casts the enum to its integer index and uses the int overload, including its
            // fallback.
            return GetImage(device, (int)appImage);
        }

        /// <summary>
        /// Any failure to look up the id, such as an index outside the image table, falls back to
        /// the Plate image. If that image is also missing, the second lookup throws out of the
        /// catch block.
        /// </summary>
        public static ORDERMAN.OmanDRV.Hermes.Resources.Image GetImage(IHermesDevice device, int idRes)
        {
            try
            {
                return device.Resources.Images[idRes];
            }
            catch
            {
                return device.Resources.Images[(int)AppImages.Plate];
            }
        }

        /// <summary>
        /// true maps to the free-table image and false to the busy one.
        /// </summary>
        public static int GetTableImage(bool isEmpty)
        {
            if (isEmpty)
            {
                return ((int)AppImages.TableFree);
            }

            return ((int)AppImages.TableBusy);
        }

        public static string BuildDeviceName(IHermesDevice device)
        {
            // Produces "DeviceType.SerialNumber". Every per-device settings key below starts with
            // this name, so two devices of the same type are told apart only by serial number.
            return device.DeviceType.ToString() + "." + device.SerialNumber.ToString();
        }

        public static string BuildDeviceChksumSettingsName(CheckSumType chksumType)
        {
            // Settings key name for a checksum kind, as "<CheckSumType>.<DEF_CHKSUMEXT>".
            // BuildListsChksumSettingsName uses a different extension, so the two kinds never
            // share a key.
            return chksumType.ToString() + "." + AppDefinitions.DEF_CHKSUMEXT;
        }

        public static string BuildListsChksumSettingsName(CheckSumType chksumType)
        {
            return chksumType.ToString() + "." + AppDefinitions.DEF_LISTCHKSUMEXT;
        }
        
        public static string BuildDeviceDesc(IHermesDevice device)
        {
            // Display form "DeviceType(SerialNumber)". It differs from BuildDeviceName and is not
            // used as a settings key.
            return device.DeviceType.ToString() + "(" + device.SerialNumber.ToString() + ")";
        }

        public static string GetSettingsFilePath()
        {
            // The settings file sits directly in the executable's folder.
            return GetExeDir() + System.IO.Path.DirectorySeparatorChar + AppDefinitions.DEF_SETTINGSFILENAME;
        }

        public static string GetLogFilePath()
        {
            // The log folder under the executable's folder plus a timestamped file name. Each call
            // can give a different path as the clock moves.
            return GetExeDir()
                + System.IO.Path.DirectorySeparatorChar
                + AppDefinitions.DEF_LOGDIR
                + System.IO.Path.DirectorySeparatorChar
                + GetLogFileName();
        }

        public static string GetResourcesDir()
        {
            // No trailing separator. GetResourcesImagesDir adds one before and after the images
            // folder name.
            return GetExeDirPath() + AppDefinitions.DEF_RESDIR;
        }

        public static string GetResourcesImagesDir()
        {
            return GetResourcesDir() + System.IO.Path.DirectorySeparatorChar + AppDefinitions.DEF_RESIMGDIRNAME + System.IO.Path.DirectorySeparatorChar;
        }

        /// <summary>
        /// Appends each string in argument order with no separator. "ab","c" and "a","bc" therefore
        /// produce the same text. With no data arguments nothing is appended.
        /// </summary>
        public static void AppendCRCData(ref StringBuilder crcString, params string[] data)
        {
            for (int i = 0; i < data.Length; i++)
            {
                crcString.Append(data[i]);
            }
        }

        /// <summary>
        /// Returns "" after logging when the assembly version cannot be read, so callers never get
        /// an exception here.
        /// </summary>
        public static string GetProgramVersion()
        {
            try
            {
                return Assembly.GetExecutingAssembly().GetName().Version.ToString();
            }
            catch (Exception ex)
            {
                LogManager.Add("AppStatic.GetProgramVersion: " + ex.Message);

                return "";
            }
        }

        /// <summary>
        /// Only Dark and Light are mapped. Any other enum value throws.
        /// </summary>
        internal static string GetThemeDescription(Theme theme)
        {
            switch (theme)
            {
                case Theme.Dark:
                    return AppDefinitions.THEME_DARK;
                case Theme.Light:
                    return AppDefinitions.THEME_LIGHT;
                default:
                    throw new Exception(String.Format("unknown theme {0}", theme));
            }
        }

        /// <summary>
        /// Rebuilds the order tree shown in a device list as new Order objects. It goes down at
        /// most two child levels under each top row, and the rows themselves are left unchanged.
        /// Every row's Tag must be an Order, otherwise the `as` cast gives null and the next member
        /// access throws. NoPrint and DescriptionDB are set again after construction on every copy.
        /// </summary>
        public static OrdersList GetOrders(this List lstOrders)
        {
            var orders = new OrdersList();
            for (int i = 0; i < lstOrders.Group.Count; i++)
            {
                var order = lstOrders.Group[i].Tag as Order;
                if (order.Plate.IsMenu) // prendo il piatto menu da carrello
                {
                    // A top-level menu copy has idMovMenu and idPoolMenu reset to 0, so only its
                    // children carry the menu link.
                    var orderMenu = new Order(order.Plate, order.Description, order.Amount, order.Modifier, order.IdMovTav, order.Sequence, idMovMenu: 0, idPoolMenu: 0, order.ImgData, 0, 0, order.Price, order.BillRef, order.NoPrint);
                    orderMenu.NoPrint = order.NoPrint;
                    orderMenu.DescriptionDB = order.DescriptionDB;
                    for (int p1 = 0; p1 < lstOrders.Group[i].ChildGroup.Count; p1++)
                    {
                        var order1 = lstOrders.Group[i].ChildGroup[p1].Tag as Order;
                        // A first-level menu child links to the menu through idMovMenu = the
                        // menu's IdMovTav, and keeps its own IdPoolMenu.
                        var order1Menu = new Order(order1.Plate, order1.Description, order1.Amount, order1.Modifier, order1.IdMovTav, order1.Sequence, order.IdMovTav, order1.IdPoolMenu, order1.ImgData, idMainPMix: 0, idMainMovTav: 0, order1.Price, order1.BillRef, order1.NoPrint);
                        order1Menu.NoPrint = order1.NoPrint;
                        order1Menu.DescriptionDB = order1.DescriptionDB;
                        for (int p2 = 0; p2 < lstOrders.Group[i].ChildGroup[p1].ChildGroup.Count; p2++)
                        {
                            var order2 = lstOrders.Group[i].ChildGroup[p1].ChildGroup[p2].Tag as Order;
                            // A second-level menu child takes its pool, main row (idMainMovTav)
                            // and bill reference from its first-level parent, and its idMovMenu
                            // from the top menu row.
                            var order2Menu = new Order(order2.Plate, order2.Description, order2.Amount, order2.Modifier, order2.IdMovTav, order2.Sequence, order.IdMovTav, order1.IdPoolMenu, order2.ImgData, idMainPMix: 0, idMainMovTav: order1.IdMovTav, order2.Price, order1.BillRef, order2.NoPrint);
                            order2Menu.NoPrint = order2.NoPrint;
                            order2Menu.DescriptionDB = order2.DescriptionDB;
                            order1Menu.AddLinkedOrder(order2Menu);
                        }
                        orderMenu.AddLinkedOrder(order1Menu);
                    }
                    orders.Add(orderMenu);
                }
                else if (order.Plate.IsMainPlateMix()) // prendo il piatto mix di piatti da cancellare
                {
                    // A plate-mix copy follows the same two-level walk as the menu branch, but
                    // with every idMovMenu and idPoolMenu at 0.
                    var orderMix = new Order(order.Plate, order.Description, order.Amount, order.Modifier, order.IdMovTav, order.Sequence, idMovMenu: 0, idPoolMenu: 0, order.ImgData, idMainPMix: 0, idMainMovTav: 0, order.Price, order.BillRef, order.NoPrint);
                    orderMix.DescriptionDB = order.DescriptionDB;
                    orderMix.NoPrint = order.NoPrint;
                    for (int p1 = 0; p1 < lstOrders.Group[i].ChildGroup.Count; p1++)
                    {
                        var order1 = lstOrders.Group[i].ChildGroup[p1].Tag as Order;
                        // A mix component keeps its own IdMainPMix, which ties it to the mix.
                        var order1Mix = new Order(order1.Plate, order1.Description, order1.Amount, order1.Modifier, order1.IdMovTav, order1.Sequence, idMovMenu: 0, idPoolMenu: 0, order1.ImgData, order1.IdMainPMix, 0, order1.Price, order1.BillRef, order1.NoPrint);
                        order1Mix.NoPrint = order1.NoPrint;
                        order1Mix.DescriptionDB = order1.DescriptionDB;
                        for (int p2 = 0; p2 < lstOrders.Group[i].ChildGroup[p1].ChildGroup.Count; p2++)
                        {
                            var order2 = lstOrders.Group[i].ChildGroup[p1].ChildGroup[p2].Tag as Order;
                            // A component's sub-row inherits the component's IdMainPMix and bill
                            // reference and points to it through idMainMovTav.
                            var order2Mix = new Order(order2.Plate, order2.Description, order2.Amount, order2.Modifier, order2.IdMovTav, order2.Sequence, idMovMenu: 0, idPoolMenu: 0, order2.ImgData, order1.IdMainPMix, order1.IdMovTav, order2.Price, order1.BillRef, order2.NoPrint);
                            order2Mix.NoPrint = order2.NoPrint;
                            order2Mix.DescriptionDB = order2.DescriptionDB;
                            order1Mix.AddLinkedOrder(order2Mix);
                        }
                        orderMix.AddLinkedOrder(order1Mix);
                    }
                    orders.Add(orderMix);
                }
                else // ci sono facoltativi ?
                {
                    // Ordinary plates go down only one child level. Each child points to the plate
                    // through idMainMovTav = the plate's IdMovTav and takes the plate's BillRef.
                    var plateOrder = new Order(order.Plate, order.Description, order.Amount, order.Modifier, order.IdMovTav, order.Sequence, idMovMenu: 0, idPoolMenu: 0, order.ImgData, idMainPMix: 0, idMainMovTav: 0, order.Price, order.BillRef, order.NoPrint);
                    plateOrder.NoPrint = order.NoPrint;
                    plateOrder.DescriptionDB = order.DescriptionDB;
                    for (int j = 0; j < lstOrders.Group[i].ChildGroup.Count; j++) // aggiungo i facoltativi al piatto
                    {
                        var childOrder = lstOrders.Group[i].ChildGroup[j].Tag as Order;
                        var childOrderCopy = new Order(childOrder.Plate, childOrder.Description, childOrder.Amount, childOrder.Modifier, childOrder.IdMovTav, childOrder.Sequence, idMovMenu: 0, idPoolMenu: 0, childOrder.ImgData, idMainPMix: 0, order.IdMovTav, childOrder.Price, order.BillRef, childOrder.NoPrint);
                        childOrderCopy.NoPrint = childOrder.NoPrint;
                        childOrderCopy.DescriptionDB = childOrder.DescriptionDB;
                        plateOrder.AddLinkedOrder(childOrderCopy);
                    }
                    orders.Add(plateOrder);
                }
            }
            return orders;
        }

        /// <summary>
        /// Chooses the flattening strategy once per call from the server flag read at startup. Both
        /// strategies modify Amount on the orders passed in and return the same instances, not
        /// copies.
        /// </summary>
        public static OrdersList ExplodeOrders(OrdersList orders)
        {
            if (_disableGroupOrders)
            {
                return ExplodeOrdersToSingleLines(orders);
            }
            else
            {
                return ExplodeAndGroupOrders(orders);
            }
        }

        /// <summary>
        /// Flattens depth-first: parent, then each child followed by that child's own children.
        /// Menus and mixes go down two levels, plain plates one.
        /// </summary>
        private static OrdersList ExplodeAndGroupOrders(OrdersList orders)
        {
            var _list = new OrdersList();
            for (int i = 0; i < orders.Count; i++)
            {
                if (orders[i].Plate.IsMenu) // cancello il piatto menu della cancellazione dal carrello
                {
                    // Any non-zero amount becomes 1 and zero stays 0. For example 3, 0.5 and -2
                    // all become 1.
                    orders[i].Amount = orders[i].Amount == 0 ? 0 : 1;
                    _list.Add(orders[i]);
                    for (int p1 = 0; p1 < orders[i].LinkedOrders.Count; p1++)
                    {
                        _list.Add(orders[i].LinkedOrders[p1]);
                        for (int p2 = 0; p2 < orders[i].LinkedOrders[p1].LinkedOrders.Count; p2++)
                        {
                            _list.Add(orders[i].LinkedOrders[p1].LinkedOrders[p2]);
                        }
                    }
                }
                else if (orders[i].Plate.IsMainPlateMix()) // cancello il piatto mix di piatto della cancellazione dal carrello
                {
                    orders[i].Amount = orders[i].Amount == 0 ? 0 : 1;
                    _list.Add(orders[i]); // mix di piatto con varianti
                    for (int p1 = 0; p1 < orders[i].LinkedOrders.Count; p1++)
                    {
                        _list.Add(orders[i].LinkedOrders[p1]); // mix di piatto con varianti
                        for (int p2 = 0; p2 < orders[i].LinkedOrders[p1].LinkedOrders.Count; p2++)
                        {
                            _list.Add(orders[i].LinkedOrders[p1].LinkedOrders[p2]);
                        }
                    }
                }
                else
                {
                    _list.Add(orders[i]);
                    for (int j = 0; j < orders[i].LinkedOrders.Count; j++)
                    {
                        Order subOrder = orders[i].LinkedOrders[j];
                        // Each plain plate's extras take on the plate's quantity. A plate with
                        // Amount 3 makes each linked order 3 as well.
                        subOrder.Amount = orders[i].Amount;
                        _list.Add(subOrder);
                    }
                }
            }

            return _list;
        }

        /// <summary>
        /// Gives one line per unit instead of grouped quantities. Repeated lines are the same Order
        /// instances added several times, so a change to one entry shows in all its repetitions.
        /// </summary>
        private static OrdersList ExplodeOrdersToSingleLines(OrdersList orders)
        {
            var _list = new OrdersList();
            for (int i = 0; i < orders.Count; i++)
            {
                if (orders[i].Plate.IsMenu) // cancello il piatto menu della cancellazione dal carrello
                {
                    // The repetition count is the integer part when above 1, otherwise 1. For
                    // example 3.7 gives 3 passes, and 0.5 or 0 gives one pass. With 0 that pass
                    // keeps amount 0.
                    var amount = (int)(orders[i].Amount > 1 ? Math.Truncate(orders[i].Amount) : 1);
                    for (int x = 0; x < amount; x++)
                    {
                        orders[i].Amount = orders[i].Amount == 0 ? 0 : 1;
                        _list.Add(orders[i]);
                        for (int p1 = 0; p1 < orders[i].LinkedOrders.Count; p1++)
                        {
                            _list.Add(orders[i].LinkedOrders[p1]);
                            for (int p2 = 0; p2 < orders[i].LinkedOrders[p1].LinkedOrders.Count; p2++)
                            {
                                _list.Add(orders[i].LinkedOrders[p1].LinkedOrders[p2]);
                            }
                        }
                    }
                }
                else if (orders[i].Plate.IsMainPlateMix()) // cancello il piatto mix di piatto della cancellazione dal carrello
                {
                    // Same repetition count as for menus: trunc(Amount) when above 1, otherwise 1.
                    var amount = (int)(orders[i].Amount > 1 ? Math.Truncate(orders[i].Amount) : 1);
                    for (int x = 0; x < amount; x++)
                    {
                        orders[i].Amount = orders[i].Amount == 0 ? 0 : 1;
                        _list.Add(orders[i]); // mix di piatto con varianti
                        for (int p1 = 0; p1 < orders[i].LinkedOrders.Count; p1++)
                        {
                            _list.Add(orders[i].LinkedOrders[p1]); // mix di piatto con varianti
                            for (int p2 = 0; p2 < orders[i].LinkedOrders[p1].LinkedOrders.Count; p2++)
                            {
                                _list.Add(orders[i].LinkedOrders[p1].LinkedOrders[p2]);
                            }
                        }
                    }
                }
                else
                {
                    // The defaults, one pass at the original amount, stay for weight-sold plates,
                    // plates without extras and non-positive amounts.
                    int times = 1;
                    double amount = orders[i].Amount;

                    // sono tutti piatti a peso ? 
                    if (orders[i].Amount > 0 && !orders[i].Plate.IsWeigthSold() && orders[i].LinkedOrders.Count > 0)
                    {
                        // devo creare N righe per i facoltativi (in quanto le variazioni sono legate al numero di piatti)
                        times = (int)Math.Truncate(orders[i].Amount);
                        if (times == 0) times = 1;
                        amount = 1; // per evitare errori di prezzo in tutti i passaggi
                    }

                    // For a plate with Amount 2 and extras e1 and e2, times is 2 and amount is 1,
                    // giving plate(1), e1, e2, plate(1), e1, e2. Amount 0.5 still gives one pass,
                    // but the plate's Amount becomes 1. The extras' own amounts are not touched
                    // here.
                    for (int k = 0; k < times; k++)
                    {
                        orders[i].Amount = amount;
                        _list.Add(orders[i]);
                        for (int j = 0; j < orders[i].LinkedOrders.Count; j++)
                        {
                            _list.Add(orders[i].LinkedOrders[j]);
                        }
                    }
                }
            }
            return _list;
        }

        /// <summary>
        /// Builds the keyboard definition name from the theme prefix ("it" for Dark, "light" for
        /// Light). Any layout other than ABC adds "_qwert". For example, Light with QWERTY gives
        /// "light_qwert".
        /// </summary>
        internal static string GetKeyboardDefinition(KeyboardLayout layout, Theme theme)
        {
            switch (theme)
            {
                case Theme.Dark:
                    return string.Format("it{0}", layout == KeyboardLayout.ABC ? string.Empty : "_qwert");
                case Theme.Light:
                    return string.Format("light{0}", layout == KeyboardLayout.ABC ? string.Empty : "_qwert");
                default:
                    throw new Exception(String.Format("unknown theme {0}", theme));
            }
        }

        /// <summary>
        /// The match is exact and case-sensitive. "abc", null or any other text gives QWERTY.
        /// </summary>
        internal static KeyboardLayout GetKeyboardLayout(string keyboardLayoutString)
        {
            KeyboardLayout layout = KeyboardLayout.QWERTY;
            switch (keyboardLayoutString)
            {
                case "ABC":
                    layout = KeyboardLayout.ABC;
                    break;
                // we don't need to set QWERTY, the default is already QWERTY
            }
            return layout;
        }

        /// <summary>
        /// Only the three exact names listed change the mode. Null, differently cased or unknown
        /// text stays AlphaUpper.
        /// </summary>
        internal static KeyboardMode GetKeyboardMode(string keyboardModeString)
        {
            KeyboardMode mode = KeyboardMode.AlphaUpper;
            switch (keyboardModeString)
            {
                case "AlphaLower":
                    mode = KeyboardMode.AlphaLower;
                    break;
                case "Numeric":
                    mode = KeyboardMode.Numeric;
                    break;
                case "SpecialChar":
                    mode = KeyboardMode.SpecialChar;
                    break;
                // we don't need to set AlphaUpper, the default is already AlphaUpper
            }
            return mode;
        }

        /// <summary>
        /// Returns null for an empty list. Otherwise the result is "" followed by each distinct
        /// non-empty bill reference, ordered by the smallest IdMovTav at which it occurs. For
        /// example (7,"B"), (5,"A"), (3,"B") gives {7:B}, then {7:B,5:A}, then {5:A,3:B}, so the
        /// result is "", "B", "A". map.Add throws ArgumentException when two different references
        /// meet the same IdMovTav.
        /// </summary>
        internal static List<string> GetBillReferences(OrdersList orders)
        {
            if (orders.Count == 0)
            {
                return null;
            }

            var map = new Dictionary<int, string>();
            foreach (Order order in orders)
            {
                if (map.ContainsValue(order.BillRef))
                {
                    foreach (int storedIdMovTav in map.Keys)
                    {
                        if (map[storedIdMovTav].Equals(order.BillRef))
                        {
                            if (order.IdMovTav < storedIdMovTav)
                            {
                                map.Remove(storedIdMovTav);
                                map.Add(order.IdMovTav, order.BillRef);
                            }
                            // Leaving the key loop right after Remove/Add keeps the enumerator
                            // from moving over a dictionary that has just changed, which would
                            // throw.
                            break;
                        }
                    }
                }
                else
                {
                    map.Add(order.IdMovTav, order.BillRef);
                }
            }

            var keys = map.Keys.ToList();
            keys.Sort();

            var refs = new List<string>();
            // The leading empty entry is always present, while empty references found in orders
            // are skipped below.
            refs.Add(string.Empty);

            foreach (var key in keys)
            {
                if (map[key] == string.Empty)
                {
                    // discard
                    continue;
                }
                refs.Add(map[key]);
            }

            return refs;
        }

        /// <summary>
        /// Maps each order function to its localised text from ResourcesData. Unlisted values
        /// throw.
        /// </summary>
        internal static string GetDescription(this OrderFunction function)
        {
            switch (function)
            {
                case OrderFunction.SendSequence:
                    return ResourcesData.TXT_SENDORDERSNOW;
                case OrderFunction.IncreaseSequence:
                    return ResourcesData.TXT_INCREASESEQUENCE;
                case OrderFunction.SplitBill:
                    return ResourcesData.TXT_SPLITBILL;
                case OrderFunction.InfoOrder:
                    return ResourcesData.TXT_INFOORDER;
                case OrderFunction.ChangePrice:
                    return ResourcesData.TXT_CHANGEPRICE;
                case OrderFunction.ChangeDescription:
                    return ResourcesData.TXT_CHANGEDESCRIPTION;
                case OrderFunction.EditPlateMenu:
                    return ResourcesData.TXT_EDITMENUPLATE;
                case OrderFunction.AddFaxMessage:
                    return ResourcesData.TXT_ADDFAXMESSAGE;
                case OrderFunction.ShowTotal:
                    return ResourcesData.TXT_SHOWTOTAL;
                case OrderFunction.ShowSummary:
                    return ResourcesData.TXT_SHOWSUMMARY;
                case OrderFunction.ShowDetailedSummary:
                    return ResourcesData.TXT_SHOWDETAILEDSUMMARY;
                case OrderFunction.MoveOrder:
                    return ResourcesData.TXT_MOVEORDER;
                case OrderFunction.ShowPricesSummary:
                    return ResourcesData.TXT_SHOWPRICESSUMMARY;
                default:
                    throw new Exception(string.Format("unknown order function {0}", function));
            }
        }

        /// <summary>
        /// Each message box type has its own image. Unlisted values throw.
        /// </summary>
        internal static AppImages GetMessageBoxIcon(CustomMessageBoxType type)
        {
            switch (type)
            {
                case CustomMessageBoxType.Error:
                    return AppImages.MessageBoxError;
                case CustomMessageBoxType.Info:
                    return AppImages.MessageBoxInfo;
                case CustomMessageBoxType.Ok:
                    return AppImages.MessageBoxOk;
                case CustomMessageBoxType.Question:
                    return AppImages.MessageBoxQuestion;
                case CustomMessageBoxType.Warning:
                    return AppImages.MessageBoxWarning;
                default:
                    throw new Exception(String.Format("unknown CustomMessageBoxType {0}", type));
            }
        }

        /// <summary>
        /// Three loading box kinds map to their images. Unlisted values throw.
        /// </summary>
        internal static AppImages GetLoadingBoxIcon(LoadingBoxType type)
        {
            switch (type)
	        {
                case LoadingBoxType.Generic:
                    return AppImages.LoadingBoxGeneric;
                case LoadingBoxType.Print:
                    return AppImages.LoadingBoxPrint;
                case LoadingBoxType.Send:
                    return AppImages.LoadingBoxSend;
                default:
                    throw new Exception(String.Format("unknown LoadingBoxType {0}", type));
	        }
        }

        /// <summary>
        /// Localised labels for the three order settings. Unlisted values throw.
        /// </summary>
        internal static string GetDescription(this OrderSetting setting)
        {
            switch (setting)
            {
                case OrderSetting.ShowPrintIcon:
                    return ResourcesData.TXT_SHOWPRINTICON;
                case OrderSetting.ShowSentOrders:
                    return ResourcesData.TXT_SHOWSENTORDERS;
                case OrderSetting.ShowMiniNumpad:
                    return ResourcesData.TXT_SHOWMININUMPAD;
                default:
                    throw new Exception(string.Format("unknown order setting {0}", setting));
            }
        }

        /// <summary>
        /// Removes empty folders bottom-up, including folder itself once it ends up empty. For
        /// example, A holding only an empty B fails the first test, the recursion deletes B, and
        /// the second test then deletes A. Any file anywhere below keeps its ancestors.
        /// </summary>
        public static void DeleteEmptyFolders(string folder)
        {
            // Handles a folder that is empty from the start, returning before subfolders are
            // listed.
            if (Directory.GetFiles(folder).Length == 0 && Directory.GetDirectories(folder).Length == 0)
            {
                Directory.Delete(folder);
                return;
            }

            var dirs = Directory.GetDirectories(folder);
            foreach (var subFolder in dirs)
            {
                DeleteEmptyFolders(subFolder);
            }

            if (Directory.GetFiles(folder).Length == 0 && Directory.GetDirectories(folder).Length == 0)
            {
                Directory.Delete(folder);
            }
        }

        public static void DeleteFolder(string folder)
        {
            // A missing folder is ignored rather than raising an error.
            if (!Directory.Exists(folder))
            {
                return;
            }

            DeleteFolderWithFiles(folder);
        }

        public static int CurrentCrcResources
        {
            get
            {
                return _currentCrcResources;
            }
            set
            {
                _currentCrcResources = value;
            }
        }

        /// <summary>
        /// Checks the argument, makes sure the path ends with a separator, and runs the recursive
        /// hash. With relativePath true the root path is removed from every path, so an identical
        /// tree in another location hashes the same, provided enumeration order matches. Any I/O
        /// failure during the walk, such as a locked file, returns null instead of throwing.
        /// </summary>
        public static string CalculateChecksum(string folder, bool relativePath)
        {
            if (folder == null || folder.Trim().Length == 0)
            {
                throw new ArgumentException("folder name cannot be null or empty");
            }

            if (!Directory.Exists(folder))
            {
                throw new Exception(string.Format("folder {0} not found!", folder));
            }

            try
            {
                if (!folder.EndsWith(Path.DirectorySeparatorChar.ToString()))
                {
                    // The separator is added so relative paths come out without a leading one.
                    // C:\Res becomes C:\Res\, so C:\Res\a.png reduces to a.png.
                    folder += Path.DirectorySeparatorChar;
                }

                return CalculateChecksum(folder, string.Empty, relativePath ? folder : string.Empty);
            }
            catch
            {
                return null;
            }
        }

        public static void CalculateResourcesChecksum()
        {
            string checksum = null;
            int c = 0;
            // Runs up to 10 attempts, stopping at the first non-null result. The post-increment
            // test passes for c = 0 through 9.
            while (checksum == null && c++ < 10)
            {
                checksum = CalculateChecksum(GetResourcesDir(), true);
            }
            // When all attempts failed, the fixed text "No checksum" is hashed instead, so the
            // property always receives some value.
            CurrentCrcResources = Math.Abs(Garverio.IO.Cryptography.CRC32.Compute(checksum != null ? checksum : "No checksum"));
        }

        /// <summary>
        /// Hashes the checksum-marked properties of each non-null object, in list order. A null or
        /// empty list, or one whose items contribute no text, all give the same result: the MD5 hex
        /// of "empty".
        /// </summary>
        public static string CalculateChecksum(IList<object> objectList)
        {
            if (objectList == null || objectList.Count == 0)
            {
                return BitConverter.ToString(_md5.ComputeHash(Encoding.UTF8.GetBytes("empty"))).Replace("-", string.Empty);
            }

            string checksum = string.Empty;
            foreach (var obj in objectList)
            {
                if (obj == null)
                {
                    continue;
                }

                // Once the text passes 10000 characters it is replaced by its 32-character hash
                // before the next object is appended. Memory stays bounded, and earlier content
                // still affects the result.
                if (checksum.Length > 10000)
                {
                    checksum = BitConverter.ToString(_md5.ComputeHash(Encoding.UTF8.GetBytes(checksum))).Replace("-", string.Empty);
                }

                checksum += GetChecksumDataString(obj);
            }

            if (checksum == null || checksum.Trim().Length == 0)
            {
                checksum = BitConverter.ToString(_md5.ComputeHash(Encoding.UTF8.GetBytes("empty"))).Replace("-", string.Empty);
            }
            else
            {
                checksum = BitConverter.ToString(_md5.ComputeHash(Encoding.UTF8.GetBytes(checksum))).Replace("-", string.Empty);
            }

            return checksum;
        }

        /// <summary>
        /// Includes only public readable properties whose first ChecksumAttribute (inherited ones
        /// included) has Checksum true, each written as "Name:value|". Property order follows
        /// reflection's order.
        /// </summary>
        private static string GetChecksumDataString(object obj)
        {
            var checksum = string.Empty;
            var properties = obj.GetType().GetProperties();
            foreach (var prop in properties)
            {
                if (prop.CanRead)
                {
                    var attributes = prop.GetCustomAttributes(typeof(ChecksumAttribute), true);
                    if (attributes.Length > 0 && ((ChecksumAttribute)attributes[0]).Checksum)
                    {
                        checksum += string.Format("{0}:{1}|", prop.Name, prop.GetValue(obj, null));
                    }
                }
            }

            return checksum;
        }

        public static Version GetMinimumRequiredFirmware()
        {
            // The four parts come from AppDefinitions constants, as major.minor.build.revision.
            return new Version(
                AppDefinitions.MINIMUM_FIRMWARE_VERSION_MAJOR,
                AppDefinitions.MINIMUM_FIRMWARE_VERSION_MINOR,
                AppDefinitions.MINIMUM_FIRMWARE_VERSION_BUILD,
                AppDefinitions.MINIMUM_FIRMWARE_VERSION_REVISION);
        }

        /// <summary>
        /// Collects every registry value named "Version" below the NDP key and removes duplicates.
        /// Each value is cast to string, so a non-string value throws InvalidCastException. The
        /// list is ordered as strings, not numerically: "10.0" sorts before "2.0". new Version
        /// throws on text it cannot parse.
        /// </summary>
        public static List<Version> GetInstalledNetFrameworks()
        {
            var versions = new List<Version>();
            var frameworks = SearchRegistry(Registry.LocalMachine, @"Software\Microsoft\NET Framework Setup\NDP", "Version")
                .GroupBy(v => v)
                .Select(v => (string)v.Key)
                .OrderBy(s => s);

            foreach (var framework in frameworks)
            {
                versions.Add(new Version(framework));
            }

            return versions;
        }

        /// <summary>
        /// Each key opened is disposed once searched. A missing subkey makes OpenSubKey return
        /// null, which then throws NullReferenceException.
        /// </summary>
        private static IEnumerable<object> SearchRegistry(RegistryKey root, string subkey, string search)
        {
            // The method is an iterator, so keys are opened only while the caller enumerates. The
            // values of the start key itself are never checked. Each subkey's values are read
            // here, and the recursive call then searches only that subkey's children.
            using (var key = root.OpenSubKey(subkey))
            foreach (var sub in key.GetSubKeyNames())
            {
                using (var subKey = key.OpenSubKey(sub))
                foreach (var value in subKey.GetValueNames())
                {
                    if (value == search)
                    {
                        yield return subKey.GetValue(value);
                    }
                }

                // The recursion opens the same subkey again from key to walk its children. Matches
                // come depth-first: a key's own value, then its descendants' values.
                foreach (var item in SearchRegistry(key, sub, search))
                {
                    yield return item;
                }
            }
        }

        public static Theme GetTheme(IHermesDevice device)
        {
            // Reads "<device name>.Theme" with Dark as the default. Any stored text other than
            // THEME_DARK, including an invalid value, is treated as Light.
            var themeDescription = SettingsFile.GetValue(AppStatic.BuildDeviceName(device) + ".Theme", AppDefinitions.THEME_DARK);
            return themeDescription == AppDefinitions.THEME_DARK ? Theme.Dark : Theme.Light;
        }

        public static void SetTheme(IHermesDevice device, Theme theme)
        {
            // Writes the same description strings that GetTheme compares against, so a stored
            // value read back gives the same theme.
            SettingsFile.SetValue(AppStatic.BuildDeviceName(device) + ".Theme", theme == Theme.Dark ? AppDefinitions.THEME_DARK : AppDefinitions.THEME_LIGHT);
        }

        internal static int GetItemsPerRow(IHermesDevice device, Form form, List list, int defaultValue)
        {
            // The key is "<device>.<form name>.<list name>", so each list on each form of each
            // device has its own setting.
            var name = string.Format("{0}.{1}.{2}", BuildDeviceName(device), form.Name, list.Name);
            return AppStatic.SettingsFile.GetValue(name, defaultValue);
        }

        internal static void SetItemsPerRow(IHermesDevice device, Form form, List list)
        {
            var name = string.Format("{0}.{1}.{2}", BuildDeviceName(device), form.Name, list.Name);
            // Stores the list's current ItemsPerRow under the key that GetItemsPerRow reads.
            AppStatic.SettingsFile.SetValue(name, list.Group.ItemsPerRow);
        }

        internal static void SetFavouritesShow(IHermesDevice device, Form form, bool show)
        {
            // Per-device, per-form key ending in ShowFavourites. The getter below defaults it to
            // true.
            var name = string.Format("{0}.{1}.{2}", BuildDeviceName(device), form.Name, "ShowFavourites");
            AppStatic.SettingsFile.SetValue(name, show);
        }

        internal static bool GetFavouritesShow(IHermesDevice device, Form form)
        {
            var name = string.Format("{0}.{1}.{2}", BuildDeviceName(device), form.Name, "ShowFavourites");
            return AppStatic.SettingsFile.GetValue(name, true);
        }

        internal static void SetLoadSentSequences(IHermesDevice device, bool show)
        {
            // Per-device key, independent of the form.
            var name = string.Format("{0}.{1}", BuildDeviceName(device), "LoadSentSequences");
            AppStatic.SettingsFile.SetValue(name, show);
        }

        internal static bool GetLoadSentSequences(IHermesDevice device, bool defaultValue)
        {
            var name = string.Format("{0}.{1}", BuildDeviceName(device), "LoadSentSequences");
            return AppStatic.SettingsFile.GetValue(name, defaultValue);
        }

        internal static bool GetShowMiniNumpad(IHermesDevice device, bool defaultValue)
        {
            var name = string.Format("{0}.{1}", BuildDeviceName(device), "ShowMiniNumpad");
            return AppStatic.SettingsFile.GetValue(name, defaultValue);
        }

        internal static void SetShowMiniNumpad(IHermesDevice device, bool show)
        {
            var name = string.Format("{0}.{1}", BuildDeviceName(device), "ShowMiniNumpad");
            AppStatic.SettingsFile.SetValue(name, show);
        }

        internal static void SetKeyboardLayout(IHermesDevice device, KeyboardLayout layout)
        {
            var name = string.Format("{0}.{1}", BuildDeviceName(device), "KeyboardLayout");
            // Stored as the enum name. The getter turns it back with the string overload, where
            // only "ABC" is recognised.
            AppStatic.SettingsFile.SetValue(name, layout.ToString());
        }

        internal static KeyboardLayout GetKeyboardLayout(IHermesDevice device, KeyboardLayout defaultValue)
        {
            var name = string.Format("{0}.{1}", BuildDeviceName(device), "KeyboardLayout");
            // The default is converted to its name first. When nothing is stored, a default of ABC
            // still reads back as ABC, and anything other than "ABC" reads back as QWERTY.
            return GetKeyboardLayout(AppStatic.SettingsFile.GetValue(name, defaultValue.ToString()));
        }

        internal static void SetKeyboardMode(IHermesDevice device, KeyboardMode keybMode)
        {
            var name = string.Format("{0}.{1}", BuildDeviceName(device), "KeyboardMode");
            AppStatic.SettingsFile.SetValue(name, keybMode.ToString());
        }

        internal static KeyboardMode GetKeyboardMode(IHermesDevice device, KeyboardMode defaultValue)
        {
            var name = string.Format("{0}.{1}", BuildDeviceName(device), "KeyboardMode");
            // Same round trip as the layout. A stored name outside the three recognised ones comes
            // back as AlphaUpper.
            return GetKeyboardMode(AppStatic.SettingsFile.GetValue(name, defaultValue.ToString()));
        }

        internal static void SetShowNoPrintColumn(IHermesDevice device, bool showNoPrintColumn)
        {
            var name = string.Format("{0}.{1}", BuildDeviceName(device), "ShowNoPrintColumn");
            AppStatic.SettingsFile.SetValue(name, showNoPrintColumn);
        }

        internal static bool GetShowNoPrintColumn(IHermesDevice device, bool defaultValue)
        {
            var name = string.Format("{0}.{1}", BuildDeviceName(device), "ShowNoPrintColumn");
            return AppStatic.SettingsFile.GetValue(name, defaultValue);
        }

        internal static bool GetSkipFirmwareCheck(bool defaultValue)
        {
            // A single global key with no device prefix, so it applies to every device.
            var name = "SkipFirmwareCheck";
            return AppStatic.SettingsFile.GetValue(name, defaultValue);
        }
        #endregion
    }
}
