using System;

namespace Nature.Core
{
    /// <summary>
    /// 题目数据的读取：problem、problemgroup 表的 data 列
    /// </summary>
    public class BanksGrantHandler
    {
        /// <summary>
        /// 把 data 列的内容还原为题目的 JSON 文本。
        /// data 由 Nature.Common.Util.Compress(题目JSON) 写入（见 DBUpdater、PROBLEMGROUPService），此处用 UnCompress 读回。
        /// </summary>
        /// <param name="data">data 列的字节</param>
        /// <returns>题目 JSON 文本</returns>
        public static string Decode(byte[] data)
        {
            return Nature.Common.Util.UnCompress(data);
        }
    }
}
