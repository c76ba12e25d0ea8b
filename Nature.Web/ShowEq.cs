/*
 * Serves LaTeX formulas as GIF images. The request's query string is taken as the formula and
 * rendered once by the external mimetex program into a Temp file named after a hash of the
 * formula, and that file is written back. Later requests for the same formula reuse the file
 * without starting mimetex.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Web;

/// <summary>
/// 公式图片：LaTeX 公式由 mimetex（Debian 的 mimetex 包）生成 gif，存于 Temp 目录（eq_散列.gif，与 HtmlToUtil 的命名相同）。
/// 作为 /Common/ShowEq.ashx 时，查询串即公式，返回它的 gif
/// </summary>
public class ShowEq : IHttpHandler
{
    /// <summary>
    /// The handler keeps no per-request fields, so one instance may serve every request.
    /// </summary>
    public bool IsReusable
    {
        get { return true; }
    }

    public void ProcessRequest(HttpContext context)
    {
        // UrlDecode also turns '+' into a space, so a literal plus must arrive as %2B.
        string latex = HttpUtility.UrlDecode(context.Request.Url.Query.TrimStart('?'));
        string gifFileName = CreateGifReturnName(latex, context.Server.MapPath("~"));
        context.Response.ContentType = "image/gif";
        context.Response.WriteFile(gifFileName);
    }

    /// <summary>
    /// 生成公式的 gif，返回它的完整路径
    /// </summary>
    /// <param name="latex">LaTeX 公式</param>
    /// <param name="tempPath">Temp 目录的上级路径</param>
    public static string CreateGifReturnName(string latex, string tempPath)
    {
        string dir = Path.Combine(tempPath, "Temp");
        Directory.CreateDirectory(dir);
        string gifFileName = Path.Combine(dir, "eq_" + GetEquationHash(latex) + ".gif");
        if (!File.Exists(gifFileName))
        {
            // 公式经文件传给 mimetex，免去命令行的转义
            string texFileName = gifFileName + ".tex";
            File.WriteAllText(texFileName, latex, new UTF8Encoding(false));
            ProcessStartInfo psi = new ProcessStartInfo("mimetex", "-e \"" + gifFileName + "\" -f \"" + texFileName + "\"");
            psi.UseShellExecute = false;
            psi.CreateNoWindow = true;
            using (Process p = Process.Start(psi))
            {
                p.WaitForExit();
            }
            File.Delete(texFileName);
        }
        return gifFileName;
    }

    private static string GetEquationHash(string equation)
    {
        using (MD5 md5 = MD5.Create())
        {
            byte[] hash = md5.ComputeHash(Encoding.UTF8.GetBytes(equation));
            // Base64 of the 16-byte MD5 is 24 characters ending in ==, and swapping + and / keeps
            // the name valid as a file name.
            return Convert.ToBase64String(hash).Replace("+", "-").Replace("/", "_");
        }
    }
}
