// Stand-in for the game engine's DXVision library, which is not here: the property tree that its
// serializer reads from and writes to a save's Data entry.
using System;
using System.Collections.Generic;

namespace DXVision.Serialization.Core
{
    public abstract class Property
    {
        protected Property(string name, Type type)
        {
            Name = name;
            Type = type;
        }

        public string Name { get; set; }

        public Type Type { get; set; }
    }

    public class SimpleProperty : Property
    {
        public SimpleProperty(string name, Type type) : base(name, type) { }

        public object Value { get; set; }

        public override string ToString() => $"{Value}";
    }

    public class NullProperty : Property
    {
        public NullProperty(string name, Type type) : base(name, type) { }
    }

    public class ComplexProperty : Property
    {
        public ComplexProperty(string name, Type type) : base(name, type) { }

        public List<Property> Properties { get; } = new List<Property>();
    }

    public class CollectionProperty : ComplexProperty
    {
        public CollectionProperty(string name, Type type) : base(name, type) { }

        public Type ElementType { get; set; }

        public List<Property> Items { get; } = new List<Property>();
    }

    public class DictionaryProperty : ComplexProperty
    {
        public DictionaryProperty(string name, Type type) : base(name, type) { }

        public Type KeyType { get; set; }

        public Type ValueType { get; set; }

        public List<KeyValuePair<Property, Property>> Items { get; } = new List<KeyValuePair<Property, Property>>();
    }

    public class SingleDimensionalArrayProperty : Property
    {
        public SingleDimensionalArrayProperty(string name, Type type) : base(name, type) { }

        public Type ElementType { get; set; }

        public List<Property> Items { get; } = new List<Property>();
    }

    /// <summary>
    /// Not in the save format; only named so that a caller can tell the kinds apart.
    /// </summary>
    public class MultiDimensionalArrayProperty : Property
    {
        public MultiDimensionalArrayProperty(string name, Type type) : base(name, type) { }
    }
}
