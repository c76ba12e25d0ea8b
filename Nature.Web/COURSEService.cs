using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Web;
using System.Web.Services;
using System.Data;
using System.Xml;
using System.ComponentModel;
using BLL = Nature.BLL;
using Model = Nature.Model;

/// <summary>
///CourseService 的摘要说明
/// </summary>
[WebService(Namespace = "http://tempuri.org/")]
[WebServiceBinding(ConformsTo = WsiProfiles.BasicProfile1_1)]
public class CourseService : System.Web.Services.WebService {

    [WebMethod(EnableSession = true)]
    public string CheckUserQuestionEdit(string userName, String passWord)
    {
        int userID = BLL.USERManager.getUserID(userName, passWord);
        Nature.Common.Json.JsonObject jsonObj = new Nature.Common.Json.JsonObject();
        if (userID > 0)
        {
            if (BLL.Right.GetRightItem(userID, Model.RightItem.Practice_TestItem_Add_Edit))
            {
                jsonObj.setAttribute("success", true);
                Context.Session["UserID"] = userID;
            }
            else
            {
                jsonObj.setAttribute("success", false);
                jsonObj.setAttribute("msg", "没有相关的试题编辑权限！");
            }
        }
        else
        {
            jsonObj.setAttribute("success", false);
            jsonObj.setAttribute("msg", "用户名或密码错误！");
        }
        return jsonObj.ToString();
    }

    /// <summary>
    /// 测试服务有效性
    /// </summary>
    /// <returns></returns>
    [WebMethod]
    public string HelloWorld()
    {
        return "Hello World";
    }


    /// <summary>
    /// 获取一级学科
    /// </summary>
    /// <param name="userName">用户名</param>
    /// <param name="passWord">密码</param>
    /// <returns>[{text:学科名,id:学科ID}]</returns>
    [WebMethod(EnableSession = true)]
    public string GetAllSubject(string userName, String passWord)
    {
        if (BLL.USERManager.getUserID(userName, passWord) > 0)
        {
            return BLL.SubjectCourseManager.GetSubject();
        }
        else
        {
            throw new Exception("用户名密码不正确，请重新连接！");
        }
    }

    /// <summary>
    /// 通过一级学科获取该学科下的课程
    /// </summary>
    /// <param name="subjectID">一级学科ID</param>
    /// <returns>[{courseID,courseName,courseDesc}]</returns>
    [WebMethod(EnableSession = true)]
    public string GetCourseBySubjectID(string userName, String password, int subjectID)
    {
        int userID = BLL.USERManager.getUserID(userName, password);
        if (userID > 0)
        {
            var searchArgs = new Dictionary<string, string>();
            List<int> roles = BLL.USERROLEManager.GetRoles(userID);
            if (roles.Contains((int)Model.ROLEINFO.ROLE.Admin))
            {
                userID = 0;
            }
            searchArgs.Add("KeySubjectID", subjectID.ToString());
            List<Model.COURSE> courseList = BLL.COURSEManager.GetCoursesByUserID(userID, searchArgs);
            Nature.Common.Json.JsonObject jsonObj = new Nature.Common.Json.JsonObject();
            List<Nature.Common.Json.JsonObject> courseNodes = new List<Nature.Common.Json.JsonObject>();
            foreach (Model.COURSE course in courseList)
            {
                Nature.Common.Json.JsonObject json = new Nature.Common.Json.JsonObject();
                json.setAttribute("courseID", course.CourseID.ToString());
                json.setAttribute("courseName", course.Name.ToString());
                json.setAttribute("courseDesc", course.Description.ToString());
                json.setAttribute("courseCode", course.CourseCode);
                json.setAttribute("keySubjectID", course.KeySubjectID);
                courseNodes.Add(json);
            };
            jsonObj.setAttribute("totalCount", courseList.Count);
            jsonObj.setAttribute("success", true);
            jsonObj.setAttribute("data", courseNodes.ToArray());
            return jsonObj.ToString();
        }
        else
        {
            throw new Exception("用户名密码不正确，请重新连接！");
        }
    }


    /// <summary>
    /// 获取某课程的树型节点
    /// </summary>
    /// <param name="courseID"></param>
    /// <returns>{text:节点内容,children:[....]}</returns>
    [WebMethod(EnableSession = true)]
    public string GetContentsByCourseID(string userName, String password, int courseID)
    {
        int userID = BLL.USERManager.getUserID(userName, password);
        if (userID > 0)
        {

            string result = string.Empty;
            XmlDocument inputDoc = new XmlDocument();
            List<Nature.Common.Json.JsonObject> jsonGroup = new List<Nature.Common.Json.JsonObject>();

            Model.COURSE course = BLL.COURSEManager.GetCourseById(courseID);
            inputDoc.LoadXml(course.Contenthieyarchy.ToString());
            // 获得根节点列表
            foreach (XmlNode node in inputDoc.DocumentElement)
            {
                jsonGroup.Add(GetJsonNode(node));
            }
            result = Nature.Common.Json.JsonUtil.JsonObjectArrayToString(jsonGroup.ToArray());


            return result;
        }
        else
        {
            throw new Exception("用户名密码不正确，请重新连接！");
        }
    }


    /// <summary>
    /// 获取用户课程下分块相关信息
    /// </summary>
    /// <param name="courseID">课程ID</param>
    /// <param name="userName">用户名</param>
    /// <param name="password">密码</param>
    /// <param name="featureID">栏目ID</param>
    /// <returns>[{partitionID:分块ID,partitionImage:分块图片,partitionName:名称,content:内容,ext:扩展}]</returns>
    [WebMethod(EnableSession = true)]
    public string GetPartitionsByCourseID(string userName, String password, int courseID,int featureID)
    {
        int userID = BLL.USERManager.getUserID(userName, password);
        if (userID > 0)
        {
            Nature.Common.Json.JsonObject jsonObj = Nature.BLL.Service.CourseJsonService.GetPartitionByCourseID(featureID, courseID.ToString());
            return jsonObj.ToString();
        }
        else
        {
            throw new Exception("用户名密码不正确，请重新连接！");
        }
    }


    /// <summary>
    /// 获取用户课程下栏目相关信息
    /// </summary>
    /// <param name="userName">用户名</param>
    /// <param name="password">密码</param>
    /// <param name="courseID">课程ID</param>
    /// <returns>[{featrueID:栏目ID,featrueName:栏目名称,featrueExt:栏目扩展},...]</returns>
    [WebMethod(EnableSession = true)]
    public string GetFeaturesByCourseID(string userName, String password, int courseID)
    {
        int userID = BLL.USERManager.getUserID(userName, password);
        if (userID > 0)
        {
            Nature.Common.Json.JsonObject jsonObj = Nature.BLL.Service.CourseJsonService.GetFeaturesByCourseID(courseID);
            return jsonObj.ToString();
        }
        else
        {
            throw new Exception("用户名密码不正确，请重新连接！");
        }
    }


    /// <summary>
    /// 获取节点目录树对象
    /// </summary>
    /// <param name="node"></param>
    /// <returns></returns>
    private Nature.Common.Json.JsonObject GetJsonNode(XmlNode node)
    {
        Nature.Common.Json.JsonObject json = new Nature.Common.Json.JsonObject();
        if (node.Attributes.GetNamedItem("name") != null)
        {
            json.setAttribute("text", node.Attributes["name"].Value.ToString());
        }
        else
        {
            int Contentid = Convert.ToInt32(node.Attributes["ID"].Value);
            Model.CONTENT content = BLL.CONTENTManager.GetContentByID(Contentid);
            json.setAttribute("text", content.Name);
        }

        json.setAttribute("id", "content-" + node.Attributes["ID"].Value.ToString());
        json.setAttribute("level", Nature.BLL.CONTENTManager.GetContentByID(Convert.ToInt32(node.Attributes["ID"].Value)).Level);
        if (node.HasChildNodes)
        {
            json.setAttribute("leaf", false);
            json.setAttribute("expanded", true);
            List<Nature.Common.Json.JsonObject> childNodes = new List<Nature.Common.Json.JsonObject>();
            foreach (XmlNode cn in node.ChildNodes)
            {
                childNodes.Add(GetJsonNode(cn));
            }
            json.setAttribute("children", childNodes.ToArray());
        }
        else
        {
            json.setAttribute("leaf", true);
            json.setAttribute("expanded", false);
        }

        return json;
    }

    /// <summary>
    /// 获取科目自定义属性
    /// </summary>
    /// <param name="partitionID"></param>
    /// <returns></returns>
    [WebMethod(EnableSession = true)]
    public string GetFeaturePartitionExt(string userName, String password, int partitionID)
    {
        int userID = BLL.USERManager.getUserID(userName, password);
        if (userID > 0)
        {
            return Nature.BLL.FEATUREPARTITIONManager.GetFeaturePartitons(partitionID).ExtProperties;
        }
        else
        {
            throw new Exception("用户名密码不正确，请重新连接！");
        }
    }


    private static readonly object libraryFileLock = new object();

    [WebMethod(EnableSession =true)]
    public string getLibraryUrl(int contentID)
    {
        string rootPath = System.Web.HttpContext.Current.Server.MapPath("~");
        string bgFilePath = System.IO.Path.Combine(rootPath, "Customization\\libraryShow.html");
        Model.Library library = Nature.BLL.LibraryManager.GetLibraryByContentID(contentID);
        string photoText = string.Empty;
        if (library!=null)
        {
            photoText = Contentformat(library.Content);
        }
        lock (libraryFileLock)
        {
        using (System.IO.StreamWriter aStreamWriter = new System.IO.StreamWriter(bgFilePath, false))
        {
            aStreamWriter.WriteLine("<!DOCTYPE html PUBLIC \"-//W3C//DTD XHTML 1.0 Transitional//EN\" \"http://www.w3.org/TR/xhtml1/DTD/xhtml1-transitional.dtd\">");
            aStreamWriter.WriteLine("<html xmlns=\"http://www.w3.org/1999/xhtml\">");
            aStreamWriter.WriteLine("<head>");
            aStreamWriter.WriteLine("<meta http-equiv=\"Content-Type\" content=\"text/html; charset=UTF-8\" />");
            aStreamWriter.WriteLine("<title>文库 </title>");
            aStreamWriter.WriteLine("</head>");
            aStreamWriter.WriteLine("<body>");
            aStreamWriter.WriteLine(photoText);
            aStreamWriter.WriteLine("</body>");
            aStreamWriter.WriteLine("</html>");
            aStreamWriter.Close();
        }
        }
        return "Customization//libraryShow.html";
    }

    /// <summary>
    /// 获取 contentLibrary
    /// </summary>
    /// <param name="contentID"></param>
    /// <returns></returns>
    [WebMethod(EnableSession = true)]
    public string GetLibraryByContentID(int contentID)
    {
        Model.Library library = Nature.BLL.LibraryManager.GetLibraryByContentID(contentID);
        string content = string.Empty;
        if (library != null)
        {
            content = Contentformat(library.Content);
        }


            return content;
    }

    [WebMethod(EnableSession = true)]
    public string getResources(int contentID)
    {
        List<Model.ResourcesRecord> fileList = Nature.BLL.ResourcesRecordManager.GetFileListByContentID(contentID);
        string result = string.Empty;
        foreach (var file in fileList)
        {
            result += file.Fspath + "." + file.Extension+",";
        }
        result = result.TrimEnd(',');
        return result;
    }
    DataTable resourcesdt = null;
    DataTable librarydt = null;
    [WebMethod(EnableSession = true)]
    public bool updateStudyRecord(int contentID, int userID, int sec, int type)
    {
        if (userID == 0 || (userID != LoginChecker.GetUserID() && userID != Convert.ToInt32(Context.Session["UserID"])))
        {
            return false;
        }
        if (type==0)//文库
        {
            if (librarydt==null)
            {
                librarydt = Nature.BLL.LibraryManager.getAllContentLibrary();
            }
                DataRow[] drs = librarydt.Select("contentid="+contentID);
            if (drs.Length>0)
            {
                int libraryid = Convert.ToInt32(drs[0]["libraryid"].ToString());
                Nature.BLL.LibraryBrowseRecordManager.updateLibraryDuring(userID, libraryid, sec);
                Nature.BLL.LibraryBrowseRecordManager.updateLibraryBrowses(userID, libraryid);
            }
            
        }
        else
        {
            if (resourcesdt == null)
            {
                resourcesdt = Nature.BLL.ResourcesRecordManager.getAllContentResources();
            }
            DataRow[] drs = resourcesdt.Select("contentid=" + contentID);
            foreach (DataRow dr in drs)
            {
                int fileid = Convert.ToInt32(dr["fileid"]);
                Nature.BLL.CoursewareBrowseRecordManager.updateCoursewareBrowseDuring(userID, fileid, sec / drs.Length);
                Nature.BLL.CoursewareBrowseRecordManager.updateCoursewareBrowses(userID, fileid);

            }
        }

        return true;

    }


    //获取base64字符串
    private static string Contentformat(string strText)
    {
        StringBuilder sb = new StringBuilder();
        strText = strText.Replace("&lt;", "<");
        strText = strText.Replace("&gt;", ">");
        System.Text.RegularExpressions.Regex imgRegex = new System.Text.RegularExpressions.Regex(@"<img\b[^<>]*?\bsrc[\s\t\r\n]*=[\s\t\r\n]*[""']?[\s\t\r\n]*(?<imgUrl>[^\s\t\r\n""'<>]*)[^<>]*?/?[\s\t\r\n]*>", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
        System.Text.RegularExpressions.MatchCollection matches = imgRegex.Matches(strText);
        if (matches.Count == 0)
        {
            return strText;
        }
        else
        {
            int prePos = 0;
            foreach (System.Text.RegularExpressions.Match m in matches)
            {
                int imgPos = m.Groups["imgUrl"].Index;
                sb.Append(strText.Substring(prePos, imgPos - prePos));
                string midFile = System.Web.HttpContext.Current.Server.MapPath("~/FileSystem/41/") + m.Groups["imgUrl"].Value;
                if (System.IO.File.Exists(midFile))
                {
                    string base64 = Convert.ToBase64String(System.IO.File.ReadAllBytes(midFile));
                    var imgSrc = "data:image/png;base64," + base64;
                    sb.Append(imgSrc);
                    int begin = m.Groups["imgUrl"].Index + m.Groups["imgUrl"].Length;
                    int end = m.Index + m.Length;
                    sb.Append(strText.Substring(begin, (end - begin)));
                    prePos = end;
                }
                else
                {
                    sb.Append(strText.Substring(imgPos, m.Index + m.Length - imgPos));
                    prePos = m.Index + m.Length;
                }
            }
            sb.Append(strText.Substring(prePos));
            return sb.ToString();
        }
    }
}
