/*
 * Copies records arriving as xm_ model objects into matching xm_ staging tables, one INSERT per
 * call, and for courses, departments and staff also carries the data into the main Course,
 * GroupInfo and Userinfo tables. Every method gets its own opened helper from DBUtil.GetInstance,
 * so all of them use the connection settings that call resolves. DeleteData empties one staging
 * table; the inserts themselves do not look for existing rows, so loading the same record again
 * adds another staging row unless its table was cleared first. Where a method runs two statements,
 * the staging insert is executed first as its own command and the sync statement then runs on the
 * same helper with a new parameter array.
 */
using System;
using System.Linq;
using System.Data.SqlClient;
using System.Data.Common;
using Nature.Model.WELLENIX;
using Nature.DAL.Util;

namespace Nature.DAL
{
    /// <summary>
    /// Holds no state: every member is static and each call works through a helper it obtains
    /// itself.
    /// </summary>
    public class XM_GetWebservice
    {
        public static void AddCourseInformation(xm_CourseInformation couserinfo)
        {
            string sql = "insert into xm_CourseInformation (CourseCode,CourseTitle,VersionID,MsiIndex,MsiLevel) values(@CourseCode,@CourseTitle,@VersionID,@MsiIndex,@MsiLevel)";
            IDBHelper dbHelper = DBUtil.GetInstance();
            DbParameter[] parameters = new DbParameter[]
                {
                    dbHelper.MakeInParam("CourseCode",couserinfo.CourseCode),
                    dbHelper.MakeInParam("CourseTitle",couserinfo.CourseTitle),
                    dbHelper.MakeInParam("VersionID",couserinfo.VersionID),
                    dbHelper.MakeInParam("MsiIndex",couserinfo.MsiIndex) ,
                    dbHelper.MakeInParam("MsiLevel",couserinfo.MsiLevel)
                };
            // The staging row is written before the Course sync runs, so it is already stored if
            // the second statement fails.
            dbHelper.ExecuteNonQuery(sql, parameters);

            // Upsert on Course by code: an existing course only has Name replaced by CourseTitle,
            // and a missing one is inserted with just Name and CourseCode, e.g. code C01 titled T
            // updates Name to T when C01 exists, otherwise inserts (T, C01).
            sql = "if exists (select courseID from Course where coursecode=@CourseCode)" + Environment.NewLine;
            sql += "   update Course Set Name=@CourseTitle where coursecode=@CourseCode" + Environment.NewLine;
            sql += "else" + Environment.NewLine;
            sql += " insert into Course(Name,CourseCode) values(@CourseTitle,@CourseCode)";
            // This statement uses only CourseCode and CourseTitle, so a new two-element array is
            // built instead of passing the five-element one.
            parameters = new DbParameter[]
                {
                    dbHelper.MakeInParam("CourseCode",couserinfo.CourseCode),
                    dbHelper.MakeInParam("CourseTitle",couserinfo.CourseTitle)                    
                };
            dbHelper.ExecuteNonQuery(sql, parameters);
        }

        public static void AddCoursePhaseInformation(xm_CoursePhaseInformation coursephaseinfo)
        {
            // Phase rows stay in staging only; no main table is touched, and each call stores one
            // phase of one course version.
            string sql = "insert into xm_CoursePhaseInformation (CourseCode,VersionID,PhaseID,PhaseDescription,ExamType,QuestionNumber,ExamMinutes) values(@CourseCode,@VersionID,@PhaseID,@PhaseDescription,@ExamType,@QuestionNumber,@ExamMinutes)";
            IDBHelper dbHelper = DBUtil.GetInstance();
            DbParameter[] parameters = new DbParameter[]
                {
                    dbHelper.MakeInParam("CourseCode",coursephaseinfo.CourseCode),
                    dbHelper.MakeInParam("VersionID",coursephaseinfo.VersionID),
                    dbHelper.MakeInParam("PhaseID",coursephaseinfo.PhaseID),
                    dbHelper.MakeInParam("PhaseDescription",coursephaseinfo.PhaseDescription),
                    dbHelper.MakeInParam("ExamType",coursephaseinfo.ExamType),
                    dbHelper.MakeInParam("QuestionNumber",coursephaseinfo.QuestionNumber),
                    dbHelper.MakeInParam("ExamMinutes",coursephaseinfo.ExamMinutes)
                };
            dbHelper.ExecuteNonQuery(sql, parameters);
        }

        public static void AddCourseInstanceInformation(xm_CourseInstanceInformation courseinstance)
        {
            // Stores one course instance in staging only, identified by course code, instance and
            // version.
            string sql = "insert into xm_CourseInstanceInformation(CourseCode,InstanceID,VersionID) values(@CourseCode,@InstanceID,@VersionID)";
            IDBHelper dbHelper = DBUtil.GetInstance();
            DbParameter[] parameters = new DbParameter[]
                {
                    dbHelper.MakeInParam("CourseCode",courseinstance.CourseCode),
                    dbHelper.MakeInParam("InstanceID",courseinstance.InstanceID),
                    dbHelper.MakeInParam("VersionID",courseinstance.VersionID)
                };
            dbHelper.ExecuteNonQuery(sql, parameters);
        }

        public static void DeleteData(string tableName)
        {
            IDBHelper dbHelper = DBUtil.GetInstance();
            // tableName is appended to the xm_ prefix, e.g. "DeptList" empties xm_DeptList; the
            // statement has no WHERE clause, so every row of that table is deleted.
            string sql = "delete from xm_" + tableName;
            dbHelper.ExecuteNonQuery(sql);
        }
        public static void AddDeptList(xm_DeptList deptlist)
        {
            // The staging row is inserted unconditionally, even when GroupInfo already holds the
            // department.
            string sql = "insert into xm_DeptList(Department) values(@Department)";
            IDBHelper dbHelper = DBUtil.GetInstance();
            dbHelper.ExecuteNonQuery(sql, new DbParameter[] 
            {
            dbHelper.MakeInParam("Department", deptlist.Department)
            });

            // GroupInfo gets a row only when no group has this name, using the department as both
            // Name and GroupCode with the type 'department'; an existing group is left unchanged,
            // so repeated calls create at most one group per name.
            sql = "if not exists (select * from GroupInfo where name=@Department)" + Environment.NewLine;
            sql += " insert into GroupInfo(Name,GroupCode,[type]) values(@Department,@Department,'department')";
            dbHelper.ExecuteNonQuery(sql, new DbParameter[] 
            {
            dbHelper.MakeInParam("Department", deptlist.Department)
            });
        }

        public static void AddCourseInstructor(xm_CourseInstructor courseinstructor)
        {
            // Staging only: each call links one staff number to one course instance as its
            // instructor.
            string sql = "insert into xm_CourseInstructor(StaffNo,CourseCode,InstanceID) values(@StaffNo,@CourseCode,@InstanceID)";
            IDBHelper dbHelper = DBUtil.GetInstance();
            dbHelper.ExecuteNonQuery(sql, new DbParameter[]
            {
                dbHelper.MakeInParam("StaffNo",courseinstructor.StaffNo),
                dbHelper.MakeInParam("CourseCode",courseinstructor.CourseCode),
                dbHelper.MakeInParam("InstanceID",courseinstructor.InstanceID)
            });
        }

        public static void AddAllActiveStaff(xm_AllActiveStaff allactivestaff)
        {
            string sql = "insert into xm_AllActiveStaff(StaffNo,NameInEnglish,StaffName,StaffHomeSection,StaffCurrentSection,StaffPosition,Trade) values(@StaffNo,@NameInEnglish,@StaffName,@StaffHomeSection,@StaffCurrentSection,@StaffPosition,@Trade)";
            IDBHelper dbHelper = DBUtil.GetInstance();
            // The two section values go through DBUtil.GetNull, so the overload matching their
            // type stores an empty value (null, an empty string or zero, depending on that type)
            // as database NULL; the other fields are passed as they are.
            DbParameter[] parameters = new DbParameter[]
                {
                    dbHelper.MakeInParam("StaffNo",allactivestaff.StaffNo),
                    dbHelper.MakeInParam("NameInEnglish",allactivestaff.NameInEnglish),
                    dbHelper.MakeInParam("StaffName",allactivestaff.StaffName),
                    dbHelper.MakeInParam("StaffHomeSection",DBUtil.GetNull(allactivestaff.StaffHomeSection)),
                    dbHelper.MakeInParam("StaffCurrentSection",DBUtil.GetNull(allactivestaff.StaffCurrentSection)),
                    dbHelper.MakeInParam("StaffPosition",allactivestaff.StaffPosition),
                    dbHelper.MakeInParam("Trade",allactivestaff.Trade)
                };
            dbHelper.ExecuteNonQuery(sql, parameters);

            // Upsert on Userinfo by staff number: an existing user only gets ChineseName replaced
            // by StaffName, and a new user gets StaffNo as both Name and UserCode, e.g. staff 1001
            // with name S becomes (Name 1001, UserCode 1001, ChineseName S).
            sql = "if exists (select userID from Userinfo where userCode=@StaffNo)" + Environment.NewLine;
            sql += "   update Userinfo Set ChineseName=@StaffName where userCode=@StaffNo" + Environment.NewLine;
            sql += "else" + Environment.NewLine;
            sql += " insert into Userinfo(Name,UserCode,ChineseName) values(@StaffNo,@StaffNo,@StaffName)";
            parameters = new DbParameter[]
                {
                    dbHelper.MakeInParam("StaffNo",allactivestaff.StaffNo),
                    dbHelper.MakeInParam("StaffName",allactivestaff.StaffName)                    
                };
            dbHelper.ExecuteNonQuery(sql, parameters);
        }

        public static void AddProgramMapCourse(xm_ProgramMapCourse programmapcourse)
        {
            // Staging only; each row maps one program to one course code, so a program with
            // several courses needs one call per course.
            string sql = "insert into xm_ProgramMapCourse(ProgramID,ProgramDescription,CourseCode) values(@ProgramID,@ProgramDescription,@CourseCode)";
            IDBHelper dbHelper = DBUtil.GetInstance();
            DbParameter[] parameters = new DbParameter[]
                {
                    dbHelper.MakeInParam("ProgramID",programmapcourse.ProgramID),
                    dbHelper.MakeInParam("ProgramDescription",programmapcourse.ProgramDescription),
                    dbHelper.MakeInParam("CourseCode",programmapcourse.CourseCode)
                };
            dbHelper.ExecuteNonQuery(sql, parameters);
        }

        public static void AddEarmarkGroupMapStaff(xm_EarmarkGroupMapStaff earmark)
        {
            // Staging only; each call records one staff number under one earmark group together
            // with that group's description.
            string sql = "insert into xm_EarmarkGroupMapStaff(EarmarkID,EarmarkDescription,Staffno) values(@EarmarkID,@EarmarkDescription,@StaffNo)";
            IDBHelper dbHelper = DBUtil.GetInstance();
            DbParameter[] parameters = new DbParameter[]
                {
                    dbHelper.MakeInParam("EarmarkID",earmark.EarmarkID),
                    dbHelper.MakeInParam("EarmarkDescription",earmark.EarmarkDescription),
                    dbHelper.MakeInParam("StaffNo",earmark.StaffNo)
                };
            dbHelper.ExecuteNonQuery(sql, parameters);
        }

        public static void AddAllCourseListforInitialExam(xm_AllCourseListforInitialExam allcourselist)
        {
            // The column list and the VALUES clause are joined with no space between them; the
            // closing parenthesis of the column list keeps the statement well formed.
            string sql = "insert into xm_AllCourseListforInitialExam(CourseCode,VersionID,InstanceID,EndDate,ExamType,ClassSize,PhaseID,PhaseDescription,ExamMinutes)" +
            "values(@CourseCode,@VersionID,@InstanceID,@EndDate,@ExamType,@ClassSize,@PhaseID,@PhaseDescription,@ExamMinutes)";
            IDBHelper dbHelper = DBUtil.GetInstance();
            DbParameter[] parameters = new DbParameter[]
                {
                    dbHelper.MakeInParam("CourseCode",allcourselist.CourseCode),
                    dbHelper.MakeInParam("VersionID",allcourselist.VersionID),
                    dbHelper.MakeInParam("InstanceID",allcourselist.InstanceID),
                    dbHelper.MakeInParam("EndDate",allcourselist.EndDate),
                    dbHelper.MakeInParam("ExamType",allcourselist.ExamType),
                    dbHelper.MakeInParam("ClassSize",allcourselist.ClassSize),
                    dbHelper.MakeInParam("PhaseID",allcourselist.PhaseID),
                    dbHelper.MakeInParam("PhaseDescription",allcourselist.PhaseDescription),
                    dbHelper.MakeInParam("ExamMinutes",allcourselist.ExamMinutes)
                };
            dbHelper.ExecuteNonQuery(sql, parameters);
        }

        public static void AddAllStudentListforInitialExam(xm_AllStudentListforInitialExam allstudentlist)
        {
            // Compared with the course list, each row adds StaffNo and leaves out ExamType, so the
            // same course instance and phase appear once per staff number.
            string sql = "insert into xm_AllStudentListforInitialExam(CourseCode,VersionID,InstanceID,EndDate,ClassSize,PhaseID,PhaseDescription,ExamMinutes,StaffNo)" +
            "values(@CourseCode,@VersionID,@InstanceID,@EndDate,@ClassSize,@PhaseID,@PhaseDescription,@ExamMinutes,@StaffNo)";
            IDBHelper dbHelper = DBUtil.GetInstance();
            DbParameter[] parameters = new DbParameter[]
                {
                    dbHelper.MakeInParam("CourseCode",allstudentlist.CourseCode),
                    dbHelper.MakeInParam("VersionID",allstudentlist.VersionID),
                    dbHelper.MakeInParam("InstanceID",allstudentlist.InstanceID),
                    dbHelper.MakeInParam("EndDate",allstudentlist.EndDate),
                    dbHelper.MakeInParam("ClassSize",allstudentlist.ClassSize),
                    dbHelper.MakeInParam("PhaseID",allstudentlist.PhaseID),
                    dbHelper.MakeInParam("PhaseDescription",allstudentlist.PhaseDescription),
                    dbHelper.MakeInParam("ExamMinutes",allstudentlist.ExamMinutes),
                    dbHelper.MakeInParam("StaffNo",allstudentlist.StaffNo)
                };
            dbHelper.ExecuteNonQuery(sql, parameters);
        }

        public static void AddAllCourseInfoforReexam(xm_AllCourseInfoforReexam allcourseinforeexam)
        {
            // The statement is built in three pieces that join into one INSERT with eight columns
            // and eight matching parameters, with no ClassSize or ExamType.
            string sql = "insert into xm_AllCourseInfoforReexam(CourseCode,VersionID,InstanceID,EndDate,PhaseID,PhaseDescription,ExamMinutes,StaffNo";
            sql += ")values(@CourseCode,@VersionID,@InstanceID,@EndDate,@PhaseID,@PhaseDescription,@ExamMinutes,@StaffNo";
            sql += ")";
            IDBHelper dbHelper = DBUtil.GetInstance();
            DbParameter[] parameters = new DbParameter[]
                {
                    dbHelper.MakeInParam("CourseCode",allcourseinforeexam.CourseCode),
                    dbHelper.MakeInParam("VersionID",allcourseinforeexam.VersionID),
                    dbHelper.MakeInParam("InstanceID",allcourseinforeexam.InstanceID),
                    dbHelper.MakeInParam("EndDate",allcourseinforeexam.EndDate),
                    dbHelper.MakeInParam("PhaseID",allcourseinforeexam.PhaseID),
                    dbHelper.MakeInParam("PhaseDescription",allcourseinforeexam.PhaseDescription),
                    dbHelper.MakeInParam("ExamMinutes",allcourseinforeexam.ExamMinutes),
                    dbHelper.MakeInParam("StaffNo",allcourseinforeexam.StaffNo)
                };
            dbHelper.ExecuteNonQuery(sql, parameters);
        }
    }

}
