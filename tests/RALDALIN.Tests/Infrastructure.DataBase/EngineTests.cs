using System;
using System.Collections.Generic;
using System.IO;
using RALDALIN.Client.Infrastructure.DataBase;
using Xunit;

namespace RALDALIN.Tests.Infrastructure.DataBase
{
    public class SQLiteJobs : DataBaseJobs, IDisposable
    {
        /// <summary>
        /// A unique file per instance keeps tests and runs from sharing a database.
        /// </summary>
        private readonly string _file = Path.Combine(Path.GetTempPath(), "h004b-" + Guid.NewGuid().ToString("N") + ".db");

        protected override IDataBase NewDb()
        {
            return DataFactory.CreateDataBase(DataFactory.GetConnStr(_file, "", "", "", FactoryDBType.Sqlite), "", FactoryDBType.Sqlite);
        }

        [Fact]
        public void ListDataFast_InsertsEveryRowInOneGo()
        {
            IDataBase db = NewDb();
            db.ExecSQL("create table fast (id int, code varchar(20))");
            // Positional "?" placeholders: each object[] is one row, with its values in column
            // order.
            db.SubmitListDataFast("insert into fast (id, code) values (?, ?)", new List<object[]> { new object[] { 1, "a" }, new object[] { 2, "b" } });
            Assert.Equal("b", db.GetString("select code from fast where id = 2"));
        }

        public void Dispose()
        {
            // Pooled connections can keep the file open; clearing the pools first lets the delete
            // succeed.
            System.Data.SQLite.SQLiteConnection.ClearAllPools();
            // The -wal and -shm side files exist only in WAL mode, and an IOException is ignored
            // so cleanup never fails a test.
            foreach (string f in new[] { _file, _file + "-wal", _file + "-shm" })
            {
                try { File.Delete(f); } catch (IOException) { }
            }
        }
    }

    public class PostgreSQLJobs : DataBaseJobs
    {
        protected override IDataBase NewDb()
        {
            string conStr = DataFactory.GetConnStr(Settings.PgHost, Settings.PgUser, Settings.PgPassword, Settings.PgDb, FactoryDBType.PostgreSQL);
            return DataFactory.CreateDataBaseByShopId(conStr, "", FactoryDBType.PostgreSQL, 0);
        }

        [Fact]
        public void ValidateConn_IsTrueForTheServer_AndFalseForAWrongPassword()
        {
            Assert.True(DataFactory.ValidateConn(Settings.PgHost, Settings.PgUser, Settings.PgPassword, Settings.PgDb, FactoryDBType.PostgreSQL));
            // A wrong password gives false rather than an exception.
            Assert.False(DataFactory.ValidateConn(Settings.PgHost, Settings.PgUser, "wrong", Settings.PgDb, FactoryDBType.PostgreSQL));
        }
    }

    public class MariaDbJobs : DataBaseJobs
    {
        protected override IDataBase NewDb()
        {
            string conStr = DataFactory.GetConnStr(Settings.MyHost, Settings.MyUser, Settings.MyPassword, Settings.MyDb, FactoryDBType.MySql);
            return DataFactory.CreateDataBase(conStr, "", FactoryDBType.MySql);
        }

        [Fact]
        public void ValidateConn_IsTrueForTheServer_AndFalseForAWrongPassword()
        {
            Assert.True(DataFactory.ValidateConn(Settings.MyHost, Settings.MyUser, Settings.MyPassword, Settings.MyDb, FactoryDBType.MySql));
            Assert.False(DataFactory.ValidateConn(Settings.MyHost, Settings.MyUser, "wrong", Settings.MyDb, FactoryDBType.MySql));
        }

        [Fact]
        public void CheckConnection_ReportsAWrongPasswordAsFalse()
        {
            Assert.True(NewDb().CheckConnection());
            string bad = DataFactory.GetConnStr(Settings.MyHost, Settings.MyUser, "wrong", Settings.MyDb, FactoryDBType.MySql);
            // CheckConnection reports the failed login as false instead of throwing.
            Assert.False(DataFactory.CreateDataBase(bad, "", FactoryDBType.MySql).CheckConnection());
        }
    }
}
