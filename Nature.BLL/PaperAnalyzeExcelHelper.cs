/*
 * Customizes the inherited Excel XML writer for paper analysis exports by overriding its style,
 * column and row hooks, all of which write into the inherited sb buffer.
 */
using System.Data;
using Nature.Common;
namespace Nature.BLL
{
    public class PaperAnalyzeExcelHelper : ExcelHelper
    {
        protected override void WriteStyles()
        {
            sb.AppendLine("<Styles>");
            WriteDefaultStyle();
            sb.AppendLine("<Style ss:ID=\"s21\">");
            sb.AppendLine(" <Alignment ss:Vertical=\"Bottom\" ss:WrapText=\"1\"/>");
            sb.AppendLine("</Style>");
            sb.AppendLine("</Styles>");
        }

        protected override void WriteColumns()
        {
            // Span counts the columns after the indexed one, so a 10-column table gives Span 7 and
            // sizes columns 3 through 10 at 22.5 points.
            sb.AppendLine("<Column ss:Index=\"3\" ss:AutoFitWidth=\"0\" ss:Width=\"22.5\" ss:Span=\"" +   (dt.Columns.Count - 3) + "\"/>");
        }

        protected override void WriteRows(DataTable dt)
        {
            // Assumes the table has at least five rows; rows 1 and 2 get the extra argument 50.
            WriteRow(dt.Rows[0]);
           
            WriteRow(dt.Rows[1], 50);

            WriteRow(dt.Rows[2], 50);
           

            WriteRow(dt.Rows[3]);

            WriteRow(dt.Rows[4]);

            for(int i = 5; i < dt.Rows.Count; i++)
            {
                WriteRow(dt.Rows[i]);
            }
        }
    }
}
