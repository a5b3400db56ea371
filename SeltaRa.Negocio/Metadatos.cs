/*
 * Header fields of a GML file, read and written as text by Gml. Any of them may be null.
 */
namespace SeltaRa.Negocio
{
    public class Metadatos
    {

        public string Expediente { get; set; }

        public string Fecha { get; set; }

        public string Proveedor { get; set; }

        public string Titulo { get; set; }

        public string Descripcion { get; set; }
    }
}
