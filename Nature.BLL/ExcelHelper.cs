/*
 * Produces one SpreadsheetML workbook string with a single worksheet from a DataTable. Export
 * stores the table and a fresh StringBuilder in fields, then calls the virtual steps in document
 * order (styles, columns, rows), and subclasses append to the same sb. The base class writes no
 * header row and no column definitions.
 */
using System;
using System.Data;
using System.Security;
using System.Text;

namespace Nature.BLL
{
    /// <summary>
    /// 把 DataTable 写成 Excel 可打开的 XML 表格（SpreadsheetML）。子类可改写样式、列宽和行的写法。
    /// </summary>
    public class ExcelHelper
    {
        protected StringBuilder sb;
        protected DataTable dt;

        /// <summary>
        /// 生成整个工作簿的 XML
        /// </summary>
        public string Export(DataTable table)
        {
            dt = table;
            sb = new StringBuilder();
            sb.AppendLine("<?xml version=\"1.0\" encoding=\"utf-8\"?>");
            sb.AppendLine("<?mso-application progid=\"Excel.Sheet\"?>");
            sb.AppendLine("<Workbook xmlns=\"urn:schemas-microsoft-com:office:spreadsheet\" xmlns:o=\"urn:schemas-microsoft-com:office:office\" xmlns:x=\"urn:schemas-microsoft-com:office:excel\" xmlns:ss=\"urn:schemas-microsoft-com:office:spreadsheet\">");
            WriteStyles();
            sb.AppendLine("<Worksheet ss:Name=\"" + SecurityElement.Escape(string.IsNullOrEmpty(dt.TableName) ? "Sheet1" : dt.TableName) + "\">");
            sb.AppendLine("<Table>");
            WriteColumns();
            WriteRows(dt);
            sb.AppendLine("</Table>");
            sb.AppendLine("</Worksheet>");
            sb.AppendLine("</Workbook>");
            return sb.ToString();
        }

        protected virtual void WriteStyles()
        {
            sb.AppendLine("<Styles>");
            WriteDefaultStyle();
            // Every cell written by WriteRow references style s21, so an override of WriteStyles
            // must still define it.
            sb.AppendLine("<Style ss:ID=\"s21\"/>");
            sb.AppendLine("</Styles>");
        }

        protected void WriteDefaultStyle()
        {
            sb.AppendLine("<Style ss:ID=\"Default\" ss:Name=\"Normal\">");
            sb.AppendLine(" <Alignment ss:Vertical=\"Bottom\"/>");
            sb.AppendLine(" <Font ss:FontName=\"宋体\" ss:Size=\"11\"/>");
            sb.AppendLine("</Style>");
        }

        /// <summary>
        /// Hook for Column elements, which sit inside Table before the first Row.
        /// </summary>
        protected virtual void WriteColumns()
        {
        }

        protected virtual void WriteRows(DataTable dt)
        {
            foreach (DataRow row in dt.Rows)
            {
                WriteRow(row);
            }
        }

        protected void WriteRow(DataRow row)
        {
            WriteRow(row, 0);
        }

        /// <summary>
        /// 写一行，height 大于 0 时固定行高
        /// </summary>
        protected void WriteRow(DataRow row, double height)
        {
            // A height of 0 or less leaves Excel to size the row; e.g. 20 gives <Row
            // ss:AutoFitHeight="0" ss:Height="20">.
            sb.AppendLine(height > 0 ? "<Row ss:AutoFitHeight=\"0\" ss:Height=\"" + height + "\">" : "<Row>");
            foreach (object value in row.ItemArray)
            {
                // Only these numeric types become Number cells; DateTime, bool, byte and DBNull
                // are written as String, with DBNull giving an empty string.
                bool isNumber = value is int || value is long || value is short || value is double || value is float || value is decimal;
                sb.Append("<Cell ss:StyleID=\"s21\"><Data ss:Type=\"" + (isNumber ? "Number" : "String") + "\">");
                // Escaping keeps <, & and quotes in the data from breaking the XML.
                sb.Append(SecurityElement.Escape(Convert.ToString(value)));
                sb.AppendLine("</Data></Cell>");
            }
            sb.AppendLine("</Row>");
        }
    }
}
