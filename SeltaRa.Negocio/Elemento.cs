using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Collections.ObjectModel;
using System.Xml.XPath;

namespace SeltaRa.Negocio
{
    /// <summary>
    /// Un elemento determinado de una entidad
    /// los atributos son los que vayan cargados en el momento de la lectura del fichero
    /// </summary>
    public class Elemento
    {
        
        /// <summary>
        /// Permite el acceso a los atributos cargados como pares nombreatributo / Valor
        /// </summary>
        private Hashtable _atributos;

        /// <summary>
        /// Puntos del polygono externo
        /// </summary>
        private Collection<Coordenada> _coordenadas;

        /// <summary>
        /// Poligonos referidos desde el polygono externo
        /// </summary>
        private Collection<Ring> _interiores;

        /// <summary>
        /// Coleccion de coordenadas
        /// </summary>
        public Collection<Coordenada> Coordenadas
        {
            // The collection itself is never replaced, so callers fill the outer polygon by adding
            // points in place.
            get{ return _coordenadas;}
        }
        
        /// <summary>
        /// Coleccion de interiores
        /// </summary>
        public Collection<Ring> Interiores
        {
            get { return _interiores; }
        }

        /// <summary>
        /// Nombre de la entidad del elemento, se obtiene de la entidad padre y se almacena aqui para una facil consulta
        /// </summary>
        public string NameEntidad { get; set; }

        /// <summary>
        /// Coleccion de atributos 
        /// </summary>
        public Hashtable Atributos
        {
            // A Hashtable indexer returns null for a missing attribute name instead of throwing,
            // so callers must check the result for null.
            get { return _atributos; }
        }

        /// <summary>
        /// Tipo de geometria
        /// </summary>
        public TiposGeometria TypeGeometry { get; set; }

        /// <summary>
        /// Constructor por defecto
        /// </summary>
        public Elemento()
        {
            // All three collections are created here, so they are never null, even for an element
            // that was read without geometry or attributes.
            _coordenadas = new Collection<Coordenada>();
            _interiores = new Collection<Ring>();
            _atributos = new Hashtable();
        }
    }

    /// <summary>
    /// Ring (punto abierto en un poligono) de un elemento
    /// </summary>
    public class Ring
    {
        /// <summary>
        /// Privado para acceso de propiedades
        /// </summary>
        private Collection<Coordenada> _coordenadas;

        /// <summary>
        /// Constructor por defecto
        /// </summary>
        public Ring()
        {
            _coordenadas = new Collection<Coordenada>();
        }

        /// <summary>
        /// Coordenadas del ring (punto abierto)
        /// </summary>
        public Collection<Coordenada> Coordenadas
        {
            get
            {
                return _coordenadas;
            }
        }
    }

    /// <summary>
    /// REpresenta una coordenada de un elemento
    /// </summary>
    public class Coordenada
    {
        /// <summary>
        /// Constructor por parametro
        /// </summary>
        public Coordenada(double xCoord, double yCoord, double zCoord)
        {
            this.CoordX = xCoord;
            this.CoordY = yCoord;
            this.CoordZ = zCoord;
        }

        public double CoordX { get; set; }
        public double CoordY { get; set; }
        public double CoordZ { get; set; }
    }

    /// <summary>
    /// Representa un atributo cargado desde la leyenda del fichero/
    /// </summary>
    public class Atributo:ICloneable
    {
        /// <summary>
        /// constructor por parametro
        /// </summary>
        public Atributo(string codigo, Entidad entidad, Dictionary<string, string> nombres, Dictionary<string, string> descripciones, TiposEdicion tipoEdicion, string valor)
        {
            this.Codigo = codigo;
            this.Entidad = entidad;
            this.Nombres = nombres;
            this.Descripciones = descripciones;
            this.Valor = valor;
            this.TipoEdicion = tipoEdicion;
        }
        
        public string Codigo { get; internal set; }

        public Entidad Entidad { get; internal set; }

        public Dictionary<string, string> Nombres { get; internal set; }
        public string Nombre 
        {
            get
            {
                // Only the exact culture "es-ES" selects "es". Every other culture, including
                // other Spanish ones such as "es-MX", falls back to "eu". If the chosen key is
                // missing, this throws KeyNotFoundException.
                if (System.Globalization.CultureInfo.CurrentCulture.Name == "es-ES")
                {
                    return Nombres["es"];
                }
                else
                {
                    return Nombres["eu"];
                }
            }
        }

        public Dictionary<string, string> Descripciones { get; internal set; }
        public string Descripcion
        {
            get
            {
                // This follows the same culture rule as Nombre, applied to Descripciones.
                if (System.Globalization.CultureInfo.CurrentCulture.Name == "es-ES")
                {
                    return Descripciones["es"];
                }
                else
                {
                    return Descripciones["eu"];
                }
            }
        }

        public TiposEdicion TipoEdicion { get; internal set; }

        public string Valor { get; set; }

        public string ValorOriginal { get; set; }

        public string NombreDominio { get; internal set; }

        /// <summary>
        /// This is a shallow copy. The clone shares Entidad and the Nombres and Descripciones
        /// dictionaries with the original. Reassigning a property on the clone leaves the original
        /// alone, but editing those dictionaries affects both.
        /// </summary>
        public Object Clone()
        {
            return this.MemberwiseClone();
        }

        /// <summary>
        /// The constructor never sets ValorOriginal, so it stays null until assigned. Until then,
        /// any non-null Valor reports a change.
        /// </summary>
        public bool ValorCambiado
        {
            get { return ValorOriginal != Valor; }
        }
    }

    [ComVisible(false)]
    public class ListaAtributos : KeyedCollection<string, Atributo>
    {
        /// <summary>
        /// The key is read only when an item is added, so Codigo must not change while the
        /// attribute is in the list. Adding a second attribute with the same Codigo throws
        /// ArgumentException.
        /// </summary>
        protected override string GetKeyForItem(Atributo item)
        {
            return item.Codigo;
        }
    }

}
