/*
 * Holds the application's process-wide state as public static fields that any code can read or
 * assign at any time, with no locking. Nothing here validates or synchronizes values; whatever
 * code last assigned a field defines what every other reader sees. A few fields take explicit
 * initial values, and the rest stay at their type defaults until other code sets them.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace SYNORIO
{
    internal class Var
    {
        /// <summary>
        /// These fields have no initializer, so strings start null and numbers start at zero;
        /// readers must cope with that until something assigns them.
        /// </summary>
        public static string idtienda;
        public static int cantidad2;
        public static int vencimiento;
        public static int categoria;
        public static int marca;
        public static int impcat;
        public static int impmar;
        public static int impdes;
        public static int impprese;
        public static int mostrarcategoria;
        public static int mostrarmarca;
        public static int descuento;
        public static int sinstock;
        public static int documento;
        public static int usecodigo;
        public static int planfel;
        public static int felusadas;
        public static double bloqueo;
        public static int confirmar;
        public static int corpo;
        public static int preimprimir;
        public static int impiva;
        public static int vertotal;
        public static int mantener_busqueda;
        public static int mantener_busqueda_temp;
        public static int cambio_precio;
        public static int sinqr;
        public static int desbloquearcompra;
        public static int omitirdatos;
        public static int use_proveedor;
        public static string nombre;
        public static string telefonos;
        public static string mensaje1;
        public static string mensaje2;
        public static string nitemisor;
        public static string nombreemisor;
        public static string direccion;
        public static string municipio;
        public static string departamento;
        public static string moneda;
        public static string afiliacion;

        /// <summary>
        /// Static initializers run once, when the class is first used, so later changes to
        /// Properties.Settings.Default are not reflected here unless these fields are reassigned.
        /// </summary>
        public static string servidor = Properties.Settings.Default.servidor;
        public static string logos = Properties.Settings.Default.logos;
        /// <summary>
        /// Stored as a double, so comparisons are numeric: 2.52 counts as less than 2.6 and greater
        /// than 2.5, not segment by segment.
        /// </summary>
        public static double version = 2.52;
        public static int idusuario = 0;
        public static int nivel = 0;
        public static int tipo = 0;
        public static int formato = 1;
        /// <summary>
        /// Lists are created empty rather than left null, so code can enumerate or add to them
        /// before any data is loaded.
        /// </summary>
        public static List<Entidades.Clases.Modulos> modulos = new List<Entidades.Clases.Modulos>();
        public static List<Entidades.Clases.Permiso> permisosmodulos = new List<Entidades.Clases.Permiso>();
        public static List<Entidades.Clases.Permiso> permisosventas = new List<Entidades.Clases.Permiso>();
        public static List<Entidades.Clases.Permiso> permisosinventario = new List<Entidades.Clases.Permiso>();
        public static List<Entidades.Clases.Permiso> permisosinformes = new List<Entidades.Clases.Permiso>();
        /// <summary>
        /// Each inner list is a group of strings whose shape is not enforced here; the code that
        /// fills and reads it decides what each position means.
        /// </summary>
        public static List<List<string>> impresorasprede = new List<List<string>>();
        public static List<Entidades.Clases.Tiendas> tiendas = new List<Entidades.Clases.Tiendas>();
        public static List<Entidades.Clases.Marca> marcas = new List<Entidades.Clases.Marca>();
        public static List<Entidades.Clases.Categoria> categorias = new List<Entidades.Clases.Categoria>();
        public static List<Entidades.Clases.Proveedor> proveedores = new List<Entidades.Clases.Proveedor>();
        public static List<Entidades.Clases.Formato> formatos = new List<Entidades.Clases.Formato>();
        public static List<Entidades.Clases.Usuario> usuarios = new List<Entidades.Clases.Usuario>();
        /// <summary>
        /// obsinventario raises collection-changed notifications that WPF bindings observe, while
        /// inventario is a plain list that does not; adding to one does not update the other.
        /// </summary>
        public static ObservableCollection<Entidades.ProductosBusqueda> obsinventario = new ObservableCollection<Entidades.ProductosBusqueda>();
        public static List<Entidades.ProductosBusqueda> inventario = new List<Entidades.ProductosBusqueda>();
        /// <summary>
        /// Unlike the uninitialized strings above, these start empty, so they can be compared or
        /// concatenated without a null check.
        /// </summary>
        public static string nombreusuario = "";
        public static string logo = "";
        public static string logocolor = "";
        public static string code = "";
        public static string codigo = "";
        public static int sombra = 231;
    }
}
