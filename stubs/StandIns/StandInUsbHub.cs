/*
 * Plain stand-in for a USB hub's driver, attached under the hub's interface path while it lives.
 * It answers GET_HUB_INFORMATION_EX with its highest port number, and GET_PORT_CONNECTOR_PROPERTIES
 * with the companion port number and companion hub symbolic name that its creator set for the
 * asked port and companion index, or companion port 0 past the last one. Replies use the Windows
 * layouts: USB_HUB_INFORMATION_EX is 77 bytes, USB_PORT_CONNECTOR_PROPERTIES 16 bytes followed by
 * the UTF-16 name.
 */
using System;
using System.Buffers.Binary;
using System.Collections.Generic;
using System.Text;
using IXDEFEN.NativeIO;

namespace StandIns
{
	public sealed class StandInUsbHub : IDisposable
	{
		private static readonly int GET_HUB_INFORMATION_EX = Ioctl.CTL_CODE(FILE_DEVICE.USB, 277, METHOD.BUFFERED, FILE.ANY_ACCESS);
		private static readonly int GET_PORT_CONNECTOR_PROPERTIES = Ioctl.CTL_CODE(FILE_DEVICE.USB, 278, METHOD.BUFFERED, FILE.ANY_ACCESS);

		private readonly string _interfacePath;
		private readonly int _highestPortNumber;
		private readonly Dictionary<int, List<(int PortNumber, string HubName)>> _companions = new Dictionary<int, List<(int, string)>>();

		public StandInUsbHub(string interfacePath, int highestPortNumber)
		{
			_interfacePath = interfacePath;
			_highestPortNumber = highestPortNumber;
			DeviceFiles.Attach(interfacePath, Answer);
		}

		public void AddCompanion(int connectionIndex, int companionPortNumber, string companionHubSymbolicName)
		{
			if (!_companions.TryGetValue(connectionIndex, out var companions))
			{
				_companions[connectionIndex] = companions = new List<(int, string)>();
			}
			companions.Add((companionPortNumber, companionHubSymbolicName));
		}

		private byte[] Answer(int ioctl, byte[] request)
		{
			if (ioctl == GET_HUB_INFORMATION_EX)
			{
				var information = new byte[77];
				BinaryPrimitives.WriteInt16LittleEndian(information.AsSpan(4), (short)_highestPortNumber);
				return information;
			}
			if (ioctl == GET_PORT_CONNECTOR_PROPERTIES && request.Length >= 16)
			{
				var connectionIndex = BinaryPrimitives.ReadInt32LittleEndian(request);
				var companionIndex = BinaryPrimitives.ReadUInt16LittleEndian(request.AsSpan(12));
				if (connectionIndex < 1 || connectionIndex > _highestPortNumber)
					return null;
				var (portNumber, hubName) = _companions.TryGetValue(connectionIndex, out var companions) && companionIndex < companions.Count
					? companions[companionIndex]
					: (0, "");
				var name = Encoding.Unicode.GetBytes(hubName + "\0");
				var properties = new byte[16 + name.Length];
				BinaryPrimitives.WriteInt32LittleEndian(properties, connectionIndex);
				BinaryPrimitives.WriteInt32LittleEndian(properties.AsSpan(4), properties.Length);
				BinaryPrimitives.WriteUInt16LittleEndian(properties.AsSpan(12), companionIndex);
				BinaryPrimitives.WriteUInt16LittleEndian(properties.AsSpan(14), (ushort)portNumber);
				name.CopyTo(properties, 16);
				return properties;
			}
			return null;
		}

		public void Dispose()
		{
			DeviceFiles.Detach(_interfacePath);
		}
	}
}
