/*
 * Rewrites an exam-schedule HTML table header by replacing five marker cells with values from a
 * JSON object. HandleTableHeader_BELSATO reads each value, maps the exam target code to its label
 * and appends the minute unit to the time, then passes each result to ReplaceStringSpan, which
 * cuts from the tag that opens the marker to the closing cell tag. Each replacement works on the
 * output of the previous one.
 */
using Aspose.Words;
using Nature.BLL;
using Nature.Common;
using Nature.DAL;
using Nature.DAL.Util;
using Nature.Model;
using System;
using System.Collections.Generic;
using System.Web;
using Nature.Common.Json;
using System.Data.SqlClient;
using AppLibrary;

namespace Nature.Plugin
{
    /// <summary>
    /// 特殊功能插件(“考试安排”页面的表格表头的替换)
    /// </summary>
    public class BELSATOPlugin : IExamPlugin
    {
        /// <summary>
        /// Handles no job: every call returns false regardless of jobName or args.
        /// </summary>
        public bool DoJob(string jobName, params Object[] args)
        {
            return false;
        }
        /// <summary>
        /// Fills five header cells in the schedule table, marked belsato_coursecode,
        /// belsato_category, belsato_grade, belsato_examtarget and belsato_time. Each takes the
        /// matching value from json_belsato. It is emptied when the key is missing or
        /// json_belsato is null.
        /// </summary>
        public static string HandleTableHeader_BELSATO(string contents, JsonObject json_belsato)
        {
            // Target codes "1" to "5" map to fixed student-category labels; any other code, such
            // as "6", leaves the examtarget cell empty rather than showing the raw code.
            Dictionary<string, string> dic_belsato_examtarget = new Dictionary<string, string>();
            dic_belsato_examtarget.Add("1", "生长军官学员（统招本科）");
            dic_belsato_examtarget.Add("2", "士兵保送学员");
            dic_belsato_examtarget.Add("3", "士官学员");
            dic_belsato_examtarget.Add("4", "专升本学员");
            dic_belsato_examtarget.Add("5", "其他学员");
            // Because contents is reassigned after each replacement, an exception midway, for
            // example from a null contents string, is swallowed and the string is returned as it
            // stood at that point.
            try
            {
                string strCoursecode = "";
                string strCategory = "";
                string strGrade = "";
                string strExamtarget = "";
                string strExamtargetvalue = "";
                string strExamTime = "";
                if (json_belsato != null && json_belsato.ContainsKey("coursecode"))
                {
                    strCoursecode = json_belsato.getAttribute("coursecode").ToString();
                }
                contents = ReplaceStringSpan(contents, "belsato_coursecode", "</td>", strCoursecode);
                if (json_belsato != null && json_belsato.ContainsKey("category"))
                {
                    strCategory = json_belsato.getAttribute("category").ToString();
                }
                contents = ReplaceStringSpan(contents, "belsato_category", "</td>", strCategory);
                if (json_belsato != null && json_belsato.ContainsKey("grade"))
                {
                    strGrade = json_belsato.getAttribute("grade").ToString();
                }
                contents = ReplaceStringSpan(contents, "belsato_grade", "</td>", strGrade);
                if (json_belsato != null && json_belsato.ContainsKey("target"))
                {
                    strExamtarget = json_belsato.getAttribute("target").ToString();
                    if (dic_belsato_examtarget.ContainsKey(strExamtarget))
                    {
                        strExamtargetvalue = dic_belsato_examtarget[strExamtarget];
                    }
                }
                contents = ReplaceStringSpan(contents, "belsato_examtarget", "</td>", strExamtargetvalue);
                if (json_belsato != null && json_belsato.ContainsKey("time"))
                {
                    strExamTime = json_belsato.getAttribute("time").ToString();
                    // A time of "90" becomes "90分钟"; an empty time stays empty so the cell shows
                    // no bare unit.
                    if (!string.IsNullOrEmpty(strExamTime))
                    {
                        strExamTime += "分钟";
                    }
                }
                contents = ReplaceStringSpan(contents, "belsato_time", "</td>", strExamTime);           
            }
            catch (Exception ex)
            {

            }
            return contents;
        }
        /// <summary>
        /// Replaces from the last "&lt;" before strFormName up to, but not including, the next
        /// strEnd_Exclude. "&lt;td&gt;&lt;span&gt;belsato_grade&lt;/span&gt;&lt;/td&gt;" with "3"
        /// becomes "&lt;td&gt;3&lt;/td&gt;". The source is returned unchanged when any marker is
        /// missing.
        /// </summary>
        private static string ReplaceStringSpan(string strSource, string strFormName, string strEnd_Exclude, string strReplace)
        {
            // Only the first occurrence of the marker is replaced; the marker search is
            // case-sensitive while the end-tag search ignores case under the current culture.
            int index_FormName = strSource.IndexOf(strFormName);
            //没有此字符,不执行替换工作
            if (index_FormName < 0)
            {
                return strSource;
            }
            // Searching backward from the marker finds the "<" of the tag that directly wraps it,
            // so that wrapper tag is removed together with the marker text.
            int index_start = strSource.LastIndexOf("<", index_FormName);
            //没有此节的开始字符,不执行替换
            if (index_start < 0)
            {
                return strSource;
            }
            int index_end = strSource.IndexOf(strEnd_Exclude, index_start, System.StringComparison.CurrentCultureIgnoreCase);
            //没有此节的大于字符,不执行替换
            if (index_end < 0)
            {
                return strSource;
            }
            // The end tag itself is kept because the second Substring starts at index_end.
            strSource = strSource.Substring(0, index_start) + strReplace + strSource.Substring(index_end);
            return strSource;
        }

    }
}
