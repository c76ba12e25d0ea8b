/*
 * Builds the parameter list of one user-log entry. Each ActionParam turns its value into text, and
 * GetParams gives those texts in insertion order for string.Format over an action's description
 * template. ToString stores the raw parameters with their class number as JSON. When a name is
 * set, the JSON keeps the raw value beside the name, so both the shown text and the underlying id
 * are stored.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Nature.Common.Json;

namespace Nature.BLL
{
    /// <summary>
    /// 一个日志参数：类型、值（ID、数量或ID列表）及显示名称
    /// </summary>
    public class ActionParam
    {
        public ParamType Type { get; private set; }
        public object Value { get; private set; }
        public string Name { get; private set; }

        public ActionParam(ParamType type, object value)
            : this(type, value, null)
        {
        }

        public ActionParam(ParamType type, object value, string name)
        {
            Type = type;
            Value = value;
            Name = name;
        }

        /// <summary>
        /// 填入描述模板的文字：有名称用名称，列表以逗号连接
        /// </summary>
        public string GetText()
        {
            if (Name != null)
            {
                return Name;
            }
            // Strings are excluded because they are IEnumerable too and would otherwise come out
            // as comma-separated characters; a List<int> holding 3 and 5 gives "3,5".
            if (Value is IEnumerable && !(Value is string))
            {
                List<string> items = new List<string>();
                foreach (object o in (IEnumerable)Value)
                {
                    items.Add(Convert.ToString(o));
                }
                return string.Join(",", items.ToArray());
            }
            return Convert.ToString(Value);
        }
    }

    /// <summary>
    /// 一条用户日志的参数表
    /// </summary>
    public class ActionParams
    {
        /// <summary>
        /// 参数的类别
        /// </summary>
        public enum CLASS
        {
            COMMON = 1,
            GROUPBEHAVIOR = 2
        }

        private List<ActionParam> paramList = new List<ActionParam>();

        /// <summary>
        /// 参数类别，见 CLASS
        /// </summary>
        public int Class { get; private set; }

        public ActionParams(int paramClass)
        {
            Class = paramClass;
        }

        public void AddParam(ActionParam param)
        {
            paramList.Add(param);
        }

        /// <summary>
        /// 依次取各参数的文字，供 string.Format 填充描述模板
        /// </summary>
        public object[] GetParams()
        {
            // Position i in the result fills {i} in the template, so params must be added in the
            // template's order.
            object[] texts = new object[paramList.Count];
            for (int i = 0; i < paramList.Count; i++)
            {
                texts[i] = paramList[i].GetText();
            }
            return texts;
        }

        /// <summary>
        /// 存入日志的原始参数，JSON：{"class":1,"params":[{"type":"UserID","value":"3","name":"li"}]}
        /// </summary>
        public override string ToString()
        {
            JsonArray items = new JsonArray();
            foreach (ActionParam p in paramList)
            {
                JsonObject item = new JsonObject();
                item.setAttribute("type", p.Type.ToString());
                // With a name, value holds the raw Value and name holds the display text; without
                // one, value is the GetText result, e.g. "3,5" for a list.
                item.setAttribute("value", p.Name != null ? Convert.ToString(p.Value) : p.GetText());
                if (p.Name != null)
                {
                    item.setAttribute("name", p.Name);
                }
                items.Add(item);
            }
            JsonObject json = new JsonObject();
            json.setAttribute("class", Class);
            json.setAttribute("params", items);
            return json.ToString();
        }
    }
}
