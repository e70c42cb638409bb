/*
 * Declares the Windows kernel32 calls that load a native library by file name and release it by
 * handle.
 */
using System;
using System.Runtime.InteropServices;

namespace CalviNor.OpenMI.Wrapper.Swmm
{
    public class Kernel32Wrapper
    {
        [DllImport("kernel32.dll")]
        public static extern IntPtr LoadLibrary(string lpFileName);

        [DllImport("kernel32.dll")]
        public static extern bool FreeLibrary(IntPtr hModule);
    }
}
