/*
 * Holds the values read for one driver package as settable properties. The static GetBytesReadable
 * turns a byte count into a short size string by stepping through the SizeUnits table.
 */
using System;
using System.Globalization;

namespace Rapr.Utils
{
    /// <summary>
    /// One driver package of the driver-store listing.
    /// </summary>
    public class DriverStoreEntry
    {
        /// <summary>
        /// Ordered from smallest to largest; division stops at the last unit, so larger sizes stay
        /// in TB.
        /// </summary>
        private static readonly string[] SizeUnits = { "B", "KB", "MB", "GB", "TB" };

        public string DriverInfName { get; set; }

        public string DriverPublishedName { get; set; }

        public string DriverPkgProvider { get; set; }

        public string DriverClass { get; set; }

        public string DriverSignerName { get; set; }

        public string DeviceId { get; set; }

        public string DeviceName { get; set; }

        public string DriverFolderLocation { get; set; }

        public Version DriverVersion { get; set; }

        public DateTime DriverDate { get; set; }

        public DateTime? InstallDate { get; set; }

        public long DriverSize { get; set; }

        /// <summary>
        /// Null when not known, which counts as present.
        /// </summary>
        public bool? DevicePresent { get; set; }

        public Guid DriverExtensionId { get; set; }

        public bool BootCritical { get; set; }

        public static string GetBytesReadable(long bytes)
        {
            // Units are 1024-based; the value keeps at most two decimals.
            double value = bytes;
            int unit = 0;
            // Example: 1536 divides once to 1.5, giving "1.5 KB"; zero, negative and sub-1024
            // values stay in B.
            while (value >= 1024 && unit < SizeUnits.Length - 1)
            {
                value /= 1024;
                unit++;
            }

            // Uses the current culture, so the decimal separator follows the user's locale.
            return value.ToString("0.##", CultureInfo.CurrentCulture) + " " + SizeUnits[unit];
        }
    }
}
