namespace SeltaRa.Logica
{
    using System;
    using System.IO;

    /// <summary>
    /// Log de la aplicación: una vez abierto, cada mensaje se añade al fichero Path
    /// </summary>
    public class Logger
    {
        /// <summary>
        /// There is one shared instance, and writing stays off until Open is called.
        /// </summary>
        private static Logger instance = new Logger();

        private bool abierto;

        /// <summary>
        /// Fichero de log
        /// </summary>
        public static string Path { get; set; }

        public static Logger Instance
        {
            get { return instance; }
        }

        public void Open()
        {
            abierto = true;
        }

        public void Write(string message)
        {
            if (abierto)
            {
                // Path must be set before the first write. Each call opens the file, appends one
                // timestamped, trimmed line and closes it again.
                File.AppendAllText(Path, DateTime.Now.ToString("s") + " " + message.Trim() + Environment.NewLine);
            }
        }
    }
}
