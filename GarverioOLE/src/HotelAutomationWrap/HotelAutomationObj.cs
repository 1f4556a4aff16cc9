/*
 * Holds the connection to the Hotel automation server and exposes its table, order, parameter and
 * database operations in .NET terms. ConnectToServer must run first, because it creates the COM
 * instance that the other members read. The query and table wrappers built from this object also
 * read that instance through HotelAutomationInstance. Parameter, file and map reads return a
 * default on error, table and order moves rethrow with a localized message, and the remaining
 * calls let the COM exception through. ReleaseComObject, called by the finalizer or by
 * OLEUtils.DestroyHotelAutomationOleObject, drops the event subscribers and the COM reference.
 */
using Garverio.OLE.Cryptography;
using Garverio.OLE.Properties;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;

namespace Garverio.OLE.HotelAutomationWrap
{
    public class HotelAutomationObj : BaseOLEObject
    {
        Hotel.HotelAutomation _haInstance;
        bool _connected;

        public HotelAutomationObj()
        {
            this._connected = false;
        }

        ~HotelAutomationObj()
        {
            this.ReleaseComObject();
        }

        public void ReleaseComObject()
        {
            // Subscribers are dropped before the COM release so no handler is raised through this
            // wrapper once the instance is gone; the method can run more than once because the
            // field is nulled at the end.
            this.OnConnect = null;
            this.OnQuit = null;

            if (this._haInstance != null && Marshal.IsComObject(this._haInstance))
                Marshal.ReleaseComObject(this._haInstance);

            this._haInstance = null;
        }

        public delegate void ConnectEvent(object sender);
        public delegate void QuitEvent(object sender);

        public event ConnectEvent OnConnect;
        public event QuitEvent OnQuit;

        /// <summary>
        /// Relays the server's OnQuit to this wrapper's OnQuit, with the wrapper as sender.
        /// </summary>
        private void _haInstance_OnQuit()
        {
            if (this.OnQuit != null)
                this.OnQuit(this);
        }

        /// <summary>Creates the Hotel's automation object; false when the server cannot be reached.</summary>
        public bool ConnectToServer()
        {
            try
            {
                this._haInstance = new Hotel.HotelAutomation();
                // The COM event is hooked before OnConnect is raised, so an OnConnect handler
                // already has the instance; an exception from such a handler ends in the catch
                // below and makes the method return false although _connected is already true.
                this._haInstance.OnQuit += _haInstance_OnQuit;
                this._connected = true;
                if (this.OnConnect != null)
                    this.OnConnect(this);
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// True after the first successful ConnectToServer; ReleaseComObject leaves it unchanged.
        /// </summary>
        public bool Connected
        {
            get
            {
                return this._connected;
            }
        }

        public Hotel.HotelAutomation HotelAutomationInstance
        {
            get
            {
                return this._haInstance;
            }
        }

        public List<string> AllowedTerminals(GeriTerminalType termType)
        {
            try
            {
                // The server returns the terminal names for the enum's name (for example
                // "ttCassa") as one string separated by '\0', the single character that new
                // char[1] supplies.
                string[] terminals = this._haInstance.get_Palmari(termType.ToString()).Split(new char[1]);
                List<string> result = new List<string>();

                for (int i = 0; i < terminals.Count(); i++)
                {
                    // Blank pieces are skipped: "T1\0T2\0\0" splits into "T1", "T2", "", "" and
                    // yields ["T1", "T2"].
                    if (terminals[i].Trim() != "" && !terminals[i].StartsWith("\0", StringComparison.Ordinal))
                    {
                        result.Add(terminals[i]);
                    }
                }

                return result;
            }
            catch
            {
                // Any failure, including a call before ConnectToServer, gives an empty list
                // instead of an exception.
                return new List<string>();
            }
        }

        public DestinationsObj GetDestinations()
        {
            return new DestinationsObj(this);
        }

        public void SendMessage(GeriDestinationType destType, int id, int idFrom, string messageContent, bool isFax)
        {
            // The destination type is cast by number to the server's message type, and the last
            // argument is always false.
            this._haInstance.SendMessage((Hotel.TipoDestMessaggio)destType, id, idFrom, messageContent, isFax, false);
        }

        public string GetCurrentCompanyDBName()
        {
            return this._haInstance.Azienda;
        }

        public string GetCurrentUserName()
        {
            return this._haInstance.Utente;
        }
        
        public DateTime GetCurrentDate()
        {
            return this._haInstance.DataCorrente;
        }

        public int GetCurrentCoverCharge()
        {
            return this._haInstance.CopertoCorrente;
        }

        public int GetDefaultPriceList(int tableId)
        {
            return this._haInstance.get_ListinoDefault(tableId);
        }

        public string GetCurrentUserPassword()
        {
            // The user name from the server goes into the SQL with single quotes doubled, so
            // O'Neil becomes 'O''Neil'; a null name is queried as an empty string.
            GenericOLEQuery query = new GenericOLEQuery(this, HotelDBType.Config, string.Format("SELECT PASSWD FROM UTENTI WHERE USERNAME = '{0}' ", (this._haInstance.Utente ?? "").Replace("'", "''")));
            try
            {
                query.Open();

                // A null PASSWD field reaches decryption as "".
                string encPasswd = query.GetFieldValue("PASSWD", "");

                return SimpleEncrypter.DecryptShl(encPasswd);
            }
            finally
            {
                OLEUtils.FinalizeOLEObject(query);
            }
        }

        public string GetCurrentCompanyDBPassword()
        {
            // Same steps as GetCurrentUserPassword, against the AZIENDE table of the configuration
            // database and keyed by the current company name.
            GenericOLEQuery query = new GenericOLEQuery(this, HotelDBType.Config, string.Format("SELECT PASSWD FROM AZIENDE WHERE NOME = '{0}' ", (this._haInstance.Azienda ?? "").Replace("'", "''")));
            try
            {
                query.Open();

                string encPasswd = query.GetFieldValue("PASSWD", "");

                return SimpleEncrypter.DecryptShl(encPasswd);
            }
            finally
            {
                OLEUtils.FinalizeOLEObject(query);
            }
        }

        public void UnlockTable(int tableId, bool unlink)
        {
            // With unlink the table loses its lock and its own link to a principal table, and a
            // second statement detaches every table whose TAVPRINC points at it; each statement
            // runs on its own, so a failure in the second leaves the first applied.
            if (unlink)
            {
                ExecuteOLEQuery query = new ExecuteOLEQuery(this, string.Format("UPDATE TAVOLI SET LOCKEDBY = NULL, TAVPRINC = NULL WHERE CODICE = {0} ", tableId));
                try
                {
                    query.Execute();
                }
                finally
                {
                    OLEUtils.FinalizeOLEObject(query);
                }

                ExecuteOLEQuery query1 = new ExecuteOLEQuery(this, string.Format("UPDATE TAVOLI SET TAVPRINC = NULL WHERE TAVPRINC = {0} ", tableId));
                try
                {
                    query1.Execute();
                }
                finally
                {
                    OLEUtils.FinalizeOLEObject(query1);
                }
            }
            else
            {
                // Without unlink only the lock is cleared and links between tables stay as they
                // are.
                ExecuteOLEQuery query = new ExecuteOLEQuery(this, string.Format("UPDATE TAVOLI SET LOCKEDBY = NULL WHERE CODICE = {0} ", tableId));
                try
                {
                    query.Execute();
                }
                finally
                {
                    OLEUtils.FinalizeOLEObject(query);
                }
            }
        }

        public void FreeTable(int tableId)
        {
            try
            {
                // The table is read by id through the server's indexer; Apri then Azzera(true,
                // false, ...) is the same as TableObj.Open followed by Reset(true, false).
                Hotel.Tavolo table = this._haInstance[tableId];

                int generation = GC.GetGeneration(table);
                table.Apri();
                table.Azzera(true, false, -1, "", false, "");
                GC.Collect(generation);
            }
            catch(Exception ex)
            {
                // Only the message of the server's error is kept, formatted into the localized
                // ERR_FREE_TABLE text.
                throw new Exception(string.Format(ResourcesData.ERR_FREE_TABLE, ex.Message));
            }
        }

        public void MoveTable(int origin, int destination, bool moveToBillRef, string billRef)
        {
            try
            {
                this._haInstance.SpostaTavolo(origin, destination, moveToBillRef, billRef);
            }
            catch(Exception ex)
            {
                throw new Exception(string.Format(ResourcesData.ERR_MOVE_TABLE, ex.Message));
            }
        }

        public void MoveTable(int origin, int destination)
        {
            try
            {
                // Same as the overload above, without moving to a bill reference: false and an
                // empty reference.
                this._haInstance.SpostaTavolo(origin, destination, false, "");
            }
            catch(Exception ex)
            {
                throw new Exception(string.Format(ResourcesData.ERR_MOVE_TABLE, ex.Message));
            }
        }

        public void LinkTables(int masterId, int tableId)
        {
            try
            {
                this._haInstance.CollegaTavolo(masterId, tableId);
            }
            catch(Exception ex)
            {
                throw new Exception(string.Format(ResourcesData.ERR_LINK_TABLES, ex.Message));
            }
        }

        public void UnlinkTable(int tableId)
        {
            try
            {
                this._haInstance.ScollegaTavolo(tableId);
            }
            catch(Exception ex)
            {
                throw new Exception(string.Format(ResourcesData.ERR_UNLINK_TABLES, ex.Message));
            }
        }

        public void MoveOrder(int orderId, int destination, int destSequence, bool moveToBillRef, string billRef)
        {
            try
            {
                this._haInstance.SpostaPiatto(orderId, destination, destSequence, moveToBillRef, billRef);
            }
            catch(Exception ex)
            {
                throw new Exception(string.Format(ResourcesData.ERR_MOVE_ORDER, ex.Message));
            }
        }

        public void MoveOrder(int orderId, int destination, int destSequence)
        {
            try
            {
                // Same as the overload above, with no bill reference (false and an empty string).
                this._haInstance.SpostaPiatto(orderId, destination, destSequence, false, "");
            }
            catch(Exception ex)
            {
                throw new Exception(string.Format(ResourcesData.ERR_MOVE_ORDER, ex.Message));
            }
        }

        public string GetDBFile(string fileName)
        {
            return this.GetDBFile(fileName, "");
        }

        public string GetDBFileEx(string fileName)
        {
            return this.GetDBFileEx(fileName, "");
        }

        public string GetDBFile(string fileName, string defValue)
        {
            try
            {
                // Any server error returns defValue, so to the caller a missing file and a failing
                // server look the same.
                return this._haInstance.get_DBFile(fileName);
            }
            catch
            {
                return defValue;
            }
        }

        public string GetDBFileEx(string fileName, string defValue)
        {
            try
            {
                // Reads the file through get_DBFileHex instead of get_DBFile; errors also return
                // defValue.
                return this._haInstance.get_DBFileHex(fileName);
            }
            catch
            {
                return defValue;
            }
        }

        public bool GetHABoolParameter(string paramName)
        {
            return this.GetHABoolParameter(paramName, false);
        }

        public bool GetHABoolParameter(string paramName, bool defValue)
        {
            try
            {
                // Only "SI", after trimming and upper-casing, is true: " si " gives true, "NO" or
                // "1" give false. defValue is returned only when this line throws, which includes
                // a null value failing on Trim.
                string paramValue = this._haInstance.get_ValParametro(paramName).Trim().ToUpper();
                return paramValue == "SI";
            }
            catch
            {
                return defValue;
            }
        }

        public string GetHAStringParameter(string paramName)
        {
            return this.GetHAStringParameter(paramName, "");
        }

        public string GetHAStringParameter(string paramName, string defValue)
        {
            try
            {
                string paramValue = this._haInstance.get_ValParametro(paramName);
                // A null value returns defValue; other values come back trimmed.
                if (paramValue != null)
                    return paramValue.Trim();
                else
                    return defValue;
            }
            catch
            {
                return defValue;
            }
        }

        public int GetHAIntParameter(string paramName)
        {
            return this.GetHAIntParameter(paramName, 0);
        }

        public int GetHAIntParameter(string paramName, int defValue)
        {
            int paramVal = 0;
            // Goes through the string read with "" as its default, so missing, blank or
            // non-numeric values all fail TryParse: "12 " gives 12, "abc" gives defValue.
            if (!Int32.TryParse(GetHAStringParameter(paramName), out paramVal))
                paramVal = defValue;
            return paramVal;
        }

        public int GetTableZone(int tableId)
        {
            try
            {
                return this._haInstance.Mappa.GetZonaOggetto(tableId);
            }
            catch
            {
                // -1 is returned for any exception from the server.
                return -1;
            }
        }

        public MapObj GetMapObject()
        {
            try
            {
                // The map wrapper keeps its own reference to Mappa, released by its finalizer;
                // null is returned on failure.
                return new MapObj(this._haInstance.Mappa);
            }
            catch
            {
                return null;
            }
        }

        public string GetMapObjectString()
        {
            try
            {
                return this._haInstance.MappaToStr;
            }
            catch
            {
                return "";
            }
        }
    }
}
