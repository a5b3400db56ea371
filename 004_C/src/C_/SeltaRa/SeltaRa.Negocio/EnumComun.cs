namespace SeltaRa.Negocio
{
    public enum TiposEdicion
    {
        String,
        Integer,
        Double,
        Combo
    }

    public enum TiposGeometria
    {
        Punto,
        Linea,
        Area
    }
}
