namespace Garverio.LaserSol.Properties {
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "17.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class ResourcesData {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal ResourcesData() {
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("Garverio.LaserSol.Properties.ResourcesData", typeof(ResourcesData).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        internal static string ASK_CLOSE_HOST {
            get {
                return ResourceManager.GetString("ASK_CLOSE_HOST", resourceCulture);
            }
        }
        
        internal static string ASK_FORCE_UPDATE_ALL_TERMINALS {
            get {
                return ResourceManager.GetString("ASK_FORCE_UPDATE_ALL_TERMINALS", resourceCulture);
            }
        }
        
        internal static string ASK_FORCE_UPDATEDATA_ALL_TERMINALS {
            get {
                return ResourceManager.GetString("ASK_FORCE_UPDATEDATA_ALL_TERMINALS", resourceCulture);
            }
        }
        
        internal static string ASK_FORCE_UPDATERES_ALL_TERMINALS {
            get {
                return ResourceManager.GetString("ASK_FORCE_UPDATERES_ALL_TERMINALS", resourceCulture);
            }
        }

        internal static System.Drawing.Bitmap blackpnl {
            get {
                object obj = ResourceManager.GetObject("blackpnl", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static System.Drawing.Bitmap blackpnl2 {
            get {
                object obj = ResourceManager.GetObject("blackpnl2", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static string ERR_CANNOTMOVEFREETABLE {
            get {
                return ResourceManager.GetString("ERR_CANNOTMOVEFREETABLE", resourceCulture);
            }
        }
        
        internal static string ERR_MESSAGE {
            get {
                return ResourceManager.GetString("ERR_MESSAGE", resourceCulture);
            }
        }
        
        internal static string GENERIC_WARNING {
            get {
                return ResourceManager.GetString("GENERIC_WARNING", resourceCulture);
            }
        }
        
        internal static string INFO_FORCE_UPDATE_ALL_TERMINALS {
            get {
                return ResourceManager.GetString("INFO_FORCE_UPDATE_ALL_TERMINALS", resourceCulture);
            }
        }
        
        internal static string INFO_FORCE_UPDATEDATA_ALL_TERMINALS {
            get {
                return ResourceManager.GetString("INFO_FORCE_UPDATEDATA_ALL_TERMINALS", resourceCulture);
            }
        }
        
        internal static string INFO_FORCE_UPDATERES_ALL_TERMINALS {
            get {
                return ResourceManager.GetString("INFO_FORCE_UPDATERES_ALL_TERMINALS", resourceCulture);
            }
        }
        
        internal static string INFO_NEED_RESTART {
            get {
                return ResourceManager.GetString("INFO_NEED_RESTART", resourceCulture);
            }
        }
        
        internal static string INFO_OMAN_CONNECTED {
            get {
                return ResourceManager.GetString("INFO_OMAN_CONNECTED", resourceCulture);
            }
        }
        
        internal static string INFO_OMAN_DISCONNECTED {
            get {
                return ResourceManager.GetString("INFO_OMAN_DISCONNECTED", resourceCulture);
            }
        }
        
        internal static string INFO_PROGRAM_RUNNING {
            get {
                return ResourceManager.GetString("INFO_PROGRAM_RUNNING", resourceCulture);
            }
        }
        
        internal static string INFO_PROGRAM_VERSION {
            get {
                return ResourceManager.GetString("INFO_PROGRAM_VERSION", resourceCulture);
            }
        }
        
        internal static string INFO_RESETALLCHECKSUMS {
            get {
                return ResourceManager.GetString("INFO_RESETALLCHECKSUMS", resourceCulture);
            }
        }
        
        internal static string INFO_RESETDATACHECKSUMS {
            get {
                return ResourceManager.GetString("INFO_RESETDATACHECKSUMS", resourceCulture);
            }
        }
        
        internal static string INFO_RESETRESCHECKSUMS {
            get {
                return ResourceManager.GetString("INFO_RESETRESCHECKSUMS", resourceCulture);
            }
        }
        
        internal static string INFO_RESOURCESESSION_CLOSED {
            get {
                return ResourceManager.GetString("INFO_RESOURCESESSION_CLOSED", resourceCulture);
            }
        }
        
        internal static string INFO_RESOURCESESSION_OPENED {
            get {
                return ResourceManager.GetString("INFO_RESOURCESESSION_OPENED", resourceCulture);
            }
        }
        
        internal static string INFO_TERMINAL_CONNECTED {
            get {
                return ResourceManager.GetString("INFO_TERMINAL_CONNECTED", resourceCulture);
            }
        }
        
        internal static string INFO_TERMINATING_APP {
            get {
                return ResourceManager.GetString("INFO_TERMINATING_APP", resourceCulture);
            }
        }
        
        internal static string MENU_APP {
            get {
                return ResourceManager.GetString("MENU_APP", resourceCulture);
            }
        }
        
        internal static string MENU_APP_LANG {
            get {
                return ResourceManager.GetString("MENU_APP_LANG", resourceCulture);
            }
        }
        
        internal static string MENU_APP_LANGEN {
            get {
                return ResourceManager.GetString("MENU_APP_LANGEN", resourceCulture);
            }
        }
        
        internal static string MENU_APP_LANGIT {
            get {
                return ResourceManager.GetString("MENU_APP_LANGIT", resourceCulture);
            }
        }
        
        internal static string MENU_APP_QUIT {
            get {
                return ResourceManager.GetString("MENU_APP_QUIT", resourceCulture);
            }
        }
        
        internal static string MENU_APP_SENDTOTRAY {
            get {
                return ResourceManager.GetString("MENU_APP_SENDTOTRAY", resourceCulture);
            }
        }
        
        internal static string MENU_TOOLS {
            get {
                return ResourceManager.GetString("MENU_TOOLS", resourceCulture);
            }
        }
        
        internal static string MENU_TOOLS_ACTIVATELOG {
            get {
                return ResourceManager.GetString("MENU_TOOLS_ACTIVATELOG", resourceCulture);
            }
        }
        
        internal static string MENU_TOOLS_FORCEUPDNEXT {
            get {
                return ResourceManager.GetString("MENU_TOOLS_FORCEUPDNEXT", resourceCulture);
            }
        }
        
        internal static string MENU_TOOLS_RESETSETTINGS {
            get {
                return ResourceManager.GetString("MENU_TOOLS_RESETSETTINGS", resourceCulture);
            }
        }
        
        internal static string OMAN_ERROR {
            get {
                return ResourceManager.GetString("OMAN_ERROR", resourceCulture);
            }
        }
        
        internal static string TXT_ADDFAXMESSAGE {
            get {
                return ResourceManager.GetString("TXT_ADDFAXMESSAGE", resourceCulture);
            }
        }
        
        internal static string TXT_CHANGEDESCRIPTION {
            get {
                return ResourceManager.GetString("TXT_CHANGEDESCRIPTION", resourceCulture);
            }
        }
        
        internal static string TXT_CHANGEPRICE {
            get {
                return ResourceManager.GetString("TXT_CHANGEPRICE", resourceCulture);
            }
        }
        
        internal static string TXT_EDITMENUPLATE {
            get {
                return ResourceManager.GetString("TXT_EDITMENUPLATE", resourceCulture);
            }
        }
        
        internal static string TXT_ERROR {
            get {
                return ResourceManager.GetString("TXT_ERROR", resourceCulture);
            }
        }
        
        internal static string TXT_INCREASESEQUENCE {
            get {
                return ResourceManager.GetString("TXT_INCREASESEQUENCE", resourceCulture);
            }
        }
        
        internal static string TXT_INFO {
            get {
                return ResourceManager.GetString("TXT_INFO", resourceCulture);
            }
        }
        
        internal static string TXT_INFOORDER {
            get {
                return ResourceManager.GetString("TXT_INFOORDER", resourceCulture);
            }
        }
        
        internal static string TXT_MOVEORDER {
            get {
                return ResourceManager.GetString("TXT_MOVEORDER", resourceCulture);
            }
        }
        
        internal static string TXT_OK {
            get {
                return ResourceManager.GetString("TXT_OK", resourceCulture);
            }
        }
        
        internal static string TXT_PRINTDOCUMENTTYPE_PC {
            get {
                return ResourceManager.GetString("TXT_PRINTDOCUMENTTYPE_PC", resourceCulture);
            }
        }
        
        internal static string TXT_PRINTDOCUMENTTYPE_PC_BT {
            get {
                return ResourceManager.GetString("TXT_PRINTDOCUMENTTYPE_PC_BT", resourceCulture);
            }
        }
        
        internal static string TXT_PRINTDOCUMENTTYPE_PR {
            get {
                return ResourceManager.GetString("TXT_PRINTDOCUMENTTYPE_PR", resourceCulture);
            }
        }
        
        internal static string TXT_PRINTDOCUMENTTYPE_PR_BT {
            get {
                return ResourceManager.GetString("TXT_PRINTDOCUMENTTYPE_PR_BT", resourceCulture);
            }
        }
        
        internal static string TXT_PRINTDOCUMENTTYPE_RF {
            get {
                return ResourceManager.GetString("TXT_PRINTDOCUMENTTYPE_RF", resourceCulture);
            }
        }
        
        internal static string TXT_PRINTDOCUMENTTYPE_SC {
            get {
                return ResourceManager.GetString("TXT_PRINTDOCUMENTTYPE_SC", resourceCulture);
            }
        }
        
        internal static string TXT_PRINTDOCUMENTTYPE_SC_AND_PR_BT {
            get {
                return ResourceManager.GetString("TXT_PRINTDOCUMENTTYPE_SC_AND_PR_BT", resourceCulture);
            }
        }
        
        internal static string TXT_QUESTION {
            get {
                return ResourceManager.GetString("TXT_QUESTION", resourceCulture);
            }
        }
        
        internal static string TXT_RECOVERCONTENT {
            get {
                return ResourceManager.GetString("TXT_RECOVERCONTENT", resourceCulture);
            }
        }
        
        internal static string TXT_SENDORDERSNOW {
            get {
                return ResourceManager.GetString("TXT_SENDORDERSNOW", resourceCulture);
            }
        }
        
        internal static string TXT_SHOWDETAILEDSUMMARY {
            get {
                return ResourceManager.GetString("TXT_SHOWDETAILEDSUMMARY", resourceCulture);
            }
        }
        
        internal static string TXT_SHOWMININUMPAD {
            get {
                return ResourceManager.GetString("TXT_SHOWMININUMPAD", resourceCulture);
            }
        }
        
        internal static string TXT_SHOWPRICESSUMMARY {
            get {
                return ResourceManager.GetString("TXT_SHOWPRICESSUMMARY", resourceCulture);
            }
        }
        
        internal static string TXT_SHOWPRINTICON {
            get {
                return ResourceManager.GetString("TXT_SHOWPRINTICON", resourceCulture);
            }
        }
        
        internal static string TXT_SHOWSENTORDERS {
            get {
                return ResourceManager.GetString("TXT_SHOWSENTORDERS", resourceCulture);
            }
        }
        
        internal static string TXT_SHOWSUMMARY {
            get {
                return ResourceManager.GetString("TXT_SHOWSUMMARY", resourceCulture);
            }
        }
        
        internal static string TXT_SHOWTOTAL {
            get {
                return ResourceManager.GetString("TXT_SHOWTOTAL", resourceCulture);
            }
        }
        
        internal static string TXT_SPLITBILL {
            get {
                return ResourceManager.GetString("TXT_SPLITBILL", resourceCulture);
            }
        }
        
        internal static string TXT_TABLEFUNCTION_FREETABLE {
            get {
                return ResourceManager.GetString("TXT_TABLEFUNCTION_FREETABLE", resourceCulture);
            }
        }
        
        internal static string TXT_TABLEFUNCTION_LINKTABLES {
            get {
                return ResourceManager.GetString("TXT_TABLEFUNCTION_LINKTABLES", resourceCulture);
            }
        }
        
        internal static string TXT_TABLEFUNCTION_MOVETABLE {
            get {
                return ResourceManager.GetString("TXT_TABLEFUNCTION_MOVETABLE", resourceCulture);
            }
        }
        
        internal static string TXT_TABLEFUNCTION_SENDFAX {
            get {
                return ResourceManager.GetString("TXT_TABLEFUNCTION_SENDFAX", resourceCulture);
            }
        }
        
        internal static string TXT_TABLEFUNCTION_UNLINKTABLES {
            get {
                return ResourceManager.GetString("TXT_TABLEFUNCTION_UNLINKTABLES", resourceCulture);
            }
        }
        
        internal static string TXT_TABLESELECT_LINKTABLE {
            get {
                return ResourceManager.GetString("TXT_TABLESELECT_LINKTABLE", resourceCulture);
            }
        }
        
        internal static string TXT_TABLESELECT_MOVEORDER {
            get {
                return ResourceManager.GetString("TXT_TABLESELECT_MOVEORDER", resourceCulture);
            }
        }
        
        internal static string TXT_TABLESELECT_MOVETABLE {
            get {
                return ResourceManager.GetString("TXT_TABLESELECT_MOVETABLE", resourceCulture);
            }
        }
        
        internal static string TXT_WARNING {
            get {
                return ResourceManager.GetString("TXT_WARNING", resourceCulture);
            }
        }
    }
}
