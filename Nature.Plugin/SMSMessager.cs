/*
 * Chooses one SMS sender for the whole application in a static constructor, which runs once before
 * first use. The SMSMessager app setting names a type, and the DLL name is that name minus its
 * last dotted part, so A.B.C is loaded from A.B.dll in the site's ~/BIN folder. That lookup uses
 * the current HTTP request. With no setting, ValleVelSMSMessager is used. If loading fails, the
 * sender stays null and SendCheckCode returns false without sending.
 */
using System;
using Nature.Common;


namespace Nature.Plugin
{
    public class SMSMessager
    {
        static ISMSMessager smsMessager;
        static SMSMessager()
        {
            if (smsMessager == null)
            {
                try
                {
                    string assemblyName = System.Configuration.ConfigurationManager.AppSettings["SMSMessager"];
                    Common.Logger.Log(Logger.LEVEL.DEBUG, "Initialize SMSMessager ", assemblyName);
                    if (!string.IsNullOrEmpty(assemblyName))
                    {
                        string dll = assemblyName.Substring(0, assemblyName.LastIndexOf(".")) + ".dll";
                        smsMessager = (ISMSMessager)Activator.CreateInstance(System.Reflection.Assembly.LoadFile(System.IO.Path.Combine(System.Web.HttpContext.Current.Server.MapPath("~/BIN"), dll)).GetType(assemblyName));
                    }
                    else
                    {
                        smsMessager = new ValleVelSMSMessager();
                    }
                }
                catch (Exception e)
                {
                    smsMessager = null;
                    Common.Logger.Log(Logger.LEVEL.ERROR, "Initialize SMSMessager Failed!", e.Message);
                }
            }
        }

        /// <summary>
        /// 发送验证码
        /// </summary>
        public static bool SendCheckCode(string phoneNumber, string checkCode)
        {
            if (smsMessager != null)
            {
                // Only the phone number is logged, not the check code.
                Logger.Log(Logger.LEVEL.DEBUG, "SMSMessager.SendCheckCode", "phoneNumber:" + phoneNumber);
                return smsMessager.SendCheckCode(phoneNumber, checkCode);
            }
            return false;
        }
    }
}
