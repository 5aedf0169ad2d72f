/*
 * A PCI-based device type that reports no associated devices: IsAssociatedDevice always answers
 * false.
 */
using System.Xml.Linq;
using IXDEFEN.Devices;

namespace DaldeNor
{
	internal class ThunderboltDevice : PCIDevice
	{
		public ThunderboltDevice(XElement deviceElement, IDevice initialDevice)
			: base(deviceElement, initialDevice)
		{
		}

		protected override bool IsAssociatedDevice(IDevice maybeAssociatedDevice)
		{
			return false;
		}
	}
}
