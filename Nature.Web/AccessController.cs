/*
 * Decides whether a user may reach a practice, paper, course or course administration, with
 * CheckAccess passing the object type string to one private check per kind. Practice access needs
 * ownership and course study access needs enrolment. Course admin access accepts the Admin role or
 * an administered course. Paper access combines two rights with the paper's course list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using Nature.BLL;

/// <summary>
///AccessControler 的摘要说明
/// </summary>
public class AccessController
{
	public AccessController()
	{
	}

    /// <summary>
    /// True only when the practice's stored UserID equals the given user.
    /// </summary>
    private static bool CheckPracticeAccess(int studentUserID, int practiceID)
    {
        Nature.Model.Practice pratice = PracticeManager.GetPracticeByID(practiceID);
        return pratice.UserID == studentUserID;
    }

    /// <summary>
    /// Order matters here: a creator who holds the paper edit right passes before the admin right
    /// is even looked at. For everyone else the admin right and an overlap of courses decide.
    /// </summary>
    private static bool CheckPaperAccess(int userID, int paperID)
    {
        bool canAdminProblems = Nature.BLL.Right.GetRightItem(userID, (int)Rights.Problem_Admin);
        bool canEditPapers = Nature.BLL.Right.GetRightItem(userID, (int)Rights.Paper_AddModDel);
        Nature.Model.PAPER paper = CacheManager.GetCache_Paper(paperID);

        //允许试卷库管理(编辑)用户修改自己创建的试卷
        if (canEditPapers)
        {
            if (paper.CreateID == userID)
            {
                return true;
            }
        }

        if (!canAdminProblems)
        {
            return false;
        }

        // When CourseIDs is empty, the Description text is taken as the comma-separated course
        // list, and it is written onto the paper object fetched above.
        if (string.IsNullOrEmpty(paper.CourseIDs))
        {
            paper.CourseIDs = paper.Description;
        }

        List<int> AdminCourseIDs = COURSEManager.GetAdminCourseIDs(userID);
        bool AccessOK = false;

        // A -1 entry in the administered course list grants any paper without looking at its
        // courses.
        if (AdminCourseIDs.Contains(-1))
        {
            return true;
        }

        string[] CourseIDs = paper.CourseIDs.Split(',');
        // One shared course is enough. For example, CourseIDs "3,7" with administered courses [7]
        // returns true. Each entry goes through Convert.ToInt32, so a non-numeric entry throws.
        foreach (string idStr in CourseIDs)
        {
            //只要这份试卷归属于管理员所管理的任意课程，就认为管理员可以缺省范围内管理这份试卷
            if (AdminCourseIDs.Contains(Convert.ToInt32(idStr)))
            {
                AccessOK = true;
                break;
            }
        }
        return AccessOK;
    }

    private static bool CheckCourseStudyAccess(int userID, int courseID)
    {
        List<int> courseIDs = COURSEManager.GetStudyCourseIDs(userID);
        return courseIDs.Contains(courseID);
    }

    private static bool CheckCourseAdminAccess(int userID, int courseID)
    {
        List<int> roleIDs = Nature.BLL.USERROLEManager.GetRoles(userID);
        if (roleIDs.Contains((int)Nature.Model.ROLEINFO.ROLE.Admin))
        {
            return true;
        }
        List<int> courseIDs = COURSEManager.GetAdminCourseIDs(userID);
        return courseIDs.Contains(courseID);
    }



    /// <param name="objectType">必须是:practice,paper,course,courseadmin中的一种</param>
    /// <param name="objectID">对象ID</param>
    public static bool CheckAccess(int userID, string objectType, int objectID)
    {
        if ("practice".Equals(objectType))
        {
            return CheckPracticeAccess(userID, objectID);
        }
        else if ("paper".Equals(objectType))
        {
            return CheckPaperAccess(userID, objectID);
        }
        else if ("course".Equals(objectType))
        {
            return CheckCourseStudyAccess(userID, objectID);
        }
        else if ("courseadmin".Equals(objectType))
        {
            return CheckCourseAdminAccess(userID, objectID);
        }
        else
        {
            // Any other type string, null included, throws instead of returning false.
            throw  new Exception();

        }
    }

}
