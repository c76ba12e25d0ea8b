/*
 * Turns a Word, Excel, PowerPoint or PDF file into a SWF for online viewing. Run picks the input
 * by extension and has ConvertToPDF build an intermediate PDF with Aspose unless one exists.
 * ConvertToSWF then runs pdf2swf through a generated batch file. The file id passed to Run is kept
 * in _fileID and read again by ConvertToSWF, where it names the output and keys the stored page
 * count.
 */
using System;
using System.IO;
using Nature.Service;
using Nature.BLL;
using Nature.Model;
using Nature.Common;
using Aspose.Pdf;
using Aspose.Words;
using Aspose.Slides;
using Aspose.Cells;
using System.Diagnostics;
using System.Collections.Generic;

namespace Nature.Plugin.Task
{
    /// <summary>
    /// 该任务把指定的文件转换为SWF以便在线浏览
    /// </summary>
    public class Transfer2SWFTask : ITask
    {
        /// <summary>
        /// Starts at 0, so a call with only a file name produces 0.pdf and 0.swf.
        /// </summary>
        int _fileID = 0;

        /// <summary>
        /// args[0] is the source path, args[1] an optional file id, args[2] an optional base name
        /// for the PDF. Returns false only when an exception is caught; unsupported files and
        /// already converted ones return true.
        /// </summary>
        public bool Run(params string[] args)
        {
            try
            {
                string uploadPdfName = string.Empty;

                Logger.Log(Logger.LEVEL.INFO, "Transfer2SWFTask", "args.Length:" + args.Length);

                string fileName = args[0];
                

                if (args.Length > 1)
                {
                    _fileID = System.Convert.ToInt32(args[1]);

                    uploadPdfName = (args.Length > 2) ? args[2] : string.Empty;
                }


                Logger.Log(Logger.LEVEL.INFO, "Transfer2SWFTask", "FileName:" + fileName + ",FileID:" + _fileID);

                string pdfFile = "";
                var ext = Path.GetExtension(fileName);
                List<string> exts = new List<string> { ".doc", ".docx", ".xls", ".xlsx", ".ppt", ".pptx", ".pdf" };
                // The extension is lowercased first, so REPORT.DOCX is accepted; a name without an
                // extension gives an empty string and returns true.
                if (!exts.Contains(ext.ToLower()))
                {
                    return true;
                }

                //使用文件存在性而不是记录来判断文件有没有转换
                if (fileName.EndsWith(".pdf") && File.Exists(fileName.Replace(".pdf", ".swf")))
                {
                    // Reached when a PDF already has a SWF of the same base name beside it, e.g.
                    // 42.pdf is skipped when 42.swf exists; this EndsWith test is case-sensitive.
                    return true;
                }

                //如果是PDF就直接运用PDF进行转换
                if (!".pdf".Equals(ext.ToLower()))
                {
                    // The default intermediate PDF is named after the file id, e.g.
                    // C:\docs\report.docx with id 42 gives C:\docs\42.pdf.
                    pdfFile = Path.Combine(Path.GetDirectoryName(fileName), _fileID + ".pdf");
                    //自动流程生成进入这里
                    if (string.IsNullOrEmpty(uploadPdfName) && !File.Exists(pdfFile))
                    {
                        ConvertToPDF(fileName, pdfFile);
                    }
                    //如果是上传进入这里
                    if (!string.IsNullOrEmpty(uploadPdfName))
                    {
                        pdfFile = Path.Combine(Path.GetDirectoryName(fileName), uploadPdfName + ".pdf");
                        if (!File.Exists(pdfFile))
                        {
                            ConvertToPDF(fileName, pdfFile);
                        }
                    }
                }
                else
                {
                    pdfFile = fileName;
                }

                //确定PDF文件存在后，使用pdf产生相应的SWF文件
                string destFile = Path.Combine(Path.GetDirectoryName(fileName), _fileID + ".swf");
                // The SWF is always named after the file id; once it exists it is not regenerated,
                // even if the PDF changes.
                if (!File.Exists(destFile))
                {
                    ConvertToSWF(pdfFile, destFile);

                    Logger.Log(Logger.LEVEL.INFO, "Transfer2SWFTask", "成功转换文件:" + destFile);
                }


            }
            catch (Exception ex)
            {
                // If ConvertToPDF failed, the PDF is missing and opening it in ConvertToSWF
                // throws, so that failure ends here and Run returns false.
                Logger.Log(Logger.LEVEL.ERROR, "Transfer2SWFTask", ex.Message + ex.StackTrace);
                return false;
            }

            return true;

        }

        /// <summary>
        /// Picks the Aspose library by a case-insensitive extension match; any other extension does
        /// nothing and still returns true, and an existing destination is left untouched.
        /// </summary>
        public bool ConvertToPDF(string sourcePath, string desPath)
        {
            try
            {
                Logger.Log(Logger.LEVEL.INFO, "NaturePlugin.Task.ConvertToPDF开始", sourcePath + "-to-" + desPath);
                if (sourcePath.EndsWith(".doc", StringComparison.CurrentCultureIgnoreCase) || sourcePath.EndsWith(".docx", StringComparison.CurrentCultureIgnoreCase))
                {
                    if (!File.Exists(desPath))
                    {
                        Aspose.Words.Document doc = new Aspose.Words.Document(sourcePath);
                        doc.Save(desPath, Aspose.Words.SaveFormat.Pdf);
                    }
                }
                else if (sourcePath.EndsWith(".xls", StringComparison.CurrentCultureIgnoreCase) || sourcePath.EndsWith(".xlsx", StringComparison.CurrentCultureIgnoreCase))
                {
                    if (!File.Exists(desPath))
                    {
                        // 打开工作簿文件  
                        Workbook workbook = new Workbook(sourcePath);
                        //隐藏图表中所有表单
                        for (int i = 1; i < workbook.Worksheets.Count; i++)
                        {
                            // Only sheets after the first are hidden, and only in the source
                            // workbook; the merge below still copies every sheet.
                            workbook.Worksheets[i].SetVisible(false, true);
                        }
                        // Every sheet is stacked into the first sheet of a new workbook, so the
                        // PDF shows one continuous sheet.
                        Workbook mergedWorkbook = new Workbook();
                        Worksheet mergedSheet = mergedWorkbook.Worksheets[0];
                        int moveRow = 0;
                        for (int i = 0; i < workbook.Worksheets.Count; i++)
                        {
                            Worksheet sheet = workbook.Worksheets[i];
                            // Inserting a row shifts the content down so the title lands in A1 and
                            // becomes part of the range copied below.
                            sheet.Cells.InsertRow(0);
                            sheet.Cells[0, 0].Value = "第" + (i + 1) + "页-" + sheet.Name;
                            Aspose.Cells.Range range = sheet.Cells.MaxDisplayRange;
                            mergedSheet.Cells.CreateRange(range.FirstRow + moveRow, range.FirstColumn, range.RowCount, range.ColumnCount).Copy(range);
                            // Each block is followed by two blank rows: a first sheet of 10 rows
                            // starting at row 0 fills rows 0-9 and moves the next block to row 12.
                            moveRow = range.RowCount + moveRow + 2;

                        }
                        mergedSheet.AutoFitColumns();
                        mergedWorkbook.Save(desPath, Aspose.Cells.SaveFormat.Pdf);
                    }

                }
                else if (sourcePath.EndsWith(".ppt", StringComparison.CurrentCultureIgnoreCase) || sourcePath.EndsWith(".pptx", StringComparison.CurrentCultureIgnoreCase))
                {
                    if (!File.Exists(desPath))
                    {
                        Aspose.Slides.Presentation presentation = new Aspose.Slides.Presentation(sourcePath);
                        presentation.Save(desPath, Aspose.Slides.Export.SaveFormat.Pdf);
                    }
                }
            }
            catch (Exception)
            {
                Logger.Log(Logger.LEVEL.ERROR, "ConvertToPDF", "PDF转换异常！source:" + sourcePath + ",des:" + desPath);
                return false;
            }
            return true;

        }

        /// <summary>
        /// Stores the PDF page count against _fileID, writes a batch file with one pdf2swf command
        /// per block of up to 200 pages, runs it and waits. The result reflects only whether the
        /// first block's SWF exists.
        /// </summary>
        private bool ConvertToSWF(string sourcePath, string desPath)
        {
            var pdfDoc = new Aspose.Pdf.Document(sourcePath);
            var pageCount = pdfDoc.Pages.Count;
            ResourcesRecordManager.ModifyResourceLength(_fileID, pageCount);
            string swftoolsPath = Nature.BLL.ConfigManager.GetConfig("Path_SWFTools");
            //仅在未配置的情况下才使用本地SWFTools
            if (string.IsNullOrEmpty(swftoolsPath))
            {
                swftoolsPath = @"C:\Program Files (x86)\SWFTools\pdf2swf.exe";
            }

            FileInfo f = new FileInfo(sourcePath);
            var dir = Path.GetDirectoryName(sourcePath);
            var filename = Path.GetFileNameWithoutExtension(sourcePath);

            var batFileName = dir + "\\tmp_" + filename + ".bat";

            if (!File.Exists(batFileName))
            {
                File.Create(batFileName).Close();
            }

            StreamWriter batWriter = File.CreateText(batFileName);

            for (var i = 1; i <= pageCount; i += 200)
            {
                var startIndex = i;
                // For 450 pages the loop makes ranges 1-200, 201-400 and 401-450.
                var endIndex = Math.Min(i + 199, pageCount);
                var pageParam = string.Format(" -p \"{0}-{1}\" ", startIndex, endIndex);
                string outputFile = desPath;
                if (i > 1)
                {
                    // Later blocks get suffixed names, e.g. 42.swf.201.swf and 42.swf.401.swf.
                    outputFile = desPath + "." + i + ".swf";
                }
                batWriter.WriteLine("\"" + swftoolsPath + "\" " + "\"" + sourcePath + "\" " + pageParam + " -o \"" + outputFile + "\" -f -T 9");
            }

            batWriter.Close();

            Process process = new Process();
            ProcessStartInfo info = new ProcessStartInfo(batFileName);
            info.WorkingDirectory = Path.GetDirectoryName(batFileName);
            info.CreateNoWindow = true;
            try
            {
                process.StartInfo = info;
                process.Start();
                process.PriorityClass = ProcessPriorityClass.AboveNormal;

                // 536870912 bytes is 512 MB; this and the priority are set after Start, so a batch
                // that has already exited makes them throw and the method returns false.
                process.MaxWorkingSet = new IntPtr(536870912);

                // No timeout: the call blocks until every pdf2swf command in the batch has
                // finished.
                process.WaitForExit();
            }

            catch (Exception ex)
            {
                Logger.Log(Logger.LEVEL.DEBUG, "ConvertToSWF", ex.Message);
                return false;

            }
            finally
            {
                process.Close();
            }

            return File.Exists(desPath);
        }
    }

}
