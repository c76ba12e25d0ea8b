/*
 * Business-layer access to course contents (chapters). Most methods forward straight to
 * CONTENTService, while the child-id methods walk the content tree themselves.
 * GetChildrenByParentContentID builds the tree from COURSEManager.LoadContents and recurses once
 * per child, and GetChildrenConetentIDs joins its result. The _old variant recurses through
 * GetChildrenContents instead. Two comparers order contents by sort value with an id tiebreak, one
 * for CONTENT objects and one for JSON nodes.
 */
using System;
using System.Data;
using System.Collections.Generic;
using Nature.Model;
using Nature.DAL;

namespace Nature.BLL
{
    /// <summary>
    /// Orders JSON content nodes by their integer "sort" attribute and breaks ties by the number
    /// after the dash in "id". An id that does not split into exactly two parts on '-' counts as 0,
    /// and a suffix that is not an integer makes Convert.ToInt32 throw. Example: with equal sorts,
    /// ids "c-3" and "c-12" compare 3 to 12, so "c-3" comes first, where a plain string comparison
    /// would put "c-12" first.
    /// </summary>
    public class CONTENTJsonComparer : IComparer<Nature.Common.Json.JsonObject>
    {

        public int Compare(Nature.Common.Json.JsonObject x, Nature.Common.Json.JsonObject y)
        {
            int xSort = Convert.ToInt32(x.getAttribute("sort"));
            int ySort = Convert.ToInt32(y.getAttribute("sort"));
            if (xSort == ySort)
            {
                string xID = x.getAttribute("id").ToString();
                string yID = y.getAttribute("id").ToString();
                string[] xArr = xID.Split('-');
                string[] yArr = yID.Split('-');
                int xId = 0;
                int yId = 0;
                if (xArr.Length == 2)
                {
                    xId = Convert.ToInt32(xArr[1]);
                }
                if (yArr.Length == 2)
                {
                    yId = Convert.ToInt32(yArr[1]);
                }
                return xId.CompareTo(yId);
            }
            return xSort.CompareTo(ySort);
        }
    }
    /// <summary>
    /// The same ordering for CONTENT objects: Sort first, then ContentID when the sorts are equal.
    /// </summary>
    public class CONTENTComparer : IComparer<CONTENT>
    {

        public int Compare(CONTENT x, CONTENT y)
        {
            int xSort = Convert.ToInt32(x.Sort);
            int ySort = Convert.ToInt32(y.Sort);
            if (xSort == ySort)
            {
                return x.ContentID.CompareTo(y.ContentID);
            }
            return xSort.CompareTo(ySort);
        }
    }
    public class CONTENTManager
    {
        [Obsolete]
        public static List<CONTENT> GetAllContents()
        {
            return CONTENTService.GetAllContents();
        }

        [Obsolete]
        public static List<CONTENT> GetChildrenContents(int courseID, int parentID)
        {
            return CONTENTService.GetChildrenContents(courseID, parentID);
        }

        /// <summary>
        /// Returns the ids of every descendant of contentID, but not contentID itself, in
        /// depth-first pre-order, so each child is followed by its own subtree before the next
        /// sibling. Example: with 2 and 3 under 1, and 4 under 2, asking for 1 gives [2, 4, 3].
        /// Children keep the order LoadContents returns them in, and the course contents are loaded
        /// again on every recursive call.
        /// </summary>
        public static List<int> GetChildrenByParentContentID(int courseID, int contentID)
        {
            List<CONTENT> contents = COURSEManager.LoadContents(courseID);
            List<CONTENT> children = contents.FindAll(ct => ct.ParentContentId == contentID);
            List<int> ids = new List<int>();
            foreach (CONTENT child in children)
            {
                ids.Add(child.ContentID);
                List<int> childids = GetChildrenByParentContentID(courseID, child.ContentID);
                if (childids.Count > 0)
                {
                    ids.AddRange(childids);
                }
            }
            return ids;
        }
        [Obsolete]
        public static string GetChildrenConetentIDs(int courseID, int contentID)
        {
            // Joins the descendant ids with commas and leaves out contentID itself, e.g. "2,4,3"
            // for the tree above.
            List<int> ids = GetChildrenByParentContentID(courseID, contentID);
            return Nature.Common.Util.Join(",", ids);
        }

        [Obsolete]
        public static string GetChildrenConetentIDs_old(int courseID, int contentID)
        {
            string conIDs = string.Empty;
            string childConIDs = string.Empty;
            List<CONTENT> ChildContents = GetChildrenContents(courseID, contentID);
            if (ChildContents.Count != 0)
            {
                if (contentID != 0)
                {
                    conIDs += contentID + ",";
                }
                foreach (CONTENT con in ChildContents)
                {
                    childConIDs += GetChildrenConetentIDs_old(courseID, con.ContentID);
                }
                conIDs += childConIDs;
            }
            else
            {
                if (contentID != 0)
                {
                    conIDs += contentID + ",";
                }
            }
            return conIDs;
        }

        public static CONTENT GetContentByID(int contentid)
        {
            return CONTENTService.GetContentByID(contentid);
        }

        public static string GetConIdNameByproID(int problemid)
        {
            return CONTENTService.GetConIdNameByproID(problemid);
        }

        public static string GetContentIDByproID(int problemid)
        {
            return CONTENTService.GetContentIDByproID(problemid);
        }

        public static int GetCourseID(int contentid)
        {
            return CONTENTService.GetCourseID(contentid);
        }

        public static List<int> GetIDsByCouID(int courseid)
        {
            return CONTENTService.GetIDsByCouID(courseid);
        }

        public static List<int> GetFirstContentIDsByCourseIDs(string couIDs)
        {
            return CONTENTService.GetFirstContentIDsByCourseIDs(couIDs);
        }

        /// <summary>
        /// The two GetContentName overloads differ only in whether a courseID is passed on to the
        /// service.
        /// </summary>
        public static string GetContentName(int contentid, int courseid)
        {
            return CONTENTService.GetContentName(contentid, courseid);
        }

        public static string GetContentName(int contentid)
        {
            return CONTENTService.GetContentName(contentid);
        }

        public static int AddContent(CONTENT content)
        {
            return CONTENTService.AddContent(content);
        }

        public static int customization_AddContent(Nature.Model.CONTENT content)
        {
            return CONTENTService.customization_AddContent(content);
        }

        public static bool DelContent(int contentid)
        {
            return CONTENTService.DelContent(contentid);
        }

        public static bool ModifyContent(CONTENT content)
        {
            return CONTENTService.ModifyContent(content);
        }


        public static DataTable GetCourseIDsByContentIDs(string contentIDs)
        {
            return CONTENTService.GetCourseIDsByContentIDs(contentIDs);
        }

        [Obsolete]
        public static DataTable GetAllContent()
        {
            return CONTENTService.GetAllContent();
        }
        [Obsolete]
        public static DataTable GetAllContent(int courseID)
        {
            return CONTENTService.GetAllContent(courseID);
        }
        [Obsolete]
        public static Dictionary<int, CONTENT> GetContentsByCourseID(int courseID)
        {
            return CONTENTService.GetContentsByCourseID(courseID);
        }

        public static Dictionary<int, CONTENT> GetContentsByCourseID(int courseID, bool isStatProblemCount)
        {
            return CONTENTService.GetContentsByCourseID(courseID, isStatProblemCount);
        }

        public static int GetMaxLevelByCourseID(int courseID)
        {
            return CONTENTService.GetMaxLevelByCourseID(courseID);
        }

        /// <summary>
        /// 根据contentID删除章节
        /// </summary>
        public static bool DeleteCONTENT(int contentID)
        {
            return CONTENTService.DeleteCONTENT(contentID);
        }



        /// <summary>
        /// 批量修正题库章节和题目对应关系
        /// </summary>
        public static bool FixProblemsContents(int contentID, string path)
        {
            return CONTENTService.FixProblemsContents(contentID, path);
        }
    }
}
