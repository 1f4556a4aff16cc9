namespace Garverio.OLE.HotelAutomationWrap
{
    /// <summary>A query on the company database, or on the one given.</summary>
    public class GenericOLEQuery : QueryOLEObj
    {
        public GenericOLEQuery(HotelAutomationObj haObj, string sql)
            : base(haObj, HotelDBType.Azienda, sql)
        {
        }

        public GenericOLEQuery(HotelAutomationObj haObj, HotelDBType dbType, string sql)
            : base(haObj, dbType, sql)
        {
        }

        /// <summary>Runs the query; the result is on its first row.</summary>
        public void Open()
        {
            Execute();
        }
    }

    /// <summary>A statement that changes the company database (UPDATE), run by Execute.</summary>
    public class ExecuteOLEQuery : QueryOLEObj
    {
        public ExecuteOLEQuery(HotelAutomationObj haObj, string sql)
            : base(haObj, HotelDBType.Azienda, sql)
        {
        }
    }

    /// <summary>SELECT * of a table with conditions joined by AND.</summary>
    public class SelectOLEQuery : GenericOLEQuery
    {
        public SelectOLEQuery(HotelAutomationObj haObj, string tableName, string[] conditions)
            : base(haObj, OLEUtils.BuildSelectSQL(tableName, conditions))
        {
        }
    }
}
