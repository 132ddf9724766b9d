/*
 * Records a payment against a credit and prints a receipt for it. verificar checks that an amount
 * and a detail were entered, then sends key/value pairs to the worker, which posts them to the
 * server. When the worker finishes, Cargar_AbonosFin reads the customer data from the reply,
 * lowers saldo and prints a thermal receipt on the chosen printer. The caller must set idcredito
 * and saldo before the first payment.
 */
using SYNORIO.Entidades;
using SYNORIO.PDF;
using SYNORIO.Utilidades;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing.Printing;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace SYNORIO.Informes
{
    /// <summary>
    /// Lógica de interacción para Nuevo_Abono.xaml
    /// </summary>
    public partial class Nuevo_Abono : UserControl
    {
        /// <summary>
        /// Runs the server call off the UI thread; its IsBusy flag is what stops a second payment
        /// from being sent while one is pending.
        /// </summary>
        private BackgroundWorker CargarAbonos = new BackgroundWorker();

        public int idcredito;

        private Conexion bases = new Conexion();

        /// <summary>
        /// Becomes true as soon as a request is sent, whether or not the server later accepts it.
        /// </summary>
        public bool resultado = false;

        /// <summary>
        /// Balance before the next payment; it is lowered after each successful one, so repeated
        /// payments chain from the new value.
        /// </summary>
        public double saldo;

        public Nuevo_Abono()
        {
            InitializeComponent();
            CargarAbonos.DoWork += Cargar_AbonosProceso;
            CargarAbonos.RunWorkerCompleted += Cargar_AbonosFin;
            // The default printer is the first entry of the first list in Var.impresorasprede.
            List<string> imprevede = Var.impresorasprede[0];
            foreach (string nameimpre in PrinterSettings.InstalledPrinters)
            {
                cmbimpresoraventas.Items.Add(nameimpre);
            }
            cmbimpresoraventas.Text = imprevede[0];
        }

        private void Cargar_AbonosProceso(object sender, DoWorkEventArgs e)
        {
            // The argument is the list of [name, value] pairs built in verificar; the returned
            // Lectura goes on to Cargar_AbonosFin as e.Result.
            Lectura info = bases.write("informes/nuevo_abono.php", (List<List<string>>)e.Argument);
            e.Result = info;
        }

        private void Cargar_AbonosFin(object sender, RunWorkerCompletedEventArgs e)
        {
            // An exception, a null result or a false Estado ends here, so no balance change and no
            // receipt.
            if (e.Error != null || e.Result == null || !((Lectura)e.Result).Estado)
            {
                carga.Visibility = Visibility.Hidden;
                bases.error("Abono");
                return;
            }
            Lectura info = (Lectura)e.Result;
            string nit = "";
            string nombre = "";
            string direccion = "";
            dynamic Data;
            if (info.Datos != null)
            {
                // Each row overwrites the previous values, so the last row wins; with no Datos,
                // all three stay empty strings.
                for (int i = 0; i < info.Datos.Count; i++)
                {
                    Data = JsonConvert.DeserializeObject(((object)info.Datos[i]).ToString());
                    nit = Data["nit"].ToString();
                    nombre = Data["nombre"].ToString();
                    direccion = Data["direccion"].ToString();
                }
            }
            // The receipt reads these values in this order: nit, nombre, direccion, credit id, old
            // balance, payment, new balance, detail.
            List<string> anios = new List<string>();
            anios.Add(nit);
            anios.Add(nombre);
            anios.Add(direccion);
            anios.Add(idcredito.ToString());
            anios.Add(saldo.ToString());
            // Parsed with the current culture; e.g. saldo 500 and monto 120 give saldonuevo 380,
            // which becomes saldo.
            double abono = double.Parse(txtmonto.Text);
            double saldonuevo = saldo - abono;
            saldo = saldonuevo;
            anios.Add(abono.ToString());
            anios.Add(saldonuevo.ToString());
            anios.Add(txtdetalle.Text);
            GenerarTermica termica = new GenerarTermica();
            termica.impresora = cmbimpresoraventas.Text;
            termica.abono(anios);
            bases.mensajelibre(1, "Abono realizado con exito", "Abono");
            carga.Visibility = Visibility.Hidden;
            txtmonto.Text = "";
            txtdetalle.Text = "";
        }

        /// <summary>
        /// Enter in the amount box moves focus to the detail box, and Enter there submits.
        /// </summary>
        private void txtmonto_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                txtdetalle.Focus();
            }
        }

        private void txtdetalle_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                verificar();
            }
        }

        private void btnuevo_Click(object sender, RoutedEventArgs e)
        {
            verificar();
        }

        private void verificar()
        {
            // A payment still in progress makes further clicks or Enter presses do nothing.
            if (CargarAbonos.IsBusy)
            {
                return;
            }
            if (txtmonto.Text.Equals(""))
            {
                bases.mensajelibre(2, "Ingrese un monto", "Abono");
                return;
            }
            if (txtdetalle.Text.Equals(""))
            {
                bases.mensajelibre(2, "Ingrese un detalle", "Abono");
                return;
            }
            carga.Visibility = Visibility.Visible;
            List<string> lista_idcredito = new List<string>
            {
                "idcredito",
                idcredito.ToString()
            };
            List<string> lista_monto = new List<string>
            {
                "monto",
                txtmonto.Text
            };
            List<string> lista_idusuario = new List<string>
            {
                "idusuario",
                Var.idusuario.ToString()
            };
            List<string> lista_detalle = new List<string>
            {
                "detalle",
                txtdetalle.Text
            };
            List<List<string>> final = new List<List<string>>
            {
                lista_idcredito,
                lista_monto,
                lista_idusuario,
                lista_detalle
            };
            CargarAbonos.RunWorkerAsync(final);
            resultado = true;
        }

        private void txtmonto_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Each typed character goes to bases.bloqueodecimal together with the current text
            // before it reaches the amount box.
            bases.bloqueodecimal(txtmonto.Text, e);
        }
    }
}
