using System;
using System.Collections.Generic;
using System.Linq;

namespace Rapr.Utils
{
    /// <summary>
    /// What the whole driver-store listing says about one of its entries. The static members use
    /// the entry alone.
    /// </summary>
    public class DriverInsights
    {
        private readonly List<DriverStoreEntry> entries;

        public DriverInsights(IEnumerable<DriverStoreEntry> entries)
        {
            this.entries = entries.ToList();
        }

        /// <summary>
        /// Returns the newest entry of the same driver (same INF name and provider) when it is
        /// newer than <paramref name="entry"/> by version, then date; otherwise null.
        /// </summary>
        public DriverStoreEntry GetNewerVersion(DriverStoreEntry entry)
        {
            DriverStoreEntry newest = entries
                .Where(other => SameText(other.DriverInfName, entry.DriverInfName)
                    && SameText(other.DriverPkgProvider, entry.DriverPkgProvider))
                .OrderByDescending(other => other.DriverVersion)
                .ThenByDescending(other => other.DriverDate)
                .FirstOrDefault();
            return newest != null && IsNewer(newest, entry) ? newest : null;
        }

        public bool IsOldVersion(DriverStoreEntry entry)
        {
            return GetNewerVersion(entry) != null;
        }

        /// <summary>
        /// True when no entry of the same package (same published name) names a device.
        /// </summary>
        public bool HasNoDevice(DriverStoreEntry entry)
        {
            return string.IsNullOrEmpty(entry.DeviceName)
                && !entries.Any(other => SameText(other.DriverPublishedName, entry.DriverPublishedName)
                    && !string.IsNullOrEmpty(other.DeviceName));
        }

        public static bool IsBootCritical(DriverStoreEntry entry)
        {
            return entry.BootCritical;
        }

        public static bool IsExtension(DriverStoreEntry entry)
        {
            return entry.DriverExtensionId != Guid.Empty;
        }

        private static bool IsNewer(DriverStoreEntry candidate, DriverStoreEntry entry)
        {
            // A null version compares lower than any version.
            int byVersion = Comparer<Version>.Default.Compare(candidate.DriverVersion, entry.DriverVersion);
            return byVersion > 0 || (byVersion == 0 && candidate.DriverDate > entry.DriverDate);
        }

        private static bool SameText(string first, string second)
        {
            return string.Equals(first, second, StringComparison.OrdinalIgnoreCase);
        }
    }
}
