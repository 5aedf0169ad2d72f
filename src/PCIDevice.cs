/*
 * A PCI-type product that accepts no associated devices, so its only root is the matched device.
 */
using IXDEFEN.Devices;
using System.Xml.Linq;

namespace DaldeNor
{
	class PCIDevice : IxdefenDevice
	{
		public PCIDevice(XElement deviceElement, IDevice initialDevice) : base(deviceElement, initialDevice)
		{
		}

		protected override bool IsAssociatedDevice(IDevice maybeAssociatedDevice)
		{
			return false;
		}
	}
}
