using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using RALDALIN.Client.Infrastructure.DataBase;
using Xunit;

namespace RALDALIN.Tests.Infrastructure.DataBase
{
    /// <summary>
    /// The jobs the programs run through IDataBase, as DataFactory hands it out, on each engine
    /// that runs on this machine (SQLite file, PostgreSQL and MariaDB on 127.0.0.1).
    /// </summary>
    public abstract class DataBaseJobs
    {
        public class Item
        {
            public int Id { get; set; }
            public string Code { get; set; }
            public int Qty { get; set; }
        }

        protected abstract IDataBase NewDb();

        /// <summary>
        /// xUnit builds a new instance for every test, so each test gets its own table.
        /// </summary>
        private readonly string _table = "t_h004b_" + Guid.NewGuid().ToString("N").Substring(0, 8);

        private IDataBase NewTable()
        {
            IDataBase db = NewDb();
            db.ExecSQL("create table " + _table + " (id int primary key, code varchar(20), qty int)");
            return db;
        }

        private void Insert(IDataBase db, int id, string code, int qty)
        {
            db.AddInParam("id", id);
            db.AddInParam("code", code);
            db.AddInParam("qty", qty);
            db.ExecSQL("insert into " + _table + " (id, code, qty) values (@id, @code, @qty)");
        }

        private void Drop()
        {
            // Runs from each test's finally block, so the table is dropped even when an assertion
            // fails.
            NewDb().ExecSQL("drop table " + _table);
        }

        [Fact]
        public void ParameterisedWrite_IsReadBackAsValuesTablesAndEntities()
        {
            IDataBase db = NewTable();
            try
            {
                Insert(db, 1, "A1", 3);

                db.AddInParam("code", "A1");
                Assert.Equal(3, db.GetInt32("select qty from " + _table + " where code = @code"));
                Assert.Equal("A1", db.GetString("select code from " + _table));
                Assert.Single(db.GetDataTable("select * from " + _table).Rows);
                Item item = db.GetEntityList<Item>("select id, code, qty from " + _table).Single();
                Assert.Equal(new object[] { 1, "A1", 3 }, new object[] { item.Id, item.Code, item.Qty });
            }
            finally { Drop(); }
        }

        [Fact]
        public void Rollback_UndoesTheWrite_AndCommit_KeepsIt()
        {
            IDataBase db = NewTable();
            try
            {
                db.BeginTransaction();
                Insert(db, 1, "A1", 1);
                db.RollbackTransaction();
                // The rolled-back insert leaves no row behind.
                Assert.Equal(0, db.GetInt32("select count(*) from " + _table));

                db.BeginTransaction();
                Insert(db, 2, "B2", 2);
                Assert.True(db.CommitTransaction());
                // id 2 is the only row, so the single-value read must return it.
                Assert.Equal(2, db.GetInt32("select id from " + _table));
            }
            finally { Drop(); }
        }

        [Fact]
        public void FailedQueryInATransaction_Throws_AndRollsTheWriteBack()
        {
            IDataBase db = NewTable();
            try
            {
                db.BeginTransaction();
                Insert(db, 1, "A1", 1);
                // The failing query inside the open transaction must also undo the insert made
                // before it.
                Assert.ThrowsAny<Exception>(() => db.GetDataTable("select * from t_h004b_missing"));
                // After the failure the insert is gone, so the count is 0.
                Assert.Equal(0, db.GetInt32("select count(*) from " + _table));
            }
            finally { Drop(); }
        }

        [Fact]
        public void PagedQuery_CountsTheFilteredRows_AndClampsThePageIndex()
        {
            IDataBase db = NewTable();
            try
            {
                // qty equals id, so the filter qty >= 2 keeps ids 2 to 5: 4 rows, or 2 pages of 2,
                // and page 2 holds ids 4 and 5.
                for (int i = 1; i <= 5; i++) Insert(db, i, "C" + i, i);

                int rowCount, pageCount;
                db.AddSelect(_table, "id");
                db.AddFilter("qty >= 2");
                db.PageSize = 2;
                DataTable page = db.GetResultToTable(2, out rowCount, out pageCount);
                Assert.Equal(new[] { 4, 5 }, page.Rows.Cast<DataRow>().Select(r => Convert.ToInt32(r["id"])));
                Assert.Equal(4, rowCount);
                Assert.Equal(2, pageCount);

                // Past the last page the last page comes back.
                db.AddSelect(_table, "id");
                db.PageSize = 2;
                page = db.GetResultToTable(9, out rowCount, out pageCount);
                Assert.Equal(new[] { 5 }, page.Rows.Cast<DataRow>().Select(r => Convert.ToInt32(r["id"])));
                Assert.Equal(3, pageCount);
            }
            finally { Drop(); }
        }

        [Fact]
        public void FailedSql_Throws_AndIsQueuedForTheRegisteredShop()
        {
            IDataBase db = NewDb();
            var shop = new ExcepitonShopInfo { ShopId = 7, appId = "app" };
            // The shop info is registered against this db, so its failures carry its DataBaseKey.
            DataBaseExceptionCollector.RegistorEcShopInfo(db, shop);

            Assert.ThrowsAny<Exception>(() => db.ExecSQL("select * from t_h004b_missing"));

            // The queue is static and shared by every test, so only the last entry with this db's
            // key is checked.
            DbExcepitonParam queued = DataBaseExceptionCollector.exceptionQueue.ToArray().Last(p => p.dataBaseKey == db.DataBaseKey);
            Assert.Contains("t_h004b_missing", queued.error.Message);
            Assert.Same(shop, DataBaseExceptionCollector.GetExcepitonShopInfo(queued));
        }
    }
}
