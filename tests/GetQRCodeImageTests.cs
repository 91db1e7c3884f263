/*
 * Checks that Generator returns a square bitmap with no quiet zone, sized modules times pixels per
 * module, and that longer text gets a larger code.
 */
using System.Drawing;
using Xunit;

namespace P038_ODM_utility.Tests
{
    public class GetQRCodeImageTests
    {
        [Fact]
        public void Generator_DrawsVersion1CodeWithoutQuietZone_AndGrowsWithText()
        {
            using (Bitmap small = GetQRCodeImage.Generator("ODM", 4))
            using (Bitmap large = GetQRCodeImage.Generator(new string('A', 200), 4))
            {
                // "ODM" fits version 1, 21 modules wide, so 4 px each gives 84 px.
                Assert.Equal(21 * 4, small.Width);
                Assert.Equal(small.Width, small.Height);
                // A black corner pixel means the finder pattern starts at the edge.
                Assert.Equal(Color.Black.ToArgb(), small.GetPixel(0, 0).ToArgb());
                Assert.True(large.Width > small.Width);
            }
        }
    }
}
