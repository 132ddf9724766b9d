// Stand-in for the MaterialDesignThemes library, written for SYNORIO (only the members SYNORIO uses):
// Card is a plain rounded panel around its content.
using System.Windows;
using System.Windows.Controls;

namespace MaterialDesignThemes.Wpf
{
    [TemplatePart(Name = BorderPartName, Type = typeof(Border))]
    public class Card : ContentControl
    {
        public const string BorderPartName = "PART_Border";

        private Border _border;

        static Card()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(Card), new FrameworkPropertyMetadata(typeof(Card)));
        }

        public static readonly DependencyProperty UniformCornerRadiusProperty = DependencyProperty.Register(
            nameof(UniformCornerRadius), typeof(double), typeof(Card),
            new PropertyMetadata(2.0, (d, e) => ((Card)d).AplicarRadio()));

        public double UniformCornerRadius
        {
            get { return (double)GetValue(UniformCornerRadiusProperty); }
            set { SetValue(UniformCornerRadiusProperty, value); }
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            _border = GetTemplateChild(BorderPartName) as Border;
            AplicarRadio();
        }

        private void AplicarRadio()
        {
            if (_border != null) _border.CornerRadius = new CornerRadius(UniformCornerRadius);
        }
    }
}
