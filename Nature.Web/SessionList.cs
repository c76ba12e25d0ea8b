/*
 * Names the keys used for Session entries, so pages and helpers such as LoginChecker read and
 * write the same entries. Each field's value is the key string. Most values equal the field name,
 * but a few differ in prefix or case.
 */
using Nature.BLL;
using System.Security.Cryptography.X509Certificates;
using ThoughtWorks.QRCode.Codec;

using Nature.Model;
using Nature.Common;
using Nature.Common.Json;
using Nature.Token;
using System.DirectoryServices;

using System.Web;
using System;

using System.Security.Cryptography;
/// <summary>
/// SessionList 的摘要说明
/// </summary>
public class SessionList
{
    /// <summary>
    /// Login writes both LoginUserID and Practice_LoginUserID. GetUserID tries this key first, and
    /// the CheckLoginState methods read it through the literal string.
    /// </summary>
    public static string LoginUserID = "LoginUserID";
    public static string CurUserHostAddress = "CurUserHostAddress";
    public static string CurUserLogIDs = "CurUserLogIDs";

    public static string PA_DE_TypeSettings = "PA_DE_TypeSettings";
    public static string PA_DE_ContentTypeSettings = "PA_DE_ContentTypeSettings";
    public static string PA_DE_PaperType = "PA_DE_PaperType";
    public static string PA_DE_ContentLevel = "PA_DE_ContentLevel";
    public static string PA_DE_ContentPercent = "PA_DE_ContentPercent";
    public static string PA_DE_FeaturePercent = "PA_DE_FeaturePercent";
    public static string PA_DE_ContentRoot = "PA_DE_ContentRoot";
    public static string PA_DE_FeatureWeights = "PA_DE_FeatureWeights";
    public static string courseXML = "courseXML";
    public static string PA_DE_ContentIDs = "PA_DE_ContentIDs";
    public static string CurEditingPaperID = "CurEditingPaperID";

    public static string CurImageDic_Edit = "CurImageDic_Edit";
    /// <summary>
    /// The value drops the Cur prefix, so any code using the literal must use CourseIDsStr.
    /// </summary>
    public static string CurCourseIDsStr = "CourseIDsStr";
    public static string CurSourceType = "CurSourceType";
    public static Nature.BLL.ProblemModel ProblemModelContent = ProblemModelContent;

    public static string CurImportFileName = "CurImportFileName";
    public static string CurServerTextFile = "CurServerTextFile";

    public static string CurCourseID = "CurCourseID";
    public static string CurContentID = "CurContentID";

    /// <summary>
    /// Value starts lower-case, unlike the field name.
    /// </summary>
    public static string CurTextSettings = "curTextSettings";

    public static string CurTextLoader = "curTextLoader";
    public static string CurTextProblemParser = "curTextProblemParser";

    public static string curTextFeatureValues = "curTextFeatureValues";

    public static string ReadProblems = "readProblems";
    public static string TotalProblems = "totalProblems";

    public static string CurImageDic_Txt2DB = "CurImageDic_Txt2DB";

    public static string PR_ST_Single_CourseIDs = "PR_ST_Single_CourseIDs";
    public static string PR_ST_Double_CourseIDs = "PR_ST_Double_CourseIDs";
    public static string PR_ST_TotalCount = "PR_ST_TotalCount";
    public static string PR_ST_Single_ResultTable = "PR_ST_Single_ResultTable";
    public static string PR_ST_Double_ResultTable = "PR_ST_Double_ResultTable";
    public static string PR_ST_Double_ContentsTable = "PR_ST_Double_ContentsTable";

    /// <summary>
    /// Second login key. GetUserID checks it after LoginUserID, and PRIVERIXLogin checks it to
    /// decide whether a request with an expired token keeps its session.
    /// </summary>
    public static string Practice_LoginUserID = "Practice_LoginUserID";

    /// <summary>
    /// Although marked obsolete, LoginChecker.GetBranchGroupID still reads the same key through the
    /// literal "BranchGroupID".
    /// </summary>
    [Obsolete]
    public static string BranchGroupID = "BranchGroupID";

}
