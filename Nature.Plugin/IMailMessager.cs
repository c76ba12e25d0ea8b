using System.Web;

namespace Nature.Plugin
{
    /// <summary>
    /// N3SDK发送邮件功能类
    /// </summary>
    public interface IMailMessager
    {
        /// <summary>
        /// 发送文本邮件
        /// </summary>
        /// <param name="reciever">接收者邮件地址</param>
        /// <param name="title">邮件标题</param>
        /// <param name="message">邮件内容</param>
        /// <returns></returns>
        bool SendMessage(string reciever, string title, string message);

        /// <summary>
        /// 发送邮件
        /// </summary>
        /// <param name="reciever">接收者邮件地址</param>
        /// <param name="title">邮件标题</param>
        /// <param name="message">邮件内容</param>
        /// <param name="isHtml">是否为HTML文件</param>
        /// <returns></returns>
        bool SendMessage(string reciever, string title, string message, bool isHtml);
    }
}
