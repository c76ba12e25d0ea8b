/*
 * Wraps AccountChangeService for account-change queries and exports, and decides whether a student
 * may use a course, charging points when the course's consume type calls for it. Per-course states
 * are cached in the session as a dictionary from course ID to CourseConsumeStatus, under
 * CourseConsumeStatus: plus the user ID. CourseConsume, GetCourseConsumeStatus and CoursePay all
 * read that dictionary and write it back. The two buyout types also keep the running AccountChange
 * in the session under AccountChange_ plus the course and user IDs, so repeat calls extend that
 * one record instead of inserting new ones. Everything here needs a current HttpContext with
 * session state.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Web;
using System.Transactions;
using Nature.Common;
using Nature.DAL;
using Nature.Model;
using Nature.Common.Json;

namespace Nature.BLL
{
    /// <summary>
    /// 账户余额的操作管理
    /// </summary>
    public class AccountChangeManager
    {
        /// <summary>
        /// 获取账户余额的操作
        /// </summary>
        public static AccountChange GetAccountChange(int userID)
        {
            return AccountChangeService.GetAccountChange(userID);
        }

        /// <summary>
        /// 查找账户余额的操作的列表
        /// </summary>
        public static List<AccountChange> GetAccountChangeList(int start, int limit, string userortrueName, out int count)
        {
            // start and limit are passed straight through, and count receives whatever total the
            // service reports. The other paged methods here work the same way.
            return AccountChangeService.GetAccountChangeList(start, limit, userortrueName, out count);
        }
        /// <summary>
        /// 查找账户余额的操作的列表
        /// </summary>
        public static DataTable GetAccountChangeTable(int start, int limit, string UserorTrueName, out int count)
        {
            return AccountChangeService.GetAccountChangeTable(start, limit, UserorTrueName, out count);
        }

        /// <summary>
        /// 获取所有充值记录列表
        /// </summary>
        /// <param name="UserorTrueName">用户名或者真实姓名</param>
        public static DataTable ExportCreditsStatistics(string UserorTrueName)
        {
            return AccountChangeService.ExportCreditsStatistics(UserorTrueName);
        }

        /// <summary>
        /// 查找账户余额的操作的列表
        /// </summary>
        public static List<AccountChange> GetConsumptionTypeList(int start, int limit, int userID, out int count)
        {
            return AccountChangeService.GetConsumptionTypeList(start, limit, userID, out count);
        }
        /// <summary>
        /// 查找账户余额的操作的列表
        /// </summary>
        public static List<AccountChange> GetConsumptionTypeList(int start, int limit, int userID, out int count,string startTime,string EndTime,int type)
        {
            // Same query as the overload above, narrowed by the time range strings and the type
            // value, which the service interprets.
            return AccountChangeService.GetConsumptionTypeList(start, limit, userID,out count, startTime, EndTime, type);
        }

        /// <summary>
        /// 获取消费记录
        /// </summary>
        public static List<AccountChange> ExportConsumptionDetails(int userID)
        {
            return AccountChangeService.ExportConsumptionDetails(userID);
        }

        /// <summary>
        /// 获取某一时间段的消费记录
        /// </summary>
        public static List<AccountChange> ExportConsumptionDetails(int userID, string startTime, string EndTime, int type)
        {
            return AccountChangeService.ExportConsumptionDetails(userID, startTime, EndTime, type);
        }

        /// <summary>
        /// 获取读者流通统计
        /// </summary>
        /// <param name="UserorTrueName">用户名或者真实姓名</param>
        public static DataTable GetRCStatisticsTable(int start, int limit, string UserorTrueName, out int count)
        {
            return AccountChangeService.GetRCStatisticsTable(start, limit, UserorTrueName, out count);
        }
        /// <summary>
        /// 导出读者流通统计
        /// </summary>
        /// <param name="UserorTrueName">用户名或者真实姓名</param>
        public static DataTable ExportRCStatistics(string UserorTrueName)
        {
            return AccountChangeService.ExportRCStatistics(UserorTrueName);
        }

        /// <summary>
        /// 获取读者流通统计详细
        /// </summary>
        public static List<AccountChange> getRCStatisticsDetails(int start, int limit, int userID, out int count)
        {
            return AccountChangeService.getRCStatisticsDetails(start, limit, userID, out count);
        }

        /// <summary>
        /// 获取某以时间段的读者流通统计详细
        /// </summary>
        public static List<AccountChange> getRCStatisticsDetails(int start, int limit, int userID, out int count,string startTime,string EndTime,int type)
        {
            return AccountChangeService.getRCStatisticsDetails(start, limit, userID, out count, startTime, EndTime, type);
        }

        /// <summary>
        /// 获取读者流通统计详细
        /// </summary>
        public static List<AccountChange> ExportRCDetails(int userID)
        {
            return AccountChangeService.ExportRCDetails(userID);
        }


        /// <summary>
        /// 获取读者流通统计详细
        /// </summary>
        public static List<AccountChange> ExportRCDetails(int userID, string startTime, string EndTime, int type)
        {
            return AccountChangeService.ExportRCDetails(userID, startTime, EndTime, type);
        }
        /// <summary>
        /// 如果用户余额发生变化，插入变化
        /// </summary>
        public static bool InsertAccountChange(AccountChange accChange)
        {
            // CourseConsume and CoursePay treat this result as the balance check, and a false
            // result is shown to the user as insufficient balance.
            return AccountChangeService.InsertAccountChange(accChange);
        }

        /// <summary>
        /// 获取消费类型
        /// </summary>
        public static string getConsumptionType(int typeID)
        {
            // The same four AccountType values map to consumption labels here and to recharge
            // labels in getRechargeType. A typeID outside them makes the indexer throw
            // KeyNotFoundException.
            Dictionary<int, string> dict = new Dictionary<int, string>()
            { {Convert.ToInt32(AccountType.Recharge1), "计时消费"}, 
              {Convert.ToInt32(AccountType.Recharge2), "时段消费"},
              {Convert.ToInt32(AccountType.Recharge3), "买断消费"},
              {Convert.ToInt32(AccountType.BankOnline_Recharge), "下载试题"}
            };
            return dict[typeID].ToString();
        }

        /// <summary>
        /// 获取充值记录类型
        /// </summary>
        public static string getRechargeType(int typeID)
        {
            Dictionary<int, string> dict = new Dictionary<int, string>()
            { {Convert.ToInt32(AccountType.Recharge1), "充值卡支付充值"}, 
              {Convert.ToInt32(AccountType.Recharge2), "现金支付充值"},
              {Convert.ToInt32(AccountType.Recharge3), "校园一卡通支付充值"},
              {Convert.ToInt32(AccountType.BankOnline_Recharge), "网上银行支付充值"}
            };
            return dict[typeID].ToString();
        }

        /// <summary>
        /// 进行课程消费
        /// </summary>
        public static JsonObject CourseConsume(int courseID, int studentUserID)
        {
            // The result starts as success and only failure paths set it to false. A missing
            // setting, a free course, or a buyout call inside its charging interval therefore all
            // return success.
            JsonObject json = new JsonObject();
            json.setAttribute("success", true);
            // The id is the number of seconds since midnight; at 10:05:30 it is 10*3600 + 5*60 +
            // 30 = 36330.
            json.setAttribute("id", Convert.ToString(DateTime.Now.Hour * 3600 + DateTime.Now.Minute * 60 + DateTime.Now.Second));
            Dictionary<int, CourseConsumeStatus> dict = new Dictionary<int, CourseConsumeStatus>();
            if (HttpContext.Current.Session["CourseConsumeStatus:" + studentUserID] != null)
            {
                // A status cached by an earlier call is reused as is, without reloading it from
                // the service.
                dict = HttpContext.Current.Session["CourseConsumeStatus:" + studentUserID] as Dictionary<int, CourseConsumeStatus>;
            }
            CourseConsumeStatus status = null;
            if (dict.ContainsKey(courseID))
            {
                status = dict[courseID];
            }
            CoursePracticeSetting cps = CoursePracticeSettingService.GetCoursePracticeSetting(courseID, false, 0);
            if (cps == null)
            {
                // This return and the one for free courses skip the session update at the end, so
                // no status is cached for such courses.
                return json;
            }
            if (cps.ConsumeType.Equals(CourseConsumeType.免费.ToString()))
            {
                return json;
            }
            else if (cps.ConsumeType.Equals(CourseConsumeType.计时.ToString()) || cps.ConsumeType.Equals(CourseConsumeType.时段.ToString()) || cps.ConsumeType.Equals(CourseConsumeType.按月购买.ToString()))
            {
                // For the timed, time-slot and monthly types no points are charged here. The
                // method only checks the purchase recorded by CoursePay, and loads it from the
                // service when the session has none.
                if (status == null)
                {
                    status = AccountChangeService.GetCourseConsumeStatus(courseID, studentUserID);
                }
                if (status == null)
                {
                    // With no stored purchase, a fresh status marked as insufficient balance is
                    // cached. Because it has no StartTime, later calls fall into the not-purchased
                    // branch until CoursePay replaces the entry.
                    status = new CourseConsumeStatus();
                    json.setAttribute("success", false);
                    json.setAttribute("msg", "您没有课程的使用权限，请购买课程！");
                    status.Msg = json.getAttribute("msg").ToString();
                    status.Status = (int)CourseAuthStatus.余额不足;
                }
                else if(status.StartTime == null)
                {
                    json.setAttribute("success", false);
                    json.setAttribute("msg", "您未购买课程，请购买课程！");
                    status.Msg = json.getAttribute("msg").ToString();
                    status.Status = (int)CourseAuthStatus.余额不足;
                }
                else if (status.EndTime != null && status.EndTime < DateTime.Now)
                {
                    json.setAttribute("success", false);
                    json.setAttribute("msg", "您的课程已经于" + ((DateTime)status.EndTime).ToString("yyyy-MM-dd HH:mm:ss") + "到期，请重新购买课程！");
                    status.Msg = json.getAttribute("msg").ToString();
                    status.Status = (int)CourseAuthStatus.课程已到期;
                }                
            }
            else if (cps.ConsumeType.Equals(CourseConsumeType.买断.ToString()))
            {
                // Buyout charging: the first call inserts one AccountChange for cps.Points and
                // keeps it in the session. Later calls add cps.Points to that same record each
                // time an hour has passed since LastConsumeTime.
                AccountChange ac = null;
                if (HttpContext.Current.Session["AccountChange_" + courseID + "_" + studentUserID] != null)
                {
                    ac = (AccountChange)HttpContext.Current.Session["AccountChange_" + courseID + "_" + studentUserID];
                }
                if (ac == null)
                {
                    ac = new AccountChange();
                    // Both buyout branches record Category 1 and Type 1, while CoursePay records
                    // Type 2.
                    ac.Category = 1;
                    ac.Type = 1; 
                    ac.Userid = studentUserID;
                    ac.Courseid = courseID;
                    ac.Eventdate = DateTime.Now;
                    ac.Points = cps.Points;
                    ac.Starttime = ac.Eventdate;
                    ac.Description = "从" + ac.Eventdate + "开始使用课程" + COURSEManager.GetCourseName(courseID) + ",已经扣除" + ac.Points + "点积分";
                    if (status == null)
                    {
                        status = new CourseConsumeStatus();
                    }
                    // A failed insert is reported as insufficient balance, and ac is not stored,
                    // so the next call tries a fresh insert.
                    if (!InsertAccountChange(ac))
                    {
                        json.setAttribute("success", false);
                        json.setAttribute("msg", "余额不足，请尽快充值！");
                        status.Status = (int)CourseAuthStatus.余额不足;
                        status.Msg = "余额不足，请尽快充值！";
                    }
                    else
                    {
                        json.setAttribute("msg", ac.Description);
                        status.StartTime = (DateTime)ac.Starttime;
                        status.LastConsumeTime = (DateTime)ac.Starttime;
                        status.Status = (int)CourseAuthStatus.课程有效;
                        HttpContext.Current.Session["AccountChange_" + courseID + "_" + studentUserID] = ac;
                    }
                }
                else if (((DateTime)status.LastConsumeTime).AddHours(1) <= DateTime.Now)
                {
                    ac.Points += cps.Points;
                    ac.Endtime = DateTime.Now;
                    ac.Description = "从" + ac.Eventdate + "开始使用课程" + COURSEManager.GetCourseName(courseID) + ",已经扣除" + ac.Points + "点积分";
                    // UpdateAccount receives the updated running record and, separately, only the
                    // new increment to deduct.
                    if (!AccountChangeService.UpdateAccount(ac, cps.Points))
                    {
                        json.setAttribute("success", false);
                        json.setAttribute("msg", "余额不足，请尽快充值！");
                        status.Status = (int)CourseAuthStatus.余额不足;
                        status.Msg = "余额不足，请尽快充值！";
                    }
                    else
                    {
                        // LastConsumeTime moves forward only on success, so after a failed charge
                        // the next call is still past the interval and tries again.
                        status.LastConsumeTime = DateTime.Now;
                        json.setAttribute("msg", ac.Description);                        
                        status.Status = (int)CourseAuthStatus.课程有效;
                        HttpContext.Current.Session["AccountChange_" + courseID + "_" + studentUserID] = ac;
                    }
                }
            }
            else if (cps.ConsumeType.Equals(CourseConsumeType.买断按分钟.ToString()))
            {
                // Same flow as the buyout branch above, except that the charge repeats every
                // minute. Both branches use the same session key for the running record.
                AccountChange ac = null;
                if (HttpContext.Current.Session["AccountChange_" + courseID + "_" + studentUserID] != null)
                {
                    ac = (AccountChange)HttpContext.Current.Session["AccountChange_" + courseID + "_" + studentUserID];
                }
                if (ac == null)
                {
                    ac = new AccountChange();
                    ac.Category = 1;
                    ac.Type = 1; 
                    ac.Userid = studentUserID;
                    ac.Courseid = courseID;
                    ac.Eventdate = DateTime.Now;
                    ac.Points = cps.Points;
                    ac.Starttime = ac.Eventdate;
                    ac.Description = "从" + ac.Eventdate + "开始使用课程" + COURSEManager.GetCourseName(courseID) + ",已经扣除" + ac.Points + "点积分";
                    if (status == null)
                    {
                        status = new CourseConsumeStatus();
                    }
                    if (!InsertAccountChange(ac))
                    {
                        json.setAttribute("success", false);
                        json.setAttribute("msg", "余额不足，请尽快充值！");
                        status.Status = (int)CourseAuthStatus.余额不足;
                        status.Msg = "余额不足，请尽快充值！";
                    }
                    else
                    {
                        status.StartTime = (DateTime)ac.Starttime;
                        status.LastConsumeTime = (DateTime)ac.Starttime;
                        status.Status = (int)CourseAuthStatus.课程有效;
                        json.setAttribute("msg", ac.Description);
                        HttpContext.Current.Session["AccountChange_" + courseID + "_" + studentUserID] = ac;
                    }
                }
                else if (((DateTime)status.LastConsumeTime).AddMinutes(1) <= DateTime.Now)
                {
                    ac.Points += cps.Points;
                    ac.Endtime = DateTime.Now;
                    ac.Description = "从" + ac.Eventdate + "开始使用课程" + COURSEManager.GetCourseName(courseID) + ",已经扣除" + ac.Points + "点积分";
                    if (!AccountChangeService.UpdateAccount(ac, cps.Points))
                    {
                        json.setAttribute("success", false);
                        json.setAttribute("msg", "余额不足，请尽快充值！");
                        status.Status = (int)CourseAuthStatus.余额不足;
                        status.Msg = "余额不足，请尽快充值！";
                    }
                    else
                    {
                        status.LastConsumeTime = DateTime.Now;
                        status.Status = (int)CourseAuthStatus.课程有效;
                        json.setAttribute("msg", ac.Description);
                        HttpContext.Current.Session["AccountChange_" + courseID + "_" + studentUserID] = ac;
                    }
                }
            }  
          
            // A consume type that matches none of the branches leaves status null. An empty status
            // is then cached so the dictionary entry is never null after this method.
            if (status == null)
            {
                status = new CourseConsumeStatus();
            }
            if (dict.ContainsKey(courseID))
            {
                dict[courseID] = status;
            }
            else
            {
                dict.Add(courseID, status);
            }
            // Writing the dictionary back is needed when it was created here rather than taken
            // from the session.
            HttpContext.Current.Session["CourseConsumeStatus:" + studentUserID] = dict;
            return json;
        }

        /// <summary>
        /// 获取课程购买状态
        /// </summary>
        public static CourseConsumeStatus GetCourseConsumeStatus(int courseID, int userID)
        {
            Dictionary<int, CourseConsumeStatus> dict = new Dictionary<int, CourseConsumeStatus>();
            if (HttpContext.Current.Session["CourseConsumeStatus:" + userID] != null)
            {
                dict = HttpContext.Current.Session["CourseConsumeStatus:" + userID] as Dictionary<int, CourseConsumeStatus>;
            }
            // A cached entry is returned without querying the service, even when that entry is
            // null.
            if (dict.ContainsKey(courseID))
            {
                return dict[courseID];
            }

            // The service result is cached even when it is null. Such a user is then not looked up
            // again in this session until CourseConsume or CoursePay replaces the entry.
            CourseConsumeStatus status = AccountChangeService.GetCourseConsumeStatus(courseID, userID);
            dict.Add(courseID, status);
            HttpContext.Current.Session["CourseConsumeStatus:" + userID] = dict;
            return status;
        }

        /// <summary>
        /// 课程订阅
        /// </summary>
        public static JsonObject CoursePay(int courseID, int studentUserID,int monthCount)
        {
            JsonObject json = new JsonObject();
            CoursePracticeSetting cps= CoursePracticeSettingManager.GetCoursePracticeSetting(courseID, false);
            // A stored status is loaded so that a renewal can start from its EndTime. Without one,
            // a new status is tied to this course and student so it can be saved below.
            CourseConsumeStatus status=AccountChangeService.GetCourseConsumeStatus(courseID, studentUserID);
            if (status == null)
            {
                status = new CourseConsumeStatus();
                status.CourseID = courseID;
                status.StudentUserID = studentUserID;
            }
            AccountChange ac=new AccountChange();
            // The cost is the setting's points times monthCount for every type; 30 points over 3
            // months costs 90.
            ac.Points=cps.Points*monthCount;
            ac.Courseid = courseID;
            ac.Userid=studentUserID;
            ac.Eventdate = DateTime.Now;
            ac.Category = 1;          
            ac.Type = 2;    
            if(cps.ConsumeType==CourseConsumeType.按月购买.ToString())
            {
                // If the current period still ends in the future, the new months are added after
                // it; otherwise they start now. With an EndTime 10 days ahead and monthCount 1,
                // the new end is that EndTime plus one month.
                ac.Starttime = status.EndTime != null && status.EndTime > DateTime.Now ? status.EndTime : DateTime.Now;
                ac.Endtime = ((DateTime)ac.Starttime).AddMonths(monthCount);
                ac.Description = "购买课程《" + COURSEManager.GetCourseName(courseID) + "》" + monthCount + "个月的使用权，花费" + ac.Points + "点积分。";
            }
            else  if(cps.ConsumeType==CourseConsumeType.时段.ToString())
            {
                // Time-slot purchases start now and end at the setting's Deadline when it has one.
                ac.Starttime = DateTime.Now;
                if(cps.Deadline!=null)
                {
                    ac.Endtime =cps.Deadline;
                }
                ac.Description = "购买课程《" + COURSEManager.GetCourseName(courseID) + "》的使用权，花费" + ac.Points + "点积分。";
            }
            // For any other consume type, Starttime, Endtime and Description are not assigned
            // before the insert.
            if (!InsertAccountChange(ac))
            {
                json.setAttribute("success", false);
                json.setAttribute("msg", "余额不足，请尽快充值！");
                // On failure the status is only cached in the session, not saved through the
                // service.
                status.Status = (int)CourseAuthStatus.余额不足;
                status.Msg = "余额不足，请尽快充值！";
            }
            else
            {
                json.setAttribute("success", true);
                if (ac.Starttime != null)
                {
                    json.setAttribute("startTime",(DateTime) ac.Starttime);
                }
                // Endtime is null for a time-slot course without a Deadline, so endTime is then
                // left out.
                if (ac.Endtime != null)
                {
                    json.setAttribute("endTime", (DateTime)ac.Endtime);
                }
                status.Status = (int)CourseAuthStatus.课程有效;
                if (ac.Starttime != null)
                {
                    status.StartTime = (DateTime)ac.Starttime;
                }
                status.Msg = ac.Description;
                if (ac.Endtime != null)
                {
                    status.EndTime = (DateTime)ac.Endtime;
                    // The purchased period's end is also recorded as LastConsumeTime.
                    status.LastConsumeTime = (DateTime)ac.Endtime;
                }
                AccountChangeService.SaveCourseConsumeStatus(status);
            }
            // Updating the session dictionary lets CourseConsume and GetCourseConsumeStatus see
            // the new purchase at once, instead of an older cached entry.
            Dictionary<int, CourseConsumeStatus> dict = new Dictionary<int, CourseConsumeStatus>();
            if (HttpContext.Current.Session["CourseConsumeStatus:" + studentUserID] != null)
            {
                dict = HttpContext.Current.Session["CourseConsumeStatus:" + studentUserID] as Dictionary<int, CourseConsumeStatus>;
            }
            if (dict.ContainsKey(courseID))
            {
                dict[courseID] = status;
            }
            else
            {
                dict.Add(courseID, status);
            }
            HttpContext.Current.Session["CourseConsumeStatus:" + studentUserID] = dict;
            return json;
        }
    }       
}
