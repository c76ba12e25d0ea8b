/*
 * Serves an ASP.NET handler request that returns a JSON tree of groups linked to exam subjects,
 * with course and question statistics on subject nodes. ProcessRequest copies the request context
 * into fields, checks login, loads the subject and course lists into fields, and dispatches on the
 * "action" parameter. LoadQDSubjectTree maps subjects to groups by code. LoadUserGroups then
 * builds each matched group with its descendants and an ancestor chain up to a root, and the
 * result is written to the response. Tree building shares one id-to-node dictionary so a group
 * built once is reused instead of duplicated. The summing and disabling helpers walk a finished
 * tree recursively and rewrite node attributes in place.
 */
using System;
using System.Web;
using System.Data;
using System.Collections.Generic;
using System.Web.SessionState;
using Nature.Common;
using Nature.Model;
using Nature.BLL;
using Nature.Common.Json;


/// <summary>
///分类处理器：负责科目、考试系统的加载
/// </summary>
public class SubjectsHandler : IHttpHandler, IRequiresSessionState
{
    /// <summary>
    /// Per-request copies of the context objects, so private methods can use them without passing
    /// the context around; this works because IsReusable returns false and each request gets its
    /// own instance.
    /// </summary>
    private HttpSessionState Session = null;
    private HttpApplicationState Application = null;
    private HttpRequest Request = null;
    private HttpResponse Response = null;
    private HttpServerUtility Server = null;

    /// <summary>
    ///所属机构：如果为0显示，所有机构 
    /// </summary>
    private int BranchGroupID = 0;

    /// <summary>
    /// Filled in ProcessRequest before dispatch; LoadUserGroups reads it to find the subject whose
    /// SubjectCode equals a group's GroupCode, so it must be loaded before any tree method runs.
    /// </summary>
    private List<SUBJECT> all_subjects = new List<SUBJECT>();

    /// <summary>
    /// Also filled in ProcessRequest; LoadUserGroups filters it by KeySubjectID to compute
    /// per-subject course statistics.
    /// </summary>
    private List<COURSE> all_courses = new List<COURSE>();

    /// <summary>
    /// The handler writes output only when the login check passes and action is
    /// "LoadQDSubjectTree"; for any other action, or a failed login check, nothing is written to
    /// the response.
    /// </summary>
    public void ProcessRequest(HttpContext context)
    {
        Session = context.Session;
        Application = context.Application;
        Request = context.Request;
        Response = context.Response;
        Server = context.Server;
        try
        {
            string action = Request["action"];

            if (LoginChecker.GetInstance().CheckLoginState())
            {
                //所属机构（如果为0显示，所有机构） 
                BranchGroupID = LoginChecker.GetBranchGroupID();


                // The subject list comes from the cache, while the course list is read through
                // COURSEManager on every request.
                all_subjects = CacheManager.GetCache_AllSubjects();
                all_courses = COURSEManager.GetAllCourses();

                
                //读取：科目树
                if ("LoadQDSubjectTree".Equals(action))
                {
                    LoadQDSubjectTree();
                }

            }
        }
        catch (Exception e)
        {
            // Any exception from the login check, data loading or tree building ends here; it is
            // logged at DEBUG level and the client receives status 500.
            Logger.Log(Logger.LEVEL.DEBUG, "SubjectsHandler", e.ToString());
            Response.StatusCode = 500;
        }
    }

    #region 青岛科目树

    /// <summary>
    /// 加载：青岛科目树
    /// </summary>
    private void LoadQDSubjectTree()
    {
        //科目列表形成的一级节点集合
        List<SUBJECT> all_sj = SUBJECTManager.GetAllSubjects();
        // Groups come from the cache, while the subject list above is read through SUBJECTManager
        // rather than from the all_subjects field.
        List<GROUPINFO> all_groups = CacheManager.GetCache_Groups();
        List<GROUPINFO> userInGroups = new List<GROUPINFO>();
        // userInGroups keeps subject groups in the order of the subject list, and LoadUserGroups
        // processes them in that order, so this order decides which group of a shared branch is
        // built first.
        List<int> userInGroupIDs = new List<int>();
        List<int> userNotInGroupIDs = new List<int>();

        //课程
        List<COURSE> allcourses = COURSEManager.GetAllCourses();

        foreach (SUBJECT subject in all_sj)
        {
            // A group stands for a subject only when its Type is non-empty and its GroupCode
            // equals the SubjectCode; if several groups match, Find returns the first in cache
            // order.
            GROUPINFO subjectGroup = all_groups.Find(o => !string.IsNullOrEmpty(o.Type) && o.GroupCode == subject.SubjectCode);

            if(subjectGroup != null)
            {
                userInGroups.Add(subjectGroup);

              
                //课程数量 已发布课程数量 题目数量
                List<COURSE> subject_courses = allcourses.FindAll(c => c.KeySubjectID == subject.SubjectID);

                int courseCount = subject_courses.Count;
                int releasedCourseCount = 0;
                int ProblemCount = 0;
                foreach (COURSE c in subject_courses)
                {
                    if(c.ProblemCount > 0)
                    {
                        releasedCourseCount++;
                    }
                    ProblemCount += c.ProblemCount;
                }

                 

                // userInGroupIDs holds the ids of the groups matched to subjects; the loop over
                // treeList below compares root ids against it.
                userInGroupIDs.Add(subjectGroup.GroupID);
            }
            else
            {
                //考生被分配的科目，不作为一级节点输出，被包含在下级节点中输出
                userNotInGroupIDs.Add(subject.SubjectID);
            }
            
        }

        List<JsonObject> treeList = new List<JsonObject>();

        //默认系统：逐级（一级/二级/三级/四级）显示，非默认系统级别较多显示受限
        string pluginName = ConfigManager.GetConfig("PluginName");
        bool IsDefaultSystem = true;
        int i = 0;        
        // The tree is built only when the PluginName setting is "QDQTPlugin"; for any other value
        // treeList stays empty and the serialized empty list is what gets written.
        if ("QDQTPlugin".Equals(pluginName))
        {
            treeList = LoadUserGroups(userInGroups);
        }
        //非默认系统时
        else
        {
        }
        

        //组合统计数据的列
        List<string> cols=new List<string>();
        // These names match the statistic attributes that LoadUserGroups sets on subject nodes,
        // which are the values TotalSummeryTreeData adds up.
        cols.Add("problemCount");
        cols.Add("courseCount");
        cols.Add("buildCount");

        // Each item is a root produced by LoadUserGroups: either a subject group with no parent,
        // or the topmost ancestor reached by a subject group's parent walk.
        foreach (JsonObject item in treeList)
        {
            //item是第一层的树，例如：研究生组
            //考生被分配的科目，不作为一级节点输出
            if (item.ContainsKey("children"))
            {
                JsonObject[] children = item.getAttribute("children") as JsonObject[];
            }
            //被禁的分组
            if (!userInGroupIDs.Contains(Convert.ToInt32(item.getAttribute("id"))))
            {
                if (!item.ContainsKey("children"))
                {
                    treeList.Remove(item);
                }
                else
                {
                    //1上面删除了对于items的直接节点
                    //2但是还存在没有删除的间接节点项，至少第一级应该删除
                    //3所以可以单独考虑将第一级删除
                }
            }

            //ID 存在，系统管理员所在的组，展开该节点至底层组别
            if (item.getAttribute("id").ToString() == Convert.ToString(Session["BranchGroupID"]))
            {
                // The root whose id matches the session's BranchGroupID is sent expanded;
                // Convert.ToString turns a missing session value into an empty string, which
                // matches no id.
                item.setAttribute("expanded", true);
            }

            if (i > 0)
            {
                item.setAttribute("expanded", true);
            }

        }


        string json = JsonUtil.JsonObjectArrayToString(treeList.ToArray());

        Response.Write(json);
    }
    #endregion


    /// <summary>
    /// 加载：用户所在考试科目的分组树
    /// </summary>
    /// <param name="userInGroups">用户所在的考试科目集合</param>
    private List<JsonObject> LoadUserGroups(List<GROUPINFO> userInGroups)
    {
        List<JsonObject> treeList = new List<JsonObject>();
        List<GROUPINFO> all_groups = CacheManager.GetCache_Groups();

        List<JsonObject> list = new List<JsonObject>();
        // treeList receives only roots, while dicExists maps each group id to the single node
        // built for it, so later subject groups attach to nodes already in the tree instead of
        // creating copies.
        Dictionary<int, JsonObject> dicExists = new Dictionary<int, JsonObject>();

        //问题：科目的相关课程统计
        foreach (GROUPINFO g in userInGroups)
        {
            string roleCode = "";
            GROUPINFO NextGroup = g;

            JsonObject node = new JsonObject();

            // A group already in dicExists was built earlier, either as a descendant by
            // GetTreeChildren or as an ancestor in the parent walk below; an ancestor built by the
            // walk holds only the child on that path, so its other direct children are filled in
            // here.
            if (dicExists.ContainsKey(NextGroup.GroupID))
            {
                //a.叶子节点已生成
                node = dicExists[NextGroup.GroupID];

                //dicExists里面存在很多应该出去包括体检呢
                foreach (GROUPINFO gnode in all_groups)
                {
                    //子节点已经添加
                    if (gnode.ParentGroupID == NextGroup.GroupID)
                    {
                        // Children already registered are skipped, so no group is attached to the
                        // tree twice.
                        if (!dicExists.ContainsKey(gnode.GroupID))
                        {
                            JsonObject child = new JsonObject();
                            child.setAttribute("id", gnode.GroupID);
                            child.setAttribute("text", gnode.Name);
                            child.setAttribute("sort", gnode.Sort);
                            child.setAttribute("desc", gnode.Description);
                            child.setAttribute("qtip", gnode.Description);
                            bool childEditable = false;

                            // Nodes whose Type is "department" are not editable; every other type
                            // is.
                            childEditable = !gnode.Type.Equals("department");
                           
                            
                            child.setAttribute("editable", childEditable);

                            //编码一致才是科目节点
                            SUBJECT subject = all_subjects.Find(s => !string.IsNullOrEmpty(gnode.Type) && gnode.GroupCode == s.SubjectCode);



                            // Statistics are attached only to groups whose code matches a subject;
                            // other nodes carry no count attributes.
                            if (subject != null)
                            {
                                List<COURSE> subject_courses = all_courses.FindAll(c => c.KeySubjectID == subject.SubjectID);

                                // Example: a subject whose courses have ProblemCount 0, 10 and 5
                                // gets courseCount 3, buildCount 2 and problemCount 15, since
                                // buildCount counts only courses with at least one problem.
                                int courseCount = subject_courses.Count;
                                int releasedCourseCount = 0;
                                int ProblemCount = 0;
                                foreach (COURSE c in subject_courses)
                                {
                                    if(c.ProblemCount > 0)
                                    {
                                        releasedCourseCount++;
                                    }
                                    ProblemCount += c.ProblemCount;
                                }

                                child.setAttribute("courseCount", courseCount);
                                child.setAttribute("buildCount", releasedCourseCount);
                                child.setAttribute("problemCount", ProblemCount);
                            }
                            

                            // GetTreeChildren builds the whole subtree below this child and
                            // registers every node in it in dicExists.
                            List<JsonObject> grandChildren = GetTreeChildren(gnode.GroupID, all_groups, dicExists);
                            if (grandChildren.Count > 0)
                            {
                                child.setAttribute("children", grandChildren.ToArray());
                            }
                            else
                            {
                                child.setAttribute("leaf", true);
                            }

                            // Node children are stored as an array, so the existing ones are
                            // copied into a list, the new child is added, the list is re-sorted
                            // with GroupComparer and written back as a new array.
                            List<JsonObject> children = new List<JsonObject>();
                            if (node.ContainsKey("children"))
                            {
                                JsonObject[] existingChildArray = node.getAttribute("children") as JsonObject[];
                                foreach (JsonObject existingChild in existingChildArray)
                                {
                                    children.Add(existingChild);
                                }
                            }
                            children.Add(child);

                            //排序
                            children.Sort(new GroupComparer());

                            node.setAttribute("children", children.ToArray());

                            //调试
                            Logger.Log(Logger.LEVEL.DEBUG, "调试：", "g.GroupID:" + g.GroupID + ",child:" + child.ToString());

                            //是否需要创建子节点的层数信息：如果dicExists中存在，则不需要再次独立出来作为叶子节点存在
                            //叶子节点作为中间节点先前生成的，所以下列命令不执行创建操作                        
                            if (!dicExists.ContainsKey(gnode.GroupID))
                            {

                                // Registering the child lets a later subject group with this id
                                // take the already-built branch instead of creating a second node.
                                dicExists.Add(gnode.GroupID, child);
                            }
                        }
                    }
                }
            }
            else
            {
                // Every tree node carries id, text, sort, desc and qtip; qtip repeats the
                // description for the client's tooltip.
                node.setAttribute("id", g.GroupID);
                node.setAttribute("text", g.Name);
                node.setAttribute("sort", g.Sort);
                node.setAttribute("desc", g.Description);
                node.setAttribute("qtip", g.Description);
                //考试科目与分组科目关联： selNodeType == gov ? false : true,//是否可改 性别为false ,其他两个true；
                bool editable = false;

                editable = !g.Type.Equals("department");
                // A positive BranchGroupID overrides the department rule and makes the subject
                // node editable.
                if (BranchGroupID > 0)
                {
                    editable =  true ;
                }

                node.setAttribute("editable", editable);

                //编码一致才是科目节点
                SUBJECT subject = all_subjects.Find(s => !string.IsNullOrEmpty(g.Type) && g.GroupCode == s.SubjectCode);
                

                if (subject != null)
                {
                    List<COURSE> subject_courses = all_courses.FindAll(c => c.KeySubjectID == subject.SubjectID);


                    int courseCount = subject_courses.Count;
                    int releasedCourseCount = 0;
                    int ProblemCount = 0;
                    foreach (COURSE c in subject_courses)
                    {
                        if (c.ProblemCount > 0)
                        {
                            releasedCourseCount++;
                        }
                        ProblemCount += c.ProblemCount;
                    }

                    node.setAttribute("courseCount", courseCount);
                    node.setAttribute("buildCount", releasedCourseCount);
                    node.setAttribute("problemCount", ProblemCount);
                    


                }

                // GetTreeChildren registers every descendant in dicExists, so a subject group
                // lying inside this subtree is later handled by the already-built branch.
                List<JsonObject> children = GetTreeChildren(g.GroupID, all_groups, dicExists);
                if (children.Count > 0)
                {
                    node.setAttribute("children", children.ToArray());
                }
                else
                {
                    node.setAttribute("leaf", true);
                }

                // Add cannot collide here because this branch runs only when the id is absent from
                // dicExists, and GetTreeChildren above registers descendants only, not this id.
                dicExists.Add(g.GroupID, node);

                //需要拷贝节点node，直到父节点为0：即输出的顶级节点
                List<JsonObject> parentChildren = new List<JsonObject>();
                parentChildren.Add(node);
                // Walks up the parent chain, wrapping the current node in a newly built parent at
                // each level until it meets a parent already in the tree or a group with no
                // parent. Example: subject group C under B under A (A's parent 0) builds B with
                // children [C], then A with children [B], and adds A to treeList; a later subject
                // group D under B finds B in dicExists and is appended to B's children.
                if (NextGroup.ParentGroupID > 0)
                {
                    while (NextGroup.ParentGroupID > 0)
                    {

                        //重要：如果父级节点已经存在，则应该将父级节点调出，并且将当前节点作为子节点添加其上，并结束while循环
                        if (dicExists.ContainsKey(NextGroup.ParentGroupID))
                        {

                            //取出原有数组，再加上新增元素，重置父节点的孩子数组
                            //Array原生数据不支持动态扩展
                            JsonObject[] existingChildren = (JsonObject[])dicExists[NextGroup.ParentGroupID].getAttribute("children");
                            // When the parent is already built, the current node (the subject
                            // group or the newest wrapper) is appended to its children array and
                            // the walk stops; nothing goes into treeList, and this path does not
                            // re-sort the children.
                            List<JsonObject> list_children = new List<JsonObject>();
                            for (int z = 0; z < existingChildren.Length; z++)
                            {
                                list_children.Add(existingChildren[z]);
                            }
                            list_children.Add(node);

                            dicExists[NextGroup.ParentGroupID].setAttribute("children", list_children.ToArray());

                            break;
                        }
                        else
                        {


                            //找当前节点的上级节点,父级节点中为children赋值
                            Logger.Log(Logger.LEVEL.DEBUG, "调试", "现在找不到父节点" + NextGroup.Name + "," + "父ID:" + NextGroup.ParentGroupID);

                            // FindGroup returns null for a parent id absent from the cached group
                            // list; the property reads below then throw, and ProcessRequest
                            // answers with status 500.
                            NextGroup = this.FindGroup(NextGroup.ParentGroupID, all_groups);

                            JsonObject parent = new JsonObject();

                            parent.setAttribute("id", NextGroup.GroupID);

                            parent.setAttribute("text", NextGroup.Name);
                            parent.setAttribute("sort", NextGroup.Sort);
                            parent.setAttribute("desc", NextGroup.Description);
                            parent.setAttribute("qtip", NextGroup.Description);
                            // Ancestor nodes built by the walk are always editable, carry no
                            // statistics, and at first hold only the child on the current path.
                            bool parentEditable = true;


                            parent.setAttribute("editable", parentEditable);

                            //强加子节点参数

                            parent.setAttribute("children", parentChildren.ToArray());
                            dicExists.Add(NextGroup.GroupID, parent);
                            //继续循环
                            node = parent;

                            if (NextGroup.ParentGroupID > 0)
                            {
                                //输出日志
                                Logger.Log(Logger.LEVEL.DEBUG, "继续查找父节点", NextGroup.Name + "," + "父ID:" + NextGroup.ParentGroupID);

                                //hold children，清空后一次加入上次的，父节点为0则不出现此段代码
                                parentChildren = new List<JsonObject>();
                                // The new parent becomes the single child passed to the next,
                                // higher wrapper.
                                parentChildren.Add(parent);

                            }
                            else
                            {

                                // Only the topmost ancestor, whose ParentGroupID is not positive,
                                // becomes a root in treeList.
                                treeList.Add(parent);

                                break;
                            }

                        }


                    }

                }
                else
                {
                    // A subject group with no parent is itself a root; its id and name are also
                    // written to the console.
                    Console.WriteLine(node.getAttribute("id").ToString() + node.getAttribute("text").ToString());
                    treeList.Add(node);
                }




            }
        }


        return treeList;
    }

    /// <summary>
    /// 自下而上做统计数据
    /// </summary>
    /// <param name="treeList"></param>
    /// <param name="cols">需要统计的列</param>
    private void TotalSummeryTreeData(List<JsonObject> treeList,List<string> cols)
    {
        // The list overload handles the roots, and the array overload below handles every deeper
        // level. Example: children with problemCount 10 and 5 set the parent's problemCount to
        // 15.0, replacing any value the parent had rather than adding to it.
        foreach (JsonObject item in treeList)
        {
            if (item.ContainsKey("children"))
            {
                JsonObject[] children = item.getAttribute("children") as JsonObject[];

                //深度优先
                TotalSummeryTreeData(children,cols);
                
                //采集值之和
                foreach(String col in cols)
                {
                    // The sum is taken after the recursive call, so each child's value already
                    // includes its descendants; totals are stored as double.
                    double total = 0;
                    foreach (JsonObject child in children)
                    {
                        total += Convert.ToDouble(child.getAttribute(col));
                    }

                    item.setAttribute(col, total);
                }

                

            }
        }
    }
    /// <summary>
    ///自下而上做统计数据
    /// </summary>
    /// <param name="treeList">源类型为数组</param>
    /// <param name="cols"></param>
    private void TotalSummeryTreeData(JsonObject[] treeList, List<string> cols)
    {
        // Same bottom-up summing as the list overload, applied to a children array; nodes without
        // children keep their own values.
        foreach (JsonObject item in treeList)
        {
            if (item.ContainsKey("children"))
            {
                JsonObject[] children = item.getAttribute("children") as JsonObject[];

                //深度优先
                TotalSummeryTreeData(children, cols);

                //采集值之和
                foreach (String col in cols)
                {
                    double total = 0;
                    foreach (JsonObject child in children)
                    {
                        total += Convert.ToDouble(child.getAttribute(col));
                    }

                    item.setAttribute(col, total);
                }



            }
        }
    }

    /// <summary>
    /// 标记已关闭的节点，并过滤无可用子节点的已关闭节点
    /// </summary>
    /// <param name="treeList"></param>
    /// <returns></returns>
    private JsonObject[] TraverseTree_Disabled(JsonObject[] treeList, List<int> enabledGroupList)
    {
        // Returns a new array holding the nodes to show; kept nodes are modified in place, and
        // their children are filtered before the node decides its own visibility.
        List<JsonObject> processedTreeList = new List<JsonObject>();
        foreach (JsonObject node in treeList)
        {

            //标记已关闭的  
            node.setAttribute("disabled", !enabledGroupList.Contains(Convert.ToInt32(node.getAttribute("id"))));

            // Recursion runs first so the decision below sees filtered children; a node whose
            // children were all filtered out loses its children attribute and becomes a leaf.
            if (node.ContainsKey("children"))
            {
                JsonObject[] children = node.getAttribute("children") as JsonObject[];
                JsonObject[] sum_children = TraverseTree_Disabled(children, enabledGroupList);
                //递归为子节点标记


                if (sum_children.Length > 0)
                {
                    node.setAttribute("children", sum_children);
                }
                else
                {
                    //移除子节点
                    node.removeAttribute("children");
                    node.setAttribute("leaf", true);
                }

            }


            //如果 是被禁用的节点，下级子节点如果没有可用的组，该节点都不会显示
            //子节点禁用了：如果有启用的子节点则可以显示
            bool ShowChildrenDisableNode = ConfigManager.GetBoolean(ConfigManager.AdminSubGroup, false);

            bool visible = true;


            // A node is hidden only when its id is not in enabledGroupList and it has no children
            // left after filtering; a disabled node with at least one visible child stays.
            if (!enabledGroupList.Contains(Convert.ToInt32(node.getAttribute("id"))))
            {

                if (!node.ContainsKey("children"))
                {
                    visible = false;
                }

            }

            if (visible)
            {
                processedTreeList.Add(node);
            }
            else
            {
                // When the AdminSubGroup setting is true (false by default), hidden nodes are kept
                // too, still marked disabled.
                if (ShowChildrenDisableNode)
                {
                    processedTreeList.Add(node);
                }

            }

        }

        return processedTreeList.ToArray();
    }

    /// <summary>
    /// 获得子节点JArry
    /// </summary>
    /// <param name="groupID"></param>
    /// <returns></returns>
    private List<JsonObject> GetTreeChildren(int groupID, List<GROUPINFO> groups)
    {
        
        // Builds every direct child of groupID recursively from the full group list, sets
        // courseCount to 5 and problemCount to 1200 on each node, and neither sorts nor registers
        // the nodes.
        List<JsonObject> children = new List<JsonObject>();        

        foreach (GROUPINFO g in groups)
        {
            if (g.ParentGroupID == groupID)
            {
                JsonObject node = new JsonObject();
                node.setAttribute("id", g.GroupID);
                node.setAttribute("text", g.Name);
                node.setAttribute("sort", g.Sort);
                node.setAttribute("desc", g.Description);
                node.setAttribute("qtip", g.Description);
                bool editable = false;

                editable = !g.Type.Equals("department");
                node.setAttribute("editable", editable);

                List<JsonObject> grandChildren = GetTreeChildren(g.GroupID, groups);
                if (grandChildren.Count > 0)
                {
                    node.setAttribute("children", grandChildren.ToArray());
                }
                else
                {
                    node.setAttribute("leaf", true);
                }
               
                //填充数据列：考生数量，，课程数量,题目数量
                node.setAttribute("courseCount", 5);
                node.setAttribute("courseCount", 5);
                node.setAttribute("problemCount", 1200);

                children.Add(node);
            }
        }

        return children;
    }


    /// <summary>
    /// 获得子节点JArry ，填充非dicExists中元素的其他节点
    /// </summary>
    /// <param name="groupID"></param>
    /// <returns></returns>
    private List<JsonObject> GetTreeChildren(int groupID, List<GROUPINFO> groups,Dictionary<int,JsonObject> dicExists )
    {

        // Unlike the overload above, this one adds every node it builds to dicExists, sorts the
        // children with GroupComparer and sets no statistics; Dictionary.Add throws if any
        // descendant id is already registered.
        List<JsonObject> children = new List<JsonObject>();

        foreach (GROUPINFO g in groups)
        {
            if (g.ParentGroupID == groupID)
            {
                JsonObject node = new JsonObject();
                node.setAttribute("id", g.GroupID);
                node.setAttribute("text", g.Name);
                node.setAttribute("sort", g.Sort);
                node.setAttribute("desc", g.Description);
                node.setAttribute("qtip", g.Description);
                bool editable = false;

                editable = !g.Type.Equals("department");
                node.setAttribute("editable", editable);

                // Grandchildren are built and registered before the child itself, so dicExists
                // fills from the bottom of the subtree upward.
                List<JsonObject> grandChildren = GetTreeChildren(g.GroupID, groups, dicExists);
                if (grandChildren.Count > 0)
                {
                    node.setAttribute("children", grandChildren.ToArray());
                }
                else
                {
                    node.setAttribute("leaf", true);
                }
                                

                dicExists.Add(g.GroupID, node);
                
                children.Add(node);
            }
            
            // The sort runs after each scanned group, so the list is sorted when it is returned.
            children.Sort(new GroupComparer());
        }

        return children;
    }


    /// <summary>
    /// Linear search that returns the first group with the given id, or null when none matches.
    /// </summary>
    private GROUPINFO FindGroup(int groupID, List<GROUPINFO> groups)
    {

        foreach (GROUPINFO g in groups)
        {
            if (g.GroupID == groupID)
            {
                return g;
            }
        }

        return null;
    }

    /// <summary>
    /// Returning false means the runtime does not share one instance across requests, which the
    /// per-request fields above depend on.
    /// </summary>
    public bool IsReusable
    {
        get
        {
            return false;
        }
    }
}
