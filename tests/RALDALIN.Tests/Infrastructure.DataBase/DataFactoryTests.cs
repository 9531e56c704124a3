using System;
using System.IO;
using RALDALIN.Client.Infrastructure.DataBase;
using Xunit;

namespace RALDALIN.Tests.Infrastructure.DataBase
{
    public class DataFactoryTests
    {
        [Fact]
        public void CreateDataBase_PicksTheHelperOfTheType_AndNoneForAnUnknownType()
        {
            Assert.IsType<SQLiteHelper>(DataFactory.CreateDataBase("Data Source=x.db", "", FactoryDBType.Sqlite));
            Assert.IsType<PostgreSQLHelper>(DataFactory.CreateDataBase("Host=h", "", FactoryDBType.PostgreSQL));
            Assert.IsType<MySqlHelper>(DataFactory.CreateDataBase("Server=h", "", FactoryDBType.MySql));
            Assert.IsType<OracleHelper>(DataFactory.CreateDataBase("Data Source=h/s", "", FactoryDBType.Oracle));
            Assert.IsType<AccessDBHelper>(DataFactory.CreateDataBase("Data Source=a.mdb", "", FactoryDBType.Access));
            // FilePath has no helper, so no IDataBase comes back.
            Assert.Null(DataFactory.CreateDataBase("x", "", FactoryDBType.FilePath));
        }

        [Fact]
        public void OracleServer_WithoutAService_IsRejected()
        {
            // An Oracle server without a "/service" part is rejected; with one, the whole value
            // becomes the Data Source.
            Assert.Throws<Exception>(() => DataFactory.GetConnStr("dbhost", "u", "p", "", FactoryDBType.Oracle));
            Assert.Contains("Data Source=dbhost/orcl;", DataFactory.GetConnStr("dbhost/orcl", "u", "p", "", FactoryDBType.Oracle));
        }

        [Fact]
        public void ValidateConn_ForSQLite_ChecksThatTheFileExists()
        {
            // GetTempFileName creates an empty file, so the path exists.
            string file = Path.GetTempFileName();
            try
            {
                Assert.True(DataFactory.ValidateConn(file, "", "", FactoryDBType.Sqlite));
            }
            finally { File.Delete(file); }
            // Once the file is deleted, the same path fails validation.
            Assert.False(DataFactory.ValidateConn(file, "", "", FactoryDBType.Sqlite));
        }
    }
}
