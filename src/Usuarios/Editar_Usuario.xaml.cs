/*
 * Adds or edits a user account and its permission toggles. On load it fills the store combo from
 * Var.tiendas. When update is set it also copies the fields of usuario into the form and starts
 * the Cargar worker, which fetches the user's permissions into four per-module lists and sets the
 * matching toggles. The save button collects name/value pairs, including the permissions as JSON
 * built by perm(), and hands them to the Actualizar worker. On a "bien" reply the completion
 * handler replaces or appends the user in Var.usuarios, sets resultado and closes the dialog. Both
 * workers share the permission lists and the cargalista indicator.
 */
using MaterialDesignThemes.Wpf;
using SYNORIO.Entidades;
using SYNORIO.Entidades.Clases;
using SYNORIO.Utilidades;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace SYNORIO.Usuarios
{
    /// <summary>
    /// Lógica de interacción para Editar_Usuario.xaml
    /// </summary>
    public partial class Editar_Usuario : UserControl
    {
        /// <summary>
        /// User being edited. It is read only in UserControl_Loaded and only when update is true,
        /// so it must be assigned before the control loads.
        /// </summary>
        public Usuario usuario;
        /// <summary>
        /// resultado stays false unless the server answers "bien". update selects edit mode over
        /// add mode and is read when the control loads, so it must be set before then.
        /// </summary>
        public bool resultado = false,update = false;
        /// <summary>
        /// Actualizar sends the save and Cargar loads permissions. Their handlers are attached in
        /// the constructor, and the save button does nothing while either worker is busy.
        /// </summary>
        private BackgroundWorker Actualizar = new BackgroundWorker(),
            Cargar = new BackgroundWorker();
        private Conexion bases = new Conexion();
        /// <summary>
        /// Text form of the edited user's id. It stays empty in add mode, is sent as the
        /// "idusuario" field and goes into the permissions URL.
        /// </summary>
        private string idusuario = "";

        /// <summary>
        /// One list per permission module 1 to 4. Index i holds the state of toggle
        /// bt{module}{i+1}. The lists are filled from the server in edit mode, or with 13, 2, 3 and
        /// 14 default entries by perm() while permisos1 is still empty.
        /// </summary>
        private List<Permiso> permisos1 = new List<Permiso>(), permisos2 = new List<Permiso>(), permisos3 = new List<Permiso>(), permisos4 = new List<Permiso>();

        public Editar_Usuario()
        {
            InitializeComponent();
            Actualizar.DoWork += Cargar_ActualizarProceso;
            Actualizar.RunWorkerCompleted += Cargar_ActualizarFin;

            Cargar.DoWork += Cargar_CargarProceso;
            Cargar.RunWorkerCompleted += Cargar_CargarFin;
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            try {

                // Each store item carries the name as Content and the id as Tag. Saving looks the
                // id up again from the displayed name with obtener_idtienda.
                foreach (Tiendas t in Var.tiendas)
                {
                    ComboBoxItem cbi = new ComboBoxItem();
                    cbi.Content = t.Tienda;
                    cbi.Tag = t.IdTienda;
                    cmbtienda.Items.Add(cbi);
                }
                if (update)
                {
                    idusuario = usuario.idusuario.ToString();
                    txtnombre.Text = usuario.nombre;
                    txtapellido.Text = usuario.apellido;
                    txtusuario.Text = usuario.usuario;
                    // Maps nivel 1 to 5 onto the type text. Saving sends SelectedIndex + 1, so the
                    // combo items must be in this order. Any other nivel leaves the combo
                    // untouched.
                    switch (usuario.nivel)
                    {
                        case 1:
                            cmbtipo.Text = "Administrador";
                            break;
                        case 2:
                            cmbtipo.Text = "Cajero";
                            break;
                        case 3:
                            cmbtipo.Text = "Bodeguero";
                            break;
                        case 4:
                            cmbtipo.Text = "Vendedor";
                            break;
                        case 5:
                            cmbtipo.Text = "Repartidor";
                            break;
                    }
                    // The store is fetched by id so that its name can be shown, because the combo
                    // is driven by Text.
                    cmbtienda.Text = bases.obtener_tienda(usuario.idtienda).Tienda;
                    // Only estado 1 shows as Activo. Every other value shows as Inactivo.
                    if (usuario.estado == 1)
                    {
                        cmbestado.Text = "Activo";
                    }
                    else
                    {
                        cmbestado.Text = "Inactivo";
                    }
                }
                if (!update)
                {
                    btusuario.Content = "Agregar Usuario";
                }
                else
                {
                    cargalista.Visibility = Visibility.Visible;
                    // The permission load runs only in edit mode. In add mode the lists stay empty
                    // until perm() fills them with defaults at save time.
                    Cargar.RunWorkerAsync("usuarios/cargarpermisos.php?idusuario=" + idusuario);
                }
            }
            catch (Exception) { }
        }
        /// <summary>
        /// Builds the request fields from the form and starts the save on the Actualizar worker.
        /// </summary>
        private void btusuario_Click(object sender, RoutedEventArgs e)
        {
            // Blocks a second save, and also a save before the permission load has finished
            // filling the lists.
            if (Actualizar.IsBusy || Cargar.IsBusy) return;
            List<List<string>> da = new List<List<string>>();
            if (update)
            {
                // tipo 2 marks an update and 1 an insert.
                da.Add(new List<string>() { "tipo","2" });
            }
            else
            {
                da.Add(new List<string>() { "tipo", "1" });
            }
            if (update)
            {
                // Edit mode sends an empty password and add mode sends a fixed default. The
                // completion handler stores the same values in its local copy of the user.
                da.Add(new List<string>() { "password","" });
            }
            else
            {
                da.Add(new List<string>() { "password", "1234" });
            }
            da.Add(new List<string>() { "idusuario", idusuario });
            da.Add(new List<string>() { "usuario",txtusuario.Text});
            da.Add(new List<string>() { "nombre",txtnombre.Text});
            da.Add(new List<string>() { "apellido",txtapellido.Text});
            // SelectedIndex 0 gives nivel 1 (Administrador) and index 4 gives nivel 5. With
            // nothing selected the index is -1, so nivel 0 is sent.
            int x = cmbtipo.SelectedIndex + 1;
            da.Add(new List<string>() { "nivel",x.ToString()});
            // Any estado text other than exactly "Activo", including empty, is sent as 0.
            if (cmbestado.Text.Equals("Activo"))
            {
                da.Add(new List<string>() { "estado", "1" });
            }
            else da.Add(new List<string>() { "estado", "0" });
            // The store id is resolved from the displayed name, not from the item's Tag.
            da.Add(new List<string>() { "idtienda",bases.obtener_idtienda(cmbtienda.Text).ToString()});
            // perm() has to run here on the UI thread, because it reads the toggle states.
            da.Add(new List<string>() { "permisos", perm() });
            cargalista.Visibility = Visibility.Visible;
            Actualizar.RunWorkerAsync(da);
        }
        
        /// <summary>
        /// Writes every toggle state into the permission lists and returns them as one JSON array.
        /// </summary>
        private string perm()
        {
            // Defaults are built only when permisos1 is empty, with ids counting from 1 in each
            // module and Estado 0. In edit mode the lists loaded from the server are reused,
            // keeping their ids and modules.
            if (permisos1.Count == 0) {
                for (int x = 0; x <= 12; x++) {
                    Permiso p = new Permiso();
                    p.Idpermiso = x + 1;
                    p.Modulo = 1;
                    p.Estado = 0;
                    permisos1.Add(p);
                }
                for (int x = 0; x <= 1; x++)
                {
                    Permiso p = new Permiso();
                    p.Idpermiso = x + 1;
                    p.Modulo = 2;
                    p.Estado = 0;
                    permisos2.Add(p);
                }
                for (int x = 0; x <= 2; x++)
                {
                    Permiso p = new Permiso();
                    p.Idpermiso = x + 1;
                    p.Modulo = 3;
                    p.Estado = 0;
                    permisos3.Add(p);
                }
                for (int x = 0; x <= 13; x++)
                {
                    Permiso p = new Permiso();
                    p.Idpermiso = x + 1;
                    p.Modulo = 4;
                    p.Estado = 0;
                    permisos4.Add(p);
                }
            }
            // Each toggle overwrites the entry at its index: checked gives 1, and unchecked or
            // indeterminate (null) gives 0. A list shorter than its toggle group makes the
            // indexing throw.
            if (bt11.IsChecked == true)
            {
                permisos1[0].Estado = 1;
            }
            else permisos1[0].Estado = 0;
            if (bt12.IsChecked == true)
            {
                permisos1[1].Estado = 1;
            }
            else permisos1[1].Estado = 0;
            if (bt13.IsChecked == true)
            {
                permisos1[2].Estado = 1;
            }
            else permisos1[2].Estado = 0;
            if (bt14.IsChecked == true)
            {
                permisos1[3].Estado = 1;
            }
            else permisos1[3].Estado = 0;
            if (bt15.IsChecked == true)
            {
                permisos1[4].Estado = 1;
            }
            else permisos1[4].Estado = 0;
            if (bt16.IsChecked == true)
            {
                permisos1[5].Estado = 1;
            }
            else permisos1[5].Estado = 0;
            if (bt17.IsChecked == true)
            {
                permisos1[6].Estado = 1;
            }
            else permisos1[6].Estado = 0;
            if (bt18.IsChecked == true)
            {
                permisos1[7].Estado = 1;
            }
            else permisos1[7].Estado = 0;
            if (bt19.IsChecked == true)
            {
                permisos1[8].Estado = 1;
            }
            else permisos1[8].Estado = 0;
            if (bt110.IsChecked == true)
            {
                permisos1[9].Estado = 1;
            }
            else permisos1[9].Estado = 0;
            if (bt111.IsChecked == true)
            {
                permisos1[10].Estado = 1;
            }
            else permisos1[10].Estado = 0;
            if (bt112.IsChecked == true)
            {
                permisos1[11].Estado = 1;
            }
            else permisos1[11].Estado = 0;
            if (bt113.IsChecked == true)
            {
                permisos1[12].Estado = 1;
            }
            else permisos1[12].Estado = 0;



            // Module 2 has two toggles.
            if (bt21.IsChecked == true)
            {
                permisos2[0].Estado = 1;
            }
            else permisos2[0].Estado = 0;
            if (bt22.IsChecked == true)
            {
                permisos2[1].Estado = 1;
            }
            else permisos2[1].Estado = 0;

            // Module 3 has three toggles.
            if (bt31.IsChecked == true)
            {
                permisos3[0].Estado = 1;
            }
            else permisos3[0].Estado = 0;
            if (bt32.IsChecked == true)
            {
                permisos3[1].Estado = 1;
            }
            else permisos3[1].Estado = 0;
            if (bt33.IsChecked == true)
            {
                permisos3[2].Estado = 1;
            }
            else permisos3[2].Estado = 0;

            // Module 4 has fourteen toggles, indexes 0 to 13.
            if (bt41.IsChecked == true)
            {
                permisos4[0].Estado = 1;
            }
            else permisos4[0].Estado = 0;
            if (bt42.IsChecked == true)
            {
                permisos4[1].Estado = 1;
            }
            else permisos4[1].Estado = 0;
            if (bt43.IsChecked == true)
            {
                permisos4[2].Estado = 1;
            }
            else permisos4[2].Estado = 0;
            if (bt44.IsChecked == true)
            {
                permisos4[3].Estado = 1;
            }
            else permisos4[3].Estado = 0;
            if (bt45.IsChecked == true)
            {
                permisos4[4].Estado = 1;
            }
            else permisos4[4].Estado = 0;
            if (bt46.IsChecked == true)
            {
                permisos4[5].Estado = 1;
            }
            else permisos4[5].Estado = 0;
            if (bt47.IsChecked == true)
            {
                permisos4[6].Estado = 1;
            }
            else permisos4[6].Estado = 0;
            if (bt48.IsChecked == true)
            {
                permisos4[7].Estado = 1;
            }
            else permisos4[7].Estado = 0;
            if (bt49.IsChecked == true)
            {
                permisos4[8].Estado = 1;
            }
            else permisos4[8].Estado = 0;
            if (bt410.IsChecked == true)
            {
                permisos4[9].Estado = 1;
            }
            else permisos4[9].Estado = 0;
            if (bt411.IsChecked == true)
            {
                permisos4[10].Estado = 1;
            }
            else permisos4[10].Estado = 0;
            if (bt412.IsChecked == true)
            {
                permisos4[11].Estado = 1;
            }
            else permisos4[11].Estado = 0;
            if (bt413.IsChecked == true)
            {
                permisos4[12].Estado = 1;
            }
            else permisos4[12].Estado = 0;
            if (bt414.IsChecked == true)
            {
                permisos4[13].Estado = 1;
            }
            else permisos4[13].Estado = 0;
            // When the user being edited is the logged-in user, the session's permission lists are
            // pointed at these same list objects. The session therefore sees the new states before
            // the server confirms the save.
            if (update) {
                if (Var.idusuario == int.Parse(idusuario)) {
                    Var.permisosmodulos = permisos1;
                    Var.permisosventas = permisos2;
                    Var.permisosinventario = permisos3;
                    Var.permisosinformes = permisos4;
                }
            }
            
            // Flattens modules 1 to 4 in order into objects with lowercase keys. For example, a
            // checked bt11 becomes {"idpermiso":1,"modulo":1,"estado":1} as the first element of
            // the indented array.
            List<object> npermisos= new List<object>();
            foreach (Permiso p in permisos1) {
                npermisos.Add(new {
                    idpermiso = p.Idpermiso,
                    modulo = p.Modulo,
                    estado = p.Estado
                });
            }
            foreach (Permiso p in permisos2)
            {
                npermisos.Add(new
                {
                    idpermiso = p.Idpermiso,
                    modulo = p.Modulo,
                    estado = p.Estado
                });
            }
            foreach (Permiso p in permisos3)
            {
                npermisos.Add(new
                {
                    idpermiso = p.Idpermiso,
                    modulo = p.Modulo,
                    estado = p.Estado
                });
            }
            foreach (Permiso p in permisos4)
            {
                npermisos.Add(new
                {
                    idpermiso = p.Idpermiso,
                    modulo = p.Modulo,
                    estado = p.Estado
                });
            }
            return JsonConvert.SerializeObject(npermisos, Newtonsoft.Json.Formatting.Indented);
        }

        /// <summary>
        /// Runs on a background thread and posts the collected fields to actualizarusuario.php. It
        /// only passes the reply back through e.Result.
        /// </summary>
        private void Cargar_ActualizarProceso(object sender, DoWorkEventArgs e)
        {
            Lectura lectura = bases.write("usuarios/actualizarusuario.php", (List<List<string>>)e.Argument);
            e.Result = lectura;
        }

        /// <summary>
        /// Runs on the UI thread after the save request and reads the form controls again to build
        /// the local copy of the user.
        /// </summary>
        private void Cargar_ActualizarFin(object sender, RunWorkerCompletedEventArgs e)
        {
            try {
                Lectura lectura = (Lectura)e.Result;
                if (lectura.Datos != null)
                {
                    // Each reply row is parsed dynamically. Rows whose resultado is not "bien" are
                    // ignored.
                    for (int x = 0; x < lectura.Datos.Count; x++)
                    {
                        dynamic d = JsonConvert.DeserializeObject(lectura.Datos[x].ToString());
                        string resultado = d.resultado.ToString();
                        if (resultado.Equals("bien"))
                        {
                            this.resultado = true;
                            // The id comes from the server reply. In add mode this is the id of
                            // the newly created user.
                            string id = d.id.ToString();
                            // The local copy is rebuilt from the form fields, not from the server
                            // data.
                            Usuario usuario = new Usuario();
                            usuario.idusuario = Int32.Parse(id);
                            usuario.nombre = txtnombre.Text;
                            usuario.apellido = txtapellido.Text;
                            // If the type text matches none of the five names, nivel keeps its
                            // default.
                            if (cmbtipo.Text.Equals("Administrador")) { usuario.nivel = 1; }
                            if (cmbtipo.Text.Equals("Cajero")) { usuario.nivel = 2; }
                            if (cmbtipo.Text.Equals("Bodeguero")) { usuario.nivel = 3; }
                            if (cmbtipo.Text.Equals("Vendedor")) { usuario.nivel = 4; }
                            if (cmbtipo.Text.Equals("Repartidor")) { usuario.nivel = 5; }
                            if (cmbestado.Text.Equals("Activo")) { usuario.estado = 1; }
                            else usuario.estado = 0;
                            // If the store lookup throws, idtienda stays 0 rather than aborting
                            // the update of the local list.
                            int ix = 0;
                            try
                            {
                                ix = bases.obtener_idtienda(cmbtienda.Text);

                            }
                            catch (Exception) { }
                            usuario.idtienda = ix;
                            usuario.usuario = txtusuario.Text;
                            if (update)
                            {
                                usuario.password = "";
                                // Replaces every cached user whose id matches the reply. If none
                                // match, the cache is left unchanged in edit mode.
                                for (int i = 0; i < Var.usuarios.Count; i++)
                                {
                                    Usuario u = Var.usuarios[i];
                                    if (u.idusuario == Int32.Parse(id))
                                    {
                                        Var.usuarios[i] = usuario;
                                    }
                                }
                            }
                            else
                            {
                                usuario.password = "1234";
                                Var.usuarios.Add(usuario);
                            }
                            // Closes the host dialog identified as "RootDialog", which ends the
                            // edit session.
                            DialogHost.CloseDialogCommand.Execute("RootDialog", btcerrar);
                        }
                    }
                }
            }
            catch (Exception) { }
            // The indicator is hidden whether the save succeeded, was rejected or threw.
            cargalista.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// Runs on a background thread and reads the permissions URL built in UserControl_Loaded.
        /// </summary>
        private void Cargar_CargarProceso(object sender, DoWorkEventArgs e)
        {
            Lectura lectura = bases.read(e.Argument.ToString());
            e.Result = lectura;
        }

        /// <summary>
        /// Runs on the UI thread after the permission load. Each row from the server is sorted into
        /// its module list by "modulo". The toggles are then set by position, so rows must arrive
        /// complete and in idpermiso order within each module. If the load fails, or a list is
        /// shorter than its toggle group, saving is disabled and a message is shown, so the
        /// unchecked toggles are never sent.
        /// </summary>
        private void Cargar_CargarFin(object sender, RunWorkerCompletedEventArgs e)
        {
            try
            {
                Lectura lectura = (Lectura)e.Result;
                if (lectura.Datos != null)
                {
                    for (int x = 0; x < lectura.Datos.Count; x++)
                    {
                        dynamic d = JsonConvert.DeserializeObject(lectura.Datos[x].ToString());
                        int permiso = int.Parse(d.permiso.ToString());
                        int modulo = int.Parse(d.modulo.ToString());
                        int estado = int.Parse(d.estado.ToString());
                        Permiso p = new Permiso();
                        p.Idpermiso = permiso;
                        p.Modulo = modulo;
                        p.Estado = estado;
                         // Rows with a modulo outside 1 to 4 are dropped without error.
                         try {
                        switch (modulo) {
                            case 1:permisos1.Add(p);break;
                            case 2:permisos2.Add(p); break;
                            case 3:permisos3.Add(p); break;
                            case 4:permisos4.Add(p); break;
                        }
                        }
                        catch (Exception) { }
                        
                        
                    }
                    // Toggles are only ever switched on here, never cleared, so this relies on
                    // them starting unchecked.
                    if (permisos1[0].Estado == 1)
                    {
                        bt11.IsChecked = true;
                    }
                    if (permisos1[1].Estado == 1)
                    {
                        bt12.IsChecked = true;
                    }
                    if (permisos1[2].Estado == 1)
                    {
                        bt13.IsChecked = true;
                    }
                    if (permisos1[3].Estado == 1)
                    {
                        bt14.IsChecked = true;
                    }
                    if (permisos1[4].Estado == 1)
                    {
                        bt15.IsChecked = true;
                    }
                    if (permisos1[5].Estado == 1)
                    {
                        bt16.IsChecked = true;
                    }
                    if (permisos1[6].Estado == 1)
                    {
                        bt17.IsChecked = true;
                    }
                    if (permisos1[7].Estado == 1)
                    {
                        bt18.IsChecked = true;
                    }
                    if (permisos1[8].Estado == 1)
                    {
                        bt19.IsChecked = true;
                    }
                    if (permisos1[9].Estado == 1)
                    {
                        bt110.IsChecked = true;
                    }
                    if (permisos1[10].Estado == 1)
                    {
                        bt111.IsChecked = true;
                    }
                    if (permisos1[11].Estado == 1)
                    {
                        bt112.IsChecked = true;
                    }
                    if (permisos1[12].Estado == 1)
                    {
                        bt113.IsChecked = true;
                    }

                    if (permisos2[0].Estado == 1)
                    {
                        bt21.IsChecked = true;
                    }
                    if (permisos2[1].Estado == 1)
                    {
                        bt22.IsChecked = true;
                    }

                    if (permisos3[0].Estado == 1)
                    {
                        bt31.IsChecked = true;
                    }
                    if (permisos3[1].Estado == 1)
                    {
                        bt32.IsChecked = true;
                    }
                    if (permisos3[2].Estado == 1)
                    {
                        bt33.IsChecked = true;
                    }

                    if (permisos4[0].Estado == 1)
                    {
                        bt41.IsChecked = true;
                    }
                    if (permisos4[1].Estado == 1)
                    {
                        bt42.IsChecked = true;
                    }
                    if (permisos4[2].Estado == 1)
                    {
                        bt43.IsChecked = true;
                    }
                    if (permisos4[3].Estado == 1)
                    {
                        bt44.IsChecked = true;
                    }
                    if (permisos4[4].Estado == 1)
                    {
                        bt45.IsChecked = true;
                    }
                    if (permisos4[5].Estado == 1)
                    {
                        bt46.IsChecked = true;
                    }
                    if (permisos4[6].Estado == 1)
                    {
                        bt47.IsChecked = true;
                    }
                    if (permisos4[7].Estado == 1)
                    {
                        bt48.IsChecked = true;
                    }
                    if (permisos4[8].Estado == 1)
                    {
                        bt49.IsChecked = true;
                    }
                    if (permisos4[9].Estado == 1)
                    {
                        bt410.IsChecked = true;
                    }
                    if (permisos4[10].Estado == 1)
                    {
                        bt411.IsChecked = true;
                    }
                    if (permisos4[11].Estado == 1)
                    {
                        bt412.IsChecked = true;
                    }
                    if (permisos4[12].Estado == 1)
                    {
                        bt413.IsChecked = true;
                    }
                    if (permisos4[13].Estado == 1)
                    {
                        bt414.IsChecked = true;
                    }
                }
                else
                {
                    btusuario.IsEnabled = false;
                    MessageBox.Show("No se pudieron cargar los permisos del usuario.");
                }
            }
            catch (Exception)
            {
                btusuario.IsEnabled = false;
                MessageBox.Show("No se pudieron cargar los permisos del usuario.");
            }
            // The indicator is hidden on both the success path and the failure path.
            cargalista.Visibility = Visibility.Hidden;
        }
    }
}
