/*
 * Wraps an NPOI sheet so callers read rows as arrays of display strings; the formula evaluator
 * passed in by Workbook.getSheet lets formula cells show their computed results.
 */
using System;
using NPOI.SS.UserModel;

namespace AppLibrary.ReadExcel
{
    /// <summary>
    /// Excel 工作表
    /// </summary>
    public class Sheet
    {
        private ISheet _sheet;
        private IFormulaEvaluator _evaluator;
        private DataFormatter _formatter = new DataFormatter();

        internal Sheet(ISheet sheet, IFormulaEvaluator evaluator)
        {
            _sheet = sheet;
            _evaluator = evaluator;
        }

        /// <summary>
        /// 取一行的单元格（行号从0开始），到该行最后一个有内容的列为止；空单元格的值为空串
        /// </summary>
        public Cell[] getRow(int row)
        {
            IRow sheetRow = _sheet.GetRow(row);
            if (sheetRow == null || sheetRow.LastCellNum <= 0)
            {
                return new Cell[0];
            }
            // LastCellNum is one past the last used column index, so cells in A and C give 3
            // entries, with B as an empty string.
            Cell[] cells = new Cell[sheetRow.LastCellNum];
            for (int i = 0; i < cells.Length; i++)
            {
                ICell sheetCell = sheetRow.GetCell(i);
                cells[i] = new Cell(sheetCell == null ? string.Empty : _formatter.FormatCellValue(sheetCell, _evaluator));
            }
            return cells;
        }
    }
}
