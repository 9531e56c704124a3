/*
 * Lists ERP warehouses for a shop, one page at a time, each left-joined to its storage relation.
 * The optional number and name filters are sent as parameters on the db object. The raw SQL is
 * wrapped as derived table y, which the query builder then pages and orders by y.ErpStorageID. The
 * matching delete method does nothing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Infrastructure.Extension;

namespace RALDALIN.Client.Business.Sync.ERP.Version.AlneRix.HBase
{
    public class Stock : global::RALDALIN.Client.Business.Sync.ERP.Interface.IStock
    {
        #region[ 方法 ]

        #region[仓库]

        public override void GetErpDeleteRaldalinStorageRelations(IDataBase db, int shopId)
        {
            // Does nothing, so no storage relations are removed for the shop.
            return;
        }

        #endregion

        /// <summary>
        /// 获取钱常天仓库
        /// </summary>
        public override List<RaldalinStorageRelations> GetRaldalinStorageRelations(IDataBase db,
            string EcShopStorageNo, string EcShopStorageName, string RelationsType, string stypeType,
            int shopID, int pageCurrent, int pageSize, out int rowCount)
        {
            // Only warehouses whose state is 1 are listed, whether or not they have a relation.
            System.Text.StringBuilder sbSql = new System.Text.StringBuilder(string.Format(
                            @"select 
                                qs.ID,
                                qs.EcShopStorageID,
                                qs.EcShopStorageNo,
                                qs.EcShopStorageName,
                                qs.IsEcDelete,
                                s.id as ErpStorageID,
                                s.id as ErpStorageNo,
                                s.name as ErpStorageName,
                                qs.CreateTime
                            from t_base_storage_info s
                            LEFT JOIN {0}RaldalinStorageRelations qs on s.id=qs.ErpStorageID and qs.shopID={1}
                            where s.`state`=1", "raldalin_sys_data.", shopID));

            // RelationsType "1" keeps only mapped warehouses, "2" keeps only unmapped ones, and
            // any other value keeps both.
            if (RelationsType == "1")
            {
                //已对应
                sbSql.Append(" and qs.ID is not null");
            }
            else if (RelationsType == "2")
            {
                //未对应
                sbSql.Append(" and qs.ID is null");
            }
            if (!string.IsNullOrWhiteSpace(EcShopStorageNo))
            {
                // The value is wrapped in % on each side, so "A1" matches any warehouse id that
                // contains A1. The parameter stays on db until GetResultToTable runs.
                db.AddInParam("EcShopStorageNo", "%" + EcShopStorageNo + "%");
                sbSql.Append(" and s.id like @EcShopStorageNo");
            }
            if (!string.IsNullOrWhiteSpace(EcShopStorageName))
            {
                db.AddInParam("EcShopStorageName", "%" + EcShopStorageName + "%");
                sbSql.Append(" and s.name like @EcShopStorageName");
            }

           // Wrapping the query as y lets the builder count and page over the whole filtered set.
           db.AddSelect(string.Format("({0}) y", sbSql), "y.ErpStorageID");

            db.PageSize = pageSize;
            int pageCount;
            // The page size is set before GetResultToTable, which reads it to cut the page and
            // compute rowCount.
            return db.GetResultToTable(pageCurrent, out rowCount, out pageCount).ToEntitiyList<RaldalinStorageRelations>();
        }

        #endregion
    }
}
