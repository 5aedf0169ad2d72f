/*
 * Read-only description of a recognised product and the devices and ports it spans.
 */
using System.Collections.Generic;
using IXDEFEN.Devices;

namespace DaldeNor
{
	public interface IIxdefenDevice
	{
		string Type { get; }
		string Name { get; }
		IEnumerable<IDevice> RootDevices { get; }
		IEnumerable<string> Tags { get; }
		IEnumerable<IPort> Ports { get; } 
	}
}
