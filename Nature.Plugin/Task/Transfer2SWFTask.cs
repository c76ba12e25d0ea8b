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
        int _fileID = 0;

        public bool Run(params string[] args)
        {
            try
            {
                string noti = string.Empty;

                Logger.Log(Logger.LEVEL.INFO, "Transfer2SWFTask", "args.Length:" + args.Length);

                string fileName = args[0];
                

                if (args.Length > 1)
                {
                    _fileID = System.Convert.ToInt32(args[1]);

                    noti = (args.Length > 2) ? args[2] : string.Empty;
                }


                Logger.Log(Logger.LEVEL.INFO, "Transfer2SWFTask", "FileName:" + fileName + ",FileID:" + _fileID);

                string actureFile = "";
                var ext = Path.GetExtension(fileName);
                List<string> exts = new List<string> { ".doc", ".docx", ".xls", ".xlsx", ".ppt", ".pptx", ".pdf" };
                if (!exts.Contains(ext.ToLower()))
                {
                    return true;
                }

                //使用文件存在性而不是记录来判断文件有没有转换
                if (fileName.EndsWith(".pdf") && File.Exists(fileName.Replace(".pdf", ".swf")))
                {
                    return true;
                }

                //如果是PDF就直接运用PDF进行转换
                if (!".pdf".Equals(ext.ToLower()))
                {
                    actureFile = Path.Combine(Path.GetDirectoryName(fileName), _fileID + ".pdf");
                    //自动流程生成进入这里
                    if (string.IsNullOrEmpty(noti) && !File.Exists(actureFile))
                    {
                        ConvertToPDF(fileName, actureFile);
                    }
                    //如果是上传进入这里
                    if (!string.IsNullOrEmpty(noti))
                    {
                        actureFile = Path.Combine(Path.GetDirectoryName(fileName), noti + ".pdf");
                        if (!File.Exists(actureFile))
                        {
                            ConvertToPDF(fileName, actureFile);
                        }
                    }
                }
                else
                {
                    actureFile = fileName;
                }

                //确定PDF文件存在后，使用pdf产生相应的SWF文件
                string destFile = Path.Combine(Path.GetDirectoryName(fileName), _fileID + ".swf");
                if (!File.Exists(destFile))
                {
                    ConvertToSWF(actureFile, destFile);

                    Logger.Log(Logger.LEVEL.INFO, "Transfer2SWFTask", "成功转换文件:" + destFile);
                }


            }
            catch (Exception ex)
            {
                Logger.Log(Logger.LEVEL.ERROR, "Transfer2SWFTask", ex.Message + ex.StackTrace);
                return false;
            }

            return true;

        }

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
                        Workbook wk = new Workbook(sourcePath);
                        //隐藏图表中所有表单
                        for (int i = 1; i < wk.Worksheets.Count; i++)
                        {
                            wk.Worksheets[i].SetVisible(false, true);
                        }
                        Workbook newWk = new Workbook();
                        Worksheet ws = newWk.Worksheets[0];
                        int moveRow = 0;
                        for (int i = 0; i < wk.Worksheets.Count; i++)
                        {
                            Worksheet sheet = wk.Worksheets[i];
                            sheet.Cells.InsertRow(0);
                            sheet.Cells[0, 0].Value = "第" + (i + 1) + "页-" + sheet.Name;
                            Aspose.Cells.Range range = sheet.Cells.MaxDisplayRange;
                            ws.Cells.CreateRange(range.FirstRow + moveRow, range.FirstColumn, range.RowCount, range.ColumnCount).Copy(range);
                            moveRow = range.RowCount + moveRow + 2;

                        }
                        ws.AutoFitColumns();
                        newWk.Save(desPath, Aspose.Cells.SaveFormat.Pdf);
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

        private bool ConvertToSWF(string sourcePath, string desPath)
        {
            var pdfDoc = new Aspose.Pdf.Document(sourcePath);
            var pageCount = pdfDoc.Pages.Count;
            ResourcesRecordManager.ModifyResourceLength(_fileID, pageCount);
            string swftoolsUrl = Nature.BLL.ConfigManager.GetConfig("Path_SWFTools");
            //仅在未配置的情况下才使用本地SWFTools
            if (string.IsNullOrEmpty(swftoolsUrl))
            {
                swftoolsUrl = @"C:\Program Files (x86)\SWFTools\pdf2swf.exe";
            }

            FileInfo f = new FileInfo(sourcePath);
            var dir = Path.GetDirectoryName(sourcePath);
            var filename = Path.GetFileNameWithoutExtension(sourcePath);

            var batFileName = dir + "\\tmp_" + filename + ".bat";

            if (!File.Exists(batFileName))
            {
                File.Create(batFileName).Close();
            }

            StreamWriter sw = File.CreateText(batFileName);

            for (var i = 1; i <= pageCount; i += 200)
            {
                var startIndex = i;
                var endIndex = Math.Min(i + 199, pageCount);
                var pageParam = string.Format(" -p \"{0}-{1}\" ", startIndex, endIndex);
                string fName = desPath;
                if (i > 1)
                {
                    fName = desPath + "." + i + ".swf";
                }
                sw.WriteLine("\"" + swftoolsUrl + "\" " + "\"" + sourcePath + "\" " + pageParam + " -o \"" + fName + "\" -f -T 9");
            }

            sw.Close();

            Process p = new Process();
            ProcessStartInfo info = new ProcessStartInfo(batFileName);
            info.WorkingDirectory = Path.GetDirectoryName(batFileName);
            info.CreateNoWindow = true;
            try
            {
                p.StartInfo = info;
                p.Start();
                p.PriorityClass = ProcessPriorityClass.AboveNormal;

                p.MaxWorkingSet = new IntPtr(536870912);

                p.WaitForExit();
            }

            catch (Exception ex)
            {
                Logger.Log(Logger.LEVEL.DEBUG, "ConvertToSWF", ex.Message);
                return false;

            }
            finally
            {
                p.Close();
            }

            return File.Exists(desPath);
        }
    }

}
