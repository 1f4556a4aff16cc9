// Stand-in for the Hotel management program: its databases on MariaDB (MySqlConnector). Results
// are read into memory, so no caller holds a connection.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using MySqlConnector;

namespace Hotel
{
    internal class ResultSet
    {
        public string[] Columns = new string[0];
        public List<object[]> Rows = new List<object[]>();
    }

    internal static class HotelDatabase
    {
        private static readonly Regex NumberThenKeyword = new Regex(@"(?<![\w.])(\d+)(?=(AND|OR|ORDER|GROUP|WHERE)\b)", RegexOptions.IgnoreCase);
        private static readonly object CreateLock = new object();
        private static bool _created;

        public static string CompanyDatabase => HotelSettings.Company;
        public static string ConfigDatabase => HotelSettings.ConfigDatabase;

        /// <summary>
        /// The Hotel's dialect reads a number followed at once by a keyword ("12AND") as two
        /// tokens; MariaDB does not, so the tokens are separated outside string literals.
        /// </summary>
        public static string SeparateTokens(string sql)
        {
            string[] parts = sql.Split('\'');
            for (int i = 0; i < parts.Length; i += 2)
                parts[i] = NumberThenKeyword.Replace(parts[i], "$1 ");
            return string.Join("'", parts);
        }

        private static MySqlConnection Open(string database)
        {
            var builder = new MySqlConnectionStringBuilder(HotelSettings.Connection);
            if (database != null)
                builder.Database = database;
            builder.CharacterSet = "utf8mb4";
            builder.NoBackslashEscapes = true;
            var connection = new MySqlConnection(builder.ConnectionString);
            connection.Open();
            return connection;
        }

        private static MySqlCommand Command(MySqlConnection connection, string sql, object[] parameters)
        {
            var command = new MySqlCommand(sql, connection);
            for (int i = 0; i < parameters.Length; i++)
                command.Parameters.AddWithValue("@p" + i, parameters[i] ?? DBNull.Value);
            return command;
        }

        /// <summary>Runs a statement; values go as @p0, @p1, ...</summary>
        public static ResultSet Query(string database, string sql, params object[] parameters)
        {
            var result = new ResultSet();
            using (var connection = Open(database))
            using (var command = Command(connection, sql, parameters))
            using (var reader = command.ExecuteReader())
            {
                result.Columns = new string[reader.FieldCount];
                for (int i = 0; i < reader.FieldCount; i++)
                    result.Columns[i] = reader.GetName(i);
                while (reader.Read())
                {
                    var row = new object[reader.FieldCount];
                    for (int i = 0; i < row.Length; i++)
                        row[i] = reader.IsDBNull(i) ? null : reader.GetValue(i);
                    result.Rows.Add(row);
                }
            }
            return result;
        }

        public static int Execute(string database, string sql, params object[] parameters)
        {
            using (var connection = Open(database))
            using (var command = Command(connection, sql, parameters))
                return command.ExecuteNonQuery();
        }

        /// <summary>Runs an INSERT and gives the id it generated.</summary>
        public static int Insert(string database, string sql, params object[] parameters)
        {
            using (var connection = Open(database))
            using (var command = Command(connection, sql, parameters))
            {
                command.ExecuteNonQuery();
                return (int)command.LastInsertedId;
            }
        }

        public static object Scalar(string database, string sql, params object[] parameters)
        {
            var result = Query(database, sql, parameters);
            return result.Rows.Count > 0 ? result.Rows[0][0] : null;
        }

        private static string ReadResource(string name)
        {
            using (var stream = typeof(HotelDatabase).Assembly.GetManifestResourceStream(name))
            using (var reader = new StreamReader(stream, Encoding.UTF8))
                return reader.ReadToEnd();
        }

        /// <summary>
        /// Creates both databases with their schema, and loads the demo data into an empty one.
        /// </summary>
        public static void EnsureCreated()
        {
            lock (CreateLock)
            {
                if (_created)
                    return;
                Create(ConfigDatabase, "schema-config.sql", "demo-config.txt", "AZIENDE");
                Create(CompanyDatabase, "schema-company.sql", "demo-company.txt", "ANAGRAF");
                _created = true;
            }
        }

        private static void Create(string database, string schema, string demo, string probeTable)
        {
            Execute(null, "CREATE DATABASE IF NOT EXISTS `" + database.Replace("`", "") + "` CHARACTER SET utf8mb4");
            foreach (string statement in ReadResource(schema).Split(';'))
            {
                if (statement.Trim().Length > 0)
                    Execute(database, statement);
            }
            if (Convert.ToInt32(Scalar(database, "SELECT COUNT(*) FROM " + probeTable)) == 0)
                LoadData(database, ReadResource(demo).Replace("{COMPANY}", CompanyDatabase));
        }

        /// <summary>
        /// Data file: "TABLE: COL|COL|..." starts a table, each following line is one row of
        /// values separated by '|'; an empty value is NULL; lines starting with # are comments.
        /// </summary>
        private static void LoadData(string database, string data)
        {
            string insert = null;
            foreach (string rawLine in data.Split('\n'))
            {
                string line = rawLine.TrimEnd('\r');
                if (line.Trim().Length == 0 || line.StartsWith("#"))
                    continue;
                int colon = line.IndexOf(':');
                if (colon > 0 && line.IndexOf('|') > colon && Regex.IsMatch(line.Substring(0, colon), "^[A-Z_]+$"))
                {
                    string[] columns = line.Substring(colon + 1).Trim().Split('|');
                    var names = new List<string>();
                    for (int i = 0; i < columns.Length; i++)
                        names.Add("@p" + i);
                    insert = "INSERT INTO " + line.Substring(0, colon) + " (" + string.Join(",", columns) + ") VALUES (" + string.Join(",", names) + ")";
                    continue;
                }
                string[] values = line.Split('|');
                var parameters = new object[values.Length];
                for (int i = 0; i < values.Length; i++)
                    parameters[i] = values[i].Length == 0 ? null : values[i];
                Execute(database, insert, parameters);
            }
        }
    }
}
