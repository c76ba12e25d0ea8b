/*
 * Holds the extended settings of a question-type partition and converts them to and from an EXT
 * XML fragment. The string constructor first applies the parameterless defaults, then overwrites
 * each property from the matching child element through ReadText, ReadBool and ReadInt, so absent
 * or unparsable values fall back to false, 0 or the text default. ToString writes the same
 * elements back with a TYPE attribute and CDATA content, adding CUSTOMHELP only when it has text.
 */
using System.Text;
using System.Xml;

namespace Nature.Model.Test
{
    /// <summary>
    /// 题型（指标分区）的扩展属性，即 EXT 节点：
    /// &lt;EXT&gt;&lt;GROUP TYPE="BOOL"&gt;..&lt;/GROUP&gt;&lt;SERIAL/&gt;&lt;RANDOM/&gt;&lt;SHAREGROUP/&gt;&lt;SEL/&gt;&lt;BASICTYPE/&gt;&lt;NUMCHOICES/&gt;&lt;NUMSEL/&gt;&lt;DEFINECHOICES/&gt;&lt;LOWDEDUCT/&gt;&lt;UPDEDUCT/&gt;&lt;HELP/&gt;[&lt;CUSTOMHELP/&gt;]&lt;/EXT&gt;
    /// </summary>
    public class PartitionExt
    {
        /// <summary>
        /// 是否组题
        /// </summary>
        public bool Group { get; set; }
        /// <summary>
        /// 组内是否连续
        /// </summary>
        public bool Serial { get; set; }
        /// <summary>
        /// 是否随机
        /// </summary>
        public bool Random { get; set; }
        /// <summary>
        /// 组内是否共用备选项
        /// </summary>
        public bool ShareGroup { get; set; }
        public int Sel { get; set; }
        /// <summary>
        /// 基本类型：1问答 2判断 3填空 4单选 5多选
        /// </summary>
        public int BasicType { get; set; }
        /// <summary>
        /// 备选项个数
        /// </summary>
        public int Numchoices { get; set; }
        /// <summary>
        /// 可选项数量
        /// </summary>
        public string Numsel { get; set; }
        /// <summary>
        /// 自定义备选项
        /// </summary>
        public string Definechoices { get; set; }
        public int Lowdeduct { get; set; }
        public int Updeduct { get; set; }
        /// <summary>
        /// 题型说明
        /// </summary>
        public string Help { get; set; }
        /// <summary>
        /// 试卷中自定义的题型说明（CUSTOMHELP）
        /// </summary>
        public string CustomHelp { get; set; }

        /// <summary>
        /// Numsel's "0" matches the parser's default for a missing NUMSEL, and the strings start
        /// non-null so ToString always has text to write.
        /// </summary>
        public PartitionExt()
        {
            Numsel = "0";
            Definechoices = string.Empty;
            Help = string.Empty;
            CustomHelp = string.Empty;
        }

        /// <summary>
        /// 由 EXT 节点的 XML 构造；缺少或为空的值取默认值
        /// </summary>
        public PartitionExt(string extXml)
            : this()
        {
            // Null or empty XML leaves the defaults from the parameterless constructor.
            if (string.IsNullOrEmpty(extXml))
            {
                return;
            }
            XmlDocument doc = new XmlDocument();
            // Malformed XML throws here; nothing catches it, so the exception reaches the caller.
            doc.LoadXml(extXml);
            XmlElement root = doc.DocumentElement;
            Group = ReadBool(root, "GROUP");
            Serial = ReadBool(root, "SERIAL");
            Random = ReadBool(root, "RANDOM");
            ShareGroup = ReadBool(root, "SHAREGROUP");
            Sel = ReadInt(root, "SEL");
            BasicType = ReadInt(root, "BASICTYPE");
            Numchoices = ReadInt(root, "NUMCHOICES");
            Numsel = ReadText(root, "NUMSEL", "0");
            Definechoices = ReadText(root, "DEFINECHOICES", string.Empty);
            Lowdeduct = ReadInt(root, "LOWDEDUCT");
            Updeduct = ReadInt(root, "UPDEDUCT");
            Help = ReadText(root, "HELP", string.Empty);
            CustomHelp = ReadText(root, "CUSTOMHELP", string.Empty);
        }

        /// <summary>
        /// Returns the trimmed text of the first direct child with that name, or defaultValue when
        /// no such child exists; a present but empty child yields an empty string, not the default.
        /// </summary>
        private static string ReadText(XmlElement root, string name, string defaultValue)
        {
            XmlNode node = root.SelectSingleNode(name);
            return node == null ? defaultValue : node.InnerText.Trim();
        }

        private static bool ReadBool(XmlElement root, string name)
        {
            bool value;
            // Only text that bool.TryParse reads as true gives true; e.g. "TRUE" gives true, while
            // "1" or a missing element gives false.
            return bool.TryParse(ReadText(root, name, string.Empty), out value) && value;
        }

        private static int ReadInt(XmlElement root, string name)
        {
            int value;
            // Missing or non-numeric text gives 0, e.g. "abc" gives 0 and " 4 " gives 4.
            return int.TryParse(ReadText(root, name, string.Empty), out value) ? value : 0;
        }

        /// <summary>
        /// 输出 EXT 节点的 XML
        /// </summary>
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            XmlWriterSettings settings = new XmlWriterSettings();
            // Without the declaration the result is a bare EXT element that can be stored or
            // embedded as is.
            settings.OmitXmlDeclaration = true;
            using (XmlWriter writer = XmlWriter.Create(sb, settings))
            {
                writer.WriteStartElement("EXT");
                WriteValue(writer, "GROUP", "BOOL", Group ? "true" : "false");
                WriteValue(writer, "SERIAL", "BOOL", Serial ? "true" : "false");
                WriteValue(writer, "RANDOM", "BOOL", Random ? "true" : "false");
                WriteValue(writer, "SHAREGROUP", "BOOL", ShareGroup ? "true" : "false");
                WriteValue(writer, "SEL", "INTEGER", Sel.ToString());
                WriteValue(writer, "BASICTYPE", "INTEGER", BasicType.ToString());
                WriteValue(writer, "NUMCHOICES", "INTEGER", Numchoices.ToString());
                // Numsel is a string, so it is written unchanged under an INTEGER type without
                // being checked.
                WriteValue(writer, "NUMSEL", "INTEGER", Numsel);
                WriteValue(writer, "DEFINECHOICES", "STRING", Definechoices);
                WriteValue(writer, "LOWDEDUCT", "INTEGER", Lowdeduct.ToString());
                WriteValue(writer, "UPDEDUCT", "INTEGER", Updeduct.ToString());
                WriteValue(writer, "HELP", "STRING", Help);
                // CUSTOMHELP carries no TYPE attribute and is left out when empty; reading such
                // output back still gives an empty CustomHelp.
                if (!string.IsNullOrEmpty(CustomHelp))
                {
                    writer.WriteStartElement("CUSTOMHELP");
                    writer.WriteCData(CustomHelp);
                    writer.WriteEndElement();
                }
                writer.WriteEndElement();
            }
            // The StringBuilder is read only after the using block, when disposing the writer has
            // flushed all output into it.
            return sb.ToString();
        }

        private static void WriteValue(XmlWriter writer, string name, string type, string value)
        {
            writer.WriteStartElement(name);
            writer.WriteAttributeString("TYPE", type);
            // A null value is written as an empty CDATA section, which ReadText later returns as
            // an empty string.
            writer.WriteCData(value ?? string.Empty);
            writer.WriteEndElement();
        }
    }
}
