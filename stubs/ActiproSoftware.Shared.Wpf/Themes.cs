// Stand-in for the Actipro theme manager (not served by any registry): it keeps the theme the
// program asks for; the plain WPF controls have no themes to switch.
namespace ActiproSoftware.Windows.Themes
{
    public enum ThemeName
    {
    }

    public static class ThemeManager
    {
        public static bool AreNativeThemesEnabled { get; set; }

        public static string CurrentTheme { get; set; }
    }

    public static class SharedResourceKeys
    {
        /// <summary>
        /// The key of the plain TextBox style.
        /// </summary>
        public static object TextBoxBaseStyleKey => typeof(System.Windows.Controls.TextBox);
    }
}
