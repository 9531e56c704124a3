using System.IO;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Tests.Infrastructure.DataBase;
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

        [Fact]
        public void AddImage_KeepsTheNoteTheCallerSet()
        {
            string file = Path.GetTempFileName();
            File.WriteAllText(file, "not a picture");
            var image = new SmartImage { ImageName = "a", FilePath = file, Note = "front view" };
            // The insert batch is SQL Server's, so MariaDB refuses it; the file is read before that.
            IDataBase db = DataFactory.CreateDataBase(DataFactory.GetConnStr(Settings.MyHost, Settings.MyUser, Settings.MyPassword, Settings.MyDb, FactoryDBType.MySql), "", FactoryDBType.MySql);

            image.AddImage(db);

            File.Delete(file);
            Assert.Equal("front view", image.Note);
        }
    }
}
