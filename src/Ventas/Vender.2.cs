using System.Windows;
using System.Windows.Controls;
using Newtonsoft.Json;
using LiveCharts;
using LiveCharts.Wpf;
using MaterialDesignThemes.Wpf;

namespace SYNORIO.Ventas
{
    /// <summary>
    /// Lógica de interacción para Vender.xaml
    /// </summary>
    
    public partial class Vender : UserControl
    {
    }
}
