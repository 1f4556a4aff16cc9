/*
 * Keeps four checksums for each device, keyed by serial number, and stores them as comma-separated
 * lines in a text file: application data, device data, application resources and device resources.
 * One shared instance guards the dictionary with a single lock, and each setter rewrites the whole
 * file after it changes the dictionary. The app-level setters and resets first reload the file,
 * replacing what is in memory, then update and save. A stored -1 means no value, and the getters
 * also return -1 for a serial with no entry.
 */
using Garverio.LaserSol;
using ORDERMAN.OmanDRV.Hermes;
using System;
using System.Collections.Generic;
using System.IO;

namespace Garverio.LaserSol
{
    public class ChecksumManager
    {
        #region Private Fields
        /// <summary>
        /// A relative name, so the file is resolved against the process's current directory.
        /// </summary>
        private const string _checksumFileName = "Checksum.txt";
        private readonly object _lock = new object();
        private Dictionary<int, DeviceChecksum> _checksums = new Dictionary<int, DeviceChecksum>();
        /// <summary>
        /// Holds -1 until an app checksum is set, and is copied into any entry that a device setter
        /// creates.
        /// </summary>
        private int _appResources = -1;
        private int _appData = -1;
        #endregion

        #region Singleton
        private ChecksumManager() { }
        private static ChecksumManager _instance = new ChecksumManager();

        public static ChecksumManager Instance
        {
            get
            {
                if (_instance == null)
                    _instance = new ChecksumManager();
                return _instance;
            }
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// Creates or updates the entry for this serial, then saves the whole dictionary while
        /// still holding the lock.
        /// </summary>
        public void SetDataChecksum(IHermesDevice device, int dataChecksum)
        {
            if (device == null)
            {
                throw new ArgumentNullException("device is null");
            }

            lock (_lock)
            {
                if (_checksums.ContainsKey(device.SerialNumber) == false)
                {
                    // For example, with _appData 12 and _appResources 7, setting data 40 for
                    // serial 5 saves the line "5,12,40,7,-1".
                    _checksums.Add(device.SerialNumber, new DeviceChecksum(_appData, dataChecksum, _appResources, -1));
                }
                else
                {
                    _checksums[device.SerialNumber].DeviceData = dataChecksum;
                }

                SaveChecksums();
            }
        }
        public void SetResourcesChecksum(IHermesDevice device, int resourcesChecksum)
        {
            if (device == null)
            {
                throw new ArgumentNullException("device is null");
            }

            lock (_lock)
            {
                if (_checksums.ContainsKey(device.SerialNumber) == false)
                {
                    _checksums.Add(device.SerialNumber, new DeviceChecksum(_appData, -1, _appResources, resourcesChecksum));
                }
                else
                {
                    _checksums[device.SerialNumber].DeviceResources = resourcesChecksum;
                }

                SaveChecksums();
            }
        }
        /// <summary>
        /// Stores the value for entries created later, reloads from the file, and changes an entry
        /// only if the serial already exists and its app value differs. Unknown serials are not
        /// added here.
        /// </summary>
        public void SetAppDataChecksum(IHermesDevice device, int appDataChecksum)
        {
            if (device == null)
            {
                throw new ArgumentNullException("device is null");
            }

            lock (_lock)
            {
                _appData = appDataChecksum;
                LoadChecksums();

                if (_checksums.ContainsKey(device.SerialNumber) && _checksums[device.SerialNumber].AppData != appDataChecksum)
                {
                    _checksums[device.SerialNumber].AppData = appDataChecksum;
                    // The recorded device data was paired with the old app value, so it is
                    // cleared. GetDataChecksum then returns -1 until SetDataChecksum records a new
                    // value.
                    _checksums[device.SerialNumber].DeviceData = -1;
                }

                SaveChecksums();
            }
        }
        /// <summary>
        /// Reloads from the file and sets every entry's app data to -1, while leaving the device
        /// data as it is.
        /// </summary>
        public void ResetAppDataChecksum()
        {
            lock (_lock)
            {
                _appData = -1;
                LoadChecksums();

                foreach (DeviceChecksum cs in _checksums.Values)
                {
                    cs.AppData = _appData;
                }
                SaveChecksums();
            }
        }
        /// <summary>
        /// Mirrors SetAppDataChecksum for resources: when the app value changes for a known serial,
        /// its device resources become -1.
        /// </summary>
        public void SetAppResourcesChecksum(IHermesDevice device, int appResourcesChecksum)
        {
            lock (_lock)
            {
                _appResources = appResourcesChecksum;
                LoadChecksums();

                if (_checksums.ContainsKey(device.SerialNumber) && _checksums[device.SerialNumber].AppResources != appResourcesChecksum)
                {
                    _checksums[device.SerialNumber].AppResources = appResourcesChecksum;
                    _checksums[device.SerialNumber].DeviceResources = -1;
                }

                SaveChecksums();
            }
        }
        /// <summary>
        /// Sets every entry's app resources to -1 and leaves the device resources untouched.
        /// </summary>
        public void ResetAppResourcesChecksum()
        {
            lock (_lock)
            {
                _appResources = -1;
                LoadChecksums();

                foreach (DeviceChecksum cs in _checksums.Values)
                {
                    cs.AppResources = _appResources;
                }
                SaveChecksums();
            }
        }
        /// <summary>
        /// Reads only the in-memory dictionary and does not reload the file, so the result reflects
        /// the last load and the changes made since.
        /// </summary>
        public int GetResourcesChecksum(IHermesDevice device)
        {
            if (device == null)
            {
                throw new ArgumentNullException("device is null");
            }

            lock (_lock)
            {
                if (_checksums.ContainsKey(device.SerialNumber))
                {
                    return _checksums[device.SerialNumber].DeviceResources;
                }

                return -1;
            }
        }
        public int GetDataChecksum(IHermesDevice device)
        {
            if (device == null)
            {
                throw new ArgumentNullException("device is null");
            }

            lock (_lock)
            {
                if (_checksums.ContainsKey(device.SerialNumber))
                {
                    return _checksums[device.SerialNumber].DeviceData;
                }

                return -1;
            }
        }
        #endregion

        #region Private Methods
        private void LoadChecksums()
        {
            // Clearing first means the file's contents fully replace the in-memory entries.
            _checksums.Clear();

            if (File.Exists(_checksumFileName) == false)
            {
                // A missing file is created empty and the dictionary stays empty, so the next save
                // has a file to overwrite.
                File.Create(_checksumFileName).Close();
                return;
            }

            try
            {
                using (TextReader tr = new StreamReader(_checksumFileName))
                {
                    string coLn;

                    while ((coLn = tr.ReadLine()) != null)
                    {
                        string[] linepart = coLn.Split(',');
                        // A line without exactly five comma-separated fields is ignored.
                        if (linepart.Length != 5)
                            continue;

                        int serialnum = 0;
                        int appchksum = 0;
                        int chksum = 0;
                        int appresource = 0;
                        int resourcechksum = 0;

                        // If any field is not an integer, the line is skipped. When a serial
                        // appears twice, the first line wins.
                        if (int.TryParse(linepart[0], out serialnum) &&
                            int.TryParse(linepart[1], out appchksum) &&
                            int.TryParse(linepart[2], out chksum) &&
                            int.TryParse(linepart[3], out appresource) &&
                            int.TryParse(linepart[4], out resourcechksum) &&
                            _checksums.ContainsKey(serialnum) == false)
                        {
                            _checksums.Add(serialnum, new DeviceChecksum(appchksum, chksum, appresource, resourcechksum));
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Rethrows with only the original message, so the exception type and stack trace
                // of the cause are lost.
                throw new Exception(string.Format("LoadChecksums Error: {0}", ex.Message));
            }
        }
        /// <summary>
        /// Called only from inside the lock. StreamWriter truncates the file, so the lines written
        /// are exactly the current dictionary entries.
        /// </summary>
        private void SaveChecksums() 
        {
            try
            {
                using (TextWriter checksumFileWriter = new StreamWriter(_checksumFileName))
                {
                    foreach (int key in _checksums.Keys)
                    {
                        DeviceChecksum cs = _checksums[key];
                        checksumFileWriter.WriteLine(string.Format("{0},{1},{2},{3},{4}",
                            key, cs.AppData, cs.DeviceData, cs.AppResources, cs.DeviceResources));
                    }
                }
            }
            catch (Exception ex)
            {
                // Wraps write failures the same way as LoadChecksums, keeping only the message.
                throw new Exception(string.Format("SaveChecksums Error: {0}", ex.Message));
            }
        }
        #endregion
    }
}
