/*
 * Opens an xls or xlsx file through NPOI and hands out Sheet wrappers by name, each with its own
 * formula evaluator created from the book.
 */
using System;
using System.IO;
using NPOI.SS.UserModel;

namespace AppLibrary.ReadExcel
{
    /// <summary>
    /// Excel 工作簿（xls、xlsx），由 NPOI 读取
    /// </summary>
    public class Workbook
    {
        private IWorkbook _book;

        private Workbook(IWorkbook book)
        {
            _book = book;
        }

        /// <summary>
        /// 打开 Excel 文件
        /// </summary>
        /// <param name="path">文件路径</param>
        public static Workbook getWorkbook(string path)
        {
            // FileShare.ReadWrite lets the file be read while another process has it open for
            // writing; the stream is closed once the IWorkbook is built.
            using (FileStream fs = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                return new Workbook(WorkbookFactory.Create(fs));
            }
        }

        /// <summary>
        /// 按名称取工作表，不存在时返回 null
        /// </summary>
        public Sheet getSheet(string name)
        {
            ISheet sheet = _book.GetSheet(name);
            return sheet == null ? null : new Sheet(sheet, _book.GetCreationHelper().CreateFormulaEvaluator());
        }
    }
}
