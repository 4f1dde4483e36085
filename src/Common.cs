/*
 * Trims this process's working set through the Win32 SetProcessWorkingSetSize call, either once on
 * demand or every ten minutes from a background thread that does not keep the process alive.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows.Controls;
using System.Windows;
using System.Threading;
using System.Diagnostics;

namespace MiniDict
{
    public class Common
    {
        [DllImport("kernel32.dll", EntryPoint = "SetProcessWorkingSetSize")]
        private static extern int SetProcessWorkingSetSize(IntPtr proc, IntPtr min, IntPtr max);

        public static void ReleaseMemory()
        {
            // Passing -1 as both minimum and maximum asks Windows to remove as many pages as
            // possible from the working set.
            SetProcessWorkingSetSize(Process.GetCurrentProcess().Handle, new IntPtr(-1), new IntPtr(-1));
        }

        public static void LoopReleaseMemory()
        {
            new Thread(() =>
            {
                while (true)
                {
                    try
                    {
                        ReleaseMemory();
                    }
                    catch
                    {
                    }
                    finally
                    {
                        // 600000 ms is ten minutes. Sleeping in finally keeps that interval even
                        // after the call throws, and the empty catch keeps the loop alive.
                        Thread.Sleep(600000);
                    }
                }
            })
            { IsBackground = true }.Start();

        }
    }
}
