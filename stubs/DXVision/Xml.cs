// Stand-in for the game engine's DXVision library, which is not here: reads and writes the property
// tree in the XML form of a save's Data entry. A property's type is written only where it differs
// from the one its place implies (a collection's elementType, a dictionary's keyType and valueType).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using DXVision.Serialization.Advanced.Serializing;
using DXVision.Serialization.Advanced.Xml;
using DXVision.Serialization.Core;

namespace DXVision.Serialization.Advanced
{
    public class DefaultXmlReader
    {
        private readonly ITypeNameConverter _typeNames;
        private readonly ISimpleValueConverter _values;
        internal readonly XmlReaderSettings Settings;

        public DefaultXmlReader(ITypeNameConverter typeNameConverter, ISimpleValueConverter valueConverter, XmlReaderSettings settings)
        {
            _typeNames = typeNameConverter;
            _values = valueConverter;
            Settings = settings;
        }

        internal Property ReadProperty(XElement e, Type impliedType)
        {
            string name = (string)e.Attribute("name");
            Type type = ReadType(e, "type") ?? impliedType;
            switch (e.Name.LocalName)
            {
                case "Simple":
                    return new SimpleProperty(name, type) { Value = _values.ConvertFromString((string)e.Attribute("value"), type) };
                case "Null":
                    return new NullProperty(name, type);
                case "SingleArray":
                    var array = new SingleDimensionalArrayProperty(name, type) { ElementType = ReadType(e, "elementType") };
                    array.Items.AddRange(Children(e, "Items").Select(item => ReadProperty(item, array.ElementType)));
                    return array;
                case "Collection":
                    var collection = new CollectionProperty(name, type) { ElementType = ReadType(e, "elementType") };
                    collection.Items.AddRange(Children(e, "Items").Select(item => ReadProperty(item, collection.ElementType)));
                    return ReadProperties(e, collection);
                case "Dictionary":
                    var dictionary = new DictionaryProperty(name, type) { KeyType = ReadType(e, "keyType"), ValueType = ReadType(e, "valueType") };
                    foreach (XElement item in Children(e, "Items"))
                    {
                        XElement[] pair = item.Elements().ToArray();
                        dictionary.Items.Add(new KeyValuePair<Property, Property>(
                            ReadProperty(pair[0], dictionary.KeyType), ReadProperty(pair[1], dictionary.ValueType)));
                    }
                    return ReadProperties(e, dictionary);
                default:
                    return ReadProperties(e, new ComplexProperty(name, type));
            }
        }

        private ComplexProperty ReadProperties(XElement e, ComplexProperty p)
        {
            p.Properties.AddRange(Children(e, "Properties").Select(child => ReadProperty(child, null)));
            return p;
        }

        private static IEnumerable<XElement> Children(XElement e, string list) => e.Elements(list).Elements();

        private Type ReadType(XElement e, string attribute)
        {
            string typeName = (string)e.Attribute(attribute);
            return typeName == null ? null : _typeNames.ConvertToType(typeName);
        }
    }

    public class DefaultXmlWriter
    {
        private readonly ITypeNameConverter _typeNames;
        private readonly ISimpleValueConverter _values;
        internal readonly XmlWriterSettings Settings;

        public DefaultXmlWriter(ITypeNameConverter typeNameConverter, ISimpleValueConverter valueConverter, XmlWriterSettings settings)
        {
            _typeNames = typeNameConverter;
            _values = valueConverter;
            Settings = settings;
        }

        internal void WriteProperty(XmlWriter xml, Property p, Type impliedType)
        {
            xml.WriteStartElement(p is SimpleProperty ? "Simple" : p is NullProperty ? "Null" : p is SingleDimensionalArrayProperty ? "SingleArray"
                : p is CollectionProperty ? "Collection" : p is DictionaryProperty ? "Dictionary" : "Complex");
            if (p.Name != null)
                xml.WriteAttributeString("name", p.Name);
            if (p.Type != impliedType)
                WriteType(xml, "type", p.Type);
            switch (p)
            {
                case SimpleProperty simple:
                    string value = _values.ConvertToString(simple.Value);
                    if (value != null)
                        xml.WriteAttributeString("value", value);
                    break;
                case SingleDimensionalArrayProperty array:
                    WriteType(xml, "elementType", array.ElementType);
                    WriteList(xml, "Items", array.Items, array.ElementType);
                    break;
                case CollectionProperty collection:
                    WriteType(xml, "elementType", collection.ElementType);
                    WriteList(xml, "Properties", collection.Properties, null);
                    WriteList(xml, "Items", collection.Items, collection.ElementType);
                    break;
                case DictionaryProperty dictionary:
                    WriteType(xml, "keyType", dictionary.KeyType);
                    WriteType(xml, "valueType", dictionary.ValueType);
                    WriteList(xml, "Properties", dictionary.Properties, null);
                    xml.WriteStartElement("Items");
                    foreach (var item in dictionary.Items)
                    {
                        xml.WriteStartElement("Item");
                        WriteProperty(xml, item.Key, dictionary.KeyType);
                        WriteProperty(xml, item.Value, dictionary.ValueType);
                        xml.WriteEndElement();
                    }
                    xml.WriteEndElement();
                    break;
                case ComplexProperty complex:
                    WriteList(xml, "Properties", complex.Properties, null);
                    break;
            }
            xml.WriteEndElement();
        }

        /// <summary>
        /// An empty Properties list is left out; an Items list is always written.
        /// </summary>
        private void WriteList(XmlWriter xml, string list, List<Property> items, Type impliedType)
        {
            if (items.Count == 0 && list == "Properties")
                return;
            xml.WriteStartElement(list);
            foreach (Property item in items)
                WriteProperty(xml, item, impliedType);
            xml.WriteEndElement();
        }

        private void WriteType(XmlWriter xml, string attribute, Type type)
        {
            if (type != null)
                xml.WriteAttributeString(attribute, _typeNames.ConvertToTypeName(type));
        }
    }

    /// <summary>
    /// Reads one property tree from each stream it is opened on.
    /// </summary>
    public class XmlPropertyDeserializer
    {
        private readonly DefaultXmlReader _reader;
        private XmlReader _xml;

        public XmlPropertyDeserializer(DefaultXmlReader reader)
        {
            _reader = reader;
        }

        public void Open(Stream stream) => _xml = XmlReader.Create(stream, _reader.Settings);

        public Property Deserialize() => _reader.ReadProperty(XElement.Load(_xml), null);

        public void Close()
        {
            _xml.Close();
            _xml = null;
        }
    }

    /// <summary>
    /// Writes one property tree to each stream it is opened on; the stream stays open.
    /// </summary>
    public class XmlPropertySerializer
    {
        private readonly DefaultXmlWriter _writer;
        private XmlWriter _xml;

        public XmlPropertySerializer(DefaultXmlWriter writer)
        {
            _writer = writer;
        }

        public void Open(Stream stream) => _xml = XmlWriter.Create(stream, _writer.Settings);

        public void Serialize(Property property) => _writer.WriteProperty(_xml, property, null);

        public void Close()
        {
            _xml.Close();
            _xml = null;
        }
    }
}
