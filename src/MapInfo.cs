using DXVision.Serialization.Core;
using System.Collections.Generic;
using System.Drawing;

namespace ZX.Data.View
{
    /// <summary>
    /// The map of a save: its cell layers, oil sources, entities, command center and events.
    /// </summary>
    public class MapInfo
    {
        public int NCells;
        public ZXMapLayerTerrainType[,] LayerTerrain;
        public ZXMapLayerObjectType[,] LayerObjects;
        public ZXMapLayerRoad[,] LayerRoads;
        public ZXMapLayerZombies[,] LayerZombies;
        /// <summary>
        /// The resource cells of LevelState\SerTerrainResourceCells.
        /// </summary>
        public int[,] TerrainResourceType;
        public List<ComplexProperty> OilSource;
        /// <summary>
        /// A clone of the first oil source, to place new ones from.
        /// </summary>
        public ComplexProperty OilSourceTemplete;
        public List<EntityInfo> EntitySource;
        public Point CommandCenterCell;
        public List<EventInfo> EventList;
    }
}
