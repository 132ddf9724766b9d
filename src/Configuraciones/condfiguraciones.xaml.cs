/*
 * Builds a settings screen that edits store, system, printer and user options and manages the
 * lists of categories, brands and suppliers. On load it copies the shared `Var` values into
 * toggles, radio buttons, combo boxes and grids. The save buttons turn the controls back into
 * ordered key/value string pairs, update `Var` at once and pass the pairs to `bases.write` on a
 * `BackgroundWorker`. The completion handlers then read a JSON `resultado` field from the first
 * item of the reply. Exports copy the shown lists into local `DataTable`s for an `Exportacion`
 * dialog, and edit dialogs rebind a grid when they report a change.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing.Printing;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using MaterialDesignThemes.Wpf;
using SYNORIO.Entidades;
using SYNORIO.Entidades.Clases;
using SYNORIO.PDF;
using SYNORIO.Utilidades;
using Newtonsoft.Json;

namespace SYNORIO.Configuraciones
{
    public partial class Condfiguraciones : UserControl
    {
        // ------------------ DataTables ------------------
        private readonly DataTable grd1 = new DataTable();
        /// <summary>
        /// `grd1`, `grd2` and `grd3` act only as export buffers: the load handler rebinds every
        /// grid to the `Var` lists, and each export clears and refills its table from those lists.
        /// </summary>
        private readonly DataTable grd2 = new DataTable();
        private readonly DataTable grd3 = new DataTable();

        // ------------------ BackgroundWorkers ------------------
        private readonly BackgroundWorker Guardar = new BackgroundWorker();     // Tienda y Sistema (config)
        private readonly BackgroundWorker Subir = new BackgroundWorker();       // (no usado actualmente)
        /// <summary>
        /// Runs the account update separately from `Guardar`, so a pending store or system save
        /// does not block it.
        /// </summary>
        private readonly BackgroundWorker ActualizarUsuario = new BackgroundWorker(); // Usuario

        // ------------------ Estado / Recursos ------------------
        private readonly Conexion bases = new Conexion();
        /// <summary>
        /// Read only in `UserControl_Loaded`, so it must be set before the control loads for the
        /// user tab to open selected.
        /// </summary>
        public bool usuarioselec = false;

        /// <summary>
        /// Defines the export table columns and wires both workers; `Guardar` serves both the store
        /// save and the system save.
        /// </summary>
        public Condfiguraciones()
        {
            InitializeComponent();

            // Grid de categorias
            grd1.Columns.Add("Id");
            grd1.Columns.Add("Categoria");
            grd1.Columns.Add("Estado");
            // This binding lasts only until `UserControl_Loaded` points `grid1` at
            // `Var.categorias`.
            grid1.ItemsSource = grd1.DefaultView;
            grd2.Columns.Add("Id");
            grd2.Columns.Add("Marca");
            grd2.Columns.Add("Estado");
            grd3.Columns.Add("Id");
            grd3.Columns.Add("Proveedor");
            grd3.Columns.Add("Estado");

            // Workers
            Guardar.DoWork += Cargar_GuardarProceso;
            // A click on either save button while this worker is still busy makes `RunWorkerAsync`
            // throw `InvalidOperationException`; the click's catch absorbs it, so that click sends
            // nothing.
            Guardar.RunWorkerCompleted += Cargar_GuardarFin;

            ActualizarUsuario.DoWork += Cargar_ActualizarUsuarioProceso;
            ActualizarUsuario.RunWorkerCompleted += Cargar_ActualizarUsuarioFin;
        }

        // ------------------ Usuario ------------------
        private void Cargar_ActualizarUsuarioProceso(object sender, DoWorkEventArgs e)
        {
            // Runs on the worker thread. `e.Argument` is the list of key/value pairs built in
            // `btupdateusuario_Click`, and the value returned by `write` becomes `e.Result`.
            var lectura = bases.write("config/usuario.php", (List<List<string>>)e.Argument);
            e.Result = lectura;
        }

        /// <summary>
        /// Runs back on the UI thread, so it can show messages and hide the spinner.
        /// </summary>
        private void Cargar_ActualizarUsuarioFin(object sender, RunWorkerCompletedEventArgs e)
        {
            try
            {
                Lectura lectura = (Lectura)e.Result;
                if (lectura.Datos != null)
                {
                    // Only the first item of `Datos` is parsed. A reply whose `resultado` is
                    // anything other than "bien" produces no message.
                    dynamic json = JsonConvert.DeserializeObject(lectura.Datos[0].ToString());
                    string resultado = json["resultado"].ToString();

                    if (resultado.Equals("bien"))
                    {
                        bases.mensaje(1, "Usuario Actualizado");
                    }
                }
                else
                {
                    // A reply with no `Datos` is reported through `bases.error`.
                    bases.error("Root");
                }
            }
            catch (System.Exception)
            {
            }

            // Sits outside the try block, so the spinner shown in `btupdateusuario_Click` is
            // hidden even when parsing throws.
            cargausu.Visibility = Visibility.Hidden;
        }

        // ------------------ Guardar (Tienda/Sistema) ------------------
        private void Cargar_GuardarProceso(object sender, DoWorkEventArgs e)
        {
            // Both the store save (tipo 1) and the system save (tipo 2) post to the same endpoint.
            // The first pair tells the two kinds apart.
            var lectura = bases.write("config/configuraciones.php", (List<List<string>>)e.Argument);
            e.Result = lectura;
        }

        /// <summary>
        /// Builds one export column from a header text and a width. For example, `nueva("Id", 100)`
        /// yields a column named Id that is 100 wide.
        /// </summary>
        private Columna nueva(string texto, float b)
        {
            var c = new Columna();
            c.Nombre = texto;
            c.Ancho = b;
            return c;
        }

        /// <summary>
        /// Handles the reply for both save kinds in the same way as the user reply, but shows no
        /// spinner.
        /// </summary>
        private void Cargar_GuardarFin(object sender, RunWorkerCompletedEventArgs e)
        {
            try
            {
                Lectura lectura = (Lectura)e.Result;
                if (lectura.Datos != null)
                {
                    dynamic json = JsonConvert.DeserializeObject(lectura.Datos[0].ToString());
                    string resultado = json["resultado"].ToString();

                    if (resultado.Equals("bien"))
                    {
                        bases.mensaje(1, "Configuraciones Guardadas");
                    }
                }
                else
                {
                    bases.error("Root");
                }
            }
            catch (System.Exception)
            {
            }
        }

        // ------------------ Carga inicial de la UI ------------------
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Flags are set only when their `Var` value is 1. Any other value leaves the control
            // in its XAML default rather than unchecking it.
            try
            {
                // Toggles de configuración
                if (Var.vencimiento == 1) btvencimiento.IsChecked = true;
                if (Var.categoria == 1) btcategorias.IsChecked = true;
                if (Var.marca == 1) btmarcas.IsChecked = true;
                if (Var.usecodigo == 1) btcorrelativo.IsChecked = true;
                if (Var.sinstock == 1) btsintock.IsChecked = true;
                if (Var.descuento == 1) btdescuentos.IsChecked = true;
                if (Var.impdes == 1) btimpdes.IsChecked = true;
                if (Var.confirmar == 1) btmostrarconfirmacion.IsChecked = true;

                txtdescuento.Text = Var.bloqueo.ToString() ?? "";

                if (Var.mostrarcategoria == 1) btmostrarcategorias.IsChecked = true;
                if (Var.mostrarmarca == 1) btmostrarmarcas.IsChecked = true;

                // Documento
                switch (Var.documento)
                {
                    // Values outside 1–4 leave every document radio button unchanged.
                    case 1: rdcertificado.IsChecked = true; break;
                    case 2: rdcotizacion.IsChecked = true; break;
                    case 3: rdcomprobante.IsChecked = true; break;
                    case 4: rdna.IsChecked = true; break;
                }

                if (Var.impcat == 1) btimpcategoria.IsChecked = true;
                if (Var.impmar == 1) btimpmarcas.IsChecked = true;

                // Impresoras
                foreach (string impresora in PrinterSettings.InstalledPrinters)
                {
                    // Both combos list the same installed printers, so either role can use any
                    // printer.
                    cmbimpresoraventas.Items.Add(impresora);
                    cmbimpresorainformes.Items.Add(impresora);
                }

                // Entry 0 holds the sales printer as [name, thermal flag] and entry 1 holds the
                // reports printer, with the name first in each.
                if (Var.impresorasprede.Count > 0)
                {
                    var ventas = Var.impresorasprede[0];
                    var informes = Var.impresorasprede[1];

                    cmbimpresoraventas.Text = ventas[0];
                    cmbimpresorainformes.Text = informes[0];

                    // Only the sales entry carries the thermal flag; "1" checks the box.
                    chtermica.IsChecked = ventas[1].Equals("1");
                }

                // Usuario actual
                foreach (Usuario u in Var.usuarios)
                {
                    // Fills the account fields from the user whose id matches the logged-in
                    // `Var.idusuario`. Both password boxes get the stored password, so an
                    // immediate update with no edits passes the match check.
                    if (u.idusuario == Var.idusuario)
                    {
                        txtusuario.Text = u.usuario;
                        txtpass1.Password = u.password;
                        txtpass2.Password = u.password;
                    }
                }

                // Lets a caller open the screen directly on the user tab.
                if (usuarioselec) itemuser.IsSelected = true;

                // Cargar grids de maestro
                grid1.ItemsSource = Var.categorias;
                grid2.ItemsSource = Var.marcas;
                grid3.ItemsSource = Var.proveedores;
            }
            catch (System.Exception)
            {
            }
        }

        // ------------------ Validaciones básicas ------------------
        private void txtdescuento_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Passes the current text and the input event to `bases.bloqueoint`, which decides
            // what may be typed into the discount field.
            bases.bloqueoint(txtdescuento.Text, e);
        }

        // ------------------ Guardar Tienda ------------------
        private void btguardartienda_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Each option becomes a two-item list [key, value]. For example, a checked expiry
                // toggle yields ["vencimiento", "1"] and sets `Var.vencimiento` to 1 before the
                // server answers.
                var tipo = new List<string> { "tipo", "1" };
                var tienda = new List<string> { "idtienda", Var.idtienda };

                var vencimiento = new List<string> { "vencimiento" };
                if (btvencimiento.IsChecked == true) { vencimiento.Add("1"); Var.vencimiento = 1; }
                else { vencimiento.Add("0"); Var.vencimiento = 0; }

                var sinstock = new List<string> { "sinstock" };
                if (btsintock.IsChecked == true) { sinstock.Add("1"); Var.sinstock = 1; }
                else { sinstock.Add("0"); Var.sinstock = 0; }

                var categoria = new List<string> { "categoria" };
                if (btcategorias.IsChecked == true) { categoria.Add("1"); Var.categoria = 1; }
                else { categoria.Add("0"); Var.categoria = 0; }

                var marca = new List<string> { "marca" };
                if (btmarcas.IsChecked == true) { marca.Add("1"); Var.marca = 1; }
                else { marca.Add("0"); Var.marca = 0; }

                // Unlike the other toggles, the images flag is sent but not copied into `Var`.
                var imagenes = new List<string> { "imagenes", btimagenes.IsChecked == true ? "1" : "0" };

                var correlativo = new List<string> { "correlativo" };
                if (btcorrelativo.IsChecked == true) { correlativo.Add("1"); Var.usecodigo = 1; }
                else { correlativo.Add("0"); Var.usecodigo = 0; }

                var descuento = new List<string> { "descuento" };
                if (btdescuentos.IsChecked == true) { descuento.Add("1"); Var.descuento = 1; }
                else { descuento.Add("0"); Var.descuento = 0; }

                // The raw text is sent even when it is not a number.
                var bloqueo = new List<string> { "bloqueo", txtdescuento.Text };
                // `Var.bloqueo` changes only when parsing succeeds. "15" stores 15, while "" or
                // "abc" keeps the old value but still sends the typed text.
                try { Var.bloqueo = int.Parse(txtdescuento.Text); } catch (System.Exception) { }

                // The same pairs are sent in this order, with tipo first.
                var arregloma = new List<List<string>>
                {
                    tipo, tienda, vencimiento, categoria, marca, imagenes,
                    correlativo, descuento, bloqueo, sinstock
                };

                // The reply is handled in `Cargar_GuardarFin`.
                Guardar.RunWorkerAsync(arregloma);
            }
            catch (System.Exception)
            {
            }
        }

        // ------------------ Guardar Sistema ------------------
        private void btguardarsistema_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Tipo 2 marks a system save on the shared endpoint and worker.
                var tipo = new List<string> { "tipo", "2" };
                var tienda = new List<string> { "idtienda", Var.idtienda };

                var mostrarcategoria = new List<string> { "mostrarcategoria" };
                if (btmostrarcategorias.IsChecked == true) { mostrarcategoria.Add("1"); Var.mostrarcategoria = 1; }
                else { mostrarcategoria.Add("0"); Var.mostrarcategoria = 0; }

                var mostrarmarca = new List<string> { "mostrarmarca" };
                if (btmostrarmarcas.IsChecked == true) { mostrarmarca.Add("1"); Var.mostrarmarca = 1; }
                else { mostrarmarca.Add("0"); Var.mostrarmarca = 0; }

                var confir = new List<string> { "confir" };
                if (btmostrarconfirmacion.IsChecked == true) { confir.Add("1"); Var.confirmar = 1; }
                else { confir.Add("0"); Var.confirmar = 0; }

                // The radio buttons fill the value. With none checked the list holds only the key,
                // so `documento[1]` on the console line throws and the catch ends the handler
                // before anything is sent.
                var documento = new List<string> { "documento" };
                if (rdcertificado.IsChecked == true) { documento.Add("1"); Var.documento = 1; }
                if (rdcotizacion.IsChecked == true) { documento.Add("2"); Var.documento = 2; }
                if (rdcomprobante.IsChecked == true) { documento.Add("3"); Var.documento = 3; }
                if (rdna.IsChecked == true) { documento.Add("4"); Var.documento = 4; }
                // Writes the pair to the console as "-key-value-", for example "-documento-3-".
                Console.WriteLine("-" + documento[0] + "-" + documento[1] + "-");

                var impcat = new List<string> { "impcat" };
                if (btimpcategoria.IsChecked == true) { impcat.Add("1"); Var.impcat = 1; }
                else { impcat.Add("0"); Var.impcat = 0; }
                Console.WriteLine("-" + impcat[0] + "-" + impcat[1] + "-");

                var impdes = new List<string> { "impdes" };
                if (btimpdes.IsChecked == true) { impdes.Add("1"); Var.impdes = 1; }
                else { impdes.Add("0"); Var.impdes = 0; }
                Console.WriteLine("-" + impdes[0] + "-" + impdes[1] + "-");

                var impmar = new List<string> { "impmar" };
                if (btimpmarcas.IsChecked == true) { impmar.Add("1"); Var.impmar = 1; }
                else { impmar.Add("0"); Var.impmar = 0; }
                Console.WriteLine("-" + impmar[0] + "-" + impmar[1] + "-");

                // Holds nine pairs, ordered as the system save sends them.
                var arregloma = new List<List<string>>
                {
                    tipo, tienda, mostrarcategoria, mostrarmarca, documento,
                    confir, impcat, impdes, impmar
                };

                // Fails while `Guardar` is still running a store save; see the constructor.
                Guardar.RunWorkerAsync(arregloma);
            }
            catch (System.Exception)
            {
            }
        }

        // ------------------ Guardar Impresoras ------------------
        private void btguardarimpresora_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Printer choices are not sent through a worker. They are stored in `Var` and
                // passed to `bases.actualizarimpresoras` synchronously on the UI thread.
                string termica = "0";
                if (chtermica.IsChecked == true) termica = "1";

                var ventas = new List<string> { cmbimpresoraventas.Text, termica };
                // Keeps the same layout that `UserControl_Loaded` reads: the name first and fixed
                // extra values after it.
                var informes = new List<string> { cmbimpresorainformes.Text, "100", "0" };

                // Replaces the two entries when a list exists and appends them otherwise, so
                // indices 0 and 1 keep their roles.
                if (Var.impresorasprede.Count > 0)
                {
                    Var.impresorasprede[0] = ventas;
                    Var.impresorasprede[1] = informes;
                }
                else
                {
                    Var.impresorasprede.Add(ventas);
                    Var.impresorasprede.Add(informes);
                }

                // The confirmation appears once this call returns without throwing.
                bases.actualizarimpresoras(Var.impresorasprede);
                bases.mensaje(1, "Impresoras Actualizadas");
            }
            catch (System.Exception)
            {
            }
        }

        // ------------------ Exportaciones ------------------
        private async void btexportarcat_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Widths 100, 400 and 100 match the three values added per row below.
                var cols = new List<Columna>();
                cols.Add(nueva("Id", 100));
                cols.Add(nueva("Categoria", 400));
                cols.Add(nueva("Estado", 100));

                // Two header lines: a title and the export date from `bases.Fecha(false)`.
                var datosa = new List<string>();
                datosa.Add("Listado de Categorias");
                datosa.Add("Exportado el " + bases.Fecha(false));

                // The grids show Var.categorias, so the table to export is filled from it.
                grd1.Rows.Clear();
                // Clearing first keeps repeated exports from doubling the rows.
                foreach (Categoria item in Var.categorias)
                {
                    grd1.Rows.Add(item.idcategoria, item.categoria, item.Estado);
                }
                // Shows the export dialog on the "RootDialog" host and waits until it closes.
                var exportar = new Exportacion(cols, grd1, datosa);
                await DialogHost.Show(exportar, "RootDialog");
            }
            catch (System.Exception)
            {
            }
        }

        /// <summary>
        /// Exports brands in the same way as categories, using `grd2` and `Var.marcas`.
        /// </summary>
        private async void btexportarmar_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var cols = new List<Columna>();
                cols.Add(nueva("Id", 100));
                cols.Add(nueva("Marca", 400));
                cols.Add(nueva("Estado", 100));

                var datosa = new List<string>();
                datosa.Add("Listado de Marcas");
                datosa.Add("Exportado el " + bases.Fecha(false));

                // The grids show Var.marcas, so the table to export is filled from it.
                grd2.Rows.Clear();
                // Each brand gives id, name and status, in the column order of `cols`.
                foreach (Marca item in Var.marcas)
                {
                    grd2.Rows.Add(item.idMarca, item.marca, item.Estado);
                }
                var exportar = new Exportacion(cols, grd2, datosa);
                await DialogHost.Show(exportar, "RootDialog");
            }
            catch (System.Exception)
            {
            }
        }

        /// <summary>
        /// Exports suppliers in the same way, using `grd3` and `Var.proveedores`.
        /// </summary>
        private async void btexportarpro_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var cols = new List<Columna>();
                cols.Add(nueva("Id", 100));
                cols.Add(nueva("Proveedor", 400));
                cols.Add(nueva("Estado", 100));

                var datosa = new List<string>();
                datosa.Add("Listado de Proveedores");
                datosa.Add("Exportado el " + bases.Fecha(false));

                // The grids show Var.proveedores, so the table to export is filled from it.
                grd3.Rows.Clear();
                // Each supplier gives id, name and status, in the column order of `cols`.
                foreach (Proveedor item in Var.proveedores)
                {
                    grd3.Rows.Add(item.idproveedor, item.proveedor, item.Estado);
                }
                var exportar = new Exportacion(cols, grd3, datosa);
                await DialogHost.Show(exportar, "RootDialog");
            }
            catch (System.Exception)
            {
            }
        }

        /// <summary>
        /// Each of the three radio handlers sends a different tipo to `panel/updatetipo.php` as
        /// soon as it is checked: 0 here, 1 in `r2_Checked` and 2 in `r3_Checked`.
        /// </summary>
        private void r1_Checked(object sender, RoutedEventArgs e)
        {
            // The call is synchronous on the UI thread, and its result is not read.
            bases.leer("panel/updatetipo.php?tipo=0");
        }

        private void r2_Checked(object sender, RoutedEventArgs e)
        {
            bases.leer("panel/updatetipo.php?tipo=1");
        }

        // ------------------ Editar Marcas ------------------
        private async void bteditarmarca_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // The button's `Tag` holds the brand of its row. If `Tag` is not a `Marca`,
                // nothing opens.
                var p = (sender as Button)?.Tag as Marca;
                if (p != null)
                {
                    // The dialog sets `res` when it has changed the brand.
                    var proveedor = new Editar_Marca(p);
                    await DialogHost.Show(proveedor, "RootDialog");
                    if (proveedor.res)
                    {
                        // Clearing to null first makes the grid rebuild its rows. Assigning the
                        // same list instance again would not count as a change, so the grid would
                        // not refresh.
                        grid2.ItemsSource = null;
                        grid2.ItemsSource = Var.marcas;
                    }
                }
            }
            catch (System.Exception)
            {
            }
        }

        /// <summary>
        /// Sends tipo 2; see `r1_Checked`.
        /// </summary>
        private void r3_Checked(object sender, RoutedEventArgs e)
        {
            bases.leer("panel/updatetipo.php?tipo=2");
        }

        // ------------------ Agregar Marca ------------------
        private async void btagregarmar_Click(object sender, RoutedEventArgs e)
        {
            // A null brand opens the dialog without an existing brand to edit.
            var proveedor = new Editar_Marca(null);
            await DialogHost.Show(proveedor, "RootDialog");
            if (proveedor.res)
            {
                // Rebinds only when the dialog reports a change, and uses the same null-then-list
                // refresh as the edit path.
                grid2.ItemsSource = null;
                grid2.ItemsSource = Var.marcas;
            }
        }

        // ------------------ Editar Categoria ------------------
        private async void bteditarcate_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // Uses the same `Tag` lookup as the brand editor, but for a `Categoria`.
                var p = (sender as Button)?.Tag as Categoria;
                if (p != null)
                {
                    var proveedor = new Editar_Categoria(p);
                    await DialogHost.Show(proveedor, "RootDialog");
                    if (proveedor.res)
                    {
                        // Forces `grid1` to reread `Var.categorias`.
                        grid1.ItemsSource = null;
                        grid1.ItemsSource = Var.categorias;
                    }
                }
            }
            catch (System.Exception)
            {
            }
        }

        // ------------------ Agregar Categoria ------------------
        private async void btagregarcat_Click(object sender, RoutedEventArgs e)
        {
            // A null category opens the dialog without an existing category.
            var proveedor = new Editar_Categoria(null);
            await DialogHost.Show(proveedor, "RootDialog");
            if (proveedor.res)
            {
                grid1.ItemsSource = null;
                grid1.ItemsSource = Var.categorias;
            }
        }

        // ------------------ Editar Proveedor ------------------
        private async void bteditar_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // Uses the same `Tag` lookup for a `Proveedor`.
                var p = (sender as Button)?.Tag as Proveedor;
                if (p != null)
                {
                    var proveedor = new Editar_Proveedor(p);
                    await DialogHost.Show(proveedor, "RootDialog");
                    if (proveedor.res)
                    {
                        // Forces `grid3` to reread `Var.proveedores`.
                        grid3.ItemsSource = null;
                        grid3.ItemsSource = Var.proveedores;
                    }
                }
            }
            catch (System.Exception)
            {
            }
        }

        // ------------------ Usuario: Actualizar ------------------
        private void btupdateusuario_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Checks run in this order: an empty user name stops first, then a password
                // mismatch. For example, "abc" and "abd" show the mismatch warning and send
                // nothing.
                if (txtusuario.Text.Equals(""))
                {
                    bases.mensaje(2, "Ingresa un nombre de usuario");
                }
                else
                {
                    if (txtpass1.Password.Equals(txtpass2.Password))
                    {
                        // Sends the logged-in user's id, so only that account is updated.
                        var idusuario = new List<string> { "idusuario", Var.idusuario.ToString() };
                        var usuario = new List<string> { "usuario", txtusuario.Text };
                        var password = new List<string> { "password", txtpass1.Password };

                        var arregloma = new List<List<string>> { idusuario, usuario, password };
                        // Shows the spinner before the worker starts.
                        // `Cargar_ActualizarUsuarioFin` hides it again.
                        cargausu.Visibility = Visibility.Visible;
                        ActualizarUsuario.RunWorkerAsync(arregloma);
                    }
                    else
                    {
                        bases.mensaje(2, "Las contraseñas no coinciden");
                    }
                }
            }
            catch (System.Exception)
            {
            }
        }

        /// <summary>
        /// Clears the confirmation box when focus arrives, so the password has to be typed again
        /// before the match check can pass.
        /// </summary>
        private void PasswordBox_GotFocus(object sender, RoutedEventArgs e)
        {
            txtpass2.Password = "";
        }

        // ------------------ Agregar Proveedor ------------------
        private async void btagregarpro_Click(object sender, RoutedEventArgs e)
        {
            // A null supplier opens the dialog without an existing supplier.
            var proveedor = new Editar_Proveedor(null);
            await DialogHost.Show(proveedor, "RootDialog");
            if (proveedor.res)
            {
                // Uses the same null-then-list rebind as the supplier edit handler.
                grid3.ItemsSource = null;
                grid3.ItemsSource = Var.proveedores;
            }
        }
    }
}
