// Stand-in for ModernWpfUI's ThemeManager, ApplicationTheme and TypedEventHandler (package not
// served here). It keeps the chosen theme and tells when the theme in effect changes; it has no
// theme resources of its own to swap.
using System.Windows.Media;
using Microsoft.Win32;

[assembly: System.Windows.Markup.XmlnsDefinition("http://schemas.modernwpf.com/2019", "ModernWpf")]
[assembly: System.Windows.Markup.XmlnsDefinition("http://schemas.modernwpf.com/2019", "ModernWpf.Controls")]
[assembly: System.Windows.Markup.XmlnsDefinition("http://schemas.modernwpf.com/2019", "ModernWpf.Controls.Primitives")]

namespace ModernWpf
{
    public delegate void TypedEventHandler<TSender, TResult>(TSender sender, TResult args);

    public enum ApplicationTheme
    {
        Light,
        Dark
    }

    public class ThemeManager
    {
        private ApplicationTheme? applicationTheme;

        public static ThemeManager Current { get; } = new();

        public event TypedEventHandler<ThemeManager, object> ActualApplicationThemeChanged;

        public Color? AccentColor { get; set; }

        /// <summary>
        /// Null follows the Windows app theme.
        /// </summary>
        public ApplicationTheme? ApplicationTheme
        {
            get => applicationTheme;
            set
            {
                var before = ActualApplicationTheme;
                applicationTheme = value;
                if (ActualApplicationTheme != before)
                    ActualApplicationThemeChanged?.Invoke(this, null);
            }
        }

        public ApplicationTheme ActualApplicationTheme => applicationTheme ?? systemTheme();

        private static ApplicationTheme systemTheme()
            => Registry.GetValue(@"HKEY_CURRENT_USER\Software\Microsoft\Windows\CurrentVersion\Themes\Personalize", "AppsUseLightTheme", 1) is 0
                ? ModernWpf.ApplicationTheme.Dark
                : ModernWpf.ApplicationTheme.Light;
    }
}
