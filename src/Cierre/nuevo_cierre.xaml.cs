/*
 * A WPF control that runs a cash-register closing for a chosen store and cashier. The load button
 * sends the store and user ids to the server; when the totals come back, a second request fetches
 * the invoice rows for the grid. The counted cash and any added vouchers are subtracted from the
 * sales total to show the difference. Closing posts that difference with the vouchers, and a
 * successful reply clears the form. The three BackgroundWorkers share the sales, cash, voucher and
 * subtotal fields, so the totals must be loaded before closing, which is why the close button
 * starts disabled.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using SYNORIO.Entidades;
using MaterialDesignThemes.Wpf;
using SYNORIO.Informes;
using SYNORIO.Utilidades;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Text.Json;
using SYNORIO.Entidades.Clases;



namespace SYNORIO.Cierre
{
    /// <summary>
    /// Lógica de interacción para nuevo_cierre.xaml
    /// </summary>
    public partial class Nuevo_Cierre : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// bases handles every server call and every money label; grd1 is the table the grid shows;
        /// each worker's completion handler runs back on the UI thread and updates the controls.
        /// </summary>
        Conexion bases = new Conexion(); DataTable grd1 = new DataTable(); BackgroundWorker CargarCierre = new BackgroundWorker();
        BackgroundWorker CargarCierres = new BackgroundWorker(); BackgroundWorker Cerrar = new BackgroundWorker();
        /// <summary>
        /// Each entry is the list a voucher dialog returns: element 0 is the voucher id sent when
        /// closing, element 1 is its amount, which is added to vales.
        /// </summary>
        List<List<string>> listavales = new List<List<string>>();
        string prefijo = "cierre/";
        //--------------
        bool cargado = false;
        //--------------
        double vales = 0, venta = 0, efectivo = 0, sub = 0;
        public Nuevo_Cierre()
        {
            InitializeComponent();
            // Column order matters: rows are added by position in Cargar_CierresFin, and the
            // double-click handler reads ID, Fecha and Hora by index 0, 1 and 2.
            grd1.Columns.Add("ID");
            grd1.Columns.Add("Fecha");
            grd1.Columns.Add("Hora");
            grd1.Columns.Add("Nombre");
            grd1.Columns.Add("Monto");
            grd1.Columns.Add("Descuento");
            grid1.ItemsSource = grd1.DefaultView;
            //------------Cargar el cierre del día
            CargarCierre.DoWork += Cargar_CierreProceso;
            CargarCierre.RunWorkerCompleted += Cargar_CierreFin;
            CargarCierres.DoWork += Cargar_CierresProceso;
            CargarCierres.RunWorkerCompleted += Cargar_CierresFin;
            Cerrar.DoWork += Cargar_CerrarProceso;
            Cerrar.RunWorkerCompleted += Cargar_CerrarFin;
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            lbtotal.Content = bases.dinero(0);
            lbtotal2.Content = bases.dinero(0);
            lbtotal3.Content = bases.dinero(0);
            lbtotal4.Content = bases.dinero(0);
            lbtotal5.Content = bases.dinero(0);
            lbtotal6.Content = bases.dinero(0);
            lbsubtotal.Content = bases.dinero(0);
            // One item per store in Var.tiendas, with the store id kept in Tag, which the requests
            // send as idtienda.
            foreach (Tiendas idt in Var.tiendas)
            {
                ComboBoxItem a1 = new ComboBoxItem();
                a1.Content = idt.Tienda;
                a1.Tag = idt.IdTienda;
                cmbtiendas.Items.Add(a1);
            }
            cmbtiendas.SelectedIndex = 0;
            try
            {
                ComboBoxItem cb1 = new ComboBoxItem();
                cb1.Tag = 0;
                cb1.Content = "Todos";
                cmbusuario.Items.Add(cb1);
                // The store id is looked up by the name shown in the combo, not read from the
                // item's Tag; only active users (estado 1) of that store are listed.
                int id = bases.obtener_idtienda(cmbtiendas.Text);
                foreach (Usuario um in Var.usuarios)
                {
                    if (um.idtienda == id && um.estado == 1)
                    {
                        ComboBoxItem cb = new ComboBoxItem();
                        cb.Tag = um.idusuario;
                        cb.Content = um.nombre + " " + um.apellido;
                        cmbusuario.Items.Add(cb);
                    }
                }
                if (cmbusuario.Items.Count > 0)
                {
                    cmbusuario.SelectedIndex = 0;
                }
            }//try
            catch (Exception)
            {

            }//catch
            // calcular does nothing until this flag is set, so text changes raised while the
            // control is still loading leave the subtotal alone.
            cargado = true;
            // When Var.cantidad2 is 1, the two extra amount labels (monto1 and monto2) are shown;
            // otherwise they stay hidden and the first total label is renamed.
            if (Var.cantidad2 == 1)
            {
                lbb.Visibility=System.Windows.Visibility.Visible;
                lbb2.Visibility=System.Windows.Visibility.Visible;
                lbtotal2.Visibility=System.Windows.Visibility.Visible;
                lbtotal3.Visibility=System.Windows.Visibility.Visible;
            }
            else
            {
                lbb3.Content = "Total de Ventas: ";
            }
        }
        #region C A R G A R   C I E R R E -------------------

        private void Cargar_CierreProceso(object sender, DoWorkEventArgs e)
        {
            // Runs on a worker thread and calls the server with the idusuario and idtienda pairs
            // built by btcargar_Click.
            Lectura o = bases.write(prefijo + "cargar_monto.php", (List<List<string>>)e.Argument);
            e.Result = o;
        }

        private void Cargar_CierresProceso(object sender, DoWorkEventArgs e)
        {
            Lectura o2 = bases.write(prefijo + "cargarcierre.php", (List<List<string>>)e.Argument);
            e.Result = o2;
        }
        /// <summary>
        /// Función para obtener el resultado y cargarlo en la lista
        /// </summary>
        private void Cargar_CierreFin(object sender, RunWorkerCompletedEventArgs e)
        {
            try
            {
                // If the worker threw, reading e.Result throws here and the outer catch writes the
                // message to the console.
                Lectura o = (Lectura)e.Result; 
                if (o.Datos != null)
                {
                    grd1.Rows.Clear();
                    //---------------
                    double ab = 0; 
                    double dev = 0; 
                    double fac = 0; 
                    double cam = 0; 
                    double ch5 = 0; 
                    double ab2 = 0;
                    //---------------
                    for (int i = 0; i < o.Datos.Count; i++)
                    {
                        // Each pass replaces the totals with that element's values, so the labels
                        // show the last element's figures; a missing or non-numeric "cambiarias"
                        // keeps ch5 from the pass before.
                        dynamic objeto = JsonConvert.DeserializeObject(o.Datos[i].ToString());
                        ab2 = (double)double.Parse((objeto["abonos"]).ToString());
                        ab = (double)double.Parse((objeto["ventas"]).ToString());
                        dev = (double)double.Parse((objeto["monto1"]).ToString());
                        fac = (double)double.Parse((objeto["monto2"]).ToString());
                        cam = (double)double.Parse((objeto["facturas"]).ToString());
                        try
                        {
                            ch5 = (double)double.Parse((objeto["cambiarias"]).ToString());
                        }
                        catch (Exception) { }
                    }
                    // Sales is ventas plus abonos; for example ventas 1200 and abonos 300 give
                    // venta 1500, which calcular and the close then use.
                    venta = ab+ab2;
                    lbtotal.Content = bases.dinero(venta);
                    lbtotala.Content = bases.dinero(ab2);
                    lbtotal2.Content = bases.dinero(dev);
                    lbtotal3.Content = bases.dinero(fac);
                    lbtotal4.Content = bases.dinero(cam);
                    lbtotal5.Content = bases.dinero(ch5);
                    lbtotal6.Content = bases.dinero(ch5+cam);
                    // Closing is only allowed once a totals reply with data has been received.
                    btcerrar.IsEnabled = true;
                    carga.Visibility = Visibility.Hidden;
                    //----------------  
                    string id = "0"; 
                    string idt = "0"; 
                    //-----------------------
                    ComboBoxItem cb = (ComboBoxItem)cmbusuario.SelectedItem;
                    if (cb != null) {id = cb.Tag.ToString();}
                    //--------------------
                    ComboBoxItem cbt = (ComboBoxItem)cmbtiendas.SelectedItem;
                    if (cbt != null) {idt = cbt.Tag.ToString();}
                    //---------------------
                    List<string> p = new List<string>() { "idusuario", id };
                    List<string> pp = new List<string>() { "idtienda", idt };
                    List<List<string>> envio = new List<List<string>>() { p, pp };
                    //------------
                    carga.Visibility = Visibility.Visible;
                    // Starts the second request only after the totals are in; the spinner stays up
                    // until Cargar_CierresFin hides it.
                    CargarCierres.RunWorkerAsync(envio);
                }//if (o.Datos != null)
                else
                {
                    // A null Datos with Estado true means the server answered with no rows; only
                    // that case hides the spinner and shows the message.
                    if (o.Estado)
                    {
                        carga.Visibility = Visibility.Hidden;
                        bases.mensaje(4, "Sin resultado1");
                    }
                }
            }
            catch (Exception ex) { Console.WriteLine(ex.Message); }
        }
        /// <summary>
        /// Función para obtener el resultado
        /// </summary>
        private void Cargar_CierresFin(object sender, RunWorkerCompletedEventArgs e)
        {
            try
            {
                Lectura o = (Lectura)e.Result;
                if (o.Datos != null)
                {
                    // The grid is rebuilt from scratch each time, so rows from an earlier load
                    // never mix with the new ones.
                    grd1.Rows.Clear();
                    //-----------------
                    for (int i = 0; i < o.Datos.Count; i++)
                    {
                        dynamic objeto = JsonConvert.DeserializeObject(o.Datos[i].ToString());
                        string idf = (string)(objeto["idfactura"]).ToString();
                        string fecha = (string)(objeto["fecha"]).ToString();
                        string hora = (string)(objeto["hora"]).ToString();
                        string razona = (string)(objeto["nombre"]).ToString();
                        // A missing or non-numeric monto or descuento shows as zero rather than
                        // dropping the row.
                        double monto0 = 0;
                        try
                        {
                            monto0 = (double)double.Parse((objeto["monto"]).ToString());
                        }
                        catch (Exception) { }
                        //----------------------
                        double desc0 = 0;
                        try
                        {
                            desc0 = (double)double.Parse((objeto["descuento"]).ToString());
                        }
                        catch (Exception) { }
                        //------------------------
                        string monto = bases.dinero(monto0); string desc = bases.dinero(desc0);
                        // Values go in the grid order ID, Fecha, Hora, Nombre, Monto, Descuento,
                        // with the amounts already formatted as money text.
                        grd1.Rows.Add(new object[] { idf, fecha, hora, razona, monto, desc });
                    }
                    carga.Visibility = Visibility.Hidden;
                }
                else
                {
                    if (o.Estado)
                    {
                        carga.Visibility = Visibility.Hidden;
                        bases.mensaje(4, "Sin resultados");
                    }
                }
            }
            catch (Exception ex) { Console.WriteLine(ex.Message); }
        }
        #endregion
        #region C E R R A R   C A J A  ----------------------------------------
        private void Cargar_CerrarProceso(object sender, DoWorkEventArgs e)
        {
            // Runs on a worker thread with the ten name/value pairs built in iniciar_cierre.
            Lectura o1 = bases.write(prefijo + "cerrarcaja.php", (List<List<string>>)e.Argument);
            e.Result = o1;
        }
        /// <summary>
        /// Función para cargar la impresión del cierre
        /// </summary>
        private void Cargar_CerrarFin(object sender, RunWorkerCompletedEventArgs e)
        {
            try
            {
                Lectura o = (Lectura)e.Result;
                if (o.Datos != null)
                {
                    for (int j = 0; j < o.Datos.Count; j++)
                    {
                        dynamic objeto = JsonConvert.DeserializeObject(o.Datos[j].ToString());
                        // Every element is checked; only "bien" counts as success, and any other
                        // value shows the failure message.
                        string resultado = (string)(objeto["resultado"]).ToString();
                        //----------------
                        if (resultado.Equals("bien"))
                        {
                            // On success the form is cleared so the same totals cannot be closed a
                            // second time without reloading.
                            limpiar();
                            bases.mensaje(1, "Cierre Exitoso");
                        }
                        else
                        {
                            bases.mensaje(4, "No se pudo realizar el cierre");
                        }
                    }
                    carga.Visibility = Visibility.Hidden;
                }
                else
                {
                    // A reply with no data and an exception from the reply both count as a failed
                    // close.
                    carga.Visibility = Visibility.Hidden;
                    bases.mensaje(4, "No se pudo realizar el cierre");
                }
            }
            catch (Exception)
            {
                carga.Visibility = Visibility.Hidden;
                bases.mensaje(4, "No se pudo realizar el cierre");
            }
        }
        #endregion
        //+++++++++++++++++++++++limpiar+++++++++++++++++++
        private void limpiar()
        {
            // The amount fields are reset before txtmonto is cleared, because clearing the text
            // raises TextChanged and calcular; with venta, efectivo and vales already at zero, the
            // recomputed subtotal is 0.
            vales = 0;
            listavales.Clear();
            venta = 0;
            efectivo = 0;
            sub = 0;
            grd1.Rows.Clear();
            // Disabling the button forces a new load before the next close.
            btcerrar.IsEnabled = false;
            txtmonto.Text = "";
            lbsubtotal.Content = "Q. 0.00";
            lbtotal.Content = "Q. 0.00";
        }//limpiar
        //+++++++++++++++++++++++cmbtiendas_dropdownclosed+++++++++++++++
        private void cmbtiendas_DropDownClosed(object sender, EventArgs e)
        {
            try {
                cmbusuario.Items.Clear();
                ComboBoxItem cb1 = new ComboBoxItem();
                cb1.Tag = 0;
                cb1.Content = "Todos";
                cmbusuario.Items.Add(cb1);
                int id = bases.obtener_idtienda(cmbtiendas.Text);
                foreach (Usuario um in Var.usuarios)
                {
                    if (um.idtienda == id && um.estado == 1)
                    {
                        ComboBoxItem cb = new ComboBoxItem();
                        cb.Tag = um.idusuario;
                        cb.Content = um.nombre + " " + um.apellido;
                        cmbusuario.Items.Add(cb);
                    }
                }
                if (cmbusuario.Items.Count > 0) {
                    cmbusuario.SelectedIndex = 0;
                }
            }//try
            catch (Exception) { 
            }//catch
        }
        //+++++++++++++++++++++++++calcular+++++++++++++++++++
        private void calcular()
        {
            if (cargado)
            {//--------
                sub = 0;
                try
                {
                    // If the text does not parse, as when the box is empty, efectivo keeps its
                    // earlier value instead of becoming zero.
                    efectivo = double.Parse(txtmonto.Text);
                }
                catch (Exception) { }//catch
                // Example: venta 1500, efectivo 1200 and vales 250 give sub 50; a negative result
                // means more cash and vouchers than sales.
                sub = venta - efectivo -vales;
                lbsubtotal.Content = bases.dinero(sub);
            }//if   
        }//calcular
        //+++++++++++++++++++++++Btcargar_click+++++++++++++++++++++++++
        private void btcargar_Click(object sender, RoutedEventArgs e)
        {
            try {
                string id = "0"; 
                //--------
                string idt = ""; 
                ComboBoxItem cb = (ComboBoxItem)cmbusuario.SelectedItem;
                if (cb != null) {id = cb.Tag.ToString();}
                //-----
                ComboBoxItem cbt = (ComboBoxItem)cmbtiendas.SelectedItem;
                if (cbt != null) {idt = cbt.Tag.ToString();}
                //-----
                List<string> p = new List<string>() { "idusuario", id };
                List<string> pp = new List<string>() { "idtienda", idt };
                List<List<string>> envio = new List<List<string>>() { p, pp };
                // The spinner shows until a completion handler hides it; clicking again while the
                // worker is busy makes RunWorkerAsync throw, which the catch ignores.
                carga.Visibility = Visibility.Visible; CargarCierre.RunWorkerAsync(envio);
            }//try
            catch (Exception) { }//catch
        }//btcargar_click
        //+++++++++++++++++++++cerrar cierre
        private void iniciar_cierre(double dif)
        {
            try
            {
                // The timestamp is built from local time without zero padding, so single-digit
                // months, days, hours, minutes or seconds go out as one digit.
                List<string> p = new List<string>() { "fecha", DateTime.Now.Year + "-" + DateTime.Now.Month + "-" + DateTime.Now.Day + " " + DateTime.Now.Hour + ":" + DateTime.Now.Minute + ":" + DateTime.Now.Second };
                // The logged-in user (Var.idusuario) is sent as idusuario, while the cashier
                // picked in the combo goes as idcajero.
                List<string> p1 = new List<string>() { "idusuario", Var.idusuario + "" };
                List<string> p2 = new List<string>() { "ventas", venta + "" };
                List<string> p3 = new List<string>() { "efectivo", efectivo + "" };
                List<string> p4 = new List<string>() { "vales", vales + "" };
                List<string> p5 = new List<string>() { "diferencia", dif + "" };
                //--------
                string idt = "0"; ComboBoxItem cb = (ComboBoxItem)cmbtiendas.SelectedItem;
                if (cb != null){ idt = cb.Tag.ToString();}
                //--
                string id = "0"; ComboBoxItem cb1 = (ComboBoxItem)cmbusuario.SelectedItem;
                if (cb1 != null){ id = cb1.Tag.ToString();}
                //--
                List<string> p6 = new List<string>() { "idtienda", idt };
                List<string> p7 = new List<string>() { "idcajero", id };
                //--
                string abo = "{";
                for (int i=0;i<listavales.Count;i++){
                    int j = (i+1);
                    List<string> listaabonos = listavales[i];
                    abo += (i > 0 ? "," : "") + this.p(j+"")+":["+this.p(listaabonos[0])+"]";
                }
                abo+="}";
                List<string> p8 = new List<string>() { "datos", abo };
                //-----
                List<string> p9 = new List<string>() { "items",listavales.Count+""};
                //--
                List<List<string>> envio = new List<List<string>>() { p, p1, p2, p3, p4, p5, p6, p7, p8, p9 };
                carga.Visibility = Visibility.Visible; Cerrar.RunWorkerAsync(envio);
            }//try 
            catch (Exception) { }//catch
        }//iniciar_cierre()
         //++++++++++++++++++++++cerrar+++++++++++++++++
        private async void btcerrar_Click(object sender, RoutedEventArgs e)
        {//---------------------funcion para el cierre------------------
            try
            {
                // Same formula as calcular, recomputed from the fields rather than read from the
                // label.
                double dif = venta - efectivo -vales;
                //-------
                if (dif==0){ iniciar_cierre(dif); }
                else
                {
                    Mensaje men = new Mensaje(3, "Deseas realizar el cierre de Caja con un saldo de: " + dif);
                    await MaterialDesignThemes.Wpf.DialogHost.Show(men, "RootDialog");
                    // Only a reply of 1 from the dialog goes on; any other answer leaves the
                    // totals as they are.
                    if (men.respuesta == 1) {iniciar_cierre(dif);}
                }//else
            }//try
            catch (Exception) {}//catch
        }//btcerrar
        //+++++++++++++++++++++agregar vale+++++++++++++++
        private async void btvale_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Agregar_Vales vale = new Agregar_Vales();
                // The call waits until the voucher dialog is closed before checking its result.
                await MaterialDesignThemes.Wpf.DialogHost.Show(vale, "RootDialog");
                // idvale holds the new voucher's id and its amount once the server registered it.
                if (vale.idvale != null)
                {
                    listavales.Add(vale.idvale);
                    // The amount is added to the running voucher total and the subtotal is
                    // recomputed at once.
                    vales += double.Parse(vale.idvale[1]);
                    calcular();
                }
            }
            catch (Exception) { }
        }
        //+++++++++++++++++++++txtmonto_textchange++++++++
        private void txtmonto_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Every keystroke recomputes the subtotal, guarded by cargado.
            calcular();
        }
        //+++++++++++++++++++++++txtmonto_previewtext++++++
        private void txtmonto_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // The shared helper checks each typed character against the current text so the box
            // takes only decimal amounts.
            bases.bloqueodecimal(txtmonto.Text, e);
        }
        private async void grid1_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // With no row selected, SelectedItem is null and this throws, which the catch
                // ignores. The grid is bound to grd1.DefaultView, so the selected item is a
                // DataRowView of the row shown, whether the view is sorted or not.
                DataRow fila = ((DataRowView)grid1.SelectedItem).Row;
                // Only rows with a non-empty ID open the invoice detail; the date and time columns
                // are joined with a space for the dialog.
                string idfa = fila.ItemArray[0].ToString();
                if (!idfa.Equals(""))
                {
                    Informes.DetalleFactura of = new Informes.DetalleFactura();
                    of.idfactura = idfa;
                    of.fecha = fila.ItemArray[1].ToString() + " " + fila.ItemArray[2].ToString();
                    await MaterialDesignThemes.Wpf.DialogHost.Show(of, "RootDialog");
                }//if
            }
            catch (Exception) { }
        }
        /// <summary>
        /// Wraps the value in double quotes and puts a backslash before any quote inside it, so ids
        /// can be written into the datos text built in iniciar_cierre.
        /// </summary>
        private string p(string val)
        {
            char c = '"';
            string result = "";
            if (val.Contains(c))
            {
                string v1 = "" + c;
                string v2 = "\\" + c;
                val = val.Replace(v1, v2);
            }
            result = c + val + c;
            return result;
        }
    }
}
