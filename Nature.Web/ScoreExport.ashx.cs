/*
 * Builds an offline score spreadsheet for one paper and sends it as a download. ProcessRequest
 * checks the caller's rights, loads the paper's answer sheets and fills a DataTable. The table has
 * three fixed columns plus one numbered column per item in the first sheet's PRESULT node, four
 * label rows taken from that node's attributes, then one row per student. CreateExcelXml turns the
 * header list and the table into Excel XML spreadsheet text, which ExportUtil.WebExportFile writes
 * out. The header list and the table columns must be built in the same order, because the header
 * row is written from one and the data cells from the other.
 */
using System;
using System.Data;
using System.Collections.Generic;
using System.Web;
using System.Text;
using System.Web.SessionState;
using System.Xml;
using Nature.BLL;
using Nature.Model;
using Nature.Common.Export;


/// <summary>
/// Marked with IRequiresSessionState so the session is available while the request runs.
/// </summary>
public class ScoreExport : IHttpHandler, IRequiresSessionState
{

    /// <summary>
    /// A missing "pid" field converts to 0 and a non-numeric one throws. Returns without writing
    /// anything when the caller lacks rights or the paper has no answer sheets.
    /// </summary>
    public void ProcessRequest(HttpContext context)
    {
        if (!CheckPermission(context))
            return;
        int paperID = Convert.ToInt32(context.Request.Form["pid"]);

        List<Answersheet> answerList = Nature.BLL.PaperAnalyseManager.GetAnswerSheets(paperID);

        string excelFileName = "offLineScore.xls";

        // Header texts for the first worksheet row; they must match the DataTable columns added
        // below one-to-one and in the same order.
        List<string> xmlHeaders = new List<string>();
        xmlHeaders.Add("小题号");
        xmlHeaders.Add("学号");
        xmlHeaders.Add("姓名");

        if (answerList.Count > 0)
        {
            Answersheet firstSheet = answerList[0];
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(firstSheet.Results);
            XmlNode node = doc.DocumentElement.SelectSingleNode("//PRESULT");
            // The last child of PRESULT is skipped here and in every later loop. A node with 6
            // children therefore gives items 0 to 4, and 8 headers in all.
            for (int i = 0; i < node.ChildNodes.Count - 1; i++)
            {
                xmlHeaders.Add(i.ToString());
            }
        }
        else
        {
            // With no sheets there is no file, and the response is left empty.
            return;
        }
        // The table columns repeat the header list: the same three fixed names, then the same item
        // indexes.
        DataTable dt = new DataTable();
        dt.Columns.Add("小题号");
        dt.Columns.Add("学号");
        dt.Columns.Add("姓名");


        if (answerList.Count > 0)
        {
            Answersheet firstSheet = answerList[0];
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(firstSheet.Results);
            XmlNode node = doc.DocumentElement.SelectSingleNode("//PRESULT");
            for (int i = 0; i < node.ChildNodes.Count - 1; i++)
            {
                // Column names are the item indexes as strings, so later code addresses them with
                // column.ToString() or k.ToString().
                dt.Columns.Add(i.ToString());
            }
        }

        // 插入额外数据
        for (int m = 0; m < 4; m++)
        {
            // Four label rows come before the students. m picks the label written to the 姓名 column
            // and the attribute copied into each item column: 0 TYPEName, 1 Content, 2 trueAnswer,
            // 3 fullScore.
            DataRow dr = dt.NewRow();
            dr["小题号"] = "";
            dr["学号"] = "";

            if (m == 0)
            {
                dr["姓名"] = "题型";
            }
            else if (m == 1)
            {
                dr["姓名"] = "章节";
            }
            else if(m==2)
            {
                dr["姓名"] = "正确答案";
            }
            else if (m == 3)
            {
                dr["姓名"] = "满分";
            }

            int k;
            // k counts children from 1, so the test k < Count stops before the last child, as the
            // header loop does. column is the zero-based item column being filled.
            k = 1;
            if (answerList.Count > 0)
            {
                Answersheet firstSheet = answerList[0];
                XmlDocument doc = new XmlDocument();
                doc.LoadXml(firstSheet.Results);
                XmlNode node = doc.DocumentElement.SelectSingleNode("//PRESULT");
                int column = 0;
                foreach (XmlNode element in node.ChildNodes)
                {
                    if (k < node.ChildNodes.Count)
                    {
                        XmlElement newNode = (XmlElement)element;
                        // GetAttribute returns an empty string for a missing attribute, so absent
                        // data gives blank cells rather than an error.
                        string PID = newNode.GetAttribute("PID").ToString();
                        string TYPEName = newNode.GetAttribute("TYPEName").ToString();
                        string trueAnswer = newNode.GetAttribute("trueAnswer").ToString();
                        string fullScore = newNode.GetAttribute("fullScore").ToString();
                        string Content = newNode.GetAttribute("Content").ToString();

                        if (m == 0)
                        {
                            dr[column.ToString()] = TYPEName;
                        }
                        else if (m == 1)
                        {
                            dr[column.ToString()] = Content;
                        }
                        else if (m == 2)
                        {
                            dr[column.ToString()] = trueAnswer;
                        }
                        else if (m == 3)
                        {
                            dr[column.ToString()] = fullScore;
                        }

                        column++;
                        k++;
                    }

                }
            }
            dt.Rows.Add(dr);
        }

        // j numbers the students from 1 in the 小题号 column, in the order GetAnswerSheets returned
        // them.
        int j = 1;
        foreach (Answersheet answersheet in answerList)
        {
            DataRow dr = dt.NewRow();
            dr["学号"] = answersheet.StudentId;
            dr["姓名"] = answersheet.StudentName;
            dr["小题号"] = j.ToString();

            XmlDocument doc = new XmlDocument();

            doc.LoadXml(answersheet.Results);

            XmlNode node = doc.DocumentElement.SelectSingleNode("//PRESULT");
            int i = 1;
            int k = 0;
            // Item columns were sized from the first sheet, so every sheet is expected to have the
            // same number of PRESULT children. i starts at 1 to skip the last child; k is the
            // zero-based item column.
            foreach (XmlNode element in node.ChildNodes)
            {

                if (i < node.ChildNodes.Count)
                {
                    // The answer is the text of the item's first child's first child. When that
                    // inner node is absent, the cell is left blank.
                    if (element.FirstChild.FirstChild == null)
                    {
                        dr[k.ToString()] = "";
                    }
                    else
                    {
                        dr[k.ToString()] = element.FirstChild.FirstChild.InnerText;
                    }

                    i++;
                    k++;
                }
            }
            j++;

            dt.Rows.Add(dr);
        }



        // write excel.
        string xmlBuffer = CreateExcelXml(context, xmlHeaders, dt, excelFileName);
        string brower = context.Request.Form["brower"];
        // The built text is handed to ExportUtil under the fixed name offLineScore.xls.
        ExportUtil.WebExportFile(excelFileName, xmlBuffer);


    }

   

    /// <summary>
    /// False makes ASP.NET create a new handler instance for each request.
    /// </summary>
    public bool IsReusable
    {
        get
        {
            return false;
        }
    }




    /// <summary>
    /// Allowed only for a logged-in user (ID above 0) who holds either the Exam_Score or the
    /// Exam_QueryScore right.
    /// </summary>
    public bool CheckPermission(HttpContext context)
    {
        int userID = LoginChecker.GetUserID();
        return userID > 0 && (Right.GetRightItem(userID, (int)Rights.Exam_Score) || Right.GetRightItem(userID, (int)Rights.Exam_QueryScore));
    }

    #region export excel

    /// <summary>
    /// Writes a file straight to the response from a four-part array. result[0] is the file name,
    /// result[1] the content, result[2] "Excel" or "Word" to choose the content type, and result[3]
    /// a browser marker. With any other result[2], the content type is left as it was.
    /// </summary>
    private void Export(string[] result, HttpContext context, bool isDecode)
    {
        // excel must use this content type, in order to use IE open it not popuping a download form.
        if (result[2] == "Excel")
        {
            context.Response.ContentType = "application/vnd.ms-excel";
        }
        else if (result[2] == "Word")
        {
            context.Response.ContentType = "application/ms-word";
        }
        
        // download file name definder.
        if (result[3] == "FF")
        {
            // The "FF" marker sends the file name unencoded; any other value URL-encodes it as
            // UTF-8.
            context.Response.AddHeader("content-disposition", "attachment; filename=" + result[0]);
        }
        else
        {
            context.Response.AddHeader("content-disposition", "attachment; filename=" + HttpUtility.UrlEncode(result[0], Encoding.UTF8));
        }

        if (isDecode)
        {
            // isDecode means the content arrived URL-encoded and is decoded before writing.
            context.Response.Write(HttpUtility.UrlDecode(result[1]));
        }
        else
        {
            context.Response.Write(result[1]);
        }
        // CompleteRequest skips the remaining pipeline events and goes to EndRequest, so later
        // handlers add nothing to the file.
        HttpContext.Current.ApplicationInstance.CompleteRequest();
        
    }

    /// <summary>
    /// Produces the whole workbook as one string. headers give the column widths and the first row,
    /// and every DataTable row becomes a worksheet row whose cells are all typed as strings in
    /// column order.
    /// </summary>
    private string CreateExcelXml(HttpContext context, List<string> headers, DataTable dt, string fileName)
    {
        StringBuilder sb = new StringBuilder();
        DateTime created = new DateTime();
        sb.Append("<?xml version=\"1.0\" encoding=\"utf-8\"?> ");   
	     sb.Append(" <ss:Workbook xmlns:ss=\"urn:schemas-microsoft-com:office:spreadsheet\" xmlns:x=\"urn:schemas-microsoft-com:office:excel\" xmlns:o=\"urn:schemas-microsoft-com:office:office\"> ");   
		 sb.Append(" <o:DocumentProperties><o:Title>离线成绩</o:Title><Created>" + created.ToString() + "</Created></o:DocumentProperties>");
	     sb.Append(" <ss:ExcelWorkbook>");   
	    sb.Append("   <ss:WindowHeight>9000</ss:WindowHeight>"); 
	    sb.Append("   <ss:WindowWidth>9000</ss:WindowWidth>"); 
	    sb.Append("   <ss:ProtectStructure>False</ss:ProtectStructure>");   
	    sb.Append("   <ss:ProtectWindows>False</ss:ProtectWindows>");   
	     sb.Append(" </ss:ExcelWorkbook>");   
	     // Of these styles, the header row uses "even" and every data row uses "headercell".
	     sb.Append(" <ss:Styles>");  
	     sb.Append("   <ss:Style ss:ID=\"Default\">");  
	      sb.Append("   <ss:Alignment ss:Vertical=\"Top\" ss:WrapText=\"1\" />");   
	      sb.Append("   <ss:Font ss:FontName=\"宋体\" ss:Size=\"12\" />");
	      sb.Append("   <ss:Borders>");  
	       sb.Append("      <ss:Border ss:Color=\"#cccccc\" ss:Weight=\"1\" ss:LineStyle=\"Continuous\" ss:Position=\"Top\" />");   
	       sb.Append("      <ss:Border ss:Color=\"#cccccc\" ss:Weight=\"1\" ss:LineStyle=\"Continuous\" ss:Position=\"Bottom\" />");   
	       sb.Append("      <ss:Border ss:Color=\"#cccccc\" ss:Weight=\"1\" ss:LineStyle=\"Continuous\" ss:Position=\"Left\" />");   
	       sb.Append("      <ss:Border ss:Color=\"#cccccc\" ss:Weight=\"1\" ss:LineStyle=\"Continuous\" ss:Position=\"Right\" />");   
	     sb.Append("   </ss:Borders>");  
	     sb.Append("   <ss:Interior />");   
	     sb.Append("   <ss:NumberFormat />");   
	     sb.Append("   <ss:Protection />");   
	     sb.Append(" </ss:Style>");   
	     sb.Append(" <ss:Style ss:ID=\"title\">");   
	     sb.Append("   <ss:Borders />");    
	    sb.Append("   <ss:Font />");   
	     sb.Append("   <ss:Alignment ss:WrapText=\"1\" ss:Vertical=\"Center\" ss:Horizontal=\"Center\" />");   
	     sb.Append("   <ss:NumberFormat ss:Format=\"@\" />");   
	    sb.Append(" </ss:Style>");      
	     sb.Append(" <ss:Style ss:ID=\"headercell\">");   
	     sb.Append("   <ss:Alignment ss:WrapText=\"1\" ss:Horizontal=\"Center\" />");     
	     sb.Append("   <ss:Interior ss:Pattern=\"Solid\" ss:Color=\"#ffffff\" />");   
	     sb.Append(" </ss:Style>");   
	     sb.Append(" <ss:Style ss:ID=\"even\">");   
	      sb.Append("   <ss:Alignment ss:Horizontal=\"Center\" ss:Vertical=\"Top\" ss:WrapText=\"1\" />");      
	      sb.Append("   <ss:Interior ss:Pattern=\"Solid\" ss:Color=\"#ffffff\" />");   
	    sb.Append(" </ss:Style>");   
	     sb.Append(" <ss:Style ss:Parent=\"even\" ss:ID=\"evendate\">");    
	     sb.Append("   <ss:NumberFormat ss:Format=\"[ENG][$-409]yyyy:mmm:dd;@\" />");    
	     sb.Append("   <ss:Alignment ss:WrapText=\"1\" ss:Horizontal=\"Center\" />");   
	    sb.Append(" </ss:Style>");   
	    sb.Append(" <ss:Style ss:Parent=\"even\" ss:ID=\"evenint\">");   
	     sb.Append("   <ss:NumberFormat ss:Format=\"0\" />");    
	     sb.Append("   <ss:Alignment ss:WrapText=\"1\" ss:Horizontal=\"Center\" />");   
	    sb.Append("</ss:Style>");   
	     sb.Append("<ss:Style ss:Parent=\"even\" ss:ID=\"evenfloat\">");   
	    sb.Append("   <ss:NumberFormat />");   
	     sb.Append("   <ss:Alignment ss:WrapText=\"1\" ss:Horizontal=\"Center\" />");   
	    sb.Append("</ss:Style>");   
	    sb.Append("<ss:Style ss:ID=\"odd\">");   
	     sb.Append("  <ss:Alignment ss:Horizontal=\"Center\" ss:Vertical=\"Top\" ss:WrapText=\"1\" />");  
		sb.Append("  <ss:Interior ss:Pattern=\"Solid\" ss:Color=\"#ffffff\" />"); 
	     sb.Append("</ss:Style>");   
	     sb.Append("<ss:Style ss:Parent=\"odd\" ss:ID=\"odddate\">");  
	   sb.Append("  <ss:NumberFormat ss:Format=\"[ENG][$-409]yyyy:mmm:dd;@\" />");    
	     sb.Append("  <ss:Alignment ss:WrapText=\"1\" ss:Horizontal=\"Center\" />");    
	    sb.Append("</ss:Style>");   
	    sb.Append("<ss:Style ss:Parent=\"odd\" ss:ID=\"oddint\">");   
	     sb.Append("  <ss:NumberFormat ss:Format=\"0\" />");    
	     sb.Append("  <ss:Alignment ss:WrapText=\"1\" ss:Horizontal=\"Center\" />");    
	    sb.Append("</ss:Style>");   
	    sb.Append("<ss:Style ss:Parent=\"odd\" ss:ID=\"oddfloat\">");  
	     sb.Append("  <ss:NumberFormat />");   
	     sb.Append("  <ss:Alignment ss:WrapText=\"1\" ss:Horizontal=\"Center\" />");   
	    sb.Append("</ss:Style>");  
	   sb.Append("</ss:Styles>");   
	   sb.Append("<ss:Worksheet ss:Name=\"离线成绩\">");   
	   sb.Append("<ss:Names>"); 
	   sb.Append("  <ss:NamedRange ss:Name=\"Print_Titles\" ss:RefersTo=\"=离线成绩单!R1:R2\"/>");  
	    sb.Append("</ss:Names>");    
	    // The expanded counts exceed the real table size. With 8 columns and 9 rows (4 label rows
	    // and 5 students), they read 12 and 11, which still cover the 8 columns and the 10 written
	    // rows including the header row.
	    sb.Append("<ss:Table x:FullRows=\"1\" x:FullColumns=\"1\" ss:ExpandedColumnCount=\"" + (dt.Columns.Count + 4) + "\" ss:ExpandedRowCount=\"" + (dt.Rows.Count + 2) + "\">");   
	   // One 70-point auto-fit column is declared per header.
	   foreach (string header in headers)
        {
            sb.Append("<ss:Column ss:AutoFitWidth=\"1\" ss:Width=\"70\" />");
        }

	    sb.Append("<ss:Row>");    
         foreach(string header in headers)
          {
              // SecurityElement.Escape replaces &, <, >, double quote and apostrophe with
              // entities, so header text cannot break the XML.
              sb.Append(" <ss:Cell ss:StyleID=\"even\"><ss:Data ss:Type=\"String\">" + System.Security.SecurityElement.Escape(header) + "</ss:Data></ss:Cell> ");
          }
	    sb.Append("</ss:Row>");
        foreach (DataRow dr in dt.Rows)
        {
            sb.Append("<ss:Row>");
            for (int j = 0; j < dt.Columns.Count;j++ )
            {
                // Convert.ToString turns the DBNull of an unset cell into an empty string, and the
                // same escaping then applies.
                string cellText = System.Security.SecurityElement.Escape(Convert.ToString(dr[dt.Columns[j].ColumnName]));
                 sb.Append("<ss:Cell ss:StyleID=\"headercell\"><ss:Data ss:Type=\"String\">" + cellText + "</ss:Data></ss:Cell>");   
            }
          
            sb.Append("</ss:Row>"); 
        }
        sb.Append("</ss:Table>");    
	   // Page setup: landscape, horizontally centred, fit to page, with a page-number footer.
	   // &amp;P and &amp;N are the escaped forms of Excel's page-number and page-count codes.
	   sb.Append("  <WorksheetOptions xmlns=\"urn:schemas-microsoft-com:office:excel\"><PageSetup><Layout x:Orientation=\"Landscape\" x:CenterHorizontal=\"1\"/><Footer x:Data=\"Page &amp;P of &amp;N\"/><PageMargins x:Bottom=\"0.8\" x:Left=\"0.5\" x:Right=\"0.5\" x:Top=\"0.5\"/></PageSetup><FitToPage/><Print><FitHeight>32767</FitHeight><PrintErrors>Blank</PrintErrors><ValidPrinterInfo/><VerticalResolution>600</VerticalResolution></Print><Selected/><DoNotDisplayGridlines/><Panes><Pane><Number>3</Number><ActiveRow>7</ActiveRow><ActiveCol>2</ActiveCol></Pane></Panes><ProtectObjects>False</ProtectObjects><ProtectScenarios>False</ProtectScenarios></WorksheetOptions>");   
	     sb.Append(" </ss:Worksheet>");   
	     sb.Append(" <ss:ExcelWorkbook><ss:WindowHeight>9000</ss:WindowHeight><ss:WindowWidth>9000</ss:WindowWidth><ss:ProtectStructure>False</ss:ProtectStructure><ss:ProtectWindows>False</ss:ProtectWindows></ss:ExcelWorkbook>");   
	     sb.Append(" </ss:Workbook>");

        return sb.ToString();
    }

   
    #endregion

}
