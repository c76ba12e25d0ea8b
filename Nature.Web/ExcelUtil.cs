/*
 * Loads a workbook with Aspose.Cells and turns each worksheet into a DataTable of the same name
 * inside one DataSet. The sheet's first row supplies the column names, and every later row up to
 * the last data row becomes a row of trimmed string values.
 */
using System.Data;
using Aspose.Cells;

/// <summary>
/// 读取Excel文件：每个工作表一张DataTable，首行为列名
/// </summary>
public class ExcelUtil
{
    public static DataSet ReadExcel(string fileName)
    {
        DataSet ds = new DataSet();
        Workbook wk = new Workbook(fileName);
        foreach (Worksheet sheet in wk.Worksheets)
        {
            DataTable dt = new DataTable(sheet.Name);
            Cells cells = sheet.Cells;
            int maxRow = cells.MaxDataRow;
            int maxColumn = cells.MaxDataColumn;
            for (int i = 0; i <= maxColumn; i++)
            {
                string top = cells[0, i].StringValue.Trim();
                //重名或空的列名由DataTable自动命名
                dt.Columns.Add(top.Length == 0 || dt.Columns.Contains(top) ? null : top);
            }
            // Row 0 holds the headers, so data starts at row 1, and each row reads as many cells
            // as the header made columns.
            for (int j = 1; j <= maxRow; j++)
            {
                DataRow dr = dt.NewRow();
                for (int n = 0; n < dt.Columns.Count; n++)
                {
                    dr[n] = cells[j, n].StringValue.Trim();
                }
                dt.Rows.Add(dr);
            }
            ds.Tables.Add(dt);
        }
        return ds;
    }
}
