/*
 * Holds one cell's formatted display text; only this assembly creates instances, and the text
 * cannot change afterward.
 */
using System;

namespace AppLibrary.ReadExcel
{
    /// <summary>
    /// Excel 单元格，Value 为单元格显示的文本
    /// </summary>
    public class Cell
    {
        private string _value;

        internal Cell(string value)
        {
            _value = value;
        }

        public string Value
        {
            get { return _value; }
        }
    }
}
