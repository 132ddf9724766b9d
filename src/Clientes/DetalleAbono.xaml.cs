
/*
 * Shows one EAbono. The code here copies only its Detalle text into txtdetalle, once, when the
 * control is constructed.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

using System.Windows;
using System.Windows.Controls;
using SYNORIO.Utilidades;
using Newtonsoft.Json.Linq;
using SYNORIO.Entidades;

namespace SYNORIO.Clientes
{
    /// <summary>
    /// Lógica de interacción para DetalleAbono.xaml
    /// </summary>
    public partial class DetalleAbono : UserControl
    {
        public DetalleAbono(EAbono abono)
        {
            InitializeComponent();
            txtdetalle.Text = abono.Detalle;

        }
    }
}
