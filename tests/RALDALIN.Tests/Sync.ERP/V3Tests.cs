using System;
using System.IO;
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
            string file = Path.Combine(Path.GetTempPath(), "h14-v3-" + Guid.NewGuid().ToString("N") + ".db");
            IDataBase master = DataFactory.CreateDataBase(DataFactory.GetConnStr(file, "", "", "", FactoryDBType.Sqlite), "", FactoryDBType.Sqlite);
            var ex = Assert.Throws<BusinessException>(() => new V3.V3995Multi.Customer2().AddRaldalinSyncCustomer(master, 1, "1"));
            Assert.Equal("账套信息不能为空", ex.Message);
        }
    }
}
