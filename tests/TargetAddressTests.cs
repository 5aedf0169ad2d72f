/*
 * Parsing of bus, target and LUN addresses from catalog and property text, and their comparison.
 */
using System;
using DaldeNor;
using Xunit;

namespace DaldeNor.Tests
{
	public class TargetAddressTests
	{
		[Fact]
		public void AddressesParseFromCatalogAndPropertyText()
		{
			// Whitespace around the commas is allowed.
			Assert.Equal(new TargetAddress(1, 2, 3), TargetAddress.ParseXmlValue(" 1, 2 ,3"));
			Assert.Equal(new TargetAddress(0, 1, 0), TargetAddress.ParsePropertyValue("Bus Number 0, Target Id 1, LUN 0"));
			// Fewer than three parts gives ArgumentException, and a part that is not a number
			// gives FormatException.
			Assert.Throws<ArgumentException>(() => TargetAddress.ParseXmlValue("1, 2"));
			Assert.Throws<FormatException>(() => TargetAddress.ParseXmlValue("1, x, 3"));
			Assert.Throws<ArgumentException>(() => TargetAddress.ParsePropertyValue("Bus Number 0, Target Id 1"));
			// Labels must be the expected ones, so "Port" in place of "Target Id" is rejected.
			Assert.Throws<ArgumentException>(() => TargetAddress.ParsePropertyValue("Bus Number 0, Port 1, LUN 0"));
		}

		[Fact]
		public void AddressesCompareByPartWithMinusOneMatchingAnyButEqualOnlyExactly()
		{
			// Parts are compared as bus, then target, then LUN. Here target 2 < 3 decides the
			// order before the LUN is looked at.
			Assert.True(new TargetAddress(1, 2, 3).CompareTo(new TargetAddress(1, 3, 0)) < 0);
			Assert.True(new TargetAddress(2, 0, 0).CompareTo(new TargetAddress(1, 9, 9)) > 0);
			// A -1 part compares as equal to any value, but Equals still needs an exact match.
			Assert.Equal(0, new TargetAddress(1, -1, 3).CompareTo(new TargetAddress(1, 5, 3)));
			Assert.False(new TargetAddress(1, -1, 3).Equals(new TargetAddress(1, 5, 3)));
		}
	}
}
