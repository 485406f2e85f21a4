using DXVision.Serialization.Advanced;
using DXVision.Serialization.Core;

namespace ZX.Data.View
{
    /// <summary>
    /// One deserializer and one serializer on SaveHelper's shared reader and writer.
    /// </summary>
    public class TestCore
    {
        public XmlPropertyDeserializer _deserializer = new XmlPropertyDeserializer(SaveHelper.reader);
        public XmlPropertySerializer _serializer = new XmlPropertySerializer(SaveHelper.writer);

        /// <summary>
        /// Reads the tree from the stream the deserializer is open on.
        /// </summary>
        public Property Deserialize()
        {
            return _deserializer.Deserialize();
        }

        /// <summary>
        /// Writes the tree to the stream the serializer is open on.
        /// </summary>
        public void Serialize(Property property)
        {
            _serializer.Serialize(property);
        }
    }
}
