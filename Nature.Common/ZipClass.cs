using System;
using ICSharpCode.SharpZipLib.Zip;

namespace Nature.Common
{
    /// <summary>
    /// Zip 压缩与解压（SharpZipLib）。
    /// </summary>
    public class ZipClass
    {
        /// <summary>
        /// 解压 zipFile 到目录 targetDirectory。
        /// </summary>
        public void UnZip(string zipFile, string targetDirectory)
        {
            new FastZip().ExtractZip(zipFile, targetDirectory, null);
        }

        /// <summary>
        /// 把目录 directory（含子目录）压缩为 zipFile，level 为 0-9 的压缩级别。
        /// </summary>
        public void ZipFileFromDirectory(string directory, string zipFile, int level)
        {
            FastZip zip = new FastZip();
            zip.CompressionLevel = (ICSharpCode.SharpZipLib.Zip.Compression.Deflater.CompressionLevel)level;
            zip.CreateZip(zipFile, directory, true, null);
        }
    }
}
