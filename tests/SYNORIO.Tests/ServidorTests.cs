/*
 * Logs in through Conexion.read against a local server on port 5080 and keeps the returned code in
 * Var.code for the queries that follow. The test then checks three outcomes: a query that returns
 * rows, a search with no match (Estado true, Datos null) and an unknown route (Estado false).
 */
using SYNORIO.Utilidades;
using Xunit;

namespace SYNORIO.Tests
{
    /// <summary>
    /// Conexion.read against the server stand-in that .ci/run starts on this machine.
    /// </summary>
    public class ServidorTests
    {
        Conexion bases = new Conexion();

        [Fact]
        public void Read_FilasVacioYRutaDesconocida()
        {
            Var.servidor = "http://127.0.0.1:5080/api/v12/";
            Var.code = "";
            var login = bases.read("login/login.php?usuario=admin&password=admin123&nit=4567890-1");
            Assert.True(login.Estado);
            // Every later read depends on this code being appended.
            Var.code = "&code=" + login.Datos[0]["Codigo"].ToString();

            var clientes = bases.read("clientes/cargarclientes.php?");
            Assert.True(clientes.Estado);
            Assert.NotEmpty(clientes.Datos);

            var ninguno = bases.read("vender/buscar_cliente.php?cadena=zzzz-nadie");
            Assert.True(ninguno.Estado);
            Assert.Null(ninguno.Datos);

            Assert.False(bases.read("vender/no_existe.php?").Estado);
        }
    }
}
