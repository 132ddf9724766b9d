/*
 * Keeps one SQLite connection open for the object's lifetime and stores rows of inventory id,
 * quantity, presentation id and discount in the table tbguardados. The constructor opens the
 * connection and creates the table. The other methods clear the table, read all rows, insert or
 * replace one row, or delete one row, all through that shared connection. Those methods log
 * exceptions to the console and do not rethrow them. Only the constructor lets failures escape.
 * Dispose closes and releases the connection.
 */
using SYNORIO.Entidades.Clases;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.Threading.Tasks;

namespace SYNORIO.Utilidades
{
    class SQLLite : IDisposable
    {
        /// <summary>
        /// Opened in the constructor and shared by every method. After Dispose, calls fail inside
        /// their try blocks and are only logged.
        /// </summary>
        private SQLiteConnection _conn;
        private readonly string _conexionStr = "Data Source=CryptInput.dll; Version=3; New=True; Compress=True;";
        public SQLLite()
        {
            _conn = new SQLiteConnection(_conexionStr);
            _conn.Open(); SQLiteCommand cmd;
            // IF NOT EXISTS lets repeated construction keep existing rows. The idinventario
            // primary key allows one row per inventory id.
            string sqlCrear = "CREATE TABLE IF NOT EXISTS tbguardados (" +
                              "idinventario INTEGER PRIMARY KEY," +
                              "cantidad INTEGER," +
                              "idpresentacion INTEGER, " +
                              "descuento NUMERIC)";
            cmd = _conn.CreateCommand();
            cmd.CommandText = sqlCrear;
            cmd.ExecuteNonQuery();
        }

        /// <summary>
        /// Removes every row in the table.
        /// </summary>
        public void eliminar()
        {
            try
            {
                SQLiteCommand cmd = _conn.CreateCommand();
                cmd.CommandText = "DELETE from tbguardados";
                cmd.ExecuteNonQuery();
            }
            catch (Exception e)
            {
                Console.WriteLine("Eliminar: " + e.Message);
            }
            

        }


        public List<Guardado> ReadData()
        {
            List<Guardado> lista = new List<Guardado>();
            try
            {
                SQLiteDataReader dr;
                SQLiteCommand cmd = _conn.CreateCommand();
                cmd.CommandText = "SELECT idinventario,cantidad,idpresentacion,descuento FROM tbguardados";

                dr = cmd.ExecuteReader();
                while (dr.Read())
                {
                    Guardado gdocumento = new Guardado();
                    // GetInt32 throws on a NULL column. The catch then returns the rows read so
                    // far, so a failure on the third row yields a list of two.
                    gdocumento.idinventario = dr.GetInt32(0);
                    gdocumento.cantidad = dr.GetInt32(1);
                    gdocumento.idpresentacion = dr.GetInt32(2);
                    // The double saved through SaveOrUpdateAsync into the NUMERIC column is read
                    // back here as a decimal.
                    gdocumento.descuento = dr.GetDecimal(3);
                    lista.Add(gdocumento);
                }
            }
            catch (Exception e)
            {
                Console.WriteLine("Leer: " + e.Message);
            }
            return lista;
        }

        public async Task SaveOrUpdateAsync(int idinventario, int cantidad, int idpresentacion, double descuento)
        {
            try
            {
                // OR REPLACE overwrites a row with the same idinventario. Saving id 7 twice leaves
                // one row holding the second call's values.
                string sql = @"INSERT OR REPLACE INTO tbguardados (idinventario, cantidad, idpresentacion, descuento) 
                       VALUES (@id, @cant, @pres, @desc)";

                using (var cmd = new SQLiteCommand(sql, _conn))
                {
                    cmd.Parameters.AddWithValue("@id", idinventario);
                    cmd.Parameters.AddWithValue("@cant", cantidad);
                    cmd.Parameters.AddWithValue("@pres", idpresentacion);
                    cmd.Parameters.AddWithValue("@desc", descuento);

                    await cmd.ExecuteNonQueryAsync();
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error en SaveOrUpdate: " + ex.Message);
            }
        }

        public async Task EliminarFilaAsync(int idinventario)
        {
            try
            {
                // If no row has this id, nothing changes and no error is raised.
                string sql = "DELETE FROM tbguardados WHERE idinventario = @id";
                using (var cmd = new SQLiteCommand(sql, _conn))
                {
                    cmd.Parameters.AddWithValue("@id", idinventario);
                    await cmd.ExecuteNonQueryAsync();
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error al eliminar fila: " + ex.Message);
            }
        }

        public void Dispose()
        {
            if (_conn != null)
            {
                // Closes only an open connection before disposing it.
                if (_conn.State == ConnectionState.Open) _conn.Close();
                _conn.Dispose();
            }
        }
    }
}
