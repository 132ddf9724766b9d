/*
 * Rebuilds saved sale lines as products, likely for a BackgroundWorker since it takes
 * DoWorkEventArgs. It reads the stored entries from bd and, for each one, asks the server for that
 * inventory item under the current brand, category and store. Each JSON row it gets back becomes a
 * Producto. The presentation and quantity are taken from the stored entry. The finished list is
 * handed back through e.Result.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using SYNORIO.Entidades;
using SYNORIO.Entidades.Clases;
using System.Data.SQLite;
using System.Drawing.Printing;

namespace SYNORIO.Ventas
{
    public partial class Vender : UserControl
    {    
        /// <summary>
        /// If any step throws, the empty catch skips the assignment to e.Result, so the caller sees
        /// no result at all, not a partial list.
        /// </summary>
        void Cargar_GuardadoProceso(object sender, DoWorkEventArgs e)
        {
            try
            {
                List<Guardado> lista = new List<Guardado>();
                List<Producto> list = new List<Producto>();
                lista = bd.ReadData();
                for (int i = 0; i < lista.Count; i++)
                {                   
                    Guardado l = lista[i];
                    // There is one server request per saved entry, so three stored rows mean three
                    // calls. Datos being null just skips that entry.
                    Entidades.Lectura res2 = bases.read(prefijo + "guardados.php?idinventario=" + l.idinventario + "&marca=" + Var.marca + "&categoria=" + Var.categoria + "&idtienda=" + Var.idtienda);
                    if (res2.Datos != null)
                        {
                           
                            for (int j = 0; j <= res2.Datos.Count - 1; j++)
                            {
                                Console.WriteLine(res2.Datos[j] + "     ");
                                dynamic json = JsonConvert.DeserializeObject(res2.Datos[j].ToString());
                                Producto p = new Producto();
                                p.correlativo = json["correlativo"].ToString();
                                p.codigo = json["codigo"].ToString();
                                p.categoria = json["categoria"].ToString();
                                p.producto = json["producto"].ToString();
                                p.marca = json["marca"].ToString();
                                // Int32.Parse throws on a missing or non-numeric field, and one
                                // bad row aborts the whole load through the catch.
                                p.stock = Int32.Parse(json["stock"].ToString());
                                p.cantidad1 = Int32.Parse(json["cantidad1"].ToString());
                                p.cantidad2 = Int32.Parse(json["cantidad2"].ToString());
                                p.idinventario = Int32.Parse(json["idinventario"].ToString());
                                p.idproducto = Int32.Parse(json["idproducto"].ToString());
                                p.compra = Double.Parse(json["compra"].ToString());
                                // The idpresentacion and cantidad come from the saved entry, not
                                // the server, so the restored line keeps what was chosen when it
                                // was saved.
                                p.idpresentacion = l.idpresentacion;              
                                p.presentaciones = json["presentaciones"].ToString();
                                p.Prede = p.PredePedido;
                                p.Prese = p.PredePedido;
                                p.cantidad = l.cantidad; 
                                // The selected price starts out as the default presentation's
                                // price.
                                p.Prese.preciosel = p.Prede.precio;                       
                                list.Add(p);
                               
                            }
                        }
                   
                }
                e.Result = list;
            }
            catch (Exception)
            {

            }
        }
    }
}
