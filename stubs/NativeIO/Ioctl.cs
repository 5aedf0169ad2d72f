/*
 * Small working replacement for the maker's IXDEFEN.NativeIO library, which no registry serves:
 * Windows device I/O control codes, built with the CTL_CODE bit layout from a device type, a
 * function number, a transfer method and a required access.
 */
namespace IXDEFEN.NativeIO
{
	public static class Ioctl
	{
		/// <summary>
		/// Device type in bits 16 to 31, access in bits 14 and 15, function in bits 2 to 13 and
		/// method in bits 0 and 1.
		/// </summary>
		public static int CTL_CODE(FILE_DEVICE deviceType, int function, METHOD method, FILE access)
		{
			return ((int)deviceType << 16) | ((int)access << 14) | (function << 2) | (int)method;
		}
	}

	/// <summary>
	/// Windows defines FILE_DEVICE_USB as FILE_DEVICE_UNKNOWN. SOFTRAID is a vendor device type,
	/// from the range 0x8000 upward that Windows leaves to vendors.
	/// </summary>
	public enum FILE_DEVICE
	{
		USB = 0x22,
		SOFTRAID = 0x8000
	}

	public enum METHOD
	{
		BUFFERED = 0
	}

	public enum FILE
	{
		ANY_ACCESS = 0,
		READ_ACCESS = 1
	}
}
