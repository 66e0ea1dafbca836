/*
 * Tests a real DriverDetailsPanel inside a shown form, checking the text it renders, its colors
 * and fonts, and how it handles the mouse. The tests read the panel's rich text box directly.
 * Mouse input is sent by calling the box's WndProc through reflection with hand-built messages, so
 * no real pointer or message loop is needed. Each test gets a fresh form and panel, plus two
 * entries that share inf and provider, so older counts as an old version.
 */
using System;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;
using Rapr.Controls;
using Rapr.Lang;
using Rapr.Utils;
using Xunit;

namespace Rapr.Tests
{
    public sealed class DriverDetailsPanelTests : IDisposable
    {
        const int WmMouseMove = 0x0200;
        const int WmLeftButtonDown = 0x0201;
        const int WmLeftButtonUp = 0x0202;
        const int WmMouseLeave = 0x02A3;
        const int MkLeftButton = 0x0001;
        const int MkControl = 0x0008;

        readonly Form form = new Form { ShowInTaskbar = false, Size = new Size(500, 700) };
        readonly DriverDetailsPanel panel = new DriverDetailsPanel { Dock = DockStyle.Fill };
        readonly RichTextBox content;

        /// <summary>
        /// older sets every optional field, so it shows every tag, note and field; newer is here
        /// only to make older an old version.
        /// </summary>
        readonly DriverStoreEntry older = new DriverStoreEntry
        {
            DriverInfName = "net.inf",
            DriverPublishedName = "oem1.inf",
            DriverPkgProvider = "Acme",
            DriverVersion = new Version(1, 0),
            DriverClass = "Net",
            DriverSize = 1536,
            BootCritical = true,
            DriverExtensionId = new Guid("0e3bba53-0b8c-4f6a-8b11-2d4a2fd0a001"),
            DriverFolderLocation = @"C:\Windows\System32\DriverStore\FileRepository\net.inf_amd64",
        };

        readonly DriverStoreEntry newer = new DriverStoreEntry
        {
            DriverInfName = "net.inf",
            DriverPublishedName = "oem2.inf",
            DriverPkgProvider = "Acme",
            DriverVersion = new Version(2, 0),
        };

        public DriverDetailsPanelTests()
        {
            form.Controls.Add(panel);
            // Showing the form creates the window handles that GetPositionFromCharIndex and the
            // sent messages need.
            form.Show();
            // Assumes the rich text box is the panel's first child control.
            content = (RichTextBox)panel.Controls[0];
        }

        public void Dispose()
        {
            form.Dispose();
        }

        DriverInsights Insights => new DriverInsights(new[] { older, newer });

        /// <summary>
        /// The rich text box separates lines with \n only, so splitting on it gives one item per
        /// paragraph.
        /// </summary>
        string[] Lines => content.Text.Split('\n');

        /// <summary>
        /// Moves the selection as a side effect. The line is found by its first ordinal match, so
        /// text that also appears earlier returns the earlier match's color.
        /// </summary>
        Color ColorOfLine(string line)
        {
            content.Select(content.Text.IndexOf(line, StringComparison.Ordinal), line.Length);
            return content.SelectionColor;
        }

        Point FolderPoint()
        {
            // Two characters into the folder text and half a line down puts the point inside the
            // glyphs, not on their left or top edge.
            Point start = content.GetPositionFromCharIndex(content.Text.IndexOf(older.DriverFolderLocation, StringComparison.Ordinal) + 2);
            return new Point(start.X + 2, start.Y + content.Font.Height / 2);
        }

        void Send(int msg, int keys, Point location)
        {
            // lParam packs Y into the high 16 bits and X into the low 16. For example, (10, 20)
            // gives 20 << 16 | 10 = 1310730. Masking X stops a negative X from spilling into the Y
            // half.
            var message = Message.Create(content.Handle, msg, (IntPtr)keys, (IntPtr)((location.Y << 16) | (location.X & 0xFFFF)));
            object[] args = { message };
            // WndProc is protected, so it is reached through reflection, and the control handles
            // the message at once on this thread.
            typeof(Control).GetMethod("WndProc", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(content, args);
        }

        void Click(int keys, Point location)
        {
            Send(WmLeftButtonDown, MkLeftButton | keys, location);
            // The button-down message carries the left button flag plus any modifier; the
            // button-up carries only the modifier, since the button is released by then.
            Send(WmLeftButtonUp, keys, location);
        }

        [Fact]
        public void ANewPanelShowsTheEmptyStateUntilAnEntryIsShown()
        {
            Assert.Null(panel.Entry);
            Assert.Equal(Language.Details_Title, panel.Text);
            Assert.Equal(Language.Details_Empty, content.Text);

            panel.ShowEntry(older, Insights);
            // Showing null with null insights must bring back the empty text after an entry has
            // been shown.
            panel.ShowEntry(null, null);

            Assert.Null(panel.Entry);
            Assert.Equal(Language.Details_Empty, content.Text);
        }

        [Fact]
        public void ShowEntryListsTitleFactsTagsNotesFieldsAndTheFolderLast()
        {
            panel.ShowEntry(older, Insights);

            Assert.Same(older, panel.Entry);
            // The expected order is: the title, then provider and version, then the tag line, then
            // the notes, then each field label and value on separate lines, with the folder last.
            // On the tag line, each tag is padded by one space and tags are joined by two spaces.
            Assert.Equal(new[]
            {
                "net.inf",
                "Acme · 1.0",
                string.Join("  ", " " + Language.Details_Tag_Old_Version + " ", " " + Language.Details_Tag_No_Device + " ",
                    " " + Language.Details_Tag_Boot_Critical + " ", " " + Language.Details_Tag_Extension + " "),
                string.Format(Language.Details_Newer_Installed, "2.0"),
                Language.Details_No_Device,
                Language.Details_Boot_Critical,
                Language.Column_Oem_Inf, "oem1.inf",
                Language.Column_Driver_Class, "Net",
                Language.Column_Size, DriverStoreEntry.GetBytesReadable(1536),
                Language.Column_Extension_Id, older.DriverExtensionId.ToString(),
                Language.Details_Folder, older.DriverFolderLocation,
            }, Lines);

            // With no inf name, the title falls back to the published name. With no provider,
            // version or insights, the facts, tags and notes lines are left out. Size is shown
            // even for zero bytes.
            panel.ShowEntry(new DriverStoreEntry { DriverPublishedName = "oem3.inf", DeviceName = "Mouse" }, null);

            Assert.Equal(new[]
            {
                "oem3.inf",
                string.Format(Language.Details_In_Use, "Mouse"),
                Language.Column_Oem_Inf, "oem3.inf",
                Language.Column_Size, DriverStoreEntry.GetBytesReadable(0),
            }, Lines);
        }

        [Fact]
        public void ApplyThemeRebuildsTheTextInTheNewColors()
        {
            panel.ShowEntry(older, Insights);
            var dark = new ThemePalette(true, false);
            panel.BackColor = Color.FromArgb(32, 32, 32);
            panel.ForeColor = dark.TextColor;

            panel.ApplyTheme(dark);

            Assert.Same(older, panel.Entry);
            Assert.Equal(panel.BackColor, content.BackColor);
            Assert.Equal(panel.ForeColor, content.ForeColor);
            // The facts line and field labels take the palette's gray color, and the folder takes
            // its link color.
            Assert.Equal(dark.GrayTextColor, ColorOfLine("Acme · 1.0"));
            Assert.Equal(dark.GrayTextColor, ColorOfLine(Language.Column_Driver_Class));
            Assert.Equal(dark.LinkColor, ColorOfLine(older.DriverFolderLocation));
        }

        [Fact]
        public void CtrlClickOnTheFolderRaisesFolderClickedWithThePanelAsSender()
        {
            panel.ShowEntry(older, Insights);
            object sender = null;
            int clicks = 0;
            panel.FolderClicked += (s, e) => { sender = s; clicks++; };

            // A plain click on the folder and a Ctrl+click on the title must both leave the event
            // unraised.
            Click(0, FolderPoint());
            Click(MkControl, content.GetPositionFromCharIndex(2));
            Assert.Equal(0, clicks);

            Click(MkControl, FolderPoint());
            Assert.Equal(1, clicks);
            Assert.Same(panel, sender);
        }

        [Fact]
        public void HoveringTheFolderShowsTheOpenHint()
        {
            panel.ShowEntry(older, Insights);
            var toolTip = (ToolTip)typeof(DriverDetailsPanel).GetField("toolTip", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(panel);
            Point folder = FolderPoint();

            Send(WmMouseMove, 0, folder);
            Assert.Equal(Language.Details_Folder_Open_Hint, toolTip.GetToolTip(content));

            Send(WmMouseLeave, 0, folder);
            Assert.Equal(string.Empty, toolTip.GetToolTip(content));
        }

        [Fact]
        public void TripleClickSelectsTheParagraphUnderThePointer()
        {
            panel.ShowEntry(older, Insights);
            string note = string.Format(Language.Details_Newer_Installed, "2.0");
            Point inNote = content.GetPositionFromCharIndex(content.Text.IndexOf(note, StringComparison.Ordinal) + 5);

            // Three clicks at one point select the whole note paragraph, without its line break.
            Click(0, inNote);
            Click(0, inNote);
            Click(0, inNote);

            Assert.Equal(note, content.SelectedText);
        }

        [Fact]
        public void SettingTheFontRebuildsTheText()
        {
            panel.ShowEntry(older, Insights);

            panel.Font = new Font(FontFamily.GenericSansSerif, 14f);

            Assert.Same(older, panel.Entry);
            Assert.Equal(panel.Font, content.Font);
            content.Select(content.Text.IndexOf("oem1.inf", StringComparison.Ordinal), 3);
            Assert.Equal(14f, content.SelectionFont.SizeInPoints);
            content.Select(0, 3);
            // The title is drawn at 1.2 times the panel font, which is 16.8 points here, checked
            // to two decimal places.
            Assert.Equal(14f * 1.2f, content.SelectionFont.SizeInPoints, 2);
        }
    }
}
