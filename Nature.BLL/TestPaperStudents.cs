/*
 * Static business-layer facade over TestPaperStudentsService for the candidates and invigilators
 * of an exam arrangement or paper. It covers listing, adding, deleting and counting them, and
 * their seat positions, server names, test passwords and per-student problem sequences. Most
 * methods pass their arguments straight to the service and return its result unchanged.
 * GetTestStudentByPaperID fills missing names from the cached user record, and
 * UpdateStudentServerName logs before it writes. LoadTestStudentsByPaperID can read through
 * CacheManager instead of the service, and GetStudentPaperProblem uses the paper's TestMode to
 * choose which cached problem XML a student gets. The class holds no state between calls.
 */
using System;
using System.Collections.Generic;
using Nature.Common;
using Nature.Model;
using System.Data;
using Nature.DAL;
namespace Nature.BLL
{
    /// <summary>
    /// 测试学员的类
    /// </summary>
    public class TestPaperStudents
    {
        /// <summary>
        /// 得到每场考试指定的考生排名列表
        /// </summary>
        public static List<UserStudentsInfo> GetArrangeStudents(int TestArrangeId, int limit, int start, out int count)
        {
            // Paged ranking list for one arrangement: limit and start go to the service, and count
            // is set by the service as an out value. The two overloads below add search filters or
            // drop paging entirely.
            return TestPaperStudentsService.GetArrangeStudents(TestArrangeId, limit, start, out count);
        }
        /// <summary>
        /// searchParams is passed through as is, a dictionary of filter names to values that the
        /// service interprets.
        /// </summary>
        public static List<UserStudentsInfo> GetArrangeStudents(int TestArrangeId, int limit, int start, Dictionary<string, string> searchParams, out int count)
        {
            return TestPaperStudentsService.GetArrangeStudents(TestArrangeId, limit, start, searchParams, out count);
        }
        /// <summary>
        /// No paging or filters: the service receives only the arrangement ID, and no count comes
        /// back.
        /// </summary>
        public static List<UserStudentsInfo> GetArrangeStudents(int TestArrangeId)
        {
            return TestPaperStudentsService.GetArrangeStudents(TestArrangeId);
        }
        /// <summary>
        /// 得到指定考试的监考人员
        /// </summary>
        public static DataTable GetArrangeInvigilator(int TestArrangeId)
        {
            // Returned as an untyped DataTable, unlike the student queries, which return typed
            // lists.
            return TestPaperStudentsService.GetArrangeInvigilator(TestArrangeId);
        }

        /// <summary>
        /// 添加不同的学员到指定的考试中
        /// </summary>
        [Obsolete]
        public static List<USERINFO> GetAddStudentListByPaperID(int paperid, string groupids, int start, int limit, out int count)
        {
            // Paged form taking a groupids string; its argument order is start then limit, the
            // reverse of GetArrangeStudents, so callers must not swap the two.
            return TestPaperStudentsService.GetAddStudentListByPaperID(paperid, groupids, start, limit, out count);
        }

        /// <summary>
        /// 根据安排考试的ID得到参加考试的学员的UserID列表
        /// </summary>
        public static List<int> GetStudentIDsByArrangeID(int testArrangeID)
        {
            return TestPaperStudentsService.GetStudentIDsByArrangeID(testArrangeID);
        }

        /// <summary>
        /// 根据试卷ID得到参加考试的学员的UserID列表
        /// </summary>
        public static List<int> GetStudentIDsByPaperID(int paperID)
        {
            // Keyed by paper instead of by arrangement; both ID queries return plain user IDs
            // without any user details.
            return TestPaperStudentsService.GetStudentIDsByPaperID(paperID);
        }

        /// <summary>
        /// 根据试卷ID查询添加学员的列表
        /// </summary>
        /// <returns></returns>
        public static List<USERINFO> GetAddStudentListByPaperID(int paperid, string groupids)
        {
            // Unpaged form of the groupids query: the same paperid and groupids, with no start,
            // limit or count.
            return TestPaperStudentsService.GetAddStudentListByPaperID(paperid, groupids);
        }

        /// <summary>
        /// 根据试卷ID查询添加学员的列表
        /// 内置将是否在线结果赋给USERINFO.isOnLine
        /// </summary>
        /// <returns></returns>
        public static List<USERINFO> GetAddStudentListByPaperIDUserIDs(int paperid, string userIDs)
        {
            return TestPaperStudentsService.GetAddStudentListByPaperIDUserIDs(paperid,userIDs);
        }

        /// <summary>
        /// 根据试卷ID查询添加学员的列表
        /// </summary>
        /// <returns></returns>
        public static List<USERINFO> GetAddStudentListByPaperID(int paperID, Dictionary<string, string> searchParams, int start, int limit, out int count)
        {
            // Filtered and paged form; like the groupids version, its order is start then limit.
            return TestPaperStudentsService.GetAddStudentListByPaperID(paperID, searchParams, start, limit, out count);
        }

        /// <summary>
        /// Takes the same paper ID and filters as the paged query above but no paging, and the
        /// result comes back as one string rather than a list.
        /// </summary>
        public static string GetALLStudentUserID(int paperID, Dictionary<string, string> searchParams)
        {
            return TestPaperStudentsService.GetALLStudentUserID(paperID, searchParams);
        }

        /// <summary>
        /// Here the order is limit then start, matching GetArrangeStudents rather than
        /// GetAddStudentListByPaperID; the groupid string comes first.
        /// </summary>
        public static List<UserStudentsInfo> GetAddStudentlimitList(string groupid, int paperid, int limit, int start, out int count)
        {
            return TestPaperStudentsService.GetAddStudentlimitList(groupid, paperid, limit, start, out count);
        }

        /// <summary>
        /// Variant without a group; the overload below also drops paging and the count.
        /// </summary>
        public static List<UserStudentsInfo> GetAddAllStudenlimittList(int paperid, int limit, int start, out int count)
        {
            return TestPaperStudentsService.GetAddAllStudenlimittList(paperid, limit, start, out count);
        }
        public static List<UserStudentsInfo> GetAddAllStudenlimittList(int paperid)
        {
            return TestPaperStudentsService.GetAddAllStudenlimittList(paperid);
        }

        /// <summary>
        /// 得到已有学员列表
        /// </summary>
        public static List<UserStudentsInfo> GetLoginOrTrueStudent(int userid, int paperid)
        {
            // The user ID comes first and the paper ID second.
            return TestPaperStudentsService.GetLoginOrTrueStudent(userid,paperid);
        }

        /// <summary>
        /// 根据试卷ID得到参加本次考试学员的相关信息
        /// </summary>
        public static List<TestStudent> GetTestStudentInfo(int paperid)
        {
            return TestPaperStudentsService.GetTestStudentInfo(paperid);
        }

        /// <summary>
        /// 获取某场考试某位学员的答题情况信息。
        /// </summary>
        public static TestStudent GetTestStudent(int arrangeID, int studentUserID)
        { 
            return TestPaperStudentsService.GetTestStudent(arrangeID, studentUserID); 
        }

        /// <summary>
        /// 获取某场考试某位学员的答题情况信息。
        /// </summary>
        public static TestStudent GetTestStudentByPaperID(int paperID, int studentUserID)
        {
            // Paper-based lookup; a null result is returned to the caller as is, and no cache
            // lookup happens.
            TestStudent stu = TestPaperStudentsService.GetTestStudentByPaperID(paperID, studentUserID);
            // When a row exists but its UserName is null or empty, UserName, ChineseName and
            // UserCode are all copied from the cached USERINFO for studentUserID. Example: a row
            // with UserName "" leaves with all three taken from the cache. A row whose UserName is
            // already set keeps all three fields as loaded, even if ChineseName or UserCode are
            // empty.
            if (stu!=null&&string.IsNullOrEmpty(stu.UserName))
            {
                USERINFO user = CacheManager.GetCache_UserInfo(studentUserID); 
                stu.UserName = user.Name;
                stu.ChineseName = user.ChineseName;
                stu.UserCode = user.UserCode;
            }
            return stu;
        }

         /// <summary>
        /// 根据姓名查找userid
        /// </summary>
        public static List<USERINFO> IsExist(string name)
        {
            return TestPaperStudentsService.IsExist(name);
        }

        /// <summary>
        /// 将学员添加到指定的考试安排下
        /// </summary>
        public static bool InsertToTestStudent(int TestArrangeID, int StudentUserID, int PaperID)
        {
            // Every shorter InsertToTestStudent overload calls the same six-argument service
            // method. Where a value is omitted, totalProblems gets 0 and position and testpass get
            // string.Empty; only the last overload passes a caller-given testpass.
            return TestPaperStudentsService.InsertToTestStudent(TestArrangeID, StudentUserID, PaperID, 0, string.Empty, string.Empty);
        }

        /// <summary>
        ///  将学员添加到指定的考试安排下，设置题量参数
        /// </summary>
        public static bool InsertToTestStudent(int TestArrangeID, int StudentUserID, int PaperID, int totalProblems)
        {
            return TestPaperStudentsService.InsertToTestStudent(TestArrangeID, StudentUserID, PaperID, totalProblems, string.Empty, string.Empty);
        }

        /// <summary>
        /// 将监考老师添加到指定的考试安排下
        /// </summary>
        public static bool InsertToExamInvigilator(int TestArrangeID,int teacherID)
        {
            return TestPaperStudentsService.InsertToExamInvigilator( TestArrangeID, teacherID);
        }

        /// <summary>
        /// 将学员添加到指定的考试安排下，设置题量参数
        /// </summary>
        public static bool InsertToTestStudent(int TestArrangeID, int StudentUserID, int PaperID, int totalProblems, string position)
        {
            // position is passed through, and testpass stays empty.
            return TestPaperStudentsService.InsertToTestStudent(TestArrangeID, StudentUserID, PaperID, totalProblems, position, string.Empty);
        }

        /// <summary>
        /// 将学员添加到指定的考试安排下，设置题量参数
        /// </summary>
        public static bool InsertToTestStudent(int TestArrangeID, int StudentUserID, int PaperID, int totalProblems, string position, string testpass)
        {
            return TestPaperStudentsService.InsertToTestStudent(TestArrangeID, StudentUserID, PaperID, totalProblems, position, testpass);
        }

        /// <summary>
        /// Takes a whole TestStudent instead of separate IDs, and returns the service's int result
        /// rather than a bool.
        /// </summary>
        public static int AddTestStudent(TestStudent stu)
        {
            return TestPaperStudentsService.AddTestStudent(stu);
        }

        /// <summary>
        /// 根据测试ID和学生ID删除该测试中参加学生的信息
        /// </summary>
        /// <param name="testArrangeID">测试ID</param>
        /// <param name="delIDs">学生ID</param>
        /// <returns></returns>
        public static bool DeleteStudent(int testArrangeID, int delIDs)
        {
            // delIDs is a single int, so each call removes one student ID from the arrangement.
            return TestPaperStudentsService.DeleteStudent(testArrangeID, delIDs);
        }

        /// <summary>
        /// 根据测试ID和用户ID删除该测试的监考人员
        /// </summary>
        /// <param name="testArrangeID">测试ID</param>
        /// <param name="userID">监考人员ID</param>
        /// <returns></returns>
        public static bool DeleteInvigilator(int testArrangeID, int userID)
        {
            return TestPaperStudentsService.DeleteInvigilator(testArrangeID, userID);
        }

        /// <summary>
        /// 根据测试ID和学生ID删除该测试中参加学生的信息
        /// </summary>
        /// <param name="testArrangeID">测试ID</param>
        /// <param name="userid">学生ID</param>
        /// <returns></returns>
        [Obsolete]
        public static bool DeleteStudentInfo(int testArrangeID, int userid)
        {
            return TestPaperStudentsService.DeleteStudentInfo(testArrangeID, userid);
        }

        /// <summary>
        /// 清除已存在的学员信息
        /// </summary>
        public static bool DeleteExistStudentInfo(int paperID,string userids)
        {
            // Takes the user IDs as one string and is keyed by paper, unlike DeleteStudent, which
            // takes one int ID for an arrangement.
            return TestPaperStudentsService.DeleteExistStudentInfo(paperID, userids);
        }

        public static int GetStudentCount(int TestArrangeid)
        {
            // Per-arrangement count; GetStudentTotalCount takes the same single argument.
            return TestPaperStudentsService.GetStudentCount(TestArrangeid);
        }

        /// <summary>
        /// 返回不同考试安排中重复的不重考学员
        /// </summary>
        /// <param name="testArrangeID"></param>
        /// <returns></returns>
        public static List<int> GetOtherTestArrangeStudentID(int testArrangeID, string studentIDs)
        {
            // studentIDs is passed as one string of candidate IDs, and the matches come back as a
            // list of ints.
            return TestPaperStudentsService.GetOtherTestArrangeStudentID(testArrangeID, studentIDs);
        }

        /// <summary>
        /// 查询不同的考试安排是否存在重复的不重考学员
        /// </summary>
        /// <param name="testArrangeID"></param>
        /// <param name="userID"></param>
        /// <returns></returns>
        public static bool isExistsOtherTestArrange(int testArrangeID,int userID)
        {
            return TestPaperStudentsService.isExistsOtherTestArrange(testArrangeID,userID);
        }

         /// <summary>
         /// 后台管理界面从所有考试安排中获得关于特定学员的ID并且求和
         /// </summary>
         /// <param name="TestArrangeid"></param>
         /// <returns></returns>
        public static int GetStudentTotalCount(int TestArrangeid)
        {
            return TestPaperStudentsService.GetStudentTotalCount(TestArrangeid);
        }
        /// <summary>
        /// 从TestStudent中查找某一测试中学生信息
        /// </summary>
        public static List<TestStudent> SelectTestStudentInfo(int testarrangeid)
        {
            return TestPaperStudentsService.SelectTestStudentInfo(testarrangeid);
        }
        /// <summary>
        /// 返回学员信息（账户添加到系统的时间）
        /// </summary>
        public static int GetUserAddTime(int userID)
        {
            // Returned as an int, not a DateTime.
            return TestPaperStudentsService.GetUserAddTime(userID);
        }
        /// <summary>
        /// 修改TeatsStudent表中学员的位置信息
        /// </summary>
        /// <returns></returns>
        public static bool UpdateStudentPosition(int studentuserid, string position,int testarrangeid)
        {
            // The argument order is student, position, then arrangement; the one-argument overload
            // below takes only the arrangement.
            return TestPaperStudentsService.UpdateStudentPosition(studentuserid, position,testarrangeid);
        }
        /// <summary>
        /// 修改TeatsStudent表中学员的考试服务器名称(IP地址或者域名)
        /// </summary>
        /// <returns></returns>
        public static bool UpdateStudentServerName(int testarrangeid, string url,string studentids)
        {
            // Logs the student ID string and the server URL at INFO level before the update, so
            // the entry is written even if the service call then fails or throws.
            Logger.Log(Logger.LEVEL.INFO, "TestPaperStudents.UpdateStudentServerName", "给学员[" + studentids + "]分配服务器：serverUrl:" + url);
            return TestPaperStudentsService.UpdateStudentServerName(testarrangeid, url, studentids);
        }
        /// <summary>
        /// 修改某个学员对应某个试卷特定的考试密码
        /// </summary>
        /// <param name="testArrangeID">考试安排标识</param>
        /// <param name="studentUserID">学生ID</param>
        /// <param name="password">需要修改密码</param>
        /// <returns></returns>
        public static bool UpdateStudentTestPassword(int testArrangeID, int studentUserID, string password)
        {
            return TestPaperStudentsService.UpdateStudentTestPassword(testArrangeID, studentUserID, password);
        }

        /// <summary>
        /// 取消某场考试所有考生的特定密码
        /// </summary>
        /// <param name="testArrangeID">考试安排标识</param>
        /// <returns></returns>
        public static bool CancelStudentTestPassword(int testArrangeID)
        {
            return TestPaperStudentsService.CancelStudentTestPassword(testArrangeID);
        }
        /// <summary>
        /// 清空TestStudent表中学员位置信息
        /// </summary>
        public static bool UpdateStudentPosition(int testarrangeid)
        {
            return TestPaperStudentsService.UpdateStudentPosition(testarrangeid);
        }

        public static string GetSudentPosition(int testArrangeId,int studentUserID)
        {
            // Reads back the position string that UpdateStudentPosition stores for one student in
            // one arrangement.
            return TestPaperStudentsService.GetSudentPosition(testArrangeId, studentUserID);
        }

        /// <summary>
        /// 根据考试和学员及试题序列修改个人耗时
        /// </summary>
        /// <param name="arrangeID">考试ID</param>
        /// <param name="studentID">学员ID</param>
        /// <param name="paperProblems">试题序列及耗时</param>
        [Obsolete]
        public static bool ModifyStudentPaper(int arrangeID, int studentID, string paperProblems)
        {
            return TestPaperStudentsService.ModifyStudentPaper(arrangeID, studentID, paperProblems);
        }
        /// <summary>
        /// 根据试卷和学员及试题序列修改个人耗时
        /// </summary>
        /// <param name="paperID">试卷ID</param>
        /// <param name="studentID">学员ID</param>
        /// <param name="paperProblems">试题序列及耗时</param>
        public static bool ModifyStudentPaperByPaperID(int paperID, int studentID, string paperProblems)
        {
            // Paper-keyed counterpart of ModifyStudentPaper; paperProblems is one string passed
            // through unchanged.
            return TestPaperStudentsService.ModifyStudentPaperByPaperID(paperID, studentID, paperProblems);
        }

        /// <summary>
        /// 根据考试ID和学员ID得到历史或者正在参加的学员的试卷字符串
        /// </summary>
        /// <param name="arrangeID">考试ID</param>
        /// <param name="studentID">学员ID</param>
        [Obsolete]
        public static string GetStudentPaperProblems(int arrangeID, int studentID)
        {
            return TestPaperStudentsService.GetStudentPaperProblems(arrangeID,studentID);
        }

        /// <summary>
        /// 根据试卷ID得到参加考试的学员列表
        /// </summary>
        public static List<TestStudent> LoadTestStudentsByPaperID(int paperID)
        {
            return TestPaperStudentsService.LoadTestStudentsByPaperID(paperID);
        }

        /// <summary>
        /// 根据试卷ID得到参加考试的学员列表
        /// </summary>
        public static List<TestStudent> LoadTestStudentsByPaperID(int paperID,bool isCache)
        {
            // With isCache true, the list comes from CacheManager keyed by paper ID. With false,
            // the service is always queried, the same as the one-argument overload.
            if (isCache)
            {
                return CacheManager.GetCache_TestStudentsByPaperID(paperID);
            }
            else
            {
                return TestPaperStudentsService.LoadTestStudentsByPaperID(paperID);
            }
        }
        /// <summary>
        /// 取某个学员的试卷序列
        /// </summary>
        /// <param name="paperid"></param>
        /// <param name="studentID"></param>
        /// <returns></returns>
        public static string GetStudentPaperProblem(int paperid, int studentID)
        {
            // The setting is read through CacheManager, and only its TestMode decides the branch
            // below.
            TestSetting setting = CacheManager.GetCache_TestSetting(paperid);
            // 0：全员统一试卷（默认）； 1：随机指定几份试卷中的一份； 2：完全随机出卷； 3：按规定的比例随机出卷； -3：学员私有试卷，（密题专用）
            if (setting.TestMode == 1)
            {//指定的随机老式试卷
                // Mode 1: StudentPaperCreator.SelectRandomPaperIDFromPaperIDs maps this paper and
                // student to one paper ID, and that paper's shared problem XML is read from cache.
                string pxml = CacheManager.GetCache_PaperProblemsXML(StudentPaperCreator.SelectRandomPaperIDFromPaperIDs(paperid,studentID));
                // A null or empty XML for the chosen paper does not end the lookup. Control falls
                // through to the next test, where mode 1 is greater than 0, so the student's own
                // paper XML is returned instead.
                if (!string.IsNullOrEmpty(pxml))
                {
                    return pxml;
                }
            }
            // Trace: modes 1 (as the fallback), 2, 3 and -3 read the XML stored for this paper and
            // student. Mode 0, and any value at or below 0 other than -3, reads the single XML
            // shared by the whole paper.
            if (setting.TestMode > 0 || setting.TestMode == -3)
            {
                return CacheManager.GetCache_StudentPaperProblemsXML(paperid, studentID);
            }
            else
            {
                return CacheManager.GetCache_PaperProblemsXML(paperid);
            }
        }

        /// <summary>
        /// 是否有学员私有试卷
        /// </summary>
        /// <param name="paperid"></param>
        /// <param name="studentID"></param>
        /// <returns></returns>
        public static bool HasPrivatePaper(int paperid, int studentID)
        {
            return TestPaperStudentsService.HasPrivatePaper(paperid,studentID);
        }

        public static void UpdateTestStudent(TestStudent student)
        {
            // Passes the whole TestStudent to the service; nothing is returned to the caller.
            TestPaperStudentsService.UpdateTestStudent(student);
        }
        /// <summary>
        /// 根据字段精简试卷列表，loadStudentPaper true：出指定字段外其他均为学员试卷字段；false：只取内容为空的字段
        /// </summary>
        /// <param name="paperID"></param>
        /// <param name="studentID"></param>
        /// <returns></returns>
        public static TestStudent GetTestStudent_Filed_ByPaperID(int paperID, int studentID,bool loadStudentPaper)
        {
            // Both values of loadStudentPaper go to the same service method, which chooses the
            // fields to load.
            return TestPaperStudentsService.GetTestStudent_Filed_ByPaperID(paperID, studentID,loadStudentPaper);
        }
    }
}
