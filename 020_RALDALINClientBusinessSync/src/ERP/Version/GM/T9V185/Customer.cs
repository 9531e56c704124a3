/*
 * Handles customers for this version. It pages through partner-to-shop price mappings and creates
 * a new ERP partner record for a shop store. GetErpBtypePriceCfgInfo wraps a join of btype and
 * RaldalinCustomerRelations in a paged query and maps each page to entities. AddBtype fills the
 * P_Bas_InsertB parameters and runs the procedure, then finds the new record's rec by the returned
 * type ID. It creates partners with preprice 1, which the price query maps to TradePrice0.
 */
using RALDALIN.Client.Model.APIResult;
using System;
using System.Data;
using System.Linq;
using System.Text;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Model;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Business.Sync.Utils;

namespace RALDALIN.Client.Business.Sync.ERP.Version.GM.T9V185
{
    public partial class Customer : Base.Customer
    {
        public override QueryListResult<RaldalinCustomerRelations> GetErpBtypePriceCfgInfo(IDataBase db, RaldalinConfig cfg, int pageIndex, int pageSize, string keywrod)
        {
            // Each partner's preprice selects its shop price ID by name: preprice 3 looks up
            // ErpPriceCode 'TradePrice2', and partners with preprice 0 or below are left out.
            // shopID is formatted into the text twice, once for the subquery and once for the
            // outer filter.
            string innerSql = string.Format(@"SELECT
                            qr.EcShopStoreID,
                            qr.ErpBtypeID,
                            bp.FullName AS BFullName,
                            (select top 1 EcshopPriceID from RaldalinPriceRelations where ErpPriceCode='TradePrice'+cast((bp.preprice-1) as varchar) and shopID={0})as EcshopPriceID 
                        FROM btype bp
                        INNER JOIN RaldalinCustomerRelations qr ON qr.ErpBtypeID=bp.Rec 
                        WHERE bp.preprice>0 and qr.shopId={1}
                        ", cfg.shopID, cfg.shopID);
            db.AddSelect(string.Format("({0}) y", innerSql), "y.EcShopStoreID");
            // PageSize must be set before GetResultToTable. That call returns a single page and
            // reports the total row count and page count through its out parameters.
            db.PageSize = pageSize;
            int count, pagecount;
            var dt = db.GetResultToTable(pageIndex, out count, out pagecount);
            return new QueryListResult<RaldalinCustomerRelations>()
            {
                count = count,
                pagecount = pagecount,
                pageindex = pageIndex,
                pagesize = pageSize,
                list = dt.ToEntitiyList<RaldalinCustomerRelations>()
            };
        }

        #region 新增往来单位
        public override StoreModel AddBtype(IDataBase db, RaldalinConfig config, OrderIndexResult order, StoreModel rtnStore)
        {
            string sp = "P_Bas_InsertB";
            /// <summary>
            /// 商城会员父级编号
            /// </summary>
            string Parid = "00000";
            // Parid stays "00000" unless config has an ExtInfo entry whose KeyWord is the
            // ShopCustomerHigherStoreNo name and whose value is non-empty. Only config is
            // null-checked; order and rtnStore must be non-null.
            if (config != null && config.ExtInfo != null && config.ExtInfo.Count > 0)
            {
                var tempExt = config.ExtInfo.Find(x => x.KeyWord == EnumIdentification.ShopCustomerHigherStoreNo.ToString());
                if (tempExt != null && !string.IsNullOrEmpty(tempExt.KeyValue))
                {
                    Parid = tempExt.KeyValue;
                }
            }
            db.AddInParam("Parid", Parid);
            db.AddInParam("dbname", "Btype");
            db.AddInParam("FullName", rtnStore.storeName);
            db.AddInParam("Name", rtnStore.storeName);
            /// <summary>
            /// 往来单位商城代码
            /// </summary>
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
            // Both output parameters are registered before ExecScalarByProc runs; afterwards only
            // NewTypeID is read.
            db.AddOutParam("NewTypeID", DbType.String, 4000);
            db.AddOutParam("ErrMsg", DbType.String, 500);
            db.ExecScalarByProc(sp);
            // NewTypeID is read before ClearParam, and the parameters are cleared before the
            // follow-up GetString query.
            string newTypeID = db.GetOutParamValue<string>("NewTypeID");
            db.ClearParam();
            // An empty NewTypeID returns null before ErpId is touched.
            if (string.IsNullOrEmpty(newTypeID))
            {
                return null;
            }
            // The type ID is quoted by doubling single quotes. ErpId is assigned even when the
            // lookup returns empty, so a null result can leave rtnStore holding an empty ErpId. On
            // success, the same rtnStore instance is returned.
            rtnStore.ErpId = db.GetString("select rec from btype where typeid='" + newTypeID.Replace("'", "''") + "'");
            if (string.IsNullOrEmpty(rtnStore.ErpId))
            {
                return null;
            }
            else
            {
                return rtnStore;
            }
        }
        #endregion
    }
}
