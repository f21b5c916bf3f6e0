using System;
using System.Runtime.InteropServices;

namespace DirectShowLib.Utils
{
    static class NativeMethods
    {
        /// <summary>
        /// Returns 0 (S_OK) for a structured storage file, 1 (S_FALSE) for any other file.
        /// </summary>
        [DllImport("ole32.dll", CharSet = CharSet.Unicode)]
        public static extern int StgIsStorageFile(string pwcsName);

        [DllImport("ole32.dll", CharSet = CharSet.Unicode)]
        public static extern int StgOpenStorage(string pwcsName, IStorage pstgPriority, STGM grfMode, IntPtr snbExclude, int reserved, out IStorage ppstgOpen);

        [DllImport("kernel32.dll", EntryPoint = "RtlMoveMemory")]
        public static extern void CopyMemory(IntPtr destination, IntPtr source, uint length);
    }
}
