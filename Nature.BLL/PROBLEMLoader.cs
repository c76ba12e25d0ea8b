/*
 * Turns stored problem HTML into displayable or plain-text forms. ProcessImageURL finds img tags
 * carrying a name and looks the name up in the problem's QIMGS or EQUS, then the group's. It
 * decodes the Base64 content into a file under MapPaths once and points src at the matching /Temp
 * URL. The outline methods instead replace media tags with <图片> or <公式> markers and strip the
 * remaining markup, giving the stem and options as one line of text.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;
using System.Xml;
using Nature.Common;

namespace Nature.BLL
{
    /// <summary>
    /// 题目内容的读取：图片地址、题目提纲、纯文本
    /// </summary>
    public partial class PROBLEMLoader
    {
        /// <summary>
        /// A set value overrides the default; while unset, the default is recomputed on each read
        /// and not stored.
        /// </summary>
        private static string mapPaths;

        /// <summary>
        /// 题目图片写出的物理目录（站点的 ~/Temp）
        /// </summary>
        public static string MapPaths
        {
            get
            {
                if (string.IsNullOrEmpty(mapPaths))
                {
                    // Without an HttpContext, such as on a worker thread, the folder is Temp under
                    // the application base directory.
                    return HttpContext.Current != null ? HttpContext.Current.Server.MapPath("~/Temp") : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Temp");
                }
                return mapPaths;
            }
            set { mapPaths = value; }
        }

        /// <summary>
        /// 按题目 XML（其 QIMGS、EQUS 节点）处理 html 中的图片地址
        /// </summary>
        public static string ProcessImageURL(string html, string problemXml)
        {
            // Details not starting with '<' are not converted here, so JSON details return the
            // html unchanged.
            if (string.IsNullOrEmpty(html) || string.IsNullOrEmpty(problemXml) || !problemXml.TrimStart().StartsWith("<"))
            {
                return html;
            }
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(problemXml);
            return ProcessImageURL(html, doc.DocumentElement["QIMGS"], doc.DocumentElement["EQUS"]);
        }

        public static string loadHtml(string html, string problemXml)
        {
            return ProcessImageURL(html, problemXml);
        }

        public static string ProcessImageURL(string html, XmlElement qimgs, XmlElement equs)
        {
            return ProcessImageURL(html, qimgs, equs, null, null);
        }

        /// <summary>
        /// 把 html 中带 Name 的 img 指向图片文件：图片取自题目（其次组题）的 QIMG/EQU，
        /// 以 Name.FTYPE 写到 MapPaths，src 改为 ~/Temp 下的地址。LATEX、OFFICE2003 公式保持原样。
        /// </summary>
        public static string ProcessImageURL(string html, XmlElement qimgs, XmlElement equs, XmlElement groupQimgs, XmlElement groupEqus)
        {
            if (string.IsNullOrEmpty(html))
            {
                return html;
            }
            // Runs once per img tag, case-insensitively and across lines; the returned string
            // replaces the whole tag.
            return Regex.Replace(html, @"(?is)<img\b[^>]*>", delegate (Match m)
            {
                string tag = m.Value;
                string name = GetHtmlNodeAttributeValue(tag, "name");
                // Tags without a name are kept, and so is a name containing a single quote, since
                // FindMedia places the name inside a single-quoted XPath literal.
                if (string.IsNullOrEmpty(name) || name.Contains("'"))
                {
                    return tag;
                }
                // QIMG is searched before EQU, each in the problem first and the group second.
                XmlElement media = FindMedia(name, "QIMG", qimgs, groupQimgs) ?? FindMedia(name, "EQU", equs, groupEqus);
                string ftype = media == null ? "" : media.GetAttribute("FTYPE");
                // LATEX and OFFICE2003 entries are not written as image files, so their tags pass
                // through.
                if (media == null || ftype.Equals("LATEX", StringComparison.OrdinalIgnoreCase) || ftype.Equals("OFFICE2003", StringComparison.OrdinalIgnoreCase))
                {
                    return tag;
                }
                // FTYPE becomes the lower-case extension, defaulting to png: name q1 with FTYPE
                // JPG gives q1.jpg.
                string fileName = name + "." + (string.IsNullOrEmpty(ftype) ? "png" : ftype.ToLower());
                try
                {
                    string filePath = Path.Combine(MapPaths, fileName);
                    // The file name acts as a cache key: an existing file is reused as is and not
                    // rewritten.
                    if (!File.Exists(filePath))
                    {
                        Directory.CreateDirectory(MapPaths);
                        File.WriteAllBytes(filePath, Convert.FromBase64String(media.InnerText.Trim()));
                    }
                }
                catch (Exception ex)
                {
                    // Bad Base64 or file errors are logged and the tag is returned unchanged.
                    Logger.Log(Logger.LEVEL.ERROR, "PROBLEMLoader.ProcessImageURL", ex.Message + ex.StackTrace);
                    return tag;
                }
                // The URL is /Temp under the app's virtual path, e.g. "/app/Temp/q1.jpg", or
                // "/Temp/q1.jpg" at the site root; if MapPaths is set to another folder, the URL
                // still names /Temp.
                string url = (HttpRuntime.AppDomainAppVirtualPath ?? "").TrimEnd('/') + "/Temp/" + fileName;
                int iStart, iEnd;
                GetHtmlNodeAttributeValue(tag, "src", out iStart, out iEnd);
                // Only a positive iStart counts as a found src; then the text from iStart through
                // iEnd is replaced by the new src attribute.
                if (iStart > 0)
                {
                    return tag.Substring(0, iStart) + "src='" + url + "' " + tag.Substring(iEnd + 1);
                }
                // Substring(4) keeps everything after "<img", so at the site root with no FTYPE,
                // "<img name='a'>" becomes "<img src='/Temp/a.png'  name='a'>".
                return "<img src='" + url + "' " + tag.Substring(4);
            });
        }

        private static XmlElement FindMedia(string name, string nodeName, XmlElement medias, XmlElement groupMedias)
        {
            // Null parents are skipped, so a problem outside a group can pass null group elements.
            foreach (XmlElement parent in new XmlElement[] { medias, groupMedias })
            {
                XmlElement node = parent == null ? null : parent.SelectSingleNode(nodeName + "[@NAME='" + name + "']") as XmlElement;
                if (node != null)
                {
                    return node;
                }
            }
            return null;
        }

        /// <summary>
        /// 题目提纲：题干和各选项的纯文本，图片记为“&lt;图片&gt;”，公式记为“&lt;公式&gt;”。details 为题目 XML 或 JSON。
        /// </summary>
        public static string GetProblemHtmlOutLine(string details)
        {
            XmlElement problem = GetProblemElement(details);
            return problem == null ? string.Empty : GetProblemHtmlOutLine(problem);
        }

        public static string GetProblemHtmlOutLine(XmlElement problem)
        {
            // .// matches QUESTION at any depth under the problem element.
            XmlNode main = problem.SelectSingleNode(".//QUESTION/MAIN");
            List<string> subs = new List<string>();
            foreach (XmlNode sub in problem.SelectNodes(".//QUESTION/SUBS/SUB"))
            {
                subs.Add(sub.InnerText);
            }
            return GetProblemHtmlOutLine(main == null ? "" : main.InnerText, subs);
        }

        public static string GetProblemHtmlOutLine(string main, List<string> subs)
        {
            // Markers are placed before NoHTML, which keeps them because it removes only tags
            // starting with a letter, / or !; e.g. "<p>1+1=<img src='ShowEq.ashx?x'></p>" becomes
            // "1+1=<公式>".
            StringBuilder sb = new StringBuilder(NoHTML(ProblemHtmlOutLine(main)));
            if (subs != null)
            {
                foreach (string sub in subs)
                {
                    // Each option follows the stem after one space, and the result is trimmed.
                    sb.Append(" ").Append(NoHTML(ProblemHtmlOutLine(sub)));
                }
            }
            return sb.ToString().Trim();
        }

        /// <summary>
        /// 题干的纯文本（不含选项）
        /// </summary>
        public static string GetProblemOutLine(string details)
        {
            XmlElement problem = GetProblemElement(details);
            XmlNode main = problem == null ? null : problem.SelectSingleNode(".//QUESTION/MAIN");
            return main == null ? string.Empty : NoHTML(ProblemHtmlOutLine(main.InnerText)).Trim();
        }

        private static XmlElement GetProblemElement(string details)
        {
            if (string.IsNullOrEmpty(details))
            {
                return null;
            }
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(PROBLEMBuilder.GetProblemXML(details));
            return doc.DocumentElement;
        }

        /// <summary>
        /// 把 html 中的公式图片换成“&lt;公式&gt;”，其他图片换成“&lt;图片&gt;”，其余标记不变
        /// </summary>
        public static string ProblemHtmlOutLine(string html)
        {
            if (string.IsNullOrEmpty(html))
            {
                return string.Empty;
            }
            return Regex.Replace(html, @"(?is)<(img|embed|video|audio)\b[^>]*>", delegate (Match m)
            {
                // Tags mentioning ShowEq.ashx count as formulas; any other img, embed, video or
                // audio tag counts as a picture.
                return m.Value.IndexOf("ShowEq.ashx", StringComparison.OrdinalIgnoreCase) >= 0 ? "<公式>" : "<图片>";
            });
        }

        /// <summary>
        /// 去掉 html 标记（以字母、/ 或 ! 开头的 &lt;…&gt;），并还原字符实体
        /// </summary>
        public static string NoHTML(string html)
        {
            if (string.IsNullOrEmpty(html))
            {
                return string.Empty;
            }
            // Comments are removed first so tags inside them leave no text, then script and style
            // elements go together with their content.
            string text = Regex.Replace(html, @"(?s)<!--.*?-->", "");
            text = Regex.Replace(text, @"(?is)<(script|style)\b.*?</\1\s*>", "");
            text = Regex.Replace(text, @"<[/!]?[A-Za-z][^>]*>", "");
            // Decoding comes after stripping, so text such as &lt;b&gt; stays visible as <b>
            // instead of being removed; non-breaking spaces become plain spaces.
            return HttpUtility.HtmlDecode(text).Replace('\u00a0', ' ');
        }

        /// <summary>
        /// 选项字母（第 i 个，0 为 A）的 HTML，isEncrypt 时以图片显示
        /// </summary>
        public static string GetOptionImage(int i, double fontsize, bool isEncrypt, string appPath)
        {
            return PaperPreviewManager.GetOptionImage(i, fontsize, isEncrypt, appPath, null);
        }

        public static string GetOptionImage(int i, double fontsize, bool isEncrypt, string appPath, string format)
        {
            return PaperPreviewManager.GetOptionImage(i, fontsize, isEncrypt, appPath, format);
        }

        public static string GetHtmlNodeAttributeValue(string htmlTag, string attrName)
        {
            return PROBLEMBuilder.GetHtmlNodeAttributeValue(htmlTag, attrName);
        }

        private static string GetHtmlNodeAttributeValue(string htmlTag, string attrName, out int iStart, out int iEnd)
        {
            return PROBLEMBuilder.GetHtmlNodeAttributeValue(htmlTag, attrName, out iStart, out iEnd);
        }
    }
}
