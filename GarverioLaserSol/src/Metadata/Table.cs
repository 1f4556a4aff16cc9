/*
 * Holds a table's id, description, empty flag, zone id and master table id, each settable after
 * construction. CurrentBillRef starts as an empty string rather than null. The -1 initializer of
 * _masterTableId is replaced by the constructor argument, since the only constructor sets it.
 * OLETest builds tables with empty set to true and zone and master id 0.
 */
using System;

namespace Garverio.LaserSol.Metadata
{
    public class Table : BaseObject
    {
        private int _id;
        private string _description;
        private bool _empty;
        private int _zoneId;
        private int _masterTableId = -1;

        #region Constructor
        public Table(int id, string description, bool empty, int zoneId, int masterTableId)
        {
            _id = id;
            _description = description;
            _empty = empty;
            _zoneId = zoneId;
            _masterTableId = masterTableId;
            CurrentBillRef = String.Empty;
        }
        #endregion

        #region Properties
        public int Id
        {
            get { return _id; }
            set { _id = value; }
        }

        public string CurrentBillRef { get; set; }

        public string Description
        {
            get { return _description; }
            set { _description = value; }
        }

        public bool Empty
        {
            get { return _empty; }
            set { _empty = value; }
        }

        public int ZoneId
        {
            get { return _zoneId; }
            set { _zoneId = value; }
        }

        public int MasterTableId
        {
            get { return _masterTableId; }
            set { _masterTableId = value; }
        }
        #endregion
    }
}
