/*
 * Sends a check code by text message to a phone number.
 */
using System.Web;

namespace Nature.Plugin
{
    /// <summary>
    /// 发送短信验证码功能类
    /// </summary>
    public interface ISMSMessager
    {
        bool SendCheckCode(string phoneNumber, string checkCode);
    }
}
