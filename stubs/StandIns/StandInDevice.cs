/*
 * Plain stand-in for one node of the Windows device tree: it holds the values its creator sets and
 * the children added under it. A StandInMachine plugs it, with its subtree, into the machine's
 * tree and unplugs it again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using IXDEFEN.Devices;

namespace StandIns
{
	public class StandInDevice : IDevice
	{
		private readonly List<StandInDevice> _children = new List<StandInDevice>();

		public StandInDevice(string instanceID, Guid? classGuid)
		{
			InstanceID = instanceID;
			Class = classGuid.HasValue ? new DeviceClass(classGuid.Value) : null;
		}

		public string InstanceID { get; }
		public string FriendlyName { get; set; }
		public DeviceClass Class { get; }
		public IDevice Parent { get; private set; }
		public string[] HardwareIDs { get; set; } = new string[0];
		public string[] CompatibleHardwareIDs { get; set; } = new string[0];
		public DeviceProperties Properties { get; } = new DeviceProperties();
		public DeviceCapabilities Capabilities { get; set; }
		public byte[] PhysicalDeviceLocation { get; set; }

		/// <summary>
		/// The file path of each device interface, by interface class.
		/// </summary>
		public Dictionary<Guid, string> Interfaces { get; } = new Dictionary<Guid, string>();

		public IEnumerable<IDevice> Children
		{
			get
			{
				lock (_children)
				{
					return _children.ToArray();
				}
			}
		}

		public bool TryGetInterface(Guid interfaceClassGuid, out DeviceInterface deviceInterface)
		{
			deviceInterface = Interfaces.TryGetValue(interfaceClassGuid, out var filePath) ? new DeviceInterface(filePath) : null;
			return deviceInterface != null;
		}

		/// <summary>
		/// Adds children before the device is plugged in; returns the device itself.
		/// </summary>
		public StandInDevice Add(params StandInDevice[] children)
		{
			foreach (var child in children)
			{
				lock (_children)
				{
					_children.Add(child);
				}
				child.Parent = this;
			}
			return this;
		}

		internal void Remove(StandInDevice child)
		{
			lock (_children)
			{
				_children.Remove(child);
			}
			child.Parent = null;
		}

		/// <summary>
		/// The device and everything below it, each parent before its children.
		/// </summary>
		internal IEnumerable<StandInDevice> SelfAndDescendants()
		{
			return new[] { this }.Concat(Children.Cast<StandInDevice>().SelectMany(child => child.SelfAndDescendants()));
		}

		public override string ToString()
		{
			return FriendlyName ?? InstanceID;
		}
	}
}
