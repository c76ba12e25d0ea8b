using System;
using Nature.BLL;
using Nature.Common;
using Nature.Model;

/// <summary>
///CheckUser 的摘要说明
/// </summary>
public class CheckUser
{
    /// <summary>
    /// 检验用户登录状态，重置后台session最后的访问时间戳
    /// </summary>
    /// <returns></returns>
    public static bool checkUserTimeOut()
    {
        // 更新 最后访问服务器时间戳
        System.Web.HttpContext.Current.Session["LastContacted"] = DateTime.Now;
        // 检查 用户登录状态
        return LoginChecker.GetInstance().CheckLoginState();
    }
}
