/*
 * Small working replacement for the maker's IXDEFEN.Devices library, which no registry serves:
 * one node of the Windows device tree, with its class, IDs, properties, capabilities, location
 * and interfaces, and the provider that lists the members of a class. Only the members that
 * DaldeNor calls are here.
 */
using System;
using System.Collections.Generic;

namespace IXDEFEN.Devices
{
	public interface IDevice
	{
		string InstanceID { get; }
		string FriendlyName { get; }

		/// <summary>
		/// Null for a device without a setup class.
		/// </summary>
		DeviceClass Class { get; }
		IDevice Parent { get; }
		IEnumerable<IDevice> Children { get; }
		string[] HardwareIDs { get; }
		string[] CompatibleHardwareIDs { get; }
		DeviceProperties Properties { get; }
		DeviceCapabilities Capabilities { get; }
		byte[] PhysicalDeviceLocation { get; }
		bool TryGetInterface(Guid interfaceClassGuid, out DeviceInterface deviceInterface);
	}

	public class DeviceClass
	{
		public DeviceClass(Guid classGuid)
		{
			ClassGuid = classGuid;
		}

		public Guid ClassGuid { get; }
	}

	public class DeviceInterface
	{
		public DeviceInterface(string filePath)
		{
			FilePath = filePath;
		}

		/// <summary>
		/// The symbolic link name that opens the interface, for example \\?\USB#...#{guid}.
		/// </summary>
		public string FilePath { get; }
	}

	/// <summary>
	/// The Windows CM_DEVCAP bits.
	/// </summary>
	[Flags]
	public enum DeviceCapabilities
	{
		Removable = 0x4
	}

	public interface IDeviceProvider
	{
		IEnumerable<IDevice> GetMembersOfClass(Guid classGuid);
	}
}
