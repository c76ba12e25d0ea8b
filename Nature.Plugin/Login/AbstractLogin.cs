/*
 * Declares the login operations a pluggable checker must supply: credential check, token state
 * lookup, token refresh and logout.
 */
using System.Web;

namespace Nature.Plugin.Login
{
    /// <summary>
    /// 登陆校验接口
    /// </summary>
    public abstract class AbstractLogin
    {
        /// <summary>
        /// Maps a token to its LoginInfo.
        /// </summary>
        public abstract LoginInfo CheckLoginState(string token);

        public abstract string RefreshLogin(params string[] para);

        /// <summary>
        /// 执行登陆操作
        /// </summary>
        public abstract string CheckLogin(string userName, string password);

        /// <summary>
        /// 执行登出操作
        /// </summary>
        public abstract bool Logout(string token);
       
    }
}
