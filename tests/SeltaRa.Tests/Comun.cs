using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Npgsql;
using SeltaRa.Logica;
using SeltaRa.Negocio;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SeltaRa.Tests
{
    /// <summary>
    /// Base de las pruebas: cultura es-ES, configuración de la salida de las pruebas y base de datos del script db.sh.
    /// </summary>
    public abstract class Comun
    {
        /// <summary>
        /// Test data and conf.xml are read from the output folder, so the rewrites below change the
        /// copy there.
        /// </summary>
        public static readonly string Dir = AppDomain.CurrentDomain.BaseDirectory;
        public static readonly string Gml = Path.Combine(Dir, "datos", "prueba.gml");
        public static readonly string Adjuntos = Path.Combine(Dir, "datos", "adjuntos");
        public static readonly string ConfXml = Path.Combine(Dir, "resources", "conf.xml");
        /// <summary>
        /// Temporary shared folder for stored documents; every test uses the same one.
        /// </summary>
        public static readonly string Compartida = Path.Combine(Path.GetTempPath(), "seltara-documentos");

        /// <summary>
        /// xUnit builds a new instance for every test, so conf.xml is rewritten before each one.
        /// </summary>
        protected Comun()
        {
            Thread.CurrentThread.CurrentCulture = new CultureInfo("es-ES");
            // Does nothing when the folder already exists.
            Directory.CreateDirectory(Compartida);
            var conf = new ConfApplication();
            conf.LoadData(ConfXml);
            var texto = File.ReadAllText(ConfXml);
            // Replaces only an element whose whole text equals the configured value. Once the
            // paths have been rewritten they already match, so later runs leave the file as it is.
            texto = texto.Replace(">" + conf.Xsd + "<", ">" + Path.Combine(Dir, "resources", "GMLI01.xsd") + "<");
            File.WriteAllText(ConfXml, texto.Replace(">" + conf.SharedFolder + "<", ">" + Compartida + "<"));
            // Loaded again so Conf and Xsd see the rewritten paths.
            Conf = new ConfApplication();
            Conf.LoadData(ConfXml);
            Xsd = new XsdInfo(Conf.Xsd);
        }

        protected ConfApplication Conf { get; private set; }

        protected XsdInfo Xsd { get; private set; }

        /// <summary>Ejecuta una sentencia en la base de datos de las pruebas.</summary>
        public static object Sql(string sql)
        {
            using (var con = new NpgsqlConnection("Server=127.0.0.1;Port=5433;User Id=seltara;Password=seltara;Database=seltara"))
            {
                con.Open();
                using (var command = new NpgsqlCommand(sql, con))
                {
                    // ExecuteScalar gives the first column of the first row, or null for DELETE.
                    // count(*) comes back as a long, hence the 1L and 2L in the asserts.
                    return command.ExecuteScalar();
                }
            }
        }

        /// <summary>Vacía las tablas de las entidades y de los documentos.</summary>
        public static void Vaciar()
        {
            Sql("DELETE FROM gis_farola; DELETE FROM gis_tuberia; DELETE FROM gis_parcela; DELETE FROM anexofeature; DELETE FROM documento");
        }

        /// <summary>Importa el GML de prueba en Bilbao, con sus adjuntos.</summary>
        public void Importar(string gml)
        {
            var import = new ImportGml(gml, Conf, Xsd);
            import.ReadGml();
            import.ProcessGml("Bilbao(48020)", Adjuntos);
        }

        /// <summary>
        /// Ejecuta la acción cerrando los diálogos que abra; devuelve sus textos.
        /// manejar atiende un diálogo por su cuenta cuando devuelve true.
        /// </summary>
        public static List<string> Dialogos(Action accion, Func<Form, bool> manejar = null)
        {
            var textos = new List<string>();
            // A Windows Forms timer ticks through the thread's message loop, so it only fires
            // while accion is pumping messages, for example inside a modal dialog or message box.
            var timer = new System.Windows.Forms.Timer { Interval = 100 };
            timer.Tick += (s, e) =>
            {
                // A copy, because Close changes OpenForms while it is being walked.
                foreach (Form form in Application.OpenForms.OfType<Form>().ToList())
                {
                    if (form.GetType().Name == "MainDialog" || !form.Visible || (manejar != null && manejar(form)))
                    {
                        continue;
                    }

                    // Forms with a private msgbox_text field report that text; any other form
                    // reports its title.
                    var campo = form.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance);
                    textos.Add(campo != null ? (string)campo.GetValue(form) : form.Text);
                    form.Close();
                }
            };
            timer.Start();
            try
            {
                accion();
            }
            finally
            {
                // Stopped even when accion throws, so no later tick closes another test's forms.
                timer.Stop();
            }

            return textos;
        }
    }

}
