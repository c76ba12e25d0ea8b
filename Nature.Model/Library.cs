/*
 * A library document record with a name, author, attachment, content text, a read counter and a
 * last date-time stamp.
 */
using System;

namespace Nature.Model
{
    /// <summary>
    /// 文库
    /// </summary>
    public class Library
    {
        public int LibraryID { get; set; }
        public string Name { get; set; }
        public string Author { get; set; }
        public string Attachment { get; set; }
        public string Content { get; set; }
        public int Reads { get; set; }
        public DateTime LastDateTime { get; set; }
    }
}
