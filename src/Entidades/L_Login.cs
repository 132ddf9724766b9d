/*
 * Two property bags. L_Login holds a login outcome with result flag, code, user, level, store,
 * type and version fields. Lectura pairs a Newtonsoft JArray of data with a boolean status.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Windows;
namespace SYNORIO.Entidades
{
    class L_Login
    {

        public bool Resultado { get; set; }
        public string Codigo { get; set; }

        public int IdUsuario { get; set; }
        public int Nivel { get; set; }

        public string Nombre { get; set; }

        public int IdTienda { get; set; }
        public int Tipo { get; set; }
        public string Version { get; set; }

    }

    public class Lectura
    {
        Newtonsoft.Json.Linq.JArray array;
        bool estado;

        public Newtonsoft.Json.Linq.JArray Datos { get => array; set => array = value; }
        public bool Estado { get => estado; set => estado = value; }
    }


}
