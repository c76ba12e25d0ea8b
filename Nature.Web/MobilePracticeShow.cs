/*
 * Holds the data for showing one practice problem: text fields, integer IDs for the current, next
 * and previous problem, progress, a score and JSON collections. Each property just reads or writes
 * its own backing field, with no checks or logic, so callers fill an instance and other code reads
 * it back. Unset string and ExtObject fields stay null and unset integers stay 0, but a few fields
 * get starting values, noted where they are declared.
 */
using System.Collections.Generic;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using Nature.BLL;
using Nature.Common;
using Nature;
using Nature.Common.Json;

public class MobilePracticeShow
{
    private string _problemMain;
    private string _groupMain;
    private string _problemType;
    private string _studentAnswer;
    private string _trueAnswer;
    private string _description;
    private string _problemDetails;
    private ExtObject _ext;

    private int _blankCount;
    private string _partitionHelp;
    /// <summary>
    /// The current, next and previous problem IDs and the progress are plain ints with no range
    /// checks, so each reads 0 until a caller sets it.
    /// </summary>
    private int _curProblemID;
    private int _nextProblemID;
    private int _preProblemID;
    private int _curProgress;
    private int _basicType;
    /// <summary>
    /// Unlike the other numbers, the full score starts at 1 rather than 0, so FullScore returns 1
    /// when no caller has set it.
    /// </summary>
    private double _fullscore = 1;
    private int _practiceID;
    private int _totalProblemID;
    private string _groupPreamble;
    /// <summary>
    /// Starts as an empty array, so reading Subs before any assignment gives an empty array rather
    /// than null; the setter still accepts null.
    /// </summary>
    private JsonArray _subs = new JsonArray();
    private int _multiCount;
    /// <summary>
    /// Unlike _subs, this starts as null, so code reading BlankJson must allow for null until a
    /// value is assigned.
    /// </summary>
    private JsonArray blankJson = null;
    /// <summary>
    /// Starts as an empty list; Keys hands out this same list object, so adding to the returned
    /// list changes this instance's keys.
    /// </summary>
    private System.Collections.Generic.List<string> _keys = new System.Collections.Generic.List<string>();
    private int _problemGroupId;


    public string ProblemMain
    {
        get { return _problemMain; }
        set { _problemMain = value; }
    }
    public string GroupMain
    {
        get { return _groupMain; }
        set { _groupMain = value; }
    }
    public string ProblemType
    {
        get { return _problemType; }
        set { _problemType = value; }
    }
    public string StudentAnswer
    {
        get { return _studentAnswer; }
        set { _studentAnswer = value; }
    }
    public string TrueAnswer
    {
        get { return _trueAnswer; }
        set { _trueAnswer = value; }
    }
    public string Description
    {
        get { return _description; }
        set { _description = value; }
    }
    public string ProblemDetails
    {
        get { return _problemDetails; }
        set { _problemDetails = value; }
    }
    public ExtObject Ext
    {
        get { return _ext; }
        set { _ext = value; }
    }

    public int BlankCount
    {
        get { return _blankCount; }
        set { _blankCount = value; }
    }
    public string PartitionHelp
    {
        get { return _partitionHelp; }
        set { _partitionHelp = value; }
    }
    public int CurProblemID
    {
        get { return _curProblemID; }
        set { _curProblemID = value; }
    }
    public int NextProblemID
    {
        get { return _nextProblemID; }
        set { _nextProblemID = value; }
    }
    public int PreProblemID
    {
        get { return _preProblemID; }
        set { _preProblemID = value; }
    }
    public int CurProgress
    {
        get { return _curProgress; }
        set { _curProgress = value; }
    }
    public int BasicType
    {
        get { return _basicType; }
        set { _basicType = value; }
    }
    public int PracticeID
    {
        get { return _practiceID; }
        set { _practiceID = value; }
    }
    public int TotalProblemID
    {
        get { return _totalProblemID; }
        set { _totalProblemID = value; }
    }
    public string GroupPreamble
    {
        get { return _groupPreamble; }
        set { _groupPreamble = value; }
    }
    public JsonArray Subs
    {
        get { return _subs; }
        set { _subs = value; }
    }
    /// <summary>
    /// The getter returns the stored list itself, not a copy, and the setter replaces it, null
    /// included.
    /// </summary>
    public List<string> Keys
    {
        get { return _keys; }
        set { _keys = value; }
    }
    public int MultiCount
    {
        get { return _multiCount; }
        set { _multiCount = value; }
    }
    public double FullScore
    {
        get { return _fullscore; }
        set { _fullscore = value; }
    }
    public int ProblemGroupId
    {
        get { return _problemGroupId; }
        set { _problemGroupId = value; }
    }

    public JsonArray BlankJson
    {
        get { return blankJson; }
        set { blankJson = value; }
    }
}
