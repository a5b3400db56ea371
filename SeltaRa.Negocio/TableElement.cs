/*
 * Holds one table row as a geometry plus attributes: the key and table name, a Hashtable of
 * attribute values, the outer coordinates, the interior rings and the geometry kind.
 */
using System;
using System.Collections;
using System.Collections.ObjectModel;

namespace SeltaRa.Negocio
{
    public class TableElement
    {

        private Hashtable _attributes;
        private Collection<Coordenada> _coordinates;
        private Collection<Ring> _interiors;

        public String KeyTable { get; set; }

        public String NameTable { get; set; }

        public Hashtable Attributes
        {
            get
            {
                return _attributes;
            }
        }

        public Collection<Coordenada> Coordinates
        {
            get
            {
                return _coordinates;
            }
        }

        public Collection<Ring> Interiors
        {
            get
            {
                return _interiors;
            }
        }

        public TiposGeometria TypeGeometry { get; set; }

        /// <summary>
        /// All three collections are created here and exposed only through getters, so callers fill
        /// them in place and never see null.
        /// </summary>
        public TableElement()
        {
            _coordinates = new Collection<Coordenada>();
            _interiors = new Collection<Ring>();
            _attributes = new Hashtable();
        }
    }
}
