/*
 * Exposes answer-sheet operations as static methods, most of which pass their arguments straight
 * to AnswerSheetService and return its result unchanged. A few add work of their own. The
 * single-student DeleteAnswerSheet wraps its ID in a one-element list. SaveAnswer also writes an
 * answer log when the Enable_AnswerLog setting is "1". ApplyAdjustStudentFinalScore reads the
 * stored score and writes a user log entry around its service call. SaveAnswerSheet and
 * SaveAnswerSheetScore report a constant 1 rather than a service result, and the class has no
 * fields, so its methods share no state of their own.
 */
using System;
using System.Collections.Generic;
using Nature.Model;
using Nature.Model.Test;
using Nature.DAL;
using Nature.Common.Json;
using System.Data;
using System.Linq;

namespace Nature.BLL 
{
    public class AnswerSheetManager
    {
        /// <summary>
        /// Returns the service's DataTable as is, so callers get rows rather than an Answersheet
        /// object, keyed by the same paper ID and student ID string as GetAnswerSheet.
        /// </summary>
        public static DataTable GetBestAnswerSheet(int paperid, string studentid)
        {
            return AnswerSheetService.GetBestAnswerSheet(paperid, studentid);
        }
        
        /// <summary>
        /// 返回指定用户的答卷
        /// </summary>
        /// <param name="paperid"></param>
        /// <param name="studentid"></param>
        /// <returns></returns>
        public static Answersheet GetAnswerSheet(int paperid, string studentid)
        {
            return AnswerSheetService.GetAnswerSheet(paperid, studentid);
        }

        /// <summary>
        /// 保存答卷信息
        /// </summary>
        /// <param name="answersheet"></param>
        public static int AddAnswerSheet(Answersheet answersheet)
        {
            return AnswerSheetService.AddAnswerSheet(answersheet);
        }

        /// <summary>
        /// 保存答卷信息
        /// </summary>
        /// <param name="sheet"></param>
        public static bool ModifyAnswerSheet(Answersheet sheet)
        {
            // This overload saves a whole Answersheet object; the five-argument overload further
            // down updates results, score and the scored flag from separate values instead.
            return AnswerSheetService.ModifyAnswerSheet(sheet);
        }

        /// <summary>
        /// 修改学员评论信息
        /// </summary>
        /// <param name="paperID"></param>
        /// <param name="studentID"></param>
        /// <param name="studentComments"></param>
        /// <returns></returns>
        public static bool ModifyAnswerSheet_StudentComments(int paperID, string studentID, string studentComments)
        {
            // Only the student comments are written, matched by paper ID and the student ID
            // string.
            return AnswerSheetService.ModifyAnswerSheet_StudentComments(paperID, studentID, studentComments);
        }

        /// <summary>
        /// 保存答卷历史记录
        /// </summary>
        /// <param name="ts"></param>
        /// <param name="sheet"></param>
        /// <returns></returns>
        public static bool SaveAnswerSheet_History(TestStudent ts, Answersheet sheet)
        {
            return AnswerSheetService.SaveAnswerSheet_History(ts, sheet);
        }

      
        /// <summary>
        /// 根据试卷ID获取学生试题的详细信息
        /// </summary>
        /// <param name="paperID">试题ID</param>
        /// <param name="limit">页大小</param>
        /// <param name="start">起始位置</param>
        /// <param name="count">输出记录条数</param>
        /// <returns></returns>
        public static DataTable GetStudentProblemInfo(int paperID, int limit, int start, out int count)
        {
            // Here limit comes before start, the reverse of GetStudentAnswerInfo, so swapping them
            // silently changes the page; count is filled by the service.
            return AnswerSheetService.GetStudentProblemInfo(paperID, limit, start, out count); 
        }

        /// <summary>
        /// 根据试卷ID获取学生试题的详细信息
        /// </summary>
        /// <param name="paperID"></param>
        /// <returns></returns>
        public static DataTable GetStudentProblemInfo(int paperID)
        {
            // Unpaged form with no count output.
            return AnswerSheetService.GetStudentProblemInfo(paperID);
        }



        /// <summary>
        /// 更新答卷的评分和总分
        /// </summary>
        /// <param name="Results"></param>
        /// <param name="StudentId"></param>
        /// <param name="PaperID"></param>
        /// <param name="Score"></param>
        /// <param name="Scored"></param>
        /// <returns></returns>
        public static bool ModifyAnswerSheet(string Results, string StudentId, int PaperID, double Score, bool Scored)
        {
            return AnswerSheetService.ModifyAnswerSheet(Results, StudentId, PaperID, Score, Scored);
        }

        /// <summary>
        /// 删除指定试卷的指定学生的答卷记录
        /// </summary>
        /// <param name="paperID"></param>
        /// <param name="studentUserID"></param>
        /// <returns></returns>
        public static bool DeleteAnswerSheet(int paperID, int studentUserID)
        {
            // The single ID is wrapped in a one-element list so one service call handles one or
            // many students, e.g. studentUserID 42 becomes the list [42].
            List<int> ids = new List<int>();
            ids.Add(studentUserID);
            return AnswerSheetService.DeleteAnswerSheet(paperID, ids);
        }
        /// <summary>
        /// 删除指定试卷的指定学生的答卷记录
        /// </summary>
        /// <param name="paperID"></param>
        /// <param name="studentUserIDs"></param>
        /// <returns></returns>
        public static bool DeleteAnswerSheet(int paperID, List<int> studentUserIDs)
        {
            // The list goes to the service as given; an empty or null list is not checked here.
            return AnswerSheetService.DeleteAnswerSheet(paperID, studentUserIDs);
        }

        /// <summary>
        /// 删除指定试卷的答卷记录
        /// </summary>
        /// <param name="paperID"></param>
        /// <returns></returns>
        public static bool DeleteAnswerSheet(int paperID)
        {
            // Deletes by paper ID alone, with no student filter.
            return AnswerSheetService.DeleteAnswerSheet(paperID);
        }

        /// <summary>
        /// 获取指定试卷的对应学生列表
        /// </summary>
        /// <param name="paperID"></param>
        /// <param name="studentName"></param>
        /// <returns></returns>
        public static DataTable GetMarkStudents(int paperID, string studentName)
        {
            return AnswerSheetService.GetMarkStudents(paperID, studentName);
        }


        /// <summary>
        /// 获取指定学生试卷的答题记录
        /// </summary>
        /// <param name="paperID"></param>
        /// <param name="start"></param>
        /// <param name="limit"></param>
        /// <returns></returns>
        public static DataTable GetStudentAnswerInfo(int paperID, int start, int limit, Dictionary<string, string> searchParams, int teacherID, int isAll, out int count)
        {
            // Here start comes before limit; searchParams, teacherID and isAll go to the service
            // as filters, and count receives the service's total.
            return AnswerSheetService.GetStudentAnswerInfo(paperID, start, limit, searchParams, teacherID, isAll, out count);
        }
        /// <summary>
        /// 获取指定学生试卷的答题记录
        /// </summary>
        /// <param name="paperID"></param>
        /// <returns></returns>
        public static DataTable GetStudentAnswerInfo(int paperID, Dictionary<string, string> searchParams)
        {
            // Takes no teacherID, isAll, start or limit, and returns no count.
            return AnswerSheetService.GetStudentAnswerInfo(paperID, searchParams);
        }

        /// <summary>
        /// keyInKey
        /// </summary>
        /// <param name="paperid"></param>
        /// <param name="studentUserID"></param>
        /// <returns></returns>
        public static Dictionary<int, AnswerCache> GetAnswers(int paperid, int studentUserID)
        {
            // Returns the service's dictionary as is; InsertAnswers and SaveAnswers accept a
            // dictionary of the same shape.
            return AnswerSheetService.GetAnswers(paperid, studentUserID);
        }

        /// <summary>
        /// 保存答题信息
        /// </summary>
        /// <param name="answer"></param>
        /// <returns></returns>
        public static bool SaveAnswer(AnswerCache answer)
        {
            // The answer is saved first and the result kept, so the optional log below never
            // changes what the caller is told.
            bool saved = AnswerSheetService.SaveAnswer(answer);
            // The log runs only when the setting is exactly the string "1"; any other value, or a
            // null one, skips it. It runs whether or not the save succeeded.
            if ("1".Equals(ConfigManager.GetConfig("Enable_AnswerLog")))
            {
                // Only the paper, student and problem IDs are logged, not the answer content.
                AnswerSheetService.SaveAnswerLog(answer.PaperID, answer.StudentUserID, answer.ProblemID);
            }
            return saved;
        }

        /// <summary>
        /// 调整学生最终成绩
        /// </summary>
        /// <param name="paperID"></param>
        /// <param name="userID"></param>
        /// <param name="adjustScore"></param>
        /// <param name="adjustReason"></param>
        /// <returns></returns>
        public static bool AdjustStudentFinalScore(int paperID, int userID,  double adjustScore, string adjustReason, bool bApproval)
        {
            // bApproval goes to the service unchanged; unlike ApplyAdjustStudentFinalScore, this
            // method writes no user log.
            return AnswerSheetService.AdjustStudentFinalScore(paperID,userID,adjustScore,adjustReason,bApproval);
        }

        /// <summary>
        /// 申请修改学生分数
        /// </summary>
        /// <param name="paperID"></param>
        /// <param name="isApprove"></param>
        /// <returns></returns>
        public static bool ApplyAdjustStudentFinalScore(int paperID, int teacherUserID, int studentUserID, bool isApprove)
        {
            // 添加用户操作日志
            string msg = string.Empty;
            // The student record is loaded only to build the log message; a null result would
            // throw at the next line, before the service call runs.
            Model.USERINFO student = BLL.USERManager.GetUserById(studentUserID);
            // Display form is ChineseName followed by Name in brackets, e.g. ChineseName "X" and
            // Name "x01" give "X(x01)".
            string stuName = student.ChineseName + "(" + student.Name + ")";
            string paperName = BLL.PaperManager.GetPaperName(paperID);

            // The score is read directly through the database helper, matching the answer sheet's
            // studentid against the name column of userinfo for the given user ID.
            DAL.Util.IDBHelper db = DAL.Util.DBUtil.GetInstance();
            string sql = "select AdjustScore,FinalScore from Answersheet where paperID=@paperID and studentid=(select name from userinfo where userid=@userID)";
            // AdjustScore is listed first in the select, so a scalar read yields it, and
            // FinalScore is not used. It is read before the service call, so the message shows the
            // value stored when the request was decided. Convert.ToDecimal turns a null object
            // into 0.
            decimal teacherScore = Convert.ToDecimal(db.ExecuteScalar(sql, db.MakeInParam("paperID", paperID), db.MakeInParam("userID", studentUserID)));

            // The two messages differ only in confirming or rejecting the adjustment to that
            // score.
            if (isApprove)
            {
                msg = string.Format("确认了将学生{0}的[{1}]考试成绩调整为{2}分。", stuName, paperName, teacherScore);
            }
            else
            {
                msg = string.Format("拒绝了将学生{0}的[{1}]考试成绩调整为{2}分的申请。", stuName, paperName, teacherScore);
            }

            // Doubled braces give literal braces, e.g. paperID 5, teacherUserID 2, studentUserID 9
            // and isApprove true give {paperID:5,teacherUserID:2,studentUserID:9,isApprove:True}.
            string logdetail = $"{{paperID:{paperID},teacherUserID:{teacherUserID},studentUserID:{studentUserID},isApprove:{isApprove.ToString()}}}";

            // The service call comes after the message is built and before the log is written; its
            // result is what the method returns.
            bool applied = AnswerSheetService.ApplyAdjustStudentFinalScore(paperID, teacherUserID, studentUserID, isApprove);
            string hostip = string.Empty;
            // Outside a web request HttpContext.Current is null, so the log gets an empty host
            // address instead of throwing.
            if (System.Web.HttpContext.Current != null)
            {
                hostip = System.Web.HttpContext.Current.Request.UserHostAddress;
            }
            // The entry is written whether applied is true or false, is recorded against the
            // teacher and is stamped with local time.
            USERLOGManager.InsertUserLog(teacherUserID, DateTime.Now, hostip, UserLogAction.ScoreAdmin_ApplyAdjustScore, msg, logdetail);
            return applied;
        }

        public static bool InsertAnswer(AnswerCache answer)
        {
            return AnswerSheetService.InsertAnswer(answer);
        }

        /// <summary>
        /// Bulk form of InsertAnswer, taking the dictionary shape GetAnswers returns.
        /// </summary>
        public static bool InsertAnswers(Dictionary<int, AnswerCache> answers)
        {
            return AnswerSheetService.InsertAnswers(answers);
        }

        public static string GetStudentAnswerUserIDs(int paperID, Dictionary<string, string> searchParams, int teacherID, int isAll)
        {
            // Takes the same filter arguments as the paged GetStudentAnswerInfo but returns the
            // matching user IDs as a single string.
            return AnswerSheetService.GetStudentAnswerUserIDs(paperID, searchParams, teacherID, isAll);
        }

        public static DataTable GetStudentAnswerByPidandScored(int paperID, int scored)
        {
            return AnswerSheetService.GetStudentAnswerByPidandScored(paperID, scored);
        }

        public static DataTable GetStudentAnswerByPidandScored(int paperID)
        {
            return AnswerSheetService.GetStudentAnswerByPidandScored(paperID);
        }



        /// <summary>
        /// 保存答卷信息
        /// </summary>
        /// <param name="sheet"></param>
        public static int SaveAnswerSheet(Answersheet sheet)
        {
            // The service result is ignored and 1 is always returned; a failure shows only if the
            // service throws.
            AnswerSheetService.SaveAnswerSheet(sheet);
            return 1;
        }
        /// <summary>
        /// 更新答卷信息
        /// </summary>
        /// <param name="sheet"></param>
        public static int SaveAnswerSheetScore(Answersheet sheet)
        {
            // Same pattern as SaveAnswerSheet: the result is a constant 1 and any exception from
            // the service propagates.
            AnswerSheetService.SaveAnswerSheetScore(sheet);
            return 1;
        }

        /// <summary>
        /// saveAnswers
        /// </summary>
        /// <param name="answers">保留key为了减少修改工作量</param>
        /// <returns></returns>
        public static bool SaveAnswers(Dictionary<int, AnswerCache> answers)
        {
            return AnswerSheetService.SaveAnswers(answers);
        }

        /// <summary>
        /// 获取指定试卷的群统计
        /// </summary>
        /// <param name="paperID"></param>
        /// <returns></returns>
        public static DataTable GetGroupStatistics(int paperID)
        {
            // Passes an empty userIDs string to the two-argument service call.
            return AnswerSheetService.GetGroupStatistics(paperID, string.Empty);
        }
        public static DataTable GetGroupStatistics(int paperID, string userIDs)
        {
            return AnswerSheetService.GetGroupStatistics(paperID, userIDs);
        }

        [Obsolete]
        public static List<GROUPINFO> GetGroupInfo(int paperID)
        {
            return AnswerSheetService.GetGroupInfo(paperID);
        }

        /// <summary>
        /// 获取指定试卷指定群考试最高分
        /// </summary>
        /// <param name="paperID"></param>
        /// <param name="groupID"></param>
        /// <returns></returns>
         [Obsolete]
        public static double MaxScoreByGroup(int paperID, int groupID)
        {
            return AnswerSheetService.MaxScoreByGroup(paperID, groupID);
        }

        /// <summary>
        /// 获取指定试卷指定群最低分
        /// </summary>
        /// <param name="paperID"></param>
        /// <param name="groupID"></param>
        /// <returns></returns>
         [Obsolete]
        public static double MinScoreByGroup(int paperID, int groupID)
        {
           return AnswerSheetService.MinScoreByGroup(paperID, groupID);
        }

        /// <summary>
        /// 获取指定试卷指定群平均分
        /// </summary>
        /// <param name="paperID"></param>
        /// <param name="groupID"></param>
        /// <returns></returns>
        [Obsolete]
        public static double AvgByGroup(int paperID, int groupID)
        {
            return AnswerSheetService.AvgByGroup(paperID, groupID);
        }
        /// <summary>
        /// 指定试卷指定群的人员数量
        /// </summary>
        /// <param name="paperID"></param>
        /// <param name="groupID"></param>
        /// <returns></returns>
        [Obsolete]
        public static int NumberofParticipantsByGroup(int paperID, int groupID)
        {
            return AnswerSheetService.NumberofParticipantsByGroup(paperID, groupID);
        }

        public static JsonObject GetStudentAnswersheetPreview()
        {
            throw new Exception("TODO");
        }

        /// <summary>
        /// 授权学生离线考试权限，学生仍然登录方式进入系统考试
        /// </summary>
        /// <param name="courseID"></param>
        /// <param name="studentID"></param>
        /// <param name="starttime"></param>
        /// <param name="endtime"></param>
        /// <returns></returns>
        public static bool DelegateCourseOfflineAnswersheet(int courseID, string studentID, DateTime starttime, DateTime endtime)
        {
            // Both times are passed as given; nothing here checks that starttime precedes endtime.
            return AnswerSheetService.DelegateCourseOfflineAnswersheet(courseID,studentID,starttime,endtime);
        }

        /// <summary>
        /// 修改有操作题的考试成绩
        /// </summary>
        /// <param name="paperID"></param>
        /// <param name="problemID"></param>
        public static bool ModifyTestResult(int paperID, int teacherUserID, int studentUserID, int problemID, double getScore, string teacherComment)
        {
            // Changes one problem's score for one student; teacherUserID and teacherComment go to
            // the service along with getScore.
            return AnswerSheetService.ModifyTestResult(paperID, teacherUserID, studentUserID, problemID, getScore, teacherComment);
        }

        /// <summary>
        /// 获取学生详细答题信息
        /// </summary>
        /// <param name="paperID"></param>
        /// <param name="studentUserID"></param>
        /// <returns></returns>
        public static List<AnswerCache> GetTestResults(int paperID, int studentUserID)
        {
            return AnswerSheetService.GetTestResults(paperID, studentUserID);
        }




        #region DELETE
        /// <summary>
        /// 返回指定用户的答卷
        /// </summary>
        /// <param name="paperID"></param>
        /// <param name="userName"></param>
        /// <returns></returns>
        public static Answersheet GetAnswerSheet_DELETE(int paperID, string userName)
        {
            return AnswerSheetService.GetAnswerSheet_DELETE(paperID, userName);
        }

        public static DataTable GetBestAnswerSheet_Filed(int paperID, string userName)
        {
            return AnswerSheetService.GetBestAnswerSheet_Filed(paperID, userName);
        }

        /// <summary>
        /// 所有答卷重载方法
        /// </summary>
        /// <param name="paperID"></param>
        /// <param name="userName"></param>
        /// <returns></returns>
        public static Answersheet GetAnswerSheet_Filed(int paperID, string userName)
        {
            return AnswerSheetService.GetAnswerSheet_Filed(paperID, userName);
        }
        #endregion
    }
}
