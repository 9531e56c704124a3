/*
 * Supports price tracking for one shop. It lists ERP customers (btype) that are not yet chosen for
 * tracking and records a chosen set of them. It pages price-track rows through a stored procedure,
 * either incrementally from the last download time or fully from time zero. It also lists tracked
 * prices that no longer have a matching sale price in PriceTrack_Sale. Each query registers
 * parameters on the shared IDataBase before it executes, and db handles the paging.
 */
using RALDALIN.Client.Business.Sync.ERP.Interface;
using System;
using System.Linq;
using System.Text;
using RALDALIN.Client.Model;
using RALDALIN.Client.Infrastructure.DataBase;
using System.Data;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Business.Sync.RALDALIN;

namespace RALDALIN.Client.Business.Sync.ERP.Version.A8.Base
{
    public class Price3 : IPrice3
    {
        /// <summary>
        /// 分页获取未跟踪客户列表
        /// </summary>
        /// <param name="db"></param>
        /// <param name="pageIndex"></param>
        /// <param name="pageSize"></param>
        /// <returns></returns>
        public override QueryListResult<BtypeInfo> GetUnPriceTrackBtypeList(IDataBase db,int shopId, int pageIndex, int pageSize,string pareId,string keyword)
        {
            // With no parent given, the listing starts at parent "00001" and shows only that
            // parent's direct children.
            if (pareId.IsNullOrEmpty()) {
                pareId = "00001";
            }
            db.AddInParam("pareId", pareId);
            string typeSonSql = " and ParId = @pareId ";
            if (!keyword.IsNullOrEmpty()) {
                db.AddInParam("keyword", keyword);
                typeSonSql += " and fullname like '%'+@keyword+'%'";
            }
            // Leaves out customers already recorded in RaldalinCustomerPriceTrackSelect for this
            // shop, so each customer can be chosen only once per shop through this list.
            var sql = $@"select typeid BtypeID,parid ParID,soncount Soncount,usercode BUserCode,fullname BFullName 
                        from btype a 
                        WHERE a.deleted=0 
                        AND not exists(select erpCustomerId from RaldalinCustomerPriceTrackSelect where a.typeid=erpCustomerId and shopId = {shopId}) {typeSonSql} ";
            int count, pagecount;
            db.PageSize = pageSize;
            db.AddSelect($"({sql})y", "y.BtypeID");
            DataTable dt = db.GetResultToTable(pageIndex, out count, out pagecount);
            return new QueryListResult<BtypeInfo>()
            {
                list = dt.ToEntitiyList<BtypeInfo>(),
                count = count,
                pagecount = pagecount,
                pageindex = pageIndex,
                pagesize = pageSize
            };
        }
        /// <summary>
        /// 记录同步客户价格跟踪选中状态
        /// </summary>
        /// <param name="db"></param>
        /// <param name="shopId"></param>
        /// <returns></returns>
        public override bool AddSyncCustomerPriceTrack(IDataBase db, int shopId,string bIds)
        {
            // bIds is a comma-separated list of ids. Wrapping both sides in commas matches whole
            // ids only: for bIds "0001,00012", the string ",0001,00012," contains ",0001," but not
            // ",000,".
            string sql = @"insert into RaldalinCustomerPriceTrackSelect (erpCustomerId, erpCustomerNo, ErpCustomerName, shopId) 
                select typeid, usercode, fullname,{0} from btype where CHARINDEX(',' + typeid + ',', ',' + @bIds + ',') > 0";
            sql = string.Format(sql, shopId);
            db.AddInParam("bIds", bIds);
            return db.ExecSQL(sql);
        }
        /// <summary>
        /// 通过存储过程获取或跟踪价格列表
        /// </summary>
        /// <param name="db"></param>
        /// <param name="keyword"></param>
        /// <param name="priceTraceTime"></param>
        /// <param name="cfg"></param>
        /// <param name="pageCurrent"></param>
        /// <param name="pageSize"></param>
        /// <returns></returns>
        public virtual QueryListResult<RaldalinPriceTrace> GetPriceTrackByProc(IDataBase db, string keyword, long priceTraceTime, RaldalinConfig cfg, int pageCurrent, int pageSize)
        {
            // Paging fields are set up front, so an empty procedure result still returns the
            // requested page index and size.
            var result = new QueryListResult<RaldalinPriceTrace>() { pageindex=pageCurrent, pagesize=pageSize};
            db.AddInParam("shopId", cfg.shopID);
            db.AddInParam("keyword", keyword);
            db.AddInParam("isPart", "1");
            db.AddInParam("sid", cfg.Srec);
            db.AddInParam("priceTraceTime", priceTraceTime);
            db.AddInParam("pageIndex", pageCurrent);
            db.AddInParam("pageSize", pageSize);
            //执行存储过程，获取前两张表 
            DataSet ds = db.GetDataSetByProc("Raldalin_GetPriceTrackPageList");
            if (ds == null || ds.Tables == null || ds.Tables.Count == 0) {
                return result;
            }
            var list = ds.Tables[0].ToEntitiyList<RaldalinPriceTrace>();
            var count = ds.Tables[1].Rows[0][0].ToInt32IfNull(0);

            result.list = list;
            result.count = count;
            return result;
        }
        /// <summary>
        /// 通过存储过程获取价格跟踪列表
        /// </summary>
        /// <param name="db"></param>
        /// <param name="cfg"></param>
        /// <param name="pageCurrent"></param>
        /// <param name="pageSize"></param>
        /// <returns></returns>
        public override QueryListResult<RaldalinPriceTrace> GetPriceTrack(IDataBase db,string keyword, RaldalinConfig cfg, int pageCurrent, int pageSize)
        {
            // Incremental mode reads only changes after the last recorded download time for the
            // shop.
            var priceTraceTime = new RaldalinPriceTraceDal().GetPriceTraceMaxTime(db, cfg.shopID);//上一次下载的时间
            return GetPriceTrackByProc(db, keyword,priceTraceTime, cfg, pageCurrent, pageSize);
        }

        /// <summary>
        /// 手动获取价格跟踪列表
        /// </summary>
        /// <param name="db"></param>
        /// <param name="cfg"></param>
        /// <param name="pageCurrent"></param>
        /// <param name="pageSize"></param>
        /// <returns></returns>
        public override QueryListResult<RaldalinPriceTrace> GetFullPriceTrack(IDataBase db, RaldalinConfig cfg, int pageCurrent, int pageSize)
        {
            // Full mode passes an empty keyword and a zero time instead of the stored watermark.
            return GetPriceTrackByProc(db,"", 0, cfg, pageCurrent, pageSize);
        }

        /// <summary>
        /// 导出标记已删除的价格跟踪列表
        /// </summary>
        /// <param name="db"></param>
        /// <param name="cfg"></param>
        /// <param name="pageCurrent"></param>
        /// <param name="pageSize"></param>
        /// <returns></returns>
        public override QueryListResult<RaldalinPriceTrace> GetDeletePriceTrack(IDataBase db, string keyword, RaldalinConfig cfg, int pageCurrent, int pageSize)
        {
            //获取商户门店ID
            db.AddInParam("sid", cfg.Srec);
            // Resolves the merchant's store type from Srec; the @sid parameter stays registered
            // for the later query.
            string sypeId = db.GetString($"select TypeId from stype where Sid=@sid");
            // The flag is read from PriceTrackConfig and inserted as a quoted literal into the
            // PriceTrack_Sale join condition.
            int IsBtypeStypeFlag = db.GetInt32($" select value from PriceTrackConfig where Name='SaleBtypeFlag'");
            string supWhere = "";
            if (!string.IsNullOrEmpty(keyword))
            {
                supWhere = " and (p.fullname like '%'+@keyword+'%' or b.fullname like '%'+@keyword+'%')";
                db.AddInParam("keyword", keyword);
            }
            // With store control off, sale prices are matched only against the merchant's single
            // store type. With it on, each trace row is matched against its own StypeId. From here
            // on, sypeId holds a SQL fragment rather than an id.
            var extInfoStype = cfg.ExtInfo?.Find(x => x.KeyWord == EnumIdentification.IsStypeControl.ToString());//扩展信息
            int IsStypeControl = (extInfoStype != null && extInfoStype.KeyValue.ToBoolean(false)) ? 1 : 0;//是否开启门店管控
            if (IsStypeControl == 0)
            {
                db.AddInParam("stypeId", sypeId);
                sypeId = " and a.StypeId=@stypeId ";
            }
            else
            {
                sypeId = " and raldalin.StypeId=a.stypeId ";
            }
            // Selects trace rows with a real price (not -1 to -4) whose customer and product both
            // map to the shop, but that have no PriceTrack_Sale price for the same customer,
            // product, unit and store type. Price and UpdateTime are returned as -1 to mark these
            // rows as deleted.
            var sql = $@" select  raldalin.Id,-1 as Price,raldalin.ErpBtypeId,raldalin.ErpBtypeName,raldalin.ErpProductID,raldalin.ErpProductName,
                 raldalin.storeId,raldalin.SkuId,d.OwnerID as SkuOwnerId, d.EcShopProductID as ProductID,b.FullName as storeName,
                  -1 as UpdateTime,
                  a.uid as ErpUnitid,pu.FullName as ErpUnit,raldalin.StypeId
                   from RaldalinPriceTrace raldalin
                   left join btype b on b.Bid = raldalin.ErpBtypeId and raldalin.shopId ={cfg.shopID}
                   left join ptype p on p.Pid = raldalin.ErpProductID and raldalin.shopId ={cfg.shopID}
                   left join RaldalinCustomerRelations c on b.Bid = c.ErpBtypeID and c.shopId ={cfg.shopID}
                   left join RaldalinProductRelations d on p.Pid = d.ErpProductID and d.shopId ={cfg.shopID}
                   left JOIN PType_Units pu ON raldalin.ErpUnitId = pu.UnitsId
                   left join PriceTrack_Sale a on a.BtypeID = b.typeId and a.PtypeID = p.typeId  and raldalin.ErpUnitId = a.UId {sypeId} and a.BtypeFlag = '{IsBtypeStypeFlag}'

                  where
                  b.typeId is not null and p.typeId is not NULL
                  and d.EcShopSkuID is not null and c.EcShopStoreID is not null
                  and a.Price is null  and raldalin.Price not In(-1, -2, -3, -4) and raldalin.shopId ={cfg.shopID} {supWhere}";

            int count, pageCount;
            // Selects all columns of the derived table, pages by ErpProductID and orders by the
            // trace Id.
            db.ColumnNames = "*";
            db.AddSelect($"({sql})y ", "y.ErpProductID");
            db.SortColumnNames = "Id asc";
            db.PageSize = pageSize;
            DataTable dtGetDeletePriceTrack = db.GetResultToTable(pageCurrent, out count, out pageCount);
            if (!string.IsNullOrEmpty(keyword))
            {
                db.AddInParam("keyword", keyword);
            }
            return new QueryListResult<RaldalinPriceTrace>()
            {
                list = dtGetDeletePriceTrack.ToEntitiyList<RaldalinPriceTrace>(),
                pagesize = pageSize,
                count = count,
                pagecount = pageCount
            };
            
        }
    }
}
