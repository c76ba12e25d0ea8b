/*
 * Holds two plain records with public fields: one pairs an identifier and type tag with optional
 * raw bytes, the other with script text.
 */
using System;
using System.Drawing;
using Nature.Common;

namespace Nature.BLL
{
    /// <summary>
    /// 图片公式处理类
    /// </summary>
    class Image
    {
        public string guid;
        public string Type;
        public byte[] data = null;
    }


    /// <summary>
    /// 数学公式处理类
    /// </summary>
    class Equation
    {
        public Equation() { }
        public string guid;
        public string Type;
        public string Script;
    }

}
