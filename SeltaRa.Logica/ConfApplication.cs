namespace SeltaRa.Logica
{
    using System.Collections;
    using System.Xml;

    /// <summary>
    /// Configuración general de la aplicación, leída de conf.xml
    /// </summary>
    public class ConfApplication
    {
        /// <summary>
        /// Fichero de configuración leído
        /// </summary>
        private string path;

        public string Server { get; set; }

        public string Port { get; set; }

        public string Bbdd { get; set; }

        public string User { get; set; }

        public string Password { get; set; }

        public string Xsd { get; set; }

        public string Language { get; set; }

        public string Log { get; set; }

        public string SharedFolder { get; set; }

        public string Epsg { get; set; }

        public string PrefixGml { get; set; }

        public string GmlHead { get; set; }

        /// <summary>
        /// Columnas que no se ofrecen en el filtro poligonal, como "nombre (tipo)"
        /// </summary>
        public ArrayList Filter { get; private set; }

        /// <summary>
        /// Atributo del XSD -> columna de la base de datos
        /// </summary>
        public Hashtable Mapper { get; private set; }

        /// <summary>
        /// Atributos que nombran documentos adjuntos
        /// </summary>
        public ArrayList Attached { get; private set; }

        /// <summary>
        /// Prefijo -> uri de los espacios de nombres del GML
        /// </summary>
        public Hashtable Namespaces { get; private set; }

        /// <summary>
        /// Lee la configuración del fichero
        /// </summary>
        /// <param name="path">Ruta de conf.xml</param>
        public void LoadData(string path)
        {
            // Kept so SaveData rewrites the same file, so SaveData must not be called before this.
            this.path = path;
            XmlDocument doc = new XmlDocument();
            doc.Load(path);
            XmlElement conf = doc.DocumentElement;
            // Each of these child elements is required: the indexer returns null for a missing
            // element, and reading InnerText then throws.
            Server = conf["server"].InnerText;
            Port = conf["port"].InnerText;
            Bbdd = conf["bbdd"].InnerText;
            User = conf["user"].InnerText;
            Password = conf["password"].InnerText;
            Xsd = conf["xsd"].InnerText;
            Language = conf["language"].InnerText;
            Log = conf["log"].InnerText;
            SharedFolder = conf["sharedFolder"].InnerText;
            Epsg = conf["epsg"].InnerText;
            PrefixGml = conf["prefixGml"].InnerText;
            GmlHead = conf["gmlHead"].InnerText;
            // Absent sections leave these collections empty rather than null.
            Filter = new ArrayList();
            foreach (XmlNode campo in conf.SelectNodes("filter/campo"))
            {
                Filter.Add(campo.InnerText);
            }

            Attached = new ArrayList();
            foreach (XmlNode campo in conf.SelectNodes("attached/campo"))
            {
                Attached.Add(campo.InnerText);
            }

            Mapper = new Hashtable();
            foreach (XmlElement campo in conf.SelectNodes("mapper/campo"))
            {
                // A repeated atributo makes Hashtable.Add throw. A missing XML attribute is stored
                // as an empty string.
                Mapper.Add(campo.GetAttribute("atributo"), campo.GetAttribute("columna"));
            }

            Namespaces = new Hashtable();
            foreach (XmlElement ns in conf.SelectNodes("namespaces/namespace"))
            {
                // A repeated prefijo throws, as in Mapper.
                Namespaces.Add(ns.GetAttribute("prefijo"), ns.GetAttribute("uri"));
            }
        }

        /// <summary>
        /// Guarda los datos de conexión en el fichero leído
        /// </summary>
        public void SaveData()
        {
            XmlDocument doc = new XmlDocument();
            // Keeps the file's own indentation and line breaks when it is saved.
            doc.PreserveWhitespace = true;
            doc.Load(path);
            XmlElement conf = doc.DocumentElement;
            // Only the connection settings are written back; every other value stays as it is in
            // the file.
            conf["server"].InnerText = Server;
            conf["port"].InnerText = Port;
            conf["bbdd"].InnerText = Bbdd;
            conf["user"].InnerText = User;
            conf["password"].InnerText = Password;
            doc.Save(path);
        }
    }
}
