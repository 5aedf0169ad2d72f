/*
 * Plain stand-in for the Windows namespace of device files: a stand-in driver attaches its answer
 * to I/O control requests under a path, and NativeFile opens what is attached there. An answer
 * takes the control code and the request's bytes and gives the reply's bytes, or null to refuse.
 * Paths compare without case, as on Windows.
 */
using System;
using System.Collections.Generic;

namespace StandIns
{
	public static class DeviceFiles
	{
		private static readonly Dictionary<string, Func<int, byte[], byte[]>> _devices = new Dictionary<string, Func<int, byte[], byte[]>>(StringComparer.OrdinalIgnoreCase);

		public static void Attach(string path, Func<int, byte[], byte[]> answer)
		{
			lock (_devices)
			{
				_devices[path] = answer;
			}
		}

		public static void Detach(string path)
		{
			lock (_devices)
			{
				_devices.Remove(path);
			}
		}

		internal static Func<int, byte[], byte[]> TryGet(string path)
		{
			lock (_devices)
			{
				return _devices.TryGetValue(path, out var answer) ? answer : null;
			}
		}
	}
}
