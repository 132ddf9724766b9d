// Stand-in for the MaterialDesignThemes library, written for SYNORIO (only the members SYNORIO uses):
// DialogHost lays a dialog over its content and hands back, through Show's Task, the parameter it was closed with.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace MaterialDesignThemes.Wpf
{
    public delegate void DialogClosingEventHandler(object sender, DialogClosingEventArgs eventArgs);

    public class DialogClosingEventArgs : RoutedEventArgs
    {
        public DialogClosingEventArgs(object parameter, RoutedEvent routedEvent, object source)
            : base(routedEvent, source)
        {
            Parameter = parameter;
        }

        /// <summary>The parameter the dialog is being closed with.</summary>
        public object Parameter { get; }
    }

    public class DialogHost : ContentControl
    {
        public static readonly RoutedCommand OpenDialogCommand = new RoutedCommand("OpenDialog", typeof(DialogHost));
        public static readonly RoutedCommand CloseDialogCommand = new RoutedCommand("CloseDialog", typeof(DialogHost));

        private static readonly List<DialogHost> LoadedInstances = new List<DialogHost>();

        // Completes the pending Show (or OpenDialogCommand) with the close parameter.
        private TaskCompletionSource<object> _abierto;
        // True while DialogContent is the content Show put there (it is taken out again on close).
        private bool _contenidoDeShow;

        static DialogHost()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(DialogHost), new FrameworkPropertyMetadata(typeof(DialogHost)));
        }

        public DialogHost()
        {
            Loaded += (s, e) => { if (!LoadedInstances.Contains(this)) LoadedInstances.Add(this); };
            Unloaded += (s, e) => LoadedInstances.Remove(this);
            CommandBindings.Add(new CommandBinding(OpenDialogCommand, OpenDialogHandler, (s, e) => e.CanExecute = !IsOpen));
            CommandBindings.Add(new CommandBinding(CloseDialogCommand, CloseDialogHandler, (s, e) => e.CanExecute = IsOpen));
        }

        public static readonly DependencyProperty IdentifierProperty = DependencyProperty.Register(
            nameof(Identifier), typeof(object), typeof(DialogHost), new PropertyMetadata(null));

        public object Identifier
        {
            get { return GetValue(IdentifierProperty); }
            set { SetValue(IdentifierProperty, value); }
        }

        public static readonly DependencyProperty DialogContentProperty = DependencyProperty.Register(
            nameof(DialogContent), typeof(object), typeof(DialogHost), new PropertyMetadata(null));

        public object DialogContent
        {
            get { return GetValue(DialogContentProperty); }
            set { SetValue(DialogContentProperty, value); }
        }

        public static readonly DependencyProperty IsOpenProperty = DependencyProperty.Register(
            nameof(IsOpen), typeof(bool), typeof(DialogHost),
            new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, IsOpenChanged));

        public bool IsOpen
        {
            get { return (bool)GetValue(IsOpenProperty); }
            set { SetValue(IsOpenProperty, value); }
        }

        public static readonly RoutedEvent DialogClosingEvent = EventManager.RegisterRoutedEvent(
            nameof(DialogClosing), RoutingStrategy.Bubble, typeof(DialogClosingEventHandler), typeof(DialogHost));

        public event DialogClosingEventHandler DialogClosing
        {
            add { AddHandler(DialogClosingEvent, value); }
            remove { RemoveHandler(DialogClosingEvent, value); }
        }

        /// <summary>Shows content over the single loaded DialogHost; completes with the close parameter.</summary>
        public static Task<object> Show(object content)
        {
            return Show(content, null);
        }

        /// <summary>Shows content over the loaded DialogHost whose Identifier is identifier; completes with the close parameter.</summary>
        public static Task<object> Show(object content, object identifier)
        {
            if (content == null) throw new ArgumentNullException(nameof(content));
            var host = Buscar(identifier);
            if (host.IsOpen) throw new InvalidOperationException("DialogHost is already open.");
            host.DialogContent = content;
            host._contenidoDeShow = true;
            return host.Abrir().Task;
        }

        /// <summary>Closes the open dialog of the DialogHost whose Identifier is identifier.</summary>
        public static void Close(object identifier)
        {
            Close(identifier, null);
        }

        /// <summary>Closes the open dialog of the DialogHost whose Identifier is identifier, with parameter as its result.</summary>
        public static void Close(object identifier, object parameter)
        {
            var host = Buscar(identifier);
            if (!host.IsOpen) throw new InvalidOperationException("DialogHost is not open.");
            host.Cerrar(parameter);
        }

        private static DialogHost Buscar(object identifier)
        {
            // With no identifier, any loaded host qualifies: there must be exactly one.
            var hosts = LoadedInstances.Where(h => identifier == null || Equals(h.Identifier, identifier)).ToList();
            if (hosts.Count == 0)
                throw new InvalidOperationException("No loaded DialogHost has the Identifier '" + identifier + "'.");
            if (hosts.Count > 1)
                throw new InvalidOperationException("More than one loaded DialogHost has the Identifier '" + identifier + "'.");
            return hosts[0];
        }

        private TaskCompletionSource<object> Abrir()
        {
            // The awaiting caller resumes through the dispatcher, after the close has finished.
            _abierto = new TaskCompletionSource<object>(TaskCreationOptions.RunContinuationsAsynchronously);
            SetCurrentValue(IsOpenProperty, true);
            return _abierto;
        }

        private void Cerrar(object parameter)
        {
            RaiseEvent(new DialogClosingEventArgs(parameter, DialogClosingEvent, this));
            var abierto = _abierto;
            _abierto = null;
            SetCurrentValue(IsOpenProperty, false);
            // Content from Show leaves the tree, so the hosts inside it unload and it can be shown elsewhere.
            if (_contenidoDeShow)
            {
                _contenidoDeShow = false;
                DialogContent = null;
            }
            abierto?.TrySetResult(parameter);
        }

        private static void IsOpenChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var host = (DialogHost)d;
            // IsOpen set to false from outside (a binding or code): the pending Show ends with no parameter.
            if (!(bool)e.NewValue && host._abierto != null) host.Cerrar(null);
            // Buttons bound to Open/CloseDialogCommand (also those in the new dialog content) ask CanExecute again.
            CommandManager.InvalidateRequerySuggested();
        }

        private void OpenDialogHandler(object sender, ExecutedRoutedEventArgs e)
        {
            Abrir();
            e.Handled = true;
        }

        private void CloseDialogHandler(object sender, ExecutedRoutedEventArgs e)
        {
            Cerrar(e.Parameter);
            e.Handled = true;
        }
    }
}
