using System;

namespace Garverio.LaserSol
{
    /// <summary>
    /// Holds four integer checksum values set in the constructor: data and resources, each on the
    /// app side and the device side. ChecksumAttribute carries a single flag, given when it is
    /// applied, that states whether the marked member counts toward a checksum. All properties and
    /// the flag stay writable after construction.
    /// </summary>
    public class DeviceChecksum
    {
        public DeviceChecksum(int appData, int deviceData, int appResources, int deviceResources)
        {
            this.AppData = appData;
            this.DeviceData = deviceData;
            this.AppResources = appResources;
            this.DeviceResources = deviceResources;
        }

        public int AppData
        {
            get;
            set;
        }

        public int DeviceData
        {
            get;
            set;
        }

        public int AppResources
        {
            get;
            set;
        }

        public int DeviceResources
        {
            get;
            set;
        }
    }

    // attribute to flag calculation of checksum
    public class ChecksumAttribute : Attribute
    {
        public bool Checksum;
        public ChecksumAttribute(bool usedForChecksum)
        {
            this.Checksum = usedForChecksum;
        }
    }
}
