/*
 * Holds a JSON array of results together with a boolean status flag, both exposed as read-write
 * properties.
 */
using Newtonsoft.Json.Linq;
using System;

namespace SYNORIO.Entidades
{
    public class ApiRead
    {
        JArray array;
        Boolean estado;

        public JArray Datos
        {
            get { return array; }
            set { array = value; }
        }

        public bool Estado
        {
            get { return estado; }
            set { estado = value; }
        }
    }
}
