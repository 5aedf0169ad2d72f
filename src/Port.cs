/*
 * A named, typed port of a product. Its XML holds one Child or Descendant element that describes
 * the device on the port, searched from each of the product's roots. CurrentDevice is resolved on
 * construction and again when a device starts, and it is cleared when that device's instance ID is
 * removed.
 */
using IXDEFEN.Devices;
using System.ComponentModel;
using System.Linq;
using System.Xml.Linq;

namespace DaldeNor
{
    class Port : NotifyPropertyChanged, IPort
    {
        private readonly IxdefenDevice _owner;
        private readonly XElement _portElement;

        private IDevice _currentDevice;

        public Port(IxdefenDevice owner, XElement portElement)
        {
            _owner = owner;
            _portElement = portElement;
            this.Name = _portElement.Attribute("Name").Value;
            // Enum.Parse is case-sensitive here and throws if the Type text names no PortType
            // member.
            this.PortType = (PortType)System.Enum.Parse(typeof(PortType), _portElement.Attribute("Type").Value);
            UpdateCurrentDevice();
        }

        public string Name { get; }

        public PortType PortType { get; }

        public IIxdefenDevice Container => _owner;

        internal void UpdateCurrentDevice()
        {
            this.CurrentDevice = TryFindPortDevice();
        }

        private IDevice TryFindPortDevice()
        {
            // Single throws unless the port element has exactly one child, and the first root
            // under which a device is found wins.
            var deviceElement = _portElement.Elements().Single();
            return _owner.RootDevices.Select(rootDevice => DeviceRecognizer.TryFind(rootDevice, deviceElement)).Where(memberDevice => memberDevice != null).FirstOrDefault();
        }

        public IDevice CurrentDevice
        {
            get => _currentDevice;
            private set => Set(ref _currentDevice, value);
        }

        internal bool TryAddDevice(IDevice device)
        {
            // The port device is looked up again on each call, so a device that has just started
            // can now be found; if it is the one offered, it becomes current.
            var portDevice = TryFindPortDevice();

            if (device.Equals(portDevice))
            {
                this.CurrentDevice = portDevice;
                return true;
            }
            return false;
        }

        internal bool TryRemoveDevice(string instanceID)
        {
            if (instanceID.Equals(this.CurrentDevice?.InstanceID))
            {
                this.CurrentDevice = null;
                return true;
            }
            return false;
        }

        public override string ToString()
        {
            if (this.CurrentDevice != null)
            {
                return $"{this.Name}: {this.CurrentDevice}";
            }
            return this.Name;
        }
    }
}
