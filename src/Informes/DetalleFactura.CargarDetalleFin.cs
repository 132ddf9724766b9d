/*
 * Fills the invoice detail view when a background load finishes: each JSON entry in the returned
 * Lectura sets the invoice fields and the labels and text boxes, chooses between the certification
 * panel and the certification data, and starts another request to cargardetalle.php.
 */
using MaterialDesignThemes.Wpf;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SYNORIO.Entidades;
using SYNORIO.Properties;
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using RestSharp;
using Cursors = System.Windows.Input.Cursors;

namespace SYNORIO.Informes
{
	/// <summary>
	/// Lógica de interacción para DetalleFactura.xaml
	/// </summary>
	public partial class DetalleFactura : UserControl
	{
		private void Cargar_CargarDetalleFin(object sender, RunWorkerCompletedEventArgs e)
		{
			try
			{
				// If the result is not a Lectura, the cast throws and the outer catch leaves the
				// view unchanged.
				Lectura lectura = (Lectura)e.Result;
				if (lectura.Datos != null)
				{
					for (int i = 0; i < lectura.Datos.Count; i++)
					{
						string nombre = "";
						string nit = "";
						string direccion = "";
						string autorizacion = "";
						string serie = "";
						string numero = "";
						// Each entry is parsed as dynamic JSON, and a missing key or a non-numeric
						// tipo, metodo, estado, monto or idcliente throws, ending the whole loop
						// silently.
						dynamic dato = JsonConvert.DeserializeObject(lectura.Datos[i].ToString());
						nit = dato["nit"].ToString();
						serie = dato["serie"].ToString();
						correo = dato["correo"].ToString();
						nombre = dato["nombre"].ToString();
						numero = dato["numero"].ToString();
						autorizacion = dato["autorizacion"].ToString();
						direccion = dato["direccion"].ToString();
						docu = int.Parse(dato["tipo"].ToString());
						metodo = int.Parse(dato["metodo"].ToString());
						estado = int.Parse(dato["estado"].ToString());
						montoto = double.Parse(dato["monto"].ToString());
						idcliente = int.Parse(dato["idcliente"].ToString());
						try
						{
							// The certification date is optional, so a missing or unparsable value
							// leaves lbfechacerti as it was.
							fechacertificacion = dato["fechacertificacion"].ToString();
							lbfechacerti.Content = bases.FechaConvert(hora: true, DateTime.Parse(fechacertificacion));
						}
						catch (Exception)
						{
						}
						try
						{
							btfactura.Tag = dato["tiene_credito"].ToString();
						}
						catch (Exception)
						{
							// Tag holds the string from the data when present, otherwise the
							// integer 0.
							btfactura.Tag = 0;
						}
						lbcliente.Content = nombre;
						lbnit.Content = nit;
						lbdireccion.Content = direccion;
						lbcerti.Content = autorizacion;
						lbserie.Content = serie;
						lbnumero.Content = numero;
						txtcliente.Text = nombre;
						txtnit.Text = nit;
						txtdireccion.Text = direccion;
						// An empty or all-space authorization shows pncertificacion and hides
						// grenviar.
						if (lbcerti.Content.ToString().Trim().Equals(""))
						{
							pncertificacion.Visibility = Visibility.Visible;
							grenviar.Visibility = Visibility.Collapsed;
						}
						else
						{
							datoscerti.Visibility = Visibility.Visible;
						}
						// The query string carries Var.categoria, idfactura and Var.marca.
						Cargar.RunWorkerAsync(prefijo + "cargardetalle.php?categoria=" + Var.categoria + "&idfactura=" + idfactura + "&marca=" + Var.marca);
					}
				}
			}
			catch (Exception)
			{
			}
		}
	}
}
