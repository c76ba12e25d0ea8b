/*
 * Wraps a small XML document of settings and exposes each child of its root as a typed property.
 * The constructor loads the given XML into one XmlDocument, or loads a built-in default when the
 * text is null or empty. Every property reads and writes that document in place. Each getter finds
 * its element under the root, parses the text inside it, and inserts the element with a fallback
 * value when it is absent. Each setter replaces the element's content with a single CDATA section.
 * ToString serializes the current document, so its output reflects every set and any elements that
 * reads have added.
 */
using System;
using System.Xml;

namespace Nature.BLL
{
    /// <summary>
    /// Not synchronized: getters can append nodes, so even concurrent reads mutate the shared
    /// document.
    /// </summary>
    public class ExtObject
    {
        /// <summary>
        /// Document used when the constructor receives null or empty text. Its EXT root holds
        /// twelve elements, one per property, each with a TYPE attribute and a CDATA value. For
        /// example, NUMCHOICES starts as 5 and BASICTYPE as 4.
        /// </summary>
        private const string XML_Default = "<EXT><GROUP TYPE=\"BOOL\"><![CDATA[False]]></GROUP><SERIAL TYPE=\"BOOL\"><![CDATA[False]]></SERIAL><RANDOM TYPE=\"BOOL\"><![CDATA[False]]></RANDOM><SHAREGROUP TYPE=\"BOOL\"><![CDATA[False]]></SHAREGROUP><SEL TYPE=\"INTEGER\"><![CDATA[0]]></SEL><BASICTYPE TYPE=\"INTEGER\"><![CDATA[4]]></BASICTYPE><NUMCHOICES TYPE=\"INTEGER\"><![CDATA[5]]></NUMCHOICES><NUMSEL TYPE=\"INTEGER\"><![CDATA[0]]></NUMSEL><DEFINECHOICES TYPE=\"STRING\"><![CDATA[]]></DEFINECHOICES><LOWDEDUCT TYPE=\"INTEGER\"><![CDATA[0]]></LOWDEDUCT><UPDEDUCT TYPE=\"INTEGER\"><![CDATA[0]]></UPDEDUCT><HELP TYPE=\"STRING\"><![CDATA[题下选项可能多个正确，只能选择其中最佳的一项]]></HELP></EXT>";
        /// <summary>
        /// The only state of the object. All property accessors and ToString work on this one
        /// document.
        /// </summary>
        private XmlDocument docExt;

        /// <summary>
        /// Every property below repeats this pattern with its own element name, parser and fallback
        /// value.
        /// </summary>
        public bool Group
        {
            get
            {
                // SelectSingleNode with a bare name matches only direct children of the root. If
                // the name appears twice, the first one wins.
                XmlNode node = docExt.DocumentElement.SelectSingleNode("GROUP");
                // A missing element is created with the fallback text, so a read changes what
                // ToString later returns.
                if (node == null)
                {
                    node = docExt.CreateElement("GROUP");
                    XmlCDataSection cdata = docExt.CreateCDataSection(bool.FalseString);
                    node.AppendChild(cdata);
                    docExt.DocumentElement.AppendChild(node);
                    return false;
                }
                // Convert.ToBoolean accepts "True" or "False" in any letter case. Empty or other
                // text throws FormatException.
                return Convert.ToBoolean(node.InnerText);
            }
            set
            {
                XmlNode node = docExt.DocumentElement.SelectSingleNode("GROUP");
                // When the element is missing, the setter creates it at the end of the root before
                // writing the value.
                if (node == null)
                {
                    node = docExt.CreateElement("GROUP");
                    docExt.DocumentElement.AppendChild(node);
                }
                // RemoveAll drops the element's children and also its attributes, so the TYPE
                // attribute does not survive a set. Clearing first leaves exactly one CDATA child,
                // so InnerText equals the new value.
                node.RemoveAll();
                // bool.ToString writes "True" or "False", which the getter parses back unchanged.
                XmlCDataSection cdata = docExt.CreateCDataSection(value.ToString());
                node.AppendChild(cdata);
            }
        }
        /// <summary>
        /// Same read and write pattern as Group, on the SERIAL element, with a fallback of false.
        /// </summary>
        public bool Serial
        {
            get
            {
                XmlNode node = docExt.DocumentElement.SelectSingleNode("SERIAL");
                if (node == null)
                {
                    node = docExt.CreateElement("SERIAL");
                    XmlCDataSection cdata = docExt.CreateCDataSection(bool.FalseString);
                    node.AppendChild(cdata);
                    docExt.DocumentElement.AppendChild(node);
                    return false;
                }
                return Convert.ToBoolean(node.InnerText);
            }
            set
            {
                XmlNode node = docExt.DocumentElement.SelectSingleNode("SERIAL");
                if (node == null)
                {
                    node = docExt.CreateElement("SERIAL");
                    docExt.DocumentElement.AppendChild(node);
                }
                node.RemoveAll();
                XmlCDataSection cdata = docExt.CreateCDataSection(value.ToString());
                node.AppendChild(cdata);
            }
        }
        /// <summary>
        /// Same pattern on the RANDOM element, with a fallback of false.
        /// </summary>
        public bool Random
        {
            get
            {
                XmlNode node = docExt.DocumentElement.SelectSingleNode("RANDOM");
                if (node == null)
                {
                    node = docExt.CreateElement("RANDOM");
                    XmlCDataSection cdata = docExt.CreateCDataSection(bool.FalseString);
                    node.AppendChild(cdata);
                    docExt.DocumentElement.AppendChild(node);
                    return false;
                }
                return Convert.ToBoolean(node.InnerText);
            }
            set
            {
                XmlNode node = docExt.DocumentElement.SelectSingleNode("RANDOM");
                if (node == null)
                {
                    node = docExt.CreateElement("RANDOM");
                    docExt.DocumentElement.AppendChild(node);
                }
                node.RemoveAll();
                XmlCDataSection cdata = docExt.CreateCDataSection(value.ToString());
                node.AppendChild(cdata);
            }
        }
        /// <summary>
        /// Same pattern on the SHAREGROUP element, with a fallback of false.
        /// </summary>
        public bool ShareGroup
        {
            get
            {
                XmlNode node = docExt.DocumentElement.SelectSingleNode("SHAREGROUP");
                if (node == null)
                {
                    node = docExt.CreateElement("SHAREGROUP");
                    XmlCDataSection cdata = docExt.CreateCDataSection(bool.FalseString);
                    node.AppendChild(cdata);
                    docExt.DocumentElement.AppendChild(node);
                    return false;
                }
                return Convert.ToBoolean(node.InnerText);
            }
            set
            {
                XmlNode node = docExt.DocumentElement.SelectSingleNode("SHAREGROUP");
                if (node == null)
                {
                    node = docExt.CreateElement("SHAREGROUP");
                    docExt.DocumentElement.AppendChild(node);
                }
                node.RemoveAll();
                XmlCDataSection cdata = docExt.CreateCDataSection(value.ToString());
                node.AppendChild(cdata);
            }
        }
        /// <summary>
        /// When SEL is absent, the getter inserts "2" and returns 2.
        /// </summary>
        public int Sel
        {
            get
            {
                XmlNode node = docExt.DocumentElement.SelectSingleNode("SEL");
                if (node == null)
                {
                    node = docExt.CreateElement("SEL");
                    XmlCDataSection cdata = docExt.CreateCDataSection(Convert.ToString(2));
                    node.AppendChild(cdata);
                    docExt.DocumentElement.AppendChild(node);
                    return 2;
                }
                // Convert.ToInt32 throws FormatException on empty or non-numeric text and
                // OverflowException outside the int range.
                return Convert.ToInt32(node.InnerText);
            }
            set
            {
                XmlNode node = docExt.DocumentElement.SelectSingleNode("SEL");
                if (node == null)
                {
                    node = docExt.CreateElement("SEL");
                    docExt.DocumentElement.AppendChild(node);
                }
                node.RemoveAll();
                XmlCDataSection cdata = docExt.CreateCDataSection(value.ToString());
                node.AppendChild(cdata);
            }
        }
        /// <summary>
        /// When BASICTYPE is absent, the getter inserts "0" and returns 0.
        /// </summary>
        public int BasicType
        {
            get
            {
                XmlNode node = docExt.DocumentElement.SelectSingleNode("BASICTYPE");
                if (node == null)
                {
                    node = docExt.CreateElement("BASICTYPE");
                    XmlCDataSection cdata = docExt.CreateCDataSection(Convert.ToString(0));
                    node.AppendChild(cdata);
                    docExt.DocumentElement.AppendChild(node);
                    return 0;
                }
                return Convert.ToInt32(node.InnerText);
            }
            set
            {
                XmlNode node = docExt.DocumentElement.SelectSingleNode("BASICTYPE");
                if (node == null)
                {
                    node = docExt.CreateElement("BASICTYPE");
                    docExt.DocumentElement.AppendChild(node);
                }
                node.RemoveAll();
                XmlCDataSection cdata = docExt.CreateCDataSection(value.ToString());
                node.AppendChild(cdata);
            }
        }
        /// <summary>
        /// When NUMCHOICES is absent, the getter inserts "0" and returns 0.
        /// </summary>
        public int Numchoices
        {
            get
            {
                XmlNode node = docExt.DocumentElement.SelectSingleNode("NUMCHOICES");
                if (node == null)
                {
                    node = docExt.CreateElement("NUMCHOICES");
                    XmlCDataSection cdata = docExt.CreateCDataSection(Convert.ToString(0));
                    node.AppendChild(cdata);
                    docExt.DocumentElement.AppendChild(node);
                    return 0;
                }
                return Convert.ToInt32(node.InnerText);
            }
            set
            {
                XmlNode node = docExt.DocumentElement.SelectSingleNode("NUMCHOICES");
                if (node == null)
                {
                    node = docExt.CreateElement("NUMCHOICES");
                    docExt.DocumentElement.AppendChild(node);
                }
                node.RemoveAll();
                XmlCDataSection cdata = docExt.CreateCDataSection(value.ToString());
                node.AppendChild(cdata);
            }
        }
        /// <summary>
        /// When DEFINECHOICES is absent, the getter adds an empty element with no CDATA child and
        /// returns the empty string.
        /// </summary>
        public string Definechoices
        {
            get
            {
                XmlNode node = docExt.DocumentElement.SelectSingleNode("DEFINECHOICES");
                if (node == null)
                {
                    node = docExt.CreateElement("DEFINECHOICES");
                    docExt.DocumentElement.AppendChild(node);
                    return "";
                }
                // InnerText joins every text and CDATA child, so a CDATA section with no content
                // also yields the empty string.
                return node.InnerText;
            }
            set
            {
                XmlNode node = docExt.DocumentElement.SelectSingleNode("DEFINECHOICES");
                if (node == null)
                {
                    node = docExt.CreateElement("DEFINECHOICES");
                    docExt.DocumentElement.AppendChild(node);
                }
                node.RemoveAll();
                // Calling ToString on a null string throws NullReferenceException, so this setter
                // cannot store null.
                XmlCDataSection cdata = docExt.CreateCDataSection(value.ToString());
                node.AppendChild(cdata);
            }
        }
        /// <summary>
        /// When LOWDEDUCT is absent, the getter inserts "0" and returns 0.
        /// </summary>
        public int Lowdeduct
        {
            get
            {
                XmlNode node = docExt.DocumentElement.SelectSingleNode("LOWDEDUCT");
                if (node == null)
                {
                    node = docExt.CreateElement("LOWDEDUCT");
                    XmlCDataSection cdata = docExt.CreateCDataSection(Convert.ToString(0));
                    node.AppendChild(cdata);
                    docExt.DocumentElement.AppendChild(node);
                    return 0;
                }
                return Convert.ToInt32(node.InnerText);
            }
            set
            {
                XmlNode node = docExt.DocumentElement.SelectSingleNode("LOWDEDUCT");
                if (node == null)
                {
                    node = docExt.CreateElement("LOWDEDUCT");
                    docExt.DocumentElement.AppendChild(node);
                }
                node.RemoveAll();
                XmlCDataSection cdata = docExt.CreateCDataSection(value.ToString());
                node.AppendChild(cdata);
            }
        }
        /// <summary>
        /// When UPDEDUCT is absent, the getter inserts "0" and returns 0.
        /// </summary>
        public int Updeduct
        {
            get
            {
                XmlNode node = docExt.DocumentElement.SelectSingleNode("UPDEDUCT");
                if (node == null)
                {
                    node = docExt.CreateElement("UPDEDUCT");
                    XmlCDataSection cdata = docExt.CreateCDataSection(Convert.ToString(0));
                    node.AppendChild(cdata);
                    docExt.DocumentElement.AppendChild(node);
                    return 0;
                }
                return Convert.ToInt32(node.InnerText);
            }
            set
            {
                XmlNode node = docExt.DocumentElement.SelectSingleNode("UPDEDUCT");
                if (node == null)
                {
                    node = docExt.CreateElement("UPDEDUCT");
                    docExt.DocumentElement.AppendChild(node);
                }
                node.RemoveAll();
                XmlCDataSection cdata = docExt.CreateCDataSection(value.ToString());
                node.AppendChild(cdata);
            }
        }
        /// <summary>
        /// Same string pattern as Definechoices. An absent HELP element is added empty and read as
        /// the empty string.
        /// </summary>
        public string Help
        {
            get
            {
                XmlNode node = docExt.DocumentElement.SelectSingleNode("HELP");
                if (node == null)
                {
                    node = docExt.CreateElement("HELP");
                    docExt.DocumentElement.AppendChild(node);
                    return "";
                }
                return node.InnerText;
            }
            set
            {
                XmlNode node = docExt.DocumentElement.SelectSingleNode("HELP");
                if (node == null)
                {
                    node = docExt.CreateElement("HELP");
                    docExt.DocumentElement.AppendChild(node);
                }
                node.RemoveAll();
                XmlCDataSection cdata = docExt.CreateCDataSection(value.ToString());
                node.AppendChild(cdata);
            }
        }

        /// <summary>
        /// Only null or empty input selects XML_Default. Whitespace or malformed text makes LoadXml
        /// throw XmlException. The root name is never checked, so the properties work under
        /// whatever root element was loaded.
        /// </summary>
        public ExtObject(string extXml)
        {
            docExt = new XmlDocument();
            if (string.IsNullOrEmpty(extXml))
            {
                extXml = XML_Default;
            }

            docExt.LoadXml(extXml);
        }

        public override string ToString()
        {
            // OuterXml includes any elements that getters inserted, and it shows setter-written
            // values without their TYPE attributes.
            return docExt.OuterXml;
        }
    }
}
