// Stand-in for the MaterialDesignThemes library, written for SYNORIO (only the members SYNORIO uses):
// PaletteHelper reads and switches the light/dark theme by setting the theme brushes in Application.Current.Resources.
using System;
using System.Windows;
using System.Windows.Media;

namespace MaterialDesignThemes.Wpf
{
    public enum BaseTheme
    {
        Light,
        Dark
    }

    public class Theme
    {
        internal BaseTheme Base { get; private set; }

        internal Theme(BaseTheme baseTheme)
        {
            Base = baseTheme;
        }

        public void SetBaseTheme(BaseTheme baseTheme)
        {
            Base = baseTheme;
        }
    }

    public class PaletteHelper
    {
        // Brush keys the windows use; the values for light follow Themes/MaterialDesign.xaml.
        private const string Paper = "MaterialDesignPaper";
        private const string Body = "MaterialDesignBody";

        private static readonly Color PaperLight = Color.FromRgb(0xFA, 0xFA, 0xFA);
        private static readonly Color BodyLight = Color.FromArgb(0xDD, 0x00, 0x00, 0x00);
        private static readonly Color PaperDark = Color.FromRgb(0x30, 0x30, 0x30);
        private static readonly Color BodyDark = Color.FromArgb(0xDD, 0xFF, 0xFF, 0xFF);

        public Theme GetTheme()
        {
            var recursos = RecursosDeAplicacion();
            var papel = recursos[Paper] as SolidColorBrush;
            if (papel == null)
                throw new InvalidOperationException("No theme is loaded: merge " + TemaUri + " into the application's resources.");
            var c = papel.Color;
            // Unlike the library, which builds a full theme from the resource brushes, this stub
            // returns only Light or Dark, chosen by luminance. Dark paper 0x30 gives 48, which is
            // under 128, so Dark.
            var luz = 0.299 * c.R + 0.587 * c.G + 0.114 * c.B;
            return new Theme(luz < 128 ? BaseTheme.Dark : BaseTheme.Light);
        }

        public void SetTheme(Theme theme)
        {
            if (theme == null) throw new ArgumentNullException(nameof(theme));
            var recursos = RecursosDeAplicacion();
            var oscuro = theme.Base == BaseTheme.Dark;
            // The library's SetTheme also sets the primary, secondary and many other theme
            // brushes. This stub sets only these two.
            recursos[Paper] = new SolidColorBrush(oscuro ? PaperDark : PaperLight);
            recursos[Body] = new SolidColorBrush(oscuro ? BodyDark : BodyLight);
        }

        private const string TemaUri = "pack://application:,,,/MaterialDesignThemes.Wpf;component/Themes/MaterialDesign.xaml";

        private static ResourceDictionary RecursosDeAplicacion()
        {
            if (Application.Current == null)
                throw new InvalidOperationException("Cannot get or set the theme outside of a WPF application.");
            return Application.Current.Resources;
        }
    }
}
