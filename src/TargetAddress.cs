/*
 * Bus, target and LUN address, parsed from a comma list or a labelled property string and compared
 * by value.
 */
using System;
using System.Linq;
using IXDEFEN.Devices;

namespace DaldeNor
{
	internal class TargetAddress : DeviceAddress
	{
		public TargetAddress(params int[] addressParts)
			: base(addressParts)
		{
		}

		public static TargetAddress ParseXmlValue(string value)
		{
			// For example, " 1, 2 ,3" gives [1,2,3]. A non-integer part throws FormatException,
			// and any count other than three throws ArgumentException.
			var addressParts = value.Split(',').Select(v => v.Trim()).Select(v => int.Parse(v)).ToArray();

			if (addressParts.Length != 3)
				throw new ArgumentException();

			return new TargetAddress(addressParts);
		}

		public static TargetAddress ParsePropertyValue(string value)
		{
			return new TargetAddress(Parse(value, "Bus Number", "Target Id", "LUN"));
		}

		public int Bus => AddressParts[0];
		public int Target => AddressParts[1];
		public int LUN => AddressParts[2];

		public override int GetHashCode()
		{
			// XOR can collide: (1,2,3) and (0,0,0) both hash to 0. Equals still compares all three
			// parts.
			return Bus ^ Target ^ LUN;
		}

		public override bool Equals(object obj)
		{
			if (!(obj is TargetAddress address))
				return false;

			return Bus.Equals(address.Bus) && Target.Equals(address.Target) && LUN.Equals(address.LUN);
		}
	}
}
