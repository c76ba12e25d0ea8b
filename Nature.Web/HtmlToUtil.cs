/*
 * Packs an HTML fragment and the images it references into a single MHT string, built by
 * HtmlToMht. Each method scans the HTML with a regex, takes each source URL and maps it to a file
 * under the site's Temp folder; equation images are handled separately. The HTML goes in as
 * "temp.html", and each existing local file is added under its original URL, so the MHT resolves
 * the references in the HTML. Files that are not on disk are skipped.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;
using System.Security.Cryptography;
using System.IO;
using BLL = Nature.BLL;

/// <summary>
///HtmlToUtil 的摘要说明
/// </summary>
public class HtmlToUtil
{
    /// <summary>
    /// Physical site root with a trailing backslash, taken from the current HttpContext at
    /// construction, so an instance needs a live request.
    /// </summary>
    private string rootPath = string.Empty;
    public HtmlToUtil()
    {
        this.rootPath = System.Web.HttpContext.Current.Server.MapPath("~") + "\\";
    }

    /// <summary>
    /// Handles img, embed, video, audio, bgsound and object tags. Equation images are rendered
    /// through MimeTexUtil.
    /// </summary>
    public string ConvertImageFiles(string strContent)
    {
        HtmlToMht objMhtGenerator = new HtmlToMht();
        List<string> savedFiles = new List<string>();
        List<string> originList = new List<string>();
        Regex exp = new Regex("<(img|embed|video|audio|bgsound|object)[^<>]*>", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
        MatchCollection images = exp.Matches(strContent);
        if (images.Count == 0)
        {
            return strContent;
        }

        foreach (Match m in images)
        {
            string htmlTag = m.Value;
            string nodeID = GetHtmlNodeAttributeValue(htmlTag, "id");
            string nodeName = GetHtmlNodeAttributeValue(htmlTag, "name");
            string src = GetHtmlNodeAttributeValue(htmlTag, "src");
            originList.Add(src);
            string defaultLocalPath = string.Empty;
            #region 替换标签src为文件路径

            // For equation URLs, the text after '?' is URL-decoded and lowercased, and the
            // generator's output URL becomes the file path to read.
            if (!src.IndexOf("ShowEq.ashx").Equals(-1))//如果是公式生成的图片
            {
                string equation = System.Web.HttpUtility.UrlDecode(src.Split('?')[1]).ToLower(); ;
                MimeTexUtil generator = new MimeTexUtil(BLL.BLLUtil.CurrentContext);
                string url = string.Empty;
                generator.GetEquation(equation, out url);
                src = url;
            }
            else
            {
                defaultLocalPath = this.rootPath + "Temp";
                // Only the file name is kept, so "/upload/a/pic.png" becomes
                // "<root>\Temp\pic.png".
                src = System.IO.Path.Combine(defaultLocalPath, System.IO.Path.GetFileName(src));
            }

            // savedFiles and originList grow together, one entry per tag, so index i pairs a local
            // file with its original src below.
            savedFiles.Add(src);

            #endregion
        }
        // The HTML is added unchanged. The attachments rely on keeping their original URLs as
        // their names.
        objMhtGenerator.addFiles("temp.html", System.Text.Encoding.GetEncoding("utf-8").GetBytes(strContent), null);
        for (int i = 0; i < savedFiles.Count; i++)
        {
            string fileUrl = savedFiles[i];
            byte[] fileByte = null;
            if (File.Exists(fileUrl))
            {
                using (FileStream fsMin = File.OpenRead(fileUrl))
                {
                    fileByte = new byte[fsMin.Length];
                    byte[] buffer = new byte[1024];
                    UTF8Encoding temp = new UTF8Encoding(true);
                    int count = 0;
                    // Copies the file in 1024-byte chunks to offset count*1024. For a 2500-byte
                    // file the third chunk writes only j 0 to 451, because of the length check.
                    while (fsMin.Read(buffer, 0, buffer.Length) > 0)
                    {
                        for (int j = 0; j < 1024; j++)
                        {
                            if (count * 1024 + j < fileByte.Length)
                            {
                                fileByte[count * 1024 + j] = buffer[j];
                            }
                        }
                        count++;
                    }
                    objMhtGenerator.addFiles(originList[i], fileByte, null);
                }
            }
        }
        return objMhtGenerator.responseMht();
    }
    /// <summary>
    /// Only img tags with a src are handled. Equation images are mapped to a cached file name
    /// instead of being rendered again.
    /// </summary>
    public string HtmlToMht(string pContent)
    {
        HtmlToMht objMhtGenerator = new HtmlToMht();
        List<string> files = new List<string>();
        List<string> srcList = new List<string>();
        Regex rImg;
        // Captures the src value, with or without quotes, into the group "imgsrc", stopping at a
        // quote, whitespace or '>'.
        string pattern = @"(?is)<img[^>]*?(?:src)\s*=\s*(['""]?)(?<imgsrc>[^'""\s>]+)\1[^>]*>";
        rImg = new Regex(pattern, RegexOptions.IgnoreCase | RegexOptions.Compiled);
        MatchCollection matchSrc = rImg.Matches(pContent);
        foreach (Match m in matchSrc)
        {
            string url = m.Groups["imgsrc"].Value;
            srcList.Add(url);
            string localUrl = string.Empty;
            if (!url.IndexOf("ShowEq.ashx").Equals(-1))//如果是公式生成的图片
            {
                string equation = System.Web.HttpUtility.UrlDecode(url.Split('?')[1]).ToLower();
                equation = equation.Trim();
                // The equation is lowercased and trimmed before hashing, so "X^2 " and "x^2" map
                // to the same cached file.
                url = GetFilePathForCachedEqImage(equation);
                localUrl = this.rootPath + "Temp";
            }
            else
            {
                localUrl = this.rootPath + "Temp";
            }

            url = System.IO.Path.Combine(localUrl, System.IO.Path.GetFileName(url));
            //相应的文件地址
            files.Add(url);
        }
        objMhtGenerator.addFiles("temp.html", System.Text.Encoding.GetEncoding("utf-8").GetBytes(pContent), null);
        for (int i = 0; i < files.Count; i++)
        {
            string fileUrl = files[i];
            byte[] fileByte = null;
            if (File.Exists(fileUrl))
            {
                using (FileStream fsMin = File.OpenRead(fileUrl))
                {
                    fileByte = new byte[fsMin.Length];
                    byte[] buffer = new byte[1024];
                    UTF8Encoding temp = new UTF8Encoding(true);
                    int count = 0;
                    while (fsMin.Read(buffer, 0, buffer.Length) > 0)
                    {
                        for (int j = 0; j < 1024; j++)
                        {
                            if (count * 1024 + j < fileByte.Length)
                            {
                                fileByte[count * 1024 + j] = buffer[j];
                            }
                        }
                        count++;
                    }
                    objMhtGenerator.addFiles(srcList[i], fileByte, null);
                }
            }
        }
        return objMhtGenerator.responseMht();
    }


    #region equation method
    /// <summary>
    /// Base64 of the 16-byte MD5 is 24 characters. '+' and '/' are swapped for '-' and '_' so the
    /// result works as a file name, and "==" padding is kept.
    /// </summary>
    private string GetEquationHash(string equation)
    {
        using (MD5 md5 = new MD5CryptoServiceProvider())
        {
            byte[] hash = md5.ComputeHash(UTF8Encoding.UTF8.GetBytes(equation));

            return Convert.ToBase64String(hash).Replace("+", "-").Replace("/", "_");
        }
    }

    private string GetFilePathForCachedEqImage(string equation)
    {
        return "eq_" + GetEquationHash(equation) + ".gif";
    }
    #endregion

    #region node
    /// <summary>
    /// Finds attrName followed by optional spaces and '=', then reads the value. It returns an
    /// empty string if the attribute is absent. iStart is the attribute's index; iEnd is the index
    /// of the character that ended the value.
    /// </summary>
    private static string GetHtmlNodeAttributeValue(string htmlTag,
        string attrName,
        out int iStart,
        out int iEnd)
    {
        string value = string.Empty;
        iStart = 0;
        iEnd = 0;

        Match m = System.Text.RegularExpressions.Regex.Match(htmlTag,
             @"\b" + attrName + @"[\s]*=",
             System.Text.RegularExpressions.RegexOptions.IgnoreCase);

        if (m.Success)
        {
            iStart = m.Index;
            string afterEquals = htmlTag.Substring(m.Index + m.Value.Length);
            bool bIsFirstPos = true;
            string sOpenQuote = string.Empty;
            // Leading whitespace is skipped. A first character that is a quote opens a quoted
            // value. After that, any quote ends the value, as does whitespace outside quotes or an
            // unquoted '>'. For example, src="a b.png" gives "a b.png", and src=x.png> gives
            // "x.png".
            for (int i = 0; i < afterEquals.Length; i++)
            {
                if (Char.IsWhiteSpace(afterEquals, i))
                {
                    if (!bIsFirstPos)
                    {
                        if (sOpenQuote == "'" || sOpenQuote == "\"")//如果在双引号或单引号内
                        {
                            value += afterEquals[i];
                        }
                        else
                        {
                            iEnd = i;
                            break;
                        }
                    }
                    else
                        continue;
                }
                else if (afterEquals[i] == '\'')
                {
                    if (bIsFirstPos)
                        sOpenQuote = "'";
                    else
                    {
                        iEnd = i;
                        break;
                    }
                }
                else if (afterEquals[i] == '\"')
                {
                    if (bIsFirstPos)
                        sOpenQuote = "\"";
                    else
                    {
                        iEnd = i;
                        break;
                    }
                }
                else if (afterEquals[i] == '>' && sOpenQuote == string.Empty)
                {
                    iEnd = i;
                    break;
                }
                else
                {
                    value += afterEquals[i];
                }
                bIsFirstPos = false;
            }
            // Converts the offset inside afterEquals to a tag index. If no terminator was met,
            // iEnd is just the end of "attr=".
            iEnd = iStart + m.Length + iEnd;
        }
        return value;
    }

    /// <summary>
    /// Convenience overload that discards the positions.
    /// </summary>
    private static string GetHtmlNodeAttributeValue(string htmlTag,
        string attrName)
    {
        int iBegin, iEnd;
        return GetHtmlNodeAttributeValue(htmlTag, attrName, out iBegin, out iEnd);
    }
    #endregion node
}
