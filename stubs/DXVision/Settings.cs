// Stand-in for the game engine's DXVision library, which is not here: the serializer's settings and
// the converters that turn type names and simple values into text and back.
using System;
using System.Collections.Concurrent;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Reflection.Emit;
using System.Text;
using DXVision.Serialization.Advanced.Serializing;
using DXVision.Serialization.Advanced.Xml;

namespace DXVision.Serialization
{
    public class SharpSerializerXmlSettings
    {
        public XmlAdvancedSettings AdvancedSettings { get; } = new XmlAdvancedSettings();

        public CultureInfo Culture { get; set; } = CultureInfo.InvariantCulture;

        public Encoding Encoding { get; set; } = Encoding.UTF8;

        public bool IncludeAssemblyVersionInTypeName { get; set; }

        public bool IncludeCultureInTypeName { get; set; }

        public bool IncludePublicKeyTokenInTypeName { get; set; }
    }

    /// <summary>
    /// Converters that replace the defaults; null leaves the default in force.
    /// </summary>
    public class XmlAdvancedSettings
    {
        public ISimpleValueConverter SimpleValueConverter { get; set; }

        public ITypeNameConverter TypeNameConverter { get; set; }
    }
}

namespace DXVision.Serialization.Advanced.Serializing
{
    public interface ITypeNameConverter
    {
        string ConvertToTypeName(Type type);

        Type ConvertToType(string typeName);
    }
}

namespace DXVision.Serialization.Advanced.Xml
{
    public interface ISimpleValueConverter
    {
        string ConvertToString(object value);

        object ConvertFromString(string text, Type type);
    }
}

namespace DXVision.Serialization.Advanced
{
    public class TypeNameConverter : ITypeNameConverter
    {
        private readonly bool _version, _culture, _publicKeyToken;
        private readonly ConcurrentDictionary<string, Type> _types = new ConcurrentDictionary<string, Type>();
        // The name each type was read under, so that it is written back the same.
        private readonly ConcurrentDictionary<Type, string> _names = new ConcurrentDictionary<Type, string>();

        public TypeNameConverter(bool includeAssemblyVersion, bool includeCulture, bool includePublicKeyToken)
        {
            _version = includeAssemblyVersion;
            _culture = includeCulture;
            _publicKeyToken = includePublicKeyToken;
        }

        public Type ConvertToType(string typeName)
        {
            return _types.GetOrAdd(typeName, name =>
            {
                Type type = Type.GetType(name, false) ?? Placeholder(name);
                _names.TryAdd(type, name);
                return type;
            });
        }

        public string ConvertToTypeName(Type type)
        {
            if (_names.TryGetValue(type, out string name))
                return name;
            return string.Join(", ", type.AssemblyQualifiedName.Split(", ").Where(part =>
                (_version || !part.StartsWith("Version=")) && (_culture || !part.StartsWith("Culture="))
                && (_publicKeyToken || !part.StartsWith("PublicKeyToken="))));
        }

        /// <summary>
        /// A type that does not load here (the game's own classes) is stood for by an empty type
        /// with the same namespace, name and assembly name.
        /// </summary>
        private static Type Placeholder(string typeName)
        {
            string[] parts = typeName.Split(',');
            string assembly = parts.Length > 1 ? parts[1].Trim() : "Placeholders";
            return AssemblyBuilder.DefineDynamicAssembly(new AssemblyName(assembly), AssemblyBuilderAccess.Run)
                .DefineDynamicModule(assembly).DefineType(parts[0].Trim(), TypeAttributes.Public).CreateType();
        }
    }

    /// <summary>
    /// Simple values as text: numbers, bool, string and enums in the given culture, byte[] as
    /// base64, and System.Drawing points and sizes as "x;y". Other types stay text.
    /// </summary>
    public class SimpleValueConverter : ISimpleValueConverter
    {
        private readonly CultureInfo _culture;

        public SimpleValueConverter(CultureInfo culture)
        {
            _culture = culture;
        }

        public string ConvertToString(object value)
        {
            switch (value)
            {
                case byte[] bytes: return Convert.ToBase64String(bytes);
                case Point p: return string.Format(_culture, "{0};{1}", p.X, p.Y);
                case PointF p: return string.Format(_culture, "{0};{1}", p.X, p.Y);
                case Size s: return string.Format(_culture, "{0};{1}", s.Width, s.Height);
                case SizeF s: return string.Format(_culture, "{0};{1}", s.Width, s.Height);
                case IConvertible c: return c.ToString(_culture);
                default: return value?.ToString();
            }
        }

        public object ConvertFromString(string text, Type type)
        {
            if (text == null || type == null)
                return text;
            if (type == typeof(byte[]))
                return Convert.FromBase64String(text);
            if (type.IsEnum)
                return Enum.Parse(type, text);
            if (type == typeof(Point) || type == typeof(PointF) || type == typeof(Size) || type == typeof(SizeF))
            {
                float[] xy = text.Split(';').Select(s => float.Parse(s, _culture)).ToArray();
                if (type == typeof(Point)) return new Point((int)xy[0], (int)xy[1]);
                if (type == typeof(PointF)) return new PointF(xy[0], xy[1]);
                if (type == typeof(Size)) return new Size((int)xy[0], (int)xy[1]);
                return new SizeF(xy[0], xy[1]);
            }
            if (typeof(IConvertible).IsAssignableFrom(type))
                return Convert.ChangeType(text, type, _culture);
            return text;
        }
    }
}
