/*
 * The header of a disk extent list: the number of extents, padded to 8 bytes so that the first
 * DISK_EXTENT follows at offset 8, as in the Windows layout.
 */
using System.Runtime.InteropServices;

namespace DaldeNor.Native
{
	[StructLayout(LayoutKind.Sequential, Pack = 8)]
	public struct VOLUME_DISK_EXTENTS
	{
		public int NumberOfDiskExtents;
		private int Padding1;
	}
}
