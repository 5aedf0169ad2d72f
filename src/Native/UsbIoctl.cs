/*
 * Native definitions for USB hub queries: the two control codes used to read hub information and
 * port connector properties, the function numbers they are built from, and byte-exact layouts of
 * the USB 2.0 and 3.0 hub descriptors. The codes are built once in static fields with the buffered
 * method, so one buffer can carry a request in and its answer out.
 */
using System.Runtime.InteropServices;
using IXDEFEN.Devices;
using IXDEFEN.NativeIO;

namespace DaldeNor.Native
{
	internal static class IoctlUsb
	{
		/// <summary>
		/// Combines the USB device type, function number 278, the buffered method and any access
		/// into one control code. GET_HUB_INFORMATION_EX on the next line does the same with 277.
		/// </summary>
		public static readonly int GET_PORT_CONNECTOR_PROPERTIES = Ioctl.CTL_CODE(FILE_DEVICE.USB, (int)USB.GET_PORT_CONNECTOR_PROPERTIES, METHOD.BUFFERED, FILE.ANY_ACCESS);
		public static readonly int GET_HUB_INFORMATION_EX = Ioctl.CTL_CODE(FILE_DEVICE.USB, (int)USB.GET_HUB_INFORMATION_EX, METHOD.BUFFERED, FILE.ANY_ACCESS);

		/// <summary>
		/// Function numbers for USB hub requests, as passed to CTL_CODE. The gaps, such as 265 to
		/// 270 and 280, are left unnamed.
		/// </summary>
		private enum USB
		{
			GET_NODE_INFORMATION = 258,
			GET_NODE_CONNECTION_INFORMATION = 259,
			GET_DESCRIPTOR_FROM_NODE_CONNECTION = 260,
			GET_NODE_CONNECTION_NAME = 261,
			DIAG_IGNORE_HUBS_ON = 262,
			DIAG_IGNORE_HUBS_OFF = 263,
			GET_NODE_CONNECTION_DRIVERKEY_NAME = 264,
			GET_HUB_CAPABILITIES = 271,
			GET_NODE_CONNECTION_ATTRIBUTES = 272,
			HUB_CYCLE_PORT = 273,
			GET_NODE_CONNECTION_INFORMATION_EX = 274,
			RESET_HUB = 275,
			GET_HUB_CAPABILITIES_EX = 276,
			GET_HUB_INFORMATION_EX = 277,
			GET_PORT_CONNECTOR_PROPERTIES = 278,
			GET_NODE_CONNECTION_INFORMATION_EX_V2 = 279,
			GET_TRANSPORT_CHARACTERISTICS = 281,
			REGISTER_FOR_TRANSPORT_CHARACTERISTICS_CHANGE = 282,
			NOTIFY_ON_TRANSPORT_CHARACTERISTICS_CHANGE = 283,
			UNREGISTER_FOR_TRANSPORT_CHARACTERISTICS_CHANGE = 284,
			START_TRACKING_FOR_TIME_SYNC = 285,
			GET_FRAME_NUMBER_AND_QPC_FOR_TIME_SYNC = 286,
			STOP_TRACKING_FOR_TIME_SYNC = 287,
			GET_DEVICE_CHARACTERISTICS = 288,
		}
	}

	/// <summary>
	/// Pack = 1 removes padding, so wHubCharacteristics sits at offset 3 instead of 4. The whole
	/// structure is 71 bytes: five single bytes, one short and 64 mask bytes.
	/// </summary>
	[StructLayout(LayoutKind.Sequential, Pack = 1)]
	internal struct USB_HUB_DESCRIPTOR
	{
		public byte bDescriptorLength;

		public byte bDescriptorType;

		public byte bNumberOfPorts;

		public short wHubCharacteristics;

		public byte bPowerOnToPowerGood;

		public byte bHubControlCurrent;

		/// <summary>
		/// These bytes give fixed room for the descriptor's variable-length trailing bitmaps, which
		/// use one bit per port. Field order must not change, because the layout is read byte for
		/// byte.
		/// </summary>
		public byte bRemoveAndPowerMask0;

		public byte bRemoveAndPowerMask1;

		public byte bRemoveAndPowerMask2;

		public byte bRemoveAndPowerMask3;

		public byte bRemoveAndPowerMask4;

		public byte bRemoveAndPowerMask5;

		public byte bRemoveAndPowerMask6;

		public byte bRemoveAndPowerMask7;

		public byte bRemoveAndPowerMask8;

		public byte bRemoveAndPowerMask9;

		public byte bRemoveAndPowerMask10;

		public byte bRemoveAndPowerMask11;

		public byte bRemoveAndPowerMask12;

		public byte bRemoveAndPowerMask13;

		public byte bRemoveAndPowerMask14;

		public byte bRemoveAndPowerMask15;

		public byte bRemoveAndPowerMask16;

		public byte bRemoveAndPowerMask17;

		public byte bRemoveAndPowerMask18;

		public byte bRemoveAndPowerMask19;

		public byte bRemoveAndPowerMask20;

		public byte bRemoveAndPowerMask21;

		public byte bRemoveAndPowerMask22;

		public byte bRemoveAndPowerMask23;

		public byte bRemoveAndPowerMask24;

		public byte bRemoveAndPowerMask25;

		public byte bRemoveAndPowerMask26;

		public byte bRemoveAndPowerMask27;

		public byte bRemoveAndPowerMask28;

		public byte bRemoveAndPowerMask29;

		public byte bRemoveAndPowerMask30;

		public byte bRemoveAndPowerMask31;

		public byte bRemoveAndPowerMask32;

		public byte bRemoveAndPowerMask33;

		public byte bRemoveAndPowerMask34;

		public byte bRemoveAndPowerMask35;

		public byte bRemoveAndPowerMask36;

		public byte bRemoveAndPowerMask37;

		public byte bRemoveAndPowerMask38;

		public byte bRemoveAndPowerMask39;

		public byte bRemoveAndPowerMask40;

		public byte bRemoveAndPowerMask41;

		public byte bRemoveAndPowerMask42;

		public byte bRemoveAndPowerMask43;

		public byte bRemoveAndPowerMask44;

		public byte bRemoveAndPowerMask45;

		public byte bRemoveAndPowerMask46;

		public byte bRemoveAndPowerMask47;

		public byte bRemoveAndPowerMask48;

		public byte bRemoveAndPowerMask49;

		public byte bRemoveAndPowerMask50;

		public byte bRemoveAndPowerMask51;

		public byte bRemoveAndPowerMask52;

		public byte bRemoveAndPowerMask53;

		public byte bRemoveAndPowerMask54;

		public byte bRemoveAndPowerMask55;

		public byte bRemoveAndPowerMask56;

		public byte bRemoveAndPowerMask57;

		public byte bRemoveAndPowerMask58;

		public byte bRemoveAndPowerMask59;

		public byte bRemoveAndPowerMask60;

		public byte bRemoveAndPowerMask61;

		public byte bRemoveAndPowerMask62;

		public byte bRemoveAndPowerMask63;
	}

	/// <summary>
	/// This USB 3.0 form is 12 bytes with Pack = 1. wHubDelay lands at offset 8 and DeviceRemovable
	/// at offset 10, a two-byte bitmap rather than the variable masks above.
	/// </summary>
	[StructLayout(LayoutKind.Sequential, Pack = 1)]
	internal struct USB_30_HUB_DESCRIPTOR
	{
		public byte bLength;

		public byte bDescriptorType;

		public byte bNumberOfPorts;

		public short wHubCharacteristics;

		public byte bPowerOnToPowerGood;

		public byte bHubControlCurrent;

		public byte bHubHdrDecLat;

		public short wHubDelay;

		public short DeviceRemovable;
	}

}
