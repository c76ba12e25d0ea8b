/*
 * Manages per-course practice settings and counts the practice problems available to a course.
 * Settings are written with an insert-or-update against CoursePracticeSetting. They are read back
 * either singly from BranchCourseSettings, optionally narrowed to a branch group, or in bulk from
 * CoursePracticeSetting into a dictionary keyed by course. The problem counts read a setting's
 * PracticeArrange XML, when present, and limit the count to the contents listed under its COURSE
 * element; without that XML every content of the course counts. Each method opens its own helper
 * and keeps no state between calls.
 */
using System;
using System.Collections.Generic;
using Nature.Model;
using Nature.DAL.Util;
using System.Data.Common;
using System.Data;
using System.Xml;
using Nature.Common;


namespace Nature.DAL
{
    public class CoursePracticeSettingService
    {
        /// <summary>
        /// Builds a setting from form-style values with fixed defaults: Price zero, practice open,
        /// and registration both closed and unchecked. A null or empty deadline becomes today's
        /// date at midnight. Any other text must parse as a date, or Convert.ToDateTime throws.
        /// </summary>
        public static bool AddCoursePracticeSetting(int courseID, decimal points, string deadline, int During, string consumptionType)
        {
            CoursePracticeSetting practiceSetting = new CoursePracticeSetting();
            practiceSetting.CourseID = courseID;
            practiceSetting.Points = points;
            practiceSetting.Price = decimal.Zero;
            DateTime _deadline = DateTime.Now.Date;
            if (!string.IsNullOrEmpty(deadline))
                _deadline = Convert.ToDateTime(deadline);
            practiceSetting.Deadline = _deadline;
            practiceSetting.During = During;
            practiceSetting.ConsumeType = consumptionType;
            practiceSetting.PracticeOpen = true;
            practiceSetting.OpenReg = false;
            practiceSetting.IsRegCheck = false;
            return AddCoursePracticeSetting(practiceSetting);
        }

        /// <summary>
        /// The insert writes every column, but the update branch leaves practiceopen as stored.
        /// PracticeOpen therefore only takes effect for a course that had no row yet.
        /// </summary>
        public static bool AddCoursePracticeSetting(CoursePracticeSetting practiceSetting)
        {
            string sqlText = " if not exists (select courseid from CoursePracticeSetting where courseid=@courseid)";
            sqlText += " insert into CoursePracticeSetting( courseid,practiceopen,price,Points,deadline,during,consumeType,OpenReg,IsRegCheck ) ";
            sqlText += " values (@courseid,@practiceopen,@price,@Points,@deadline,@during,@consumeType,@openReg,@isRegCheck) ";
            sqlText += " else update CoursePracticeSetting set Price=@price,Points=@Points,deadline=@deadline,during=@during,consumeType=@consumeType,openReg=@openReg,IsRegCheck=@isRegCheck where courseid=@courseid";




            IDBHelper dbHelper = DBUtil.GetInstance();
            DbParameter[] parm = 
             {
               dbHelper.MakeInParam("courseid",practiceSetting.CourseID),
               dbHelper.MakeInParam("practiceopen",practiceSetting.PracticeOpen),
               dbHelper.MakeInParam("price",practiceSetting.Price),
               dbHelper.MakeInParam("Points",practiceSetting.Points),
               dbHelper.MakeInParam("deadline",DBUtil.GetNullDateTime(practiceSetting.Deadline)),
               dbHelper.MakeInParam("during",practiceSetting.During),
               dbHelper.MakeInParam("consumeType",practiceSetting.ConsumeType),
               dbHelper.MakeInParam("openReg",practiceSetting.OpenReg),
               dbHelper.MakeInParam("isRegCheck",practiceSetting.IsRegCheck)
             };
            if (dbHelper.ExecuteNonQuery(sqlText, parm) > 0)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Returns the number of distinct problems attached to the course's contents, so a problem
        /// reachable through two contents counts once. An empty PracticeArrange leaves the count
        /// unfiltered across all of the course's contents.
        /// </summary>
        public static int GetTotalPracticeProblemCount(int courseID)
        {
            string sqlText = string.Empty;
            sqlText = "select PracticeArrange from CoursePracticeSetting where courseID=@courseID";
            IDBHelper dbHelper = DBUtil.GetInstance();

            string courseContentArrange =DBUtil.DB2Value(dbHelper.ExecuteScalar(sqlText, new DbParameter[] { dbHelper.MakeInParam("courseID",courseID) }),"").ToString();
            sqlText = "select count(distinct problemid) from problemscontents pc inner join content ct on pc.contentid=ct.contentid where 1=1 and ct.courseid=@courseid";
            
            if (!string.IsNullOrEmpty(courseContentArrange)) { 
                XmlDocument doc =new XmlDocument();
                // XmlResolver is null, so loading the stored XML resolves no external resources.
                doc.XmlResolver = null;
                doc.LoadXml(courseContentArrange);
                // //COURSE takes the first COURSE element at any depth. Every child of that
                // element must be an element with a numeric ID attribute: a non-element child
                // fails the cast to XmlElement, and a missing ID makes Convert.ToInt32 throw.
                XmlNode CourseNode=doc.DocumentElement.SelectSingleNode("//COURSE");
                List<int> contentIDs = new List<int>();
                if(CourseNode!=null){
                    foreach(XmlNode node in CourseNode.ChildNodes){
                        int contentID = Convert.ToInt32(((XmlElement)node).GetAttribute("ID"));
                        contentIDs.Add(contentID);
                    }
                }
                // When PracticeArrange is set, only the arranged contents count. If COURSE is
                // missing or empty no content is arranged, and the count is zero.
                sqlText = sqlText + (contentIDs.Count > 0 ? " and ct.contentid in (" + Nature.Common.Util.Join(",", contentIDs) + ")" : " and 1=0");
            }
            // The course id is bound as a parameter, while the content ids are written into the
            // query text as integers.
            return Convert.ToInt32(DBUtil.DB2Value(dbHelper.ExecuteScalar(sqlText, new DbParameter[] { dbHelper.MakeInParam("courseID", courseID) }),0));
        }
        /// <summary>
        /// The batch form of the per-course count. It returns one row of courseID and problemCount
        /// for each CoursePracticeSetting row and runs one count query per setting.
        /// </summary>
        public static DataTable  GetTotalPracticeProblemCount()
        {
            string sqlText = string.Empty;
            sqlText = "select PracticeArrange,courseID from CoursePracticeSetting  ";
            IDBHelper dbHelper = DBUtil.GetInstance();
            DataTable dtResult = new DataTable();
            dtResult.Columns.Add("courseID", typeof(int));
            dtResult.Columns.Add("problemCount", typeof(int));
            DataTable dt = new DataTable();
            dbHelper.Fill(dt, sqlText);
           
            foreach (DataRow dr in dt.Rows)
            {
                string courseContentArrange = DBUtil.DB2Value(dr["PracticeArrange"], "").ToString();
                // The query text is rebuilt on each pass, so one course's content filter never
                // carries over into the next course.
                sqlText = "select count(distinct problemid) from problemscontents pc inner join content ct on pc.contentid=ct.contentid where ct.courseid=@courseid ";

                if (!string.IsNullOrEmpty(courseContentArrange))
                {
                    XmlDocument doc = new XmlDocument();
                    doc.XmlResolver = null;
                    doc.LoadXml(courseContentArrange);
                    XmlNode CourseNode = doc.DocumentElement.SelectSingleNode("//COURSE");
                    List<int> contentIDs = new List<int>();
                    if (CourseNode != null)
                    {
                        foreach (XmlNode node in CourseNode.ChildNodes)
                        {
                            int contentID = Convert.ToInt32(((XmlElement)node).GetAttribute("ID"));
                            contentIDs.Add(contentID);
                        }
                    }
                    // Follows the same rule as the single-course method: only listed contents
                    // count. The " and 1=0" branch forces a count of zero when COURSE is missing
                    // or has no children.
                    sqlText = sqlText + (contentIDs.Count > 0 ? " and ct.contentid in (" + Nature.Common.Util.Join(",", contentIDs) + ")" : " and 1=0");
                }
                // courseID goes through ToString before Convert.ToInt32, so a null courseID
                // becomes an empty string and throws.
                int courseID = Convert.ToInt32(dr["courseID"].ToString());
                int problemCount = Convert.ToInt32(DBUtil.DB2Value(dbHelper.ExecuteScalar(sqlText, new DbParameter[] { dbHelper.MakeInParam("courseID", courseID) }), 0)) ;
                DataRow resultRow = dtResult.NewRow();
                resultRow["courseID"] = courseID;
                resultRow["problemCount"] = problemCount;
                dtResult.Rows.Add(resultRow);
            }

            return dtResult;
        }
        

        /// <summary>
        /// Reads one setting from BranchCourseSettings. With BranchGroupID &gt; 0 the row is
        /// narrowed to that branch group; otherwise only the first row returned for the course is
        /// used. Returns null when no row matches.
        /// </summary>
        public static CoursePracticeSetting GetCoursePracticeSetting(int courseID, bool loadPracticeArrange, int BranchGroupID)
        {
            string sqlText = "select [COURSEID], [IsShowAnswer],[PracticeOPEN], [PRICE], [Points], [Deadline], [During], [ConsumeType],PaperID"
                + (loadPracticeArrange ? ",[PracticeArrange]" : "") + (BranchGroupID >0 ? ",[BranchGroupID]" : "") +
               " from BranchCourseSettings where [COURSEID]=@courseid";

            if (BranchGroupID > 0) {
                sqlText = sqlText +"  and BranchGroupID="+BranchGroupID;
            }


            IDBHelper dbHelper = DBUtil.GetInstance();

            using (IDataReader dataReader = dbHelper.ExecuteReader(sqlText, new DbParameter[] { dbHelper.MakeInParam("courseid", courseID)}))
            {
                if (dataReader.Read())
                {
                    CoursePracticeSetting view = new CoursePracticeSetting();
                    // Nullable columns get fallbacks through DBUtil.DB2Value, while CourseID is
                    // converted directly and must be present.
                    view.CourseID = Convert.ToInt32(dataReader["CourseID"]);
                    view.Price = Convert.ToDecimal(DBUtil.DB2Value(dataReader["PRICE"], 0));
                    view.Points = Convert.ToDecimal(DBUtil.DB2Value(dataReader["Points"], 0));
                    view.Deadline = DBUtil.DBDateTime2Null(dataReader["Deadline"]);
                    view.During = Convert.ToInt32(DBUtil.DB2Value(dataReader["During"], 0));
                    view.ConsumeType = DBUtil.DB2Value(dataReader["ConsumeType"], "").ToString();
                    view.PracticeOpen = Convert.ToBoolean(DBUtil.DB2Value(dataReader["PracticeOPEN"], false));
                    // PracticeArrange is in the select list only when requested, so it is read
                    // only then; otherwise the property keeps its default.
                    if (loadPracticeArrange)
                    {
                        view.PracticeArrange = DBUtil.DB2Value(dataReader["PracticeArrange"], "").ToString();
                    }
                    view.PaperID = Convert.ToInt32(DBUtil.DB2Value(dataReader["PaperID"], 0));
                    dataReader.Close();
                    dataReader.Dispose();
                    return view;
                }
                else
                {
                    dataReader.Close();
                    dataReader.Dispose();
                    return null;
                }
                
            }

        }
        /// <summary>
        /// Loads settings for several courses from CoursePracticeSetting into a dictionary keyed by
        /// CourseID, and courses without a row are absent from it. Unlike GetCoursePracticeSetting,
        /// this method does not fill PracticeOpen or PaperID.
        /// </summary>
        public static Dictionary<int, CoursePracticeSetting> GetCoursePracticeSettingByIDs(List<int> courseIDs)
        {
            string sqlText = "select [COURSEID], [IsShowAnswer],[PracticeOPEN], [PRICE], [Points], [Deadline], [During], [ConsumeType] " +
                " from CoursePracticeSetting where courseID in (" + Nature.Common.Util.Join(courseIDs) + ")";
            IDBHelper dbHelper = DBUtil.GetInstance();
            Dictionary<int, CoursePracticeSetting> settings=new Dictionary<int,CoursePracticeSetting>();
            DataTable dt = new DataTable();
            dbHelper.Fill(dt, sqlText);
            foreach (DataRow dr in dt.Rows)
            {
                CoursePracticeSetting setting = new CoursePracticeSetting();
                setting.CourseID = Convert.ToInt32(dr["CourseID"]);
                setting.Price = Convert.ToDecimal(DBUtil.DB2Value(dr["PRICE"], (0)));
                setting.Points = Convert.ToDecimal(DBUtil.DB2Value(dr["Points"], (0)));
                setting.Deadline = DBUtil.DBDateTime2Null(dr["Deadline"]);
                setting.During = Convert.ToInt32(DBUtil.DB2Value(dr["During"], (0)));
                setting.ConsumeType = DBUtil.DB2Value(dr["ConsumeType"], ("")).ToString();
                // Dictionary.Add throws if two rows share a CourseID.
                settings.Add(setting.CourseID, setting);
            }
            return settings;
        }
    }
}
