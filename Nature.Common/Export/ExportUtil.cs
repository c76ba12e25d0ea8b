/*
 * Sends a file download for the current HTTP request. Every public overload reduces its input to a
 * prefix byte array plus a content byte array and passes both to the private WebExportFile. That
 * method clears the response, sets the headers, writes the prefix (if any) and then the content,
 * and flushes. FilterFileName is separate: callers can use it to clean a name before passing it
 * in.
 */
using System;
using System.IO;
using System.Text;
using System.Web;

namespace Nature.Common.Export
{
    /// <summary>
    /// 把文件作为下载发给浏览器。
    /// </summary>
    public class ExportUtil
    {
        /// <summary>
        /// 把文本（UTF-8）作为附件 fileName 发给浏览器。
        /// </summary>
        public static void WebExportFile(string fileName, string content)
        {
            // The UTF-8 preamble (BOM) is sent ahead of the text, so a reader that checks for it,
            // such as FileUtil.GetFileEncoding, detects UTF-8.
            WebExportFile(fileName, Encoding.UTF8.GetPreamble(), Encoding.UTF8.GetBytes(content));
        }

        /// <summary>
        /// 把字节内容作为附件 fileName 发给浏览器。
        /// </summary>
        public static void WebExportFile(string fileName, byte[] data)
        {
            // An empty prefix makes the private writer skip its first BinaryWrite.
            WebExportFile(fileName, new byte[0], data);
        }

        /// <summary>
        /// 把服务器上的文件 filePath 作为附件 fileName 发给浏览器。
        /// </summary>
        public static void ExportServerFile(string fileName, string filePath)
        {
            // The whole file is read into memory first, so a missing file throws before the
            // response is touched.
            WebExportFile(fileName, File.ReadAllBytes(filePath));
        }

        /// <summary>
        /// 去掉文件名中不能使用的字符。
        /// </summary>
        public static string FilterFileName(string fileName)
        {
            StringBuilder sb = new StringBuilder(fileName.Length);
            foreach (char c in fileName)
            {
                // Drops control characters below 0x20 and the nine reserved characters. For
                // example, "a/b:c?.txt" becomes "abc.txt". A name made only of such characters
                // comes back empty.
                if (c >= 0x20 && "\\/:*?\"<>|".IndexOf(c) < 0)
                {
                    sb.Append(c);
                }
            }
            return sb.ToString();
        }

        private static void WebExportFile(string fileName, byte[] head, byte[] data)
        {
            // This needs a live request, because HttpContext.Current is null outside one.
            HttpResponse response = HttpContext.Current.Response;
            // Clearing discards anything already buffered, so no page markup ends up in the
            // downloaded bytes.
            response.Clear();
            response.ContentType = "application/octet-stream";
            // UrlEncode writes a space as "+", which percent-decoding in filename* would keep
            // literally. It is therefore rewritten, for example "a b.txt" → "a+b.txt" →
            // "a%20b.txt".
            string name = HttpUtility.UrlEncode(fileName, Encoding.UTF8).Replace("+", "%20");
            response.AddHeader("Content-Disposition", "attachment; filename=\"" + name + "\"; filename*=UTF-8''" + name);
            if (head.Length > 0)
            {
                response.BinaryWrite(head);     //Mono 的 BinaryWrite 不收空数组
            }
            response.BinaryWrite(data);
            // The response is flushed but not ended.
            response.Flush();
        }
    }
}
