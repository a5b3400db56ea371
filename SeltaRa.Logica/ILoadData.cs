namespace SeltaRa.Logica
{
    /// <summary>
    /// Interfaz para actualizar la carga de datos en la tabla
    /// </summary>
    public interface ILoadData
    {
        /// <summary>
        /// Carga de datos en la tabla
        /// </summary>
        void LoadedData(int index, int total, object data, string message);
    }
}
