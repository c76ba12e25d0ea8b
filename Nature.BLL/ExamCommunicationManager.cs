/*
 * Forwards exam data to and from ExamCommunicationService and runs three live exam controls:
 * starting early, ending early and adding time. Each control loads the test arrangement and
 * returns false if it is missing. It then changes the arrangement and writes one ExamLog. Finally
 * it adds one ExamMessage per arranged student from TestPaperStudentsService, each carrying the
 * event ID returned for that log. The whole class is marked obsolete, so every use of it raises a
 * build warning.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Nature.DAL;
using Nature.Core;
using Nature.Model;

namespace Nature.BLL
{
    [Obsolete]
    public class ExamCommunicationManager
    {
        public static void AddPaperDesign(PAPERDESIGN design)
        {
            ExamCommunicationService.AddPaperDesign(design);
        }

        public static PAPER GetPaper(int paperid)
        {
            return ExamCommunicationService.GetPaper(paperid);
        }

        public static void AddPaper(PAPER paper)
        {
            ExamCommunicationService.AddPaper(paper);
        }

        public static void AddTestSetting(TestSetting ts)
        {
            ExamCommunicationService.AddTestSetting(ts);
        }
        public static void AddTestStudent(TestStudent stu)
        {
            ExamCommunicationService.AddTestStudent(stu);
        }

        public static void AddUser(USERINFO users)
        {
            ExamCommunicationService.AddUser(users);
        }

        public static void AddArrange(TestArrange ta)
        {
            ExamCommunicationService.AddArrange(ta);
        }

        /// <summary>
        /// 取得并发数量
        /// </summary>
        /// <param name="paperID"></param>
        /// <param name="TestarrangeID"></param>
        /// <returns></returns>
        public static int GetServerCapacity(int paperID, int TestarrangeID)
        {
            return ExamCommunicationService.GetServerCapacity(paperID, TestarrangeID);
        }

        public static bool ModifyStudentServerName(int paperID, int arrangeID, int studentUserID, string subServerUrl)
        {
            // GetStudentServerName takes the same three keys, paper, arrangement and student user
            // ID.
            return ExamCommunicationService.ModifyStudentServerName(paperID, arrangeID, studentUserID, subServerUrl);
        }

        public static bool UpdateStudentInfo(TestStudent ts)
        {
            return ExamCommunicationService.UpdateStudentInfo(ts);
        }

        public static string GetStudentServerName(int paperID, int arrangeID, int studentUserID)
        {
            return ExamCommunicationService.GetStudentServerName(paperID, arrangeID, studentUserID);
        }

        public static bool isAnswersheet(int paperID, string studentID)
        {
            // Identifies the student by a string ID here, while the server-name methods use an int
            // user ID.
            return ExamCommunicationService.isAnswersheet(paperID, studentID);
        }


        public static bool AddAnswerSheet(Answersheet answersheet)
        {
            return ExamCommunicationService.AddAnswerSheet(answersheet);
        }

        /// <summary>
        /// 获取答卷
        /// </summary>
        /// <param name="paperID"></param>
        /// <returns></returns>
        public static List<Answersheet> GetsheetList(int paperID)
        {
            //生成提交答案，目的是当系统无收提交时，已保存信息不会丢失
            TestController.BuildAnswerSheet(paperID);
            // Runs after BuildAnswerSheet, so the list is read only once those sheets have been
            // built; swapping the two calls would read them before they exist.
            return ExamCommunicationService.GetsheetList(paperID);
        }

        /// <summary>
        /// 获取考试学生信息
        /// </summary>
        /// <param name="paperID"></param>
        /// <returns></returns>
        public static List<TestStudent> GetTestStudentList(int paperID)
        {
            return ExamCommunicationService.GetTestStudentList(paperID);
        }

        /// <summary>
        /// 删除答卷
        /// </summary>
        /// <param name="paperid"></param>
        /// <param name="studentid"></param>
        /// <returns></returns>
        public static bool DelAnswerSheet(int paperid, string studentid)
        {
            // Keyed by paper ID and string student ID, like isAnswersheet.
            return ExamCommunicationService.DelAnswerSheet(paperid, studentid);
        }

        /// <summary>
        /// 删日志
        /// </summary>
        /// <param name="testarrangeID"></param>
        /// <returns></returns>
        public static bool DelExamlog(int testarrangeID)
        {
            // Takes a test arrangement ID, not a paper ID.
            return ExamCommunicationService.DelExamlog(testarrangeID);
        }

        /// <summary>
        /// 获取学生考试实例
        /// </summary>
        /// <param name="paperID">试卷ID</param>
        /// <param name="userID">学生名</param>
        /// <returns></returns>
        [Obsolete]
        public static TestStudent GetTestStudent(int paperID, int userID)
        {
            return ExamCommunicationService.GetTestStudent(paperID, userID);
        }

        /// <summary>
        /// 获取考试记录
        /// </summary>
        /// <param name="testArrangeID"></param>
        /// <param name="userID"></param>
        /// <returns></returns>
        public static ExamMessage GetExamMessage(int testArrangeID, int userID)
        {
            return ExamCommunicationService.GetExamMessage(testArrangeID, userID);
        }

        /// <summary>
        /// 获取考试日志
        /// </summary>
        /// <param name="testArrangeID"></param>
        /// <returns></returns>
        public static int GetExamLogEventID(int testArrangeID)
        {
            return ExamCommunicationService.GetExamLogEventID(testArrangeID);
        }


        /// <summary>
        /// 获取学生信息
        /// </summary>
        /// <param name="studentid"></param>
        /// <returns></returns>
        public static USERINFO GetUserinfoByName(string studentid)
        {
            return ExamCommunicationService.GetUserinfoByName(studentid);
        }

        /// <summary>
        /// 更新考试时间
        /// </summary>
        /// <param name="ta"></param>
        /// <returns></returns>
        public static bool UpdateTestArrangeInfo(TestArrange ta)
        {
            return ExamCommunicationService.UpdateTestArrangeInfo(ta);
        }


        /// <summary>
        /// 开始考试
        /// </summary>
        /// <param name="teacherUserID"></param>
        /// <param name="position"></param>
        /// <param name="arrangeID"></param>
        /// <param name="startTime"></param>
        /// <returns></returns>
        public static bool StartTestNow(int teacherUserID, string position, int arrangeID, DateTime startTime)
        {
            #region 提前开始考试
            // paperID stays 0 until it is set from ta.PaperID, which happens before any log or
            // message uses it.
            int paperID = 0;
            TestArrange ta = TestArrangeService.GetTestArrangeByID(arrangeID);
            // A missing arrangement ends the call with false before anything is written.
            if (ta == null)
                return false;

            //当自由开始时，设置考试开始时间为设置时间
            if (ta.IsFreeTimeStart == 0)
            {
                // Both branches assign startTime, so the new begin time is the same for either
                // IsFreeTimeStart value.
                ta.TestBeginTime = startTime;
            }
            else
            {//否则设置提前开始时间
                ta.TestBeginTime = startTime;
            }
            // Writes back every arrangement field, with the others as just loaded, so only the
            // begin time changes.
            TestArrangeService.UpdateArrange(arrangeID, ta.TestArrangeName, ta.TestBeginTime, ta.TestEndTime, ta.IsFreeTimeStart, ta.AdminUserID, ta.PaperID);
            // Coming after UpdateArrange, the removal drops the cached copy that still holds the
            // old begin time.
            CacheManager.Remove_TestArrange(arrangeID);//修改数据库后删除值


            #region 增加日志
            paperID = ta.PaperID;
            ExamLog log = new ExamLog();
            log.EventType = ExamLog.EnumType.StartNow.ToString();
            log.Position = position;
            log.TeacherUserID = teacherUserID;
            // The start log stores "-1" here, while the end and add-time logs store
            // comma-separated user IDs.
            log.StudentUserIDs = "-1";
            log.TestArrangeID = arrangeID;
            log.PaperID = paperID;
            // EventInfo below embeds this same text, so both fields name the same moment.
            log.EventMessage = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
            log.EventTime = DateTime.Now;
            log.EventInfo = "考试在" + log.EventMessage.ToString() + "提前开始考试";
            // The returned event ID ties every ExamMessage below to this log row, so the log must
            // be added before the loop.
            int eventid = ExamLogService.AddExamLog(log);
            #endregion

            #region 增加考试消息
            // An empty student list means the log is written but no messages are added.
            List<UserStudentsInfo> arrangeStudents = TestPaperStudentsService.GetArrangeStudents(arrangeID);
            //获取学生ID
            foreach (UserStudentsInfo si in arrangeStudents)
            {
                ExamMessage message = new ExamMessage();
                message.EventID = eventid;
                message.PaperID = paperID;
                message.TestArrangeID = arrangeID;
                message.TeacherUserID = log.TeacherUserID;
                message.StudentUserID = si.USERID;
                message.Type = ExamLog.EnumType.StartNow.ToString();
                // Start messages carry empty text and Response 0, while add-time messages put the
                // minute count in Message.
                message.Message = "";
                message.Response = 0;
                ExamMessageService.AddExamMessage(message);
            }
            #endregion
            #endregion

            // Success is reported whether or not any message was added.
            return true;
        }

        /// <summary>
        /// 提前结束考试
        /// </summary>
        /// <param name="teacherUserID"></param>
        /// <param name="position"></param>
        /// <param name="arrangeID"></param>
        /// <returns></returns>
        public static bool EndTestNow(int teacherUserID, string position, int arrangeID)
        {

            #region 提前结束考试
            TestArrange arrange = TestArrangeService.GetTestArrangeByID(arrangeID);
            if (arrange == null)
                return false;
            //更新考试结束时间，和是否已经结束
            ExamControlService.UpdateTestArrangeTimeAndAlredy(arrangeID);


            #region 增加日志
            // The log's ID list comes from ExamControlManager, while the messages below go to
            // students from TestPaperStudentsService, so the two lists are read from different
            // sources.
            List<TestStudent> students = ExamControlManager.GetTestStudentList(arrangeID);
            ExamLog log = new ExamLog();
            log.EventType = ExamLog.EnumType.EndNow.ToString();
            log.Position = position;
            log.TeacherUserID = teacherUserID;
            log.TestArrangeID = arrangeID;
            // The paper ID is looked up again by arrangement ID rather than read from the loaded
            // arrange object.
            int paperID = TestArrangeService.GetPaperIDByTestArrangeID(arrangeID);

            var studentUserIDs = string.Empty;
            foreach (TestStudent student in students)
            {
                studentUserIDs += student.StudentUserID + ",";
            }
            // Students 7 and 9 build "7,9,", and TrimEnd turns it into "7,9"; with no students the
            // field is empty.
            log.StudentUserIDs = studentUserIDs.TrimEnd(',');

            log.PaperID = paperID;
            log.EventMessage = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
            log.EventTime = DateTime.Now;
            // Unlike EventMessage, this uses DateTime.Now's default string form, whose format
            // depends on the current culture, and it reads the clock a second time.
            log.EventInfo = "考试在" + DateTime.Now + "已提前结束";
            // As in StartTestNow, the ID returned here links each message below to this log.
            int eventid = ExamLogService.AddExamLog(log);
            #endregion

            #region 增加考试消息
            List<UserStudentsInfo> arrangeStudents = TestPaperStudentsService.GetArrangeStudents(arrangeID);
            //获取学生ID
            foreach (UserStudentsInfo si in arrangeStudents)
            {
                ExamMessage message = new ExamMessage();
                message.EventID = eventid;
                message.PaperID = paperID;
                message.TestArrangeID = arrangeID;
                message.TeacherUserID = log.TeacherUserID;
                message.StudentUserID = si.USERID;
                message.Type = ExamLog.EnumType.EndNow.ToString();
                message.Message = "";
                message.Response = 0;
                ExamMessageService.AddExamMessage(message);
            }
            #endregion
            #endregion
            return true;
        }


        /// <summary>
        /// 延长考试时间
        /// </summary>
        /// <param name="teacherUserID"></param>
        /// <param name="position"></param>
        /// <param name="arrangeID"></param>
        /// <param name="minutes"></param>
        /// <returns></returns>
        public static bool AddPaperTimeAllocated(int teacherUserID, string position, int arrangeID, int minutes)
        {
            TestArrange ta = TestArrangeService.GetTestArrangeByID(arrangeID);
            if (ta == null)
            {
                return false;
            }

            List<TestStudent> stuList = ExamControlManager.GetTestStudentList(arrangeID);
            // An arrangement with no test students returns false before the end time or the log is
            // touched.
            if (stuList.Count < 1)
            {
                return false;
            }

            #region 增加考试日志
            ExamLog log = new ExamLog();
            log.EventType = ExamLog.EnumType.AddTime.ToString();
            log.Position = position;
            log.TeacherUserID = teacherUserID;
            log.TestArrangeID = arrangeID;
            int paperID = 0;
            var studentUserIDs = string.Empty;
            foreach (TestStudent student in stuList)
            {
                // paperID is overwritten on each pass, so the log keeps the last student's
                // PaperID.
                paperID = student.PaperID;
                studentUserIDs += student.StudentUserID + ",";
            }
            log.StudentUserIDs = studentUserIDs.TrimEnd(',');

            //修改考试结束时间
            DateTime newEndTime = Convert.ToDateTime(ta.TestEndTime).AddMinutes(minutes);
            // The new end is the stored end plus minutes, so 10:00 plus 15 gives 10:15. A negative
            // count would move it earlier, since nothing here checks the sign. Both the minute
            // count and the computed end go to UpdateArrangeAddTime.
            TestArrangeService.UpdateArrangeAddTime(arrangeID, minutes,newEndTime);

            log.PaperID = paperID;
            // EventMessage holds just the minute count, such as "15", unlike the timestamps stored
            // by the start and end logs.
            log.EventMessage = minutes.ToString();
            log.EventTime = DateTime.Now;
            log.EventInfo = "考试总时间延长了" + minutes + "分钟";
            // Its event ID links the add-time messages below.
            int eventid = ExamLogService.AddExamLog(log);
            #endregion

            #region 增加考试消息
            List<UserStudentsInfo> arrangeStudents = TestPaperStudentsService.GetArrangeStudents(arrangeID);
            //获取学生ID
            foreach (UserStudentsInfo si in arrangeStudents)
            {
                ExamMessage message = new ExamMessage();
                message.EventID = eventid;
                message.PaperID = paperID;
                message.TestArrangeID = arrangeID;
                message.TeacherUserID = log.TeacherUserID;
                message.StudentUserID = si.USERID;
                message.Type = ExamLog.EnumType.AddTime.ToString();
                // Each message carries the same minute count as the log.
                message.Message = minutes.ToString();
                message.Response = 0;
                ExamMessageService.AddExamMessage(message);
            }
            #endregion
            // The results of the individual message adds are not collected; the method returns
            // true once the loop finishes.
            return true;
        }
       
    }
}
