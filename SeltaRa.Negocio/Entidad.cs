using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Collections.ObjectModel;

namespace SeltaRa.Negocio
{
    /// <summary>
    /// Representa una entidad del GMLI01
    /// </summary>
    public class Entidad
    {
        /// <summary>
        /// Constructor por parametro
        /// </summary>
        /// <param name="codigo">identificador unico de la entidad </param>
        /// <param name="nombres">Nombres a mostrar de la entidad por idioma</param>
        /// <param name="descripciones">Descripciones a mostrar de la entidad por idioma</param>
        /// <param name="tipoGeometria">Tipo de geometria de la entidad</param>
        /// <param name="categoria">Categoria en la que se engloba la entidad</param>
        /// <param name="campoSubTipo">Campo que define los subtipos de la entidad, si no se deja en blanco</param>
        /// <param name="subTipos">Coleccion de subtipos de la entidad</param>
        /// <param name="atributos">Coleccion de atributos de la entidad</param>
        public Entidad(string codigo, Dictionary<string, string> nombres, Dictionary<string, string> descripciones, TiposGeometria tipoGeometria, Categoria categoria, string campoSubTipo, Collection<SubTipo> subTipos, ListaAtributos atributos)
        {
            // Arguments are stored as given, with no copying or null checks. SubTipos may be null
            // when the entity has no subtypes, so readers must allow for that.
            this.Codigo = codigo;
            this.Nombres = nombres;
            this.Descripciones = descripciones;
            this.TipoGeometria = tipoGeometria;
            this.CampoSubTipo = campoSubTipo;
            this.SubTipos = subTipos;
            this.Categoria = categoria;
            this.Atributos = atributos;
        }

        /// <summary>
        /// Identificador unico de la entidad - nunca se visualiza y sirve para referenciar. no deberia cambiar entre usos
        /// </summary>
        public string Codigo { get; internal set; }

        /// <summary>
        /// nombres de la entidad por idioma
        /// </summary>
        public Dictionary<string, string> Nombres { get; internal set; }
        public string Nombre
        {
            get
            {
                // Only the exact culture "es-ES" selects "es". Any other culture returns "eu", and
                // a missing key throws KeyNotFoundException.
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

        /// <summary>
        /// Descripciones de la entidad por idioma
        /// </summary>
        public Dictionary<string, string> Descripciones { get; internal set; }
        public string Descripcion
        {
            get
            {
                // This uses the same culture rule as Nombre, applied to Descripciones.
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

        /// <summary> 
        /// Tipo de geometria de la entidad
        /// </summary>
        public TiposGeometria TipoGeometria { get; internal set; }

        /// <summary>
        /// Categoria donde se engloba la entidad
        /// </summary>
        public Categoria Categoria { get; internal set; }

        /// <summary>
        /// Si tiene subtipos, indica el codigo del campo que contiene los subtipos de la misma
        /// </summary>
        public string CampoSubTipo { get; internal set; }

        /// <summary>
        /// COleccion de subtipos de la entidad, puede ser nula si la entidad no tiene subtipos
        /// </summary>
        public Collection<SubTipo> SubTipos { get; internal set; }

        /// <summary>
        /// Coleccion de atributos de la entidad, estos seran los que determinan la leyenda
        /// </summary>
        public ListaAtributos Atributos { get; internal set; }

        /// <summary>
        /// Nombre que se muestra en los controles de seleccion que mezclan el nombre de la categoria y el de la entidad
        /// </summary>
        public string NombreComboDisplay
        {
            get
            {
                // This throws NullReferenceException if Categoria is null. For example, a category
                // named "A" and an entity named "B" give "A - B". The entity part follows the
                // es-ES/eu rule of Nombre.
                return this.Categoria.Nombre + " - " + this.Nombre;
            }
        }
    }

    /// <summary>
    /// ComVisible(false) keeps this list hidden from COM clients.
    /// </summary>
    [ComVisible(false)]
    public class ListaEntidades : KeyedCollection<string, Entidad>
    {
        /// <summary>
        /// Entities are looked up by Codigo, and adding a duplicate Codigo throws
        /// ArgumentException. The key is taken when the entity is added, so changing Codigo
        /// afterwards leaves the lookup pointing at the old value.
        /// </summary>
        protected override string GetKeyForItem(Entidad item)
        {
            return item.Codigo;
        }
    }
}
