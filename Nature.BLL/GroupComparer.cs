/*
 * Sorts JsonObject items by their integer "sort" attribute, and items with equal sort values are
 * ordered by integer "id".
 */
using System;
using System.Collections.Generic;
using Nature.Common.Json;

namespace Nature.BLL
{
    /// <summary>
    /// 试卷中对考试范围队列比较器类
    /// </summary>
    public class GroupComparer : IComparer<JsonObject>
    {
        #region IComparer 成员

        public int Compare(JsonObject x, JsonObject y)
        {
            int xSort = Convert.ToInt32(x.getAttribute("sort"));
            int ySort = Convert.ToInt32(y.getAttribute("sort"));
            if (xSort == ySort)
            {
                // Ties fall back to id. For example, sort 2 with id 7 comes before sort 2 with id
                // 9.
                return Convert.ToInt32(x.getAttribute("id")).CompareTo(Convert.ToInt32(y.getAttribute("id")));
            }
            return xSort.CompareTo(ySort);
        }

        #endregion
    }
}
