// Stand-in for the MaterialDesignThemes library, written for SYNORIO (only the members SYNORIO uses):
// DrawerHost shows LeftDrawerContent at the left over its content while IsLeftDrawerOpen; a click on the shade closes it.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace MaterialDesignThemes.Wpf
{
    [TemplatePart(Name = OverlayPartName, Type = typeof(UIElement))]
    public class DrawerHost : ContentControl
    {
        /// <summary>
        /// The library's DrawerHost names its shade part PART_ContentCover; this stub looks for
        /// PART_Overlay instead, so a template written for the library gets no click-to-close here.
        /// </summary>
        public const string OverlayPartName = "PART_Overlay";

        private UIElement _overlay;

        static DrawerHost()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(DrawerHost), new FrameworkPropertyMetadata(typeof(DrawerHost)));
        }

        public static readonly DependencyProperty LeftDrawerContentProperty = DependencyProperty.Register(
            nameof(LeftDrawerContent), typeof(object), typeof(DrawerHost), new PropertyMetadata(null));

        public object LeftDrawerContent
        {
            get { return GetValue(LeftDrawerContentProperty); }
            set { SetValue(LeftDrawerContentProperty, value); }
        }

        public static readonly DependencyProperty IsLeftDrawerOpenProperty = DependencyProperty.Register(
            nameof(IsLeftDrawerOpen), typeof(bool), typeof(DrawerHost),
            new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        public bool IsLeftDrawerOpen
        {
            get { return (bool)GetValue(IsLeftDrawerOpenProperty); }
            set { SetValue(IsLeftDrawerOpenProperty, value); }
        }

        public override void OnApplyTemplate()
        {
            if (_overlay != null) _overlay.MouseLeftButtonUp -= Overlay_MouseLeftButtonUp;
            base.OnApplyTemplate();
            _overlay = GetTemplateChild(OverlayPartName) as UIElement;
            if (_overlay != null) _overlay.MouseLeftButtonUp += Overlay_MouseLeftButtonUp;
        }

        private void Overlay_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            SetCurrentValue(IsLeftDrawerOpenProperty, false);
        }
    }
}
