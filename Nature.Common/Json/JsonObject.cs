using System;
using System.Collections.Generic;
using System.Text;

namespace Nature.Common.Json
{
    /// <summary>
    /// Keyed JSON object. Keys keep insertion order in practice, so output key order follows the
    /// order of setAttribute calls.
    /// </summary>
    public partial class JsonObject
    {
        protected Dictionary<string, Object> attributes;

        public Dictionary<string, Object> Attributes
        {
            get { return attributes; }
            set { attributes = value; }
        }

        public JsonObject()
        {
            attributes = new Dictionary<string, Object>();
        }

        /// <summary>
        /// the object starts with the attributes of the JSON object text (empty for no text).
        /// </summary>
        public JsonObject(String text)
        {
            attributes = String.IsNullOrEmpty(text) ? new Dictionary<string, Object>() : ((JsonObject)JsonTextParser.ParseText(text)).attributes;
        }

        public int Count
        {
            get
            {
                return attributes.Count;
            }
        }
        public Dictionary<string, Object>.KeyCollection Keys
        {
            get
            {
                return attributes.Keys;
            }
        }
        public Dictionary<string, Object>.ValueCollection Values
        {
            get
            {
                return attributes.Values;
            }
        }
        /** whether this JsonObject contains the allocated key
         * @param key
         * @return
         */
        public bool ContainsKey(string key)
        {
            return (attributes.ContainsKey(key));
        }

        /** set the attribute,which Key is "key"and type is String value
         * @param key
         * @param value
         */
        public void setAttribute(string key, string value)
        {
            // The typed overloads overwrite an existing key. The object overload uses Add and
            // throws on a duplicate key.
            if (attributes.ContainsKey(key))
            {
                attributes[key] = value;
            }
            else
            {
                attributes.Add(key, value);
            }
        }

        /** set the attributes,which Key is "key"and type is boolean value
         * @param key
         * @param value
         */
        public void setAttribute(string key, bool value)
        {
            if (attributes.ContainsKey(key))
            {
                attributes[key] = value;
            }
            else
            {
                attributes.Add(key, value);
            }
        }

        /** set the attributes,which Key is "key" and type is double value
         * @param key
         * @param value
         */
        public void setAttribute(string key, double value)
        {
            if (attributes.ContainsKey(key))
            {
                attributes[key] = value;
            }
            else
            {
                attributes.Add(key, value);
            }
        }

        /** set the attributes,which Key is "key" and type is JsonObject value
         * @param key
         * @param value
         */
		public void setAttribute(string key,JsonObject value)
		{
            if (attributes.ContainsKey(key))
            {
                attributes[key] = value;
            }
            else
            {
                attributes.Add(key, value);
            }
		}

        /** set the attributes, which Key is "key" and type is JsonObject[] value
         * @param key
         * @param array
         */
        public void setAttribute(string key, JsonObject[] array)
        {
            if (attributes.ContainsKey(key))
            {
                attributes[key] = array;
            }
            else
            {
                attributes.Add(key, array);
            }
        }

        /** set the attributes, which Key is "key" and type is DateTime value
         * @param key
         * @param time
         */
        public void setAttribute(string key, DateTime time)
        {
            if (attributes.ContainsKey(key))
            {
                attributes[key] = time;
            }
            else
            {
                attributes.Add(key, time);
            }
        }

        /** set the attributes,which Key is "key" and type is allocated Object value(just using type-infer)
         * @param key
         * @param value
         */
        public void setAttribute(string key, Object value)
        {

            // Null throws NullReferenceException here. An int value binds to the double overload
            // at compile time, so this path is reached only by arguments typed as object.
            switch (value.GetType().ToString())
            {
                case "System.String":
                case "System.Double":
                case "System.Boolean":
                case "System.DateTime":
                case "System.Collections.Generic.List`1[Nature.Common.Json.JsonObject]":
                case "System.Collections.Generic.List`1[System.String]":
                case "Nature.Common.Json.JsonObject[]":
                case "Nature.Common.Json.JsonArray":
                case "Nature.Common.Json.JsonObject":
                    attributes.Add(key, value);
                    break;
                case "System.Decimal":
                    attributes[key] = value;
                    break;
                default:
                    throw new FormatException("JsonObject:setAttribute  illegal type of Attribute! " + value.GetType().ToString());
            }
        }

        /** get the Attribute by key
         * @param key
         * @return
         */
        public Object getAttribute(string key)
        {
            // A missing key throws KeyNotFoundException rather than returning null.
            return (attributes[key]);
        }

        /** remove the Attribute by key
         * @param key
         */
        public void removeAttribute(string key)
        {
            attributes.Remove(key);
        }

        /**  get the string with readly-to-use JSON format
         *
         * @see java.lang.String#toString()
         */

        public override string ToString()
        {
            StringBuilder sbJson = new StringBuilder();
            // An object with no attributes serialises as the bare token null, not {}.
            if (attributes.Count == 0)
                return ("null");
            sbJson.Append("{");
            int number = 0;
            foreach (object key in attributes.Keys)
            {
                if (number > 0)
                    sbJson.Append(",");

                sbJson.Append(JsonUtil.attributeToString(key.ToString(), attributes[key.ToString()]));
                number++;
            }
            // The closing brace is followed by two spaces, which JSON parsers ignore as
            // whitespace.
            sbJson.Append("}  ");
            return (sbJson.ToString());
        }

    }
}
