/*
 * Writes a complete memory image of the running process to a file by calling MiniDumpWriteDump in
 * dbghelp.dll, and throws an IOException carrying the Win32 error code when that call fails.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;

namespace SmartX.Core.SmartX.API
{
    /// <summary>
    /// Writes a full memory dump of this process through dbghelp.dll, which only Windows has.
    /// </summary>
    public static class DumpHelper
    {
        /// <summary>
        /// MINIDUMP_TYPE flag that makes the dump include all accessible memory of the process.
        /// </summary>
        private const int MiniDumpWithFullMemory = 2;

        [DllImport("dbghelp.dll", SetLastError = true)]
        private static extern bool MiniDumpWriteDump(IntPtr hProcess, int processId, SafeHandle hFile, int dumpType, IntPtr exceptionParam, IntPtr userStreamParam, IntPtr callbackParam);

        public static void WriteFullDumpForThisProcess(string path)
        {
            using (Process process = Process.GetCurrentProcess())
            using (FileStream file = new FileStream(path, FileMode.Create, FileAccess.Write))
            {
                // GetLastWin32Error is meaningful only because SetLastError is set on the import;
                // by this point FileMode.Create has already emptied any existing file at path.
                if (!MiniDumpWriteDump(process.Handle, process.Id, file.SafeFileHandle, MiniDumpWithFullMemory, IntPtr.Zero, IntPtr.Zero, IntPtr.Zero))
                    throw new IOException("MiniDumpWriteDump failed with error " + Marshal.GetLastWin32Error());
            }
        }
    }
}
