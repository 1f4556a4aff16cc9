/*
 * Checks the automation wrapper's read paths against the demo data loaded by the fixture. It
 * covers company context and the configuration database, generic queries walked row by row with
 * typed defaults, updates and unlocking, stored parameters, allowed terminals, map zones and
 * destinations, and files kept in the database. All tests use the fixture's shared connection
 * except the one that needs a failing connection. The expected numbers and names come from the
 * demo data, so changing that data changes these tests.
 */
using System;
using System.Linq;
using Garverio.OLE;
using Garverio.OLE.HotelAutomationWrap;
using Garverio.Utils;
using Xunit;

namespace Garverio.LaserSol.Tests
{
    [Collection("Hotel")]
    public class HotelQueryTests
    {
        private readonly HotelFixture _hotel;

        public HotelQueryTests(HotelFixture hotel)
        {
            _hotel = hotel;
        }

        [Fact]
        public void ConnectsAndReadsTheCompanyContext()
        {
            var ha = _hotel.Ha;
            Assert.True(ha.Connected);
            Assert.Equal(Environment.GetEnvironmentVariable("HOTEL_COMPANY"), ha.GetCurrentCompanyDBName());
            Assert.Equal(DateTime.Today, ha.GetCurrentDate());
            Assert.Equal(901, ha.GetCurrentCoverCharge());
            Assert.Equal(2, ha.GetDefaultPriceList(7));
            // HotelDBType.Config points the query at the configuration database, where a company
            // has a row in AZIENDE keyed by its database name.
            var query = new GenericOLEQuery(ha, HotelDBType.Config, "SELECT * FROM AZIENDE WHERE NOME = '" + ha.GetCurrentCompanyDBName() + "' ");
            query.Open();
            Assert.Equal("Trattoria Demo S.r.l.", query.GetFieldValue("RAGSOC", ""));
            Assert.Equal("demo", ha.GetCurrentCompanyDBPassword());
        }

        [Fact]
        public void ConnectFailsWhenTheServerCannotBeReached()
        {
            string connection = Environment.GetEnvironmentVariable("HOTEL_CONNECTION");
            // This test shows that ConnectToServer reads HOTEL_CONNECTION when it runs. Port 1
            // with a two-second timeout makes the attempt fail quickly. The finally block puts the
            // real value back so that later Connect calls reach the server.
            Environment.SetEnvironmentVariable("HOTEL_CONNECTION", "Server=127.0.0.1;Port=1;User ID=root;Connection Timeout=2");
            try
            {
                var ha = new HotelAutomationObj();
                Assert.False(ha.ConnectToServer());
                Assert.False(ha.Connected);
            }
            finally
            {
                Environment.SetEnvironmentVariable("HOTEL_CONNECTION", connection);
            }
        }

        [Fact]
        public void QueryWithRowsWalksThemAndQueryWithNoneGivesTheDefaults()
        {
            var query = new GenericOLEQuery(_hotel.Ha, "SELECT t.CODICE, t.POSIZIONE, mt.ORAOCCUPAZ AS MASTER_ORAOCCUPAZ FROM TAVOLI t " +
                "LEFT JOIN TAVOLI mt ON mt.CODICE = t.TAVPRINC WHERE t.CODICE > 0 AND t.CODICE <> 99 ORDER BY t.CODICE ");
            query.Open();
            // Open leaves the query on its first row, so Bof is true and the first table's fields
            // can be read before Next. The lowercase "posizione" is found as well.
            Assert.True(query.Bof());
            Assert.Equal("T1", query.GetFieldValue<string>("posizione", ""));
            // A null from the LEFT JOIN comes back as the given default "-".
            Assert.Equal("-", query.GetFieldValue("MASTER_ORAOCCUPAZ", "-"));
            int rows = 0;
            while (!query.Eof())
            {
                rows++;
                query.Next();
            }
            Assert.Equal(10, rows);
            Assert.Equal(10, query.RecordCount());
            // Once Next has passed the last row, Eof is true and reads return the default, here
            // -1.
            Assert.Equal(-1, query.GetFieldValue("CODICE", -1));

            var empty = new GenericOLEQuery(_hotel.Ha, "SELECT CODICE FROM TAVOLI WHERE CODICE = 12345");
            empty.Open();
            Assert.True(empty.Bof() && empty.Eof());
            // With no row, Bof and Eof are both true, and the type of the default picks the result
            // type: an int default gives -5 and a string default gives "x".
            Assert.Equal(-5, empty.GetFieldValue("CODICE", -5));
            Assert.Equal("x", empty.GetFieldValue("CODICE", "x"));

            // A number followed at once by a keyword, as GetOrderPrice builds it.
            var price = new GenericOLEQuery(_hotel.Ha, "SELECT lp.PREZZO FROM LISTINIPIATTI lp WHERE lp.CODICEPIATTO = 201AND lp.CODICELISTINO = 2");
            price.Open();
            Assert.Equal(9M, price.GetFieldValue("PREZZO", 0M));

            // SelectOLEQuery builds its query from a table name and a list of conditions. The
            // first matching row here is plate 103.
            var soldOut = new SelectOLEQuery(_hotel.Ha, "PIATTI", new[] { "ESAURITO = 'S' ", "OBSOLETO <> 'S' " });
            soldOut.Open();
            Assert.Equal(103, soldOut.GetFieldValue("CODICE", 0));
        }

        [Fact]
        public void UpdateChangesTheDatabase()
        {
            _hotel.Execute("UPDATE TAVOLI t SET t.LOCKEDBY = 'Mario', t.STATO = 1 WHERE t.CODICE = 10");
            Assert.Equal("Mario", _hotel.Value("SELECT LOCKEDBY FROM TAVOLI WHERE CODICE = 10"));
            // UnlockTable clears the LOCKEDBY value set by the update above, so the column reads
            // back as null.
            _hotel.Ha.UnlockTable(10, false);
            Assert.Null(_hotel.Value("SELECT LOCKEDBY FROM TAVOLI WHERE CODICE = 10"));
        }

        [Fact]
        public void ParametersAreReadByKind()
        {
            var ha = _hotel.Ha;
            Assert.True(ha.GetHABoolParameter("R_GestioneCoperto"));
            // The second argument is the default for a missing parameter. A stored false wins over
            // the default true, while "NonEsiste" returns its default.
            Assert.False(ha.GetHABoolParameter("R_CardObbligatoria", true));
            Assert.True(ha.GetHABoolParameter("NonEsiste", true));
            Assert.Equal(901, ha.GetHAIntParameter("R_CodCoperto"));
            Assert.Equal(7, ha.GetHAIntParameter("NonEsiste", 7));
            Assert.Equal("x", ha.GetHAStringParameter("7Ext_Rc_HostIP", "x"));
        }

        [Fact]
        public void AllowedTerminalsAreTheHandheldsRegisteredForTheType()
        {
            // The Mfe type returns the three handhelds 1001, 1002 and 1003, and no terminal is
            // registered as ttCassa.
            Assert.Equal(new[] { "1001", "1002", "1003" }, _hotel.Ha.AllowedTerminals(GeriTerminalType.Mfe));
            Assert.Empty(_hotel.Ha.AllowedTerminals(GeriTerminalType.ttCassa));
        }

        [Fact]
        public void MapZonesAndDestinations()
        {
            var zones = _hotel.Ha.GetMapObject().GetMapZoneList();
            Assert.Equal(new[] { "Sala", "Terrazza" }, zones.Select(z => z.GetDescription()));
            Assert.Equal(2, _hotel.Ha.GetTableZone(7));
            // A table code with no zone gives -1 rather than an error.
            Assert.Equal(-1, _hotel.Ha.GetTableZone(555));
            Assert.StartsWith("1,1;2,1;", _hotel.Ha.GetMapObjectString());
            var destinations = _hotel.Ha.GetDestinations();
            Assert.Equal(3, destinations.GetCount());
            Assert.Equal("Cucina", destinations.GetItem(0).GetDescription());
            Assert.Equal(GeriDestinationType.tdCassa, destinations.GetItem(2).GetDestinationType());
        }

        [Fact]
        public void StoredFileIsReadAsHex()
        {
            // GetDBFileEx returns the stored file as a hex string, which HexStringToString turns
            // back into text. A name with no stored file gives an empty string.
            string text = _hotel.Ha.GetDBFileEx(AppDefinitions.EXPCATEGORIES_FILENAME).HexStringToString();
            Assert.StartsWith("1;1;1" + Environment.NewLine + "2;2;1" + Environment.NewLine, text);
            Assert.Equal("", _hotel.Ha.GetDBFileEx("missing.txt").HexStringToString());
        }
    }
}
