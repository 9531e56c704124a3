/*
 * Runs customer price tracking for a shop. It lists ERP customers (btype) not yet chosen for
 * tracking and records chosen ones in RaldalinCustomerPriceTrackSelect. It lists PriceTrack
 * sale-order prices that differ from the price last stored in RaldalinPriceTrace, and lists stored
 * traces whose PriceTrack row no longer exists. Each query registers its parameters on db, wraps
 * its SQL as derived table y and pages it through GetResultToTable. The OrderUpdatePriceAllStore
 * setting decides whether the price lists are limited to the configured store.
 */
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Business.Sync.RALDALIN;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using System;
using System.Data;

namespace RALDALIN.Client.Business.Sync.ERP.Version.QP.QP3SV41
{
    public class Price3 : IPrice3
    {
        public override QueryListResult<BtypeInfo> GetUnPriceTrackBtypeList(IDataBase db, int shopId, int pageIndex, int pageSize, string pareId, string keyword)
        {
            #region 获取参数
            // An empty pareId is replaced with a fixed default parent id, so the query always
            // lists one parent's direct children.
            if (pareId.IsNullOrEmpty())
            {
                pareId = "00001";
            }
            db.AddInParam("ParId", pareId);
            string where = " and ParId = @ParId ";
            if (!keyword.IsNullOrEmpty())
            {
                db.AddInParam("keyword", keyword);
                where += " and fullname like '%'+@keyword+'%'";
            }
            #endregion

            #region 获取数据
            // Leaves out customers already selected for this shop and deleted customers; the shop
            // id is formatted in as an integer and the parent and keyword filters are appended as
            // {1}.
            string pageSql = string.Format(@"select typeid BtypeID,parid ParID,soncount Soncount,usercode BUserCode,fullname BFullName 
                        from btype a 
                    WHERE a.deleted=0 
                    AND not exists(select erpCustomerId from RaldalinCustomerPriceTrackSelect where a.typeid=erpCustomerId and shopId = {0}) {1} ", shopId,where);

            int rowCount = 0;
            int pageCount = 0;
            db.PageSize = pageSize;
            db.AddSelect("(" + pageSql + ")y", "y.BtypeID");//查询语句
            DataTable dt = db.GetResultToTable(pageIndex, out rowCount, out pageCount);
            return new QueryListResult<BtypeInfo>
            {
                list = dt.ToEntitiyList<BtypeInfo>(),
                count = rowCount,
                pagecount = pageCount,
                pageindex = pageIndex,
                pagesize = pageSize
            };
            #endregion
        }

        public override bool AddSyncCustomerPriceTrack(IDataBase db, int shopId, string bIds)
        {
            // bIds is a comma-separated id list. Wrapping both sides in commas makes CHARINDEX
            // match whole ids only: for "00001,00002" the text ",00001,00002," contains ",00001,"
            // but not ",0000,". The result of ExecSQL is returned as is.
            string sql = @"insert into RaldalinCustomerPriceTrackSelect (erpCustomerId, erpCustomerNo, ErpCustomerName, shopId) 
                select typeid, usercode, fullname,{0} from btype where CHARINDEX(',' + typeid + ',', ',' + @bIds + ',') > 0";
            sql = string.Format(sql, shopId);
            db.AddInParam("bIds", bIds);

            return db.ExecSQL(sql);
        }

        /// <summary>
        /// 获取待同步销售改价列表
        /// </summary>
        /// <param name="db"></param>
        /// <param name="keyword">查询语句</param>
        /// <param name="cfg"></param>
        /// <param name="pageCurrent"></param>
        /// <param name="pageSize"></param>
        /// <returns></returns>
        public override QueryListResult<RaldalinPriceTrace> GetPriceTrack(IDataBase db, string keyword, RaldalinConfig cfg, int pageCurrent, int pageSize)
        {
            // Resolves the configured store's TypeId; it is used below only when prices are
            // limited to one store.
            db.AddInParam("sid", cfg.Srec);
            string stypeId = db.GetString("select TypeId from stype where rec=@sid");
            RaldalinPriceTraceDal dal = new RaldalinPriceTraceDal();
            dal.GetPriceTraceMaxTime(db, cfg.shopID);

            string strWhere = "";
            if (!string.IsNullOrEmpty(keyword))
            {
                // The keyword matches either the product name or the customer name.
                strWhere = " and (p.fullname like '%'+@keyword+'%' or b.fullname like '%'+@keyword+'%')";
                db.AddInParam("keyword", keyword);
            }
            // When OrderUpdatePriceAllStore is true, no store filter is added and price changes
            // from every store are listed; otherwise only the configured store's rows are listed.
            int showAllPrices = (cfg.ExtInfo?.Find(x => x.KeyWord == EnumIdentification.OrderUpdatePriceAllStore.ToString())?.KeyValue.ToBoolean(false) ?? false) ? 1 : 0;
            if (showAllPrices == 0)
            {
                db.AddInParam("stypeId", stypeId);
                strWhere = strWhere + " and a.stypeId=@stypeId ";
            }
            //价格列表
            string pageSql = string.Format(@"
                --更新价格列表
               
                 select raldalin.Id,a.SaleOrderPrice as Price,b.rec as ErpBtypeId,b.FullName as ErpBtypeName,p.rec as ErpProductID,
                 P.FullName as ErpProductName,c.EcShopStoreID as storeId,d.EcShopSkuID as skuId,d.OwnerID as SkuOwnerId,
                  d.EcShopProductID as ProductID,b.FullName as storeName,
                ISNULL(pu.Id,0) as UnitID,p.Unit1 as ErpUnit,a.StypeId as StypeId
                from 
                PriceTrack a
                left join btype b on a.BtypeID=b.typeId
                left join ptype p on a.PtypeID=p.typeId
                left join RaldalinCustomerRelations c on b.rec=c.ErpBtypeID and c.shopId={0}
                left join RaldalinProductRelations  d on p.rec=d.ErpProductID and d.shopId={1}
                left JOIN UniteName pu ON pu.UniteName=p.Unit1
                left JOIN RaldalinPriceTrace raldalin on b.rec=raldalin.ErpBtypeId and p.rec=raldalin.ErpProductID and raldalin.shopId={2} and raldalin.ErpUnitId=pu.Id
                where    
                a.BtypeID=b.typeId and a.PtypeID=p.typeId
                and p.rec=d.ErpProductID  and  b.rec=c.ErpBtypeID
                and (a.SaleOrderPrice!=ISNULL(raldalin.Price,0) or raldalin.Id is null)
                and  EXISTS(  select ID from RaldalinCustomerPriceTrackSelect where ( erpCustomerId=b.typeId or erpCustomerId=LEFT(b.ParId,len(erpCustomerId)) ) and shopId={3})
                {4}", cfg.shopID, cfg.shopID, cfg.shopID, cfg.shopID, strWhere);

            int rowCount = 0;
            int pageCount = 0;
            db.ColumnNames = "*";
            db.AddSelect("(" + pageSql + ")y ", "y.ErpProductID");//查询语句
            // Pages are ordered by the trace Id of each row.
            db.SortColumnNames = "Id asc";
            db.PageSize = pageSize;
            DataTable dt = db.GetResultToTable(pageCurrent, out rowCount, out pageCount);
            return new QueryListResult<RaldalinPriceTrace>
            {
                list = dt.ToEntitiyList<RaldalinPriceTrace>(),
                pagesize = pageSize,
                count = rowCount,
                pagecount = pageCount
            };
        }

        /// <summary>
        /// 获取待同步销售改价列表(有过更新的价格列表)
        /// </summary>
        /// <param name="db"></param>
        /// <param name="keyword">查询语句</param>
        /// <param name="pageCurrent">页数</param>
        /// <returns></returns>
        public override QueryListResult<RaldalinPriceTrace> GetDeletePriceTrack(IDataBase db, string keyword, RaldalinConfig cfg, int pageCurrent, int pageSize)
        {
            db.AddInParam("sid", cfg.Srec);
            string stypeId = db.GetString("select TypeId from stype where Sid=@sid");
            string strWhere = "";
            if (!string.IsNullOrEmpty(keyword))
            {
                strWhere = " and (p.fullname like '%'+@keyword+'%' or b.fullname like '%'+@keyword+'%')";
                db.AddInParam("keyword", keyword);
            }

            // Here stypeId is reused to hold an SQL fragment for the PriceTrack join. It is either
            // a filter on the bound store id or a match between the trace's StypeId and the
            // PriceTrack StypeId.
            int showAllPrices = (cfg.ExtInfo?.Find(x => x.KeyWord == EnumIdentification.OrderUpdatePriceAllStore.ToString())?.KeyValue.ToBoolean(false) ?? false) ? 1 : 0;
            if (showAllPrices == 0)
            {
                db.AddInParam("stypeId", stypeId);
                stypeId = " and a.StypeId=@stypeId ";
            }
            else
            {
                stypeId = " and raldalin.StypeId=a.stypeId ";
            }
            // Lists stored traces whose customer and product still exist and are related to the
            // shop, but which have no matching PriceTrack row (a.SalePrice is null). Traces whose
            // recorded Price is -1, -2, -3 or -4 are excluded. UpdateTime is returned as the
            // constant -1 for every row.
            string pageSql = string.Format(@" select  raldalin.Id,a.SaleOrderPrice as Price,raldalin.ErpBtypeId,raldalin.ErpBtypeName,raldalin.ErpProductID,raldalin.ErpProductName,
                 raldalin.storeId,raldalin.SkuId,d.OwnerID as SkuOwnerId, d.EcShopProductID as ProductID,b.FullName as storeName,
                  -1 as UpdateTime,
                  pu.Id as ErpUnitid,p.Unit1 as ErpUnit,raldalin.StypeId
                   from RaldalinPriceTrace raldalin
                   left join btype b on b.Bid = raldalin.ErpBtypeId and raldalin.shopId ={0}
                   left join ptype p on p.Pid = raldalin.ErpProductID and raldalin.shopId ={1}
                   left join RaldalinCustomerRelations c on b.Bid = c.ErpBtypeID and c.shopId ={2}
                   left join RaldalinProductRelations d on p.Pid = d.ErpProductID and d.shopId ={3}
                   left JOIN PType_Units pu ON raldalin.ErpUnitId = pu.UnitsId
                   left join PriceTrack a on a.BtypeID = b.typeId and a.PtypeID = p.typeId  and raldalin.ErpUnitId = pu.UnitsId {4} 
                  where
                  b.typeId is not null and p.typeId is not NULL
                  and d.EcShopSkuID is not null and c.EcShopStoreID is not null
                  and a.SalePrice is null  and raldalin.Price not In(-1, -2, -3, -4) and raldalin.shopId ={5} {6}",
                cfg.shopID, cfg.shopID, cfg.shopID, cfg.shopID, stypeId, cfg.shopID, strWhere);

            int rowCount = 0;
            int pageCount = 0;
            db.ColumnNames = "*";
            // Paged like GetPriceTrack: derived table y keyed on ErpProductID, sorted by Id
            // ascending.
            db.AddSelect("(" + pageSql + ")y ", "y.ErpProductID");//查询语句
            db.SortColumnNames = "Id asc";
            db.PageSize = pageSize;
            DataTable dt = db.GetResultToTable(pageCurrent, out rowCount, out pageCount);

            if (!string.IsNullOrEmpty(keyword))
            {
                db.AddInParam("keyword", keyword);
            }
            return new QueryListResult<RaldalinPriceTrace>
            {
                list = dt.ToEntitiyList<RaldalinPriceTrace>(),
                pagesize = pageSize,
                count = rowCount,
                pagecount = pageCount
            };
        }
    }
}
