/*
 * Tests the grouping rules of DriverInsights, byte size formatting, and the notes that
 * DriverDetailsPanel.GetNotes builds from an entry and its insights. Each case builds a few
 * entries with Entry and compares the results with the localized strings the code formats.
 */
using System;
using System.Globalization;
using Rapr.Controls;
using Rapr.Lang;
using Rapr.Utils;
using Xunit;

namespace Rapr.Tests
{
    public class DriverInsightsTests
    {
        /// <summary>
        /// day sets a date within one fixed month, so a later day counts as a newer date. published
        /// defaults to oem1.inf, which the device grouping reads.
        /// </summary>
        static DriverStoreEntry Entry(string inf, string provider, string version, int day, string published = "oem1.inf",
            string device = null, bool? present = null)
        {
            return new DriverStoreEntry
            {
                DriverInfName = inf,
                DriverPkgProvider = provider,
                DriverVersion = version == null ? null : new Version(version),
                DriverDate = new DateTime(2024, 1, day),
                DriverPublishedName = published,
                DeviceName = device,
                DevicePresent = present,
            };
        }

        [Fact]
        public void NewerVersionIsTheNewestOfTheSameDriverByVersionThenDate()
        {
            var old = Entry("net.inf", "Acme", "1.0", 1);
            var sameVersionLater = Entry("NET.INF", "acme", "1.0", 5);
            var otherProvider = Entry("net.inf", "Other", "9.0", 1);
            var noVersion = Entry("net.inf", "Acme", null, 9);
            // Versions are grouped by inf and provider, ignoring case, so otherProvider's 9.0 sits
            // in a group of its own. Within a group the highest version wins, and equal versions
            // go to the later date, so sameVersionLater beats old. A null version counts as lower
            // than any version, even with a later date.
            var insights = new DriverInsights(new[] { old, sameVersionLater, otherProvider, noVersion });

            Assert.Same(sameVersionLater, insights.GetNewerVersion(old));
            Assert.Same(sameVersionLater, insights.GetNewerVersion(noVersion));
            // The newest entry of a group, and an entry alone in its group, have no newer version.
            Assert.Null(insights.GetNewerVersion(sameVersionLater));
            Assert.Null(insights.GetNewerVersion(otherProvider));
            Assert.True(insights.IsOldVersion(old));
            Assert.False(insights.IsOldVersion(sameVersionLater));
        }

        [Fact]
        public void NoDeviceLooksAtEveryRowOfThePackage()
        {
            var bare = Entry("a.inf", "Acme", "1.0", 1, "oem1.inf");
            var withDevice = Entry("a.inf", "Acme", "1.0", 1, "OEM1.INF", device: "Mouse");
            var alone = Entry("b.inf", "Acme", "1.0", 1, "oem2.inf");
            // bare and withDevice have the same published name when case is ignored, so the device
            // on one row counts for the whole package.
            var insights = new DriverInsights(new[] { bare, withDevice, alone });

            Assert.False(insights.HasNoDevice(bare));
            Assert.False(insights.HasNoDevice(withDevice));
            Assert.True(insights.HasNoDevice(alone));
        }

        [Theory]
        [InlineData(1023L, 1023d, "B")]
        [InlineData(1536L, 1.5d, "KB")]
        [InlineData(123456L, 120.56d, "KB")]
        [InlineData(3L << 40, 3d, "TB")]
        public void BytesReadableUsesUnitsOf1024(long bytes, double value, string unit)
        {
            Assert.Equal(value.ToString(CultureInfo.CurrentCulture) + " " + unit, DriverStoreEntry.GetBytesReadable(bytes));
        }

        [Fact]
        public void NotesTellOfNewerVersionDeviceAndBootCritical()
        {
            var old = Entry("net.inf", "Acme", "1.0", 1, device: "Adapter", present: false);
            var newer = Entry("net.inf", "Acme", "2.0", 2, "oem2.inf", device: "Adapter");
            old.BootCritical = true;
            var insights = new DriverInsights(new[] { old, newer });

            // The notes come in this order: the newer version (with its device, when that device
            // is present), then the entry's own device state, then boot critical.
            Assert.Equal(new[]
            {
                string.Format(Language.Details_Newer_In_Use, "2.0", "Adapter"),
                string.Format(Language.Details_Device_Not_Present, "Adapter"),
                Language.Details_Boot_Critical,
            }, DriverDetailsPanel.GetNotes(old, insights));
            Assert.Equal(new[] { string.Format(Language.Details_In_Use, "Adapter") }, DriverDetailsPanel.GetNotes(newer, insights));
        }

        [Fact]
        public void NotesOfANewerVersionWithoutDeviceSayInstalledAndAddTheDateWhenVersionsAreEqual()
        {
            var old = Entry("net.inf", "Acme", "1.0", 1);
            var newer = Entry("net.inf", "Acme", "1.0", 2, "oem2.inf", device: "Adapter", present: false);
            var insights = new DriverInsights(new[] { old, newer });
            // When the versions are equal, the newer row's short date is added to the version text
            // to tell them apart.
            string version = string.Format(CultureInfo.CurrentCulture, "1.0 ({0:d})", newer.DriverDate);

            // newer's device is not present, so the note says installed rather than in use; old
            // has no device, so it also gets the no device note.
            Assert.Equal(new[]
            {
                string.Format(Language.Details_Newer_Installed, version),
                Language.Details_No_Device,
            }, DriverDetailsPanel.GetNotes(old, insights));
            // Without insights no notes are made at all, not even the no device note.
            Assert.Empty(DriverDetailsPanel.GetNotes(old, null));
            Assert.Throws<ArgumentNullException>(() => DriverDetailsPanel.GetNotes(null, insights));
        }
    }
}
