using System;
using Nature.Model;
using Nature.BLL;
using Nature.DAL.Util;
using Nature.Common.Json;
using Nature.DAL;
using AppLibrary;
using Aspose.Words;
using Nature.Common;
using System.Data.SqlClient;

namespace Nature.Plugin
{
    public class BRABERELPlugin : IExamPlugin
    {
        /// <summary>
        /// Performs nothing for any jobName and always reports true.
        /// </summary>
        public bool DoJob(string jobName, params Object[] args)
        {
           
            return true;
        }
        /// <summary>
        /// Adds two page-anchored vertical text boxes near the left edge: one with textLogin, one
        /// with a dashed seal line broken by 密, 封, 线. Sizes are in points; each box spans from 10
        /// to 780 down the page.
        /// </summary>
        public static void WriteSealLine(Document doc,string textLogin)
        {

            Aspose.Words.Drawing.Shape shape1 = new Aspose.Words.Drawing.Shape(doc, Aspose.Words.Drawing.ShapeType.TextBox);
            shape1.Width = 30;
            shape1.Height =  770;
            shape1.RelativeHorizontalPosition = Aspose.Words.Drawing.RelativeHorizontalPosition.Page;
            shape1.RelativeVerticalPosition = Aspose.Words.Drawing.RelativeVerticalPosition.Page;
            // BottomToTop rotates the text so it reads upward along the margin.
            shape1.TextBox.LayoutFlow = Aspose.Words.Drawing.LayoutFlow.BottomToTop;
            Aspose.Words.Paragraph par = new Aspose.Words.Paragraph(doc);

            shape1.FlipOrientation = Aspose.Words.Drawing.FlipOrientation.Horizontal;
            par.ParagraphFormat.Alignment = Aspose.Words.ParagraphAlignment.Center;
            par.ParagraphFormat.Borders.LineStyle = Aspose.Words.LineStyle.None;
            par.ParagraphFormat.Borders.LineWidth = 0;

            par.AppendChild(new Run(doc, textLogin));


            shape1.AppendChild(par);
            shape1.Top = 10;
            shape1.Left = 15;
            shape1.Stroke.On=false ;
            // No stroke and a transparent fill leave only the text visible.
            shape1.Fill.Opacity = 0;
            // Zero inner margins let the text use the box's full width.
            shape1.TextBox.InternalMarginBottom = 0;
            shape1.TextBox.InternalMarginLeft = 0;
            shape1.TextBox.InternalMarginTop = 0;
            shape1.TextBox.InternalMarginRight = 0;

            // The first section's body must contain a paragraph. Because the box is anchored
            // there, it appears on that paragraph's page only, at the page coordinates set above.
            doc.FirstSection.Body.FirstParagraph.AppendChild(shape1);

            Aspose.Words.Drawing.Shape shape2 = new Aspose.Words.Drawing.Shape(doc, Aspose.Words.Drawing.ShapeType.TextBox);
            shape2.Width = 25;
            shape2.Height = 770;
            shape2.RelativeHorizontalPosition = Aspose.Words.Drawing.RelativeHorizontalPosition.Page;
            shape2.RelativeVerticalPosition = Aspose.Words.Drawing.RelativeVerticalPosition.Page;
            shape2.FlipOrientation = Aspose.Words.Drawing.FlipOrientation.Horizontal;
            // TopToBottomIdeographic runs the text down the page with the CJK characters upright.
            shape2.TextBox.LayoutFlow = Aspose.Words.Drawing.LayoutFlow.TopToBottomIdeographic;
            Aspose.Words.Paragraph par2 = new Aspose.Words.Paragraph(doc);
            par2.ParagraphFormat.Alignment = Aspose.Words.ParagraphAlignment.Center;

            // Longer outer dash runs and shorter inner ones set where the three characters fall
            // along the line.
            Aspose.Words.Run run = new Aspose.Words.Run(doc, "------------------------------------------------");
            par2.AppendChild(run);
            run = new Aspose.Words.Run(doc, "密");
            par2.AppendChild(run);
            run = new Aspose.Words.Run(doc, "----------------------");
            par2.AppendChild(run);
            run = new Aspose.Words.Run(doc, "封");
            par2.AppendChild(run);
            run = new Aspose.Words.Run(doc, "----------------------");
            par2.AppendChild(run);
            run = new Aspose.Words.Run(doc, "线");
            par2.AppendChild(run);
            run = new Aspose.Words.Run(doc, "------------------------------------------------");
            par2.AppendChild(run);

            shape2.AppendChild(par2);
         
            shape2.Top = 10;
            shape2.Left = 35;
            
            shape2.Stroke.On = false;
            shape2.Fill.Opacity = 0;
            shape2.TextBox.InternalMarginBottom = 0;
            shape2.TextBox.InternalMarginLeft = 0;
            shape2.TextBox.InternalMarginTop = 0;
            shape2.TextBox.InternalMarginRight = 0;

            doc.FirstSection.Body.FirstParagraph.AppendChild(shape2);
          
        }

    }
}
