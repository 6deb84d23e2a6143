/*
 * Converts between element text and typed values using invariant culture, nullable unwrapping, and
 * XML forms for bool and DateTime.
 */
using System;
using System.Globalization;
using System.Xml;

namespace Sage.PL.Common.Metadata.API.DTO
{
    /// <summary>Converts values to and from the text of form data elements.</summary>
    public static class ValueConverter
    {
        public static object FromString(string text, Type type)
        {
            // Null or empty text gives null for a null type, reference types and nullable types,
            // and the default for other value types (for example, 0 for int or false for bool).
            if (string.IsNullOrEmpty(text))
            {
                return type == null || !type.IsValueType || Nullable.GetUnderlyingType(type) != null
                    ? null
                    : Activator.CreateInstance(type);
            }

            // Nullable types convert to their underlying type. Enums parse by exact name or by
            // number. Bool parses by XML rules after lowercasing, so "TRUE" and "1" both give
            // true. Other types go through Convert.ChangeType, which throws on text it cannot
            // read.
            var target = type == null ? typeof(string) : Nullable.GetUnderlyingType(type) ?? type;
            if (target == typeof(string) || target == typeof(object))
                return text;
            if (target.IsEnum)
                return Enum.Parse(target, text);
            if (target == typeof(bool))
                return XmlConvert.ToBoolean(text.ToLowerInvariant());
            if (target == typeof(DateTime))
                return DateTime.Parse(text, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind);
            if (target == typeof(Guid))
                return Guid.Parse(text);
            return Convert.ChangeType(text, target, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Null becomes an empty string, which FromString reads back as null or the default. The
        /// DateTime case must come before IFormattable because DateTime is also IFormattable; it
        /// keeps its Kind in round-trip form. Numbers use invariant culture, so 1.5 gives "1.5",
        /// not "1,5".
        /// </summary>
        public static string ToString(object value)
        {
            switch (value)
            {
                case null:
                    return string.Empty;
                case bool b:
                    return b ? "true" : "false";
                case DateTime d:
                    return XmlConvert.ToString(d, XmlDateTimeSerializationMode.RoundtripKind);
                case IFormattable f:
                    return f.ToString(null, CultureInfo.InvariantCulture);
                default:
                    return value.ToString();
            }
        }
    }
}
