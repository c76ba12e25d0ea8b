/*
 * Stamps an exam paper document with a vertical margin strip made of two floating, transparent
 * text boxes. WriteSealLine positions both relative to the page and anchors them to the first
 * paragraph of the document's first section, so that paragraph must exist. The first box carries
 * the caller's text and the second a dashed line broken by the characters 密, 封 and 线.
 */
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
        /// Reports success for every job without doing any work.
        /// </summary>
        public bool DoJob(string jobName, params Object[] args)
        {
           
            return true;
        }
        public static void WriteSealLine(Document doc,string textLogin)
        {

            // Sizes and offsets are in points: this box is 30 by 770, placed 15 from the page's
            // left edge and 10 from its top, so it covers 15 to 45 horizontally.
            Aspose.Words.Drawing.Shape loginTextBox = new Aspose.Words.Drawing.Shape(doc, Aspose.Words.Drawing.ShapeType.TextBox);
            loginTextBox.Width = 30;
            loginTextBox.Height =  770;
            loginTextBox.RelativeHorizontalPosition = Aspose.Words.Drawing.RelativeHorizontalPosition.Page;
            loginTextBox.RelativeVerticalPosition = Aspose.Words.Drawing.RelativeVerticalPosition.Page;
            // Bottom-to-top flow turns the text so it runs upward along the left margin.
            loginTextBox.TextBox.LayoutFlow = Aspose.Words.Drawing.LayoutFlow.BottomToTop;
            Aspose.Words.Paragraph loginParagraph = new Aspose.Words.Paragraph(doc);

            loginTextBox.FlipOrientation = Aspose.Words.Drawing.FlipOrientation.Horizontal;
            loginParagraph.ParagraphFormat.Alignment = Aspose.Words.ParagraphAlignment.Center;
            loginParagraph.ParagraphFormat.Borders.LineStyle = Aspose.Words.LineStyle.None;
            loginParagraph.ParagraphFormat.Borders.LineWidth = 0;

            loginParagraph.AppendChild(new Run(doc, textLogin));


            loginTextBox.AppendChild(loginParagraph);
            loginTextBox.Top = 10;
            loginTextBox.Left = 15;
            // No border, zero fill opacity and zero inner margins leave only the text visible,
            // with nothing covering the page content under the box.
            loginTextBox.Stroke.On=false ;
            loginTextBox.Fill.Opacity = 0;
            loginTextBox.TextBox.InternalMarginBottom = 0;
            loginTextBox.TextBox.InternalMarginLeft = 0;
            loginTextBox.TextBox.InternalMarginTop = 0;
            loginTextBox.TextBox.InternalMarginRight = 0;

            // Appending the shape to the first body paragraph anchors it there; calling the method
            // twice adds a second pair of boxes.
            doc.FirstSection.Body.FirstParagraph.AppendChild(loginTextBox);

            Aspose.Words.Drawing.Shape sealLineBox = new Aspose.Words.Drawing.Shape(doc, Aspose.Words.Drawing.ShapeType.TextBox);
            // The seal box is 25 wide at left 35, so it spans 35 to 60 and overlaps the text box
            // between 35 and 45.
            sealLineBox.Width = 25;
            sealLineBox.Height = 770;
            sealLineBox.RelativeHorizontalPosition = Aspose.Words.Drawing.RelativeHorizontalPosition.Page;
            sealLineBox.RelativeVerticalPosition = Aspose.Words.Drawing.RelativeVerticalPosition.Page;
            sealLineBox.FlipOrientation = Aspose.Words.Drawing.FlipOrientation.Horizontal;
            sealLineBox.TextBox.LayoutFlow = Aspose.Words.Drawing.LayoutFlow.TopToBottomIdeographic;
            Aspose.Words.Paragraph sealLineParagraph = new Aspose.Words.Paragraph(doc);
            sealLineParagraph.ParagraphFormat.Alignment = Aspose.Words.ParagraphAlignment.Center;

            // The paragraph is built from separate runs in the order dash, 密, dash, 封, dash, 线,
            // dash, with the longer dash runs at both ends.
            Aspose.Words.Run run = new Aspose.Words.Run(doc, "------------------------------------------------");
            sealLineParagraph.AppendChild(run);
            run = new Aspose.Words.Run(doc, "密");
            sealLineParagraph.AppendChild(run);
            run = new Aspose.Words.Run(doc, "----------------------");
            sealLineParagraph.AppendChild(run);
            run = new Aspose.Words.Run(doc, "封");
            sealLineParagraph.AppendChild(run);
            run = new Aspose.Words.Run(doc, "----------------------");
            sealLineParagraph.AppendChild(run);
            run = new Aspose.Words.Run(doc, "线");
            sealLineParagraph.AppendChild(run);
            run = new Aspose.Words.Run(doc, "------------------------------------------------");
            sealLineParagraph.AppendChild(run);

            sealLineBox.AppendChild(sealLineParagraph);
         
            sealLineBox.Top = 10;
            sealLineBox.Left = 35;
            
            sealLineBox.Stroke.On = false;
            sealLineBox.Fill.Opacity = 0;
            sealLineBox.TextBox.InternalMarginBottom = 0;
            sealLineBox.TextBox.InternalMarginLeft = 0;
            sealLineBox.TextBox.InternalMarginTop = 0;
            sealLineBox.TextBox.InternalMarginRight = 0;

            doc.FirstSection.Body.FirstParagraph.AppendChild(sealLineBox);
          
        }

    }
}
