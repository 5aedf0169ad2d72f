/*
 * Small working replacement for the maker's IXDEFEN.Devices library: the Windows device setup
 * class and device interface class GUIDs that DaldeNor compares against, with their Windows
 * values.
 */
using System;

namespace IXDEFEN.Devices
{
	public static class DeviceClasses
	{
		public static readonly Guid GUID_DEVCLASS_SYSTEM = new Guid("4d36e97d-e325-11ce-bfc1-08002be10318");
		public static readonly Guid GUID_DEVCLASS_USB = new Guid("36fc9e60-c465-11cf-8056-444553540000");
		public static readonly Guid GUID_DEVCLASS_USBDEVICE = new Guid("88bae032-5a81-49f0-bc3d-a4ff138216d6");
		public static readonly Guid GUID_DEVCLASS_SCSIADAPTER = new Guid("4d36e97b-e325-11ce-bfc1-08002be10318");
		public static readonly Guid GUID_DEVCLASS_HDC = new Guid("4d36e96a-e325-11ce-bfc1-08002be10318");
		public static readonly Guid GUID_DEVCLASS_DISKDRIVE = new Guid("4d36e967-e325-11ce-bfc1-08002be10318");
		public static readonly Guid GUID_DEVCLASS_MEDIA = new Guid("4d36e96c-e325-11ce-bfc1-08002be10318");
		public static readonly Guid GUID_DEVCLASS_NET = new Guid("4d36e972-e325-11ce-bfc1-08002be10318");
	}

	public static class DeviceInterfaceClasses
	{
		public static readonly Guid GUID_DEVINTERFACE_USB_HUB = new Guid("f18a0e88-c30c-11d0-8815-00a0c906bed8");
	}
}
