/*
 * Builds device-matching rules as a chain of tests over one IDevice, started with the Recognize
 * extension method. Each call ANDs its test into one running result and returns the same object.
 * Once a test fails, later tests are skipped without being evaluated, including costly descendant
 * searches. The chain converts implicitly to bool, so a whole chain can sit directly in an if
 * condition. Nested checks, such as the billboard test, build a fresh recognizer for each
 * descendant.
 */
using System;
using System.Linq;
using IXDEFEN.Devices;

namespace DaldeNor
{
	internal static class FluentDeviceRecognizerExtensions
	{
		public static FluentDeviceRecognizer Recognize(this IDevice device)
			=> new FluentDeviceRecognizer(device);
	}

	internal class FluentDeviceRecognizer
	{
		private readonly IDevice _device;

		/// <summary>
		/// Starts true, so an empty chain matches every device.
		/// </summary>
		private bool _result = true;

		public FluentDeviceRecognizer(
			IDevice device)
		{
			_device = device;
		}

		public static implicit operator bool(FluentDeviceRecognizer deviceMatcher)
			=> deviceMatcher._result;

		public FluentDeviceRecognizer IsClass(
			Guid deviceClass)
		{
			_result = _result && deviceClass.Equals(_device.Class?.ClassGuid);

			return this;
		}

		public FluentDeviceRecognizer HasHardwareIDWithAnyFragments(
			params string[] fragments)
		{
			// Matches when at least one hardware ID contains at least one fragment. For example,
			// IDs {"ABC"} with fragments {"X","B"} match through "B".
			_result = _result && _device.HardwareIDs.Any(hardwareID => fragments.Any(fragment => hardwareID.Contains(fragment)));

			return this;
		}

		public FluentDeviceRecognizer HasHardwareIDWithAllFragments(
			params string[] fragments)
		{
			// Every fragment must occur within the same hardware ID. Fragments {"AB","C"} against
			// IDs {"ABX","CX"} fail, because no single ID holds both.
			_result = _result && _device.HardwareIDs.Any(hardwareID => fragments.All(fragment => hardwareID.Contains(fragment)));

			return this;
		}

		public FluentDeviceRecognizer HasHardwareIDWithFragment(
			string fragment)
			=> HasHardwareIDWithAllFragments(fragment);

		public FluentDeviceRecognizer HasDisplayNameWithAnyFragments(
			params string[] fragments)
		{
			// String.Contains is an ordinal, case-sensitive search, so fragments must match the
			// friendly name's exact casing.
			_result = _result && fragments.Any(fragment => _device.FriendlyName.Contains(fragment));

			return this;
		}

		public FluentDeviceRecognizer HasDescendentHardwareIDWithAllFragments(
			params string[] fragments)
		{
			_result = _result && _device.HasDescendent(descendent => descendent.HardwareIDs.Any(hardwareID => fragments.All(fragment => hardwareID.Contains(fragment))));

			return this;
		}

		public FluentDeviceRecognizer HasDisplayNameWithFragment(
			string fragment)
			=> HasDisplayNameWithAnyFragments(fragment);

		public FluentDeviceRecognizer HasDescendent(
			Func<IDevice, bool> predicate)
		{
			_result = _result && _device.HasDescendent(predicate);

			return this;
		}

		public FluentDeviceRecognizer HasDescendentBillboardWithAllFragments(
			params string[] fragments)
			=> HasDescendent(descendent => descendent.Recognize()
				.IsBillboardClass()
				.HasHardwareIDWithAllFragments(fragments));

		public FluentDeviceRecognizer HasChild(
			Func<IDevice, bool> predicate)
		{
			_result = _result && _device.HasChild(predicate);

			return this;
		}

		public FluentDeviceRecognizer HasDescendentCrwDisk()
			=> HasDescendent(descendent => DeviceClasses.GUID_DEVCLASS_DISKDRIVE.Equals(descendent.Class?.ClassGuid) && descendent.FriendlyName.Contains(" CRW "));

		public FluentDeviceRecognizer HasDescendentIxdefenAudio()
			=> HasDescendent(descendent => DeviceClasses.GUID_DEVCLASS_MEDIA.Equals(descendent.Class?.ClassGuid) && descendent.FriendlyName.StartsWith("IXDEFEN "));

		public FluentDeviceRecognizer HasDescendentThunderbolt()
			=> HasDescendent(descendent => DeviceClasses.GUID_DEVCLASS_SYSTEM.Equals(descendent.Class?.ClassGuid) && descendent.FriendlyName.Contains("Thunderbolt"));

		public FluentDeviceRecognizer DoesNotHaveDescendentThunderbolt()
		{
			// The left operand is read before HasDescendentThunderbolt runs and overwrites
			// _result. The stored value therefore ends as the earlier result AND no such
			// descendant. When the earlier result is already false, the call is skipped.
			_result = _result && !HasDescendentThunderbolt();

			return this;
		}

		public FluentDeviceRecognizer HasDescendentCrwDiskDevice()
			=> HasDescendent(descendent => DeviceClasses.GUID_DEVCLASS_DISKDRIVE.Equals(descendent.Class?.ClassGuid) && descendent.FriendlyName.Contains(" CRW "));

		public FluentDeviceRecognizer IsPci()
		{
			_result = _result && DeviceClasses.GUID_DEVCLASS_SYSTEM.Equals(_device.Class?.ClassGuid) && _device.FriendlyName.Contains("PCI");

			return this;
		}

		public FluentDeviceRecognizer IsInLocalMachineContainer()
		{
			_result = _result && _device.Properties.GetValue(PropertyKeys.DEVPKEY_Device_InLocalMachineContainer, true);
			
			return this;

		}

		public FluentDeviceRecognizer IsThunderbolt()
		{
			// Any system-class device outside the local machine container passes; unlike IsPci,
			// there is no name test.
			_result = _result && DeviceClasses.GUID_DEVCLASS_SYSTEM.Equals(_device.Class?.ClassGuid) && !_device.Properties.GetValue(PropertyKeys.DEVPKEY_Device_InLocalMachineContainer, true);

			return this;
		}

		public FluentDeviceRecognizer IsPciBridge()
		{
			// Base class 0x6 with subclass 0x4 is the PCI class code for a PCI-to-PCI bridge, and
			// all six tests must hold.
			_result = _result && DeviceClasses.GUID_DEVCLASS_SYSTEM.Equals(_device.Class?.ClassGuid) && _device.FriendlyName.Contains("PCI") && _device.Properties.GetValue<uint>(PropertyKeys.DEVPKEY_PciDevice_DeviceType) == 13
				&& _device.Properties.GetValue<uint>(PropertyKeys.DEVPKEY_PciDevice_BaseClass) == 0x6 && _device.Properties.GetValue<uint>(PropertyKeys.DEVPKEY_PciDevice_SubClass) == 0x4;
			
			return this;
		}

		public FluentDeviceRecognizer IsRemovable()
		{
			// Only the Removable bit is required; other capability bits are ignored.
			_result = _result && _device.Capabilities.HasFlag(DeviceCapabilities.Removable);

			return this;
		}

		public FluentDeviceRecognizer IsUsbClass()
		{
			_result = _result && DeviceClasses.GUID_DEVCLASS_USB.Equals(_device.Class?.ClassGuid);

			return this;
		}

		public FluentDeviceRecognizer IsHdcClass()
		{
			_result = _result && DeviceClasses.GUID_DEVCLASS_HDC.Equals(_device.Class?.ClassGuid);

			return this;
		}

		public FluentDeviceRecognizer IsNetClass()
		{
			_result = _result && DeviceClasses.GUID_DEVCLASS_NET.Equals(_device.Class?.ClassGuid);

			return this;
		}

		public FluentDeviceRecognizer IsBillboardClass()
		{
			// Billboard devices are matched by the USB device setup class alone, not by the
			// controller and hub class that IsUsbClass checks.
			_result = _result && DeviceClasses.GUID_DEVCLASS_USBDEVICE.Equals(_device.Class?.ClassGuid);

			return this;
		}
	}
}
