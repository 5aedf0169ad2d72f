/*
 * DeviceRecognizer's rules on small inline catalogs, over a stand-in PCIe card whose storage
 * controller holds a disk and which has a USB controller beside it.
 */
using System;
using System.Xml.Linq;
using DaldeNor;
using IXDEFEN.Devices;
using StandIns;
using Xunit;

namespace DaldeNor.Tests
{
	public class DeviceRecognizerTests
	{
		private static readonly StandInDevice Card = MakeCard();

		/// <summary>
		/// Builds the tree root complex &gt; bridge &gt; card &gt; (storage controller &gt; disk,
		/// USB controller) and returns the card, so rules start at the card but can still reach its
		/// parent and ancestors.
		/// </summary>
		private static StandInDevice MakeCard()
		{
			// The card's InLocalMachineContainer is set to false so that a Self rule asking for
			// IsInLocalMachineContainer="false" can match.
			var card = new StandInDevice(@"PCI\VEN_1D5C&DEV_5200\1", DeviceClasses.GUID_DEVCLASS_SYSTEM)
			{
				HardwareIDs = new[] { @"PCI\VEN_1D5C&DEV_5200&SUBSYS_00011D5C" },
				Properties =
				{
					[PropertyKeys.DEVPKEY_Device_LocationPaths] = new[] { "PCIROOT(0)#PCI(1C00)#PCI(0000)" },
					[PropertyKeys.DEVPKEY_Device_InLocalMachineContainer] = false,
				},
			};
			// The controller's location path is the card's path plus "#PCI(0100)". The Child
			// ACPIPath case expects to match just that last segment.
			var controller = new StandInDevice(@"PCI\VEN_1D5C&DEV_5201\2", DeviceClasses.GUID_DEVCLASS_SCSIADAPTER)
			{
				HardwareIDs = new[] { @"PCI\VEN_1D5C&DEV_5201" },
				Properties = { [PropertyKeys.DEVPKEY_Device_LocationPaths] = new[] { "PCIROOT(0)#PCI(1C00)#PCI(0000)#PCI(0100)" } },
			};
			// This LocationInfo text is what a Target rule reads. "0, 1, 0" matches it, while "0,
			// 2, 0" does not.
			var disk = new StandInDevice(@"SCSI\DISK&VEN_IXDEFEN\3", DeviceClasses.GUID_DEVCLASS_DISKDRIVE)
			{
				Properties = { [PropertyKeys.DEVPKEY_Device_LocationInfo] = "Bus Number 0, Target Id 1, LUN 0" },
			};
			// The USB controller has no properties at all. Its IsInLocalMachineContainer and
			// ACPIPath cases are expected to fail rather than count an absent value as a match.
			var usb = new StandInDevice(@"PCI\VEN_1D5C&DEV_5202\4", DeviceClasses.GUID_DEVCLASS_USB);
			var bridge = new StandInDevice(@"PCI\VEN_8086&DEV_A110\5", DeviceClasses.GUID_DEVCLASS_SYSTEM)
			{
				Properties = { [PropertyKeys.DEVPKEY_Device_LocationPaths] = new[] { "PCIROOT(0)#PCI(1C00)" } },
			};
			// Gives the bridge a parent path. Trimming "PCIROOT(0)" from the bridge's path leaves
			// "#PCI(1C00)", which the card's ParentACPIPath case expects.
			var rootComplex = new StandInDevice(@"ACPI\PNP0A08\0", DeviceClasses.GUID_DEVCLASS_SYSTEM)
			{
				Properties = { [PropertyKeys.DEVPKEY_Device_LocationPaths] = new[] { "PCIROOT(0)" } },
			};
			// Add returns the device it was called on, so the whole tree nests in one expression.
			rootComplex.Add(bridge.Add(card.Add(controller.Add(disk), usb)));
			return card;
		}

		/// <summary>
		/// Wraps one rule in a catalog with a single product entry. It returns null when the card
		/// does not match.
		/// </summary>
		private static IxdefenDevice Recognize(string rule, string product = "PCIDevice")
		{
			var catalog = $"<Devices><{product} Type=\"Card\" Name=\"Test Card\"><Matching>{rule}</Matching></{product}></Devices>";
			return DeviceRecognizer.TryRecognize(XDocument.Parse(catalog), Card);
		}

		/// <summary>
		/// All needs every inner rule to match and Any needs at least one, so an empty Any fails. A
		/// rule nested under Child applies to that child, so the USB controller, a sibling of the
		/// storage controller, is not found under it. An unknown element fails.
		/// </summary>
		[Theory]
		[InlineData("<All><Self Class=\"System\" /><Any><Child HardwareID=\"DEV_9999\" /><Child Class=\"StorageController\"><Child Class=\"Disk\" /></Child></Any><Descendant Class=\"Disk\" /></All>", true)]
		[InlineData("<All><Self Class=\"System\" /><Descendant HardwareID=\"DEV_9999\" /></All>", false)]
		[InlineData("<Any />", false)]
		[InlineData("<Child Class=\"StorageController\"><Child Class=\"USB\" /></Child>", false)]
		[InlineData("<Descendant Class=\"Disk\"><Self HardwareID=\"DEV_9999\" /></Descendant>", true)]
		[InlineData("<Any><Unknown /><Self /></Any>", true)]
		[InlineData("<All><Unknown /><Self /></All>", false)]
		public void RulesCombine(string rule, bool matches)
		{
			Assert.Equal(matches, Recognize(rule) != null);
		}

		/// <summary>
		/// A class name, attribute or pattern that does not apply to the tested device makes the
		/// rule fail. This includes an unknown attribute such as Colour.
		/// </summary>
		[Theory]
		[InlineData("<Child Class=\"StorageController\" />", true)]
		[InlineData("<Self Class=\"Disk\" />", false)]
		[InlineData("<Self Class=\"Computer\" />", false)]
		[InlineData("<Self IsInLocalMachineContainer=\"false\" />", true)]
		[InlineData("<Child Class=\"USB\" IsInLocalMachineContainer=\"false\" />", false)]
		[InlineData("<Self HardwareID=\"DEV_5200\" />", true)]
		[InlineData("<Self HardwareID=\"^DEV_5200\" />", false)]
		[InlineData("<Self ACPIPath=\"^#PCI\\(0000\\)$\" />", true)]
		[InlineData("<Child ACPIPath=\"^#PCI\\(0100\\)$\" />", true)]
		[InlineData("<Child Class=\"USB\" ACPIPath=\".\" />", false)]
		[InlineData("<Self ParentACPIPath=\"^#PCI\\(1C00\\)$\" />", true)]
		[InlineData("<Descendant Target=\"0, 1, 0\" />", true)]
		[InlineData("<Descendant Target=\"0, 2, 0\" />", false)]
		[InlineData("<Self Target=\"0, 1, 0\" />", false)]
		[InlineData("<Self Colour=\"Red\" />", false)]
		public void AttributesTestTheDevice(string rule, bool matches)
		{
			Assert.Equal(matches, Recognize(rule) != null);
		}

		/// <summary>
		/// The first entry does not match and the last one would, so the middle entry must win.
		/// With an unknown product element the result is null rather than the later PCIDevice.
		/// </summary>
		[Theory]
		[InlineData("PCIDevice", typeof(PCIDevice))]
		[InlineData("ThunderboltDevice", typeof(ThunderboltDevice))]
		[InlineData("USBDevice", typeof(USBDevice))]
		[InlineData("Mystery", null)]
		public void ProductElementDecidesTheClassBuilt(string product, Type built)
		{
			var catalog = XDocument.Parse(
				"<Devices>" +
				"<PCIDevice Type=\"Other\" Name=\"Other Card\"><Matching><Self HardwareID=\"DEV_9999\" /></Matching></PCIDevice>" +
				$"<{product} Type=\"Card\" Name=\"Test Card\"><Matching><Self /></Matching><Tags><Tag> Storage </Tag></Tags></{product}>" +
				"<PCIDevice Type=\"Later\" Name=\"Later Card\"><Matching><Self /></Matching></PCIDevice>" +
				"</Devices>");

			var device = DeviceRecognizer.TryRecognize(catalog, Card);

			Assert.Equal(built, device?.GetType());
			if (device != null)
			{
				Assert.Equal(("Card", "Test Card"), (device.Type, device.Name));
				// The tag " Storage " is expected back trimmed and in lower case.
				Assert.Equal(new[] { "storage" }, device.Tags);
				Assert.Equal(new IDevice[] { Card }, device.RootDevices);
			}
		}
	}
}
