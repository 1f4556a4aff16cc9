/*
 * Runs the Hotel server for the whole test assembly. The constructor drops the configuration and
 * company databases named in the environment, starts Hotel.exe under mono, waits for its first
 * output line to report it ready, and connects one automation object that every test in the
 * "Hotel" collection shares. Tests run one at a time, so no two tests touch the single server, its
 * tables or the process environment at once. Helpers read or change the company database through
 * the wrapper, reset the tables and place a standard order, and Dispose kills the server.
 */
using System;
using System.Diagnostics;
using System.IO;
using Garverio.OLE;
using Garverio.OLE.HotelAutomationWrap;
using MySqlConnector;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Garverio.LaserSol.Tests
{
    /// <summary>
    /// Starts the Hotel server on fresh databases (the demo data), as the README does, and stops it
    /// at the end. Settings come from the environment that test.sh sets.
    /// </summary>
    public class HotelFixture : IDisposable
    {
        private readonly Process _server;

        public HotelFixture()
        {
            Assert.True(Environment.GetEnvironmentVariable("HOTEL_CONNECTION") != null, "HOTEL_CONNECTION not set: run the tests with test.sh");
            using (var connection = new MySqlConnection(Environment.GetEnvironmentVariable("HOTEL_CONNECTION")))
            {
                // Both databases are dropped before Hotel.exe starts, so the server finds none and
                // builds them again. Dropping them after the start would delete what the running
                // server uses.
                connection.Open();
                foreach (string db in new[] { "HOTEL_CONFIGDATABASE", "HOTEL_COMPANY" })
                    new MySqlCommand("DROP DATABASE IF EXISTS `" + Environment.GetEnvironmentVariable(db) + "`", connection).ExecuteNonQuery();
            }
            string dir = AppDomain.CurrentDomain.BaseDirectory;
            _server = Process.Start(new ProcessStartInfo("mono", "\"" + Path.Combine(dir, "Hotel.exe") + "\"")
            {
                WorkingDirectory = dir, UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true
            });
            // ReadLine blocks until the server prints its first line. It gives null if the process
            // ends first, and then the standard error text becomes the assertion message.
            string line = _server.StandardOutput.ReadLine();
            Assert.Contains("ready", line ?? "Hotel.exe ended: " + _server.StandardError.ReadToEnd());
            Ha = Connect();
        }

        public HotelAutomationObj Ha { get; }

        public static string SpoolDir => Environment.GetEnvironmentVariable("HOTEL_SPOOL");

        public static HotelAutomationObj Connect()
        {
            var ha = new HotelAutomationObj();
            Assert.True(ha.ConnectToServer());
            return ha;
        }

        /// <summary>The first value of a query on the company database, through the wrapper.</summary>
        public string Value(string sql)
        {
            var query = new GenericOLEQuery(Ha, sql);
            query.Open();
            // When the result has no rows, no column name is parsed and the null default is asked
            // for, in the same way an empty query returns its default.
            return query.GetFieldValue(query.Eof() ? "" : FirstColumn(sql), (string)null);
        }

        /// <summary>
        /// Takes the column name from the SELECT text. It uses the word after the first " AS " if
        /// there is one, or else the word starting at index 7, just past "SELECT ". Either word
        /// ends at the next comma or space, and any alias before a dot is dropped. For example,
        /// "SELECT t.CODICE, t.POSIZIONE ..." gives "CODICE", and "SELECT COUNT(*) AS N FROM ..."
        /// gives "N".
        /// </summary>
        private static string FirstColumn(string sql)
        {
            int alias = sql.IndexOf(" AS ");
            int start = alias > 0 ? alias + 4 : 7;
            string column = sql.Substring(start, sql.IndexOfAny(new[] { ',', ' ' }, start) - start);
            return column.Contains(".") ? column.Substring(column.IndexOf('.') + 1) : column;
        }

        public void Execute(string sql)
        {
            new ExecuteOLEQuery(Ha, sql).Execute();
        }

        /// <summary>Every table free, unlinked and unlocked.</summary>
        public void ResetTables()
        {
            // Test class constructors call this, and xUnit builds a new test class instance for
            // each test, so each of those tests starts with no order lines and no table held.
            Execute("DELETE FROM MOVTAV");
            Execute("UPDATE TAVOLI SET ORAOCCUPAZ = NULL, TAVPRINC = NULL, LOCKEDBY = NULL, CCORRENTE = NULL, LCORRENTE = NULL, STATO = 0, AVANZSEQ = 0, PROGRSEQ = 0");
        }

        /// <summary>A confirmed session on the table: Spaghetti with Parmigiano, then Acqua.</summary>
        public TableObj Order(int table, string billRef = "")
        {
            // The session is returned open and confirmed, so the table stays held until the caller
            // passes it to OLEUtils.DestroyTableOleObject, as the session tests do before freeing
            // or moving the table.
            var session = new TableObj(Ha, table);
            session.Open();
            session.Cameriere = 1;
            session.Listino = 1;
            session.AddPlate(0, 201, "Spaghetti al pomodoro", 2, 2, AppDefinitions.DEF_PRICE, PrintLineType.tcNormale, "0", 0, false, billRef, null);
            session.AddPlate(0, 251, "Parmigiano", 2, 2, AppDefinitions.DEF_PRICE, PrintLineType.tcNormale, "0", 0, false, billRef, null);
            // The water line uses tcNoStampa_Attesa, and the session test checks that it is left
            // off the printed ticket while the other two lines appear on it.
            session.AddPlate(0, 401, "Acqua minerale", 1, 1, AppDefinitions.DEF_PRICE, PrintLineType.tcNoStampa_Attesa, "0", 0, false, billRef, null);
            session.Confirm();
            return session;
        }

        public void Dispose()
        {
            if (!_server.HasExited)
                _server.Kill();
        }
    }

    /// <summary>
    /// Binds HotelFixture to the "Hotel" collection, so every test class marked with it shares one
    /// fixture instance, one server process and one connection.
    /// </summary>
    [CollectionDefinition("Hotel")]
    public class HotelCollection : ICollectionFixture<HotelFixture>
    {
    }
}
