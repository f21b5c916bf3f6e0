/*
 * Declares the COM structured-storage flag sets that IStorage takes: STGC for Commit and STGM for
 * stream, storage and move modes.
 */
using System;

namespace DirectShowLib.Utils
{
	#region Declarations

	[Flags]
	enum STGC
	{
		Default = 0,
		Overwrite = 1,
		OnlyIfCurrent = 2,
		DangerouslyCommitMerelyToDiskCache = 4,
		Consolidate = 8
	}

	[Flags]
	enum STGM
	{
		/// <summary>
		/// Read, FailIfThere and Direct are all zero, so a bitwise AND cannot test for them.
		/// </summary>
		Read = 0x00000000,
		Write = 0x00000001,
		ReadWrite = 0x00000002,
		ShareDenyNone = 0x00000040,
		ShareDenyRead = 0x00000030,
		ShareDenyWrite = 0x00000020,
		ShareExclusive = 0x00000010,
		Priority = 0x00040000,
		Create = 0x00001000,
		Convert = 0x00020000,
		FailIfThere = 0x00000000,
		Direct = 0x00000000,
		Transacted = 0x00010000,
		NoScratch = 0x00100000,
		NoSnapShot = 0x00200000,
		Simple = 0x08000000,
		DirectSWMR = 0x00400000,
		DeleteOnRelease = 0x04000000
	}
	#endregion
}
