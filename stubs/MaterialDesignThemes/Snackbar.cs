// Stand-in for the MaterialDesignThemes library, written for SYNORIO (only the members SYNORIO uses):
// Snackbar shows its Message while IsActive; SnackbarMessage shows Content and an action button raising ActionClick.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Markup;

namespace MaterialDesignThemes.Wpf
{
    [ContentProperty(nameof(Message))]
    public class Snackbar : Control
    {
        static Snackbar()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(Snackbar), new FrameworkPropertyMetadata(typeof(Snackbar)));
        }

        public static readonly DependencyProperty MessageProperty = DependencyProperty.Register(
            nameof(Message), typeof(SnackbarMessage), typeof(Snackbar), new PropertyMetadata(null));

        public SnackbarMessage Message
        {
            get { return (SnackbarMessage)GetValue(MessageProperty); }
            set { SetValue(MessageProperty, value); }
        }

        public static readonly DependencyProperty IsActiveProperty = DependencyProperty.Register(
            nameof(IsActive), typeof(bool), typeof(Snackbar),
            new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        public bool IsActive
        {
            get { return (bool)GetValue(IsActiveProperty); }
            set { SetValue(IsActiveProperty, value); }
        }
    }

    [TemplatePart(Name = ActionButtonPartName, Type = typeof(ButtonBase))]
    public class SnackbarMessage : ContentControl
    {
        public const string ActionButtonPartName = "PART_ActionButton";

        private ButtonBase _actionButton;

        static SnackbarMessage()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(SnackbarMessage), new FrameworkPropertyMetadata(typeof(SnackbarMessage)));
        }

        public static readonly DependencyProperty ActionContentProperty = DependencyProperty.Register(
            nameof(ActionContent), typeof(object), typeof(SnackbarMessage), new PropertyMetadata(null));

        public object ActionContent
        {
            get { return GetValue(ActionContentProperty); }
            set { SetValue(ActionContentProperty, value); }
        }

        public static readonly RoutedEvent ActionClickEvent = EventManager.RegisterRoutedEvent(
            nameof(ActionClick), RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(SnackbarMessage));

        public event RoutedEventHandler ActionClick
        {
            add { AddHandler(ActionClickEvent, value); }
            remove { RemoveHandler(ActionClickEvent, value); }
        }

        public override void OnApplyTemplate()
        {
            if (_actionButton != null) _actionButton.Click -= ActionButton_Click;
            base.OnApplyTemplate();
            _actionButton = GetTemplateChild(ActionButtonPartName) as ButtonBase;
            if (_actionButton != null) _actionButton.Click += ActionButton_Click;
        }

        private void ActionButton_Click(object sender, RoutedEventArgs e)
        {
            // Only the routed ActionClick is raised here. The library's SnackbarMessage also has
            // an ActionCommand property for this button, and this stub does not.
            RaiseEvent(new RoutedEventArgs(ActionClickEvent, this));
        }
    }
}
