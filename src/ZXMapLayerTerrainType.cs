namespace ZX.Data.View
{
    /// <summary>
    /// A cell code of the map's terrain layer, as the save stores it.
    /// </summary>
    public enum ZXMapLayerTerrainType : uint
    {
    }
}
