/*
 * Gives JsonObject a string indexer, an Add method and non-generic enumeration, all backed by the
 * same attributes collection. Add lets collection-initializer syntax build objects. It overwrites
 * a duplicate key instead of throwing, and a read of a missing key yields null.
 */
using System;
using System.Collections;

namespace Nature.Common.Json
{
    /// <summary>
    /// JsonObject 的索引器与集合初始化器：jo["key"]、new JsonObject { { "key", value } }。
    /// </summary>
    public partial class JsonObject : IEnumerable
    {
        /// <summary>
        /// 取或设属性；取不存在的属性时返回 null。
        /// </summary>
        public Object this[string key]
        {
            get
            {
                Object value;
                attributes.TryGetValue(key, out value);
                return value;
            }
            set { attributes[key] = value; }
        }

        public void Add(string key, Object value)
        {
            attributes[key] = value;
        }

        public IEnumerator GetEnumerator()
        {
            return attributes.GetEnumerator();
        }
    }
}
