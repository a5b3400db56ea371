/*
 * Defines attribute edit types and the point, line and area geometry kinds.
 */
namespace SeltaRa.Negocio
{
    public enum TiposEdicion
    {
        String,
        Integer,
        Double,
        Combo,
        Global,
        Boolean
    }

    public enum TiposGeometria
    {
        Punto,
        Linea,
        Area
    }
}
