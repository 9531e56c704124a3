/*
 * Provides the S3 V20 product queries for syncing ERP product types with a shop. It pages products
 * eligible for adding or flagged as unsyncable, pages one level of product types not yet selected
 * for the shop, and inserts chosen type ids into RaldalinProductSelect. Each query builds raw SQL,
 * wraps or passes it to the IDataBase pager with y.ErpProductID or y.PtypeID as the second
 * argument, and maps the page table into entities for QueryListResult.
 */
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using System;
using System.Collections.Generic;
using System.Linq;

namespace RALDALIN.Client.Business.Sync.ERP.Version.S3.V20
{
    public class Product2 : IProduct2
    {
        public override QueryListResult<RaldalinProductRelations> GetAddProduct(IDataBase db, RaldalinConfig raldalinConfig, int pageIndex, int pageSize)
        {
            new Product().CurrentShopId = raldalinConfig.shopID;
            //弃用ptype直接从select取
            var wherelistSql = $@"
                                 and exists(
                                 select ID from qctproductSelect where ( erpProductId=p.typeId or erpProductId=LEFT(p.ParId,len(erpProductId)) ) and shopId={raldalinConfig.shopID}
                                )";


            var qctpselectlist = new List<RaldalinProductRelations>();
            var sql = ProductS3Helper.GetAddProductSql(raldalinConfig, wherelistSql, raldalinConfig.shopID, 0);

            int totalpageCount = 0, totalCount = 0;
            db.PageSize = pageSize;
            // The helper SQL becomes derived table y, so paging runs over its rows.
            db.AddSelect($"({sql})y", "y.ErpProductID");
            var result = db.GetResultToTable(pageIndex, out totalCount, out totalpageCount);

            var ptypelist = result.ToEntitiyList<RaldalinProductRelations>();

            return new QueryListResult<RaldalinProductRelations>()
            {
                list = ptypelist,
                count = totalCount,
                pagecount = totalpageCount,
                pageindex = pageIndex,
                pagesize = pageSize
            };
        }

        public override QueryListResult<PtypeInfo> GetPtypeList(IDataBase db, int shopId, int pageIndex, int pageSize, string pareId, string keyword)
        {
            // A null or empty pareId lists the children of parent id "00000".
            if (pareId.IsNullOrEmpty())
            {
                pareId = "00000";
            }
            // Single quotes are doubled so the value stays inside the SQL literal: "O'Neil"
            // becomes "O''Neil".
            var whereSql = " and ParId = '" + pareId.Replace("'", "''") + "' ";
            if (!keyword.IsNullOrEmpty())
            {
                whereSql += " and fullname like '%" + keyword.Replace("'", "''") + "%' ";
            }

            // Returns only undeleted types directly under pareId that this shop has not yet added
            // to RaldalinProductSelect, so chosen types drop out of the list.
            var sql = $@"select typeid as PtypeID,ParId as ParID,sonnum as Soncount,fullname as PFullName,usercode as PUserCode
                                 from Bas_PType a 
                                 WHERE a.deleted=0  
                                 AND not exists(select erpproductid from RaldalinProductSelect where a.typeid = erpProductId and shopId = {shopId}) {whereSql} ";

            int totalpageCount = 0, totalCount = 0;
            db.PageSize = pageSize;
            db.AddSelect($"({sql})y", "y.PtypeID");
            var result = db.GetResultToTable(pageIndex, out totalCount, out totalpageCount);

            var ptypelist = result.ToEntitiyList<PtypeInfo>();

            return new QueryListResult<PtypeInfo>()
            {
                list = ptypelist,
                count = totalCount,
                pagecount = totalpageCount,
                pageindex = pageIndex,
                pagesize = pageSize
            };

        }

        public override QueryListResult<RaldalinProductRelations> GetProductCanNot(IDataBase db, RaldalinConfig raldalinConfig, string ErpProductNo, string ErpProductName, string ReasonType, int pageCurrent, int pageSize)
        {
            // Same selection filter as GetAddProduct: the product itself or one of its ancestors
            // must be selected for this shop.
            var wherelistSql = $@"and exists(
                                 select ID from qctproductSelect where (erpProductId = p.typeid or erpProductId = LEFT(p.ParId, len(erpProductId)) ) and shopId ={raldalinConfig.shopID}
                                )";

            var sql = ProductS3Helper.GetProductCanNotSql(raldalinConfig, ReasonType, wherelistSql);
            List<RaldalinProductRelations> goodslist = new List<RaldalinProductRelations>();

            db.PageSize = pageSize;
            // Unlike GetAddProduct, the helper's SQL is passed without wrapping, and the filters
            // below refer to alias y.
            db.AddSelect($@"{sql}", "y.ErpProductID");
            // Number and name filters are independent Like conditions, added only when the text is
            // given.
            if (!string.IsNullOrEmpty(ErpProductNo))
            {
                db.AddWhereByTextBox("y.ErpProductNo", ErpProductNo, QueryOperator.Like);
            }
            if (!string.IsNullOrEmpty(ErpProductName))
            {
                db.AddWhereByTextBox("y.ErpProductName", ErpProductName, QueryOperator.Like);
            }

            int totalpageCount, totalCount;
            goodslist = db.GetResultToTable(pageCurrent, out totalCount, out totalpageCount).ToEntitiyList<RaldalinProductRelations>();

            return new QueryListResult<RaldalinProductRelations>()
            {
                list = goodslist,
                pagecount = totalpageCount,
                count = totalCount,
                pageindex = pageCurrent,
                pagesize = pageSize,
            };
        }


        public override bool AddRaldalinSyncProduct(IDataBase db, int shopId, string pIds)
        {
            var sql = " insert into RaldalinProductSelect (erpProductId, erpProductNo, ErpProductName, shopId) " +
                        " select typeid, usercode, fullname,{0} from Bas_PType where CHARINDEX(','+typeid+',',',' + '{1}' + ',') > 0";

            // shopId fills {0} and the quote-doubled id list fills {1}.
            sql = string.Format(sql, shopId, pIds?.Replace("'", "''"));

            return db.ExecSQL(sql);
        }
    }
}
