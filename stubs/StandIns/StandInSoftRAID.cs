/*
 * Plain stand-in for the SoftRAID driver's control device, attached under \\.\SoftRAID while it
 * lives. It holds the arrays its creator adds and answers the driver's three control codes: an
 * array's member extents by set number or by member disk number, in the Windows
 * VOLUME_DISK_EXTENTS layout (the count, then 24-byte DISK_EXTENTs from offset 8), refusing when
 * no array fits; and the set number of a virtual disk, -1 for none.
 */
using System;
using System.Buffers.Binary;
using System.Collections.Generic;
using System.Linq;
using IXDEFEN.NativeIO;

namespace StandIns
{
	public sealed class StandInSoftRAID : IDisposable
	{
		private const string ControlDevicePath = @"\\.\SoftRAID";

		private static readonly int GET_RAID_EXTENTS_FROM_DISK_NUMBER = Ioctl.CTL_CODE(FILE_DEVICE.SOFTRAID, 0x800, METHOD.BUFFERED, FILE.READ_ACCESS);
		private static readonly int GET_RAID_EXTENTS_FROM_RAID_NUMBER = Ioctl.CTL_CODE(FILE_DEVICE.SOFTRAID, 0x801, METHOD.BUFFERED, FILE.READ_ACCESS);
		private static readonly int TRY_GET_RAID_SET_NUMBER = Ioctl.CTL_CODE(FILE_DEVICE.SOFTRAID, 0x910, METHOD.BUFFERED, FILE.ANY_ACCESS);

		private readonly List<(int SetNumber, int VirtualDiskNumber, (int DiskNumber, long StartingOffset, long ExtentLength)[] Members)> _arrays
			= new List<(int, int, (int, long, long)[])>();

		public StandInSoftRAID()
		{
			DeviceFiles.Attach(ControlDevicePath, Answer);
		}

		public void AddArray(int setNumber, int virtualDiskNumber, params (int DiskNumber, long StartingOffset, long ExtentLength)[] members)
		{
			_arrays.Add((setNumber, virtualDiskNumber, members));
		}

		private byte[] Answer(int ioctl, byte[] request)
		{
			if (request.Length < sizeof(int))
				return null;
			var number = BinaryPrimitives.ReadInt32LittleEndian(request);
			if (ioctl == GET_RAID_EXTENTS_FROM_DISK_NUMBER)
				return Extents(_arrays.Where(array => array.Members.Any(member => member.DiskNumber == number)).Select(array => array.Members).FirstOrDefault());
			if (ioctl == GET_RAID_EXTENTS_FROM_RAID_NUMBER)
				return Extents(_arrays.Where(array => array.SetNumber == number).Select(array => array.Members).FirstOrDefault());
			if (ioctl == TRY_GET_RAID_SET_NUMBER)
			{
				var setNumber = _arrays.Where(array => array.VirtualDiskNumber == number).Select(array => array.SetNumber).DefaultIfEmpty(-1).First();
				var reply = new byte[sizeof(int)];
				BinaryPrimitives.WriteInt32LittleEndian(reply, setNumber);
				return reply;
			}
			return null;
		}

		private static byte[] Extents((int DiskNumber, long StartingOffset, long ExtentLength)[] members)
		{
			if (members == null)
				return null;
			var reply = new byte[8 + 24 * members.Length];
			BinaryPrimitives.WriteInt32LittleEndian(reply, members.Length);
			for (int index = 0; index < members.Length; index++)
			{
				var extent = reply.AsSpan(8 + 24 * index);
				BinaryPrimitives.WriteInt32LittleEndian(extent, members[index].DiskNumber);
				BinaryPrimitives.WriteInt64LittleEndian(extent.Slice(8), members[index].StartingOffset);
				BinaryPrimitives.WriteInt64LittleEndian(extent.Slice(16), members[index].ExtentLength);
			}
			return reply;
		}

		public void Dispose()
		{
			DeviceFiles.Detach(ControlDevicePath);
		}
	}
}
