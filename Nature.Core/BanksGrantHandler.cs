using System;
using System.Text;

namespace Nature.Core
{
    /// <summary>
    /// 题目数据的读取：problem、problemgroup 表的 data 列
    /// </summary>
    public class BanksGrantHandler
    {
        /// <summary>
        /// 把 data 列的内容还原为题目的 JSON 文本。
        /// data 的格式（见 PROBLEMGROUPService、DBUpdater）：2 字节前导（格式版本号、保留位），16 字节课程序列号，
        /// 然后是题目 JSON：格式 0 为 Nature.Common.Util.Compress 的压缩数据，格式 2 为 UTF-8 文本。
        /// </summary>
        /// <param name="data">data 列的字节</param>
        /// <returns>题目 JSON 文本</returns>
        public static string Decode(byte[] data)
        {
            const int headLength = 18;
            byte[] body = new byte[data.Length - headLength];
            Array.Copy(data, headLength, body, 0, body.Length);
            if (data[0] == 2)
            {
                return Encoding.UTF8.GetString(body);
            }
            return Nature.Common.Util.UnCompress(body);
        }
    }
}
