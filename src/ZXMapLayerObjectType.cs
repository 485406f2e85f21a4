namespace ZX.Data.View
{
    /// <summary>
    /// A cell code of the map's objects layer, as the save stores it.
    /// </summary>
    public enum ZXMapLayerObjectType : uint
    {
    }
}
