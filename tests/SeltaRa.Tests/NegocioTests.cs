/*
 * Unit tests for the model classes that touch no database: XsdInfo parsing the data-model XSD, and
 * Gml reading and writing GML files. Gml is checked three ways: by reading the shared sample, by
 * writing it with Generar and reading it back, and by feeding it altered copies that must fail
 * with ExcepcionGml. The altered inputs are made by text replacement into temporary files, so the
 * shared samples are never modified.
 */
using System;
using System.Collections;
using System.IO;
using System.Linq;
using SeltaRa.Negocio;
using Xunit;

namespace SeltaRa.Tests
{
    public class NegocioTests : Comun
    {
        [Fact]
        public void XsdInfoCargaElModelo()
        {
            // Top-level facts of the model come first, then languages, domains and categories in
            // file order.
            Assert.Equal("1.0", Xsd.Version);
            Assert.Equal("ID", Xsd.Clave);
            Assert.Equal(new[] { "es", "eu" }, Xsd.Idiomas.Select(i => i.Codigo));
            Assert.Equal(3, Xsd.Dominios.Count);
            Assert.Equal(new[] { "Infraestructuras", "Urbanismo" }, Xsd.Categorias.Select(c => c.Nombre));
            Assert.Equal(new[] { "FAROLA", "TUBERIA" }, Xsd.Categorias[0].Entidades.Select(e => e.Codigo));
            Assert.Equal(TiposGeometria.Punto, Xsd.Entidades["FAROLA"].TipoGeometria);
            Assert.Equal(TiposGeometria.Linea, Xsd.Entidades["TUBERIA"].TipoGeometria);
            Assert.Equal(TiposGeometria.Area, Xsd.Entidades["PARCELA"].TipoGeometria);
            Assert.Equal(new[] { "LED", "VSAP" }, Xsd.Entidades["FAROLA"].SubTipos.Select(s => s.Codigo));
            // An entity without subtypes gives null, not an empty list.
            Assert.Null(Xsd.Entidades["PARCELA"].SubTipos);
            var atributos = Xsd.Entidades["FAROLA"].Atributos;
            // Attributes keep the XSD order, each with its edit type; TIPO is a Combo tied to the
            // domain TipoFarola.
            Assert.Equal(new[] { "ID", "NOMBRE", "TIPO", "ALTURA", "COD_EXP", "ANNO" }, atributos.Select(a => a.Codigo));
            Assert.Equal(new[] { TiposEdicion.String, TiposEdicion.String, TiposEdicion.Combo, TiposEdicion.Double, TiposEdicion.String, TiposEdicion.Integer }, atributos.Select(a => a.TipoEdicion).ToArray());
            Assert.Equal("TipoFarola", atributos["TIPO"].NombreDominio);
            // Nombres holds one label per language code.
            Assert.Equal("Altuera", atributos["ALTURA"].Nombres["eu"]);
        }

        [Fact]
        public void GmlLeerLeeMetadatosSrsYGeometrias()
        {
            var gml = new Gml();
            gml.Leer(Gml, Conf.Namespaces);
            Assert.Equal("Levantamiento del barrio", gml.Metadatos.Titulo);
            Assert.Equal("EXP-2026-01", gml.Metadatos.Expediente);
            Assert.Equal("25830", gml.Srid);
            // Elements come in document order, one per feature, and entity codes may repeat.
            Assert.Equal(new[] { "FAROLA", "FAROLA", "TUBERIA", "PARCELA" }, gml.Elementos.Select(e => e.NameEntidad));
            var farola = gml.Elementos[0];
            // Attribute values stay as the file's text, so ALTURA is the string 4.5.
            Assert.Equal("4.5", farola.Atributos["ALTURA"]);
            Assert.Equal(new[] { 526010.25, 4743010.5, 520.125 }, new[] { farola.Coordenadas[0].CoordX, farola.Coordenadas[0].CoordY, farola.Coordenadas[0].CoordZ });
            Assert.Equal(3, gml.Elementos[2].Coordenadas.Count);
            var parcela = gml.Elementos[3];
            // The closed outer ring has 5 points, the last repeating the first, and the hole is
            // kept separately in Interiores.
            Assert.Equal(5, parcela.Coordenadas.Count);
            Assert.Single(parcela.Interiores);
            Assert.Equal(526030, parcela.Interiores[0].Coordenadas[1].CoordX);
        }

        [Fact]
        public void GmlGenerarSeLeeIgual()
        {
            var gml = new Gml();
            gml.Leer(Gml, Conf.Namespaces);
            var tiposPorEntidad = new Hashtable { { "FAROLA", TiposGeometria.Punto }, { "TUBERIA", TiposGeometria.Linea }, { "PARCELA", TiposGeometria.Area } };
            foreach (var elemento in gml.Elementos)
            {
                // Before Generar, each element gets a geometry type looked up from its entity
                // code.
                elemento.TypeGeometry = (TiposGeometria)tiposPorEntidad[elemento.NameEntidad];
            }

            // Markup characters in an attribute and in the description check that they are escaped
            // on writing and unescaped on reading.
            gml.Elementos[0].Atributos["NOMBRE"] = "Farola <A> & B";
            gml.Metadatos.Descripcion = "Farolas & red <2026>";
            var fichero = Path.GetTempFileName() + ".gml";
            gml.Generar(fichero, Conf.GmlHead);
            var leido = new Gml();
            leido.Leer(fichero, Conf.Namespaces);
            Assert.Equal(gml.Metadatos.Descripcion, leido.Metadatos.Descripcion);
            Assert.Equal(gml.Srid, leido.Srid);
            Assert.Equal(gml.Elementos.Count, leido.Elementos.Count);
            for (int i = 0; i < gml.Elementos.Count; i++)
            {
                // Attributes and every coordinate, holes included, must survive the round trip
                // unchanged.
                Assert.Equal(gml.Elementos[i].Atributos, leido.Elementos[i].Atributos);
                Assert.Equal(Coordenadas(gml.Elementos[i]), Coordenadas(leido.Elementos[i]));
            }
        }

        /// <summary>
        /// Flattens outer and inner points to text; both sides are formatted with the same culture,
        /// so the strings are comparable.
        /// </summary>
        private static string Coordenadas(Elemento elemento)
        {
            return string.Join(";", elemento.Coordenadas.Concat(elemento.Interiores.SelectMany(r => r.Coordenadas)).Select(c => c.CoordX + " " + c.CoordY + " " + c.CoordZ));
        }

        [Theory]
        [InlineData("<app:titulo>Levantamiento del barrio</app:titulo>", "", "titulo")]
        [InlineData("gml:Envelope", "gml:Sobre", "srs")]
        [InlineData("gml:LineString", "gml:Curve", "geometria")]
        public void GmlLeerRechazaFicherosIncompletos(string texto, string cambio, string mensaje)
        {
            var fichero = Path.GetTempFileName();
            File.WriteAllText(fichero, File.ReadAllText(Gml).Replace(texto, cambio));
            var e = Assert.Throws<ExcepcionGml>(() => new Gml().Leer(fichero, Conf.Namespaces));
            Assert.Contains(mensaje, e.Message);
        }

        [Theory]
        [InlineData("annotation id=\"idiomas\"", "annotation id=\"lenguas\"", "Idiomas")]
        [InlineData("annotation id=\"grupos\"", "annotation id=\"capas\"", "Categorias")]
        [InlineData("name=\"ANNO\" type=\"xs:integer\"", "name=\"ANNO\" type=\"xs:boolean\"", "TipoNoSoportado")]
        public void XsdInfoRechazaModelosIncompletos(string texto, string cambio, string mensaje)
        {
            var fichero = Path.GetTempFileName();
            File.WriteAllText(fichero, File.ReadAllText(Conf.Xsd).Replace(texto, cambio));
            var e = Assert.Throws<ExcepcionGml>(() => new XsdInfo(fichero));
            Assert.Contains(mensaje, e.Message);
        }
    }
}
