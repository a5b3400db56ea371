/*
 * Integration tests for the logic layer. ImportGml reads a GML file and writes its elements and
 * attached documents to the database. ExportGml writes selected entities back to a GML file, which
 * the tests read again with Gml.Leer. Every test starts from Vaciar and an empty referencias
 * table, because filter tests insert reference geometries there under fixed ids. Exportar runs one
 * export into a fresh temporary folder and returns the sorted IDs it finds, so each filter test
 * compares plain ID lists.
 */
using System;
using System.Collections;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using SeltaRa.Logica;
using SeltaRa.Negocio;
using Xunit;

namespace SeltaRa.Tests
{
    public class LogicaTests : Comun
    {
        /// <summary>
        /// Entity codes passed to every export; the sample holds two farolas, one pipe and one
        /// parcel.
        /// </summary>
        private static readonly ArrayList Entidades = new ArrayList { "FAROLA", "TUBERIA", "PARCELA" };

        public LogicaTests()
        {
            Vaciar();
            // The rows PrepareFilter inserts under ids 11 and 12 stay in referencias, so the table
            // is cleared before each test.
            Sql("DELETE FROM referencias");
        }

        /// <summary>Exporta las entidades con el filtro y lee el GML escrito; devuelve los ids exportados.</summary>
        private string[] Exportar(string filtro, bool adjuntos, out Gml leido, out string fichero)
        {
            // A new folder per call keeps the export.gml and Adjuntos subfolder of one export
            // apart from the next.
            fichero = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString(), "export.gml");
            Directory.CreateDirectory(Path.GetDirectoryName(fichero));
            var export = new ExportGml(Conf, Xsd);
            export.Exportador.Metadatos.Titulo = "Exportado";
            export.Exportador.Metadatos.Expediente = "EXP-9";
            // The out parameter is copied because C# does not let a lambda capture an out
            // parameter.
            string destino = fichero;
            Dialogos(() => export.ExportTables(Entidades, filtro, destino, adjuntos));
            leido = new Gml();
            // When no file is written, leido stays empty and the method returns an empty array,
            // which the id_municipio = 01059 case relies on.
            if (File.Exists(fichero))
            {
                leido.Leer(fichero, Conf.Namespaces);
            }

            // IDs are sorted so the assertions do not depend on export order.
            return leido.Elementos.Select(e => (string)e.Atributos["ID"]).OrderBy(id => id).ToArray();
        }

        private string[] Exportar(string filtro)
        {
            Gml leido;
            string fichero;
            return Exportar(filtro, false, out leido, out fichero);
        }

        [Fact]
        public void ImportGmlGuardaLosElementosYSusDocumentos()
        {
            var import = new ImportGml(Gml, Conf, Xsd);
            import.ReadGml();
            // Metadata are available after ReadGml, before ProcessGml writes anything.
            Assert.Equal("Topografia Araba", import.Metadatos.Proveedor);
            import.ProcessGml("Bilbao(48020)", Adjuntos);
            Assert.Equal(2L, Sql("SELECT count(*) FROM gis_farola WHERE id_municipio = 48020"));
            // A name containing an apostrophe must reach the table intact.
            Assert.Equal("Farola de l'esquina", Sql("SELECT nombre FROM gis_farola WHERE idgis = 'F2'"));
            Assert.Equal(4.5, Sql("SELECT altura FROM gis_farola WHERE idgis = 'F1'"));
            Assert.Equal("PVC", Sql("SELECT material FROM gis_tuberia WHERE idgis = 'T1'"));
            // The parcel's hole reaches the database as one interior ring, and anno is compared
            // here as a number.
            Assert.Equal(1, Sql("SELECT st_numinteriorrings(st_geometryn(\"GEOMETRY\", 1)) FROM gis_parcela WHERE anno = 2026"));
            // The file from Adjuntos is stored as a documento row linked to the parcel through
            // anexofeature.
            Assert.Equal("plano.txt", Sql("SELECT documento.nombre FROM documento JOIN anexofeature USING (id_documento) JOIN gis_parcela ON id = id_feature"));
        }

        [Fact]
        public void ImportGmlActualizaLosElementosQueYaEstan()
        {
            Importar(Gml);
            // A copy of the sample with one changed name; everything else, including the IDs,
            // stays as in the first import.
            var cambiado = Path.GetTempFileName() + ".gml";
            File.WriteAllText(cambiado, File.ReadAllText(Gml).Replace("Ramal norte", "Ramal sur"));
            var import = new ImportGml(cambiado, Conf, Xsd);
            var progreso = new Progreso();
            import.Register(progreso);
            import.ReadGml();
            import.ProcessGml("Vitoria-Gasteiz(01059)", "");
            Assert.Equal(1L, Sql("SELECT count(*) FROM gis_tuberia"));
            Assert.Equal("Ramal sur", Sql("SELECT nombre FROM gis_tuberia"));
            Assert.Equal(2L, Sql("SELECT count(*) FROM gis_farola WHERE id_municipio = 1059"));
            // Progress is reported once per element, with a 1-based index and a total of 4.
            Assert.Equal(new[] { 1, 2, 3, 4 }, progreso.Indices);
            Assert.Contains("Actualizado gis_parcela P1", progreso.Mensajes);
        }

        /// <summary>
        /// Collects the progress callbacks and checks the total inside every call.
        /// </summary>
        private class Progreso : ILoadData
        {
            public System.Collections.Generic.List<int> Indices = new System.Collections.Generic.List<int>();
            public string Mensajes = "";

            public void LoadedData(int index, int total, object data, string message)
            {
                Assert.Equal(4, total);
                Indices.Add(index);
                Mensajes += message;
            }
        }

        [Theory]
        [InlineData("es-ES")]
        [InlineData("en-US")]
        public void ExportGmlEscribeLoImportado(string cultura)
        {
            // es-ES writes decimals with a comma, so running both cultures checks that the export
            // and the reader do not depend on the thread culture.
            Thread.CurrentThread.CurrentCulture = new CultureInfo(cultura);
            Importar(Gml);
            Gml leido;
            string fichero;
            Assert.Equal(new[] { "F1", "F2", "P1", "T1" }, Exportar("", true, out leido, out fichero));
            Assert.Equal("Exportado", leido.Metadatos.Titulo);
            Assert.Equal("EXP-9", leido.Metadatos.Expediente);
            Assert.Equal("25830", leido.Srid);
            var original = new Gml();
            original.Leer(Gml, Conf.Namespaces);
            foreach (var elemento in original.Elementos)
            {
                var exportado = leido.Elementos.Single(e => (string)e.Atributos["ID"] == (string)elemento.Atributos["ID"]);
                // Texto sorts the keys, so the two attribute sets compare regardless of Hashtable
                // order.
                Assert.Equal(Texto(elemento.Atributos), Texto(exportado.Atributos));
                // Outer-ring and hole points are flattened in the same order on both sides, so the
                // i-th points correspond.
                var puntos = elemento.Coordenadas.Concat(elemento.Interiores.SelectMany(r => r.Coordenadas)).ToList();
                var exportados = exportado.Coordenadas.Concat(exportado.Interiores.SelectMany(r => r.Coordenadas)).ToList();
                Assert.Equal(puntos.Count, exportados.Count);
                for (int i = 0; i < puntos.Count; i++)
                {
                    // la ida y vuelta 25830 -> 4230 -> 25830 de PROJ desplaza algo más de un milímetro
                    Assert.True(Math.Abs(puntos[i].CoordX - exportados[i].CoordX) < 0.002 && Math.Abs(puntos[i].CoordY - exportados[i].CoordY) < 0.002 && puntos[i].CoordZ == exportados[i].CoordZ);
                }
            }

            // With attachments on, the document is copied into an Adjuntos folder beside the GML.
            Assert.Equal(File.ReadAllText(Path.Combine(Adjuntos, "plano.txt")), File.ReadAllText(Path.Combine(Path.GetDirectoryName(fichero), "Adjuntos", "plano.txt")));
        }

        /// <summary>
        /// Builds key=value pairs in key order, joined by ;, giving a comparable text for a
        /// Hashtable.
        /// </summary>
        private static string Texto(Hashtable atributos)
        {
            return string.Join(";", atributos.Keys.Cast<string>().OrderBy(k => k).Select(k => k + "=" + atributos[k]));
        }

        [Fact]
        public void ExportGmlAplicaLosFiltros()
        {
            Importar(Gml);
            // Filters are SQL where-clauses that start with a space. F2 is the one with a
            // different expediente and a year before 2020.
            Assert.Equal(new[] { "F1", "P1", "T1" }, Exportar(" Where cod_exp LIKE 'EXP%'"));
            Assert.Equal(new[] { "F2" }, Exportar(" Where anno < 2020"));
            // This ExportGml only fills referencias. Exportar builds its own instance and reaches
            // the row through the database.
            var export = new ExportGml(Conf, Xsd);
            // The rectangle is written in 25830 and transformed to 4230 to match the stored
            // geometries. st_covers keeps F1 and P1, while st_intersects also picks T1.
            export.PrepareFilter("referencias", "Select 11, st_transform(st_geometryfromtext('POLYGON((525990 4742990,525990 4743050,526050 4743050,526050 4742990,525990 4742990))', 25830), 4230)");
            Assert.Equal(new[] { "F1", "P1" }, Exportar(" Where st_covers((Select \"GEOMETRY\" From referencias Where id = 11), \"GEOMETRY\")"));
            Assert.Equal(new[] { "F1", "P1", "T1" }, Exportar(" Where st_intersects(\"GEOMETRY\", (Select \"GEOMETRY\" From referencias Where id = 11))"));
            // Filter 12 is the union of the parcels named Parcela 1, combined with a year
            // condition in the same where-clause.
            export.PrepareFilter("referencias", "Select 12, st_union(\"GEOMETRY\") From \"gis_parcela\" Where \"nombre\" = 'Parcela 1'");
            Assert.Equal(new[] { "F1", "P1" }, Exportar(" Where st_covers((Select \"GEOMETRY\" From referencias Where id = 12), \"GEOMETRY\") And anno >= 2026"));
            // All four elements were imported for 48020, so none of them match 01059.
            Assert.Equal(4, Exportar(" Where  id_municipio = 48020").Length);
            Assert.Empty(Exportar(" Where  id_municipio = 01059"));
        }

        [Fact]
        public void ConfApplicationLeeYGuardaLaConfiguracion()
        {
            Assert.Equal("5433", Conf.Port);
            Assert.Equal("25830", Conf.Epsg);
            // Mapper links GML attribute codes to column names, as ID to idgis.
            Assert.Equal("idgis", Conf.Mapper["ID"]);
            Assert.Contains("DOCUMENTO", Conf.Attached.Cast<string>());
            Assert.Contains("GEOMETRY (USER-DEFINED)", Conf.Filter.Cast<string>());
            Assert.Equal("http://www.opengis.net/gml", Conf.Namespaces["gml"]);
            Assert.StartsWith("<?xml", Conf.GmlHead);
            // SaveData works on a temporary copy, so the shared configuration file stays
            // unchanged.
            var copia = Path.GetTempFileName();
            File.Copy(ConfXml, copia, true);
            var conf = new ConfApplication();
            conf.LoadData(copia);
            conf.Server = "127.0.0.1";
            conf.Password = "otra";
            conf.SaveData();
            var leida = new ConfApplication();
            leida.LoadData(copia);
            Assert.Equal("127.0.0.1", leida.Server);
            Assert.Equal("otra", leida.Password);
            // Fields not changed before saving, such as Xsd, are written back as they were.
            Assert.Equal(Conf.Xsd, leida.Xsd);
        }

        [Fact]
        public void ImportGmlRechazaFicherosIlegiblesYEntidadesDesconocidas()
        {
            var ilegible = Path.GetTempFileName();
            File.WriteAllText(ilegible, "no es un gml");
            // Unreadable content already fails in ReadGml.
            Assert.Throws<ExcepcionGml>(() => new ImportGml(ilegible, Conf, Xsd).ReadGml());
            var desconocida = Path.GetTempFileName();
            // Replacing app:TUBERIA> renames both the opening and the closing tag, so the file
            // stays well formed and only the entity code is unknown.
            File.WriteAllText(desconocida, File.ReadAllText(Gml).Replace("app:TUBERIA>", "app:FUENTE>"));
            var import = new ImportGml(desconocida, Conf, Xsd);
            import.ReadGml();
            // An unknown entity passes ReadGml and is rejected by ProcessGml, with its code in the
            // message.
            Assert.Contains("FUENTE", Assert.Throws<ExcepcionGml>(() => import.ProcessGml("Bilbao(48020)", "")).Message);
        }
    }
}
