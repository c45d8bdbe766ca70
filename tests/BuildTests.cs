using Xunit;

namespace ZALRELIN.Device.IOS.Tests
{
	public class BuildTests
	{
		[Fact]
		public void LibraryLoads()
		{
			Assert.NotNull(typeof(FluxJpeg.Core.Decoder.BlockUpsamplingMode).Assembly);
		}
	}
}
