// Stand-in for the COM Scripting library's Dictionary (no COM here): the members the program
// calls, on a .NET dictionary. As the COM one, Add of a key that is already there fails.
using System;
using System.Collections.Generic;

namespace Scripting
{
    public class DictionaryClass
    {
        private Dictionary<object, object> items = new Dictionary<object, object>();

        public void Add(ref object key, ref object item)
        {
            if (items.ContainsKey(key))
            {
                throw new ArgumentException("This key is already associated with an element of this collection");
            }
            items.Add(key, item);
        }
    }
}
