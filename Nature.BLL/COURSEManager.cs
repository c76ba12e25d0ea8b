/*
 * Business layer for courses. Most public methods pass straight through to COURSEService in the
 * data layer. A few work instead on CacheManager tables and lists: they resolve a user's admin or
 * study courses, look up course names, and add courses with default content and feature
 * partitions. GetContentHierarchyV2 and BuildChildrenXML turn the flat content list of a course
 * into nested XML. HandleOldCourse runs a two-pass sync against a course list read from banks.bin,
 * which GetCloudCourseList first tries to refresh from a remote server; it matches local courses
 * by name or by four-character code prefix, writes revision data with direct SQL, and hands older
 * duplicates to UpgradeCoursesUsers so users, groups and papers move to the newest copy. Writes
 * that change hierarchy or course data evict the related HttpRuntime cache keys.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Nature.Model;
using Nature.DAL;
using System.Data;
using Nature.Common.Json;
using System.Xml;
using Nature.Common;
using System.Data.Common;
using Nature.DAL.Util;
using System.Web;
using System.Text.RegularExpressions;
using System.Data.SqlClient;
using System.Web.UI;
using System.Web.SessionState;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using Nature.Model;
using Nature.DAL;
namespace Nature.BLL
{
    /// <summary>
    /// Common ?????????
    /// </summary>
    public class COURSEManager
    {
        #region ????????????
        /// <summary>
        /// ???????????????
        /// </summary>
        /// <returns>Table</returns>
        public static List<COURSE> GetAllCourses()
        {
            // Reads through CacheManager instead of querying COURSEService, unlike most lookups in
            // this class; GetCourseNames, HandleOldCourse and GetLocalNewCourse all depend on this
            // list.
            return CacheManager.GetCache_Courses();
        }
        #endregion

        #region ??????????????
        /// <summary>
        /// ????????????????
        /// </summary>
        /// <returns>Table</returns>
        public static DataTable GetALLCoursesStat()
        {
            return Nature.DAL.COURSEService.GetALLCoursesStat();
        }
        #endregion

        #region ??????????????
        /// <summary>
        /// ????????????
        /// </summary>
        /// <param name="courseCode">???????CourseCode???</param>
        /// <param name="courseID">????ID???</param>
        /// <returns></returns>
        public static bool CheckCourseCode(string courseCode, string courseID)
        {
            return Nature.DAL.COURSEService.CheckCourseCode(courseCode, courseID);
        }
        #endregion

        #region ?????
        /// <summary>
        /// ?????-??????-????????????---------------???????????
        /// </summary>
        /// <param name="subID"></param>
        /// <returns></returns>
        public static int GetCourseBySubID(int subID)
        {
            return Nature.DAL.COURSEService.GetCourseBySubID(subID);
        }
        #endregion

        #region ??????????????
        /// <summary>
        /// ??????????????
        /// </summary>
        /// <param name="userID"></param>
        /// <returns></returns>
        public static List<COURSE> GetCoursesByUserID(int userID)
        {
            return Nature.DAL.COURSEService.GetCoursesByUserID(userID);
        }

        /// <summary>
        /// The courseIDs string is handed unchanged to the data layer, which decides how to split
        /// it.
        /// </summary>
        public static List<USERINFO> GetProblemAuthorUserByCourseID(string courseIDs) {
            return Nature.DAL.COURSEService.GetProblemAuthorUserByCourseID(courseIDs);
        }
        #endregion

        /// <summary>
        /// ????????????
        /// </summary>
        /// <param name="userID"></param>
        /// <returns></returns>
        public static List<COURSE> GetCoursesByUserID(int userID, Dictionary<string, string> para)
        {
            return Nature.DAL.COURSEService.GetCoursesByUserID(userID, para);
        }
        
        /// <summary>
        /// Returns the union of courses the user administers directly and through any group. For
        /// example, a user who directly administers course 3 and belongs to group 12, which
        /// administers courses 3 and 5, gets [3, 5].
        /// </summary>
        public static List<int> GetAdminCourseIDs(int userID) {
            List<int> courseIDs = new List<int>();
            // Direct grants are rows of the cached CoursesUsers table for this user with
            // AdminFlag=1. They are added without a duplicate check, so duplicate rows in that
            // table would repeat here.
            foreach (DataRow dr in CacheManager.GetCache_CoursesUsers().Select("UserID=" + userID + " and AdminFlag=1")) {
                courseIDs.Add(Convert.ToInt32(dr["CourseID"]));
            }
            DataTable groups_users = CacheManager.GetCache_GroupsUsers();
            DataTable cache_CoursesGroups = CacheManager.GetCache_CoursesGroups();
            // Indirect grants come from every group the user belongs to, and then from each course
            // that group administers with AdminFlag=1.
            DataRow[] groups = groups_users.Select("UserID=" + userID);
            List<int> list_Groups = new List<int>();
            foreach (DataRow drg in groups) {
                int gid = Convert.ToInt32(drg["groupid"]);
                list_Groups.Add(gid);
                foreach (DataRow dr_gc in cache_CoursesGroups.Select("GroupID=" + gid + " and AdminFlag=1")) {
                    int cid = Convert.ToInt32(dr_gc["CourseID"]);
                    // Skips a course already taken from a direct grant or from an earlier group,
                    // so each group-derived ID appears once.
                    if (!courseIDs.Contains(cid)) {
                        courseIDs.Add(cid);
                    }
                }
            }
            return courseIDs;
        }

        /// <summary>
        /// Same two-step union as GetAdminCourseIDs, but filtered on StudyFlag=1 in both
        /// CoursesUsers and CoursesGroups. The result is therefore the courses the user studies
        /// directly or through a group.
        /// </summary>
        public static List<int> GetStudyCourseIDs(int userID)
        {
            List<int> courseIDs = new List<int>();
            foreach (DataRow dr in CacheManager.GetCache_CoursesUsers().Select("UserID=" + userID + " and StudyFlag=1"))
            {
                courseIDs.Add(Convert.ToInt32(dr["CourseID"]));
            }
            DataTable groups_users = CacheManager.GetCache_GroupsUsers();
            DataTable cache_CoursesGroups = CacheManager.GetCache_CoursesGroups();
            DataRow[] groups = groups_users.Select("UserID=" + userID);
            List<int> list_Groups = new List<int>();
            foreach (DataRow drg in groups)
            {
                int gid = Convert.ToInt32(drg["groupid"]);
                list_Groups.Add(gid);
                foreach (DataRow dr_gc in cache_CoursesGroups.Select("GroupID=" + gid + " and StudyFlag=1"))
                {
                    int cid = Convert.ToInt32(dr_gc["CourseID"]);
                    // Only the group-derived IDs are checked against what is already listed; the
                    // direct rows are taken as they come.
                    if (!courseIDs.Contains(cid))
                    {
                        courseIDs.Add(cid);
                    }
                }
            }
            return courseIDs;
        }

        #region ??????????????????

        /// <summary>
        /// ??????????????
        /// </summary>
        /// <param name="userID"></param>
        /// <returns></returns>
        [Obsolete]
        public static List<COURSE> GetCoursesByUserID_Admin(int userID)
        {
            // Users holding the Admin role get every course. Any other user gets the data layer's
            // admin list for that user.
            List<int> liRoleIDs = USERROLEManager.GetRoles(userID);
            USERINFO userinfo = CacheManager.GetCache_UserInfo(userID);
            if (liRoleIDs.Contains((int)ROLEINFO.ROLE.Admin))
            {

                List<COURSE> courses = Nature.DAL.COURSEService.GetAllCourses();

                //??????????????---??????????????????
                if (userinfo.BranchGroupID > 0) {
                                        List<COURSE> courses_org = Nature.DAL.COURSEService.GetCoursesByUserID_Admin(userID);
                    foreach (COURSE c in courses) {
                        // Matching on CourseID keeps each course once when merging the full list
                        // into the user's own list.
                        if (courses_org.Find(c_temp => c_temp.CourseID == c.CourseID) == null) {
                            courses_org.Add(c);
                        }
                    }
                    return courses_org;
                }
                

                return Nature.DAL.COURSEService.GetAllCourses();
            }
            else
                return Nature.DAL.COURSEService.GetCoursesByUserID_Admin(userID);
        }
        #endregion

        #region ??????????????

        /// <summary>
        /// ??????????????
        /// </summary>
        /// <param name="userID"></param>
        /// <returns></returns>
        [Obsolete]
        public static List<COURSE> GetCoursesByUserID_Student(int userID)
        {
            return Nature.DAL.COURSEService.GetCoursesByUserID_Student(userID);
        }
        #endregion

        #region Oracal??????????
        /// <summary>
        /// ??????????????
        /// </summary>
        /// <param name="userID"></param>
        /// <param name="searchName"></param>
        /// <returns></returns>
        [Obsolete]
        public static List<COURSE> GetCoursesByUserID(int userID, string searchName)
        {
            return Nature.DAL.COURSEService.GetCoursesByUserID(userID, searchName);
        }
        /// <summary>
        /// ?????????????
        /// </summary>
        /// <param name="userID"></param>
        /// <param name="searchName"></param>
        /// <returns></returns>
        public static List<COURSE> GetCoursesByUserID_Admin(int userID, string searchName)
        {
            // Passes 1 as the trailing argument; the student overload below passes 0 for the same
            // lookup.
            return Nature.DAL.COURSEService.GetCoursesByUserID_Admin(userID, searchName, 1);
        }
        /// <summary>
        /// ?????????????
        /// </summary>
        /// <param name="userID"></param>
        /// <param name="searchName"></param>
        /// <returns></returns>
        public static List<COURSE> GetCoursesByUserID_Student(int userID, string searchName)
        {
            return Nature.DAL.COURSEService.GetCoursesByUserID_Student(userID, searchName, 0);
        }
        #endregion
        #region ????????????????
        /// ????????????????

        /// <param name="userID"></param>
        /// <returns></returns>
        public static List<COURSE> GetPaperCoursesByUserID(int userID)
        {
            return Nature.DAL.COURSEService.GetPaperCoursesByUserID(userID);
        }
        #endregion

        #region ??????????

        /// <summary>
        /// ??????????
        /// </summary>
        /// <param name="userID"></param>
        /// <param name="status"></param>
        /// <returns></returns>
        public static DataTable GetCoursesUsersByUserID(int userID, int status)
        {
            return Nature.DAL.COURSEService.GetCoursesUsersByUserID(userID, status);
        }
          #endregion

        #region ???????????????

        /// <summary>
        /// ??????????????
        /// </summary>
        /// <param name="userID"></param>
        /// <param name="subID"></param>
        /// <returns></returns>
        public static List<COURSE> GetCoursesByUserID(int userID, int subID)
        {
            return Nature.DAL.COURSEService.GetCoursesByUserID(userID, subID);
        }
        /// <summary>
        /// ?????????????
        /// </summary>
        /// <param name="userID"></param>
        /// <param name="subID"></param>
        /// <returns></returns>
        [Obsolete]
        public static List<COURSE> GetCoursesByUserID_Admin(int userID, int subID)
        {
            // Uses the same trailing 1, matched by 0 in the student overload below, as the
            // searchName overloads.
            return Nature.DAL.COURSEService.GetCoursesByUserID_Admin(userID, subID, 1);
        }
        /// <summary>
        /// ?????????????
        /// </summary>
        /// <param name="userID"></param>
        /// <param name="subID"></param>
        /// <returns></returns>
        public static List<COURSE> GetCoursesByUserID_Student(int userID, int subID)
        {
            return Nature.DAL.COURSEService.GetCoursesByUserID_Student(userID, subID, 0);
        }
        /// <summary>
        /// ??????????????
        /// </summary>
        /// <param name="userID"></param>
        /// <param name="subID"></param>
        /// <param name="istrue"></param>
        /// <returns></returns>
        public static List<COURSE> GetCoursesByUserID(int userID, int subID, bool istrue)
        {
            // Passes an empty search string and -1 as the last argument, where the _Admin and
            // _Student overloads below pass 1 and 0.
            return Nature.DAL.COURSEService.GetCoursesByUserID(userID, subID, string.Empty, istrue, -1);
        }
        /// <summary>
        /// ?????????????
        /// </summary>
        /// <param name="userID"></param>
        /// <param name="subID"></param>
        /// <param name="istrue"></param>
        /// <returns></returns>
        public static List<COURSE> GetCoursesByUserID_Admin(int userID, int subID, bool istrue)
        {
            return Nature.DAL.COURSEService.GetCoursesByUserID(userID, subID, string.Empty, istrue, 1);
        }
        /// <summary>
        /// ?????????????
        /// </summary>
        /// <param name="userID"></param>
        /// <param name="subID"></param>
        /// <param name="istrue"></param>
        /// <returns></returns>
        public static List<COURSE> GetCoursesByUserID_Student(int userID, int subID, bool istrue)
        {
            return Nature.DAL.COURSEService.GetCoursesByUserID(userID, subID, string.Empty, istrue, 0);
        }
         #endregion
        /// <summary>
        /// ???????? ????
        /// </summary>
        /// <param name="flag"></param>
        /// <returns></returns>
        public static DataTable GetAuthorCourses(int flag)
        {
             return Nature.DAL.COURSEService.GetAuthorCourses(flag);
        }

        /// <summary>
        /// ???????? ????
        /// </summary>
        /// <param name="flag"></param>
        /// <returns></returns>
        public static List<COURSE> GetCourses(int userID, int flag)
        {
            return Nature.DAL.COURSEService.GetCourses(userID, flag);
        }
        /// <summary>
        /// ??????????????????total????
        /// </summary>
        /// <param name="userID"></param>
        /// <param name="subID"></param>
        /// <param name="istrue"></param>
        /// <returns></returns>
        public static List<COURSE> GetCoursesCountByUserID(int userID, int subID, bool istrue)
        {
            return Nature.DAL.COURSEService.GetCoursesCountByUserID(userID, subID , istrue);
        }
        /// <summary>
        /// ???????Group??????????
        /// </summary>
        /// <param name="userID"></param>
        /// <returns></returns>
        public static List<int> GetGroupCoursesByUserID(int userID)
        {
            return Nature.DAL.COURSEService.GetGroupCoursesByUserID(userID);
        }

        /// <summary>
        /// ???????
        /// </summary>
        /// <param name="subid"></param>
        /// <returns></returns>
        public static List<COURSE> GetCoursesBySubID(int subid)
        {
            return Nature.DAL.COURSEService.GetCoursesBySubID(subid);
        }
        /// <summary>
        /// ?????????
        /// </summary>
        /// <param name="subID"></param>
        /// <param name="groupID"></param>
        /// <returns></returns>
        public static List<COURSE> GetCoursesBySubID(int subID, int groupID)
        {
            return Nature.DAL.COURSEService.GetCoursesBySubID(subID, groupID);
        }
        /// <summary>
        /// ??????????
        /// </summary>
        /// <param name="groupID"></param>
        /// <returns></returns>
        public static List<COURSE> GetCoursesByGroupID(int groupID)
        {
            return Nature.DAL.COURSEService.GetCoursesByGroupID(groupID);
        }

        /// <summary>
        /// ???????
        /// </summary>
        /// <param name="conid"></param>
        /// <returns></returns>
        public static string GetCourseNameByContentID(int conid)
        {
            return Nature.DAL.COURSEService.GetCourseNameByContentID(conid);
        }
        /// <summary>
        /// ???ID???????
        /// </summary>
        /// <param name="courseid"></param>
        /// <returns></returns>
        public static COURSE GetCourseById(int courseid)
        {
            return Nature.DAL.COURSEService.GetCourseById(courseid);
        }

        /// <summary>
        /// ???????
        /// </summary>
        /// <param name="courseID"></param>
        /// <returns></returns>
        [Obsolete]
        public static string GetCourseName(int courseID)
        {
            // Wraps the single ID in a list and reuses GetCourseNames, so an unknown ID yields an
            // empty string.
            return GetCourseNames(new List<int>(new int[] { courseID }));
        }

        /// <summary>
        /// Looks up each ID in the cached course list, in the given order, and joins the names with
        /// commas. Unknown IDs are skipped: [4, 99] with no course 99 gives just the name of course
        /// 4, and an empty list gives an empty string.
        /// </summary>
        public static string GetCourseNames(List<int> courseIDs) {
            List<COURSE> courses = GetAllCourses();
            List<string> names = new List<string>();
            foreach (int cid in courseIDs) {
                COURSE course = courses.Find(c_temp => c_temp.CourseID == cid);
                if (course != null) {
                    names.Add(course.Name);
                }
            }

            return  String.Join(",", names.ToArray());
        }

        /// <summary>
        /// ?????????????
        /// </summary>
        /// <returns></returns>
        public static string GetContentHierarchyV2(int courseid)
        {
            
            // Builds the hierarchy in memory from the content rows of the course, rather than
            // asking COURSEService.GetContentHierarchy for it.
            List<CONTENT> contents = Nature.DAL.CONTENTService.GetContents(courseid);
            XmlDocument xmldoc = new XmlDocument();
            xmldoc.LoadXml( "<CONTENTS></CONTENTS>" );

            // Top-level items are those with ParentContentId 0. Each level is sorted with
            // CONTENTComparer before its nodes are appended, so sibling order in the XML follows
            // that comparer.
            List<CONTENT> RootContents = contents.FindAll(ct => ct.ParentContentId == 0);
            RootContents.Sort(new CONTENTComparer());
            foreach (CONTENT RootContent in RootContents)
            {
                XmlElement node = xmldoc.CreateElement( "CONTENT" );
                node.SetAttribute( "ID", RootContent.ContentID.ToString() );
                node.SetAttribute( "name", RootContent.Name );
                xmldoc.DocumentElement.AppendChild( node );
                // Descends depth-first, so each root's whole subtree is written before the next
                // root is appended.
                BuildChildrenXML( contents, node );
            }
            return xmldoc.OuterXml;
        }

        private static void BuildChildrenXML( List<CONTENT> contents, XmlElement parent_node )
        {
            // Reads the parent's ID back from the attribute just written and rescans the whole
            // content list, so n items cost about n squared comparisons. Parent links must form a
            // tree, since a cycle would recurse without end. Items whose parent chain never
            // reaches 0 are left out.
            List<CONTENT> childContents = contents.FindAll( ct => ct.ParentContentId == Convert.ToInt32( parent_node.GetAttribute( "ID" ) ) );
            childContents.Sort(new CONTENTComparer());
            foreach( CONTENT childContent in childContents )
            {
                // Creates the node through the parent's owner document so that it can be appended
                // into that same tree.
                XmlElement child_node = parent_node.OwnerDocument.CreateElement( "CONTENT" );

                child_node.SetAttribute( "ID", childContent.ContentID.ToString() );
                child_node.SetAttribute( "name", childContent.Name );
                parent_node.AppendChild( child_node );
                BuildChildrenXML( contents, child_node );
            }   
        }

        /// <summary>
        /// ?????????????
        /// </summary>
        /// <returns></returns>
        public static string GetContentHierarchy(int courseid)
        {
            #region ????
            return Nature.DAL.COURSEService.GetContentHierarchy(courseid);
            #endregion
        }

        /// <summary>
        /// ??????????--???????????
        /// </summary>
        /// <param name="courseids">??????: (1,2,3)</param>
        /// <returns></returns>
        public static bool GetContainSelfBuildCourse(string courseids)
        {
            return Nature.DAL.COURSEService.GetContainSelfBuildCourse(courseids);
        }

        /// <summary>
        /// ????????????
        /// </summary>
        /// <param name="name"></param>
        /// <param name="id"></param>
        /// <returns></returns>
        public static bool CheckCourseNameExist(string name, string id)
        {
            return Nature.DAL.COURSEService.CheckCourseNameExist(name, id);
        }

        /// <summary>
        /// ???????????????
        /// </summary>
        /// <param name="courseName"></param>
        /// <returns></returns>
        public static int GetCourseIDByName(string courseName)
        {
            return Nature.DAL.COURSEService.GetCourseIDByName(courseName);
        }

        /// <summary>
        /// ???????CourseCode???课程
        /// </summary>
        /// <param name="courseCode"></param>
        /// <returns></returns>
        public static int GetCourseIDByCourseCode(string courseCode)
        {
            return Nature.DAL.COURSEService.GetCourseIDByCourseCode(courseCode);
        }

        /// <summary>
        /// ????????
        /// </summary>
        /// <param name="course"></param>
        /// <returns></returns>
        public static int AddCourse(COURSE course)
        {
            // Defaults to creating the starter content for the new course.
            return AddCourse(course, true);
        }

        public static int AddCourse(COURSE course, bool createContent)
        {
            // Takes the cached list before the insert and appends the new course at the end. The
            // cache thus gains the course without being reloaded.
            List<COURSE> cached = CacheManager.GetCache_Courses();
            int courseId = COURSEService.AddCourse( course );
            course.CourseID = courseId;
            // SN is taken from the stored row after the insert rather than from the caller's
            // object.
            course.SN = COURSEService.GetCourseById(courseId).SN;
            if (createContent)
            {
                CreateDefaultContent(courseId);
            }
            // Links default feature partitions to the new course, each with value 0. For feature
            // 1, only partitions whose Maximum, as an integer, is in defaultTypes are linked; a
            // partition with Maximum 13 is linked and one with 4 is not. For any other feature
            // with an ID below 5, every partition is linked. Features 5 and up get none.
            foreach (var fp in FEATUREPARTITIONManager.GetAllFeaturePartitions())
            {
                if (fp.Feature.FeatureID == 1)
                {
                    List<int> defaultTypes = new List<int>(new int[] { 1, 2, 3, 5, 13, 15, 16, 17 });
                    if (defaultTypes.Contains(Convert.ToInt32(fp.Maximum)))
                    {
                        Course_FeaManager.AddCourseFeaturePartitions(courseId, fp.FeaturepartitionID, 0);
                    }
                }
                else if (fp.Feature.FeatureID < 5)
                {
                    Course_FeaManager.AddCourseFeaturePartitions(courseId, fp.FeaturepartitionID, 0);
                }
            }
            cached.Add(course);
            return courseId;
        }

        
        
        /// <summary>
        /// ????????
        /// </summary>
        /// <param name="courseid"></param>
        /// <returns></returns>
        public static bool DelCourse(int courseid)
        {
            // The all_course_list cache entry is evicted whether or not the delete reported
            // success.
            bool deleted = COURSEService.DelCourse( courseid);
            
            // ?????????
            System.Web.HttpRuntime.Cache.Remove("all_course_list");

            return deleted;
        }

        /// <summary>
        /// ???????
        /// </summary>
        /// <param name="course"></param>
        /// <returns></returns>
        public static bool ModifyCourse( COURSE course )
        {
            return COURSEService.ModifyCourse( course );
        }

        /// <summary>
        /// ??????????????????????????????-20081118
        /// </summary>
        /// <param name="courseID">????ID</param>
        private static void CreateDefaultContent( int courseID)
        {
            // Adds one content item under the new course. It then stores a hierarchy XML naming
            // only that item, in the same CONTENTS/CONTENT shape that GetContentHierarchyV2
            // produces.
            CONTENT contentInfo = new CONTENT();
            SYSLLABUS syllabus = new SYSLLABUS();

            contentInfo.CourseID = courseID;
            contentInfo.Name = "第一章";
            contentInfo.Description = "";
            int contentID = CONTENTManager.AddContent(contentInfo);            

            // Goes through ModifyCourseXml so the hierarchy and content caches for this course are
            // evicted as well.
            ModifyCourseXml( courseID, "<CONTENTS><CONTENT ID=\"" + contentID + "\" name=\"第一章\" /></CONTENTS>" );
        }

        public static bool ModifyCourseXml( int courseid, string newxml )
        {
            // Evicts the hierarchy, content list and content level cache entries for this course
            // before the write, so they are not served stale afterwards.
            System.Web.HttpRuntime.Cache.Remove("COURSE_HIERARCHY_" + courseid);
            System.Web.HttpRuntime.Cache.Remove("contents_" + courseid);
            System.Web.HttpRuntime.Cache.Remove("contentLevellist_" + courseid);

            return COURSEService.ModifyCourseXml( courseid, newxml );
        }

        public static List<CONTENT> LoadContents( int courseid )
        {
            return CacheManager.GetCache_Contents( courseid );
        }

        /// <summary>
        /// ???????
        /// </summary>
        /// <param name="subID"></param>
        /// <param name="courseIDs"></param>
        /// <returns></returns>
        public static List<COURSE> GetCoursesBySubID(int subID, string courseIDs)
        {
            return Nature.DAL.COURSEService.GetCoursesBySubID(subID, courseIDs);
        }
        #region ??????????????
        /// <summary>
        /// ??????????????????????????????????ID??????ID??????-20081118
        /// </summary>
        /// <param name="courseid"></param>
        /// <param name="oldSubjectSensitive"></param>
        /// <param name="newSubjectSensitive"></param>
        /// <param name="oldKeySubjectID"></param>
        /// <param name="relation_SubjecIDs"></param>
        /// <returns></returns>
        public static bool AdjustCourseRelationSubjects(int courseid, int oldSubjectSensitive, int newSubjectSensitive, int oldKeySubjectID,
            List<int> relation_SubjecIDs)
        {
            return Nature.DAL.COURSEService.AdjustCourseRelationSubjects(courseid, oldSubjectSensitive, newSubjectSensitive, oldKeySubjectID, relation_SubjecIDs);

        }
        
        /// <summary>
        /// ?????????????????????
        /// </summary>
        /// <param name="courseid"></param>
        /// <param name="featureid"></param>
        /// <param name="defaultValue"></param>
        /// <returns></returns>
        public static bool InsertFeatureDefaltValues(int courseid, int featureid, double defaultValue)
        {
            return Nature.DAL.COURSEService.InsertFeatureDefaltValues(courseid, featureid, defaultValue);
        }
        /// <summary>
        /// ???????????
        /// </summary>
        /// <param name="courseid"></param>
        /// <param name="featureid"></param>
        /// <returns></returns>
        public static bool DeleteFeatureValues(int courseid, int featureid)
        {
            return Nature.DAL.COURSEService.DeleteFeatureValues(courseid, featureid);
        }

        #endregion

        /// <summary>
        /// ???????????
        /// </summary>
        /// <param name="courseids"></param>
        /// <returns></returns>
        public static List<COURSE> GetCoursesByIDs(string courseids)
        {
            return Nature.DAL.COURSEService.GetCoursesByIDs(courseids);
        }

        /// <summary>
        /// ???????????
        /// </summary>
        /// <param name="courseID"></param>
        /// <returns></returns>
        public static string GetCourseDefaultPaperDesign(int courseID)
        {
            return Nature.DAL.COURSEService.GetCourseDefaultPaperDesign(courseID);
        }
        /// <summary>
        /// 检查并修复课程
        /// </summary>
        /// <returns></returns>
        public static string HandleOldCourse()
        {
            //判断是否已经进行试点升级实施
            string exePlugin = ConfigManager.GetConfig("QDQTPlugin");
            // Returns an empty string at once when the QDQTPlugin config value equals its own key
            // name; nothing is checked or reported.
            if ("QDQTPlugin".Equals(exePlugin))
            {
                return string.Empty;   
            }
            StringBuilder sb = new StringBuilder();
            // all_course_list is evicted before reading courses and again before the second pass,
            // because the first pass changes course rows directly with SQL.
            HttpRuntime.Cache.Remove("all_course_list");

            List<COURSE> courses = GetAllCourses();
            // The cloud list comes from banks.bin, refreshed first if the download succeeds. It is
            // read once and used by both passes.
            List<JsonObject> json_courses = GetCloudCourseList(false);
            foreach (COURSE course in courses)
            {
                // The first pass handles only courses whose CreateID is not above 0, that have at
                // least one problem and that have no positive Revision yet.
                if (course.CreateID > 0) { continue; }
                JsonObject js_local = GetLocalCourseInfo( course.CourseID);
                if (Convert.ToInt32(js_local.getAttribute("problemCount")) == 0) { continue; }//???问????
                if (course.Revision > 0) { continue; }//????????
                // Every cloud entry is compared. If several match, each runs its update in turn
                // and the last one's values remain.
                foreach (JsonObject js_course in json_courses)
                {
                    string name = js_course.getAttribute("name").ToString();
                    string cursecode = js_course.getAttribute("coursecode").ToString();
                    DateTime maxUpdated = Convert.ToDateTime(js_course.getAttribute("maxUpdated"));
                    //以下两种码一致,或者[]型且cursecode一致则认为同一门
                    bool isSameCourse = false;
                    // A cloud entry matches on equal names, or when the local name is the cloud
                    // name followed by a bracketed suffix. Cloud Algebra matches local Algebra[x],
                    // but not AlgebraII, whose next character is not '['.
                    if (course.Name.Equals(name))
                    {
                        isSameCourse = true;
                    }
                    else if (course.Name.Length    >  name.Length &&
                             name.Equals(course.Name.Substring(0, name.Length)) 
                             && course.Name[name.Length] == '[' 
                             && course.Name[course.Name.Length - 1] == ']')
                    {
                        isSameCourse = true;
                        Logger.Log(Logger.LEVEL.INFO, "HandleOldCourse", "找到相同课程名称，远程name" + name + ",本地name" + course.Name);
                    }
                    if (isSameCourse)
                    {
                        // Problem dates within three days of the cloud's maxUpdated count as the
                        // same content. In that case revision, coursecode and sn are copied from
                        // the cloud entry.
                        if (Math.Abs((Convert.ToDateTime(js_local.getAttribute("maxUpdated")) - maxUpdated).TotalDays) < 3)
                        {
                            //时间一致,?????标本地
                            string strCommandText = "if exists (select * from course where courseid=@courseid )\n";
                            strCommandText = strCommandText + "update course set revision=@revision,coursecode=@coursecode,sn=@sn where courseid=@courseid";
                            IDBHelper helper = DBUtil.GetInstance();
                            helper.ExecuteNonQuery(strCommandText,
                                      helper.MakeInParam("courseid", course.CourseID),
                                      helper.MakeInParam("revision", ((JsonObject)js_course.getAttribute("revision")).ToString()),
                                      helper.MakeInParam("coursecode", cursecode),
                                      helper.MakeInParam("sn", DBUtil.GetNull(((JsonObject)js_course.getAttribute("sn")).ToString())));
                        }
                        else
                        {
                            // Otherwise only the code is copied and revision becomes -1. The
                            // isnull guard applies this only while the stored revision is null or
                            // not above 0, so a course that already has a positive revision keeps
                            // it.
                            string strCommandText = "update course set coursecode=@coursecode,revision=-1 where courseid=@courseid and isnull(revision,0)<=0 ";

                            //不一致,更新revision为-1表示可升级

                            IDBHelper helper = DBUtil.GetInstance();
                            helper.ExecuteNonQuery(strCommandText,
                                       helper.MakeInParam("courseid", course.CourseID),
                                       helper.MakeInParam("coursecode", cursecode));

                        }
                    }
                }
            }

            HttpRuntime.Cache.Remove("all_course_list");
            // The second pass reloads courses so that it sees the revisions and codes just
            // written.
            List<COURSE> courses_new = GetAllCourses();
            sb.Append("<table>");
            sb.Append("<tr><td>课程编码</td><td>Revision</td><td>发布时间</td><td>更新时间</td></tr>");
            foreach (COURSE course in courses_new)
            {
                // Skips locked courses, user-created courses, and codes that do not start with one
                // letter or digit followed by three digits.
                if (course.Locked > 0) { continue; }
                if (course.CreateID > 0) { continue; }
                if (!System.Text.RegularExpressions.Regex.IsMatch(course.CourseCode, "^[A-Z0-9][0-9][0-9][0-9]")) { continue; }
                int courseid = course.CourseID;
                string coursecode = course.CourseCode;
                // Finds the local course with the highest revision that shares this code's first
                // four characters and whose name appears in the cloud list. It may be this very
                // course.
                COURSE course_local_new = GetLocalNewCourse(coursecode, json_courses);
                if (course_local_new != null) {
                    //处理本地重复型的名称，去掉时间
                    string name = course_local_new.Name;
                    // Strips a ten-character bracketed suffix such as the [yyyyMMdd] tag that
                    // UpgradeCoursesUsers appends. Physics Basics[12345678] has 24 characters and
                    // '[' at index 14, so it becomes Physics Basics. Names of 15 characters or
                    // fewer are left alone.
                    if (name.Substring(name.Length - 1) == "]" && name.Length > 15 && name.Substring(name.Length - 10, 1) == "[") {
                        name = name.Substring(0, name.Length - 10);
                        IDBHelper helper = DBUtil.GetInstance();
                        string strCommandText = "update course set name=@name where courseid=@courseid";
                        helper.ExecuteNonQuery(strCommandText,
                                       helper.MakeInParam("name", name),
                                       helper.MakeInParam("courseid", course_local_new.CourseID));
                        // Keeps the object returned by GetLocalNewCourse in step with the renamed
                        // database row.
                        course_local_new.Name = name;
                    }

                }
                // Highest-revision cloud entry with the same four-character code prefix, or null.
                JsonObject json_new_course = GetMaxRevision(coursecode, json_courses);
                if (json_new_course != null)
                {
                    if (course_local_new != null)
                    {
                        // Lists the course in the returned HTML table only when the cloud revision
                        // is strictly higher than that of the newest local copy. The code,
                        // lastupdated and maxUpdated cells are HTML-encoded.
                        if (course_local_new.Revision   <  Convert.ToInt32(json_new_course.getAttribute("revision")))
                        {
                            sb.AppendLine("<tr><td>" + HttpUtility.HtmlEncode(((JsonObject)json_new_course.getAttribute("coursecode")).ToString()) + "</td><td>"
                            + Convert.ToInt32(json_new_course.getAttribute("revision"))
                            + "</td><td>" + HttpUtility.HtmlEncode(((JsonObject)json_new_course.getAttribute("lastupdated")).ToString()) + "</td><td>" + HttpUtility.HtmlEncode(((JsonObject)json_new_course.getAttribute("maxUpdated")).ToString()) + "</td></tr>");
                            Logger.Log(Logger.LEVEL.INFO, "Update.HandleOldCourse", "题库" + ((JsonObject)json_new_course.getAttribute("coursecode")).ToString() + "可更新！版本："
                                + Convert.ToInt32(json_new_course.getAttribute("revision")) + "，发布时间：" + ((JsonObject)json_new_course.getAttribute("lastupdated")).ToString());
                        }
                    }
                    else
                    {
                        Logger.Log(Logger.LEVEL.INFO, "HandleOldCourse", "调试：json_new_course:" + json_new_course.ToString());
                    }
                }
                // When a newer local copy exists under a different ID, users, groups and papers
                // are moved to it. The exception is when this course's problems were updated after
                // the cloud's maxUpdated; then the course is left as it is.
                if (course_local_new != null && course_local_new.CourseID != courseid)
                {
                    if (json_new_course != null)
                    {
                        DateTime maxUpdated_cloud = Convert.ToDateTime(json_new_course.getAttribute("maxUpdated"));
                        JsonObject js = GetLocalCourseInfo(course.CourseID);
                        if (Convert.ToDateTime(js.getAttribute("maxUpdated")) > maxUpdated_cloud)
                        {
                            continue;
                        }
                    }
                    // Passing true lets UpgradeCoursesUsers lock the old course when its revision
                    // is lower.
                    UpgradeCoursesUsers(course, course_local_new, true);
                }
            }
            sb.Append("</table>");
            return sb.ToString();
        }

        private static JsonObject GetLocalCourseInfo(int courseID)
        {
            // Aggregates over problems linked to the course's level-0 contents, giving the newest
            // and oldest lastupdated and the count. Without GROUP BY the query yields one row even
            // with no problems, with a count of 0 and null dates. The dates are then left out of
            // the result, so only problemCount is always present.
            string strCommandText = "select max(p.lastupdated) as MaxUpdated,min(p.lastupdated) as MinUpdated,count(*) as ProblemCount from problem p inner join problemscontents pc on p.problemid=pc.problemid " +
                    " inner join content ct on ct.contentid=pc.contentid and ct.level=0 where ct.courseid=@courseID";
            IDBHelper helper = DBUtil.GetInstance();
            using (IDataReader dr = helper.ExecuteReader(strCommandText, helper.MakeInParam("courseID",courseID)))
            {
                if (dr.Read())
                {
                    JsonObject js = new JsonObject();
                    js.setAttribute("problemCount", Convert.ToInt32(DBUtil.DB2Value(dr["ProblemCount"],0)));
                    if (!DBNull.Value.Equals(dr["minUpdated"]))
                    {
                        js.setAttribute("minUpdated", Convert.ToDateTime(dr["minUpdated"]));
                    }
                    if (!DBNull.Value.Equals(dr["maxUpdated"]))
                    {
                        js.setAttribute("maxUpdated", Convert.ToDateTime(dr["maxUpdated"]));
                    }
                    
                    return js;
                }
                // Reached only if the reader returns no row at all.
                throw new Exception("非法格式！");
            }
        }

        private static List<JsonObject> GetCloudCourseList(bool online)
        {

            List<JsonObject> json_courses = new List<JsonObject>();
            // The download is best effort: any exception, including one from a missing
            // HttpContext, is swallowed, and whatever banks.bin already holds is used.
            try
            {
                string post_url = "http://banks.example/plugin/banks/bankserver.aspx";
                Dictionary<string, string> dic = new Dictionary<string, string>();
                dic.Add("action", "GetNatureBanksList");
                // Asks the remote bank server for its list. A non-empty reply carries the file
                // body, base64-encoded, in its data field, and that body overwrites the local
                // banks.bin.
                string json_source = HttpUtil.Post(post_url, dic, 6000);
                if (!string.IsNullOrEmpty(json_source))
                {
                    string content = (JsonTextParser.ParseText(json_source) as JsonObject).getAttribute("data").ToString();
                    string savePath = HttpContext.Current.Server.MapPath("~/plugin/banks/banks.bin");
                    byte[] banksData = Convert.FromBase64String(content);
                    Nature.Common.FileUtil.SaveFile(savePath,
                                        banksData, true);
                    Logger.Log(Logger.LEVEL.INFO, "GetCloudCourseList", "从云端下载banks.bin文件");
                }
            }
            catch (Exception) { }

            // Resolves the file path through the current request, or through
            // BLLUtil.CurrentContext outside a request. With neither available, the path stays
            // empty.
            string filePath = "";
            if (System.Web.HttpContext.Current != null)
            {
                filePath = System.Web.HttpContext.Current.Server.MapPath("~/plugin/banks/banks.bin");
            }
            else if (BLLUtil.CurrentContext != null)
            {
                filePath = BLLUtil.CurrentContext.Server.MapPath("~/plugin/banks/banks.bin");
            }
            byte[] buf = Nature.Common.FileUtil.ReadFile(filePath);

            // Exchanges bytes 0-9 with bytes 10-19 before the buffer is decompressed, so the file
            // must hold at least 20 bytes.
            for (int i = 0; i < 10; ++i)
            {
                byte t = buf[i];
                buf[i] = buf[i + 10];
                buf[i + 10] = t;
            }

            // The decompressed text must parse as a JSON array; items that are not objects are
            // added as null.
            JsonArray ja = (JsonTextParser.ParseText(Nature.Common.Util.UnCompress(buf)) as JsonArray);
            foreach (object item in ja.Items)
            {
                JsonObject js = item as JsonObject;
                json_courses.Add(js);
            }

            return json_courses;
        }

        private static void UpgradeCoursesUsers(COURSE course, COURSE course_local_new, bool lock_old)
        {
            // Moving a course onto itself is a no-op.
            if (course.CourseID == course_local_new.CourseID)
            {
                return; 
            }
            IDBHelper helper = DBUtil.GetInstance();
            //更新coursesusers表，将id改成新id，如果course_local_new在coursesusers中已经存在，则不更新（避免报错）
            string strCommandText = "update CoursesUsers set courseid=@newCourseID from CoursesUsers cu1 where courseID = @oldCourseID and not exists(select courseid from CoursesUsers cu where cu.courseID = @newCourseID and cu.UserID = cu1.UserID)" + Environment.NewLine;
            strCommandText = strCommandText + " update CoursesGroups set courseid = @newCourseID from CoursesGroups cg1 where courseID = @oldCourseID and not exists(select courseid from CoursesGroups cg where cg.courseID = @newCourseID and cg.GroupID = cg1.GroupID)" + Environment.NewLine;
            // Paper links move the same way. The delete that follows then clears the old-ID paper
            // links left behind because the paper already had the new course.
            strCommandText = strCommandText + " update papercourse set CourseID = @newCourseID where courseid = @oldCourseID and paperid not in (select paperid from PaperCourse where courseid = @newCourseID)" + Environment.NewLine;
            strCommandText = strCommandText + " delete from papercourse where courseid = @oldCourseID" + Environment.NewLine;
            // Records the old-to-new pair in Course_Map once, so repeated runs do not add it
            // again.
            strCommandText = strCommandText + " if not exists(select * from Course_Map where OldCourseID=@oldCourseID and NewCourseID=@newCourseID)" + Environment.NewLine +
                            " insert into Course_Map(OldCourseID,NewCourseID) values(@oldCourseID,@newCourseID)" + Environment.NewLine;
            // Locks the old course with value 2 only when lock_old is set and the old revision is
            // non-negative and lower than the new copy's. A revision of -1 set by the first pass
            // never leads to a lock.
            if (course.Revision >= 0 && course.Revision < course_local_new.Revision && lock_old) {//之前绑定过
                strCommandText = strCommandText + " update course set locked=2 where courseid=@oldCourseID" + Environment.NewLine;
            }
        
            // When both copies share a name, the old one gets its newest problem date appended as
            // [yyyyMMdd] so the names differ. With no date on record, the name is left unchanged.
            if (course.Name == course_local_new.Name)
            {
                object obj_date = helper.ExecuteScalar("select maxupdated from view_coursestat where courseid=@courseid", helper.MakeInParam("courseid", course.CourseID));
                if (obj_date != null && !DBNull.Value.Equals(obj_date))
                {
                    DateTime dt = Convert.ToDateTime(obj_date);
                    strCommandText = strCommandText + "update course set name=name+'[" + dt.ToString("yyyyMMdd") + "]' where courseid=@oldCourseID" + Environment.NewLine;
                }
            }

           
            helper.ExecuteNonQuery(strCommandText, helper.MakeInParam("oldCourseID", course.CourseID),
                helper.MakeInParam("newCourseID", course_local_new.CourseID));
            Logger.Log(Logger.LEVEL.INFO, "Update.UpgradeCoursesUsers", "处理新" + course_local_new.CourseID + "旧" + course.CourseID + "课程的对应关系。");
        }

        /// <summary>
        /// Returns the cloud entry with the highest revision whose coursecode shares its first four
        /// characters with the given code; on equal revisions the later entry wins. Every cloud
        /// coursecode must have at least four characters, and the starting value of -1 means an
        /// entry with revision -1 can still be picked.
        /// </summary>
        private static JsonObject GetMaxRevision(string coursecode, List<JsonObject> json_courses )
        {
            int courseCode_Revision = -1;
            if (!System.Text.RegularExpressions.Regex.IsMatch(coursecode, "[A-Z0-9][0-9][0-9][0-9]"))
            {
                return null;
            }
            JsonObject latest = null;
            foreach (JsonObject js_course in json_courses)
            {
                if (((JsonObject)js_course.getAttribute("coursecode")).ToString().Substring(0, 4) == coursecode.Substring(0, 4))
                {
                    int revision = Convert.ToInt32(js_course.getAttribute("revision"));
                    if (revision >= courseCode_Revision)
                    {
                        courseCode_Revision = revision;
                        latest = js_course;
                    }
                }
            }
            return latest;
        }

        /// <summary>
        /// Looks at courses whose CreateID is not above 0, whose code has the same first four
        /// characters, and whose name equals some cloud entry's name. Of these it returns the one
        /// with the highest revision, later ones winning ties. It returns null when the code fails
        /// the pattern or nothing matches.
        /// </summary>
        private static COURSE GetLocalNewCourse(string coursecode, List<JsonObject> cloud_courses) {
            if (!System.Text.RegularExpressions.Regex.IsMatch(coursecode, "^[A-Z0-9][0-9][0-9][0-9]"))
            {
                return null;
            }
            List<COURSE> courses = COURSEManager.GetAllCourses();
            COURSE course_local_new = null;
            int courseCode_Revision = -1;
            foreach (COURSE course in courses)
            {
                if (course.CreateID > 0) { continue; }
                if (!System.Text.RegularExpressions.Regex.IsMatch(coursecode, "^[A-Z0-9][0-9][0-9][0-9]")){ continue; }
                // Codes shorter than four characters are skipped so that the Substring below
                // cannot throw.
                if (course.CourseCode.Length < 4) { continue; }
                if (course.CourseCode.Substring(0, 4)   !=   coursecode.Substring(0, 4))    {
                        continue;
                    }

                    //云端存在该课程
                    if (cloud_courses.Find(js_temp => ((JsonObject)js_temp.getAttribute("name")).ToString() == course.Name) == null) {
                        continue;
                    }
                    // Starting from -1, courses marked -1 by the first pass can still be chosen
                    // when nothing higher exists.
                    if (course.Revision >= courseCode_Revision)
                    {
                        courseCode_Revision = course.Revision;
                        course_local_new = course;
                    }
            }

            return course_local_new;
        }

        #region ????????????ʱ??
        /// <summary>
        /// ?????????????ʱ??
        /// </summary>
        /// <param name="userID"></param>
        /// <returns></returns>
        public static int GetCourseUseTime(int userID)
        {
            return Nature.DAL.COURSEService.GetCourseUseTime(userID);
        }
        #endregion

        #region ????????????ʱ??
        /// <summary>
        /// ????????????ʱ??
        /// </summary>
        /// <param name="userID"></param>
        /// <param name="Second"></param>
        /// <returns></returns>
        public static bool updateCourseUseTime(int userID, int Second)
        {
            return Nature.DAL.COURSEService.updateCourseUseTime(userID, Second);
        }
        #endregion
    }
}
