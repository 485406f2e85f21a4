namespace ZX.Data.View
{
    /// <summary>
    /// A cell code of the map's roads layer, as the save stores it.
    /// </summary>
    public enum ZXMapLayerRoad : uint
    {
    }
}
