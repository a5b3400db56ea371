namespace SeltaRa.DAO
{
    using System;
    using System.Collections;
    using System.Globalization;
    using System.IO;
    using System.Threading;
    using SeltaRa.DAO.Properties;

    using Npgsql;

    /// <summary>
    /// Clase de consulta de la base de datos para la exportación.
    /// </summary>
    public class ExportControl : BbddControl
    {
        #region Atributos

        /// <summary>
        /// Prefijo de las tablas de las entidades, el de la última llamada a ExportTable
        /// </summary>
        private string prefijo = string.Empty;
        #endregion

        #region Constructores

        /// <summary>
        /// Constructor de la clase
        /// </summary>
        /// <param name="server">Servidor donde se encuentra alojada la base de datos</param>
        /// <param name="port">Puerto de conexión de la base de datos</param>
        /// <param name="bbdd">Nombre de la base de datos</param>
        /// <param name="user">Usuario de la base de datos</param>
        /// <param name="password">Contraseña del usuario</param>
        public ExportControl(string server, string port, string bbdd, string user, string password)
            : base(server, port, bbdd, user, password)
        {
        }
        #endregion

        #region Métodos

        /// <summary>
        /// Devuelve las tablas cuya columna "GEOMETRY" guarda polígonos.
        /// </summary>
        /// <returns>ArrayList con los nombres de las tablas</returns>
        public ArrayList ListPoligonalTables()
        {
            // LIKE '%POLYGON' matches both POLYGON and MULTIPOLYGON. The column name must be
            // exactly "GEOMETRY" in upper case.
            return Columna(Leer("SELECT f_table_name AS v FROM geometry_columns WHERE f_geometry_column = 'GEOMETRY' AND type LIKE '%POLYGON' ORDER BY 1", null));
        }

        /// <summary>
        /// Devuelve las columnas de una tabla en la forma "nombre (tipo de dato)".
        /// </summary>
        /// <param name="table">Nombre de la tabla</param>
        /// <returns>ArrayList con las columnas</returns>
        public ArrayList GetFieldsPoligonalTables(string table)
        {
            // The table name goes as the :tabla parameter and matches in any schema. A varchar
            // column "nombre" comes back as "nombre (character varying)".
            return Columna(Leer("SELECT column_name || ' (' || data_type || ')' AS v FROM information_schema.columns WHERE table_name = :tabla ORDER BY ordinal_position", Parametros(table, null)));
        }

        /// <summary>
        /// Devuelve los valores distintos de una columna de una tabla.
        /// </summary>
        /// <param name="table">Nombre de la tabla</param>
        /// <param name="field">Nombre de la columna</param>
        /// <returns>ArrayList con los valores</returns>
        public ArrayList GetValuesPoligonalTables(string table, string field)
        {
            // Identifiers cannot be parameters, so they are quoted instead. Case is kept as given.
            return Columna(Leer("SELECT DISTINCT " + QuoteIdentifier(field) + " AS v FROM " + QuoteIdentifier(table) + " WHERE " + QuoteIdentifier(field) + " IS NOT NULL ORDER BY 1", null));
        }

        /// <summary>
        /// Guarda en la tabla de referencias la geometría que calcula la consulta del filtro.
        /// </summary>
        /// <param name="tName">Tabla de referencias (id, "GEOMETRY")</param>
        /// <param name="sql">Consulta que devuelve el identificador y la geometría</param>
        /// <returns>Identificador de la referencia guardada</returns>
        public string PrepareFilter(string tName, string sql)
        {
            try
            {
                // The query must yield exactly two columns, in the order id, geometry. Only the
                // first returned id is used. If nothing is inserted or there is no connection, [0]
                // throws ArgumentOutOfRangeException, which is not wrapped.
                return (string)Columna(Leer("INSERT INTO " + QuoteIdentifier(tName) + " (id, \"GEOMETRY\") " + sql + " RETURNING id AS v", null))[0];
            }
            catch (ExcepcionDao e)
            {
                // The message is the fixed text "filterError". The DAO exception stays as the
                // inner exception.
                throw new ExcepcionDao("filterError", e);
            }
        }

        /// <summary>
        /// Devuelve los elementos de la tabla de una entidad, con la geometría en EWKT.
        /// </summary>
        /// <param name="table">Código de la entidad</param>
        /// <param name="filter">Cláusula where del filtro, vacía si no hay filtro</param>
        /// <param name="fields">Columnas a devolver</param>
        /// <param name="epsg">Código de proyección de la geometría devuelta</param>
        /// <param name="prefixGml">Prefijo de las tablas de las entidades</param>
        /// <returns>ArrayList con un Hashtable (columna, valor) por elemento</returns>
        public ArrayList ExportTable(string table, string filter, ArrayList fields, string epsg, string prefixGml)
        {
            // GetAttachedFiles builds its table names from this prefix, so ExportTable must run
            // before it.
            prefijo = prefixGml;
            string columnas = string.Empty;
            foreach (string field in fields)
            {
                // Each column ends in ", " so the geometry expression can follow without trimming.
                columnas += QuoteIdentifier(field) + ", ";
            }

            // epsg is parsed to int before it reaches the SQL, so a non-numeric value throws
            // FormatException before any query runs. Prefix "gml_" and code "Parcela" give table
            // "gml_parcela". filter is appended as is, so it must be empty or start with WHERE.
            return Leer("SELECT " + columnas + "st_asewkt(st_transform(\"GEOMETRY\", " + int.Parse(epsg, CultureInfo.InvariantCulture) + ")) AS \"GEOMETRY\" FROM " + QuoteIdentifier((prefixGml + table).ToLower(CultureInfo.InvariantCulture)) + " " + filter, null);
        }

        /// <summary>
        /// Lee de la carpeta compartida los documentos que nombran los campos de adjuntos de los elementos filtrados.
        /// </summary>
        /// <param name="tables">Códigos de las entidades</param>
        /// <param name="filter">Cláusula where del filtro, vacía si no hay filtro</param>
        /// <param name="attachedFields">Campos que nombran documentos adjuntos</param>
        /// <param name="sharedFolder">Carpeta compartida de los documentos</param>
        /// <returns>ArrayList con la lista de nombres y la lista de contenidos (byte[])</returns>
        public ArrayList GetAttachedFiles(ArrayList tables, string filter, ArrayList attachedFields, string sharedFolder)
        {
            // nombres and ficheros are parallel lists: the same index refers to the same document.
            ArrayList nombres = new ArrayList();
            ArrayList ficheros = new ArrayList();
            foreach (string entidad in tables)
            {
                string table = (prefijo + entidad).ToLower(CultureInfo.InvariantCulture);
                // information_schema holds the names in lower case, so fields are lowered before
                // Contains. Entities without the field are skipped.
                ArrayList columnas = Columna(Leer("SELECT column_name AS v FROM information_schema.columns WHERE table_name = :tabla", Parametros(table, null)));
                foreach (string campo in attachedFields)
                {
                    string columna = campo.ToLower(CultureInfo.InvariantCulture);
                    if (!columnas.Contains(columna))
                    {
                        continue;
                    }

                    foreach (string nombre in Columna(Leer("SELECT DISTINCT " + QuoteIdentifier(columna) + " AS v FROM " + QuoteIdentifier(table) + " " + filter, null)))
                    {
                        // The document is matched by layer name equal to the table name and by
                        // file name. If several match, only the first is used.
                        ArrayList documentos = Leer("SELECT documento.id_documento, documento.fecha_alta FROM documento INNER JOIN anexofeature ON anexofeature.id_documento = documento.id_documento INNER JOIN layers ON layers.id_layer = anexofeature.id_layer WHERE layers.name = :tabla AND documento.nombre = :nombre", Parametros(table, nombre));
                        if (documentos.Count == 0)
                        {
                            continue;
                        }

                        Hashtable documento = (Hashtable)documentos[0];
                        // Stored layout is sharedFolder/<yyyyMM of fecha_alta>/<id_documento>; id
                        // 42 is read as the file "42". This is the layout InsertAttachedFile
                        // writes.
                        string fichero = Path.Combine(sharedFolder, string.Format(CultureInfo.InvariantCulture, "{0:yyyyMM}", documento["fecha_alta"]), System.Convert.ToString(documento["id_documento"], CultureInfo.InvariantCulture));
                        // Missing files are skipped silently, so the lists only hold documents
                        // that were actually read.
                        if (File.Exists(fichero))
                        {
                            nombres.Add(nombre);
                            ficheros.Add(File.ReadAllBytes(fichero));
                        }
                    }
                }
            }

            // result[0] holds the names and result[1] the byte arrays.
            ArrayList result = new ArrayList();
            result.Add(nombres);
            result.Add(ficheros);
            return result;
        }

        /// <summary>
        /// Ejecuta una consulta y devuelve sus filas.
        /// </summary>
        /// <param name="sqlCommand">Consulta</param>
        /// <param name="parametros">Parámetros (nombre, valor) de la consulta, o null</param>
        /// <returns>ArrayList con un Hashtable (columna, valor) por fila</returns>
        private ArrayList Leer(string sqlCommand, Hashtable parametros)
        {
            ArrayList filas = new ArrayList();
            NpgsqlConnection con = Connection;

            // With no connection the result is an empty list rather than an error.
            if (con != null)
            {
                try
                {
                    con.Open();

                    NpgsqlCommand command = new NpgsqlCommand(sqlCommand, con);
                    if (parametros != null)
                    {
                        foreach (DictionaryEntry parametro in parametros)
                        {
                            command.Parameters.AddWithValue((string)parametro.Key, parametro.Value);
                        }
                    }

                    NpgsqlDataReader reader = command.ExecuteReader();
                    while (reader.Read())
                    {
                        Hashtable fila = new Hashtable();
                        for (int i = 0; i < reader.FieldCount; i++)
                        {
                            // The keys are the column names or aliases; Columna relies on the
                            // alias "v".
                            fila[reader.GetName(i)] = reader[i];
                        }

                        filas.Add(fila);
                    }

                    reader.Dispose();
                    command.Dispose();
                }
                catch (NpgsqlException e)
                {
                    // Only NpgsqlException is wrapped. The message carries the SQL text, but the
                    // original exception is not kept as inner.
                    throw new ExcepcionDao(Resources.ResourceManager.GetString("exception", Thread.CurrentThread.CurrentCulture) + "  " + e.Message + "    " + Resources.ResourceManager.GetString("inSql", Thread.CurrentThread.CurrentCulture) + "  " + sqlCommand);
                }
                finally
                {
                    // Runs even when the query fails, so the connection of each call is always
                    // closed.
                    con.Close();
                }
            }

            return filas;
        }

        /// <summary>
        /// Devuelve la columna "v" de las filas como texto en la cultura actual.
        /// </summary>
        /// <param name="filas">Filas de una consulta</param>
        /// <returns>ArrayList con los valores</returns>
        private static ArrayList Columna(ArrayList filas)
        {
            ArrayList valores = new ArrayList();
            foreach (Hashtable fila in filas)
            {
                // The current culture is used, so numbers and dates come back in the user's
                // format. PrepareFilter's id passes through here too.
                valores.Add(System.Convert.ToString(fila["v"], CultureInfo.CurrentCulture));
            }

            return valores;
        }

        /// <summary>
        /// Parámetros de tabla y nombre de documento de las consultas.
        /// </summary>
        /// <param name="tabla">Nombre de la tabla</param>
        /// <param name="nombre">Nombre del documento, o null</param>
        /// <returns>Hashtable con los parámetros</returns>
        private static Hashtable Parametros(string tabla, string nombre)
        {
            Hashtable parametros = new Hashtable();
            parametros["tabla"] = tabla;
            // nombre is added only when given, so queries that only use :tabla do not receive an
            // extra parameter.
            if (nombre != null)
            {
                parametros["nombre"] = nombre;
            }

            return parametros;
        }

        /// <summary>
        /// Devuelve el nombre (tabla o columna) entrecomillado como identificador SQL.
        /// </summary>
        /// <param name="name">Nombre del identificador</param>
        /// <returns>Identificador entrecomillado</returns>
        private static string QuoteIdentifier(string name)
        {
            // Doubled quotes keep a name containing '"' as a single identifier: a"b becomes
            // "a""b". Case is kept and dots are not split, unlike the ImportControl version.
            return "\"" + name.Replace("\"", "\"\"") + "\"";
        }
        #endregion
    }
}
