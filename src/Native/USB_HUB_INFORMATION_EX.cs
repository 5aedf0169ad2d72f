/*
 * A hub's type and highest port number, followed by its USB 2.0 or USB 3.0 hub descriptor, which
 * share one place. Pack = 1 as in the Windows header: the descriptor starts at offset 6, for 77
 * bytes in total.
 */
using System.Runtime.InteropServices;

namespace DaldeNor.Native
{
	[StructLayout(LayoutKind.Explicit, Pack = 1)]
	internal struct USB_HUB_INFORMATION_EX
	{
		[FieldOffset(0)]
		public int HubType;

		[FieldOffset(4)]
		public short HighestPortNumber;

		[FieldOffset(6)]
		public USB_HUB_DESCRIPTOR UsbHubDescriptor;

		[FieldOffset(6)]
		public USB_30_HUB_DESCRIPTOR Usb30HubDescriptor;
	}
}
