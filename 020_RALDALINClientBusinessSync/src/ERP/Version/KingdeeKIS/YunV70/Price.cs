/*
 * Reads product prices for one shop from a Kingdee KIS database so they can be synced.
 * GetProductPrice pages through base prices already stored in the sync database, joined to ERP
 * items, barcodes and product relations. GetUnSyncProductPrice pages through ERP items whose
 * configured price columns no longer match the stored base price, or that have no stored price
 * yet. Both build their filter through GetProductWhereByDcWhere, which registers parameters on the
 * same db object, then wrap the SQL as derived table y and page it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.QueryParam;
using RALDALIN.Client.Business.Sync.RALDALIN;
using RALDALIN.Client.Infrastructure.Extension;

namespace RALDALIN.Client.Business.Sync.ERP.Version.KingdeeKIS.YunV70
{
    public class Price : IPrice
    {
        /// <summary>
        /// 预售价格列名  数据库字段对应 预售价格：PrePrice 预售价：SavePrice 预售金额：SaveamountPrice
        /// 用于支持 K3Cloud 特殊客户：手机客户端的价格显示内容可能只配置了 1，2，3对于其他所有价格类型对应的ID及值 IDN ValueN  也只配置了 1，2，3，那么 这个时候  价格的显示要改由  PrePrice替代 否则客户端报错 
        /// </summary>
        /// <returns></returns>
        public override string GetPreSalePriceColName()
        {
            // A fixed column name; the summary above explains when clients fall back to it.
            return "PrePrice";
        }

        // k3Cloud价格类型
        Dictionary<int,string> _PriceTypeTest = null;
        /// <summary>
        /// Built on first access from a new Product and cached for this instance. The indexer
        /// throws KeyNotFoundException when a configured price type has no entry, and
        /// GetUnSyncProductPrice indexes it directly.
        /// </summary>
        protected virtual Dictionary<int,string> PriceTypeTest
        {
            get
            {
                if (_PriceTypeTest == null)
                {
                    _PriceTypeTest = new Product().PriceTypeTest;    
                }
                return _PriceTypeTest;
            }
        }

        /// <summary>
        /// 分页返回各类价格数据
        /// </summary>
        /// <param name="db">数据库连接</param>
        /// <param name="dicWhere">参数{ERP货号,ERP品名,同步状态}</param>
        /// <param name="pageIndex">页码</param>
        /// <param name="pageSize">页大小</param>
        public override List<RaldalinProductRelations> GetProductPrice(IDataBase db, RaldalinConfig cfg, Dictionary<string, string> dicWhere, int pageIndex, int pageSize, out int rowCount, out int pageCount)
        {
            //自定义条件
            string wherestr = GetProductWhereByDcWhere(db, dicWhere);

             // The WHERE tests p.FDeleted and qp, so only rows with an undeleted item and a
             // relation for cfg.shopID survive both LEFT JOINs. An item with several barcodes
             // yields one row per barcode. The "raldalin_sys_data.." prefix qualifies tables in
             // that database.
             string sql = string.Format(@"
                select  p.FItemID as ErpProductID,p.FNumber as ErpProductNo,p.FName as ErpProductName,d.FBarCode as barCode,
                qbp.Price,qbp.MktPrice,qbp.CostPrice,qbp.unit,qbp.unitId,qbp.remark
                from {0}raldalinProductBasePrice qbp
                left join t_ICItem p on p.FItemID=qbp.erpProductId  and qbp.shopId={1}
                left join t_Barcode d on d.FItemID=p.FItemID 
                LEFT JOIN {2}RaldalinProductRelations qp on qp.ErpProductID=p.FItemID and qp.shopID={3}
                where p.FDeleted=0 and qp.ErpProductID=p.FItemID and qp.shopID={4}
                {5}",
              "raldalin_sys_data..", cfg.shopID
              ,"raldalin_sys_data..", cfg.shopID
              , cfg.shopID
              , wherestr);

            // The query becomes derived table y so the paging layer can treat it as a plain
            // source; wherestr refers to aliases p and qbp inside it.
            db.AddSelect(string.Format("({0})y", sql), "y.ErpProductID");

            db.PageSize = pageSize;

            // rowCount and pageCount come from the paging call, and each row is mapped onto a
            // RaldalinProductRelations entity.
            return db.GetResultToTable(pageIndex, out rowCount, out pageCount).ToEntitiyList<RaldalinProductRelations>();
        }

        /// <summary>
        /// 分页返回各类价格数据
        /// </summary>
        /// <param name="db">数据库连接</param>
        /// <param name="dicWhere">参数{ERP货号,ERP品名}</param>
        /// <param name="pageIndex">页码</param>
        /// <param name="pageSize">页大小</param>
        public override List<RaldalinProductRelations> GetUnSyncProductPrice(IDataBase db, RaldalinConfig cfg, Dictionary<string, string> dicWhere, int pageIndex, int pageSize, out int rowCount, out int pageCount)
        {
            ConvertHelper.LongToMSSqlTimeSpan(new RaldalinDal().GetMaxSyncProductPriceTime(db, cfg.shopID));

            //自定义条件
            string wherestr = GetProductWhereByDcWhere(db, dicWhere);


            // Price, MktPrice and CostPrice are read from whichever item columns PriceTypeTest
            // maps the three configured types to. The same three columns are compared with the
            // stored base price. The "qbp.id is null" branch is needed because comparing against a
            // missing stored row yields unknown rather than true, so never-synced items would
            // otherwise be dropped.
            string sql = string.Format(
@"
                select  
                    p.FItemID as ErpProductID,
                    p.FNumber as ErpProductNo,
                    p.FName as ErpProductName,
                    p.FBarCode as barCode,
                    p.{0} as Price,
                    p.{1} as MktPrice,
                    p.{2} as CostPrice,
                    convert(bigint, getdate()) PriceUpdateTime,
                    qp.EcShopProductID,
                    qp.EcShopSkuID,
                    qp.ShopId,
                    p.FUnitID as UnitID,
                    u.FName as unit
                from t_ICItem p 
                left join t_MeasureUnit u on p.FUnitID=u.FMeasureUnitID
                LEFT JOIN {3}RaldalinProductRelations qp on qp.ErpProductID=p.FItemID and qp.shopID={4}
                LEFT join {5}RaldalinProductBasePrice qbp on p.FItemID=qbp.erpProductId and qbp.shopId={6}
                where p.FDeleted=0 and qp.ErpProductID=p.FItemID 
                AND (p.{7}!=qbp.Price or p.{8}!=qbp.MktPrice or p.{9}!=qbp.CostPrice or qbp.id is null  )
                {10}", PriceTypeTest[cfg.PriceType], PriceTypeTest[cfg.MktPriceType], PriceTypeTest[cfg.CostPriceType], "raldalin_sys_data..", cfg.shopID, "raldalin_sys_data..", cfg.shopID, PriceTypeTest[cfg.PriceType], PriceTypeTest[cfg.MktPriceType],
              PriceTypeTest[cfg.CostPriceType], wherestr);

            // Same derived-table wrapping as GetProductPrice, but with an explicit ascending sort
            // on ErpProductID so pages stay stable between calls.
            db.AddSelect(string.Format("({0})y", sql), "y.ErpProductID");
            //排序方式
            db.SortColumnNames = "y.ErpProductID asc";
            // Must be set before GetResultToTable, which pages using this size.
            db.PageSize = pageSize;
            return db.GetResultToTable(pageIndex, out rowCount, out pageCount).ToEntitiyList<RaldalinProductRelations>();
        }


        /// <summary>
        /// Returns AND clauses to append after an existing WHERE, or an empty string for a null or
        /// empty dictionary. Parameters are added to db as a side effect, so the same db must run
        /// the query.
        /// </summary>
        protected string GetProductWhereByDcWhere(IDataBase db, Dictionary<string, string> dicWhere)
        {
            string wherestr = "";

            if (dicWhere != null)
            {
                if (dicWhere.ContainsKey("ErpProductNo"))
                {
                    db.AddInParam("ErpProductNo", dicWhere["ErpProductNo"]);
                    // Substring match: for a value "A1", any FNumber containing "A1" matches.
                    wherestr += " AND p.FNumber like '%'+@ErpProductNo+'%' ";
                }
                if (dicWhere.ContainsKey("ErpProductName"))//请注意别人的传参通常都是ProductName所以 如果你配置不当 搜索回有问题
                {
                    db.AddInParam("ErpProductName", dicWhere["ErpProductName"]);
                    wherestr += " AND p.FName like '%'+@ErpProductName+'%'";
                }
                // A blank or whitespace State is ignored rather than matching empty states.
                if (dicWhere.ContainsKey("State") && !string.IsNullOrWhiteSpace(dicWhere["State"]))
                {
                    db.AddInParam("State", dicWhere["State"]);

                    // Refers to alias qbp, so this filter only works in queries that join
                    // RaldalinProductBasePrice as qbp.
                    wherestr += " AND qbp.state = @State"; //1：待审核 2审核不通过 3待下载 4部分下载 5全部已下载  
                }
            }
            return wherestr;
        }
    }
}
