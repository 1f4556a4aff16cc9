/*
 * Keeps a process-wide, two-way mapping between strings and integer ids, all guarded by one
 * reader-writer lock. AddString assigns ids, and GetStringID turns text into its id if one exists.
 * GetKeyValuePairs lists every pair and rebuilds the id-to-text map that GetDescription reads.
 * GetKeyValuePairs must therefore run after new strings are added before GetDescription can
 * resolve their ids.
 */
using System;
using System.Collections.Generic;

namespace Garverio.LaserSol
{
    /// <summary>
    /// Represents the cache that maps text values to numeric ids
    /// </summary>
    public class StringManager
    {
        #region Singleton Pattern

        /// <summary>
        /// The private instance
        /// </summary>
        private static StringManager _instance = new StringManager();
        #endregion
        #region Private Members
        /// <summary>
        /// The internal lock
        /// </summary>
        private object _lock = new object();
        /// <summary>
        /// The slim lock
        /// </summary>
        private readonly System.Threading.ReaderWriterLockSlim _slimLock = new System.Threading.ReaderWriterLockSlim();
        /// <summary>
        /// The strings
        /// </summary>
        private Dictionary<string, int> _strings = new Dictionary<string, int>();
        /// <summary>
        /// Maps ids back to text; it is filled only by GetKeyValuePairs, so it reflects the strings
        /// as of that method's last call.
        /// </summary>
        private Dictionary<int, string> _reverseStrings = new Dictionary<int, string>();
        #endregion
        #region Constructors

        /// <summary>
        /// Initializes the new instance of the <see cref="StringManager" /> class.
        /// </summary>
        private StringManager()
        {
        }
        #endregion
        #region Public Properties
        /// <summary> 
        /// Gets the StringManager instance.
        /// </summary>
        /// <value> 
        /// A <see cref="StringManager" /> instance.
        /// </value>
        public static StringManager Instance
        {
            get
            {
                if (_instance == null) _instance = new StringManager();
                return _instance;
            }
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// Empties both maps under the write lock, so later AddString calls restart ids at 1.
        /// </summary>
        public void Clear()
        {
            _slimLock.EnterWriteLock();
            try
            {
                _strings.Clear();
                _reverseStrings.Clear();
            }
            finally
            {
                _slimLock.ExitWriteLock();
            }
        }

        /// <summary>
        /// Adds the string.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <returns></returns>
        public int AddString(string value)
        {
            if (value == null) throw new ArgumentNullException("value null");
            _slimLock.EnterWriteLock();
            try
            {
                // Ids count up from 1 in insertion order: with "a" and "b" stored, a new "c" gets
                // 3. Entries leave only all at once through Clear, so Count + 1 never repeats a
                // live id, and a duplicate value just returns its existing id.
                if (!_strings.ContainsKey(value)) _strings.Add(value, _strings.Count + 1);
                return _strings[value];
            }
            finally
            {
                _slimLock.ExitWriteLock();
            }
        }
        public object GetStringID(string value)
        {
            if (value == null) throw new ArgumentNullException("value null");
            _slimLock.EnterReadLock();
            try
            {
                // Known text yields its boxed int id; unknown text comes back unchanged, and
                // GetDescription accepts either result.
                return _strings.ContainsKey(value) ? (object)_strings[value] : (object)value;
            }
            finally
            {
                _slimLock.ExitReadLock();
            }
        }
        public List<KeyValuePair<int, string>> GetKeyValuePairs()
        {
            // Takes the write lock because the reverse map is rebuilt here, not only read.
            _slimLock.EnterWriteLock();
            List<KeyValuePair<int, string>> o = new List<KeyValuePair<int, string>>();
            this._reverseStrings.Clear();
            try
            {
                foreach (var key in _strings.Keys)
                {
                    o.Add(new KeyValuePair<int, string>(_strings[key],key));
                    // Rebuilding from scratch keeps the reverse map matching _strings after any
                    // adds or a Clear.
                    _reverseStrings.Add(_strings[key], key);
                }

                return o;
            }
            finally
            {
                _slimLock.ExitWriteLock();
            }
        }
        public string GetDescription(object textOrId)
        {
            _slimLock.EnterReadLock();
            try
            {
                if (textOrId is string) return textOrId as string;
                if (textOrId is int)
                {
                    int id = (int)textOrId;
                    // An id added after the last GetKeyValuePairs call is not in the reverse map,
                    // so it yields an empty string.
                    if (_reverseStrings.ContainsKey(id)) return _reverseStrings[id];
                    else return string.Empty;
                }
            }
            finally
            {
                _slimLock.ExitReadLock();
            }
            // Reached only for null or a type other than string or int, where the as-cast gives
            // null.
            return textOrId as string;
        }
        #endregion
    }
}
