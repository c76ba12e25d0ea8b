/*
 * Gives access to the current login: the user id stored in session, that user's branch group read
 * from the user cache, and one AbstractLogin implementation chosen by the LoginChecker app
 * setting. GetInstance builds that implementation on first use and keeps it in a static field, so
 * later calls get the same object. It falls back to DefaultLogin when the setting is absent or the
 * named type cannot be created.
 */
using System;
using System.Web;
using Nature.BLL;
using Nature.Model;
using Nature.Common;
using System.Configuration;

namespace Nature.Plugin.Login
{
    /// <summary>
    /// 登录检查生成器
    /// 采用注入式依赖，对于特殊的登陆认证校验，可以采用插件的形式加载特殊实现的校验逻辑
    /// 即采用 AbstractLogin的任意实现类来进行登陆操作。
    /// </summary>
    public class LoginCreator
    {
        /// <summary> 依赖实现类实例。 </summary>
        private static AbstractLogin _instance = null;
        /// <summary>
        /// Returns -1 both when no one is logged in (GetLoginUserID gave 0) and when the cache has
        /// no record for the id.
        /// </summary>
        public static int GetBranchGroupID()
        {
            int userID = GetLoginUserID();
            if (userID == 0)
            {
                return -1;
            }
            USERINFO user = CacheManager.GetCache_UserInfo(userID);
            if (user != null)
                return user.BranchGroupID;
            else return -1;
        }

        public static int GetLoginUserID()
        {
            // Returns 0 when there is no HTTP context or no LoginUserID in session; callers treat
            // 0 as not logged in.
            if (HttpContext.Current != null && HttpContext.Current.Session["LoginUserID"] != null)
                return Convert.ToInt32(HttpContext.Current.Session["LoginUserID"]);
            else
                return 0;
        }

        /// <summary>
        /// 获取指定的登录检查类的实例。
        /// </summary>
        /// <returns></returns>
        public static AbstractLogin GetInstance()
        {
            if (_instance == null)
            {
                try
                {
                    string loginType = ConfigurationManager.AppSettings["LoginChecker"];
                    if (loginType != null)
                    {
                        // Type.GetType returns null for a name it cannot resolve, which makes
                        // CreateInstance throw; that and a failed cast both land in the catch
                        // below.
                        _instance = (AbstractLogin)Activator.CreateInstance(Type.GetType(loginType));
                    }
                    else
                    {
                        _instance = new DefaultLogin();
                    }
                }
                catch (Exception ex)
                {
                    Logger.Log(Logger.LEVEL.ERROR, "LoginCreator", ex.Message + "\n" + ex.StackTrace);
                    _instance = new DefaultLogin();
                }
            }

            return _instance;
        }

        /// <summary> 绑定类型 </summary>
        public enum AccountBindType
        {
            /// <summary> 绑定类型 - 手机 </summary>
            PHONE = 1,
            /// <summary> 绑定类型 - 邮箱 </summary>
            EMAIL = 2,
            /// <summary> 绑定类型 - QQ </summary>
            QQ = 3,
            /// <summary> 绑定类型 - 微信 </summary>
            WEIXIN = 4
        }

        public enum ErrorCode
        {
            ValidationCode = 0, UserNamePwd = 1, Succeed = 2, UserNotExist = 3, UserInvalid = 4, ResetPhoneNumber = 5, APPInvalid=6
            , CheckPhoneNumber=7,LockAccount=8,ResetPassword=9,PwdStrengthVerify=10
        }
    }
}
