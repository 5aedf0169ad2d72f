/*
 * One region of a disk; the padding puts StartingOffset at offset 8, for 24 bytes in total.
 */
using System.Runtime.InteropServices;

namespace DaldeNor.Native
{
	[StructLayout(LayoutKind.Sequential, Pack = 8)]
	public struct DISK_EXTENT
	{
		public int DiskNumber;
		private int Padding1;
		public long StartingOffset;
		public long ExtentLength;
	}
}
