using System;
using System.Collections.ObjectModel;
using System.Xml;
using System.Xml.XPath;

namespace SeltaRa.Negocio
{
    /// <summary>
    /// Informacion de de metadatos a partir del XSD de definicion
    /// </summary>
    public class XsdInfo
    {
        /// <summary>
        /// Permite acceder al XSD de definicion
        /// </summary>
        private XmlDocument xmlDoc;

        /// <summary>
        /// Permite acceder al XSD de definicion
        /// </summary>
        private XmlNamespaceManager xmlNSM;

        /// <summary>
        /// Carga la version desde el XSD de definicion
        /// </summary>
        private void cargarVersion()
        {
            // The version is read from the 'version' child of the appinfo inside the 'conf'
            // annotation of the 'metadata' element. If that node is absent, loading stops with an
            // ExcepcionGml.
            XmlNode xmlVersion = xmlDoc.SelectSingleNode("/xs:schema/xs:element[@name='metadata']/xs:annotation[@id='conf']/xs:appinfo/version", xmlNSM);
            if (xmlVersion == null)
            {
                throw new ExcepcionGml("NoSeEncontroLaDefinicionDeVersionEnElFicheroXSD");
            }
            // InnerText takes the text of all descendants, so an empty version element gives ""
            // instead of an error.
            Version = xmlVersion.InnerText;
        }

        /// <summary>
        /// Carga la clave desde el XSD de definicion
        /// </summary>
        private void cargarClave()
        {
            // The clave comes from the same appinfo block as the version, as its 'clave' sibling.
            // A missing node aborts loading.
            XmlNode xmlClave = xmlDoc.SelectSingleNode("/xs:schema/xs:element[@name='metadata']/xs:annotation[@id='conf']/xs:appinfo/clave", xmlNSM);
            if (xmlClave == null)
            {
                throw new ExcepcionGml("NoSeEncontroLaDefinicionDeClaveEnElFicheroXSD");
            }
            Clave = xmlClave.InnerText;
        }

        /// <summary>
        /// Carga los idiomas desde el XSD de definicion
        /// </summary>
        private void cargarIdiomas()
        {
            // Languages must load before domains and categories, because every later loader fills
            // one dictionary entry per language code.
            XPathNavigator xpathIdiomas = xmlDoc.CreateNavigator();
            XPathNodeIterator nodosIdioma = xpathIdiomas.Select("/xs:schema/xs:annotation[@id='idiomas']/xs:appinfo/idioma", xmlNSM);
            // A definition with no languages is rejected; otherwise every label dictionary would
            // stay empty.
            if ((nodosIdioma == null) || (nodosIdioma.Count == 0))
            {
                throw new ExcepcionGml("NoSeEncontroLaDefinicionDeIdiomasEnElFicheroXSD");
            }
            Idiomas = new ListaIdiomas();
            while (nodosIdioma.MoveNext())
            {
                // An absent attribute gives "". A language code that appears twice makes the later
                // Dictionary.Add calls throw ArgumentException, which the constructor rethrows as
                // ExcepcionGml.
                Idiomas.Add(new Idioma(nodosIdioma.Current.GetAttribute("codigo", ""), nodosIdioma.Current.GetAttribute("nombre", "")));
            }
        }

        /// <summary>
        /// Carga un dominio desde el XSD de definicion
        /// </summary>
        /// <param name="nav"> nodo en el XSD de definicion del dominio</param>
        private void cargarDominio(XPathNavigator nav)
        {
            // Each xs:simpleType must list at least one xs:enumeration. One empty domain aborts
            // the whole load.
            XPathNodeIterator nodosValor = nav.Select("xs:restriction/xs:enumeration", xmlNSM);
            if ((nodosValor == null) || (nodosValor.Count == 0))
            {
                throw new ExcepcionGml("ElDominioEnElFicheroXSDNoTieneValores -> " + nav.GetAttribute("name",""));
            }
            Dominio dominio = new Dominio(nav.GetAttribute("name", ""));
            // Every domain starts with a blank value: empty code, and empty text and description
            // in each language. obtenerSubtipos skips it because its code is empty.
            ValorDominio vd = new ValorDominio("", new System.Collections.Generic.Dictionary<string, string>(), new System.Collections.Generic.Dictionary<string, string>());
            foreach (Idioma idioma in Idiomas)
            {
                vd.Textos.Add(idioma.Codigo, "");
                vd.Descripciones.Add(idioma.Codigo, "");
            }
            dominio.Valores.Add(vd);

            XPathNavigator nodValor;
            while (nodosValor.MoveNext())
            {
                nodValor = nodosValor.Current;
                 vd = new ValorDominio(nodValor.GetAttribute("value", ""), new System.Collections.Generic.Dictionary<string, string>(), new System.Collections.Generic.Dictionary<string, string>());
                foreach (Idioma idioma in Idiomas)
                {
                    // Each value needs name/<codigo> and descripcion/<codigo> for every language.
                    // A missing node gives null here, and the resulting exception reaches the
                    // caller as ExcepcionGml.
                    vd.Textos.Add(idioma.Codigo, nodValor.SelectSingleNode("xs:annotation/xs:appinfo/name/" + idioma.Codigo, xmlNSM).Value);
                    vd.Descripciones.Add(idioma.Codigo, nodValor.SelectSingleNode("xs:annotation/xs:appinfo/descripcion/" + idioma.Codigo, xmlNSM).Value);
                }
                dominio.Valores.Add(vd);
            }
            Dominios.Add(dominio);
       }

        /// <summary>
        /// Carga los dominios desde el XSD de definicion
        /// </summary>
        private void cargarDominios()
        {
            XPathNavigator xpathDominios = xmlDoc.CreateNavigator();
            XPathNodeIterator xpDominios = xpathDominios.Select("/xs:schema/xs:simpleType", xmlNSM);
            // With no simpleType the method returns and Dominios stays null. obtenerSubtipos
            // checks for that null.
            if ((xpDominios == null) || (xpDominios.Count==0))
            {
                return;
            }
            Dominios = new ListaDominios();
            while(xpDominios.MoveNext())
            {
                cargarDominio(xpDominios.Current);
            }
        }

        /// <summary>
        /// Obtiene el tipo geometria de una entidad
        /// </summary>
        /// <param name="xpathEntidad"> nodo XSD con la entidad</param>
        /// <returns> tipo de geometria</returns>
        private TiposGeometria obtenerTipoGeometria(XPathNavigator xpathEntidad)
        {
            // The geometry must be an element named 'the_geom' in the extension sequence of the
            // entity type.
            XPathNavigator geom = xpathEntidad.SelectSingleNode("xs:complexContent/xs:extension/xs:sequence/xs:element[@name='the_geom']", xmlNSM);
            if (geom == null)
            {
                throw new ExcepcionGml("LaEntidadNoTieneAtributoDeGeometria -> " + xpathEntidad.GetAttribute("name",""));
            }
            string tipo = geom.GetAttribute("type","");
            if (string.IsNullOrEmpty(tipo))
            {
                throw new ExcepcionGml("LaEntidadNoTieneTipoDeGeometria -> " + xpathEntidad.GetAttribute("name", ""));
            }
            // Only these three GML property types are accepted. Any other type, for example a
            // multi-geometry, throws.
            if (tipo == "gml:PointPropertyType")
            {
                return TiposGeometria.Punto;
            }
            if (tipo == "gml:LineStringPropertyType")
            {
                return TiposGeometria.Linea;
            }
            if (tipo == "gml:PolygonPropertyType")
            {
                return TiposGeometria.Area;
            }
            throw new ExcepcionGml("LaEntidadTieneUnTipoDeGeometriaInvalido -> " + xpathEntidad.GetAttribute("name", ""));
        }

        /// <summary>
        /// Obtiene los subtipos de una entidad
        /// </summary>
        /// <param name="entDef"> entidad que se esta trata</param>
        /// <param name="campoSubtipo"> campo que se empleara para el subtipo (se obtendra el dominio de ese campo)</param>
        /// <param name="entidad"> entidad que se esta leyendo</param>
        /// <returns> coleccion de subtipos </returns>
        private Collection<SubTipo> obtenerSubtipos(XPathNavigator entDef, string campoSubtipo, Entidad entidad)
        {
            XPathNavigator elementoSubtipo = entDef.SelectSingleNode("xs:complexContent/xs:extension/xs:sequence/xs:element[@name='" + campoSubtipo + "']", xmlNSM);
            String strDominioSubtipo = elementoSubtipo == null ? null : elementoSubtipo.GetAttribute("type", "");
            if (string.IsNullOrEmpty(strDominioSubtipo))
            {
                throw new ExcepcionGml("NoSePuedenDeterminarLosValoresDeLosSubtiposDeLaEntidad -> " + entDef.GetAttribute("name", ""));
            }
            // Replace strips every "app:" occurrence, not just the prefix: "app:tipo_uso" becomes
            // "tipo_uso".
            strDominioSubtipo = strDominioSubtipo.Replace("app:", "");
            if (Dominios == null || !Dominios.Contains(strDominioSubtipo))
            {
                throw new ExcepcionGml("NoSeEncuentraElDominioDeLaEntidad -> " + strDominioSubtipo + " -> " + entDef.GetAttribute("name", ""));
            }
            Collection<SubTipo> subtipos = new Collection<SubTipo>();
            foreach (ValorDominio valor in Dominios[strDominioSubtipo].Valores)
            {
                // Skips the blank leading value that cargarDominio adds to every domain.
                if (string.IsNullOrEmpty(valor.Codigo)) continue;
                subtipos.Add(new SubTipo(valor.Codigo, valor.Textos, valor.Descripciones, entidad) );
            }
            return subtipos;
        }

        /// <summary>
        /// Dado el tipo de un atributo determina el tipo de edicion
        /// </summary>
        /// <param name="tipo"> tipo en el xsd del atributo</param>
        /// <returns> tipo de edicion, segun GMLI01</returns>
        private static TiposEdicion obtenerTipoEdicion(string tipo)
        {
            // The "app:" check runs first, so any application type becomes a combo. Other XSD
            // types such as xs:date are rejected.
            if (tipo.StartsWith("app:", StringComparison.Ordinal)) return TiposEdicion.Combo;
            if (tipo == "xs:string") return TiposEdicion.String;
            if (tipo == "xs:double") return TiposEdicion.Double;
            if (tipo == "xs:integer") return TiposEdicion.Integer;
            throw new ExcepcionGml("TipoNoSoportado -> " + tipo);
        }

        /// <summary>
        /// Carga los atributos de una entidad
        /// </summary>
        /// <param name="entDef"> nodo XSD con la definicion de los atributos de la entidad </param>
        /// <param name="entidad"> entidad a la que se agregan los atributos</param>
        private void cargaAtributos(XPathNavigator entDef, Entidad entidad)
        {
            XPathNodeIterator xpAtributos = entDef.Select("xs:complexContent/xs:extension/xs:sequence/xs:element", xmlNSM);
            if (xpAtributos == null)
            {
                throw new ExcepcionGml("NoSeEncontraronAtributosParaLaEntidad -> " + entidad.Nombre);
            }
            while (xpAtributos.MoveNext())
            {
                XPathNavigator attDef = xpAtributos.Current;
                // Elements typed "gml:..." are the geometry, not attributes. They are skipped
                // before obtenerTipoEdicion, which would reject them.
                if (attDef.GetAttribute("type", "").StartsWith("gml:", StringComparison.Ordinal)) continue;
                Atributo atributo = new Atributo(attDef.GetAttribute("name", ""), entidad, new System.Collections.Generic.Dictionary<string, string>(), new System.Collections.Generic.Dictionary<string, string>(), obtenerTipoEdicion(attDef.GetAttribute("type", "")), null);
                foreach (Idioma idioma in Idiomas)
                {
                    atributo.Nombres.Add(idioma.Codigo, attDef.SelectSingleNode("xs:annotation/xs:appinfo/name/" + idioma.Codigo, xmlNSM).Value);
                    atributo.Descripciones.Add(idioma.Codigo, attDef.SelectSingleNode("xs:annotation/xs:appinfo/descripcion/" + idioma.Codigo, xmlNSM).Value);
                }
                // NombreDominio is the type without "app:" for combo attributes and null for plain
                // XSD types.
                string nombreDominio = attDef.GetAttribute("type", "");
                if (nombreDominio.StartsWith("app:", StringComparison.Ordinal))
                {
                    nombreDominio = nombreDominio.Replace("app:", "");
                }
                else
                {
                    nombreDominio = null;
                }
                atributo.NombreDominio = nombreDominio;
                // An ArgumentException from Add is treated as a duplicate attribute. It is only
                // written to debug output, and loading goes on with the next element.
                try
                {
                    entidad.Atributos.Add(atributo);
                } 
                catch(ArgumentException) 
                {
                    System.Diagnostics.Debug.WriteLine(atributo.Codigo + " de la entidad " + entidad.Codigo + " duplicado");
                }
            }
        }

        /// <summary>
        /// Carga una entidad del XSD de definicion
        /// </summary>
        /// <param name="nav"> nodo XSD con la entidad</param>
        /// <param name="categoria"> categoria en la que se engloba la entidad</param>
        private void cargarEntidad(XPathNavigator nav, Categoria categoria)
        {
            // The definition is looked up from the document root by element name plus "_Type": an
            // entry 'parcela' needs complexType 'parcela_Type'.
            XPathNavigator defEnt = nav.SelectSingleNode("/xs:schema/xs:complexType[@name='" + nav.Name + "_Type']", xmlNSM);
            if (defEnt == null)
            {
                throw new ExcepcionGml("NoExisteLaDefinicionDeLaEntidad -> " + nav.Name);
            }

            // An empty 'subtipo' attribute means the entity has no subtypes, and SubTipos keeps
            // the null passed to the constructor.
            string campoSubtipo = nav.GetAttribute("subtipo", "");
            Entidad entidad = new Entidad(nav.Name, new System.Collections.Generic.Dictionary<string, string>(), new System.Collections.Generic.Dictionary<string, string>(), obtenerTipoGeometria(defEnt), categoria, campoSubtipo, null, new ListaAtributos()); 
            foreach (Idioma idioma in Idiomas)
            {
                entidad.Nombres.Add(idioma.Codigo, defEnt.SelectSingleNode("xs:annotation/xs:appinfo/name/" + idioma.Codigo, xmlNSM).Value);
                entidad.Descripciones.Add(idioma.Codigo, defEnt.SelectSingleNode("xs:annotation/xs:appinfo/descripcion/" + idioma.Codigo, xmlNSM).Value);
            }
            if (!string.IsNullOrEmpty(campoSubtipo))
            {
                // This needs Dominios already loaded, which is why cargarDominios runs before
                // cargarCategorias.
                entidad.SubTipos = obtenerSubtipos(defEnt, campoSubtipo, entidad);
            }
            cargaAtributos(defEnt, entidad);
            // The same Entidad instance is added to the global list and to its category.
            Entidades.Add(entidad);
            categoria.Entidades.Add(entidad);
        }

        /// <summary>
        /// carga  una categoria del XSD de definicion
        /// </summary>
        /// <param name="nav">nodo en el XSD de la categoria </param>
        private void cargarCategoria(XPathNavigator nav)
        {
            // A category's code is its element name. Its labels are the name/<codigo> and
            // descripcion/<codigo> children directly under it, with no xs:annotation.
            Categoria categoria = new Categoria(nav.Name, new System.Collections.Generic.Dictionary<string, string>(), new System.Collections.Generic.Dictionary<string, string>(), new Collection<Entidad>());
            foreach (Idioma idioma in Idiomas)
            {
                categoria.Nombres.Add(idioma.Codigo, nav.SelectSingleNode("name/" + idioma.Codigo, xmlNSM).Value);
                categoria.Descripciones.Add(idioma.Codigo, nav.SelectSingleNode("descripcion/" + idioma.Codigo, xmlNSM).Value);
            }
            // Every child of 'clases' is read as an entity. A category with none aborts loading.
            XPathNodeIterator entidades = nav.Select("clases/*", xmlNSM);
            if ((entidades == null) || (entidades.Count == 0))
            {
                throw new ExcepcionGml("NoHayDefinidasEntidadesParaLaCategoria -> " + nav.Name);
            }
            while (entidades.MoveNext())
            {
                cargarEntidad(entidades.Current, categoria);
            }
            Categorias.Add(categoria);
        }

        /// <summary>
        /// Carga las categorias desde el XSD de definicion
        /// </summary>
        private void cargarCategorias()
        {
            XPathNavigator xpathMetadatos = xmlDoc.CreateNavigator();
            XPathNodeIterator xpCategorias = xpathMetadatos.Select("/xs:schema/xs:annotation[@id='grupos']/xs:appinfo/*", xmlNSM);
            if ((xpCategorias == null) || (xpCategorias.Count == 0))
            {
                throw new ExcepcionGml("NoHayDefinidasCategoriasEnElFicheroXSD");
            }
            // Both lists are created here, once, so the entities of all categories accumulate in
            // one ListaEntidades.
            Categorias = new ListaCategorias();
            Entidades = new ListaEntidades();
            while (xpCategorias.MoveNext())
            {
                cargarCategoria(xpCategorias.Current);
            }
        }

        /// <summary>
        /// Carga los metadatos a partir del XSD de definicion
        /// </summary>
        /// <param name="xsdFile"> fichero XSD de definicion</param>
        private void cargaXSD(string xsdFile)
        {
            xmlDoc = new XmlDocument();
            // With no resolver, external references in the XSD are not fetched while loading.
            xmlDoc.XmlResolver = null;
            XmlTextReader xmlReader = new XmlTextReader(xsdFile);
            xmlNSM = new XmlNamespaceManager(xmlReader.NameTable);
            // Only 'xs' is mapped. The unprefixed names in the queries (version, idioma, clases)
            // match only elements in no namespace.
            xmlNSM.AddNamespace("xs", "http://www.w3.org/2001/XMLSchema");
            xmlDoc.Load(xsdFile);
            
            // Order matters: languages feed every label, and domains must exist before categories
            // build subtypes.
            cargarVersion();
            cargarClave();
            cargarIdiomas();
            cargarDominios();
            cargarCategorias();
        }

        /// <summary>
        /// Contruye lo metadatos a partir de un XSD de definicion de metadatos
        /// </summary>
        /// <param name="xsdFile"> XSD que contiene la definicion de los metadatos</param>
        public XsdInfo(string xsdFile)
        {
            // ExcepcionGml passes through unchanged. Any other failure (missing file, bad XML,
            // missing per-language label) is rethrown as ExcepcionGml with the same message, so
            // callers only need to catch that type.
            try
            {
                cargaXSD(xsdFile);
            } 
            catch (ExcepcionGml)
            {
                throw;
            }
            catch (Exception e)
            {
                throw new ExcepcionGml(e.Message);
            }
        }

        /// <summary>
        /// Version del XSD de definicion
        /// </summary>
        public string Version { get; internal set; }
        
        /// <summary>
        /// Clave necesaria para poder cargar entidades e informarlas
        /// </summary>
        public string Clave { get; internal set; }
        
        /// <summary>
        /// Acceso a las categorias de entidades disponibles
        /// </summary>
        public Collection<Categoria> Categorias { get; internal set; }

        /// <summary>
        /// Acceso a las entidades disponibles
        /// </summary>
        public ListaEntidades Entidades { get; internal set; }


        /// <summary>
        /// Idiomas disponibles para los etiquetado de los metadatos
        /// </summary>
        public Collection<Idioma> Idiomas { get; internal set; }

        /// <summary>
        /// Dominios disponibles de los atributos de las entidades
        /// </summary>
        public ListaDominios Dominios { get; internal set; }
    }
}
