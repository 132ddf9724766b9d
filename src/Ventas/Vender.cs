using MaterialDesignThemes.Wpf;
using SYNORIO.Entidades.Clases;
using SYNORIO.Utilidades;
using RestSharp;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Text.Json;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace SYNORIO.Ventas
{
    /// <summary>
    /// Lógica de interacción para Vender.xaml
    /// </summary>
    public partial class Vender : UserControl
    {
        private void Cargar_CodigoFin(object sender, RunWorkerCompletedEventArgs e)
        {
            /*
                Descprcion
                    Esta funcion los productos tomados de la base de datos 
                    y los agragan en el listado de ventas.             
            */

            cargabusqueda.Visibility = Visibility.Hidden;

            // The background worker's result is expected to be a product list; any other type or
            // null becomes null here and is reported as no results.
            List<SYNORIO.Entidades.Clases.Producto> productos = e.Result as List<SYNORIO.Entidades.Clases.Producto>;
            if (productos != null && productos.Count > 0)
            {
                foreach (SYNORIO.Entidades.Clases.Producto pro in productos)
                {
                    agregar_producto(pro);
                }
                calcular();
                txtcodigo.Clear();
                txtcodigo.Focus();
            }
            else
            {
                txtcodigo.Text = "";
                bases.mensaje(SnackType.Warning, "Sin resultados");
                return;
            }
        }
        private async void agregar_producto(SYNORIO.Entidades.Clases.Producto pro)
        {
            /*
                 Descprcion
                    Esta funcion fragan cada producto a la lista       
            */
            try
            {
                // localizar returns zero when the inventory item is not already in the list;
                // otherwise the existing row is handled there and no new row is built.
                if (localizar(pro.idinventario, pro.cantidad) == 0)
                {
                    Entidades.Controles.Producto user = new Entidades.Controles.Producto(pro);
                    // The discount field stays hidden when no discount is configured or when the
                    // second sales permission is off.
                    if (Var.descuento == 0 || Var.permisosventas[1].Estado == 0)
                    {
                        user.txtdescuento.Visibility = Visibility.Hidden;
                        user.lbdescuento.Visibility = Visibility.Hidden;
                    }
                    user.DatosGuardados += cambio;
                    user.Presentacion += DatosPresentacion;
                    user.Limpiar += quitar;
                    // When selling without stock is allowed the row is always added; otherwise a
                    // product with zero or negative stock is refused with a message.
                    if (Var.sinstock == 1)
                    {
                        lista.Children.Add(user);
                    }
                    else
                    {
                        if (pro.stock <= 0)
                        {
                            bases.mensaje(SnackType.Stop, "Stock Insuficiente");

                        }
                        else
                        {
                            lista.Children.Add(user);
                        }
                    }
                    // Totals are recalculated even when the row was refused, so the display always
                    // reflects the current list.
                    calcular();
                    if (cargaguardados && lista.Children.Contains(user))
                    {
                        // Rows are persisted only once cargaguardados is true, so products
                        // replayed from a resumed sale are not written back to the local database
                        // a second time.
                        await bd.SaveOrUpdateAsync(pro.idinventario, pro.cantidad, pro.Prese.idpresentacion, 0);
                    }
                    contenedorlista.ScrollToEnd();
                }
            }
            catch (Exception)
            {
                bases.error("Root");
            }
        }
        private void lbnit_KeyDown(object sender, KeyEventArgs e)
        {
            // Si pico enter validamos si existe el nit en la base de datos
            if (e.Key == Key.Return)
            {
                cnit();
            }
        }
        private void cnit()
        {
            /*
                 Descprcion
                     Esta funcion valida el nit por internte y
                     lo agrega al los datos a la boleta del cliente.
            */
            if (!lbnit.Text.Equals(""))
            {
                try
                {
                    //si es un consumidor final cargamos los datos
                    if (lbnit.Text.ToLower().Equals("cf"))
                    {
                        // The walk-in customer uses the fixed id 1 and generic data, with no
                        // server lookup.
                        cliente.idcliente = 1;
                        cliente.nit = "CF";
                        cliente.cliente= "Consumidor Final";
                        cliente.direccion = "Ciudad";
                        cliente.telefono = "";
                        lbcliente.Text = "Consumidor Final";
                        lbnit.Text = "CF";
                        lbdireccion.Text = "Ciudad";
                        txtcodigo.Focus();
                    }
                    else
                    {
                        /*
                         Si la funcion viene de internet envia la peticion de obtener su información
                         de el servidor           
                         */
                        carganit.Visibility = Visibility.Visible;
                       
                            // The tax number goes into the query string as typed, and the lookup
                            // runs on a background worker so the screen stays responsive.
                            CargarNit.RunWorkerAsync(prefijo + "consultarnit.php?nit=" + lbnit.Text + "&idtienda=" + Var.idtienda);
                            
                        
                        
                        txtcodigo.Focus();
                    }
                }
                catch (Exception) { }
            }
        }
        
        private void btpagar_Click(object sender, RoutedEventArgs e)
        {
            pagara();
        }
       
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            lbsubtotal.Content = bases.dinero(0);
            txtdescuento.Content = bases.dinero(0);
            lbtotal.Content = bases.dinero(0);
            lbefectivo.Content = bases.dinero(0);
            lbnit.Focus();
            bd = new SQLLite();
            verificar_guardado();
            List<List<string>> npresede = Var.impresorasprede;
            // The default printer list must hold at least one entry with two values; an empty list
            // throws here.
            Console.WriteLine(npresede[0][0]);

            //agregar imporesoras a cmb
            foreach (string impresoraName in System.Drawing.Printing.PrinterSettings.InstalledPrinters)
            {
                cmbimpresoraventas.Items.Add(impresoraName);
            }
            //checkbox documento
            switch (Var.documento)
            {
                // Values 1 to 4 select the default document type; any other value leaves every
                // option unchecked.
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
            //configurar fechCa
            var culture = System.Windows.Markup.XmlLanguage.GetLanguage("es-GT");
            dpfecha.Language = culture;
            DateTime today = DateTime.Today;
            dpfecha.SelectedDate = today;
            // The sale date may be moved back at most five days from today.
            dpfecha.DisplayDateStart = today.AddDays(-5);

            cmbimpresoraventas.Text = npresede[0][0];
            // A second value of "1" on the default printer entry marks it as a thermal printer.
            if (npresede[0][1].Equals("1"))
            {
                chtermica.IsChecked = true;
            }


            //if por la opcion de corporacion
            if (Var.corpo == 0)
            {
                lbtelefono.Visibility = Visibility.Hidden;
            }
            
        }

        private async void verificar_guardado()
        {
            /* Descripcion verificar_guardado
                    - Esta funcion verifica si existen datos guardados en la memoria si es asi      
                    -- muestra un mensaje con las siguientes dos opciones
                    -- guardar o regresar los datos
                    -- si guardar es seleccionado los carga mientras
                    -- que si borrar es seleccionado no carga los datos
            */
            List<Guardado> lista = bd.ReadData();// obtenemos los datos 
            // With no saved rows there is nothing to resume, so saving is enabled at once.
            if (lista.Count > 0)// si hay mas uno
            {
                Mensaje mens = new Mensaje(MessageType.Question, "Hay una venta sin finalizar, deseas Cargarla?");
                await DialogHost.Show(mens, "RootDialog");// mostramo el mensaje se dos opciones
                if (mens.respuesta == 1)
                {
                    // cargaremos lo guardado y 
                    cargalista.Visibility = Visibility.Visible;
                    // Saving is not switched on here; loading the stored rows must not trigger
                    // writes for the same rows.
                    CargarGuardado.RunWorkerAsync(lista);// cargamo los guardados

                }
                else
                {
                    // Declining the resume deletes the saved sale and turns saving on, so new rows
                    // start a fresh record.
                    cargaguardados = true;
                    bd.eliminar();
                    // aqui borramos losdatos guardados
                }
            }
            else
            {
                cargaguardados = true;
            }
        }

    }



}
