/*
 * Asks a software RAID driver, through its control device, for the disk extents that make up an
 * array, looked up by array number or by member disk number. It also maps a virtual disk number to
 * an array number. Both extent lookups share GetMemberExtents and differ only in the control code
 * they send.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using IXDEFEN.NativeIO;
using DaldeNor.Native;

namespace DaldeNor
{
	public static class SoftRAIDDriver
	{
		/// <summary>
		/// Built with the Windows CTL_CODE layout; function codes from 0x800 upward are the range
		/// left for non-system drivers.
		/// </summary>
		private static readonly int IOCTL_SOFTRAID_GET_RAID_EXTENTS_FROM_DISK_NUMBER = Ioctl.CTL_CODE(FILE_DEVICE.SOFTRAID, 0x800, METHOD.BUFFERED, FILE.READ_ACCESS);
		private static readonly int IOCTL_SOFTRAID_GET_RAID_EXTENTS_FROM_RAID_NUMBER = Ioctl.CTL_CODE(FILE_DEVICE.SOFTRAID, 0x801, METHOD.BUFFERED, FILE.READ_ACCESS);
		private static readonly int SOFTRAID_IOCTL_TRY_GET_RAID_SET_NUMBER = Ioctl.CTL_CODE(FILE_DEVICE.SOFTRAID, 0x910, METHOD.BUFFERED, FILE.ANY_ACCESS);

		private struct DISK_NUMBER
		{
			public int DiskNumber;
		}

		private struct RAID_SET_NUMBER
		{
			public int RaidSetNumber;
		}

		public static IEnumerable<DISK_EXTENT> GetMemberExtentsFromRaidNumber(int raidSetNumber)
		{
			return GetMemberExtents(
				raidSetNumber,
				IOCTL_SOFTRAID_GET_RAID_EXTENTS_FROM_RAID_NUMBER);
		}

		public static IEnumerable<DISK_EXTENT> GetMemberExtentsFromDiskNumber(int diskNumber)
		{
			return GetMemberExtents(
				diskNumber,
				IOCTL_SOFTRAID_GET_RAID_EXTENTS_FROM_DISK_NUMBER);
		}

		/// <summary>
		/// An iterator, so the device opens only when enumeration starts, and the handles and
		/// buffers are released when enumeration ends or the enumerator is disposed. If the open or
		/// the request fails, the sequence is empty.
		/// </summary>
		private static IEnumerable<DISK_EXTENT> GetMemberExtents(int number, int ioctl)
		{
			if (NativeFile.TryOpenDevice(@"\\.\SoftRAID", NativeFile.DeviceAccessFlags.ListDirectory | NativeFile.DeviceAccessFlags.Read | NativeFile.DeviceAccessFlags.Write) is NativeFile raidDriverFile)
			using (raidDriverFile)
			using (var inputBuffer = HGlobal.Alloc(sizeof(int)))
			{
				Marshal.WriteInt32(inputBuffer.Handle, number);

				// Room for the header plus 256 extents; with 24-byte extents, that is the header
				// size plus 6144 bytes.
				var outputBufferSize = Marshal.SizeOf(typeof(VOLUME_DISK_EXTENTS)) + (256 * Marshal.SizeOf(typeof(DISK_EXTENT)));

				using (var outputBuffer = HGlobal.Alloc(outputBufferSize))
				{
					if (raidDriverFile.TryDeviceIoControl(ioctl, inputBuffer, outputBuffer))
					{
						var bufferPtr = outputBuffer.Handle;

						var volumeDiskExtents = (VOLUME_DISK_EXTENTS)Marshal.PtrToStructure(bufferPtr, typeof(VOLUME_DISK_EXTENTS));
						var diskExtentPtr = IntPtr.Add(bufferPtr, Marshal.SizeOf(typeof(VOLUME_DISK_EXTENTS)));

						for (int extentIndex = 0; extentIndex < volumeDiskExtents.NumberOfDiskExtents; extentIndex++)
						{
							var diskExtent = (DISK_EXTENT)Marshal.PtrToStructure(diskExtentPtr, typeof(DISK_EXTENT));

							// Zero-length extents are skipped, but the pointer still advances past
							// them.
							if (diskExtent.ExtentLength != 0)
							{
								yield return diskExtent;
							}

							diskExtentPtr = IntPtr.Add(diskExtentPtr, Marshal.SizeOf(typeof(DISK_EXTENT)));
						}
					}
				}
			}
			
		}

		public static int? TryGetRaidSetNumberFromVirtualDiskNumber(int virtualDiskNumber)
		{
			using (var raidDriverFile = NativeFile.OpenDevice(@"\\.\SoftRAID"))
			{
				var input = new DISK_NUMBER { DiskNumber = virtualDiskNumber };
				var output = raidDriverFile.DeviceIoControl<DISK_NUMBER, RAID_SET_NUMBER>(SOFTRAID_IOCTL_TRY_GET_RAID_SET_NUMBER, input);

				// A reply of -1 becomes null; any other value is returned as the set number.
				return output.RaidSetNumber != -1 ? output.RaidSetNumber : default(int?);
			}
		}
	}
}
