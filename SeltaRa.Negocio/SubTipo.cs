/*
 * A subtype of an Entidad, with a code and per-language names and descriptions. Nombre and
 * Descripcion return es for an es-ES current culture and eu for any other.
 */
using System.Collections.Generic;
using System.Globalization;

namespace SeltaRa.Negocio
{
    public class SubTipo
    {
        public SubTipo(string codigo, Dictionary<string, string> nombres, Dictionary<string, string> descripciones, Entidad entidad)
        {
            Codigo = codigo;
            Nombres = nombres;
            Descripciones = descripciones;
            Entidad = entidad;
        }

        public string Codigo { get; internal set; }

        public Dictionary<string, string> Nombres { get; internal set; }

        /// <summary>
        /// Re-reads CultureInfo.CurrentCulture on every call, so the result follows culture
        /// changes; for example, es-MX returns Nombres["eu"].
        /// </summary>
        public string Nombre
        {
            get
            {
                if (CultureInfo.CurrentCulture.ToString() == "es-ES")
                    return Nombres["es"];
                return Nombres["eu"];
            }
        }

        public Dictionary<string, string> Descripciones { get; internal set; }

        public string Descripcion
        {
            get
            {

                if (CultureInfo.CurrentCulture.ToString() == "es-ES")
                    return Descripciones["es"];
                return Descripciones["eu"];
            }
        }

        public Entidad Entidad { get; internal set; }
    }
}
