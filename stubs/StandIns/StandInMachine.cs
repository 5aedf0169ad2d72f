/*
 * Plain stand-in for a Windows machine's device tree: a class-less root node, as the real tree
 * has, under which devices are plugged and unplugged. It is the IDeviceProvider handed to
 * DaldeNorProvider, and it announces each change to every live DeviceNotifications: starts parent
 * first once the subtree is in the tree, removals children first once it has left the tree.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using IXDEFEN.Devices;

namespace StandIns
{
	public class StandInMachine : IDeviceProvider
	{
		public StandInDevice Root { get; } = new StandInDevice(@"HTREE\ROOT\0", null);

		public IEnumerable<IDevice> GetMembersOfClass(Guid classGuid)
		{
			return Root.SelfAndDescendants().Where(device => classGuid.Equals(device.Class?.ClassGuid)).ToArray();
		}

		public void Plug(StandInDevice parent, StandInDevice device)
		{
			parent.Add(device);
			foreach (var started in device.SelfAndDescendants().ToArray())
			{
				DeviceNotifications.Announce(started, true);
			}
		}

		public void Unplug(StandInDevice device)
		{
			var removed = device.SelfAndDescendants().Reverse().ToArray();
			((StandInDevice)device.Parent).Remove(device);
			foreach (var gone in removed)
			{
				DeviceNotifications.Announce(gone, false);
			}
		}
	}
}
