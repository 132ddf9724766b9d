namespace SYNORIO.Stiky
{
    /// <summary>
    /// Una linea de la matriz que DetalleFactura envia a informes/certificar.php. Solo se
    /// serializa a JSON: los nombres de las propiedades son las claves, en el orden de la matriz
    /// de Vender (codigo, cantidad, producto, precio, general, sincf, ganancia, descuento, ...).
    /// </summary>
    public class BodyItem<T1, T2, T3, T4, T5, T6, T7, T8, T9, T10, T11, T12, T13, T14, T15, T16, T17, T18>
    {
        public T1 codigo { get; set; }
        public T2 cantidad { get; set; }
        public T3 producto { get; set; }
        public T4 precio { get; set; }
        public T5 general { get; set; }
        public T6 sincf { get; set; }
        public T7 ganancia { get; set; }
        public T8 descuento { get; set; }
        public T9 id { get; set; }
        public T10 compra { get; set; }
        public T11 idprecio { get; set; }
        public T12 cantidadpro { get; set; }
        public T13 tienda { get; set; }
        public T14 cantidad1 { get; set; }
        public T15 idinventario { get; set; }
        public T16 cantidadser { get; set; }
        public T17 cantidad2 { get; set; }
        public T18 omitido { get; set; }

        public BodyItem(T1 codigo, T2 cantidad, T3 producto, T4 precio, T5 general, T6 sincf, T7 ganancia, T8 descuento, T9 id, T10 compra, T11 idprecio, T12 cantidadpro, T13 tienda, T14 cantidad1, T15 idinventario, T16 cantidadser, T17 cantidad2, T18 omitido)
        {
            this.codigo = codigo;
            this.cantidad = cantidad;
            this.producto = producto;
            this.precio = precio;
            this.general = general;
            this.sincf = sincf;
            this.ganancia = ganancia;
            this.descuento = descuento;
            this.id = id;
            this.compra = compra;
            this.idprecio = idprecio;
            this.cantidadpro = cantidadpro;
            this.tienda = tienda;
            this.cantidad1 = cantidad1;
            this.idinventario = idinventario;
            this.cantidadser = cantidadser;
            this.cantidad2 = cantidad2;
            this.omitido = omitido;
        }
    }

    /// <summary>
    /// El cliente que DetalleFactura envia a informes/certificar.php, con las claves que usa
    /// Pedido para el mismo dato.
    /// </summary>
    public class BodyCliente
    {
        public int idcliente { get; set; }
        public string nit { get; set; }
        public string cliente { get; set; }
        public string direccion { get; set; }
        public string correo { get; set; }

        public BodyCliente(int idcliente, string nit, string cliente, string direccion, string correo)
        {
            this.idcliente = idcliente;
            this.nit = nit;
            this.cliente = cliente;
            this.direccion = direccion;
            this.correo = correo;
        }
    }

    /// <summary>
    /// Los datos de la venta que DetalleFactura envia a informes/certificar.php, con las claves
    /// de los datos de venta de Vender.
    /// </summary>
    public class BodyInformacion
    {
        public string tienda { get; set; }
        public double descuento { get; set; }
        public int idusuario { get; set; }
        public double total { get; set; }
        public int totalganancia { get; set; }
        public int documento { get; set; }
        public int metodo { get; set; }
        public string fecha { get; set; }
        public int montopro { get; set; }
        public int montoser { get; set; }
        public string documento2 { get; set; }
        public string fechaab { get; set; }
        public int montoab { get; set; }

        public BodyInformacion(string tienda, double descuento, int idusuario, double total, int totalganancia, int documento, int metodo, string fecha, int montopro, int montoser, string documento2, string fechaab, int montoab)
        {
            this.tienda = tienda;
            this.descuento = descuento;
            this.idusuario = idusuario;
            this.total = total;
            this.totalganancia = totalganancia;
            this.documento = documento;
            this.metodo = metodo;
            this.fecha = fecha;
            this.montopro = montopro;
            this.montoser = montoser;
            this.documento2 = documento2;
            this.fechaab = fechaab;
            this.montoab = montoab;
        }
    }
}
