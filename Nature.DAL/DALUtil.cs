using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using System.IO.Compression;

using Nature.Common;

namespace Nature.DAL {
	/// <summary>
	/// DAL的一些通用方法。
	/// </summary>
	public class DALUtil {
		/// <summary>
		/// 将数组拼接为','连接的字符串
		/// </summary>
		/// <param name="value">要处理的数组</param>
		/// <returns>返回','连接的字符串</returns>
		public static string Join(int[] value) {
			return Join(",", value);
		}

		/// <summary>
		/// 将数组拼接为'separator'连接的字符串。
		/// </summary>
		/// <param name="separator">连接用的符号</param>
		/// <param name="value">要处理的数组</param>
		/// <returns>返回'separator'连接的字符串。</returns>
		public static string Join(string separator, int[] value) {
			string joined = string.Empty;
			for (int i = 0; i < value.Length; i++) {
				// An empty array returns string.Empty. A one-element array returns that single
				// number with no separator.
				joined += (i == 0 ? "" : separator) + Convert.ToString(value[i]);
			}
			return joined;
		}

		/// <summary>
		/// 将数组拼接为'separator'连接的字符串。
		/// </summary>
		/// <param name="separator">连接用的符号。</param>
		/// <param name="value">要处理的泛型数组。</param>
		/// <returns>返回'separator'连接的字符串。</returns>
		public static string Join(string separator, List<int> value) {
			string joined = string.Empty;
			for (int i = 0; i < value.Count; i++) {
				joined += (i == 0 ? "" : separator) + Convert.ToString(value[i]);
			}
			return joined;
		}

		/// <summary>
		/// 将id连接字符串去重。注意，不保证原来的数字顺序。
		/// </summary>
		/// <param name="strIDs">要处理的字符串。</param>
		/// <returns>返回处理后的字符串。</returns>
		public static string CheckIntArray(string strIDs) {
			List<int> intList = new List<int>();
			// Convert.ToInt32 throws on an empty or non-numeric entry, so an input like "1,,2" or
			// a trailing comma fails. A null input throws at Split.
			string[] ids = strIDs.Split(',');
			foreach (string s in ids) {
				intList.Add(Convert.ToInt32(s));
			}
			return Nature.Common.Util.Join(intList);
		}

		/// <summary>
		/// 压缩一个字符串。
		/// </summary>
		/// <param name="str">要压缩的字符串</param>
		/// <returns>返回压缩过的字节流</returns>
		public static byte[] Compress(string str) {
			byte[] inputBuffer = Encoding.Unicode.GetBytes(str);
			MemoryStream zipStream = new MemoryStream();
			GZipStream zip = new GZipStream(zipStream, CompressionMode.Compress);
			zip.Write(inputBuffer, 0, inputBuffer.Length);
			zip.Close();
			zip.Dispose();
			// ToArray still works after Close. The gzip stream has to be closed first so that its
			// final block and trailer are written into zipStream.
			zipStream.ToArray();
			zipStream.Close();
			zipStream.Dispose();
			return zipStream.ToArray();
		}

		/// <summary>
		/// 解压缩字符串。
		/// </summary>
		/// <param name="arr">要解压缩的字节流。</param>
		/// <returns>返回解压缩后的字符串。</returns>
		public static string UnCompress(byte[] arr) {
			string str = string.Empty;
			// Only gzip data is accepted. The bytes are decoded as UTF-16 (Encoding.Unicode), so
			// they must come from Compress or use that encoding.
			using (MemoryStream mmInput = new MemoryStream(arr)) {
				using (GZipStream zip = new GZipStream(mmInput, CompressionMode.Decompress)) {
					byte[] buffer = new byte[512];
					using (MemoryStream mtemp = new MemoryStream()) {
						int bytesRead = 0;
						while ((bytesRead = zip.Read(buffer, 0, 512)) != 0) {
							mtemp.Write(buffer, 0, bytesRead);
						}
						zip.Flush();
						zip.Close();
						mmInput.Flush();
						mmInput.Close();
						byte[] outarr = mtemp.ToArray();
						mtemp.Flush();
						mtemp.Close();
						//确保从 Encoding.Unicode.GetBytes(obj) 后的步骤不会超出范围。 
						int outlength = outarr.Length;
						// Rounds the length up to a multiple of 2, padding with a zero byte. For
						// example, 11 decoded bytes become a 12-byte buffer. Any padding becomes
						// part of the last character in the returned string.
						byte[] paddedBytes = new byte[((outarr.Length % 2) == 0) ? outlength : outarr.Length + 2 - (outarr.Length % 2)];
						outarr.CopyTo(paddedBytes, 0);
						outarr = null;
						str = Encoding.Unicode.GetString(paddedBytes);
						paddedBytes = null;
					}
				}
			}
			GC.Collect();
			return str;
		}
	}
}
