/*
 * A hub port's connector properties for one companion index: 16 bytes with Pack = 1. The driver
 * writes the companion hub's UTF-16 symbolic name right after them, so the buffer is larger than
 * the structure.
 */
using System.Runtime.InteropServices;

namespace DaldeNor.Native
{
	[StructLayout(LayoutKind.Sequential, Pack = 1)]
	internal struct USB_PORT_CONNECTOR_PROPERTIES
	{
		public int ConnectionIndex;

		public int ActualLength;

		public int UsbPortProperties;

		public short CompanionIndex;

		public short CompanionPortNumber;
	}
}
