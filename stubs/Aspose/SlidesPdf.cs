// Stand-in for Aspose.Slides and Aspose.Pdf (paid licence, not served): only the members the program calls.
// NPOI has no presentation or PDF writer, so Presentation.Save throws NotSupportedException
// (the caller catches it and reports the conversion as failed); a PDF's pages are counted from its
// page objects.
using System;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;

namespace Aspose.Slides
{
    public class Presentation
    {
        private string fileName;

        public Presentation(string fileName)
        {
            if (!File.Exists(fileName))
            {
                throw new FileNotFoundException("Presentation not found", fileName);
            }
            this.fileName = fileName;
        }

        public void Save(string fileName, Aspose.Slides.Export.SaveFormat format)
        {
            throw new NotSupportedException("Aspose.Slides stand-in: converting " + Path.GetFileName(this.fileName) + " to " + format + " is not supported.");
        }
    }
}

namespace Aspose.Slides.Export
{
    public enum SaveFormat { Ppt, Pptx, Pdf }
}

namespace Aspose.Pdf
{
    public class Document
    {
        private PageCollection pages;

        /// <summary>读 PDF 文件，数出页数：/Type /Page 对象的个数，没有时取页树的 /Count</summary>
        public Document(string fileName)
        {
            string text = Encoding.GetEncoding("ISO-8859-1").GetString(File.ReadAllBytes(fileName));
            if (!text.StartsWith("%PDF"))
            {
                throw new InvalidDataException("Not a PDF file: " + fileName);
            }
            int count = Regex.Matches(text, @"/Type\s*/Page(?![A-Za-z])").Count;
            if (count == 0)
            {
                foreach (Match m in Regex.Matches(text, @"/Count\s+(\d+)"))
                {
                    count = Math.Max(count, int.Parse(m.Groups[1].Value));
                }
            }
            pages = new PageCollection(count);
        }

        public PageCollection Pages { get { return pages; } }
    }

    public class PageCollection
    {
        internal PageCollection(int count)
        {
            Count = count;
        }

        public int Count { get; private set; }
    }
}
