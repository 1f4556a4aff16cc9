using System;

using Garverio.OLE.Properties;

namespace Garverio.OLE
{
    #region Enums
    public enum GeriTerminalType
    {
        ttCassa,
        ttCassaGest,
        ttDispatcher,
        ttDispatcherGest,
        ttTavoliGest,
        ttSoloTelefonati,
        Mfe
    }

    public enum GeriDestinationType
    {
        tdConto,
        tdStampante,
        tdCassa,
        tdTerminale,
        tdStampantePrimaNota = 10,
        tdCassaRemota,
        tds3ep_COMBO_XP_XS,
        tdFatturazioneElettr
    }

    public enum HotelDBType
    {
        Azienda,
        Config
    }

    public enum PrintLineType
    {
        tcNormale,
        tcSoloAttesa,
        tcAnannoNoStampa,
        tcNoStampa_Attesa
    }

    public enum GeriBillType
    {
        tdsConto,
        tdsSospeso,
        tdsPreventivo,
        tdsEmissioneOrdini,
        tdsImportanteNonPagare
    }

    public enum GeriReservationType
    {
        trtNone,
        trtPreOrdine,
        trtPrenotazPasto,
        trtChiusuraTavolo,
        trtPreConto,
        trtSpostamento,
        trtMigliorabile,
        trtCoperti
    }

    public enum GeriMovType
    {
        rlOrdineBanco,
        rlGenerico,
        rlOrdineExport,
        rlOrdineCliente,
        rlInventNegativo,
        rlDoppioTavolo,
        rlBuonoOmaggio,
        rlRinotoUsat,
        rlScortasSospesa,
        rlTessGratUsata,
        rlAcconto,
        rlCoperto,
        rlRestoPAti,
        rlTurni,
        rlOrdWeb,
        rlOrdWebSpeciale,
        rlRifPrenot,
        rlRefoeGestore,
        rlPack,
        rlMenuCli,
        rlPerditaTrasfRist,
        rlPagCentrale,
        rlAnticipoPerTransFuturo,
        rlAnticipoInterno,
        rlAnticipoInternoPerTransFuturo,
        rlClonaPrenotaz,
        rlPagamento_M_X,
        rlScontrinoDaPagare,
        rlSospesoDaPagare,
        rlFattureDaPagare,
        rlProformaDaPagare,
        rlRicevuteDaPagare,
        rlUltimoConto,
        rlReso,
        rlAddebitoCalendarizzato,
        rlRifPrenotAnagrafica,
        rlCausaleMov,
        rlCausaleMov_Uscite,
        rlCausaleMov_PerditeMerce,
        rlCausaleMov_Inventario,
        rlCausaleMovClFo,
        rlCausaleMovClFo_DDT_Entrata,
        rlCausaleMovClFo_DDT_Uscita,
        rlCausaleMovClFo_Fatt_Entrata,
        rlCausaleMovClFo_Fatt_Uscita,
        rlCausaleMovClFo_CessioneBenefit_Entrata,
        rlCausaleMovClFo_CessioneBenefit_Uscita,
        rlCausaleMovClFo_DocGenerico_Entrata,
        rlCausaleMovClFo_DocGenerico_Uscita,
        rlCausaleMovClFo_ConsignOut,
        rlCausaleMovClFo_ConsignIn,
        rlScontrinoAvanzato,
        rlEmissioneDocConAcconti_SoloNonIntestati,
        rlEmissioneFatturaDaScontrino,
        rlDocGdoInDaFatturare
    }

    public enum GeriDocumentType
    {
        tdConto,
        tdFattura,
        tdRicevuta,
        tdDocProfessionistaInAtt,
        tdCorrConPA,
        tdDDT,
        tdProforma,
        tdDocRiepilogativoFatture,
        tdOrdineCli,
        tdBolla,
        tdEsportFatturaNoIVA,
        tdCassaElettronica,
        tdMovIntFatturaPassiva,
        tdCommProvvigione,
        tdEstrattoConto,
        tdMovIntInvioNuovoVenduto,
        tdCongedo,
        tdOrdineFor,
        tdRiscossioneDaFattPass
    }
    #endregion

    namespace HotelAutomationWrap
    {
        public static class OLEUtils
        {
            #region OLE Wrapper functions
            public static void FinalizeOLEObject(BaseOLEObject baseOleObj)
            {
            }
            #endregion

            #region Common Functions
            public static string BuildSelectSQL(string tableName, params string[] conditions)
            {
                return string.Format("SELECT * FROM {0} ", tableName) + BuildSQLParams(conditions);
            }

            public static string BuildDeleteSQL(string tableName, string[] conditions)
            {
                return string.Format("DELETE FROM {0} ", tableName) + BuildSQLParams(conditions);
            }

            public static string BuildSQLParams(string[] conditions)
            {
                string sqlCondition = "";
                for (int i = 0; i < conditions.Length; i++)
                {
                    if (i == 0)
                    {
                        sqlCondition += "WHERE ";
                    }
                    else
                    {
                        sqlCondition += "AND ";
                    }
                    sqlCondition += conditions[i];
                }

                return sqlCondition;
            }

            public static void DestroyBillOleObject(ContoObj billObj)
            {
                try
                {
                    if (billObj == null)
                        return;

                    int generation = GC.GetGeneration(billObj);
                    billObj.Close();
                    billObj = null;

                    GC.Collect(generation);
                }
                catch
                {
                }
            }

            public static void DestroyHotelAutomationOleObject(HotelAutomationObj hotelAutomationObj)
            {
                try
                {
                    if (hotelAutomationObj == null)
                        return;

                    hotelAutomationObj.ReleaseComObject();

                    int generation = GC.GetGeneration(hotelAutomationObj);
                    hotelAutomationObj = null;

                    GC.Collect(generation);
                }
                catch(Exception ex)
                {
                    Console.WriteLine(ex.Message);
                }
            }

            public static void DestroyTableOleObject(TableObj tableObj)
            {
                try
                {
                    if (tableObj == null)
                        return;

                    int generation = GC.GetGeneration(tableObj);
                    tableObj.Close();
                    tableObj = null;

                    GC.Collect(generation);
                }
                catch
                {
                }
            }
            #endregion

        }

        public abstract class BaseOLEObject
        {
            protected BaseOLEObject()
            {
            }
        }
    }

    public static class Localization
    {
        public static void ChangeLanguage(System.Globalization.CultureInfo language)
        {
            ResourcesData.Culture = language;
        }
    }

    namespace Properties
    {
        [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "17.0.0.0")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
        internal class ResourcesData
        {

            private static global::System.Resources.ResourceManager resourceMan;

            private static global::System.Globalization.CultureInfo resourceCulture;

            [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
            internal ResourcesData()
            {
            }

            [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
            internal static global::System.Resources.ResourceManager ResourceManager
            {
                get
                {
                    if ((resourceMan == null))
                    {
                        global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("Garverio.OLE.Properties.ResourcesData", typeof(ResourcesData).Assembly);
                        resourceMan = temp;
                    }
                    return resourceMan;
                }
            }

            [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
            internal static global::System.Globalization.CultureInfo Culture
            {
                get
                {
                    return resourceCulture;
                }
                set
                {
                    resourceCulture = value;
                }
            }

            internal static string ERR_DB_OPERATION_NOTALLOWED
            {
                get
                {
                    return ResourceManager.GetString("ERR_DB_OPERATION_NOTALLOWED", resourceCulture);
                }
            }

            internal static string ERR_FREE_TABLE
            {
                get
                {
                    return ResourceManager.GetString("ERR_FREE_TABLE", resourceCulture);
                }
            }

            internal static string ERR_LINK_TABLES
            {
                get
                {
                    return ResourceManager.GetString("ERR_LINK_TABLES", resourceCulture);
                }
            }

            internal static string ERR_MOVE_ORDER
            {
                get
                {
                    return ResourceManager.GetString("ERR_MOVE_ORDER", resourceCulture);
                }
            }

            internal static string ERR_MOVE_TABLE
            {
                get
                {
                    return ResourceManager.GetString("ERR_MOVE_TABLE", resourceCulture);
                }
            }

            internal static string ERR_UNLINK_TABLES
            {
                get
                {
                    return ResourceManager.GetString("ERR_UNLINK_TABLES", resourceCulture);
                }
            }
        }
    }
}
