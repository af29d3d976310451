using System;
using System.Runtime.InteropServices;

namespace TalriVia
{
	/// <summary>
	/// Win32 mmsystem WAVEFORMATEX (packed to 2 bytes as in mmreg.h).
	/// </summary>
	[StructLayout(LayoutKind.Sequential, Pack = 2)]
	public struct WAVEFORMATEX
	{
		public WAVE_FORMAT wFormatTag;
		public ushort nChannels;
		public uint nSamplesPerSec;
		public uint nAvgBytesPerSec;
		public ushort nBlockAlign;
		public ushort wBitsPerSample;
		public ushort cbSize;
	}

	/// <summary>
	/// Win32 mmsystem PCMWAVEFORMAT: WAVEFORMAT followed by the bits per sample.
	/// </summary>
	[StructLayout(LayoutKind.Sequential, Pack = 2)]
	public struct PCMWAVEFORMAT
	{
		public WAVE_FORMAT wFormatTag;
		public ushort nChannels;
		public uint nSamplesPerSec;
		public uint nAvgBytesPerSec;
		public ushort nBlockAlign;
		public ushort wBitsPerSample;
	}

	/// <summary>
	/// Win32 mmsystem MMCKINFO: one RIFF chunk.
	/// </summary>
	[StructLayout(LayoutKind.Sequential)]
	public struct MMCKINFO
	{
		public uint ckid;
		public uint cksize;
		public uint fccType;
		public uint dwDataOffset;
		public uint dwFlags;
	}

	/// <summary>
	/// Win32 mmsystem MMIOINFO: the state of an mmio file and its buffer.
	/// </summary>
	[StructLayout(LayoutKind.Sequential)]
	public struct MMIOINFO
	{
		public MMIO_FLAGS dwFlags;
		public uint fccIOProc;
		public IntPtr pIOProc;
		public uint wErrorRet;
		public IntPtr htask;
		public int cchBuffer;
		public IntPtr pchBuffer;
		public IntPtr pchNext;
		public IntPtr pchEndRead;
		public IntPtr pchEndWrite;
		public int lBufOffset;
		public int lDiskOffset;
		[MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
		public uint[] adwInfo;
		public uint dwReserved1;
		public uint dwReserved2;
		public IntPtr hmmio;
	}
}
