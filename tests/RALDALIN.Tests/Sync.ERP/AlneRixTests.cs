using System.Linq;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model.QueryParam;
using RALDALIN.Tests.Infrastructure.DataBase;
using Xunit;
using AlneRix = RALDALIN.Client.Business.Sync.ERP.Version.AlneRix.Base;
using AlneRixH = RALDALIN.Client.Business.Sync.ERP.Version.AlneRix.HBase;

namespace RALDALIN.Tests.Sync.ERP
{
    /// <summary>
    /// The AlneRix stock sync (actual mode) reads, on MariaDB, each linked goods' on-hand quantity summed
    /// over all its storage rows, and keeps it only when it differs from the last sent quantity or was
    /// never sent; unlinked goods stay out, and a linked goods with no storage rows counts as 0.
    /// Needs database raldalin_sys_data granted to the test user (.ci/run creates it).
    /// </summary>
    public class AlneRixTests
    {
        [Fact]
        public void ActualStockSumsStorageRowsAndKeepsOnlyChangedLinkedGoods()
        {
            const int shopId = 9311;
            IDataBase db = DataFactory.CreateDataBase(DataFactory.GetConnStr(Settings.MyHost, Settings.MyUser, Settings.MyPassword, Settings.MyDb, FactoryDBType.MySql), "", FactoryDBType.MySql);
            db.ExecSQL(@"create table if not exists raldalin_sys_data.RaldalinProductRelations (ID int auto_increment primary key, shopID int, EcShopSkuID varchar(50), ErpProductID varchar(50), OwnerID int);
                create table if not exists raldalin_sys_data.RaldalinStock (ID int auto_increment primary key, ShopID int, ErpProductID varchar(50), Qty decimal(18,4));
                create table if not exists t_base_goods_info (id varchar(50) primary key, name varchar(100));
                create table if not exists t_storage_summary (goodsid varchar(50), storageid varchar(20), existingnum int);
                delete from raldalin_sys_data.RaldalinProductRelations where shopID = 9311;
                delete from raldalin_sys_data.RaldalinStock where ShopID = 9311;
                delete from t_base_goods_info where id like 'AX9311%';
                delete from t_storage_summary where goodsid like 'AX9311%';
                insert into t_base_goods_info values ('AX9311A','A'), ('AX9311B','B'), ('AX9311C','C'), ('AX9311D','D');
                insert into t_storage_summary values ('AX9311A','01',3), ('AX9311A','02',4), ('AX9311B','01',5), ('AX9311D','01',9);
                insert into raldalin_sys_data.RaldalinProductRelations (shopID, EcShopSkuID, ErpProductID, OwnerID) values (9311,'S1','AX9311A',0), (9311,'S2','AX9311B',0), (9311,'S3','AX9311C',0);
                insert into raldalin_sys_data.RaldalinStock (ShopID, ErpProductID, Qty) values (9311,'AX9311B',5), (9311,'AX9311C',2);");

            var page = new AlneRix.Stock().GetActualStockCan(db, new QueryStockCanParam { shopID = shopId, pageCurrent = 1, pageSize = 50, ErpProductNo = "", ErpProductName = "" });

            Assert.Equal(new[] { "AX9311A:7", "AX9311C:0" }, page.data.Select(s => s.ErpProductNo + ":" + decimal.Parse(s.Qty).ToString("0")).ToArray());
            Assert.Equal(new[] { "S1", "S3" }, page.data.Select(s => s.EcShopSkuID).ToArray());
            Assert.Equal(2, page.rowCount);
        }

        /// <summary>
        /// The HBase adapter finds a warehouse by its ID in t_base_storage_info, the table its other
        /// warehouse lookups read.
        /// </summary>
        [Fact]
        public void HBaseWarehouseByIdIsReadFromTheStorageTable()
        {
            IDataBase db = DataFactory.CreateDataBase(DataFactory.GetConnStr(Settings.MyHost, Settings.MyUser, Settings.MyPassword, Settings.MyDb, FactoryDBType.MySql), "", FactoryDBType.MySql);
            db.ExecSQL(@"create table if not exists t_base_storage_info (id varchar(50) primary key, `name` varchar(100), `state` int);
                delete from t_base_storage_info where id like 'AX9312%';
                insert into t_base_storage_info values ('AX9312K','Main',1);");

            var warehouse = new AlneRixH.Config().GetKtypeInfoByKTypeID(db, "AX9312K");

            Assert.Equal("Main", warehouse?.KFullName);
        }
    }
}
