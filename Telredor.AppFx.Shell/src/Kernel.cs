/*
 * Declares the kernel32 OutputDebugString call, so managed code can send text to an attached
 * debugger.
 */
using System.Runtime.InteropServices;

namespace Telredor.AppFx.Win32
{
    public static class Kernel
    {
        [DllImport("kernel32.dll", CharSet = CharSet.Auto)]
        public static extern void OutputDebugString(string message);
    }
}
