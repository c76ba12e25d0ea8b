/*
 * Sets the realtime clock through libc's clock_settime by converting a local DateTime to seconds
 * and nanoseconds since the Unix epoch. A non-zero return becomes a Win32Exception carrying the
 * captured error code.
 */
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;

/// <summary>
/// 调整服务器的系统时间（多服务器考试时与主服务器对时）；
/// 站点运行于 Linux（Mono）上，经 libc 的 clock_settime 设置，需要进程有设置时钟的权限
/// </summary>
public class ModifySystemTime
{
    private const int CLOCK_REALTIME = 0;

    [StructLayout(LayoutKind.Sequential)]
    private struct Timespec
    {
        public long tv_sec;
        public long tv_nsec;
    }

    [DllImport("libc", SetLastError = true)]
    private static extern int clock_settime(int clockId, ref Timespec tp);

    /// <summary>
    /// 把系统时间设为 time（本地时间）
    /// </summary>
    public void setTime(DateTime time)
    {
        // Ticks are 100 ns each, e.g. 15,000,000 ticks after the epoch give tv_sec 1 and tv_nsec
        // 5,000,000 × 100 = 500,000,000.
        long ticks = time.ToUniversalTime().Ticks - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).Ticks;
        Timespec ts = new Timespec();
        ts.tv_sec = ticks / TimeSpan.TicksPerSecond;
        ts.tv_nsec = (ticks % TimeSpan.TicksPerSecond) * 100;
        if (clock_settime(CLOCK_REALTIME, ref ts) != 0)
        {
            throw new Win32Exception(Marshal.GetLastWin32Error());
        }
    }
}
