/*
 * SoftRAIDDriver against the stand-in SoftRAID control device: extents by set number and by member
 * disk, set numbers of virtual disks, and what it gives with no driver attached.
 */
using System.Linq;
using DaldeNor;
using StandIns;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace DaldeNor.Tests
{
	public class SoftRAIDDriverTests
	{
		[Fact]
		public void ExtentsComeFromTheArrayBySetOrMemberDiskLeavingOutEmptyOnes()
		{
			using (var driver = new StandInSoftRAID())
			{
				driver.AddArray(2, 9, (6, 0, 100));
				driver.AddArray(3, 7, (1, 1024, 4096), (2, 0, 0), (4, 2048, 4096));
				var expected = new[] { (1, 1024L, 4096L), (4, 2048L, 4096L) };

				Assert.Equal(expected, SoftRAIDDriver.GetMemberExtentsFromRaidNumber(3).Select(e => (e.DiskNumber, e.StartingOffset, e.ExtentLength)));
				Assert.Equal(expected, SoftRAIDDriver.GetMemberExtentsFromDiskNumber(4).Select(e => (e.DiskNumber, e.StartingOffset, e.ExtentLength)));
				Assert.Empty(SoftRAIDDriver.GetMemberExtentsFromRaidNumber(5));
			}
		}

		[Fact]
		public void NoDriverGivesNoExtents()
		{
			Assert.Empty(SoftRAIDDriver.GetMemberExtentsFromRaidNumber(3));
		}

		[Fact]
		public void VirtualDiskGivesItsSetNumberOrNull()
		{
			using (var driver = new StandInSoftRAID())
			{
				driver.AddArray(3, 7, (1, 0, 4096));

				Assert.Equal(3, SoftRAIDDriver.TryGetRaidSetNumberFromVirtualDiskNumber(7));
				Assert.Null(SoftRAIDDriver.TryGetRaidSetNumberFromVirtualDiskNumber(8));
			}
		}
	}
}
