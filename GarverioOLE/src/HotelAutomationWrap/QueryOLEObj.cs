/*
 * Base for wrappers that run one SQL text against the server's company (Azienda) or configuration
 * (Config) database and read the resulting rows. The constructors only store the instance, the
 * database choice and the text. Execute sends the query and keeps the returned cursor, which
 * Locate, First, Next, Bof, Eof, RecordCount and GetFieldValue then work on. Calling these cursor
 * members before Execute throws NullReferenceException, except Locate, which returns false. The
 * cursor is released when Execute runs again or in the finalizer.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;

namespace Garverio.OLE.HotelAutomationWrap
{
    public abstract class QueryOLEObj : BaseOLEObject
    {
        Hotel.HotelAutomation _haInstance;
        HotelDBType _dbType;
        Hotel.QuerySQL _qry;
        string _sql;

        public QueryOLEObj(Hotel.HotelAutomation haInstance, HotelDBType dbType, string sql)
        {
            this._haInstance = haInstance;
            this._dbType = dbType;
            this._qry = null;
            this._sql = sql;
        }

        public QueryOLEObj(HotelAutomationObj haObj, HotelDBType dbType, string sql)
        {
            // The instance is read now, so the HotelAutomationObj must already be connected, and a
            // later reconnect is not seen by this query.
            this._haInstance = haObj.HotelAutomationInstance;
            this._dbType = dbType;
            this._qry = null;
            this._sql = sql;
        }

        ~QueryOLEObj()
        {
            if (this._qry != null && Marshal.IsComObject(this._qry))
                Marshal.ReleaseComObject(this._qry);

            this._qry = null;
        }

        public bool Locate(string keyField, object keyValue)
        {
            bool res;
            if (this._qry != null)
            {
                try
                {
                    res = this._qry.Locate(keyField, keyValue);
                }
                catch (Exception ex)
                {
                    // Only the message is carried over; the original exception type and stack
                    // trace are dropped.
                    throw new Exception(ex.Message);
                }
            }
            else
                return false;

            return res;
        }

        public void Execute()
        {
            // A query executed again releases the results of the previous run.
            if (this._qry != null && Marshal.IsComObject(this._qry))
                Marshal.ReleaseComObject(this._qry);
            switch (this._dbType)
            {
                case HotelDBType.Azienda:
                    this._qry = this._haInstance.get_QuerySQL(this._sql);
                    break;
                case HotelDBType.Config:
                    this._qry = this._haInstance.get_CfgQuerySQL(this._sql);
                    break;
                default:
                    // Reached only by a HotelDBType outside its two named values, such as one cast
                    // from an int.
                    throw new Exception(Properties.ResourcesData.ERR_DB_OPERATION_NOTALLOWED + " - QueryObj.Execute() - " + this._dbType.ToString());
            }
        }

        public void First()
        {
            this._qry.First();
        }

        public void Next()
        {
            this._qry.Next();
        }

        public bool Bof()
        {
            return this._qry.Bof;
        }

        public bool Eof()
        {
            return this._qry.Eof;
        }

        public int RecordCount()
        {
            return this._qry.RecordCount;
        }

        public string GetFieldValue(string fieldName, string defValue)
        {
            object val = this._qry[fieldName];
            // Only null gives defValue here; an empty field comes back as "".
            return (val != null)? Convert.ToString(val) : defValue;
        }

        public int GetFieldValue(string fieldName, int defValue)
        {
            object val = this._qry[fieldName];
            // Null or blank fields give defValue: "  " gives defValue and "42" gives 42, while
            // text that is not a number throws from Convert.
            return (val != null && Convert.ToString(val).Trim() != "")? Convert.ToInt32(val) : defValue;
        }

        public double GetFieldValue(string fieldName, double defValue)
        {
            object val = this._qry[fieldName];

            return (val != null && Convert.ToString(val).Trim() != "") ? Convert.ToDouble(val) : defValue;
        }

        public double GetFieldValue(string fieldName, double defValue, int nDecimals)
        {
            // Math.Round with no mode rounds halves to even, so 2.5 with 0 decimals gives 2.
            return Math.Round(GetFieldValue(fieldName, defValue), nDecimals);
        }

        /// <summary>
        /// Any other type, converted from the field's value. Declared here beside the typed
        /// overloads, so that those keep winning for their types.
        /// </summary>
        public T GetFieldValue<T>(string fieldName, T defValue)
        {
            object val = this._qry[fieldName];
            // Only null gives defValue; a value that ChangeType cannot convert throws.
            return (val != null) ? (T)Convert.ChangeType(val, typeof(T)) : defValue;
        }

        public decimal GetFieldValue(string fieldName, decimal defValue)
        {
            object val = this._qry[fieldName];
            return (val != null && Convert.ToString(val).Trim() != "") ? Convert.ToDecimal(val) : defValue;
        }
    }
}
