/*
 * An opaque 8-byte native type that the read-cursor wrapper holds pointers to.
 */
namespace NmDatabase.NmMultiClient
{
	[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, Size = 8)]
	[System.Runtime.CompilerServices.NativeCppClass]
	internal struct ImMultiClientTableReadCursor
	{
		private long m_Data;
	}
}
