/*
 * Contract for a disposable source of recognised products that reports arrivals and departures
 * through events and maps a device to the port holding it.
 */
using System;
using System.Collections.Generic;
using IXDEFEN.Devices;

namespace DaldeNor
{
	public interface IDaldeNorProvider : IDisposable
	{
		IEnumerable<IIxdefenDevice> Devices { get; }
		void StartWatchingForChanges();
		IPort TryGetContainingPort(IDevice device, PortType portType);
		event EventHandler<IxdefenDeviceEventArgs> DeviceArrived;
		event EventHandler<IxdefenDeviceEventArgs> DeviceDeparted;
	}
}
