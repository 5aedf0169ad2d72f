/*
 * The provider's work on a stand-in machine with the shipped catalog: recognising the products
 * present, arrivals, ports, departures, companion hubs, containing ports and Dispose. Each machine
 * starts with at least one product, whose arrival tells that the background scan has run.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using DaldeNor;
using IXDEFEN.Devices;
using StandIns;
using Xunit;

namespace DaldeNor.Tests
{
	public class DaldeNorProviderTests : IDisposable
	{
		private const string HubInterface = "#{f18a0e88-c30c-11d0-8815-00a0c906bed8}";
		private const string HubID = @"USB\VID_1D5C&PID_5411";
		private const string Revision1 = HubID + "&REV_0100";
		private const string Revision2 = HubID + "&REV_0200";

		private readonly StandInMachine _machine = new StandInMachine();
		private readonly StandInDevice _slot1C = Device(@"PCI\VEN_8086&DEV_A110\1", DeviceClasses.GUID_DEVCLASS_SYSTEM, "PCIROOT(0)#PCI(1C00)");
		private readonly StandInDevice _slot1D = Device(@"PCI\VEN_8086&DEV_A111\1", DeviceClasses.GUID_DEVCLASS_SYSTEM, "PCIROOT(0)#PCI(1D00)");
		private readonly StandInDevice _usbRootHub = Device(@"USB\ROOT_HUB30\1", DeviceClasses.GUID_DEVCLASS_USB);
		private readonly List<string> _events = new List<string>();
		private readonly List<IDisposable> _disposables = new List<IDisposable>();
		private DaldeNorProvider _provider;

		public DaldeNorProviderTests()
		{
			_machine.Plug(_machine.Root, Device(@"ACPI\PNP0A08\0", DeviceClasses.GUID_DEVCLASS_SYSTEM, "PCIROOT(0)").Add(
				_slot1C,
				_slot1D,
				Device(@"PCI\VEN_8086&DEV_A36D\1", DeviceClasses.GUID_DEVCLASS_USB).Add(_usbRootHub)));
		}

		public void Dispose()
		{
			_provider?.Dispose();
			_disposables.ForEach(disposable => disposable.Dispose());
		}

		private static StandInDevice Device(string instanceID, Guid classGuid, string locationPath = null)
		{
			var device = new StandInDevice(instanceID, classGuid) { HardwareIDs = new[] { instanceID.Substring(0, instanceID.LastIndexOf('\\')) } };
			if (locationPath != null)
				device.Properties[PropertyKeys.DEVPKEY_Device_LocationPaths] = new[] { locationPath };
			return device;
		}

		private static StandInDevice Disk()
		{
			var disk = Device(@"SCSI\DISK&VEN_IXDEFEN\1", DeviceClasses.GUID_DEVCLASS_DISKDRIVE);
			disk.Properties[PropertyKeys.DEVPKEY_Device_LocationInfo] = "Bus Number 0, Target Id 1, LUN 0";
			return disk;
		}

		private static StandInDevice Dock(params StandInDevice[] disks)
		{
			var dock = Device(@"PCI\VEN_1D5C&DEV_7100\1", DeviceClasses.GUID_DEVCLASS_SYSTEM, "PCIROOT(0)#PCI(1C00)#PCI(0000)");
			dock.Properties[PropertyKeys.DEVPKEY_Device_InLocalMachineContainer] = false;
			return dock.Add(
				Device(@"PCI\VEN_1D5C&DEV_7101\1", DeviceClasses.GUID_DEVCLASS_USB).Add(Device(@"USB\ROOT_HUB30\2", DeviceClasses.GUID_DEVCLASS_USB)),
				Device(@"PCI\VEN_1D5C&DEV_7102\1", DeviceClasses.GUID_DEVCLASS_SCSIADAPTER).Add(disks));
		}

		private static StandInDevice Raid()
		{
			return Device(@"PCI\VEN_1D5C&DEV_5200\1", DeviceClasses.GUID_DEVCLASS_SYSTEM, "PCIROOT(0)#PCI(1D00)#PCI(0000)")
				.Add(Device(@"PCI\VEN_1D5C&DEV_5201\1", DeviceClasses.GUID_DEVCLASS_SCSIADAPTER));
		}

		/// <summary>
		/// A USB hub; with a hub interface, a stand-in hub answers at its path and lists the given
		/// companion hubs on port 1.
		/// </summary>
		private StandInDevice Hub(string instance, byte[] location, string[] hardwareIDs, bool hasInterface, params string[] companions)
		{
			var hub = new StandInDevice(HubID + @"\" + instance, DeviceClasses.GUID_DEVCLASS_USB)
			{
				HardwareIDs = hardwareIDs,
				PhysicalDeviceLocation = location,
			};
			if (hasInterface)
			{
				var path = @"\\?\USB#VID_1D5C&PID_5411#" + instance + HubInterface;
				hub.Interfaces[DeviceInterfaceClasses.GUID_DEVINTERFACE_USB_HUB] = path;
				var hubFile = new StandInUsbHub(path, 4);
				foreach (var companion in companions)
					hubFile.AddCompanion(1, 1, companion);
				_disposables.Add(hubFile);
			}
			return hub;
		}

		/// <summary>
		/// The background scan raises the first arrival while it holds the provider's lock, and
		/// reading Devices then waits for the scan to end.
		/// </summary>
		private void Start()
		{
			var scanned = new ManualResetEventSlim();
			_provider = new DaldeNorProvider(_machine);
			_provider.DeviceArrived += (sender, e) => { lock (_events) _events.Add("+" + e.Device.Type); scanned.Set(); };
			_provider.DeviceDeparted += (sender, e) => { lock (_events) _events.Add("-" + e.Device.Type); };
			_provider.StartWatchingForChanges();
			Assert.True(scanned.Wait(TimeSpan.FromSeconds(30)));
			Assert.NotEmpty(_provider.Devices);
		}

		private IIxdefenDevice Product(string type)
		{
			return _provider.Devices.SingleOrDefault(device => device.Type == type);
		}

		private IPort Port(string name)
		{
			return Product("Dock").Ports.Single(port => port.Name == name);
		}

		[Fact]
		public void PresentProductsAreRecognisedWithTheirPortsAndTags()
		{
			var disk = Disk();
			_slot1C.Add(Dock(disk));
			_slot1D.Add(Raid());
			_usbRootHub.Add(Hub("A1", null, new[] { Revision1, HubID }, false));

			Start();

			Assert.Equal(new[] { "+Dock", "+Hub", "+StorageController" }, _events.OrderBy(e => e));
			Assert.Equal(new[] { "thunderbolt", "dock" }, Product("Dock").Tags);
			Assert.Equal("IXDEFEN Fictional Onboard RAID", Product("StorageController").Name);
			Assert.Equal(new[] { "usb" }, Product("Hub").Tags);
			Assert.Equal(new[] { ("Drive Bay", PortType.Internal, (IDevice)disk), ("Thunderbolt Out", PortType.External, null) },
				Product("Dock").Ports.Select(port => (port.Name, port.PortType, port.CurrentDevice)));
		}

		[Fact]
		public void ProductStartedLaterArrivesOnceAndDeviceStartedLaterLandsOnItsPort()
		{
			_slot1D.Add(Raid());
			Start();
			var dock = Dock();
			_machine.Plug(_slot1C, dock);
			var changes = new List<string>();
			Port("Drive Bay").PropertyChanged += (sender, e) => changes.Add(e.PropertyName);

			var disk = Disk();
			_machine.Plug(dock.Children.Last() as StandInDevice, disk);

			Assert.Equal(new[] { "+StorageController", "+Dock" }, _events);
			Assert.Same(disk, Port("Drive Bay").CurrentDevice);
			Assert.Equal(new[] { "CurrentDevice" }, changes);
		}

		[Fact]
		public void UnpluggingClearsThePortAndAProductLeftWithNoRootsDeparts()
		{
			var disk = Disk();
			var dock = Dock(disk);
			_slot1C.Add(dock);
			Start();
			var port = Port("Drive Bay");

			_machine.Unplug(disk);
			Assert.Null(port.CurrentDevice);
			Assert.Equal(new[] { "+Dock" }, _events);

			_machine.Unplug(dock);
			Assert.Equal(new[] { "+Dock", "-Dock" }, _events);
			Assert.Empty(_provider.Devices);
		}

		[Fact]
		public void UsbProductJoinsItsCompanionHubsByLocationAndByCompanionPath()
		{
			var location = new byte[] { 1, 2, 3, 4 };
			var first = Hub("A1", location, new[] { Revision1, HubID }, true, @"USB#VID_1D5C&PID_5411#C3" + HubInterface);
			_usbRootHub.Add(first);
			Start();

			var sameLocation = Hub("B2", location, new[] { Revision2, HubID }, false);
			_machine.Plug(_usbRootHub, sameLocation);
			var companion = Hub("C3", null, new[] { Revision2, HubID }, true);
			_machine.Plug(_usbRootHub, companion);

			Assert.Equal(new[] { "+Hub" }, _events);
			Assert.Equal(new IDevice[] { first, sameLocation, companion }, Product("Hub").RootDevices);
		}

		[Fact]
		public void AssociationRefusesMassStorageDevicesSharingNoHardwareIDAndUnlistedHubs()
		{
			var location = new byte[] { 1, 2, 3, 4 };
			var first = Hub("A1", location, new[] { Revision1, HubID }, true);
			_usbRootHub.Add(first);
			Start();

			var massStorage = Hub("M1", location, new[] { Revision1 }, false);
			massStorage.CompatibleHardwareIDs = new[] { @"USB\Class_08&SubClass_06&Prot_50", @"USB\Class_08" };
			_machine.Plug(_usbRootHub, massStorage);
			_machine.Plug(_usbRootHub, Hub("O1", location, new[] { @"USB\VID_2109&PID_0817" }, false));
			_machine.Plug(_usbRootHub, Hub("N1", null, new[] { Revision1 }, false));
			_machine.Plug(_usbRootHub, Hub("U1", null, new[] { Revision1 }, true));

			Assert.Equal(new IDevice[] { first }, Product("Hub").RootDevices);
		}

		[Fact]
		public void ContainingPortIsThePortHoldingTheDeviceOrAnAncestor()
		{
			var dock = Dock();
			_slot1C.Add(dock);
			Start();
			var ssd = Device(@"PCI\VEN_1D5C&DEV_7104\1", DeviceClasses.GUID_DEVCLASS_SCSIADAPTER);

			_machine.Plug(dock, Device(@"PCI\VEN_1D5C&DEV_7103\1", DeviceClasses.GUID_DEVCLASS_SYSTEM, "PCIROOT(0)#PCI(1C00)#PCI(0000)#PCI(0200)").Add(ssd));

			Assert.Same(Port("Thunderbolt Out"), _provider.TryGetContainingPort(ssd, PortType.External));
			Assert.Null(_provider.TryGetContainingPort(ssd, PortType.Internal));
		}

		[Fact]
		public void DisposedProviderRaisesNoEvents()
		{
			var raid = Raid();
			_slot1D.Add(raid);
			Start();

			_provider.Dispose();
			_machine.Plug(_slot1C, Dock());
			_machine.Unplug(raid);

			Assert.Equal(new[] { "+StorageController" }, _events);
		}
	}
}
