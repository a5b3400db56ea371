/*
 * UI tests for the main window, driven without a user. The tests reach MainDialog's private
 * controls and handlers by reflection. The inherited Dialogos helper captures the modal dialogs a
 * handler raises, and its returned texts are compared with the expected warnings. A new window is
 * built for each test after Vaciar. Tests that need another configuration rewrite the shared
 * configuration file, build the window, and then restore the file. Export tests answer the
 * metadata and save dialogs through a callback, and the GML the window writes is read back.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using SeltaRa.Negocio;
using SeltaRa.Presentacion;
using Xunit;

namespace SeltaRa.Tests
{
    public class PresentacionTests : Comun
    {
        /// <summary>
        /// Rebuilt by tests that change the configuration; Control and Pulsar always act on the
        /// current value.
        /// </summary>
        private MainDialog dialog;

        public PresentacionTests()
        {
            Vaciar();
            // Startup with the normal configuration must raise no dialog.
            Assert.Empty(Dialogos(() => dialog = new MainDialog()));
        }

        /// <summary>
        /// Reads a private field of the window by name. A wrong name makes GetField return null,
        /// and GetValue then throws.
        /// </summary>
        private T Control<T>(string nombre)
        {
            return (T)typeof(MainDialog).GetField(nombre, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(dialog);
        }

        /// <summary>Ejecuta el manejador de un evento de la ventana, como lo hace su control.</summary>
        private System.Collections.Generic.List<string> Pulsar(string manejador, Func<Form, bool> manejar = null)
        {
            // The handler gets a null sender and EventArgs.Empty. If given, manejar is passed each
            // dialog and returns true when it has answered it. Exceptions from the handler arrive
            // wrapped in TargetInvocationException.
            return Dialogos(() => typeof(MainDialog).GetMethod(manejador, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(dialog, new object[] { null, EventArgs.Empty }), manejar);
        }

        [Fact]
        public void ArrancaConLaConfiguracionElXsdYLasListas()
        {
            Assert.Equal(Conf.Port, Control<TextBox>("portTextBox").Text);
            Assert.Equal(Conf.Bbdd, Control<TextBox>("bbddTextBox").Text);
            var arbol = Control<TreeView>("exTreeView");
            // The tree shows categories and entity display names, not codes such as FAROLA.
            Assert.Equal(new[] { "Infraestructuras", "Urbanismo" }, arbol.Nodes.Cast<TreeNode>().Select(n => n.Text));
            Assert.Equal(new[] { "Farola", "Tuberia" }, arbol.Nodes[0].Nodes.Cast<TreeNode>().Select(n => n.Text));
            Assert.Contains("Bilbao(48020)", Control<ComboBox>("municipioComboBox").Items.Cast<string>());
            Assert.Equal(new[] { "Todos", "Vitoria-Gasteiz(01059)" }, Control<ComboBox>("exMunicipiosComboBox").Items.Cast<string>().Take(2));
            Assert.Equal(new[] { "gis_parcela" }, Control<ComboBox>("exFTableComboBox").Items.Cast<string>());
            Assert.True(Control<TextBox>("inAdjuntosTextBox").Enabled);
            // A town inserted after the window was built must appear once the window is shown and
            // the second tab is selected. The finally block removes the town so other tests see
            // the usual list.
            Sql("INSERT INTO municipios VALUES ('48', '044', 'Getxo'); INSERT INTO entidades_municipios VALUES (48044)");
            try
            {
                dialog.Show();
                Control<TabControl>("tabControl").SelectedIndex = 1;
                Assert.Contains("Getxo(48044)", Control<ComboBox>("municipioComboBox").Items.Cast<string>());
                Assert.Contains("Getxo(48044)", Control<ComboBox>("exMunicipiosComboBox").Items.Cast<string>());
            }
            finally
            {
                Sql("DELETE FROM municipios WHERE id_ine = '044'; DELETE FROM entidades_municipios WHERE id_municipio = 48044");
            }
        }

        [Fact]
        public void SinXsdAvisaYDesactivaLosBotones()
        {
            var conf = File.ReadAllText(ConfXml);
            // Points Xsd at a missing file. The file is restored right after the window is built,
            // before any assertion can fail.
            File.WriteAllText(ConfXml, conf.Replace(Conf.Xsd, Conf.Xsd + ".no"));
            var textos = Dialogos(() => dialog = new MainDialog());
            File.WriteAllText(ConfXml, conf);
            Assert.Equal(new[] { "No se pudo cargar el XSD de definición del GMLI01" }, textos);
            // Without the XSD, both import and export are disabled.
            Assert.False(Control<Button>("importGmlButton").Enabled);
            Assert.False(Control<Button>("exportarButton").Enabled);
        }

        [Fact]
        public void ProbarGuardaLaConexionBuenaYAvisaDeLaMala()
        {
            Control<TextBox>("serverTextBox").Text = "127.0.0.1";
            // A good connection is confirmed, saved to the configuration, and fills the town list,
            // here with three items.
            Assert.Equal(new[] { "Conexión correcta" }, Pulsar("testButton_Click"));
            Assert.Contains("<server>127.0.0.1</server>", File.ReadAllText(ConfXml));
            Assert.Equal(3, Control<ComboBox>("municipioComboBox").Items.Count);
            Control<TextBox>("passwordTextBox").Text = "mala";
            // A failed check leaves the saved password unchanged.
            Assert.Equal(new[] { "No se pudo conectar con la base de datos" }, Pulsar("testButton_Click"));
            Assert.Contains("<password>seltara</password>", File.ReadAllText(ConfXml));

            // con la configuración ilegible al arrancar, Probar y cambiar de pestaña no rompen la ventana
            var conf = File.ReadAllText(ConfXml);
            // Renaming the epsg tag makes the configuration unreadable at startup.
            File.WriteAllText(ConfXml, conf.Replace("<epsg>", "<epsg_no>").Replace("</epsg>", "</epsg_no>"));
            try
            {
                Assert.Equal(new[] { "No se pudo leer la configuración (resources/conf.xml)" }, Dialogos(() => dialog = new MainDialog()));
                // Connection boxes are filled by hand from name-value pairs before Probar is
                // pressed.
                var datos = new[] { "serverTextBox", "127.0.0.1", "portTextBox", "5433", "bbddTextBox", "seltara", "userTextBox", "seltara", "passwordTextBox", "seltara" };
                for (int i = 0; i < datos.Length; i += 2)
                {
                    Control<TextBox>(datos[i]).Text = datos[i + 1];
                }

                Assert.Equal(new[] { "Conexión correcta" }, Pulsar("testButton_Click"));
                dialog.Show();
                Control<TabControl>("tabControl").SelectedIndex = 2;
            }
            finally
            {
                File.WriteAllText(ConfXml, conf);
            }
        }

        [Fact]
        public void LosIdiomasCambianLosTextos()
        {
            // Switching language changes tab, button, combo-item, tree and placeholder texts;
            // switching back restores the Spanish texts.
            Pulsar("language_eu_Click");
            Assert.Equal("Konfigurazioa", Control<TabPage>("configPage").Text);
            Assert.Equal("Esportatu", Control<Button>("exportarButton").Text);
            Assert.Equal("Horrela hasten da", Control<ComboBox>("exFExpedienteComboBox").Items[0]);
            Assert.Equal("Barruan daudenak", Control<ComboBox>("exTypeFilterComboBox").Items[0]);
            Assert.Equal("Azpiegiturak", Control<TreeView>("exTreeView").Nodes[0].Text);
            Assert.Equal("Espedientea", Control<TextBox>("exFExpedienteTextBox").Text);
            Pulsar("language_es_Click");
            Assert.Equal("Configuración", Control<TabPage>("configPage").Text);
            Assert.Equal("Empieza por", Control<ComboBox>("exFExpedienteComboBox").Items[0]);
            Assert.Equal("Infraestructuras", Control<TreeView>("exTreeView").Nodes[0].Text);
        }

        [Fact]
        public void ArrancaEnEuskeraSiLaConfiguracionLoDice()
        {
            var conf = File.ReadAllText(ConfXml);
            // The configured language decides the startup texts and which radio button is checked.
            File.WriteAllText(ConfXml, conf.Replace("<language>es</language>", "<language>eu</language>"));
            dialog = new MainDialog();
            File.WriteAllText(ConfXml, conf);
            Assert.Equal("SeltaRa - GML inportazioa eta esportazioa", dialog.Text);
            Assert.True(Control<RadioButton>("language_eu").Checked);
            Assert.False(Control<RadioButton>("language_es").Checked);
            Assert.Equal("X minimoa", Control<TextBox>("exFxminTextBox").Text);
            Assert.Equal("Azpiegiturak", Control<TreeView>("exTreeView").Nodes[0].Text);
        }

        [Fact]
        public void ImportarAvisaYImportaConSusMetadatosYSuLog()
        {
            var conf = File.ReadAllText(ConfXml);
            // Logging is enabled only for this window, and the file is restored right after
            // construction.
            File.WriteAllText(ConfXml, conf.Replace("<log>false</log>", "<log>true</log>"));
            dialog = new MainDialog();
            File.WriteAllText(ConfXml, conf);
            var fichero = Control<TextBox>("inGmlTextBox");
            // Checks run in this order: empty path, missing file, wrong extension, no town. Each
            // one stops the import with its own warning.
            Assert.Equal(new[] { "Indique el fichero GML a importar" }, Pulsar("importGmlButton_Click"));
            fichero.Text = Gml + ".no";
            Assert.Equal(new[] { "El fichero GML no existe" }, Pulsar("importGmlButton_Click"));
            fichero.Text = Path.Combine(Adjuntos, "plano.txt");
            Assert.Equal(new[] { "El fichero debe tener la extensión .gml" }, Pulsar("importGmlButton_Click"));
            fichero.Text = Gml;
            Assert.Equal(new[] { "Seleccione un municipio" }, Pulsar("importGmlButton_Click"));
            Control<ComboBox>("municipioComboBox").SelectedItem = "Bilbao(48020)";
            Control<TextBox>("inAdjuntosTextBox").Text = Adjuntos;
            // With valid input no dialog appears, and the log box shows the metadata and each
            // inserted document.
            Assert.Empty(Pulsar("importGmlButton_Click"));
            Assert.Contains("Título: Levantamiento del barrio", Control<TextBox>("logImportTextBox").Text);
            Assert.Contains("Documento insertado: plano.txt", Control<TextBox>("logImportTextBox").Text);
            var progreso = Control<ProgressBar>("importProgressBar");
            // The bar ends at its maximum, one step per element of the sample.
            Assert.Equal(4, progreso.Value);
            Assert.Equal(progreso.Maximum, progreso.Value);
            Assert.Equal(1L, Sql("SELECT count(*) FROM documento"));
            // With logging on, the messages are also written to log.txt in Dir.
            Assert.Contains("Insertado gis_parcela P1", File.ReadAllText(Path.Combine(Dir, "log.txt")));
        }

        [Fact]
        public void ExportarAvisaDeLosFiltrosIncompletos()
        {
            // Each click gives one warning, for the first incomplete setting: no entity, a polygon
            // filter without table, field and record, an alphanumeric filter without expediente or
            // year, or a non-numeric coordinate.
            Assert.Equal(new[] { "Seleccione al menos una entidad a exportar" }, Pulsar("exportarButton_Click"));
            Control<CheckBox>("exFPoligonalCheckBox").Checked = true;
            Assert.Equal(new[] { "Seleccione la tabla, el campo y el registro del filtro poligonal" }, Pulsar("exportarButton_Click"));
            Control<CheckBox>("exFPoligonalCheckBox").Checked = false;
            Control<CheckBox>("exFAlfanumericoCheckBox").Checked = true;
            Assert.Equal(new[] { "Indique un expediente o un año válido en el filtro alfanumérico" }, Pulsar("exportarButton_Click"));
            Control<CheckBox>("exFAlfanumericoCheckBox").Checked = false;
            Control<CheckBox>("exFExtentCheckBox").Checked = true;
            Control<TextBox>("exFxminTextBox").Text = "52600a";
            Assert.Equal(new[] { "Indique coordenadas válidas en el filtro por extensión" }, Pulsar("exportarButton_Click"));
        }

        /// <summary>Exporta desde la ventana, con los metadatos y el fichero que piden sus diálogos; lee el GML escrito.</summary>
        private Gml Exportar(string fichero)
        {
            // The callback answers two dialogs. In the metadata form, the first and fifth boxes
            // are the title and the date. The save dialog is recognised by its file-name box.
            Pulsar("exportarButton_Click", form =>
            {
                if (form is MetadataDialog)
                {
                    var campos = form.Controls.OfType<TextBox>().ToList();
                    campos[0].Text = "Exportado desde la ventana";
                    campos[4].Text = "2026-12-10";
                    ((Button)form.AcceptButton).PerformClick();
                    return true;
                }

                var guardar = Control<SaveFileDialog>("saveGmlDialog");
                // fileNameComboBox and openSaveButton are private fields of FileDialog, read by
                // reflection; the form that contains that box is the save dialog.
                var nombre = (ComboBox)typeof(FileDialog).GetField("fileNameComboBox", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(guardar);
                if (form.Controls.Contains(nombre))
                {
                    nombre.Text = fichero;
                    ((Button)typeof(FileDialog).GetField("openSaveButton", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(guardar)).PerformClick();
                    return true;
                }

                // Any other form is left to Dialogos.
                return false;
            });
            var gml = new Gml();
            gml.Leer(fichero, Conf.Namespaces);
            return gml;
        }

        [Fact]
        public void ExportarEscribeElGmlConSusMetadatosFiltrosYAdjuntos()
        {
            Importar(Gml);
            dialog = new MainDialog();
            // Checking the category nodes selects all four elements of the sample.
            Control<TreeView>("exTreeView").Nodes.Cast<TreeNode>().ToList().ForEach(n => n.Checked = true);
            Control<CheckBox>("exAdjuntosCheckBox").Checked = true;
            var carpeta = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            Directory.CreateDirectory(carpeta);
            var gml = Exportar(Path.Combine(carpeta, "todo.gml"));
            Assert.Equal("Exportado desde la ventana", gml.Metadatos.Titulo);
            Assert.Equal("2026-12-10", gml.Metadatos.Fecha);
            Assert.Equal(4, gml.Elementos.Count);
            Assert.True(File.Exists(Path.Combine(carpeta, "Adjuntos", "plano.txt")));

            Control<CheckBox>("exAdjuntosCheckBox").Checked = false;
            Control<CheckBox>("exFExtentCheckBox").Checked = true;
            Control<TextBox>("exFxminTextBox").Text = "525990";
            Control<TextBox>("exFyminTextBox").Text = "4742990";
            // The export must accept a decimal comma in xmax, since Exportar reads back the file
            // it writes.
            Control<TextBox>("exFxmaxTextBox").Text = "526050,5";
            Control<TextBox>("exFymaxTextBox").Text = "4743050";
            Control<CheckBox>("exFAlfanumericoCheckBox").Checked = true;
            Control<TextBox>("exFAnyoTextBox").Text = "2026";
            Control<ComboBox>("exFAnyoComboBox").SelectedIndex = 2;
            Control<ComboBox>("exMunicipiosComboBox").SelectedItem = "Bilbao(48020)";
            // The extent, year and town filters together leave F1 and P1.
            Assert.Equal(new[] { "F1", "P1" }, Exportar(Path.Combine(carpeta, "extension.gml")).Elementos.Select(e => (string)e.Atributos["ID"]).OrderBy(i => i));

            Control<CheckBox>("exFPoligonalCheckBox").Checked = true;
            var tabla = Control<ComboBox>("exFTableComboBox");
            tabla.SelectedItem = "gis_parcela";
            Control<ComboBox>("exFFieldComboBox").SelectedItem = "nombre (character varying)";
            Control<ComboBox>("exFRegisterComboBox").SelectedItem = "Parcela 1";
            Control<ComboBox>("exTypeFilterComboBox").SelectedIndex = 1;
            Control<CheckBox>("exFAlfanumericoCheckBox").Checked = false;
            // The polygon filter on the parcel named Parcela 1, with the second match type and the
            // extent still checked, yields F1, P1 and T1.
            Assert.Equal(new[] { "F1", "P1", "T1" }, Exportar(Path.Combine(carpeta, "poligono.gml")).Elementos.Select(e => (string)e.Atributos["ID"]).OrderBy(i => i));
        }

        [Fact]
        public void AcercaDeSeAbreYSalirCierra()
        {
            // The about window is captured by its title, and Salir disposes the main window.
            Assert.Equal(new[] { "Acerca de" }, Pulsar("AcercaDeButton_Click"));
            Pulsar("OutButton_Click");
            Assert.True(dialog.IsDisposed);
        }
    }
}
