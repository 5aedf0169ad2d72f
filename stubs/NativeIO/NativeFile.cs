/*
 * Small working replacement for the maker's IXDEFEN.NativeIO library: an open device file and
 * the I/O control requests sent to it. A path opens when a stand-in device is attached under it
 * (see StandIns.DeviceFiles); a request copies the input buffer out, lets the device answer and
 * copies the answer into the output buffer, so one buffer may serve as both.
 */
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using StandIns;

namespace IXDEFEN.NativeIO
{
	public sealed class NativeFile : IDisposable
	{
		private const int ERROR_INVALID_FUNCTION = 1;
		private const int ERROR_FILE_NOT_FOUND = 2;

		private readonly string _path;
		private Func<int, byte[], byte[]> _device;

		/// <summary>
		/// The Windows access rights asked for when a device file is opened.
		/// </summary>
		[Flags]
		public enum DeviceAccessFlags : uint
		{
			ListDirectory = 0x1,
			Write = 0x40000000,
			Read = 0x80000000
		}

		private NativeFile(string path, Func<int, byte[], byte[]> device)
		{
			_path = path;
			_device = device;
		}

		public static NativeFile OpenDevice(string path)
		{
			return TryOpenDevice(path, DeviceAccessFlags.Read | DeviceAccessFlags.Write)
				?? throw new Win32Exception(ERROR_FILE_NOT_FOUND, $"Cannot open device {path}.");
		}

		public static NativeFile TryOpenDevice(string path, DeviceAccessFlags access)
		{
			var device = DeviceFiles.TryGet(path);
			return device != null ? new NativeFile(path, device) : null;
		}

		public void DeviceIoControl(int ioctl, HGlobal input, HGlobal output)
		{
			if (!TryDeviceIoControl(ioctl, input, output))
				throw new Win32Exception(ERROR_INVALID_FUNCTION, $"Device {_path} refused control code 0x{ioctl:X8}.");
		}

		/// <summary>
		/// False when the device refuses the request or its answer does not fit the output buffer.
		/// </summary>
		public bool TryDeviceIoControl(int ioctl, HGlobal input, HGlobal output)
		{
			var request = new byte[input.Size];
			Marshal.Copy(input.Handle, request, 0, request.Length);
			var answer = _device(ioctl, request);
			if (answer == null || answer.Length > output.Size)
				return false;
			Marshal.Copy(answer, 0, output.Handle, answer.Length);
			return true;
		}

		public TOut DeviceIoControl<TIn, TOut>(int ioctl, TIn input)
		{
			using (var inputBuffer = HGlobal.Alloc(Marshal.SizeOf<TIn>()))
			using (var outputBuffer = HGlobal.Alloc(Marshal.SizeOf<TOut>()))
			{
				inputBuffer.StructureToPtr(input);
				DeviceIoControl(ioctl, inputBuffer, outputBuffer);
				return outputBuffer.PtrToStructure<TOut>();
			}
		}

		public void Dispose()
		{
			_device = null;
		}
	}
}
