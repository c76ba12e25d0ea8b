/*
 * Authenticates a user against the USERINFO table and maps the matching row into a USERINFO
 * object. CheckLogin finds candidate rows by name, picks a single row, compares an MD5 hash of
 * "storedName:password" with the stored PASSWORD, and rejects locked accounts by returning null.
 * CheckLoginState hands off to LoginChecker, and Logout always reports success.
 */
using System;
using System.Linq;
using System.Web;

using Nature.Model;
using System.Data;

using Nature.DAL.Util;
using Nature.BLL;
public class MELSANEXLogin : AbstractLoginChecker
{
    public MELSANEXLogin()
    { }


    /// <summary>
    /// 判断身份认证是否过期
    /// </summary>
    /// <returns></returns>
    public override bool CheckLoginState()
    {
        LoginChecker loginChecker = new LoginChecker();

        return loginChecker.CheckLoginState();


    }


    /// <summary>
    /// 用户登录接口
    /// </summary>
    /// <param name="userName"></param>
    /// <param name="password"></param>
    /// <returns>登陆信息</returns>
    public override USERINFO CheckLogin(string userName, string password)
    {
        // Spaces are removed before the name is used in both the SQL text and the DataTable
        // filter, so typing "ab c" searches for "abc".
        userName = userName.Replace(" ", "");
        // Single quotes are doubled because the name is concatenated straight into the SQL string
        // and into the Select filter below.
        string safeUserName = userName.Replace("'", "''");
        // The LIKE pattern matches a stored name made of exactly one letter followed by the typed
        // name. The second condition matches the typed name exactly. For example, input "123"
        // finds both "A123" and "123".
        string preSql = "select USERID,PASSWORD,NAME,CHINESENAME,USERCODE,DefaultSubjectID,COURSEID,LastUpdated,LastContacted,CreateID,Locked,LoginPosition from USERINFO where NAME like '[a-zA-Z]"+safeUserName+"' or name ='"+safeUserName+"'";
        IDBHelper idbhelper = DBUtil.GetInstance();
        DataTable dtlogin = new DataTable();
        idbhelper.Fill(dtlogin, preSql);
        if (dtlogin.Rows.Count > 0)
        {
            DataRow rowUser = dtlogin.Rows[0];
            // With several candidates (e.g. "A123" and "B123"), a row is accepted only if exactly
            // one has the exact typed name; otherwise login fails with null.
            if (dtlogin.Rows.Count > 1)
            {
                 DataRow[] dr = dtlogin.Select("Name='" + safeUserName + "'");
            if (dr.Length==1)
            {
                rowUser = dr[0];
            }else
            {
                return null;
            }
            }

            string sDBMD5Name = Convert.ToString(rowUser["Password"]);
            
            string strUstAtrl = rowUser["Name"].ToString() ;

            // The hash is built from the stored Name, not the typed one, so a prefix match on
            // "A123" hashes "A123:" plus the password.
            if (!(BLLUtil.GetMD5Hash(strUstAtrl + ":" + password).Equals(sDBMD5Name)))
            {
                   return null;
            }

            // A NULL Locked column counts as not locked because DB2Value falls back to false.
            bool bLocked = Convert.ToBoolean(DBUtil.DB2Value(rowUser["Locked"],false));
            if (bLocked)
            {
                return null;
            }
            USERINFO user = new USERINFO();

            user.UserID = Convert.ToInt32(rowUser["UserID"]);
            user.Name = rowUser["Name"].ToString() ;
            user.ChineseName = DBUtil.DB2Value(rowUser["ChineseName"],"").ToString();
            user.DefaultSubjectID = Convert.ToInt32(DBUtil.DB2Value(rowUser["DefaultSubjectID"],0));

            user.DefaultCourseID = Convert.ToInt32(DBUtil.DB2Value(rowUser["COURSEID"],0));
            user.Lastupdated = Convert.ToDateTime(rowUser["LastUpdated"]);
            user.LastContacted = DBUtil.DBDateTime2Null(rowUser["LastContacted"]);
            user.CreateID = Convert.ToInt32(DBUtil.DB2Value(rowUser["CreateID"],0));
            user.UserCode = rowUser["UserCode"].ToString() ;
            user.Locked = Convert.ToBoolean(DBUtil.DB2Value(rowUser["Locked"],false));
            


            user.LoginPosition = DBUtil.DB2Value(rowUser["LoginPosition"],"").ToString();
                      
            return user;
        }
        else
        {
            return null;
        }
    }

    /// <summary>
    /// 用户注销事件
    /// </summary>
    /// <returns>注销成功</returns>
    public override bool Logout()
    {
        return true;
    }
}
