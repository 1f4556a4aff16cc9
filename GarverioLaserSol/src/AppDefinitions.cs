/*
 * Holds the application's shared settings as public static fields: minimum firmware and .NET
 * versions, default file and folder names, data keys (some of them format templates), theme and
 * template names, print type codes, timing limits and language codes. The fields are neither const
 * nor readonly, so any code may reassign them at run time, and every reader sees the new value
 * from then on.
 */
using System.IO;

namespace Garverio.LaserSol
{
    public static class AppDefinitions
    {
        #region static definitions
        /// <summary>
        /// Together with the next three fields this gives the minimum firmware version in four
        /// parts, here 1.14.0.0.
        /// </summary>
        public static int MINIMUM_FIRMWARE_VERSION_MAJOR = 1;
        public static int MINIMUM_FIRMWARE_VERSION_MINOR = 14;
        public static int MINIMUM_FIRMWARE_VERSION_BUILD = 0;
        public static int MINIMUM_FIRMWARE_VERSION_REVISION = 0; // Firmware revision di versione minima

        /// <summary>
        /// The minimum .NET version has only major and minor parts, here 3.5.
        /// </summary>
        public static int MINIMUM_NET_VERSION_MAJOR = 3;
        public static int MINIMUM_NET_VERSION_MINOR = 5;


        public static string APPNAME = "LaserSol";
        public static string DEF_COMPORT = "COM1";
        /// <summary>
        /// Built with Path.DirectorySeparatorChar when the type is first initialized, so it reads
        /// "Resources\Sol" on Windows and "Resources/Sol" on Unix-like systems.
        /// </summary>
        public static string DEF_RESDIR = "Resources" + Path.DirectorySeparatorChar + "Sol";
        public static string DEF_RESIMGDIRNAME = "images";
        public static string DEF_LOGDIR = "Log";
        public static string DEF_LOGFILEEXT = "log";
        public static string DEF_SETTINGSFILENAME = "LaserSol.cfg";
        public static string DEF_CHKSUMEXT = "chksum";
        /// <summary>
        /// The suffix forms differ: DEF_CHKSUMEXT has no leading dot, this value has a name part
        /// before its dot, and DEF_CHECKSUMFILE_POSTFIX starts with a dot. Code that builds file
        /// names must join each one in its own way.
        /// </summary>
        public static string DEF_LISTCHKSUMEXT = "Lists.chksum";
        public static string DEF_MAIN_BILL_REF = "PRINCIPALE";
        public static string DEF_NEW_BILL_REF = "NUOVO";
        public static string DEF_CHECKSUMFILE_DIR = "Checksums";
        public static string DEF_CHECKSUMFILE_POSTFIX = ".checksum.txt";
        public static string DEF_DEVICEAPPINSTANCE = "DEVICEAPPINSTANCE";

        #endregion

        #region RDF Constants

        public static string RDF_USERS = "USERS";

        public static string RDF_TABLES = "TABLES";
        /// <summary>
        /// Values with {0} are composite format templates, so string.Format(RDF_TABLES_ZONE, 3)
        /// gives "TABLES_3".
        /// </summary>
        public static string RDF_TABLES_ZONE = "TABLES_{0}";

        public static string RDF_STRING_LIST = "STRING_LIST";
        public static string RDF_ZONES = "ZONES";
        public static string RDF_PRICE_LIST = "_PRICE_LIST";
        public static string RDF_TABLE_FUNCTIONS = "TABLE_FUNCTIONS";
        public static string RDF_PRINT_DESTINATIONS = "PRINT_DESTINATIONS";
        public static string RDF_ECR_DESTINATIONS = "ECR_DESTINATIONS";
        public static string RDF_PRINT_DOCUMENT_TYPES = "PRINT_DOCUMENT_TYPES";

        public static string RDF_PLATES = "PLATES";
        public static string RDF_PLATES_PREFIX = "PLATES_RS_{0}";
        /// <summary>
        /// This is a string, not a number, so formatting RDF_PLATES_PREFIX with it gives
        /// "PLATES_RS_0".
        /// </summary>
        public static string RDF_PLATES_DEFAULT = "0";
        

        public static string RDF_ORDERS = "ORDERS";
        public static string RDF_SPLIT_ORDER_CHILDREN = "SPLIT_ORDER_CHILDREN";
        public static string RDF_ORDERS_NO_PRINT = "ORDERS_NO_PRINT";

        public static string RDF_GENERIC = "GENERIC";
        public static string RDF_VARIATIONS = "VARIATIONS";
        public static string RDF_VARIATIONS_NO_PRINT = "VARIATIONS_NO_PRINT";
        public static string RDF_VARIATIONS_PREFIX = "VARIATIONS_RS_{0}";
        public static string RDF_VARIATIONS_DEFAULT = "0";
        public static string RDF_MENU_PLATES = "MENU_PLATES";
        public static string RDF_MENU_PLATES_RS = "MENU_PLATES_RS_{0}";
        public static string RDF_POOLMENUPLATES = "POOLMENUPLATES";
        /// <summary>
        /// This template needs two arguments: string.Format(RDF_POOLMENUPLATES_RS, 2, 5) gives
        /// "POOLMENUPLATES_RS_2_5", and passing only one argument throws a FormatException.
        /// </summary>
        public static string RDF_POOLMENUPLATES_RS = "POOLMENUPLATES_RS_{0}_{1}";

        public static string RDF_SETTINGS = "SETTINGS";

        public static string RDF_ORDER_FUNCTIONS = "ORDER_FUNCTIONS";

        #endregion

        public static string THEME_LIGHT = "lasersol_light";
        public static string THEME_DARK = "lasersol_dark";

        public static string TPL_DEFAULT = "Default";
        public static string TPL_DEFAULT10PT = "Default10pt";
        public static string TPL_MARKED = "Marked";
        /// <summary>
        /// TPL_DEFAULT_OLD and TPL_OLD both hold "Old", so a comparison against either one matches
        /// the same template name.
        /// </summary>
        public static string TPL_DEFAULT_OLD = "Old";
        public static string TPL_MARKED_OLD = "MarkedOld";
        public static string TPL_CATEGORY = "Category";
        public static string TPL_OLD = "Old";
        public static string TPL_DEFAULT_12PTYELLOW = "Default12ptYellow";
        public static string TPL_SPLITSCREENDEF2 = "SplitScreenBar_Default_2";
        public static string TPL_LIGHTBLUE = "LightBlue";
        public static string TPL_ORANGE = "Orange";

        /// <summary>
        /// The M suffix makes this an exact decimal value, 0.001, with no binary floating-point
        /// rounding.
        /// </summary>
        public static decimal DEF_PRICE = 0.001M;

        public static string PRINT_TYPE_RF = "RF";
        public static string PRINT_TYPE_PR = "PR";
        public static string PRINT_TYPE_SC = "SC";
        public static string PRINT_TYPE_PC = "PC";
        public static string PRINT_TYPE_PR_BT = "PR_BT";
        public static string PRINT_TYPE_PC_BT = "PC_BT";
        public static string PRINT_TYPE_SC_AND_PC_BT = "SC_PC_BT";
        public static string PRINT_TYPE_Unknown = "";







        public static string EXPCATEGORIES_FILENAME = "Orderman_CatList.txt";



        public static int MSGBOX_MAX_LINE_CHARS = 32;


        /// <summary>
        /// 20000 ms is 20 seconds.
        /// </summary>
        public static int CLOSETABLE_TIMEOUT = 20000; // ms

        /// <summary>
        /// Declared as a byte, so any value assigned here must lie between 0 and 255 seconds.
        /// </summary>
        public static byte READCARD_INTERVAL_SECONDS = 10;

        #region Language "constant" members

        public static string LANG_IT = "it";
        public static string LANG_FR = "fr";
        public static string LANG_ES = "es";
        public static string LANG_EN = "en";
        public static string LANG_DE = "de";
        /// <summary>
        /// Static field initializers run in the order they appear, so LANG_IT already holds "it"
        /// here. If this line came before LANG_IT, DEF_LANGUAGE would get null. Because the value
        /// is copied when the field is set, reassigning LANG_IT later leaves DEF_LANGUAGE
        /// unchanged.
        /// </summary>
        public static string DEF_LANGUAGE = LANG_IT;
        #endregion
    }
}
