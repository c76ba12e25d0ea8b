/*
 * Static facade over BatchVolumeSetService for assigning teachers to papers, students and
 * problems, and for reading those assignments and paper states. Each method forwards its arguments
 * unchanged to the same-named BatchVolumeSetService method and returns its result, so any checks,
 * paging or storage happen there. Only GetTeacherName and GetStudentName go instead to
 * CacheManager.GetCache_UserInfo. The class holds no state between calls, so the order of adds and
 * deletes is left to the caller.
 */
using System;
using System.Collections.Generic;
using Nature.Model;
using Nature.DAL;
using System.Data;

namespace Nature.BLL
{
    public class BatcVolumeSetManager
    {
        /// <summary>
        /// Unpaged form: right, paperID and searchParams are handed to the service untouched, and
        /// the returned list is passed back as is.
        /// </summary>
        public static List<USERINFO> GetSingleTeachBatchSet(int right, int paperID, Dictionary<string, string> searchParams)
        {
            return BatchVolumeSetService.GetSingleTeachBatchSet(right, paperID, searchParams);
        }

        /// <summary>
        /// Paged form: limit and start go straight to the service. The service call assigns count,
        /// as C# requires of an out parameter before the method returns.
        /// </summary>
        public static List<USERINFO> GetSingleTeachBatchSet(int right, int paperID, Dictionary<string, string> searchParams, int limit, int start, out int count)
        {
            return BatchVolumeSetService.GetSingleTeachBatchSet(right, paperID, searchParams, limit, start, out count);
        }

        /// <summary>
        /// Paged like GetSingleTeachBatchSet, but it takes a test arrangement id in place of rights
        /// and search parameters; count again comes from the service's out parameter.
        /// </summary>
        public static List<USERINFO> GetUserinfoBytestArrange(int paperid, int testarrangeid, int limit, int start, out int count)
        {
            return BatchVolumeSetService.GetUserinfoBytestArrange(paperid,testarrangeid,limit,start,out count);
        }

        /// <summary>
        /// SaveTeacher and SaveScoreAdminTeacher take the same two ids but call separate service
        /// methods, so the method chosen decides which service operation runs.
        /// </summary>
        public static bool SaveTeacher(int paperid, int teacheruserID)
        {
            return BatchVolumeSetService.SaveTeacher(paperid, teacheruserID);
        }

        public static bool SaveScoreAdminTeacher(int paperid, int teacherID)
        {
            return BatchVolumeSetService.SaveScoreAdminTeacher(paperid, teacherID);
        }

        /// <summary>
        /// The teacher id comes first here, unlike most methods in this class, and is passed to the
        /// service in that same order.
        /// </summary>
        public static bool DeleteBatcTeachers(int teacherid, int paperid)
        {
            return BatchVolumeSetService.DeleteBatcTeachers(teacherid, paperid);
        }

        /// <summary>
        /// Despite the ByProblemID and ByStudentUserID names, this lookup and the next take only a
        /// paper id.
        /// </summary>
        public static List<PaperTeacherProblem> GetTeacherProblemByProblemID(int paperid)
        {
            return BatchVolumeSetService.GetTeacherProblemByProblemID(paperid);
        }
        public static List<PaperTeacherStudent> GetTeacherStudentByStudentUserID(int paperid)
        {
            return BatchVolumeSetService.GetTeacherStudentByStudentUserID(paperid);
        }

        public static List<PaperTeacher> GetTeacher(int paperid)
        {
            return BatchVolumeSetService.GetTeacher(paperid);
        }

        /// <summary>
        /// Returns the service's integer unchanged; no counting is done here.
        /// </summary>
        public static int GetStudentNumber(int paperid)
        {
            return BatchVolumeSetService.GetStudentNumber(paperid);
        }
        /// <summary>
        /// 该方法是多余的,缓存已经封装了
        /// </summary>
        /// <param name="teacherid"></param>
        /// <returns></returns>
       [Obsolete]
        public static USERINFO GetTeacherName(int teacherid)
        {
            // Returns the whole cached USERINFO, not just a name. It is identical to
            // GetStudentName, since both call the same cache lookup with the id they are given.
            return CacheManager.GetCache_UserInfo(teacherid);
        }

        /// <summary>
        /// 该方法是多余的,缓存已经封装了
        /// </summary>
        /// <param name="studentid"></param>
        /// <returns></returns>
        [Obsolete]
        public static USERINFO GetStudentName(int studentid)
        {
            return CacheManager.GetCache_UserInfo(studentid);
        }

        /// <summary>
        /// 判断当前老师是否在皇城保存过数据
        /// </summary>
        /// <param name="teacheruserid"></param>
        /// <returns></returns>
        public static string IsTeacherRole(int paperid,int teacheruserid)
        {
            // Takes the paper id as well as the teacher id and returns the service's string
            // unchanged.
            return BatchVolumeSetService.IsTeacherRole(paperid,teacheruserid);
        }

        /// <summary>
        /// 根据老师ID获取皇城选择考生的考试
        /// </summary>
        /// <param name="teacheruserid"></param>
        /// <returns></returns>
        public static List<PaperTeacherStudent> GetPaperAreTeacher(int teacheruserid)
        {
            return BatchVolumeSetService.GetPaperAreTeacher(teacheruserid);
        }

        /// <summary>
        /// 根据老师ID获取皇城选择参考题目的考试
        /// </summary>
        /// <param name="teacheruserid"></param>
        /// <returns></returns>
        public static List<PaperTeacherProblem> GetTeacherAreProblem(int teacheruserid, int paperid)
        {
            return BatchVolumeSetService.GetTeacherAreProblem(teacheruserid, paperid);
        }

        /// <summary>
        /// Takes the same arguments as GetTeacherAreProblem but returns a list of plain problem
        /// ids.
        /// </summary>
        public static List<int> GetTeacherProblemIDlist(int teacheruserid, int paperid)
        {
            return BatchVolumeSetService.GetTeacherProblemIDlist(teacheruserid, paperid);
        }

        /// <summary>
        /// 根据老师ID获取皇城选择考生的考试
        /// </summary>
        /// <param name="teacheruserid"></param>
        /// <returns></returns>
        public static List<PaperTeacherStudent> GetTeacherAreStu(int paperid, int teacherid)
        {
            // The paper id comes first here, the reverse of the order in GetTeacherAreProblem.
            return BatchVolumeSetService.GetTeacherAreStu(paperid, teacherid);
        }

        /// <summary>
        /// 根据学生ID获取皇城注册的所有监考老师
        /// </summary>
        /// <param name="studentID"></param>
        /// <returns></returns>
        public static List<PaperTeacherStudent> GetStudentList(int studentid)
        {
            return BatchVolumeSetService.GetStudentList(studentid);
        }

        /// <summary>
        /// 监考老师皇城注册
        /// </summary>
        /// <param name="paperid"></param>
        /// <param name="teacherid"></param>
        /// <param name="studentid"></param>
        /// <returns></returns>
        public static bool AddBatcTeacher(int paperid, int teacherid, int studentid)
        {
            // AddBatcTeacher and AddTeacherStudent take identical arguments but reach different
            // service methods. The bool returned is the service's result.
            return BatchVolumeSetService.AddBatcTeacher(paperid, teacherid, studentid);
        }

        /// <summary>
        /// 监考老师皇城注册
        /// </summary>
        /// <param name="paperid"></param>
        /// <param name="teacherid"></param>
        /// <param name="studentid"></param>
        /// <returns></returns>
        public static bool AddTeacherStudent(int paperid, int teacherid, int studentid)
        {
            return BatchVolumeSetService.AddTeacherStudent(paperid, teacherid, studentid);
        }

        /// <summary>
        /// 批卷老师添加管理的题
        /// </summary>
        /// <param name="paperid"></param>
        /// <param name="teacherid"></param>
        /// <param name="problemid"></param>
        /// <returns></returns>
        public static bool AddProblemBatcTeacher(int paperid, int teacherid, int problemid)
        {
            // The problem id takes the place of the student id used by the two methods above; the
            // service's bool is returned as is.
            return BatchVolumeSetService.AddProblemBatcTeacher(paperid, teacherid, problemid);
        }

        /// <summary>
        /// 添加该试卷的监考老师
        /// </summary>
        /// <param name="paperid"></param>
        /// <param name="teacherid"></param>
        /// <returns></returns>
        public static bool InsertIntoPaperTeacher(int paperid,int teacherid)
        {
            // Links only a paper and a teacher, with no student or problem.
            return BatchVolumeSetService.InsertIntoPaperTeacher(paperid, teacherid);
        }

        /// <summary>
        /// 获得当前老师未管理的学生数
        /// </summary>
        /// <param name="teacheruserid"></param>
        /// <param name="paperid"></param>
        /// <returns></returns>
        public static int GetStudentByTeacheruserid(int teacheruserid, int paperid)
        {
            // Returns the service's count unchanged. GetProblemByTeacheruserid below has the same
            // argument order, teacher first.
            return BatchVolumeSetService.GetStudentByTeacheruserid(teacheruserid, paperid);
        }

        /// <summary>
        /// 获得老师未管理的问题数
        /// </summary>
        /// <param name="teacheruserid"></param>
        /// <param name="paperid"></param>
        /// <returns></returns>
        public static int GetProblemByTeacheruserid(int teacheruserid, int paperid)
        {
            return BatchVolumeSetService.GetProblemByTeacheruserid(teacheruserid, paperid);
        }

        /// <summary>
        /// 判断是否管理了该试卷的所有学生 0表示没有 1表识管理
        /// </summary>
        /// <param name="teacheruserid"></param>
        /// <param name="paperid"></param>
        /// <returns></returns>
        public static int IsAllStudents(int teacheruserid, int paperid)
        {
            return BatchVolumeSetService.IsAllStudents(teacheruserid, paperid);
        }

        /// <summary>
        /// 判断是否管理该试卷的所有问题 0表示没有 1表识管理
        /// </summary>
        /// <param name="teacheruserid"></param>
        /// <param name="paperid"></param>
        /// <returns></returns>
        public static int IsAllProblems(int teacheruserid, int paperid)
        {
            return BatchVolumeSetService.IsAllProblems(teacheruserid, paperid);
        }

        /// <summary>
        /// Overload without a paper id, forwarded to the one-argument service overload.
        /// </summary>
        public static int IsAllProblems(int teacheruserid)
        {
            return BatchVolumeSetService.IsAllProblems(teacheruserid);
        }
        /// <summary>
        /// 删除试卷学生后把监考老师所管理的学生删除
        /// </summary>
        /// <param name="paperid"></param>
        /// <param name="studentid"></param>
        /// <returns></returns>
        public static bool DeleteBystudentid(int paperid, int studentid)
        {
            // Two-argument overload. The three-argument DeleteBystudentid further down adds a
            // teacher id and calls the matching service overload.
            return BatchVolumeSetService.DeleteBystudentid(paperid, studentid);
        }

        /// <summary>
        /// 删除试卷题目后把监考老师所管理的问题删除
        /// </summary>
        /// <param name="problemid"></param>
        /// <returns></returns>
        public static bool DeleteByProblemid(int problemid)
        {
            return BatchVolumeSetService.DeleteByProblemid(problemid);
        }

        /// <summary>
        /// 判断学生是否有其他的监考老师
        /// </summary>
        /// <param name="paperid"></param>
        /// <param name="studentid"></param>
        /// <param name="teacherid"></param>
        /// <returns></returns>
        public static bool DeleteBystudentid(int paperid, int studentid, int teacherid)
        {
            // The extra teacher id selects the three-argument service overload. The bool returned
            // is that overload's result.
            return BatchVolumeSetService.DeleteBystudentid(paperid, studentid, teacherid);
        }
        public static bool DeleteTeacherByPaperId(int paperid)
        {
            return BatchVolumeSetService.DeleteTeacherByPaperId(paperid);
        }

        /// <summary>
        /// 删除试卷监考老师题目
        /// </summary>
        /// <param name="paperid"></param>
        /// <returns></returns>
        public static bool DeleteProblemisTeacherPaperId(int paperid)
        {
            return BatchVolumeSetService.DeleteProblemisTeacherPaperId(paperid);
        }

        /// <summary>
        /// This method and DeleteProblemsByTeacher both take the paper first and the teacher
        /// second, the reverse of DeleteBatcTeachers.
        /// </summary>
        public static bool DeleteStudentByTeacher(int paperid, int teacherid)
        {
            return BatchVolumeSetService.DeleteStudentByTeacher(paperid, teacherid);
        }

        public static bool DeleteProblemsByTeacher(int paperid, int teacherid)
        {
            return BatchVolumeSetService.DeleteProblemsByTeacher(paperid, teacherid);
        }

        public static List<USERINFO> GetTeacherByProblemID(int paperid, int problemID)
        {
            return BatchVolumeSetService.GetTeacherByProblemID(paperid, problemID);
        }


        /// <summary>
        /// Batch form that takes many paper ids and returns a DataTable, unlike the obsolete
        /// single-paper overloads, which return a dictionary.
        /// </summary>
        public static DataTable GetPaperStateInfo(List<int> paperIDs)
        {
            return BatchVolumeSetService.GetPaperStateInfo(paperIDs);
        }

        [Obsolete]
        public static Dictionary<string, object> GetPaperStateInfo(int paperid)
        {
            // Forwards to the three-argument service overload with empty strings for arrangeIDs
            // and groupIDs.
            return BatchVolumeSetService.GetPaperStateInfo(paperid, string.Empty, string.Empty);
        }

        [Obsolete]
        public static Dictionary<string, object> GetPaperStateInfo(int paperid, string arrangeIDs, string groupIDs)
        {
            // arrangeIDs and groupIDs are strings and are forwarded exactly as given.
            return BatchVolumeSetService.GetPaperStateInfo(paperid, arrangeIDs, groupIDs);
        }
    }
}
