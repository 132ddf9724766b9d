/*
 * Runs as background work that turns the records read for a search string into a list of Producto
 * items and returns it through e.Result. The argument goes to bases.read, and each element of
 * Datos is parsed as JSON and copied field by field into a new Producto. A null read or a null
 * Datos gives a null result, which a caller can tell apart from an empty list.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using MaterialDesignThemes.Wpf;
using Newtonsoft;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SYNORIO.Entidades.Clases;
using System.ComponentModel;

namespace SYNORIO.Ventas
{
    /// <summary>
    /// Lógica de interacción para Vender.xaml
    /// </summary>
    public partial class Vender : UserControl
    {
        private void Cargar_CodigoProceso(object sender, DoWorkEventArgs e)
        {
            // e.Argument must not be null, because ToString is called on it directly.
            Entidades.Lectura d = bases.read(e.Argument.ToString());
            if (d == null || d.Datos == null)
            {
                e.Result = null;
            }
            else
            {
                
                List<Producto> ListaMP_CodigoDesc = new List<Producto>();
                foreach (var a in d.Datos)
                {
                    // Parsing to dynamic lets each field be looked up by key, and the ?. keeps
                    // ToString from running on a missing key.
                    dynamic b = JsonConvert.DeserializeObject(a.ToString());
                    // A number that is missing or doesn't parse becomes 0, so "stock": "abc" gives
                    // stock 0. compra is read in the current culture's number format, and cantidad
                    // always starts at 1.
                    var aux = new Producto
                    {
                        correlativo = b["correlativo"]?.ToString(),
                        codigo = b["codigo"]?.ToString(),
                        categoria = b["categoria"]?.ToString(),
                        producto = b["producto"]?.ToString(),
                        marca = b["marca"]?.ToString(),
                        stock = Int32.TryParse(b["stock"]?.ToString(), out int rsp17c2) ? rsp17c2 : 0,
                        cantidad1 = Int32.TryParse(b["cantidad1"]?.ToString(), out int rsp529c2) ? rsp529c2 : 0,
                        cantidad2 = Int32.TryParse(b["cantidad2"]?.ToString(), out int rsp726c2) ? rsp726c2 : 0,
                        idinventario = Int32.TryParse(b["idinventario"]?.ToString(), out int rsp977c2) ? rsp977c2 : 0,
                        idproducto = Int32.TryParse(b["idproducto"]?.ToString(), out int rsp1187c2) ? rsp1187c2 : 0,
                        compra = Double.TryParse(b["compra"]?.ToString(), out double rsp1310c2) ? rsp1310c2 : 0.0,
                        presentaciones = b["presentaciones"]?.ToString(),
                        cantidad = 1
                    };
                    var item = aux;
                    // preciosel is set from Prede.precio only when both Prese and Prede are
                    // non-null after this assignment.
                    item.Prese = item.Prede;
                    if (item.Prese != null && item.Prede != null)
                    {
                        item.Prese.preciosel = item.Prede.precio;
                    }
                    ListaMP_CodigoDesc.Add(item);

                }
                // The list is empty when Datos holds no elements.
                e.Result = ListaMP_CodigoDesc;
            }

        }
    }
}
