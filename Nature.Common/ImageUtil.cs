/*
 * Measures how similar two equal-sized images are. compareImage loads both bitmaps, returns -1 on
 * a size mismatch, and gets packed BGR bytes from GetPixels. It then averages the absolute
 * per-channel differences (or per-pixel gray differences) and maps that average onto 1 minus a
 * fraction of 255.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;

namespace Nature.Common
{
    /// <summary>
    /// 图片处理的工具方法。
    /// </summary>
    public class ImageUtil
    {
        /// <summary>
        /// 比较两张图片的相似度：1 为完全相同，越小差别越大；大小不同返回 -1。
        /// gray 为 true 时按灰度比较，否则按 RGB 三个通道比较。
        /// </summary>
        public static double compareImage(string file1, string file2, bool gray)
        {
            using (Bitmap b1 = new Bitmap(file1))
            using (Bitmap b2 = new Bitmap(file2))
            {
                if (b1.Width != b2.Width || b1.Height != b2.Height)
                {
                    return -1;
                }
                byte[] p1 = GetPixels(b1);
                byte[] p2 = GetPixels(b2);
                double diff = 0;
                long count = 0;
                // Steps one pixel (3 bytes) at a time. The i + 2 bound keeps the last read inside
                // the array.
                for (int i = 0; i + 2 < p1.Length; i += 3)
                {
                    if (gray)
                    {
                        diff += Math.Abs(Gray(p1, i) - Gray(p2, i));
                        count++;
                    }
                    else
                    {
                        for (int c = 0; c < 3; c++)
                        {
                            diff += Math.Abs(p1[i + c] - p2[i + c]);
                            count++;
                        }
                    }
                }
                // For example, gray differences averaging 25.5 give 1 - 25.5/255 = 0.9. An image
                // with no pixels scores 1.
                return count == 0 ? 1 : 1 - diff / count / 255.0;
            }
        }

        /// <summary>
        /// Weights the channels 0.299 R, 0.587 G, 0.114 B, so a change in green moves the gray
        /// value most.
        /// </summary>
        private static double Gray(byte[] p, int i)
        {
            // 像素按 BGR 排列
            return p[i + 2] * 0.299 + p[i + 1] * 0.587 + p[i] * 0.114;
        }

        private static byte[] GetPixels(Bitmap bmp)
        {
            Rectangle rect = new Rectangle(0, 0, bmp.Width, bmp.Height);
            // Locking as Format24bppRgb converts any source format to 3 bytes per pixel, so both
            // arrays share one layout.
            BitmapData data = bmp.LockBits(rect, ImageLockMode.ReadOnly, PixelFormat.Format24bppRgb);
            try
            {
                byte[] result = new byte[bmp.Width * bmp.Height * 3];
                for (int y = 0; y < bmp.Height; y++)
                {
                    // Rows are copied one at a time because Stride can include padding. For
                    // example, a 5-pixel row holds 15 bytes but has stride 16, and the padding
                    // byte is skipped.
                    Marshal.Copy(data.Scan0 + y * data.Stride, result, y * bmp.Width * 3, bmp.Width * 3);
                }
                return result;
            }
            finally
            {
                // Unlocking in finally releases the bitmap even if the copy throws.
                bmp.UnlockBits(data);
            }
        }
    }
}
