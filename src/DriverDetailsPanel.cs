/*
 * Shows the details of one driver store entry in a read-only rich text box hosted in a group box:
 * a bold title, a gray subtitle, colored tags, notes, captioned fields and an underlined folder
 * path. ShowEntry clears the text and rebuilds it, and every piece goes through BeginParagraph,
 * AppendText and FormatParagraph, which set formatting at the end of the text before appending.
 * The folder path's character range is kept in folderStart and folderLength, so hover hit-testing
 * and a Ctrl+left click handled by the nested text box can raise FolderClicked. Theme and font
 * changes call ShowEntry again with the stored entry and insights, because colors and fonts are
 * fixed into each text run when it is appended.
 */
using Rapr.Lang;
using Rapr.Utils;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;

namespace Rapr.Controls
{
    public sealed class DriverDetailsPanel : GroupBox, IThemeAware
    {
        public event EventHandler FolderClicked;

        public DriverStoreEntry Entry { get; private set; }

        public DriverDetailsPanel()
        {
            Text = GetString("Details_Title");
            UpdateContentPadding();

            // The text box gets IsFolderPosition as a callback, so its low-level click handling
            // can ask the panel whether a point lies on the folder path.
            content = new DetailsRichTextBox(IsFolderPosition)
            {
                BackColor = BackColor,
                BorderStyle = BorderStyle.None,
                Cursor = Cursors.Default,
                DetectUrls = false,
                Dock = DockStyle.Fill,
                HideSelection = false,
                ReadOnly = true,
                ScrollBars = RichTextBoxScrollBars.Vertical,
                WordWrap = true,
            };
            EnableTripleClickSelection(content);

            // The event is raised again with the panel, not the inner text box, as the sender.
            content.FolderClicked += (sender, e) => FolderClicked?.Invoke(this, EventArgs.Empty);
            // Hover drives only the tooltip. Scrolling moves text under a pointer that stays
            // still, so the hover state is cleared and is set again on the next mouse move.
            content.MouseMove += (sender, e) => SetFolderHover(IsFolderPosition(e.Location));
            content.MouseLeave += (sender, e) => SetFolderHover(false);
            content.VScroll += (sender, e) => SetFolderHover(false);
            Controls.Add(content);
            // Field initializers run before this body, so palette already holds the default
            // palette when the empty placeholder is drawn.
            ShowEntry(null, null);
        }

        public void ApplyTheme(IThemeColors colors)
        {
            palette = colors;
            content.BackColor = BackColor;
            content.ForeColor = ForeColor;
            // Existing runs keep the colors they were appended with, so the whole text is rebuilt
            // to take on the new palette.
            ShowEntry(Entry, insights);
        }

        /// <summary>
        /// Builds the notes in a fixed order: a newer version, then device use, then boot-critical.
        /// A null entry throws. Null insights skip the checks that need them.
        /// </summary>
        public static IList<string> GetNotes(DriverStoreEntry entry, DriverInsights insights)
        {
            if (entry == null)
            {
                throw new ArgumentNullException(nameof(entry));
            }

            List<string> notes = new List<string>();
            DriverStoreEntry newer = insights?.GetNewerVersion(entry);
            if (newer != null)
            {
                string version = newer.DriverVersion == entry.DriverVersion
                    ? string.Format(CultureInfo.CurrentCulture, "{0} ({1:d})", newer.DriverVersion, newer.DriverDate)
                    : newer.DriverVersion?.ToString();
                // A DevicePresent value that is not explicitly false counts as present here.
                notes.Add(!string.IsNullOrEmpty(newer.DeviceName) && newer.DevicePresent != false
                    ? FormatString(nameof(Language.Details_Newer_In_Use), version, newer.DeviceName)
                    : FormatString(nameof(Language.Details_Newer_Installed), version));
            }

            if (!string.IsNullOrEmpty(entry.DeviceName))
            {
                notes.Add(entry.DevicePresent == false
                    ? FormatString(nameof(Language.Details_Device_Not_Present), entry.DeviceName)
                    : FormatString(nameof(Language.Details_In_Use), entry.DeviceName));
            }
            else if (insights?.HasNoDevice(entry) == true)
            {
                notes.Add(GetString(nameof(Language.Details_No_Device)));
            }

            if (DriverInsights.IsBootCritical(entry))
            {
                notes.Add(GetString(nameof(Language.Details_Boot_Critical)));
            }

            return notes;
        }

        public void ShowEntry(DriverStoreEntry entry, DriverInsights insights)
        {
            Entry = entry;
            this.insights = insights;
            // The folder range is reset before clearing, so hit-tests during or after the rebuild
            // never match positions from the previous entry. A pending Ctrl+click is also dropped.
            folderStart = -1;
            folderLength = 0;
            content.CancelFolderClick();
            SetFolderHover(false);
            content.Clear();

            if (entry == null)
            {
                AppendParagraph(GetString(nameof(Language.Details_Empty)), palette.GrayTextColor);
            }
            else
            {
                AddEntry(entry, insights);
            }

            // Collapsing the selection to the start scrolls the view back to the top of the new
            // text.
            content.Select(0, 0);
            content.ScrollToCaret();
        }

        protected override void OnFontChanged(EventArgs e)
        {
            base.OnFontChanged(e);
            // content is null until the constructor assigns it, so font changes that come before
            // that point are ignored.
            if (content == null)
            {
                return;
            }

            // The cached title and folder fonts are built from the old Font, so they are disposed
            // and made again on the next AddEntry.
            titleFont?.Dispose();
            titleFont = null;
            folderFont?.Dispose();
            folderFont = null;
            content.Font = Font;
            ShowEntry(Entry, insights);
        }

        protected override void OnDpiChangedAfterParent(EventArgs e)
        {
            base.OnDpiChangedAfterParent(e);
            UpdateContentPadding();
        }

        private void UpdateContentPadding()
        {
            // Eight logical units on the sides and bottom and four at the top, scaled to the
            // current DPI. This is called again after DPI changes.
            int padding = this.LogicalToDeviceUnits(8);
            Padding = new Padding(padding, this.LogicalToDeviceUnits(4), padding, padding);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                toolTip.Dispose();
                titleFont?.Dispose();
                folderFont?.Dispose();
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// Light-theme tag backgrounds. AddTags darkens them for dark themes and ignores them in
        /// high contrast.
        /// </summary>
        private static readonly Color OldVersionColor = Color.FromArgb(255, 241, 196);
        private static readonly Color NoDeviceColor = Color.FromArgb(230, 230, 230);
        private static readonly Color BootCriticalColor = Color.FromArgb(253, 222, 222);
        private static readonly Color ExtensionColor = Color.FromArgb(219, 234, 250);

        private readonly DetailsRichTextBox content;
        private readonly ToolTip toolTip = new ToolTip();
        private DriverInsights insights;
        private IThemeColors palette = new ThemePalette(false, SystemInformation.HighContrast);
        private Font titleFont;
        private Font folderFont;
        /// <summary>
        /// A value of -1 means no folder path is shown, so IsFolderPosition always returns false.
        /// </summary>
        private int folderStart = -1;
        private int folderLength;
        private bool folderHovered;

        static string GetString(string name)
        {
            // A missing resource falls back to the key itself, so an untranslated string shows its
            // resource name instead of null.
            return Language.ResourceManager.GetString(name, Language.Culture) ?? name;
        }

        static string FormatString(string name, params object[] args)
        {
            return string.Format(CultureInfo.CurrentCulture, GetString(name), args);
        }

        private void AddEntry(DriverStoreEntry entry, DriverInsights insights)
        {
            if (titleFont == null)
            {
                // The title font is 1.2 times the panel font size, in bold, and is cached until
                // the font changes.
                titleFont = new Font(Font.FontFamily, Font.SizeInPoints * 1.2f, FontStyle.Bold, GraphicsUnit.Point);
            }

            string title = string.IsNullOrEmpty(entry.DriverInfName)
                ? entry.DriverPublishedName
                : entry.DriverInfName;
            AppendParagraph(title, Color.Empty, titleFont);

            string separator = " · ";
            string[] keyFacts = new[]
            {
                entry.DriverPkgProvider,
                entry.DriverVersion?.ToString(),
                entry.DriverDate == default ? null : entry.DriverDate.ToString("d", CultureInfo.CurrentCulture),
            };
            string subtitle = string.Join(separator, keyFacts.Where(part => !string.IsNullOrEmpty(part)));
            if (subtitle.Length > 0)
            {
                AppendParagraph(subtitle, palette.GrayTextColor);
            }

            AddTags(entry, insights);
            foreach (string note in GetNotes(entry, insights))
            {
                AppendParagraph(note, Color.Empty, spaceBefore: 3);
            }

            // AddField skips null or empty values, so only fields that have data get a caption and
            // value.
            AddField(Language.Column_Oem_Inf, entry.DriverPublishedName);
            AddField(Language.Column_Driver_Class, entry.DriverClass);
            AddField(Language.Column_Size, DriverStoreEntry.GetBytesReadable(entry.DriverSize));
            AddField(Language.Column_InstallDate, entry.InstallDate?.ToString("d", CultureInfo.CurrentCulture));
            AddField(Language.Column_Signed_By, entry.DriverSignerName);
            AddField(Language.Column_DeviceId, entry.DeviceId);
            AddField(Language.Column_Extension_Id, DriverInsights.IsExtension(entry) ? entry.DriverExtensionId.ToString() : null);
            if (!string.IsNullOrEmpty(entry.DriverFolderLocation))
            {
                AddCaption(GetString(nameof(Language.Details_Folder)));
                if (folderFont == null)
                {
                    folderFont = new Font(Font, Font.Style | FontStyle.Underline);
                }

                // The folder path is the last paragraph appended, so its length is simply
                // everything after its start offset.
                folderStart = AppendParagraph(entry.DriverFolderLocation, palette.LinkColor, folderFont);
                folderLength = content.TextLength - folderStart;
            }
        }

        /// <summary>
        /// GetCharIndexFromPosition returns the nearest character even for points in blank space.
        /// IsFolderCharacter therefore checks the real bounds of the returned character and of the
        /// one before it, since the nearest index can be the character after the glyph under the
        /// pointer.
        /// </summary>
        private bool IsFolderPosition(Point location)
        {
            if (folderStart < 0 || !content.ClientRectangle.Contains(location))
            {
                return false;
            }

            int hitIndex = content.GetCharIndexFromPosition(location);
            return IsFolderCharacter(hitIndex, location) || IsFolderCharacter(hitIndex - 1, location);
        }

        private bool IsFolderCharacter(int index, Point location)
        {
            if (index < folderStart || index >= folderStart + folderLength)
            {
                return false;
            }

            Point start = content.GetPositionFromCharIndex(index);
            Point next = content.GetPositionFromCharIndex(index + 1);
            // When the next character is on the same line, the distance between the two positions
            // gives the width, and Min and Abs cover either order. At a line end, the width is
            // measured instead. Max keeps the rectangle at least one pixel wide.
            int x = start.Y == next.Y ? Math.Min(start.X, next.X) : start.X;
            int width = start.Y == next.Y
                ? Math.Abs(next.X - start.X)
                : TextRenderer.MeasureText(content.Text[index].ToString(), Font, Size.Empty, TextFormatFlags.NoPadding).Width;
            var bounds = new Rectangle(x, start.Y, Math.Max(1, width), content.Font.Height);
            return bounds.Contains(location);
        }

        private void SetFolderHover(bool hovered)
        {
            // The tooltip is only updated when the state flips, not on every mouse move.
            if (folderHovered != hovered)
            {
                folderHovered = hovered;
                toolTip.SetToolTip(content, hovered ? GetString(nameof(Language.Details_Folder_Open_Hint)) : null);
            }
        }

        /// <summary>
        /// All visible tags share one paragraph. The first tag opens it, later tags are separated
        /// by two spaces, and each label is padded with a space on both sides so its background
        /// reads as a chip.
        /// </summary>
        private void AddTags(DriverStoreEntry entry, DriverInsights insights)
        {
            bool hasTags = false;
            int start = 0;
            void AddTag(bool show, string name, Color color)
            {
                if (!show)
                {
                    return;
                }

                if (hasTags)
                {
                    AppendText("  ", Color.Empty);
                }
                else
                {
                    start = BeginParagraph();
                }

                bool highContrast = palette.HighContrast;
                // High contrast uses the system highlight pair. Dark themes use the theme text
                // color on the tag color darkened by ControlPaint.Dark with factor 0.65. Light
                // themes use black on the plain tag color.
                AppendText(" " + GetString(name) + " ",
                    highContrast ? palette.HighlightTextColor : palette.Dark ? palette.TextColor : Color.Black,
                    background: highContrast ? palette.HighlightColor : palette.Dark ? ControlPaint.Dark(color, 0.65f) : color);
                hasTags = true;
            }

            AddTag(insights?.IsOldVersion(entry) == true, "Details_Tag_Old_Version", OldVersionColor);
            AddTag(insights?.HasNoDevice(entry) == true, "Details_Tag_No_Device", NoDeviceColor);
            AddTag(DriverInsights.IsBootCritical(entry), "Details_Tag_Boot_Critical", BootCriticalColor);
            AddTag(DriverInsights.IsExtension(entry), "Details_Tag_Extension", ExtensionColor);
            // The tag paragraph is formatted only if at least one tag was written, with no space
            // before it.
            if (hasTags)
            {
                FormatParagraph(start, 0);
            }
        }

        private void AddField(string caption, string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                return;
            }

            AddCaption(caption);
            AppendParagraph(value, Color.Empty);
        }

        private void AddCaption(string text)
        {
            AppendParagraph(text, palette.GrayTextColor, spaceBefore: 2);
        }

        /// <summary>
        /// Returns the offset where the paragraph's text starts, after any separating newline.
        /// AddEntry keeps this value for the folder range.
        /// </summary>
        private int AppendParagraph(string text, Color color, Font font = null, int spaceBefore = 0)
        {
            int start = BeginParagraph();
            AppendText(text, color, font);
            FormatParagraph(start, spaceBefore);
            return start;
        }

        private int BeginParagraph()
        {
            // A newline is added only between paragraphs, so the text never starts with an empty
            // line.
            if (content.TextLength > 0)
            {
                AppendText("\n", Color.Empty);
            }

            return content.TextLength;
        }

        private void FormatParagraph(int start, int spaceBefore)
        {
            // The whole paragraph is selected so the spacing applies to it. The selection is then
            // collapsed to the end so later appends do not pick up this formatting range.
            content.Select(start, content.TextLength - start);
            SetParagraphSpacing(spaceBefore);
            content.Select(content.TextLength, 0);
        }

        private void SetParagraphSpacing(int spaceBefore)
        {
            // spaceBefore is given in points and PARAFORMAT2 expects twips (20 per point), so a
            // value of 3 becomes 60. Space after is always reset to zero.
            var format = new SafeNativeMethods.ParagraphFormat2
            {
                Size = (uint)System.Runtime.InteropServices.Marshal.SizeOf(typeof(SafeNativeMethods.ParagraphFormat2)),
                Mask = SafeNativeMethods.PfmSpaceBefore | SafeNativeMethods.PfmSpaceAfter,
                SpaceBefore = spaceBefore * 20,
                SpaceAfter = 0,
            };
            IntPtr result = SafeNativeMethods.SendMessage(
                new System.Runtime.InteropServices.HandleRef(content, content.Handle),
                SafeNativeMethods.EmSetParaFormat,
                IntPtr.Zero,
                ref format);
            // EM_SETPARAFORMAT returns zero on failure, and that is turned into an exception.
            if (result == IntPtr.Zero)
            {
                throw new InvalidOperationException("Could not set details paragraph spacing.");
            }
        }

        private void AppendText(string text, Color color, Font font = null, Color? background = null)
        {
            // Formatting is set on an empty selection at the end, so the appended text takes it
            // on. All three properties are set every time so no run carries over the font, color
            // or background of the run before it, such as a tag's.
            content.Select(content.TextLength, 0);
            content.SelectionFont = font ?? Font;
            content.SelectionColor = color.IsEmpty ? ForeColor : color;
            content.SelectionBackColor = background ?? BackColor;
            content.AppendText(text);
        }

        /// <summary>
        /// The click state lives in locals captured by the two handlers, so each text box passed in
        /// has its own count.
        /// </summary>
        private static void EnableTripleClickSelection(TextBoxBase textBox)
        {
            int clicks = 0;
            int lastClickTime = 0;
            Rectangle clickArea = Rectangle.Empty;
            bool selectLineOnMouseUp = false;
            int selectionStart = 0;
            int selectionLength = 0;

            textBox.MouseDown += (sender, e) =>
            {
                selectLineOnMouseUp = false;
                if (e.Button != MouseButtons.Left)
                {
                    clicks = 0;
                    return;
                }

                int now = Environment.TickCount;
                // The difference is taken as unsigned so it stays correct when
                // Environment.TickCount wraps to a negative value.
                uint elapsed = unchecked((uint)(now - lastClickTime));
                // A press continues the sequence only if it comes within the system double-click
                // time and inside the double-click rectangle centered on the previous press.
                // Otherwise it starts a new count at 1.
                clicks = clicks > 0 && elapsed <= SystemInformation.DoubleClickTime && clickArea.Contains(e.Location)
                    ? clicks + 1
                    : 1;
                lastClickTime = now;
                Size doubleClickSize = SystemInformation.DoubleClickSize;
                clickArea = new Rectangle(e.X - doubleClickSize.Width / 2, e.Y - doubleClickSize.Height / 2,
                    doubleClickSize.Width, doubleClickSize.Height);

                if (clicks == 3)
                {
                    // The count is reset after the third press, so a fourth press starts a new
                    // sequence.
                    clicks = 0;
                    selectLineOnMouseUp = true;
                    string text = textBox.Text;
                    int index = textBox.GetCharIndexFromPosition(e.Location);
                    // Selects the text between the newlines around the hit index. In "ab\ncd\nef",
                    // a hit at index 4 gives start 3 and end 5, which selects "cd".
                    selectionStart = index > 0 ? text.LastIndexOf('\n', index - 1) + 1 : 0;
                    int lineEnd = text.IndexOf('\n', index);
                    selectionLength = (lineEnd < 0 ? text.Length : lineEnd) - selectionStart;
                    textBox.Select(selectionStart, selectionLength);
                }
            };

            textBox.MouseUp += (sender, e) =>
            {
                if (e.Button != MouseButtons.Left)
                {
                    return;
                }

                // A release outside the click rectangle counts as a drag and breaks the click
                // sequence.
                if (!clickArea.Contains(e.Location))
                {
                    clicks = 0;
                }
                else if (selectLineOnMouseUp)
                {
                    // The line range is selected again on release so it is the selection left
                    // after the full press and release.
                    textBox.Select(selectionStart, selectionLength);
                }

                selectLineOnMouseUp = false;
            };
        }

        /// <summary>
        /// Intercepts raw left-button messages to turn a Ctrl+left click on the folder path into
        /// FolderClicked, and keeps the caret hidden.
        /// </summary>
        private sealed class DetailsRichTextBox : RichTextBox
        {
            public event EventHandler FolderClicked;

            const int WmSetFocus = 0x0007;
            const int WmLeftButtonDown = 0x0201;
            const int WmLeftButtonUp = 0x0202;
            const int MkControl = 0x0008;

            readonly Func<Point, bool> isFolderPosition;
            bool folderPressed;
            Rectangle clickArea;

            public DetailsRichTextBox(Func<Point, bool> isFolderPosition)
            {
                this.isFolderPosition = isFolderPosition;
            }

            public void CancelFolderClick()
            {
                folderPressed = false;
                // Releasing capture raises OnMouseCaptureChanged, which also clears folderPressed.
                if (Capture)
                {
                    Capture = false;
                }
            }

            protected override void OnMouseCaptureChanged(EventArgs e)
            {
                // If capture is lost to another window, the press is abandoned and no click fires.
                if (!Capture)
                {
                    folderPressed = false;
                }
                base.OnMouseCaptureChanged(e);
            }

            protected override void WndProc(ref Message m)
            {
                if (m.Msg == WmLeftButtonDown || m.Msg == WmLeftButtonUp)
                {
                    // The low and high words of lParam hold x and y as signed 16-bit values, so
                    // coordinates outside the client area while the mouse is captured stay
                    // negative.
                    var location = new Point((short)m.LParam.ToInt64(), (short)(m.LParam.ToInt64() >> 16));
                    bool controlPressed = (m.WParam.ToInt64() & MkControl) != 0;
                    // The press is swallowed so no text selection begins. The mouse is captured so
                    // the release arrives here even if it happens outside the control.
                    if (m.Msg == WmLeftButtonDown && controlPressed && isFolderPosition(location))
                    {
                        folderPressed = true;
                        Size dragSize = SystemInformation.DragSize;
                        clickArea = new Rectangle(location.X - dragSize.Width / 2, location.Y - dragSize.Height / 2,
                            dragSize.Width, dragSize.Height);
                        Capture = true;
                        m.Result = IntPtr.Zero;
                        return;
                    }

                    if (m.Msg == WmLeftButtonUp && folderPressed)
                    {
                        // The click fires only if Ctrl is still held and the pointer stayed within
                        // the system drag rectangle around the press. Either way the release is
                        // swallowed.
                        bool clicked = controlPressed && clickArea.Contains(location);
                        // State is cleared before the event is raised, so a handler that opens a
                        // window or throws does not leave a press pending.
                        CancelFolderClick();
                        if (clicked)
                        {
                            FolderClicked?.Invoke(this, EventArgs.Empty);
                        }
                        m.Result = IntPtr.Zero;
                        return;
                    }
                }

                base.WndProc(ref m);
                // Hiding the caret after focus arrives and after every message while focused keeps
                // the insertion caret from showing in this read-only view.
                if (m.Msg == WmSetFocus || Focused)
                {
                    SafeNativeMethods.HideCaret(new System.Runtime.InteropServices.HandleRef(this, m.HWnd));
                }
            }
        }
    }
}
