/*
 * Checks uploaded files in the current HTTP request by their file-name extension. The static
 * constructor builds fixed extension lists once, and CheckUploadFile picks one of them by a
 * category string. Before that lookup, it refuses server-script extensions by logging the attempt
 * and setting a 403 status. ChekcUploadFiles runs every file of the request through that check
 * with the "all" category. Each pass or fail decision is written to the log.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using Nature.Common;

/// <summary>
/// 文件上传组件
/// </summary>
public class UploadUtil
{
    /// <summary>
    /// 所有文件格式(供无法识别的情况使用)
    /// </summary>
    private static List<string> list_all = new List<string>();

    /// <summary>
    /// Excel文件格式
    /// </summary>
    private static List<string> list_xls = new List<string>();
    /// <summary>
    /// 文档文件格式
    /// </summary>
    private static List<string> list_doc = new List<string>();
    /// <summary>
    /// 导入文档文件格式
    /// </summary>
    private static List<string> list_import = new List<string>();
    /// <summary>
    /// 图片文件类型
    /// </summary>
    private static List<string> list_image = new List<string>();
    /// <summary>
    /// 多媒体文件类型（包含所有音频和视频格式）
    /// </summary>
    private static List<string> list_media = new List<string>();
    /// <summary>
    /// 视频文件类型
    /// </summary>
    private static List<string> list_video = new List<string>();
    /// <summary>
    /// 音频文件类型
    /// </summary>
    private static List<string> list_audio = new List<string>();

    /// <summary>
    /// Runs once before first use and replaces the empty lists from the field initializers; after
    /// that the lists are only read.
    /// </summary>
    static UploadUtil()
    {
        string[] strs = { "jpg", "jpeg", "gif", "bmp", "png", "mp3", "mp4", "wmv", "mov", "mpeg", "avi", "asf", "mkv", "vob", "wav", "aac", "amr", "ogg", "txt", "pdf", "doc", "docx", "xls", "xlsx", "ppt", "pptx", "rar", "zip", "exe", "blob" };
        list_all = new List<string>(strs);
        strs = new string[] { "xls", "xlsx" };
        list_xls = new List<string>(strs);
        strs = new string[] { "doc", "docx" };
        list_doc = new List<string>(strs);
        strs = new string[] { "doc", "docx", "xls", "xlsx", "txt" };
        list_import = new List<string>(strs);
        strs = new string[] { "jpg", "gif", "bmp", "png", "jpeg" };
        list_image = new List<string>(strs);
        strs = new string[] { "mp3", "wmv", "MOV", "mpeg", "avi", "asf", "mkv", "vob", "swf", "wav", "wma", "mp4", "aac", "amr", "ogg" };
        list_media = new List<string>(strs);
        strs = new string[] { "wmv", "MOV", "mpeg", "avi", "mkv", "mp4", "ogg" };
        list_video = new List<string>(strs);
        strs = new string[] { "mp3", "wav", "wma", "aac", "amr", "ogg" };
        list_audio = new List<string>(strs);
    }

    /// <summary>
    /// 检查整个上传文件列表中是否有类型外的文件
    /// </summary>
    /// <returns>要求的情况下返回true，否则返回false，如果返回false代表此次上传出错不用进行任何处理</returns>
    public static bool ChekcUploadFiles()
    {
        // An empty collection skips the loop, so a request with no files returns true.
        HttpFileCollection files = HttpContext.Current.Request.Files;
        for (int i = 0; i < files.Count; i++)
        {
            // Returns at the first rejected file, so later files are neither checked nor logged.
            if (!CheckUploadFile(files[i], "all"))
            {
                return false;
            }
        }

        return true;
    }
    /// <summary>
    /// Returns whether one file's extension is allowed for the category. The names "xls", "doc",
    /// "import", "image", "media", "video" and "audio" each select their own fixed list. Script
    /// extensions are refused before any category is looked at.
    /// </summary>
    public static bool CheckUploadFile(HttpPostedFile file, string category)
    {
        // Takes the text after the last dot and lowercases it, so "Report.Final.XLSX" gives
        // "xlsx". With no dot, LastIndexOf returns -1, the substring starts at 0 and the whole
        // name becomes the extension.
        string extension = file.FileName.Substring(file.FileName.LastIndexOf('.') + 1).ToLower();
        //服务器不允许上传程序类文件
        if ("aspx".Equals(extension) || "asp".Equals(extension) || "ashx".Equals(extension) || "asmx".Equals(extension) ||
            "php".Equals(extension) || "jsp".Equals(extension))
        {
            Logger.Log(Logger.LEVEL.ERROR, "UploadFiles.aspx", "发现攻击试图：UserID," + LoginChecker.GetUserID()
                + ",IP:" + HttpContext.Current.Request.UserHostAddress + ",Url:" + HttpContext.Current.Request.Url.ToString()
                + ",PostedFile:" + file.FileName);
            // Only the status code is set here and the response keeps going, so callers must stop
            // their own processing when this returns false.
            HttpContext.Current.Response.StatusCode = 403;
            return false;
        }
        else
        {
            string type = file.ContentType;
            bool legal = false;
            if ("xls".Equals(category))
            {
                legal = list_xls.Contains(extension);
            }
            else if ("doc".Equals(category))
            {
                legal = list_doc.Contains(extension);
            }
            else if ("import".Equals(category))
            {
                legal = list_import.Contains(extension);
            }
            else if ("image".Equals(category))
            {
                legal = list_image.Contains(extension);
            }
            else if ("media".Equals(category))
            {
                legal = list_media.Contains(extension);
            }
            else if ("video".Equals(category))
            {
                legal = list_video.Contains(extension);
            }
            else if ("audio".Equals(category))
            {
                legal = list_audio.Contains(extension);
            }
            else
            {
                // A null or empty category falls back to the full list, the same as "all".
                if (string.IsNullOrEmpty(category) || "all".Equals(category))
                {
                    legal = list_all.Contains(extension);
                }
                else
                {
                    // Any other category string is treated as the allowed extensions written out,
                    // matched by substring: with category "jpg,png" the extension "png" passes.
                    legal = category.Contains(extension);
                }
            }
            // Both outcomes are logged: rejections at error level with the category and the
            // extension, acceptances at info level.
            if (!legal)
            {
                Logger.Log(Logger.LEVEL.ERROR, "UploadUtil.CheckUploadFiles", "检查文件类别" + category + ",文件名：" + file.FileName + "，未知文件格式：" + extension);
            }
            else
            {
                Logger.Log(Logger.LEVEL.INFO, "UploadUtil.CheckUploadFiles", "检查文件类别" + category + ",上传文件名：" + file.FileName);
            }
            return legal;
        }
    }
}
