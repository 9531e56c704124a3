/*
 * Declares nine classes deriving from same-named CMSQIIV185 classes, and only Customer adds code.
 * Its AddBtype creates a trading-partner row for an order's store through the stored procedure
 * P_Bas_InsertB and resolves the new row's rec into ErpId. It signals failure by returning null
 * rather than throwing. GetErpBtypePriceCfgInfo runs a paged query that lists the shop's customer
 * relations. For each relation it picks the shop price id whose price column matches the
 * customer's preprice setting.
 */
using System;
using System.Linq;
using System.Text;
using RALDALIN.Client.Business.Sync.Utils;
using RALDALIN.Client.Business.Sync.ERP.Version.CM;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.APIResult;
using RALDALIN.Client.Infrastructure.DataBase;
using System.Data;
using RALDALIN.Client.Infrastructure.Extension;

namespace RALDALIN.Client.Business.Sync.ERP.Version.CM.C9196
{
    public class Customer : ERP.Version.CM.CMSQIIV185.Customer
    {
        /// <summary>
        /// 新增客户
        /// </summary>
        public override StoreModel AddBtype(IDataBase db, RaldalinConfig config, OrderIndexResult order, StoreModel rtnStore)
        {
            string proName = "P_Bas_InsertB";
            // Parid is always "00000" here, whatever the config holds.
            db.AddInParam("Parid", "00000");
            db.AddInParam("dbname", "Btype");
            db.AddInParam("FullName", rtnStore.storeName);
            db.AddInParam("Name", rtnStore.storeName);
            db.AddInParam("UserCode", rtnStore.storeNo);
            db.AddInParam("Area", "");
            db.AddInParam("TelAndAddress", order.addAddr);
            db.AddInParam("PostCode", "");
            db.AddInParam("Person", "");
            db.AddInParam("TaxNumber", "");
            db.AddInParam("Account", "");
            db.AddInParam("Artotal00", 0);
            db.AddInParam("Aptotal00", 0);
            db.AddInParam("Comment", "");
            // namepy carries the pinyin form of the store name built by PinyinHelper. The
            // remaining fields are empty strings or fixed numbers.
            db.AddInParam("namepy", PinyinHelper.GetPYString(rtnStore.storeName));
            db.AddInParam("isclient", 1);
            db.AddInParam("SettleId", "");
            db.AddInParam("AreatypeId", "");
            db.AddInParam("fax", "");
            db.AddInParam("preprice", 1);
            db.AddInParam("upperlimit", 0);
            db.AddInParam("aplimit", 0);
            db.AddInParam("Rdate", 0);
            db.AddInParam("deleted", 0);
            db.AddInParam("BankAcount", "");
            db.AddInParam("Email", "");
            db.AddInParam("ETypeID", "");
            db.AddInParam("isWeiWai", 0);
            db.AddInParam("AttnID", "");
            db.AddInParam("TaxRegNum", "");
            db.AddInParam("Mobile", rtnStore.Tel);
            db.AddInParam("SettleMode", 1);
            db.AddInParam("Comment1", "");
            db.AddInParam("Comment2", "");
            db.AddInParam("Comment3", "");
            db.AddInParam("Comment4", "");
            db.AddInParam("Comment5", "");
            db.AddInParam("Comment6", "");
            db.AddInParam("Comment7", "");
            db.AddInParam("Comment8", "");
            db.AddInParam("bQuality", 0);
            db.AddInParam("InputNo", "会计主管");
            db.AddOutParam("NewTypeID", DbType.String, 4000);
            db.AddOutParam("ErrMsg", DbType.String, 500);
            // Only the NewTypeID output is read afterwards. Success is judged solely by it being
            // non-empty, because neither ErrMsg nor a return code is consulted.
            db.ExecScalarByProc(proName);
            var newTypeID = db.GetOutParamValue<string>("NewTypeID");
            // ClearParam runs before the lookup query, so the parameters added for the procedure
            // are cleared before GetString executes.
            db.ClearParam();
            if (string.IsNullOrEmpty(newTypeID))
            {
                // Returning null leaves rtnStore untouched at this point, so callers must check
                // for null. At the second check below, ErpId has already been overwritten with the
                // empty lookup result.
                return null;
            }
            rtnStore.ErpId = db.GetString("select rec from btype where typeid='" + newTypeID + "'");
            if (string.IsNullOrEmpty(rtnStore.ErpId))
            {
                return null;
            }
            return rtnStore;
        }


        /// <summary>
        /// 获取电商客户价位配置
        /// </summary>
        public override QueryListResult<RaldalinCustomerRelations> GetErpBtypePriceCfgInfo(IDataBase db, RaldalinConfig cfg, int pageIndex, int pageSize, string keywrod)
        {
            // shopID is formatted into three places. The WHERE condition on a keeps only btype
            // rows that have a relation for this shop and a positive preprice. The subquery maps
            // preprice to a price column order: values below 6 add 1 and others subtract 1. So
            // preprice 3 gives ColumnOrder 4, and preprice 8 gives 7. It then takes the first
            // EcshopPriceID whose ErpPriceCode matches that column's DataField for the shop.
            string baseSql = string.Format(@"
               select  a.EcShopStoreID,a.ErpBtypeID,b.fullname as BFullName,
                (select top 1 EcshopPriceID from RaldalinPriceRelations r,T_JXC_PtypePriceColumn xw
                 where r.ErpPriceCode=xw.DataField
                and xw.ColumnOrder=(b.preprice+(CASE WHEN b.preprice <6 THEN 1 ELSE -1 END))  and r.shopID={0} ) as EcshopPriceID
                 from btype b
                 left join  RaldalinCustomerRelations a on  b.rec=a.ErpBtypeID and a.shopID={1}
                 where  b.rec=a.ErpBtypeID  and b.preprice>0 and a.shopID={2}
                ",cfg.shopID,cfg.shopID,cfg.shopID);

            // The page size must be set before AddSelect and GetResultToTable. The query is passed
            // as the derived table y together with y.EcShopStoreID.
            db.PageSize = pageSize;
            db.AddSelect("(" + baseSql + ")y", "y.EcShopStoreID");
            int currRecords, pageCount;
            // GetResultToTable returns the requested page and reports the total record count and
            // page count through out parameters. The result copies those counts along with the
            // page index and page size it was asked for.
            DataTable table =db.GetResultToTable(pageIndex, out currRecords, out pageCount);
            return new QueryListResult<RaldalinCustomerRelations>()
            {
                list = table.ToEntitiyList<RaldalinCustomerRelations>(),
                count = currRecords,
                pagecount = pageCount,
                pageindex = pageIndex,
                pagesize = pageSize
            };
        }

    }

    public class Customer2 : ERP.Version.CM.CMSQIIV185.Customer2
    {
    }

    public class Order : ERP.Version.CM.CMSQIIV185.Order
    {
    }

    public class OrderM2 : ERP.Version.CM.CMSQIIV185.OrderM2
    {
    }

    public class Price : ERP.Version.CM.CMSQIIV185.Price
    {
    }

    public class Price3 : ERP.Version.CM.CMSQIIV185.Price3
    {
    }

    public class Product : ERP.Version.CM.CMSQIIV185.Product
    {
    }

    public class Product2 : ERP.Version.CM.CMSQIIV185.Product2
    {
    }

    public class Stock : ERP.Version.CM.CMSQIIV185.Stock
    {
    }

    public class WLZ : ERP.Version.CM.CMSQIIV185.WLZ
    {
    }
}
