/*
 * Copies exam data for a paper or test arrangement from configured remote exam servers into the
 * local database, then asks each server to delete what it handed over. Every method reads
 * ServerConfigManager's list and points one ServerConfigService proxy at each chosen server by
 * rewriting its Url. Each downloads XML lists, deserializes them with XmlSerializer, and stores
 * each record through the local managers. Only RecoverExamData filters servers by Type, logs
 * per-server failures, and fetches per-question answers over HTTP. The other three filter by
 * Enabled, Status and CapaCity and let exceptions escape.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Nature.DAL;
using Nature.BLL;
using Nature.Model;
using Nature.Common;
using System.IO;
using System.Xml.Serialization;
using Newtonsoft.Json;
using Nature.Common.Json;
using Nature.Model.Test;

/// <summary>
///DateRecover 的摘要说明
/// </summary>
public class DateRecover
{
    public DateRecover()
    {
    }

    private string answersheet = "";
    private string canEdit = "";

    // ========================下面的为新的方式，通过调用子服务器的CommonService/ServerConfigService.asmx进行交互================================
    #region

    //回收paperid试卷的考试数据

    /// <summary>
    /// 试卷回收处理
    /// 该方法执行过程出现异常纪录日志进行内部处理
    /// </summary>
    /// <param name="paperID">试卷ID</param>
    /// <returns>执行成功或失败</returns>
    [Obsolete]
    public bool RecoverExamData(int paperID)
    {
        // The outer catch only logs, so the method still reaches return true after a failure. It
        // returns false only when the IsRecoverDataFormMultiServer setting turns recovery off.
        try
        {
            Logger.Log(Logger.LEVEL.DEBUG, "RecoverExamData调试", "开始");
            bool isRecoverDataFormMultiServer = ConfigManager.Convert2Boolean(ConfigManager.GetConfig("IsRecoverDataFormMultiServer"), true);
            if (!isRecoverDataFormMultiServer)
            {
                Logger.Log(Logger.LEVEL.DEBUG, "RecoverExamData调试", "IsRecoverDataFormMultiServer=false");
                return false;
            }
            List<ServerConfig> serverConfigList = ServerConfigManager.GetServerConfig();

            Logger.Log(Logger.LEVEL.DEBUG, "RecoverExamData调试", "serverConfigList.Count:" + serverConfigList.Count);
            // 考试数据通讯接口
            WebReference.ServerConfigService sv = new WebReference.ServerConfigService();

            foreach (ServerConfig svConfig in serverConfigList)
            {
                Logger.Log(Logger.LEVEL.DEBUG, "RecoverExamData调试", "开始处理" + svConfig.Url);
                // Servers typed "slave" or "master" are skipped, so only other types with Status
                // "1" are queried.
                if (svConfig.Type == "slave" || svConfig.Type == "master")
                {
                    continue;

                }
                // 如果服务器具备访学服务器
                if (svConfig.Status.Equals("1"))
                {


                    Logger.Log(Logger.LEVEL.DEBUG, "RecoverExamData调试", "准备回收" + svConfig.Url);
                    // 动态产生访问的Url
                    sv.Url = svConfig.Url + "/CommonService/ServerConfigService.asmx";

                    // 获取xml
                    DateTime queryTime = DateTime.Now;
                    string sheetXml = "";
                    // A failed download is logged and the loop moves on to the next server instead
                    // of aborting the whole recovery.
                    try
                    {
                        sheetXml = sv.GetAnswerSheetList(paperID);// 获取所有的答题卡

                        Logger.Log(Logger.LEVEL.DEBUG, "RecoverExamData调试", "回收结果.......");
                    }
                    catch (Exception ex)
                    {
                        Logger.Log(Logger.LEVEL.ERROR, "error", ex.Message + ex.StackTrace);
                        continue;

                    }

                    // An empty reply means this server has nothing for the paper.
                    if (string.IsNullOrEmpty(sheetXml))
                    {
                        Logger.Log(Logger.LEVEL.DEBUG, "RecoverExamData调试", "回收失败sheetXml is null");
                        continue;
                    }
                    // 解析成答题卡对象
                    StringReader sr = new StringReader(sheetXml.ToString());
                    XmlSerializer xs = new XmlSerializer(typeof(AnswersheetRoot));
                    // The AnswersheetList of the deserialized root holds the sheets that the
                    // remote server returned for this paper.
                    AnswersheetRoot sheetRoot = (AnswersheetRoot)xs.Deserialize(sr);
                    sr.Close();
                    List<Answersheet> sheets = sheetRoot.AnswersheetList;
                    Logger.Log(Logger.LEVEL.DEBUG, "RecoverExamData调试", "成功回收答案数量" + sheets.Count);
                    // 回收每个人的数据
                    foreach (Answersheet sheet in sheets)
                    {
                        // 获取用户在本服务器的id

                        USERINFO user = ExamCommunicationManager.GetUserinfoByName(sheet.StudentId);
                        // The remote StudentId is matched to a local user by name. Sheets without
                        // a match are logged and skipped, so nothing is written for them.
                        if (user == null)
                        {
                            Logger.Log(Logger.LEVEL.ERROR, "RecoverExamData", "主服务器上找不到用户" + sheet.StudentId);
                            continue;
                        }

                        // The student name on the sheet is replaced by the local user's
                        // ChineseName before any save.
                        sheet.StudentName = user.ChineseName;
                        // 检查用户的是否安排了该次考试，避免有人搞鬼
                        TestStudent testStudent = TestPaperStudents.GetTestStudentByPaperID(paperID, user.UserID);

                        // A sheet is kept only if the student has a local arrangement for this
                        // paper. Otherwise it is logged and skipped, and the remote copy is left
                        // untouched.
                        if (testStudent == null)
                        {
                            Logger.Log(Logger.LEVEL.ERROR, "RecoverExamData", "回收试卷：[" + paperID + "]，子服务器" + sv.Url + "上的学员[" + sheet.StudentId + "]在主服务器未安排考试.");
                            continue;
                        }

                        // 获得正确的试卷安排ID和学员id，并解析成一个学员状态对象
                        string stuXml = sv.GetTestStudentInfo(testStudent.TestArrangeID, user.UserID);
                        // The remote state is requested with the local TestArrangeID and UserID,
                        // then deserialized into a TestStudent.
                        StringReader studentReader = new StringReader(stuXml.ToString());
                        XmlSerializer studentSerializer = new XmlSerializer(typeof(TestStudent));
                        TestStudent stu = (TestStudent)studentSerializer.Deserialize(studentReader);
                        sr.Close();

                        if (stu == null)
                        {
                            Logger.Log(Logger.LEVEL.ERROR, "RecoverExamData", "回收试卷：[" + paperID + "]，子服务器上未能获得学生的TestStudent信息,arrangeID:" + testStudent.TestArrangeID + ",userID" + user.UserID);
                            continue;
                        }
                        // ServerName records the remote server's URL on the state object before it
                        // may be saved.
                        stu.ServerName = svConfig.Url;  //临时增加考试点信息

                        // 确认主服务器上不存在该成绩记录，就写入。
                        bool isExist = ExamCommunicationManager.isAnswersheet(paperID, sheet.StudentId);

                        // With no local sheet for this paper and student, the sheet is added as
                        // new. Otherwise the else branch passes it to SaveAnswerSheet_History and
                        // leaves the existing record as it is.
                        if (!isExist)
                        {
                            AnswerSheetManager.AddAnswerSheet(sheet);

                            // Remote state is copied into the local record only when no local
                            // BeginTime exists and the remote Status is set and differs from "未登录"
                            // (not logged in).
                            if (!testStudent.BeginTime.HasValue)
                            {
                                if (!string.IsNullOrEmpty(stu.Status) && !stu.Status.Equals("未登录"))
                                {
                                    // 更新考试信息子服务器的TestStudent,记录开始考试时间，登录ip等，主服务器上应该与子服务器考试无关
                                    ExamCommunicationManager.UpdateStudentInfo(stu);
                                }
                            }

                            // 删除子服务器的数据，给子服务器返回一个标识
                            if (stu != null && stu.CommitStatus > 0)
                            {
                                // The remote delete is requested only when CommitStatus is above
                                // zero. A failed delete is logged and the student loop continues.
                                try
                                {
                                    sv.DelAnswerSheet(sheet.PaperID, sheet.StudentId);
                                }
                                catch (Exception ex)
                                {
                                    Logger.Log(Logger.LEVEL.DEBUG, "DateRecover.RecoverExamData", "调用DelAnswerSheet执行失败！paperID:" + sheet.PaperID + ",studentID:" + sheet.StudentId + "错误：" + ex.Message + ex.StackTrace);
                                }
                                Logger.Log(Logger.LEVEL.DEBUG, "DateRecover.RecoverExamData", "paperID:" + sheet.PaperID + ",studentID:" + sheet.StudentId + ",score:" + sheet.Score + "学生成绩已回收，删除子服务器数据。");
                            }

                            // 保存每道题的用户答案
                            try
                            {
                                // Per-question answers come from the remote MultiServer.aspx with
                                // action GetTestResults, sent with this server's serial number and
                                // the MasterServerTOKEN setting. The reply's "data" field is
                                // decoded from Base64, decompressed by Util.UnCompress into JSON
                                // for a list of AnswerCache, and saved. A failure here is logged
                                // and does not undo the sheet added above.
                                Dictionary<string, string> postValues = new Dictionary<string, string>();
                                postValues.Add("action", "GetTestResults");
                                postValues.Add("paperID", paperID.ToString());
                                postValues.Add("studentUserID", user.UserID.ToString());
                                postValues.Add("serversn", BLLUtil.GetServerSN());
                                postValues.Add("token", ConfigManager.GetConfig("MasterServerTOKEN"));
                                string responseText = HttpUtil.Post(svConfig.Url + "/CommonService/MultiServer.aspx", postValues);

                                JsonObject resultJson = JsonTextParser.ParseText(responseText) as JsonObject;
                                
                                string base64EncodedStr = resultJson.getAttribute("data").ToString();

                     
                                string compressedString = Util.UnCompress(Convert.FromBase64String(base64EncodedStr));

                                List<AnswerCache> answerCaches = JsonConvert.DeserializeObject<List<AnswerCache>>(compressedString);
                                Logger.Log(Logger.LEVEL.DEBUG, "DateRecover.RecoverExamData", "GetTestResults:list.Count: " + answerCaches.Count);
                                AnswerSheetService.SaveTestResults(answerCaches);
                            
                            }
                            catch (Exception ex)
                            {
                                Logger.Log(Logger.LEVEL.ERROR, "RecoverExamData->GetTestResults", "异常：" + ex.Message+ex.StackTrace);
                            }

                            // 分数回收成功日志
                            Logger.Log(Logger.LEVEL.ERROR, "DataRecover.RecoverExamData", "从子服务器" + svConfig.Url + "回收考试数据。paperID:" + paperID + "," + user.Name + "成绩：" + sheet.Score);
                        }
                        // 如果存在则删除子函数的值
                        else
                        {
                            // A local sheet already exists, so this copy and the remote student
                            // state go to the history store.
                            AnswerSheetService.SaveAnswerSheet_History(stu, sheet);

                            // The same delete rule as the new-sheet branch applies: CommitStatus
                            // above zero, and a failed call is only logged.
                            if (stu != null && stu.CommitStatus > 0)
                            {
                                try
                                {
                                    sv.DelAnswerSheet(sheet.PaperID, sheet.StudentId);
                                }
                                catch (Exception ex)
                                {
                                    Logger.Log(Logger.LEVEL.DEBUG, "DateRecover.RecoverExamData", "调用DelAnswerSheet执行失败！paperID:" + sheet.PaperID + ",studentID:" + sheet.StudentId + "错误：" + ex.Message + ex.StackTrace);
                                }
                                Logger.Log(Logger.LEVEL.DEBUG, "DateRecover.RecoverExamData", "paperID:" + sheet.PaperID + ",studentID:" + sheet.StudentId + ",score:" + sheet.Score + "学生成绩已回收，删除子服务器数据。");
                            }

                            Logger.Log(Logger.LEVEL.ERROR, "DataRecover.RecoverExamData", "主服务器已经存在成绩记录，写入到Answersheet_History中。子服务器:" +
                                svConfig.Url + ",paperID:" + paperID + ",学员:" + sheet.StudentId + ",成绩:" + sheet.Score);
                        }
                    }
                }
            }
        }
        catch (Exception e)
        {
            Logger.Log(Logger.LEVEL.ERROR, "RecoverExamData", "多服务器考试数据回收时发生异常，" + e.Message + e.StackTrace);
        }

        return true;
    }
    #endregion


    //========================上面的为新的方式，通过调用子服务器的CommonService/ServerConfigService.asmx进行交互================================







    /// <summary>
    /// 回收试卷成绩的考试数据库
    /// </summary>
    /// <param name="id"></param>
    [Obsolete]
    public void AnswersheetRecover(int paperID)
    {
        // For each enabled server with Status "1" and positive CapaCity, every remote sheet is
        // either inserted or overwrites the local one through ModifyAnswerSheet. Unlike
        // RecoverExamData, the sheet is written before the user and arrangement checks, and no
        // exception is caught, so one failing server stops the remaining ones.
        List<ServerConfig> serverConfigs = ServerConfigManager.GetServerConfig();

        // 访问用户答题信息的服务
        WebReference.ServerConfigService sv = new WebReference.ServerConfigService();

        foreach (ServerConfig svConfig in serverConfigs)
        {
            if (svConfig.Enabled > 0 && svConfig.Status.Equals("1") && svConfig.CapaCity > 0)
            {
                // 动态产生访问的Url
                sv.Url = svConfig.Url + "/CommonService/ServerConfigService.asmx";

                // 获取xml
                string sheetXml = sv.GetAnswerSheetList(paperID);// 获取所有的答题卡

                // 解析成答题卡对象
                StringReader sr = new StringReader(sheetXml.ToString());
                XmlSerializer xs = new XmlSerializer(typeof(AnswersheetRoot));
                AnswersheetRoot sheetRoot = (AnswersheetRoot)xs.Deserialize(sr);
                sr.Close();
                List<Answersheet> sheets = sheetRoot.AnswersheetList;
                // 回收每个人的数据
                foreach (Answersheet sheet in sheets)
                {
                    bool isExist = ExamCommunicationManager.isAnswersheet(paperID, sheet.StudentId);
                    if (!isExist)
                    {
                        ExamCommunicationManager.AddAnswerSheet(sheet);
                    }
                    else
                    {
                        // 当为修正时间的时候，时间被延长。这个时候要重新写入该试卷
                        AnswerSheetManager.ModifyAnswerSheet(sheet);
                    }

                    // The user and arrangement checks come after the write, so they only decide
                    // whether the remote state is fetched and the remote sheet deleted.
                    USERINFO user = ExamCommunicationManager.GetUserinfoByName(sheet.StudentId);
                    if (user == null)
                    {
                        Logger.Log(Logger.LEVEL.ERROR, "DateRecover.AnswersheetRecover", "主服务器上找不到用户" + sheet.StudentId);
                        continue;
                    }
                    // 检查该学生是否退出考试了
                    TestStudent testStudent = ExamCommunicationManager.GetTestStudent(paperID, user.UserID);
                    // The arrangement comes from ExamCommunicationManager.GetTestStudent, not from
                    // TestPaperStudents as in RecoverExamData.
                    if (testStudent == null)
                    {
                        Logger.Log(Logger.LEVEL.ERROR, "DateRecover.AnswersheetRecover", "回收试卷：[" + paperID + "]，学员[" + sheet.StudentId + "]在主服务器未安排考试.");
                        continue;
                    }

                    // 获得正确的试卷安排ID和学员id，并解析成一个学员状态对象
                    string stuXml = sv.GetTestStudentInfo(testStudent.TestArrangeID, user.UserID);
                    StringReader studentReader = new StringReader(stuXml.ToString());
                    XmlSerializer studentSerializer = new XmlSerializer(typeof(TestStudent));
                    TestStudent stu = (TestStudent)studentSerializer.Deserialize(studentReader);
                    sr.Close();

                    // 如果该次试卷考试已经完成，则删除子函数器的数据
                    if (stu != null && stu.Status.Trim() != "考试中")
                    {
                        // The remote sheet is deleted once the trimmed Status is anything other
                        // than "考试中" (in exam). A student still taking the exam keeps the remote
                        // copy, and it is re-read on the next call.
                        sv.DelAnswerSheet(sheet.PaperID, sheet.StudentId);
                        Logger.Log(Logger.LEVEL.DEBUG, "DateRecover.AnswersheetRecover", "paperID:" + sheet.PaperID + ",studentID:" + sheet.StudentId + ",score:" + sheet.Score + "学生成绩已回收，删除子服务器数据。");
                    }

                }
            }

        }
    }


    /// <summary>
    /// 回收试卷考试的学员状态
    /// </summary>
    /// <param name="paperID"></param>
    [Obsolete]
    public void TestStudentRecover(int paperID)
    {
        // For the same qualifying servers, each remote TestStudent of the paper is written locally
        // through UpdateStudentInfo. The student's state is then fetched again, and the remote
        // record is deleted only when its trimmed Status is "已交卷" (submitted).
        List<ServerConfig> serverConfigs = ServerConfigManager.GetServerConfig();

        // 考试数据通讯接口
        WebReference.ServerConfigService sv = new WebReference.ServerConfigService();

        foreach (ServerConfig svConfig in serverConfigs)
        {
            if (svConfig.Enabled > 0 && svConfig.Status.Equals("1") && svConfig.CapaCity > 0)
            {
                // 动态产生访问的Url
                sv.Url = svConfig.Url + "/CommonService/ServerConfigService.asmx";

                // 获取xml
                string testStudentXml = sv.GetTestStudentList(paperID);
                StringReader sr = new StringReader(testStudentXml.ToString());
                XmlSerializer xs = new XmlSerializer(typeof(TestStudentRoot));
                TestStudentRoot testStudentRoot = (TestStudentRoot)xs.Deserialize(sr);
                sr.Close();
                List<TestStudent> students = testStudentRoot.TestStudentList;

                // 回收每个人的数据
                foreach (TestStudent student in students)
                {
                    // The update comes before the status check, so every listed student is copied
                    // whether or not its remote record is deleted afterwards.
                    ExamCommunicationManager.UpdateStudentInfo(student);

                    // 获得正确的试卷安排ID和学员id，并解析成一个学员状态对象
                    string stuXml = sv.GetTestStudentInfo(student.TestArrangeID, student.StudentUserID);
                    StringReader studentReader = new StringReader(stuXml.ToString());
                    XmlSerializer studentSerializer = new XmlSerializer(typeof(TestStudent));
                    TestStudent stu = (TestStudent)studentSerializer.Deserialize(studentReader);
                    sr.Close();

                    // 如果该次试卷考试已经完成，则删除子函数器的数据
                    if (stu != null && stu.Status.Trim() == "已交卷")
                    {
                        sv.DelTestStudent(student.TestArrangeID, student.StudentUserID);

                    }

                }
            }

        }
    }


    /// <summary>
    /// 回收考试安排的日志数据
    /// </summary>
    /// <param name="TestArrangeID"></param>
    public void ExamlogRecover(int TestArrangeID)
    {
        // Adds every remote log entry of the arrangement locally. A single DelExamlog call after
        // the loop then clears them all on that server. If AddExamLog throws, the exception leaves
        // the method before the delete, so that server's logs stay remote.
        List<ServerConfig> serverConfigs = ServerConfigManager.GetServerConfig();

        // 考试数据通讯接口
        WebReference.ServerConfigService sv = new WebReference.ServerConfigService();

        foreach (ServerConfig svConfig in serverConfigs)
        {
            if (svConfig.Enabled > 0 && svConfig.Status.Equals("1") && svConfig.CapaCity > 0)
            {
                // 动态产生访问的Url
                sv.Url = svConfig.Url + "/CommonService/ServerConfigService.asmx";

                // 获取xml
                string examlogXml = sv.GetExamlogList(TestArrangeID);
                StringReader sr = new StringReader(examlogXml.ToString());
                XmlSerializer xs = new XmlSerializer(typeof(ExamlogRoot));
                ExamlogRoot examlogRoot = (ExamlogRoot)xs.Deserialize(sr);
                sr.Close();
                List<ExamLog> examLogs = examlogRoot.ExamLogList;

                // 回收每个人的数据
                foreach (ExamLog examlog in examLogs)
                {
                    ExamLogService.AddExamLog(examlog);
                }

                // 回收成功后删除子函数器的数据                                
                sv.DelExamlog(TestArrangeID);
            }

        }
    }

}
