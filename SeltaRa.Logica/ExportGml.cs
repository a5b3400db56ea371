/*
 * Exports database tables to a GML file and can copy their attached files beside it, reporting
 * progress to registered listeners. The constructor opens an ExportControl from the application
 * configuration. The listing and filter methods delegate to it and fall back to empty results when
 * it is absent or fails. ExportTables drives the export: exportGmlFile maps each table's schema
 * attributes to column names, fetches the rows and turns each row into an Elemento through
 * convertElementTable2Gml, which parses the geometry text. The kept elements then go to the shared
 * Gml writer, whose Srid comes from the first geometry that carries one, and attachments are
 * written to an Adjuntos folder.
 */
namespace SeltaRa.Logica
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Globalization;
    using System.IO;
    using System.Threading;
    using System.Windows.Forms;
    using SeltaRa.DAO;
    using SeltaRa.Negocio;

    /// <summary>
    /// Owns the ExportControl created in the constructor, so it should be disposed when done; the
    /// Gml writer in Exportador keeps its elements and Srid across exports made with the same
    /// instance.
    /// </summary>
    public class ExportGml : IDisposable
    {
        /// <summary>
        /// Configuración general de la aplicación.
        /// </summary>
        private ConfApplication confApplication;
        
        /// <summary>
        /// Descripción del xsd de Bdgeo
        /// </summary>
        private XsdInfo xsdInfo;

        /// <summary>
        /// Para exportar de una bd de la capa dao
        /// </summary>
        private ExportControl exportControl;

        /// <summary>
        /// Para exportar de a gml
        /// </summary>
        private Gml exportador = new Gml();

        /// <summary>
        /// Para carga de tablas
        /// </summary>
        private ArrayList listener = new ArrayList();
        
        public ExportGml(ConfApplication confApplication, XsdInfo xsdInfo)
        {
            this.confApplication = confApplication;
            this.xsdInfo = xsdInfo;

            // A failed connection is swallowed and exportControl stays null; PrepareFilter, the
            // list methods and Dispose check for that.
            try
            {
                this.exportControl = new ExportControl(this.confApplication.Server, this.confApplication.Port, this.confApplication.Bbdd, this.confApplication.User, this.confApplication.Password);
            }
            catch (ExcepcionDao)
            {
            }
        }

        /// <summary>
        /// The Gml writer that exportGmlFile appends elements to and that convertElementTable2Gml
        /// sets the Srid on; replacing it discards both.
        /// </summary>
        public Gml Exportador
        {
            get { return exportador; }
            set { exportador = value; }
        }

        /// <summary>
        /// Listeners are stored untyped; LaunchEvent casts each entry to IExportedData when it
        /// notifies.
        /// </summary>
        public void Register(ILoadData component)
        {
            this.listener.Add(component);
        }

        /// <summary>
        /// Calls every registered listener in registration order with the step index, the last
        /// index and a message; with three tables the events carry index 0, 1 and 2, each with
        /// total 2.
        /// </summary>
        private void LaunchEvent(int index, int total, object data, string message)
        {
            for (int i = 0; i < this.listener.Count; ++i)
            {
                ((IExportedData)this.listener[i]).ExportedData(index, total, data, message);
            }
        }

        public string PrepareFilter(string tName, string refGettingSql)
        {
            try
            {
                // Without a connection no filter can be built, and the empty string below is
                // returned.
                if (this.exportControl != null)
                {
                    return this.exportControl.PrepareFilter(tName, refGettingSql);
                }
            }
            catch (ExcepcionDao ex)
            {
                // DAO errors are rethrown as ExcepcionGml carrying only the original message.
                throw new ExcepcionGml(ex.Message);
            }

            return string.Empty;
        }

        /// <summary>
        /// Listar las tablas de geometria poligonal
        /// </summary>
        /// <returns>Array con las tablas que cumplen esta condicion.</returns>
        public ArrayList ListPoligonalTables()
        {
            ArrayList lista = new ArrayList();
            try
            {
                if (this.exportControl != null)
                {
                    // Any DAO failure yields an empty list rather than an exception, the same
                    // result as having no connection.
                    lista = this.exportControl.ListPoligonalTables();
                }
            }
            catch (ExcepcionDao)
            {
                lista = new ArrayList();
            }

            return lista;
        }

        /// <summary>
        /// Listar los campos de una tabla poligonal
        /// </summary>
        /// <param name="nameTable">Tabla a listar</param>
        /// <returns>Array con los campos de la tabla</returns>
        public ArrayList GetFieldsPoligonalTables(string nameTable)
        {
            ArrayList listaCampos = new ArrayList();
            try
            {
                if (this.exportControl != null)
                {
                    listaCampos = this.exportControl.GetFieldsPoligonalTables(nameTable);
                    // Walks backwards so RemoveAt doesn't shift items still to be checked; with
                    // fields [a, b, c] and b in Filter, index 2 keeps c, index 1 removes b, index
                    // 0 keeps a.
                    for (int i = listaCampos.Count - 1; i >= 0; i--)
                    {
                        string campo = (string)listaCampos[i];
                        // Fields listed in confApplication.Filter are removed from the result.
                        if (confApplication.Filter.Contains(campo))
                        {
                            listaCampos.RemoveAt(i);
                        }
                    }
                }
            }
            catch (ExcepcionDao)
            {
                listaCampos = new ArrayList();
            }

            return listaCampos;
        }

        /// <summary>
        /// Listar los valores de un campo de una tabla poligonal
        /// </summary>
        /// <param name="nameTable">La tabla a listar</param>
        /// <param name="fieldTable">El campo de la tabla a listar</param>
        public ArrayList GetValuesPoligonalTables(string nameTable, string fieldTable)
        {
            ArrayList listaCampos = new ArrayList();
            try
            {
                if (this.exportControl != null)
                {
                    // Delegates to ExportControl; a DAO error returns an empty list, as does a
                    // missing connection.
                    listaCampos = this.exportControl.GetValuesPoligonalTables(nameTable, fieldTable);
                }
            }
            catch (ExcepcionDao)
            {
                listaCampos = new ArrayList();
            }

            return listaCampos;
        }

        /// <summary>
        /// Exportar tablas a un fichero gml
        /// </summary>
        public void ExportTables(ArrayList tables, string filter, string fileGml, bool attached)
        {
            int count = 0;
            try
            {
                // Returns the number of elements that had coordinates; a DAO error leaves it at 0,
                // which suppresses the final finished message.
                count = exportGmlFile(tables, filter, fileGml);
            }
            catch (ExcepcionDao e)
            {
                Logger.Instance.Write(e.Message);
                MessageBox.Show(Properties.Resources.ResourceManager.GetString("exportError1", Thread.CurrentThread.CurrentCulture), Properties.Resources.ResourceManager.GetString("warn", Thread.CurrentThread.CurrentCulture), MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }

            try
            {
                // Attachments are exported even when the GML step failed, since this block runs
                // independently of the first.
                if (attached)
                {
                   exportAttachedFiles(tables, filter, fileGml, confApplication.Attached);
                }
            }
            catch (ExcepcionDao e)
            {
                MessageBox.Show(Properties.Resources.ResourceManager.GetString("exportError1", Thread.CurrentThread.CurrentCulture), Properties.Resources.ResourceManager.GetString("exportation", Thread.CurrentThread.CurrentCulture), MessageBoxButtons.OK, MessageBoxIcon.Error);
                Logger.Instance.Write(e.Message);
            }

            // A last event with index and total 0 tells listeners the process has ended.
            this.LaunchEvent(0, 0, null, "Proceso de exportación finalizado");
            if (count > 0)
            {
                // The finished message only appears when at least one element was written.
                MessageBox.Show(Properties.Resources.ResourceManager.GetString("exportFinished", Thread.CurrentThread.CurrentCulture), Properties.Resources.ResourceManager.GetString("exportation", Thread.CurrentThread.CurrentCulture), MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
        }

        /// <summary>
        /// Método que exporta a gml
        /// </summary>
        private int exportGmlFile(ArrayList tables, string filter, string fileGml)
        {
            // Elements from all tables are gathered first and handed to the Gml writer only after
            // every table has been read, so a DAO error in any table leaves the writer untouched
            // and no file is generated.
            Collection<Elemento> elementos = new Collection<Elemento>();
            int index = 0;
            for (int i = 0; i < tables.Count; ++i)
            {
                string table = (string)tables[i];
                // Each table name must be a key of xsdInfo.Entidades; its Atributos give the
                // columns to request.
                Entidad entidad = this.xsdInfo.Entidades[table];

                // Traducir los campos
                ArrayList fields = new ArrayList();
                foreach (Atributo atributo in entidad.Atributos)
                {
                    // Attribute codes with an entry in Mapper are replaced by the mapped column
                    // name, others are used as they are, both lowercased; a code mapped to COTA_Z
                    // is requested as cota_z.
                    if (confApplication.Mapper.Contains(atributo.Codigo))
                    {
                        fields.Add(((string)confApplication.Mapper[atributo.Codigo]).ToLower(CultureInfo.CurrentCulture));
                    }
                    else
                    {
                        fields.Add(atributo.Codigo.ToLower(CultureInfo.CurrentCulture));
                    }
                }

                // Rows come back as Hashtables keyed by column name, including the GEOMETRY entry
                // read by convertElementTable2Gml.
                ArrayList elements = this.exportControl.ExportTable(table, filter, fields, confApplication.Epsg, confApplication.PrefixGml);
                for (int j = 0; j < elements.Count; ++j)
                {
                    Elemento element = new Elemento();
                    element.NameEntidad = table;
                    element.TypeGeometry = this.xsdInfo.Entidades[table].TipoGeometria;
                    this.convertElementTable2Gml(element, (Hashtable)elements[j]);
                    // Only elements whose geometry produced coordinates are kept and counted; rows
                    // whose geometry text lacks the expected keyword are dropped silently.
                    if (element != null && element.Coordenadas.Count > 0)
                    {
                        index++;
                        elementos.Add(element);
                    }
                }

                // Progress is reported once per table, with total set to the last table index.
                this.LaunchEvent(i, tables.Count - 1, null, "Exportando " + table + " " + elements.Count + " elementos");
            }

            foreach (Elemento elemento in elementos)
            {
                // The elements are appended to the Gml writer's collection, which is not cleared
                // here.
                exportador.Elementos.Add(elemento);
            }
           

            // Generar el fichero
            exportador.Generar(fileGml, confApplication.GmlHead);

            // The file is written even when no element was kept; this message only informs the
            // user.
            if (index == 0)
            {
                MessageBox.Show(Properties.Resources.ResourceManager.GetString("noElement", Thread.CurrentThread.CurrentCulture), Properties.Resources.ResourceManager.GetString("warn", Thread.CurrentThread.CurrentCulture), MessageBoxButtons.OK, MessageBoxIcon.Information);
            }

            // The count of kept elements decides in ExportTables whether the finished message is
            // shown.
            return index;
        }

        /// <summary>
        /// Exportar los ficheros adjuntos
        /// </summary>
        private void exportAttachedFiles(ArrayList tables, string filter, string fileGml, ArrayList attachedFields)
        {
            try
            {
                // GetAttachedFiles returns two parallel lists: item 0 holds the file names and
                // item 1 the matching byte arrays, so index i of one belongs with index i of the
                // other.
                ArrayList ficheros = this.exportControl.GetAttachedFiles(tables, filter, attachedFields, confApplication.SharedFolder);
                ArrayList nameList = (ArrayList) ficheros[0];
                ArrayList fileList = (ArrayList) ficheros[1];
                string dirAdjuntos = string.Empty;

                // With no attachments no folder is created and nothing is written.
                if (nameList.Count != 0)
                {
                    // The Adjuntos folder is made beside the GML file, and CreateDirectory does
                    // nothing if it already exists; when fileGml names an existing directory this
                    // is skipped, dirAdjuntos stays empty and Path.Combine yields the bare file
                    // name.
                    if (!Directory.Exists(fileGml))
                    {
                        FileInfo info = new FileInfo(fileGml);
                        string dirGml = info.DirectoryName;
                        dirAdjuntos = Path.Combine(dirGml, "Adjuntos");
                        Directory.CreateDirectory(dirAdjuntos);
                    }

                    for (int i = 0; i < nameList.Count; ++i)
                    {
                        // One progress event per attachment, with total set to the last attachment
                        // index.
                        this.LaunchEvent(i, nameList.Count - 1, null, "Exportando adjunto " + nameList[i]);
                        byte[] file = (byte[])fileList[i];
                        // FileMode.Create overwrites any file of the same name left by an earlier
                        // export.
                        using (FileStream fileStream = new FileStream(Path.Combine(dirAdjuntos, (string)nameList[i]), FileMode.Create, FileAccess.Write))
                        {
                            BinaryWriter mgrWriter = new BinaryWriter(new BufferedStream(fileStream));
                            mgrWriter.Write(file);
                            // Flush pushes the BufferedStream's bytes through to the FileStream
                            // before the file is closed on the next line, so no written data stays
                            // in the buffer.
                            mgrWriter.Flush();
                            fileStream.Close();
                            mgrWriter.Close();
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Any failure, file system errors included, is rethrown as ExcepcionDao so the
                // catch in ExportTables reports it.
                throw new ExcepcionDao("Error exportando ficheros:" + e.Message);
            }
        }

        /// <summary>
        /// Convertir elemento a gml
        /// </summary>
        /// <param name="elem">Elemento a crear</param>
        /// <param name="attributes">Los atributos del elemento</param>
        private void convertElementTable2Gml(Elemento elem, Hashtable attributes)
        {
            // The element's entity supplies the valid attribute codes.
            Entidad entidad = this.xsdInfo.Entidades[elem.NameEntidad];
            foreach (DictionaryEntry item in attributes)
            {
                string codigoAt = (string)item.Key;
                // Reverses the mapping used in exportGmlFile: a column name equal to a Mapper
                // value becomes its key, compared exactly and case-sensitively; if several keys
                // share that value, the last one in enumeration order wins.
                foreach (DictionaryEntry entry in confApplication.Mapper)
                {
                    if ((string)entry.Value == codigoAt)
                    {
                        codigoAt = (string)entry.Key;
                    }
                }

                try
                {
                    // The code is uppercased before lookup; columns with no matching attribute are
                    // skipped through the caught KeyNotFoundException.
                    Atributo at = entidad.Atributos[codigoAt.ToUpper(CultureInfo.CurrentCulture)];
                    elem.Atributos.Add(at.Codigo, item.Value);
                }
                catch (KeyNotFoundException)
                {
                }
            }

            // Coordenadas
            string geometry = (string)attributes["GEOMETRY"];
            // Each geometry type looks for its own keyword in the text; without it the element
            // gets no coordinates and exportGmlFile drops it.
            if (elem.TypeGeometry == TiposGeometria.Punto)
            {
                // Coger el Srid
                int index = geometry.IndexOf("MULTIPOINT", StringComparison.CurrentCulture);
                if (index > -1)
                {
                    try
                    {
                        // The Srid is taken once per Gml writer, as the text from offset 5 up to
                        // one character before the keyword; with the keyword at index 15 that is
                        // Substring(5, 9). A keyword before index 6 gives a negative length,
                        // Substring throws and the Srid stays null for a later element.
                        if (exportador.Srid == null)
                        {
                            string srid = geometry.Substring(5, index - 6);
                            exportador.Srid = srid;
                        }
                    }
                    catch (ArgumentOutOfRangeException)
                    {
                    }

                    // Skips the 10-character keyword plus the one opening character after it, then
                    // cuts at the first ')'.
                    geometry = geometry.Substring(index + 11);
                    index = geometry.IndexOf(")", StringComparison.CurrentCulture);
                    geometry = geometry.Substring(0, index);

                    ICollection<Coordenada> coordenadas = new Collection<Coordenada>();
                    // Only one coordinate is built, from the first two space-separated values plus
                    // an optional third as Z; '3.5 7 2' gives (3.5, 7, 2) and '3.5 7' gives (3.5,
                    // 7, 0). Values are parsed with the invariant culture, so the decimal
                    // separator is a dot.
                    string[] points = geometry.Split(' ');
                    string z = "0";
                    if (points.Length > 2)
                    {
                        z = points[2];
                    }

                    coordenadas.Add(new Coordenada(Double.Parse(points[0], CultureInfo.InvariantCulture), Double.Parse(points[1], CultureInfo.InvariantCulture), Double.Parse(z, CultureInfo.InvariantCulture)));
                    foreach (Coordenada coordenada in coordenadas)
                    {
                        elem.Coordenadas.Add(coordenada);
                    }
                }
            }
            else if (elem.TypeGeometry == TiposGeometria.Linea)
            {
                // Coger el Srid
                int index = geometry.IndexOf("MULTILINESTRING", StringComparison.CurrentCulture);
                if (index > -1)
                {
                    try
                    {
                        if (exportador.Srid == null)
                        {
                            string srid = geometry.Substring(5, index - 6);
                            exportador.Srid = srid;
                        }
                    }
                    catch (ArgumentOutOfRangeException)
                    {
                    }

                    // Skips the 15-character keyword and the two opening characters after it; the
                    // text up to the first ')' is the first line only.
                    geometry = geometry.Substring(index + 17);
                    index = geometry.IndexOf(")", StringComparison.CurrentCulture);
                    geometry = geometry.Substring(0, index);
                    ICollection<Coordenada> coordenadas = new Collection<Coordenada>();
                    // Each comma-separated vertex becomes one coordinate; '0 0,10 5' gives (0, 0,
                    // 0) and (10, 5, 0).
                    string[] lines = geometry.Split(',');
                    foreach (string line in lines)
                    {
                        string[] points = line.Split(' ');
                        string z = "0";
                        if (points.Length > 2)
                        {
                            z = points[2];
                        }

                        coordenadas.Add(new Coordenada(Double.Parse(points[0], CultureInfo.InvariantCulture), Double.Parse(points[1], CultureInfo.InvariantCulture), Double.Parse(z, CultureInfo.InvariantCulture)));
                    }

                    foreach (Coordenada coordenada in coordenadas)
                    {
                        elem.Coordenadas.Add(coordenada);
                    }
                }
            }
            else if (elem.TypeGeometry == TiposGeometria.Area)
            {
                int index = geometry.IndexOf("MULTIPOLYGON", StringComparison.CurrentCulture);
                if (index > -1)
                {
                    // Coger el Srid
                    try
                    {
                        if (exportador.Srid == null)
                        {
                            string srid = geometry.Substring(5, index - 6);
                            exportador.Srid = srid;
                        }
                    }
                    catch (ArgumentOutOfRangeException)
                    {
                    }

                    // Skips the 12-character keyword and the three opening characters; the text up
                    // to the first ')' is the exterior ring.
                    geometry = geometry.Substring(index + 15);
                    index = geometry.IndexOf(")", StringComparison.CurrentCulture);
                    string exterior = geometry.Substring(0, index);
                    ICollection<Coordenada> coordenadas = new Collection<Coordenada>();
                    string[] lines = exterior.Split(',');
                    foreach (string line in lines)
                    {
                        string[] points = line.Split(' ');
                        string z = "0";
                        if (points.Length > 2)
                        {
                            z = points[2];
                        }

                        coordenadas.Add(new Coordenada(Double.Parse(points[0], CultureInfo.InvariantCulture), Double.Parse(points[1], CultureInfo.InvariantCulture), Double.Parse(z, CultureInfo.InvariantCulture)));
                    }

                    foreach (Coordenada coordenada in coordenadas)
                    {
                        elem.Coordenadas.Add(coordenada);
                    }

                    // What remains starts at the ')' that closed the exterior ring; each following
                    // '),(' opens an interior ring.
                    string anillos = geometry.Substring(index);

                    // Rings are read while they are joined by '),('; for ((0 0,4 0,4 4,0 0),(1 1,2
                    // 1,2 2,1 1)) the exterior ring is followed by one interior ring, and the
                    // closing ')))' ends the loop.
                    while (anillos.StartsWith("),(", StringComparison.CurrentCulture))
                    {
                        anillos = anillos.Substring(3);
                        index = anillos.IndexOf(")", StringComparison.CurrentCulture);
                        string anillo = anillos.Substring(0, index);
                        Ring ring = new Ring();
                        coordenadas = new Collection<Coordenada>();
                        lines = anillo.Split(',');
                        foreach (string line in lines)
                        {
                            string[] points = line.Split(' ');
                            string z = "0";
                            if (points.Length > 2)
                            {
                                z = points[2];
                            }

                            coordenadas.Add(new Coordenada(Double.Parse(points[0], CultureInfo.InvariantCulture), Double.Parse(points[1], CultureInfo.InvariantCulture), Double.Parse(z, CultureInfo.InvariantCulture)));
                        }

                        foreach (Coordenada coordenada in coordenadas)
                        {
                            ring.Coordenadas.Add(coordenada);
                        }

                        elem.Interiores.Add(ring);
                        // Leaves anillos at the ')' that closed this ring, so the loop test sees
                        // the next separator.
                        anillos = anillos.Substring(index);
                    }
                }   
            }
        }

        /// <summary>
        /// Liberar memoria
        /// </summary>
        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// The virtual dispose method that allows
        /// classes inherithed from this one to dispose their resources.
        /// </summary>
        /// <param name="disposing"></param>
        protected virtual void Dispose(bool disposing)
        {
            // Release disposable objects used by this instance here.
            if (disposing)
            {
                // The ExportControl exists only when the constructor's connection succeeded.
                if (this.exportControl != null)
                {
                    this.exportControl.Dispose();
                }
            }
        }
    }
}
