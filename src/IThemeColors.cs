/*
 * Declares the colors and mode flags that a themed control reads, so a whole palette can be passed
 * as one object.
 */
using System.Drawing;

namespace Rapr.Controls
{
    /// <summary>
    /// The colors of a theme.
    /// </summary>
    public interface IThemeColors
    {
        bool Dark { get; }

        bool HighContrast { get; }

        Color TextColor { get; }

        Color GrayTextColor { get; }

        Color LinkColor { get; }

        Color HighlightColor { get; }

        Color HighlightTextColor { get; }
    }
}
