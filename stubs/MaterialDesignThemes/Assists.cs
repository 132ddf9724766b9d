// Stand-in for the MaterialDesignThemes library, written for SYNORIO (only the members SYNORIO uses):
// the attached properties SYNORIO sets (HintAssist, ButtonProgressAssist, ShadowAssist, CheckBoxAssist).
using System.Windows;

namespace MaterialDesignThemes.Wpf
{
    public static class HintAssist
    {
        public static readonly DependencyProperty HintProperty = DependencyProperty.RegisterAttached(
            "Hint", typeof(object), typeof(HintAssist), new FrameworkPropertyMetadata(null));

        public static object GetHint(DependencyObject element) { return element.GetValue(HintProperty); }
        public static void SetHint(DependencyObject element, object value) { element.SetValue(HintProperty, value); }

        public static readonly DependencyProperty HelperTextProperty = DependencyProperty.RegisterAttached(
            "HelperText", typeof(string), typeof(HintAssist), new FrameworkPropertyMetadata(null));

        public static string GetHelperText(DependencyObject element) { return (string)element.GetValue(HelperTextProperty); }
        public static void SetHelperText(DependencyObject element, string value) { element.SetValue(HelperTextProperty, value); }
    }

    public static class ButtonProgressAssist
    {
        public static readonly DependencyProperty ValueProperty = DependencyProperty.RegisterAttached(
            "Value", typeof(double), typeof(ButtonProgressAssist), new FrameworkPropertyMetadata(0.0));

        public static double GetValue(DependencyObject element) { return (double)element.GetValue(ValueProperty); }
        public static void SetValue(DependencyObject element, double value) { element.SetValue(ValueProperty, value); }

        public static readonly DependencyProperty IsIndicatorVisibleProperty = DependencyProperty.RegisterAttached(
            "IsIndicatorVisible", typeof(bool), typeof(ButtonProgressAssist), new FrameworkPropertyMetadata(false));

        public static bool GetIsIndicatorVisible(DependencyObject element) { return (bool)element.GetValue(IsIndicatorVisibleProperty); }
        public static void SetIsIndicatorVisible(DependencyObject element, bool value) { element.SetValue(IsIndicatorVisibleProperty, value); }

        public static readonly DependencyProperty IsIndeterminateProperty = DependencyProperty.RegisterAttached(
            "IsIndeterminate", typeof(bool), typeof(ButtonProgressAssist), new FrameworkPropertyMetadata(false));

        public static bool GetIsIndeterminate(DependencyObject element) { return (bool)element.GetValue(IsIndeterminateProperty); }
        public static void SetIsIndeterminate(DependencyObject element, bool value) { element.SetValue(IsIndeterminateProperty, value); }
    }

    public enum ShadowDepth
    {
        Depth0,
        /// <summary>
        /// The library's ShadowDepth runs from Depth0 to Depth5. This stub has no Depth1, so Depth2
        /// keeps the library's value 2.
        /// </summary>
        Depth2 = 2
    }

    public static class ShadowAssist
    {
        public static readonly DependencyProperty ShadowDepthProperty = DependencyProperty.RegisterAttached(
            "ShadowDepth", typeof(ShadowDepth), typeof(ShadowAssist), new FrameworkPropertyMetadata(ShadowDepth.Depth0));

        public static ShadowDepth GetShadowDepth(DependencyObject element) { return (ShadowDepth)element.GetValue(ShadowDepthProperty); }
        public static void SetShadowDepth(DependencyObject element, ShadowDepth value) { element.SetValue(ShadowDepthProperty, value); }
    }

    public static class CheckBoxAssist
    {
        public static readonly DependencyProperty CheckBoxSizeProperty = DependencyProperty.RegisterAttached(
            "CheckBoxSize", typeof(double), typeof(CheckBoxAssist), new FrameworkPropertyMetadata(18.0));

        public static double GetCheckBoxSize(DependencyObject element) { return (double)element.GetValue(CheckBoxSizeProperty); }
        public static void SetCheckBoxSize(DependencyObject element, double value) { element.SetValue(CheckBoxSizeProperty, value); }
    }
}
