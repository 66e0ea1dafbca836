/*
 * Builds a small window that lists sample driver store entries beside a DriverDetailsPanel. Main
 * makes the rows with Driver and wraps them all in one DriverInsights. Choosing a row in the list
 * sends that entry and the shared insights to the panel. The Dark box builds a new ThemePalette
 * and applies it to the panel. A folder click on the panel prints the folder path.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Rapr.Controls;
using Rapr.Utils;

namespace Rapr.Example
{
    /// <summary>
    /// The part of the program that hosts the details panel: a driver list and the panel beside it.
    /// </summary>
    static class Program
    {
        /// <summary>
        /// Every derived field comes from month. For example, month 6 gives dates on the 1st and
        /// 15th of that month, a size of 900000 bytes, a device id ending in 0006 and a folder
        /// ending in _amd64_6. When device is null, DeviceId is null too.
        /// </summary>
        static DriverStoreEntry Driver(string inf, string published, string version, int month, string device = null,
            bool? present = null)
        {
            return new DriverStoreEntry
            {
                DriverInfName = inf,
                DriverPublishedName = published,
                DriverPkgProvider = "Contoso",
                DriverClass = "Sample",
                DriverSignerName = "Contoso Publisher",
                DriverVersion = new Version(version),
                DriverDate = new DateTime(2024, month, 1),
                InstallDate = new DateTime(2024, month, 15),
                DriverSize = 150000L * month,
                DeviceName = device,
                DeviceId = device == null ? null : @"PCI\VEN_1234&DEV_" + month.ToString("D4"),
                DevicePresent = present,
                DriverFolderLocation = @"C:\Windows\System32\DriverStore\FileRepository\" + inf + "_amd64_" + month,
            };
        }

        [STAThread]
        static void Main()
        {
            DriverStoreEntry[] entries =
            {
                Driver("netadapter.inf", "oem3.inf", "1.2.0.0", 1, "Contoso Network Adapter"),
                Driver("netadapter.inf", "oem7.inf", "2.0.0.0", 6, "Contoso Network Adapter"),
                Driver("camera.inf", "oem4.inf", "3.1.0.0", 2, "Contoso Camera", present: false),
                Driver("printer.inf", "oem5.inf", "1.0.0.0", 3),
                Driver("storage.inf", "oem6.inf", "5.4.0.0", 4, "Contoso Storage Controller"),
                Driver("audioext.inf", "oem8.inf", "1.1.0.0", 5, "Contoso Audio"),
            };
            // Index 4 is the storage row and index 5 the audio row, so reordering the array moves
            // these flags to other rows.
            entries[4].BootCritical = true;
            entries[5].DriverExtensionId = new Guid("6f3c2a51-8d2e-4b8a-9c31-0a7e5d1f2b44");
            var insights = new DriverInsights(entries);

            Application.EnableVisualStyles();
            var form = new Form { Text = "Driver details", Size = new Size(900, 560) };
            var panel = new DriverDetailsPanel { Dock = DockStyle.Fill };
            var list = new ListView { Dock = DockStyle.Left, Width = 300, View = View.List, MultiSelect = false, HideSelection = false };
            var dark = new CheckBox { Dock = DockStyle.Bottom, Text = "Dark" };
            foreach (DriverStoreEntry entry in entries)
            {
                // Tag holds the entry itself, so the selection handler can cast it back.
                list.Items.Add(new ListViewItem(entry.DriverPublishedName + "  " + entry.DriverInfName) { Tag = entry });
            }

            // Clearing the selection shows the panel's empty state.
            list.SelectedIndexChanged += (sender, e) => panel.ShowEntry(
                list.SelectedItems.Count > 0 ? (DriverStoreEntry)list.SelectedItems[0].Tag : null, insights);
            dark.CheckedChanged += (sender, e) =>
            {
                var palette = new ThemePalette(dark.Checked, SystemInformation.HighContrast);
                // The panel colors are set before ApplyTheme is called, because ApplyTheme copies
                // the panel's back and fore colors to its text.
                panel.BackColor = dark.Checked ? Color.FromArgb(32, 32, 32) : SystemColors.Control;
                panel.ForeColor = dark.Checked ? palette.TextColor : SystemColors.ControlText;
                panel.ApplyTheme(palette);
            };
            panel.FolderClicked += (sender, e) => Console.WriteLine("Folder: " + panel.Entry.DriverFolderLocation);
            // WinForms lays out docked controls starting from the last one added. So the bottom
            // box and the left list take their space first, and the Fill panel, added first, gets
            // what is left.
            form.Controls.Add(panel);
            form.Controls.Add(list);
            form.Controls.Add(dark);
            list.Items[0].Selected = true;
            Application.Run(form);
        }
    }
}
