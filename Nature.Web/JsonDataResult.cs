/*
 * Holds a JSON result object: either a total plus a data list for grid responses, or a pair of
 * answer and student lists. Its public fields are filled only by the constructors.
 */
using System.Collections;
using System.Collections.Generic;


/// <summary>
/// Json返回类型，不带Total.用于datatable
/// </summary>
public class JsonDataResult
{
    public int total;

    public IList data;

    public IList Answers;

    public IList Students;

    /// <summary>
    /// 带Total.用于数据集合结果类
    /// </summary>
    /// <param name="total"></param>
    /// <param name="data"></param>

    public JsonDataResult(int total, IList data)
    {
        this.total = total;
        this.data = data;
    }

    /// <summary>
    /// 带Total.用于数据集合结果类
    /// </summary>
    /// <param name="data"></param>
    public JsonDataResult(IList data)
    {
        // The total is taken from the list's own count, so data must not be null here.
        this.total = data.Count;
        this.data = data;
    }



    /// <summary>
    /// Only the answer and student lists are set here. total stays 0 and data stays null.
    /// </summary>
    public JsonDataResult(IList Answers, IList Students)
    {
        this.Answers = Answers;
        this.Students = Students;
    }
    
}
