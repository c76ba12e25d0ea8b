/*
 * Runs exam supervision for one test arrangement: student logins, paper commits, teacher actions
 * such as starting, pausing, extending or ending a test, and alerts about screen switching,
 * floating windows and face checks. Most actions follow one path: build an ExamLog, save it with
 * ExamLogService.AddExamLog to get an event ID, then create one ExamMessage per affected student
 * that carries that ID, usually with Response 0 so it stays pending. Cached state from
 * CacheManager is kept in step with the database in one of two ways. Either the cached object is
 * changed in place next to the database write, or the cache entry is removed after the write. This
 * covers the arrange, the per-student TestStudent records, the per-arrangement ExamMessage list
 * and the switch counts. The remaining methods pass straight through to ExamControlService,
 * ExamMessageService, ExamLogService or TestArrangeService.
 */
using System;
using System.Collections.Generic;
using Nature.Model;
using Nature.DAL;
using Nature.Common;
using System.Data;

namespace Nature.BLL
{
    public class ExamControlManager
    {

        /// <summary>
        /// 更新学生完成试题数量
        /// </summary>
        /// <param name="arrangeID"></param>
        /// <param name="studentUserID"></param>
        /// <param name="finishedProblems"></param>
        /// <returns></returns>
        public static Boolean UpdateStudentFinishedProblems(int arrangeID,int studentUserID,int finishedProblems)
        {
            // Passes straight to the data layer. No cached TestStudent is touched here, unlike the
            // commit methods further down, which update the cached record before writing.
            return ExamControlService.UpdateStudentFinishedProblems(arrangeID, studentUserID, finishedProblems);
        }
        /// <summary>
        /// 更新学生登录ip信息
        /// </summary>
        /// <param name="arrangeID"></param>
        /// <param name="studentUserID"></param>
        /// <param name="ip"></param>
        /// <param name="machineName"></param>
        /// <returns>0-1-2</returns>
        public static Int32 UpdateStudentLoginInfo(int arrangeID,int studentUserID,string ip,string machineName,string clientVer)
        {
            // Delegates to the six-argument overload, which does all of the seat, lateness, log
            // and message work, and returns its login count unchanged.
            return UpdateStudentLoginInfo(arrangeID,studentUserID,ip,machineName,string.Empty,clientVer);
        }
        /// <summary>
        /// 更新学生登录ip信息
        /// </summary>
        /// <param name="arrangeID"></param>
        /// <param name="studentUserID"></param>
        /// <param name="ip"></param>
        /// <returns></returns>
        public static Int32 UpdateStudentLoginInfo(int arrangeID, int studentUserID,string ip,string machineName,string settingXml,string clientVer)
        {
            // Both the arrange and its paper's setting come from the cache. The setting's settings
            // string must be well-formed XML whose root has a DelayLimit child, because that
            // element is read below without a null check.
            TestArrange ta = CacheManager.GetCache_TestArrange(arrangeID);
            TestSetting ts= CacheManager.GetCache_TestSetting(ta.PaperID);
            System.Xml.XmlDocument xd = new System.Xml.XmlDocument();
            xd.LoadXml(ts.settings);

            bool isLater = false;
            Int32 DelayMinute = -1;
            // A null first-login time means the data layer holds none for this student yet, so the
            // current time is used and lateness is measured from this login.
            DateTime? firstLoginTime= ExamControlService.GetStudentFirstLoginTime(arrangeID,studentUserID);
            if (firstLoginTime == null)
            {
                firstLoginTime =  DateTime.Now;
            }
            System.Xml.XmlElement xe = (System.Xml.XmlElement)xd.DocumentElement.SelectSingleNode(@"DelayLimit");
            // Used is parsed with Convert.ToBoolean, so it must read true or false in any letter
            // case. A missing attribute yields an empty string, which that conversion rejects with
            // a FormatException.
            if (System.Convert.ToBoolean(xe.GetAttribute("Used")))
            {
                // DelayMinute stays -1 when the limit is switched off. A configured 0 also
                // disables it, because the check below requires a value above zero.
                DelayMinute =System.Convert.ToInt32(xe.InnerText);                
            }
            // If the login happens before TestBeginTime, lateness is negative and can never exceed the
            // limit. For example, with the begin time at 9:00, a first login at 9:20 and a limit
            // of 15, lateness is 20 minutes, so the login is late.
            TimeSpan lateness = ((DateTime)firstLoginTime-ta.TestBeginTime);
            if (DelayMinute > 0 && lateness.TotalMinutes>=DelayMinute)
            {
                isLater = true;
            }
            bool allowMoreThanOne = false;
            // AllowLoginAgain is optional: when the element is absent, allowMoreThanOne stays
            // false and repeat logins after the begin time are not approved automatically. Its
            // value attribute goes through the same Convert.ToBoolean parsing as Used.
            System.Xml.XmlNode xn = xd.DocumentElement.SelectSingleNode(@"AllowLoginAgain");
            if (xn != null)
            {
                allowMoreThanOne = System.Convert.ToBoolean(((System.Xml.XmlElement)xn).GetAttribute("value"));
            }

            // Records this login's IP and client version. The returned count is used below as this
            // login's ordinal: above 1 marks a repeat login and is printed as the nth login, and
            // it is also the method's return value.
            Int32 count = ExamControlService.UpdateStudentLoginInfo(arrangeID,studentUserID,ip,clientVer);

            //创建考试日志
            ExamLog el = new ExamLog();
            el.Position = ip;
            // No teacher takes part in a login, so -1 is stored. The same value is copied into the
            // ExamMessage built further down.
            el.TeacherUserID = -1;
            el.StudentUserIDs = studentUserID.ToString();
            el.TestArrangeID = arrangeID;
            el.PaperID = ta.PaperID;
            el.EventMessage = "";
            el.EventTime = DateTime.Now;
            USERINFO ui = CacheManager.GetCache_UserInfo(studentUserID);
            string displayName = "";
            // When ChineseName is null or empty, displayName keeps that value and the name part of
            // the log text comes out empty. Otherwise the account name is appended in parentheses,
            // e.g. a name with account s01 becomes name(s01).
            displayName = ui.ChineseName;
            if (!string.IsNullOrEmpty(displayName))
            {
                displayName = displayName + "(" + ui.Name  + ")";   
            }

            #region 校验座位IP或计算机名称是否被修改过
            bool isWrongSeat = false;
            // The assigned seat is read from the student's row in this arrangement. In range mode
            // below it is replaced by an empty string.
            string assignedPosition =  TestPaperStudentsService.GetSudentPosition(arrangeID, studentUserID);
            string loginPosition = string.Empty;

            // IPLimitType 0 selects a per-student seat check. Any other value selects the
            // arrangement-wide list of IP ranges.
            if (ta.IPLimitType == 0)//按照座位限制：IPv4
            {
                // An empty assigned position means no seat rule applies, so isWrongSeat stays false.
                if (!string.IsNullOrEmpty(assignedPosition))//没有指定座位限制
                {
                    string[] positionParts = assignedPosition.Split(new char[] { '.', '。', '.' }, StringSplitOptions.RemoveEmptyEntries);
                    //判断以配置座位限制是IP还是机器名
                    if (positionParts.Length == 4)
                    {
                        // loginPosition is what the log text shows as the current seat, so it
                        // follows whichever kind of value is being compared.
                        loginPosition = ip;
                        if (ip != assignedPosition && ip != "127.0.0.1")
                        {
                            isWrongSeat = true;
                        }
                    }
                    else
                    {
                        loginPosition = machineName;
                        // Machine names are compared with case-sensitive string inequality, so
                        // LAB01 and lab01 count as different seats.
                        if (machineName != assignedPosition)
                        {
                            isWrongSeat = true;
                        }
                    }
                }
            }
            else//按照IP范围限制：IPv4(数字大小)
            {
                // IPRangeDirection 0 accepts an IP that falls inside any listed range. 1 flags an
                // IP that falls inside any listed range.
                int direction = ta.IPRangeDirection;
                loginPosition = ip;
                // assignedPosition is cleared here, so range-mode log text shows the login IP next
                // to an empty required seat.
                assignedPosition = "";
                //如：192.168.1.123
                //根据换行/回车，分割IP段
                foreach (string rangeLine in ta.IPRange.Split(new char[] { '\n','\r'}, StringSplitOptions.RemoveEmptyEntries))
                {
                    // Each line must contain a '-' so that rangeBounds[1] exists. Without it the index
                    // throws and the login call fails.
                    string[] rangeBounds = rangeLine.Split(new char[] { '-' });
                    string rangeStart = FormatIPTo3Length(rangeBounds[0]);
                    string rangeEnd = FormatIPTo3Length(rangeBounds[1]);
                    string paddedIP = FormatIPTo3Length(loginPosition);

                    if (string.Compare(paddedIP, rangeStart) >= 0 && string.Compare(paddedIP, rangeEnd) <= 0)
                    {
                        //需要截取单号机房、包含IP的逻辑，此处返回ture或false
                        if (direction == 0)//包含 直到返回 ture
                        {
                            // Under direction 0 a match on any line ends the search with the seat
                            // accepted, overriding a true left by an earlier non-matching line.
                            isWrongSeat = false;
                            break;
                        }
                        else if (direction == 1)//包含取反 直到返回 false
                        {
                            // Under direction 1 a match means the IP lies in an excluded range, so
                            // the seat is flagged and no further lines are read.
                            isWrongSeat = true;
                            break;
                        }
                           
                        // This is reached only when direction is neither 0 nor 1. Matching lines
                        // then leave the flag as it was, and the out-of-range branches below also
                        // do nothing, so the flag stays false.
                        continue;
                    }

                    // A non-matching line only sets a provisional result: under direction 0 the
                    // flag becomes true and stays true unless a later line matches, and under
                    // direction 1 it becomes false. Example with two lines where only the second
                    // holds the IP: direction 0 ends false, direction 1 ends true.
                    if (direction == 0)//包含 直到返回 false
                    {
                        isWrongSeat = true;
                    }
                    if (direction == 1)//包含取反 直到返回 ture
                    {
                        isWrongSeat = false;

                    }
                } 
            }
            #endregion

            //获取消息ID
            int eventID = 0;
            // A repeat login always gets the StudentLoginAgain type. The seat note and the
            // lateness note are both appended to the same text when they apply.
            if (count > 1)
            {
                //登录多次
                el.EventType = ExamLog.EnumType.StudentLoginAgain.ToString();
                string eventInfo = "考生"+displayName + "第" + count + "次登录考试";

                if (isWrongSeat)
                {
                    // In range mode assignedPosition was cleared above, so this text shows the
                    // login IP followed by an empty required seat.
                    eventInfo += "，当前登录座位" + loginPosition + "与限定的座位" + assignedPosition + "不符";
                }
                if (isLater)
                {
                    // The cast truncates toward zero, so 20.7 minutes of lateness reads as 20
                    // minutes.
                    eventInfo += "，迟到" + (int)lateness.TotalMinutes + "分钟登陆，超过了" + DelayMinute +"分钟的限制";
                }
                el.EventInfo = eventInfo;                
            }
            else
            {
                // On a first login lateness is tested before the seat. A login that is both late
                // and at the wrong seat is therefore logged with the lateness text only.
                if (isLater)
                {
                    el.EventType = ExamLog.EnumType.StudentLoginLater.ToString();
                    el.EventInfo = "考生" + displayName + "登录考试，迟到" + (int)lateness.TotalMinutes + "分钟登陆，超过了" + DelayMinute + "分钟的限制";
                }
                else if (isWrongSeat)
                {
                    // The wrong-seat case is stored with the same StudentLoginLater type as a late
                    // login, so only EventInfo tells the two apart.
                    el.EventType = ExamLog.EnumType.StudentLoginLater.ToString();
                    el.EventInfo = "考生" + displayName + "登录考试，当前登录座位" + loginPosition + "与要求的座位" + assignedPosition + "不符";
                }
                else 
                {
                    // Only this branch produces the plain StudentLogin type, which the check below
                    // uses to skip creating an ExamMessage.
                    el.EventType = ExamLog.EnumType.StudentLogin.ToString();
                    el.EventInfo = "考生" + displayName + "登录考试";
                }
            }
            // The returned ID links the ExamMessage built below to this log row.
            eventID = ExamLogService.AddExamLog(el);
            
            //登录迟到，重复登录，计算机名修改需要记录
            if (!el.EventType.Equals(ExamLog.EnumType.StudentLogin.ToString()))
            {
               int response=0;
               // Response 0 leaves the message pending for a teacher, and 1 marks it as handled
               // automatically. A seat or lateness problem always stays pending.
               if (isWrongSeat || isLater)
               {
                   response=0;//待处理,有弹出框，后续可进入
               }
               else 
               {
                   // This branch is reached only for a repeat login with no seat or lateness
                   // problem. Before the begin time it is accepted automatically. After the begin
                   // time AllowLoginAgain decides, and without that setting the message waits for
                   // a teacher.
                   if (ta.TestBeginTime > System.DateTime.Now)
                   {//考点已经开启，考试时间未开放
                       //考试切屏允许登录，否则禁止
                       response = 1;//自动处理

                   }else if (allowMoreThanOne)
                   {
                       //允许重复登录
                       response = 1;//自动回复
                   }else 
                   {
                       //禁止登录--等教师回复
                       response = 0;//待处理,有弹出框，后续可进入
                   }
               }              
                // This runs before AddExamMessage, so whatever it updates for this student cannot
                // include the message added just below.
                ExamMessageService.UpdateLoginMessageRecieved(arrangeID,studentUserID);//处理考试状态下的确认提示  

                ExamMessage em = new ExamMessage();
                em.EventID =  eventID;
                em.PaperID = el.PaperID;
                em.TestArrangeID = arrangeID;
                em.TeacherUserID = el.TeacherUserID;
                em.StudentUserID = studentUserID;
                // The message copies the log's type and text, so invigilators see the same wording
                // in the log and in the message.
                em.Type = el.EventType;
                em.Message = el.EventInfo;
                em.Response = response;
                ExamMessageService.AddExamMessage(em);
            }
            // The login count from the data layer is returned, not the response code chosen above.
            return count;
        }

        /// <summary>
        /// 恢复学生考试状态
        /// </summary>
        /// <param name="paperID"></param>
        /// <param name="userID"></param>
        public static void ResumeExamStatus(int paperID, int userID)
        {
            // Passes straight to the data layer. No cached TestStudent or ExamMessage is changed
            // here.
            ExamControlService.ResumeExamStatus(paperID, userID);
        }

        /// <summary>
        /// 重新统一ip格式
        /// </summary>
        /// <param name="pIp"></param>
        /// <returns></returns>
        public static string FormatIPTo3Length(string pIp)
        {
            string[] parts = pIp.Split(new char[] { '.' });
            string padded = "";
            foreach (string part in parts)
            {
                if (part.Length < 4)
                {
                    padded += part.PadLeft(3, '0');
                }
                else
                {
                    padded += part;
                }
            }
            // The result has no dots, so it only orders correctly against other strings built by
            // this method from addresses with the same number of parts.
            return padded;
        }

        /// <summary>
        /// 更新学生提交成绩信息
        /// </summary>
        /// <param name="arrangeID"></param>
        /// <param name="studentUserID"></param>
        /// <param name="commitStatus">0-未提交  大于0-提交</param>
        /// <returns></returns>
        public static bool UpdateStudentCommitInfo(int arrangeID,int studentUserID,int commitStatus)
        {
            // -1 is the no-score value. The full overload appends a score to the log text only
            // when it is zero or more, but it still stores -1 as the cached and saved Score.
            double userGetScore = -1;
            return UpdateStudentCommitInfo(arrangeID,studentUserID,commitStatus,userGetScore);
        }

        /// <summary>
        /// 更新学生提交成绩信息
        /// </summary>
        /// <param name="arrangeID"></param>
        /// <param name="studentUserID"></param>
        /// <param name="commitStatus">0-未提交  大于0-提交</param>
        /// <param name="userGetScore">用户客观题得分</param>
        /// <returns></returns>
        public static bool UpdateStudentCommitInfo(int arrangeID, int studentUserID, int commitStatus,double userGetScore)
        {
            // Reaches the full commit overload with an empty IP and an empty force reason, so the
            // log row has an empty position.
            return UpdateStudentCommitInfo(arrangeID,studentUserID,"",commitStatus,userGetScore,string.Empty);
        }
        /// <summary>
        /// 修改学生交卷(强制收卷限制)
        /// </summary>
        /// <param name="arrangeID"></param>
        /// <param name="studentUserID"></param>
        /// <param name="ip"></param>
        /// <param name="commitStatus"></param>
        /// <param name="userGetScore"></param>
        /// <param name="ForceReason"></param>
        /// <returns></returns>
        public static bool UpdateStudentCommitInfo_Recyle(int arrangeID, int studentUserID, string ip, int commitStatus, double userGetScore, string ForceReason)
        {
            #region 日志记录
            //创建考试日志
            ExamLog el = new ExamLog();
            // The forced-collection path logs the same StudentHandUp type as a normal commit. The
            // 已收卷 status and the fixed text are what set it apart.
            el.EventType = ExamLog.EnumType.StudentHandUp.ToString();
            el.Position = ip;
            el.TeacherUserID = -1;
            el.StudentUserIDs = studentUserID.ToString();
            el.TestArrangeID = arrangeID;
            // The paper ID comes from TestArrangeService here rather than from the cached arrange
            // used by the normal commit path.
            el.PaperID = TestArrangeService.GetPaperIDByTestArrangeID(arrangeID);
            el.EventMessage = "";
            el.EventTime = DateTime.Now;
            // User info is loaded through USERManager here, while the login and normal commit
            // paths read it from the user cache.
            USERINFO ui = USERManager.GetUserById(studentUserID);
            string displayName = "";
            displayName = ui.ChineseName;
            if (!string.IsNullOrEmpty(displayName))
            {
                displayName = displayName + "(" + ui.Name + ")";
            }
            string eventInfo = string.Empty;
            eventInfo = string.Format("考试已超时，系统自动回收试卷！",displayName);
            // A negative score, such as the -1 default, leaves the score sentence out of the text.
            // A score of zero is still reported.
            if (userGetScore >= 0)
            {
                    eventInfo = eventInfo + string.Format("，客观题得分：{0}。", userGetScore.ToString());
            }
            el.EventInfo = eventInfo;
            ExamLogService.AddExamLog(el);
            #endregion
            #region 内存学生成绩结算

            //更新缓存分数和交卷状态
            TestStudent ts = CacheManager.GetCache_TestStudents(arrangeID)[studentUserID];
            ts.Status = "已收卷";
            ts.CommitTime = DateTime.Now;
            ts.Score = userGetScore;
            // Score always takes the newest value, while MaxScore keeps the best. With MaxScore 70
            // and a new score of 65, Score becomes 65 and MaxScore stays 70.
            if (ts.MaxScore < userGetScore)
            {
                ts.MaxScore = userGetScore;
            }
            // ExamTimes grows only when the previous CommitStatus was 0, so committing again while
            // already committed adds no attempt. This check must come before CommitStatus is
            // overwritten on the next line.
            if (ts.CommitStatus == 0)
            {
                ts.ExamTimes++;
            }
            ts.CommitStatus = commitStatus;
            Logger.Log(Logger.LEVEL.INFO, "ExamControlManager.UpdateStudentCommitinfo", "考试结束，强制收卷，记录最好成绩。");

            #endregion
            //保存到数据库
            return ExamControlService.UpdateStudentCommitInfo(arrangeID,studentUserID,commitStatus,"已收卷",ForceReason,ts.ExamTimes,ts.Score);
        }
        /// <summary>
        /// 从二级服务器提交交卷状态
        /// </summary>
        /// <param name="arrangeID"></param>
        /// <param name="studentUserID"></param>
        /// <param name="ip"></param>
        /// <param name="commitStatus"></param>
        /// <param name="userGetScore"></param>
        /// <param name="serverURL"></param>
        /// <returns></returns>
        public static bool CommitPaperFromSubServer(int arrangeID, int studentUserID, string ip, int commitStatus, double userGetScore,string serverURL)
        {
            #region 日志记录
            //创建考试日志
            ExamLog el = new ExamLog();
            el.EventType = ExamLog.EnumType.StudentHandUp.ToString();
            el.Position = ip;
            el.TeacherUserID = -1;
            el.StudentUserIDs = studentUserID.ToString();
            el.TestArrangeID = arrangeID;
            el.PaperID = TestArrangeService.GetPaperIDByTestArrangeID(arrangeID);
            el.EventMessage = "";
            el.EventTime = DateTime.Now;
            USERINFO ui = CacheManager.GetCache_UserInfo(studentUserID);
            string displayName = "";
            displayName = ui.ChineseName;
            if (!string.IsNullOrEmpty(displayName))
            {
                displayName = displayName + "(" + ui.Name + ")";
            }
            string eventInfo = string.Empty;
            string serverName = string.Empty;
            // The server is matched by exact, case-sensitive URL. When no configured server
            // matches, List.Find returns null and the text names the main line instead.
            ServerConfig sc = CacheManager.GetCache_ServerList().Find(delegate(ServerConfig sConfig) {
                return sConfig.Url.Equals(serverURL) ;
            });
            if (sc != null)
            {
                serverName = sc.Name;
            }
            else { serverName = "主线"; }
            // The text holds the student's display name followed by the server name in brackets. A
            // score of zero or more is appended below.
            eventInfo = string.Format("考生{0}在【{1}】提交了试卷", displayName,serverName);
            if (userGetScore >= 0)
            {
                eventInfo = eventInfo + string.Format("，客观题得分：{0}。", userGetScore.ToString());
            }
            el.EventInfo = eventInfo;
            ExamLogService.AddExamLog(el);
            #endregion
            #region 内存学生成绩结算

            //更新缓存分数和交卷状态
            TestStudent ts = CacheManager.GetCache_TestStudents(arrangeID)[studentUserID];
            ts.Status = "已交卷";
            ts.CommitTime = DateTime.Now;
            ts.Score = userGetScore;
            if (ts.MaxScore < userGetScore)
            {
                ts.MaxScore = userGetScore;
            }
            if (ts.CommitStatus == 0)
            {
                ts.ExamTimes++;
            }
            ts.CommitStatus = commitStatus;
            Logger.Log(Logger.LEVEL.INFO, "ExamControlManager.UpdateStudentCommitinfo", "更新交卷状态，记录最好成绩。");
            #endregion
            //保存到数据库
            return ExamControlService.UpdateStudentCommitInfo(arrangeID, studentUserID, commitStatus, "已交卷", "", ts.ExamTimes, ts.Score);
        }
        /// <summary>
        /// 修改学生交卷
        /// </summary>
        /// <param name="arrangeID"></param>
        /// <param name="studentUserID"></param>
        /// <param name="commitStatus"></param>
        /// <param name="userGetScore">用户客观题得分</param>
        /// <returns></returns>
        public static bool UpdateStudentCommitInfo(int arrangeID,int studentUserID,string ip, int commitStatus, double userGetScore,string ForceReason)
        {
            #region 日志记录
            //创建考试日志
            ExamLog el = new ExamLog();
            el.EventType = ExamLog.EnumType.StudentHandUp.ToString();
            el.Position = ip;
            el.TeacherUserID = -1;
            el.StudentUserIDs = studentUserID.ToString();
            el.TestArrangeID = arrangeID;
            // The paper ID is read from the cached arrange, not from TestArrangeService as in the
            // two methods above.
            el.PaperID = CacheManager.GetCache_TestArrange(arrangeID).PaperID;
            el.EventMessage = "";
            el.EventTime = DateTime.Now;
            USERINFO ui = CacheManager.GetCache_UserInfo(studentUserID);
            string displayName = "";
            displayName = ui.ChineseName;
            if (!string.IsNullOrEmpty(displayName))
            {
                displayName = displayName + "(" + ui.Name + ")";
            }
            string eventInfo = string.Empty;
            // displayName fills the placeholder, so an empty Chinese name leaves only the
            // surrounding words.
            eventInfo = string.Format("考生{0}提交了试卷",displayName);
            if (userGetScore >= 0)
            {
                eventInfo = eventInfo + string.Format("，客观题得分：{0}。", userGetScore.ToString());
            }
            el.EventInfo = eventInfo;
            ExamLogService.AddExamLog(el);
            #endregion
            #region 内存学生成绩结算

            //更新缓存分数和交卷状态
            TestStudent student = CacheManager.GetCache_TestStudents(arrangeID)[studentUserID];
            student.Status = "已交卷";
            student.CommitTime = DateTime.Now;
            student.Score = userGetScore;
            if (student.MaxScore < userGetScore)
            {
                student.MaxScore = userGetScore;
            }
            if (student.CommitStatus == 0)
            {
                student.ExamTimes++;
            }
            student.CommitStatus = commitStatus;
            // This is written after ExamTimes may have been incremented, so it shows the attempt
            // number that includes this commit, along with the account name and the new score.
            Logger.Log(Logger.LEVEL.INFO, "ExamControlManager.UpdateStudentCommitinfo", "考生交卷,学号：" + student.UserName + ",第" + student.ExamTimes + "次,成绩：" + student.Score);
            #endregion
            //保存到数据库
            return ExamControlService.UpdateStudentCommitInfo(arrangeID, studentUserID, commitStatus, "已交卷", ForceReason, student.ExamTimes, student.Score);
        }
        /// <summary>
        /// 更新学生提交成绩信息
        /// </summary>
        /// <param name="arrangeID"></param>
        /// <param name="studentUserID"></param>
        /// <param name="commitStatus"></param>
        /// <param name="status"></param>
        /// <returns></returns>
        public static bool UpdateStudentCommitInfo(int arrangeID,int studentUserID,int commitStatus,String status)
        {            
            // Writes only the commit status and status text to the database. It touches neither
            // the exam log nor the cached TestStudent, so the cached record keeps its old values.
            return ExamControlService.UpdateStudentCommitInfo(arrangeID,studentUserID,commitStatus,status);
        }
        /// <summary>
        /// 修改学生错题订正
        /// </summary>
        /// <param name="arrangeID"></param>
        /// <param name="studentUserID"></param>
        /// <param name="commitStatus"></param>
        /// <param name="userGetScore"></param>
        /// <returns></returns>
        public static bool UpdateStudentCommitInfo_Revisal(int arrangeID, int studentUserID,string ip, int commitStatus, decimal userGetScore, string ForceReason)
        {
            #region 日志记录
            //创建考试日志
            ExamLog el = new ExamLog();
            // Corrections are also logged with the StudentHandUp type. The 已订正 status and the
            // correction text set them apart.
            el.EventType = ExamLog.EnumType.StudentHandUp.ToString();
            el.Position = ip;
            el.TeacherUserID = -1;
            el.StudentUserIDs = studentUserID.ToString();
            el.TestArrangeID = arrangeID;
            el.PaperID = CacheManager.GetCache_TestArrange(arrangeID).PaperID;
            el.EventMessage = "";
            el.EventTime = DateTime.Now;
            USERINFO ui = USERManager.GetUserById(studentUserID);
            string displayName = "";
            displayName = ui.ChineseName;
            if (!string.IsNullOrEmpty(displayName))
            {
                displayName = displayName + "(" + ui.Name + ")";
            }
            string eventInfo = string.Empty;
            eventInfo = string.Format("学生{0}订正了错题，提交修改！",displayName);
            // The decimal score is compared with zero, so a negative value leaves the score
            // sentence out, as in the double-score overloads.
            if (userGetScore >= 0)
            {
                eventInfo = eventInfo + string.Format("，客观题得分：{0}。", userGetScore.ToString());
            }
            el.EventInfo = eventInfo;
            ExamLogService.AddExamLog(el);
            #endregion
            #region 内存学生成绩结算

            //更新缓存分数和交卷状态
            TestStudent ts = CacheManager.GetCache_TestStudents(arrangeID)[studentUserID];
            ts.Status = "已订正";
            ts.CommitTime = DateTime.Now;
            // The decimal score is converted to double for the cached record. The same conversion
            // is repeated for the MaxScore comparison and assignment, so all three use the same
            // double value.
            ts.Score =Convert.ToDouble(userGetScore);
            if (ts.MaxScore < Convert.ToDouble(userGetScore))
            {
                ts.MaxScore = Convert.ToDouble(userGetScore);
            }
            if (ts.CommitStatus == 0)
            {
                ts.ExamTimes++;
            }
            ts.CommitStatus = commitStatus;
            Logger.Log(Logger.LEVEL.INFO, "ExamControlManager.UpdateStudentCommitinfo", "学生订正了错题，记录订正后的成绩。");
            #endregion

            // The database receives the converted double score and the attempt count as settled in
            // the cache above.
            return ExamControlService.UpdateStudentCommitInfo(arrangeID,studentUserID,commitStatus, "已订正", ForceReason, ts.ExamTimes, ts.Score);
        }

        /// <summary>
        /// 监考员查看学生答卷
        /// </summary>
        /// <param name="teacherUserID"></param>
        /// <param name="position"></param>
        /// <param name="arrangeID"></param>
        /// <returns></returns>
        public static bool ViewStudentAnswer(int teacherUserID, String studentName, String position, int arrangeID)
        {
            // The student ID is looked up by name only to fill StudentUserIDs in the log row.
            int studentID = USERManager.GetUserID(studentName);
            // Only one log row is written, with the viewing teacher as actor. No ExamMessage is
            // created, so the student gets no notice of the view.
            ExamLogService.AddExamLog(new ExamLog()
            {
                EventType = ExamLog.EnumType.TeacherReadPaper.ToString(),
                Position = position,
                TeacherUserID = teacherUserID,
                StudentUserIDs = studentID.ToString(),
                TestArrangeID = arrangeID,
                PaperID = TestArrangeService.GetPaperIDByTestArrangeID(arrangeID),
                EventMessage = System.DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"),
                EventTime = System.DateTime.Now,
                EventInfo = "查阅了考生 " + studentName + " 的试卷"
            });
            // The method returns true regardless of what the log call produced.
            return true;
        }

        /// <summary>
        /// 更新学生考试开始时间
        /// </summary>
        /// <param name="arrangeID"></param>
        /// <param name="studentUserID"></param>
        /// <returns></returns>
        public static bool UpdateStudentExamBeginTime(int arrangeID, int studentUserID)
        {

            // Writes the begin time through the data layer only. No cached TestStudent is changed.
            return ExamControlService.UpdateStudentExamBeginTime(arrangeID,studentUserID);
        }

        /// <summary>
        /// 无限制考试，立刻开始考试
        /// </summary>
        /// <param name="teacherUserID"></param>
        /// <param name="position"></param>
        /// <param name="arrangeID"></param>
        /// <returns></returns>
        public static bool StartTestNow(int teacherUserID, String position, int arrangeID,DateTime startTime)
        {
            int paperID = 0;
            TestArrange ta = TestArrangeService.GetTestArrangeByID(arrangeID);
            // When IsFreeTimeStart is 0, the end time is recomputed from the new start: a start at
            // 8:50 with 90 allocated minutes ends at 10:20. Otherwise only the start time changes
            // and the stored end time is written back as it was.
            if (ta.IsFreeTimeStart==0)
            {
                ta.TestBeginTime = startTime;
                ta.TestEndTime = ta.TestBeginTime.AddMinutes(ta.TimeAllocated);
            }
            else {
                ta.TestBeginTime = startTime;
            }
            // The database is written first and the cached arrange removed afterwards, so the next
            // GetCache_TestArrange call loads the new times.
            TestArrangeService.UpdateArrange(arrangeID, ta.TestArrangeName, ta.TestBeginTime, ta.TestEndTime, ta.IsFreeTimeStart, ta.AdminUserID, ta.PaperID);
            CacheManager.Remove_TestArrange(arrangeID);//修改数据库后删除值
           
            paperID = ta.PaperID;
            //创建考试日志
            ExamLog el = new ExamLog();
            el.EventType = ExamLog.EnumType.TestStart.ToString();
            el.Position = position;
            el.TeacherUserID = teacherUserID;
            // -1 is stored in place of a list of student IDs. Each arranged student still gets a
            // separate message below.
            el.StudentUserIDs = "-1";
            el.TestArrangeID = arrangeID;
            el.PaperID = paperID;
            el.EventMessage = System.DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
            el.EventTime = System.DateTime.Now;
            // EventMessage already holds the formatted current time, and the info text reuses it
            // so the two agree.
            el.EventInfo = "考试在" + el.EventMessage.ToString() + "提前开始考试";
            int eventID = ExamLogService.AddExamLog(el);

            // Recipients come from the arrangement's student list in the database, not from the
            // cached TestStudent dictionary that other methods use.
            List<UserStudentsInfo> usiList = TestPaperStudentsService.GetArrangeStudents(arrangeID);
            foreach (UserStudentsInfo usi in usiList)
            {
                ExamMessageService.AddExamMessage(new ExamMessage()
                {
                    EventID = eventID,
                    PaperID = paperID,
                    TestArrangeID = arrangeID,
                    TeacherUserID = el.TeacherUserID,
                    StudentUserID = usi.USERID,
                    Type = ExamLog.EnumType.TestStart.ToString(),
                    Message = "",
                    Response = 0
                });
            }
            return true;
        }


        /// <summary>
        /// 给试卷加时
        /// </summary>
        /// <param name="pArrangeID"></param>
        /// <param name="minutes"></param>
        /// <returns>true-成功</returns>
        public static bool AddPaperTimeAllocated(int teacherUserID, String position, int arrangeID, int minutes)
        {

            // The cached TestStudent dictionary supplies both the ID list for the log and the
            // message recipients. paperID ends up as the last student's value and stays 0 when the
            // dictionary is empty.
            Dictionary<int, TestStudent> allStudent = CacheManager.GetCache_TestStudents(arrangeID);

            //创建考试日志
            ExamLog el = new ExamLog();
            el.EventType = ExamLog.EnumType.PaperAddTime.ToString();
            el.Position = position;
            el.TeacherUserID = teacherUserID;
            el.TestArrangeID = arrangeID;
            int paperID = 0;
            string studentIDs = string.Empty;
            string studentNames = string.Empty;
            foreach (TestStudent ts in allStudent.Values)
            {
                paperID = ts.PaperID;
                studentIDs += ts.StudentUserID + ",";
                
            }
            // IDs are joined as 12,15,31 by adding a comma after each one and trimming the last.
            // With no students the list is empty.
            el.StudentUserIDs = studentIDs.TrimEnd(',');

            //更新考试安排
            TestArrange arrange = CacheManager.GetCache_TestArrange(arrangeID);
            // The end time moves by the given minutes, e.g. 10:00 plus 15 gives 10:15. AddTime
            // accumulates across calls.
            DateTime testEndTime = System.Convert.ToDateTime(arrange.TestEndTime).AddMinutes(minutes);
            arrange.AddTime += minutes;
            arrange.TestEndTime = testEndTime;

            // The cached arrange object was changed in place and is removed right after the
            // database update, so later reads load it from the database.
            TestArrangeService.UpdateArrangeAddTime(arrangeID, minutes, testEndTime);
            CacheManager.Remove_TestArrange(arrangeID);//修改数据库后删除值

            el.PaperID = paperID;
            // The minute count is stored as text in EventMessage and again in each
            // ExamMessage.Message.
            el.EventMessage = minutes.ToString();
            el.EventTime = System.DateTime.Now;
            el.EventInfo = "考试总时间延长了" + minutes + "分钟";

            int eventID = ExamLogService.AddExamLog(el);
            // Each new message goes to the database and is also added to the cached message list,
            // so readers of that list see it without a reload.
            List<ExamMessage> messages = CacheManager.GetCache_ExamMessage(arrangeID);
            foreach (TestStudent ts in allStudent.Values)
            {
                ExamMessage em = new ExamMessage();
                em.EventID = eventID;
                em.PaperID = paperID;
                em.TestArrangeID = arrangeID;
                em.TeacherUserID = el.TeacherUserID;
                em.StudentUserID = ts.StudentUserID;
                em.Type = ExamLog.EnumType.PaperAddTime.ToString();
                em.Message = minutes.ToString();
                em.EventTime = System.DateTime.Now;
                em.Response = 0;
                ExamMessageService.AddExamMessage(em);
                messages.Add(em);
            }
            return true;
        }
        /// <summary>
        /// 给个别学生时间
        /// </summary>
        /// <param name="arrangeID"></param>
        /// <param name="studentNames"></param>
        /// <param name="minutes"></param>
        /// <returns></returns>
        public static bool AddStudentExamTime(int teacherUserID, string position, int arrangeID, string studentNames, int minutes)
        {
            // Names are split on commas without trimming and matched exactly and case-sensitively
            // against UserName, so a space after a comma stops that name from matching. Names that
            // match no cached student are skipped without notice.
            string[] sNames = studentNames.Split(new char[] { ',' });
            Dictionary<int, TestStudent> allStudent = CacheManager.GetCache_TestStudents(arrangeID);
            List<int> sIDs = new List<int>();
            foreach (TestStudent ts in allStudent.Values)
            {
                foreach (string sName in sNames)
                {
                    if (ts.UserName.Equals(sName))
                    {
                        sIDs.Add(ts.StudentUserID);
                        // The database is updated for each matched student inside the loop, before
                        // the log row is written.
                        ExamControlService.UpdateStudent_AddTime(arrangeID, ts.StudentUserID, minutes);
                        // The break after the first match means each cached student is added at
                        // most once, even when the name appears twice in the list.
                        break;
                    }
                }

            }
            //创建考试日志
            ExamLog el = new ExamLog();
            el.EventType = ExamLog.EnumType.StudentAddTime.ToString();
            el.Position = position;
            el.TeacherUserID = teacherUserID;
            // Only matched IDs go into the log, while EventInfo below repeats the raw name string,
            // including names that matched nobody.
            el.StudentUserIDs = BLLUtil.ListToString(sIDs);
            el.TestArrangeID = arrangeID;
            int paperID = 0;
            // The paper ID comes from the first cached student, or stays 0 when the dictionary is
            // empty.
            foreach (TestStudent ts in allStudent.Values)
            {
                paperID = ts.PaperID;
                break;
            }
            el.PaperID = paperID;
            el.EventMessage = System.DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
            el.EventTime = System.DateTime.Now;
            el.EventInfo = "给考生" + studentNames + "加时" + minutes + "分钟";
            int eventID = ExamLogService.AddExamLog(el);
            List<ExamMessage> messages = CacheManager.GetCache_ExamMessage(arrangeID);
            foreach (int sid in sIDs)
            {
                ExamMessage em = new ExamMessage();
                em.EventID =  eventID;
                em.PaperID = paperID;
                em.TestArrangeID = arrangeID;
                em.TeacherUserID =  el.TeacherUserID;
                em.StudentUserID = sid;
                em.Type = ExamLog.EnumType.StudentAddTime.ToString();
                em.Message = minutes.ToString();
                em.EventTime = System.DateTime.Now;
                em.Response = 0;
                ExamMessageService.AddExamMessage(em);
                // The cached TestStudent's AddTime is raised as well, keeping it in step with the
                // UpdateStudent_AddTime call in the loop above.
                allStudent[sid].AddTime += minutes;
                messages.Add(em);
            }
            return true;
        }
        /// <summary>
        /// 强制所有学生交卷
        /// </summary>
        /// <param name="pArrangeID"></param>
        /// <returns></returns>
        public static bool EndTestNow(int teacherUserID, String position, int arrangeID)
        {
            // The arrangement row is updated in the database first. The arrange cache entry is
            // removed only at the end of the method.
            ExamControlService.UpdateTestArrangeTimeAndAlredy(arrangeID);

            // Student IDs for the log come from ExamControlService, while the message recipients
            // below come from TestPaperStudentsService.
            List<TestStudent> allStudent = ExamControlManager.GetTestStudentList(arrangeID);

            //创建考试日志
            ExamLog el = new ExamLog();
            el.EventType = ExamLog.EnumType.TestEnd.ToString();
            el.Position = position;
            el.TeacherUserID =  teacherUserID;
            el.TestArrangeID = arrangeID;
            int paperID = TestArrangeService.GetPaperIDByTestArrangeID(arrangeID);
            string studentIDs = string.Empty;
            string studentNames = string.Empty;
            foreach (TestStudent ts in allStudent)
            {
                studentIDs += ts.StudentUserID.ToString() + ",";
            }
            el.StudentUserIDs = studentIDs.TrimEnd(',');

            el.PaperID = paperID;
            el.EventMessage = System.DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
            el.EventTime = System.DateTime.Now;

            // The time is embedded with the default DateTime formatting of the current culture,
            // unlike EventMessage's fixed pattern.
            el.EventInfo = "考试在"+System.DateTime.Now+"已提前结束";
            int eventID = ExamLogService.AddExamLog(el);
           
            List<UserStudentsInfo> usiList =TestPaperStudentsService.GetArrangeStudents(arrangeID);
            List<ExamMessage> messages = CacheManager.GetCache_ExamMessage(arrangeID);
            foreach (UserStudentsInfo usi in usiList)
            {
                ExamMessage em = new ExamMessage();
                em.EventID = eventID;
                em.PaperID = paperID;
                em.TestArrangeID = arrangeID;
                em.TeacherUserID = el.TeacherUserID;
                em.StudentUserID = usi.USERID;
                em.Type = ExamLog.EnumType.TestEnd.ToString();
                em.Message = "";
                em.Response = 0;
                ExamMessageService.AddExamMessage(em);
                messages.Add(em);
            }
            // The arrange cache entry is removed after all messages are saved, so the next read
            // loads the updated arrangement.
            CacheManager.Remove_TestArrange(arrangeID);
            return true;
        }
        /// <summary>
        /// 强制学生交卷
        /// </summary>
        /// <param name="arrangeID"></param>
        /// <param name="studentNames"></param>
        /// <returns></returns>
        public static bool ForceCommitTest(int teacherUserID, String position, int arrangeID, string studentNames)
        {
            // Names are matched the same way as in AddStudentExamTime. This method only logs and
            // sends ForceCommitTest messages; it changes no commit status and no cached
            // TestStudent itself.
            string[] sNames = studentNames.Split(new char[] { ',' });
            Dictionary<int, TestStudent> allStudent = CacheManager.GetCache_TestStudents(arrangeID);
            List<int> sIDs = new List<int>();
            foreach (TestStudent ts in allStudent.Values)
            {
                foreach (string sName in sNames)
                {
                    if (ts.UserName.Equals(sName))
                    {
                        sIDs.Add(ts.StudentUserID);
                        break;
                    }
                }                
            }
            //创建考试日志
            ExamLog el = new ExamLog();
            el.EventType = ExamLog.EnumType.ForceCommitTest.ToString();
            el.Position = position;
            el.TeacherUserID = teacherUserID;
            el.StudentUserIDs = BLLUtil.ListToString(sIDs);
            el.TestArrangeID = arrangeID;
            // The paper ID comes from the first student returned by GetTestStudentList, or stays 0
            // when that list is empty.
            List<TestStudent> students = ExamControlManager.GetTestStudentList(arrangeID);
            int paperID = 0;
            foreach (TestStudent ts in students)
            {
                paperID=ts.PaperID;
                break;
            }
            

            el.PaperID = paperID;
            el.EventMessage = System.DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
            el.EventTime = System.DateTime.Now;
            el.EventInfo = "强制考生" + studentNames + "交卷";
            int eventID = ExamLogService.AddExamLog(el);
            List<ExamMessage> messages = CacheManager.GetCache_ExamMessage(arrangeID);
            foreach (int sid in sIDs)
            {
                ExamMessage em = new ExamMessage();
                em.EventID =  eventID;
                em.PaperID = paperID;
                em.TestArrangeID = arrangeID;
                em.TeacherUserID = el.TeacherUserID;
                em.StudentUserID = sid;
                em.Type = ExamLog.EnumType.ForceCommitTest.ToString();
                em.Message = "";
                em.Response = 0;
                ExamMessageService.AddExamMessage(em);
                messages.Add(em);
            }
            return true;
        }
        /// <summary>
        /// 监考员获取学生考试进度
        /// </summary>
        /// <param name="pArrangeID"></param>
        /// <param name="studentID"></param>
        /// <param name="strName">学生姓名，报错时提示用</param>
        /// <returns></returns>
        public static ExamMessage GetStudentProccessList(int teacherUserID, string position, int arrangeID, int studentID, string strName)
        {
            // A CurProcess request for this student that still has Response 0 is returned as it
            // is. Repeated requests before it is answered therefore add no log rows or messages.
            ExamMessage em = ExamMessageService.GetFirstExamMessageByStudentID(arrangeID, studentID, ExamLog.EnumType.CurProcess);
            if (em != null)
            {
                // When no earlier request exists, or its Response is no longer 0, the method goes
                // on to log and send a new one.
                if (em.Response == 0)
                {
                    return em;
                }
            }
           
            //创建考试日志
            ExamLog el = new ExamLog();
            el.EventType = ExamLog.EnumType.StudentGetProcess.ToString();
            el.Position = position;
            el.TeacherUserID = teacherUserID;
            el.StudentUserIDs = studentID.ToString();
            el.TestArrangeID = arrangeID;
            List<TestStudent> students = ExamControlManager.GetTestStudentList(arrangeID);
            int paperID = 0;
            foreach (TestStudent ts in students)
            {
                paperID = ts.PaperID;
                break;
            }

            el.PaperID = paperID;
            el.EventMessage = System.DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
            el.EventTime = System.DateTime.Now;
            el.EventInfo = "查看考生" + strName + "的进程";
            int eventID = ExamLogService.AddExamLog(el);
           
            ExamMessage message = new ExamMessage()
            {
                EventID = eventID,
                PaperID = paperID,
                TestArrangeID = arrangeID,
                TeacherUserID = el.TeacherUserID,
                StudentUserID = studentID,
                Type = ExamLog.EnumType.CurProcess.ToString(),
                Message = "",
                Response = 0
            };
            // The object saved here is the one returned, and its EventID matches the log row
            // written above.
            ExamMessageService.AddExamMessage(message);
            return message;
        }

        /// <summary>
        /// 监考员发送消息给指定学生
        /// </summary>
        /// <param name="teacherUserID"></param>
        /// <param name="position"></param>
        /// <param name="arrangeID"></param>
        /// <param name="studentNames"></param>
        /// <param name="mesg"></param>
        /// <returns></returns>
        public static bool SendMessage(int teacherUserID, string position, int arrangeID, string studentNames, string mesg)
        {
            // Matching follows the same exact, comma-split rules as AddStudentExamTime, and
            // unmatched names get no message.
            string[] sNames = studentNames.Split(new char[] { ',' });
            Dictionary<int, TestStudent> allStudent = CacheManager.GetCache_TestStudents(arrangeID);
            List<int> sIDs = new List<int>();
            foreach (TestStudent ts in allStudent.Values)
            {
                foreach (string sName in sNames)
                {
                    if (ts.UserName.Equals(sName))
                    {
                        sIDs.Add(ts.StudentUserID);
                        break;
                    }
                }
               
            }

            //创建考试日志
            ExamLog el = new ExamLog();
            el.EventType = ExamLog.EnumType.TeacherSendMsg.ToString();
            el.Position = position;
            el.TeacherUserID = teacherUserID;
            el.StudentUserIDs = BLLUtil.ListToString(sIDs);
            el.TestArrangeID = arrangeID;
            // If no name matches a cached student, sIDs is empty and paper ID 0 is used.
            int  paperID = sIDs.Count > 0 ? allStudent[sIDs[0]].PaperID : 0;

            el.PaperID = paperID;
            el.EventMessage = System.DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
            el.EventTime = System.DateTime.Now;
            el.EventInfo = "给" + studentNames + "的通知，内容为:" + mesg;
            int eventID = ExamLogService.AddExamLog(el);
            List<ExamMessage> messages = CacheManager.GetCache_ExamMessage(arrangeID);
            foreach (int sid in sIDs)
            {
                ExamMessage em = new ExamMessage();
                em.EventID =  eventID;
                em.PaperID = paperID;
                em.TestArrangeID = arrangeID;
                em.TeacherUserID =  el.TeacherUserID;
                em.StudentUserID = sid;
                em.Type = ExamLog.EnumType.TeacherSendMsg.ToString();
                em.Message = mesg;
                em.EventTime = System.DateTime.Now;
                em.Response = 0;
                ExamMessageService.AddExamMessage(em);
                messages.Add(em);
            }
            // The cached list received the new messages, and then the whole entry is removed. The
            // next GetCache_ExamMessage call therefore builds the list again rather than reusing
            // these objects.
            CacheManager.Remove("ExamMessage_" + arrangeID);//修改数据库后删除值
            return true;
        }



        /// <summary>
        /// 暂停考试
        /// </summary>
        /// <param name="teacherUserID"></param>
        /// <param name="position"></param>
        /// <param name="arrangeID"></param>
        /// <returns></returns>
        public static bool PauseTest(int teacherUserID, String position, int arrangeID)
        {
            // Pausing only logs and sends TestPause messages to every cached student; no times
            // change here. RestoreTest later marks these messages as handled.
            Dictionary<int, TestStudent> allStudent = CacheManager.GetCache_TestStudents(arrangeID);

            //创建考试日志
            ExamLog el = new ExamLog();
            el.EventType = ExamLog.EnumType.TestPause.ToString();
            el.Position = position;
            el.TeacherUserID = teacherUserID;
            el.TestArrangeID = arrangeID;
            int paperID = 0;
            string studentIDs = string.Empty;
            string studentNames = string.Empty;
            foreach (TestStudent ts in allStudent.Values)
            {
                paperID = ts.PaperID;
                studentIDs += ts.StudentUserID + ",";
            }
            el.StudentUserIDs = studentIDs.TrimEnd(',');

            el.PaperID = paperID;
            el.EventMessage = System.DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
            el.EventTime = System.DateTime.Now;
            // The pause time in the text uses default DateTime formatting, while EventMessage uses
            // the fixed pattern.
            el.EventInfo = "考试在" + System.DateTime.Now.ToString()+"暂停";

            int eventID = ExamLogService.AddExamLog(el);
            List<ExamMessage> messages = CacheManager.GetCache_ExamMessage(arrangeID);
            foreach (TestStudent ts in allStudent.Values)
            {
                ExamMessage em = new ExamMessage();
                em.EventID = eventID;
                em.PaperID = paperID;
                em.TestArrangeID = arrangeID;
                em.TeacherUserID = el.TeacherUserID;
                em.StudentUserID = ts.StudentUserID;
                em.Type = ExamLog.EnumType.TestPause.ToString();
                em.Message = "";
                em.EventTime = System.DateTime.Now;
                em.Response = 0;

                ExamMessageService.AddExamMessage(em);
                messages.Add(em);
            }
            return true;
        }
        /// <summary>
        /// 考试恢复
        /// </summary>
        /// <param name="arrangeID"></param>
        /// <param name="seconds"></param>
        /// <returns></returns>
        public static bool RestoreTest(int teacherUserID, String position, int arrangeID,int seconds)
        {
            // The cached students give the ID list and the recipients, and paperID is the last
            // student's value or 0, as in AddPaperTimeAllocated.
            Dictionary<int, TestStudent> allStudent = CacheManager.GetCache_TestStudents(arrangeID);

            //创建考试日志
            ExamLog el = new ExamLog();
            el.EventType = ExamLog.EnumType.TestRestore.ToString();
            el.Position = position;
            el.TeacherUserID = teacherUserID;
            el.TestArrangeID = arrangeID;
            int paperID = 0;
            string studentIDs = string.Empty;
            string studentNames = string.Empty;
            foreach (TestStudent ts in allStudent.Values)
            {
                paperID = ts.PaperID;
                studentIDs += ts.StudentUserID + ",";

            }
            el.StudentUserIDs = studentIDs.TrimEnd(',');
            // The pause length arrives in seconds and is turned into a TimeSpan only to get its
            // length in minutes.
            TimeSpan pauseLength = new TimeSpan(0, 0, seconds);
            // Convert.ToInt32 rounds to the nearest whole number, with halves going to the even
            // number. So 90 s (1.5) becomes 2, 150 s (2.5) becomes 2, and 20 s becomes 0.
            int minute = Convert.ToInt32(pauseLength.TotalMinutes);

            //更新考试安排
            TestArrange arrange = CacheManager.GetCache_TestArrange(arrangeID);
            // The end time moves by the exact number of seconds, while AddTime and the database
            // call receive the rounded minutes. A 20 second pause therefore shifts the end time
            // but adds 0 to AddTime.
            DateTime testEndTime = Convert.ToDateTime(arrange.TestEndTime).AddSeconds(seconds);
            arrange.AddTime += minute;
            arrange.TestEndTime = testEndTime;

            // Unlike AddPaperTimeAllocated, the cached arrange here is changed in place and kept,
            // not removed.
            TestArrangeService.UpdateArrangeAddTime(arrangeID, minute, testEndTime);

            el.PaperID = paperID;
            el.EventMessage = minute.ToString();
            el.EventTime = System.DateTime.Now;

            // Under 30 seconds the text reports seconds. From 30 seconds on it reports the rounded
            // minutes, so exactly 30 seconds reads as 0 minutes and 45 seconds as 1.
            if (seconds<30)
            {
                el.EventInfo = System.DateTime.Now.ToString() + "恢复考试，本次暂停了" + seconds + "秒钟";
            }
            else
            {
                el.EventInfo = System.DateTime.Now.ToString() + "恢复考试，本次暂停了" + minute + "分钟";
            }
            
            int eventID = ExamLogService.AddExamLog(el);
            List<ExamMessage> messages = CacheManager.GetCache_ExamMessage(arrangeID);
            foreach (TestStudent ts in allStudent.Values)
            {
                ExamMessage em = new ExamMessage();
                em.EventID = eventID;
                em.PaperID = paperID;
                em.TestArrangeID = arrangeID;
                em.TeacherUserID = el.TeacherUserID;
                em.StudentUserID = ts.StudentUserID;
                em.Type = ExamLog.EnumType.TestRestore.ToString();
                em.Message = minute.ToString();
                em.EventTime = System.DateTime.Now;
                em.Response = 0;
                ExamMessageService.AddExamMessage(em);
                messages.Add(em);
            }

            // After the restore messages are added, every cached TestPause message in the
            // arrangement, for every student, is set to Response 1.
            List<ExamMessage> pauseMessage = messages.FindAll(delegate(ExamMessage m) { return m.Type == ExamLog.EnumType.TestPause.ToString(); });
            for (int i = 0; i < pauseMessage.Count; i++)
            {
                pauseMessage[i].Response = 1;
            }

            // The database counterpart of the step above. It calls ExamMessageService directly, so
            // the cache entry is kept and holds the Response values just set.
            ExamMessageService.UpdateAllExamMessage(arrangeID, ExamLog.EnumType.TestPause.ToString());

            return true;
        }

        /// <summary>
        /// 返回系统使用切屏日志
        /// </summary>
        /// <param name="teacherUserID"></param>
        /// <param name="studentID"></param>
        /// <param name="position"></param>
        /// <param name="arrangeID"></param>
        /// <returns></returns>
        public static Boolean studentExamCheat(int teacherUserID,int studentID, String position, int arrangeID)
        {
            USERINFO ui = CacheManager.GetCache_UserInfo(studentID) ;
            string displayName = "";
            displayName = ui.ChineseName;
            if (!string.IsNullOrEmpty(displayName))
            {
                // The account name goes through RemoveBranchCodePrefix before display, unlike the
                // login and commit paths.
                displayName = displayName + "(" + USERManager.RemoveBranchCodePrefix(ui.Name) + ")";
            }

            ExamLog el = new ExamLog();
            el.EventType = ExamLog.EnumType.StudentExamCheat.ToString();
            el.Position = position;
            el.TeacherUserID = -1;
            el.StudentUserIDs = studentID.ToString();
            el.TestArrangeID = arrangeID;
            int paperID = CacheManager.GetCache_TestArrange(arrangeID).PaperID;
            TestSetting ts = CacheManager.GetCache_TestSetting(paperID);
            el.PaperID = paperID;
            el.EventMessage = System.DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
            el.EventTime = System.DateTime.Now;

            string eventInfo = string.Empty;
            // The setting only changes the wording. When cheatAfterVerdict is true the text asks
            // invigilators to watch the student, otherwise it says the screen was locked. Log type
            // and message fields are the same either way.
            if (ts.SettingObject.cheatAfterVerdict)
            {
                eventInfo = displayName + "疑似多次切屏作弊，请注意考生行为！";
            }
            else
            {
                eventInfo = displayName + "疑似多次切屏作弊，已对其进行锁屏处理！";
            }

            el.EventInfo = eventInfo;
            int eventID = ExamLogService.AddExamLog(el);
            List<ExamMessage> messages = CacheManager.GetCache_ExamMessage(arrangeID);
            ExamMessage em = new ExamMessage();
            em.EventID = eventID;
            em.PaperID = paperID;
            em.TestArrangeID = arrangeID;
            em.TeacherUserID = el.TeacherUserID;
            em.StudentUserID = studentID;
            em.Type = ExamLog.EnumType.StudentExamCheat.ToString();
            em.Message = "";
            em.EventTime = System.DateTime.Now;
            em.Response = 0;
            ExamMessageService.AddExamMessage(em);
            // The message is appended to the cached list after it is saved, so readers of the
            // cache see it without a reload.
            messages.Add(em);

            return true;
        }



        /// <summary>
        /// 考生开启浮窗使用日志
        /// </summary>
        /// <param name="teacherUserID"></param>
        /// <param name="studentID"></param>
        /// <param name="position"></param>
        /// <param name="arrangeID"></param>
        /// <returns></returns>
        public static bool createTopWinLogAndMessage(int teacherUserID, int studentID, String position, int arrangeID)
        {
            USERINFO ui = CacheManager.GetCache_UserInfo(studentID);
            string displayName = "";
            displayName = ui.ChineseName;
            if (!string.IsNullOrEmpty(displayName))
            {
                displayName = displayName + "(" + USERManager.RemoveBranchCodePrefix(ui.Name) + ")";
            }

            ExamLog el = new ExamLog();
            el.EventType = ExamLog.EnumType.OpenTopWin.ToString();
            el.Position = position;
            // The caller's teacherUserID is stored here and copied into the message below.
            el.TeacherUserID = teacherUserID;
            el.StudentUserIDs = studentID.ToString();
            el.TestArrangeID = arrangeID;
            TestArrange ta = CacheManager.GetCache_TestArrange(arrangeID);
            int paperID =ta.PaperID;
            TestSetting ts = CacheManager.GetCache_TestSetting(paperID);
            el.PaperID = paperID;
            el.EventMessage = System.DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
            el.EventTime = System.DateTime.Now;

            string eventInfo = string.Empty;
            // As in studentExamCheat, cheatAfterVerdict picks between the check-the-snapshot
            // wording and the screen-locked wording and changes nothing else.
            if (ts.SettingObject.cheatAfterVerdict)
            {
                eventInfo = displayName + "疑似开启浮窗作弊，请查看快照确认！";
            }
            else
            {
                eventInfo = displayName + "疑似开启浮窗作弊，已对其进行锁屏处理！";
            }

            el.EventInfo = eventInfo;

           
            int eventID = ExamLogService.AddExamLog(el);
            List<ExamMessage> messages = CacheManager.GetCache_ExamMessage(arrangeID);
            ExamMessage em = new ExamMessage();
            em.EventID = eventID;
            em.PaperID = ta.PaperID;
            em.TestArrangeID = arrangeID;
            em.TeacherUserID = el.TeacherUserID;
            em.StudentUserID = studentID;
            em.Type = ExamLog.EnumType.OpenTopWin.ToString();
            em.Message = "";
            em.EventTime = System.DateTime.Now;
            em.Response = 0;
            ExamMessageService.AddExamMessage(em);
            messages.Add(em);

            return true;
        }


        /// <summary>
        /// 记录人脸校验失败信息
        /// </summary>
        /// <param name="teacherUserID"></param>
        /// <param name="studentID"></param>
        /// <param name="position"></param>
        /// <param name="arrangeID"></param>
        /// <returns></returns>
        public static Boolean addFaceVerifyMessage(int teacherUserID, int studentID, String position, int arrangeID)
        {
            USERINFO ui = CacheManager.GetCache_UserInfo(studentID);
            string displayName = "";
            displayName = ui.ChineseName;
            if (!string.IsNullOrEmpty(displayName))
            {
                displayName = displayName + "(" + ui.Name + ")";
            }

            ExamLog el = new ExamLog();
            el.EventType = ExamLog.EnumType.FaceVerifyFail.ToString();
            el.Position = position;
            el.TeacherUserID = -1;
            el.StudentUserIDs = studentID.ToString();
            el.TestArrangeID = arrangeID;
            // The paper ID is resolved through TestArrangeManager, and the message below copies it
            // from the log row.
            el.PaperID = TestArrangeManager.GetPaperIDByTestArrangeID(arrangeID);
            el.EventMessage = System.DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
            el.EventTime = System.DateTime.Now;
            // An empty Chinese name leaves only the failure phrase in the text.
            el.EventInfo = displayName + "人脸身份验证没有被通过";
            int eventID = ExamLogService.AddExamLog(el);
            List<ExamMessage> messages = CacheManager.GetCache_ExamMessage(arrangeID);
            ExamMessage em = new ExamMessage();
            em.EventID = eventID;
            em.PaperID = el.PaperID;
            em.TestArrangeID = arrangeID;
            em.TeacherUserID = el.TeacherUserID;
            em.StudentUserID = studentID;
            em.Type = ExamLog.EnumType.FaceVerifyFail.ToString();
            em.Message = "";
            em.EventTime = System.DateTime.Now;
            em.Response = 0;
            ExamMessageService.AddExamMessage(em);
            messages.Add(em);

            return true;
        }
        /// <summary>
        /// 考试过程中监考日志和消息
        /// </summary>
        /// <param name="studentID"></param>
        /// <param name="paperID"></param>
        /// <param name="arrangeID"></param>
        /// <param name="position"></param>
        /// <returns></returns>
        public static Boolean addExamFaceVerifyExamLogAndMessage(int studentID,int paperID, int arrangeID, string position,string eventType,string eventInfo)
        {
            ExamLog el = new ExamLog();
            // The log type comes from the caller, but the ExamMessage is always typed
            // FaceVerifyFail, so readers of messages see every such event under that one type.
            el.EventType = eventType;
            el.Position = position;
            el.TeacherUserID = -1;
            el.StudentUserIDs = studentID.ToString();
            el.TestArrangeID = arrangeID;
            el.PaperID = paperID;
            el.EventMessage = System.DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
            el.EventTime = System.DateTime.Now;
            el.EventInfo = eventInfo;
            int eventID = ExamLogService.AddExamLog(el);
            List<ExamMessage> messages = CacheManager.GetCache_ExamMessage(arrangeID);
            ExamMessage em = new ExamMessage();
            em.EventID = eventID;
            em.PaperID = paperID;
            em.TestArrangeID = arrangeID;
            em.TeacherUserID = el.TeacherUserID;
            em.StudentUserID = studentID;
            em.Type = ExamLog.EnumType.FaceVerifyFail.ToString();
            em.Message = "";
            em.EventTime = System.DateTime.Now;
            em.Response = 0;
            ExamMessageService.AddExamMessage(em);
            messages.Add(em);

            return true;
        }
        /// <summary>
        /// 考试前判读人脸校验情况日志
        /// </summary>
        /// <param name="studentID"></param>
        /// <param name="paperID"></param>
        /// <param name="arrangeID"></param>
        /// <param name="position"></param>
        /// <returns></returns>
        public static Boolean addExamFaceVerifyExamLog(int studentID, int paperID, int arrangeID, string position, string eventType, string eventInfo)
        {
            // Writes the same log row as addExamFaceVerifyExamLogAndMessage but creates no
            // ExamMessage, so nothing is queued for invigilators.
            ExamLog el = new ExamLog();
            el.EventType = eventType;
            el.Position = position;
            el.TeacherUserID = -1;
            el.StudentUserIDs = studentID.ToString();
            el.TestArrangeID = arrangeID;
            el.PaperID = paperID;
            el.EventMessage = System.DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
            el.EventTime = System.DateTime.Now;
            el.EventInfo = eventInfo;
            ExamLogService.AddExamLog(el);
            return true;
        }
        /// <summary>
        /// 视频监控消息处理产生操作
        /// </summary>
        /// <param name="studentID"></param>
        /// <param name="position"></param>
        /// <param name="arrangeID"></param>
        /// <param name="eventType"></param>
        /// <param name="msg"></param>
        /// <returns></returns>
        public static Boolean addMonitorMsgHandlerLog(int teacherUserID, int studentID, String position, int arrangeID, string eventType, string msg)
        {
            // Writes a log row only, typed by the caller and naming the acting teacher. No message
            // is created.
            ExamLog el = new ExamLog();
            el.EventType = eventType;
            el.Position = position;
            el.TeacherUserID = teacherUserID;
            el.StudentUserIDs = studentID.ToString();
            el.TestArrangeID = arrangeID;
            int paperID = TestArrangeManager.GetPaperIDByTestArrangeID(arrangeID);
            el.PaperID = paperID;
            el.EventMessage = System.DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
            el.EventTime = System.DateTime.Now;
            el.EventInfo = msg;
            ExamLogService.AddExamLog(el);
            return true;
        }


        /// <summary>
        /// 根据考试安排，得到考试学生列表
        /// </summary>
        /// <param name="arrangeid"></param>
        /// <returns></returns>
        public static List<TestStudent> GetTestStudentList(int arrangeid)
        {
            // Reads the list from the data layer, not from the cached TestStudent dictionary.
            return ExamControlService.GetTestStudentList(arrangeid);
        }
        /// <summary>
        /// 数据共享考试重写
        /// </summary>
        /// <param name="arrangeid"></param>
        /// <param name="serverurl"></param>
        /// <returns></returns>
        public static List<TestStudent> GetTestStudentList(int arrangeid, string serverurl)
        {
            return ExamControlService.GetTestStudentList(arrangeid, serverurl);
        }

        /// <summary>
        /// 根据考试安排，得到考试学生列表
        /// </summary>
        /// <param name="arrangeid"></param>
        /// <returns></returns>
        public static List<TestStudent> GetTestStudentList(int arrangeid, bool loadPrivatePaper)
        {
            try
            {
                // On failure the arrangement ID, error text and stack trace are logged at ERROR
                // level, and the exception is then rethrown to the caller.
                return ExamControlService.GetTestStudentList(arrangeid, loadPrivatePaper);
            }
            catch (Exception ex)
            {
                Logger.Log(Logger.LEVEL.ERROR, "ExamControlManager.GetTestStudentList", "错误ArrangeID:" + arrangeid + ex.Message+ex.StackTrace);
                throw ex;
            }

        }


        /// <summary>
        /// 根据考试安排，得到考试学生列表
        /// </summary>
        /// <param name="pArrangeID"></param>
        /// <param name="pClassID"></param>
        /// <returns></returns>
        public static List<TestStudent> GetTestStudentList(int testarrangeID, bool loadPrivatePaper, Dictionary<string, string> searchParams)
        {
            return ExamControlService.GetTestStudentList(testarrangeID, loadPrivatePaper, searchParams);
        }


        /// <summary>
        /// 检查登录者姓名密码是否符合
        /// </summary>
        /// <param name="UserName"></param>
        /// <param name="Password"></param>
        /// <returns></returns>
        public static USERINFO CheckTestPassword(int paperID, string sUserName, string sPassword)
        {
            // Passes through to the data layer. The result for a wrong name or password is
            // whatever ExamControlService returns.
            return ExamControlService.CheckTestPassword(paperID,sUserName,sPassword);
        }
        public static USERINFO CheckTestPassword(int paperID,int userID, string password)
        {
            return ExamControlService.CheckTestPassword(paperID, userID, password);
        }


        /// <summary>
        /// 根据考试安排，得到考试学生列表
        /// </summary>
        /// <param name="pArrangeID"></param>
        /// <param name="pClassID"></param>
        /// <returns></returns>
        public static List<TestStudent> GetTestStudentByPaperidList(int paperid, Dictionary<string, string> searchParams)
        {
            return ExamControlService.GetTestStudentByPaperidList(paperid, searchParams);
        }



        /// <summary>
        /// 根据安排ID获得对应学生对象
        /// </summary>
        /// <param name="pArrangeID"></param>
        /// <param name="studentID"></param>
        /// <returns></returns>
        public static TestStudent GetStudentUserByID(int arrangeid,int studentid)
        {
            return ExamControlService.GetStudentUserByID(arrangeid,studentid);
        }


        /// <summary>
        /// 获取监考消考
        /// </summary>
        /// <param name="arrangeid"></param>
        /// <returns></returns>
        public static DataTable GetExamMessage(int arrangeid)
        {

            return ExamControlService.GetExamMessage(arrangeid);
        }

        /// <summary>
        /// 根据安排获取
        /// </summary>
        /// <param name="arrangeid"></param>
        /// <returns></returns>
        public static List<ExamMessage> GetExamMessageByTestArrangeID(int arrangeid)
        {
            return ExamControlService.GetExamMessageByTestArrangeID(arrangeid);
        }

        /// <summary>
        /// 获取学生扩展处理内容
        /// </summary>
        /// <param name="arrangeID"></param>
        /// <param name="studentID"></param>
        /// <returns></returns>
        public static ExamMessage GetResponseExt(int arrangeID, int studentID)
        {
            return ExamControlService.GetResponseExt(arrangeID, studentID);
        }

        /// <summary>
        /// Marked Obsolete, so every call site gets a compiler warning. The body only passes
        /// through.
        /// </summary>
        [Obsolete]
        public static string GetUserIDs(string Names)
        {
            return ExamControlService.GetUserIDs(Names);
        }
        /// <summary>
        /// 更新学生“登录是否处理”为已处理
        /// </summary>
        /// <param name="eventID"></param>
        /// <param name="eventType"></param>
        /// <param name="responseExt"></param>
        /// <returns></returns>
        public static int UpdateExamMessageResponseExt(int eventID, string eventType, string responseExt)
        {

            return ExamMessageService.UpdateExamMessageResponseExt(eventID, eventType, responseExt);
        }

        /// <summary>
        /// 监考员关闭了弹出消息窗口，所以就记录状态为响应后关闭了监考消息框。（考试现场弹出的状态框后将无法再弹出此状态框）
        /// </summary>
        /// <param name="eventID"></param>
        /// <param name="studentUserID"></param>
        /// <param name="eventType"></param>
        /// <returns></returns>
        public static int UpdateExamMessageRecieved(int eventID, int studentUserID, string eventType)
        {
            
            return ExamMessageService.UpdateExamMessageRecieved(eventID, studentUserID, eventType);
        }

        /// <summary>
        /// 设置学生监考回复结果
        /// </summary>
        /// <param name="arrangeID"></param>
        /// <param name="studentUserID"></param>
        /// <param name="eventType"></param>
        /// <returns></returns>
        [Obsolete]
        public static int UpdateStudentExamMessage(int arrangeID, int studentUserID, string eventType)
        {
            // Written at ERROR level even though it records a normal update. Only cached messages
            // of the given type for this student that still have Response 0 get ResponseExt 1, and
            // the database is then updated through ExamMessageService.
            Logger.Log( Logger.LEVEL.ERROR,"UpdateStudentExamMessage","设置学生"+studentUserID+"消息类型"+eventType+"的处理结果。");
           List<ExamMessage> ems = CacheManager.GetCache_ExamMessage(arrangeID);
           foreach (ExamMessage em in ems)
            {
                if (em.Type == eventType && em.StudentUserID == studentUserID && em.Response == 0)
                {
                    em.ResponseExt = "1";
                }
            }
            return ExamMessageService.UpdateStudentExamMessage(arrangeID,studentUserID,eventType);
        }


        /// <summary>
        /// 设置学生监考回复结果
        /// </summary>
        /// <param name="arrangeID"></param>
        /// <param name="studentUserID"></param>
        /// <param name="eventType"></param>
        /// <param name="responseExt"></param>
        /// <returns></returns>
        public static int UpdateStudentExamMessageResponseExt(int arrangeID, int studentUserID, string eventType, string responseExt)
        {
            // Same cache-then-database order as UpdateStudentExamMessage, but the caller's
            // responseExt value is stored instead of 1.
            Logger.Log(Logger.LEVEL.ERROR, "UpdateStudentExamMessage", "设置学生" + studentUserID + "消息类型" + eventType + "的处理结果为"+responseExt+"。");
            List<ExamMessage> ems = CacheManager.GetCache_ExamMessage(arrangeID);
            foreach (ExamMessage em in ems)
            {
                if (em.Type == eventType && em.StudentUserID == studentUserID && em.Response == 0)
                {
                    em.ResponseExt = responseExt;
                }
            }
            return ExamMessageService.UpdateStudentExamMessageResponseExt(arrangeID, studentUserID, eventType, responseExt);
        }

        /// <summary>
        /// 获得学生回复表
        /// </summary>
        /// <param name="testArrangeID"></param>
        /// <param name="studentUserID"></param>
        /// <returns></returns>
        public static List<ExamMessage> GetExamMessageByStudentID(int testArrangeID, int studentUserID)
        {
                return ExamMessageService.GetExamMessageByStudentID(testArrangeID, studentUserID);
        }

        /// <summary>
        /// 得到学生回复表的指定类型消息
        /// </summary>
        /// <param name="testArrangeID"></param>
        /// <param name="studentUserID"></param>
        /// <returns></returns>
        [Obsolete]
        public static List<ExamMessage> GetExamMessageByStudentID(int testArrangeID, int studentUserID,ExamLog.EnumType type)
        {
            // Marked Obsolete. It filters by message type in the data layer and reads nothing from
            // the cache.
            return ExamMessageService.GetExamMessageByStudentID(testArrangeID, studentUserID, type);
        }

        /// <summary>
        /// 获得教师回复表
        /// </summary>
        /// <param name="testArrangeID"></param>
        /// <param name="teacherUserID"></param>
        /// <returns></returns>
        public static List<ExamMessage> GetExamMessageByTeacherID(int testArrangeID, int teacherUserID)
        {
            return ExamMessageService.GetExamMessageByTeacherID(testArrangeID, teacherUserID);
        }


        /// <summary>
        /// 获取学生加时信息
        /// </summary>
        /// <param name="testArrangeID"></param>
        /// <param name="studentUserID"></param>
        /// <returns></returns>
        public static List<ExamMessage> GetEnterExamMessageByStudentID(int testArrangeID, int studentUserID)
        {
                return ExamMessageService.GetEnterExamMessageByStudentID(testArrangeID, studentUserID);
        }

        /// <summary>
        /// 获取考试日志
        /// </summary>
        /// <param name="testArrangeID"></param>
        /// <returns></returns>
        public static List<ExamLog> GetExamLogsByArrangeID(int testArrangeID)
        {
            return ExamLogService.GetExamLogsByArrangeID(testArrangeID);
        }
        /// <summary>
        /// 获取考试日志
        /// </summary>
        /// <param name="testArrangeID"></param>
        /// <param name="userID"></param>
        /// <returns></returns>
        public static List<ExamLog> GetExamLogsByUserID( int testArrangeID, int userID)
        {
            return ExamLogService.GetExamLogsByUserID(testArrangeID, userID);
        }

        /// <summary>
        /// 获取考试日志
        /// </summary>
        /// <param name="testArrangeID"></param>
        /// <param name="start"></param>
        /// <param name="limit"></param>
        /// <param name="count"></param>
        /// <returns></returns>
        public static List<ExamLog> GetExamLogsByArrangeID(int testArrangeID, String userID, String teacherID, String EventType, int start, int limit, out int count)
        {
            return ExamLogService.GetExamLogsByArrangeID(testArrangeID, userID, teacherID, EventType, start, limit, out count);
        }
        /// <summary>
        /// 获取考试日志
        ///processDetail.aspx监考页面调用
        /// </summary>
        /// <param name="testArrangeID"></param>
        /// <param name="count"></param>
        /// <returns></returns>
        public static List<ExamLog> GetExamLogsByArrangeID(int testArrangeID, String userID, String teacherID, String EventType, out int count)
        {
            return ExamLogService.GetExamLogsByArrangeID(testArrangeID, userID, teacherID, EventType, out count);
        }


        /// <summary>
        /// 新的获取处理中日志处理
        /// </summary>
        /// <param name="testArrangeID"></param>
        /// <param name="teacherUserID"></param>
        /// <param name="branchGroupID"></param>
        /// <returns></returns>
        public static List<ExamLog> GetUnResponsedExamLogByTeacherID(int testArrangeID, int teacherUserID, int branchGroupID)
        {
            return ExamLogService.GetUnResponsedExamLogByTeacherID(testArrangeID, teacherUserID, branchGroupID);
        }

        /// <summary>
        /// 获取消除加时多少次
        /// </summary>
        /// <param name="arrangeID"></param>
        public static int GetAddTimeNumberSum(int arrangeID)
        {
            
            // Reads from TestArrangeService rather than ExamControlService.
            return TestArrangeService.GetAddTimeNumberSum(arrangeID);
        }


        /// <summary>
        /// 根据考生id，查询当前考生总加时
        /// </summary>
        /// <param name="arrangeID"></param>
        /// <param name="userID"></param>
        /// <returns></returns>
        public static int GetTotalAddTimeByStudentID(int arrangeID, int userID)
        {
            return ExamMessageService.GetTotalAddTimeByStudentID(arrangeID,userID);
        }
        /// <summary>
        /// 得到学生当前回复表的指定类型消息第一条
        /// </summary>
        /// <param name="pArrangeID"></param>
        /// <param name="userID"></param>
        /// <param name="enumType"></param>
        /// <returns></returns>
        public static ExamMessage GetFirstExamMessageByStudentID(int pArrangeID, int userID, ExamLog.EnumType enumType)
        {
            return ExamMessageService.GetFirstExamMessageByStudentID(pArrangeID, userID, enumType);
        }


        /// <summary>
        /// 更新所有处理后的状态
        /// </summary>
        /// <param name="arrangeID"></param>
        /// <param name="eventType"></param>
        /// <param name="responseExt"></param>
        /// <returns></returns>
        public static int UpdateAllExamMessageResponseExt(int arrangeID, string eventType, string responseExt)
        {
            // The database is updated first and then the arrangement's cached message list is
            // removed, so the next read rebuilds it with the new ResponseExt values.
            int resval = ExamMessageService.UpdateAllExamMessageResponseExt(arrangeID, eventType, responseExt);
            CacheManager.Remove("ExamMessage_" + arrangeID);//修改数据库后删除值
            return resval;
        }

        /// <summary>
        /// 更新所有消息更新状态
        /// </summary>
        /// <param name="arrangeID"></param>
        /// <param name="eventType"></param>
        /// <returns></returns>
        public static int UpdateAllExamMessage(int arrangeID, string eventType)
        {
            // Same order as the method above: database write, then removal of the cached message
            // list.
            int resval = ExamMessageService.UpdateAllExamMessage(arrangeID, eventType);//进库DAL
            CacheManager.Remove("ExamMessage_" + arrangeID);//修改数据库后删除缓存值,重新加载处理
            return resval;
        }
        /// <summary>
        /// 根据考生ID，清空监考消息
        /// </summary>
        /// <param name="arrangeID"></param>
        /// <param name="studentUserID"></param>
        /// <returns></returns>
        public static int UpdateExamMessageRecieved(int arrangeID, int studentUserID)
        {
           return ExamMessageService.UpdateExamMessageRecieved(arrangeID, studentUserID);//进库
        }
        /// <summary>
        /// 考生受到的监考消息
        /// </summary>
        /// <param name="studentUserID"></param>
        /// <param name="eventIDs"></param>
        /// <returns></returns>
        public static int UpdateExamMessageRecieved(int studentUserID, string eventIDs)
        {
            return ExamMessageService.UpdateExamMessageRecieved(studentUserID, eventIDs);
        }



        /// <summary>
        /// 设置指定学生的交卷和查看状态
        /// </summary>
        /// <param name="arrangeID"></param>
        /// <param name="studentUserID"></param>
        /// <param name="allowEnter"></param>
        /// <returns></returns>
        public static Boolean UpdateStudent_AllowEnter(int arrangeID, int studentUserID, int allowEnter)
        {
            
            return ExamControlService.UpdateStudent_AllowEnter(arrangeID, studentUserID, allowEnter);
        }

        /// <summary>
        /// 给指定学生加时
        /// </summary>
        /// <param name="arrangeID"></param>
        /// <param name="studentUserID"></param>
        /// <param name="addTime"></param>
        /// <returns></returns>
        public static Boolean UpdateStudent_AddTime(int arrangeID, int studentUserID, int addTime)
        {
            // Updates the database only. The cached TestStudent.AddTime stays as it was, whereas
            // AddStudentExamTime raises both.
            return ExamControlService.UpdateStudent_AddTime(arrangeID,studentUserID,addTime);
        }

        /// <summary>
        /// 更新指定学生的完成题数和用时
        /// </summary>
        /// <param name="arrangeID"></param>
        /// <param name="studentUserID"></param>
        /// <param name="finishedProblems"></param>
        /// <param name="timespell"></param>
        /// <returns></returns>
        public static Boolean UpdateStudent_FinishedProblems_TimeSpell(int arrangeID, int studentUserID, int finishedProblems, int timespell)
        {
                return ExamControlService.UpdateStudent_FinishedProblems_TimeSpell(arrangeID,studentUserID,finishedProblems,timespell);
        }


        /// <summary>
        /// 实时显示学生们的考试进度
        /// </summary>
        /// <param name="arrangeid"></param>
        /// <param name="userID"></param>
        /// <returns></returns>
        public static int GetAlreadyExamTimes(int arrangeid, int userID)
        {
            return ExamControlService.GetAlreadyExamTimes(arrangeid,userID);
        }

        /// <summary>
        /// 删除该安排下所有的监考信息
        /// </summary>
        /// <param name="arrangeid"></param>
        /// <returns></returns>
        public static bool DelExamMessage(int arrangeid)
        {
            // Deletes the database rows only. The cached message list for the arrangement is not
            // removed here.
            return ExamControlService.DelExamMessage(arrangeid);
        }

        /// <summary>
        /// 删除该安排下所有考试日志
        /// </summary>
        /// <param name="arrangeid"></param>
        /// <returns></returns>
        public static bool DelExamLog(int arrangeid)
        {
            return ExamControlService.DelExamLog(arrangeid);
        }

        /// <summary>
        /// 保存学生切屏次数
        /// </summary>
        /// <param name="arrangeid"></param>
        /// <param name="userid"></param>
        /// <param name="times"></param>
        /// <returns></returns>
        public static bool SaveStudentExamSwitch(int arrangeid, int userid, int times)
        {
            // The cached count is set or added first and then saved, and GetStudentSwitchTimes
            // reads this cached value afterwards. If the database call fails, the cache already
            // holds the new count.
            Dictionary<int,int> dict = CacheManager.GetCache_ArrangeSwitchTimes(arrangeid);
            if (dict.ContainsKey(userid))
            {
                dict[userid] = times;
            }
            else
            {
                dict.Add(userid,  times);
            }
            return ExamControlService.SaveStudentExamSwitch(arrangeid, userid, times);

        }



        /// <summary>
        /// 更新学生切屏次数
        /// </summary>
        /// <param name="arrangeid"></param>
        /// <param name="userid"></param>
        /// <param name="times">切屏次数</param>
        /// <returns></returns>
        public static Boolean UpdateStudentSwitchTimes(int arrangeid, int userid, int times)
        {
            // Same cache-first order as SaveStudentExamSwitch, but the write goes through
            // UpdateStudentSwitchTimes in the data layer.
            Dictionary<int, int> dict = CacheManager.GetCache_ArrangeSwitchTimes(arrangeid);
            if (dict.ContainsKey(userid))
            {
                dict[userid] = times;
            }
            else
            {
                dict.Add(userid, times);
            }
            return ExamControlService.UpdateStudentSwitchTimes(arrangeid,userid,times);
        }
        /// <summary>
        /// 更新学生切屏次数
        /// </summary>
        /// <param name="arrangeid"></param>
        /// <param name="times">切屏次数</param>
        /// <returns></returns>
        public static Boolean UpdateStudentSwitchTimes(int arrangeid, int times)
        {

            // 0 is passed as the user ID for the arrangement-wide update. The whole switch-times
            // cache entry is then removed, so no per-student count cached before the update is
            // read again.
            bool resval = ExamControlService.UpdateStudentSwitchTimes(arrangeid, 0, times);
            CacheManager.Remove("TestArrange_SwitchTimes_" + arrangeid);//修改数据库后删除值
            return resval;
        }

        /// <summary>
        /// 返回学生切屏次数
        /// </summary>
        /// <param name="arrangeid"></param>
        /// <param name="userid"></param>
        /// <returns></returns>
        public static int GetStudentSwitchTimes(int arrangeid, int userid)
        {
            Dictionary<int, int> dict = CacheManager.GetCache_ArrangeSwitchTimes(arrangeid);
            
            // On a cache miss, the database value is stored in the cache and returned. Later
            // calls read the cached value until SaveStudentExamSwitch or UpdateStudentSwitchTimes
            // sets the entry.
            if (dict.ContainsKey(userid))
            {
                return dict[userid];
            }
            else
            {
                int times = ExamControlService.GetStudentSwitchTimes(arrangeid, userid);
                dict.Add(userid, times);
                return times;
            }
        }



        /// <summary>
        /// 切屏记录表保存切换记录
        /// </summary>
        /// <param name="arrangeid"></param>
        /// <param name="userid"></param>
        /// <returns></returns>
        public static Boolean SaveExamSwitchRecord(int arrangeid, int userid)
        {
                // Writes a switch record through the data layer. The cached switch-times
                // dictionary is not touched here.
                return ExamControlService.SaveExamSwitchRecord(arrangeid,userid);
        }

        /// <summary>
        /// 清除切屏记录
        /// </summary>
        /// <param name="arrangeid"></param>
        /// <returns></returns>
        public static Boolean ClearSwitchRecord(int arrangeid)
        {
                // 0 is passed as the user ID to clear records for the whole arrangement, matching
                // the arrangement-wide UpdateStudentSwitchTimes overload.
                return ExamControlService.ClearSwitchRecord(arrangeid,0);
        }
        /// <summary>
        /// 清除某个用户的切屏
        /// </summary>
        /// <param name="arrangeid"></param>
        /// <param name="userid"></param>
        /// <returns></returns>
        public static Boolean ClearSwitchRecord(int arrangeid, int userid)
        {
                return ExamControlService.ClearSwitchRecord(arrangeid,userid);

        }

        /// <summary>
        /// 获取某个用户的切屏数量
        /// </summary>
        /// <param name="arrangeid"></param>
        /// <param name="userid"></param>
        /// <returns></returns>
        public static int GetSwitchRecordCount(int arrangeid, int userid)
        {
                // Counts records in the data layer. It does not consult the cached switch-times
                // dictionary that GetStudentSwitchTimes uses.
                return ExamControlService.GetSwitchRecordCount(arrangeid,userid);
        }
    }
}
