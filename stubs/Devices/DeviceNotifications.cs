/*
 * Small working replacement for the maker's IXDEFEN.Devices library: a subscription to the
 * machine's device start and removal notifications. Every instance not yet disposed hears what
 * the stand-in machine announces, on the thread that announces it.
 */
using System;
using System.Collections.Generic;

namespace IXDEFEN.Devices
{
	public class DeviceEventArgs : EventArgs
	{
		public DeviceEventArgs(IDevice device)
		{
			Device = device;
		}

		public IDevice Device { get; }
	}

	public sealed class DeviceNotifications : IDisposable
	{
		private static readonly List<DeviceNotifications> _live = new List<DeviceNotifications>();

		public event EventHandler<DeviceEventArgs> DeviceStarted;
		public event EventHandler<DeviceEventArgs> DeviceRemoved;

		public DeviceNotifications()
		{
			lock (_live)
			{
				_live.Add(this);
			}
		}

		public void Dispose()
		{
			lock (_live)
			{
				_live.Remove(this);
			}
		}

		internal static void Announce(IDevice device, bool started)
		{
			DeviceNotifications[] listeners;
			lock (_live)
			{
				listeners = _live.ToArray();
			}
			foreach (var listener in listeners)
			{
				(started ? listener.DeviceStarted : listener.DeviceRemoved)?.Invoke(listener, new DeviceEventArgs(device));
			}
		}
	}
}
