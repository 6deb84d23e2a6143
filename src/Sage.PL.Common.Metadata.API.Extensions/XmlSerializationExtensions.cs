/*
 * Converts a value to XML text and back with XmlSerializer for the static type T, so reading needs
 * the same T that writing used.
 */
using System.IO;
using System.Xml.Serialization;

namespace Sage.PL.Common.Metadata.API.Extensions
{
    public static class XmlSerializationExtensions
    {
        public static string ToXml<T>(this T value)
        {
            using (var writer = new StringWriter())
            {
                new XmlSerializer(typeof(T)).Serialize(writer, value);
                // The text comes from a StringWriter, so its XML declaration names UTF-16.
                return writer.ToString();
            }
        }

        public static T FromXml<T>(this string xml)
        {
            using (var reader = new StringReader(xml))
            {
                return (T)new XmlSerializer(typeof(T)).Deserialize(reader);
            }
        }
    }
}
