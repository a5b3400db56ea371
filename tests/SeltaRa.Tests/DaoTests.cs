using System;
using System.Collections;
using System.IO;
using System.Linq;
using Npgsql;
using SeltaRa.DAO;
using SeltaRa.Negocio;
using Xunit;

namespace SeltaRa.Tests
{
    public class DaoTests : Comun
    {
        /// <summary>
        /// Both controls share one connection: the host, the port and the three strings that the
        /// first TestParams check also accepts as valid.
        /// </summary>
        private ImportControl import = new ImportControl("127.0.0.1", "5433", "seltara", "seltara", "seltara");

        private ExportControl export = new ExportControl("127.0.0.1", "5433", "seltara", "seltara", "seltara");

        /// <summary>
        /// xUnit builds a new instance for every test, so Vaciar runs before each test and no test
        /// sees the import or export control of another.
        /// </summary>
        public DaoTests()
        {
            Vaciar();
        }

        /// <summary>
        /// Builds an element keyed by idgis with four attributes, each stored as an ArrayList
        /// holding the value first and the edit type second. The xy arguments are read as x,y pairs
        /// and every point gets z = 10, so an odd count would index past the end at xy[i + 1].
        /// </summary>
        private static TableElement Elemento(string tabla, TiposGeometria tipo, string id, params double[] xy)
        {
            var elemento = new TableElement { NameTable = tabla, KeyTable = "idgis", TypeGeometry = tipo };
            elemento.Attributes.Add("idgis", new ArrayList { id, TiposEdicion.Global });
            elemento.Attributes.Add("nombre", new ArrayList { "Nombre de " + id, TiposEdicion.String });
            elemento.Attributes.Add("cod_exp", new ArrayList { "EXP-1", TiposEdicion.String });
            elemento.Attributes.Add("anno", new ArrayList { "2026", TiposEdicion.Global });
            for (int i = 0; i < xy.Length; i += 2)
            {
                elemento.Coordinates.Add(new Coordenada(xy[i], xy[i + 1], 10));
            }

            return elemento;
        }

        /// <summary>
        /// Builds a 40 by 40 area whose outer ring is closed by repeating its first corner, plus
        /// one 10 by 10 hole. With x = 526000 the outer ring spans 526000–526040 by 4743000–4743040
        /// and the hole spans 526020–526030 by 4743020–4743030. A point near x + 10 therefore falls
        /// inside the parcel but outside the hole.
        /// </summary>
        private static TableElement Parcela(string id, double x)
        {
            var parcela = Elemento("gis_parcela", TiposGeometria.Area, id, x, 4743000, x + 40, 4743000, x + 40, 4743040, x, 4743040, x, 4743000);
            var hueco = new Ring();
            var esquinas = new[] { 20, 20, 30, 20, 30, 30, 20, 30, 20, 20 };
            for (int i = 0; i < esquinas.Length; i += 2)
            {
                hueco.Coordenadas.Add(new Coordenada(x + esquinas[i], 4743000 + esquinas[i + 1], 10));
            }

            parcela.Interiors.Add(hueco);
            // The documento value names the file that the attachment test expects to find in the
            // Adjuntos folder.
            parcela.Attributes.Add("documento", new ArrayList { "plano.txt", TiposEdicion.String });
            return parcela;
        }

        [Fact]
        public void TestParamsCompruebaLaConexion()
        {
            // The good credentials pass, a wrong password fails, and a port that is not a number
            // fails instead of throwing.
            Assert.True(new TestControl("127.0.0.1", "5433", "seltara", "seltara", "seltara").TestParams());
            Assert.False(new TestControl("127.0.0.1", "5433", "seltara", "seltara", "mala").TestParams());
            Assert.False(new TestControl("127.0.0.1", "54a3", "seltara", "seltara", "seltara").TestParams());
            // The new password holds ;, = and a double quote, so the next check passes only if
            // TestControl escapes it when it builds its connection string.
            Sql("ALTER ROLE seltara PASSWORD 'sel;ta=ra\"'");
            try
            {
                Assert.True(new TestControl("127.0.0.1", "5433", "seltara", "seltara", "sel;ta=ra\"").TestParams());
            }
            finally
            {
                // The reset connects through NpgsqlConnectionStringBuilder, which quotes the odd
                // password. It runs in finally so later tests still log in with the usual password
                // even when the assertion above fails.
                using (var con = new NpgsqlConnection(new NpgsqlConnectionStringBuilder("Server=127.0.0.1;Port=5433;User Id=seltara;Database=seltara") { Password = "sel;ta=ra\"" }.ConnectionString))
                {
                    con.Open();
                    new NpgsqlCommand("ALTER ROLE seltara PASSWORD 'seltara'", con).ExecuteNonQuery();
                }
            }
        }

        [Fact]
        public void ImportControlInsertaBuscaYActualiza()
        {
            // One element of each geometry type: two points for the farola, two vertices for the
            // pipe, and a parcel with a hole.
            var elementos = new[]
            {
                Elemento("gis_farola", TiposGeometria.Punto, "F1", 526010, 4743010, 526020, 4743020),
                Elemento("gis_tuberia", TiposGeometria.Linea, "T1", 526000, 4743000, 526050, 4743020),
                Parcela("P1", 526000),
            };

            // la clave "id" es el último atributo que recorre la actualización
            elementos[1].Attributes.Remove("idgis");
            elementos[1].Attributes.Add("id", new ArrayList { "T1", TiposEdicion.Global });
            elementos[1].KeyTable = "id";
            // Asserts the premise of the comment above instead of assuming it, so a change in key
            // order fails here and does not silently test another path.
            Assert.Equal("id", elementos[1].Attributes.Keys.Cast<string>().Last());
            foreach (var elemento in elementos)
            {
                // ExistsElement gives -1 while the row is missing and a positive id once it
                // exists. Update then reports exactly one affected row.
                Assert.Equal(-1, import.ExistsElement(elemento));
                import.Insert(elemento, "Bilbao(48020)", "25830");
                Assert.True(import.ExistsElement(elemento) > 0);
                ((ArrayList)elemento.Attributes["nombre"])[0] = "Cambiado";
                Assert.Equal(1, import.Update(elemento, "Vitoria-Gasteiz(01059)", "25830"));
            }

            Assert.Equal("Cambiado", Sql("SELECT nombre FROM gis_tuberia WHERE idgis = 'T1'"));
            // The update moved F1 to the town code 01059, which the column stores as the integer
            // 1059.
            Assert.Equal(1059, Sql("SELECT id_municipio FROM gis_farola WHERE idgis = 'F1'"));
            // The two input points become one stored geometry with two members, and the parcel
            // keeps its hole as an interior ring of its first member.
            Assert.Equal(2, Sql("SELECT st_numgeometries(\"GEOMETRY\") FROM gis_farola"));
            Assert.Equal(1, Sql("SELECT st_numinteriorrings(st_geometryn(\"GEOMETRY\", 1)) FROM gis_parcela"));
            // Elements are sent with 25830 but the column holds SRID 4230, so the geometry is
            // stored transformed.
            Assert.Equal(4230, Sql("SELECT st_srid(\"GEOMETRY\") FROM gis_tuberia"));
        }

        [Fact]
        public void ImportControlListaMunicipiosYSacaSuCodigo()
        {
            Assert.Contains("Bilbao(48020)", import.ListMunicipalities().Cast<string>());
            // GetTownCode returns the text of the last parenthesised group and keeps leading
            // zeros; the Donostia case shows that an earlier pair of parentheses is ignored.
            Assert.Equal("01059", ImportControl.GetTownCode("Vitoria-Gasteiz(01059)"));
            Assert.Equal("20069", ImportControl.GetTownCode("Donostia (Gipuzkoa)(20069)"));
        }

        [Fact]
        public void ImportControlGuardaYActualizaDocumentosAdjuntos()
        {
            var parcela = Parcela("P1", 526000);
            import.Insert(parcela, "Bilbao(48020)", "25830");
            int id = import.ExistsElement(parcela);
            var campos = new ArrayList { "documento" };
            // The first call for a feature reports insertado and copies the file to
            // Compartida/yyyyMM/<id_documento>, where the month folder comes from today's date.
            Assert.Contains("insertado", import.InsertAttachedFiles(parcela, "Bilbao(48020)", Adjuntos, campos, Compartida, id));
            var documento = Convert.ToInt32(Sql("SELECT id_documento FROM anexofeature WHERE id_feature = " + id));
            Assert.Equal("plano.txt", Sql("SELECT nombre FROM documento WHERE id_documento = " + documento));
            var fichero = Path.Combine(Compartida, DateTime.Today.ToString("yyyyMM"), documento.ToString());
            Assert.Equal(File.ReadAllText(Path.Combine(Adjuntos, "plano.txt")), File.ReadAllText(fichero));
            // A second call for the same feature reports actualizado and leaves a single documento
            // row.
            Assert.Contains("actualizado", import.InsertAttachedFiles(parcela, "Bilbao(48020)", Adjuntos, campos, Compartida, id));
            Assert.Equal(1L, Sql("SELECT count(*) FROM documento"));
            var otra = Parcela("P2", 526100);
            import.Insert(otra, "Bilbao(48020)", "25830");
            // The second parcel gets its own anexofeature link, so the join counts two.
            Assert.Contains("insertado", import.InsertAttachedFiles(otra, "Bilbao(48020)", Adjuntos, campos, Compartida, import.ExistsElement(otra)));
            Assert.Equal(2L, Sql("SELECT count(*) FROM anexofeature JOIN gis_parcela ON id = id_feature"));

            export.ExportTable("parcela", "", new ArrayList { "idgis" }, "25830", "gis_");
            // The result is a pair of lists, file names first and file bytes second; the bytes
            // must equal the copy saved in the month folder.
            var ficheros = export.GetAttachedFiles(new ArrayList { "PARCELA", "FAROLA" }, "", new ArrayList { "DOCUMENTO" }, Compartida);
            Assert.Equal(new[] { "plano.txt" }, ((ArrayList)ficheros[0]).Cast<string>());
            Assert.Equal(File.ReadAllBytes(fichero), ((ArrayList)ficheros[1])[0]);
        }

        [Fact]
        public void ExportControlListaLasTablasPoligonalesYSusValores()
        {
            import.Insert(Parcela("P1", 526000), "Bilbao(48020)", "25830");
            import.Insert(Parcela("P2", 526100), "Bilbao(48020)", "25830");
            // gis_parcela is the only table listed.
            Assert.Equal(new[] { "gis_parcela" }, export.ListPoligonalTables().Cast<string>());
            // Fields come back as "name (type)" strings, the same form the window's field combo is
            // set to in the UI tests.
            var campos = export.GetFieldsPoligonalTables("gis_parcela").Cast<string>().ToList();
            Assert.Contains("idgis (character varying)", campos);
            Assert.Contains("superficie (double precision)", campos);
            // The values of the chosen column come back in the order P1, P2.
            Assert.Equal(new[] { "P1", "P2" }, export.GetValuesPoligonalTables("gis_parcela", "idgis").Cast<string>());
        }

        [Fact]
        public void ExportControlExportaConFiltrosYEnElEpsgPedido()
        {
            import.Insert(Elemento("gis_farola", TiposGeometria.Punto, "F1", 526010.25, 4743010.5), "Bilbao(48020)", "25830");
            import.Insert(Elemento("gis_farola", TiposGeometria.Punto, "F2", 526200, 4743200), "Vitoria-Gasteiz(01059)", "25830");
            import.Insert(Parcela("P1", 526000), "Bilbao(48020)", "25830");
            var campos = new ArrayList { "idgis", "nombre" };

            // The entity code FAROLA reaches its table through the gis_ prefix. Each row is a
            // Hashtable of the requested fields plus GEOMETRY as EWKT text.
            var todas = export.ExportTable("FAROLA", "", campos, "25830", "gis_");
            Assert.Equal(2, todas.Count);
            var f1 = todas.Cast<Hashtable>().Single(f => (string)f["idgis"] == "F1");
            Assert.Equal("Nombre de F1", f1["nombre"]);
            // Asking for 25830 gives back the input coordinates with their decimals. Asking for
            // 4230 returns transformed values, here an x that starts with -2.
            Assert.StartsWith("SRID=25830;MULTIPOINT(526010.25", (string)f1["GEOMETRY"]);
            Assert.StartsWith("SRID=4230;MULTIPOINT(-2.", (string)export.ExportTable("FAROLA", "", campos, "4230", "gis_").Cast<Hashtable>().First()["GEOMETRY"]);

            // PrepareFilter runs the select into referencias and returns the inserted row's id as
            // text, here 77, which the next filter looks up.
            var referencia = export.PrepareFilter("referencias", "Select 77, st_union(\"GEOMETRY\") From \"gis_parcela\" Where \"idgis\" = 'P1'");
            Assert.Equal("77", referencia);
            // F1 at x 526010.25 lies inside P1's square and F2 at x 526200 does not, so only F1
            // passes st_covers.
            var dentro = export.ExportTable("FAROLA", " Where st_covers((Select \"GEOMETRY\" From referencias Where id = 77), \"GEOMETRY\")", campos, "25830", "gis_");
            Assert.Equal(new[] { "F1" }, dentro.Cast<Hashtable>().Select(f => f["idgis"]));
            // The literal 01059 compares numerically with 1059 and selects the farola inserted for
            // Vitoria-Gasteiz.
            Assert.Equal(new[] { "F2" }, export.ExportTable("FAROLA", " Where  id_municipio = 01059", campos, "25830", "gis_").Cast<Hashtable>().Select(f => f["idgis"]));
            // Removing row 77 keeps it from clashing with ids that other tests insert.
            Sql("DELETE FROM referencias");
        }

        [Fact]
        public void LasSentenciasQueFallanLanzanExcepcionDao()
        {
            var farola = Elemento("gis_farola", TiposGeometria.Punto, "F1", 526010, 4743010);
            farola.Attributes.Add("no_existe", new ArrayList { "x", TiposEdicion.String });
            // An attribute with no matching column makes the SQL fail, and the failure surfaces as
            // ExcepcionDao.
            Assert.Throws<ExcepcionDao>(() => import.Insert(farola, "Bilbao(48020)", "25830"));
            Assert.Throws<ExcepcionDao>(() => export.ExportTable("FAROLA", " Where no_existe = 1", new ArrayList(), "25830", "gis_"));
            // PrepareFilter reports a bad select with the fixed message filterError.
            Assert.Equal("filterError", Assert.Throws<ExcepcionDao>(() => export.PrepareFilter("referencias", "Select 1, st_union(\"GEOMETRY\") From \"no_existe\"")).Message);
        }
    }
}
