/*
 * The library's start: builds a small stand-in machine, a PCI root port holding a dock of the
 * catalog with a disk in its drive bay, and a SoftRAID array; watches it with DaldeNorProvider;
 * plugs a device into the dock's Thunderbolt port, asks which port holds a device below it,
 * unplugs the dock, asks the driver for the array's extents and disposes the provider. Everything
 * it prints is what the library computed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DaldeNor;
using IXDEFEN.Devices;
using StandIns;

namespace DaldeNor.Example
{
	internal static class Program
	{
		private static StandInDevice Device(string instanceID, Guid classGuid, string friendlyName, string locationPath = null)
		{
			var device = new StandInDevice(instanceID, classGuid)
			{
				FriendlyName = friendlyName,
				HardwareIDs = new[] { instanceID.Substring(0, instanceID.LastIndexOf('\\')) },
			};
			if (locationPath != null)
				device.Properties[PropertyKeys.DEVPKEY_Device_LocationPaths] = new[] { locationPath };
			return device;
		}

		private static void Print(IEnumerable<IIxdefenDevice> devices)
		{
			foreach (var device in devices)
			{
				Console.WriteLine($"  {device.Type} \"{device.Name}\", tags: {string.Join(", ", device.Tags)}");
				foreach (var port in device.Ports)
				{
					Console.WriteLine($"    port {port.Name} ({port.PortType}): {port.CurrentDevice?.ToString() ?? "empty"}");
				}
			}
		}

		private static void Main()
		{
			var system = DeviceClasses.GUID_DEVCLASS_SYSTEM;
			var usb = DeviceClasses.GUID_DEVCLASS_USB;
			var storageController = DeviceClasses.GUID_DEVCLASS_SCSIADAPTER;

			var disk = Device(@"SCSI\DISK&VEN_IXDEFEN&PROD_BAY_SSD\1", DeviceClasses.GUID_DEVCLASS_DISKDRIVE, "IXDEFEN Bay SSD");
			disk.Properties[PropertyKeys.DEVPKEY_Device_LocationInfo] = "Bus Number 0, Target Id 1, LUN 0";
			var dock = Device(@"PCI\VEN_1D5C&DEV_7100\1", system, "IXDEFEN dock upstream port", "PCIROOT(0)#PCI(1C00)#PCI(0000)");
			dock.Properties[PropertyKeys.DEVPKEY_Device_InLocalMachineContainer] = false;
			dock.Add(
				Device(@"PCI\VEN_1D5C&DEV_7101\1", usb, "IXDEFEN dock USB controller").Add(Device(@"USB\ROOT_HUB30\2", usb, "USB Root Hub (USB 3.0)")),
				Device(@"PCI\VEN_1D5C&DEV_7102\1", storageController, "IXDEFEN dock storage controller").Add(disk));
			var machine = new StandInMachine();
			machine.Plug(machine.Root, Device(@"ACPI\PNP0A08\0", system, "PCI Express Root Complex", "PCIROOT(0)").Add(
				Device(@"PCI\VEN_8086&DEV_A110\1", system, "PCI Express Root Port", "PCIROOT(0)#PCI(1C00)").Add(dock)));

			using (var softRAID = new StandInSoftRAID())
			{
				softRAID.AddArray(1, 5, (2, 1048576, 500105216000), (3, 1048576, 500105216000));

				var provider = new DaldeNorProvider(machine);
				provider.DeviceArrived += (sender, e) =>
				{
					Console.WriteLine($"Arrived: {e.Device.Name}");
					foreach (var port in e.Device.Ports)
					{
						port.PropertyChanged += (portSender, change) => Console.WriteLine($"Port {port.Name} now holds: {port.CurrentDevice?.ToString() ?? "nothing"}");
					}
				};
				provider.DeviceDeparted += (sender, e) => Console.WriteLine($"Departed: {e.Device.Name}");
				provider.StartWatchingForChanges();

				var devices = provider.Devices;
				Console.WriteLine("Products present:");
				Print(devices);

				Console.WriteLine("Plugging an NVMe enclosure into the dock's Thunderbolt port");
				var ssd = Device(@"PCI\VEN_1D5C&DEV_7104\1", storageController, "IXDEFEN NVMe enclosure controller");
				machine.Plug(dock, Device(@"PCI\VEN_1D5C&DEV_7103\1", system, "IXDEFEN dock downstream port", "PCIROOT(0)#PCI(1C00)#PCI(0000)#PCI(0200)").Add(ssd));
				var containingPort = provider.TryGetContainingPort(ssd, PortType.External);
				Console.WriteLine($"{ssd} is below port {containingPort?.Name ?? "none"} of {containingPort?.Container.Name ?? "no product"}");

				Console.WriteLine("Unplugging the dock");
				machine.Unplug(dock);
				Console.WriteLine($"Products present: {provider.Devices.Count()}");

				Console.WriteLine("SoftRAID array 1 extents:");
				foreach (var extent in SoftRAIDDriver.GetMemberExtentsFromRaidNumber(1))
				{
					Console.WriteLine($"  disk {extent.DiskNumber}, offset {extent.StartingOffset}, length {extent.ExtentLength}");
				}
				Console.WriteLine($"Virtual disk 5 belongs to array {SoftRAIDDriver.TryGetRaidSetNumberFromVirtualDiskNumber(5)}");

				provider.Dispose();
				Console.WriteLine("Provider disposed; plugging the dock in again");
				machine.Plug(machine.Root, dock);
			}
		}
	}
}
