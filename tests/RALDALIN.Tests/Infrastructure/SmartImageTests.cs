using RALDALIN.Client.Infrastructure;
using Xunit;

namespace RALDALIN.Tests.Infrastructure
{
    public class SmartImageTests
    {
        [Fact]
        public void ImageURL_LeavesASavedImageUnchanged()
        {
            var image = new SmartImage(new ImageInfo { ImageID = 5, ImageName = "a", FilePath = "/images/a.jpg" });

            string url = image.ImageURL;

            // A change would mark the file as replaced, and saving would queue it for deletion.
            Assert.False(image.IsUpdateImage);
            Assert.Equal("/images/a.jpg", image.FilePath);
        }
    }
}
