/*
 * Returns no UUID for any device, because TryGetUUID always yields null.
 */
using IXDEFEN.Devices;

namespace DaldeNor
{
	internal static class ThunderboltHelper
	{
		public static string TryGetUUID(IDevice ancestorOrSelfDevice)
		{
			return null;
		}
	}
}
