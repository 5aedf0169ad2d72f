/*
 * Holds one recognized product: its catalog type and name, the system devices counted as its
 * roots, its ports and its lowercase tags. The provider adds roots through
 * TryClaimAssociatedDevice and removes them through OnDeviceRemoved, and it drops the product once
 * no root remains.
 */
using IXDEFEN.Devices;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace DaldeNor
{
	public abstract class IxdefenDevice : IIxdefenDevice
	{
		private readonly object _lock = new object();

		private HashSet<IDevice> _rootDevices = new HashSet<IDevice>();
		private Port[] _ports;
		private HashSet<string> _tags = new HashSet<string>();

		protected IxdefenDevice(XElement deviceElement, IDevice initialDevice)
		{
			Type = deviceElement.Attribute("Type").Value;
			Name = deviceElement.Attribute("Name").Value;
			// The initial device must be a root before the ports are built, because each Port
			// looks up its current device through RootDevices in its constructor.
			_rootDevices.Add(initialDevice);
			_ports = (deviceElement.Element("Ports")?.Elements("Port") ?? new XElement[0]).Select(portElement => new Port(this, portElement)).ToArray();
			// Tags are trimmed and lowercased, and duplicates collapse in the set. Any exception
			// while reading them is swallowed, leaving the tags collected so far.
			try
			{
				var tagElement = deviceElement.Element("Tags");
				if (tagElement != null && tagElement.Descendants().Count() > 0)
				{
					var tags = tagElement.Elements("Tag");
					if (tags.Count() > 0)
					{
						var result = tags.Select(x => x.Value.Trim());
						if (result.Count() > 0)
						{
							foreach (var tag in result)
							{
								_tags.Add(tag.ToLower());
							}
						}
					}
				}
			}
			catch (Exception)
			{
			}
		}
		public string Type { get; }
		public string Name { get; }
		public IEnumerable<IDevice> RootDevices => _rootDevices;


		/// <summary>
		/// True when the device already is a root, or when the subclass accepts it, in which case
		/// it becomes a new root; the provider then stops handling that device.
		/// </summary>
		internal bool TryClaimAssociatedDevice(IDevice maybeAssociatedDevice)
		{
			lock (_lock)
			{
				if (_rootDevices.Any(rootDevice => rootDevice.Equals(maybeAssociatedDevice)))
				{
					return true;
				}
				if (!IsAssociatedDevice(maybeAssociatedDevice))
				{
					return false;
				}
				_rootDevices.Add(maybeAssociatedDevice);
				return true;
			}
		}

		protected abstract bool IsAssociatedDevice(IDevice maybeAssociatedDevice);

		internal void OnDeviceRemoved(string instanceID)
		{
			lock (_lock)
			{
				var rootDevice = _rootDevices.Where(d => d.InstanceID == instanceID).FirstOrDefault();
				if (rootDevice != null)
				{
					_rootDevices.Remove(rootDevice);
				}
				// Every port holding the removed device is cleared, even when the device was not a
				// root.
				foreach (var port in _ports)
				{
					port.TryRemoveDevice(instanceID);
				}
			}
		}

		public override string ToString()
		{
			if (_rootDevices.Count() == 1)
				return _rootDevices.First().ToString();
			return $"{_rootDevices.First()}, ...";
		}
		public IEnumerable<string> Tags
		{
			get
			{
				lock (_lock)
				{
					return new List<string>(_tags);
				}
			}
		}

		public IEnumerable<IPort> Ports
		{
			get
			{
				lock (_lock)
				{
					return new List<IPort>(_ports);
				}
			}
		}
	}
}
