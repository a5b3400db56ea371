/*
 * Reads and writes GML feature collections of Elemento objects. Generar streams hand-built XML in
 * this order: the caller's header, a metaDataProperty block from Metadatos, an envelope over every
 * element's outer coordinates, one featureMember per element, and the closing tag. Leer loads the
 * file with a caller-supplied prefix map and then fills Metadatos, Srid and Elementos, in that
 * order, through XPath queries. The leer helpers depend on gmlDoc and gmlNSM, which only Leer
 * sets. A missing required node or an unsupported geometry raises ExcepcionGml with a localized
 * resource message.
 */
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Xml;
using System.Xml.XPath;
using System.Collections;
using System.Globalization;
using System.Security;
using System.Threading;
using SeltaRa.Negocio.Properties;

namespace SeltaRa.Negocio
{

    public class Gml
    {

        /// <summary>
        /// Backing field for Srid. leerSrs fills it from the envelope's srsName, and
        /// generarBoundedBy writes it back after the '#'.
        /// </summary>
        private String srs;
        /// <summary>
        /// leerFeatureMembers replaces this collection when the file has feature members. Generar
        /// and the envelope loop both iterate it.
        /// </summary>
        private Collection<Elemento> _elementos;
        /// <summary>
        /// gmlDoc and gmlNSM are assigned only in Leer, so no leer helper may run before Leer.
        /// </summary>
        private XmlDocument gmlDoc;
        private XmlNamespaceManager gmlNSM;

        public Metadatos Metadatos
        {
            get;
            set;
        }

        public Gml()
        {
            Metadatos = new Metadatos();
            _elementos = new Collection<Elemento>();
        }

        public String Srid
        {
            get
            {
                return srs;
            }
            set
            {
                srs = value;
            }
        }

        public Collection<Elemento> Elementos
        {
            get
            {
                return _elementos;
            }
        }

        /// <summary>
        /// Writes a single X,Y,Z tuple taken from the first coordinate only, so an empty
        /// Coordenadas throws. Values use the invariant culture; for example X 1.5, Y 2, Z 0 gives
        /// 1.5,2,0.
        /// </summary>
        private static void generarGeometriaPuntual(Elemento elemento, StreamWriter fOut)
        {
            fOut.WriteLine("\t\t\t<gml:Point srsName=\"0\">");
            fOut.WriteLine("\t\t\t\t<gml:coordinates>");
            fOut.WriteLine("\t\t\t\t\t" + elemento.Coordenadas[0].CoordX.ToString(CultureInfo.InvariantCulture).Replace(',', '.') + "," + elemento.Coordenadas[0].CoordY.ToString(CultureInfo.InvariantCulture).Replace(',', '.') + "," + elemento.Coordenadas[0].CoordZ.ToString(CultureInfo.InvariantCulture).Replace(',', '.'));
            fOut.WriteLine("\t\t\t\t</gml:coordinates>");
            fOut.WriteLine("\t\t\t</gml:Point>");
        }

        /// <summary>
        /// Writes the outer ring from Coordenadas, one tuple per line. Then it writes one
        /// innerBoundaryIs block per Ring in Interiores, in order, which is the layout leerPolygon
        /// reads back.
        /// </summary>
        private static void generarGeometriaPoligonal(Elemento elemento, StreamWriter fOut)
        {
            fOut.WriteLine("\t\t\t<gml:Polygon srsName=\"0\">");
            fOut.WriteLine("\t\t\t\t<gml:outerBoundaryIs>");
            fOut.WriteLine("\t\t\t\t\t<gml:LinearRing>");
            fOut.WriteLine("\t\t\t\t\t\t<gml:coordinates>");
            foreach (var coord in elemento.Coordenadas)
            {
                fOut.WriteLine("\t\t\t\t\t\t\t" + coord.CoordX.ToString(CultureInfo.InvariantCulture).Replace(',', '.') + "," + coord.CoordY.ToString(CultureInfo.InvariantCulture).Replace(',', '.') + "," + coord.CoordZ.ToString(CultureInfo.InvariantCulture).Replace(',', '.'));
            }
            fOut.WriteLine("\t\t\t\t\t\t</gml:coordinates>");
            fOut.WriteLine("\t\t\t\t\t</gml:LinearRing>");
            fOut.WriteLine("\t\t\t\t</gml:outerBoundaryIs>");
            foreach (Ring interior in elemento.Interiores)
            {
                fOut.WriteLine("\t\t\t\t<gml:innerBoundaryIs>");
                fOut.WriteLine("\t\t\t\t\t<gml:LinearRing>");
                fOut.WriteLine("\t\t\t\t\t\t<gml:coordinates>");
                foreach (var coord in interior.Coordenadas)
                {
                    fOut.WriteLine("\t\t\t\t\t\t\t" + coord.CoordX.ToString(CultureInfo.InvariantCulture).Replace(',', '.') + "," + coord.CoordY.ToString(CultureInfo.InvariantCulture).Replace(',', '.') + "," + coord.CoordZ.ToString(CultureInfo.InvariantCulture).Replace(',', '.'));
                }
                fOut.WriteLine("\t\t\t\t\t\t</gml:coordinates>");
                fOut.WriteLine("\t\t\t\t\t</gml:LinearRing>");
                fOut.WriteLine("\t\t\t\t</gml:innerBoundaryIs>");
            }
            fOut.WriteLine("\t\t\t</gml:Polygon>");
        }

        /// <summary>
        /// Writes one X,Y,Z line per coordinate. leerLineString reads this whitespace-separated
        /// form back.
        /// </summary>
        private static void generarGeometriaLineal(Elemento elemento, StreamWriter fOut)
        {
            fOut.WriteLine("\t\t\t<gml:LineString srsName=\"0\">");
            fOut.WriteLine("\t\t\t\t<gml:coordinates>");
            foreach (var coord in elemento.Coordenadas)
            {
                fOut.WriteLine("\t\t\t\t\t" + coord.CoordX.ToString(CultureInfo.InvariantCulture).Replace(',', '.') + "," + coord.CoordY.ToString(CultureInfo.InvariantCulture).Replace(',', '.') + "," + coord.CoordZ.ToString(CultureInfo.InvariantCulture).Replace(',', '.'));
            }
            fOut.WriteLine("\t\t\t\t</gml:coordinates>");
            fOut.WriteLine("\t\t\t</gml:LineString>");
        }

        /// <summary>
        /// Any TypeGeometry outside the three cases still writes the_geom, but leaves it empty.
        /// </summary>
        private static void generarGeometria(Elemento elemento, StreamWriter fOut)
        {
            fOut.WriteLine("\t\t<app:the_geom>");
            switch (elemento.TypeGeometry)
            {
                case TiposGeometria.Punto:
                    generarGeometriaPuntual(elemento, fOut);
                    break;
                case TiposGeometria.Linea:
                    generarGeometriaLineal(elemento, fOut);
                    break;
                case TiposGeometria.Area:
                    generarGeometriaPoligonal(elemento, fOut);
                    break;
                default:
                    break;
            }
            fOut.WriteLine("\t\t</app:the_geom>");
        }

        /// <summary>
        /// Writes one app element per attribute, with the key used verbatim as the element name. A
        /// DBNull value prints as an empty string, giving an empty element. Other values are
        /// converted with the invariant culture and XML-escaped, so a&lt;b becomes a&amp;lt;b.
        /// </summary>
        private static void generarAtributos(Elemento elemento, StreamWriter fOut)
        {
            foreach (DictionaryEntry atributo in elemento.Atributos)
            {
                if (atributo.Value is DBNull)
                {
                    fOut.WriteLine("\t\t<app:" + atributo.Key + ">" + atributo.Value + "</app:" + atributo.Key + ">");
                }
                else
                {
                    fOut.WriteLine("\t\t<app:" + atributo.Key + ">" + SecurityElement.Escape(Convert.ToString(atributo.Value, CultureInfo.InvariantCulture)) + "</app:" + atributo.Key + ">");
                }
            }
        }

        /// <summary>
        /// Geometry comes before the attributes. leerFeatureMember identifies each child by its
        /// name, not by its position.
        /// </summary>
        private static void generarFeatureMember(Elemento elemento, StreamWriter fOut)
        {
            fOut.WriteLine("<gml:featureMember>");
            fOut.WriteLine("\t<app:" + elemento.NameEntidad + ">");
            generarGeometria(elemento, fOut);
            generarAtributos(elemento, fOut);
            fOut.WriteLine("\t</app:" + elemento.NameEntidad + ">");
            fOut.WriteLine("</gml:featureMember>");
        }

        /// <summary>
        /// gmlHead is written trimmed and must open the gml:FeatureCollection element with its
        /// namespace declarations, because only the closing tag is written here.
        /// </summary>
        private void generarFeatureCollection(StreamWriter fOut, String gmlHead)
        {
            fOut.WriteLine(gmlHead.Trim());
            fOut.WriteLine();
            generarMetadatos(fOut);
            fOut.WriteLine();
            generarBoundedBy(fOut);
            fOut.WriteLine();
            foreach (Elemento elemento in Elementos)
            {
                generarFeatureMember(elemento, fOut);
                fOut.WriteLine();
            }
            fOut.WriteLine("</gml:FeatureCollection>");
        }

        /// <summary>
        /// Null metadata values become empty elements. leerMetadatos requires all five elements, so
        /// this block is what lets a generated file be read back.
        /// </summary>
        private void generarMetadatos(StreamWriter fOut)
        {
            fOut.WriteLine("<gml:metaDataProperty>");
            fOut.WriteLine("\t<app:cabecera>");
            fOut.WriteLine("\t\t<app:expediente>" + SecurityElement.Escape(Metadatos.Expediente == null ? "" : Metadatos.Expediente) + "</app:expediente>");
            fOut.WriteLine("\t\t<app:fecha>" + SecurityElement.Escape(Metadatos.Fecha == null ? "" : Metadatos.Fecha) + "</app:fecha>");
            fOut.WriteLine("\t\t<app:proveedor>" + SecurityElement.Escape(Metadatos.Proveedor == null ? "" : Metadatos.Proveedor) + "</app:proveedor>");
            fOut.WriteLine("\t\t<app:titulo>" + SecurityElement.Escape(Metadatos.Titulo == null ? "" : Metadatos.Titulo) + "</app:titulo>");
            fOut.WriteLine("\t\t<app:descripcion>" + SecurityElement.Escape(Metadatos.Descripcion == null ? "" : Metadatos.Descripcion) + "</app:descripcion>");
            fOut.WriteLine("\t</app:cabecera>");
            fOut.WriteLine("</gml:metaDataProperty>");
        }

        /// <summary>
        /// The envelope is the per-axis minimum and maximum over every element's outer Coordenadas;
        /// interior rings are not visited.
        /// </summary>
        private void generarBoundedBy(StreamWriter fOut)
        {
            fOut.WriteLine("<gml:boundedBy>");
            fOut.WriteLine("\t<gml:Envelope srsName=\"http://www.opengis.net/gml/srs/epsg.xml#" + Srid + "\">");
            // Starting from the float extremes makes the first coordinate set both corners. For
            // example, points (1,5,0) and (3,2,0) give a lower corner of 1 2 0 and an upper corner
            // of 3 5 0.
            Coordenada miniCoord = new Coordenada(Single.MaxValue, Single.MaxValue, Single.MaxValue);
            Coordenada maxiCoord = new Coordenada(-Single.MaxValue, -Single.MaxValue, -Single.MaxValue);
            foreach (Elemento elemento in Elementos)
            {
                foreach (var coord in elemento.Coordenadas)
                {
                    miniCoord.CoordX = (float)Math.Min(miniCoord.CoordX, coord.CoordX);
                    miniCoord.CoordY = (float)Math.Min(miniCoord.CoordY, coord.CoordY);
                    miniCoord.CoordZ = (float)Math.Min(miniCoord.CoordZ, coord.CoordZ);
                    maxiCoord.CoordX = (float)Math.Max(maxiCoord.CoordX, coord.CoordX);
                    maxiCoord.CoordY = (float)Math.Max(maxiCoord.CoordY, coord.CoordY);
                    maxiCoord.CoordZ = (float)Math.Max(maxiCoord.CoordZ, coord.CoordZ);
                }
            }
            // Corner values are separated by spaces, unlike the comma-separated tuples inside the
            // geometries.
            fOut.WriteLine("\t\t\t<gml:lowerCorner>" + miniCoord.CoordX.ToString(CultureInfo.InvariantCulture).Replace(',', '.') + " " + miniCoord.CoordY.ToString(CultureInfo.InvariantCulture).Replace(',', '.') + " " + miniCoord.CoordZ.ToString(CultureInfo.InvariantCulture).Replace(',', '.') + "</gml:lowerCorner>");
            fOut.WriteLine("\t\t\t<gml:upperCorner>" + maxiCoord.CoordX.ToString(CultureInfo.InvariantCulture).Replace(',', '.') + " " + maxiCoord.CoordY.ToString(CultureInfo.InvariantCulture).Replace(',', '.') + " " + maxiCoord.CoordZ.ToString(CultureInfo.InvariantCulture).Replace(',', '.') + "</gml:upperCorner>");
            fOut.WriteLine("\t</gml:Envelope>");
            fOut.WriteLine("</gml:boundedBy>");
        }

        /// <summary>
        /// With no elements the method returns before creating the file. Otherwise the StreamWriter
        /// overwrites any existing file and is disposed even if writing throws.
        /// </summary>
        public void Generar(String fichero, String gmlHead)
        {
            if ((Elementos == null) || (Elementos.Count == 0))
            {
                return;
            }
            using (StreamWriter fOut = new StreamWriter(fichero))
            {
                generarFeatureCollection(fOut, gmlHead);
            }
        }

        /// <summary>
        /// Takes the text after the first '#' of srsName as the SRID, so ...epsg.xml#1234 yields
        /// 1234. With no '#', IndexOf returns -1 and the loop copies the whole attribute value.
        /// </summary>
        private void leerSrs()
        {
            XmlNode envelopeNode = gmlDoc.SelectSingleNode("/gml:FeatureCollection/gml:boundedBy/gml:Envelope", gmlNSM);
            if (envelopeNode == null)
            {
                throw new ExcepcionGml(Resources.ResourceManager.GetString("NoSeEncontroLaDefinicionDelSrsEnElFicheroGML", Thread.CurrentThread.CurrentCulture));
            }
            var srsRef = envelopeNode.Attributes["srsName"].Value;
            var sridPos = srsRef.IndexOf("#", StringComparison.CurrentCulture);
            var srsChars = srsRef.ToCharArray();
            var srid = "";
            for (var i = sridPos + 1; i < srsChars.Length; i++)
            {
                srid += srsChars[i];
            }
            Srid = srid;
        }

        /// <summary>
        /// All five header elements are mandatory. The first missing one throws, and the values
        /// read before it stay assigned in Metadatos.
        /// </summary>
        private void leerMetadatos()
        {
            var expedienteNode = gmlDoc.SelectSingleNode("/gml:FeatureCollection/gml:metaDataProperty/app:cabecera/app:expediente", gmlNSM);
            if (expedienteNode == null)
            {
                throw new ExcepcionGml(Resources.ResourceManager.GetString("NoSeEncontroLaDefinicionDelMetadatoExpedienteEnElFicheroGML", Thread.CurrentThread.CurrentCulture));
            }
            Metadatos.Expediente = expedienteNode.InnerText;
            var fechaNode = gmlDoc.SelectSingleNode("/gml:FeatureCollection/gml:metaDataProperty/app:cabecera/app:fecha", gmlNSM);
            if (fechaNode == null)
            {
                throw new ExcepcionGml(Resources.ResourceManager.GetString("NoSeEncontroLaDefinicionDelMetadatoFechaEnElFicheroGML", Thread.CurrentThread.CurrentCulture));
            }
            Metadatos.Fecha = fechaNode.InnerText;
            var proveedorNode = gmlDoc.SelectSingleNode("/gml:FeatureCollection/gml:metaDataProperty/app:cabecera/app:proveedor", gmlNSM);
            if (proveedorNode == null)
            {
                throw new ExcepcionGml(Resources.ResourceManager.GetString("NoSeEncontroLaDefinicionDelMetadatoProveedorEnElFicheroGML", Thread.CurrentThread.CurrentCulture));
            }
            Metadatos.Proveedor = proveedorNode.InnerText;
            var tituloNode = gmlDoc.SelectSingleNode("/gml:FeatureCollection/gml:metaDataProperty/app:cabecera/app:titulo", gmlNSM);
            if (tituloNode == null)
            {
                throw new ExcepcionGml(Resources.ResourceManager.GetString("NoSeEncontroLaDefinicionDelMetadatoTituloEnElFicheroGML", Thread.CurrentThread.CurrentCulture));
            }
            Metadatos.Titulo = tituloNode.InnerText;
            var descripcionNode = gmlDoc.SelectSingleNode("/gml:FeatureCollection/gml:metaDataProperty/app:cabecera/app:descripcion", gmlNSM);
            if (descripcionNode == null)
            {
                throw new ExcepcionGml(Resources.ResourceManager.GetString("NoSeEncontroLaDefinicionDelMetadatoDescripcionEnElFicheroGML", Thread.CurrentThread.CurrentCulture));
            }
            Metadatos.Descripcion = descripcionNode.InnerText;
        }

        /// <summary>
        /// Stores the node's string value under its name without the app: prefix. For example,
        /// &lt;app:altura&gt;12&lt;/app:altura&gt; adds altura with the string "12", so read values
        /// are always strings.
        /// </summary>
        private static void leerAtributo(XPathNavigator nav, Elemento elem)
        {
            elem.Atributos.Add(nav.Name.Replace("app:", ""), nav.Value);
        }

        /// <summary>
        /// Collapses each run of tab, newline, carriage return or space into a single space.
        /// Because ultimoEspacio starts true, leading whitespace is dropped. For example, newline,
        /// space, 1,2,0, two tabs, 3,4,0, newline becomes "1,2,0 3,4,0 "; callers then trim the
        /// trailing space before splitting.
        /// </summary>
        private static String normalizarEspacios(String input)
        {
            String output = "";
            // elimina caracteres de separación repetidos
            bool ultimoEspacio = true;
            String caracteres = "\t\n\r ";
            for (var i = 0; i < input.Length; i++)
            {
                if (caracteres.Contains(input.Substring(i, 1)))
                {
                    if (!ultimoEspacio)
                    {
                        output = output + " ";
                        ultimoEspacio = true;
                    }
                }
                else
                {
                    output = output + input.Substring(i, 1);
                    ultimoEspacio = false;
                }
            }

            return output;
        }

        /// <summary>
        /// nav starts on gml:LineString, and its first child is gml:coordinates. Tuples are split
        /// on spaces and each tuple on commas, so commas must not have spaces around them. A tuple
        /// with only two values gets Z = 0.
        /// </summary>
        private static void leerLineString(XPathNavigator nav, Elemento elem)
        {
            char[] separadorX = { ' ' };
            char[] separador = { ',' };
            nav.MoveToFirstChild();
            String strCoords = normalizarEspacios(nav.Value).TrimEnd(separadorX);
            var cadenasCoordenadas = strCoords.Split(separadorX);
            foreach (var coordC in cadenasCoordenadas)
            {
                var coord = coordC.Split(separador);
                elem.Coordenadas.Add(new Coordenada(Double.Parse(coord[0], CultureInfo.InvariantCulture), Double.Parse(coord[1], CultureInfo.InvariantCulture), Double.Parse(coord.Length <= 2 ? "0" : coord[2], CultureInfo.InvariantCulture)));
            }
        }

        /// <summary>
        /// Reads one comma-separated tuple; for example, 3,4 gives Z = 0.
        /// </summary>
        private static void leerPoint(XPathNavigator nav, Elemento elem)
        {
            char[] separadorX = { ' ' };
            char[] separador = { ',' };
            nav.MoveToFirstChild();
            String strCoords = normalizarEspacios(nav.Value).TrimEnd(separadorX);
            String[] coord = strCoords.Split(separador);
            elem.Coordenadas.Add(new Coordenada(Double.Parse(coord[0], CultureInfo.InvariantCulture), Double.Parse(coord[1], CultureInfo.InvariantCulture), Double.Parse(coord.Length <= 2 ? "0" : coord[2], CultureInfo.InvariantCulture)));
        }

        /// <summary>
        /// nav starts on gml:Polygon, and its first child is outerBoundaryIs. Its string value
        /// joins the text of the nested coordinates, which fills Coordenadas.
        /// </summary>
        private static void leerPolygon(XPathNavigator nav, Elemento elem)
        {
            char[] separadorX = { ' ' };
            char[] separador = { ',' };
            nav.MoveToFirstChild();
            String strCoords = normalizarEspacios(nav.Value).TrimEnd(separadorX);
            var cadenasCoordenadas = strCoords.Split(separadorX);
            foreach (var coordC in cadenasCoordenadas)
            {
                var coord = coordC.Split(separador);
                elem.Coordenadas.Add(new Coordenada(Double.Parse(coord[0], CultureInfo.InvariantCulture), Double.Parse(coord[1], CultureInfo.InvariantCulture), Double.Parse(coord.Length <= 2 ? "0" : coord[2], CultureInfo.InvariantCulture)));
            }
            // Every following sibling is read as an inner Ring, in document order, without
            // checking its name.
            while (nav.MoveToNext())
            {
                Ring interior = new Ring();
                strCoords = normalizarEspacios(nav.Value).TrimEnd(separadorX);
                cadenasCoordenadas = strCoords.Split(separadorX);
                foreach (var coordC in cadenasCoordenadas)
                {
                    var coord = coordC.Split(separador);
                    interior.Coordenadas.Add(new Coordenada(Double.Parse(coord[0], CultureInfo.InvariantCulture), Double.Parse(coord[1], CultureInfo.InvariantCulture), Double.Parse(coord.Length <= 2 ? "0" : coord[2], CultureInfo.InvariantCulture)));
                }
                elem.Interiores.Add(interior);
            }
        }

        /// <summary>
        /// nav starts on app:the_geom, and the name of its first child chooses the reader. The
        /// readers keep moving the same navigator, which is why callers pass a clone.
        /// </summary>
        private static void leerGeometria(XPathNavigator nav, Elemento elem)
        {
            nav.MoveToFirstChild();
            if (nav.Name == "gml:LineString")
            {
                leerLineString(nav, elem);
            }
            else if (nav.Name == "gml:Point")
            {
                leerPoint(nav, elem);
            }
            else if (nav.Name == "gml:Polygon")
            {
                leerPolygon(nav, elem);
            }
            else
            {
                // The message is formatted with the unsupported element's name.
                throw new ExcepcionGml(String.Format(CultureInfo.CurrentCulture, Resources.ResourceManager.GetString("LaGeometriaNoEstaSoportada", Thread.CurrentThread.CurrentCulture), nav.Name));
            }
        }

        /// <summary>
        /// nav starts on a gml:featureMember. Its first child is the entity, and that child's name
        /// without app: becomes NameEntidad. An entity with no child elements is rejected. The
        /// element is added to Elementos only after every child has been parsed, so a failure
        /// leaves no partial element behind.
        /// </summary>
        private void leerFeatureMember(XPathNavigator nav)
        {
            if (!nav.MoveToFirstChild())
            {
                throw new ExcepcionGml(Resources.ResourceManager.GetString("NoSeEncontroUnaEntidadRequerida", Thread.CurrentThread.CurrentCulture));
            }
            Elemento elem = new Elemento();
            try
            {
                elem.NameEntidad = nav.Name.Replace("app:", "");
            }
            catch (Exception ex)
            {
                throw new ExcepcionGml(String.Format(CultureInfo.CurrentCulture, Resources.ResourceManager.GetString("NoPudoLeerElemento", Thread.CurrentThread.CurrentCulture), nav.Name), ex);
            }
            XPathNodeIterator ni = nav.SelectChildren(XPathNodeType.Element);
            if ((ni == null) || (ni.Count == 0))
            {
                throw new ExcepcionGml(String.Format(CultureInfo.CurrentCulture, Resources.ResourceManager.GetString("NoSeEncontraronAtributosParaEnElFicheroGML", Thread.CurrentThread.CurrentCulture), elem.NameEntidad));
            }
            while (ni.MoveNext())
            {
                String nombreNodo = ni.Current.Name;
                if (nombreNodo == "app:the_geom")
                {
                    // Cloning keeps the helpers' navigator moves from shifting ni.Current, which
                    // MoveNext still depends on.
                    leerGeometria(ni.Current.Clone(), elem);
                }
                else
                {
                    leerAtributo(ni.Current.Clone(), elem);
                }
            }
            Elementos.Add(elem);
        }

        /// <summary>
        /// When the file has no feature members, Elementos is left as it was. Otherwise it is
        /// replaced, so repeated reads do not pile up elements.
        /// </summary>
        private void leerFeatureMembers()
        {
            XPathNavigator nav = gmlDoc.CreateNavigator();
            var nodos = nav.Select("/gml:FeatureCollection/gml:featureMember", gmlNSM);
            if ((nodos == null) || (nodos.Count == 0))
            {
                return;
            }
            _elementos = new Collection<Elemento>();
            while (nodos.MoveNext())
            {
                leerFeatureMember(nodos.Current);
            }
        }

        /// <summary>
        /// namespaces maps prefix to URI and must define gml and app, the prefixes every query here
        /// uses. Reading runs metadata, then SRS, then features, and the first exception stops the
        /// rest.
        /// </summary>
        public void Leer(String fichero, Hashtable namespaces)
        {
            gmlDoc = new XmlDocument();
            // A null resolver keeps Load from fetching external resources, such as DTDs,
            // referenced by the file.
            gmlDoc.XmlResolver = null;
            // The reader only supplies its NameTable to the namespace manager; the document is
            // loaded separately from the path.
            var rt = new XmlTextReader(fichero);
            gmlNSM = new XmlNamespaceManager(rt.NameTable);
            foreach (var ns in namespaces.Keys)
            {
                gmlNSM.AddNamespace((String)ns, namespaces[ns].ToString());
            }

            gmlDoc.Load(fichero);
            leerMetadatos();
            leerSrs();
            leerFeatureMembers();
        }
    }
}
