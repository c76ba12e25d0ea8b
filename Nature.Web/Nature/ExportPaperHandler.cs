/*
 * Converts exam papers, answer keys and answer sheets into Word downloads. Preview HTML gets its
 * image paths mapped to server folders (and, for papers, hidden blocks removed), is inserted into
 * an Aspose.Words template and is saved as .docx. Each save method then unzips that package, edits
 * document.xml, its relationships and its content types with XmlDocument, and rezips or converts
 * it. GetDic_Equation must run first for the same paper, because it caches under
 * Paper_DIC_Equation_{paperID} the equation map that the save methods read to replace OFFICE_
 * placeholder drawings. Session keys paper_FileType, paper_PaperSize and paper_Columns carry
 * settings from the entry methods to the save methods.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;
using System.IO;
using System.Xml;
using System.Drawing;
using System.Web;
using Nature.Common;
using Nature.Common.Export;
using Aspose.Words;
using Aspose.Words.Drawing;
using Aspose.Words.Replacing;
namespace Nature
{
    #region 试卷导出辅助类
    /// <summary>
    /// 试卷导出辅助类
    /// </summary>
    public class ExportPaperHandler
    {
        #region 试卷分析数据导出excel
        private string paper_Median = string.Empty;
        private string paper_crowdNum = string.Empty;
        private string paper_normalS = string.Empty;
        private string paper_S1 = string.Empty;
        private string paper_S2 = string.Empty;
        private string paper_S3 = string.Empty;
        private string paper_paperName = string.Empty;
        private double paper_paperTotalScore = 0;
        private double paper_passScore = 0;
        private int temp_row_index = 0;
        /// <summary>
        /// Returns a comma-separated course ID string. When the posted courseIDs field is missing,
        /// empty or "0", it joins the IDs of every course of subject subID. Otherwise the posted
        /// value is returned as it stands, without any check of its format.
        /// </summary>
        private string getCourseIDs(int subID,HttpContext context)
        {
            string courseIDs = "";
            // "0" is treated like an empty field, so a request without a course filter gets all
            // courses of the subject.
            if (string.IsNullOrEmpty(context.Request.Form["courseIDs"]) || context.Request.Form["courseIDs"] == "0")
            {
                //获取专业的课程集合
                List<Nature.Model.COURSE> courseList = Nature.BLL.COURSEManager.GetCoursesBySubID(subID);
                foreach (Nature.Model.COURSE course in courseList)
                {
                    courseIDs += course.CourseID + ",";
                }
                // Drops the trailing comma left by the loop: courses 3, 7 and 9 give "3,7,9," and
                // then "3,7,9". The subject needs at least one course, because an empty list
                // leaves an empty string and Substring(0, -1) throws ArgumentOutOfRangeException.
                courseIDs = courseIDs.Substring(0, courseIDs.Length - 1);
            }
            else
            {
                courseIDs = context.Request.Form["courseIDs"];
            }
            return courseIDs;
        }
        /// <summary>
        /// Sends client-built statistics markup back as an .xls download. The file name depends on
        /// panelType (weight, twoways, diffcult) and, for twoways, on chooseType (Float or
        /// Percentage). Any other combination leaves excelName empty, and the content is still
        /// exported under that empty name.
        /// </summary>
        private void PaperStatisticsExportExcel(HttpContext context)
        {
            string excelName = "";
            string brower = context.Request.Form["brower"];
            string panelType = context.Request.Form["panelType"];
            string chooseType = context.Request.Form["chooseType"];
            string exportContent = context.Request.Form["exportContent"];
            // The timestamp runs from a two-digit year to seconds, so file names repeat only when
            // two exports of the same panel fall within one second.
            string nowDateTime = DateTime.Now.ToString("yyMMddHHmmss");
            if (panelType == "weight")
            {
                excelName = "比重分配" + nowDateTime + ".xls";
            }
            else if (panelType == "twoways")
            {
                if (chooseType == "Float")
                {
                    excelName = "双向细目表(实际分值)" + nowDateTime + ".xls";
                }
                else if (chooseType == "Percentage")
                {
                    excelName = "双向细目表(百分比)" + nowDateTime + ".xls";
                }
            }
            else if (panelType == "diffcult")
            {
                excelName = "难度区分度分布" + nowDateTime + ".xls";
            }
            // exportContent arrives URL-encoded in the form and is decoded once here before it is
            // written out.
            Nature.Common.Export.ExportUtil.WebExportFile(excelName, HttpUtility.UrlDecode(exportContent));
        }
        #endregion
        /// <summary>
        /// Batch export entry. It logs the action, writes plugin-specific page settings into
        /// Session and stores the file type in Session. It then zips a timestamped Papers_ folder
        /// under ~/Export and streams the zip as a single download named 导出试卷数据包.zip.
        /// </summary>
        public void PaperAllExportWord(HttpContext context, string paperIDs)
        {
            //记录日志
            BLL.USERLOGManager.InsertUserLog(Convert.ToInt32(context.Session[SessionList.LoginUserID]), DateTime.Now, context.Request.UserHostAddress, BLL.UserLogAction.Paper_Export_Word, "批量导出多份试卷。", paperIDs);

            // Convert.ToInt32 turns a missing session value into 0, so an anonymous session reads
            // as user 0.
            int userid = Convert.ToInt32(context.Session["LoginUserID"]);

            //是否管理员
            bool isAdmin = false;
            //是否HFPY项目
            string pluginName = BLL.ConfigManager.GetConfig("PluginName");
            //超级管理员标识0
            if ("BELSATOPlugin".Equals(pluginName))
            {
                // Role code 0 marks the super administrator, as the comment above states. isAdmin
                // is only ever set when PluginName is BELSATOPlugin.
                List<int> roleCodeList = BLL.USERROLEManager.GetRoles(userid);
                if (roleCodeList.Contains(0))
                {
                    isAdmin = true;
                }
                string colums = Convert.ToString(context.Session["paper_Columns"]);
                // For BELSATOPlugin, 8K paper and two columns are stored in the session for this
                // export.
                System.Web.HttpContext.Current.Session["paper_PaperSize"] = "8K";
                System.Web.HttpContext.Current.Session["paper_Columns"] = "2";
            }
            // Path of a per-second Papers_yyyyMMddHHmmss folder under ~/Export. Its whole content
            // is what gets zipped below.
            string tmpsavePath = System.Web.HttpContext.Current.Server.MapPath("~/Export/Papers_" + System.DateTime.Now.ToString("yyyyMMddHHmmss"));
            string fileType = "docx";
            // The configured Paper_FileType only feeds ext. fileType starts as "docx" and is never
            // reassigned, so the session always receives "docx" from this method.
            string ext = BLL.ConfigManager.GetConfig("Paper_FileType");
            if (string.IsNullOrEmpty(ext))
            {
                ext = "docx";
                fileType = "docx";
            }
            context.Session["paper_FileType"] = fileType;
            string[] arr = paperIDs.Split(',');
            ExportPaperHandler export = new ExportPaperHandler();
            foreach (string paperID in arr)
            {
            }            
            ZipClass zipclass = new ZipClass();
            string zipFileName = "ExportFiles" + System.DateTime.Now.ToString("yyyyMMddHHmmss") + ".zip";
            // The zip is written to ~/export. Its name carries its own timestamp, taken separately
            // from the one in tmpsavePath.
            string zipFile = Path.Combine(context.Server.MapPath("~/export"), zipFileName);
            //将保存试卷的临时文件夹打包
            zipclass.ZipFileFromDirectory(tmpsavePath, zipFile, 0);
            byte[] filestream = FileUtil.ReadFile(zipFile);
            // The zip is read back into memory and sent under a fixed download name, so the
            // on-disk zip name never reaches the client.
            ExportUtil.WebExportFile("导出试卷数据包.zip", filestream);
            
        }
        /// <summary>
        /// Builds the answer-key file. It places the HTML at the end of the A4.doc template and
        /// saves it as {filtered paper name}[标准答案].docx in ExportPath. It then expands the package
        /// into a Paper_ temp folder, gives paragraphs a vertical text alignment and replaces
        /// cached equations for their OFFICE_ placeholder drawings. Finally it rezips the folder
        /// and either moves it over that file or lets Aspose convert it to the session's
        /// paper_FileType. Returns the final path. Requires the Paper_DIC_Equation_ cache entry for
        /// paper.PaperID.
        /// </summary>
        private string SavePaperExportAnswers(HttpContext context, string ExportPath, Model.PAPER paper, string exportContent)
        {
            string template = "A4.doc";//（有无边线，05,08，A4,A3） 
            Aspose.Words.Document doc = null;
            doc = new Aspose.Words.Document(System.Web.HttpContext.Current.Server.MapPath("~/Template") + "\\" + template);
            DocumentBuilder bulider = new DocumentBuilder(doc);
            bulider.ParagraphFormat.SpaceBeforeAuto = false;
            bulider.ParagraphFormat.SpaceAfter = 0;
            bulider.ParagraphFormat.SpaceBefore = 0;
            // AtLeast spacing lets a line grow to fit tall inline content such as equation images
            // instead of clipping it. The zero before and after spacing applies to paragraphs the
            // builder creates.
            bulider.ParagraphFormat.LineSpacingRule = LineSpacingRule.AtLeast;
            //先移动到末尾， 再插入html。在第二列插入时不会超出第二列
            bulider.MoveToDocumentEnd();

            //需要替换掉<img src="/temp/_ueditor_image_20150324094322_3859_620.png" /> 
            string tempPath = System.Web.HttpContext.Current.Server.MapPath("~/Temp");
            // Rewrites any src="<prefix>/temp/ (case-insensitive) to the physical Temp folder, so
            // InsertHtml loads the image from disk. For example, src="/app/temp/a.png" becomes
            // src="{Temp folder}\a.png". The prefix class stops at a quote or '>', so the match
            // stays inside one attribute.
            exportContent = System.Text.RegularExpressions.Regex.Replace(exportContent, "(?i)\\bsrc=\"([^\">]*)/temp/"
                , "src=\"" + tempPath + "\\");
            // Same rewrite for single-quoted src values.
            exportContent = System.Text.RegularExpressions.Regex.Replace(exportContent, "(?i)\\bsrc='([^'>]*)/temp/"
                , "src='" + tempPath + "\\");
            string rootPath = System.Web.HttpContext.Current.Server.MapPath("~/");
            // Letter images under any /Images/letters/ prefix are mapped to images\letters below
            // the site root. Here the prefix class excludes only '>'.
            exportContent = System.Text.RegularExpressions.Regex.Replace(exportContent, "(?i)\\bsrc=\"([^>]*)/Images/letters/"
                , "src=\"" + rootPath + "\\images\\letters\\");
            exportContent = System.Text.RegularExpressions.Regex.Replace(exportContent, "(?i)\\bsrc='([^>]*)/Images/letters/"
                , "src='" + rootPath + "\\images\\letters\\");

            //题干中的图片路径的斜杆与反斜杠有一点问题。这里替换一下
            exportContent = System.Text.RegularExpressions.Regex.Replace(exportContent, "/images/problems/", "\\images\\problems\\");
            // The builder sits at the document end, so the answer HTML is appended after any
            // content the template already holds.
            bulider.InsertHtml(exportContent);
            string fileType = "docx";
            // Read from the session set by the entry method, with docx as the fallback. Only the
            // final conversion step uses it; the first save is always .docx.
            fileType = Convert.ToString(context.Session["paper_FileType"]);
            if (string.IsNullOrEmpty(fileType))
            {
                fileType = "docx";
            }
            // The first save must be .docx, because the following steps edit the OOXML parts
            // inside it.
            string savePath = Path.Combine(ExportPath, Nature.Common.Export.ExportUtil.FilterFileName(paper.Name)+"[标准答案].docx");
            doc.Save(savePath);
        
            #region OLE对象和公式处理
            //解压路径
            string saveTemp = System.Web.HttpContext.Current.Server.MapPath("~/Export");
            // One temp folder per second. If the folder already exists because two exports ran in
            // the same second, it is deleted and recreated, so parts left by the other export are
            // not zipped into this one.
            saveTemp = saveTemp + "\\Paper_" + System.DateTime.Now.ToString("yyyyMMddHHmmss");
            if (!System.IO.Directory.Exists(saveTemp))
            {
                System.IO.Directory.CreateDirectory(saveTemp);
            }
            else
            {
                System.IO.Directory.Delete(saveTemp, true);
                System.IO.Directory.CreateDirectory(saveTemp);
            }


            ZipClass zipclass = new ZipClass();
            // The saved .docx is expanded into saveTemp. The code below relies on
            // word\document.xml, word\_rels\document.xml.rels and [Content_Types].xml existing
            // there.
            zipclass.UnZip(savePath, saveTemp);
            string documentXmlFile = saveTemp + "\\word\\document.xml";
            //要正文的xml加载进XmlDocument
            XmlDocument xmlDocDocument = new XmlDocument();
            xmlDocDocument.Load(documentXmlFile);
            //设置XmlDocument的命名空间
            XmlNamespaceManager nsmgr = new XmlNamespaceManager(xmlDocDocument.NameTable);
            // XPath prefixes resolve only through this manager, so every query on document.xml
            // below passes nsmgr. The formula XML gets its own manager further down.
            nsmgr.AddNamespace("w", "http://schemas.openxmlformats.org/wordprocessingml/2006/main");
            nsmgr.AddNamespace("wp", "http://schemas.openxmlformats.org/drawingml/2006/wordprocessingDrawing");
            nsmgr.AddNamespace("v", "urn:schemas-microsoft-com:vml");
            nsmgr.AddNamespace("m", "http://schemas.openxmlformats.org/officeDocument/2006/math");
            nsmgr.AddNamespace("o", "urn:schemas-microsoft-com:office:office");

            // Every paragraph that has a w:pPr gets a w:textAlignment child. Paragraphs without
            // properties are left as they are.
            XmlNodeList xmlNodeList = xmlDocDocument.SelectNodes("//w:pPr", nsmgr);
            foreach (XmlNode xn in xmlNodeList)
            {
                XmlElement ele = xmlDocDocument.CreateElement("w:textAlignment", "http://schemas.openxmlformats.org/wordprocessingml/2006/main");
                XmlAttribute attr = xmlDocDocument.CreateAttribute("w", "val", "http://schemas.openxmlformats.org/wordprocessingml/2006/main");
                attr.Value = "center";
                // xn.ParentNode is the w:p, so this finds the text of the first run that has a
                // w:t. A paragraph whose first text is "二、填空题" matches the numeral-plus-、 pattern
                // and gets "bottom", while "答案：A" keeps "center". The pattern is not anchored, so
                // the numbering may sit anywhere in that first text.
                var rnt = xn.ParentNode.SelectSingleNode("w:r/w:t", nsmgr);
                if (rnt != null)
                {
                    string text = rnt.InnerText;
                    Logger.Log(Logger.LEVEL.TRACE, "PaperExportWord", text);

                    if (Regex.IsMatch(text, "[一二三四五六七八九十]{1,2}、"))
                    {
                        attr.Value = "bottom";
                    }
                }
                ele.SetAttributeNode(attr);
                xn.AppendChild(ele);
            }
            //将document.xml.rels加载进XmlDocumnet
            string xmlDocumentRelsFile = saveTemp + "\\word\\_rels\\" + "document.xml.rels";
            XmlDocument xmlDocrelsDocument = new XmlDocument();
            // Relationship Ids are read so that new ones can be numbered above the current
            // maximum.
            xmlDocrelsDocument.Load(xmlDocumentRelsFile);
            Dictionary<string, string> dic_id_Targets = new Dictionary<string, string>();
            int maxId = 0;
            foreach (XmlNode node in xmlDocrelsDocument.DocumentElement.ChildNodes)
            {
                XmlElement ele = (XmlElement)node;
                string id = ele.GetAttribute("Id");
                string target = ele.GetAttribute("Target");
                dic_id_Targets.Add(id, target);
                // Every Id must have the form rId<integer>; "rId12" gives 12 once the first three
                // characters are dropped. Any other form makes Convert.ToInt32 throw, and a
                // repeated Id makes the dictionary Add throw.
                maxId = Math.Max(Convert.ToInt32(id.Substring(3)), maxId);
            }

            //解决下一个问题：对于office公式截图的图片，其位置在Drawing节点下，这里替换后图片还是暴露了出来。导出到前端word就不显示
            string dic_eq_id = "Paper_DIC_Equation_" + paper.PaperID;
            // Filled by GetDic_Equation for this paper. If the entry is missing or has been
            // evicted, the as-cast yields null and the foreach below throws.
            Dictionary<string, string> dic_Equations = HttpRuntime.Cache[dic_eq_id] as Dictionary<string, string>;
            bool processOffice2003 = false;
            // Each entry maps an equation name to an XML string, and the root element name decides
            // the path. An office2003 root means an OLE object with embedded files. Any other
            // root, such as the <office> wrapper GetDic_Equation adds, is inserted as markup
            // directly.
            foreach (KeyValuePair<string, string> kv in dic_Equations)
            {
                string Relation_Id = string.Empty;
                string Relation_Target = string.Empty;
                XmlDocument officexmlDoc = new XmlDocument();
                // With no resolver, LoadXml does not fetch external DTDs or entities referenced by
                // the stored XML.
                officexmlDoc.XmlResolver = null;
                officexmlDoc.LoadXml(kv.Value);
                if (officexmlDoc.DocumentElement.Name == "office2003")
                {
                    // Placeholders are inline drawings whose docPr descr is OFFICE_ plus the
                    // equation name, e.g. OFFICE_x12 for key x12. Equations without a placeholder
                    // are skipped, so the content-type step below only runs when at least one OLE
                    // equation was actually placed.
                    XmlNodeList drawingnodelist = xmlDocDocument.SelectNodes("//w:drawing//wp:inline//wp:docPr[@descr='OFFICE_" + kv.Key + "']", nsmgr);
                    if (drawingnodelist.Count == 0)
                    {
                        continue;
                    }
                    processOffice2003 = true;
                    //将formula下的object拷贝到文档中
                    //将替换"OFFICE_wz_id_450"的XML里面供职：r:id=rIdn
                    XmlNamespaceManager nsmgr2003 = new XmlNamespaceManager(officexmlDoc.NameTable);
                    nsmgr2003.AddNamespace("w", "http://schemas.openxmlformats.org/wordprocessingml/2006/main");
                    nsmgr2003.AddNamespace("v", "urn:schemas-microsoft-com:vml");
                    nsmgr2003.AddNamespace("o", "urn:schemas-microsoft-com:office:office");
                    // The formula XML is expected to hold a formula element with a w:object
                    // inside, plus a files element whose file children carry the binary parts
                    // keyed by their original r:id.
                    XmlElement officeObjectNode = officexmlDoc.DocumentElement.SelectSingleNode("formula//w:object", nsmgr2003) as XmlElement;
                    // Importing makes xmlDocDocument the owner, which the later InsertBefore
                    // needs. The imported node itself only serves as the template for the clones
                    // inserted below.
                    XmlElement officeNode = xmlDocDocument.ImportNode(officeObjectNode, true) as XmlElement;
                    // Removes the xmlns:v and xmlns:w declarations carried on the object element
                    // itself; its descendants keep theirs.
                    Trim_xmlns(officeNode);
                    XmlNodeList oleObjectNodeList = officeNode.SelectNodes("//o:OLEObject", nsmgr);

                    foreach (XmlNode oleNode in oleObjectNodeList)
                    {
                        XmlElement ele = oleNode as XmlElement;
                        // The original r:id is kept because it is the key into the files list of
                        // the formula XML. The element is then renumbered to an Id that is free in
                        // this document.
                        string r_id = ele.GetAttribute("r:id");
                        maxId += 1;
                        // With maxId 12, the first OLE object becomes rId13, and the relationship
                        // created below uses the same rId13 so that the reference resolves.
                        ele.SetAttribute("r:id", "rId" + maxId.ToString());


                        //批量处理1 -OLE对象
                        //bin --在files目录下,根据r:id找到
                        var fileNode = officexmlDoc.DocumentElement.SelectSingleNode("files/file[@id='" + r_id + "']");
                        //保存文件到word/embeddings
                        byte[] fileDatas = Convert.FromBase64String(fileNode.InnerText);
                        // GetCurObjectID scans word\embeddings on each call, so a second object in
                        // the same export gets the next number. With oleObject1.bin and
                        // oleObject2.bin present, the name is oleObject3.bin.
                        string objectFile = "oleObject" + GetCurObjectID(saveTemp) + ".bin";
                        FileUtil.SaveFile(Path.Combine(saveTemp, "word\\embeddings\\" + objectFile), fileDatas);

                        //插入Relation
                        XmlElement reltationOLE = xmlDocrelsDocument.CreateElement("Relationship", "http://schemas.openxmlformats.org/package/2006/relationships");
                        // Adds the oleObject relationship pointing at embeddings/oleObjectN.bin
                        // under the new Id. Target is relative to the word folder that holds
                        // document.xml.
                        reltationOLE.SetAttribute("Id", "rId" + maxId.ToString());
                        reltationOLE.SetAttribute("Type", "http://schemas.openxmlformats.org/officeDocument/2006/relationships/oleObject");
                        reltationOLE.SetAttribute("Target", "embeddings/" + objectFile);
                        xmlDocrelsDocument.DocumentElement.AppendChild(reltationOLE);
                    }
                    //批量处理2-emf
                    XmlNode imagedataNode = officeNode.SelectSingleNode("//v:imagedata", nsmgr);
                    XmlElement imagedataNodeEle = imagedataNode as XmlElement;
                    // One v:imagedata is renumbered per OLE equation, so each formula is expected
                    // to carry a single preview image.
                    string i_rr_id = imagedataNodeEle.GetAttribute("r:id");
                    maxId += 1;
                    // The preview image takes the next Id after the OLE objects: following rId13,
                    // it becomes rId14.
                    imagedataNodeEle.SetAttribute("r:id", "rId" + maxId.ToString());
                    var fileImageNode = officexmlDoc.DocumentElement.SelectSingleNode("files/file[@id='" + i_rr_id + "']");
                    //保存文件到word/media
                    byte[] fileImageData = Convert.FromBase64String(fileImageNode.InnerText);
                    // Saved with a .wmf extension whatever its source. GetCurImageID picks a
                    // number above the highest imageN in word\media, e.g. image8.wmf when
                    // image7.jpeg exists.
                    string imageFile = "image" + GetCurImageID(saveTemp) + ".wmf";
                    FileUtil.SaveFile(Path.Combine(saveTemp, "word\\media\\" + imageFile), fileImageData);
                    //插入Relation
                    XmlElement reltationOLEImage = xmlDocrelsDocument.CreateElement("Relationship", "http://schemas.openxmlformats.org/package/2006/relationships");
                    // Image relationship pointing at media/imageN.wmf under the Id just given to
                    // v:imagedata.
                    reltationOLEImage.SetAttribute("Id", "rId" + maxId.ToString());
                    reltationOLEImage.SetAttribute("Type", "http://schemas.openxmlformats.org/officeDocument/2006/relationships/image");
                    reltationOLEImage.SetAttribute("Target", "media/" + imageFile);
                    xmlDocrelsDocument.DocumentElement.AppendChild(reltationOLEImage);

                    //对找到的节点树，将父元素w:drawing节点删除，再加入节点树
                    foreach (XmlNode drawingNode in drawingnodelist)
                    {
                        // The XPath that found the docPr guarantees a w:drawing ancestor, so the
                        // upward climb ends there.
                        XmlElement drawingRoute = GetDrawingNode(drawingNode);//从inline向上找到w:dawing节点
                        // Each placeholder gets its own clone. All clones share the same rIds, so
                        // one embedded file and one image serve every occurrence of the equation.
                        drawingRoute.ParentNode.InsertBefore(officeNode.Clone(), drawingRoute);
                        // The drawing is removed only after the insert, because InsertBefore needs
                        // it as the reference node.
                        drawingRoute.ParentNode.RemoveChild(drawingRoute);
                    }
                }
                else
                {
                    // The non-OLE path uses the same placeholder lookup. It adds no files or
                    // relationships and leaves processOffice2003 untouched.
                    XmlNodeList xmlNodeListFormula = xmlDocDocument.SelectNodes("//w:drawing//wp:inline//wp:docPr[@descr='OFFICE_" + kv.Key + "']", nsmgr);
                    if (xmlNodeListFormula.Count == 0)
                    {
                        continue;
                    }
                    foreach (XmlNode xn in xmlNodeListFormula)
                    {
                        XmlElement eleOffice = officexmlDoc.DocumentElement;
                        // A fresh import from the formula root is made for each placeholder, so
                        // every occurrence is independent; the clone below adds one more copy.
                        XmlElement xmlImportNode = xmlDocDocument.ImportNode(eleOffice, true) as XmlElement;
                        Console.WriteLine(xmlImportNode.NamespaceURI);
                        // Drops an explicit xmlns:m attribute on the imported root and xmlns:w on
                        // each w:rPr element the query returns.
                        xmlImportNode.RemoveAttribute("xmlns:m");
                        XmlNodeList nodeListOffice = xmlImportNode.SelectNodes("//w:rPr", nsmgr);
                        foreach (XmlNode nodeOffice in nodeListOffice)
                        {
                            XmlElement eleOffice2 = nodeOffice as XmlElement;
                            eleOffice2.RemoveAttribute("xmlns:w");
                        }
                        // Climbs from the docPr to its w:drawing. The branch below then decides
                        // where the formula goes.
                        XmlElement drawingRoute = GetDrawingNode(xn);
                        //如果drawing元素的父元素不是w:p节点，要向上找到w:p节点，将office节点插入w:p节点下
                        if (drawingRoute.ParentNode.Name != "w:p")
                        {
                            XmlNode pictParent = null;
                            // When the drawing sits deeper than the paragraph, GetParagraphNode
                            // returns the w:p and, through pictParent, the child of w:p that
                            // contains the drawing. For w:p > w:r > w:drawing, that child is the
                            // w:r: the formula is inserted right after the run, and the drawing is
                            // removed from it.
                            XmlElement paragraphNode = GetParagraphNode(drawingRoute, out pictParent);
                            paragraphNode.InsertAfter(xmlImportNode.Clone(), pictParent);
                            drawingRoute.ParentNode.RemoveChild(drawingRoute);
                        }
                        else
                        {
                            // When the drawing is directly under w:p, the formula takes its place
                            // in the same position.
                            drawingRoute.ParentNode.InsertBefore(xmlImportNode.Clone(), drawingRoute);
                            drawingRoute.ParentNode.RemoveChild(drawingRoute);
                        }
                    }
                }
            }
            // Both parts are written back into the expanded folder before rezipping. The
            // relationship file must list every Id assigned above, or the new r:id attributes
            // point at nothing.
            xmlDocrelsDocument.Save(xmlDocumentRelsFile);
            //再给xmlDocDocument，just替换掉图片
            xmlDocDocument.Save(documentXmlFile);

            //低版本Office的公式问题处理
            if (processOffice2003)
            {
                // [Content_Types].xml 增加两行
                //  <Default Extension="bin" ContentType="application/vnd.openxmlformats-officedocument.oleObject" />
                // <Default Extension="wmf" ContentType="image/x-wmf" />
                string contentTypesFile = saveTemp + "\\[Content_Types].xml";
                // Each part extension in an OOXML package needs a declared content type, so
                // Default entries for bin and wmf are ensured once OLE equations were placed.
                XmlDocument xml2DocDocument = new XmlDocument();
                xml2DocDocument.Load(contentTypesFile);
                XmlNode wmfNode = xml2DocDocument.DocumentElement.SelectSingleNode("//Default[@Extension=\"bin\"]");
                bool existWmfNode = false;
                bool existBinNode = false;
                // Scans the Default entries once. An extension that is already present, for
                // example wmf from template images, is not added a second time.
                foreach (XmlNode node in xml2DocDocument.DocumentElement.ChildNodes)
                {
                    if (node.Name == "Default")
                    {
                        if (node.Attributes["Extension"].Value == "wmf")
                        {
                            existWmfNode = true;
                        }
                        if (node.Attributes["Extension"].Value == "bin")
                        {
                            existBinNode = true;
                        }
                    }
                }
                // Adds the bin entry only when it is absent; the wmf entry below follows the same
                // rule.
                if (!existBinNode)
                {
                    XmlElement wmfElement = xml2DocDocument.CreateElement("Default", "http://schemas.openxmlformats.org/package/2006/content-types");
                    wmfElement.SetAttribute("Extension", "bin");
                    wmfElement.SetAttribute("ContentType", "application/vnd.openxmlformats-officedocument.oleObject");
                    xml2DocDocument.DocumentElement.AppendChild(wmfElement);
                }
                wmfNode = xml2DocDocument.DocumentElement.SelectSingleNode("//Default[@Extension=\"wmf\"]");
                if (!existWmfNode)
                {
                    XmlElement wmfElement = xml2DocDocument.CreateElement("Default", "http://schemas.openxmlformats.org/package/2006/content-types");
                    wmfElement.SetAttribute("Extension", "wmf");
                    wmfElement.SetAttribute("ContentType", "image/x-wmf");
                    xml2DocDocument.DocumentElement.AppendChild(wmfElement);
                }
                xml2DocDocument.Save(contentTypesFile);
            }
            #endregion
            #region 保存修改的word到导出目录
            // The edited folder is zipped beside the first save under a doubled extension, e.g.
            // X[标准答案].docx.docx, so it does not collide with that file, which is still on disk.
            string newSave = savePath + ".docx";
            zipclass.ZipFileFromDirectory(saveTemp, newSave, 5);
            // For any type other than docx, Aspose loads the rebuilt package and converts it by
            // the target extension. The output is named with the paper name plus [标准答案] and the
            // file type.
            if (fileType != "docx")
            {
                doc = new Aspose.Words.Document(newSave);
                savePath = Path.Combine(ExportPath, paper.Name + "[标准答案]." + fileType);
                doc.Save(savePath);
                doc = null;
            }
            else
            {
                // In the docx case, the first save is deleted and the rebuilt package is moved
                // into its place, so the returned path holds the edited document. File.Move fails
                // if the target exists, hence the delete.
                if (File.Exists(savePath))
                {
                    File.Delete(savePath);
                }
                File.Move(newSave, savePath);
            }
            System.Threading.Thread.Sleep(50);
            //delete temp path
            if (Directory.Exists(saveTemp))
            {
                // DeleteDirectory logs and swallows its errors, so a temp folder that cannot be
                // removed does not fail the export.
                DeleteDirectory(saveTemp);
                Logger.Log(Logger.LEVEL.INFO, "PaperExportWord", "delete " + saveTemp);
                System.Threading.Thread.Sleep(50);
            }
            #endregion
            // Either the original .docx path or the path of the converted file.
            return savePath;

        }
        /// <summary>
        /// Answer-sheet download. It fills the equation cache with GetDic_Equation, which
        /// SavePaperExportAnswersheets requires, and builds the sheet HTML with the BBPlugin
        /// builder or the standard one. It then renders the HTML to a file and streams it as {paper
        /// name}[答题卡].{fileType}. The paper ID comes from the request, not from a parameter.
        /// </summary>
        private void ExportPaperAnswerSheets(HttpContext context)
        {

            Logger.Log(Logger.LEVEL.DEBUG, "调试", "导出答题卡：" + context.Request.Form.ToString());
            // Timestamped Papers_ folder under ~/Export, used as the output directory for the
            // rendered sheet.
            string exportPath = HttpContext.Current.Server.MapPath("~/Export/Papers_" + System.DateTime.Now.ToString("yyyyMMddHHmmss"));
            int paperID = Convert.ToInt32(context.Request["paperID"]);
            Model.PAPER paperObj = BLL.PaperManager.GetPaper(paperID);
            string fileType = "docx";
            string ext = BLL.ConfigManager.GetConfig("Paper_FileType");
            if (string.IsNullOrEmpty(ext))
            {
                ext = "docx";
                fileType = "docx";
            }
            // fileType is never reassigned from "docx", so the session and the download name
            // always use docx.
            context.Session["paper_FileType"] = fileType;
            Dictionary<string, string> eqDic = GetDic_Equation(paperID);
            

            string answerSheet = string.Empty;
            Dictionary<string, string> imgDic = new Dictionary<string, string>();
            imgDic.Add("", "");
            try {
                // The configured PluginName picks the builder: BBPlugin uses
                // CreatePaperAnswerSheet_BB, and every other value uses the standard one.
                string pluginName = BLL.ConfigManager.GetConfig("PluginName");
                if("BBPlugin".Equals(pluginName))
                {
                    answerSheet = BLL.PaperPreviewManager.CreatePaperAnswerSheet_BB(paperID, imgDic);
                }
                else
                {
                    answerSheet = BLL.PaperPreviewManager.CreatePaperAnswerSheet(paperID, imgDic);
                }
            } catch(Exception ex) {
                Logger.Log(Logger.LEVEL.DEBUG, "Export.ExportPaperAnswerSheets", ex.Message+ex.StackTrace);
                // A builder failure does not abort the export. The exception text becomes the
                // sheet content, so the user downloads a document that shows the error.
                answerSheet = "答题卡输出异常！"+ex.Message+ex.StackTrace;
            }
            //含有问题图片及表格公式
            string path = SavePaperExportAnswersheets(context, exportPath, paperObj, answerSheet);
            // The whole file is read into memory before it is written to the response.
            byte[] savebytes = FileUtil.ReadFile(path);
            ExportUtil.WebExportFile(paperObj.Name + "[答题卡]." + fileType, savebytes);

        }
        /// <summary>
        /// Renders answer-sheet HTML into a template chosen by plugin and exam code length, and
        /// fills the semester and paper-name placeholders. It normalizes paragraph spacing and runs
        /// the same unzip, equation and rezip steps as SavePaperExportAnswers. Under BBPlugin it
        /// then reloads the file twice with Aspose layout to add the second title block and the
        /// rounded frames, and finally sets each frame's corner size in the XML. Returns the final
        /// file path.
        /// </summary>
        private string SavePaperExportAnswersheets(HttpContext context, string ExportPath, Model.PAPER paper, string exportContent)
        {
            // Read from the request again. It drives the print-settings lookup, while the equation
            // cache is looked up with paper.PaperID, so both must refer to the same paper.
            int paperID = Convert.ToInt32(context.Request["paperID"]);
            //读取页面设置
            string paperSettings = BLL.PaperPrintSettingManager.GetPaperPrintSetting(paperID);
            // The print settings are JSON. code_length inside testPaperSetting is the length of
            // the admission number, and it defaults to 14 when that section is absent.
            Nature.Common.Json.JsonObject jo = (Nature.Common.Json.JsonTextParser.ParseText(paperSettings) as Nature.Common.Json.JsonObject);
            int codelength = 14;
            string pluginName = BLL.ConfigManager.GetConfig("PluginName");
            string template = "answersheet_BB_14.docx";
            if (jo.ContainsKey("testPaperSetting"))
            {
                Nature.Common.Json.JsonObject testPaperSetting = jo.getAttribute("testPaperSetting") as Nature.Common.Json.JsonObject;
                codelength = Convert.ToInt32(testPaperSetting.getAttribute("code_length"));
            }
            // Only BBPlugin has per-length templates: code_length 10 selects
            // answersheet_BB_10.docx, while 14 or any other length keeps answersheet_BB_14.docx.
            // Every other plugin uses answersheet.docx.
            if("BBPlugin".Equals(pluginName))
            {
                //准考证号的位数会影响手写码
                if(codelength == 10)
                {
                    template = "answersheet_BB_10.docx";
                }
                else if(codelength == 14)
                {
                    template = "answersheet_BB_14.docx";
                }
            }
            else
            {
                template = "answersheet.docx";
            }
            Aspose.Words.Document doc = null;
            doc = new Aspose.Words.Document(System.Web.HttpContext.Current.Server.MapPath("~/Template") + "\\" + template);
            //替换掉开头的变量:$学期$,$试卷名称$
            string semesterName = BLL.PaperPreviewManager.GetSemesterName(paper.DateUsed.Value);
            // Case-insensitive replacement over the document range. paper.DateUsed must have a
            // value, since .Value throws otherwise.
            FindReplaceOptions frOption = new FindReplaceOptions();
            frOption.MatchCase = false;
            doc.Range.Replace("$学期$", semesterName, frOption);
            doc.Range.Replace("$试卷名称$", paper.Name, frOption);
     
            // These builder settings apply to the paragraphs that InsertHtml creates.
            // SetParagraphStyle later overrides the spacing of the body paragraphs.
            DocumentBuilder bulider = new DocumentBuilder(doc);
            bulider.ParagraphFormat.SpaceBeforeAuto = false;
            bulider.ParagraphFormat.SpaceAfter = 0;
            bulider.ParagraphFormat.SpaceBefore = 0;
            // With the Multiple rule, Aspose counts 12 as one line. SetParagraphStyle later sets
            // 18, which is one and a half lines, on the body paragraphs.
            bulider.ParagraphFormat.LineSpacing = 1.5;
            //这个属性必须线设置
            bulider.ParagraphFormat.LineSpacingRule = LineSpacingRule.Multiple;
            //先移动到末尾， 再插入html。在第二列插入时不会超出第二列
            bulider.MoveToDocumentEnd();

            //需要替换掉<img src="/temp/_ueditor_image_20150324094322_3859_620.png" /> 
            string tempPath = System.Web.HttpContext.Current.Server.MapPath("~/Temp");
            // Same src rewrites as in SavePaperExportAnswers, applied before InsertHtml so that
            // images resolve to files on the server.
            exportContent = System.Text.RegularExpressions.Regex.Replace(exportContent, "(?i)\\bsrc=\"([^\">]*)/temp/"
                , "src=\"" + tempPath + "\\");
            exportContent = System.Text.RegularExpressions.Regex.Replace(exportContent, "(?i)\\bsrc='([^'>]*)/temp/"
                , "src='" + tempPath + "\\");
            string rootPath = System.Web.HttpContext.Current.Server.MapPath("~/");
            exportContent = System.Text.RegularExpressions.Regex.Replace(exportContent, "(?i)\\bsrc=\"([^>]*)/Images/letters/"
                , "src=\"" + rootPath + "\\images\\letters\\");
            exportContent = System.Text.RegularExpressions.Regex.Replace(exportContent, "(?i)\\bsrc='([^>]*)/Images/letters/"
                , "src='" + rootPath + "\\images\\letters\\");

            //题干中的图片路径的斜杆与反斜杠有一点问题。这里替换一下
            exportContent = System.Text.RegularExpressions.Regex.Replace(exportContent, "/images/problems/", "\\images\\problems\\");

            bulider.InsertHtml(exportContent);
            string fileType = "docx";
            fileType = Convert.ToString(context.Session["paper_FileType"]);
            if (string.IsNullOrEmpty(fileType))
            {
                fileType = "docx";
            }
            // Runs after InsertHtml so that the inserted paragraphs are included.
            this.SetParagraphStyle(doc);
            
            // Rebuilds the page layout before saving.
            doc.UpdatePageLayout();
            // Intermediate .docx whose parts are edited below. In the docx case, the final file
            // keeps this path.
            string savePath = Path.Combine(ExportPath, Nature.Common.Export.ExportUtil.FilterFileName(paper.Name)+"[标准答案].docx");
            doc.Save(savePath);
          
        
            #region OLE对象和公式处理
            //解压路径
            string saveTemp = System.Web.HttpContext.Current.Server.MapPath("~/Export");
            // Same per-second temp folder handling as in SavePaperExportAnswers. saveTemp is
            // reused by the BBPlugin step further down, so it is only deleted at the very end.
            saveTemp = saveTemp + "\\Paper_" + System.DateTime.Now.ToString("yyyyMMddHHmmss");
            if (!System.IO.Directory.Exists(saveTemp))
            {
                System.IO.Directory.CreateDirectory(saveTemp);
            }
            else
            {
                System.IO.Directory.Delete(saveTemp, true);
                System.IO.Directory.CreateDirectory(saveTemp);
            }


            ZipClass zipclass = new ZipClass();
            zipclass.UnZip(savePath, saveTemp);
            string documentXmlFile = saveTemp + "\\word\\document.xml";
            //要正文的xml加载进XmlDocument
            XmlDocument xmlDocDocument = new XmlDocument();
            xmlDocDocument.Load(documentXmlFile);
            //设置XmlDocument的命名空间
            XmlNamespaceManager nsmgr = new XmlNamespaceManager(xmlDocDocument.NameTable);
            nsmgr.AddNamespace("w", "http://schemas.openxmlformats.org/wordprocessingml/2006/main");
            nsmgr.AddNamespace("wp", "http://schemas.openxmlformats.org/drawingml/2006/wordprocessingDrawing");
            nsmgr.AddNamespace("v", "urn:schemas-microsoft-com:vml");
            nsmgr.AddNamespace("m", "http://schemas.openxmlformats.org/officeDocument/2006/math");
            nsmgr.AddNamespace("o", "urn:schemas-microsoft-com:office:office");

            // Same vertical alignment pass: center, or bottom for paragraphs whose first text
            // contains a Chinese numeral followed by 、.
            XmlNodeList xmlNodeList = xmlDocDocument.SelectNodes("//w:pPr", nsmgr);
            foreach (XmlNode xn in xmlNodeList)
            {
                XmlElement ele = xmlDocDocument.CreateElement("w:textAlignment", "http://schemas.openxmlformats.org/wordprocessingml/2006/main");
                XmlAttribute attr = xmlDocDocument.CreateAttribute("w", "val", "http://schemas.openxmlformats.org/wordprocessingml/2006/main");
                attr.Value = "center";
                var rnt = xn.ParentNode.SelectSingleNode("w:r/w:t", nsmgr);
                if (rnt != null)
                {
                    string text = rnt.InnerText;
                    Logger.Log(Logger.LEVEL.TRACE, "PaperExportWord", text);

                    if (Regex.IsMatch(text, "[一二三四五六七八九十]{1,2}、"))
                    {
                        attr.Value = "bottom";
                    }
                }
                ele.SetAttributeNode(attr);
                xn.AppendChild(ele);
            }
            //将document.xml.rels加载进XmlDocumnet
            string xmlDocumentRelsFile = saveTemp + "\\word\\_rels\\" + "document.xml.rels";
            XmlDocument xmlDocrelsDocument = new XmlDocument();
            xmlDocrelsDocument.Load(xmlDocumentRelsFile);
            Dictionary<string, string> dic_id_Targets = new Dictionary<string, string>();
            int maxId = 0;
            // The highest existing rId becomes the base for new relationship Ids.
            foreach (XmlNode node in xmlDocrelsDocument.DocumentElement.ChildNodes)
            {
                XmlElement ele = (XmlElement)node;
                string id = ele.GetAttribute("Id");
                string target = ele.GetAttribute("Target");
                dic_id_Targets.Add(id, target);
                maxId = Math.Max(Convert.ToInt32(id.Substring(3)), maxId);
            }

            //解决下一个问题：对于office公式截图的图片，其位置在Drawing节点下，这里替换后图片还是暴露了出来。导出到前端word就不显示
            string dic_eq_id = "Paper_DIC_Equation_" + paper.PaperID;
            // Requires the cache entry that GetDic_Equation wrote in ExportPaperAnswerSheets.
            Dictionary<string, string> dic_Equations = HttpRuntime.Cache[dic_eq_id] as Dictionary<string, string>;
            bool processOffice2003 = false;
            foreach (KeyValuePair<string, string> kv in dic_Equations)
            {
                string Relation_Id = string.Empty;
                string Relation_Target = string.Empty;
                XmlDocument officexmlDoc = new XmlDocument();
                officexmlDoc.XmlResolver = null;
                officexmlDoc.LoadXml(kv.Value);
                // Same two equation paths as in SavePaperExportAnswers. office2003 roots become
                // OLE objects with an embedded file and an image, and other roots are inserted as
                // markup.
                if (officexmlDoc.DocumentElement.Name == "office2003")
                {
                    XmlNodeList drawingnodelist = xmlDocDocument.SelectNodes("//w:drawing//wp:inline//wp:docPr[@descr='OFFICE_" + kv.Key + "']", nsmgr);
                    if (drawingnodelist.Count == 0)
                    {
                        continue;
                    }
                    processOffice2003 = true;
                    //将formula下的object拷贝到文档中
                    //将替换"OFFICE_wz_id_450"的XML里面供职：r:id=rIdn
                    XmlNamespaceManager nsmgr2003 = new XmlNamespaceManager(officexmlDoc.NameTable);
                    nsmgr2003.AddNamespace("w", "http://schemas.openxmlformats.org/wordprocessingml/2006/main");
                    nsmgr2003.AddNamespace("v", "urn:schemas-microsoft-com:vml");
                    nsmgr2003.AddNamespace("o", "urn:schemas-microsoft-com:office:office");
                    XmlElement officeObjectNode = officexmlDoc.DocumentElement.SelectSingleNode("formula//w:object", nsmgr2003) as XmlElement;
                    XmlElement officeNode = xmlDocDocument.ImportNode(officeObjectNode, true) as XmlElement;
                    Trim_xmlns(officeNode);
                    XmlNodeList oleObjectNodeList = officeNode.SelectNodes("//o:OLEObject", nsmgr);

                    foreach (XmlNode oleNode in oleObjectNodeList)
                    {
                        XmlElement ele = oleNode as XmlElement;
                        string r_id = ele.GetAttribute("r:id");
                        maxId += 1;
                        ele.SetAttribute("r:id", "rId" + maxId.ToString());


                        //批量处理1 -OLE对象
                        //bin --在files目录下,根据r:id找到
                        var fileNode = officexmlDoc.DocumentElement.SelectSingleNode("files/file[@id='" + r_id + "']");
                        //保存文件到word/embeddings
                        byte[] fileDatas = Convert.FromBase64String(fileNode.InnerText);
                        string objectFile = "oleObject" + GetCurObjectID(saveTemp) + ".bin";
                        FileUtil.SaveFile(Path.Combine(saveTemp, "word\\embeddings\\" + objectFile), fileDatas);

                        //插入Relation
                        XmlElement reltationOLE = xmlDocrelsDocument.CreateElement("Relationship", "http://schemas.openxmlformats.org/package/2006/relationships");
                        reltationOLE.SetAttribute("Id", "rId" + maxId.ToString());
                        reltationOLE.SetAttribute("Type", "http://schemas.openxmlformats.org/officeDocument/2006/relationships/oleObject");
                        reltationOLE.SetAttribute("Target", "embeddings/" + objectFile);
                        xmlDocrelsDocument.DocumentElement.AppendChild(reltationOLE);
                    }
                    //批量处理2-emf
                    XmlNode imagedataNode = officeNode.SelectSingleNode("//v:imagedata", nsmgr);
                    XmlElement imagedataNodeEle = imagedataNode as XmlElement;
                    string i_rr_id = imagedataNodeEle.GetAttribute("r:id");
                    maxId += 1;
                    imagedataNodeEle.SetAttribute("r:id", "rId" + maxId.ToString());
                    var fileImageNode = officexmlDoc.DocumentElement.SelectSingleNode("files/file[@id='" + i_rr_id + "']");
                    //保存文件到word/media
                    byte[] fileImageData = Convert.FromBase64String(fileImageNode.InnerText);
                    string imageFile = "image" + GetCurImageID(saveTemp) + ".wmf";
                    FileUtil.SaveFile(Path.Combine(saveTemp, "word\\media\\" + imageFile), fileImageData);
                    //插入Relation
                    XmlElement reltationOLEImage = xmlDocrelsDocument.CreateElement("Relationship", "http://schemas.openxmlformats.org/package/2006/relationships");
                    reltationOLEImage.SetAttribute("Id", "rId" + maxId.ToString());
                    reltationOLEImage.SetAttribute("Type", "http://schemas.openxmlformats.org/officeDocument/2006/relationships/image");
                    reltationOLEImage.SetAttribute("Target", "media/" + imageFile);
                    xmlDocrelsDocument.DocumentElement.AppendChild(reltationOLEImage);

                    //对找到的节点树，将父元素w:drawing节点删除，再加入节点树
                    foreach (XmlNode drawingNode in drawingnodelist)
                    {
                        // Replaces each placeholder drawing with a clone of the renumbered OLE
                        // object.
                        XmlElement drawingRoute = GetDrawingNode(drawingNode);//从inline向上找到w:dawing节点
                        drawingRoute.ParentNode.InsertBefore(officeNode.Clone(), drawingRoute);
                        drawingRoute.ParentNode.RemoveChild(drawingRoute);
                    }
                }
                else
                {
                    XmlNodeList xmlNodeListFormula = xmlDocDocument.SelectNodes("//w:drawing//wp:inline//wp:docPr[@descr='OFFICE_" + kv.Key + "']", nsmgr);
                    if (xmlNodeListFormula.Count == 0)
                    {
                        continue;
                    }
                    foreach (XmlNode xn in xmlNodeListFormula)
                    {
                        XmlElement eleOffice = officexmlDoc.DocumentElement;
                        XmlElement xmlImportNode = xmlDocDocument.ImportNode(eleOffice, true) as XmlElement;
                        Console.WriteLine(xmlImportNode.NamespaceURI);
                        xmlImportNode.RemoveAttribute("xmlns:m");
                        XmlNodeList nodeListOffice = xmlImportNode.SelectNodes("//w:rPr", nsmgr);
                        foreach (XmlNode nodeOffice in nodeListOffice)
                        {
                            XmlElement eleOffice2 = nodeOffice as XmlElement;
                            eleOffice2.RemoveAttribute("xmlns:w");
                        }
                        XmlElement drawingRoute = GetDrawingNode(xn);
                        //如果drawing元素的父元素不是w:p节点，要向上找到w:p节点，将office节点插入w:p节点下
                        if (drawingRoute.ParentNode.Name != "w:p")
                        {
                            XmlNode pictParent = null;
                            // When the drawing is not a direct child of w:p, the formula is placed
                            // after the run that contains it.
                            XmlElement paragraphNode = GetParagraphNode(drawingRoute, out pictParent);
                            paragraphNode.InsertAfter(xmlImportNode.Clone(), pictParent);
                            drawingRoute.ParentNode.RemoveChild(drawingRoute);
                        }
                        else
                        {
                            drawingRoute.ParentNode.InsertBefore(xmlImportNode.Clone(), drawingRoute);
                            drawingRoute.ParentNode.RemoveChild(drawingRoute);
                        }
                    }
                }
            }
            // Relationships and body are written back before zipping.
            xmlDocrelsDocument.Save(xmlDocumentRelsFile);
            //再给xmlDocDocument，just替换掉图片
            xmlDocDocument.Save(documentXmlFile);

            //低版本Office的公式问题处理
            if (processOffice2003)
            {
                // [Content_Types].xml 增加两行
                //  <Default Extension="bin" ContentType="application/vnd.openxmlformats-officedocument.oleObject" />
                // <Default Extension="wmf" ContentType="image/x-wmf" />
                string contentTypesFile = saveTemp + "\\[Content_Types].xml";
                // Declares the bin and wmf content types once OLE equations were added.
                XmlDocument xml2DocDocument = new XmlDocument();
                xml2DocDocument.Load(contentTypesFile);
                XmlNode wmfNode = xml2DocDocument.DocumentElement.SelectSingleNode("//Default[@Extension=\"bin\"]");
                bool existWmfNode = false;
                bool existBinNode = false;
                foreach (XmlNode node in xml2DocDocument.DocumentElement.ChildNodes)
                {
                    if (node.Name == "Default")
                    {
                        if (node.Attributes["Extension"].Value == "wmf")
                        {
                            existWmfNode = true;
                        }
                        if (node.Attributes["Extension"].Value == "bin")
                        {
                            existBinNode = true;
                        }
                    }
                }
                if (!existBinNode)
                {
                    XmlElement wmfElement = xml2DocDocument.CreateElement("Default", "http://schemas.openxmlformats.org/package/2006/content-types");
                    wmfElement.SetAttribute("Extension", "bin");
                    wmfElement.SetAttribute("ContentType", "application/vnd.openxmlformats-officedocument.oleObject");
                    xml2DocDocument.DocumentElement.AppendChild(wmfElement);
                }
                wmfNode = xml2DocDocument.DocumentElement.SelectSingleNode("//Default[@Extension=\"wmf\"]");
                if (!existWmfNode)
                {
                    XmlElement wmfElement = xml2DocDocument.CreateElement("Default", "http://schemas.openxmlformats.org/package/2006/content-types");
                    wmfElement.SetAttribute("Extension", "wmf");
                    wmfElement.SetAttribute("ContentType", "image/x-wmf");
                    xml2DocDocument.DocumentElement.AppendChild(wmfElement);
                }
                xml2DocDocument.Save(contentTypesFile);
            }
            #endregion
            #region 保存修改的word到导出目录
            // Rezips the edited folder beside the intermediate file.
            string newSave = savePath + ".docx";
            zipclass.ZipFileFromDirectory(saveTemp, newSave, 5);
            if (fileType != "docx")
            {
                doc = new Aspose.Words.Document(newSave);
                // The converted answer sheet is named with [答题卡]; the docx path keeps the
                // intermediate name built above.
                savePath = Path.Combine(ExportPath, paper.Name + "[答题卡]." + fileType);
                doc.Save(savePath);
                doc = null;
            }
            else
            {
                // The rebuilt package replaces the intermediate file.
                if (File.Exists(savePath))
                {
                    File.Delete(savePath);
                }
                File.Move(newSave, savePath);
            }
            //添加“第二标题区”的输出：
            //如果是BB插件输出，则需要添加：
            //第一页：分开画边框
            //第一题： 最下端添加第二标题区
            //第二页及第五页：分开画边框
            //最后一页：画总框
            if("BBPlugin".Equals(pluginName))
            {
                //生成一个临时文件：用于计算页数
                System.IO.File.Copy(savePath, savePath + ".第二标题前.docx");
                // A fresh load plus UpdatePageLayout gives the LayoutCollector in
                // AppendSecondTitle current page numbers for the saved content.
                Aspose.Words.Document document = new Aspose.Words.Document(savePath);
                document.UpdatePageLayout();

                //增加第二标题区
                AppendSecondTitle(document);
                // Saved over the same path; the .第二标题后 copy keeps this state beside it.
                document.Save(savePath);
                System.IO.File.Copy(savePath, savePath + ".第二标题后.docx");

                //画边框
                document = new Aspose.Words.Document(savePath);
                // Reloaded and laid out again, so that WriteRectLine measures pages after the
                // title block was inserted.
                document.UpdatePageLayout();
                this.WriteRectLine(document);
                document.Save(savePath);
                // The three snapshot copies (before the title, after the title, after the frames)
                // stay in ExportPath next to the result. File.Copy throws if a copy with the same
                // name already exists.
                System.IO.File.Copy(savePath, savePath + ".边框后.docx");
                // The framed file is expanded into the same saveTemp folder, over the parts from
                // the first pass, so that document.xml can be edited again.
                zipclass.UnZip(savePath, saveTemp);
                xmlDocDocument = new XmlDocument();
                xmlDocDocument.Load(documentXmlFile);
                //设置XmlDocument的命名空间
                nsmgr = new XmlNamespaceManager(xmlDocDocument.NameTable);
                nsmgr.AddNamespace("w", "http://schemas.openxmlformats.org/wordprocessingml/2006/main");
                nsmgr.AddNamespace("wp", "http://schemas.openxmlformats.org/drawingml/2006/wordprocessingDrawing");
                nsmgr.AddNamespace("v", "urn:schemas-microsoft-com:vml");
                nsmgr.AddNamespace("m", "http://schemas.openxmlformats.org/officeDocument/2006/math");
                nsmgr.AddNamespace("o", "urn:schemas-microsoft-com:office:office");

                // Frames written by WriteRectangle appear as v:roundrect elements in the saved
                // file, and each gets an arcsize computed from its height.
                XmlNodeList rectvalueNodes = xmlDocDocument.SelectNodes("//v:roundrect", nsmgr);
                foreach (XmlNode xn in rectvalueNodes)
                {
                    XmlElement ele = (XmlElement)xn;

                    string style = ele.GetAttribute("style");
                    Console.WriteLine(style);
                    //height:7270.95pt
                    System.Text.RegularExpressions.Match match1 = Regex.Match(style, "height\\:(?<h>[\\d]{1,})");
                    // h is the integer part after "height:", and pot is whatever follows those
                    // digits up to the next ';'. "height:240pt;" gives h "240" and pot "pt";
                    // "height:7270.95pt;" gives h "7270" and pot ".95pt". The style must contain a
                    // height followed by ';', or the match or the Substring fails.
                    string h = match1.Groups["h"].Value;
                    int j = match1.Index + match1.Length;
                    string pot = style.Substring(j, style.IndexOf(';', j) - j);
                    if("in"==pot)
                    {
                        // Inches are turned into points: "height:3in;" gives 216.
                        h = Convert.ToString(Convert.ToDecimal(h) * 72);
                    }
                    // arcsize is 2 divided by the height, rounded to four decimals, so taller
                    // frames get a smaller fraction. 240 gives 0.0083, and 216 gives 0.0093.
                    string rectvalue = Math.Round(Convert.ToDouble(2) / Convert.ToDouble(h), 4).ToString();
                    Logger.Log(Logger.LEVEL.INFO, "圆角调试", "圆角：h:" + h + ",单位：" + pot + ",value:" + rectvalue);
                    ele.SetAttribute("arcsize", rectvalue);
                }
                // Saves the patched document.xml, then repeats the rezip and the move-or-convert
                // sequence from above.
                xmlDocDocument.Save(documentXmlFile);
                newSave = savePath + ".docx";
                zipclass.ZipFileFromDirectory(saveTemp, newSave, 5);
                if (fileType != "docx")
                {
                    doc = new Aspose.Words.Document(newSave);
                    savePath = Path.Combine(ExportPath, paper.Name + "[答题卡]." + fileType);
                    doc.Save(savePath);
                    doc = null;
                }
                else
                {
                    if (File.Exists(savePath))
                    {
                        File.Delete(savePath);
                    }
                    File.Move(newSave, savePath);
                }
            }
            #endregion
            System.Threading.Thread.Sleep(50);
            //delete temp path
            if (Directory.Exists(saveTemp))
            {
                DeleteDirectory(saveTemp);
                Logger.Log(Logger.LEVEL.INFO, "PaperExportWord", "delete " + saveTemp);
                System.Threading.Thread.Sleep(50);
            }

            // The final path after the BBPlugin pass, if that pass ran.
            return savePath;
        }
        /// <summary>
        /// Sets every direct body paragraph of the first section to Multiple spacing of 18 (one and
        /// a half lines), with no space before or after. Body.Paragraphs holds only direct
        /// children, so paragraphs inside tables and shapes keep their spacing.
        /// </summary>
        private void SetParagraphStyle(Document doc)
        {
            ParagraphCollection paragraphs = doc.Sections[0].Body.Paragraphs;
            int cur_pageno = 0;
            Aspose.Words.Layout.LayoutCollector layoutCollector = new Aspose.Words.Layout.LayoutCollector(doc);
            //记录行序
            Dictionary<Paragraph, int> dic = new Dictionary<Paragraph, int>();
            foreach (Paragraph para in paragraphs)
            {
                para.ParagraphFormat.LineSpacingRule = LineSpacingRule.Multiple;
                para.ParagraphFormat.LineSpacing = 18;
                para.ParagraphFormat.SpaceAfter = 0;
                para.ParagraphFormat.SpaceBefore = 0;
            }
        }
        /// <summary>
        /// 增加第二标题
        /// </summary>
        /// <param name="doc"></param>
        private void  AppendSecondTitle(Document doc)
        {
            // Looks for the first paragraph laid out on page 5 and inserts a second title block at
            // the node before it: three HTML lines, a text box with two notes, and two empty
            // paragraphs. It needs a laid-out document, which the caller provides with
            // UpdatePageLayout, because LayoutCollector supplies the page numbers.
            ParagraphCollection paragraphs = doc.Sections[0].Body.Paragraphs;
            int cur_pageno = 0;
            Aspose.Words.Layout.LayoutCollector layoutCollector = new Aspose.Words.Layout.LayoutCollector(doc);
            //记录行序
            Dictionary<Paragraph, int> dic = new Dictionary<Paragraph, int>();
            Paragraph prepara = null;

            bool isnewPage = false;
            int circlePage = 1;//环形页码
            bool isrecord = false;//是否需要记录某段落
            int line_part = 0;//某环形区域的行计数
            bool istitle = false;//是否抬头段落
            bool isTitle = false;//是否大题首段落
            foreach (Paragraph paragraph in paragraphs)
            {
                // cur_pageno counts paragraphs, not pages, and appears only in log text.
                cur_pageno++;
                //当前节点
                foreach (Node node in paragraph.ChildNodes)
                {
                    int pos_per;
                    int pos_cur;
                    try
                    {
                        // LayoutCollector page indexes are 1-based. A failure is logged and
                        // rethrown, which aborts the export.
                        pos_per = layoutCollector.GetStartPageIndex(node);
                        pos_cur = layoutCollector.GetEndPageIndex(node);
                    }
                    catch (Exception exp)
                    {
                        Logger.Log(Logger.LEVEL.INFO, "WriteSealLine", "读取Run的StartPage,EndPage时异常" + exp.Message + exp.StackTrace);
                        throw exp;
                    }
                    // circlePage holds the last page reached. The first node that ends on a later
                    // page marks the page change, and the inner loop stops after it. Paragraphs on
                    // pages 1 to 4 move circlePage up to 4, and the first node found ending on
                    // page 5 triggers the check below.
                    if (pos_cur > circlePage) //页码变化
                    {
                        isTitle = true;
                        circlePage = pos_cur;
                        // The block is written only when that node both starts and ends on page 5.
                        // A node spanning pages 4 and 5 moves circlePage to 5 without an insert,
                        // and later page-5 nodes then no longer count as a page change.
                        if (pos_cur == pos_per && pos_cur == 5)
                        {
                            Logger.Log(Logger.LEVEL.DEBUG, "段落" + cur_pageno, "换页,pageNo:" + pos_cur + "currentPage:" + circlePage);

                            Logger.Log(Logger.LEVEL.DEBUG, "调试AppendSecondTitle", "第" + cur_pageno + "行,准备输出第二标题区。");
                            DocumentBuilder builder = new DocumentBuilder(doc);
                            // Positions the builder on the node that precedes the page-5
                            // paragraph, and the title HTML is inserted there.
                            builder.MoveTo(paragraph.PreviousSibling);
                            string strParagTitle = "<p style=\"font-family:黑体;font-size:20px\">《******》试卷（闭卷A卷）答题卷2</p>"
                                + "<p style=\"font-family:黑体;font-size:16px\">单 位（学员队及教学班）：________________姓名：________________</p>"
                                + "<p style=\"font-family:黑体;font-size:16px\">学 号：__________________</p>";
                            builder.InsertHtml(strParagTitle);

                            // Two notes separated by '\n'. WriteTextBox turns each '\n'-separated
                            // part into its own paragraph, which makes three with the heading
                            // line.
                            string message = "注意事项：\n"
                              + "1.“单位”“姓名”“学号”信息必须填写。\n"
                              + "2.提交试卷时，按照答题卷1在上、答题卷2在下的顺序排列答题卡。";
                            builder.CurrentParagraph.ParagraphFormat.SpaceAfter = 0;
                            builder.CurrentParagraph.ParagraphFormat.SpaceBefore = 0;
                            // The text box is appended to the paragraph the builder is in after
                            // InsertHtml.
                            WriteTextBox(message, builder.CurrentParagraph);

                            // Two blank paragraphs made of &ensp; follow the title block.
                            builder.InsertHtml("<p>&ensp;</p>");
                            builder.InsertHtml("<p>&ensp;</p>");
                        }
                        // Stops scanning this paragraph's nodes after the first page change.
                        break;
                    }
                }
            }
        }
        /// <summary>
        /// 输出文本框
        /// </summary>
        /// <param name="text"></param>
        /// <param name="para"></param>
        private void WriteTextBox(string text, Paragraph para)
        {
            // Appends a text box to para that holds one left-aligned 10.5 pt 黑体 paragraph per
            // '\n'-separated line. Its width is the first section's text width, e.g. 595 - 90 - 90
            // = 415 points for a 595-point page with 90-point margins. Its height is fixed at 3 *
            // 20 = 60 points, matching the three lines AppendSecondTitle passes.
            Document doc = para.Document as Document;
            double width = doc.FirstSection.PageSetup.PageWidth
                - doc.FirstSection.PageSetup.LeftMargin - doc.FirstSection.PageSetup.RightMargin;
            double left = doc.FirstSection.PageSetup.LeftMargin - 10;
            //文本所占行数
            int line_part = 3;
            Shape shp = new Shape(doc, ShapeType.TextBox);
            shp.Width = width;
            shp.Height = line_part * 20;
            string[] strlist = text.Split('\n');
            foreach (string str in strlist)
            {
                Run run1 = new Run(doc, str);
                Paragraph content = new Paragraph(doc);
                content.ParagraphFormat.Alignment = ParagraphAlignment.Left;
                content.AppendChild(run1);
                // Setting NameFarEast as well makes Chinese characters use the same font as Latin
                // ones.
                run1.Font.Name = "黑体";
                run1.Font.NameFarEast = "黑体";
                run1.Font.Size = 10.5;
                shp.AppendChild(content);
            }
            para.AppendChild(shp);
        }
        /// <summary>
        /// Groups the body paragraphs of the first section into answer areas and draws a rounded
        /// frame for each; a group ends at a page change or at a heading such as "二、". line_part
        /// counts the paragraphs in the current group, and the frame is anchored to prepara's next
        /// sibling. For example, a heading on page 1 followed by four paragraphs and then a page
        /// change gives one 5-line frame on the paragraph after the heading. Needs a laid-out
        /// document.
        /// </summary>
        private void WriteRectLine(Document doc)
        {
            ParagraphCollection paragraphs = doc.Sections[0].Body.Paragraphs;
            int cur_pageno = 0;
            Aspose.Words.Layout.LayoutCollector layoutCollector = new Aspose.Words.Layout.LayoutCollector(doc);
            //记录行序
            Dictionary<Paragraph, int> dic = new Dictionary<Paragraph, int>();
            Paragraph prepara = null;

            bool isnewPage = false;
            bool isFifthPaper = false;
            // Last page reached, starting at 1. Every examined node updates it.
            int circlePage = 1;//环形页码
            // Paragraph count of the current group; it is reset when a group is written out.
            int line_part = 0;//某环形区域的行计数
            // IsTitle means this paragraph moved to a new page, and isTitle means it starts with a
            // Chinese numeral heading.
            bool IsTitle = false;//是否抬头段落
            bool isTitle = false;//是否大题首段落
            foreach (Paragraph paragraph in paragraphs)
            {
                cur_pageno++;
                //当前节点
                string sText = paragraph.ToTxt();
                // Heading pattern: optional whitespace, one to five Chinese numerals (including 百
                // and 零), then 、, all at the start of the text. "  十二、" matches, and "第一、" does
                // not.
                string regText = "^[\\s]*[一二三四五六七八九十百零]{1,5}、";
                // isTitle is recomputed for each paragraph; after these two statements it is true
                // only when this paragraph is a heading.
                if (isTitle)
                {
                    isTitle = false;
                } 
                if(Regex.IsMatch(sText, regText))
                {
                    isTitle = true;              
                }
                IsTitle = false;
                // Each child node is checked the same way, Run or not. The first node that ends on
                // a page beyond circlePage sets IsTitle and stops the scan.
                foreach (Node node in paragraph.ChildNodes)
                {
                    if(node.NodeType.ToString()=="Run")
                    {
                        Run run = node as Run;
                        int pos_per;
                        int pos_cur;
                        try
                        {
                             pos_per = layoutCollector.GetStartPageIndex(node);
                             pos_cur = layoutCollector.GetEndPageIndex(node);
                        }catch(Exception exp)
                        {
                            Logger.Log(Logger.LEVEL.INFO, "WriteSealLine", "读取Run的StartPage,EndPage时异常" + exp.Message + exp.StackTrace);
                            throw exp;
                        }
                     
                        if (pos_cur > circlePage)
                        {
                            //新页
                            IsTitle = true;
                            circlePage = pos_cur;
                            
                            Logger.Log(Logger.LEVEL.DEBUG, "段落" + cur_pageno, "换页,currentPage:" + pos_cur);
                            break;
                        }
                        // Otherwise circlePage follows the node's end page, which can also move it
                        // back if a node reports an earlier page.
                        circlePage = pos_cur;
                    }
                    else
                    {
                        int pos_per;
                        int pos_cur;
                        try
                        {
                            pos_per = layoutCollector.GetStartPageIndex(node);
                            pos_cur = layoutCollector.GetEndPageIndex(node);
                        }
                        catch(Exception exp)
                        {
                            Logger.Log(Logger.LEVEL.INFO, "WriteSealLine", "读取Run的StartPage,EndPage时异常" + exp.Message + exp.StackTrace);
                            throw exp;
                        }
                        if (pos_cur > circlePage)
                        {
                            //新页
                            IsTitle = true;
                            circlePage = pos_cur;
                            Logger.Log(Logger.LEVEL.DEBUG, "段落" + cur_pageno, "换页,currentPage:" + pos_cur);
                            break;
                        }
                        circlePage = pos_cur;

                    }
                
                }
#region 条件1
                //检查各页面框图的准备段落
                if (IsTitle)
                {
                    // On a page change, the group collected so far is written before a new group
                    // starts at this paragraph.
                    if (prepara != null)
                    {
                        if (line_part > 0)
                        {
                            Logger.Log(Logger.LEVEL.DEBUG, "换页，输出上一组边框", "段落" + cur_pageno + "，行数：" + line_part
                                + ",para.text:" + prepara.GetText());

                            // circlePage already holds the new page, so this branch runs when the
                            // page just entered is 5. The frame is then drawn even for a single
                            // line, using the current isFifthPaper, which is set afterwards so
                            // that the next page-change frame uses the page-5 layout.
                            if (circlePage == 5)
                            {
                                WriteRectangle(doc, prepara.NextSibling as Paragraph, line_part, isnewPage, isFifthPaper);
                                isFifthPaper = true;
                            }
                            else
                            {
                                // On other pages, a one-paragraph group gets no frame.
                                if (line_part != 1)       //只有1行时不输出
                                {
                                    WriteRectangle(doc, prepara.NextSibling as Paragraph, line_part, isnewPage, isFifthPaper);
                                }
                                isFifthPaper = false;
                            }
                        }
                    }
                    // When the new page does not begin with a heading, the next frame uses the
                    // new-page layout. A heading on the new page leaves isnewPage at its previous
                    // value.
                    if (!isTitle)
                    {
                        isnewPage = true;
                    }
                    prepara = paragraph;
                    // A one-paragraph count is not reset, so it carries over into the new group;
                    // larger groups restart from zero.
                    if (line_part > 1)
                    {
                        line_part = 0;
                    }
                }
#endregion
#region 条件2
                // On a heading with an open group, that group is framed with one paragraph fewer,
                // and a new group starts at the heading.
                if (Regex.IsMatch(sText, regText))
                {
                    if (prepara != null)
                    {
                        if (line_part > 0)
                        {
                            Logger.Log(Logger.LEVEL.DEBUG, "换题型，输出边框", "段落" + cur_pageno + "，行数：" + line_part
                                + ",para.text:" + prepara.GetText());
                            // The four-argument overload is used, so isFifthPaper is false for
                            // frames closed by a heading.
                            WriteRectangle(doc, prepara.NextSibling as Paragraph, line_part - 1, isnewPage);
                            prepara = paragraph;
                            isnewPage = false;
                            // Frames after a heading use the same-page layout until the next page
                            // change.
                            line_part = 0;

                        }
                    }
                    else
                    {
                        prepara = paragraph; line_part = 0;
                    }

                }
#endregion
                // Every paragraph, the heading included, adds one to the group count.
                line_part = line_part + 1;
            }
            // The last open group is framed at the end. prepara.NextSibling must be a paragraph,
            // because the as-cast gives null for any other node.
            if (prepara != null && line_part > 0)
            {
                Logger.Log(Logger.LEVEL.DEBUG, "最后一条", "段落" + cur_pageno + "，行数："
                    + line_part + ", IsNewPage: " + isnewPage + ",para.text:" + prepara.GetText());
                WriteRectangle(doc, prepara.NextSibling as Paragraph, line_part, isnewPage);
            }
        }
        /// <summary>
        /// 输出圆角边框
        /// </summary>
        /// <param name="doc"></param>
        /// <param name="curPara"></param>
        /// <param name="line_part"></param>
        /// <param name="isNewPage"></param>
        private void WriteRectangle(Document doc, Paragraph curPara, int line_part, bool isNewPage)
        {
            // Same frame without the page-5 offset.
            WriteRectangle(doc, curPara, line_part, isNewPage, false);
        }
        /// <summary>
        /// Appends a transparent rounded rectangle to curPara. The width is the text width plus 60
        /// points and the shape starts 20 points left, so it reaches 20 points into the left margin
        /// and 40 into the right. The height is 24 points per line, adjusted by the cases below.
        /// </summary>
        private void WriteRectangle(Document doc, Paragraph curPara, int line_part, bool isNewPage, bool isFifthPaper)
        {

            Shape shp = new Shape(doc, ShapeType.RoundRectangle);
            double width = doc.FirstSection.PageSetup.PageWidth
                - doc.FirstSection.PageSetup.LeftMargin - doc.FirstSection.PageSetup.RightMargin + 60;
            double height = Convert.ToDouble(line_part) * 24;
            Logger.Log(Logger.LEVEL.DEBUG, "WriteRectangle画框", "行数:" + line_part + "，换页："
                + isNewPage + ",第五页:" + isFifthPaper);

            shp.Width = width;
            shp.Left = -20;
            // With 10 lines (240 points), a new page gives height 265 at top -20. On page 5 the
            // top moves to 180 and the height shrinks to 85. On the same page the result is height
            // 220 at top -5.
            if (isNewPage) //新页
            {
                height += 25;
                shp.Top = -20;
                if (isFifthPaper)
                {
                    shp.Top = 180;
                    height -= 180;
                }
            }
            else
            {
                shp.Top = -5;
                height = height - 20;
            }
            //估算高度
            shp.Height = height;
            // A transparent fill keeps the answer text under the frame visible.
            shp.FillColor = Color.Transparent;
            curPara.AppendChild(shp);
            int corner = 0;
            int w = 0;
        }
        /// <summary>
        /// 通过比较段落最后一个节点所在页码来比较换页。
        /// </summary>
        /// <param name="layoutCollector"></param>
        /// <param name="curPara"></param>
        /// <returns></returns>
        private int CheckPageChange(Aspose.Words.Layout.LayoutCollector layoutCollector, Paragraph curPara)
        {
            // Counts how many siblings after curPara start on or before the page where curPara
            // ends, stopping at the first that starts on a later page. If curPara ends on page 2,
            // the next three nodes start on page 2 and the fourth starts on page 3, the result is
            // 3. A layout error is written to the console, and the count reached so far is
            // returned.
            int fromPageNo = 0;
            int nextPageStartNo = 0;
            int nextPageEndNo = 0;
            fromPageNo = layoutCollector.GetEndPageIndex(curPara);
            Node node = curPara.NextSibling;

            int li = 0;
            try
            {
                while (node != null)
                {
                    nextPageStartNo = layoutCollector.GetStartPageIndex(node);
                    nextPageEndNo = layoutCollector.GetEndPageIndex(node);
                    if (nextPageStartNo > fromPageNo)
                    {
                        break;
                    }
                    li++;
                    node = node.NextSibling;
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("CheckPageChange时异常" + ex.Message + ex.StackTrace);
            }
            return li;
        }
        /// <summary>
        /// 保存试卷HTML到导出目录
        /// </summary>
        /// <param name="ExportPath"></param>
        /// <param name="paper"></param>
        /// <param name="exportContent"></param>
        /// <returns>导出的文件名</returns>
        private string SavePaperExportWord(string ExportPath, Model.PAPER paper, string exportContent
            , Nature.Common.Json.JsonObject paperFormatJson, bool isExport)
        {
            // Builds the paper file. It picks a template by paper size, columns and plugin, cuts
            // out divs that are drawn separately, and sets page size, columns, margins and
            // mirroring. It inserts the HTML, forces breaks before the answer sections and saves
            // exportpaper_{PaperID}.docx. Next it unzips the package for alignment and equation
            // replacement, rezips it, and reopens it to add seal line, header, footer and QR code.
            // The result is moved or converted per Paper_FileType. Requires the
            // Paper_DIC_Equation_ cache entry.
            Nature.Common.Json.JsonObject tileRegion = (Nature.Common.Json.JsonObject)paperFormatJson.getAttribute("titleRegionSetting");
            Nature.Common.Json.JsonObject loginSetting = (Nature.Common.Json.JsonObject)tileRegion.getAttribute("loginSetting");
            string orientation = "";
            if (loginSetting.ContainsKey("orientation"))
            {
                orientation = loginSetting.getAttribute("orientation").ToString();
            }
            // titleRegionSetting, loginSetting and its isShow key must exist in the print
            // settings; orientation is optional.
            bool showLoginRegion = Convert.ToBoolean(loginSetting.getAttribute("isShow"));//是否准考证区
            string template = "A4.doc";//（有无边线，05,08，A4,A3） 
            // Session can be null when the request has no session state; the paper size then
            // defaults to A4.
            string paperSize = System.Web.HttpContext.Current.Session != null ? Convert.ToString(System.Web.HttpContext.Current.Session["paper_PaperSize"]) : null;
            if (string.IsNullOrEmpty(paperSize))
            {
                paperSize = "A4";
            }
            //读取HFPY参数设置
            string pluginName = BLL.ConfigManager.GetConfig("PluginName");
            bool belsatoPluginguanzihao = false;
            // showLineBetween draws a separator line between the text columns.
            if (loginSetting.ContainsKey("showLineBetween"))
            {
                belsatoPluginguanzihao = Convert.ToBoolean(loginSetting.getAttribute("showLineBetween").ToString());
            }
            //*系列表格设置
            string columns = System.Web.HttpContext.Current.Session != null ? Convert.ToString(System.Web.HttpContext.Current.Session["paper_Columns"]) : null;
            // The column count comes from Session, where ExportPaperv1 copies it from the request
            // and PaperAllExportWord forces "2" under BELSATOPlugin. The default is one column.
            if (string.IsNullOrEmpty(columns))
            {
                columns = "1";
            }
            string tempFileName = columns;
            // Template choice: A3 with two columns gives A3C2.doc, B4 or 8K with two columns gives
            // 8KC2.doc, 16K with any column count gives 16K.doc, and everything else gives A4.doc.
            // For example, paperSize "a3" with one column picks A4.doc, and the page setup below
            // then switches it to A3 landscape.
            if("A3".Equals(paperSize,StringComparison.CurrentCultureIgnoreCase) && tempFileName.Equals("2"))
            {
                template = "A3C2.doc";
            }
            else if("B4".Equals(paperSize, StringComparison.CurrentCultureIgnoreCase) && tempFileName.Equals("2"))
            {
                template = "8KC2.doc";
            }
            else if("8K".Equals(paperSize, StringComparison.CurrentCultureIgnoreCase) && tempFileName.Equals("2"))
            {
                template = "8KC2.doc";
            }
            else if("16K".Equals(paperSize, StringComparison.CurrentCultureIgnoreCase) )
            {
                template = "16K.doc";
            }
            else
            {
                template = "A4.doc";
            }

            // A vertical login region is drawn later as a seal line, so its div is cut from the
            // HTML. The cut runs from <div id="_loginRegion" (or the unquoted form, in any case)
            // to the first following </div>, including that tag's six characters.
            if ((showLoginRegion) && (orientation == "vertical"))
            {
                int pos1 = exportContent.IndexOf("<div id=\"_loginRegion\"");
                if (pos1 < 0)
                {
                    pos1 = exportContent.IndexOf("<div id=_loginRegion", StringComparison.CurrentCultureIgnoreCase);
                }
                if (pos1 >= 0)
                {
                    // A closing tag must follow the start; without one, IndexOf returns -1 and
                    // Remove throws.
                    int pos2 = exportContent.IndexOf("</div>", pos1, StringComparison.CurrentCultureIgnoreCase);
                    exportContent = exportContent.Remove(pos1, pos2 - pos1 + 6);
                    // A <br> left at the very start of the content is removed, so the document
                    // does not open with an empty line.
                    if (exportContent.StartsWith("<br>", StringComparison.CurrentCultureIgnoreCase))
                    {
                        exportContent = exportContent.Substring(4);
                    }

                }

            }
            // This check uses the plugin manager's name rather than the PluginName config. For
            // this plugin, both title divs are removed, the login region is switched off so no
            // seal line is drawn, and its own template replaces the one chosen above.
            if ("Nature.Plugin.RensanixPlugin".Equals(Nature.Plugin.PluginManager.GetPluginName()))
            {
                int pos1 = exportContent.IndexOf("<div id=\"_mainTitle\"");
                if (pos1 >= 0)
                {
                    int pos2 = exportContent.IndexOf("</div>", pos1);
                    exportContent = exportContent.Remove(pos1, pos2 - pos1 + 6);
                    if (exportContent.StartsWith("<br>"))
                    {
                        exportContent = exportContent.Substring(4);
                    }

                }
                pos1 = exportContent.IndexOf("<div id=\"_subTitle\"");
                if (pos1 >= 0)
                {
                    int pos2 = exportContent.IndexOf("</div>", pos1);
                    exportContent = exportContent.Remove(pos1, pos2 - pos1 + 6);
                    if (exportContent.StartsWith("<br>"))
                    {
                        exportContent = exportContent.Substring(4);
                    }

                }
                showLoginRegion = false;
                template = "宜春模板.doc";
            }
            // Overrides the template choice for this plugin only; the page setup below still
            // applies.
            if ("Nature.Plugin.ELRETECPlugin".Equals(Nature.Plugin.PluginManager.GetPluginName()))
            {
                template = "prinefen.doc";
            }
            Aspose.Words.Document doc = null;
            doc = new Aspose.Words.Document(System.Web.HttpContext.Current.Server.MapPath("~/Template") + "\\" + template);
            Nature.Common.Json.JsonObject pageSetting = null;
            if (paperFormatJson.ContainsKey("pageSetting"))
            {
                pageSetting = (Nature.Common.Json.JsonObject)paperFormatJson.getAttribute("pageSetting");
            }


            // paperSize is never empty here because of the A4 default. A3 and B4 become landscape,
            // while 16K and A4 keep the template's page setup.
            if (!string.IsNullOrEmpty(paperSize))
            {
                if (paperSize.ToUpper().Equals("A3"))
                {
                    doc.Sections[0].PageSetup.PaperSize = PaperSize.A3;
                    doc.Sections[0].PageSetup.Orientation = Orientation.Landscape;
                }
                else if (paperSize.ToUpper().Equals("B4"))
                {
                    doc.Sections[0].PageSetup.PaperSize = PaperSize.B4;
                    doc.Sections[0].PageSetup.Orientation = Orientation.Landscape;
                }
                else if (paperSize.ToUpper().Equals("16K"))
                {
                }
            }
            if (!string.IsNullOrEmpty(columns))
            {
                // Convert.ToInt32 requires a numeric columns value. The spacing between columns is
                // 48 points.
                doc.Sections[0].PageSetup.TextColumns.SetCount(Convert.ToInt32(columns));
                doc.Sections[0].PageSetup.TextColumns.Spacing = (float)(48);
                doc.Sections[0].PageSetup.TextColumns.LineBetween = belsatoPluginguanzihao;
                
            }
            if (pageSetting != null)
            {
                Nature.Common.Json.JsonObject marginObj = null;
                // Margins are divided by 20 before they are used as points, so a stored top of
                // 1440 becomes 72 points. All four margin keys must exist once margin is present.
                if (pageSetting.ContainsKey("margin"))
                {
                    marginObj = pageSetting.getAttribute("margin") as Nature.Common.Json.JsonObject;
                    double top = Convert.ToDouble(marginObj.getAttribute("top"));
                    double bottom = Convert.ToDouble(marginObj.getAttribute("bottom"));
                    double left = Convert.ToDouble(marginObj.getAttribute("left"));
                    double right = Convert.ToDouble(marginObj.getAttribute("right"));


                    doc.Sections[0].PageSetup.TopMargin = (top / 20);
                    doc.Sections[0].PageSetup.BottomMargin = (bottom / 20);
                    doc.Sections[0].PageSetup.LeftMargin = (left / 20);
                    doc.Sections[0].PageSetup.RightMargin = (right / 20);
                }

            }
            bool doublePage = false;//双面打印
            if (loginSetting.ContainsKey("doublePage"))
            {
                doublePage = Convert.ToBoolean(loginSetting.getAttribute("doublePage"));
            }
            if (doublePage)
            {
                // Mirror margins swap the left and right margins on facing pages for double-sided
                // printing.
                doc.Sections[0].PageSetup.MultiplePages = Aspose.Words.Settings.MultiplePagesType.MirrorMargins;
            }
            else
            {
                doc.Sections[0].PageSetup.MultiplePages = Aspose.Words.Settings.MultiplePagesType.Normal;
            }
            //先移动到末尾， 再插入html。在第二列插入时不会超出第二列
            DocumentBuilder bulider = new DocumentBuilder(doc);
            // This paragraph format applies to the paragraphs InsertHtml creates, and AtLeast lets
            // lines grow around tall inline images.
            bulider.ParagraphFormat.SpaceBeforeAuto = false;
            bulider.ParagraphFormat.SpaceAfter = 0;
            bulider.ParagraphFormat.SpaceBefore = 0;
            bulider.ParagraphFormat.LineSpacingRule = LineSpacingRule.AtLeast;

            bulider.MoveToDocumentEnd();
            // The content goes after whatever the template already holds.
            bulider.InsertHtml(exportContent);
            string fileType = "docx";

            // Unlike the answer exports, the target type here comes straight from the
            // Paper_FileType config, not from Session; an empty value means docx.
            fileType = BLL.ConfigManager.GetConfig("Paper_FileType");
            if (string.IsNullOrEmpty(fileType))
            {
                fileType = "docx";
            }
            // Named from the paper ID, not the paper name. It serves as the intermediate path and,
            // for docx, as the final one.
            string savePath = Path.Combine(ExportPath, "exportpaper_" + paper.PaperID + ".docx");


            //去除答卷纸、参考答案两页的空白页：pageBreakBefore=true 
            var body = doc.FirstSection.Body;
            // Only direct body children are checked, and only the first run of each paragraph. A
            // first run containing 答卷纸 or 参考答案 gets PageBreakBefore, so that section starts on a
            // new page.
            foreach (Node node in body.ChildNodes)
            {
                if (node is Paragraph)
                {
                    var paragraph = node as Paragraph;
                    if (paragraph.Runs != null && paragraph.Runs.Count > 0)
                    {
                        string text = paragraph.Runs[0].Text.Trim();
                        if (text.Contains("答卷纸"))
                        {
                            Logger.Log(Logger.LEVEL.INFO, "PaperExportWord", "找到段落答卷纸");
                            paragraph.ParagraphFormat.PageBreakBefore = true;
                        }
                        if (text.Contains("参考答案"))
                        {
                            Logger.Log(Logger.LEVEL.INFO, "PaperExportWord", "找到段落参考答案");
                            paragraph.ParagraphFormat.PageBreakBefore = true;
                        }
                    }
                }
            }
            doc.Save(savePath);
            #region 装订线在左时，要调整表格的“得分”、“判卷人”所在列（最后覆盖式地保存文件）
            // docker is the score-table position from
            // partitionRegionSetting.partitionTableSetting. Both objects must exist even when
            // docker is absent.
            string docker = "";
            Nature.Common.Json.JsonObject reigon = paperFormatJson.getAttribute("partitionRegionSetting") as Nature.Common.Json.JsonObject;
            Nature.Common.Json.JsonObject tableSetting = reigon.getAttribute("partitionTableSetting") as Nature.Common.Json.JsonObject;
            if (tableSetting.ContainsKey("docker"))
            {
                docker = tableSetting.getAttribute("docker").ToString();
            }
            if (docker == "left")
            {
                // Reopens the saved file, so the table changes go into a second save over the same
                // path.
                doc = new Aspose.Words.Document(savePath);
                NodeList tables = doc.Sections[0].SelectNodes("//Table");
                for (int i = 0; i < tables.Count; i++)
                {
                    Aspose.Words.Tables.Table table = tables[i] as Aspose.Words.Tables.Table;
                    // Tables whose first cell text begins with 得 (the 得分 score header) are set to
                    // let text wrap around them. Each table needs at least one row and one cell.
                    if (table.Rows[0].Cells[0].GetText().StartsWith("得"))
                    {
                        table.TextWrapping = Aspose.Words.Tables.TextWrapping.Around;
                    }
                }
                doc.Save(savePath);
            }
            #endregion 
            #region 公式处理（当然，与是否OLE对象无关）
            //解压路径
            string saveTemp = System.Web.HttpContext.Current.Server.MapPath("~/Export");
            // Same per-second temp folder as in the other save methods.
            saveTemp = saveTemp + "\\Paper_" + System.DateTime.Now.ToString("yyyyMMddHHmmss");
            if (!System.IO.Directory.Exists(saveTemp))
            {
                System.IO.Directory.CreateDirectory(saveTemp);
            }
            else
            {
                System.IO.Directory.Delete(saveTemp, true);
                System.IO.Directory.CreateDirectory(saveTemp);
            }


            ZipClass zipclass = new ZipClass();
            zipclass.UnZip(savePath, saveTemp);
            string documentXmlFile = saveTemp + "\\word\\document.xml";
            //要正文的xml加载进XmlDocument
            XmlDocument xmlDocDocument = new XmlDocument();
            xmlDocDocument.Load(documentXmlFile);
            //设置XmlDocument的命名空间
            XmlNamespaceManager nsmgr = new XmlNamespaceManager(xmlDocDocument.NameTable);
            nsmgr.AddNamespace("w", "http://schemas.openxmlformats.org/wordprocessingml/2006/main");
            nsmgr.AddNamespace("wp", "http://schemas.openxmlformats.org/drawingml/2006/wordprocessingDrawing");
            nsmgr.AddNamespace("v", "urn:schemas-microsoft-com:vml");
            nsmgr.AddNamespace("m", "http://schemas.openxmlformats.org/officeDocument/2006/math");
            nsmgr.AddNamespace("o", "urn:schemas-microsoft-com:office:office");

            // Same vertical alignment pass as in SavePaperExportAnswers.
            XmlNodeList xmlNodeList = xmlDocDocument.SelectNodes("//w:pPr", nsmgr);
            foreach (XmlNode xn in xmlNodeList)
            {
                XmlElement ele = xmlDocDocument.CreateElement("w:textAlignment", "http://schemas.openxmlformats.org/wordprocessingml/2006/main");
                XmlAttribute attr = xmlDocDocument.CreateAttribute("w", "val", "http://schemas.openxmlformats.org/wordprocessingml/2006/main");
                attr.Value = "center";
                var rnt = xn.ParentNode.SelectSingleNode("w:r/w:t", nsmgr);
                if (rnt != null)
                {
                    string text = rnt.InnerText;
                    Logger.Log(Logger.LEVEL.TRACE, "PaperExportWord", text);

                    if (Regex.IsMatch(text, "[一二三四五六七八九十]{1,2}、"))
                    {
                        attr.Value = "bottom";
                    }
                }
                ele.SetAttributeNode(attr);
                xn.AppendChild(ele);
            }
            //将document.xml.rels加载进XmlDocumnet
            string xmlDocumentRelsFile = saveTemp + "\\word\\_rels\\" + "document.xml.rels";
            XmlDocument xmlDocrelsDocument = new XmlDocument();
            // Same relationship scan, and every Id must again be rId<integer>.
            xmlDocrelsDocument.Load(xmlDocumentRelsFile);
            Dictionary<string, string> dic_id_Targets = new Dictionary<string, string>();
            int maxId = 0;
            foreach (XmlNode node in xmlDocrelsDocument.DocumentElement.ChildNodes)
            {
                XmlElement ele = (XmlElement)node;
                string id = ele.GetAttribute("Id");
                string target = ele.GetAttribute("Target");
                dic_id_Targets.Add(id, target);
                maxId = Math.Max(Convert.ToInt32(id.Substring(3)), maxId);
            }

            //解决下一个问题：对于office公式截图的图片，其位置在Drawing节点下，这里替换后图片还是暴露了出来。导出到前端word就不显示
            string dic_eq_id = "Paper_DIC_Equation_" + paper.PaperID;
            // Written by GetDic_Equation in ExportPaper, ExportPaper2 or ExportPaperv1 before this
            // call.
            Dictionary<string, string> dic_Equations = HttpRuntime.Cache[dic_eq_id] as Dictionary<string, string>;
            bool processOffice2003 = false;
            foreach (KeyValuePair<string, string> kv in dic_Equations)
            {
                // Here each equation is wrapped in try/catch: a broken entry is logged with its
                // name and XML and skipped, and the export goes on. Files, Ids and relationships
                // added for that entry before the failure stay in the package.
                try
                {
                    string Relation_Id = string.Empty;
                    string Relation_Target = string.Empty;
                    XmlDocument officexmlDoc = new XmlDocument();
                    officexmlDoc.XmlResolver = null;
                    officexmlDoc.LoadXml(kv.Value);
                    if (officexmlDoc.DocumentElement.Name == "office2003")
                    {
                        XmlNodeList drawingnodelist = xmlDocDocument.SelectNodes("//w:drawing//wp:inline//wp:docPr[@descr='OFFICE_" + kv.Key + "']", nsmgr);
                        if (drawingnodelist.Count == 0)
                        {
                            continue;
                        }
                        processOffice2003 = true;
                        //将formula下的object拷贝到文档中
                        //将替换"OFFICE_wz_id_450"的XML里面供职：r:id=rIdn
                        XmlNamespaceManager nsmgr2003 = new XmlNamespaceManager(officexmlDoc.NameTable);
                        nsmgr2003.AddNamespace("w", "http://schemas.openxmlformats.org/wordprocessingml/2006/main");
                        nsmgr2003.AddNamespace("v", "urn:schemas-microsoft-com:vml");
                        nsmgr2003.AddNamespace("o", "urn:schemas-microsoft-com:office:office");
                        XmlElement officeObjectNode = officexmlDoc.DocumentElement.SelectSingleNode("formula//w:object", nsmgr2003) as XmlElement;
                        XmlElement officeNode = xmlDocDocument.ImportNode(officeObjectNode, true) as XmlElement;
                        Trim_xmlns(officeNode);
                        XmlNodeList oleObjectNodeList = officeNode.SelectNodes("//o:OLEObject", nsmgr);

                        foreach (XmlNode oleNode in oleObjectNodeList)
                        {
                            XmlElement ele = oleNode as XmlElement;
                            string r_id = ele.GetAttribute("r:id");
                            maxId += 1;
                            ele.SetAttribute("r:id", "rId" + maxId.ToString());


                            //批量处理1 -OLE对象
                            //bin --在files目录下,根据r:id找到
                            var fileNode = officexmlDoc.DocumentElement.SelectSingleNode("files/file[@id='" + r_id + "']");
                            //保存文件到word/embeddings
                            byte[] fileDatas = Convert.FromBase64String(fileNode.InnerText);
                            string objectFile = "oleObject" + GetCurObjectID(saveTemp) + ".bin";
                            FileUtil.SaveFile(Path.Combine(saveTemp, "word\\embeddings\\" + objectFile), fileDatas);

                            //插入Relation
                            XmlElement reltationOLE = xmlDocrelsDocument.CreateElement("Relationship", "http://schemas.openxmlformats.org/package/2006/relationships");
                            reltationOLE.SetAttribute("Id", "rId" + maxId.ToString());
                            reltationOLE.SetAttribute("Type", "http://schemas.openxmlformats.org/officeDocument/2006/relationships/oleObject");
                            reltationOLE.SetAttribute("Target", "embeddings/" + objectFile);
                            xmlDocrelsDocument.DocumentElement.AppendChild(reltationOLE);
                        }
                        //批量处理2-emf
                        XmlNode imagedataNode = officeNode.SelectSingleNode("//v:imagedata", nsmgr);
                        XmlElement imagedataNodeEle = imagedataNode as XmlElement;
                        string i_rr_id = imagedataNodeEle.GetAttribute("r:id");
                        maxId += 1;
                        imagedataNodeEle.SetAttribute("r:id", "rId" + maxId.ToString());
                        var fileImageNode = officexmlDoc.DocumentElement.SelectSingleNode("files/file[@id='" + i_rr_id + "']");
                        //保存文件到word/media
                        byte[] fileImageData = Convert.FromBase64String(fileImageNode.InnerText);
                        string imageFile = "image" + GetCurImageID(saveTemp) + ".wmf";
                        FileUtil.SaveFile(Path.Combine(saveTemp, "word\\media\\" + imageFile), fileImageData);
                        //插入Relation
                        XmlElement reltationOLEImage = xmlDocrelsDocument.CreateElement("Relationship", "http://schemas.openxmlformats.org/package/2006/relationships");
                        reltationOLEImage.SetAttribute("Id", "rId" + maxId.ToString());
                        reltationOLEImage.SetAttribute("Type", "http://schemas.openxmlformats.org/officeDocument/2006/relationships/image");
                        reltationOLEImage.SetAttribute("Target", "media/" + imageFile);
                        xmlDocrelsDocument.DocumentElement.AppendChild(reltationOLEImage);

                        //对找到的节点树，将父元素w:drawing节点删除，再加入节点树
                        foreach (XmlNode drawingNode in drawingnodelist)
                        {
                            XmlElement drawingRoute = GetDrawingNode(drawingNode);//从inline向上找到w:dawing节点
                            drawingRoute.ParentNode.InsertBefore(officeNode.Clone(), drawingRoute);
                            drawingRoute.ParentNode.RemoveChild(drawingRoute);
                        }
                    }
                    else
                    {
                        XmlNodeList xmlNodeListFormula = xmlDocDocument.SelectNodes("//w:drawing//wp:inline//wp:docPr[@descr='OFFICE_" + kv.Key + "']", nsmgr);
                        if (xmlNodeListFormula.Count == 0)
                        {
                            continue;
                        }
                        foreach (XmlNode xn in xmlNodeListFormula)
                        {
                            XmlElement eleOffice = officexmlDoc.DocumentElement;
                            // An inline (non-OLE) equation is imported and placed as in the other
                            // save methods.
                            XmlElement xmlImportNode = xmlDocDocument.ImportNode(eleOffice, true) as XmlElement;
                            Console.WriteLine(xmlImportNode.NamespaceURI);
                            xmlImportNode.RemoveAttribute("xmlns:m");
                            XmlNodeList nodeListOffice = xmlImportNode.SelectNodes("//w:rPr", nsmgr);
                            foreach (XmlNode nodeOffice in nodeListOffice)
                            {
                                XmlElement eleOffice2 = nodeOffice as XmlElement;
                                eleOffice2.RemoveAttribute("xmlns:w");
                            }
                            XmlElement drawingRoute = GetDrawingNode(xn);
                            //如果drawing元素的父元素不是w:p节点，要向上找到w:p节点，将office节点插入w:p节点下
                            if (drawingRoute.ParentNode.Name != "w:p")
                            {
                                XmlNode pictParent = null;
                                XmlElement paragraphNode = GetParagraphNode(drawingRoute, out pictParent);
                                paragraphNode.InsertAfter(xmlImportNode.Clone(), pictParent);
                                drawingRoute.ParentNode.RemoveChild(drawingRoute);
                            }
                            else
                            {
                                drawingRoute.ParentNode.InsertBefore(xmlImportNode.Clone(), drawingRoute);
                                drawingRoute.ParentNode.RemoveChild(drawingRoute);
                            }
                        }
                    }
                }catch(Exception ex) {
                    Logger.Log(Logger.LEVEL.DEBUG, "SavePaperExportWord", "公式处理异常：name:" + kv.Key + ",script:" + kv.Value);
                }
            }
            // Relationship and body parts are written back before rezipping.
            xmlDocrelsDocument.Save(xmlDocumentRelsFile);
            //再给xmlDocDocument，just替换掉图片
            xmlDocDocument.Save(documentXmlFile);

            //低版本Office的公式问题处理
            if (processOffice2003)
            {
                // [Content_Types].xml 增加两行
                //  <Default Extension="bin" ContentType="application/vnd.openxmlformats-officedocument.oleObject" />
                // <Default Extension="wmf" ContentType="image/x-wmf" />
                string contentTypesFile = saveTemp + "\\[Content_Types].xml";
                // The bin and wmf content types are added once at least one OLE equation was
                // placed.
                XmlDocument xml2DocDocument = new XmlDocument();
                xml2DocDocument.Load(contentTypesFile);
                XmlNode wmfNode = xml2DocDocument.DocumentElement.SelectSingleNode("//Default[@Extension=\"bin\"]");
                bool existWmfNode = false;
                bool existBinNode = false;
                foreach (XmlNode node in xml2DocDocument.DocumentElement.ChildNodes)
                {
                    if (node.Name == "Default")
                    {
                        if (node.Attributes["Extension"].Value == "wmf")
                        {
                            existWmfNode = true;
                        }
                        if (node.Attributes["Extension"].Value == "bin")
                        {
                            existBinNode = true;
                        }
                    }
                }
                if (!existBinNode)
                {
                    XmlElement wmfElement = xml2DocDocument.CreateElement("Default", "http://schemas.openxmlformats.org/package/2006/content-types");
                    wmfElement.SetAttribute("Extension", "bin");
                    wmfElement.SetAttribute("ContentType", "application/vnd.openxmlformats-officedocument.oleObject");
                    xml2DocDocument.DocumentElement.AppendChild(wmfElement);
                }
                wmfNode = xml2DocDocument.DocumentElement.SelectSingleNode("//Default[@Extension=\"wmf\"]");
                if (!existWmfNode)
                {
                    XmlElement wmfElement = xml2DocDocument.CreateElement("Default", "http://schemas.openxmlformats.org/package/2006/content-types");
                    wmfElement.SetAttribute("Extension", "wmf");
                    wmfElement.SetAttribute("ContentType", "image/x-wmf");
                    xml2DocDocument.DocumentElement.AppendChild(wmfElement);
                }
                xml2DocDocument.Save(contentTypesFile);
            }

            //将page信息加入map中
            Dictionary<int, string> dic_page_text = new Dictionary<int, string>();
            XmlNodeList lrPages = xmlDocDocument.SelectNodes("w:lastRenderedPageBreak", nsmgr);
            int i_lrPage = 0;
            foreach (XmlNode lrnode in lrPages)
            {
                string text = lrnode.ParentNode.InnerText;
                dic_page_text.Add(i_lrPage, text);
                i_lrPage = i_lrPage + 1;
            }
            #endregion
            #region 保存修改的word到导出目录
            // The rebuilt package goes beside the intermediate file.
            string newSave = savePath + ".docx";
             
            zipclass.ZipFileFromDirectory(saveTemp, newSave, 5);
            // Reloaded through Aspose, because the remaining additions work on the Document model
            // rather than on raw XML.
            doc = new Aspose.Words.Document(newSave);
            //添加密封线的输出

            if (showLoginRegion && orientation== "vertical")
            {
                // BRABERELPlugin draws its own seal line; every other plugin uses WordBuilder with
                // the optional font, line-style and page settings below.
                if(pluginName.Contains("BRABERELPlugin"))
                {
                    // A PluginName containing BRABERELPlugin lets that plugin draw the seal line
                    // from strHtml. strHtml must exist in loginSetting in both branches.
                    Nature.Plugin.BRABERELPlugin.WriteSealLine(doc, loginSetting.getAttribute("strHtml").ToString());
                }
                else
                {
                    string strhtml = loginSetting.getAttribute("strHtml").ToString();
                    string font_name = "宋体";
                    if (loginSetting.ContainsKey("fontFamily"))
                    {
                        font_name = loginSetting.getAttribute("fontFamily").ToString();
                    }
                    // The default font size is 14. A configured size is scaled by 10.5/14, so 14
                    // becomes 10.5 and 16 becomes 12.
                    double fontSize = 14;
                    if (loginSetting.ContainsKey("fontSize"))
                    {
                        fontSize = Convert.ToDouble(loginSetting.getAttribute("fontSize"));
                        fontSize = fontSize * 10.5 / 14;
                    }
                    // The remaining defaults are 宋体 font, line_style "1", single-sided, no seal
                    // line on every page, and no font weight.
                    string line_style = "1";
                    if (loginSetting.ContainsKey("line_style"))
                    {
                        line_style = loginSetting.getAttribute("line_style").ToString();
                    }

                    bool double_paper = false;
                    if (loginSetting.ContainsKey("doublePage"))
                    {
                        double_paper = Convert.ToBoolean(loginSetting.getAttribute("doublePage"));
                    }
                    bool each_page = false;
                    if (loginSetting.ContainsKey("everyPage"))
                    {
                        each_page = Convert.ToBoolean(loginSetting.getAttribute("everyPage"));
                    }
                    string font_weight = "";
                    if (loginSetting.ContainsKey("fontWeight"))
                    {
                        font_weight = loginSetting.getAttribute("fontWeight").ToString();
                    }
                    WordBuilder.WriteSealLine(doc, strhtml, font_name, font_weight, fontSize, line_style, double_paper, each_page);
                }

            }

            //添加页眉
            if (tileRegion.ContainsKey("header"))
            {
                Nature.Common.Json.JsonObject header = tileRegion.getAttribute("header") as Nature.Common.Json.JsonObject;
                // The header html value is added as plain run text, not parsed as HTML. fontFamily
                // and fontSize must be present.
                string strhtml = header.getAttribute("html").ToString();
                string font_name = header.getAttribute("fontFamily").ToString();
                string fontSize = header.getAttribute("fontSize").ToString();
                this.InsertHeaderFooter(doc, strhtml, font_name, Convert.ToDouble(fontSize), "header");
            }
            //添加页脚
            if (tileRegion.ContainsKey("footer"))
            {
                Nature.Common.Json.JsonObject footerSettings = tileRegion.getAttribute("footer") as Nature.Common.Json.JsonObject;
                string footerText = footerSettings.getAttribute("appendtext").ToString();
                string footer_extstr = "";
                // ExtProperties is optional JSON whose classname fills $班次$. appendtext "班次：$班次$"
                // with classname "3" gives "班次：3", and without a classname the placeholder becomes
                // empty.
                string classname = paper.ExtProperties;
                if (!string.IsNullOrEmpty(classname))
                {
                    Nature.Common.Json.JsonObject extProperties = Nature.Common.Json.JsonTextParser.ParseText(classname) as Nature.Common.Json.JsonObject;
                    if (extProperties.ContainsKey("classname"))
                    {
                        footer_extstr = GetString(extProperties.getAttribute("classname"));
                    }

                }

                footerText = footerText.Replace("$班次$", footer_extstr);
                // AppendToFooter writes only when the first section already has a primary footer.
                this.AppendToFooter(doc, footerText);
            }
            if (tileRegion.ContainsKey("qrcode"))
            {
                // Writes a QR image for the paper under ~/Export and places it in the first body
                // paragraph, passing "20,-20" and 50 to WordBuilder.InsertPicture.
                string qrfile = CreateQRCode(paper);
                WordBuilder.InsertPicture(doc.Sections[0].Body.FirstParagraph, qrfile, "20,-20", 50);
            }
            // All additions are saved over the rebuilt package before the move or conversion.
            doc.Save(newSave);
            if (fileType != "docx")
            {
                doc = new Aspose.Words.Document(newSave);
                // The converted copy is saved under exportpaper_{PaperID} with the configured
                // extension.
                savePath = Path.Combine(ExportPath, "exportpaper_" + paper.PaperID + "." + fileType);
                doc.Save(savePath);
            }
            else
            {
                if (File.Exists(savePath))
                {
                    File.Delete(savePath);
                }
                // For docx, the rebuilt package replaces the intermediate file of the same name.
                File.Move(newSave, savePath);
            }
            #endregion
            System.Threading.Thread.Sleep(50);
            //delete temp path
            if (Directory.Exists(saveTemp))
            {
                DeleteDirectory(saveTemp);
                Logger.Log(Logger.LEVEL.INFO, "PaperExportWord", "delete " + saveTemp);
                System.Threading.Thread.Sleep(50);
            }
            return savePath;

        }

        /// <summary>
        /// Null-safe ToString: null gives an empty string.
        /// </summary>
        private string GetString(object value)
        {
            string result = string.Empty;
            if (value != null)
            {
                result = value.ToString();
            }
            return result;
        }
        /// <summary>
        /// Encodes the paper's creation time and author into a QR image and returns its path,
        /// ~/Export/qr_paper_{PaperID}.png. paper.Created must have a value, and a later call for
        /// the same paper writes to the same file name.
        /// </summary>
        private string CreateQRCode(Nature.Model.PAPER paper)
        {
            string qrstr = string.Empty;
            int paperid = 0;
            paperid = paper.PaperID;

            // The author text comes from the cached user. When none is found, 用户 plus the creator
            // ID is used instead.
            Nature.Model.USERINFO user = BLL.CacheManager.GetCache_UserInfo(paper.CreateID);
            qrstr = "创建日期：" + paper.Created.Value.ToString("yyyy-MM-dd HH:mm");
            if (user != null)
            {
                qrstr += ",作者：" + user.Name + "　" + user.ChineseName;
            }
            else
            {
                qrstr += ",作者：用户" + paper.CreateID;
            }
            ThoughtWorks.QRCode.Codec.QRCodeEncoder enc = new ThoughtWorks.QRCode.Codec.QRCodeEncoder();
            // The lowest error-correction level, which gives the most data capacity for a given
            // symbol size.
            enc.QRCodeErrorCorrect = ThoughtWorks.QRCode.Codec.QRCodeEncoder.ERROR_CORRECTION.L;
            enc.QRCodeVersion = 0;
            Bitmap qrImage = enc.Encode(qrstr);
            string codePath = Path.Combine(HttpContext.Current.Server.MapPath("~/Export"), "qr_paper_" + paperid + ".png");
            System.IO.MemoryStream ms = new System.IO.MemoryStream();
            qrImage.Save(codePath, System.Drawing.Imaging.ImageFormat.Png);
            return codePath;
        }
        /// <summary>
        /// 添加页脚内容
        /// </summary>
        /// <param name="doc"></param>
        /// <param name="text"></param>
        public void AppendToFooter(Document doc, string text)
        {
            // Appends text as a new run to the first paragraph of the first section's primary
            // footer. Empty text or a missing primary footer leaves the document unchanged, and
            // the footer must hold at least one paragraph.
            if (string.IsNullOrEmpty(text))
            {
                return;
            }
            HeaderFooterCollection hfs = doc.Sections[0].HeadersFooters;
 
            HeaderFooter footer = hfs[HeaderFooterType.FooterPrimary];
            if (footer != null)
            {
                Paragraph p = footer.Paragraphs[0];
                NodeCollection footerNodes = p.ChildNodes;
                Run runfooter = new Run(doc, text);
                p.AppendChild(runfooter);
               
            }
        }
        /// <summary>
        /// 插入页眉或页脚内容
        /// </summary>
        /// <param name="doc"></param>
        /// <param name="text"></param>
        public void InsertHeaderFooter(Document doc, string text, string fontName, double fontSize, string type)
        {
            // Builds one left-aligned paragraph with a single run and appends it as the last
            // paragraph of the first section's primary header or footer, creating that header or
            // footer when absent. The font name is only set when one is given. Any type other than
            // "header" or "footer" builds the paragraph without adding it anywhere.
            Aspose.Words.Paragraph para = new Aspose.Words.Paragraph(doc);
            para.ParagraphFormat.Alignment = Aspose.Words.ParagraphAlignment.Left;
           
            Run run1 = new Run(doc, text);
            if (!string.IsNullOrEmpty(fontName))
            {
                run1.Font.Name = fontName;
            }
            run1.Font.Size = fontSize;
            para.AppendChild(run1);

            HeaderFooterCollection hfs;

            if (type == "header")
            {
                hfs = doc.Sections[0].HeadersFooters;
                Console.WriteLine(hfs.Count);
                HeaderFooter header = hfs[HeaderFooterType.HeaderPrimary];
                if (header == null)
                {
                    header = new HeaderFooter(doc, HeaderFooterType.HeaderPrimary);
                    hfs.Add(header);
                }

                header.AppendChild(para);




            }
            else if ("footer".Equals(type))
            {
                hfs = doc.Sections[0].HeadersFooters;
                Console.WriteLine(hfs.Count);
                HeaderFooter footer = hfs[HeaderFooterType.FooterPrimary];
                if (footer == null)
                {
                    footer = new HeaderFooter(doc, HeaderFooterType.FooterPrimary);
                    hfs.Add(footer);
                }

                footer.AppendChild(para);
            }

        }
        /// <summary>
        /// Creates a page-relative, horizontally flipped text box of size x size points and appends
        /// it to the first body paragraph. It is placed at the page width minus the right margin
        /// minus 11 when position is "right", otherwise 30 points left of the left margin, and 10
        /// points from the top of the page.
        /// </summary>
        private static void InsertQRCode(Document doc, string position, double size)
        {
           
         
            Shape shp = new Shape(doc, ShapeType.TextBox);
           
            shp.Width = size;
            shp.Height = size;
            shp.RelativeHorizontalPosition = Aspose.Words.Drawing.RelativeHorizontalPosition.Page;
            shp.RelativeVerticalPosition = Aspose.Words.Drawing.RelativeVerticalPosition.Page;
            shp.FlipOrientation = Aspose.Words.Drawing.FlipOrientation.Horizontal;
            Paragraph content = new Paragraph(doc);
            content.ParagraphFormat.Alignment = ParagraphAlignment.Center;

            #region 插入二维码
            Shape image = new Shape(doc, ShapeType.Image);
            string codePath = Path.Combine(HttpContext.Current.Server.MapPath("~/Temp"), "qr_12345.png");
            image.ImageData.SetImage(codePath);
            content.AppendChild(image);
            #endregion
       
            if ("right".Equals(position))
            {
                shp.Left = doc.FirstSection.PageSetup.PageWidth
                    - doc.FirstSection.PageSetup.RightMargin - 11;
            }
            else
            {
                shp.Left = doc.FirstSection.PageSetup.LeftMargin - 30;
            }
            shp.Top = 10;
            Paragraph para = doc.Sections[0].Body.Paragraphs[0];
 
            para.AppendChild(shp);
        }
        /// <summary>
        /// Appends a 30 x 30 point image from ~/Temp/qr_12345.png to the first body paragraph, with
        /// DistanceLeft set to the page width minus the right margin.
        /// </summary>
        public void InsertQRCode(Document doc, int paperID)
        {
            Paragraph para = doc.Sections[0].Body.Paragraphs[0];
            Shape shp = new Shape(doc, ShapeType.Image);
            shp.Width = 30; shp.Height = 30;
            shp.DistanceTop = 10;
            shp.DistanceLeft = doc.FirstSection.PageSetup.PageWidth
                - doc.FirstSection.PageSetup.RightMargin;
            string codePath = Path.Combine(HttpContext.Current.Server.MapPath("~/Temp"), "qr_12345.png");
            shp.ImageData.SetImage(codePath);
            para.AppendChild(shp);

        }
        /// <summary>
        /// 输出页面一角水印
        /// </summary>
        /// <param name="doc"></param>
        /// <param name="text"></param>
        public void InsertWaterMark(Document doc, string text)
        {
        }
        /// <summary>
        /// 替换暗色隐藏的标识
        /// </summary>
        /// <param name="pContent"></param>
        /// <returns></returns>
        private string replaceHiddenTag(string pContent)
        {
            //参考答案
            //<DIV id=_referenceAnswer style="DISPLAY: none">
            System.Text.RegularExpressions.Regex reg = new System.Text.RegularExpressions.Regex(@"(?is)<DIV id=_referenceAnswer style=(['""]?)DISPLAY: none(['""]?)[^>]*>(?><DIV[^>]*>(?<o>)|</DIV>(?<-o>)|(?:(?!</?DIV\b).)*)*(?(o)(?!))</DIV>", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
            // Removes hidden blocks from preview HTML. The patterns for _referenceAnswer,
            // _testPaper, _partitionScoreTable and _totalScoreTable use .NET balancing groups:
            // each inner <DIV pushes o, each </DIV> pops it, and (?(o)(?!)) rejects a match while
            // o is not empty. The match therefore ends at the outer div's own closing tag, so <DIV
            // id=_referenceAnswer style="DISPLAY: none"><DIV>a</DIV>b</DIV>c becomes c.
            pContent = reg.Replace(pContent, "");
            // Same block with style written before id. These first two patterns allow exactly one
            // space in "DISPLAY: none", while the _testPaper ones allow any whitespace.
            System.Text.RegularExpressions.Regex reg2 = new System.Text.RegularExpressions.Regex(@"(?is)<DIV style=(['""]?)DISPLAY: none[^>]*?(['""]?) id=(['""]?)_referenceAnswer(['""]?)[^>]*>(?><DIV[^>]*>(?<o>)|</DIV>(?<-o>)|(?:(?!</?DIV\b).)*)*(?(o)(?!))</DIV>", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
            pContent = reg2.Replace(pContent, "");
            //试卷内容
            //<DIV id=_testPaper style="DISPLAY: none">
            System.Text.RegularExpressions.Regex reg3 = new System.Text.RegularExpressions.Regex(@"(?is)<DIV id=_testPaper style=(['""]?)DISPLAY:[\s]*none(['""]?)[^>]*>(?><DIV[^>]*>(?<o>)|</DIV>(?<-o>)|(?:(?!</?DIV\b).)*)*(?(o)(?!))</DIV>", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
            pContent = reg3.Replace(pContent, "");
            // _testPaper with style before id; the three _testPaper patterns together cover both
            // attribute orders.
            System.Text.RegularExpressions.Regex reg4 = new System.Text.RegularExpressions.Regex(@"(?is)<DIV style=(['""]?)DISPLAY:[\s]*none[^>]*?(['""]?) id=(['""]?)_testPaper(['""]?)[^>]*>(?><DIV[^>]*>(?<o>)|</DIV>(?<-o>)|(?:(?!</?DIV\b).)*)*(?(o)(?!))</DIV>", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
            pContent = reg4.Replace(pContent, "");

            // A div with id, then any attributes, then style. IgnoreCase lets the DIV alternatives
            // inside match lower-case tags too.
            System.Text.RegularExpressions.Regex reg5 = new System.Text.RegularExpressions.Regex(@"(?is)<div id=(['""]?)_testPaper(['""]?)[^>]*style=(['""]?)DISPLAY:[\s]*none[^>]*?(['""]?)>(?><DIV[^>]*>(?<o>)|</DIV>(?<-o>)|(?:(?!</?DIV\b).)*)*(?(o)(?!))</DIV>", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
            pContent = reg5.Replace(pContent, "");

            //分区表
            //<DIV class=_partitionScoreTable style="DISPLAY: none">
            System.Text.RegularExpressions.Regex reg9 = new System.Text.RegularExpressions.Regex(@"(?is)<DIV class=_partitionScoreTable style=(['""]?)DISPLAY: none(['""]?)[^>]*>(?><DIV[^>]*>(?<o>)|</DIV>(?<-o>)|(?:(?!</?DIV\b).)*)*(?(o)(?!))</DIV>", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
            // Hidden partition score tables are found by class instead of id.
            pContent = reg9.Replace(pContent, "");
            //<DIV id=_totalScoreTable style="DISPLAY: none" 
            System.Text.RegularExpressions.Regex reg11 = new System.Text.RegularExpressions.Regex(@"(?is)<DIV id=_totalScoreTable style=(['""]?)DISPLAY: none(['""]?)[^>]*>(?><DIV[^>]*>(?<o>)|</DIV>(?<-o>)|(?:(?!</?DIV\b).)*)*(?(o)(?!))</DIV>", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
            pContent = reg11.Replace(pContent, "");
            // The generic hidden div and span removal runs last. Its lazy .*? ends at the first
            // closing tag, so the id-specific balanced patterns above run first to take out whole
            // nested blocks.
            System.Text.RegularExpressions.Regex reg8 = new System.Text.RegularExpressions.Regex(@"(?is)<DIV[^>]*?style\s*=\s*(['""]?)[^>'""]*DISPLAY:\s*none[^>'""]*?(['""]?)[^>]*?>.*?</DIV>", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
            pContent = reg8.Replace(pContent, "");
            System.Text.RegularExpressions.Regex reg18 = new System.Text.RegularExpressions.Regex(@"(?is)<span[^>]*?style\s*=\s*(['""]?)[^>'""]*DISPLAY:\s*none[^>'""]*?(['""]?)[^>]*?>.*?</span>", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
            pContent = reg18.Replace(pContent, "");
            return pContent;
        }
        /// <summary>
        /// 将图片的width,height信息提取为绝对宽度
        /// </summary>
        /// <param name="htmlStr"></param>
        /// <returns></returns>
        private string replaceImageStyle(string htmlStr)
        {
            // Rewrites img tags that have a style attribute so that the width and height in the
            // style become plain attributes, with "px" removed (120px gives 120). Text between and
            // around the matches is copied unchanged. HTML without such img tags is returned as it
            // is.
            System.Text.RegularExpressions.Regex reg = new System.Text.RegularExpressions.Regex(@"(?is)<img[^>]*?(?:style)\s*=\s*(['""]?)(?<style>[^'"">]+)\1[^>]*>", System.Text.RegularExpressions.RegexOptions.IgnoreCase | System.Text.RegularExpressions.RegexOptions.Compiled);
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            System.Text.RegularExpressions.MatchCollection results = reg.Matches(htmlStr);
            if (results.Count > 0)
            {
                // Copies everything before the first match; each later gap is copied after the tag
                // that precedes it.
                sb.Append(htmlStr.Substring(0, results[0].Index));
            }
            else
            {
                return htmlStr;
            }
            string imgTag;
            string sizedImgTag;
            foreach (System.Text.RegularExpressions.Match match in results)
            {
                imgTag = match.Value;
                sizedImgTag = string.Empty;
                System.Text.RegularExpressions.Match styleMatch = System.Text.RegularExpressions.Regex.Match(match.Value, @"(?is)\bstyle=(['""]?)(?<style>[^'"">]+)\1");
                if (styleMatch.Success)
                {
                    string style = styleMatch.Groups["style"].Value;

                    // Splits the style into declarations, and each declaration at its colons:
                    // "width: 120px" gives the key width and the value " 120px". A later
                    // declaration with the same key overwrites an earlier one.
                    string[] segments = style.Split(';');
                    string wstyle = string.Empty;
                    string hstyle = string.Empty;
                    foreach (string seg in segments)
                    {
                        string[] seg2 = seg.Split(':');
                        if ("width".Equals(seg2[0].Trim().ToLower()))
                        {
                            wstyle = seg2[1];
                        }
                        else if ("height".Equals(seg2[0].Trim().ToLower()))
                        {
                            hstyle = seg2[1];
                        }

                    }
                    // Only when both width and height are set: existing width= and height=
                    // attribute texts are removed and new ones are written. Otherwise the tag is
                    // kept as it was.
                    if (!string.IsNullOrEmpty(wstyle) && !string.IsNullOrEmpty(hstyle))
                    {
                        string heightSetting = @"height[\s]*=[\s]*[^\s]*";
                        string widthSetting = @"width[\s]*=[\s]*[^\s]*";
                        imgTag = System.Text.RegularExpressions.Regex.Replace(imgTag, heightSetting, string.Empty);
                        imgTag = System.Text.RegularExpressions.Regex.Replace(imgTag, widthSetting, string.Empty);
                        // The first four characters are the tag opening "<img" in whatever case it
                        // was written, so width is inserted right after the tag name.
                        sizedImgTag = imgTag.Substring(0, 4);
                        sizedImgTag += " width= " + wstyle.Trim().Replace("px", "") + " ";
                        sizedImgTag += imgTag.Substring(4);
                        sizedImgTag += " height= " + hstyle.Trim().Replace("px", "") + " ";
                    }
                    else
                    {
                        sizedImgTag = imgTag;
                    }

                    sb.Append(sizedImgTag);

                }
                else
                {
                    sb.Append(imgTag);
                }

                // NextMatch runs the regex again from the end of this match. The gap up to the
                // next tag is copied, or, after the last tag, the rest of the string.
                if (match.NextMatch().Success)
                {
                    sb.Append(htmlStr.Substring(match.Index + match.Length, match.NextMatch().Index - match.Index - match.Length));
                }
                else
                {
                    sb.Append(htmlStr.Substring(match.Index + match.Length));
                }
            }
            return sb.ToString();
        }
        /// <summary>
        /// 直接返回试卷导出的word路径
        /// </summary>
        /// <param name="context"></param>
        /// <param name="paperID"></param>
        /// <returns></returns>
        public string ExportPaper2(HttpContext context, int paperID, string exportPath)
        {
            // Exports one paper for a request and returns the saved path. It builds the preview
            // HTML, removes the vertical login region and fills the equation cache with
            // GetDic_Equation. It then maps image paths to disk, removes hidden blocks, fills the
            // $...$ placeholders and calls SavePaperExportWord. The request URL must contain
            // /CommonCmp/Data/_Export.ashx.
            Model.PAPER paperObj = BLL.PaperManager.GetPaper(paperID);
            string paperContent = BLL.PaperPreviewManager.CreatePaperPreview(paperID);
            string paperSettings = BLL.PaperPrintSettingManager.GetPaperPrintSetting(paperID);
            Nature.Common.Json.JsonObject jo = (Nature.Common.Json.JsonTextParser.ParseText(paperSettings) as Nature.Common.Json.JsonObject);
            Nature.Common.Json.JsonObject tileRegion = (Nature.Common.Json.JsonObject)jo.getAttribute("titleRegionSetting");
            Nature.Common.Json.JsonObject loginSetting = (Nature.Common.Json.JsonObject)tileRegion.getAttribute("loginSetting");
            string orientation = "";
            if (loginSetting.ContainsKey("orientation"))
            {
                orientation = loginSetting.getAttribute("orientation").ToString();
            }
            // isShow is required, and together with orientation it decides whether the login
            // region div is removed here.
            bool showLoginRegion = Convert.ToBoolean(loginSetting.getAttribute("isShow"));//是否准考证区
            if ((showLoginRegion) && (orientation == "vertical"))
            {
                int pos1 = paperContent.IndexOf("<div id=\"_loginRegion\"");
                if (pos1 < 0)
                {
                    pos1 = paperContent.IndexOf("<div id=_loginRegion", StringComparison.CurrentCultureIgnoreCase);
                }
                if (pos1 >= 0)
                {
                    int pos2 = paperContent.IndexOf("</div>", pos1, StringComparison.CurrentCultureIgnoreCase);
                    paperContent = paperContent.Remove(pos1, pos2 - pos1 + 6);
                    if (paperContent.StartsWith("<br>", StringComparison.CurrentCultureIgnoreCase))
                    {
                        paperContent = paperContent.Substring(4);
                    }
                }
            }
            //预处理数据
            Dictionary<string, string> dic_Equations = GetDic_Equation(paperID);
            //1,需要替换掉<img src="/temp/_ueditor_image_20150324094322_3859_620.png" /> 

            //2,替换<img src="/images/letters/1/r1.row.gif" />
            string tempPath = HttpContext.Current.Server.MapPath("~/Temp");
            // These patterns have no (?i), so only lower-case /temp/ and /images/letters/ paths
            // are rewritten.
            paperContent = System.Text.RegularExpressions.Regex.Replace(paperContent, "\\bsrc=\"([^\">]*)/temp/"
                , "src=\"" + tempPath + "\\");
            paperContent = System.Text.RegularExpressions.Regex.Replace(paperContent, "\\bsrc='([^'>]*)/temp/"
                , "src='" + tempPath + "\\");

            string rootPath = HttpContext.Current.Server.MapPath("~/");
            paperContent = System.Text.RegularExpressions.Regex.Replace(paperContent, "\\bsrc=\"([^>]*)/images/letters/"
                , "src=\"" + rootPath + "\\images\\letters\\");
            paperContent = System.Text.RegularExpressions.Regex.Replace(paperContent, "\\bsrc='([^>]*)/images/letters/"
                , "src='" + rootPath + "\\images\\letters\\");

            //题干中的图片路径的斜杆与反斜杠有一点问题。这里替换一下
            paperContent = System.Text.RegularExpressions.Regex.Replace(paperContent, "/images/problems/", "\\images\\problems\\");
            //3,去掉答案解析中的隐藏内容
            //<DIV id=_referenceAnswer style="DISPLAY: none">

            paperContent = replaceHiddenTag(paperContent);
            //4,改为绝对路径
            string servpath = HttpContext.Current.Request.ApplicationPath;
            // ApplicationPath is "/" for a site-root application and becomes empty, so the search
            // text is /Template/partition_table.png. Under a virtual directory /exam it is
            // /exam/Template/partition_table.png. Either form is replaced with the physical path.
            if (servpath.Equals("/"))
            {
                servpath = "";
            }
            paperContent = System.Text.RegularExpressions.Regex.Replace(paperContent, servpath + "/Template/partition_table.png", HttpContext.Current.Server.MapPath("~/") + "\\Template\\partition_table.png");
            //5,去除隐藏字段

            Model.PAPERDESIGN pd = BLL.PAPERDESIGNManager.GetpaperDesignBypaperID(paperID);
            // Paper values fill the total-time and total-score placeholders.
            paperContent = paperContent.Replace("$考试总时间$", paperObj.TimeAllocated.ToString());
            paperContent = paperContent.Replace("$总分$", paperObj.TotalScore.ToString());
            //6,特定客户替换表头
            //BELSATO

            string pluginName = BLL.ConfigManager.GetConfig("PluginName");
            string templateName = string.Empty;
            if ("BELSATOPlugin".Equals(pluginName))
            {
                Nature.Common.Json.JsonObject belsato = null;
                if (jo.ContainsKey("belsato_setting"))
                {
                    belsato = jo.getAttribute("belsato_setting") as Nature.Common.Json.JsonObject;
                }
                // Only for BELSATOPlugin: the plugin rewrites the table header using the optional
                // belsato_setting object, which may be null.
                paperContent = Nature.Plugin.BELSATOPlugin.HandleTableHeader_BELSATO(paperContent, belsato);
            }


            string coursename = string.Empty;
            if (jo.ContainsKey("coursename"))
            {
                coursename = Convert.ToString(jo.getAttribute("coursename"));
            }

            // The course name comes from the print settings; an absent key leaves an empty string.
            paperContent = paperContent.Replace("$课程名称$", coursename.ToString());


            //$课程名称$,$学期$
            paperContent = paperContent.Replace("$学期$", BLL.PaperPreviewManager.GetSemesterName(paperObj.DateUsed.Value));
            string url = context.Request.Url.ToString();
            // Everything before /CommonCmp/Data/_Export.ashx (scheme, host and application path)
            // becomes the prefix for ShowEq.ashx image URLs, so those URLs are absolute when
            // InsertHtml reads them. If the path is missing, IndexOf returns -1 and Remove throws.
            string siteurl = url.Remove(url.IndexOf("/CommonCmp/Data/_Export.ashx", StringComparison.CurrentCultureIgnoreCase));
            paperContent = paperContent.Replace("/Common/ShowEq.ashx?", siteurl + "/Common/ShowEq.ashx?");
            return SavePaperExportWord(exportPath, paperObj, paperContent, jo, false);

        }
        /// <summary>
        /// 导出试卷到指定目录
        /// </summary>
        /// <param name="paperID"></param>
        /// <param name="exportPath"></param>
        public string ExportPaper(int paperID,string MainPath, string exportPath)
        {
            // Same pipeline as ExportPaper2 without a request-derived URL. The paper comes from
            // the cache, the preview is built in export mode, and ShowEq.ashx URLs are prefixed
            // with the ServerUrl config value. HttpContext.Current is still required for MapPath
            // and ApplicationPath.
            Model.PAPER paperObj = BLL.CacheManager.GetCache_Paper(paperID);
            Dictionary<string, object> para = new Dictionary<string, object>();
            // Passed to the preview builder as its mode parameter.
            para.Add("mode", "export");
            string paperContent = BLL.PaperPreviewManager.CreatePaperPreview(paperID, para);
            string paperSettings = BLL.PaperPrintSettingManager.GetPaperPrintSetting(paperID);
            Nature.Common.Json.JsonObject jo = (Nature.Common.Json.JsonTextParser.ParseText(paperSettings) as Nature.Common.Json.JsonObject);
            Nature.Common.Json.JsonObject tileRegion = (Nature.Common.Json.JsonObject)jo.getAttribute("titleRegionSetting");
            Nature.Common.Json.JsonObject loginSetting = (Nature.Common.Json.JsonObject)tileRegion.getAttribute("loginSetting");
            string orientation = "";
            if (loginSetting.ContainsKey("orientation"))
            {
                orientation = loginSetting.getAttribute("orientation").ToString();
            }
            bool showLoginRegion = Convert.ToBoolean(loginSetting.getAttribute("isShow"));//是否准考证区
            if ((showLoginRegion) && (orientation == "vertical"))
            {
                int pos1 = paperContent.IndexOf("<div id=\"_loginRegion\"");
                if (pos1 < 0)
                {
                    pos1 = paperContent.IndexOf("<div id=_loginRegion", StringComparison.CurrentCultureIgnoreCase);
                }
                if (pos1 >= 0)
                {
                    int pos2 = paperContent.IndexOf("</div>", pos1, StringComparison.CurrentCultureIgnoreCase);
                    paperContent = paperContent.Remove(pos1, pos2 - pos1 + 6);
                    if (paperContent.StartsWith("<br>", StringComparison.CurrentCultureIgnoreCase))
                    {
                        paperContent = paperContent.Substring(4);
                    }
                }
            }
            //预处理数据
            Dictionary<string, string> dic_Equations = GetDic_Equation(paperID);
            // Images under /temp/images/ go to ~/Temp/Images. This rule runs before the general
            // /temp/ one, which would otherwise match the same src first.
            string tempImagePath = HttpContext.Current.Server.MapPath("~/Temp/Images");
            paperContent = System.Text.RegularExpressions.Regex.Replace(paperContent, "\\bsrc=\"([^\">]*)/temp/images/"
                , "src=\"" + tempImagePath + "\\");
            paperContent = System.Text.RegularExpressions.Regex.Replace(paperContent, "\\bsrc='([^'>]*)/temp/images/"
                , "src='" + tempImagePath + "\\");
            string tempPath = HttpContext.Current.Server.MapPath("~/Temp");
            paperContent = System.Text.RegularExpressions.Regex.Replace(paperContent, "\\bsrc=\"([^\">]*)/temp/"
                , "src=\"" + tempPath + "\\");
            paperContent = System.Text.RegularExpressions.Regex.Replace(paperContent, "\\bsrc='([^'>]*)/temp/"
                , "src='" + tempPath + "\\");

            string rootPath = HttpContext.Current.Server.MapPath("~/");
            paperContent = System.Text.RegularExpressions.Regex.Replace(paperContent, "\\bsrc=\"([^>]*)/images/letters/"
                , "src=\"" + rootPath + "\\images\\letters\\");
            paperContent = System.Text.RegularExpressions.Regex.Replace(paperContent, "\\bsrc='([^>]*)/images/letters/"
                , "src='" + rootPath + "\\images\\letters\\");

            //题干中的图片路径的斜杆与反斜杠有一点问题。这里替换一下
            paperContent = System.Text.RegularExpressions.Regex.Replace(paperContent, "/images/problems/", "\\images\\problems\\");
            //3,去掉答案解析中的隐藏内容
            //<DIV id=_referenceAnswer style="DISPLAY: none">

            paperContent = replaceHiddenTag(paperContent);
            //4,改为绝对路径
            string servpath = HttpContext.Current.Request.ApplicationPath;
            if (servpath.Equals("/"))
            {
                servpath = "";
            }
            paperContent = System.Text.RegularExpressions.Regex.Replace(paperContent, servpath + "/Template/partition_table.png", HttpContext.Current.Server.MapPath("~/") + "\\Template\\partition_table.png");
            //5,去除隐藏字段

            Model.PAPERDESIGN pd = BLL.PAPERDESIGNManager.GetpaperDesignBypaperID(paperID);
            paperContent = paperContent.Replace("$考试总时间$", paperObj.TimeAllocated.ToString());
            paperContent = paperContent.Replace("$总分$", paperObj.TotalScore.ToString());
            //6,特定客户替换表头
            //BELSATO

            string pluginName = BLL.ConfigManager.GetConfig("PluginName");
            string templateName = string.Empty;
            if ("BELSATOPlugin".Equals(pluginName))
            {
                Nature.Common.Json.JsonObject belsato = null;
                if (jo.ContainsKey("belsato_setting"))
                {
                    belsato = jo.getAttribute("belsato_setting") as Nature.Common.Json.JsonObject;
                }
                paperContent = Nature.Plugin.BELSATOPlugin.HandleTableHeader_BELSATO(paperContent, belsato);
            }


            string coursename = string.Empty;
            if (jo.ContainsKey("coursename"))
            {
                coursename = Convert.ToString(jo.getAttribute("coursename"));
            }

            paperContent = paperContent.Replace("$课程名称$", coursename.ToString());


            //$课程名称$,$学期$
            paperContent = paperContent.Replace("$学期$", BLL.PaperPreviewManager.GetSemesterName(paperObj.DateUsed.Value));

            // The configured ServerUrl is prefixed as it stands, so a trailing slash in it yields
            // a double slash before Common.
            string siteurl = BLL.ConfigManager.GetConfig("ServerUrl");
            paperContent = paperContent.Replace("/Common/ShowEq.ashx?", siteurl + "/Common/ShowEq.ashx?");

            // Output named exportpaper_{paperID} in exportPath.
            string newFile = SavePaperExportWord(exportPath, paperObj, paperContent, jo,false);
            return newFile;

        }
        /// <summary>
        /// Variant of ExportPaper2 that first copies the request's columns and paperSize into
        /// Session, where SavePaperExportWord reads them for the template and page setup. It does
        /// not replace $课程名称$ or $学期$, so those placeholders stay in the output if the preview
        /// contains them.
        /// </summary>
        public string ExportPaperv1(HttpContext context, int paperID, string exportPath)
        {
            Model.PAPER paperObj = BLL.CacheManager.GetCache_Paper(paperID);
           
            //*系列表格设置
            string fileType = "docx";
            
            // A missing request value stores null, which SavePaperExportWord turns into one column
            // and A4.
            context.Session["paper_Columns"] = context.Request["columns"];
            context.Session["paper_PaperSize"] = context.Request["paperSize"];
            Dictionary<string, object> para = new Dictionary<string, object>();
            para.Add("mode", "export");
            // The preview is built in export mode.
            string paperContent = BLL.PaperPreviewManager.CreatePaperPreview(paperID,para);
      
            string paperSettings = BLL.PaperPrintSettingManager.GetPaperPrintSetting(paperID);
            Nature.Common.Json.JsonObject jo = (Nature.Common.Json.JsonTextParser.ParseText(paperSettings) as Nature.Common.Json.JsonObject);
            Nature.Common.Json.JsonObject tileRegion = (Nature.Common.Json.JsonObject)jo.getAttribute("titleRegionSetting");
            Nature.Common.Json.JsonObject loginSetting = (Nature.Common.Json.JsonObject)tileRegion.getAttribute("loginSetting");
            string orientation = "";
            if (loginSetting.ContainsKey("orientation"))
            {
                orientation = loginSetting.getAttribute("orientation").ToString();
            }
            bool showLoginRegion = Convert.ToBoolean(loginSetting.getAttribute("isShow"));//是否准考证区
            if((showLoginRegion )&&(orientation == "vertical"))
            {
                int pos1 = paperContent.IndexOf("<div id=\"_loginRegion\"");
                if(pos1 < 0)
                {
                    pos1 = paperContent.IndexOf("<div id=_loginRegion", StringComparison.CurrentCultureIgnoreCase);
                }
                if (pos1 >= 0)
                {
                    int pos2 = paperContent.IndexOf("</div>", pos1, StringComparison.CurrentCultureIgnoreCase);
                    paperContent = paperContent.Remove(pos1, pos2 - pos1 + 6);
                    if (paperContent.StartsWith("<br>", StringComparison.CurrentCultureIgnoreCase))
                    {
                        paperContent = paperContent.Substring(4);
                    }
                }
            }  
            //预处理数据
            Dictionary<string, string> dic_Equations = GetDic_Equation(paperID);
            //1,需要替换掉<img src="/temp/_ueditor_image_20150324094322_3859_620.png" /> 

            //2,替换<img src="/images/letters/1/r1.row.gif" />
            
            string tempPath = HttpContext.Current.Server.MapPath("~/Temp");
            // Lower-case path rewrites, as in ExportPaper2.
            paperContent = System.Text.RegularExpressions.Regex.Replace(paperContent, "\\bsrc=\"([^\">]*)/temp/"
                , "src=\"" + tempPath + "\\");
            paperContent = System.Text.RegularExpressions.Regex.Replace(paperContent, "\\bsrc='([^'>]*)/temp/"
                , "src='" + tempPath + "\\");

            string rootPath = HttpContext.Current.Server.MapPath("~/");
            paperContent = System.Text.RegularExpressions.Regex.Replace(paperContent, "\\bsrc=\"([^>]*)/images/letters/"
                , "src=\"" + rootPath + "\\images\\letters\\");
            paperContent = System.Text.RegularExpressions.Regex.Replace(paperContent, "\\bsrc='([^>]*)/images/letters/"
                , "src='" + rootPath + "\\images\\letters\\");
       
            //题干中的图片路径的斜杆与反斜杠有一点问题。这里替换一下
            paperContent = System.Text.RegularExpressions.Regex.Replace(paperContent, "/images/problems/", "\\images\\problems\\");
            //3,去掉答案解析中的隐藏内容
            //<DIV id=_referenceAnswer style="DISPLAY: none">

            paperContent = replaceHiddenTag(paperContent);
            //4,改为绝对路径
            string servpath = HttpContext.Current.Request.ApplicationPath;
            // Same ApplicationPath handling for the partition table image as in ExportPaper2.
            if (servpath.Equals("/"))
            {
                servpath = "";
            }
            paperContent = System.Text.RegularExpressions.Regex.Replace(paperContent, servpath + "/Template/partition_table.png", HttpContext.Current.Server.MapPath("~/") + "\\Template\\partition_table.png");
            //5,去除隐藏字段

            Model.PAPERDESIGN pd = BLL.PAPERDESIGNManager.GetpaperDesignBypaperID(paperID);
            paperContent = paperContent.Replace("$考试总时间$", paperObj.TimeAllocated.ToString());
            paperContent = paperContent.Replace("$总分$", paperObj.TotalScore.ToString());
            //6,特定客户替换表头
            //BELSATO

            string pluginName = BLL.ConfigManager.GetConfig("PluginName");
            // BELSATOPlugin header rewrite, as in ExportPaper2.
            if ("BELSATOPlugin".Equals(pluginName))
            {
                Nature.Common.Json.JsonObject belsato = null;
                if (jo.ContainsKey("belsato_setting"))
                {
                    belsato = jo.getAttribute("belsato_setting") as Nature.Common.Json.JsonObject;
                }
                paperContent = Nature.Plugin.BELSATOPlugin.HandleTableHeader_BELSATO(paperContent, belsato);
            }
            string url = context.Request.Url.ToString();
            // Site prefix from the request URL, which must contain /CommonCmp/Data/_Export.ashx.
            string siteurl = url.Remove(url.IndexOf("/CommonCmp/Data/_Export.ashx", StringComparison.CurrentCultureIgnoreCase));
            paperContent = paperContent.Replace("/Common/ShowEq.ashx?", siteurl + "/Common/ShowEq.ashx?");
            string newFile = SavePaperExportWord(exportPath, paperObj, paperContent, jo, false);
            return newFile;

        }
        /// <summary>
        /// Answer-key download. It sets paper_FileType to docx, fills the equation cache, builds
        /// the answer HTML and makes equation URLs absolute. It then renders the file with
        /// SavePaperExportAnswers and streams it as {paper name}[标准答案].{fileType}.
        /// </summary>
        private void ExportPaperAnswers(HttpContext context,int paperID,string exportPath)
        {
            Model.PAPER paperObj = BLL.PaperManager.GetPaper(paperID);
            string fileType = "docx";
            // fileType stays "docx" whatever Paper_FileType is set to.
            string ext = BLL.ConfigManager.GetConfig("Paper_FileType");
            if (string.IsNullOrEmpty(ext))
            {
                ext = "docx";
                fileType = "docx";
            }
            context.Session["paper_FileType"] = fileType;

           
            
           
            Dictionary<string, string> eqDic = new Dictionary<string, string>();
            // Must run before SavePaperExportAnswers, which reads the cached equation map.
            eqDic = GetDic_Equation(paperID);      
           
            string answer = BLL.PaperPreviewManager.CreatePaperAnswersPreview(paperID);

            string url = context.Request.Url.ToString();
            // Everything before /CommonCmp/Data/_Export.ashx in the request URL becomes the
            // ShowEq.ashx prefix; the URL must contain that path.
            string siteurl = url.Remove(url.IndexOf("/CommonCmp/Data/_Export.ashx", StringComparison.CurrentCultureIgnoreCase));
            answer = answer.Replace("/Common/ShowEq.ashx?", siteurl + "/Common/ShowEq.ashx?");
            //含有问题图片及表格公式
            string path = SavePaperExportAnswers(context, exportPath, paperObj, answer);
            // Read fully into memory before it is written to the response.
            byte[] savebytes = FileUtil.ReadFile(path);
            ExportUtil.WebExportFile(paperObj.Name + "[标准答案]." + fileType, savebytes);
        }

        /// <summary>
        /// Inserts white-coloured random CJK characters from 0x4E00 to 0x9F44 (Random.Next excludes
        /// its upper bound) at three markers. Two characters go after
        /// "&lt;/label&gt;&lt;/p&gt;&lt;p ", two replace each run of four &amp;nbsp;, and one
        /// replaces each remaining pair of &amp;nbsp;. All occurrences of one marker get the same
        /// characters, because Replace uses a single string.
        /// </summary>
        private string ReplaceWithRandomCharacter(string content)
        {
            Random r = new Random();
            char c1 = Convert.ToChar(r.Next(0x4e00, 0x9f45));
            char c2 =Convert.ToChar(r.Next(0x4e00, 0x9f45));
            string ch= c1.ToString()+c2.ToString();
            content = content.Replace("</label></p><p ", "<span style=\"color:white\">"+ ch+ "</span></label></p><p ");
            c1 = Convert.ToChar(r.Next(0x4e00, 0x9f45));
            c2 = Convert.ToChar(r.Next(0x4e00, 0x9f45));
            ch = c1.ToString() + c2.ToString();
            // Runs of four &nbsp; are replaced before pairs; in the other order, every four-run
            // would be consumed as two pairs.
            content = content.Replace("&nbsp;&nbsp;&nbsp;&nbsp;", "<span style=\"color:white\">" + ch + "</span>");
            c1 = Convert.ToChar(r.Next(0x4e00, 0x9f45));
            ch = c1.ToString();
            content = content.Replace("&nbsp;&nbsp;", "<span style=\"color:white\">" + ch + "</span>");
           
            return content;
            
        }

        /// <summary>
        /// 去除元素上的xmlns:v、xmlns:w属性
        /// </summary>
        /// <param name="ele"></param>
        private void Trim_xmlns(XmlElement ele)
        {
            // Removes only the xmlns:v and xmlns:w attributes on the element itself; descendants
            // keep any declarations they carry.
            if(ele.HasAttribute("xmlns:v"))
            {
                ele.RemoveAttribute("xmlns:v");
            }
            if (ele.HasAttribute("xmlns:w"))
            {
                ele.RemoveAttribute("xmlns:w");
            }
            for(int i =0;i<ele.Attributes.Count;i++)
            {
                XmlAttribute attr = ele.Attributes[i];
            }
        }
        /// <summary>
        /// 遍历zip解压目录下的media文件夹，找到最大的图片ID。
        /// </summary>
        /// <param name="zipPath"></param>
        /// <returns></returns>
        private int GetCurImageID(string zipPath)
        {
            // Returns one more than the highest N among imageN.* files in word\media, creating the
            // folder if missing, so an empty folder yields 1. image1.png and image7.jpeg give 8.
            // Numbers longer than three digits are not matched by the pattern.
            string mediaFolder = Path.Combine(zipPath, "word\\media");
            if (!Directory.Exists(mediaFolder))
            {
                Directory.CreateDirectory(mediaFolder);
            }
            string[] files = Directory.GetFiles(mediaFolder);
            int curInt = 0;
            foreach (string file in files)
            {
                Match matchImage = Regex.Match(file, "image([0-9]{1,3})\\.");

                if (matchImage.Success)
                {
                    
                    curInt = Math.Max(Convert.ToInt32(matchImage.Groups[1].Value), curInt);
                }
            }
            curInt = curInt + 1;
            return curInt;

        }

        /// <summary>
        /// 遍历zip解压目录下的embeddings文件夹，找到最大的图片在bin类型的ID
        /// </summary>
        /// <param name="zipPath"></param>
        /// <returns></returns>
        private int GetCurObjectID(string zipPath)
        {
            // Same scheme for oleObjectN.bin in word\embeddings: oleObject1.bin and oleObject2.bin
            // give 3, and an empty or new folder gives 1.
            string mediaFolder = Path.Combine(zipPath, "word\\embeddings");
            if (!Directory.Exists(mediaFolder))
            {
                Directory.CreateDirectory(mediaFolder);
            }
            string[] files = Directory.GetFiles(mediaFolder);
            int curInt = 0;
            foreach (string file in files)
            {
                Match matchImage = Regex.Match(file, "oleObject([0-9]{1,3})\\.bin");

                if (matchImage.Success)
                {
                    curInt = Math.Max(Convert.ToInt32(matchImage.Groups[1].Value), curInt);
                }
            }
            // The result is always one above the highest number found, so an existing embedded
            // file is never overwritten by this numbering.
            curInt = curInt + 1;
            return curInt;
        }
        /// <summary>
        /// 获取父节点直到父节点元素为w:pict
        /// </summary>
        /// <param name="node"></param>
        /// <returns></returns>
        private XmlElement GetPictNode(XmlNode node)
        {
            // Climbs until the parent is w:pict. The node must have such an ancestor; otherwise
            // the climb reaches a null parent and throws.
            if (node.ParentNode.Name == "w:pict")
            {
                return node.ParentNode as XmlElement;
            }
            else
            {
                return GetPictNode(node.ParentNode);
            }
        }
        /// <summary>
        /// 获取父节点直到父节点元素为w:drawing
        /// </summary>
        /// <param name="node"></param>
        /// <returns></returns>
        private XmlElement GetDrawingNode(XmlNode node)
        {
            // Same climb for w:drawing. Callers pass a docPr found under //w:drawing, so the
            // ancestor exists.
            if (node.ParentNode.Name == "w:drawing")
            {
                return node.ParentNode as XmlElement;
            }
            else
            {
                return GetDrawingNode(node.ParentNode);
            }
        }
        /// <summary>
        /// 获取父节点直到父节点元素为w:p
        /// </summary>
        /// <param name="node"></param>
        /// <param name="pictParent"></param>
        /// <returns></returns>
        private XmlElement GetParagraphNode(XmlNode node, out XmlNode pictParent)
        {
            // Returns the w:p ancestor and, through pictParent, the node on the path whose parent
            // is that w:p. Starting at a w:drawing inside w:p > w:r, the result is the w:p with
            // the w:r as pictParent. Starting at a node directly under w:p, pictParent is the node
            // itself.
            if (node.ParentNode.Name == "w:p")
            {
                pictParent = node;
                return node.ParentNode as XmlElement;
            }
            else
            {
                XmlNode pictParent2 = null;
                XmlElement paraNode = GetParagraphNode(node.ParentNode, out pictParent2);
                pictParent = pictParent2;
                return paraNode;
            }
        }
        /// <summary>
        /// 输出文件流
        /// </summary>
        /// <param name="result"></param>
        private void Export(string[] result, HttpContext context, bool isDecode)
        {
            // result needs at least four entries: [0] the file name, [1] the content, [2] "Excel"
            // or "Word" for the content type, and [3] "FF" to send the file name raw (any other
            // value URL-encodes it in UTF-8). Other values of [2] leave the content type
            // unchanged.
            if (result[2] == "Excel")
            {
                context.Response.ContentType = "application/vnd.ms-excel";
            }
            else if (result[2] == "Word")
            {
                context.Response.ContentType = "application/ms-word";

            }
            if (result[3] == "FF")
            {
                context.Response.AddHeader("content-disposition", "attachment; filename=" + (result[0]));
            }
            else
            {
                context.Response.AddHeader("content-disposition", "attachment; filename=" + HttpUtility.UrlEncode(result[0], System.Text.Encoding.UTF8));
            }
            // isDecode URL-decodes the content before it is written.
            if (isDecode)
            {
                context.Response.Write(HttpUtility.UrlDecode(result[1]));
            }
            else
            {
                context.Response.Write(result[1]);
            }
            // CompleteRequest ends the request after this handler without running the remaining
            // pipeline events.
            System.Web.HttpContext.Current.ApplicationInstance.CompleteRequest();
        }
        /// <summary>
        /// Builds the equation map for a paper and caches it under Paper_DIC_Equation_{paperID},
        /// replacing any earlier entry; the save methods look it up there. Sources are the EQU
        /// elements inside EQUS in the paper's problem XML, and img tags with type=OFFICE whose
        /// stored media office_{Name} exists. The first entry per name wins.
        /// </summary>
        private Dictionary<string, string> GetDic_Equation(int paperID)
        {
            string paperProblemsXml = BLL.CacheManager.GetCache_PaperProblemsXML(paperID);

            XmlDocument problemsDoc = new XmlDocument();
            // No resolver, so LoadXml does not fetch external DTDs or entities.
            problemsDoc.XmlResolver = null;
            problemsDoc.LoadXml(paperProblemsXml);
            XmlNode rootNode = problemsDoc.DocumentElement;
            Dictionary<string, string> dic_Equations = new Dictionary<string, string>();
            XmlNodeList equsnodelist = problemsDoc.DocumentElement.SelectNodes("//EQUS");
            foreach (XmlNode equsnode in equsnodelist)
            {
                // FTYPE and NAME must exist on every EQU; otherwise the attribute lookup returns
                // null and .Value throws.
                XmlNodeList childnodelist = equsnode.SelectNodes("EQU");

                foreach (XmlNode node in childnodelist)
                {
                    Console.WriteLine(node.OuterXml);
                    // OFFICE takes InnerText, so markup stored as escaped text comes back as an
                    // XML string. Its root is not office2003, so the save methods insert it as
                    // markup.
                    if (node.Attributes["FTYPE"].Value == "OFFICE")
                    {

                        string fileName = node.Attributes["NAME"].Value;
                        if (!dic_Equations.ContainsKey(fileName))
                        {
                            dic_Equations.Add(fileName, node.InnerText);
                        }
                    }
                    else if (node.Attributes["FTYPE"].Value == "OFFICE2003")
                    {

                        // OFFICE2003 takes InnerXml, which keeps child elements as markup; it is
                        // expected to be rooted at office2003 for the OLE path.
                        string fileName = node.Attributes["NAME"].Value;
                        if (!dic_Equations.ContainsKey(fileName))
                        {
                            dic_Equations.Add(fileName, node.InnerXml);
                        }
                    }
                }
            }
            //paperProblemsXml里可能含有公式图片,其name属性按x+GUID命名，tag里还有office标识，应该尽量还原为Office形式
            string regex = "<img\\b[^>]*\\btype=(['\"]?)OFFICE\\1[^>]*>";
            // Matches img tags with type=OFFICE, quoted or not; \1 makes the closing quote match
            // the opening one, and the match is case-sensitive.
            Regex reg = new Regex(regex);
            MatchCollection mc = reg.Matches(paperProblemsXml);
            foreach (Match match in mc)
            {
                string equImgTag = match.ToString();
                string name = BLL.PROBLEMLoader.GetHtmlNodeAttributeValue(equImgTag, "Name");
                try
                {
                    string fileName = string.Empty;
                    // The media store returns the bytes and, through fileName, a type label.
                    // "office" content gets an <office> root wrapper so LoadXml later sees one
                    // root element, while "office2003" content is stored as it is.
                    byte[] imgBytes = DAL.MEDIAService.ReadMedia("office_" + name, out fileName);
                    if (imgBytes != null)
                    {
                        string xmlStr = System.Text.Encoding.UTF8.GetString(imgBytes);
                        if ("office".Equals(fileName, StringComparison.CurrentCultureIgnoreCase))
                        {
                            string equvalue = "<office>" + xmlStr + "</office>";
                            if (!dic_Equations.ContainsKey(name))
                            {
                                dic_Equations.Add(name, equvalue);
                            }
                        }
                        else if ("office2003".Equals(fileName, StringComparison.CurrentCultureIgnoreCase))
                        {
                            string equvalue = xmlStr;
                            if (!dic_Equations.ContainsKey(name))
                            {
                                dic_Equations.Add(name, equvalue);
                            }
                        }
                    }
                    Logger.Log(Logger.LEVEL.INFO, "调试GetDic_Equation", "找到图片office_" + name + ",type:" + fileName);
                }
                catch (Exception ex)
                {
                    // A failed media read is logged and that image is skipped; the other equations
                    // are still collected.
                    Logger.Log(Logger.LEVEL.INFO, "GetDic_Equation", "无法找到Office相关的公式图片office_" + name + ",tag:"+equImgTag);

                }
            }
            string dic_eq_id = "Paper_DIC_Equation_" + paperID;
            // Inserted without expiration arguments. The cache can still drop the entry under
            // memory pressure, and the save methods would then find null.
            HttpRuntime.Cache.Insert(dic_eq_id, dic_Equations);
            return dic_Equations;
        }
        /// <summary>
        /// 删除导出后的临时文件夹
        /// </summary>
        /// <param name="dir"></param>
        private void DeleteDirectory(string dir)
        {
            // Deletes dir depth first: subfolders, then files, then the folder itself. Any error
            // is logged and swallowed, so a partly deleted folder can remain without the caller
            // noticing.
            try
            {
                if (Directory.Exists(dir))
                {
                    foreach (string d in Directory.GetDirectories(dir))
                    {
                        DeleteDirectory(d);
                    }
                    string[] files = Directory.GetFiles(dir);
                    foreach (string file in files)
                    {
                        File.Delete(file);
                    }
                    Directory.Delete(dir);//删除文件夹 
                }
            }
            catch (Exception ex)
            {
                Logger.Log(Logger.LEVEL.INFO, "_Export.DeleteDir", ex.Message + ex.StackTrace);
            }
        }
        #region 试卷针对教师版导出word
        /// <summary>
        /// Wraps posted content in Word-flavoured HTML (Office namespaces and a Word.Document
        /// ProgId meta tag) and sends it as {paperName}教师.doc.
        /// </summary>
        private void TeachersExportWord(HttpContext context)
        {
            string excelName = context.Request.Form["paperName"] + "教师.doc";
            string brower = context.Request.Form["brower"];
            string exportContent = context.Request.Form["exportContent"];
            // The content is HTML-decoded here and URL-decoded when appended, in that order.
            exportContent = context.Server.HtmlDecode(exportContent);
            StringBuilder sb = new StringBuilder();
            sb.Append("<html xmlns:v=\"urn:schemas-microsoft-com:vml\" xmlns:o=\"urn:schemas-microsoft-com:office:office\" xmlns:w=\"urn:schemas-microsoft-com:office:word\" xmlns=\"http://www.w3.org/TR/REC-html40\">");
            sb.Append("<head><meta http-equiv=Content-Type content=\"text/html; charset=utf-8\"><meta name=ProgId content=Word.Document><meta name=Generator content=\"Microsoft Word 10\"><meta name=Originator content=\"Microsoft   Word   10\"><body>");
            sb.Append(HttpUtility.UrlDecode(exportContent));
            sb.Append("</body></html>");
            StringWriter stringWrite = new StringWriter(sb);
            System.Web.UI.HtmlTextWriter htmlWrite = new System.Web.UI.HtmlTextWriter(stringWrite);
            // The StringWriter wraps sb, so ToString returns the assembled HTML.
            ExportUtil.WebExportFile(excelName, stringWrite.ToString());

        }
        #endregion
    }
    #endregion
}
