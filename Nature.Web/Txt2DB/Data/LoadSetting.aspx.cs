/*
 * Builds the user's settings for marking up plain question text and writes them straight into the
 * page response. The markers cover question types, numbering, option letters, answer, group and
 * analysis sections, plus separators. Page_Load looks up the logged-in user's stored settings.
 * When a record exists, each setting's current value is read from a named XML element; otherwise
 * fixed defaults are used. For every setting the reply carries an XValue key with the chosen value
 * and an XData key listing the choices as value-label pairs, so one response gives both the
 * selection and the options. Both branches finish with a PluginName configuration check that can
 * turn isIgnoreWrap on.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.Xml;
using Nature.BLL;
using Nature.Model;
using Nature.Common;
using Nature.Common.Json;

public partial class Txt2DB_Data_LoadSetting : System.Web.UI.Page
{
    /// <summary>
    /// Runs on every request and writes a settings object into the response. It takes no query or
    /// form input and depends only on the session's user ID and the PluginName configuration value.
    /// Both branches use the same key names. The saved branch may add hasAnswerArea, always adds
    /// optionCount, and may leave out isIgnoreWrap or hasFeatureLine.
    /// </summary>
    protected void Page_Load(object sender, EventArgs e)
    {

        // Convert.ToInt32 turns a missing (null) session entry into 0, so such a request still
        // reaches the lookup, with user ID 0. A stored value that is not numeric throws here,
        // before any output is written.
        int LoginUserID = Convert.ToInt32(Session[SessionList.LoginUserID]);
        // A null result selects the default branch below; any non-null record is treated as
        // holding an XML document in its Settings text.
        UserTextSetting textSetting = TextSettingsManager.LoadTextSettings(LoginUserID);

        if (textSetting != null)
        {
            System.Xml.XmlDocument xmldoc = new System.Xml.XmlDocument();
            // LoadXml sits outside the try block. Malformed or empty Settings text therefore
            // throws out of Page_Load instead of being written into the response like the errors
            // caught below.
            xmldoc.LoadXml(textSetting.Settings);

            // Declared before the try so that the partly filled object is still in scope for the
            // Write after the catch.
            JsonObject settingsJson = new JsonObject();
            // Each region below finds its element with an absolute //name search, which returns
            // the first match anywhere in the document. Most regions read InnerText without a null
            // check, so a record missing one of these elements throws a NullReferenceException at
            // that point.
            try
            {
                #region problemTypeData
                // Each option list is an array of two-item arrays: item 0 is the value and item 1
                // is the text shown for it. For this setting both items are the same single
                // marker.
                JsonArray problemTypeData = new JsonArray();
                JsonArray problemTypeDataSub1 = new JsonArray();
                System.Xml.XmlNode problemType = xmldoc.DocumentElement.SelectSingleNode("//problemTypeData");

                problemTypeDataSub1.Add("一、");
                problemTypeDataSub1.Add("一、");
                problemTypeData.Add(problemTypeDataSub1);

                // The stored value is passed through as it is; nothing here checks that it is one
                // of the choices in problemTypeData.
                settingsJson.setAttribute("problemTypeValue", problemType.InnerText);
                settingsJson.setAttribute("problemTypeData", problemTypeData);
                #endregion

                #region subsData
                JsonArray subsData = new JsonArray();
                System.Xml.XmlNode subs = xmldoc.DocumentElement.SelectSingleNode("//subsData");

                JsonArray subsDataSub1 = new JsonArray();
                // The first pair's value combines the ASCII period, the ideographic comma and the
                // full-width period, and its label names both forms, so this one choice covers
                // either separator after the option letter. The default branch does not offer this
                // combined pair.
                subsDataSub1.Add("A、.．");
                subsDataSub1.Add("A.或A、");
                subsData.Add(subsDataSub1);

                // The variable is pointed at a new array rather than cleared, because the previous
                // array is already held inside subsData; clearing it would empty the pair just
                // added.
                subsDataSub1 = new JsonArray();
                subsDataSub1.Add("A.");
                subsDataSub1.Add("A.");
                subsData.Add(subsDataSub1);

                JsonArray subsDataSub2 = new JsonArray();
                subsDataSub2.Add("A、");
                subsDataSub2.Add("A、");
                subsData.Add(subsDataSub2);

                settingsJson.setAttribute("subsValue", subs.InnerText);
                settingsJson.setAttribute("subsData", subsData);
                #endregion

                #region problemNumData
                JsonArray problemNumData = new JsonArray();
                System.Xml.XmlNode problemNum = xmldoc.DocumentElement.SelectSingleNode("//problemNumData");

                JsonArray problemNumDataSub1 = new JsonArray();
                // As with the option letters, the first pair combines the period, ideographic
                // comma and full-width period, giving four numbering choices here against three in
                // the default branch.
                problemNumDataSub1.Add("1、.．");
                problemNumDataSub1.Add("1.或1、");
                problemNumData.Add(problemNumDataSub1);

                problemNumDataSub1 = new JsonArray();
                problemNumDataSub1.Add("1.");
                problemNumDataSub1.Add("1.");
                problemNumData.Add(problemNumDataSub1);

                JsonArray problemNumDataSub2 = new JsonArray();
                problemNumDataSub2.Add("1、");
                problemNumDataSub2.Add("1、");
                problemNumData.Add(problemNumDataSub2);

                JsonArray problemNumDataSub3 = new JsonArray();
                problemNumDataSub3.Add("1:");
                problemNumDataSub3.Add("1:");
                problemNumData.Add(problemNumDataSub3);

                settingsJson.setAttribute("problemNumValue", problemNum.InnerText);
                settingsJson.setAttribute("problemNumData", problemNumData);
                #endregion

                #region keyData
                JsonArray keyData = new JsonArray();
                JsonArray keyDataSub1 = new JsonArray();
                // The key, group and analysis regions each offer a single marker pair, while the
                // stored value beside it is still sent unchecked.
                System.Xml.XmlNode key = xmldoc.DocumentElement.SelectSingleNode("//keyData");

                keyDataSub1.Add("答案:");
                keyDataSub1.Add("答案:");
                keyData.Add(keyDataSub1);

                settingsJson.setAttribute("keyValue", key.InnerText);
                settingsJson.setAttribute("keyData", keyData);
                #endregion

                #region groupData
                JsonArray groupData = new JsonArray();
                JsonArray groupDataSub1 = new JsonArray();
                System.Xml.XmlNode group = xmldoc.DocumentElement.SelectSingleNode("//groupData");

                groupDataSub1.Add("组题:");
                groupDataSub1.Add("组题:");
                groupData.Add(groupDataSub1);

                settingsJson.setAttribute("groupValue", group.InnerText);
                settingsJson.setAttribute("groupData", groupData);
                #endregion

                #region analysisData
                JsonArray analysisData = new JsonArray();
                JsonArray analysisDataSub1 = new JsonArray();
                System.Xml.XmlNode analysis = xmldoc.DocumentElement.SelectSingleNode("//analysisData");
                // In the saved branch this choice has no trailing colon, while the default branch
                // below offers it with one. A stored value that was picked from one list may
                // therefore not match the other list.
                analysisDataSub1.Add("解析");
                analysisDataSub1.Add("解析");
                analysisData.Add(analysisDataSub1);

                settingsJson.setAttribute("analysisValue", analysis.InnerText);
                settingsJson.setAttribute("analysisData", analysisData);
                #endregion

                #region blankData
                System.Xml.XmlNode blank = xmldoc.DocumentElement.SelectSingleNode("//blankData");
                JsonArray blankData = new JsonArray();
                JsonArray blankDataSub1 = new JsonArray();
                // In the separator lists, value and label differ. The value holds every character
                // that counts as that separator, here the ASCII and full-width semicolons, and the
                // label is the name shown to the user.
                blankDataSub1.Add(";；");
                blankDataSub1.Add("分号(;)");
                blankData.Add(blankDataSub1);

                blankDataSub1 = new JsonArray();
                // The doubled backslashes make this value the four characters backslash, n,
                // backslash, r rather than real line-break characters. Whatever reads blankValue
                // has to treat it as that escape text.
                blankDataSub1.Add("\\n\\r");
                blankDataSub1.Add("回车换行");
                blankData.Add(blankDataSub1);

                blankDataSub1 = new JsonArray();
                blankDataSub1.Add("|");
                blankDataSub1.Add("垂直条(|)");
                blankData.Add(blankDataSub1);

                blankDataSub1 = new JsonArray();
                // This value is the HTML entity text &nbsp;, not a space character.
                blankDataSub1.Add("&nbsp;");
                blankDataSub1.Add("空格");
                blankData.Add(blankDataSub1);

                blankDataSub1 = new JsonArray();
                blankDataSub1.Add(",，");
                blankDataSub1.Add("逗号(，)");
                blankData.Add(blankDataSub1);

                blankDataSub1 = new JsonArray();
                blankDataSub1.Add("、");
                blankDataSub1.Add("顿号(、)");
                blankData.Add(blankDataSub1);

                // blankValue goes out as stored, with no check that it equals one of the six
                // values listed above.
                settingsJson.setAttribute("blankValue", blank.InnerText);
                settingsJson.setAttribute("blankData", blankData);
                #endregion

                #region analysisSplitData
                // This list repeats the semicolon, line-break, vertical-bar and comma pairs of the
                // blank list, leaves out the space and ideographic-comma pairs, and adds a colon
                // pair, giving five entries against six.
                System.Xml.XmlNode analysisSplit = xmldoc.DocumentElement.SelectSingleNode("//analysisSplitData");
                JsonArray analysisSplitData = new JsonArray();
                JsonArray analysisSplitDataSub1 = new JsonArray();
                analysisSplitDataSub1.Add(";；");
                analysisSplitDataSub1.Add("分号(;)");
                analysisSplitData.Add(analysisSplitDataSub1);

                analysisSplitDataSub1 = new JsonArray();
                analysisSplitDataSub1.Add("\\n\\r");
                analysisSplitDataSub1.Add("回车换行");
                analysisSplitData.Add(analysisSplitDataSub1);

                analysisSplitDataSub1 = new JsonArray();
                analysisSplitDataSub1.Add("|");
                analysisSplitDataSub1.Add("垂直条(|)");
                analysisSplitData.Add(analysisSplitDataSub1);

                analysisSplitDataSub1 = new JsonArray();
                analysisSplitDataSub1.Add(",，");
                analysisSplitDataSub1.Add("逗号(，)");
                analysisSplitData.Add(analysisSplitDataSub1);

                analysisSplitDataSub1 = new JsonArray();
                analysisSplitDataSub1.Add(":：");
                analysisSplitDataSub1.Add("冒号(：)");
                analysisSplitData.Add(analysisSplitDataSub1);

                settingsJson.setAttribute("analysisSplitValue", analysisSplit.InnerText);
                settingsJson.setAttribute("analysisSplitData", analysisSplitData);
                #endregion

                #region analysisRightData
                // The analysisRight and analysisWrong lists put the word choice first, while the
                // judgeRight and judgeWrong lists put the symbol first. The defaults in the
                // default branch below follow those same first entries.
                System.Xml.XmlNode analysisRight = xmldoc.DocumentElement.SelectSingleNode("//analysisRightData");
                JsonArray analysisRightData = new JsonArray();

                JsonArray analysisRightDataSub1 = new JsonArray();
                analysisRightDataSub1.Add("对");
                analysisRightDataSub1.Add("对");
                analysisRightData.Add(analysisRightDataSub1);

                JsonArray analysisRightDataSub2 = new JsonArray();
                analysisRightDataSub2.Add("√");
                analysisRightDataSub2.Add("√");
                analysisRightData.Add(analysisRightDataSub2);

                settingsJson.setAttribute("analysisRightValue", analysisRight.InnerText);
                settingsJson.setAttribute("analysisRightData", analysisRightData);
                #endregion

                #region analysisWrongData
                System.Xml.XmlNode analysisWrong = xmldoc.DocumentElement.SelectSingleNode("//analysisWrongData");
                JsonArray analysisWrongData = new JsonArray();

                JsonArray analysisWrongDataSub1 = new JsonArray();
                analysisWrongDataSub1.Add("错");
                analysisWrongDataSub1.Add("错");
                analysisWrongData.Add(analysisWrongDataSub1);

                JsonArray analysisWrongDataSub2 = new JsonArray();
                analysisWrongDataSub2.Add("×");
                analysisWrongDataSub2.Add("×");
                analysisWrongData.Add(analysisWrongDataSub2);

                settingsJson.setAttribute("analysisWrongValue", analysisWrong.InnerText);
                settingsJson.setAttribute("analysisWrongData", analysisWrongData);
                #endregion

                #region judgeRightData
                System.Xml.XmlNode judgeRight = xmldoc.DocumentElement.SelectSingleNode("//judgeRightData");
                JsonArray judgeRightData = new JsonArray();

                JsonArray judgeRightDataSub1 = new JsonArray();
                judgeRightDataSub1.Add("√");
                judgeRightDataSub1.Add("√");
                judgeRightData.Add(judgeRightDataSub1);

                JsonArray judgeRightDataSub2 = new JsonArray();
                judgeRightDataSub2.Add("对");
                judgeRightDataSub2.Add("对");
                judgeRightData.Add(judgeRightDataSub2);

                settingsJson.setAttribute("judgeRightValue", judgeRight.InnerText);
                settingsJson.setAttribute("judgeRightData", judgeRightData);
                #endregion

                #region judgeWrongData
                System.Xml.XmlNode judgeWrong = xmldoc.DocumentElement.SelectSingleNode("//judgeWrongData");
                JsonArray judgeWrongData = new JsonArray();

                JsonArray judgeWrongDataSub1 = new JsonArray();
                judgeWrongDataSub1.Add("×");
                judgeWrongDataSub1.Add("×");
                judgeWrongData.Add(judgeWrongDataSub1);

                JsonArray judgeWrongDataSub2 = new JsonArray();
                judgeWrongDataSub2.Add("错");
                judgeWrongDataSub2.Add("错");
                judgeWrongData.Add(judgeWrongDataSub2);

                settingsJson.setAttribute("judgeWrongValue", judgeWrong.InnerText);
                settingsJson.setAttribute("judgeWrongData", judgeWrongData);
                #endregion

                #region answerSplitData
                // The cast to XmlElement gives access to HasAttribute. If the element is missing,
                // the cast yields null and the HasAttribute call throws. The IsIgnoreWrap,
                // HasFeatureLine and OptionCount keys are then never set.
                System.Xml.XmlElement answerSplit = (System.Xml.XmlElement)xmldoc.DocumentElement.SelectSingleNode("//answerSplitData");
                JsonArray answerSplitData = new JsonArray();

                // The saved branch offers three answer-area markers, while the default branch
                // below offers only the last one.
                JsonArray answerSplitDataSub1 = new JsonArray();
                answerSplitDataSub1.Add("参考答案:");
                answerSplitDataSub1.Add("参考答案:");
                answerSplitData.Add(answerSplitDataSub1);

                answerSplitDataSub1 = new JsonArray();
                answerSplitDataSub1.Add("标准答案:");
                answerSplitDataSub1.Add("标准答案:");
                answerSplitData.Add(answerSplitDataSub1);

                answerSplitDataSub1 = new JsonArray();
                answerSplitDataSub1.Add("答案区域:");
                answerSplitDataSub1.Add("答案区域:");
                answerSplitData.Add(answerSplitDataSub1);
                // answerSplitData is set before the flag is examined, so the option list is sent
                // even when the answer area is off.
                settingsJson.setAttribute("answerSplitData", answerSplitData);

                // Starts false so that an element without the hasAnswerArea attribute behaves as
                // if it were set to false; in that case the hasAnswerArea key itself is left out
                // of the response.
                bool isAnswerArea = false;
                if (answerSplit.HasAttribute("hasAnswerArea"))
                {
                    // The attribute text is lower-cased before the comparison, so True and TRUE
                    // count as true; any other text, such as yes or 1, gives false.
                    isAnswerArea = answerSplit.Attributes["hasAnswerArea"].Value.ToLower() == "true";
                    settingsJson.setAttribute("hasAnswerArea", isAnswerArea);
                }
                // The element's text is passed on only when the answer area is on; otherwise
                // answerSplitValue is the empty string, whatever the element holds. Example:
                // hasAnswerArea="false" with text 标准答案: yields hasAnswerArea false and
                // answerSplitValue "".
                if (isAnswerArea)
                {
                    settingsJson.setAttribute("answerSplitValue", answerSplit.InnerText);
                }
                else
                {
                    settingsJson.setAttribute("answerSplitValue", "");
                }
                #endregion

                // IsIgnoreWrap, HasFeatureLine and OptionCount are each null-checked, so a record
                // without them does not throw and the matching key is simply not set.
                XmlElement IsIgnoreWrapElement = (XmlElement)xmldoc.DocumentElement.SelectSingleNode("//IsIgnoreWrap");
                if (IsIgnoreWrapElement != null)
                {
                    // Convert.ToBoolean accepts only true or false, in any letter case. Other text
                    // such as 1 throws a FormatException, which the catch below reports, and the
                    // keys after this one are skipped.
                    settingsJson.setAttribute("isIgnoreWrap", Convert.ToBoolean(IsIgnoreWrapElement.InnerText));
                }

                // The plugin setting overrides the saved value: when PluginName matches,
                // isIgnoreWrap is forced to true, so this must stay after the saved-setting read
                // above. If the two blocks swap, the user's stored value wins instead.
                string plugName = ConfigManager.GetConfig("PluginName");
                // The literal is the receiver of Equals, so a null PluginName compares as false
                // instead of throwing.
                if ("NatureBanksPlugin".Equals(plugName))
                {
                    settingsJson.setAttribute("isIgnoreWrap", true);
                }


                XmlElement HasFeatureLineElement = (XmlElement)xmldoc.DocumentElement.SelectSingleNode("//HasFeatureLine");
                if (HasFeatureLineElement != null)
                {
                    // Same rules as isIgnoreWrap: the text must be true or false, and with no
                    // element the key is left out, whereas the default branch always sends false.
                    settingsJson.setAttribute("hasFeatureLine", Convert.ToBoolean(HasFeatureLineElement.InnerText));
                }

                XmlElement optionCount = (XmlElement)xmldoc.DocumentElement.SelectSingleNode("//OptionCount");
                if (optionCount != null)
                {
                    // The count is sent as the element's raw text, without parsing it as a number;
                    // with no element the string "0" is sent. The default branch never sets
                    // optionCount.
                    settingsJson.setAttribute("optionCount", optionCount.InnerText);
                }
                else
                {
                    settingsJson.setAttribute("optionCount", "0");
                }


            }
            catch (Exception e1)
            {
                // The exception text is written into the same response and execution carries on to
                // the Write below. A failed read thus produces the error text followed by the
                // object holding only the keys set before the failure.
                Response.Write(e1);
            }

            // Written once, after the try block, so success and failure alike end with the
            // object's string form in the response.
            Response.Write(settingsJson.ToString());
        }
        else
        {
            // With no stored record, every XValue key gets the value of the first pair in its own
            // list, so the selection sent always matches an offered choice.
            JsonObject settingsJson = new JsonObject();

            // This block only builds constant lists and reads PluginName; its catch mirrors the
            // saved branch's.
            try
            {
                #region problemTypeData
                JsonArray problemTypeData = new JsonArray();
                JsonArray problemTypeDataSub1 = new JsonArray();

                problemTypeDataSub1.Add("一、");
                problemTypeDataSub1.Add("一、");
                problemTypeData.Add(problemTypeDataSub1);

                settingsJson.setAttribute("problemTypeValue", "一、");
                settingsJson.setAttribute("problemTypeData", problemTypeData);
                #endregion

                #region subsData
                // Two pairs only; the combined-separator choice that a saved record is offered is
                // absent here.
                JsonArray subsData = new JsonArray();

                JsonArray subsDataSub1 = new JsonArray();
                subsDataSub1.Add("A.");
                subsDataSub1.Add("A.");
                subsData.Add(subsDataSub1);

                JsonArray subsDataSub2 = new JsonArray();
                subsDataSub2.Add("A、");
                subsDataSub2.Add("A、");
                subsData.Add(subsDataSub2);

                settingsJson.setAttribute("subsValue", "A.");
                settingsJson.setAttribute("subsData", subsData);
                #endregion

                #region problemNumData
                // Three numbering choices, matching the saved list without its combined first
                // pair.
                JsonArray problemNumData = new JsonArray();

                JsonArray problemNumDataSub1 = new JsonArray();
                problemNumDataSub1.Add("1.");
                problemNumDataSub1.Add("1.");
                problemNumData.Add(problemNumDataSub1);

                JsonArray problemNumDataSub2 = new JsonArray();
                problemNumDataSub2.Add("1、");
                problemNumDataSub2.Add("1、");
                problemNumData.Add(problemNumDataSub2);

                JsonArray problemNumDataSub3 = new JsonArray();
                problemNumDataSub3.Add("1:");
                problemNumDataSub3.Add("1:");
                problemNumData.Add(problemNumDataSub3);

                settingsJson.setAttribute("problemNumValue", "1.");
                settingsJson.setAttribute("problemNumData", problemNumData);
                #endregion

                #region keyData
                JsonArray keyData = new JsonArray();
                JsonArray keyDataSub1 = new JsonArray();

                keyDataSub1.Add("答案:");
                keyDataSub1.Add("答案:");
                keyData.Add(keyDataSub1);

                settingsJson.setAttribute("keyValue", "答案:");
                settingsJson.setAttribute("keyData", keyData);
                #endregion

                #region groupData
                JsonArray groupData = new JsonArray();
                JsonArray groupDataSub1 = new JsonArray();

                groupDataSub1.Add("组题:");
                groupDataSub1.Add("组题:");
                groupData.Add(groupDataSub1);

                settingsJson.setAttribute("groupValue", "组题:");
                settingsJson.setAttribute("groupData", groupData);
                #endregion

                #region analysisData
                JsonArray analysisData = new JsonArray();
                JsonArray analysisDataSub1 = new JsonArray();
                analysisDataSub1.Add("解析:");
                analysisDataSub1.Add("解析:");
                analysisData.Add(analysisDataSub1);

                settingsJson.setAttribute("analysisValue", "解析:");
                settingsJson.setAttribute("analysisData", analysisData);
                #endregion

                #region blankData
                // This separator list is the same as in the saved branch, pair for pair. A change
                // made in one branch has to be repeated in the other to keep the two replies
                // consistent.
                JsonArray blankData = new JsonArray();
                JsonArray blankDataSub1 = new JsonArray();
                blankDataSub1.Add(";；");
                blankDataSub1.Add("分号(;)");
                blankData.Add(blankDataSub1);

                blankDataSub1 = new JsonArray();
                blankDataSub1.Add("\\n\\r");
                blankDataSub1.Add("回车换行");
                blankData.Add(blankDataSub1);

                blankDataSub1 = new JsonArray();
                blankDataSub1.Add("|");
                blankDataSub1.Add("垂直条(|)");
                blankData.Add(blankDataSub1);

                blankDataSub1 = new JsonArray();
                blankDataSub1.Add("&nbsp;");
                blankDataSub1.Add("空格");
                blankData.Add(blankDataSub1);

                blankDataSub1 = new JsonArray();
                blankDataSub1.Add(",，");
                blankDataSub1.Add("逗号(，)");
                blankData.Add(blankDataSub1);

                blankDataSub1 = new JsonArray();
                blankDataSub1.Add("、");
                blankDataSub1.Add("顿号(、)");
                blankData.Add(blankDataSub1);

                // The default is the first pair's value, the two-character semicolon string, not
                // its label.
                settingsJson.setAttribute("blankValue", ";；");
                settingsJson.setAttribute("blankData", blankData);
                #endregion

                #region analysisSplitData
                JsonArray analysisSplitData = new JsonArray();
                JsonArray analysisSplitDataSub1 = new JsonArray();
                analysisSplitDataSub1.Add(";；");
                analysisSplitDataSub1.Add("分号(;)");
                analysisSplitData.Add(analysisSplitDataSub1);

                analysisSplitDataSub1 = new JsonArray();
                analysisSplitDataSub1.Add("\\n\\r");
                analysisSplitDataSub1.Add("回车换行");
                analysisSplitData.Add(analysisSplitDataSub1);

                analysisSplitDataSub1 = new JsonArray();
                analysisSplitDataSub1.Add("|");
                analysisSplitDataSub1.Add("垂直条(|)");
                analysisSplitData.Add(analysisSplitDataSub1);

                analysisSplitDataSub1 = new JsonArray();
                analysisSplitDataSub1.Add(",，");
                analysisSplitDataSub1.Add("逗号(，)");
                analysisSplitData.Add(analysisSplitDataSub1);

                analysisSplitDataSub1 = new JsonArray();
                analysisSplitDataSub1.Add(":：");
                analysisSplitDataSub1.Add("冒号(：)");
                analysisSplitData.Add(analysisSplitDataSub1);

                settingsJson.setAttribute("analysisSplitValue", ";；");
                settingsJson.setAttribute("analysisSplitData", analysisSplitData);
                #endregion

                #region analysisRightData
                // The analysis and judge lists in this branch match the saved branch pair for
                // pair.
                JsonArray analysisRightData = new JsonArray();

                JsonArray analysisRightDataSub1 = new JsonArray();
                analysisRightDataSub1.Add("对");
                analysisRightDataSub1.Add("对");
                analysisRightData.Add(analysisRightDataSub1);

                JsonArray analysisRightDataSub2 = new JsonArray();
                analysisRightDataSub2.Add("√");
                analysisRightDataSub2.Add("√");
                analysisRightData.Add(analysisRightDataSub2);

                settingsJson.setAttribute("analysisRightValue", "对");
                settingsJson.setAttribute("analysisRightData", analysisRightData);
                #endregion

                #region analysisWrongData
                JsonArray analysisWrongData = new JsonArray();

                JsonArray analysisWrongDataSub1 = new JsonArray();
                analysisWrongDataSub1.Add("错");
                analysisWrongDataSub1.Add("错");
                analysisWrongData.Add(analysisWrongDataSub1);

                JsonArray analysisWrongDataSub2 = new JsonArray();
                analysisWrongDataSub2.Add("×");
                analysisWrongDataSub2.Add("×");
                analysisWrongData.Add(analysisWrongDataSub2);

                settingsJson.setAttribute("analysisWrongValue", "错");
                settingsJson.setAttribute("analysisWrongData", analysisWrongData);
                #endregion

                #region judgeRightData
                JsonArray judgeRightData = new JsonArray();

                JsonArray judgeRightDataSub1 = new JsonArray();
                judgeRightDataSub1.Add("√");
                judgeRightDataSub1.Add("√");
                judgeRightData.Add(judgeRightDataSub1);

                JsonArray judgeRightDataSub2 = new JsonArray();
                judgeRightDataSub2.Add("对");
                judgeRightDataSub2.Add("对");
                judgeRightData.Add(judgeRightDataSub2);

                settingsJson.setAttribute("judgeRightValue", "√");
                settingsJson.setAttribute("judgeRightData", judgeRightData);
                #endregion

                #region judgeWrongData
                JsonArray judgeWrongData = new JsonArray();

                JsonArray judgeWrongDataSub1 = new JsonArray();
                judgeWrongDataSub1.Add("×");
                judgeWrongDataSub1.Add("×");
                judgeWrongData.Add(judgeWrongDataSub1);

                JsonArray judgeWrongDataSub2 = new JsonArray();
                judgeWrongDataSub2.Add("错");
                judgeWrongDataSub2.Add("错");
                judgeWrongData.Add(judgeWrongDataSub2);

                settingsJson.setAttribute("judgeWrongValue", "×");
                settingsJson.setAttribute("judgeWrongData", judgeWrongData);
                #endregion

                #region answerSplitData
                // One marker only, against the three offered when a stored record exists.
                JsonArray answerSplitData = new JsonArray();

                JsonArray answerSplitDataSub1 = new JsonArray();
                answerSplitDataSub1.Add("答案区域:");
                answerSplitDataSub1.Add("答案区域:");
                answerSplitData.Add(answerSplitDataSub1);

                // In the saved branch, an absent or false hasAnswerArea empties answerSplitValue.
                // Here the marker text is sent instead, and no hasAnswerArea key is set at all.
                settingsJson.setAttribute("answerSplitValue", "答案区域:");
                settingsJson.setAttribute("answerSplitData", answerSplitData);

                #endregion

                // Given false first, so the key is present even when the plugin check below does
                // not match.
                settingsJson.setAttribute("isIgnoreWrap", false);
                string plugName = ConfigManager.GetConfig("PluginName");
                if ("NatureBanksPlugin".Equals(plugName))
                {
                    settingsJson.setAttribute("isIgnoreWrap", true);
                }

                // Always false without a stored record; optionCount and hasAnswerArea are not set
                // in this branch.
                settingsJson.setAttribute("hasFeatureLine", false);

            }
            catch (Exception e1)
            {
                // As in the saved branch, the exception text comes before the object written
                // below.
                Response.Write(e1);
            }

            Response.Write(settingsJson.ToString());
        }

    }
}
