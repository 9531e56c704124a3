using System;
using System.Data;
using System.IO;
using System.Linq;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using Xunit;

namespace RALDALIN.Tests.Infrastructure
{
    public class QueryOperatorTests : IDisposable
    {
        /// <summary>
        /// Each test instance gets its own SQLite file, which Dispose removes.
        /// </summary>
        private readonly string _file = Path.Combine(Path.GetTempPath(), "h004in-" + Guid.NewGuid().ToString("N") + ".db");

        [Fact]
        public void InOperator_FiltersThePagedQueryByTheCommaSeparatedList()
        {
            IDataBase db = DataFactory.CreateDataBase(DataFactory.GetConnStr(_file, "", "", "", FactoryDBType.Sqlite), "", FactoryDBType.Sqlite);
            db.ExecSQL("create table sku (id int primary key, code varchar(20)); insert into sku values (1,'a'),(2,'b'),(3,'c');");

            int rowCount, pageCount;
            db.AddSelect("sku", "id");
            // The comma-separated text becomes an IN list of 1 and 3.
            db.AddWhereByTextBox("id", "1,3", QueryOperator.In);
            DataTable page = db.GetResultToTable(1, out rowCount, out pageCount);

            // The ids are sorted because the paged query does not fix a row order.
            Assert.Equal(new[] { 1, 3 }, page.Rows.Cast<DataRow>().Select(r => Convert.ToInt32(r["id"])).OrderBy(i => i));
            Assert.Equal(2, rowCount);
        }

        public void Dispose()
        {
            // Pooled connections keep the file open, so the pools are cleared before the delete. A
            // delete that still fails is ignored.
            System.Data.SQLite.SQLiteConnection.ClearAllPools();
            try { File.Delete(_file); } catch (IOException) { }
        }
    }
}
