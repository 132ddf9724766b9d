/*
 * Shows the customer list in a grid where the user can search, add and edit customers, open a
 * customer's account and export the list to PDF. On Loaded, a BackgroundWorker reads the customers
 * endpoint off the UI thread. Its completion handler parses each record into an ECliente, fills
 * the shared clientes list and binds that list to grd1. The button handlers all work on that same
 * list: they open dialogs in the RootDialog host, and after a confirmed change they update the
 * list and call refrescar to rebind the grid. Search binds a filtered copy instead, and the next
 * refresh puts the full list back.
 */
using SYNORIO.Entidades;
using SYNORIO.PDF;
using SYNORIO.Utilidades;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace SYNORIO.Clientes
{
    /// <summary>
    /// Lógica de interacción para Clientes.xaml
    /// </summary>
    public partial class Clientes : UserControl
    {
        /// <summary>
        /// Used for the server read, the toast messages and the date text in the PDF header.
        /// </summary>
        Conexion bases = new Conexion();
    
        /// <summary>
        /// DoWork runs on a pool thread and only fetches data. The completion handler runs back on
        /// the UI thread, because the worker is started from the Loaded handler, so it can touch
        /// controls.
        /// </summary>
        System.ComponentModel.BackgroundWorker Cargar_Clientes = new BackgroundWorker();

        /// <summary>
        /// The master list that every handler reads and changes, and the grid's normal ItemsSource.
        /// </summary>
        private List<ECliente> clientes = new List<ECliente>();

        /// <summary>
        /// asignar los subprocesos a la vista
        /// </summary>
        public Clientes()
        {
            InitializeComponent();
            // The handlers are wired once here, so each run of the worker calls each of them once.
            Cargar_Clientes.DoWork += new DoWorkEventHandler(Cargar_ClienteProceso);
          
            Cargar_Clientes.RunWorkerCompleted += new RunWorkerCompletedEventHandler(Cargar_ClienteFin);
        }

        // metodo para cargar la lista de clientes
        private void Cargar_ClienteProceso(object sender, DoWorkEventArgs e) {
            // Returns the raw result without parsing, so all conversion and UI work happens in the
            // completion handler.
            Lectura res = bases.read("clientes/cargarclientes.php?");
            e.Result = res;
        }

        // inserta los clientes en la tabla
        private void Cargar_ClienteFin(object sender, RunWorkerCompletedEventArgs e) {
            try {
                // If the read threw, reading e.Result throws. The catch below then skips the
                // refresh, and the spinner is still hidden.
                Lectura resultado = (Lectura)e.Result;
                if (resultado.Datos != null) {
                    // Clearing first means a repeated load replaces the list instead of appending
                    // duplicates.
                    clientes.Clear();
                    for (int i = 0; i < resultado.Datos.Count; i++) {
                        // Each element is turned back into text and parsed again as a JSON object,
                        // so its fields can be read by key.
                        dynamic dato = JsonConvert.DeserializeObject(resultado.Datos[i].ToString());
                        // A missing key or a value that int.Parse or double.Parse rejects throws
                        // here. The catch then stops the loop, so customers read before that
                        // record stay in the list, but the grid is not refreshed.
                        ECliente persona = new ECliente {
                            IdCliente = int.Parse(dato["idcliente"].ToString()),
                            Nombre = dato["nombre"].ToString(),
                            Nit = dato["nit"].ToString(),
                            Telefono = dato["telefono"].ToString(),
                            Correo = dato["correo"].ToString(),
                            Direccion = dato["direccion"].ToString(),
                            Fechar = dato["fechar"].ToString(),
                            Fechau = dato["fechau"].ToString(),
                            Saldo = double.Parse(dato["saldo"].ToString())
                        };
                        clientes.Add(persona);
                    }
                }
                refrescar();
            } catch (Exception) { 
            }
            // Runs whether or not parsing succeeded, so the loading indicator never stays visible.
            carga.Visibility = Visibility.Collapsed;
        }

        // busca clientes dependiendo del filtro
        private void txtbusqueda_TextChanged(object sender, TextChangedEventArgs e) {
            string filtro = txtbusqueda.Text.Trim().ToLower();
            // A null field is skipped because of ?. combined with == true. An empty filter matches
            // every non-null name. For example, typing " Ana" becomes "ana", which matches the
            // name "ANA LOPEZ".
            List<ECliente> filtrado = clientes.Where(c => c.Nombre?.ToLower().Contains(filtro) == true ||
                                                        c.Direccion?.ToLower().Contains(filtro) == true ||
                                                        c.Nit?.ToLower().Contains(filtro) == true).ToList();
            // A new list is bound here, so clientes stays complete, and refrescar shows everything
            // again.
            grd1.ItemsSource = filtrado;
        }

        // abre la ventana para agregar un nuevo cliente
        private async void btagregar_Click(object sender, RoutedEventArgs e) {
            try {
        
                EditarCliente vista = new EditarCliente();
                // A blank customer with update false tells the dialog to create a new record.
                ECliente persona = new ECliente();
                vista.cliente = persona;
                vista.update = false;
                // The await lasts until the dialog closes. Its resultado flag reports whether the
                // user confirmed.
                await MaterialDesignThemes.Wpf.DialogHost.Show(vista, "RootDialog");
                if (vista.resultado) {
                    clientes.Add(vista.cliente);
                    bases.mensaje(1, "Cliente Agregado Exitosamente");
                    refrescar();
                }
            } catch (Exception) { }
        }

        // refresca los datos de la lista
        private void refrescar() {
            // List<T> raises no change notifications, so clearing the source and setting it again
            // makes the grid read the changed list.
            grd1.ItemsSource = null;
            grd1.ItemsSource = clientes;
        }

        // metodo que se ejecuta al cargar el control
        private void UserControl_Loaded(object sender, RoutedEventArgs e) {
            try {
                Console.WriteLine("clientes x");
                // RunWorkerAsync throws if the worker is still busy. A second Loaded event during
                // a load is ignored by the empty catch. If the load had finished, a second run
                // replaces the list with the customers it reads.
                Cargar_Clientes.RunWorkerAsync();
            } catch (Exception) { }
        }

        // exporta los datos en pdf
        private async void btexportar_Click(object sender, RoutedEventArgs e) {
            try { 
                List<Columna> columnas = new List<Columna>();
                // Widths in order: 10+30+10+20+10+10+10+10, for 110 in total. The order must match
                // the DataTable columns and the row values below.
                columnas.Add(nueva("Id", 10));
                columnas.Add(nueva("Nombre", 30));
                columnas.Add(nueva("Nit", 10));
                columnas.Add(nueva("Direccion", 20));
                columnas.Add(nueva("Registro", 10));
                columnas.Add(nueva("Ultima Compra", 10));
                columnas.Add(nueva("Correo", 10));
                columnas.Add(nueva("Saldo", 10));
                List<string> extras = new List<string>();
                extras.Add("Listado de Clientes");
                // The first line is the title and the second records the generation date and the
                // current user.
                extras.Add("Generado el " + bases.fecha(false) + " por " + Var.nombreusuario);
                DataTable datos = new DataTable();
                datos.Columns.Add("Id");
                datos.Columns.Add("Nombre");
                datos.Columns.Add("Nit");
                datos.Columns.Add("Direccion");
                datos.Columns.Add("Registro");
                datos.Columns.Add("Ultima Compra");
                datos.Columns.Add("Correo");
                datos.Columns.Add("Saldo");

                // Exports the whole list, not the search result shown in the grid.
                foreach (ECliente persona in clientes) {
                    datos.Rows.Add(persona.IdCliente.ToString(),
                                persona.Nombre,
                                persona.Nit,
                                persona.Direccion,
                                persona.Fechar,
                                persona.Fechau,
                                persona.Correo,
                                persona.SaldoFormateado);
                }
                Exportacion exportar = new Exportacion(columnas, datos, extras);
                await MaterialDesignThemes.Wpf.DialogHost.Show(exportar, "RootDialog");

            } catch (Exception) { }
        }

        // inicia la configuracion de una columna
        private Columna nueva(string texto, float b) {
            // Pairs a header name with its width for the export dialog.
            Columna bsa = new Columna();
            bsa.Nombre = texto;
            bsa.Ancho = b;
            return bsa;
        }

        // abre las ventana para editar la informacion del cliente
        private async void bteditar_Click(object sender, RoutedEventArgs e) {
            // Each row's button carries its customer in Tag; any other sender leaves persona null
            // and nothing happens.
            ECliente persona = (sender as Button)?.Tag as ECliente;
            if (persona != null) {
                try {
                    EditarCliente vista = new EditarCliente();
                    vista.cliente = persona;
                    vista.update = true;
                    await MaterialDesignThemes.Wpf.DialogHost.Show(vista, "RootDialog");
                    if (vista.resultado) { 
                        // Every entry with the same IdCliente is replaced by the dialog's
                        // customer, not only the first one.
                        for(int i = 0; i < clientes.Count; i++) {
                            if(clientes[i].IdCliente == persona.IdCliente) {
                                Console.WriteLine(persona.IdCliente);
                                clientes[i] = vista.cliente;
                            }
                        }
                        Console.WriteLine("llega aca");
                        refrescar();
                        bases.mensaje(1, "Cliente Actualizado Exitosamente");
                    }

                } catch (Exception) { }
            }
        }

        // abre la ventana con la cuenta del cliente
        private async void btcuenta_Click(object sender, RoutedEventArgs e) {
            ECliente persona = (sender as Button)?.Tag as ECliente;
            if (persona != null) {
                
                    // There is no try block here, so an exception from this dialog reaches the
                    // caller.
                    Cuenta detalle = new Cuenta(persona);
                    await MaterialDesignThemes.Wpf.DialogHost.Show(detalle, "RootDialog");
                    // Rebinds after the dialog closes so the grid shows the current values of the
                    // list.
                    refrescar();
                    e.Handled = true;
                
            }
        }
    }
}
