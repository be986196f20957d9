using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Serialization;

namespace Welneza.Rpc.Xml
{
    public static class XmlSerializerHelper
    {
        public static T Deserialize<T>(TextReader reader)
        {
            return (T)new XmlSerializer(typeof(T)).Deserialize(reader);
        }

        /// <summary>
        /// The member whose XmlEnum name, else whose own name, is the value; defaultValue for
        /// null or unknown text.
        /// </summary>
        public static T XmlToEnum<T>(string value, T defaultValue) where T : struct
        {
            var fields = typeof(T).GetFields(BindingFlags.Public | BindingFlags.Static);
            var field = fields.FirstOrDefault(f => f.GetCustomAttribute<XmlEnumAttribute>()?.Name == value) ??
                        fields.FirstOrDefault(f => f.Name == value);
            return value == null || field == null ? defaultValue : (T)field.GetValue(null);
        }

        /// <summary>
        /// The value's XmlEnum name, else its own name.
        /// </summary>
        public static string EnumToXml(Enum value)
        {
            var name = value.ToString();
            return value.GetType().GetField(name)?.GetCustomAttribute<XmlEnumAttribute>()?.Name ?? name;
        }
    }
}
