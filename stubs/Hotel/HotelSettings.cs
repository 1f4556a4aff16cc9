// Stand-in for the Hotel management program: its settings, read from the environment
// (HOTEL_CONNECTION, HOTEL_CONFIGDATABASE, HOTEL_COMPANY, HOTEL_SPOOL) or from Hotel.cfg beside
// Hotel.exe.
using System;
using System.Collections.Generic;
using System.IO;

namespace Hotel
{
    internal static class HotelSettings
    {
        private static readonly Dictionary<string, string> FileValues = Load();

        private static Dictionary<string, string> Load()
        {
            var values = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            string path = Path.Combine(Path.GetDirectoryName(typeof(HotelSettings).Assembly.Location), "Hotel.cfg");
            if (File.Exists(path))
            {
                foreach (string line in File.ReadAllLines(path))
                {
                    int sep = line.IndexOf('=');
                    if (!line.StartsWith("#") && sep > 0)
                        values[line.Substring(0, sep).Trim()] = line.Substring(sep + 1).Trim();
                }
            }
            return values;
        }

        private static string Get(string key, string defaultValue)
        {
            string value = Environment.GetEnvironmentVariable("HOTEL_" + key.ToUpperInvariant());
            if (string.IsNullOrEmpty(value) && !FileValues.TryGetValue(key, out value))
                value = defaultValue;
            return value;
        }

        public static string Connection => Get("Connection", "Server=127.0.0.1;Port=3307;User ID=root;Password=");
        public static string ConfigDatabase => Get("ConfigDatabase", "HOTEL_CONFIG");
        public static string Company => Get("Company", "DEMO");

        public static string SpoolDir
        {
            get
            {
                string dir = Get("Spool", "spool");
                if (!Path.IsPathRooted(dir))
                    dir = Path.Combine(Path.GetDirectoryName(typeof(HotelSettings).Assembly.Location), dir);
                Directory.CreateDirectory(dir);
                return dir;
            }
        }
    }
}
