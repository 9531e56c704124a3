/*
 * Serves price-tracking queries against the ERP database through an IDataBase instance, which
 * collects parameters and paging settings before each query runs. Two methods list the customers
 * that are not yet selected for tracking and add chosen customers to
 * RaldalinCustomerPriceTrackSelect. The other two page over tracked prices. One runs a stored
 * procedure chosen by a configured sync source, and the other runs an inline query for tracked
 * entries whose ERP price-follow row is gone. Parameters and settings must be set on db before the
 * call that executes the query.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Model;
using RALDALIN.Client.Infrastructure.DataBase;
using System.Data;
using RALDALIN.Client.Infrastructure.Extension;


namespace RALDALIN.Client.Business.Sync.ERP.Version.CM.Base
{
    /// <summary>
    /// 价格接口
    /// </summary>
    public class Price3 : IPrice3
    {
        /// <summary>
        /// 获取未上传价格跟踪的客户基本信息列表。
        /// </summary>
        /// <param name="db">数据库实例</param>
        /// <param name="pareId">客户父ID</param>
        /// <param name="keyword">客户名称</param>
        /// <returns></returns>
        public override QueryListResult<BtypeInfo> GetUnPriceTrackBtypeList(IDataBase db, int shopId, int pageIndex, int pageSize, string pareId, string keyword)
        {
            string orderParId = "";
            // The parent filter is always applied, and an empty pareId falls back to "00000", so a
            // call with no parent lists only the direct children of that code.
            if (pareId.IsNullOrEmpty())
            {
                pareId = "00000";//默认父ID为00000
            }
            orderParId = " and ParId = @pareId ";

            if (!keyword.IsNullOrEmpty())
            {
                orderParId += " and fullname like '%'+@keyword+'%'";
            }
            // shopId is an int formatted into the text, and the not exists clause drops customers
            // already selected for this shop.
            string sql = string.Format(@"select typeid BtypeID,parid ParID,soncount Soncount,usercode BUserCode,fullname BFullName 
                                  from btype a 
                                  where isclient=1 and a.deleted=0
                                   AND  not exists(select erpCustomerId from RaldalinCustomerPriceTrackSelect where a.typeid=erpCustomerId and shopId = {0}) {1} ", shopId, orderParId);


            int count = 0;
            int pageCount = 0;
            db.PageSize = pageSize;
            // Wraps the query as derived table y so the paging helper can page it, ordering by
            // y.BtypeID.
            db.AddSelect("(" + sql + ")y", "y.BtypeID");
            db.AddInParam("pareId", pareId);
            if (!keyword.IsNullOrEmpty())
            {
                db.AddInParam("keyword", keyword);
            }
            // The total row count and the page count are filled through the out parameters.
            DataTable dt = db.GetResultToTable(pageIndex, out count, out pageCount);
            return new QueryListResult<BtypeInfo>()
            {
                list = dt.ToEntitiyList<BtypeInfo>(),
                count = count,
                pagecount = pageCount,
                pageindex = pageIndex,
                pagesize = pageSize
            };
        }

        /// <summary>
        /// 保存需要上传价格跟踪的客户ids
        /// </summary>
        /// <param name="db">数据库实例</param>
        /// <param name="shopId">门店ID</param>
        /// <param name="bIds">客户ID列表（逗号分隔）</param>
        public override bool AddSyncCustomerPriceTrack(IDataBase db, int shopId, string bIds)
        {
            // Wrapping both the id list and typeid in commas matches whole ids only; for bIds
            // "001,002" the search text is ",001,002,", so typeid "001" matches but "01" (",01,")
            // does not.
            string sql = @"insert into RaldalinCustomerPriceTrackSelect (erpCustomerId, erpCustomerNo, ErpCustomerName, shopId)  select typeid, usercode, fullname,{0} from btype where CHARINDEX(',' + typeid + ',', ',' + '{1}' + ',') > 0";
            // Single quotes are doubled so the list stays inside the quoted literal, and a null
            // list becomes an empty one.
            sql = string.Format(sql, shopId, (bIds ?? "").Replace("'", "''"));
            return db.ExecSQL(sql);
        }

        /// <summary>
        /// 获取已存在的价格数据
        /// </summary>
        /// <param name="db">数据库接口</param>
        /// <param name="keyword">查询的关键字（按客户、商品查询）</param>
        /// <param name="cfg">配置信息</param>
        /// <param name="pageCurrent">当前页面</param>
        /// <param name="pageSize">每页条数</param>
        /// <returns></returns>
        public override QueryListResult<RaldalinPriceTrace> GetPriceTrack(IDataBase db, string keyword, RaldalinConfig cfg, int pageCurrent, int pageSize)
        {
            QueryListResult<RaldalinPriceTrace> result = new QueryListResult<RaldalinPriceTrace>() { pageindex = pageCurrent, pagesize = pageSize };

            db.AddInParam("shopId", cfg.shopID);
            db.AddInParam("keyword", keyword);
            db.AddInParam("isPart", 1);
            db.AddInParam("pageIndex", pageCurrent);
            db.AddInParam("pageSize", pageSize);
            DataSet ds = null;
            // The source comes from the ExtInfo entry keyed PriceTrackSyncSource; if ExtInfo or
            // the entry is missing it defaults to "price", and only "capp" selects the
            // agreement-price procedure.
            var syncSource = cfg.ExtInfo?.Find(x => x.KeyWord == EnumIdentification.PriceTrackSyncSource.ToString())?.KeyValue;
            if (syncSource == null) { syncSource = PriceTrackSyncSourceEnum.price.ToString(); }
            if (syncSource == PriceTrackSyncSourceEnum.capp.ToString())
            {
                ds = db.GetDataSetByProc("Raldalin_GetCustomerAgreementPricePageList");
            }
            else
            {
                ds = db.GetDataSetByProc("Raldalin_GetPriceTrackPageList");
            }
            // With no result tables, the result carries only pageindex and pagesize.
            if (ds == null || ds.Tables == null || ds.Tables.Count == 0)
            {
                return result;
            }
            List<RaldalinPriceTrace> list = ds.Tables[0].ToEntitiyList<RaldalinPriceTrace>();
            // The procedure's second table holds the total count in its first cell, and a null
            // there becomes 0.
            int count = ds.Tables[1].Rows[0][0].ToInt32IfNull(0);

            result.list = list;
            result.count = count;
            // The object returned by the helper replaces result, so any changes the helper makes
            // reach the caller.
            result = CMPriceHelper.GetTracePriceByCfg(db, cfg, result);
            return result;
        }

        /// <summary>
        /// 获取已删除的价格数据
        /// </summary>
        /// <param name="db">数据库接口</param>
        /// <param name="keyword">查询的关键字（按客户、商品查询）</param>
        /// <param name="cfg">配置信息</param>
        /// <param name="pageCurrent">当前页面</param>
        /// <param name="pageSize">每页条数</param>
        /// <returns></returns>
        public override QueryListResult<RaldalinPriceTrace> GetDeletePriceTrack(IDataBase db, string keyword, RaldalinConfig cfg, int pageCurrent, int pageSize)
        {

            string keywordWhere = "";
            if (!string.IsNullOrEmpty(keyword))
            {
                // The keyword matches either the product name or the btype name.
                keywordWhere = " and(P.FullName like '%'+@keyword+'%' or b.FullName like '%'+@keyword+'%')";
            }

            // Keeps tracked pairs whose customer and product both have relation rows for this
            // shop, that have no '0007' price-follow row for the same customer, product and unit,
            // and whose customer, or a parent whose ParId starts with a selected id, is selected
            // for tracking; Price and UpdateTime are returned as -1.
            string sql = string.Format(@"
              select -1 as Price,raldalin.ErpBtypeId,raldalin.ErpBtypeName,raldalin.ErpProductID,raldalin.ErpProductName,
                 raldalin.storeId,raldalin.SkuId,d.OwnerID as SkuOwnerId, d.EcShopProductID as ProductID,b.FullName as storeName,-1 as UpdateTime,
                pu.Unit1 as erpunit,pu.Ordid as erpunitId
                   from RaldalinPriceTrace raldalin
                    left join btype b on b.rec=raldalin.ErpBtypeId
                    left join ptype p on p.rec=raldalin.ErpProductID
                    left join xw_PtypeUnit pu on p.typeid=pu.ptypeid  and raldalin.ErpUnitId=pu.Ordid
                    left join RaldalinCustomerRelations c on b.rec=c.ErpBtypeID and c.shopId={0}
                    left join RaldalinProductRelations  d on p.rec=d.ErpProductID and d.shopId={1}
                  where   		 
                  b.rec=raldalin.ErpBtypeId and p.rec=raldalin.ErpProductID
		          and p.rec=d.ErpProductID and b.rec=c.ErpBtypeID 
                  and Not Exists (
                   select  a.BtypeID from  xw_P_PriceFollow a where a.BtypeID=b.typeid and a.PtypeID=p.typeID and a.unitId=raldalin.ErpUnitId and a.PRTypeId='0007'
                   )
                  and  EXISTS(  select ID from RaldalinCustomerPriceTrackSelect where ( erpCustomerId=b.typeId or erpCustomerId=LEFT(b.ParId,len(erpCustomerId)) ) and shopId={2})
                  and raldalin.Price not in (-1,-2,-3,-4)
                  and raldalin.shopId={3}  {4}", cfg.shopID, cfg.shopID, cfg.shopID, cfg.shopID, keywordWhere);

            int count = 0;
            int pageCount = 0;
            // Selects every column of the derived table y, ordering pages by y.ErpProductID.
            db.ColumnNames = "*";
            db.PageSize = pageSize;
            db.AddSelect("(" + sql + ")y ", "y.ErpProductID");
            db.AddInParam("keyword", keyword);
            DataTable dt = db.GetResultToTable(pageCurrent, out count, out pageCount);
            return new QueryListResult<RaldalinPriceTrace>() { list = dt.ToEntitiyList<RaldalinPriceTrace>(), pagesize = pageSize, count = count, pagecount = pageCount };
        }
    }
}
