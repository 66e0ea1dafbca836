namespace Rapr.Controls
{
    /// <summary>
    /// A control that redraws itself in the colors of a theme.
    /// </summary>
    public interface IThemeAware
    {
        void ApplyTheme(IThemeColors colors);
    }
}
