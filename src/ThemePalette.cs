/*
 * The constructor picks the three text colors once, from the dark and high contrast flags. The
 * colors are then exposed through IThemeColors as read-only values.
 */
using System.Drawing;

namespace Rapr.Controls
{
    /// <summary>
    /// The light or dark theme colors; in high contrast, the system colors.
    /// </summary>
    public class ThemePalette : IThemeColors
    {
        public ThemePalette(bool dark, bool highContrast)
        {
            Dark = dark;
            HighContrast = highContrast;
            // High contrast is checked first, so it wins over dark: new ThemePalette(true, true)
            // gives the system colors while Dark stays true.
            if (highContrast)
            {
                TextColor = SystemColors.WindowText;
                GrayTextColor = SystemColors.GrayText;
                LinkColor = SystemColors.HotTrack;
            }
            else if (dark)
            {
                TextColor = Color.FromArgb(241, 241, 241);
                GrayTextColor = Color.FromArgb(160, 160, 160);
                LinkColor = Color.FromArgb(110, 170, 255);
            }
            else
            {
                TextColor = SystemColors.WindowText;
                GrayTextColor = SystemColors.GrayText;
                LinkColor = Color.FromArgb(0, 102, 204);
            }

            // The highlight pair uses the system colors in every mode.
            HighlightColor = SystemColors.Highlight;
            HighlightTextColor = SystemColors.HighlightText;
        }

        public bool Dark { get; }

        public bool HighContrast { get; }

        public Color TextColor { get; }

        public Color GrayTextColor { get; }

        public Color LinkColor { get; }

        public Color HighlightColor { get; }

        public Color HighlightTextColor { get; }
    }
}
