/*
 * Tracks which catalog products are present and raises DeviceArrived and DeviceDeparted as they
 * come and go. Device start notifications and a scan of existing devices both feed
 * HandleNewDevice. It lets a known product claim the device, or else tries to recognize a new
 * product, or else offers the device to known ports. Removals go to every product, and products
 * left with no roots are dropped. One reentrant lock guards the product set, so the nested calls
 * between HandleNewDevice and TryRecognize do not block; events are raised while it is held.
 */
using IXDEFEN.Devices;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Xml.Linq;

namespace DaldeNor
{
    public class IxdefenDeviceEventArgs : EventArgs
    {
        public IxdefenDeviceEventArgs(IIxdefenDevice device)
        {
            Device = device;
        }

        public IIxdefenDevice Device { get; }
    }

    public class DaldeNorProvider : IDaldeNorProvider
    {
        private readonly IDeviceProvider _deviceProvider;

        private readonly object _lock = new object();

        private readonly DeviceNotifications _deviceNotifications;

        private readonly HashSet<IxdefenDevice> _devices = new HashSet<IxdefenDevice>();

        private bool _didPopulateExistingDevices;

        public event EventHandler<IxdefenDeviceEventArgs> DeviceArrived;
        public event EventHandler<IxdefenDeviceEventArgs> DeviceDeparted;

        public DaldeNorProvider(IDeviceProvider deviceProvider)
        {
            _deviceProvider = deviceProvider;
            _deviceNotifications = new DeviceNotifications();
        }

        ~DaldeNorProvider()
        {
            Dispose(false);
        }

        #region IDisposable

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                _deviceNotifications.DeviceStarted -= OnDeviceStarted;
                _deviceNotifications.DeviceRemoved -= OnDeviceRemoved;
                _deviceNotifications.Dispose();
            }
        }

        #endregion IDisposable

        /// <summary>
        /// Handlers are attached before the scan starts, so devices starting during the scan are
        /// not missed. A device seen by both paths is turned away the second time because it is
        /// already a root.
        /// </summary>
        public void StartWatchingForChanges()
        {
            _deviceNotifications.DeviceStarted += OnDeviceStarted;
            _deviceNotifications.DeviceRemoved += OnDeviceRemoved;

            Task.Run(PopulateExistingDevices);
        }

        private IxdefenDevice TryRecognize(IDevice device)
        {
            lock (_lock)
            {
                // When the catalog does not match, the parent is handled instead, which may
                // recognize it or climb further. Example: an unmatched USB device under a matched
                // controller returns the controller's product. The outer HandleNewDevice then gets
                // false from Add for that same product, raises no second event, and offers the
                // device to ports.
                if (DeviceClasses.GUID_DEVCLASS_SYSTEM.Equals(device.Class?.ClassGuid) ||
                    DeviceClasses.GUID_DEVCLASS_USB.Equals(device.Class?.ClassGuid))
                {
                    var ixdefenDevice = DeviceCatalog.TryRecognize(device);
                    if (ixdefenDevice != null)
                    {
                        return ixdefenDevice;
                    }
                    // Couldn't identify the device, but usually the direct parent
                    // is what we need to return.
                    return HandleNewDevice(device.Parent);
                }
                else if (
                       DeviceClasses.GUID_DEVCLASS_DISKDRIVE.Equals(device.Class?.ClassGuid) ||
                       DeviceClasses.GUID_DEVCLASS_SCSIADAPTER.Equals(device.Class?.ClassGuid) ||
                       DeviceClasses.GUID_DEVCLASS_HDC.Equals(device.Class?.ClassGuid))
                {
                    // Our recognition rules don't apply to these devices directly, but we need
                    // to call this anyway to kick the plug-n-play so that it sees storage
                    // devices attached when it first launches.
                    return HandleNewDevice(device.Parent);
                }
                return null;
            }
        }

        private void PopulateExistingDevices()
        {
            lock (_lock)
            {
                // The USB device class is scanned too, but TryRecognize handles neither it nor any
                // other class outside its lists, so such devices can only be claimed or placed on
                // ports.
                var deviceClassGuids = new Guid[]{
                    DeviceClasses.GUID_DEVCLASS_SYSTEM, DeviceClasses.GUID_DEVCLASS_USB,
                    DeviceClasses.GUID_DEVCLASS_USBDEVICE, DeviceClasses.GUID_DEVCLASS_SCSIADAPTER,
                    DeviceClasses.GUID_DEVCLASS_HDC, DeviceClasses.GUID_DEVCLASS_DISKDRIVE,
                };
                // ToArray finishes enumerating every class before any device is handled.
                foreach (var device in deviceClassGuids.SelectMany(deviceClassGuid => _deviceProvider.GetMembersOfClass(deviceClassGuid)).ToArray())
                {
                    HandleNewDevice(device);
                }
                _didPopulateExistingDevices = true;
            }
        }

        private void OnDeviceRemoved(object sender, DeviceEventArgs e)
        {
            lock (_lock)
            {
                // A snapshot is iterated because products are removed from the set inside the
                // loop.
                foreach (var device in _devices.ToArray())
                {
                    device.OnDeviceRemoved(e.Device.InstanceID);
                    if (!device.RootDevices.Any())
                    {
                        _devices.Remove(device);
                        DeviceDeparted?.Invoke(this, new IxdefenDeviceEventArgs(device));
                    }
                }
            }
        }

        private IxdefenDevice HandleNewDevice(IDevice device)
        {
            lock (_lock)
            {
                // Devices without a class are ignored entirely.
                if (device.Class?.ClassGuid != null)
                {
                    // Sometimes when we plug into a particular type of TB device,
                    // USB devices will be announced before the associated compute
                    // module device which is the start of the IxdefenDevice structure.
                    // When that happens, TryRecognize will fail until the structure
                    // finally gets announced and everything existing beneath it gets
                    // enumerated. This hack catches that case and gives our existing
                    // DaldeNor a chance to accept the device as associated, after
                    // which it just gets ignored rather than confusing the recognition
                    // machinery. Yay.
                    if (_devices.Any(existingIxdefenDevice => existingIxdefenDevice.TryClaimAssociatedDevice(device)))
                    {
                        return null;
                    }

                    // Recognition is tried only for a device that is not already a root of a known
                    // product, so a product is not built twice for the same device.
                    if (!_devices.Any(existingIxdefenDevice => existingIxdefenDevice.RootDevices.Contains(device)))
                    {
                        var ixdefenDevice = TryRecognize(device);
                        if (ixdefenDevice != null)
                        {
                            if (_devices.Add(ixdefenDevice))
                            {
                                DeviceArrived?.Invoke(this, new IxdefenDeviceEventArgs(ixdefenDevice));
                                return ixdefenDevice;
                            }
                        }
                    }

                    // Give the ports of the known devices a chance to take the device.
                    TryAddDeviceToPort(device);
                }
            }
            return null;
        }

        private void OnDeviceStarted(object sender, DeviceEventArgs e)
        {
            HandleNewDevice(e.Device);
        }

        private bool TryAddDeviceToPort(IDevice device)
        {
            // Runs under the caller's lock, and the first port that accepts the device wins.
            foreach (var port in _devices.SelectMany(d => d.Ports).OfType<Port>())
            {
                if (port.TryAddDevice(device))
                {
                    return true;
                }
            }
            return false;
        }

        public IPort TryGetContainingPort(IDevice device, PortType portType)
        {
            lock (_lock)
            {
                // Reading Devices here can run the existing-device scan first. The first port of
                // the requested type whose current device reports IsSelfOrAncestorOf for the given
                // device is returned.
                return Devices.SelectMany(ixdefenDevice => ixdefenDevice.Ports)
                    .Where(port => port.PortType == portType)
                    .Where(port => port.CurrentDevice != null)
                    .Where(port => port.CurrentDevice.IsSelfOrAncestorOf(device))
                    .FirstOrDefault();
            }
        }

        #region IDaldeNorProvider implementation

        public IEnumerable<IIxdefenDevice> Devices
        {
            get
            {
                lock (_lock)
                {
                    // If the background scan has not yet taken the lock, the scan runs here
                    // synchronously. A later background run then finds the recognized roots
                    // already claimed, so it builds no duplicate products.
                    if (!_didPopulateExistingDevices)
                    {
                        // In case it didn't finish yet.
                        _didPopulateExistingDevices = true;
                        PopulateExistingDevices();
                    }
                    return new List<IIxdefenDevice>(_devices);
                }
            }
        }

        #endregion IDaldeNorProvider implementation
    }
}
