namespace ZX.Data.View
{
    /// <summary>
    /// A cell code of the map's zombies layer, as the save stores it.
    /// </summary>
    public enum ZXMapLayerZombies : uint
    {
    }
}
