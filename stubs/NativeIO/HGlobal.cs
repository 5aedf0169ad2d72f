/*
 * Small working replacement for the maker's IXDEFEN.NativeIO library: a zeroed block of native
 * memory, allocated through Marshal, that structures are marshalled into and out of. Disposing
 * frees it.
 */
using System;
using System.Runtime.InteropServices;

namespace IXDEFEN.NativeIO
{
	public sealed class HGlobal : IDisposable
	{
		private HGlobal(int size)
		{
			Size = size;
			Handle = Marshal.AllocHGlobal(size);
			Marshal.Copy(new byte[size], 0, Handle, size);
		}

		public static HGlobal Alloc(int size)
		{
			return new HGlobal(size);
		}

		public IntPtr Handle { get; private set; }

		internal int Size { get; }

		public T PtrToStructure<T>()
		{
			return Marshal.PtrToStructure<T>(Handle);
		}

		public void StructureToPtr<T>(T value)
		{
			Marshal.StructureToPtr(value, Handle, false);
		}

		public void Dispose()
		{
			if (Handle != IntPtr.Zero)
			{
				Marshal.FreeHGlobal(Handle);
				Handle = IntPtr.Zero;
			}
		}
	}
}
