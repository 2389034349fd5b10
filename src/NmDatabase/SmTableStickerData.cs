/*
 * Fixes a 240-byte native layout: only the first eight bytes are named, and the Size attribute
 * reserves the rest.
 */
namespace NmDatabase
{
	[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, Size = 240)]
	[System.Runtime.CompilerServices.NativeCppClass]
	[System.Runtime.CompilerServices.UnsafeValueType]
	internal struct SmTableStickerData
	{
		private long m_Data;
	}
}
