/*
 * Indexes Dominio objects by Codigo; adding a duplicate code throws.
 */
using System.Collections.ObjectModel;
using System.Runtime.InteropServices;

namespace SeltaRa.Negocio
{
    [ComVisible(false)]
    public class ListaDominios : KeyedCollection<string, Dominio>
    {
        protected override string GetKeyForItem(Dominio item)
        {
            return item.Codigo;
        }
    }
}
