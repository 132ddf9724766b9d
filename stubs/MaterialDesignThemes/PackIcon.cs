// Stand-in for the MaterialDesignThemes library, written for SYNORIO (only the members SYNORIO uses):
// PackIcon draws a plain placeholder square instead of the icon's path; PackIconKind holds only the icons SYNORIO names.
using System.Windows;
using System.Windows.Controls;

namespace MaterialDesignThemes.Wpf
{
    public enum PackIconKind
    {
        Account,
        AccountEdit,
        AccountGroup,
        AccountPlus,
        AccountTie,
        Cart,
        CashRegister,
        ChartBar,
        Check,
        ClipboardList,
        Close,
        Cog,
        ContentCopy,
        Delete,
        Eraser,
        Eye,
        FileDocument,
        FilePdfBox,
        Information,
        Logout,
        Note,
        Pencil,
        Plus,
        Power,
        Shopping,
        TruckDelivery,
        ViewDashboard,
        ViewList,
        Warehouse,
        WeatherNight,
        WhiteBalanceSunny,
        WindowMinimize
    }

    public class PackIcon : Control
    {
        static PackIcon()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(PackIcon), new FrameworkPropertyMetadata(typeof(PackIcon)));
        }

        public static readonly DependencyProperty KindProperty = DependencyProperty.Register(
            nameof(Kind), typeof(PackIconKind), typeof(PackIcon), new PropertyMetadata(default(PackIconKind)));

        public PackIconKind Kind
        {
            get { return (PackIconKind)GetValue(KindProperty); }
            set { SetValue(KindProperty, value); }
        }
    }
}
