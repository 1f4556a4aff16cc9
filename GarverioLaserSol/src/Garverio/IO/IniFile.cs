/*
 * Reads and writes key=value lines in one file, loading the whole file again on every get and
 * rewriting it on every set, so nothing is cached and edits made by hand are picked up. A file
 * that cannot be read counts as empty; a write error, unlike a read error, reaches the caller.
 * Typed getters parse the stored text, ints in the invariant culture.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

namespace Garverio.IO
{
    /// <summary>
    /// Flat key=value settings file, no sections. A missing file, key or an unreadable value gives
    /// the default; SetValue saves the file at once. Thread-safe.
    /// </summary>
    public class IniFile
    {
        /// <summary>
        /// Serializes reads with the read-modify-write of SetValue within this instance only; other
        /// instances or processes using the same file are not covered.
        /// </summary>
        private readonly object _lock = new object();
        private readonly string _path;

        public IniFile(string path)
        {
            _path = path;
        }

        private Dictionary<string, string> Load()
        {
            var values = new Dictionary<string, string>();
            try
            {
                if (File.Exists(_path))
                {
                    foreach (string line in File.ReadAllLines(_path))
                    {
                        int sep = line.IndexOf('=');
                        // Splits at the first '=' and trims both sides: "Port = COM3" gives Port
                        // and COM3, "a=b=c" gives a and b=c; lines with no key are skipped, and a
                        // later duplicate key wins.
                        if (sep > 0)
                            values[line.Substring(0, sep).Trim()] = line.Substring(sep + 1).Trim();
                    }
                }
            }
            catch
            {
            }
            return values;
        }

        private string Read(string key)
        {
            lock (_lock)
            {
                string value;
                return Load().TryGetValue(key, out value) ? value : null;
            }
        }

        public string GetValue(string key, string defaultValue)
        {
            return Read(key) ?? defaultValue;
        }

        public int GetValue(string key, int defaultValue)
        {
            int value;
            return int.TryParse(Read(key), NumberStyles.Integer, CultureInfo.InvariantCulture, out value) ? value : defaultValue;
        }

        public bool GetValue(string key, bool defaultValue)
        {
            bool value;
            return bool.TryParse(Read(key), out value) ? value : defaultValue;
        }

        public void SetValue(string key, string value)
        {
            lock (_lock)
            {
                var values = Load();
                values[key] = value ?? "";
                var lines = new List<string>();
                foreach (var pair in values)
                    lines.Add(pair.Key + "=" + pair.Value);
                // Rewrites the whole file in the dictionary's enumeration order, so any line that
                // Load skipped is lost.
                File.WriteAllLines(_path, lines);
            }
        }

        public void SetValue(string key, int value)
        {
            SetValue(key, value.ToString(CultureInfo.InvariantCulture));
        }

        public void SetValue(string key, bool value)
        {
            SetValue(key, value.ToString());
        }
    }
}
