/*
 * A category has a code, per-language names and descriptions, and its entities. ListaCategorias
 * indexes categories by Codigo, so lookups go through the string indexer and adding a second
 * category with the same code throws ArgumentException.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Runtime.InteropServices;

namespace SeltaRa.Negocio
{
    public class Categoria
    {
        public Categoria(string codigo, Dictionary<string, string> nombres, Dictionary<string, string> descripciones, Collection<Entidad> entidades)
        {
            Codigo = codigo;
            Nombres = nombres;
            Descripciones = descripciones;
            Entidades = entidades;
        }

        public string Codigo { get; internal set; }

        public Dictionary<string, string> Nombres { get; internal set; }

        /// <summary>
        /// The culture is checked on each call: es for exactly es-ES, eu otherwise. Nombres must
        /// contain whichever key is chosen.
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

        public Collection<Entidad> Entidades { get; internal set; }
    }

    [ComVisible(false)]
    public class ListaCategorias : KeyedCollection<string, Categoria>
    {
        /// <summary>
        /// The key is captured when the item is added, so changing Codigo later does not re-index
        /// the item.
        /// </summary>
        protected override string GetKeyForItem(Categoria item)
        {
            return item.Codigo;
        }
    }
}
