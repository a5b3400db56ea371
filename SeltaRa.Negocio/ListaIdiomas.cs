/*
 * An Idioma pairs a language code with a description. ListaIdiomas keys languages by Codigo, so
 * they can be fetched by code and a duplicate code is rejected on Add.
 */
using System.Collections.ObjectModel;
using System.Runtime.InteropServices;

namespace SeltaRa.Negocio
{
    public class Idioma
    {
        string _codigo, _descripcion;

        public Idioma(string codigo, string descripcion)
        {
            _codigo = codigo;
            _descripcion = descripcion;
        }

        public string Codigo
        {
            get
            {
                return _codigo;
            }
            set
            {
                // Changing Codigo after the item is in a ListaIdiomas leaves it stored under its
                // old key.
                _codigo = value;
            }
        }

        public string Descripcion
        {
            get
            {
                return _descripcion;
            }
            set
            {
                _descripcion = value;
            }
        }
    }

    [ComVisible(false)]
    public class ListaIdiomas : KeyedCollection<string, Idioma>
    {
        protected override string GetKeyForItem(Idioma item)
        {
            return item.Codigo;
        }
    }
}
