/*
 * Confirmation panel shown in a dialog host to finish a sale: the user picks a document type, a
 * payment method, a printer and a thermal option, by checkbox or F-key, while the panel shows the
 * change due on the cash entered. On load it lists the installed printers and preselects the
 * values held in Var. pagar copies the choices into the public fields and closes the dialog.
 */
using MaterialDesignThemes.Wpf;
using SYNORIO.Entidades;
using SYNORIO.Utilidades;
using Newtonsoft.Json;
using QRCoder.Exceptions;
using System;
using System.Collections.Generic;
using System.Drawing.Printing;
using System.Security.Policy;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace SYNORIO.Ventas
{
    /// <summary>
    /// Lógica de interacción para ConfirmarVenta.xaml
    /// </summary>
    public partial class ConfirmarVenta : UserControl
    {
        /// <summary>
        /// Sale total used to work out the change; it must be set before cash is typed, or the
        /// change is measured against 0.
        /// </summary>
        public double totalsx;
        /// <summary>
        /// F1–F4 pick the document type, F6–F8 the payment method, and F5 confirms like the pay
        /// button.
        /// </summary>
        private void UserControl_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.F1)
            {
                chcertificar.IsChecked = true;
            }
            if (e.Key == Key.F2)
            {
                chcotizacion.IsChecked = true;
            }
            if (e.Key == Key.F3)
            {
                chcomprobante.IsChecked = true;
            }
            if (e.Key == Key.F4)
            {
                chna.IsChecked = true;
            }
            if (e.Key == Key.F5)
            {
                pagar();
            }
            if (e.Key == Key.F6)
            {
                chefectivo.IsChecked = true;
            }
            if (e.Key == Key.F7)
            {
                chtarjeta.IsChecked = true;
            }
            if (e.Key == Key.F8)
            {
                chcredito.IsChecked = true;
            }
        }

        /// <summary>
        /// The selection codes stay 0 until pagar runs and finds the matching box checked.
        /// </summary>
        public int tipodoc = 0;
        public int metodopago = 0;
        public int termica = 0;
        public int descuento = 0;
        public string impresora = "";
        private Conexion bases = new Conexion();

        public ConfirmarVenta()
        {
            InitializeComponent();
            lbefectivo.Content = bases.dinero(0);
        }

        /// <summary>
        /// The no-document option hides the gridfel and expander panels; unchecking shows both
        /// again, even when Loaded hid gridfel because Var.planfel was 0.
        /// </summary>
        private void chna_Checked(object sender, RoutedEventArgs e)
        {
            gridfel.Visibility = Visibility.Hidden;
            expander.Visibility = Visibility.Hidden;
        }

        private void chna_Unchecked(object sender, RoutedEventArgs e)
        {
            gridfel.Visibility = Visibility.Visible;
            expander.Visibility = Visibility.Visible;
        }

        private void txtefectivo_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                // Parsed with the current culture; empty or non-numeric text throws and the catch
                // shows zero change.
                double total = double.Parse(txtefectivo.Text);
                // With totalsx 150 and 200 typed, the label shows dinero(50); below the total the
                // label keeps its previous value.
                if( total>= totalsx) {
                    total = total- totalsx;
                    lbefectivo.Content = bases.dinero(total);
                }
            }
            catch (Exception) { 
                lbefectivo.Content = bases.dinero(0);
            }
        }

        private void UserControl_Loaded_1(object sender, RoutedEventArgs e)
        {
            foreach (String impr in PrinterSettings.InstalledPrinters)
            {
                cmbimpresoraventas.Items.Add(impr);
            }

            // Entry 0 holds the default printer name at index 0 and a thermal flag at index 1,
            // where "1" means thermal.
            List<string> impresorasp = Var.impresorasprede[0];

            switch (Var.documento) {
                case 1:
                    chcertificar.IsChecked = true;
                    break;
                case 2:
                    chcotizacion.IsChecked = true;
                    break;
                case 3:
                    chcomprobante.IsChecked = true;
                    break;
                case 4:
                    chna.IsChecked = true;
                    break;
            }

            cmbimpresoraventas.Text = impresorasp[0];
            if (impresorasp[1].Equals("1"))
            {
                chtermica.IsChecked = true;
            }

            // A zero plan hides the gridfel panel; otherwise it shows the used count against the
            // plan total.
            if(Var.planfel == 0){
                gridfel.Visibility = Visibility.Hidden;
            }else {
                txtcantidad.Content = Var.felusadas;
                txttotal.Content = Var.planfel;
            }

            txtefectivo.Focus();

            if (Var.corpo == 1){
                chtermica.Visibility = Visibility.Hidden;
            }

        }

        private void btpagar_Click(object sender, RoutedEventArgs e)
        {
            pagar();
        }

        /// <summary>
        /// The checks run in order, so if more than one box of a group is checked the last one
        /// wins; with none checked the field keeps its current value.
        /// </summary>
        private void pagar() {
            if (chcertificar.IsChecked == true)
            {
                tipodoc = 1;
            }

            if (chcotizacion.IsChecked == true)
            {
                tipodoc = 2;
            }

            if (chcomprobante.IsChecked == true)
            {
                tipodoc = 3;
            }

            if (chna.IsChecked == true)
            {
                tipodoc = 4;
            }

            if (chefectivo.IsChecked == true)
            {
                metodopago = 1;
            }

            if (chtarjeta.IsChecked == true)
            {
                metodopago = 2;
            }

            if (chcredito.IsChecked == true)
            {
                metodopago = 3;
            }

            // termica is only ever set to 1 here, so an unchecked box leaves its current value.
            if(chtermica.IsChecked == true) {
                termica = 1;
            }

            impresora = cmbimpresoraventas.Text;
            // Closing through the "RootDialog" host ends the dialog with the fields already
            // filled.
            DialogHost.CloseDialogCommand.Execute("RootDialog", btcerrar);
        }
    }
}
