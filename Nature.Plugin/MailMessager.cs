/*
 * Chooses one mail sender for the whole application in a static constructor, which runs once
 * before first use. The MailMessager app setting names a type, and the DLL name is that name minus
 * its last dotted part, so A.B.C is loaded from A.B.dll in the site's ~/BIN folder. That lookup
 * uses the current HTTP request. With no setting, ValleVelMailMessager is used. If loading fails,
 * the sender stays null and SendMessage returns false instead of sending.
 */
using System;
using Nature.Common;

namespace Nature.Plugin
{
    public class MailMessager
    {
        static IMailMessager messager;
        static MailMessager()
        {
            if (messager == null)
            {
                try
                {
                    string assemblyName = System.Configuration.ConfigurationManager.AppSettings["MailMessager"];
                    Common.Logger.Log(Logger.LEVEL.DEBUG, "Initialize SMSMessager ", assemblyName);
                    if (!string.IsNullOrEmpty(assemblyName))
                    {
                        string dll = assemblyName.Substring(0, assemblyName.LastIndexOf(".")) + ".dll";
                        messager = (IMailMessager)Activator.CreateInstance(System.Reflection.Assembly.LoadFile(System.IO.Path.Combine(System.Web.HttpContext.Current.Server.MapPath("~/BIN"), dll)).GetType(assemblyName));
                    }
                    else
                    {
                        messager = new ValleVelMailMessager();
                    }
                }
                catch (Exception e)
                {
                    messager = null;
                    Common.Logger.Log(Logger.LEVEL.ERROR, "Initialize SMSMessager Failed!", e.Message);
                }
            }
        }

        public static bool SendMessage(string mail, string title, string message)
        {
            // A null sender means initialisation failed, so there is nothing to send with.
            if (messager != null)
            {
                Logger.Log(Logger.LEVEL.DEBUG, "MailMessager.SendMessage", "MailReciever:" + mail + "，信息：" + title + message);
                return messager.SendMessage(mail, title, message);
            }
            return false;
        }
    }
}
