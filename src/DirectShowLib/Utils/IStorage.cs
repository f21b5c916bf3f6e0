/*
 * Declares the COM structured-storage interface IStorage for use through .NET interop. Each method
 * maps to one native vtable slot, takes the STGM and STGC flags, and returns its HRESULT as an int
 * for the caller to check.
 */
namespace DirectShowLib.Utils
{
    using System;
    using System.Runtime.InteropServices;

    /// <summary>
    /// The IID here and the method order must match the native interface, since calls go by vtable
    /// position, not by name.
    /// </summary>
    [ComImport,
    Guid("0000000b-0000-0000-C000-000000000046"),
    InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    interface IStorage
    {
        /// <summary>
        /// PreserveSig makes a failing HRESULT come back as the return value instead of being
        /// thrown, so every caller must check it, for example with DsError.ThrowExceptionForHR.
        /// </summary>
        [PreserveSig]
        int CreateStream(
            [In, MarshalAs(UnmanagedType.LPWStr)] string pwcsName,
            [In] STGM grfMode,
            [In] int reserved1,
            [In] int reserved2,
            out System.Runtime.InteropServices.ComTypes.IStream ppstm);

        [PreserveSig]
        int OpenStream(
            [In, MarshalAs(UnmanagedType.LPWStr)] string pwcsName,
            [In] IntPtr reserved1,
            [In] STGM grfMode,
            [In] int reserved2,
            out  System.Runtime.InteropServices.ComTypes.IStream ppstm);

        [PreserveSig]
        int CreateStorage(
            [In, MarshalAs(UnmanagedType.LPWStr)] string pwcsName,
            [In] STGM grfMode,
            [In] int reserved1,
            [In] int reserved2,
            out IStorage ppstg);

        /// <summary>
        /// snbExclude is declared as an int, so callers pass zero here for no exclusions.
        /// </summary>
        [PreserveSig]
        int OpenStorage (
            [In, MarshalAs(UnmanagedType.LPWStr)] string pwcsName,
            [In] IStorage pstgPriority,
            [In] STGM grfMode,
            [In] int snbExclude,
            [In] int reserved,
            out IStorage ppstg);

        /// <summary>
        /// rgiidExclude holds ciidExclude interface IDs; snbExclude names elements to leave out of
        /// the copy.
        /// </summary>
        [PreserveSig]
        int CopyTo(
            [In] int ciidExclude,
            [In] Guid[] rgiidExclude,
            [In] string[] snbExclude,
            [In] IStorage pstgDest);

        [PreserveSig]
        int MoveElementTo(
            [In, MarshalAs(UnmanagedType.LPWStr)] string pwcsName,
            [In] IStorage pstgDest,
            [In, MarshalAs(UnmanagedType.LPWStr)] string pwcsNewName,
            [In] STGM grfFlags);

        [PreserveSig]
        int Commit(
            [In] STGC grfCommitFlags);

        [PreserveSig]
        int Revert();

        /// <summary>
        /// The enumerator comes back as a plain object, which the caller must cast before use.
        /// </summary>
        [PreserveSig]
        int EnumElements(
            [In] int reserved1,
            [In] IntPtr reserved2,
            [In] int reserved3,
            [MarshalAs(UnmanagedType.Interface)] out object ppenum);

        [PreserveSig]
        int DestroyElement(
            [In, MarshalAs(UnmanagedType.LPWStr)] string pwcsName);

        [PreserveSig]
        int RenameElement(
            [In, MarshalAs(UnmanagedType.LPWStr)] string pwcsOldName,
            [In, MarshalAs(UnmanagedType.LPWStr)] string pwcsNewName);

        [PreserveSig]
        int SetElementTimes(
            [In, MarshalAs(UnmanagedType.LPWStr)] string pwcsName,
            [In] System.Runtime.InteropServices.ComTypes.FILETIME pctime,
            [In] System.Runtime.InteropServices.ComTypes.FILETIME patime,
            [In] System.Runtime.InteropServices.ComTypes.FILETIME pmtime);

        /// <summary>
        /// LPStruct marshals the Guid as a pointer to a CLSID, as the native signature expects.
        /// </summary>
        [PreserveSig]
        int SetClass(
            [In, MarshalAs(UnmanagedType.LPStruct)] Guid clsid);

        [PreserveSig]
        int SetStateBits(
            [In] int grfStateBits,
            [In] int grfMask);

        [PreserveSig]
        int Stat(
            out System.Runtime.InteropServices.ComTypes.STATSTG pStatStg,
            [In] int grfStatFlag);
    }
}
