/*
 * Small working replacement for the maker's IXDEFEN.Devices library: queries over the device
 * tree, walked through Children and Parent. Descendants are searched depth first, in child order.
 */
using System;
using System.Linq;

namespace IXDEFEN.Devices
{
	public static class DeviceTree
	{
		public static IDevice Child(this IDevice device, Func<IDevice, bool> predicate)
		{
			return device.Children.FirstOrDefault(predicate);
		}

		public static bool HasChild(this IDevice device, Func<IDevice, bool> predicate)
		{
			return device.Child(predicate) != null;
		}

		public static IDevice Descendent(this IDevice device, Func<IDevice, bool> predicate)
		{
			foreach (var child in device.Children)
			{
				if (predicate(child))
				{
					return child;
				}
				var descendent = child.Descendent(predicate);
				if (descendent != null)
				{
					return descendent;
				}
			}
			return null;
		}

		public static bool HasDescendent(this IDevice device, Func<IDevice, bool> predicate)
		{
			return device.Descendent(predicate) != null;
		}

		public static bool IsSelfOrAncestorOf(this IDevice device, IDevice other)
		{
			for (var current = other; current != null; current = current.Parent)
			{
				if (device.Equals(current))
				{
					return true;
				}
			}
			return false;
		}
	}
}
