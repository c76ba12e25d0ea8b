/*
 * Serializable wrapper around a list of PAPER objects. It is created with an empty list, so
 * Paperlist can be added to right after construction.
 */
using System;
using System.Collections.Generic;

namespace Nature.Model
{
    /// <summary>
    /// 试题对象
    /// </summary>
    [Serializable]
    public class PaperList
    {
        private List<PAPER> _paperlist;

        //构造函数
        public PaperList()
        {
            Paperlist = new  List<PAPER>();
        }

        /// <summary>
        /// 试题列表
        /// </summary>
        public List<PAPER> Paperlist
        {
            get { return _paperlist; }
            set { _paperlist = value; }
        }
    }
}
