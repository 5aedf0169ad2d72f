/*
 * Matches a system device against catalog rules written as XML trees, and builds the product
 * object for the first product element whose rule holds. A rule is All, Any, Self, Child or
 * Descendant. Self, Child and Descendant carry attribute tests for one device, and nested rules
 * under Self or Child then apply to the device that passed. TryFind reuses the same attribute
 * tests to locate the device that sits on a port.
 */
using IXDEFEN.Devices;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using System.Text.RegularExpressions;

namespace DaldeNor
{
    static class DeviceRecognizer
    {
        #region Finding

        /// <summary>
        /// Only Child and Descendant elements locate a device and any other name yields null; no
        /// instance IDs are recorded because the set passed on is null.
        /// </summary>
        public static IDevice TryFind(IDevice device, XElement element)
        {
            switch (element.Name.LocalName)
            {
                case "Child":
                    return TryFindChildDevice(device, element, null);
                case "Descendant":
                    return TryFindDescendentDevice(device, element, null);
            }
            return null;
        }

        /// <summary>
        /// Products are tried in document order and the first whose rule holds is returned. Each
        /// product element needs a Matching element with exactly one child rule, as Single throws
        /// for zero or several.
        /// </summary>
        public static IxdefenDevice TryRecognize(XDocument catalog, IDevice device)
        {
            var deviceElements = catalog.Root.Elements();
            foreach (var deviceElement in deviceElements)
            {
                var recognizedInstanceIDs = new HashSet<string>();
                var matchingElement = deviceElement.Element("Matching").Elements().Single();
                if (DoesMatch(device, matchingElement, recognizedInstanceIDs))
                {
                    switch (deviceElement.Name.LocalName)
                    {
                        case "PCIDevice":
                            return new PCIDevice(deviceElement, device);
                        case "ThunderboltDevice":
                            return new ThunderboltDevice(deviceElement, device);
                        case "USBDevice":
                            return new USBDevice(deviceElement, device);
                        // A matching product element with an unknown name ends the search with
                        // null instead of trying later products.
                        default:
                            return null;
                    }
                }
            }
            return null;
        }

        #endregion Finding

        #region Matching

        /// <summary>
        /// An unknown rule name never matches, so inside All it fails the whole rule while inside
        /// Any it is simply passed over.
        /// </summary>
        static bool DoesMatch(IDevice device, XElement element, HashSet<string> recognizedInstanceIDs)
        {
            switch (element.Name.LocalName)
            {
                case "All":
                    return DoesMatchAll(device, element.Elements(), recognizedInstanceIDs);
                case "Any":
                    return DoesMatchAny(device, element.Elements(), recognizedInstanceIDs);
                case "Self":
                    return DoesMatchSelf(device, element, recognizedInstanceIDs);
                case "Child":
                    return DoesMatchChildDevice(device, element, recognizedInstanceIDs);
                case "Descendant":
                    return DoesMatchDescendantDevice(device, element, recognizedInstanceIDs);
            }
            return false;
        }

        /// <summary>
        /// Only the attributes of the Descendant element are tested, and nested rules under it are
        /// not evaluated, unlike Child. The starting device is the reference for ACPI paths.
        /// </summary>
        private static bool DoesMatchDescendantDevice(IDevice device, XElement element, HashSet<string> recognizedInstanceIDs)
        {
            return device.HasDescendent(descendant =>
                DoesMatchDevice(descendant, element, recognizedInstanceIDs, device));
        }

        static bool DoesMatchSelf(IDevice device, XElement element, HashSet<string> recognizedInstanceIDs)
        {
            return DoesMatchDevice(device, element, recognizedInstanceIDs, null) &&
                DoesMatchAllChildElements(device, element, recognizedInstanceIDs);
        }

        /// <summary>
        /// The first child that passes both its attribute tests and every nested rule satisfies the
        /// element. A child that passes the attributes but fails a nested rule has still been added
        /// to the ID set.
        /// </summary>
        static bool DoesMatchChildDevice(IDevice device, XElement element, HashSet<string> recognizedInstanceIDs)
        {
            return device.Children.Any(childDevice =>
                DoesMatchDevice(childDevice, element, recognizedInstanceIDs, device) &&
                DoesMatchAllChildElements(childDevice, element, recognizedInstanceIDs));
        }

        static IDevice TryFindChildDevice(IDevice device, XElement element, HashSet<string> recognizedInstanceIDs)
        {
            return device.Child(child => DoesMatchDevice(child, element, recognizedInstanceIDs, device));
        }

        static IDevice TryFindDescendentDevice(IDevice device, XElement element, HashSet<string> recognizedInstanceIDs)
        {
            return device.Descendent(child => DoesMatchDevice(child, element, recognizedInstanceIDs, device));
        }

        /// <summary>
        /// An element with no nested rules yields true, since All over an empty sequence is true.
        /// </summary>
        static bool DoesMatchAllChildElements(IDevice device, XElement element, HashSet<string> recognizedInstanceIDs)
        {
            return element.Elements().All(childElement => DoesMatch(device, childElement, recognizedInstanceIDs));
        }

        /// <summary>
        /// An empty Any rule never matches, because Any over no elements is false.
        /// </summary>
        static bool DoesMatchAny(IDevice device, IEnumerable<XElement> elements, HashSet<string> recognizedInstanceIDs)
        {
            return elements.Any(childElement => DoesMatch(device, childElement, recognizedInstanceIDs));
        }
        static bool DoesMatchAll(IDevice device, IEnumerable<XElement> elements, HashSet<string> recognizedInstanceIDs)
        {
            return elements.All(childElement => DoesMatch(device, childElement, recognizedInstanceIDs));
        }

        /// <summary>
        /// Every attribute is a test that must pass, an attribute name outside the switch fails the
        /// match, and an element with no attributes matches any device. The instance ID is recorded
        /// only after all tests pass.
        /// </summary>
        static bool DoesMatchDevice(IDevice device, XElement deviceElement, HashSet<string> recognizedInstanceIDs, IDevice relativeDevice = null)
        {
            foreach (var attribute in deviceElement.Attributes())
            {
                switch (attribute.Name.LocalName)
                {
                    case "Class":
                        if (!DoesMatchClass(device, attribute.Value))
                            return false;
                        continue;
                    case "IsInLocalMachineContainer":
                        if (!DoesMatchIsInLocalMachineContainer(device, Boolean.Parse(attribute.Value)))
                            return false;
                        continue;
                    case "HardwareID":
                        if (!DoesMatchAny(attribute.Value, device.HardwareIDs))
                            return false;
                        continue;
                    case "ACPIPath":
                        if (!DoesMatchACPIPath(attribute.Value, device, relativeDevice ?? device.Parent))
                            return false;
                        continue;
                    case "ParentACPIPath":
                        // Tests the parent's location instead, relative to the given device or,
                        // without one, to the grandparent.
                        if (!DoesMatchACPIPath(attribute.Value, device.Parent, relativeDevice ?? device.Parent.Parent))
                            return false;
                        continue;
                    case "Target":
                        if (!DoesMatchTarget(device, TargetAddress.ParseXmlValue(attribute.Value)))
                            return false;
                        continue;
                }
                return false;
            }
            recognizedInstanceIDs?.Add(device.InstanceID);
            return true;
        }

        static bool DoesMatchTarget(IDevice device, TargetAddress requiredValue)
        {
            // A device without a location-info string cannot pass a Target test. Both sides are
            // parsed into TargetAddress and compared with its Equals.
            string valueString = (string)device.Properties[PropertyKeys.DEVPKEY_Device_LocationInfo];
            if (valueString == null)
                return false;
            return TargetAddress.ParsePropertyValue(valueString).Equals(requiredValue);
        }

        static bool DoesMatchClass(IDevice device, string classValue)
        {
            switch (classValue)
            {
                case "System":
                    return DeviceClasses.GUID_DEVCLASS_SYSTEM.Equals(device.Class?.ClassGuid);
                case "StorageController":
                    // StorageController accepts either the SCSI adapter class or the hard disk
                    // controller class; a device with no class, or an unknown class name, never
                    // matches.
                    return DeviceClasses.GUID_DEVCLASS_SCSIADAPTER.Equals(device.Class?.ClassGuid) ||
                        DeviceClasses.GUID_DEVCLASS_HDC.Equals(device.Class?.ClassGuid);
                case "Disk":
                    return DeviceClasses.GUID_DEVCLASS_DISKDRIVE.Equals(device.Class?.ClassGuid);
                case "USB":
                    return DeviceClasses.GUID_DEVCLASS_USB.Equals(device.Class?.ClassGuid);
            }
            return false;
        }

        static bool DoesMatchIsInLocalMachineContainer(IDevice device, bool requiredValue)
        {
            return device.Properties.GetValue(PropertyKeys.DEVPKEY_Device_InLocalMachineContainer, true) == requiredValue;
        }

        /// <summary>
        /// For each reference path that begins a device path, the rest of the device path is tested
        /// with the pattern. Example: PCIROOT(0)#PCI(1C00) against PCIROOT(0)#PCI(1C00)#PCI(0000)
        /// leaves #PCI(0000). A missing path list on either device means no match.
        /// </summary>
        static bool DoesMatchACPIPath(string pattern, IDevice device, IDevice relativeDevice)
        {
            var relativeLocation = relativeDevice.Properties.GetValue<string[]>(PropertyKeys.DEVPKEY_Device_LocationPaths);
            var deviceLocation = device.Properties.GetValue<string[]>(PropertyKeys.DEVPKEY_Device_LocationPaths);
            if (relativeLocation == null || deviceLocation == null)
                return false;
            var regex = new Regex(pattern);
            foreach (var relativeItem in relativeLocation)
            {
                foreach (var locationItem in deviceLocation)
                {
                    if (locationItem.StartsWith(relativeItem))
                    {
                        var trimmed = locationItem.Substring(relativeItem.Length);
                        // IsMatch finds the pattern anywhere in the remainder unless the pattern
                        // itself anchors with ^ or $.
                        if (regex.IsMatch(trimmed))
                            return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// True when any hardware ID contains a match for the pattern; for example VID_ABCD matches
        /// USB\VID_ABCD&amp;PID_0001 because matching is unanchored. An empty ID list never
        /// matches.
        /// </summary>
        static bool DoesMatchAny(string pattern, IEnumerable<string> values)
        {
            var regex = new Regex(pattern);
            return values.Any(hardwareID => regex.IsMatch(hardwareID));
        }

        #endregion
    }
}
