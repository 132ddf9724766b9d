using System.Collections.Generic;
using Newtonsoft.Json;
using SYNORIO;
using SYNORIO.Entidades.Clases;
using SYNORIO.Utilidades;
using Xunit;

namespace SYNORIO.Tests
{
    /// <summary>
    /// Order lines of shipments (Envios) and customer orders (Pedidos), filled from the server's JSON the way
    /// the windows fill them.
    /// </summary>
    public class EnviosPedidosTests
    {
        Conexion bases = new Conexion();

        // envios/cargar_orden.php: one line per product; SCanti holds the per-store quantities as Base64 JSON.
        [Fact]
        public void Envio_CargarOrden_CantidadesPorTiendaYSub()
        {
            string scanti = bases.Base64Encode("[{\"IdTienda\":2,\"Cantidad1\":3,\"Cantidad2\":1},{\"IdTienda\":5,\"Cantidad1\":4,\"Cantidad2\":0}]");
            string json = "[{\"Codigo\":\"750100\",\"Producto\":\"Cemento\",\"Cantidad1\":40,\"Cantidad2\":6,\"Compra\":55.5,"
                + "\"Idinventario\":31,\"Idproducto\":9,\"idpresentacion\":7,\"descuento\":2.5,\"SubCantidad1\":7,\"SubCantidad2\":1,"
                + "\"Estado\":\"Correcto\",\"SCanti\":\"" + scanti + "\","
                + "\"presentaciones\":[{\"idpresentacion\":6,\"presentacion\":\"Unidad\",\"prede\":1,\"precio\":70,\"cantidad\":1},"
                + "{\"idpresentacion\":7,\"presentacion\":\"Saco\",\"prede\":0,\"precio\":62.5,\"cantidad\":1}]}]";

            // Envios.Cargar_EnvioFin and cargar_producto(p, true).
            List<ProductoEnvio> datos = JsonConvert.DeserializeObject<List<ProductoEnvio>>(json);
            ProductoEnvio p = datos[0];
            p.Cantidades = JsonConvert.DeserializeObject<List<CantidadesEnvio>>(bases.Base64Decode(p.SCanti));

            Assert.Equal("Correcto", p.Estado);
            Assert.Equal(31, p.Idinventario);
            Assert.Equal(2, p.Cantidades.Count);
            Assert.Equal(5, p.Cantidades[1].IdTienda);
            Assert.Equal(4, p.Cantidades[0].Cantidad1 + p.Cantidades[0].Cantidad2);
            // The line's presentation is the one whose id matches (the Saco), not the default one.
            Assert.Equal("Saco", p.presentacion);
            Assert.Equal(62.5, p.Precio);
            // (62.50 - 2.50) x 7
            Assert.Equal(420.0, p.Sub, 6);
        }

        // pedidos/cargar_todos.php, deserialized as Cargar_Pedido does; the chosen order becomes screen lines
        // as Pedido.btcargar_Click builds them.
        [Fact]
        public void Pedido_CargarTodos_ValoresCalculadosYLineas()
        {
            Var.usuarios = new List<Usuario> { new Usuario { idusuario = 4, nombre = "Ana", apellido = "Lopez" } };
            string json = "[{\"idpedido\":12,\"idcliente\":3,\"nit\":\"CF\",\"cliente\":\"Juan\",\"fecha\":\"2024-03-05 14:07:09\",\"idusuario\":4,"
                + "\"productos\":[{\"codigo\":\"A1\",\"producto\":\"Agua\",\"stock\":20,\"idinventario\":31,\"idproducto\":9,\"idpresentacion\":8,"
                + "\"cantidad\":3,\"bonificacion\":1,\"descuento\":1.25,\"peso\":0.5,"
                + "\"presentaciones\":[{\"idpresentacion\":7,\"presentacion\":\"Unidad\",\"prede\":1,\"precio\":10,\"cantidad\":1},"
                + "{\"idpresentacion\":8,\"presentacion\":\"Fardo\",\"prede\":0,\"precio\":110,\"cantidad\":12}]}]}]";

            List<Pedido> pedidos = JsonConvert.DeserializeObject<List<Pedido>>(json);
            Pedido ped = pedidos[0];

            Assert.Equal("05-03-2024 14:07:09", ped.Fecha);
            Assert.Equal("Ana Lopez", ped.Vendedor);
            Producto d = Assert.Single(ped.Productos);
            Assert.Equal("Fardo", d.PredePedido.presentacion);
            Assert.Equal(12, d.PredePedido.cantidad);
            // Weight for the dispatch sheet: 0.5 x 3 x 12.
            Assert.Equal(18.0, d.PesoTotal, 6);

            ProductoEnvio p2 = new ProductoEnvio();
            p2.Cantidad1 = d.stock + d.bonificacion;
            p2.Idinventario = d.idinventario;
            p2.idpresentacion = d.idpresentacion;
            p2.descuento = d.descuento;
            p2.presentaciones = d.Presentaciones;
            p2.SubCantidad1 = d.cantidad + d.bonificacion;

            Assert.Equal(110.0, p2.Precio);
            // (110.00 - 1.25) x (3 + 1)
            Assert.Equal(435.0, p2.Sub, 6);
        }

        // No presentation with the line's id: an empty one, so the line is worth nothing.
        [Fact]
        public void PredePedido_SinCoincidencia_DaPresentacionVacia()
        {
            ProductoEnvio p = new ProductoEnvio { idpresentacion = 9, SubCantidad1 = 5 };
            p.Presentaciones.Add(new Presentacion { idpresentacion = 7, presentacion = "Unidad", prede = 1, precio = 10 });

            Assert.Equal(0, p.PredePedido.idpresentacion);
            Assert.Null(p.presentacion);
            Assert.Equal(0.0, p.Precio);
            Assert.Equal(0.0, p.Sub);
        }

        // Editar_Canti_P changes the line's presentation id: price and Sub follow it.
        [Fact]
        public void Linea_CambioDePresentacion_CambiaPrecioYSub()
        {
            ProductoEnvio p = new ProductoEnvio { idpresentacion = 7, SubCantidad1 = 2, descuento = 0.5 };
            p.Presentaciones = new List<Presentacion>
            {
                new Presentacion { idpresentacion = 7, presentacion = "Unidad", precio = 10 },
                new Presentacion { idpresentacion = 8, presentacion = "Fardo", precio = 110 }
            };
            Assert.Equal(19.0, p.Sub, 6);

            p.idpresentacion = 8;
            p.SubCantidad1 = 3;
            Assert.Equal("Fardo", p.presentacion);
            Assert.Equal(328.5, p.Sub, 6);
        }

        // The presentations of an order item may come as an embedded array or as JSON text.
        [Fact]
        public void Pedido_PresentacionesComoTexto_SeLeenIgual()
        {
            string json = "[{\"idpedido\":13,\"fecha\":\"2024-03-05 09:00:00\",\"idusuario\":99,\"productos\":[{\"idpresentacion\":8,\"cantidad\":2,"
                + "\"presentaciones\":\"[{\\\"idpresentacion\\\":8,\\\"presentacion\\\":\\\"Fardo\\\",\\\"precio\\\":110,\\\"cantidad\\\":12}]\"}]}]";
            Var.usuarios = new List<Usuario> { new Usuario { idusuario = 4, nombre = "Ana", apellido = "Lopez" } };

            Pedido ped = JsonConvert.DeserializeObject<List<Pedido>>(json)[0];

            Assert.Equal("", ped.Vendedor);
            Assert.Equal(110.0, ped.Productos[0].PredePedido.precio);
        }
    }
}
