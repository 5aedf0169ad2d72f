/*
 * Decides whether a Windows device belongs to a USB product whose root devices come from the base
 * class. IsAssociatedDevice filters candidates by USB class, by a hardware ID shared with a root
 * device and by a compatible ID that is not mass storage. It then accepts a candidate whose
 * physical location matches a root device's, or whose interface path is among the companion ports
 * of the root devices' hubs. UpdateCompanionInterfacePaths collects those paths by sending IOCTLs
 * to each hub, and it clears and refills one shared list on every call.
 */
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Xml.Linq;
using IXDEFEN.Devices;
using IXDEFEN.NativeIO;
using DaldeNor.Native;

namespace DaldeNor
{
	internal class USBDevice : IxdefenDevice
	{
		/// <summary>
		/// Only UpdateCompanionInterfacePaths clears and refills this list, so a path that appears
		/// on several hubs does no harm to the Contains lookup.
		/// </summary>
		private readonly List<string> _companionInterfacePaths = new List<string>();

		public USBDevice(XElement deviceElement, IDevice initialDevice)
			: base(deviceElement, initialDevice)
		{
		}

		private void UpdateCompanionInterfacePaths()
		{
			_companionInterfacePaths.Clear();

			foreach (var rootDevice in RootDevices)
			{
				if (rootDevice.TryGetInterface(DeviceInterfaceClasses.GUID_DEVINTERFACE_USB_HUB, out var usbHubInterface))
				{
					using (var hubFile = NativeFile.OpenDevice(usbHubInterface.FilePath))
					using (var buffer = HGlobal.Alloc(Marshal.SizeOf(typeof(USB_HUB_INFORMATION_EX))))
					{
						hubFile.DeviceIoControl(IoctlUsb.GET_HUB_INFORMATION_EX, buffer, buffer);

						var info = buffer.PtrToStructure<USB_HUB_INFORMATION_EX>();

						var numberOfPorts = info.HighestPortNumber;

						// The extra 1024 bytes hold the companion hub's UTF-16 symbolic name,
						// which the driver places right after the structure.
						using (var connectorBuffer = HGlobal.Alloc(Marshal.SizeOf(typeof(USB_PORT_CONNECTOR_PROPERTIES)) + 1024))
						{
							for (int connectionIndex = 1; connectionIndex <= numberOfPorts; connectionIndex++)
							{
								var connectorProperties = new USB_PORT_CONNECTOR_PROPERTIES
								{
									ConnectionIndex = connectionIndex,
									CompanionIndex = 0
								};

								connectorBuffer.StructureToPtr(connectorProperties);

								// Each pass asks for one companion index. If indexes 0 and 1
								// report nonzero companion ports and index 2 reports zero, two
								// paths are recorded before the loop moves to the next port.
								do
								{
									hubFile.DeviceIoControl(IoctlUsb.GET_PORT_CONNECTOR_PROPERTIES, connectorBuffer, connectorBuffer);

									connectorProperties = connectorBuffer.PtrToStructure<USB_PORT_CONNECTOR_PROPERTIES>();

									if (connectorProperties.CompanionPortNumber != 0)
									{
										var companionInterfacePath = Marshal.PtrToStringUni(connectorBuffer.Handle + Marshal.SizeOf(typeof(USB_PORT_CONNECTOR_PROPERTIES)));

										_companionInterfacePaths.Add(companionInterfacePath);

										// The structure is written back with the next index, so
										// the next call asks for the following companion.
										connectorProperties.CompanionIndex++;

										connectorBuffer.StructureToPtr(connectorProperties);
									}
								} while (connectorProperties.CompanionPortNumber != 0);
							}
						}
					}
				}
			}
		}

		protected override bool IsAssociatedDevice(IDevice maybeAssociatedDevice)
		{
			if (!DeviceClasses.GUID_DEVCLASS_USB.Equals(maybeAssociatedDevice.Class?.ClassGuid))
				return false;

			if (!RootDevices.Any(rootDevice => rootDevice.HardwareIDs.Intersect(maybeAssociatedDevice.HardwareIDs).Any()))
				return false;

			// Compatible class 08 is USB mass storage, so storage interfaces are rejected here.
			if (maybeAssociatedDevice.CompatibleHardwareIDs.Contains("USB\\Class_08"))
				return false;

			if ((maybeAssociatedDevice.PhysicalDeviceLocation != null) && RootDevices.Any(device => (device.PhysicalDeviceLocation != null) && device.PhysicalDeviceLocation.SequenceEqual(maybeAssociatedDevice.PhysicalDeviceLocation)))
				return true;

			// only hubs are associated devices by their companion path
			if (!maybeAssociatedDevice.TryGetInterface(DeviceInterfaceClasses.GUID_DEVINTERFACE_USB_HUB, out var maybeAssociatedDeviceInterface))
				return false;

			var maybeAssociatedDeviceInterfacePath = maybeAssociatedDeviceInterface.FilePath;

			if (maybeAssociatedDeviceInterfacePath.StartsWith(@"\\?\"))
			{
				maybeAssociatedDeviceInterfacePath = maybeAssociatedDeviceInterfacePath.Substring(@"\\?\".Length);
			}

			// Every call reopens and queries all root hubs.
			UpdateCompanionInterfacePaths();

			if (_companionInterfacePaths.Contains(maybeAssociatedDeviceInterfacePath))
			{
				return true;
			}

			return false;
		}
	}
}
