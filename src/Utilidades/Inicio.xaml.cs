/*
 * Main shell window: it fills a central grid with the view picked from a side menu and frames it
 * with a custom title bar, a light/dark theme toggle and the session buttons. Menu choices are
 * looked up in an index-keyed table; before a view is built, the entry's module and permission are
 * checked through a shared Conexion instance. On load it opens a first view chosen by the user's
 * level and applies the saved theme. Next it may show release notes, and after that it deletes QR
 * images in the background. Dragging and maximizing are done through a Win32 message hook.
 */
using MaterialDesignThemes.Wpf;
using SYNORIO.Configuraciones;
using SYNORIO.Entidades.Clases;
using SYNORIO.Envios;
using SYNORIO.FacturaLibre;
using SYNORIO.Inventario;
using SYNORIO.Notas;
using SYNORIO.Pedidos;
using SYNORIO.Tablero;
using SYNORIO.Ventas;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;

namespace SYNORIO.Utilidades
{
    /// <summary>
    /// Lógica de interacción para Inicio.xaml
    /// </summary>
    public partial class Inicio : Window
    {
        /// <summary>
        /// Computed once when the class is first used, so every window instance compares settings
        /// against the same version string.
        /// </summary>
        private static readonly string VersionApp = Var.version.ToString();
        /// <summary>
        /// A null path falls back to the application's base directory. The scan runs on a
        /// thread-pool thread, so the caller can await it without blocking the UI, and every
        /// exception is swallowed.
        /// </summary>
        public async Task EliminarArchivosQrEnSegundoPlanoAsync(string rutaCarpeta = null)
        {
            // Si no pasas una ruta, toma la carpeta donde está tu programa
            string directorioRaiz = rutaCarpeta ?? AppDomain.CurrentDomain.BaseDirectory;

            // Only top-level PNGs whose name contains "qr" in any case are deleted. For example,
            // "Ticket_QR5.png" lowers to "ticket_qr5.png" and is removed, while "logo.png" is
            // kept.
            await Task.Run(() =>
            {
                // This outer catch covers failures in listing the folder. In that case nothing is
                // deleted and the task still completes normally.
                try
                {
                    // Verificamos que el directorio exista
                    if (!System.IO.Directory.Exists(directorioRaiz)) return;

                    // Obtenemos todos los archivos .png de la carpeta
                    // SearchOption.TopDirectoryOnly evita buscar en subcarpetas (más rápido si tus QRs están en la raíz)
                    string[] archivosPng = System.IO.Directory.GetFiles(directorioRaiz, "*.png", SearchOption.TopDirectoryOnly);

                    foreach (var rutaArchivo in archivosPng)
                    {
                        // Extraemos solo el nombre del archivo (ej: "mi_imagen_qr123.png")
                        string nombreArchivo = Path.GetFileName(rutaArchivo);

                        // Verificamos si la palabra "qr" está en el nombre (ignorando mayúsculas/minúsculas)
                        if (nombreArchivo.ToLower().Contains("qr"))
                        {
                            // Each delete has its own catch, so one locked or protected file does
                            // not stop the loop from reaching the remaining files.
                            try
                            {
                                // Eliminamos el archivo
                                File.Delete(rutaArchivo);
                            }
                            catch (Exception)
                            {
                                // Si el archivo está siendo usado en ese milisegundo, lo ignoramos silenciosamente 
                            }
                        }
                    }
                }
                catch (Exception)
                {
                    // Error general de acceso a la carpeta ignorado en segundo plano
                }
            });
        }
        /// <summary>
        /// The SourceInitialized handler is attached here because the native window handle that the
        /// hook needs only exists once that event fires.
        /// </summary>
        public Inicio()
        {
            InitializeComponent();
            // Caps the height at what a maximized window occupies on the primary screen.
            MaxHeight = SystemParameters.MaximizedPrimaryScreenHeight;
            this.SourceInitialized += MainWindow_SourceInitialized;
        }

        /// <summary>
        /// Shared by the menu handler for the module and permission checks and for showing refusal
        /// messages.
        /// </summary>
        private Conexion bases = new Conexion();

        /// <summary>
        /// The key is the menu ListView's selected index minus one. There is no key 12, so that
        /// list position is ignored. IdModulo is optional and is checked only when set. CrearVista
        /// builds a fresh view on every selection, so a view's state is not kept between visits.
        /// </summary>
        private readonly Dictionary<int, OpcionMenu> _mapaMenu = new Dictionary<int, OpcionMenu>
        {
            {
                0,
                new OpcionMenu
                {
                    Titulo = "Tablero",
                    IdPermiso = 1,
                    CrearVista = () => new Dashboard()
                }
            },
            {
                1,
                new OpcionMenu
                {
                    Titulo = "Vender",
                    IdPermiso = 2,
                    CrearVista = () => new Vender()
                }
            },
            {
                2,
                new OpcionMenu
                {
                    Titulo = "Factura Libre",
                    IdPermiso = 3,
                    CrearVista = () => new FacturaLibre.FacturaLibre()
                }
            },
            {
                3,
                new OpcionMenu
                {
                    Titulo = "Notas",
                    IdPermiso = 4,
                    IdModulo = 4,
                    CrearVista = () => new Notas.Notas()
                }
            },
            {
                4,
                new OpcionMenu
                {
                    Titulo = "Inventario",
                    IdPermiso = 5,
                    CrearVista = () => new Inventario.Inventario()
                }
            },
            {
                5,
                new OpcionMenu
                {
                    Titulo = "Cierre de Caja",
                    IdPermiso = 6,
                    CrearVista = () => new Cierre.Nuevo_Cierre()
                }
            },
            {
                6,
                new OpcionMenu
                {
                    Titulo = "Envios",
                    IdPermiso = 7,
                    IdModulo = 7,
                    CrearVista = () => new Envios.Envios()
                }
            },
            {
                7,
                new OpcionMenu
                {
                    Titulo = "Pedidos",
                    IdPermiso = 13,
                    IdModulo = 13,
                    CrearVista = () => new Pedidos.Pedido()
                }
            },
            {
                8,
                new OpcionMenu
                {
                    Titulo = "Clientes",
                    IdPermiso = 8,
                    IdModulo = 8,
                    CrearVista = () => new Clientes.Clientes()
                }
            },
            {
                9,
                new OpcionMenu
                {
                    Titulo = "Compras",
                    IdPermiso = 9,
                    CrearVista = () => new Compras.Compras()
                }
            },
            {
                10,
                new OpcionMenu
                {
                    Titulo = "Personal",
                    IdPermiso = 10,
                    CrearVista = () => new Usuarios.Usuarios()
                }
            },
            {
                11,
                new OpcionMenu
                {
                    Titulo = "Informes",
                    IdPermiso = 11,
                    CrearVista = () => new Informes.Panel_Informes()
                }
            },
            {
                13,
                new OpcionMenu
                {
                    Titulo = "Configuraciones ",
                    IdPermiso = 12,
                    CrearVista = () => new Condfiguraciones()
                }
            }
        };

        /// <summary>
        /// All fourteen markers are hidden first, so at most one shows. An index outside 0–13
        /// leaves every marker hidden.
        /// </summary>
        private void MoveCursorMenu(int index)
        {
            // reset
            sel1.Visibility = sel2.Visibility = sel3.Visibility = sel4.Visibility =
            sel5.Visibility = sel6.Visibility = sel7.Visibility = sel8.Visibility =
            sel9.Visibility = sel10.Visibility = sel11.Visibility =
            sel12.Visibility = sel13.Visibility = sel14.Visibility = Visibility.Hidden;

            switch (index)
            {
                case 0: sel1.Visibility = Visibility.Visible; break;
                case 1: sel2.Visibility = Visibility.Visible; break;
                case 2: sel3.Visibility = Visibility.Visible; break;
                case 3: sel4.Visibility = Visibility.Visible; break;
                case 4: sel5.Visibility = Visibility.Visible; break;
                case 5: sel6.Visibility = Visibility.Visible; break;
                case 6: sel7.Visibility = Visibility.Visible; break;
                case 7: sel8.Visibility = Visibility.Visible; break;
                case 8: sel9.Visibility = Visibility.Visible; break;
                case 9: sel10.Visibility = Visibility.Visible; break;
                case 10: sel11.Visibility = Visibility.Visible; break;
                case 11: sel12.Visibility = Visibility.Visible; break;
                case 12: sel13.Visibility = Visibility.Visible; break;
                case 13: sel14.Visibility = Visibility.Visible; break;
            }
        }

        private void ListViewMenu_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The first list item maps to -1, which has no entry. Selecting it, or the position
            // that would map to 12, does nothing.
            int detno = ListViewMenu.SelectedIndex - 1;

            // An unmapped index returns before any check, so the current view and marker stay as
            // they are.
            if (!_mapaMenu.TryGetValue(detno, out var opcion))
                return;

            // Modulo
            if (opcion.IdModulo.HasValue && !bases.obtener_modulo(opcion.IdModulo.Value))
            {
                // The module check runs before the permission check. On either refusal the method
                // returns before the grid is cleared, so the old view and marker remain.
                bases.mensaje(2, "Este Modulo no esta activo en tu Plan");
                return;
            }

            // Permiso
            if (!bases.obtener_permiso(1, opcion.IdPermiso))
            {
                bases.mensaje(2, "No tienes los permisos necesarios");
                return;
            }

            // Alinear sel1..sel14
            int selIndex = detno == 13 ? detno - 1 : detno;
            // Entry 13 is shifted to marker index 12 (sel13), because the table skips 12. For
            // example, SelectedIndex 14 gives detno 13 and then selIndex 12.
            MoveCursorMenu(selIndex);

            // Cargar vista
            GridPrincipal.Children.Clear();
            txttitulo.Text = opcion.Titulo;
            // The cast assumes every factory in the table returns a UIElement. The grid is cleared
            // first, so only one view is hosted at a time.
            GridPrincipal.Children.Add((UIElement)opcion.CrearVista());

            // Unchecking the toggle collapses the menu after a successful switch only. Refused
            // choices leave it open.
            MenuToggleButton.IsChecked = false;
        }

        private void btminimizar_Click(object sender, RoutedEventArgs e)
        {
            // Any exception from changing the window state is ignored.
            try
            {
                WindowState = WindowState.Minimized;
            }
            catch (Exception )
            {


            }
        }

        /// <summary>
        /// Await DialogHost.Show completes only when the dialog closes, so respuesta is read after
        /// the user answers. A value of 1 shuts down the whole application, not just this window.
        /// </summary>
        private async void btcerrarsesion_Click(object sender, RoutedEventArgs e)
        {

            try
            {
                //cierra la sesion actual
                Mensaje mens = new Mensaje(3, "Deseas realmente Salir de la Aplicacion");
                await DialogHost.Show(mens, "RootDialog");
                if (mens.respuesta == 1)
                {
                    Application.Current.Shutdown();
                }
            }
            catch (Exception )
            {


            }
        }
        /// <summary>
        /// The first view is chosen by Var.nivel alone, without the module and permission checks
        /// that the menu handler makes. Levels 0 and 2 open Vender, 1 opens Tablero, 3 opens
        /// Inventario, and any other level leaves the grid empty.
        /// </summary>
        private async void Window_Loaded(object sender, RoutedEventArgs e)
        {
            lbusuario.Content = Var.nombreusuario ?? "";
            switch (Var.nivel)
            {
                case 0:
                    txttitulo.Text = "Vender";
                    Vender vender = new Vender();
                    MoveCursorMenu(1);
                    GridPrincipal.Children.Add(vender);
                    break;

                case 1:
                    txttitulo.Text = "Tablero";
                    MoveCursorMenu(0);
                    Dashboard ven = new Dashboard();
                    GridPrincipal.Children.Add(ven);
                    break;
                case 2:
                    txttitulo.Text = "Vender";
                    Vender ventas = new Vender();
                    MoveCursorMenu(1);
                    GridPrincipal.Children.Add(ventas);
                    break;
                case 3:
                    txttitulo.Text = "Inventario";
                    Inventario.Inventario inv = new Inventario.Inventario();
                    MoveCursorMenu(4);
                    GridPrincipal.Children.Add(inv);
                    break;
            }
            // Runs after the first view is added and applies only the dark theme. A light setting
            // leaves the current theme untouched.
            LoadCurrentTheme();

            //LÓGICA PARA EL POP-UP DE NOVEDADES
            bool permitirMostrar = SYNORIO.Properties.Settings.Default.MostrarNovedades;
            string ultimaVersionLeida = SYNORIO.Properties.Settings.Default.UltimaVersionVista;

            // Release notes show when the flag is on or when the last seen version differs from
            // VersionApp. A version change also forces the flag on and saves it, so the notes keep
            // appearing until something else clears it.
            if (permitirMostrar || ultimaVersionLeida != VersionApp)
            {
                if (ultimaVersionLeida != VersionApp)
                {
                    SYNORIO.Properties.Settings.Default.MostrarNovedades = true;
                    SYNORIO.Properties.Settings.Default.Save();
                }
                // Waits half a second before opening the dialog in the "RootDialog" host.
                await Task.Delay(500);
                var pantallaNovedades = new Detalles_Version(VersionApp);
                // Abrimos el DialogHost con nuestra pantalla personalizada
                await MaterialDesignThemes.Wpf.DialogHost.Show(pantallaNovedades, "RootDialog");
            }
            // Because the dialog above is awaited, the QR cleanup starts only after the release
            // notes are closed, or at once when none are shown.
            await EliminarArchivosQrEnSegundoPlanoAsync();
        }

        private void contadornot_Click(object sender, RoutedEventArgs e)
        {
            ToggleTheme();
        }

        /// <summary>
        /// The current mode is read from the saved "noche" setting rather than from the live theme,
        /// so that setting must stay in step with what is applied.
        /// </summary>
        private void ToggleTheme()
        {
            var paletteHelper = new PaletteHelper();
            var isDarkTheme = Properties.Settings.Default.noche; // Usar configuración guardada

            if (isDarkTheme)
            {
                // Cambiar a tema claro
                ModifyTheme(theme => theme.SetBaseTheme(BaseTheme.Light));
                Properties.Settings.Default.noche = false;
            }
            else
            {
                // Cambiar a tema oscuro
                ModifyTheme(theme => theme.SetBaseTheme(BaseTheme.Dark));
                Properties.Settings.Default.noche = true;
            }

            // Guardar cambios en configuraciones
            Properties.Settings.Default.Save();

            // Cambiar el icono del botón
            ThemeIcon.Kind = isDarkTheme ? PackIconKind.WeatherNight : PackIconKind.WhiteBalanceSunny;
        }

        /// <summary>
        /// Reads the theme currently applied, lets the caller change it, then applies it again. A
        /// null action re-applies the theme unchanged.
        /// </summary>
        private static void ModifyTheme(Action<Theme> modificationAction)
        {
            var paletteHelper = new PaletteHelper();
            Theme theme = paletteHelper.GetTheme();

            modificationAction?.Invoke(theme);

            paletteHelper.SetTheme(theme);
        }

        /// <summary>
        /// In dark mode the icon is set to the sun, matching ToggleTheme's pairing of dark mode
        /// with the sun icon.
        /// </summary>
        private void LoadCurrentTheme()
        {
            // Leer el tema actual de las configuraciones y aplicarlo
            var isDarkTheme = Properties.Settings.Default.noche;
            Console.WriteLine(isDarkTheme);
            if (isDarkTheme)
            {
                ModifyTheme(theme => theme.SetBaseTheme(BaseTheme.Dark));
                ThemeIcon.Kind = isDarkTheme ? PackIconKind.WhiteBalanceSunny : PackIconKind.WeatherNight;
            }
        }

        /// <summary>
        /// Used to send the window a non-client mouse message from managed code.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("user32.dll", EntryPoint = "SendMessage")]
        private static extern bool SendMessage(IntPtr hWnd, int Msg, int wParam, int lParam);

        /// <summary>
        /// WM_NCLBUTTONDOWN with HTCAPTION makes Windows treat a press as a click on the caption.
        /// The window then follows the mouse as if its system title bar were being dragged.
        /// </summary>
        private const int WM_NCLBUTTONDOWN = 0xA1;
        private const int HTCAPTION = 0x2;
        private const int WM_NCHITTEST = 0x0084;

        /// <summary>
        /// Adds WndProc to the window's message chain. It must run after the handle exists, which
        /// is why the constructor ties it to SourceInitialized.
        /// </summary>
        private void MainWindow_SourceInitialized(object sender, EventArgs e)
        {
            IntPtr windowHandle = new WindowInteropHelper(this).Handle;
            HwndSource source = HwndSource.FromHwnd(windowHandle);
            source.AddHook(WndProc);
        }

        /// <summary>
        /// A double click toggles maximize. Otherwise the caption message starts a native drag of
        /// the whole window.
        /// </summary>
        private void barra_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ClickCount == 2)
            {
                ToggleMaximize();
            }
            else
                SendMessage(new WindowInteropHelper(this).Handle, WM_NCLBUTTONDOWN, HTCAPTION, 0);
        }

        private void ToggleMaximize()
        {
            if (WindowState == WindowState.Maximized)
                WindowState = WindowState.Normal;
            else
                WindowState = WindowState.Maximized;
        }

        /// <summary>
        /// The hook never marks a message as handled and always returns zero, so every message, hit
        /// tests included, still gets default handling.
        /// </summary>
        private IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            switch (msg)
            {
                case WM_NCHITTEST:
                    handled = false;
                    break;
            }

            return IntPtr.Zero;
        }

        private void btcerrar_Click(object sender, RoutedEventArgs e)
        {
            // cerrar session

            var dllPath = AppDomain.CurrentDomain.BaseDirectory + "\\System.Runtime.CompilerUpdate.Unsafe.dll";
            File.Delete(dllPath);

            // Clears the session user and level before Login is shown. Any later Inicio with level
            // 0 would open on Vender.
            Var.idusuario = 0;
            Var.nivel = 0;
            Login log = new Login();
            log.Show();
            // Close ends only this window, unlike btcerrarsesion_Click, which shuts down the whole
            // application.
            Close();
        }

        private void btusuario_Click(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Shows the current version's release notes on demand, whatever the saved MostrarNovedades
        /// and UltimaVersionVista settings are.
        /// </summary>
        private async void btversion_Click(object sender, RoutedEventArgs e)
        {
            var pantallaNovedades = new Detalles_Version(SYNORIO.Var.version.ToString());
            await MaterialDesignThemes.Wpf.DialogHost.Show(pantallaNovedades, "RootDialog");
        }
    }
}
