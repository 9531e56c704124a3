using System;
using System.IO;
using System.Linq;
using RALDALIN.Client.Business.Sync.CustomEx;
using RALDALIN.Client.Infrastructure.DataBase;
using Xunit;
using V3 = RALDALIN.Client.Business.Sync.ERP.Version.V3;

namespace RALDALIN.Tests.Sync.ERP
{
    /// <summary>
    /// The multi-ledger V3 edition works on the current ledger's database only: without one it
    /// refuses instead of querying the master database.
    /// </summary>
    public class V3Tests
    {
        [Fact]
        public void MultiLedgerAdapterRefusesWithoutALedger()
        {
            // A GUID in the file name gives each run its own database file, so leftovers from
            // earlier runs are never read.
            string file = Path.Combine(Path.GetTempPath(), "h14-v3-" + Guid.NewGuid().ToString("N") + ".db");
            IDataBase master = DataFactory.CreateDataBase(DataFactory.GetConnStr(file, "", "", "", FactoryDBType.Sqlite), "", FactoryDBType.Sqlite);
            // The new SQLite file has no tables. The call therefore has to refuse before any
            // query, otherwise a database error would surface instead of BusinessException.
            var ex = Assert.Throws<BusinessException>(() => new V3.V3995Multi.Customer2().AddRaldalinSyncCustomer(master, 1, "1"));
            // The message is compared exactly, so rewording it breaks this test.
            Assert.Equal("账套信息不能为空", ex.Message);
        }

        [Fact]
        public void MultiLedgerPartnerCategoriesLeaveOutUnits()
        {
            string file = Path.Combine(Path.GetTempPath(), "h2-v3-" + Guid.NewGuid().ToString("N") + ".db");
            IDataBase db = DataFactory.CreateDataBase(DataFactory.GetConnStr(file, "", "", "", FactoryDBType.Sqlite), "", FactoryDBType.Sqlite);
            // This btype table has only the columns listed here. The two rows differ in sonnum,
            // usercode, fullname and bid.
            db.ExecSQL("create table btype (typeid text, usercode text, fullname text, sonnum int, parid text, bid int, deleted int);"
                + "insert into btype values ('0000100001','C1','Category',2,'00001',1,0);"
                + "insert into btype values ('0000100002','U1','Unit',0,'00001',2,0);");
            // Both rows have parid "00001", so the parent filter alone would return both. Only the
            // row with sonnum 2 is expected, and the unit row with sonnum 0 is left out.
            var list = new V3.V3995Multi.Config().GetBtypeInfoListByParID(db, "00001", true);
            Assert.Equal(new[] { "0000100001" }, list.Select(b => b.BtypeID));
        }
    }
}
