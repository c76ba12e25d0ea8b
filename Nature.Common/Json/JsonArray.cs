using System;
using System.Collections.Generic;
using System.Text;
using System.Collections;

namespace Nature.Common.Json
{
    /// <summary>
    /// JSON 数组，写成如 ["125585","test"] 的文本；Add(object value) 只收 string、double、bool、decimal、JsonObject、JsonObject[] 与 JsonArray。
    /// </summary>
    [Obsolete]
    public class JsonArray
    {
        private ArrayList array;

        public JsonArray()
        {
            array = new ArrayList();
        }
        
        public ArrayList Items
        {
            get
            {
                return array;
            }
        }
        /** add a String value toallocated JsonArray ,just using type-infer
	 * @param value
	 */
        public void Add(string value)
        {
            this.Items.Add(value);
        }

        /** add a double value toallocated JsonArray ,just using type-infer
         * @param value
         */
        public void Add(double value)
        {
            this.Items.Add(value);
        }
        /** add a bool value toallocated JsonArray ,just using type-infer
         * @param value
         */
        public void Add(bool value)
        {
            this.Items.Add(value);
        }

        /** add a JsonObject value toallocated JsonArray ,just using type-infer
         * @param value
         */
        public void Add(JsonObject value)
        {
            this.Items.Add(value);
        }

        /** add a JsonArray value toallocated JsonArray ,just using type-infer
         * @param value
         */
        public void Add(JsonArray value)
        {
            this.Items.Add(value);
        }

        /** add an object value toallocated JsonArray ,just using type-infer
         * @param value
         */
        public void Add(object value)
        {
            // The switch matches on full type names, so subclasses of JsonObject or JsonArray, as
            // well as int values, are rejected.
            switch (value.GetType().ToString())
            {
                case "System.String":
                case "System.Double":
                case "System.Boolean":
                case "Nature.Common.Json.JsonObject[]":
                case "Nature.Common.Json.JsonArray":
                case "Nature.Common.Json.JsonObject":
                case "System.Decimal":
                    this.Items.Add(value);
                    break;
                default:
                    throw new FormatException("JsonArray:Add  illegal type of value! " + value.GetType().ToString());
            }
        }

        /** insert a value into allocated JsonArray at the specified index Position,just using type-infer
         * @param index
         * @param value
         */
        public void Insert(int index, object value)
        {
            // Insert and the typed Add overloads skip the type check; at ToString time an unlisted
            // type falls to the default branch and is written as an escaped string.
            this.Items.Insert(index, value);
        }

        /** remove the value from allocated JsonArray
         * @param value
         */
        public void Remove(object value)
        {
            this.Items.Remove(value);
        }

        /** remove the value from allocated JsonArray at the specified index
         * @param index
         */
        public void Remove(int index)
        {
            this.Items.RemoveAt(index);
        }

        /** get a readly-to-use JsonArray string
         *
         * @see java.lang.Object#toString()
         */
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append('[');
            bool first = true;
            foreach (object item in this.Items)
            {
                if (!first)
                {
                    sb.Append(",");
                }

                first = false;
                // Decimal is written as a JSON number using the invariant culture.
                switch (item.GetType().ToString())
                {
                    case "System.Decimal":
                        {
                            sb.Append(((decimal)item).ToString(System.Globalization.CultureInfo.InvariantCulture));
                            break;
                        }
                    case "System.Boolean":
                        {
                            // Booleans are lowered to match JSON true and false.
                            sb.Append(item.ToString().ToLower());
                            break;
                        }
                    case "System.Double":
                        {
                            // Double.ToString follows the current culture, so a comma decimal
                            // separator would produce invalid JSON.
                            sb.Append(item.ToString());
                            break;
                        }
                    case "Nature.Common.Json.JsonObject":
                        {
                            sb.Append(item.ToString());
                            break;
                        }
                    case "Nature.Common.Json.JsonObject[]":
                        {
                            sb.Append(JsonUtil.JsonObjectArrayToString((JsonObject[])item));
                            break;
                        }
                    case "Nature.Common.Json.JsonArray":
                        {
                            sb.Append(item.ToString());
                            break;
                        }
                    case "System.String":
                    default:
                        {
                            sb.Append( JsonUtil.EscapeString(item.ToString()));
                            break;
                        }
                }
            }

            sb.Append(']');
            return sb.ToString();
        }

        public int Count
        {
            get
            {
                return (this.Items.Count);
            }
        }
    }
}
