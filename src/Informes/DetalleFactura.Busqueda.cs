/*
 * Turns the rows of a search result into invoice line controls shown in a panel. Each data entry
 * is parsed as JSON, and its fields fill a new ElementoFactura whose labels show quantity, price,
 * status, discount, presentation and a product name. While doing so it adds each row's discount to
 * totaldescuento and sets impdes to 1 when any discount is positive. Neither value is reset here,
 * so repeated calls keep adding to them. The loading indicator cargalista is hidden at the end
 * whatever happened.
 */
using SYNORIO.Compras;
using SYNORIO.Entidades;
using System;
using System.Windows;
using System.Windows.Controls;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace SYNORIO.Informes {
    /// <summary>
    /// Interaction logic for DetalleFactura.xaml
    /// </summary>
    public partial class DetalleFactura : UserControl {

        private void llenarbusqueda(Lectura busqueda) {

            // Any failure, such as a missing key or a value that does not parse, silently ends the
            // whole loop; rows already added stay in the list and later rows are dropped.
            try{
                if (busqueda.Datos != null) {
                    for (int i = 0; i < busqueda.Datos.Count; i++) {
                        // Each entry is turned into text and parsed again, so it can be read as a
                        // dynamic JSON object indexed by field name.
                        dynamic datos = JsonConvert.DeserializeObject(busqueda.Datos[i].ToString());
                        String id = datos["idproducto"].ToString();
                        String c = datos["cantidad"].ToString();
                        String p = datos["precioventa"].ToString();
                        String e = datos["estado"].ToString();
                        String m = datos["precioventa"].ToString();
                        String g = datos["ganancia"].ToString();
                        String d = datos["descuento"].ToString();
                        String r = datos["presentacion"].ToString();
                        String f = datos["idventa"].ToString();
                        String categoria = datos["categoria"].ToString();
                        String producto = datos["producto"].ToString();
                        String marca = datos["marca"].ToString();
                        String compra = datos["compra"].ToString();
                        String idpresentacion = datos["idpresentacion"].ToString();
                        String cantidadunidad = datos["cantidadunidad"].ToString();
                        String sinstock = datos["sinstock"].ToString();
                        String stock = datos["stock"].ToString();
                        String idinventario = datos["idinventario"].ToString();
                        String precioventa = datos["precio"].ToString();
                        String cantidadt2 = datos["cantidadtotal2"].ToString();
                        Console.WriteLine("Canti2: " + cantidadt2);
                        ElementoFactura ef = new ElementoFactura();
                        ef.compra = compra;
                        ef.idpresentacion = idpresentacion;
                        ef.cantidadunidad = cantidadunidad;
                        ef.sinstock = sinstock;
                        ef.stock = stock;
                        ef.idinventario = idinventario;
                        ef.precioventa = precioventa;
                        ef.id = id;
                        // int.Parse throws on a decimal or empty value, which skips the rest of
                        // the rows through the catch below.
                        ef.cantidadt2 = int.Parse(cantidadt2);
                        // The discount joins the running total before the row is finished, so it
                        // stays counted even if a later parse in this row fails.
                        totaldescuento += Double.Parse(d);
                        ef.lbcantidad.Content = c;
                        ef.precio = Double.Parse(p);
                        ef.lbprecio.Content = bases.dinero(ef.precio);
                        // Status codes other than 1 or 0 are shown as received.
                        if (e.Equals("1")) {
                            e = "Activo";
                        }
                        if (e.Equals("0")) {
                            e = "Anulado";
                        }
                        ef.lbestado.Content = e;
                        // The subtotal is quantity times unit price minus the row's discount as a
                        // flat amount: 3 units at 10.5 with a discount of 2 gives 29.5.
                        ef.sub = Double.Parse(c) * Double.Parse(p);
                        double des = Double.Parse(d);
                        ef.sub -= des;
                        if (des > 0) {
                            impdes = 1;
                        }
                        ef.lbsub.Content = bases.dinero(ef.sub);
                        ef.descuento = Double.Parse(d);
                        ef.lbdescuento.Content = bases.dinero(ef.descuento);
                        ef.lbpresentacion.Content = r;
                        ef.iddetalle = f;
                        // Var flags choose the label: both set gives category, product and brand;
                        // only one set adds just that one; neither set shows the bare product
                        // name.
                        if(Var.mostrarcategoria == 1 && Var.mostrarmarca == 1) {
                            ef.lbproducto.Content = categoria + " " + producto + " " + marca;
                        } else {
                            if (Var.mostrarcategoria == 1) {
                                ef.lbproducto.Content = categoria + " " + producto;
                            } else {
                                if (Var.mostrarmarca == 1) {
                                    ef.lbproducto.Content = producto + " " + marca;
                                } else {
                                    ef.lbproducto.Content = producto;
                                }
                            }
                        }
                        
                        lista.Children.Add(ef);
                    }
                }
            } catch(Exception) {
            }
            // This sits outside the try, so the indicator is hidden even after an error.
            cargalista.Visibility = Visibility.Collapsed;
        }

    }
}
