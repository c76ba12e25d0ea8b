/*
 * Static helpers: string joining, GZip compression of UTF-16 text, MD5 and hex formatting, a
 * reversible bit-string encoding, Base64 with a chosen charset, text cleanup, IPv4 range checks,
 * and small formatting and sequence utilities. The methods are independent except where one wraps
 * another. The hash and join overloads delegate, and CheckIPRange relies on the -1 that IPToLong
 * returns for invalid input. Compress and UnCompress must be used as a pair because both use
 * Encoding.Unicode. The only shared state is the read-only weekday name table.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;

namespace Nature.Common
{
    /// <summary>
    /// 通用的工具方法。
    /// </summary>
    public class Util
    {
        /// <summary>
        /// 将集合拼接为','连接的字符串，空集合返回空串。
        /// </summary>
        public static string Join<T>(IEnumerable<T> value)
        {
            return Join(",", value);
        }

        /// <summary>
        /// 将集合拼接为'separator'连接的字符串。
        /// </summary>
        public static string Join<T>(string separator, IEnumerable<T> value)
        {
            // Elements are converted with ToString and null elements become empty strings, so an
            // empty sequence gives an empty string.
            return string.Join(separator, value);
        }

        /// <summary>
        /// 压缩一个字符串（GZip，文本按 Encoding.Unicode 编码，与 DALUtil.Compress 相同的格式）。
        /// </summary>
        public static byte[] Compress(string str)
        {
            byte[] input = Encoding.Unicode.GetBytes(str);
            using (MemoryStream ms = new MemoryStream())
            {
                // The GZipStream must be disposed before ms.ToArray, because disposing writes the
                // final compressed block and trailer. ToArray still works on the MemoryStream
                // after the GZipStream closes it.
                using (GZipStream zip = new GZipStream(ms, CompressionMode.Compress))
                {
                    zip.Write(input, 0, input.Length);
                }
                return ms.ToArray();
            }
        }

        /// <summary>
        /// 解压缩 Compress（或 DALUtil.Compress）得到的字节流。
        /// </summary>
        public static string UnCompress(byte[] arr)
        {
            // Decoding with Encoding.Unicode must match the encoding Compress used; bytes
            // compressed from another encoding decode into wrong characters.
            using (GZipStream zip = new GZipStream(new MemoryStream(arr), CompressionMode.Decompress))
            using (MemoryStream ms = new MemoryStream())
            {
                zip.CopyTo(ms);
                return Encoding.Unicode.GetString(ms.ToArray());
            }
        }

        /// <summary>
        /// 字符串（UTF-8）的 MD5，32 位小写十六进制。
        /// </summary>
        public static string GetMD5Hash(string input)
        {
            return GetMD5Hash(Encoding.UTF8.GetBytes(input));
        }

        /// <summary>
        /// 字节数组的 MD5，32 位小写十六进制。
        /// </summary>
        public static string GetMD5Hash(byte[] data)
        {
            using (MD5 md5 = MD5.Create())
            {
                return Convert2Hexstring(md5.ComputeHash(data));
            }
        }

        /// <summary>
        /// 字节数组转为小写十六进制字符串。
        /// </summary>
        public static string Convert2Hexstring(byte[] data)
        {
            // Each byte becomes two lowercase hex digits, e.g. {0x0A, 0xFF} gives "0aff", so an
            // MD5 result always gives 32 characters.
            StringBuilder sb = new StringBuilder(data.Length * 2);
            foreach (byte b in data)
            {
                sb.Append(b.ToString("x2"));
            }
            return sb.ToString();
        }

        /// <summary>
        /// 加密用户信息（ld1 算法，DBUpdater.Encrypt2 亦用此：Unicode 字节逐个写成 8 位二进制）。
        /// </summary>
        public static string Encrypt(string s)
        {
            // Example: "A" is the UTF-16LE bytes 0x41, 0x00, which gives "0100000100000000". The
            // output always has 16 characters per UTF-16 code unit.
            byte[] b = Encoding.Unicode.GetBytes(s);
            StringBuilder sb = new StringBuilder(b.Length * 8);
            foreach (byte n in b)
            {
                sb.Append(Convert.ToString(n, 2).PadLeft(8, '0'));
            }
            return sb.ToString();
        }

        /// <summary>
        /// 解密 Encrypt 的结果（ld1 算法，DBUpdater.Decrypt 亦用此）。
        /// </summary>
        public static string Decrypt(string s)
        {
            // The regex takes the first run of whole 8-digit groups, and each group is one
            // capture, so "0100000100000000" gives bytes 0x41, 0x00, i.e. "A". Any other character
            // ends the run, leftover digits that do not fill a group are ignored, and input with
            // no run gives an empty string.
            CaptureCollection cs = Regex.Match(s, @"([01]{8})+").Groups[1].Captures;
            byte[] b = new byte[cs.Count];
            for (int i = 0; i < cs.Count; i++)
            {
                b[i] = Convert.ToByte(cs[i].Value, 2);
            }
            return Encoding.Unicode.GetString(b);
        }

        /// <summary>
        /// 按字符集编码后转为 Base64。
        /// </summary>
        public static string EncodeBase64(string charset, string text)
        {
            // Encoding.GetEncoding throws for a charset name it does not know; DecodeBase64 also
            // throws FormatException for invalid Base64.
            return Convert.ToBase64String(Encoding.GetEncoding(charset).GetBytes(text));
        }

        /// <summary>
        /// Base64 解码后按字符集还原为字符串。
        /// </summary>
        public static string DecodeBase64(string charset, string text)
        {
            return Encoding.GetEncoding(charset).GetString(Convert.FromBase64String(text));
        }

        /// <summary>
        /// 去掉 XML 中不允许出现的控制字符。
        /// </summary>
        public static string TrimChar(string text)
        {
            StringBuilder sb = new StringBuilder(text.Length);
            foreach (char c in text)
            {
                // Keeps every char from 0x20 upward plus tab, LF and CR; all other chars below
                // 0x20 are dropped.
                if (c >= 0x20 || c == '\t' || c == '\n' || c == '\r')
                {
                    sb.Append(c);
                }
            }
            return sb.ToString();
        }

        /// <summary>
        /// 去掉 HTML 标签。
        /// </summary>
        public static string TrimHtml(string text)
        {
            // Removes everything from a '<' to the next '>', so a lone '<' with no closing '>'
            // stays in the text.
            return Regex.Replace(text, "<[^>]*>", "");
        }

        /// <summary>
        /// IP 是否在[begin, end]之间；begin 或 end 为空时该端不限。
        /// </summary>
        public static bool CheckIPRange(string ip, string begin, string end)
        {
            long value = IPToLong(ip);
            if (value < 0)
            {
                return false;
            }
            long beginValue = IPToLong(begin);
            long endValue = IPToLong(end);
            // A begin or end that fails to parse counts as unbounded, exactly like an empty one;
            // both bounds are inclusive.
            return (beginValue < 0 || value >= beginValue) && (endValue < 0 || value <= endValue);
        }

        private static long IPToLong(string ip)
        {
            IPAddress address;
            // Addresses that parse but are not 4 bytes long, such as IPv6, are rejected with -1,
            // the same as invalid text.
            if (string.IsNullOrEmpty(ip) || !IPAddress.TryParse(ip.Trim(), out address) || address.GetAddressBytes().Length != 4)
            {
                return -1;
            }
            byte[] b = address.GetAddressBytes();
            // Casting each byte to long before shifting keeps b[0] << 24 from overflowing into a
            // negative int when the first octet is 128 or more.
            return ((long)b[0] << 24) | ((long)b[1] << 16) | ((long)b[2] << 8) | b[3];
        }

        /// <summary>
        /// null 与 DBNull 返回空串，其余返回 ToString()。
        /// </summary>
        public static string GetString(object obj)
        {
            if (obj == null || obj is DBNull)
            {
                return string.Empty;
            }
            return obj.ToString();
        }

        /// <summary>
        /// 将参数集合写成 key=value,key=value 形式（用于日志）。
        /// </summary>
        public static string ToString(IDictionary<string, string> values)
        {
            List<string> items = new List<string>();
            foreach (KeyValuePair<string, string> kv in values)
            {
                items.Add(kv.Key + "=" + kv.Value);
            }
            return string.Join(",", items);
        }

        /// <summary>
        /// 秒数转为 HH:mm:ss。
        /// </summary>
        public static string SecToTime(int seconds)
        {
            // Example: 3725 gives 01:02:05. Hours do not wrap at 24, so 90000 gives 25:00:00.
            return string.Format("{0:D2}:{1:D2}:{2:D2}", seconds / 3600, seconds % 3600 / 60, seconds % 60);
        }

        private static readonly string[] weekNames = { "星期日", "星期一", "星期二", "星期三", "星期四", "星期五", "星期六" };

        /// <summary>
        /// 星期几的中文名称，0 为星期日。
        /// </summary>
        public static string DayOfWeek_Chinese(int dayOfWeek)
        {
            // The numbering matches System.DayOfWeek (Sunday is 0); values outside 0..6 throw
            // IndexOutOfRangeException.
            return weekNames[dayOfWeek];
        }

        /// <summary>
        /// 取字符串右边 length 个字符，不足时返回整个字符串。
        /// </summary>
        public static string Right(string text, int length)
        {
            // A negative length fails the comparison and makes Substring throw
            // ArgumentOutOfRangeException.
            return text.Length <= length ? text : text.Substring(text.Length - length);
        }

        /// <summary>
        /// 返回 0..count-1 的序列，needRandom 时用 random 打乱。
        /// </summary>
        public static int[] GetSequence(int count, bool needRandom, Random random)
        {
            // A negative count throws when the array is allocated; zero gives an empty array.
            int[] result = new int[count];
            for (int i = 0; i < count; i++)
            {
                result[i] = i;
            }
            if (needRandom)
            {
                // Fisher-Yates shuffle: each position, working from the end, swaps with a random
                // index at or before it. random must be non-null whenever needRandom is set.
                for (int i = count - 1; i > 0; i--)
                {
                    int j = random.Next(i + 1);
                    int t = result[i];
                    result[i] = result[j];
                    result[j] = t;
                }
            }
            return result;
        }
    }
}
