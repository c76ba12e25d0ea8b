/*
 * Exposes problem-to-content links (which problem belongs under which knowledge point) to the rest
 * of the system: listing, adding, deleting, looking up and counting them. Almost every method
 * forwards its arguments unchanged to Pro_ConService and returns that result. The exception is
 * UpdateProblemsContents, which compares an old and a new XML content tree. For each leaf whose
 * chain of ancestors changed, it sends the new ID path to the service so the stored link follows
 * the node's new position.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Nature.Model;
using System.Xml;
using Nature.DAL;
using System.Collections;


namespace Nature.BLL
{
    /// <summary>
    /// 题目双属性（知识点）管理类
    /// </summary>
    public class Pro_ConManager
    {
        /// <summary>
        /// 获取所有的题目-知识点（双属性）关系记录
        /// </summary>
        /// <returns></returns>
        public static List<PROBLEMSCONTENTS> GetAllProblemContents()
        {
            return Pro_ConService.GetAllProblemContents();
        }

        /// <summary>
        /// 添加一个双属性
        /// </summary>
        /// <param name="problemid">题目编号</param>
        /// <param name="conid">知识点编号</param>
        public static bool AddProblemContents(int problemid,int conid)
        {
            return Pro_ConService.AddProblemContents(problemid, conid);
        }

        /// <summary>
        /// 通过合并的题目ID值串和知识点编号查找相关的记录
        /// </summary>
        /// <param name="proids"></param>
        /// <param name="contid"></param>
        /// <returns></returns>
        public static PROBLEMSCONTENTS GetProblemIDByProIDAndContID(string proids, int contid)
        {
            // The problem IDs arrive joined into one string and are passed on as is; this layer
            // does not split or validate them.
            return Pro_ConService.GetProblemIDByProIDAndContID(proids, contid);
        }

        /// <summary>
        /// 删除一个双属性
        /// </summary>
        /// <param name="problemid">题目编号</param>
        /// <param name="conid">知识点编号</param>
        public static bool DelProblemContents(int problemid, int conid)
        {
            return Pro_ConService.DelProblemContents(problemid,conid);
        }

        /// <summary>
        /// 根据题目编号取得双属性
        /// </summary>
        /// <param name="pid"></param>
        /// <returns></returns>
        public static PROBLEMSCONTENTS GetProblemContentsByProID(int pid)
        {
            return Pro_ConService.GetProblemContentsByProID(pid);
        }


        /// <summary>
        /// 判断知识点下是否含有题目
        /// </summary>
        /// <param name="courseid"></param>
        /// <returns></returns>
        public static bool CourseContainsProblems(int courseid)
        {
            return Pro_ConService.CourseContainsProblems(courseid);
        }

        
        /// <summary>
        /// 根据内容结点编号统计该结点下的题目数量
        /// </summary>
        /// <param name="contentid"></param>
        /// <returns></returns>
        public static int GetTotalproblemsByContentID(int contentid)
        {
            return Pro_ConService.GetTotalproblemsByContentID(contentid);
        }

        /// <summary>
        /// 根据课程编号统计该课程中的题目数量（包括叶子知识点）
        /// </summary>
        /// <param name="courseid"></param>
        /// <returns></returns>
        public static int GetTotalproblemsByCourseID(int courseid)
        {
            return Pro_ConService.GetTotalproblemsByCourseID(courseid);
        }

        /// <summary>
        /// 根据课程集合编号统计该课程中的题目数量（包括叶子知识点）
        /// </summary>
        /// <param name="courseIDs"></param>
        /// <returns></returns>
        public static int GetTotalproblemsByCourseIDs(string courseIDs)
        {
            return Pro_ConService.GetTotalproblemsByCourseIDs(courseIDs);
        }

        /// <summary>
        /// 统计指定课程关联题目学科分布（废除）
        /// </summary>
        /// <param name="problems"></param>
        /// <returns></returns>
        [Obsolete]
        public static Dictionary<int,int> GetTotalproblems(string problems)
        {
            return Pro_ConService.GetTotalproblems(problems);
        }

        /// <summary>
        /// 获取指定课程关联题目学科分布情况。KEY为学科ID，Value为学科值对应的题数
        /// </summary>
        /// <param name="problems"></param>
        /// <returns></returns>
        public static SortedList GetTotalproblemValues(string problems)
        {
            return Pro_ConService.GetTotalproblemValues(problems);
        }

        /// <summary>
        /// 根据知识点编号，获取双属性关系集合
        /// </summary>
        /// <param name="strProblemIDs"></param>
        /// <param name="contentID"></param>
        /// <returns></returns>
        public static List<int> GetExistedProblemsInContent(string strProblemIDs, int contentID)
        {
            return Pro_ConService.GetExistedProblemsInContent(strProblemIDs, contentID);
        }

        /// <summary>
        /// 取范围内的知识点及其题计数量+本身题量
        /// </summary>
        /// <param name="contentIDs"></param>
        /// <param name="contentLevel"></param>
        /// <returns></returns>
        public static DataTable GetTotalProblemsByContentIDs(string contentIDs, int contentLevel)
        {
            return Pro_ConService.GetTotalProblemsByContentIDs(contentIDs, contentLevel);
        }

        /// <summary>
        /// 获取指定课程IDs数组下的“叶子”知识点及题目数 GROUP BY 知识点。
        /// 过滤条件为该题目类型关联的知识点ID
        /// </summary>
        /// <param name="courseIDs"></param>
        /// <returns></returns>
        public static DataTable StatProblemCountByCourseIDs(string courseIDs)
        {
            // Sends an empty content filter to the same service call that the two-argument
            // overload uses, so the only difference between the overloads is this filter value.
            return Pro_ConService.StatProblemCountByCourseIDs(courseIDs, "");
        }

        /// <summary>
        /// 获取指定课程IDs数组下的“叶子”知识点及题目数 GROUP BY 知识点。
        /// 过滤条件为该知识点
        /// </summary>
        /// <param name="courseIDs"></param>
        /// <returns></returns>
        public static DataTable StatProblemCountByCourseIDs(string courseIDs, string filter_ContentIDs)
        {
            return Pro_ConService.StatProblemCountByCourseIDs(courseIDs, filter_ContentIDs);
        }

        /// <summary>
        /// 更新题目与知识点的双关系
        /// </summary>
        /// <param name="doc">靶文档</param>
        /// <param name="docOld">源文档</param>
        /// <returns></returns>
        public static bool UpdateProblemsContents(XmlDocument doc, XmlDocument docOld)
        {
            // The XPath selects CONTENT elements that have no child elements, meaning the leaves
            // of the old tree. Only those leaves are examined, so the links of inner nodes are
            // never rewritten here.
            foreach (XmlNode node in docOld.DocumentElement.SelectNodes("//CONTENT[count(*)=0]"))
            {
                // Each old leaf must carry a numeric ID attribute. A missing attribute or a
                // non-numeric value throws, and the rest of the loop is abandoned.
                int id = Convert.ToInt32(node.Attributes["ID"].Value);
                //旧的父结点
                XmlNodeList OldParentNodes = node.SelectNodes("ancestor::CONTENT[@ID]");//祖先结点且带ID属性的

                //新的父结点
                XmlNode newnode = doc.DocumentElement.SelectSingleNode("//CONTENT[@ID=\"" + id + "\"]");
                // A leaf that no longer exists in the new tree is skipped, so its stored links are
                // left as they were.
                if (newnode != null)
                { //找到新结点
                    XmlNodeList NewParentNodes = newnode.SelectNodes("ancestor::CONTENT[@ID]");
                    string oldstr = string.Empty;
                    string newstr = string.Empty;
                    foreach (XmlNode xn in OldParentNodes)
                    {
                        // Each ancestor ID is followed by a comma. For the example above this
                        // gives "1,5,", and the new chain is built in the same form so the two
                        // strings can be compared directly.
                        oldstr += xn.Attributes["ID"].Value + ",";
                    }

                    foreach (XmlNode xn in NewParentNodes)
                    {
                        newstr += xn.Attributes["ID"].Value + ",";
                    }
                    // An update happens only if the node is still childless in the new tree and
                    // its ancestor path differs. HasChildNodes counts any child node, text
                    // included, so a new node that holds only text is not treated as a leaf here.
                    // Example: old "1,5,", new "1,7," differ.
                    if (!newnode.HasChildNodes && !oldstr.Equals(newstr))
                    {//叶子节点，双属性需要更新
                        // The node's own ID is appended after the trailing comma, giving a full
                        // path such as "1,7,42" for the service to store against content 42.
                        newstr += id;
                        Pro_ConService.UpdateProblemsContents(id, newstr);
                    }
                }
            }
            // The result of each service update is not checked, so this returns true whenever no
            // exception was thrown.
            return true;
        }

    }
}
