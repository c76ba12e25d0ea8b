/*
 * File helpers for saving, reading and guessing a text file's encoding. Only SaveFile catches
 * errors: it logs them through Logger and returns false. ReadFile and GetFileEncoding let I/O
 * exceptions reach the caller. GetFileEncoding reads the entire file into memory to decide.
 */
using System;
using System.IO;
using System.Text;

namespace Nature.Common
{
    /// <summary>
    /// 文件读写的工具方法。
    /// </summary>
    public class FileUtil
    {
        /// <summary>
        /// 保存文件（已有则覆盖），成功返回 true。
        /// </summary>
        public static bool SaveFile(string path, byte[] data)
        {
            return SaveFile(path, data, false);
        }

        /// <summary>
        /// 保存文件（已有则覆盖），createDirectory 时先建好所在目录，成功返回 true。
        /// </summary>
        public static bool SaveFile(string path, byte[] data, bool createDirectory)
        {
            try
            {
                if (createDirectory)
                {
                    // GetFullPath makes a bare name such as "a.txt" resolve against the current
                    // directory, so GetDirectoryName has a directory to return. CreateDirectory
                    // does nothing if it already exists.
                    Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(path)));
                }
                File.WriteAllBytes(path, data);
                return true;
            }
            catch (Exception ex)
            {
                // Every exception lands here, including a null data array, and the log line holds
                // only the path and message.
                Logger.Log(Logger.LEVEL.ERROR, "FileUtil.SaveFile", path + ":" + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// 读取文件的全部内容。
        /// </summary>
        public static byte[] ReadFile(string path)
        {
            return File.ReadAllBytes(path);
        }

        /// <summary>
        /// 判断文本文件的编码：有 BOM 按 BOM，否则是合法 UTF-8 即 UTF-8，再否则按 GB2312。
        /// </summary>
        public static Encoding GetFileEncoding(string path)
        {
            byte[] b = File.ReadAllBytes(path);
            if (b.Length >= 3 && b[0] == 0xEF && b[1] == 0xBB && b[2] == 0xBF)
            {
                return Encoding.UTF8;
            }
            if (b.Length >= 2 && b[0] == 0xFF && b[1] == 0xFE)
            {
                return Encoding.Unicode;
            }
            if (b.Length >= 2 && b[0] == 0xFE && b[1] == 0xFF)
            {
                return Encoding.BigEndianUnicode;
            }
            try
            {
                // The strict decoder (throwOnInvalidBytes true) throws on any malformed sequence.
                // Plain ASCII and an empty file both pass and count as UTF-8.
                new UTF8Encoding(false, true).GetString(b);
                return Encoding.UTF8;
            }
            catch (DecoderFallbackException)
            {
                // Bytes that fail strict UTF-8 decoding, with no recognised BOM, are assumed to be
                // GB2312.
                return Encoding.GetEncoding("GB2312");
            }
        }
    }
}
