/*
 * A named port that announces changes to its current device. PortType is a flag set, so Internal |
 * External equals 3.
 */
using System;
using System.ComponentModel;
using IXDEFEN.Devices;

namespace DaldeNor
{
	public interface IPort : INotifyPropertyChanged
	{
		string Name { get; }
		PortType PortType { get; }
		IDevice CurrentDevice { get; }
		IIxdefenDevice Container { get; }
	}

	[Flags]
	public enum PortType
	{
		Unknown = 0,
		Internal = 0b1,
		External = 0b10
	}
}
