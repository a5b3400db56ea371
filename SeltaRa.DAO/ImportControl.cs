/*
 * Imports GIS elements and their attached documents into a PostgreSQL/PostGIS database over the
 * connection inherited from BbddControl. Insert, Update and ExistsElement each turn a TableElement
 * into SQL text: the element's Attributes hashtable supplies the column names and values, and
 * CreateGeometryString supplies an EWKT geometry reprojected with st_transform.
 * InsertAttachedFiles runs a separate path per attached-file field. It reads the file from a local
 * folder, stamps its name on the feature row, then calls InsertAttachedFile or UpdateAttachedFile
 * to write the documento and anexofeature rows and a copy of the bytes under a yyyyMM subfolder of
 * a shared folder. Town strings in the "name(code)" form built by ListMunicipalities are reduced
 * to their code by GetTownCode.
 */
namespace SeltaRa.DAO
{

    using System;
    using System.Collections;
    using System.Collections.ObjectModel;
    using System.Data;
    using System.Globalization;
    using System.IO;
    using System.Threading;
    using SeltaRa.DAO.Properties;
    using SeltaRa.Negocio;

    using Npgsql;
    using NpgsqlTypes;
#pragma warning disable SA1649
    /// <summary>
    /// Clase de conexión con la base de datos.
    /// </summary>
    public class ImportControl : BbddControl
    {
        /// <summary>
        /// Constructor de la clase
        /// </summary>
        /// <param name="server">Servidor donde se encuentra alojada la base de datos</param>
        /// <param name="port">Puerto de conexión de la base de datos</param>
        /// <param name="bbdd">Nombre de la base de datos</param>
        /// <param name="user">Usuario de la base de datos</param>
        /// <param name="password">Contraseña del usuario</param>
        public ImportControl(string server, string port, string bbdd, string user, string password)
            : base(server, port, bbdd, user, password)
        {
        }

        /// <summary>
        /// Manda una sentencia de inserción de un elemento en la tabla correspondiente.                      
        /// </summary>
        /// <param name="elem">Elemento a insertar</param>
        /// <param name="town">Municipio sobre el que inserta</param>
        /// <param name="srs">Codigo de proyección de las coordenadas</param>
        /// <returns>Máximo identificador de la tabla más uno, -1 si no hay conexión.</returns>
        public int Insert(TableElement elem, string town, string srs)
        {
            // Stays -1 when Connection is null, so callers can tell "not attempted" from a real
            // id.
            int result = -1;
            NpgsqlConnection con = Connection;
            string table = elem.NameTable;
            // GetNamesString and GetValuesString both enumerate the same Hashtable with no change
            // to it in between, so the column list and the value list come out in the same order
            // and line up one to one.
            string atributos = GetNamesString(elem);
            string geometria = CreateGeometryString(elem, srs);
            string values = GetValuesString(elem);
            string townCode = GetTownCode(town);

            if (con != null)
            {
                string sqlCommand = string.Empty;
                try
                {
                    con.Open();

                    // The id comes from the per-table sequence, whose name is lower-cased and
                    // double-quoted before being wrapped as a text literal; for table "Red" this
                    // yields nextval('"seq_red"'). The attribute named id goes into column idgis,
                    // because GetNamesString renames it.
                    sqlCommand = "INSERT INTO " + QuoteIdentifier(table) + " (\"GEOMETRY\", id, " + atributos + ", id_municipio) VALUES (" + geometria + ", nextval(" + QuoteLiteral(QuoteIdentifier("seq_" + table)) + "), " + values + ", " + QuoteLiteral(townCode) + " )";

                    NpgsqlCommand command = new NpgsqlCommand(sqlCommand, con);
                    command.ExecuteNonQuery();
                    command.Dispose();

                    // The result is read back as MAX(id) over the whole table rather than from the
                    // sequence, so it reflects whichever row currently has the highest id.
                    string consulta = "SELECT MAX(id) FROM " + QuoteIdentifier(table);
                    NpgsqlCommand command2 = new NpgsqlCommand(consulta, con);
                    NpgsqlDataReader reader = command2.ExecuteReader();
                    reader.Read();
                    // An empty table gives NULL, which is mapped to 0, so the result is 1; if the
                    // highest id is 41, the result is 42.
                    result = System.Convert.ToInt32((reader[0] is DBNull ? 0 : reader[0]), CultureInfo.CurrentCulture) + 1;

                    command2.Dispose();
                    reader.Dispose();
                }
                catch (NpgsqlException e)
                {
                    throw new ExcepcionDao(Resources.ResourceManager.GetString("exception", Thread.CurrentThread.CurrentCulture) + "  " + e.Message + "    " + Resources.ResourceManager.GetString("inSql", Thread.CurrentThread.CurrentCulture) + "  " + sqlCommand);
                }
                finally
                {
                    // Runs on success and on failure alike, so every call opens and closes its own
                    // connection.
                    con.Close();
                }
            }

            return result;
        }

        /// <summary>
        /// Manda una sentencia de actualización de un elemento en la tabla correspondiente.                      
        /// </summary>
        /// <param name="elem">Elemento a actualizar</param>
        /// <param name="town">Municipio sobre el que inserta</param>
        /// <param name="srs">Codigo de proyección de las coordenadas</param>
        /// <returns>Número de filas afectadas</returns>
        public int Update(TableElement elem, string town, string srs)
        {
            int result = 0;
            string table = elem.NameTable;
            // Builds "col = value" pairs with the key column id left out; the row to change is
            // located by idgis instead.
            string atributos = GetUpdateString(elem);
            string geometria = CreateGeometryString(elem, srs);
            ArrayList key = (ArrayList)elem.Attributes[elem.KeyTable];
            string townCode = GetTownCode(town);

            // key[0] is the value slot of the key attribute, whose ArrayList holds the value at
            // index 0 and its TiposEdicion at index 1.
            string sqlCommand = "UPDATE " + QuoteIdentifier(table) + " SET \"GEOMETRY\" = " + geometria + ", " + atributos + ", id_municipio = " + QuoteLiteral(townCode) + " WHERE idgis = " + QuoteLiteral(key[0]);
            NpgsqlConnection con = Connection;

            if (con != null)
            {
                try
                {
                    con.Open();

                    NpgsqlCommand command = new NpgsqlCommand(sqlCommand, con);
                    // ExecuteNonQuery returns the number of rows matched by idgis, so 0 means no
                    // feature has that idgis; with no connection the method also returns 0.
                    result = command.ExecuteNonQuery();
                }
                catch (NpgsqlException e)
                {
                    result = -1;
                    throw new ExcepcionDao(Resources.ResourceManager.GetString("exception", Thread.CurrentThread.CurrentCulture) + "  " + e.Message + "    " + Resources.ResourceManager.GetString("inSql", Thread.CurrentThread.CurrentCulture) + sqlCommand);
                }
                finally
                {
                    con.Close();
                }
            }

            return result;
        }

        /// <summary>
        /// Inserta un documento anexo al elemento pasado por parámetros
        /// </summary>
        /// <param name="elem">Elemento</param>
        /// <param name="town">Municipio sobre el que inserta</param>
        /// <returns>Resultado de la operación</returns>
        public string InsertAttachedFiles(TableElement elem, string town, string path, ArrayList attachedFields, string shareFolder, int idLocalGis)
        {
            // Gathers one line per processed file, prefixed by the localized "updated" or
            // "inserted" text, as a report for the caller.
            string result = string.Empty;

            // Preparo los datos a introducir
            string key = System.Convert.ToString(((ArrayList)elem.Attributes[elem.KeyTable])[0], CultureInfo.InvariantCulture);

            // Each entry of attachedFields names an attribute whose value is a file name; entries
            // with a null or empty value are skipped without touching the database.
            for (int i = 0; i < attachedFields.Count; i++)
            {
                string key1 = (string)attachedFields[i];

                string valor = string.Empty;

                ArrayList tmp = (ArrayList)elem.Attributes[key1];
                if (tmp[0] != null)
                {
                    valor = (string)tmp[0];
                }
                
                if (valor.Length != 0)
                {
                    // A connection is fetched per attached field, and the finally block closes it
                    // before the next field is handled.
                    NpgsqlConnection cliente = Connection;
                    NpgsqlCommand comm;
                    FileStream fs = null;

                    if (cliente != null)
                    {
                        try
                        {
                            string table = elem.NameTable;

                            // Nothing happens for this field unless a file with exactly that name
                            // is present in the import folder, so missing files are skipped
                            // silently.
                            if (ContainsAttached(valor, path))
                            {
                                // Nos aseguramos que existe el elemento en la tabla y lo actualizamos
                                fs = new FileStream(Path.Combine(path, valor), FileMode.Open, FileAccess.Read);

                                // The whole file is read into memory, because the same bytes serve
                                // as thumbnail and as the copy written to the shared folder.
                                BinaryReader r = new BinaryReader(new BufferedStream(fs));
                                byte[] binario = r.ReadBytes((int)fs.Length);
                                cliente.Open();
                                // Records the file name in the feature's own column; the file name
                                // travels as a parameter, while table, column and key are quoted
                                // into the text.
                                comm = new NpgsqlCommand("UPDATE " + QuoteIdentifier(table) + " SET " + QuoteIdentifier(key1) + " = :valor WHERE idgis = " + QuoteLiteral(key), cliente);
                                NpgsqlParameter pvalor = new NpgsqlParameter(":valor", NpgsqlDbType.Varchar);
                                pvalor.Value = valor;
                                comm.Parameters.Add(pvalor);
                                comm.ExecuteNonQuery();
                                comm.Dispose();

                                // Obtengo el layer id de la tabla
                                comm = new NpgsqlCommand("SELECT id_layer FROM layers WHERE name = :name", cliente);
                                NpgsqlParameter pname = new NpgsqlParameter(":name", NpgsqlDbType.Varchar);
                                pname.Value = table;
                                comm.Parameters.Add(pname);
                                NpgsqlDataReader reader = comm.ExecuteReader();

                                comm.Dispose();
                                reader.Read();
                                int layerId = (int)reader[0];
                                // The reader is disposed before the next command, because an
                                // Npgsql connection can run only one open data reader at a time.
                                reader.Dispose();

                                // An existing attachment must match document name, layer and
                                // feature id together; the same file name on another feature
                                // counts as a new document.
                                comm = new NpgsqlCommand("SELECT * FROM anexofeature INNER JOIN documento ON anexofeature.id_documento = documento.id_documento WHERE documento.nombre = :nombre AND id_layer = " + layerId + " AND id_feature = " + idLocalGis, cliente);
                                NpgsqlParameter pnombre = new NpgsqlParameter(":nombre", NpgsqlDbType.Varchar);
                                pnombre.Value = valor;
                                comm.Parameters.Add(pnombre);
                                reader = comm.ExecuteReader();

                                comm.Dispose();
                                if (reader.HasRows)
                                {
                                    // actualizo el elemento
                                    reader.Read();
                                    // The first column of the joined row is taken as the document
                                    // id passed on to UpdateAttachedFile.
                                    int id_doc = (int)reader[0];
                                    reader.Dispose();

                                    UpdateAttachedFile(id_doc, cliente, binario, fs, shareFolder, valor);

                                    result = result + "    " + Resources.ResourceManager.GetString("updated", Thread.CurrentThread.CurrentCulture) + valor;
                                    result += Environment.NewLine;
                                }
                                else
                                {
                                    // Inserto el documento en la BBDD.
                                    reader.Dispose();
                                    // valor is passed both as the document name and as the name
                                    // used to test the extension for the image or document kind.
                                    InsertAttachedFile(cliente, town, valor, fs, binario, valor, layerId, idLocalGis, shareFolder);
                                    result = result + "    " + Resources.ResourceManager.GetString("inserted", Thread.CurrentThread.CurrentCulture) + valor;
                                    result += Environment.NewLine;
                                }

                                r.Close();
                                fs.Close();
                            }
                        }
                        catch (NpgsqlException npg)
                        {
                            throw new ExcepcionDao(Resources.ResourceManager.GetString("exception", Thread.CurrentThread.CurrentCulture) + "  " + npg.Message);
                        }
                        finally
                        {
                            // Also closes the file when an exception skips the close inside the
                            // try.
                            if (fs != null)
                            {
                                fs.Close();
                            }

                            cliente.Close();
                        }
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Este método inserta un documento ecsalar mediante parámetros
        /// </summary>
        /// <param name="con">Conexión con la BBDD</param>
        /// <param name="town">Municipio</param>
        /// <param name="imgEsq">Nombre del documento</param>
        /// <param name="fs">Fichero del documento</param>
        /// <param name="binario">Ficehro como array de bytes</param>
        /// <param name="fileFullName">Ruta del fichero</param>
        public static void InsertAttachedFile(NpgsqlConnection con, string town, string imgEsq, Stream fs, byte[] binario, string fileFullName, int layerId, int idLocalGis, string shareFolder)
        {
            // id_documento is drawn from seq_documento inside the INSERT, and the new value is
            // read back below with currval on the same connection.
            NpgsqlCommand comm = new NpgsqlCommand("INSERT INTO documento (id_documento,id_municipio, nombre, fecha_alta, tipo, tamanio,thumbnail, is_imgdoctext) VALUES (nextval('seq_documento'), :idMun, :nom, :fa, :tipo, :tam, :thumb, :idt)", con);
            NpgsqlParameter pid = new NpgsqlParameter(":idMun", NpgsqlDbType.Numeric);
            NpgsqlParameter pnom = new NpgsqlParameter(":nom", NpgsqlDbType.Varchar);
            NpgsqlParameter pfa = new NpgsqlParameter(":fa", NpgsqlDbType.Timestamp);
            NpgsqlParameter ptip = new NpgsqlParameter(":tipo", NpgsqlDbType.Numeric);
            NpgsqlParameter ptam = new NpgsqlParameter(":tam", NpgsqlDbType.Numeric);
            NpgsqlParameter pthumb = new NpgsqlParameter(":thumb", NpgsqlDbType.Bytea);
            NpgsqlParameter idt = new NpgsqlParameter(":idt", NpgsqlDbType.Char);

            // The town string must carry a numeric code in parentheses; an empty or non-numeric
            // code makes ToDecimal throw before anything is inserted.
            pid.Value = System.Convert.ToDecimal(GetTownCode(town), CultureInfo.InvariantCulture);
            pnom.Value = imgEsq;
            pfa.Value = DateTime.Now;
            // tipo is always stored as -1 by this path.
            ptip.Value = -1;
            // The size comes from the stream length, not from binario, so the caller must pass the
            // stream the bytes were read from.
            ptam.Value = fs.Length;

            string nombre = fileFullName.ToLower(CultureInfo.InvariantCulture);
            // This is a substring test on the lower-cased name, not a true extension check:
            // "Plano.JPG" and "foto.jpg.bak" both count as images. Images store the full bytes as
            // thumbnail with flag 'I'; anything else stores NULL with flag 'D'.
            if (nombre.Contains(".gif") || nombre.Contains(".png") || nombre.Contains(".bmp") || nombre.Contains(".jpg"))
            {
                idt.Value = 'I';
                pthumb.Value = binario;
            }
            else
            {
                idt.Value = 'D';
                pthumb.Value = DBNull.Value;
            }

            comm.Parameters.Add(pid);
            comm.Parameters.Add(pnom);
            comm.Parameters.Add(pfa);
            comm.Parameters.Add(ptip);
            comm.Parameters.Add(ptam);
            comm.Parameters.Add(pthumb);
            comm.Parameters.Add(idt);
            comm.ExecuteNonQuery();

            comm.Dispose();

            // currval is per session, so it returns the id generated by the INSERT above on this
            // same connection, even if other sessions use the sequence in the meantime.
            NpgsqlCommand command2 = new NpgsqlCommand("SELECT currval('seq_documento')", con);
            NpgsqlDataReader reader = command2.ExecuteReader();

            reader.Read();
            int max = System.Convert.ToInt32(reader[0], CultureInfo.CurrentCulture);

            command2.Dispose();
            reader.Dispose();
            // Links the new document to the feature; the ids are numbers formatted straight into
            // the SQL text.
            comm = new NpgsqlCommand("INSERT INTO anexofeature (id_documento, id_layer, id_feature) VALUES(" + max + ", " + layerId + ", " + idLocalGis + ")", con);
            comm.ExecuteNonQuery();
            comm.Dispose();
            DateTime day = DateTime.Today;
            string destFolder = string.Empty;
            // The stored copy goes in a subfolder of shareFolder named by the current year and
            // month (yyyyMM).
            if (!Directory.Exists(Path.Combine(shareFolder, string.Format(CultureInfo.InvariantCulture, "{0:yyyyMM}", day))))
            {
                // DirectoryName of the combined path resolves to shareFolder's full path, so
                // destFolder ends up as shareFolder plus the month folder; CreateDirectory also
                // creates any missing parent folders.
                FileInfo f = new FileInfo(Path.Combine(shareFolder, string.Format(CultureInfo.InvariantCulture, "{0:yyyyMM}", day)));
                string d = f.DirectoryName;
                destFolder = System.IO.Path.Combine(d, string.Format(CultureInfo.InvariantCulture, "{0:yyyyMM}", day));
                Directory.CreateDirectory(destFolder);
            }

            // The copy is named only by the document id, with no extension; UpdateAttachedFile
            // later rebuilds this same path from fecha_alta and the id.
            string destFile = Path.Combine(shareFolder, string.Format(CultureInfo.InvariantCulture, "{0:yyyyMM}", day), max.ToString(CultureInfo.InvariantCulture));

            if (!ByteArrayToFile(destFile, binario))
            {
                throw new ExcepcionDao("Error al crear el fichero");
            }
        }

        /// <summary>
        /// Este método pasa el array de bytes a fichero
        /// </summary>
        /// <param name="fileName">Nombre del fichero</param>
        /// <param name="byteArray">Array de bytes</param>
        public static bool ByteArrayToFile(string fileName, byte[] byteArray)
        {
            try
            {
                // FileMode.Create replaces any existing file of that name, which
                // UpdateAttachedFile relies on to overwrite the stored copy.
                FileStream fs = new FileStream(fileName, FileMode.Create, FileAccess.Write);
                fs.Write(byteArray, 0, byteArray.Length);
                fs.Close();
                return true;
            }
            catch (Exception)
            {
                // Any I/O failure, such as a missing folder or denied access, comes out as
                // ExcepcionDao and the original exception is dropped.
                throw new ExcepcionDao("Error creando el fichero");
            }
        }

        /// <summary>
        /// Este método actualiza un documento existente en la BBDD con los nuevos datos
        /// </summary>
        /// <param name="fileName">Nombre del fichero</param>
        public static void UpdateAttachedFile(int idDoc, NpgsqlConnection con, byte[] binario, Stream fs, string shareFolder, string fileName)
        {
            // Refreshes the document's modification time, size, thumbnail, name and kind flag;
            // fecha_alta is left unchanged so the storage folder can still be found from it.
            NpgsqlCommand comm = new NpgsqlCommand("UPDATE documento SET fecha_modificacion = :date, tamanio = :tam, thumbnail = :thumb, nombre = :name, is_imgdoctext = :idt WHERE id_documento = " + idDoc, con);
            NpgsqlParameter pdate = new NpgsqlParameter(":date", NpgsqlDbType.Timestamp);
            NpgsqlParameter ptam = new NpgsqlParameter(":tam", NpgsqlDbType.Numeric);
            NpgsqlParameter pthumb = new NpgsqlParameter(":thumb", NpgsqlDbType.Bytea);
            NpgsqlParameter pname = new NpgsqlParameter(":name", NpgsqlDbType.Varchar);
            NpgsqlParameter ptype = new NpgsqlParameter(":idt", NpgsqlDbType.Char);

            string nombre = fileName.ToLower(CultureInfo.InvariantCulture);
            // Same substring test as InsertAttachedFile: image names keep the bytes as thumbnail
            // with flag 'I', others get NULL and 'D'.
            if (nombre.Contains(".gif") || nombre.Contains(".png") || nombre.Contains(".bmp") || nombre.Contains(".jpg"))
            {
                pthumb.Value = binario;
                ptype.Value = 'I';
            }
            else
            {
                pthumb.Value = DBNull.Value;
                ptype.Value = 'D';
            }

            pdate.Value = DateTime.Now;
            ptam.Value = fs.Length;
            pname.Value = fileName;
            comm.Parameters.Add(pdate);
            comm.Parameters.Add(ptam);
            comm.Parameters.Add(pthumb);
            comm.Parameters.Add(pname);
            comm.Parameters.Add(ptype);

            comm.ExecuteNonQuery();
            comm.Dispose();

            // fecha_alta gives the month folder the file was first written to, so the new bytes
            // overwrite the old copy instead of landing in the current month's folder.
            NpgsqlCommand getOldDate = new NpgsqlCommand("SELECT fecha_alta FROM documento WHERE id_documento = " + idDoc, con);
            NpgsqlDataReader reader = getOldDate.ExecuteReader();

            reader.Read();
            DateTime day = (DateTime)reader[0];

            // Example: a document with id 57 whose fecha_alta lies in a given month is written to
            // shareFolder/<yyyyMM of that month>/57.
            string destFile = Path.Combine(shareFolder, string.Format(CultureInfo.InvariantCulture, "{0:yyyyMM}", day), idDoc.ToString(CultureInfo.InvariantCulture));

            if (!ByteArrayToFile(destFile, binario))
            {
                throw new ExcepcionDao("Error al crear el fichero");
            }
        }

        /// <summary>
        /// Comprueba si la feature especificada existe en la ruta indicada.
        /// </summary>
        /// <param name="imgEsq">IMG de la feature</param>
        /// <param name="path">Ruta de las imágenes</param>
        /// <returns>Boolean</returns>
        public static bool ContainsAttached(string imgEsq, string path)
        {
            // Only the top level of path is searched, since GetFiles is called without a search
            // option.
            DirectoryInfo myDirectory = new DirectoryInfo(path);

            if (Directory.Exists(myDirectory.FullName))
            {
                foreach (FileInfo obj in myDirectory.GetFiles())
                {
                    // The comparison is ordinal and case-sensitive, so "Foto.jpg" does not match
                    // "foto.jpg" even on a case-insensitive file system.
                    if (imgEsq.Equals(obj.Name))
                    {
                        return true;
                    }
                }
            }

            // Also returned when the folder does not exist.
            return false;
        }

        /// <summary>
        /// Comprobamos que existe en base de datos el elemento y devolvemos su identificador.
        /// </summary>
        /// <param name="elem">Elemento</param>
        public int ExistsElement(TableElement elem)
        {
            // Returns the database id of the row whose idgis equals the element's key, or -1 if
            // there is no such row or no connection; Update and Insert can be chosen on that
            // basis.
            int result = -1;

            string table = elem.NameTable;
            ArrayList key = (ArrayList)elem.Attributes[elem.KeyTable];

            string sqlCommand = "SELECT id FROM " + QuoteIdentifier(table) + " WHERE idgis = " + QuoteLiteral(key[0]);
            NpgsqlConnection con = Connection;

            if (con != null)
            {
                try
                {
                    con.Open();

                    NpgsqlCommand command = new NpgsqlCommand(sqlCommand, con);
                    NpgsqlDataReader reader = command.ExecuteReader();

                    // Only the first row is read, so if several rows share the idgis the one
                    // returned depends on row order.
                    if (reader.HasRows)
                    {
                        reader.Read();
                        result = System.Convert.ToInt32(reader[0], CultureInfo.InvariantCulture);
                    }
                }
                catch (NpgsqlException e)
                {
                    result = -1;
                    throw new ExcepcionDao(Resources.ResourceManager.GetString("exception", Thread.CurrentThread.CurrentCulture) + "  " + e.Message + "    " + Resources.ResourceManager.GetString("inSql", Thread.CurrentThread.CurrentCulture) + sqlCommand);
                }
                finally
                {
                    con.Close();
                }
            }

            return result;
        }

        /// <summary>
        /// Devuelve la lista de municipios existentes en la capa municipios.
        /// </summary>
        /// <returns>ArrayList con los municipios</returns>
        public ArrayList ListMunicipalities()
        {
            // Each entry has the form name(code), the format GetTownCode parses back.
            ArrayList cadena = new ArrayList();

            NpgsqlConnection con = Connection;

            if (con != null)
            {
                try
                {
                    con.Open();
                    // Municipalities are joined to entities by concatenating province and INE
                    // codes as text and casting the result to integer to compare with
                    // id_municipio.
                    string consulta = "SELECT id_provincia, id_ine, nombreoficial FROM municipios,entidades_municipios WHERE (id_provincia || id_ine)::integer = id_municipio";
                    NpgsqlCommand command = new NpgsqlCommand(consulta, con);
                    NpgsqlDataReader reader = command.ExecuteReader();
                    while (reader.Read())
                    {
                        // Example: province "28", INE "079" and name "Villa" give "Villa(28079)".
                        cadena.Add(reader[2] + "(" + reader[0] + reader[1] + ")");
                    }
                }
                catch (NpgsqlException)
                {
                }
                finally
                {
                    con.Close();
                }
            }

            return cadena;
        }

        /// <summary>
        /// Este método obtiene el código ine de la cadena del municipio.
        /// </summary>
        /// <param name="town">Municipio</param>
        /// <returns>Devuelve el código ine</returns>
        public static string GetTownCode(string town)
        {
            // Scans the whole string and keeps the position of the last '(' and the last ')' seen.
            char[] cadena = town.ToCharArray(0, town.Length);
            int inicio = 0, fin = 0, c;
            for (c = 0; c < cadena.Length; c++)
            {
                char caracter = cadena[c];
                if (caracter.Equals('('))
                {
                    inicio = c;
                }
                else if (caracter.Equals(')'))
                {
                    fin = c;
                }
            }

            string salida = string.Empty;
            // Copies the characters strictly between the two positions. For "Villa(28079)",
            // inicio=5 and fin=11, giving "28079". Without a ')', or with ')' before '(', the loop
            // never runs and the result is empty.
            while (inicio < fin - 1)
            {
                salida += cadena[inicio + 1];
                inicio++;
            }

            return salida;
        }

        /// <summary>
        /// Devuele la cadena con los valores a actualizar en la BD.      
        /// </summary>
        /// <param name="elem">Elemento con los atributos y sus valores</param>
        /// <returns>Cadena con los valores pares (atributo, valor) en el formato "nombreAtributo1 = valorAtributo1, ..." </returns>
        private static string GetUpdateString(TableElement elem)
        {
            Hashtable patterns = elem.Attributes;
            string resultado = string.Empty;

            int n = 0;

            // Hashtable order is not defined, but it only sets the order of the pairs in the SET
            // clause.
            foreach (DictionaryEntry pair in patterns)
            {
                ArrayList values = (ArrayList)pair.Value;
                string key = (string)pair.Key;

                // The id attribute is left out so that UPDATE never changes the row's id.
                if (!key.ToLower(CultureInfo.CurrentCulture).Equals("id"))
                {
                    string column = QuoteIdentifier(key);
                    // Separators are inserted before every pair after the first, so pairs are
                    // joined by " ,".
                    if (n > 0)
                    {
                        resultado += " ,";
                    }

                    // Si el atributo es de tipo global
                    if ((TiposEdicion)values[1] == TiposEdicion.Global)
                    {
                        // Global, String and Boolean values are all written the same way: null for
                        // an empty value, otherwise a quoted text literal, and PostgreSQL converts
                        // it to the column type.
                        if (string.IsNullOrEmpty((string)values[0]))
                        {
                            resultado = resultado + column + " = null";
                        }
                        else
                        {
                            resultado = resultado + column + " = " + QuoteLiteral(values[0]);
                        }
                    }
                    else if ((TiposEdicion)values[1] == TiposEdicion.String)
                    {
                        if (string.IsNullOrEmpty((string)values[0]))
                        {
                            resultado = resultado + column + " = null";
                        }
                        else
                        {
                            resultado = resultado + column + " = " + QuoteLiteral(values[0]);
                        }
                    }
                    else if ((TiposEdicion)values[1] == TiposEdicion.Boolean)
                    {
                        if (string.IsNullOrEmpty((string)values[0]))
                        {
                            resultado = resultado + column + " = null";
                        }
                        else
                        {
                            resultado = resultado + column + " = " + QuoteLiteral(values[0]);
                        }
                    }
                    else
                    {
                        // Any other edit type sets the accumulated text to null.
                        resultado = null;
                    }

                    n++;
                }
            }

            return resultado;
        }

        /// <summary>
        /// Devuele la cadena con los nombres de las columnas de la tabla correspondiente al elemento.        
        /// </summary>
        /// <param name="elem">Elemento con los atributos</param>
        /// <returns>Cadena con los nombres de las columnas de la tabla correspondiente al elemento separados por comas</returns>
        private static string GetNamesString(TableElement elem)
        {
            Hashtable patterns = elem.Attributes;
            string res = string.Empty;

            int n = 0;

            foreach (DictionaryEntry pair in patterns)
            {
                string key = (string)pair.Key;
                // Maps the attribute named id (any case) to column idgis, because the table's own
                // id column is filled from the sequence in Insert.
                if (key.ToLower(CultureInfo.CurrentCulture).Equals("id"))
                {
                    res += "idgis";
                }
                else
                {
                    res += QuoteIdentifier(key);
                }

                n++;

                // A comma follows every name except the last; n counts the names written so far
                // against the attribute count.
                if (n < patterns.Count)
                {
                    res += ", ";
                }
            }

            return res;
        }

        /// <summary>
        /// Construye la cadena con los valores de los campos para insertarclas en la base de datos
        /// </summary>
        /// <param name="elem">Elemento con los valores de los campos a insertar</param>
        /// <returns>string</returns>
        private static string GetValuesString(TableElement elem)
        {
            Hashtable patterns = elem.Attributes;
            string valores = string.Empty;

            int n = 0;

            foreach (DictionaryEntry pair in patterns)
            {
                string key = (string)pair.Key;
                ArrayList values = (ArrayList)pair.Value;
                // values[0] is the text value and values[1] the TiposEdicion that chooses how it
                // is written; empty or null values become SQL null.
                if ((TiposEdicion)values[1] == TiposEdicion.Global)
                {
                    if (string.IsNullOrEmpty((string)values[0]))
                    {
                        valores += "null";
                    }
                    else
                    {
                        valores += QuoteLiteral(values[0]);
                    }
                }
                else if ((TiposEdicion)values[1] == TiposEdicion.String)
                {
                    if (string.IsNullOrEmpty((string)values[0]))
                    {
                        valores += "null";
                    }
                    else
                    {
                        // Escapes single quotes inline, giving the same result as QuoteLiteral:
                        // O'Neil becomes 'O''Neil'.
                        valores += "'" + ((string)values[0]).Replace("'", "''") + "'";
                    }
                }
                else if ((TiposEdicion)values[1] == TiposEdicion.Boolean)
                {
                    if (string.IsNullOrEmpty((string)values[0]))
                    {
                        valores += "null";
                    }
                    else
                    {
                        valores += QuoteLiteral(values[0]);
                    }
                }
                else
                {
                    // Any other edit type sets the accumulated text to null; the separator logic
                    // below still runs.
                    valores = null;
                }

                n++;

                // The separator " ," must match the order and count kept by GetNamesString so that
                // each value lands under its column.
                if (n < patterns.Count)
                {
                    valores += " ,";
                }
            }

            return valores;
        }
        /// <summary>
        /// Construye la cadena de la sentencia sql de la geometría en representación text
        /// </summary>
        /// <param name="elem">Elemento con la información de la geometría</param>
        /// <param name="srs">Código de proyección de coordenadas</param>
        /// <returns>Cadena de la sentencia sql de la geometría</returns>
        private static string CreateGeometryString(TableElement elem, string srs)
        {
            string values = string.Empty;
            Collection<Coordenada> coords = elem.Coordinates;
            int i = 0;
            // The SRS code is placed inside the EWKT text literal, so single quotes in it are
            // doubled.
            string srid = (srs ?? string.Empty).Replace("'", "''");

            // Dependiendo del tipo de la geometría construimos la cadena apropiada          
            if (elem.TypeGeometry == TiposGeometria.Punto)
            {
                // Points become a MULTIPOINT of 3D coordinates. For srs "1234" and coordinates
                // (1.5,2,0) and (3,4,0) the result is
                // st_transform(st_geomfromewkt('SRID=1234;MULTIPOINT(1.5 2 0, 3 4 0)'),4230).
                values = "st_transform(st_geomfromewkt('SRID=" + srid + ";MULTIPOINT(";

                foreach (Coordenada c in coords)
                {
                    // The invariant culture already uses '.' as the decimal separator; the Replace
                    // keeps WKT free of commas inside numbers, since commas separate points.
                    string x = c.CoordX.ToString(CultureInfo.InvariantCulture).Replace(",", ".");
                    string y = c.CoordY.ToString(CultureInfo.InvariantCulture).Replace(",", ".");
                    string z = c.CoordZ.ToString(CultureInfo.InvariantCulture).Replace(",", ".");
                    values = values + x + " " + y + " " + z;
                    i++;

                    if (i < coords.Count)
                    {
                        values = values + ", ";
                    }
                }

                // Every geometry type closes with a reprojection to SRID 4230, whatever srs the
                // coordinates came in.
                values = values + ")'),4230)";
            }
            else if (elem.TypeGeometry == TiposGeometria.Linea)
            {
                // Lines become a MULTILINESTRING holding a single linestring with all coordinates
                // in order.
                values = "st_transform(st_geomfromewkt('SRID=" + srid + ";MULTILINESTRING((";

                foreach (Coordenada c in coords)
                {
                    string x = c.CoordX.ToString(CultureInfo.InvariantCulture).Replace(",", ".");
                    string y = c.CoordY.ToString(CultureInfo.InvariantCulture).Replace(",", ".");
                    string z = c.CoordZ.ToString(CultureInfo.InvariantCulture).Replace(",", ".");
                    values = values + x + " " + y + " " + z;
                    i++;

                    if (i < coords.Count)
                    {
                        values = values + ", ";
                    }
                }

                values = values + "))'),4230)";
            }
            else if (elem.TypeGeometry == TiposGeometria.Area)
            {
                // Interiors holds the holes of the polygon; Coordinates holds its exterior ring.
                Collection<Ring> rings = elem.Interiors;

                // Se construye la multistring de la parte exterior del elemento.
                values = "st_transform(st_geomfromewkt('SRID=" + srid + ";MULTIPOLYGON(((";

                foreach (Coordenada c in coords)
                {
                    string x = c.CoordX.ToString(CultureInfo.InvariantCulture).Replace(",", ".");
                    string y = c.CoordY.ToString(CultureInfo.InvariantCulture).Replace(",", ".");
                    string z = c.CoordZ.ToString(CultureInfo.InvariantCulture).Replace(",", ".");
                    values = values + x + " " + y + " " + z;
                    i++;

                    if (i < coords.Count)
                    {
                        values = values + ", ";
                    }
                }

                // Añade (calculando su posición) las coordenadas de los anillos interiores del polígono
                if (rings.Count == 0)
                {
                    // With no holes this closes exterior ring, polygon and multipolygon:
                    // MULTIPOLYGON(((x y z, ...))).
                    values = values + ")))'),4230)";
                }
                else if (rings.Count > 0)
                {
                    // Closes the exterior ring and adds a comma; each hole is then written as its
                    // own parenthesized ring in the same polygon.
                    values = values + "),";
                    int j = 0;
                    foreach (Ring r in rings)
                    {
                        j++;
                        int k = 0;
                        Collection<Coordenada> newCoords = r.Coordenadas;
                        values = values + "(";
                        foreach (Coordenada c in newCoords)
                        {
                            string x = c.CoordX.ToString(CultureInfo.InvariantCulture).Replace(",", ".");
                            string y = c.CoordY.ToString(CultureInfo.InvariantCulture).Replace(",", ".");
                            string z = c.CoordZ.ToString(CultureInfo.InvariantCulture).Replace(",", ".");
                            values = values + x + " " + y + " " + z;
                            k++;
                            if (k < newCoords.Count)
                            {
                                values = values + ", ";
                            }
                        }

                        // Rings are separated by "),", and the last ring just closes. One hole
                        // gives MULTIPOLYGON(((exterior),(hole))).
                        if (j < rings.Count)
                        {
                            values = values + "),";
                        }
                        else
                        {
                            values = values + ")";
                        }
                    }

                    values = values + "))'),4230)";
                }
            }

            // A geometry type other than Punto, Linea or Area yields an empty string.
            return values;
        }

        /// <summary>
        /// Devuelve el nombre (tabla o columna) entrecomillado como identificador SQL.
        /// </summary>
        /// <param name="name">Nombre del identificador</param>
        /// <returns>Identificador entrecomillado</returns>
        private static string QuoteIdentifier(string name)
        {
            // Dotted names are split so that schema and table are quoted separately; names are
            // lower-cased first, so "Red.Tramos" becomes "red"."tramos".
            string[] parts = name.ToLower(CultureInfo.InvariantCulture).Split('.');
            for (int p = 0; p < parts.Length; p++)
            {
                // Embedded double quotes are doubled so that the name stays one identifier.
                parts[p] = "\"" + parts[p].Replace("\"", "\"\"") + "\"";
            }

            return string.Join(".", parts);
        }

        /// <summary>
        /// Devuelve el valor como literal SQL entre comillas simples.
        /// </summary>
        /// <param name="value">Valor</param>
        /// <returns>Literal SQL</returns>
        private static string QuoteLiteral(object value)
        {
            // Converts with the invariant culture, so numbers keep '.' as the decimal point, and
            // doubles single quotes; a null value converts to an empty string and becomes ''.
            return "'" + System.Convert.ToString(value, CultureInfo.InvariantCulture).Replace("'", "''") + "'";
        }
    }
#pragma warning restore SA1649
}
