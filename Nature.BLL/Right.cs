/*
 * Answers permission questions for a user. GetRightItem loads the user's right IDs from
 * RightItemService once and keeps them in the web session under "RightItems". Later calls in that
 * session test against the stored list, whatever userID they pass.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.Security;
using Nature.Model;
using Nature.DAL;
using Nature.Common;


namespace Nature.BLL
{
    /// <summary>
    /// 权限操作类
    /// </summary>
    public class Right
    {

        /// <summary>
        /// 判断是否用户有任意组的权限
        /// </summary>
        /// <param name="userID"></param>
        /// <param name="parentRightID"></param>
        /// <returns></returns>
        public static bool IsExistModuleRights(int userID,int parentRightID)
        {
            return RightItemService.IsExistModuleRights(userID, parentRightID);
        }
        
        #region 优化代码2010-09-01
        /// <summary>
        /// 判断当前用户是否有指定权限
        /// </summary>
        /// <param name="userID"></param>
        /// <param name="rightID"></param>
        /// <returns></returns>
        public static bool GetRightItem(int userID, int rightID)
        {

            List<int> rightIDs = null;
            // A current HttpContext with a session is required here. Unlike the role filter, there
            // is no check for a missing request or session.
            object sessionRights = HttpContext.Current.Session["RightItems"];
            if (sessionRights == null)
            {
                rightIDs = RightItemService.GetRights(userID);
                HttpContext.Current.Session["RightItems"] = rightIDs;
            }
            else
            {
                rightIDs = sessionRights as List<int>;
            }
            return rightIDs.Contains(rightID);
        }
        #endregion
    }
}
