/*
 * Computes per-problem scores for a paper so that they add up to a target total. The posted
 * problem list is parsed into ID/mark pairs. The target comes from the paper design named in
 * session, or from session totals. Each problem's weight is fetched through
 * Pro_FeaManager.GetValue. Adjust2 then scales those weights to the target in place, overwriting
 * the posted marks, and the handler returns the adjusted scores as JSON, or a plain-text error
 * message with an Error header if anything throws.
 */
using System;
using System.Data;
using System.Web;
using System.Web.SessionState;
using Nature.BLL;
using Nature.Model;
using Nature.Common.Json;
using Nature.Common;
using Nature.Common.Security;
using System.Collections.Generic;

public class PaperAdjustAutoMarks : IHttpHandler, IRequiresSessionState
{

    public void ProcessRequest(HttpContext context)
    {
      
            try
            {
                // Nothing is written when this check returns false, so the caller then gets an
                // empty response.
                if (CheckUser.checkUserTimeOut())
                {
                    context.Response.ClearContent();
                    context.Response.ContentType = "application/json";

                    string ProblemInfo = context.Request.Form["paperInfo"];//试题信息
                    string DesignScore = context.Request.Form["totalScore"];//试卷设计分值
                    // The posted value is a comma-separated list of objects without brackets, and
                    // wrapping it makes it a single JSON array.
                    ProblemInfo = "[" + ProblemInfo + "]";
                    Dictionary<int, double> ProblemSet = new Dictionary<int, double>();
                    Dictionary<int, double> ProblemMarkSet = new Dictionary<int, double>();

                    JsonTextParser parser = new JsonTextParser();
                    JsonArray problemArray = (JsonArray)parser.Parse(ProblemInfo);
                    double _Single = 1;
                    double _Multiple = 0;
                    double _choice = 0;
                    float tScore = 0;//分值
                    float sumWgt = 0;//权重

                    //取出问题 ID及分值，分类存储
                    foreach (object item in problemArray.Items)
                    {
                        JsonObject json = (JsonObject)item;
                        // Dictionary.Add throws on a repeated ID, and Convert throws on a missing
                        // or non-numeric value; either ends in the catch block below.
                        ProblemSet.Add(Convert.ToInt32(json.getAttribute("ID")),
                            Convert.ToDouble(json.getAttribute("Mark")));
                    }


                    // Only the literal true, in any case, selects the design record; otherwise
                    // both session totals must be present and parse as floats.
                    if (context.Session["useTemplate"] != null && context.Session["useTemplate"].ToString().ToLower() == "true")
                    {
                        tScore = PAPERDESIGNManager.GetPaperDesign(Convert.ToInt32(context.Session["paperDesignID"].ToString())).Score;
                        sumWgt = PAPERDESIGNManager.GetPaperDesign(Convert.ToInt32(context.Session["paperDesignID"].ToString())).Weight;

                    }
                    else
                    {
                        tScore = float.Parse((context.Session["totalScore"]).ToString());
                        sumWgt = float.Parse((context.Session["sumWeight"]).ToString());
                    }
                    //获取所有问题的选项最低分
                    foreach (KeyValuePair<int, double> problem in ProblemSet)
                    {

                        // Adjust2 shares out the total by these fetched values, not by the posted
                        // marks; the posted marks only decide which IDs are returned.
                        ProblemMarkSet.Add(problem.Key, (double)Pro_FeaManager.GetValue(problem.Key, 2));
                    }
                    //======状态调整
                    Adjust2(ProblemSet, ProblemMarkSet, tScore);
                    List<JsonObject> scoreNodes = new List<JsonObject>();
                    JsonObject result = new JsonObject();
                    foreach (KeyValuePair<int, double> problemScore in ProblemSet)
                    {
                        JsonObject item = new JsonObject();
                        item.setAttribute("problemID", problemScore.Key);
                        // Scores are built from repeated additions of 0.1 or 0.5, so they can
                        // carry binary floating-point error, which rounding to two decimals hides.
                        item.setAttribute("problemScore", Math.Round(problemScore.Value, 2));
                        scoreNodes.Add(item);
                    }

                    result.setAttribute("success", true);
                    result.setAttribute("data", scoreNodes.ToArray());
                    context.Response.Write(result.ToString());
                }
            }
            catch (Exception e)
            {
                context.Response.AddHeader("Error", "exception");
                Nature.Common.Logger.getInstance().WriteLog(Nature.Common.Logger.LEVEL.ERROR, "PaperAdjustAutoMarks.ashx", e.Message + "\n" + e.StackTrace);
                context.Response.Write("错误信息：" + e.Message);
            }
        


    }


    #region ==========================按比例调整试题分值============================
    /// <summary>
    /// 按比例调整试题分值
    /// </summary>
    /// <param name="ProblemSet">分值集合</param>
    /// <param name="ProblemMarkSet">试题分数集合</param>
    /// <param name="DesignScore">样卷总分</param>
    public bool Adjust2(Dictionary<int, double> ProblemSet, Dictionary<int, double> ProblemMarkSet, float DesignScore)
    {
        double ProblemSum = 0;//试题总分
        double MinScore = 999;//最小值
        foreach (double DoubleMark in ProblemMarkSet.Values)
        {
            double MarkItem = DoubleMark;
            ProblemSum += MarkItem;
            if (MarkItem < MinScore)
                MinScore = MarkItem;
        }
        //步长
        double stepLength = 0.1;
        // A step of 0.5 is used only when even the smallest problem's share of the total exceeds
        // 0.5. For example, weights 1,1,1 with a total of 10 give a smallest share of 3.33, so the
        // step is 0.5.
        if (MinScore / ProblemSum * DesignScore > 0.5)
        {
            stepLength = 0.5;
        }

        //首次赋予分数，为进行试题分数调整做准备
        double nowSum = 0;//当前类型分值总和
        Dictionary<int, double> DevationSet = new Dictionary<int, double>(); //记录当前试题分数变化差值
        System.Data.DataTable sumLooper = new DataTable();
        sumLooper.Columns.Add();
        foreach (KeyValuePair<int, double> problemMark in ProblemMarkSet)
        {

            double curScore = problemMark.Value / ProblemSum * DesignScore;
            // Math.Round sends midpoints to the even value, so 2.5 steps becomes 2. In the
            // example, each 3.33 is 6.67 steps, which rounds to 7, giving 3.5 each and nowSum
            // 10.5.
            curScore = Math.Round(curScore / stepLength) * stepLength;
            nowSum += curScore;  //累加试题分数，保证每个试题类型累计与样卷相符
            ProblemSet[problemMark.Key] = curScore;
            // A positive entry marks a problem that got more than its share after rounding, and a
            // negative entry marks one that got less.
            DevationSet.Add(problemMark.Key, curScore / DesignScore - problemMark.Value / ProblemSum);
        }

        //与要求值相比，总值偏差
        double Deviation = nowSum - DesignScore;
        if (Deviation != 0)
        {
            //微调试题分数，每次调整一次，循环调整直到总值与需求值最接近
            List<int> IDs = new List<int>();
            // Each pass moves Deviation by exactly one step toward zero, so the loop stops once it
            // is within half a step; the extra 0.001 absorbs floating-point error. In the example,
            // an excess of 0.5 takes one pass.
            while (Math.Abs(Deviation - 0) > stepLength / 2 + 0.001)
            {
                if (Deviation > 0)
                {//总值比需求值大，需要减少
                    int targetID = 0;
                    double curLarge = -999;
                    //取出 试题分值与实际值偏差最大的（扣分最狠的）一个
                    foreach (KeyValuePair<int, double> DevItem in DevationSet)
                    {
                        // The strict comparison keeps the first entry enumerated when values tie;
                        // in the example all three are equal, so the first problem drops to 3.0.
                        if (curLarge < DevItem.Value)
                        {
                            curLarge = DevItem.Value;
                            targetID = DevItem.Key;
                        }
                    }
                    ProblemSet[targetID] = ProblemSet[targetID] - stepLength;   //扣除
                    Deviation = Deviation - stepLength;
                    // The share is recomputed against nowSum, the first rounded total, which this
                    // loop never updates.
                    DevationSet[targetID] = ProblemSet[targetID] / nowSum - ProblemMarkSet[targetID] / ProblemSum;
                }
                else
                {   //总值比需求值小，需要增加
                    int targetID = 0;
                    double curLow = 999;
                    //取出 分值与实际值偏差最大的（扣分最少的)
                    foreach (KeyValuePair<int, double> DevItem in DevationSet)
                    {
                        // Picks the most under-allocated problem, again keeping the first entry
                        // enumerated when values tie.
                        if (curLow > DevItem.Value)
                        {
                            curLow = DevItem.Value;
                            targetID = DevItem.Key;
                        }
                    }
                    ProblemSet[targetID] = ProblemSet[targetID] + stepLength;   //增加
                    

                    Deviation = Deviation + stepLength;
                    DevationSet[targetID] = ProblemSet[targetID] / nowSum - ProblemMarkSet[targetID] / ProblemSum;

                }

            }

        }
        // The adjusted scores come back through ProblemSet, and the return value is always false.
        return false;
    }
    #endregion

    /// <summary>
    /// Returning false tells ASP.NET not to reuse this handler instance for later requests.
    /// </summary>
    public bool IsReusable
    {
        get
        {
            return false;
        }
    }
}
