/*
 * Loads a DirectShow filter graph saved as a structured storage file into a graph builder. The
 * file's storage is opened, then its ActiveMovieGraph stream inside it, and that stream is handed
 * to the builder's IPersistStream.Load.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;

namespace DirectShowLib.Utils
{
    static class FilterGraphTools
    {
        /// <summary>
        /// Loads a graph saved as a structured storage file (.grf) into the graph builder.
        /// </summary>
        public static void LoadGraphFile(IGraphBuilder graphBuilder, string fileName)
        {
            // Any nonzero result is reported as a bad argument, whether S_FALSE for an ordinary
            // file or an error code for a missing one.
            if (NativeMethods.StgIsStorageFile(fileName) != 0)
            {
                throw new ArgumentException("The file is not a saved filter graph.", "fileName");
            }

            IStorage storage = null;
            IStream stream = null;
            try
            {
                DsError.ThrowExceptionForHR(NativeMethods.StgOpenStorage(fileName, null, STGM.Transacted | STGM.Read | STGM.ShareDenyWrite, IntPtr.Zero, 0, out storage));
                // A stream inside a storage must be opened for exclusive use.
                DsError.ThrowExceptionForHR(storage.OpenStream("ActiveMovieGraph", IntPtr.Zero, STGM.Read | STGM.ShareExclusive, 0, out stream));
                // The builder must also implement IPersistStream, or this cast throws.
                DsError.ThrowExceptionForHR(((IPersistStream)graphBuilder).Load(stream));
            }
            finally
            {
                // Released in reverse order of opening; a null means opening stopped before that
                // object.
                if (stream != null)
                {
                    Marshal.ReleaseComObject(stream);
                }
                if (storage != null)
                {
                    Marshal.ReleaseComObject(storage);
                }
            }
        }
    }
}
