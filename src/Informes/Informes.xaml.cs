/*
 * Builds a tabbed reports panel whose report controls are created on load from the global
 * permission list Var.permisosinformes. UserControl_Loaded runs in three stages: it fills each
 * tab's panel or disables the tab, then moves the selection away from disabled tabs, then
 * collapses three tabs according to Var flags.
 */
namespace SYNORIO.Informes {
  using System.Windows;
  using System.Windows.Controls;

  /// <summary>
  /// Lógica de interacción para Informes.xaml
  /// </summary>
  public partial class Informes : UserControl {
    /// <summary>
    /// InitializeComponent has to run first so that the named panels and tabs exist before the
    /// Loaded handler uses them.
    /// </summary>
    public Informes() {
      InitializeComponent();
    }

    /// <summary>
    /// Each report is created only when the permission entry at its index has Estado 1; otherwise
    /// its tab stays empty and disabled. Cotizaciones has no permission of its own (entry 8 is
    /// "Ocultar ganancia") and always loads, so one tab is always active. Var.permisosinformes
    /// needs at least 11 entries.
    /// </summary>
    private void UserControl_Loaded(object sender, RoutedEventArgs e) {
      if(Var.permisosinformes[0].Estado == 1) {
        informe1.Children.Add(new Ventas());
      } else {
        item1.IsEnabled = false;
      }

      if(Var.permisosinformes[1].Estado == 1) {
        informe2.Children.Add(new Descuentos());
      } else {
        item2.IsEnabled = false;
      }

      if(Var.permisosinformes[2].Estado == 1) {
        informe3.Children.Add(new Libres());
      } else {
        item3.IsEnabled = false;
      }

      if(Var.permisosinformes[3].Estado == 1) {
        informe4.Children.Add(new Compras());
      } else {
        item4.IsEnabled = false;
      }

      if(Var.permisosinformes[4].Estado == 1) {
        informe5.Children.Add(new Stock());
      } else {
        item5.IsEnabled = false;
      }

      if(Var.permisosinformes[5].Estado == 1) {
        informe6.Children.Add(new Vencimientos());
      } else {
        item6.IsEnabled = false;
      }

      if(Var.permisosinformes[6].Estado == 1) {
        informe7.Children.Add(new Cierres());
      } else {
        item7.IsEnabled = false;
      }

      if(Var.permisosinformes[7].Estado == 1) {
        informe8.Children.Add(new SinStock());
      } else {
        item8.IsEnabled = false;
      }

      // The permission entry at index 8 is never checked here, so this report is added regardless
      // of permissions.
      informe9.Children.Add(new Cotizaciones());

      // The permission index stays one below the tab number, so entry 9 controls tab 10.
      if(Var.permisosinformes[9].Estado == 1) {
        informe10.Children.Add(new Creditos());
      } else {
        item10.IsEnabled = false;
      }

      if(Var.permisosinformes[10].Estado == 1) {
        informe11.Children.Add(new Financiero());
      } else {
        item11.IsEnabled = false;
      }

      // Each disabled tab sets the selection to the index just after it, and later checks
      // overwrite earlier ones, so the last disabled tab decides. For example, with tabs 1 and 4
      // disabled, SelectedIndex becomes 1 and then 4, which selects the fifth tab.
      if(item1.IsEnabled == false) {
        tab1.SelectedIndex = 1;
      }

      if(item2.IsEnabled == false) {
        tab1.SelectedIndex = 2;
      }

      if(item3.IsEnabled == false) {
        tab1.SelectedIndex = 3;
      }

      if(item4.IsEnabled == false) {
        tab1.SelectedIndex = 4;
      }

      if(item5.IsEnabled == false) {
        tab1.SelectedIndex = 5;
      }

      if(item6.IsEnabled == false) {
        tab1.SelectedIndex = 6;
      }

      if(item7.IsEnabled == false) {
        tab1.SelectedIndex = 7;
      }

      if(item8.IsEnabled == false) {
        tab1.SelectedIndex = 8;
      }

      if(item9.IsEnabled == false) {
        tab1.SelectedIndex = 9;
      }

      // Tab 11 has no check of its own, so 10 is the highest index this stage sets.
      if(item10.IsEnabled == false) {
        tab1.SelectedIndex = 10;
      }

      // These flags hide tabs even when the report was loaded. A value of zero hides the tab, and
      // any other value leaves it visible.
      if(Var.descuento == 0) {
        item2.Visibility = Visibility.Collapsed;
      }

      if(Var.vencimiento == 0) {
        item6.Visibility = Visibility.Collapsed;
      }

      if(Var.sinstock == 0) {
        item8.Visibility = Visibility.Collapsed;
      }
    }
  }
}
