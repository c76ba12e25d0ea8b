/*
 * Turns one stored problem into an HTML fragment for export. The problem XML, and for grouped
 * problems the shared preamble and hierarchy XML, supply the shared stem, the stem, lettered
 * choices, and an answer formatted by question type. Embedded media tags are then rewritten so
 * their src points at image files written under a Temp folder or at ServerURL/temp. The static
 * tempPath and ServerURL fields are shared by all callers and must be set before
 * GetProblemExportHtml runs. The same file holds obsolete session-check helpers that redirect or
 * write a JSON navigate flag. It also holds HtmlToMht, which collects base64-encoded files and
 * serializes them into a multipart/related MHT string.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;
using System.IO;
using System.Web;

using System.Drawing;
using System.Drawing.Imaging;
using Nature.BLL;

public class ExportProblemRender
{
    /// <summary>
    /// Parent directory of the "Temp" folder where decoded images and LaTeX GIFs are written; every
    /// ProcessImageLocalURL call made by GetProblemExportHtml receives it.
    /// </summary>
    public static string tempPath = string.Empty;

    /// <summary>
    /// Prefix for rewritten non-equation image URLs, which take the form ServerURL + "/temp/" +
    /// file name.
    /// </summary>
    public static string ServerURL = string.Empty;
    public ExportProblemRender()
    {
    }
    /// <summary>
    /// problemDetails must be XML whose root holds QUESTION/MAIN, TYPE and KEY. groupPreamble and
    /// groupHierarchy are parsed only when groupid &gt; 0.
    /// </summary>
    public static string GetProblemExportHtml(int problemid, int subjectid,int groupid,string problemDetails, string groupPreamble,string groupHierarchy)
    {
        string groupDetail = string.Empty;
        string details = string.Empty;
        string extend = "";
        string html = string.Empty;
        string stem = string.Empty;
        string choices = string.Empty;
        string answer = string.Empty;
        groupDetail = PROBLEMLoader.GetContentsPreview(problemid, subjectid);
        // extend is passed by reference and may be filled here; an EXT element in problemDetails
        // replaces it further down.
        details = PROBLEMLoader.GetFeaturesPreview(subjectid, problemid, ref extend);

        XmlElement groupQuestion = null;
        XmlElement groupMain = null;
        XmlElement groupsubs = null;

        // iCount is the 1-based position of this problem among the hierarchy's children, and
        // lCount is the total child count, non-element nodes included.
        int iCount = 0;
        int lCount = 0;
        if (groupid > 0){
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(groupPreamble);
            groupQuestion = (XmlElement)doc.DocumentElement.SelectSingleNode("QUESTION");
            groupMain = (XmlElement)groupQuestion.SelectSingleNode("MAIN");
            groupsubs = (XmlElement)groupQuestion.SelectSingleNode("SUBS");
            html = groupMain.InnerText;
            XmlDocument docHier = new XmlDocument();
            docHier.LoadXml(groupHierarchy);
            XmlNode root = docHier.DocumentElement;
            lCount = root.ChildNodes.Count;
            // Example: three child elements with IDs 10, 11, 12 and problemid 11 stop at iCount 2,
            // giving "【2/3】". If no ID matches, iCount ends equal to lCount.
            foreach (XmlNode childNode in root.ChildNodes)
            {
                iCount++;
                if (childNode.NodeType == XmlNodeType.Element)
                {
                    string order = childNode.Attributes["ID"].Value;
                    int childID = Convert.ToInt32(order);

                    if (problemid == childID) break;
                }
            }
            html = html + "<br/>【" + iCount + "/" + lCount + "】";
        }

        XmlDocument docProbDetails = new XmlDocument();
        docProbDetails.LoadXml(problemDetails);

        XmlElement questionNode = (XmlElement)docProbDetails.DocumentElement.SelectSingleNode("QUESTION");
        XmlElement typeNode = (XmlElement)docProbDetails.DocumentElement.SelectSingleNode("TYPE");
        XmlElement subsNode = (XmlElement)questionNode.SelectSingleNode("SUBS");
        XmlElement mainNode = (XmlElement)questionNode.SelectSingleNode("MAIN");
        XmlElement keyNode = (XmlElement)docProbDetails.DocumentElement.SelectSingleNode("KEY");
        XmlElement extNode = (XmlElement)docProbDetails.DocumentElement.SelectSingleNode("EXT");
        if (extNode != null)
        {
            // The whole EXT element, tags included, is what ExtObject parses for Definechoices and
            // ShareGroup.
            extend = extNode.OuterXml;
        }
        ExtObject probext = new ExtObject(extend);
        int i = 0;
        stem = mainNode.InnerText;
        // True/false type: key "0" shows 错误; any other key shows 正确.
        if (typeNode.InnerText == "2")//判断题
        {
           if (keyNode.InnerText=="0")
	        {
		        answer="错误";
	        }else
	        {
		        answer="正确";
	        }
        }
        else if (typeNode.InnerText == "3")//多选题
        {
            // Multi-answer type: each KEY child's text becomes its own line.
            foreach (XmlElement key in keyNode.ChildNodes)
            {
                answer = answer + key.InnerText + "<br/>";
            }
        }
        else if (typeNode.InnerText == "4" || typeNode.InnerText == "5")//选择题
        {
            // Choice text comes from the first source that applies: the comma list in
            // Definechoices, then the group's SUBS when ShareGroup is set, then the problem's own
            // SUBS. Letters start at 65, which is 'A'.
            if (string.IsNullOrEmpty(probext.Definechoices))
            {
                if (probext.ShareGroup)
                {
                    // This branch requires groupid > 0, the only case in which groupsubs is
                    // assigned.
                    foreach (XmlElement value in groupsubs.ChildNodes)
                    {
                        // Example: SUBS texts "x" and "y" produce "A:x<br/>B:y"; the separator is
                        // skipped before the first entry.
                        choices = choices + (string.IsNullOrEmpty(choices) ? "" : "<br/>") + (char)(65 + i) + ":" + value.InnerText;
                        i++;
                    }
                }
                else
                {
                    foreach (XmlElement value in subsNode.ChildNodes)
                    {
                        choices = choices + (string.IsNullOrEmpty(choices) ? "" : "<br/>") + (char)(65 + i) + ":" + value.InnerText;
                        i++;
                    }
                }

            }
            else
            {
                string[] definedChoices = probext.Definechoices.Split(',');
                for (int j = 0; j < definedChoices.Length; j++)
                {
                    choices = choices + (string.IsNullOrEmpty(choices) ? "" : "<br/>") + (char)(65 + i) + ":" + definedChoices[j];
                    i++;
                }
            }

            // The key is a comma list of zero-based choice indexes, so "0,2" becomes "AC".
            // Convert.ToInt32 throws on a non-numeric item.
            string[] keyitems=keyNode.InnerText.Split(',');
	        for(int j=0;j<keyitems.Length;j++){
		        answer=answer+((char)(65+Convert.ToInt32(keyitems[j].ToString()))).ToString();
	        }
        }

        else if (typeNode.InnerText == "7")//正误判断
        {
            // The first comma item is the verdict, and the rest of the key, including its leading
            // comma, is appended. For example, "0,reason" gives "错误,reason".
            if (keyNode.InnerText.Split(',')[0] == "0")
            {
                answer = "错误" + keyNode.InnerText.Substring(keyNode.InnerText.Split(',')[0].Length);
            }
            else
            {
                answer = "正确" + keyNode.InnerText.Substring(keyNode.InnerText.Split(',')[0].Length);
            }

        }
        else
        {
            // Every other type shows the key text unchanged.
            answer = keyNode.InnerText;
        }


        // Optional scoring points and explanation are appended to the answer under coloured
        // labels.
        XmlElement scoreNode = (XmlElement)docProbDetails.DocumentElement.SelectSingleNode("QSCOREPOINTS");
        if (scoreNode != null)
        {
            answer = answer + "<br/>" + "<font color=\"#4B0091\">采分点："
                      + "</font>" + scoreNode.InnerText;
        }

        XmlElement DescriptionNode = (XmlElement)docProbDetails.DocumentElement.SelectSingleNode("DESCRIPTION");
        if (DescriptionNode != null)
        {
            answer = answer + "<br/>" + "<font color=\"#4B0091\">解析："
                      + "</font>" + DescriptionNode.InnerText;
        }
        
        // The shared stem is resolved against the preamble XML because its QIMGS and EQUS entries
        // live there, not in the problem XML.
        if (html != "")
        {
            html = ProcessImageLocalURL(html, groupPreamble,tempPath);
        }
        stem = ProcessImageLocalURL(stem, problemDetails,tempPath);
        if (!string.IsNullOrEmpty(choices))
        {

            // Shared choices were taken from the group's SUBS, so their images are looked up in
            // the preamble as well.
            if (probext.ShareGroup)
	        {
                choices = ProcessImageLocalURL(choices, groupPreamble, tempPath);
	        }else
	        {
                choices = ProcessImageLocalURL(choices, problemDetails,tempPath);
	        }
            
        }
        
        
        answer = ProcessImageLocalURL(answer, problemDetails,tempPath);
        
        // Output order is: shared stem (if any), stem, choices (if any), then answer, each ending
        // with <BR/>.
        StringBuilder sb = new StringBuilder();
        if (html != "")
        {
            sb.AppendLine("<font color=\"#4B0091\">共享题干："
                      + "</font>" + html+"<BR/>");
        }
        sb.AppendLine("<font color=\"#4B0091\">题目："
                      + "</font>" + stem+"<BR/>");
        if (!string.IsNullOrEmpty(choices))
        {
            sb.AppendLine(choices+"<BR/>");
        }
        sb.AppendLine("<font color=\"#4B0091\">答案："
                      + "</font>" + answer+"<BR/>");

	    return sb.ToString();
    }





    #region 解析HTML控件方法

    /// <summary>
    /// 获取HTML标记中控件属性的值
    /// </summary>
    /// <param name="htmlTag">HTML控件标记</param>
    /// <param name="attrName">属性名称</param>
    /// <param name="iStart">属性开始位置</param>
    /// <param name="iEnd">属性结束位置</param>
    /// <returns>返回属性的值，没有时返回空串</returns>
    private static string GetHtmlNodeAttributeValue(string htmlTag,
        string attrName, out int iStart, out int iEnd)
    {
        //属性值
        string attrValue = string.Empty;
        //初始化
        iStart = 0;
        // Both positions stay 0 when the attribute is absent; callers test iStart > 0 to detect
        // that.
        iEnd = 0;
        //匹配属性起始位置子串
        Match match = Regex.Match(htmlTag, @"\b" + attrName + @"[\s]*=",
            RegexOptions.IgnoreCase);
        if (match.Success)
        {
            // iStart is the index of the attribute name itself, so Substring(0, iStart) keeps
            // everything before the attribute.
            iStart = match.Index;
            //获取属性值子串
            string subString = htmlTag.Substring(match.Index + match.Value.Length);
            //属性值是否需要引号来包围
            bool filterSpace = true;
            //引号类型
            string quotation = string.Empty;
            //迭代所有字符，查找属性值，直到属性值结束
            for (int i = 0; i < subString.Length; i++)
            {
                // Whitespace before the first value character is skipped. Inside quotes it becomes
                // part of the value, and in an unquoted value it ends the value.
                if (char.IsWhiteSpace(subString, i))
                {
                    if (!filterSpace)
                    {
                        if (quotation == "'" || quotation == "\"")
                        {
                            attrValue += subString[i];
                        }
                        else
                        {
                            iEnd = i;
                            break;
                        }
                    }
                    else
                    {
                        continue;
                    }
                }
                else if (subString[i] == '\'')
                {
                    // Only a quote seen as the first value character opens quoting. A quote of
                    // either kind seen later closes the value, so 'a"b' yields a.
                    if (filterSpace)
                    {
                        quotation = "'";
                    }
                    else
                    {
                        iEnd = i;
                        break;
                    }
                }
                else if (subString[i] == '"')
                {
                    if (filterSpace)
                    {
                        quotation = "\"";
                    }
                    else
                    {
                        iEnd = i;
                        break;
                    }
                }
                else
                {
                    // '>' ends only an unquoted value and is otherwise copied into the value.
                    if (subString[i] == '>' && quotation == string.Empty)
                    {
                        iEnd = i;
                        break;
                    }
                    else
                    {
                        attrValue += subString[i];
                    }
                }

                // Any character that is not skipped whitespace clears filterSpace, so only that
                // first character can be an opening quote.
                filterSpace = false;
            }
            // Converts the offset inside subString into an index in htmlTag. For <img
            // src='a.gif'>, the match "src=" is at 5 with length 4 and the closing quote is at
            // offset 6, so iEnd is 15, the closing quote's index. Callers resume at iEnd + 1. If
            // the loop finishes without a break, the offset stays 0.
            iEnd = iStart + match.Length + iEnd;
        }

        return attrValue;
    }

    /// <summary>
    /// 获取HTML标记中控件属性的值
    /// </summary>
    /// <param name="htmlTag">HTML控件标记</param>
    /// <param name="attrName">属性名称</param>
    /// <returns>返回属性的值，没有时返回空串</returns>
    private static string GetHtmlNodeAttributeValue(string htmlTag, string attrName)
    {
        int iStart = 0;
        int iEnd = 0;
        // Convenience overload that returns only the value and discards the positions.
        return GetHtmlNodeAttributeValue(htmlTag, attrName, out iStart, out iEnd);
    }
    #endregion  

    /// <summary>
    /// Path部署上的路径
    /// </summary>
    /// <param name="strText"></param>
    /// <param name="details"></param>
    /// <param name="tempPath">Temp 目录的上级路径</param>
    /// <returns></returns>
    public static string ProcessImageLocalURL(string strText, String details, string tempPath)
    {
        string webapppath = string.Empty;

        // The application path comes from the live HttpContext, or else from
        // BLLUtil.CurrentContext, and stays empty if neither exists.
        if (HttpContext.Current == null)
        {
            if (BLLUtil.CurrentContext != null)
            {
                webapppath = BLLUtil.CurrentContext.Request.ApplicationPath;
            }
        }
        else
        {
            webapppath = HttpContext.Current.Request.ApplicationPath;
        }

        if (webapppath.Equals("/"))
            webapppath = "";
        
        StringBuilder builder = new StringBuilder();
        XmlDocument doc = new XmlDocument();
        // details must be XML whose root has QIMGS, holding base64 images with NAME and FTYPE
        // attributes. EQUATION tags also need EQUS/EQU entries.
        doc.LoadXml(details);
        XmlElement qimgNodes = (XmlElement) doc.DocumentElement.SelectSingleNode("QIMGS");


        // Only opening tags of these media elements are rewritten; text without any such tag is
        // returned unchanged.
        Regex regex = new Regex("<(img|embed|video|audio|bgsound|object)[^<>]*>", RegexOptions.IgnoreCase);
        MatchCollection matchs = regex.Matches(strText);
        if (matchs.Count == 0)
            return strText;
        string strPath = string.Empty;

        strPath = System.IO.Path.Combine(tempPath, "Temp");


        int LastIndex = 0;
        foreach (Match match in matchs)
        {
            // Copies the text between the previous tag and this one, then moves LastIndex past
            // this tag so the next copy starts after it.
            builder.Append(strText.Substring(LastIndex, match.Index - LastIndex));
            LastIndex = match.Index + match.Length;
            string tagStr = match.Value;
            string tagId = GetHtmlNodeAttributeValue(tagStr, "id");
            string tagName = GetHtmlNodeAttributeValue(tagStr, "name");
            
            // A tag with id FILLIN is replaced entirely by an underscore blank.
            if ("FILLIN".Equals(tagId, StringComparison.CurrentCultureIgnoreCase))
            {
                //填空标记
                builder.Append("__________");
                
            }
            else if ("EQUATION".Equals(tagId, StringComparison.CurrentCultureIgnoreCase))
            {
                // The equation entry is looked up by the tag's name attribute.
                XmlNode eqputfileNode = doc.DocumentElement.SelectSingleNode("EQUS/EQU[@NAME='" + tagName + "']");
                string ftype ="";
                if (eqputfileNode.Attributes["FTYPE"] != null)
                {
                    ftype =  eqputfileNode.Attributes["FTYPE"].Value;                
                }

                // LaTeX equations are URL-decoded, rendered to a GIF by ShowEq into tempPath, and
                // given that file's pixel width and height.
                if (ftype.Equals("LATEX", StringComparison.CurrentCultureIgnoreCase))
                {
                    string latex = System.Web.HttpUtility.UrlDecode(eqputfileNode.InnerText);
                    string gifFileName = ShowEq.CreateGifReturnName(latex, tempPath);
                    int iStart = 0;
                    int iEnd = 0;

                    GetHtmlNodeAttributeValue(tagStr, "src", out iStart, out iEnd);
                    // If the tag has no src attribute, nothing is appended for it and the tag
                    // disappears from the output.
                    if (iStart > 0)
                    {
                        // The tag is rebuilt as the text before src, then the new src, width and
                        // height, then whatever followed the old value's closing character.
                        builder.Append(tagStr.Substring(0, iStart));
                        builder.Append("src='" + gifFileName + "'");
                        System.Drawing.Image img = System.Drawing.Image.FromFile(gifFileName);
                        builder.Append(" width='" + img.Width + "' ");
                        builder.Append(" height='" + img.Height + "'");
                        builder.Append(tagStr.Substring(iEnd + 1));
                    }

                }
                else
                {
                    // An equation that is not LaTeX is handled like a stored image with the same
                    // name, using a local file path as its src.
                    XmlNode qimgNode =   qimgNodes.SelectSingleNode("QIMG[@NAME='" + tagName + "']");
                    string imgFile = string.Empty;
                    if (qimgNode != null)
                    {
                        // The file name is the tag name plus the stored FTYPE, so NAME "img1" with
                        // FTYPE "png" becomes Temp\img1.png.
                        imgFile = tagName + "." + qimgNode.Attributes.GetNamedItem("FTYPE").Value;

                        String tmpPath = strPath + @"\" + imgFile;

                        try{
                            // The base64 data is decoded only when the file does not exist yet, so
                            // a file of the same name is reused across calls. Write errors are
                            // printed to the console and processing continues.
                            if (!File.Exists(tmpPath))
                            {   
                                FileStream fs = File.Create(tmpPath);
                                
                                byte[] ImageData = Convert.FromBase64String(qimgNode.InnerText);
                                fs.Write(ImageData, 0, ImageData.Length);
                                fs.Close();                    
                            }
                        }
                        catch (Exception ex)
                        {
                            Console.WriteLine(ex.Message); 
                        } 
                        int iStart = 0;
                        int iEnd = 0;
                        GetHtmlNodeAttributeValue(tagStr, "src", out iStart, out iEnd);
                        if (iStart > 0)
                        {
                            builder.Append(tagStr.Substring(0, iStart));
                            builder.Append("src='"+tmpPath+"'");
                            System.Drawing.Image img = System.Drawing.Image.FromFile(tmpPath);
                            builder.Append(" width='" + img.Width + "' ");
                            builder.Append(" height='" + img.Height + "'");
                            builder.Append(tagStr.Substring(iEnd + 1));
                        }
                    }
                }
            }
            else
            {
                // For ordinary media tags the image is written the same way. Its src becomes a
                // ServerURL/temp URL with no width or height added, and the URL is logged at
                // verbose level.
                XmlNode qimgNode  = qimgNodes.SelectSingleNode("QIMG[@NAME='" + tagName+ "']");
                string imgFile = string.Empty;
                if (qimgNode != null)
                {
                    imgFile = tagName + "." + qimgNode.Attributes.GetNamedItem("FTYPE").Value;

                    String tmpPath = strPath + @"\" + imgFile;
                        try
                        {
                            if (!File.Exists(tmpPath))
                            {   
                                FileStream fs = File.Create(tmpPath);
                                
                                byte[] ImageData = Convert.FromBase64String(qimgNode.InnerText);
                                fs.Write(ImageData, 0, ImageData.Length);
                                fs.Close();                    
                            }
                        }
                        catch (Exception ex)
                        {
                            Console.WriteLine(ex.Message); 
                        } 
                    int iStart = 0;
                    int iEnd = 0;
                    GetHtmlNodeAttributeValue(tagStr, "src", out iStart, out iEnd);
                    if (iStart > 0)
                    {
                        builder.Append(tagStr.Substring(0, iStart));
                        string picurl = ServerURL+"/temp/" + imgFile;
                        Nature.Common.Logger.Log(Nature.Common.Logger.LEVEL.VERBOS, "IMAGEURL:", picurl);
                        builder.Append("src='" + picurl + "'");
                        
                        builder.Append(tagStr.Substring(iEnd + 1));
                    }
                }
            }
        }
        if (matchs.Count > 0)
        {
            Match lastMatch = matchs[matchs.Count - 1];
            // Appends the text after the last rewritten tag.
            builder.Append(strText.Substring(lastMatch.Index + lastMatch.Length));
        }
        return builder.ToString();
    }
}
///此文件已弃用
[Obsolete]
public class checkMobileLogTimeOut
{
	public checkMobileLogTimeOut()
	{
	}

    #region 跳转登陆页面
    /// <summary>
    /// 跳转登陆页面
    /// </summary>
    /// <returns></returns>
    public static Boolean CheckSessionState()
    {
        // A missing or empty login user ID in the session redirects to the mobile login page and
        // returns false.
        if (HttpContext.Current.Session[SessionList.Practice_LoginUserID] == null || HttpContext.Current.Session[SessionList.Practice_LoginUserID].ToString().Equals(""))
        {
            System.Web.HttpContext.Current.Response.Redirect("../Mobile/login.html");

            return false;
        }
        else
        {
            return true;
        }
    }
    #endregion 跳转登陆页面

    #region 跳转登陆页面
    /// <summary>
    /// 跳转登陆页面
    /// </summary>
    /// <returns></returns>
    public static Boolean CheckSessionState2()
    {
        // Same session test as CheckSessionState, but instead of redirecting it writes
        // {success:true, navigate:true} so a script client can navigate itself.
        if (HttpContext.Current.Session[SessionList.Practice_LoginUserID] == null || HttpContext.Current.Session[SessionList.Practice_LoginUserID].ToString().Equals(""))
        {
            Nature.Common.Json.JsonObject navigateResult = new Nature.Common.Json.JsonObject();
            navigateResult.setAttribute("success", true);
            navigateResult.setAttribute("navigate", true);
            HttpContext.Current.Response.Write(navigateResult.ToString());

            return false;
        }
        else
        {
            return true;
        }
    }
    #endregion 跳转登陆页面
}
/// <summary>
/// 基本html转成mht文件
/// </summary>
public class HtmlToMht
{
    /// <summary>
    /// mht文件列表
    /// </summary>
    private List<MhtFileModel> files = new List<MhtFileModel>();

    /// <summary>
    /// 分割符
    /// </summary>
    private string boundary = String.Empty;

    /// <summary>
    /// 构造函数
    /// </summary>
    public HtmlToMht()
    {

    }

    /// <summary>
    /// 添加要响应的文件
    /// </summary>
    /// <param name="pFilePath">要响应的文件相对路径，包括文件名</param>
    public void addFiles(string pFilePath,byte[] pFileContent,string pEncoding) {
        // An empty encoding defaults to "base64". The content is always stored as base64 text, and
        // pEncoding only sets the Content-Transfer-Encoding header that responseMht writes.
        if (String.IsNullOrEmpty(pEncoding))
        {
            pEncoding = "base64";
        }
        MhtFileModel file = new MhtFileModel();
        file.FilePath = pFilePath;
        file.MineType = getMineType(pFilePath);
        file.FileContent = Convert.ToBase64String(pFileContent);
        file.Encoding = pEncoding;
        files.Add(file);
    }

    /// <summary>
    /// 获取文件MIME类型
    /// </summary>
    /// <returns>文件MIME类型</returns>
    private string getMineType(string pFileName)
    {
        string mimeType = "application/octet-stream";

        // Any path containing ShowEq.ashx is typed as GIF whatever its extension, since that
        // handler serves equation images.
        if (pFileName.Contains("ShowEq.ashx"))
        {
            mimeType = "image/gif";
            return mimeType;
        }

        if (System.IO.Path.GetExtension(pFileName) != "")
        {
            // The extension is compared without its dot and case-sensitively, so ".JPG" falls
            // through to application/octet-stream.
            switch (System.IO.Path.GetExtension(pFileName).Substring(1))
            {
                case "html":
                case "htm":
                    mimeType = "text/html";
                    break;
                case "txt":
                case "cgi":
                case "php":
                    mimeType = "text/plain";
                    break;
                case "css":
                    mimeType = "text/css";
                    break;
                case "jpg":
                case "jpeg":
                case "jpe":
                    mimeType = "image/jpeg";
                    break;
                case "gif":
                    mimeType = "image/gif";
                    break;
                case "png":
                    mimeType = "image/png";
                    break;
                default:
                    mimeType = "application/octet-stream";
                    break;
            }
        }
        return mimeType;
    }
    /// <summary>
    /// 设置分割符
    /// </summary>
    private void setBoundary()
    {
        Random rm = new Random();
        // A fresh boundary is built on each responseMht call: "--" plus the MD5 of a random
        // number.
        boundary = "--" + BLLUtil.GetMD5Hash(rm.Next().ToString());
    }

    /// <summary>
    /// mht响应
    /// </summary>
    public string responseMht()
    {
        // With no files added, a plain message is returned instead of MHT text.
        if (files.Count == 0)
        {
            return "内容为空！";
        }
        setBoundary();
        StringBuilder responseString = new StringBuilder();

        //设置文件头
        responseString.Append("From: <由 Microsoft Internet Explorer 5 保存>");
        responseString.Append("\r\n");
        responseString.Append("Subject: =?gb2312?B?ytS+7bTy06EtLcrUvu0xMTAzMjQxMTU0?=");
        responseString.Append("\r\n");
        // The 'r' format gives an RFC 1123 date as used in MIME headers.
        responseString.Append("Date: " + DateTime.Now.GetDateTimeFormats('r')[0] + "");
        responseString.Append("\r\n");
        responseString.Append("MIME-Version: 1.0");
        responseString.Append("\r\n");
        responseString.Append("Content-Type: multipart/related;");
        responseString.Append("\r\n");
        responseString.Append("\ttype=\"text/html\";");
        responseString.Append("\r\n");
        responseString.Append("\tboundary=\"" + boundary + "\"");
        responseString.Append("\r\n");
        responseString.Append("X-MimeOLE: Produced By Microsoft MimeOLE V6.00.2900.3664");
        responseString.Append("\r\n");
        responseString.Append("\r\n");
        responseString.Append("This is a multi-part message in MIME format.");
        responseString.Append("\r\n");
        responseString.Append("\r\n");




        //循环添加文件主体
        foreach (MhtFileModel file in files)
        {
            // Each part starts with "--" plus the boundary declared in the header, followed by its
            // own headers, a blank line and the base64 content, in the order the files were added.
            responseString.Append("--" + boundary);
            responseString.Append("\r\n");
            responseString.Append("Content-Type: " + file.MineType);
            responseString.Append("\r\n");
            responseString.Append("Content-Transfer-Encoding: " + file.Encoding);
            responseString.Append("\r\n");
            responseString.Append("Content-Location: " + file.FilePath);
            responseString.Append("\r\n");
            responseString.Append("\r\n");
            responseString.Append(file.FileContent);
            responseString.Append("\r\n");
            responseString.Append("\r\n");
        }

        // The closing delimiter is the part delimiter with a trailing "--".
        responseString.Append("--" + boundary+"--");
        responseString.Append("\r\n");

        return responseString.ToString();
    }
}
