namespace SeltaRa.Logica
{
    /// <summary>
    /// Interfaz para actualizar el control que cargar los datos en las tablas
    /// </summary>
    public interface IExportedData
    {
        /// <summary>
        /// Carga de datos en la tabla
        /// </summary>
        void ExportedData(int index, int total, object data, string message);
    }
}
