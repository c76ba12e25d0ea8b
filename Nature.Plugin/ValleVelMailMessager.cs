/*
 * Sends an email by posting a Base64-encoded JSON payload to an HTTP mail service and reports the
 * outcome as a boolean. The four-argument overload builds the request, checks the JSON reply's
 * success flag and logs either outcome, while the three-argument overload calls it with isHtml set
 * to false.
 */
using System;
using System.Collections.Generic;
using Nature.Common;
using Nature.Common.Json;
using Nature.BLL;

namespace Nature.Plugin
{
    public class ValleVelMailMessager : IMailMessager
    {
        #region IMailMessager 成员

        public bool SendMessage(string reciever, string title, string message)
        {
            return SendMessage(reciever, title, message, false);
        }

        public bool SendMessage(string reciever, string title, string message, bool isHtml)
        {
            // Every exception raised here, from the config lookup, the HTTP post or the reply
            // parsing, becomes a logged false instead of reaching the caller.
            try
            {
                string userCode = ConfigManager.GetConfig("CustomerNumber");
                JsonObject obj = new JsonObject();
                obj.setAttribute("reciever", reciever);
                obj.setAttribute("title", title);
                obj.setAttribute("message", message);
                obj.setAttribute("isHtml", isHtml);

                string sendMailUrl = "http://mail-gateway.example/data/service.aspx";
                Dictionary<string, string> dic = new Dictionary<string, string>();
                dic.Add("action", "SendMail");
                dic.Add("customernumber", userCode);
                // The JSON text is Base64-encoded from its UTF-8 bytes.
                dic.Add("data", Util.EncodeBase64("utf-8", obj.ToString()));
                // The key is the local date as eight digits, a hyphen, then the MD5 hash of the
                // customer number.
                string secretKey = (DateTime.Now.ToString("yyyyMMdd")) + "-" + Util.GetMD5Hash(userCode);
                dic.Add("secretKey", secretKey);
                string msg = HttpUtil.Post(sendMailUrl, dic);
                JsonObject jresult = new JsonObject(msg);
                // A reply whose success attribute is not true is thrown, so the catch logs the raw
                // reply and returns false.
                if (!Convert.ToBoolean(jresult.getAttribute("success")))
                    throw new Exception(msg);
                Logger.Log(Logger.LEVEL.ERROR, "SendMessage", "成功发送邮件！收件人："+reciever+",标题："+title);
                return true;
            }
            catch (Exception e)
            {
                Logger.Log(Logger.LEVEL.ERROR, "ValleVelMailMessager.SendMessage", "邮件发送失败！"+e.Message+e.StackTrace);
                return false;
            }
        }


        #endregion
    }
}
