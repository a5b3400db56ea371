namespace SeltaRa.Logica
{
    using System;
    using System.Collections;
    using System.Globalization;
    using SeltaRa.DAO;
    using SeltaRa.Negocio;

    /// <summary>
    /// Importación de un fichero GML a la base de datos
    /// </summary>
    public class ImportGml
    {
        /// <summary>
        /// Fichero GML a importar
        /// </summary>
        private string file;

        /// <summary>
        /// Configuración general de la aplicación.
        /// </summary>
        private ConfApplication confApplication;

        /// <summary>
        /// Descripción del xsd de Bdgeo
        /// </summary>
        private XsdInfo xsdInfo;

        /// <summary>
        /// Para importar a una bd de la capa dao
        /// </summary>
        private ImportControl importControl;

        /// <summary>
        /// Para leer el gml
        /// </summary>
        private Gml gml = new Gml();

        /// <summary>
        /// Para carga de tablas
        /// </summary>
        private ArrayList listener = new ArrayList();

        /// <summary>
        /// The database layer is built from the connection fields of confApplication; the file
        /// itself is not read until ReadGml runs.
        /// </summary>
        public ImportGml(string file, ConfApplication confApplication, XsdInfo xsdInfo)
        {
            this.file = file;
            this.confApplication = confApplication;
            this.xsdInfo = xsdInfo;
            this.importControl = new ImportControl(confApplication.Server, confApplication.Port, confApplication.Bbdd, confApplication.User, confApplication.Password);
        }

        /// <summary>
        /// Metadatos del fichero leído
        /// </summary>
        public Metadatos Metadatos
        {
            // Stays empty until ReadGml has run.
            get { return gml.Metadatos; }
        }

        /// <summary>
        /// Listeners are told about each processed element in the order they were registered.
        /// </summary>
        public void Register(ILoadData component)
        {
            this.listener.Add(component);
        }

        /// <summary>
        /// Lista de municipios como "Nombre(código)"
        /// </summary>
        public ArrayList ListMunicipalities()
        {
            return this.importControl.ListMunicipalities();
        }

        /// <summary>
        /// Lee el fichero GML
        /// </summary>
        public void ReadGml()
        {
            // Callers only need to catch ExcepcionGml. Ones raised by the reader pass through
            // unchanged, and any other exception is wrapped with its message.
            try
            {
                gml.Leer(file, confApplication.Namespaces);
            }
            catch (ExcepcionGml)
            {
                throw;
            }
            catch (Exception e)
            {
                throw new ExcepcionGml(e.Message, e);
            }
        }

        /// <summary>
        /// Inserta o actualiza en la base de datos cada elemento leído, con sus documentos adjuntos
        /// </summary>
        /// <param name="municipio">Municipio, como "Nombre(código)"</param>
        /// <param name="attachmentsFolder">Carpeta de los documentos adjuntos, vacía si no hay</param>
        public void ProcessGml(string municipio, string attachmentsFolder)
        {
            // Elements are written in file order. The first DAO failure stops the loop, and the
            // failing element is not reported to listeners.
            for (int i = 0; i < gml.Elementos.Count; i++)
            {
                // This runs outside the try, so an unknown entity throws ExcepcionGml directly,
                // after the earlier elements have already been written.
                TableElement element = this.convertGml2ElementTable(gml.Elementos[i]);
                string message;
                try
                {
                    int id = this.importControl.ExistsElement(element);
                    // A negative id means no matching row. After Insert the id is looked up again
                    // so the attachments link to the new row.
                    if (id < 0)
                    {
                        this.importControl.Insert(element, municipio, gml.Srid);
                        id = this.importControl.ExistsElement(element);
                        message = Environment.NewLine + "Insertado ";
                    }
                    else
                    {
                        this.importControl.Update(element, municipio, gml.Srid);
                        message = Environment.NewLine + "Actualizado ";
                    }

                    // Each element must carry the key column. Its value is the first item of the
                    // [value, edit type] pair.
                    message += element.NameTable + " " + ((ArrayList)element.Attributes[element.KeyTable])[0];
                    // An empty folder string skips the attachment step entirely.
                    if (attachmentsFolder.Length > 0)
                    {
                        // Only the configured attachment fields that this element actually has are
                        // passed on.
                        ArrayList campos = new ArrayList();
                        foreach (string campo in confApplication.Attached)
                        {
                            if (element.Attributes.ContainsKey(campo))
                            {
                                campos.Add(campo);
                            }
                        }

                        string adjuntos = this.importControl.InsertAttachedFiles(element, municipio, attachmentsFolder, campos, confApplication.SharedFolder, id);
                        if (adjuntos.Length > 0)
                        {
                            message += Environment.NewLine + adjuntos.TrimEnd();
                        }
                    }
                }
                catch (ExcepcionDao e)
                {
                    throw new ExcepcionGml(e.Message, e);
                }

                foreach (ILoadData component in this.listener)
                {
                    // The position is 1-based, so the third of ten elements reports (3, 10).
                    component.LoadedData(i + 1, gml.Elementos.Count, element, message);
                }
            }
        }

        /// <summary>
        /// Convierte un elemento del gml en el elemento de la tabla de su entidad
        /// </summary>
        private TableElement convertGml2ElementTable(Elemento elemento)
        {
            if (!this.xsdInfo.Entidades.Contains(elemento.NameEntidad))
            {
                throw new ExcepcionGml("NoExisteLaDefinicionDeLaEntidad -> " + elemento.NameEntidad);
            }

            Entidad entidad = this.xsdInfo.Entidades[elemento.NameEntidad];
            TableElement element = new TableElement();
            // For example, prefix "gml_" and code "RED" give the table "gml_red".
            element.NameTable = (confApplication.PrefixGml + entidad.Codigo).ToLower(CultureInfo.InvariantCulture);
            element.KeyTable = this.columna(this.xsdInfo.Clave);
            element.TypeGeometry = entidad.TipoGeometria;
            foreach (Coordenada coordenada in elemento.Coordenadas)
            {
                element.Coordinates.Add(coordenada);
            }

            foreach (Ring ring in elemento.Interiores)
            {
                element.Interiors.Add(ring);
            }

            // Only attributes that are declared for the entity and present in the element are
            // kept. Any other GML attributes are dropped.
            foreach (Atributo atributo in entidad.Atributos)
            {
                if (elemento.Atributos.ContainsKey(atributo.Codigo))
                {
                    ArrayList valor = new ArrayList();
                    valor.Add(elemento.Atributos[atributo.Codigo]);
                    // Every edit type other than String collapses to Global.
                    valor.Add(atributo.TipoEdicion == TiposEdicion.String ? TiposEdicion.String : TiposEdicion.Global);
                    element.Attributes.Add(this.columna(atributo.Codigo), valor);
                }
            }

            return element;
        }

        /// <summary>
        /// Columna de la base de datos de un atributo del xsd
        /// </summary>
        private string columna(string codigo)
        {
            // Codes with no entry in Mapper are used as column names unchanged.
            return confApplication.Mapper.Contains(codigo) ? (string)confApplication.Mapper[codigo] : codigo;
        }
    }
}
