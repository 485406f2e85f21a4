using DXVision.Serialization.Core;
using System.Drawing;

namespace ZX.Data.View
{
    /// <summary>
    /// One entity of LevelState\LevelEntities.
    /// </summary>
    public class EntityInfo
    {
        /// <summary>
        /// The entity's type name.
        /// </summary>
        public string Name;
        /// <summary>
        /// The 0-based position in LevelEntities.
        /// </summary>
        public string Key;
        public bool Visible;
        public RectangleF Rect;
        public ComplexProperty Property;
    }
}
