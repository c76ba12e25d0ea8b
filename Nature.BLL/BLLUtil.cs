/*
 * Static helpers for the business layer: a per-machine serial, data folders beside the web
 * application, MD5 hex strings, value formatting and a simple stopwatch. The serial is read from
 * config and, when missing, built once by CreateServerSN and saved, so later reads return the
 * stored value. GetPaperDataPath and GetAnswersDataPath put that serial in their folder names,
 * while GetUploadFilesPath does not. The path methods share the static CurrentContext, which is
 * filled from the current request on first use. TimePoint, OutputTimePoint and ClearTimePoints
 * share one static dictionary.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Nature.Common;

namespace Nature.BLL
{
    public class BLLUtil
    {
        /// <summary>
        /// 获取服务器序列号
        /// </summary>
        /// <returns></returns>
        public static string GetServerSN()
        {
            // An empty stored value counts as missing, so the serial is generated and saved here
            // and the next call reads it back instead of generating it again.
            string str = ConfigManager.GetConfig("ServerSN");
            if (string.IsNullOrEmpty(str))
            {
                str = CreateServerSN();
                ConfigManager.SaveConfig("ServerSN", str);
            }
            return str;
        }

        /// <summary>
        /// 获取试卷存放目录
        /// </summary>
        /// <returns></returns>
        public static string GetPaperDataPath()
        {
            string serverSN = ConfigManager.GetConfig("ServerSN");  //服务器序列号
            if (string.IsNullOrEmpty(serverSN))
            {
                serverSN = CreateServerSN();
                ConfigManager.SaveConfig("ServerSN", serverSN);
            }
            // HttpContext.Current is read only while CurrentContext is still null; after that
            // every path method reuses the cached context, even when there is no current request.
            if (CurrentContext == null)
            {
                CurrentContext = System.Web.HttpContext.Current;
            }
            string dataFolder = CurrentContext.Server.MapPath("~/");

            // MapPath returns the root with a trailing backslash; trimming it makes GetParent
            // return the folder above the web root rather than the root itself. Example: root
            // C:\Site\Web\ becomes C:\Site\Web, its parent is C:\Site, and the result is
            // C:\Site\Data\<serial>\Papers.
            dataFolder = dataFolder.TrimEnd('\\');
            dataFolder = System.IO.Path.Combine(System.IO.Directory.GetParent(dataFolder).ToString(), @"Data\" + serverSN + @"\Papers");

            // CreateDirectory also creates any missing parent folders, so the first call builds
            // the whole Data\<serial>\Papers chain.
            if (!System.IO.Directory.Exists(dataFolder))
            {
                System.IO.Directory.CreateDirectory(dataFolder);
            }
            return dataFolder;
        }

        /// <summary>
        /// 获取答卷存放目录
        /// </summary>
        /// <returns></returns>
        public static string GetAnswersDataPath()
        {
            string serverSN = ConfigManager.GetConfig("ServerSN");  //服务器序列号
            if (string.IsNullOrEmpty(serverSN))
            {
                serverSN = CreateServerSN();
                ConfigManager.SaveConfig("ServerSN", serverSN);
            }
            if (CurrentContext == null)
            {
                CurrentContext = System.Web.HttpContext.Current;
            }
            string dataFolder = CurrentContext.Server.MapPath("~/");

            dataFolder = dataFolder.TrimEnd('\\');
            // Same layout as the papers folder but ending in Answers, so papers and answers sit
            // side by side under one Data\<serial> folder.
            dataFolder = System.IO.Path.Combine(System.IO.Directory.GetParent(dataFolder).ToString(), @"Data\" + serverSN + @"\Answers");

            if (!System.IO.Directory.Exists(dataFolder))
            {
                System.IO.Directory.CreateDirectory(dataFolder);
            }
            return dataFolder;
        }

        /// <summary>
        /// 获取上传文件存放目录
        /// </summary>
        /// <returns></returns>
        public static string GetUploadFilesPath()
        {
            if (CurrentContext == null)
            {
                CurrentContext = System.Web.HttpContext.Current;
            }
            // The trim strips a trailing backslash so that GetParent steps above the web root.
            // Uploads go to Data\UploadFiles with no serial in the path, so every serial shares
            // one upload folder.
            string dataFolder = CurrentContext.Server.MapPath("~").TrimEnd('\\');

            dataFolder = System.IO.Directory.GetParent(dataFolder).ToString();

            dataFolder = System.IO.Path.Combine(dataFolder, @"Data\UploadFiles");

            if (!System.IO.Directory.Exists(dataFolder))
            {
                System.IO.Directory.CreateDirectory(dataFolder);
            }
            return dataFolder;
        }

        /// <summary>
        /// 自动生成服务器序列号
        /// </summary>
        /// <returns></returns>
        private static string CreateServerSN()
        {
            // Any failure inside is caught and returns the literal ERROR, for example WMI being
            // unavailable, a missing Processorid or one shorter than 8 characters. GetServerSN
            // then saves that text like any other serial.
            try
            {
                string result = string.Empty;

                System.Management.ManagementClass mc = new System.Management.ManagementClass("win32_Processor");
                System.Management.ManagementObjectCollection moc = mc.GetInstances();
                Console.Write(moc.Count);
                // With several processors the loop overwrites result on each pass, so only the
                // last instance's first 8 Processorid characters are kept; with no instances,
                // result stays empty.
                foreach (System.Management.ManagementObject mo in moc)
                {
                    result = mo["Processorid"].ToString().Trim().Substring(0, 8);

                }
                //序列号由：CPUID和客户号两部分组成
                result = result + "|" + ConfigManager.GetConfig("CustomerNumber");

                // The hashed text is the processor prefix, a pipe and the CustomerNumber setting,
                // so changing that setting yields a different serial; Util.GetMD5Hash produces the
                // final value.
                return Util.GetMD5Hash(result);
            }
            catch (Exception)
            {
                return "ERROR";
            }
        }

        /// <summary>
        /// 将List数组转换未字符串格式。如：1,2,3,4
        /// </summary>
        /// <param name="values"></param>
        /// <returns></returns>
        public static string ListToString(List<int> values)
        {
            // Example: [1,2,3] builds 1,2,3, and the trailing comma is then cut. An empty list
            // returns an empty string, and a null list throws in the foreach.
            string result = "";
            foreach (int i in values)
            {
                result += i.ToString() + ",";
            }
            if (result.EndsWith(","))
            {
                result = result.Substring(0, result.Length - 1);
            }
            return result;
        }

        /// <summary>
        /// 将数据库时间值转换成字符串格式
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public static string DatetimeToString(object value)
        {
            // DBNull becomes an empty string. A C# null is not DBNull, so it goes to
            // Convert.ToDateTime, which yields DateTime.MinValue, printed as 0001-01-01 00:00:00.
            // HH gives 24-hour time.
            if (!System.DBNull.Value.Equals(value))
            {
                DateTime dDate = Convert.ToDateTime(value);
                return dDate.ToString("yyyy-MM-dd HH:mm:ss");
            }
            else
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// 将字符串数据经过md5加密后返回。
        /// </summary>
        /// <param name="input">不为空的字符串。</param>
        /// <returns></returns>
        public static string GetMD5Hash(string input)
        {
            System.Security.Cryptography.MD5CryptoServiceProvider md5Hasher = new System.Security.Cryptography.MD5CryptoServiceProvider();
            // The text is encoded as UTF-8 first, so this returns the same result as the
            // byte-array overload given Encoding.UTF8.GetBytes(input).
            byte[] bytes = Encoding.UTF8.GetBytes(input);
            // MD5 always yields 16 bytes, so the result is 32 lowercase hex characters, two per
            // byte.
            bytes = md5Hasher.ComputeHash(bytes);
            // Create a new Stringbuilder to collect the bytes and create a string.
            StringBuilder hex = new StringBuilder();
            foreach (byte b in bytes)
            {
                hex.Append(b.ToString("x2").ToLower());
            }
            return hex.ToString();
        }

        /// <summary>
        /// 将字符串数据经过md5加密后返回。
        /// </summary>
        /// <param name="data">不为空的字符数组</param>
        /// <returns>32进制的字符串</returns>
        public static string GetMD5Hash(byte[] data)
        {
            System.Security.Cryptography.MD5CryptoServiceProvider md5Hasher = new System.Security.Cryptography.MD5CryptoServiceProvider();
            // Hashes the bytes exactly as given, with the same two-character hex formatting as the
            // string overload.
            byte[] bytes = md5Hasher.ComputeHash(data);
            // Create a new Stringbuilder to collect the bytes and create a string.
            StringBuilder hex = new StringBuilder();
            foreach (byte b in bytes)
            {
                hex.Append(b.ToString("x2").ToLower());
            }
            return hex.ToString();
        }

        #region 记录时间点
        /// <summary>
        /// 创建时间点名称
        /// </summary>
        /// <param name="name"></param>
        public static void TimePoint(string name)
        {
            // Recording a name that already exists overwrites its time instead of adding a second
            // entry, so each name appears once in the output.
            if (timePoints.ContainsKey(name))
            {
                timePoints[name] = DateTime.Now;
                return;
            }
            timePoints.Add(name, DateTime.Now);
        }

        /// <summary>
        /// 清空时间点记录器
        /// </summary>
        public static void ClearTimePoints()
        {
            // Replaces the dictionary rather than clearing it. The timings are shared by every
            // caller of these static methods.
            timePoints = new Dictionary<string, DateTime>();
        }

        /// <summary>
        /// 输出时间点记录器，并返回输出的字符串
        /// </summary>
        /// <returns></returns>
        public static string OutputTimePoint()
        {
            int idx = 0;
            string results = string.Empty;

            string last = string.Empty;
            DateTime lastTime = DateTime.Now;
            // Each line reports the gap from the previous entry in enumeration order, and the
            // first entry only sets the baseline. Example: A at 10:00:00.000 and B at 10:00:00.150
            // give one line, B到A用时:150毫秒. Fewer than two entries return an empty string.
            foreach (KeyValuePair<string, DateTime> item in timePoints)
            {
                if (idx > 0)
                {
                    results += item.Key + "到" + last + "用时:" + (item.Value - lastTime).TotalMilliseconds + "毫秒" + System.Environment.NewLine;
                }
                last = item.Key;
                lastTime = item.Value;
                idx++;
            }
            return results;
        }
        #endregion

        /// <summary>
        /// Static, so every request records into and reads the same set of timings until
        /// ClearTimePoints replaces it.
        /// </summary>
        static Dictionary<string, DateTime> timePoints = new Dictionary<string, DateTime>();

        /// <summary>
        /// Public so callers can set the context beforehand. When it is left null, the path methods
        /// fill it from HttpContext.Current and keep it.
        /// </summary>
        public static System.Web.HttpContext CurrentContext = null;

        /// <summary>
        /// 字符类型格式true/flase转BOOL
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public static bool ConvertToBool(string value)
        {
            bool parsed = false;
            // bool.TryParse accepts True or False in any letter case, with surrounding whitespace.
            // Null, empty or any other text returns false.
            if (bool.TryParse(value, out parsed))
                return parsed;
            else
                return false;
        }

        /// <summary>
        /// 过滤文件名中的非法字符
        /// </summary>
        /// <param name="fileName"></param>
        /// <returns></returns>
        [Obsolete]
        public static string FilterFileName(string fileName)
        {
            // Each slash, colon, asterisk, question mark, double quote, whitespace character,
            // angle bracket or pipe becomes an underscore, so a b:c.txt becomes a_b_c.txt. The
            // backslash is not in the set.
            return System.Text.RegularExpressions.Regex.Replace(fileName, @"[\/:*?""\s<>|]", "_");
        }


        /// <summary>
        /// 将字符串数组转成指定数量个为一批的列表
        /// </summary>
        /// <param name="items"></param>
        /// <param name="batchSize"></param>
        /// <returns></returns>
        public static List<string> CreateBatchList(string[] items, int batchSize)
        {
            // Example: 5 items with batchSize 2 give "a,b", "c,d", "e". An empty array gives an empty
            // list. With batchSize 0 or less, count never matches and everything lands in one final
            // entry.
            List<string> result = new List<string>();
            string batch = string.Empty;
            int count = 0;
            // When the last item completes a batch, the first branch adds it and continues, so the
            // else-if never adds it a second time. Otherwise the last item flushes the partial
            // batch.
            for (int i = 0; i < items.Length; i++)
            {
                count++;
                batch += items[i] + ",";
                if (count == batchSize)
                {
                    result.Add(batch.TrimEnd(','));
                    batch = string.Empty;
                    count = 0;
                    continue;
                }
                else if (i == items.Length - 1)
                {
                    result.Add(batch.TrimEnd(','));
                }
            }
            return result;
        }

        /// <summary>
        /// null类型转换成strReplace参数类型
        /// </summary>
        /// <param name="str"></param>
        /// <param name="strReplace"></param>
        /// <returns></returns>
        public static string ReplaceNull(string str, string strReplace)
        {
            // Empty strings are replaced as well as null.
            if (string.IsNullOrEmpty(str))
            {
                return strReplace;
            }
            return str;
        }
    }
}
