/*
 * Parses JSON text by recursive descent over the text field with a single cursor pos. ReadValue
 * chooses a reader from the first non-space character, and ReadObject and ReadArray call back into
 * ReadValue for nested values. Parse resets both fields, so one instance can be reused, but not
 * from two threads at once. Syntax errors come from Error as FormatException, with the cursor
 * index in the message.
 */
using System;
using System.Globalization;
using System.Text;

namespace Nature.Common.Json
{
    /// <summary>
    /// JSON 文本解析器：对象解析为 JsonObject，数组为 JsonArray，数字为 double，
    /// true/false 为 bool，null 为 null，字符串为 string。
    /// 也接受不带引号的属性名与单引号字符串（如 {success:true}）。
    /// </summary>
    public class JsonTextParser
    {
        private string text;
        private int pos;

        /// <summary>
        /// 解析 JSON 文本。
        /// </summary>
        public static object ParseText(string text)
        {
            return new JsonTextParser().Parse(text);
        }

        /// <summary>
        /// 解析 JSON 文本。
        /// </summary>
        public object Parse(string text)
        {
            this.text = text;
            this.pos = 0;
            object value = ReadValue();
            SkipWhite();
            // Anything after the first value is rejected. For example, "{}x" fails at position 2.
            if (pos < text.Length)
            {
                throw Error("多余的字符");
            }
            return value;
        }

        private object ReadValue()
        {
            SkipWhite();
            if (pos >= text.Length)
            {
                throw Error("文本意外结束");
            }
            char c = text[pos];
            if (c == '{')
            {
                return ReadObject();
            }
            if (c == '[')
            {
                return ReadArray();
            }
            if (c == '"' || c == '\'')
            {
                return ReadString();
            }
            if (c == '-' || c == '+' || c == '.' || char.IsDigit(c))
            {
                int start = pos;
                // The scan takes any run of these characters, and double.Parse then validates it.
                // So "+5" and ".5" parse, while "1-2" throws FormatException from double.Parse
                // itself.
                while (pos < text.Length && "+-.eE0123456789".IndexOf(text[pos]) >= 0)
                {
                    pos++;
                }
                return double.Parse(text.Substring(start, pos - start), NumberStyles.Float, CultureInfo.InvariantCulture);
            }
            // Bare words match case-sensitively, so "True" or "NULL" is rejected.
            string word = ReadName();
            switch (word)
            {
                case "true": return true;
                case "false": return false;
                case "null": return null;
            }
            throw Error("无法识别的值 " + word);
        }

        private JsonObject ReadObject()
        {
            JsonObject obj = new JsonObject();
            // Steps past the opening brace.
            pos++;
            SkipWhite();
            if (Peek() == '}')
            {
                pos++;
                return obj;
            }
            while (true)
            {
                SkipWhite();
                char c = Peek();
                // Quoted keys use either quote; unquoted keys may contain letters, digits, '_' and
                // '$'.
                string key = (c == '"' || c == '\'') ? ReadString() : ReadName();
                SkipWhite();
                Expect(':');
                // A repeated key keeps the last value.
                obj.Attributes[key] = ReadValue();
                SkipWhite();
                // After a comma another member is required. So "{a:1,}" fails in ReadName at the
                // '}', and "[1,]" fails the same way through ReadValue.
                if (Peek() == ',')
                {
                    pos++;
                    continue;
                }
                Expect('}');
                return obj;
            }
        }

        private JsonArray ReadArray()
        {
            JsonArray array = new JsonArray();
            pos++;
            SkipWhite();
            if (Peek() == ']')
            {
                pos++;
                return array;
            }
            while (true)
            {
                array.Items.Add(ReadValue());
                SkipWhite();
                if (Peek() == ',')
                {
                    pos++;
                    continue;
                }
                Expect(']');
                return array;
            }
        }

        private string ReadString()
        {
            // The opening quote is remembered, so a single-quoted string may contain unescaped
            // double quotes.
            char quote = text[pos++];
            StringBuilder sb = new StringBuilder();
            while (true)
            {
                if (pos >= text.Length)
                {
                    throw Error("字符串没有结束");
                }
                char c = text[pos++];
                if (c == quote)
                {
                    return sb.ToString();
                }
                if (c != '\\')
                {
                    sb.Append(c);
                    continue;
                }
                if (pos >= text.Length)
                {
                    throw Error("字符串没有结束");
                }
                c = text[pos++];
                switch (c)
                {
                    case 'n': sb.Append('\n'); break;
                    case 'r': sb.Append('\r'); break;
                    case 't': sb.Append('\t'); break;
                    case 'b': sb.Append('\b'); break;
                    case 'f': sb.Append('\f'); break;
                    case 'u':
                        if (pos + 4 > text.Length)
                        {
                            throw Error("\\u 转义不完整");
                        }
                        sb.Append((char)Convert.ToInt32(text.Substring(pos, 4), 16));
                        pos += 4;
                        break;
                    // Any other escaped character is taken literally, which covers \", \\ and \/.
                    // An unknown escape such as "\q" becomes "q".
                    default: sb.Append(c); break;
                }
            }
        }

        private string ReadName()
        {
            int start = pos;
            while (pos < text.Length && (char.IsLetterOrDigit(text[pos]) || text[pos] == '_' || text[pos] == '$'))
            {
                pos++;
            }
            if (pos == start)
            {
                // At the end of the text, Peek returns '\0', and that is what the message shows.
                throw Error("无法识别的字符 '" + Peek() + "'");
            }
            return text.Substring(start, pos - start);
        }

        private void SkipWhite()
        {
            while (pos < text.Length && char.IsWhiteSpace(text[pos]))
            {
                pos++;
            }
        }

        private char Peek()
        {
            // Returning '\0' past the end lets callers compare characters without a bounds check,
            // because no expected delimiter is '\0'.
            return pos < text.Length ? text[pos] : '\0';
        }

        private void Expect(char c)
        {
            if (Peek() != c)
            {
                throw Error("应为 '" + c + "'");
            }
            pos++;
        }

        private FormatException Error(string message)
        {
            return new FormatException("JsonTextParser: " + message + "，位置 " + pos);
        }
    }
}
