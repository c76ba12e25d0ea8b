/*
 * Exposes exam-server coordination as an ASMX web service: it relays exam start, end, time and
 * student-control commands to ExamCommunicationManager and ExamControlManager, and exchanges exam
 * data as XML strings. Read methods load one model or list from a manager, serialize it with
 * XmlSerializer into a StringBuilder and return the text. Upload methods take that same XML shape
 * back, deserialize it and hand the model to a manager to insert or update. Several methods read
 * the ServerMode app setting, and when it equals "slave" they skip the database path. In that case
 * they either clear a per-arrangement cache entry or return early or empty. The service keeps no
 * instance state, so each web method stands alone.
 */
using System;
using System.Configuration;
using System.Xml.Linq;
using System.Web;
using System.Web.Caching;
using System.Web.Services;
using System.Web.Services.Protocols;
using Nature.BLL;
using Nature.Model;
using Nature.DAL;
using System.Collections.Generic;
using Nature.Common;
using System.Xml.Serialization;
using System.IO;
using System.Text;

using System.Xml;

/// <summary>
/// ServerConfigService 的摘要说明
/// </summary>
[WebService(Namespace = "http://tempuri.org/")]
[WebServiceBinding(ConformsTo = System.Web.Services.WsiProfiles.BasicProfile1_1)]
public class ServerConfigService : System.Web.Services.WebService
{
    public ServerConfigService()
    {
    }

    [WebMethod]
    public string HelloWorld()
    {
        return "Hello World";
    }

    [WebMethod]
    public bool GetServerConnection(string serveraddr)
    {
        // Nothing is connected here: the address is stored under the "ServerURL" config key, and
        // the returned bool is the result of that save.
        return ConfigManager.SaveConfig("ServerURL", serveraddr);
    }

    [WebMethod]
    public void updateArrangeExamBeginTime(int teacherid, int arrangeID, string position, DateTime now)
    {
        // The web method takes arrangeID before position, but the manager receives position before
        // arrangeID; keep this order when changing either signature.
        ExamCommunicationManager.StartTestNow(teacherid, position, arrangeID, now);
    }

    [WebMethod]
    public void updateArrangeExamEndTime(int teacherid, int arrangeID, string position)
    {
        ExamCommunicationManager.EndTestNow(teacherid, position, arrangeID);
    }

    [WebMethod]
    public void updateArrangeTotalTime(int teacherid, string position, int arrangeID, int minute)
    {
        // The minute count is passed through unchanged; any range check belongs to the manager.
        ExamCommunicationManager.AddPaperTimeAllocated(teacherid, position, arrangeID, minute);
    }

    [WebMethod]
    public bool addTimeForStudents(int teacherid, string position, int arrangeID, string userNames, int times)
    {
        // userNames is one string passed through as-is, so its separator format is whatever
        // ExamControlManager expects.
        return ExamControlManager.AddStudentExamTime(teacherid, position, arrangeID, userNames, times);
    }

    [WebMethod]
    public void updateStudentStartExam(int eventID, string eventType, string responseExt)
    {
        ExamControlManager.UpdateExamMessageResponseExt(eventID, eventType, responseExt);
    }

    [WebMethod]
    public void forceEndExam(int teacherid, string position, int arrangeID, string userNames)
    {
        ExamControlManager.ForceCommitTest(teacherid, position, arrangeID, userNames);
    }

    [WebMethod]
    public void sendMessage(int teacherid, string position, int arrangeID, string userNames, string msg)
    {
        ExamControlManager.SendMessage(teacherid, position, arrangeID, userNames, msg);
    }

    [WebMethod]
    public void allowAllLogins(int arrangeID, string eventType, string responseExt)
    {
        // The comparison is ordinal and case-sensitive, so a missing setting (null), "Slave" or
        // any other value takes the else branch and updates the database.
        string mode = ConfigurationManager.AppSettings["ServerMode"];
        if ("slave".Equals(mode))
        {
            // On a slave only the cached messages for this arrangement are dropped, e.g. key
            // "ExamMessage_42", so the next read reloads them; eventType and responseExt are
            // ignored on this path.
            HttpRuntime.Cache.Remove("ExamMessage_" + arrangeID);
        }
        else
            ExamControlManager.UpdateAllExamMessageResponseExt(arrangeID, eventType, responseExt);
    }

    [WebMethod]
    public void allowAllPositions(int arrangeID, string eventType, string responseExt)
    {
        string mode = ConfigurationManager.AppSettings["ServerMode"];
        if ("slave".Equals(mode))
        {
            // The body is identical to allowAllLogins: on a slave the same "ExamMessage_" +
            // arrangeID cache entry is removed.
            HttpRuntime.Cache.Remove("ExamMessage_" + arrangeID);
        }
        else
            ExamControlManager.UpdateAllExamMessageResponseExt(arrangeID, eventType, responseExt);
    }

    [WebMethod]
    public void updateStudentPosition(int eventID, string eventType, string responseExt)
    {
        string mode = ConfigurationManager.AppSettings["ServerMode"];
        if ("slave".Equals(mode))
        {
            // On a slave the update is dropped silently, and unlike the two allow-all methods no
            // cache entry is cleared.
            return;
        }
        else
            ExamControlManager.UpdateExamMessageResponseExt(eventID, eventType, responseExt);
    }

    [WebMethod]
    public string GetAnswer(int paperID, string userName)
    {
        try
        {
            // The stored sheet is used as-is when it exists and has non-empty Results; otherwise
            // the results are rebuilt below.
            Answersheet ansSheet = AnswerSheetManager.GetAnswerSheet(paperID, userName);
            if (ansSheet == null || string.IsNullOrEmpty(ansSheet.Results))
            {
                // The fallback looks up the numeric user id from the name, because TestController
                // works with ids, not names.
                int userid = USERManager.GetUserByName(userName).UserID;
                string results = TestController.GetAnswerSheetResults(Convert.ToInt32(paperID), userid);
                if (ansSheet == null)
                {
                    // When no row exists, a new sheet is built with only PaperID, StudentId and
                    // Results; it is serialized for the caller but not saved here.
                    ansSheet = new Answersheet();
                    ansSheet.PaperID = paperID;
                    ansSheet.StudentId = userName;
                }
                ansSheet.Results = results;
            }
            XmlSerializer xmlserializer = new System.Xml.Serialization.XmlSerializer(typeof(Answersheet));
            StringBuilder sb = new StringBuilder();
            StringWriter sw = new StringWriter(sb);
            xmlserializer.Serialize(sw, ansSheet);
            sw.Close();
            return sb.ToString();
        }
        catch (Exception ex)
        {
            // The error is logged with message and stack trace and then rethrown, so the SOAP
            // caller receives a fault instead of a string.
            Logger.Log(Logger.LEVEL.ERROR, "Service.GetAnswer", "取学生答案信息出错，" + ex.Message + ex.StackTrace);
            throw ex;
        }
    }

    /// <summary>
    /// 调整服务器时间
    /// </summary>
    /// <param name="time"></param>
    [WebMethod]
    public void SetSystemTime(DateTime time)
    {

        // The requested time is passed straight to ModifySystemTime.setTime; no conversion or
        // check is done here.
        ModifySystemTime m = new ModifySystemTime();

        m.setTime(time);
    }

    /// <summary>
    /// 获取服务器剩余可用容量
    /// </summary>
    [WebMethod]
    public int GetServerCapaCity(int TestArrangeID, int paperID)
    {

        // The web method takes (TestArrangeID, paperID), but the manager is called with (paperID,
        // TestArrangeID).
        return ExamCommunicationManager.GetServerCapacity(paperID, TestArrangeID);
    }

    /// <summary>
    /// 获取单张试卷的框架信息
    /// </summary>
    /// <param name="PaperID"></param>
    /// <returns></returns>
    [WebMethod]
    public string GetPaperDesignInfo(int PaperID)
    {
        // This takes two lookups: the paper is loaded by id, then its design is loaded again
        // through PAPERDESIGNManager by PaperDesignID.
        PAPERDESIGN pDesign = PAPERDESIGNManager.GetPaperDesign(PaperManager.GetPaper(PaperID).PaperDesign.PaperDesignID);
        StringBuilder sb = new StringBuilder();
        XmlSerializer xmlserializer = new System.Xml.Serialization.XmlSerializer(typeof(PAPERDESIGN));
        StringWriter sw = new StringWriter(sb);
        xmlserializer.Serialize(sw, pDesign);
        sw.Close();
        return sb.ToString();
    }

    /// <summary>
    /// 上传单张试卷轨迹
    /// </summary>
    /// <param name="SheetXml"></param>
    /// <returns></returns>
    [WebMethod]
    public bool UpdateAnswersheetInfo(string SheetXml)
    {
        // SheetXml must have the XmlSerializer shape of Answersheet, as produced by GetAnswer;
        // malformed XML makes Deserialize throw InvalidOperationException.
        StringReader sr = new StringReader(SheetXml.ToString());
        XmlSerializer createSer = new System.Xml.Serialization.XmlSerializer(typeof(Answersheet));
        Answersheet model = (Answersheet)createSer.Deserialize(sr);


        //只支持单文件单次上传，多次上传多文件由调用者循环控制
        sr.Close();

        //存在则更新，不存在则新增
        if (ExamCommunicationManager.isAnswersheet(model.PaperID, model.StudentId))
        {
            // The (PaperID, StudentId) pair decides the path: existing rows are modified through
            // AnswerSheetManager, new ones are inserted through ExamCommunicationManager.
            return AnswerSheetManager.ModifyAnswerSheet(model);
        }
        else
        {
            return ExamCommunicationManager.AddAnswerSheet(model);
        }

    }

    [WebMethod]//获取单张试卷主信息
    public string GetPaperInfo(int paperID)
    {

        PAPER paper = PaperManager.GetPaper(paperID);

        XmlSerializer xmlserializer = new System.Xml.Serialization.XmlSerializer(typeof(PAPER));
        StringBuilder sb = new StringBuilder();
        StringWriter sw = new StringWriter(sb);
        xmlserializer.Serialize(sw, paper);
        sw.Close();
        return sb.ToString();
    }

    [WebMethod]//获取单场考试安排信息
    public string GetTestArrangeInfo(int TestArrangeID)
    {

        TestArrange testArrange = TestArrangeManager.GetTestArrangeByID(TestArrangeID);

        XmlSerializer xmlserializer = new System.Xml.Serialization.XmlSerializer(typeof(TestArrange));
        StringBuilder sb = new StringBuilder();
        StringWriter sw = new StringWriter(sb);
        xmlserializer.Serialize(sw, testArrange);
        sw.Close();
        return sb.ToString();
    }
    [WebMethod]//获取单场考试学生记录
    public string GetTestStudentInfo(int arrangeID, int studentUserID)
    {

        // The record is keyed by arrangement and the student's numeric user id, not the user name.
        TestStudent ts = TestPaperStudents.GetTestStudent(arrangeID, studentUserID);

        XmlSerializer xmlserializer = new System.Xml.Serialization.XmlSerializer(typeof(TestStudent));
        StringBuilder sb = new StringBuilder();
        StringWriter sw = new StringWriter(sb);
        xmlserializer.Serialize(sw, ts);
        sw.Close();
        return sb.ToString();
    }

    [WebMethod]//上传单场考试学生记录
    public bool UpdateTestStudentInfo(string tsXml)
    {
        // This is the reverse of GetTestStudentInfo: the XML is expected in the TestStudent shape
        // that method returns.
        StringReader sr = new StringReader(tsXml.ToString());
        XmlSerializer createSer = new System.Xml.Serialization.XmlSerializer(typeof(TestStudent));
        TestStudent model = (TestStudent)createSer.Deserialize(sr);
        sr.Close();
        return ExamCommunicationManager.UpdateStudentInfo(model);
    }

    [WebMethod]
    public string GetTestSettingInfo(int paperID)
    {
        TestSetting testSetting = TestSettingManager.GetTestSetting(paperID);

        XmlSerializer xmlserializer = new System.Xml.Serialization.XmlSerializer(typeof(TestSetting));
        StringBuilder sb = new StringBuilder();
        StringWriter sw = new StringWriter(sb);
        xmlserializer.Serialize(sw, testSetting);
        sw.Close();
        return sb.ToString();
    }
    [WebMethod]
    public string GetUserInfo(int userID)
    {
        USERINFO user = USERManager.GetUserById(userID);

        XmlSerializer xmlserializer = new System.Xml.Serialization.XmlSerializer(typeof(USERINFO));
        StringBuilder sb = new StringBuilder();
        StringWriter sw = new StringWriter(sb);
        xmlserializer.Serialize(sw, user);
        sw.Close();
        return sb.ToString();
    }
    [WebMethod]
    public string GetExamMessage(int testarrangeID, int userID)
    {
        ExamMessage em = ExamCommunicationManager.GetExamMessage(testarrangeID, userID);
        // A missing message is reported as the literal string "NULL", so callers must compare
        // against that text rather than expect empty or XML.
        if (em == null) { return "NULL"; }

        XmlSerializer xmlserializer = new System.Xml.Serialization.XmlSerializer(typeof(ExamMessage));
        StringBuilder sb = new StringBuilder();
        StringWriter sw = new StringWriter(sb);
        xmlserializer.Serialize(sw, em);
        sw.Close();
        return sb.ToString();
    }

    [WebMethod]//获取学生所属服务器
    public string GetsubServerName(int paperID, int arrangeID, int userID)
    {

        // The server name comes straight from the manager with no ServerMode check.
        return ExamCommunicationManager.GetStudentServerName(paperID, arrangeID, userID);
    }

    [WebMethod]
    public string GetAnswerSheetList(int paperID)
    {
        try
        {
            // Only a non-slave server serves the list; a slave answers with an empty string.
            string mode = ConfigurationManager.AppSettings["ServerMode"];
            if ("slave".Equals(mode))
            {
                return "";
            }

            List<Answersheet> list = ExamCommunicationManager.GetsheetList(paperID);

            // The sheets are copied into AnswersheetRoot so XmlSerializer writes a single root
            // element that wraps the whole list.
            AnswersheetRoot answerSheetRoot = new AnswersheetRoot();

            foreach (Answersheet s in list)
            {
                answerSheetRoot.AnswersheetList.Add(s);
            }

            XmlSerializer xmlserializer = new XmlSerializer(typeof(AnswersheetRoot));
            StringBuilder sb = new StringBuilder();
            StringWriter sw = new StringWriter(sb);
            xmlserializer.Serialize(sw, answerSheetRoot);
            sw.Close();
            return sb.ToString();
        }
        catch (Exception ex)
        {
            Logger.Log(Logger.LEVEL.ERROR, "ServerConfigService.GetAnswerSheetList", ex.Message + ex.StackTrace);
            // On failure the stack trace text itself is the return value. Callers get XML (which
            // starts with an "<?xml" declaration), an empty string, or this trace.
            return ex.StackTrace;
        }
    }

    [WebMethod]
    public string GetTestStudentList(int paperID)
    {
        // Unlike GetAnswerSheetList, there is no ServerMode check here, so slaves also answer.
        List<TestStudent> list = ExamCommunicationManager.GetTestStudentList(paperID);

        TestStudentRoot tsRoot = new TestStudentRoot();

        foreach (TestStudent ts in list)
        {
            tsRoot.TestStudentList.Add(ts);
        }

        XmlSerializer xmlserializer = new XmlSerializer(typeof(TestStudentRoot));
        StringBuilder sb = new StringBuilder();
        StringWriter sw = new StringWriter(sb);
        xmlserializer.Serialize(sw, tsRoot);
        sw.Close();
        return sb.ToString();
    }
    [WebMethod]//获取考试场次所属的Exam_Log列表
    public string GetExamlogList(int testArrangeID)
    {

        // Logs are selected by arrangement id and wrapped in ExamlogRoot for the same single-root
        // serialization.
        List<ExamLog> list = ExamLogService.GetExamLogsByArrangeID(testArrangeID);

        ExamlogRoot examlogRoot = new ExamlogRoot();

        foreach (ExamLog l in list)
        {
            examlogRoot.ExamLogList.Add(l);
        }

        XmlSerializer xmlserializer = new XmlSerializer(typeof(ExamlogRoot));
        StringBuilder sb = new StringBuilder();
        StringWriter sw = new StringWriter(sb);
        xmlserializer.Serialize(sw, examlogRoot);
        sw.Close();
        return sb.ToString();
    }

    [WebMethod]
    public bool DelAnswerSheet(int paperID, string studentid)
    {
        // The sheet is identified by paper id and the student's name string, matching
        // Answersheet.StudentId.
        return ExamCommunicationManager.DelAnswerSheet(paperID, studentid);
    }

    [WebMethod]//删除单场考试考场记录
    public bool DelTestStudent(int testarrangeID, int userID)
    {
        // The row is deleted through TestPaperStudents by arrangement and numeric user id.
        return TestPaperStudents.DeleteStudent(testarrangeID, userID);
    }

    [WebMethod]//删除单场考试exam_log记录
    public bool DelExamlog(int testarrangeID)
    {
        // All exam log rows for the arrangement are removed in one call.
        return ExamCommunicationManager.DelExamlog(testarrangeID);
    }
}
