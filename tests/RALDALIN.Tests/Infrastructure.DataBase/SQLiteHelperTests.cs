using System;
using System.IO;
using RALDALIN.Client.Infrastructure.DataBase;
using Xunit;

namespace RALDALIN.Tests.Infrastructure.DataBase
{
    /// <summary>SQLiteHelper as the web UI uses it for its local login store.</summary>
    public class SQLiteHelperTests : IDisposable
    {
        private readonly string _file = Path.Combine(Path.GetTempPath(), "h004b-" + Guid.NewGuid().ToString("N") + ".db");

        private SQLiteHelper NewDb()
        {
            // Every test gets its own file, so the table and rows start empty.
            return SQLiteHelper.instance(DataFactory.GetConnStr(_file, "", "", "", FactoryDBType.Sqlite));
        }

        [Fact]
        public void StoredLogin_IsFoundByItsToken()
        {
            SQLiteHelper db = NewDb();
            db.ExecSQLWithOpen("CREATE TABLE IF NOT EXISTS \"user\" (\"Id\" INTEGER NOT NULL, \"token\" VARCHAR(200) NOT NULL, PRIMARY KEY (\"Id\"))");
            db.AddParamter("Id", 1);
            db.AddParamter("token", "tk-1");
            Assert.True(db.ExecSQLWithOpen("insert into user (Id, token) values (@Id, @token)"));

            // The parameter is added again before every query, as the insert did before.
            db.AddParamter("token", "tk-1");
            Assert.Single(db.GetDataTable("select Id from user where token=@token").Rows);
            db.AddParamter("token", "tk-2");
            Assert.Empty(db.GetDataTable("select Id from user where token=@token").Rows);
            db.closeConn();
        }

        [Fact]
        public void BadSql_GivesFalseAndNull_InsteadOfThrowing()
        {
            SQLiteHelper db = NewDb();
            // Unlike the IDataBase helpers in DataBaseJobs, these calls report bad SQL as false or
            // null instead of throwing.
            Assert.False(db.ExecSQLWithOpen("insert into missing values (1)"));
            Assert.Null(db.GetDataTable("select * from missing"));
            db.closeConn();
        }

        public void Dispose()
        {
            System.Data.SQLite.SQLiteConnection.ClearAllPools();
            foreach (string f in new[] { _file, _file + "-wal", _file + "-shm" })
            {
                try { File.Delete(f); } catch (IOException) { }
            }
        }
    }
}
