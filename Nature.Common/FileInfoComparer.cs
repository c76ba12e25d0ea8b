/*
 * Compares FileInfo objects by Name using ordinal character order with the arguments swapped, so
 * sorting yields names in descending order.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace Nature.Common
{
    /// <summary>
    /// 按文件名倒序排列文件（快照文件名含时间 yyyyMMddHHmmss，最近的排在前面）。
    /// </summary>
    public class FileInfoComparer : IComparer<FileInfo>
    {
        public int Compare(FileInfo x, FileInfo y)
        {
            return string.CompareOrdinal(y.Name, x.Name);
        }
    }
}
