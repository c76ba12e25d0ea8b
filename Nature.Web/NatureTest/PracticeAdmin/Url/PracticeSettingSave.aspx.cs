/*
 * Serves as the AJAX endpoint for course practice administration. Each POST names an action in the
 * form field "action", and Page_Load runs the matching branch once the session passes the timeout
 * check. Branches save or clear per-course practice ranges, answer flags, enrolled users, group
 * permissions and consumption settings. Others build self-test papers with their test settings XML
 * and test arrangements through the Nature.BLL managers. The private helpers read the same
 * Request.Form and Session values as Page_Load, so they only work inside a request that carries
 * those fields. Results go back as object literals such as {success:true}; any exception is
 * logged, flagged in an Error header and its message written as text.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Linq;
using System.Text;
using System.Web;
using System.Web.UI;
using Nature.BLL;
using Nature.Model;
using Nature.Common;
using Nature.Common.Json;
using System.Xml;

public partial class NatureTest_PracticeAdmin_Url_PracticeSettingSave : System.Web.UI.Page
{
    /// <summary>
    /// Dispatches on the posted action. An unknown action or a timed-out user writes nothing, so
    /// the client receives an empty body. Each branch writes its own result, and the shared catch
    /// at the end turns any thrown exception into a logged error response.
    /// </summary>
    protected void Page_Load(object sender, EventArgs e)
    {
        try
        {
            if (CheckUser.checkUserTimeOut())//验证用户是否超时
            {


                // The action string is compared exactly and case-sensitively against each branch,
                // so at most one branch runs per request.
                string action = Request.Form["action"];
                //练习范围保存
                if (action == "practiceRangeSave") this.PracticeRangeXMLSave();

                else if (action == "delAllStudents")
                {
                    // A missing or non-numeric courseID throws here before any student is touched.
                    int courseID = Convert.ToInt32(Request.Form["courseID"]);
                    // Every student row returned for the course, with an empty filter dictionary,
                    // is removed by its userid column. The DelCourseUser results are not checked,
                    // so the branch reports success whenever no call throws.
                    foreach (System.Data.DataRow row in CoursesUserManager.GetCourseStudentTable(courseID, new Dictionary<string, string>()).Rows)
                        CoursesUserManager.DelCourseUser(Convert.ToInt32(row["userid"]), courseID);
                    Response.Write("{success:true}");
                }
                else if (action == "answerSettingSave")
                {
                    string courseIDs = Request.Form["courseIDs"];
                    int isShowAnswer = Convert.ToInt32(Request.Form["isShowAnswer"]);

                    // A trailing comma or empty entry in courseIDs gives an empty string that
                    // throws in Convert.ToInt32, after earlier courses in the list were already
                    // saved.
                    string[] courseIDs_value = courseIDs.Split(',');//课程ids数组
                    //循环处理
                    for (int i = 0; i < courseIDs_value.Length; i++)
                    {

                        // Each course is upserted. A course with an existing practice setting row
                        // only gets its show-answer flag updated; otherwise a row is created with
                        // the flag and the literal string "NULL" as its range. For courseIDs "3,5"
                        // where only 3 has a row, course 3 is updated and course 5 is added.
                        if (Nature.BLL.PracticeManager.CheckforRecord(Convert.ToInt32(courseIDs_value[i])))
                        {
                            Nature.BLL.PracticeManager.UpdateCoursePracticeSetting(Convert.ToInt32(courseIDs_value[i]), isShowAnswer);
                        }
                        else
                        {
                            Nature.BLL.PracticeManager.AddCoursePracticeSetting(Convert.ToInt32(courseIDs_value[i]), isShowAnswer, "NULL");
                        }
                    }
                    Response.Write("{success:true}");
                }
                //取消指定设置 - 练习范围设置
                else if (action == "canclePracticeRange")
                {
                    // The branch group comes from the cached profile of the logged-in user, so the
                    // cleared ranges apply to that user's branch group only.
                    int loginID = LoginChecker.GetUserID();
                    USERINFO user = CacheManager.GetCache_UserInfo(loginID);
                    int branchGroupID = user.BranchGroupID;
                    string courseIDs = Request.Form["courseIDs"];
                    string[] courseIDs_value = courseIDs.Split(',');//课程ids数组

                    for (int i = 0; i < courseIDs_value.Length; i++)
                    {
                        // Writing the literal "NULL" string as the range XML clears a course's
                        // practice range. One user log entry per course records the course and
                        // branch group, e.g. {courseID:3,branchGroupID:2}.
                        PracticeManager.SaveCoursePracticeSettings(Convert.ToInt32(courseIDs_value[i]), branchGroupID, "NULL");
                        String strLog = "取消课程的练习范围。";
                        USERLOGManager.InsertUserLog(loginID, DateTime.Now, Request.UserHostAddress, Nature.BLL.UserLogAction.CoursePracticeSetting_Save, strLog, "{courseID:" + courseIDs_value[i] + ",branchGroupID:" + branchGroupID + "}");
                    }
                    Response.Write("{success:true}");
                }
                else if (action == "cancleExamSetting")//取消课程自测考试设置
                {
                    int loginID = LoginChecker.GetUserID();
                    USERINFO user = CacheManager.GetCache_UserInfo(loginID);
                    int branchGroupID = user.BranchGroupID;
                    string courseIDs = Request.Form["courseIDs"];
                    // ownIds is split from the same courseIDs field as courseIDs_value, so both
                    // arrays have equal length and paperID at index i equals the course ID at
                    // index i. Only entries greater than zero are cancelled and logged.
                    string[] ownIds = Request.Form["courseIDs"].Split(',');
                    string[] courseIDs_value = courseIDs.Split(',');//课程ids数组
                    for (int i = 0; i < courseIDs_value.Length; i++)
                    {
                        int paperID = Convert.ToInt32(ownIds[i]);
                        if (paperID > 0)
                        {
                            PracticeManager.CancelCourseExamSetting(Convert.ToInt32(courseIDs_value[i]), branchGroupID);

                            String strLog = "取消课程自测考试设置。";
                            USERLOGManager.InsertUserLog(loginID, DateTime.Now, Request.UserHostAddress, Nature.BLL.UserLogAction.CancelExamSetting, strLog, "{courseID:" + courseIDs_value[i] + ",branchGroupID:" + branchGroupID + ",paperID:" + paperID + "}");
                        }
                    }
                    Response.Write("{success:true}");
                }
                else if (action == "canclePeopleSetting")//取消人员设置
                {

                    int loginID = LoginChecker.GetUserID();
                    USERINFO user = CacheManager.GetCache_UserInfo(loginID);
                    int branchGroupID = user.BranchGroupID;
                    string courseIDs = Request.Form["courseIDs"];
                    string[] courseIDs_value = courseIDs.Split(',');//课程ids数组
                    for (int i = 0; i < courseIDs_value.Length; i++)
                    {

                        // The returned flag is not used; each course is logged even if
                        // ModifyCourseStudyUser returns false.
                        bool bl = CoursesUserManager.ModifyCourseStudyUser(Convert.ToInt32(courseIDs_value[i]), branchGroupID);
                        USERLOGManager.InsertUserLog(loginID, DateTime.Now, Request.UserHostAddress, Nature.BLL.UserLogAction.CoursePracticeSetting_Save, "取消人员设置", "{courseID:" + courseIDs_value[i] + ",branchGroupID:" + branchGroupID + "}");
                    }
                    // Both caches are cleared once after the loop, so later reads of student
                    // course authorisation and the course-group table reload instead of serving
                    // the pre-change copies.
                    CacheManager.Remove_Student_AuthorCourses();
                    CacheManager.Remove("table_CoursesGroups");
                    Response.Write("{success:true}");
                }
                else if (action == "practiceSettingSave")
                {


                    string isShowAnswer = Request.Form["isShowAnswer"];
                    string isShowCourse = Request.Form["isShowCourse"];
                    string rdmMarkSum = Request.Form["rdmMarkSum"];

                    // These are site-wide configuration keys, not per-course values. The form
                    // strings are saved as sent, and a missing field passes null to SaveConfig.
                    ConfigManager.SaveConfig("Practice_IsSelectCourse", isShowCourse);
                    ConfigManager.SaveConfig("Practice_IsShowAnswer", isShowAnswer);
                    ConfigManager.SaveConfig("Practice_TotalScore", rdmMarkSum);
                    Response.Write("{success:true}");

                }
                else if (action == "selCourseSettingSave")
                {
                    // courseID is parsed, which throws on a bad value, but the save loop below
                    // works only from the comma list in _courseIDs.
                    int courseID = Convert.ToInt32(Request.Form["courseID"]);
                    string _courseIDs = Request.Form["_courseIDs"];
                    string[] courseIds = _courseIDs.Split(',');

                    string _end_Date = Request.Form["endTime"];
                    // The posted number is cast straight to the CourseConsumeType enum. A number
                    // with no matching member still casts, then matches none of the branches
                    // below, leaving points, price, duration and deadline at their defaults.
                    CourseConsumeType consumptionType = (CourseConsumeType)Convert.ToInt32(Request.Form["ConsumptionType"]);/*支付方式*/
                    string _deadline = string.Empty;
                    decimal points = 0;/*余额*/
                    decimal _prices = 0;   /*价格*/
                    int _during = 0;   /*时长*/

                    // Each consumption type reads its own form fields: Fee reads ValidTime,
                    // fieldValue1 and fieldValue6; Integration reads fieldValue2 and fieldValue3;
                    // ForSale reads fieldValue4; ForBarter reads fieldValue5. Fields of other
                    // types are ignored, so an Integration request saves Price 0 and a null
                    // Deadline.
                    if (consumptionType.Equals(CourseConsumeType.Fee))//计时收费
                    {
                        _deadline = Convert.ToString(Request.Form["ValidTime"]);//有效期至

                        points = Convert.ToDecimal(Request.Form["fieldValue1"]);//充值金额

                        _prices = Convert.ToDecimal(Request.Form["fieldValue6"]);
                    }
                    else if (consumptionType.Equals(CourseConsumeType.Integration))
                    {

                        points = Convert.ToDecimal(Request.Form["fieldValue2"]);

                        _during = Convert.ToInt32(Request.Form["fieldValue3"]);

                    }
                    else
                        if (consumptionType.Equals(CourseConsumeType.ForSale))//收费课程
                        {
                            points = Convert.ToDecimal(Request.Form["fieldValue4"]);
                        }
                        else
                            if (consumptionType.Equals(CourseConsumeType.ForBarter))//兑换课程
                            {
                                points = Convert.ToDecimal(Request.Form["fieldValue5"]);

                            }


                    // bl is overwritten on every pass, so the response reflects only the last
                    // course. With _courseIDs "4,7", a failed save for 4 followed by a successful
                    // one for 7 still returns success:true.
                    bool bl = false;
                    //循环处理
                    for (int i = 0; i < courseIds.Length; i++)
                    {
                        // An empty entry from a trailing comma throws here, after earlier courses
                        // in the list were already saved.
                        int current_id = Convert.ToInt32(courseIds[i].ToString());
                        CoursePracticeSetting course = new CoursePracticeSetting();

                        course.CourseID = current_id;
                        course.ConsumeType = consumptionType.ToString();
                        DateTime? dt_deadline = null;
                        // ValidTime is only read for Fee, so every other type leaves _deadline
                        // empty and stores a null Deadline. A non-empty value that is not a date
                        // throws in Convert.ToDateTime.
                        if (!string.IsNullOrEmpty(_deadline))
                        {
                            dt_deadline = Convert.ToDateTime(_deadline);
                        }

                        course.Deadline = dt_deadline;
                        course.During = _during;
                        course.Points = points;
                        course.Price = _prices;
                        // Every course in the list gets identical settings, with practice opened
                        // and registration closed and unchecked.
                        course.PracticeOpen = true;
                        course.OpenReg = false;
                        course.IsRegCheck = false;

                        bl = CoursePracticeSettingManager.AddCoursePracticeSetting(course);
                    }
                    if (bl)
                    {
                        Response.Write("{success:true}");
                    }
                    else
                    {
                        Response.Write("{success:false}");
                    }
                }
                else if (action == "selCoursePassSave")
                {
                    int courseID = Convert.ToInt32(Request.Form["courseID"]);
                    string userIDs = Request.Form["userIDs"];
                    // The raw comma-separated userIDs string is handed to ModifyCourseUser as a
                    // whole, and its boolean result is reported directly.
                    bool bl = CoursesUserManager.ModifyCourseUser(courseID, userIDs);
                    if (bl)
                    {
                        Response.Write("{success:true}");
                    }
                    else
                    {
                        Response.Write("{success:false}");
                    }
                }
                else if (action == "selCourseDenySave")
                {
                    int courseID = Convert.ToInt32(Request.Form["courseID"]);
                    string userIDs = Request.Form["userIDs"];
                    // A missing or empty userIDs list skips the loop. Individual DelCourseUser
                    // results are not checked, so the branch reports success unless a parse or
                    // call throws.
                    if (!string.IsNullOrEmpty(userIDs))
                    {
                        string[] _userids = userIDs.Split(',');
                        for (int i = 0; i < _userids.Length; i++)
                        {
                            bool bl = CoursesUserManager.DelCourseUser(int.Parse(_userids[i]), courseID);
                        }
                    }
                    Response.Write("{success:true}");
                }
                else if (action == "addGroup")
                {
                    string groupIDs = Request.Form["groupIDs"];
                    string Courseid = Request.Form["courseID"];

                    // CoursePermissionSave does the access check, group inserts, cache clearing
                    // and logging, and reads courseID and groupIDs from the form itself.
                    CoursePermissionSave();
                    Response.Write("{success:true}");
                }
                else if (action == "delGroup")
                {
                    string groupIDs = Request.Form["groupIDs"];
                    string Courseids = Request.Form["courseID"];
                    string[] strCouid = Courseids.Split(',');
                    // Access to every listed course is checked before any group is changed. One
                    // unauthorised course ends the request with success:false and no partial
                    // update.
                    int delLoginID = Convert.ToInt32(Session[SessionList.LoginUserID]);
                    foreach (string courseIDText in strCouid)
                    {
                        if (!AccessController.CheckAccess(delLoginID, "courseadmin", Convert.ToInt32(courseIDText)))
                        {
                            Response.Write("{success:false}");
                            return;
                        }
                    }
                    // Each course is combined with each group: 2 courses and 3 groups give 6
                    // ModifyCourseGroupByCourseID calls, each passing 0 as its third argument. A
                    // missing groupIDs skips the changes but still clears the caches and reports
                    // success.
                    if (groupIDs != null)
                    {
                        string[] strAry = groupIDs.Split(',');
                        for (int j = 0; j < strCouid.Length; j++)
                        {
                            for (int i = 0; i < strAry.Length; i++)
                            {
                                bool bl = COURSEGROUPManager.ModifyCourseGroupByCourseID(Convert.ToInt32(strCouid[j]), Convert.ToInt32(strAry[i]), 0);
                            }
                        }

                    }
                    CacheManager.Remove_Student_AuthorCourses();
                    CacheManager.Remove("table_CoursesGroups");
                    Response.Write("{success:true}");
                }
                else if (action == "StudyTemplateSave")
                {
                    // SavePaperAndDesign returns a paper ID: the new one from AddPaper, or
                    // editPaperID when editing. Every later step keys on that value. Default test
                    // settings are saved first, so savePaperSetting below finds an existing
                    // setting and merges the posted repeat and interval values into that default
                    // XML.
                    int paperDesignID=SavePaperAndDesign();
                    SaveDefaultRandomTestSetting(paperDesignID);
                    string editPaperID = Request.Form["editPaperID"];//课程对应的自测摸底试卷
                    int userID = Convert.ToInt32(Session[SessionList.LoginUserID]);
                    int timeAllocat = Convert.ToInt32(Request.Form["timeAllocated"]);//考试时长
                    int courseID = Convert.ToInt32(Request.Form["courseID"]);


                    // The arrangement window runs from now to 365 days later and is reset to that
                    // window on every save, edits included.
                    DateTime dateStart = DateTime.Now;
                    DateTime dateEnd = dateStart.AddDays(365);
                    // A missing editPaperID converts to 0 and takes the add branch; any non-zero
                    // value is treated as the paper being edited. An empty string throws in
                    // Convert.ToInt32 before IsNullOrEmpty is reached.
                    if (Convert.ToInt32(editPaperID) == 0 || string.IsNullOrEmpty(editPaperID))
                    {
                        //添加布置
                        int testArrangeId = TestArrangeManager.AddArrange(paperDesignID, "自测摸底", dateStart, dateEnd, 0, userID, timeAllocat);

                        //自动授权创建的该试卷为批阅试卷        
                        if (Right.GetRightItem(userID, 74) && (BatcVolumeSetManager.GetTeacher(paperDesignID).Count == 0))
                        {
                            // The current user becomes the marking teacher only when holding right
                            // item 74 and when the paper has no teacher yet, so an existing
                            // assignment is never replaced.
                            BatcVolumeSetManager.SaveTeacher(paperDesignID, userID);
                        }

                    }
                    else
                    {
                        //修改布置
                        //获得布置id
                        int testArrangeId = TestArrangeManager.GetTestArrangeId(Convert.ToInt32(editPaperID));

                        // Editing reuses the arrangement found by the paper ID and rewrites its
                        // name, window, creator and duration; the paper itself was already updated
                        // in SavePaperAndDesign.
                        TestArrangeManager.UpdateArrange(testArrangeId, "自测摸底", dateStart, dateEnd, 0, userID, timeAllocat, Convert.ToInt32(editPaperID));
                    }
                    // Links the course's practice template to the paper. This two-argument
                    // overload is used here, while saveExamSetting uses a three-argument one that
                    // also takes the branch group.
                    PracticeManager.UpdateCoursePracticeTempLate(courseID, paperDesignID);
               

                    //保存自测、考试的一些设置
                    savePaperSetting(paperDesignID);
                    // Success is written only after all saves, so an exception anywhere above
                    // yields the catch block's error response instead.
                    Response.Write("{success:true}");
                }
                else if (action == "saveExamSetting")
                {
                    // The user's branch group is stamped on a newly created paper and passed when
                    // linking the course template.
                    int userid = Convert.ToInt32(Session["LoginUserID"]);
                    USERINFO user = CacheManager.GetCache_UserInfo(userid);
                    int branchGroupID = user.BranchGroupID;

                    int courseId = Convert.ToInt32(Request.Form["courseID"]);
                    string paperId = Request.Form["paperID"];
                    string selPaperId = Request.Form["selPaperID"];
                    string paperName = Request.Form["paperName"];

                    //保存xml文件
                    DateTime up_createtime = DateTime.Now;
                    // The self-test arrangement opens now and closes ten years later; both bounds
                    // are also reused when an existing arrangement is updated.
                    DateTime bg_createtime = DateTime.Now.AddYears(10);
                    string repeatCount = "1";
                    // timeLimit is the fixed duration 90 given to the arrangement and to
                    // ModifyTimeAllocated; it is not read from the form.
                    string timeLimit = "90";
                    string delayLimit = "2";
                    string submitLimit = "2";
                    string paperDisplay = "1";
                    string randomPartition = "true";
                    string randomProblem = null;
                    string randomOption = null;
                    // repeatCountTemp starts as "0", so both branches below write 0 into
                    // RepeatCount.
                    string repeatCountTemp = "0";


                    // No paperID means the course has no self-test paper yet, so a copy of the
                    // selected paper is created with fresh default settings and an arrangement.
                    // Otherwise the existing self-test paper is overwritten from the selected one
                    // and its stored settings are edited in place.
                    if (string.IsNullOrEmpty(paperId))
                    {

                        string testsetting = Nature.BLL.TestSettingManager.GetDefaultSettings();
                        System.Xml.XmlDocument xml = new System.Xml.XmlDocument();
                        xml.LoadXml(testsetting);

                        // A leading // searches the whole document, so these nodes may sit at any
                        // depth. DelayLimit, SubmitLimit, ProblemDisplay, PaperDisplay,
                        // AnswerPublish and ScorePublish are cast and used without a null check.
                        // The default settings XML must therefore contain each of them; a missing
                        // one throws and the catch reports it.
                        XmlNode testSettingNode = xml.DocumentElement.SelectSingleNode("//TESTSETTING");
                        XmlElement TestSetting = (XmlElement)testSettingNode;

                        //场次限制
                        XmlNode delayLimitNode = xml.DocumentElement.SelectSingleNode("//DelayLimit");
                        XmlElement delayLimitEle = (XmlElement)delayLimitNode;
                        // Delay and submit limits are switched off with Used="false", while their
                        // values are still reset to 15 and 30.
                        delayLimitEle.SetAttribute("Used", "false");
                        delayLimitNode.InnerText = "15"; //默认值


                        //次数限制
                        XmlNode submitLimitNode = xml.DocumentElement.SelectSingleNode("//SubmitLimit");
                        XmlElement submitLimitEle = (XmlElement)submitLimitNode;
                        submitLimitEle.SetAttribute("Used", "false");
                        submitLimitNode.InnerText = "30"; //默认值

                        //试题显示方式
                        XmlNode problemDisplayNode = xml.DocumentElement.SelectSingleNode("//ProblemDisplay");
                        XmlElement problemDisplayEle = (XmlElement)problemDisplayNode;
                        // Partitions are randomised while problem and option order stay fixed; the
                        // paper display type is set to 1.
                        problemDisplayEle.SetAttribute("RandomPartition", "true");
                        problemDisplayEle.SetAttribute("RandomProblem", "false");
                        problemDisplayEle.SetAttribute("RandomOption", "false");

                        XmlNode paperDisplayNode = xml.DocumentElement.SelectSingleNode("//PaperDisplay");
                        XmlElement paperDisplayEle = (XmlElement)paperDisplayNode;
                        paperDisplayEle.SetAttribute("ShowType", "1");

                        XmlNode answerPublishNode = xml.DocumentElement.SelectSingleNode("//AnswerPublish");
                        XmlElement answerPublishEle = (XmlElement)answerPublishNode;
                        answerPublishEle.SetAttribute("Type", "2");
                        // Answers and scores both publish two hours after this request, formatted
                        // as yyyy-MM-dd HH:mm:ss. A request at 10:15:00 stores 12:15:00, and one
                        // after 22:00 rolls into the next day.
                        answerPublishEle.SetAttribute("PublishDate", System.DateTime.Now.AddHours(2).ToString("yyyy-MM-dd HH:mm:ss"));

                        XmlNode scorePublishNode = xml.DocumentElement.SelectSingleNode("//ScorePublish");
                        XmlElement scorePublishEle = (XmlElement)scorePublishNode;
                        scorePublishEle.SetAttribute("Type", "2");
                        scorePublishEle.SetAttribute("PublishDate", System.DateTime.Now.AddHours(2).ToString("yyyy-MM-dd HH:mm:ss"));


                        //全屏显示
                        XmlNode oFullssrceen = xml.DocumentElement.SelectSingleNode("//FullScreen");
                        XmlElement oFullscreenEle;
                        // FullScreen and AllowLoginAgain are optional in the default XML, so each
                        // is updated when found and otherwise created under the root element with
                        // the same value.
                        if (oFullssrceen != null)
                        {
                            oFullscreenEle = (XmlElement)oFullssrceen;
                            oFullscreenEle.SetAttribute("value", "false");
                        }
                        else
                        {
                            oFullscreenEle = xml.CreateElement("FullScreen");
                            oFullscreenEle.SetAttribute("value", "false");
                            xml.DocumentElement.AppendChild(oFullscreenEle);
                        }



                        //允许重新登录
                        XmlNode oAllowLoginAgain = xml.DocumentElement.SelectSingleNode("//AllowLoginAgain");
                        XmlElement oAllowLoginAgainEle;
                        if (oAllowLoginAgain != null)
                        {
                            oAllowLoginAgainEle = (XmlElement)oAllowLoginAgain;
                            oAllowLoginAgainEle.SetAttribute("value", "true");
                        }
                        else
                        {
                            oAllowLoginAgainEle = xml.CreateElement("AllowLoginAgain");
                            oAllowLoginAgainEle.SetAttribute("value", "true");
                            xml.DocumentElement.AppendChild(oAllowLoginAgainEle);
                        }

                        //试卷重复次数
                        XmlNode repeatCountNode = xml.DocumentElement.SelectSingleNode("RepeatCount");

                        if (string.IsNullOrEmpty(repeatCountTemp))
                        {
                            repeatCountTemp = "1";
                        }



                        if (repeatCountNode == null)
                        {
                            repeatCountNode = xml.DocumentElement.AppendChild(xml.CreateElement("RepeatCount"));
                            repeatCountNode.InnerText = repeatCountTemp;
                        }
                        else
                        {
                            repeatCountNode.InnerText = repeatCountTemp;
                        }







                        // 然后该创建相应的练习布置

                        PAPER paper = Nature.BLL.PaperManager.GetPaper(Convert.ToInt32(selPaperId));  // 创建自测试卷
                        // The selected paper serves as a template. It is hidden, and its design is
                        // copied to a new design row whose publish time is 09:00;
                        // Convert.ToDateTime on a time-only string takes today's date. The paper
                        // is then re-added under the new design, the current user and branch
                        // group, giving the new paperId.
                        paper.HideFlag = 1;
                        PAPERDESIGN paperDesign = Nature.BLL.PAPERDESIGNManager.GetPaperDesign(paper.PaperDesign.PaperDesignID);
                        paperDesign.DatePublish = Convert.ToDateTime("09:00:00.000");
                        int paperDesignID = Nature.BLL.PAPERDESIGNManager.AddPaperDesign(paperDesign);
                        paper.PaperDesign.PaperDesignID = paperDesignID;
                        paper.CreateID = userid;
                        paper.BranchGroupID = branchGroupID;
                        paperId = Nature.BLL.PaperManager.AddPaper(paper).ToString();

                        // The edited XML is stored for the new paper with 0 and -3 as the numeric
                        // arguments and the selected paper ID as the last one.
                        string strXml = xml.OuterXml;

                        Nature.BLL.TestSettingManager.InsertTestSetting(Convert.ToInt32(paperId), 0, -3, strXml, selPaperId);

                        //获取系统管理员ID
                        IList<USERINFO> admins = USERManager.GetUsersByRightItem(73);
                        // The arrangement's creator is the first user holding right item 73, or
                        // user ID 1 when the list is empty.
                        int sysadminID = (admins.Count > 0) ? admins[0].UserID : 1;
                        // The arrangement name is the posted paperName followed by the self-test
                        // suffix, and it runs for the fixed timeLimit.
                        int testArrangeId = Nature.BLL.TestArrangeManager.AddArrange(Convert.ToInt32(paperId), "" + paperName + "自测", up_createtime, bg_createtime, 1, sysadminID, Convert.ToInt32(timeLimit));
                        string schedual = Nature.BLL.TestArrangeManager.GetTestArrangeId(Convert.ToInt32(paperId)).ToString();

                        Nature.BLL.PAPERDESIGNManager.ModifyTimeAllocated(Convert.ToInt32(paperId), Convert.ToInt32(timeLimit));

                        //自动授权创建的该试卷为批阅试卷
                        int userID = Convert.ToInt32(Session[SessionList.LoginUserID]);
                        // Same marking-teacher rule as in StudyTemplateSave, applied to the new
                        // paper and the session's LoginUserID.
                        if (Right.GetRightItem(userID, 74) && (BatcVolumeSetManager.GetTeacher(Int32.Parse(paperId)).Count == 0))
                        {
                            BatcVolumeSetManager.SaveTeacher(Int32.Parse(paperId), userID);
                        }
                        // The course's practice template for this branch group is pointed at the
                        // new paper.
                        Nature.BLL.PracticeManager.UpdateCoursePracticeTempLate(courseId, branchGroupID, Convert.ToInt32(paperId));


                    }
                    else
                    {
                        //更新xml文件
                        TestSetting tempTest = Nature.BLL.TestSettingManager.GetTestSetting(Convert.ToInt32(paperId));

                        XmlDocument xml = new XmlDocument();
                        // The update branch starts from the paper's stored settings rather than
                        // the defaults, so values not set below keep what was saved before.
                        xml.LoadXml(tempTest.settings);

                        XmlNode testSettingNode = xml.DocumentElement.SelectSingleNode("//TESTSETTING");
                        XmlElement testSettingEle = (XmlElement)testSettingNode;



                        //场次限制
                        XmlNode delayLimitNode = xml.DocumentElement.SelectSingleNode("//DelayLimit");
                        XmlElement delayLimitEle = (XmlElement)delayLimitNode;
                        delayLimitEle.SetAttribute("Used", "false");
                        delayLimitNode.InnerText = "15"; //默认值


                        //次数限制
                        XmlNode submitLimitNode = xml.DocumentElement.SelectSingleNode("//SubmitLimit");
                        XmlElement submitLimitEle = (XmlElement)submitLimitNode;
                        submitLimitEle.SetAttribute("Used", "false");
                        submitLimitNode.InnerText = "30"; //默认值

                        //试题显示方式
                        XmlNode problemDisplayNode = xml.DocumentElement.SelectSingleNode("//ProblemDisplay");
                        XmlElement problemDisplayEle = (XmlElement)problemDisplayNode;
                        problemDisplayEle.SetAttribute("RandomPartition", "true");
                        problemDisplayEle.SetAttribute("RandomProblem", "false");
                        problemDisplayEle.SetAttribute("RandomOption", "false");

                        XmlNode paperDisplayNode = xml.DocumentElement.SelectSingleNode("//PaperDisplay");
                        XmlElement paperDisplayEle = (XmlElement)paperDisplayNode;
                        paperDisplayEle.SetAttribute("ShowType", "1");

                        XmlNode answerPublishNode = xml.DocumentElement.SelectSingleNode("//AnswerPublish");
                        XmlElement answerPublishEle = (XmlElement)answerPublishNode;
                        answerPublishEle.SetAttribute("Type", "2");
                        // Unlike the create branch, publish dates here are set to the moment of
                        // the request, with no two-hour offset.
                        answerPublishEle.SetAttribute("PublishDate", System.DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));

                        XmlNode scorePublishNode = xml.DocumentElement.SelectSingleNode("//ScorePublish");
                        XmlElement scorePublishEle = (XmlElement)scorePublishNode;
                        scorePublishEle.SetAttribute("Type", "2");
                        scorePublishEle.SetAttribute("PublishDate", System.DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));


                        //全屏显示
                        XmlNode oFullssrceen = xml.DocumentElement.SelectSingleNode("//FullScreen");
                        XmlElement oFullscreenEle;
                        if (oFullssrceen != null)
                        {
                            oFullscreenEle = (XmlElement)oFullssrceen;
                            oFullscreenEle.SetAttribute("value", "false");
                        }
                        else
                        {
                            oFullscreenEle = xml.CreateElement("FullScreen");
                            oFullscreenEle.SetAttribute("value", "false");
                            xml.DocumentElement.AppendChild(oFullscreenEle);
                        }



                        //允许重新登录
                        XmlNode oAllowLoginAgain = xml.DocumentElement.SelectSingleNode("//AllowLoginAgain");
                        XmlElement oAllowLoginAgainEle;
                        if (oAllowLoginAgain != null)
                        {
                            oAllowLoginAgainEle = (XmlElement)oAllowLoginAgain;
                            oAllowLoginAgainEle.SetAttribute("value", "true");
                        }
                        else
                        {
                            oAllowLoginAgainEle = xml.CreateElement("AllowLoginAgain");
                            oAllowLoginAgainEle.SetAttribute("value", "true");
                            xml.DocumentElement.AppendChild(oAllowLoginAgainEle);
                        }

                        //试卷重复次数
                        XmlNode repeatCountNode = xml.DocumentElement.SelectSingleNode("RepeatCount");

                        if (string.IsNullOrEmpty(repeatCountTemp))
                        {
                            repeatCountTemp = "1";
                        }



                        if (repeatCountNode == null)
                        {
                            repeatCountNode = xml.DocumentElement.AppendChild(xml.CreateElement("RepeatCount"));
                            repeatCountNode.InnerText = repeatCountTemp;
                        }
                        else
                        {
                            repeatCountNode.InnerText = repeatCountTemp;
                        }

                        string strXml = xml.OuterXml;
                        // The same 0 and -3 arguments are used as on insert, and the selected
                        // paper ID is recorded again.
                        Nature.BLL.TestSettingManager.UpdateTestSetting(Convert.ToInt32(paperId), 0, -3, strXml, selPaperId);

                        //获取系统管理员ID
                        IList<USERINFO> admins = USERManager.GetUsersByRightItem(73);
                        int sysadminID = (admins.Count > 0) ? admins[0].UserID : 1;



                        // The selected paper's contents overwrite the existing self-test paper.
                        // The loaded selected paper takes the self-test paper's ID before
                        // ModifyPaper, and the self-test design row is updated from the selected
                        // paper's design.
                        PAPER Selpaper = Nature.BLL.PaperManager.GetPaper(Convert.ToInt32(selPaperId));  // 更新自测试卷，选择的试卷选择
                        PAPER selfPaper = Nature.BLL.PaperManager.GetPaper(Convert.ToInt32(paperId));
                        Selpaper.PaperID = selfPaper.PaperID;
                        Nature.BLL.PaperManager.ModifyPaper(Selpaper);
                        Nature.BLL.PAPERDESIGNManager.UpdatePaperDesign(selfPaper.PaperDesign.PaperDesignID, Selpaper.PaperDesign);

                        // Only the first arrangement for the paper is updated, keeping its name;
                        // an empty list throws on the [0] index.
                        TestArrange oArrange = Nature.BLL.TestArrangeManager.GetArrangeNameList(Convert.ToInt32(paperId))[0];
                        Nature.BLL.TestArrangeManager.UpdateArrange(oArrange.TestArrangeID, oArrange.TestArrangeName, up_createtime, bg_createtime, 1, sysadminID, Convert.ToInt32(timeLimit), Convert.ToInt32(paperId));



                        // The cached arrangement and the cached TestSetting_<paperId> entry are
                        // both dropped, so the next read sees the rewritten arrangement and XML.
                        Nature.BLL.CacheManager.Remove_TestArrange(oArrange.TestArrangeID);
                        System.Web.HttpRuntime.Cache.Remove("TestSetting_" + Convert.ToInt32(paperId));


                        Nature.BLL.PracticeManager.UpdateCoursePracticeTempLate(courseId, branchGroupID, Convert.ToInt32(paperId));
                    }
                    // The response carries the self-test paper ID, new or existing, so the client
                    // can send it back as paperID and take the update branch on the next save.
                    Response.Write("{success:true,paperID:" + Convert.ToInt32(paperId) + "}");
                }

            }
        }
        catch (Exception ex)
        {
            // Any exception from any branch ends here. The Error header lets the client tell
            // failure from a normal body, the message and stack trace go to the error log, and the
            // message is written as plain text.
            Response.AddHeader("Error", "exception");
            Nature.Common.Logger.getInstance().WriteLog(Nature.Common.Logger.LEVEL.Error, "PracticeSettingSave.aspx", ex.Message + "\n" + ex.StackTrace);
            Response.Write("错误信息：" + ex.Message);
        }
    }

    /// <summary>
    /// Merges the posted repeat count, structure similarity rate and repeat interval into the
    /// paper's test settings XML. A settings row built from the defaults is inserted when none
    /// exists; otherwise the stored XML is edited and its cache entry cleared. When called from
    /// StudyTemplateSave the defaults were just saved, so the update branch runs.
    /// </summary>
    private void savePaperSetting(int paperID)
    {
        //重复次数
        string repeatCount = Request.Form["repeatCount"];

        //结构相似度
        string RepetitiveRate = Request.Form["RepetitiveRate"];

        //时间间隔
        string RepetitiveInterval = Request.Form["RepetitiveInterval"];


        // Loaded before the existence check and only used by the update branch.
        TestSetting test = TestSettingManager.GetTestSetting(paperID);

        if (!TestSettingManager.IsExistSetting(paperID))//判断试卷设置是否存在
        {
            string testsetting = TestSettingManager.GetDefaultSettings();
            XmlDocument xml = new XmlDocument();
            xml.LoadXml(testsetting);

            XmlNode testSettingNode = xml.DocumentElement.SelectSingleNode("//TESTSETTING");
            XmlElement testSettingEle = (XmlElement)testSettingNode;


            // Relative path: only a RepeatCount directly under the root is found; otherwise a new
            // one is appended there.
            XmlNode repeatCountNode = xml.DocumentElement.SelectSingleNode("RepeatCount");//自测重复次数节点

            // A missing or empty repeatCount falls back to "1".
            if (string.IsNullOrEmpty(repeatCount))
            {
                repeatCount = "1";
            }


            if (repeatCountNode == null)
            {
                repeatCountNode = xml.DocumentElement.AppendChild(xml.CreateElement("RepeatCount"));
                repeatCountNode.InnerText = repeatCount;
            }
            else
            {
                repeatCountNode.InnerText = repeatCount;
            }

            XmlNode oProblemRepetitiveRate = xml.DocumentElement.SelectSingleNode("//ProblemRepetitiveRate");
            if (oProblemRepetitiveRate == null)
            {
                oProblemRepetitiveRate = xml.DocumentElement.AppendChild(xml.CreateElement("ProblemRepetitiveRate"));
            }
            XmlElement oProblemRepetitiveRateEle = (XmlElement)oProblemRepetitiveRate;
            // A posted RepetitiveRate switches the rule on: "40" gives RepetitiveRate="true" with
            // text 40, while an absent field gives "false" with default text 30. An empty posted
            // value counts as present, turning the rule on with empty text.
            oProblemRepetitiveRateEle.SetAttribute("RepetitiveRate", RepetitiveRate == null ? "false" : "true");
            oProblemRepetitiveRate.InnerText = RepetitiveRate == null ? "30" : RepetitiveRate;


            XmlNode otimeInterval = xml.DocumentElement.SelectSingleNode("//timeInterval");
            if (otimeInterval == null)
            {
                otimeInterval = xml.DocumentElement.AppendChild(xml.CreateElement("timeInterval"));
            }
            XmlElement otimeIntervalEle = (XmlElement)otimeInterval;
            // The interval follows the same rule: an absent field gives interval="false" and text
            // 7, and any posted value gives "true" and that value.
            otimeIntervalEle.SetAttribute("interval", RepetitiveInterval == null ? "false" : "true");
            otimeInterval.InnerText = RepetitiveInterval == null ? "7" : RepetitiveInterval;




            string strXml = xml.OuterXml;
            // The last argument reads the form field PaperID while SavePaperAndDesign reads
            // paperID; Request.Form lookups ignore case, so both see the same value.
            TestSettingManager.InsertTestSetting(paperID, 0, 30, strXml, Request.Form["PaperID"]);

        }
        else//已经存在
        {
            XmlDocument xml = new XmlDocument();
            xml.LoadXml(test.settings);

            XmlNode testSettingNode = xml.DocumentElement.SelectSingleNode("//TESTSETTING");
            XmlElement testSettingEle = (XmlElement)testSettingNode;


            XmlNode repeatCountNode = xml.DocumentElement.SelectSingleNode("RepeatCount");//自测重复次数节点

            if (string.IsNullOrEmpty(repeatCount))
            {
                repeatCount = "1";
            }


            if (repeatCountNode == null)
            {
                repeatCountNode = xml.DocumentElement.AppendChild(xml.CreateElement("RepeatCount"));
                repeatCountNode.InnerText = repeatCount;
            }
            else
            {
                repeatCountNode.InnerText = repeatCount;
            }

            XmlNode oProblemRepetitiveRate = xml.DocumentElement.SelectSingleNode("//ProblemRepetitiveRate");
            if (oProblemRepetitiveRate == null)
            {
                oProblemRepetitiveRate = xml.DocumentElement.AppendChild(xml.CreateElement("ProblemRepetitiveRate"));
            }
            XmlElement oProblemRepetitiveRateEle = (XmlElement)oProblemRepetitiveRate;
            oProblemRepetitiveRateEle.SetAttribute("RepetitiveRate", RepetitiveRate == null ? "false" : "true");
            oProblemRepetitiveRate.InnerText = RepetitiveRate == null ? "30" : RepetitiveRate;


            XmlNode otimeInterval = xml.DocumentElement.SelectSingleNode("//timeInterval");
            if (otimeInterval == null)
            {
                otimeInterval = xml.DocumentElement.AppendChild(xml.CreateElement("timeInterval"));
            }
            XmlElement otimeIntervalEle = (XmlElement)otimeInterval;
            otimeIntervalEle.SetAttribute("interval", RepetitiveInterval == null ? "false" : "true");
            otimeInterval.InnerText = RepetitiveInterval == null ? "7" : RepetitiveInterval;




            string strXml = xml.OuterXml;
            TestSettingManager.UpdateTestSetting(paperID, 0, 30, strXml, Request.Form["PaperID"]);

            // Only this branch clears the TestSetting_<paperID> cache entry, so the old cached XML
            // is not served after the update.
            System.Web.HttpRuntime.Cache.Remove("TestSetting_" + paperID);
        }




    }


    /// <summary>
    /// 保存试卷设置
    /// 为每门课程在个人题库下创建一套摸底试卷
    /// </summary>
    /// <returns></returns>
    private int SavePaperAndDesign()
    {
        // paperID names the source paper whose design supplies type, contents and rules.
        // editPaperID is 0 for a new self-test paper and the existing paper's ID when editing.
        string paperID = Request.Form["paperID"];//关联试卷Id
        string editPaperID = Request.Form["editPaperID"];
        string typeSetting = Request.Form["typesetting"];
        // Session must hold LoginUserID; a missing value throws on ToString.
        string userID = Session["LoginUserID"].ToString();

        PAPERDESIGN paperDesign = new PAPERDESIGN();
        paperDesign.Template = false;
        paperDesign.DatePublish = DateTime.Now;
        paperDesign.Name = HttpUtility.UrlDecode(Request.Form["paperName"]);

        // passingScore, totalScore and sumWeight must be present and parse as floats, or
        // float.Parse throws. Only timeAllocated has a default, 90 when the field is absent.
        paperDesign.PassingScore = float.Parse(Request.Form["passingScore"]);
        paperDesign.TimeAllocated = (Request.Form["timeAllocated"] == null ? 90 : Convert.ToInt32(Request.Form["timeAllocated"]));//默认90分钟
        paperDesign.Score = float.Parse(Request.Form["totalScore"]);
        paperDesign.Weight = float.Parse(Request.Form["sumWeight"]);
        // The design is filed under subject -1 and copies paper type, contents and rules from the
        // source paper's design, so it reuses that paper's selection settings.
        paperDesign.Subject = SUBJECTManager.GetSubject(-1);

        PAPERDESIGN temDesign = PAPERDESIGNManager.GetpaperDesignBypaperID(Convert.ToInt32(paperID));
        paperDesign.PaperType = temDesign.PaperType;
        paperDesign.ContentsUsed = temDesign.ContentsUsed;
        paperDesign.RulesUsed = temDesign.RulesUsed;




        int paDesignID = 0;
        // A null editPaperID converts to 0 and inserts a new design; any other value updates.
        if (Convert.ToInt32(editPaperID) == 0)//试卷ID为0，执行插入操作
        {
            paDesignID = PAPERDESIGNManager.AddPaperDesign(paperDesign);
        }
        else//否则就执行修改操作
        {
            // On edit the design ID is taken from the paper being edited, so UpdatePaperDesign
            // overwrites that paper's design row.
            paperDesign.PaperDesignID = PAPERDESIGNManager.GetpaperDesignBypaperID(Convert.ToInt32(editPaperID)).PaperDesignID; ;
            bool foo = PAPERDESIGNManager.UpdatePaperDesign(paperDesign);
        }


        PAPER paper = new PAPER();

        //初始化试卷信息
        if (Convert.ToInt32(editPaperID) == 0)//试卷ID为0，执行插入操作
        {
            // The paper's design is reloaded by ID so the paper holds the design as just saved.
            paper.PaperDesign = PAPERDESIGNManager.GetPaperDesign(paDesignID);
        }
        else//修改试卷
        {
            paper.PaperDesign = PAPERDESIGNManager.GetpaperDesignBypaperID(Convert.ToInt32(editPaperID));
        }
        // The paper is marked random and stores a single placeholder problem whose text reports
        // that no random paper could be generated.
        paper.RandomTest = true; //默认试卷为随机试卷
        paper.Problems = "<PAPER><PROBLEMS><PROBLEM SID=\"0\" ID=\"10032\" MARK=\"100\" LIMITEDTIME=\"0\" INDEX=\"1\" GROUPID=\"-1\"><TYPE><![CDATA[1]]></TYPE><QUESTION><MAIN><![CDATA[未能随机生成试卷，请与考试管理员联络！]]></MAIN><SUBS /></QUESTION><KEY><![CDATA[略]]></KEY><DESCRIPTION /><QIMGS /><EQUS /><EXT FeaturePartitionID=\"17\" FeaturePartitionName=\"问答\"><GROUP TYPE=\"BOOL\"><![CDATA[false]]></GROUP><SERIAL TYPE=\"BOOL\"><![CDATA[false]]></SERIAL><RANDOM TYPE=\"BOOL\"><![CDATA[false]]></RANDOM><SHAREGROUP TYPE=\"BOOL\"><![CDATA[false]]></SHAREGROUP><SEL TYPE=\"INTEGER\"><![CDATA[0]]></SEL><BASICTYPE TYPE=\"INTEGER\"><![CDATA[1]]></BASICTYPE><NUMCHOICES TYPE=\"INTEGER\"><![CDATA[0]]></NUMCHOICES><NUMSEL TYPE=\"INTEGER\"><![CDATA[0]]></NUMSEL><DEFINECHOICES TYPE=\"STRING\"><![CDATA[]]></DEFINECHOICES><LOWDEDUCT TYPE=\"INTEGER\"><![CDATA[0]]></LOWDEDUCT><UPDEDUCT TYPE=\"INTEGER\"><![CDATA[0]]></UPDEDUCT><HELP TYPE=\"STRING\"><![CDATA[回答下列问题，有计算时应列出公式、算式及计算步骤]]></HELP></EXT></PROBLEM></PROBLEMS><GROUPS /></PAPER>";
        paper.CreateID = Convert.ToInt32(userID);
        // BranchGroupID comes from the cached profile of the creating user.
        paper.BranchGroupID = CacheManager.GetCache_UserInfo(paper.CreateID).BranchGroupID;
        paper.DateUsed = DateTime.Now;
        paper.Name = Request.Form["paperName"];
        if (!string.IsNullOrEmpty(paperID))
        {
            // Only the first comma-separated ID in paperID is used to copy the description.
            PAPER temPaper = Nature.BLL.PaperManager.GetPaper(Convert.ToInt32(paperID.Split(',')[0]));
            paper.Description = temPaper.Description; //与之前用于选题规则的试卷的描述信息
        }

        string pwd = "";//设置试卷的密码

        // These generated papers always get an empty password and HideFlag 1.
        paper.Pwd = pwd;

        paper.HideFlag = 1;//设置为1


        if (Convert.ToInt32(editPaperID) == 0)//试卷ID为0，执行插入操作
        {
            // Returns the new paper ID on insert; on edit, ModifyPaper's result is ignored and
            // editPaperID is returned.
            return Nature.BLL.PaperManager.AddPaper(paper);
        }
        else
        {
            paper.PaperID = int.Parse(editPaperID);    //修改试卷   ，   需要修改试卷的id
            bool foo = Nature.BLL.PaperManager.ModifyPaper(paper);
            return int.Parse(editPaperID);
        }

    }

    /// <summary>
    /// 保存试卷的默认随机测试设置
    /// </summary>
    private bool SaveDefaultRandomTestSetting(int paperID)
    {
        // Resets the paper's settings to the default XML, inserting or updating as needed, so any
        // earlier customisation is replaced. The PaperID form field must be present or ToString
        // throws.
        string selPaperID = Request.Form["PaperID"].ToString();
        if (!TestSettingManager.IsExistSetting(paperID))
        {
            return TestSettingManager.InsertTestSetting(paperID, 0, 30, TestSettingManager.GetDefaultSettings(), selPaperID);
        }
        else
        {
            return TestSettingManager.UpdateTestSetting(paperID, 0, 30, TestSettingManager.GetDefaultSettings(), selPaperID);
        }
    }


    /// <summary>
    /// 保存练习范围
    /// </summary>
    private void PracticeRangeXMLSave()
    {
        // This handler loads the user through USERManager.GetUserById, while the other handlers
        // use the cache.
        int loginID = Convert.ToInt32(Session[SessionList.LoginUserID]);
        USERINFO user = USERManager.GetUserById(loginID);
        int branchGroupID = user.BranchGroupID;
        string courseID = Request.Form["courseID"];
        string contentIDs = Request.Form["contentIDs"];
        string digitalFeature = Request.Form["digitalFeature"];
        string enumFeature = Request.Form["enumFeature"];

        // For courseID 5 and contentIDs "11,12" this yields <CONTENTS><COURSE ID="5"><CONTENT
        // ID="11"/><CONTENT ID="12"/></COURSE></CONTENTS>. An empty contentIDs still yields one
        // CONTENT with an empty ID, since Split returns one empty element.
        string[] contentIDs_value = contentIDs.Split(',');
        string practiceRangeXML = string.Empty;
        // Both feature fields must parse to JSON arrays, or the casts throw.
        JsonArray enumFeatures = (JsonArray)Nature.Common.Json.JsonTextParser.ParseText(enumFeature);//枚举类型
        JsonArray digitalFeatures = (JsonArray)Nature.Common.Json.JsonTextParser.ParseText(digitalFeature);//数值类型

        StringBuilder XML = new StringBuilder();
        XML.Append("<PRACTICERANGE>"); //xml头部	
        #region 课程内容	
        XML.Append("<CONTENTS>");
        XML.Append("<COURSE ID=\"" + courseID + "\">");

        for (int i = 0; i < contentIDs_value.Length; i++)
        {
            XML.Append("<CONTENT ID=\"" + contentIDs_value[i].ToString() + "\"/>");
        }

        XML.Append("</COURSE>");
        XML.Append("</CONTENTS>");

        #endregion
        #region 试题特征
        XML.Append("<FEATURES>");



        //枚举类型特征点
        foreach (JsonObject feature in enumFeatures.Items)
        {

            //类型Id
            int featureId = Convert.ToInt32(feature.getAttribute("featureID"));

            //分区ID列表
            string partitionIDs_value = (feature.getAttribute("partitionIDs")).ToString();
            // An enum feature with featureID 3 and partitionIDs "1,2" becomes <FEATURE ID="3"
            // TYPE="0"> holding one FEATUREPARTITION per partition ID.
            string[] partitionIDs = partitionIDs_value.Split(',');

            XML.Append("<FEATURE ID=\"" + featureId + "\" TYPE=\"0\">"); //枚举类型

            for (int i = 0; i < partitionIDs.Length; i++)
            {
                XML.Append("<FEATUREPARTITION ID=\"" + partitionIDs[i] + "\"/>");
            }

            XML.Append("</FEATURE>");

        }

        //数值型特征点
        foreach (JsonObject feature in digitalFeatures.Items)
        {

            int featureId = Convert.ToInt32(feature.getAttribute("featureID"));
            string values = (feature.getAttribute("values")).ToString();

            // The values string is split for each bound: "10,20" gives MinValue="10"
            // MaxValue="20", and a value without a comma throws on index 1.
            XML.Append("<FEATURE ID=\"" + featureId + "\" TYPE=\"1\" MinValue=\"" + values.Split(',')[0] + "\" MaxValue=\"" + values.Split(',')[1] + "\"/>");

        }
        XML.Append("</FEATURES>");
        #endregion


        XML.Append("</PRACTICERANGE>");

        practiceRangeXML = XML.ToString();


        // The finished XML replaces the course's range for the user's branch group. One log entry
        // is then written and success is returned from here, not from Page_Load.
        PracticeManager.SaveCoursePracticeSettings(Convert.ToInt32(courseID), branchGroupID, practiceRangeXML);
        String strLog = "修改课程的练习范围。";
        USERLOGManager.InsertUserLog(loginID, DateTime.Now, Request.UserHostAddress, Nature.BLL.UserLogAction.CoursePracticeSetting_Save, strLog, "{courseID:" + courseID + ",branchGroupID:" + branchGroupID + "}");
        Response.Write("{success:true}");
    }

    /// <summary>
    /// 课程自主练习设置界面，批量保存群组权限
    /// </summary>
    private void CoursePermissionSave()
    {
        // Every listed course is checked before any insert. The first unauthorised course stops
        // the method with a success:false object and an error log entry, and no groups are added.
        int loginID = Convert.ToInt32(Session[SessionList.LoginUserID]);
        string groupids = Request.Form["groupIDs"];
        string courseIds = Request.Form["courseID"];
        string[] courseIDArray = courseIds.Split(',');
        foreach (string courseIDText in courseIDArray)
        {
            bool hasAccess = AccessController.CheckAccess(loginID, "courseadmin", Convert.ToInt32(courseIDText));//判断是否当前登陆用户是否具有该课程权限
            if (!hasAccess)
            {
                JsonObject oResult = new JsonObject();
                oResult.setAttribute("success", false);
                oResult.setAttribute("msg", "课程未授权，无法获得授权用户列表！");
                Nature.Common.Logger.Log(Nature.Common.Logger.LEVEL.Error, "_Course.aspx>GetPermissionsOrUnUserList", "用户" + loginID + "没有相关课程授权！无法查看课程的授权用户。");
                Response.Write(oResult);
                return;
            }
        }



        Dictionary<int, List<int>> dic = ((Dictionary<int, List<int>>)Session["DifferenceGroupList"]);

        //添加群组权限
        if (groupids != null)
        {
            // Every group is added to every course as a student group with the flag true. 2
            // courses and 2 groups give 4 AddCourseGroup_Student calls, whose results are not
            // checked.
            string[] groupIDArray = groupids.Split(',');
            for (int j = 0; j < courseIDArray.Length; j++)
            {
                for (int i = 0; i < groupIDArray.Length; i++)
                {
                    bool added = COURSEGROUPManager.AddCourseGroup_Student(Convert.ToInt32(groupIDArray[i]), Convert.ToInt32(courseIDArray[j]), true);
                }
                
            }
        }
        // Caches are cleared even when groupIDs is missing and nothing was added.
        CacheManager.Remove_Student_AuthorCourses();
        CacheManager.Remove("table_CoursesGroups");
        
        //插入日志操作
        string sLog = string.Empty;
        // One Course_Permission log entry per course carries its ID and name, costing a
        // GetCourseById lookup per course.
        for (int k = 0; k < courseIDArray.Length; k++)
        {
            ActionParams ops = new ActionParams(1);
            ops.AddParam(new ActionParam(ParamType.Course, Convert.ToInt32(courseIDArray[k]), COURSEManager.GetCourseById(Convert.ToInt32(courseIDArray[k])).Name));
            USERLOGManager.InsertUserLog(Convert.ToInt32(Session[SessionList.LoginUserID]), DateTime.Now, Request.UserHostAddress, Nature.BLL.UserLogAction.Course_Permission, ops);
        }

    }
}
