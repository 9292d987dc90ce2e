using System;
using Windows.ApplicationModel;
using Windows.Security.ExchangeActiveSyncProvisioning;
using Windows.System.Profile;

namespace ElreTro
{
    /// <summary>
    /// What the device and package tell of themselves, for diagnostics and the submission
    /// parameters.
    /// </summary>
    public static class SystemInfoEstimate
    {
        public static string AppPackageVersion
        {
            get
            {
                PackageVersion v = Package.Current.Id.Version;
                return v.Major + "." + v.Minor + "." + v.Build + "." + v.Revision;
            }
        }

        /// <summary>
        /// The device family version packs the four parts into 16 bits each, e.g. 10.0.22621.0.
        /// </summary>
        public static string WindowsVersion
        {
            get
            {
                ulong v = ulong.Parse(AnalyticsInfo.VersionInfo.DeviceFamilyVersion);
                return (v >> 48) + "." + ((v >> 32) & 0xFFFF) + "." + ((v >> 16) & 0xFFFF) + "." + (v & 0xFFFF);
            }
        }

        public static string DeviceManufacturer
        {
            get { return new EasClientDeviceInformation().SystemManufacturer; }
        }

        public static string DeviceModel
        {
            get { return new EasClientDeviceInformation().SystemProductName; }
        }

        public static string ProcessorArchitecture
        {
            get { return Package.Current.Id.Architecture.ToString(); }
        }
    }
}
