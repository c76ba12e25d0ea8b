/*
 * Writes JSON text. EscapeString quotes a string. ValueToString picks a representation from the
 * runtime type and recurses through JsonObjectArrayToString for lists of objects.
 * attributeToString joins a quoted key to a written value. JsonObject and JsonArray values are
 * written by their own ToString.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace Nature.Common.Json
{
    /// <summary>
    /// JSON 文本的辅助方法。
    /// </summary>
    public class JsonUtil
    {
        /// <summary>
        /// 表示成功的应答
        /// </summary>
        public const string JSONTRUE = "{success:true}";
        /// <summary>
        /// 表示失败的应答
        /// </summary>
        public const string JSONFALSE = "{success:false}";

        /// <summary>
        /// 把字符串写成带双引号的 JSON 字符串，转义引号、反斜杠与控制字符。
        /// </summary>
        public static string EscapeString(string value)
        {
            // A null value throws here.
            StringBuilder sb = new StringBuilder(value.Length + 2);
            sb.Append('"');
            foreach (char c in value)
            {
                switch (c)
                {
                    case '"': sb.Append("\\\""); break;
                    case '\\': sb.Append("\\\\"); break;
                    case '\n': sb.Append("\\n"); break;
                    case '\r': sb.Append("\\r"); break;
                    case '\t': sb.Append("\\t"); break;
                    case '\b': sb.Append("\\b"); break;
                    case '\f': sb.Append("\\f"); break;
                    default:
                        if (c < 0x20)
                        {
                            sb.Append("\\u").Append(((int)c).ToString("x4"));
                        }
                        else
                        {
                            sb.Append(c);
                        }
                        break;
                }
            }
            sb.Append('"');
            return sb.ToString();
        }

        /// <summary>
        /// JsonObject 数组（或列表）写成 JSON 数组。
        /// </summary>
        public static string JsonObjectArrayToString(IEnumerable<JsonObject> array)
        {
            StringBuilder sb = new StringBuilder("[");
            foreach (JsonObject item in array)
            {
                // A length above 1 means an item already follows the "[", so a comma is written
                // before every item but the first. An empty sequence gives "[]".
                if (sb.Length > 1)
                {
                    sb.Append(',');
                }
                sb.Append(ValueToString(item));
            }
            sb.Append(']');
            return sb.ToString();
        }

        /// <summary>
        /// 一个属性写成 "key":value。
        /// </summary>
        public static string attributeToString(string key, object value)
        {
            return EscapeString(key) + ":" + ValueToString(value);
        }

        private static string ValueToString(object value)
        {
            if (value == null)
            {
                return "null";
            }
            if (value is string)
            {
                return EscapeString((string)value);
            }
            if (value is bool)
            {
                return (bool)value ? "true" : "false";
            }
            if (value is DateTime)
            {
                // Dates are written as quoted local time in the pattern yyyy-MM-dd HH:mm:ss, with
                // no zone.
                return EscapeString(((DateTime)value).ToString("yyyy-MM-dd HH:mm:ss"));
            }
            // Lists of JsonObject are matched before the single JsonObject check.
            if (value is IEnumerable<JsonObject>)
            {
                return JsonObjectArrayToString((IEnumerable<JsonObject>)value);
            }
            if (value is IEnumerable<string>)
            {
                // For example, a list {"a","b"} becomes ["a","b"]. A null element throws in
                // EscapeString.
                return "[" + string.Join(",", new List<string>((IEnumerable<string>)value).ConvertAll(EscapeString)) + "]";
            }
            if (value is JsonObject || value is JsonArray)
            {
                return value.ToString();
            }
            if (value is double || value is float || value is decimal || value is int || value is long
                || value is short || value is byte || value is uint || value is ulong || value is ushort || value is sbyte)
            {
                // The invariant culture keeps '.' as the decimal mark, for example 1.5 → 1.5 even
                // under a culture that writes 1,5.
                return Convert.ToString(value, CultureInfo.InvariantCulture);
            }
            // Any other type is written as a quoted ToString(). This includes enums, which come
            // out as quoted member names.
            return EscapeString(value.ToString());
        }
    }
}
