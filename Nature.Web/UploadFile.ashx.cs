/*
 * Handles multipart uploads for logged-in users in a session-enabled HTTP handler. ProcessRequest
 * requires a positive user id and runs a request-wide file check. It then dispatches on the posted
 * "action" field to one of three upload routines, each gated by a permission. The two picture
 * routines save images through saveAsFile, which writes a content-hash-named file under ~/Temp and
 * caches the bytes in session under SessionList.CurImageDic_Edit. The user-photo routine pairs
 * each uploaded file with a user id taken by position from the session list "UA_UserPhotoList".
 * Results go back as JSON text, and rejections are logged, sometimes with a script alert or a 403
 * status.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.SessionState;

using System.IO;
using Nature.BLL;
using System.Configuration;
using Nature.Common.Json;
using Nature.Common;

public class UploadFile : IHttpHandler, IRequiresSessionState
{
    #region IHttpHandler Members
    public void ProcessRequest(HttpContext context)
    {
        try
        {
            // The action comes from the posted form, not the query string; when it is absent no
            // branch matches and the request is logged as invalid.
            String action = context.Request.Form["action"];

            // A positive id means a logged-in user; anything else skips every branch and falls
            // through to the invalid-request log below.
            int userid = LoginChecker.GetUserID();
            if (userid > 0)
            {
                // This right is read once and shared by the two picture actions; the user-photo
                // action checks User_Admin instead.
                bool canEditProblems = Nature.BLL.Right.GetRightItem(userid, (int)Rights.Problem_AddModDel);


                //重要：增加上传文件格式检查（闻所未闻的非法文件格式，上传之IIS会急剧损坏！两天啊！）
                if (!UploadUtil.ChekcUploadFiles())
                {
                    // UploadUtil.ChekcUploadFiles runs on the whole request before any dispatch,
                    // so a failure here stops every action.
                    Logger.Log(Logger.LEVEL.ERROR, "UploadFiles.ashx", "action:" + action + "上传非法文件格式!");
                    context.Response.Write("<script type='javascript'>alert('上传非法文件格式！');</script>");
                    return;
                }

                if ("uploadSinglePic".Equals(action))
                {
                    if (!canEditProblems)
                    {
                        Logger.Log(Logger.LEVEL.ERROR, "UploadFile.ashx",
                            "非法请求uploadSinglePic，" + context.Request.UserHostAddress + "," + context.Request.UserAgent);
                        // A denied request gets an empty response; only the log records the client
                        // IP and user agent.
                        return;
                    }
                    uploadSinglePic(context);
                    return;
                }
                else if ("uploadPicsFromWord".Equals(action))
                {
                    if (!canEditProblems)
                    {
                        Logger.Log(Logger.LEVEL.ERROR, "UploadFile.ashx",
                            "非法请求uploadPicsFromWord，" + context.Request.UserHostAddress + "," + context.Request.UserAgent);
                        return;
                    }
                    uplodePicsFromWord(context);
                    return;
                }
                else if ("uploadUserPhotos".Equals(action))
                {
                    bool canAdminUsers = Nature.BLL.Right.GetRightItem(userid, (int)Rights.User_Admin);
                    if (!canAdminUsers)
                    {
                        Logger.Log(Logger.LEVEL.ERROR, "UploadFile.ashx",
                            "非法请求uploadUserPhotos，" + context.Request.UserHostAddress + "," + context.Request.UserAgent);
                        return;
                    }
                    UploadUserPhotos(context);
                    return;
                }
            }
            //非法系统请求
            Logger.Log(Logger.LEVEL.ERROR, "UploadFile.ashx",
                "非法请求，" + context.Request.UserHostAddress + "," + context.Request.UserAgent);
        }
        catch (System.Exception ex)
        {
            // Every exception ends here after logging, so the client receives only what was
            // already written, possibly nothing.
            Logger.Log(Logger.LEVEL.ERROR, "Common/UploadFile.ashx", ex.Message + ex.StackTrace);
        }
    }

    /// <summary>
    /// The extension is the text after the last '.', lowercased, so "Scan.JPG" gives "jpg" and
    /// "a.tar.png" gives "png"; a name with no dot is compared as a whole.
    /// </summary>
    private bool IsValidateFile_Images(string fileName)
    {
        //文件扩展名
        string[] ext = { "jpg", "jpeg", "gif", "png", "bmp" };
        List<string> extList = new List<string>(ext);
        string fileExt = fileName.Substring(fileName.LastIndexOf('.') + 1).ToLower();

        // aspx and asp get their own log entry carrying the user id and IP before being rejected;
        // every other unlisted extension is rejected by the else branch.
        if ("aspx".Equals(fileExt) || "asp".Equals(fileExt))
        {
            Nature.Common.Logger.Log(Nature.Common.Logger.LEVEL.ERROR, "UploadFile.cs", "发现攻击试图：UserID," + LoginChecker.GetUserID() + ",IP:" + HttpContext.Current.Request.UserHostAddress + ",postedFile:" + fileName);
            return false;
        }

        if (extList.Contains(fileExt))
        {
            return true;
        }
        else
        {

            Nature.Common.Logger.Log(Nature.Common.Logger.LEVEL.ERROR, "UploadFile.cs", "上传非法文件格式"+fileExt+"!"+
                            HttpContext.Current.Request.UserHostAddress + "" + HttpContext.Current.Request.UserAgent.ToString());
            return false;
        }
    }

    /// <summary>
    /// This uses the same last-dot, lowercased extension rule as IsValidateFile_Images but accepts
    /// a wider list of media, document and archive types.
    /// </summary>
    private bool IsValidateFile_Courseware(HttpContext context, HttpPostedFile file)
    {
        //文件扩展名
        string[] ext = { "jpg", "gif", "bmp", "png", "mp3", "wmv", "mov", "mpeg", "avi", "asf", "vcd", "svcd", "rmvb", "rm", "flv", "mkv", "vob", "swf", "wav", "wma", "mid", "ra", "bmp", "mp4", "txt", "pdf", "doc", "docx", "xls", "xlsx", "ppt", "rar", "zip", "exe","blob" };
        List<string> extList = new List<string>(ext);
        string fileExt = file.FileName.Substring(file.FileName.LastIndexOf('.') + 1).ToLower();

        // 文件类型
        if ("aspx".Equals(fileExt) || "asp".Equals(fileExt))
        {
            Nature.Common.Logger.Log(Nature.Common.Logger.LEVEL.ERROR, "UploadFiles.aspx", "发现攻击试图：UserID," + LoginChecker.GetUserID() + ",IP:" + context.Request.UserHostAddress + ",postedFile:" + file.FileName);
            return false;
        }
        string fileMime = file.ContentType;

        if (extList.Contains(fileExt))
        {
            return true;
        }
        else
        {
            Nature.Common.Logger.Log(Nature.Common.Logger.LEVEL.ERROR, "UpdateFiles.aspx>IsValidateFile_Courseware", "未知文件格式：" + fileExt);
            return false;
        }
    }
    /// <summary>
    /// This older check looks only at the first file and requires both its extension and its
    /// reported ContentType to be in the lists.
    /// </summary>
    [Obsolete]
    private bool IsValidateFile(HttpFileCollection files)
    {
        //文件扩展名
        string[] ext = { "jpg", "gif", "jpeg", "png", "swf", "avi", "mpeg", "mpg", "mp3", "mp4", "wav", "wmv", "asf" };
        //文件mime
        string[] Mimes = { "image/gif", "image/x-png", "image/png", "image/pjpeg", "image/jpeg", 
	         "audio/mpeg", "video/mpeg", "video/mpeg4", "video/avi", "video/x-ms-wmv", 
	         "application/x-shockwave-flash" };

        List<string> extList = new List<string>(ext);
        List<string> MimesList = new List<string>(Mimes);

        string fileExt = files[0].FileName.Substring(files[0].FileName.LastIndexOf('.') + 1).ToLower();
        string fileMime = files[0].ContentType;

        Logger.Log(Logger.LEVEL.DEBUG, "UploadFile.IsValidateFile", "ContentType:" + fileMime + ";fileExt:" + fileExt);

        if (extList.Contains(fileExt) && MimesList.Contains(fileMime))
        {
            return true;
        }
        else
        {

            return false;
        }
    }

    /// <summary>
    /// 上传学生照片
    /// </summary>
    /// <param name="context"></param>
    private void UploadUserPhotos(HttpContext context)
    {
        JsonObject result = new JsonObject();
        HttpFileCollection files = context.Request.Files;
        Dictionary<String, byte[]> photos =
                                new Dictionary<string, byte[]>();

        int count = files.Count;
        if (count == 0) return;

        // The session list must hold the target user ids in the same order as the uploaded files,
        // because userIDs[i] is paired with files[i].
        List<String> userIDs = context.Session["UA_UserPhotoList"] as List<string>;
        for (int i = 0; i < count; i++)
        {//按顺序处理，Session中文件顺序与上传的文件顺序相同
            HttpPostedFile file = files[i];
            //重要：增加上传文件格式检查（闻所未闻的非法文件格式，上传之IIS会急剧损坏！两天啊！）
            if (!IsValidateFile_Images(file.FileName))
            {
                // One bad file aborts the batch with 403. Photos already handled earlier in the
                // loop stay saved, and the session dictionary is not stored.
                Logger.Log(Logger.LEVEL.ERROR, "UploadUserPhotos",
                    "批量上传用户照片，文件格式异常。fileName" + file.FileName);
                context.Response.StatusCode = 403;
                return;
            }
            // Zero-length files are skipped but still counted in the success message below.
            if (file.ContentLength > 0)
            {
                byte[] buffer = new byte[file.ContentLength];
                file.InputStream.Read(buffer, 0, file.ContentLength);
                // Dictionary.Add throws on a repeated user id; that exception ends up in
                // ProcessRequest's catch and is logged.
                photos.Add(userIDs[i], buffer);
                // The extension is passed without its dot, e.g. "a.png" gives "png".
                USERManager.SaveUserPhoto(Convert.ToInt32(userIDs[i]), buffer, Path.GetExtension(file.FileName).Replace(".", ""));
            }
        }
        // The session receives a map from user id to photo bytes for the files saved in this
        // request.
        context.Session["UA_UploadUserPhotos"] = photos;

        result.setAttribute("success", true);
        // count is the number of posted files, including any empty ones that were skipped.
        result.setAttribute("msg", "成功上传" + count + "张照片！");
        context.Response.Write(result.ToString());
    }

    /// <summary>
    /// 上传单张文化课扫描图片
    /// </summary>
    /// <param name="context"></param>
    private void uploadSinglePic(HttpContext context)
    {
        context.Response.ContentType = "text/html";
        //只允许含有一个文件
        HttpFileCollection files = context.Request.Files;
        int count = context.Request.Files.Count;
        if (count == 0) return;
        //重要：增加上传文件格式检查（闻所未闻的非法文件格式，上传之IIS会急剧损坏！两天啊！）
        HttpPostedFile file = context.Request.Files[0];
        if (!IsValidateFile_Images(file.FileName))
        {
            context.Response.Write("<script type='javascript'>alert('上传图片格式不正确！');</script>");
            return;
        }

        JsonObject result = saveAsFile(file, context);
        // saveAsFile returns an empty object for an empty file or a missing name, and then nothing
        // is written to the response.
        if (result.Count > 0)
        {
            string img = "<img src=\"" + ConfigurationManager.AppSettings["TempPath"] + "/" +
                    result.getAttribute("src").ToString() + "\" name=\"" + result.getAttribute("name").ToString() + "\" >";
            result.setAttribute("success", true);
            // The response is JSON carrying src, name, alt and success.
            context.Response.Write(result.ToString());
        }
    }


    /// <summary>
    /// 上传网页版框架中的文件，上传成功后将结果保存到session[SessionList.CurImageDic_Edit]中
    /// </summary>
    /// <param name="context"></param>
    private void uplodePicsFromWord(HttpContext context)
    {
        JsonObject result = new JsonObject();
        List<JsonObject> imgs = new List<JsonObject>();

        HttpFileCollection files = context.Request.Files;
        int count = files.Count;
        if (count == 0) return;

        for (int i = 0; i < count; i++)
        {
            HttpPostedFile file = files[i];

            //重要：增加上传文件格式检查（闻所未闻的非法文件格式，上传之IIS会急剧损坏！两天啊！）
            if (!IsValidateFile_Images(file.FileName))
            {
                // Stopping at the first bad file leaves earlier files already written to disk and
                // session, but no JSON is returned.
                context.Response.Write("<script type='javascript'>alert('上传图片格式不正确！');</script>");
                return;
            }

            JsonObject img = saveAsFile(file, context);
            // An empty placeholder keeps each array entry at the same index as its uploaded file.
            if (img.Count <= 0)
            {
                img.setAttribute("src", "");
                img.setAttribute("name", "");
                img.setAttribute("alt", "");
            }
            imgs.Add(img);
        }
        result.setAttribute("success", true);
        result.setAttribute("data", imgs.ToArray());
        context.Response.Write(result.ToString());
    }

    private JsonObject saveAsFile(HttpPostedFile pFile, HttpContext context)
    {
   
        JsonObject result = new JsonObject();
        int fileContentLength = pFile.ContentLength;
        if (fileContentLength > 0 && !string.IsNullOrEmpty(pFile.FileName))
        {
            // Files go to the application's ~/Temp folder, which is created on first use.
            string dirPath = System.Web.HttpContext.Current.Server.MapPath("~/Temp");
            if (!Directory.Exists(dirPath))
            {
                Directory.CreateDirectory(dirPath);
            }
            byte[] buffer = new byte[pFile.ContentLength];
            pFile.InputStream.Read(buffer, 0, pFile.ContentLength);
            //内存序列化解决IIS服务器自循环计数器溢出问题
            String hashedStr = BLLUtil.GetMD5Hash(buffer);
            // The original extension is kept with its dot and case, e.g. "scan.PNG" becomes hash +
            // ".PNG".
            string savedFileName = hashedStr + pFile.FileName.Substring(pFile.FileName.LastIndexOf('.'));
            String fileNameToSave = Path.Combine(dirPath, savedFileName);//拼接文件名
            if (!System.IO.File.Exists(fileNameToSave))//由hashedStr + pFile.FileName.Substring(pFile.FileName.LastIndexOf('.'));约束，不存在同名文件
            {
                pFile.SaveAs(fileNameToSave);
            }


            /*将图片保存至Session真实存储中，供BLLUtil.CheckImages检查保存图片时使用*/
            Dictionary<String, byte[]> imageDic = null;
            // The same dictionary instance is reused across uploads in this session and written
            // back below.
            if (context.Session[SessionList.CurImageDic_Edit] == null)
            {
                imageDic = new Dictionary<string, byte[]>();
            }
            else
            {
                imageDic = (Dictionary<String, byte[]>)context.Session[SessionList.CurImageDic_Edit];
            }
            // Content already present under the same hash name is not stored twice.
            if(!imageDic.ContainsKey(savedFileName))//避免重复存储
                imageDic.Add(savedFileName, buffer);

            context.Session[SessionList.CurImageDic_Edit] = imageDic;
            // src is the relative "Temp/" path, name is the bare hash and alt is the client's
            // original file name.
            result.setAttribute("src", "Temp/" + savedFileName);
            result.setAttribute("name", hashedStr);
            result.setAttribute("alt", pFile.FileName);

            //IIS服务器自循环计数器溢出问题解决办法1.约束命名方式2.GC手动回收
            GC.Collect();
        }
        return result;

    }

    /// <summary>
    /// Returning false means the handler instance is not reused, so each request is processed by a
    /// new one.
    /// </summary>
    public bool IsReusable
    {
        get
        {
            return false;
        }
    }
    #endregion
}
