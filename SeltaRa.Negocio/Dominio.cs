/*
 * Holds coded value lists. A Dominio is a code plus an ordered collection of ValorDominio that
 * starts empty. Each value carries text and description dictionaries keyed by language code. Texto
 * and Descripcion pick the language from the current thread culture on every call.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading;

namespace SeltaRa.Negocio
{
    public class Dominio
    {
        public Dominio(string codigo)
        {
            Codigo = codigo;
            Valores = new Collection<ValorDominio>();
        }

        public string Codigo { get; internal set; }

        public Collection<ValorDominio> Valores { get; internal set; }
    }

    public class ValorDominio
    {
        public ValorDominio(string codigo, Dictionary<string, string> textos, Dictionary<string, string> descripciones)
        {
            Codigo = codigo;
            Textos = textos;
            Descripciones = descripciones;
        }

        public string Codigo { get; internal set; }

        public Dictionary<string, string> Textos { get; internal set; }

        /// <summary>
        /// Returns the es entry only when the thread culture is exactly es-ES; any other culture,
        /// including es-MX, gets eu. A missing key throws KeyNotFoundException.
        /// </summary>
        public string Texto
        {
            get
            {
                if (Thread.CurrentThread.CurrentCulture.ToString() == "es-ES")
                    return Textos["es"];
                return Textos["eu"];
            }
        }

        public Dictionary<string, string> Descripciones { get; internal set; }

        public string Descripcion
        {
            get
            {
                if (Thread.CurrentThread.CurrentCulture.ToString() == "es-ES")
                    return Descripciones["es"];
                return Descripciones["eu"];
            }
        }
    }
}
