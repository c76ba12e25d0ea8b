using System.Web.Services.Protocols;
using Nature.BLL;

namespace Nature.Common.Kit
{
    /// <summary>
    /// 考试客户端调用 ExamClientService 时随 SOAP 头传来的账号密码，
    /// IsValid 以系统自己的用户表验证；没有 SOAP 头（如 HttpPost 调用）即不通过
    /// </summary>
    public class ServiceSoapHeader : SoapHeader
    {
        public string UserName;

        public string PassWord;

        /// <summary>
        /// 验证 SOAP 头的账号密码，不通过时 msg 为返回给客户端的 json
        /// </summary>
        public bool IsValid(out string msg)
        {
            if (!string.IsNullOrEmpty(UserName) && USERManager.CheckLoginPassword(UserName, PassWord ?? string.Empty) != null)
            {
                msg = string.Empty;
                return true;
            }
            msg = "{\"isValid\":false,\"msg\":\"客户端身份验证失败！\"}";
            return false;
        }
    }
}
