/*
 * Reads bills that are ready for upload from the ERP tables for one shop, and records manual syncs
 * in RaldalinUploadBill. Each paged reader first sets up the shared IDataBase object (select
 * source, columns, filter and page size) and then calls GetResultToTable. It then fetches the line
 * items for that page's voucher codes in one IN query and attaches them to each bill by
 * ErpOrderId. Every reader and sync query leaves out bills that RaldalinUploadBill marks as synced
 * for the shop, or that have more than five attempts. The Syns methods run a select, then an
 * INSERT built from raldalinUploadBillSql and the same select, and report how many rows came back.
 */
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model.QueryParam;
using RALDALIN.Client.Model;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;

namespace RALDALIN.Client.Business.Sync.ERP.Version.GM.Base
{
    /// <summary>
    /// 自营商城(网络、后台管理)
    /// </summary>
    public class UploadSaleBill : IUploadSaleBill
    {
        /// <summary>
        /// 销售单类型 11
        /// </summary>
        protected const string SaleBillType = "11";


        /// <summary>
        /// 销售退货单类型 45
        /// </summary>
        protected const string SaleReturnBillType = "45";


        /// <summary>
        /// 销售订单类型 151
        /// </summary>
        protected const string SaleOrderVchtype = "151";


        /// <summary>
        /// 零零出库单 172
        /// </summary>
        protected const string LLCKBillType = "172";


        /// <summary>
        /// 获取上传的销售单据列表
        /// </summary>
        public override PageResult<List<RaldalinUploadBillModel>> SaleGetPageList(IDataBase db, QueryPageParam param)
        {
            // pageSize simply echoes the request; the other totals are filled in once the paged
            // query has run.
            var result = new PageResult<List<RaldalinUploadBillModel>>() { pageSize = param.pageSize };
            //查询代下载单据列表
            db.AddSelect(@"DlyNdx a
                           left join btype b on a.btypeid = b.typeId", "a.Vchcode");
            // The shop id is written into the column list as a literal, so every returned row
            // carries the requesting shop. Convert.ToInt64 throws on a value it cannot convert,
            // before any SQL runs.
            db.ColumnNames = string.Format(@"a.Vchcode as ErpOrderId,a.VchType as BillType,
                                a.DATE as BillCreateTime,
                                a.NUMBER as OrderNo,
                                b.UserCode ,
                                b.FullName as UserName,
                                b.TelAndAddress as DetailAddress,
                                b.Area as Tel,
                                b.Mobile as Mobile,
                                {0} as ShopId", Convert.ToInt64(param.shopId));
            //代上传数据查询条件
            db.AddFilter(string.Format(@"NOt Exists (
		                            select * from RaldalinUploadBill where shopId={0} and OrderNo=a.NUMBER and (isSync=1 or (isSync!=1 and SyncCount>5 ))
	                            )
	                            and a.VchType in ({1},{2}) and draft=2", Convert.ToInt64(param.shopId), SaleBillType, LLCKBillType));

            // GetResultToTable fills rows and pageCount. PageSize and the select, column and
            // filter settings above must all be on db before that call, because the paged query is
            // built from that accumulated state.
            var rows = 0;
            var pageCount = 0;
            db.PageSize = param.pageSize;
            //返回当前页单据
            var billList = db.GetResultToTable(param.pageIndex, out rows, out pageCount).ToEntitiyList<RaldalinUploadBillModel>();

            //获取此页单据编号列表
            var billNumberId = billList.Select(x => x.ErpOrderId).ToList();
            //查询此页单据明细
            var billDetailList = GetSaleBillDetail(db, billNumberId);
            // Material-issue slips keep their lines in DlyOther, not in DlySale.
            billDetailList.AddRange(ProduceOrderGetPageListDetail(db, billList.Where(x => x.BillType.ToString() == LLCKBillType).Select(x => x.ErpOrderId).ToList()));
            //拼装详细数据
            foreach (var bill in billList)
            {
                // FindAll gives each bill its own list, which is empty when no line matched. Lines
                // from both detail queries are matched on ErpOrderId, so a type 172 bill picks up
                // its DlyOther lines plus any DlySale lines that share its code.
                bill.BillDetail = billDetailList.FindAll(x => x.ErpOrderId == bill.ErpOrderId);
            }
            // rowCount and pageCount describe the whole filtered set, while data holds only the
            // current page.
            result.data = billList;
            result.pageCount = pageCount;
            result.rowCount = rows;
            return result;
        }


        /// <summary>
        /// 获取销售单据明细
        /// </summary>
        /// <param name="db"></param>
        /// <param name="billNumberId">单据ID集合</param>
        public virtual List<RaldalinUploadBillDetail> GetSaleBillDetail(IDataBase db, List<string> billNumberId)
        {
            // Null or empty input returns an empty list without querying, so an empty IN () clause
            // is never built.
            if (billNumberId == null || billNumberId.Count == 0)
            {
                return new List<RaldalinUploadBillDetail>();
            }
            var billIds = billNumberId.ToJoinSqlString();
            // ABS makes quantities come back non-negative whatever sign is stored, e.g. -3 becomes
            // 3. The WHERE test a.PtypeId=p.typeId keeps only lines with a matching ptype row.
            // Ordering by Vchcode keeps the lines of one bill together.
            var detailSql = $@"select 
                                p.UserCode as skuNo,
                                p.FullName as SkuName,
                                a.Vchcode as ErpOrderId,
                                ABS(a.Qty) as Qty,
                                a.DiscountPrice as DiscountPrice,
                                a.price as SalePrice,
                                a.unit as UnitID,
                                pu.Unit as unit 
                            from DlySale a
                            left join ptype p on a.PtypeId=p.typeId
                            left join CommonUnit pu on a.unit=pu.Rec
                            where a.PtypeId=p.typeId and a.Vchcode in ({billIds})
                            order by a.Vchcode asc";
            return db.GetEntityList<RaldalinUploadBillDetail>(detailSql);
        }
        /// <summary>
        /// 获取代上传的销售订单列表
        /// </summary>
        /// <param name="db"></param>
        /// <param name="param">查询参数</param>
        /// <returns></returns>
        public override PageResult<List<RaldalinUploadBillModel>> SaleOrderGetPageList(IDataBase db, QueryPageParam param)
        {
            // The column list matches the DlyNdx readers except that it has no BillType column,
            // unlike SaleGetPageList.
            var Column = string.Format(@"a.Vchcode as ErpOrderId,a.DATE as BillCreateTime,a.NUMBER as OrderNo,b.UserCode ,
                                b.FullName as UserName, b.TelAndAddress as DetailAddress,b.Area as Tel,b.Mobile as Mobile,
                                {0} as ShopId ", Convert.ToInt64(param.shopId));

            var sql = new StringBuilder();
            // The query is wrapped as derived table y so the pager can order and page on
            // y.ErpOrderId.
            sql.Append("( ");
            sql.Append("select ");
            sql.Append(Column);
            sql.Append("from  ");
            //营业日报
            sql.Append("DlyndxOrder a ");
            sql.Append("left join Btype b  on b.typeid=a.btypeid ");
            //销售订单 1、自建专卖店 调拨出库单 2、加盟店 调拨出库单销售订单（零售）151
            sql.Append($"where a.vchtype = '{SaleOrderVchtype}' ");
            sql.Append("and draft=2 ");
            // A bill is skipped once RaldalinUploadBill shows it synced for this shop, or shows more
            // than five failed attempts. Below that limit it stays pending and is offered again.
            sql.Append($@"and not Exists (
                            select * from RaldalinUploadBill where shopId ={Convert.ToInt64(param.shopId)}
                            and OrderNo = a.NUMBER and(isSync = 1 or(isSync != 1 and SyncCount > 5))
	                            ) ");
            sql.Append(")y ");

            db.AddSelect(sql.ToString(), "y.ErpOrderId");
            db.PageSize = param.pageSize;
            var rows = 0;
            var pageCount = 0;

            //返回当前页单据
            var ndxList = db.GetResultToTable(param.pageIndex, out rows, out pageCount).ToEntitiyList<RaldalinUploadBillModel>();
            var billNumberId = ndxList.Select(s => s.ErpOrderId).ToList();
            var billDetail = SaleOrderGetPageListDetail(db, billNumberId);
            foreach (var item in ndxList)
            {
                item.BillDetail = billDetail.FindAll(x => x.ErpOrderId == item.ErpOrderId);
            }

            //获取其他单据
            var llList = ProduceOrderGetPageList(db, param);
            // ProduceOrderGetPageList resets db's select and runs its own paged query with the
            // same pageIndex and pageSize. A page can therefore hold up to twice pageSize bills,
            // e.g. 20 orders plus 20 type 172 bills when pageSize is 20. The pageCount and
            // rowCount returned below come from the order query only.
            ndxList.AddRange(llList);
            return new PageResult<List<RaldalinUploadBillModel>>() { data = ndxList, pageCount = pageCount, pageSize = param.pageSize, rowCount = rows };

        }
        /// <summary>
        /// Reads order lines from BakDlyOrder for the given voucher codes, limited to vchtype 151.
        /// Unlike GetSaleBillDetail, it returns Qty as stored, without ABS.
        /// </summary>
        protected virtual List<RaldalinUploadBillDetail> SaleOrderGetPageListDetail(IDataBase db, List<string> billNumberId)
        {
            if (billNumberId == null || billNumberId.Count == 0)
            {
                return new List<RaldalinUploadBillDetail>();
            }
            var billIds = billNumberId.ToJoinSqlString();
            var Column = @"p.UserCode as skuNo,p.FullName as SkuName,a.Vchcode as ErpOrderId,a.Qty,a.DiscountPrice as DiscountPrice,
                          a.price as SalePrice,a.unit as UnitID,pu.Unit as unit ";
            //查询此页单据
            StringBuilder sqlBuilder = new StringBuilder();
            sqlBuilder.Append("select ");
            sqlBuilder.Append(Column);
            sqlBuilder.Append("from BakDlyOrder a ");
            sqlBuilder.Append("left join ptype p on a.PtypeId=p.typeId ");
            sqlBuilder.Append("left join CommonUnit pu on a.unit=pu.Rec ");
            sqlBuilder.Append($"where a.PtypeId=p.typeId and a.Vchcode in ({billIds}) ");
            sqlBuilder.Append($"and  a.vchtype='{SaleOrderVchtype}' ");
            sqlBuilder.Append($"order by a.Vchcode asc ");

            var productList = db.GetEntityList<RaldalinUploadBillDetail>(sqlBuilder.ToString());
            return productList;
        }
        /// <summary>
        /// 零零出库单
        /// </summary>
        /// <param name="db"></param>
        /// <param name="param"></param>
        /// <returns></returns>
        protected virtual List<RaldalinUploadBillModel> ProduceOrderGetPageList(IDataBase db, QueryPageParam param)
        {
            // Pages Dlyndx bills of type 172 under the same exclusion rule. It returns only the
            // bills with their details attached, without page totals.
            var Column = string.Format(@"a.Vchcode as ErpOrderId,a.DATE as BillCreateTime,a.NUMBER as OrderNo,b.UserCode ,
                                b.FullName as UserName, b.TelAndAddress as DetailAddress,b.Area as Tel,b.Mobile as Mobile,
                                {0} as ShopId ", Convert.ToInt64(param.shopId));

            var sql = $@"(select {Column}
                        from 
                        Dlyndx a 
                        left join Btype b  on b.typeid=a.btypeid 
                        where a.vchtype='{LLCKBillType}' 
                        and draft=2 
                        and not Exists (select * from RaldalinUploadBill where shopId ={Convert.ToInt64(param.shopId)}
                                        and OrderNo = a.NUMBER and(isSync = 1 or(isSync != 1 and SyncCount > 5))) 
                        )y ";
            db.AddSelect(sql.ToString(), "y.ErpOrderId");
            db.PageSize = param.pageSize;
            var rows = 0;
            var pageCount = 0;

            //返回当前页单据
            var ndxList = db.GetResultToTable(param.pageIndex, out rows, out pageCount).ToEntitiyList<RaldalinUploadBillModel>();
            var billNumberId = ndxList.Select(s => s.ErpOrderId).ToList();
            var billDetail = ProduceOrderGetPageListDetail(db, billNumberId);
            foreach (var item in ndxList)
            {
                item.BillDetail = billDetail.FindAll(x => x.ErpOrderId == item.ErpOrderId);
            }
            return ndxList;
        }
        /// <summary>
        /// Reads type 172 lines from DlyOther and returns only lines with Qty greater than zero, so
        /// zero or negative lines never reach a bill's detail. SaleGetPageList uses this as well as
        /// ProduceOrderGetPageList.
        /// </summary>
        protected virtual List<RaldalinUploadBillDetail> ProduceOrderGetPageListDetail(IDataBase db, List<string> billNumberId)
        {
            if (billNumberId == null || billNumberId.Count == 0)
            {
                return new List<RaldalinUploadBillDetail>();
            }
            var billIds = billNumberId.ToJoinSqlString();
            var Column = @"p.UserCode as skuNo,p.FullName as SkuName,a.Vchcode as ErpOrderId,a.Qty,a.DiscountPrice as DiscountPrice,
                          a.price as SalePrice,a.unit as UnitID,pu.Unit as unit ";
            //查询此页单据
            StringBuilder sqlBuilder = new StringBuilder();
            sqlBuilder.Append("select ");
            sqlBuilder.Append(Column);
            sqlBuilder.Append("from DlyOther a ");
            sqlBuilder.Append("left join ptype p on a.PtypeId=p.typeId ");
            sqlBuilder.Append("left join CommonUnit pu on a.unit=pu.Rec ");
            sqlBuilder.Append($"where a.PtypeId=p.typeId and a.Vchcode in ({billIds}) ");
            sqlBuilder.Append($"and Qty >0  ");
            sqlBuilder.Append($"and  a.vchtype='{LLCKBillType}' ");
            sqlBuilder.Append($"order by a.Vchcode asc ");
            var productList = db.GetEntityList<RaldalinUploadBillDetail>(sqlBuilder.ToString());
            return productList;
        }
        /// <summary>
        /// 同步销售单据
        /// </summary>
        /// <param name="param"></param>
        /// <returns></returns>
        public override string SynsDlyNdxSaleBill(IDataBase db, QueryOrderBillParam param)
        {
            // Each inserted row is marked synced on its first attempt (IsSync 1, SyncCount 1),
            // with an empty detail array and a manual-sync message. SaleTotal is the sum of line
            // prices and DiscountTotal is the line count, e.g. lines priced 10, 20 and 5 give 35
            // and 3.
            int count = 0;
            //销售单
            var selectSql = $@"
                         select {Convert.ToInt64(param.ShopId)} AS ShopId,a.Vchcode AS ErpOrderId,
                                a.NUMBER AS OrderNo,b.UserCode,b.FullName as UserName,
                                (SELECT SUM(b.price)  FROM DlySale b WHERE b.Vchcode=a.Vchcode AND b.Vchtype=a.Vchtype) AS SaleTotal,
                                (SELECT COUNT(1)  FROM DlySale b WHERE b.Vchcode=a.Vchcode AND b.Vchtype=a.Vchtype) AS DiscountTotal,
                                1 AS IsSync,1 AS SyncCount,
                                a.[VchType] AS BillType,'[]' AS BillDetail,
                                a.DATE as BillCreateTime,GETDATE() AS UpdateTime,GETDATE() AS CreateTime,'手工同步' as Message 
                            from DlyNdx a left join Btype b  on b.typeid=a.btypeid
                            where a.vchtype='{SaleBillType}' and draft=2
                            and a.[DATE]<=@EndDate and a.[DATE]>=@BeginDate
                            and not Exists (
                            select * from RaldalinUploadBill where shopId ={Convert.ToInt64(param.ShopId)}
                            and OrderNo = a.NUMBER and(isSync = 1 or(isSync != 1 and SyncCount > 5)) )";
            // The batch runs the select on its own first, then INSERT INTO RaldalinUploadBill
            // using the same select, and the rows returned are counted as synced. INSERT ...
            // SELECT maps columns by position, so the select's column order must stay aligned with
            // the list in raldalinUploadBillSql.
            var sql = selectSql + raldalinUploadBillSql + selectSql;

            // Dates are bound as parameters in yyyy-MM-dd HH:mm:ss text. Both ends of the range
            // are inclusive, so a bill dated exactly at EndDate is included.
            db.AddInParam("BeginDate", param.BeginDate.ToString("yyyy-MM-dd HH:mm:ss"));
            db.AddInParam("EndDate", param.EndDate.ToString("yyyy-MM-dd HH:mm:ss"));
            var dt = db.GetDataTable(sql);
            // A null or empty table leaves the count at zero.
            if (dt != null && dt.Rows.Count > 0)
            {
                count = dt.Rows.Count;
            }
            //暂时只同步销售单和销售订单 代销 都不处理
            return $"成功同步{count}条！";
        }
        /// <summary>
        /// 2022-02-09 同步调拨单数据
        /// </summary>
        /// <param name="db"></param>
        /// <param name="param"></param>
        /// <returns></returns>
        public override string SynsSaleOrderBill(IDataBase db, QueryOrderBillParam param)
        {
            // Follows the same pattern as SynsDlyNdxSaleBill for vchtype 151 headers in
            // DlyndxOrder, taking totals from BakDlyOrder lines.
            int count = 0;
            //销售订单
            var selectSql = $@"
                         select {Convert.ToInt64(param.ShopId)} AS ShopId,a.Vchcode AS ErpOrderId,
                                a.NUMBER AS OrderNo,b.UserCode,b.FullName as UserName,
                                (SELECT SUM(b.price)  FROM BakDlyOrder b WHERE b.Vchcode=a.Vchcode AND b.Vchtype=a.Vchtype) AS SaleTotal,
                                (SELECT COUNT(1)  FROM BakDlyOrder b WHERE b.Vchcode=a.Vchcode AND b.Vchtype=a.Vchtype) AS DiscountTotal,
                                1 AS IsSync,1 AS SyncCount,
                                a.[VchType] AS BillType,'[]' AS BillDetail,
                                a.DATE as BillCreateTime,GETDATE() AS UpdateTime,GETDATE() AS CreateTime,'手工同步' as Message 
                            from DlyndxOrder a left join Btype b  on b.typeid=a.btypeid
                            where a.vchtype='{SaleOrderVchtype}' and draft=2
                            and a.[DATE]<=@EndDate and a.[DATE]>=@BeginDate
                            and not Exists (
                            select * from RaldalinUploadBill where shopId ={Convert.ToInt64(param.ShopId)}
                            and OrderNo = a.NUMBER and(isSync = 1 or(isSync != 1 and SyncCount > 5)) )";
            var sql = selectSql + raldalinUploadBillSql + selectSql;

            db.AddInParam("BeginDate", param.BeginDate.ToString("yyyy-MM-dd HH:mm:ss"));
            db.AddInParam("EndDate", param.EndDate.ToString("yyyy-MM-dd HH:mm:ss"));
            var dt = db.GetDataTable(sql);
            if (dt != null && dt.Rows.Count > 0)
            {
                count = dt.Rows.Count;
            }
            //其他几种单同步预估一起同步 
            count += SyncLLDOrderGetPageList(db, param);
            return $"成功同步{count}条！";
        }


        /// <summary>
        /// Syncs type 172 bills. SaleTotal sums only DlyOther lines with Qty above zero.
        /// DiscountTotal adds those lines to the bill's T_SC_LLDDYRWD rows, e.g. 2 positive lines
        /// and 1 such row give 3.
        /// </summary>
        protected virtual int SyncLLDOrderGetPageList(IDataBase db, QueryOrderBillParam param)
        {
            var count = 0;
            var selectSql = $@"
                         select {Convert.ToInt64(param.ShopId)} AS ShopId,a.Vchcode AS ErpOrderId,
                                a.NUMBER AS OrderNo,b.UserCode,b.FullName as UserName,
                                (SELECT SUM(b.price)  FROM DlyOther b WHERE b.Vchcode=a.Vchcode AND b.Vchtype=a.Vchtype  AND b.Qty>0) AS SaleTotal,
                                ((SELECT COUNT(1)  FROM DlyOther b WHERE b.Vchcode=a.Vchcode AND b.Vchtype=a.Vchtype AND b.Qty>0)+(SELECT COUNT(1)  FROM T_SC_LLDDYRWD b WHERE b.Vchcode=a.Vchcode AND b.Vchtype=a.Vchtype)) AS DiscountTotal,
                                1 AS IsSync,1 AS SyncCount,
                                a.[VchType] AS BillType,'[]' AS BillDetail,
                                a.DATE as BillCreateTime,GETDATE() AS UpdateTime,GETDATE() AS CreateTime,'手工同步' as Message 
                            from Dlyndx a left join Btype b  on b.typeid=a.btypeid
                            where a.vchtype='{LLCKBillType}' and draft=2
                            and a.[DATE]<=@EndDate and a.[DATE]>=@BeginDate
                            and not Exists (
                            select * from RaldalinUploadBill where shopId ={Convert.ToInt64(param.ShopId)}
                            and OrderNo = a.NUMBER and(isSync = 1 or(isSync != 1 and SyncCount > 5)) )";
            var sql = selectSql + raldalinUploadBillSql + selectSql;

            db.AddInParam("BeginDate", param.BeginDate.ToString("yyyy-MM-dd HH:mm:ss"));
            db.AddInParam("EndDate", param.EndDate.ToString("yyyy-MM-dd HH:mm:ss"));
            var dt = db.GetDataTable(sql);
            if (dt != null && dt.Rows.Count > 0)
            {
                count = dt.Rows.Count;
            }
            // Returns a bare count rather than a message, so SynsSaleOrderBill can add it to its
            // own total.
            return count;
        }
        /// <summary>
        /// 获取SQL
        /// </summary>
        protected virtual string raldalinUploadBillSql
        {
            // The column list stops before any SELECT. Callers append their own select, whose
            // columns must appear in exactly this order: ShopId first and Message last.
            get { return @"INSERT INTO RaldalinUploadBill(ShopId,ErpOrderId,OrderNo,UserCode,UserName,SaleTotal,DiscountTotal,IsSync,SyncCount,BillType,BillDetail,BillCreateTime,UpdateTime,CreateTime,Message) "; }
        }
        /// <summary>
        /// 获取代上传的销售退货单
        /// </summary>
        /// <param name="db"></param>
        /// <param name="param">查询参数</param>
        /// <returns></returns>
        public override PageResult<List<RaldalinUploadBillModel>> SaleReturnOrderPageList(IDataBase db, QueryPageParam param)
        {
            //查询代下载单据列表
            db.AddSelect(@"DlyNdx a
                           left join btype b on a.btypeid = b.typeId", "a.Vchcode");
            // Uses the same columns and exclusion rule as SaleGetPageList, but the filter keeps
            // only vchtype 45 instead of 11 and 172.
            db.ColumnNames = string.Format(@"a.Vchcode as ErpOrderId,a.VchType as BillType,
                                a.DATE as BillCreateTime,
                                a.NUMBER as OrderNo,
                                b.UserCode ,
                                b.FullName as UserName,
                                b.TelAndAddress as DetailAddress,
                                b.Area as Tel,
                                b.Mobile as Mobile,
                                {0} as ShopId", Convert.ToInt64(param.shopId));
            //销售退货单据 = 45 调拨退回
            //代上传数据查询条件
            db.AddFilter(string.Format(@"NOt Exists (
		                            select * from RaldalinUploadBill where shopId={0} and OrderNo=a.NUMBER and (isSync=1 or (isSync!=1 and SyncCount>5 ))
	                            )
	                            and a.VchType ={1} and draft=2", Convert.ToInt64(param.shopId), SaleReturnBillType));

            var rows = 0;
            var pageCount = 0;
            db.PageSize = param.pageSize;
            //返回当前页单据
            var billList = db.GetResultToTable(param.pageIndex, out rows, out pageCount).ToEntitiyList<RaldalinUploadBillModel>();

            //获取此页单据编号列表
            var billNumberId = billList.Select(x => x.ErpOrderId).ToList();
            //查询此页单据明细
            var billDetailList = GetSaleBillDetail(db, billNumberId);
            //拼装详细数据
            foreach (var bill in billList)
            {
                // Return lines come from DlySale through GetSaleBillDetail, so their quantities
                // come back unsigned through ABS.
                bill.BillDetail = billDetailList.FindAll(x => x.ErpOrderId == bill.ErpOrderId);
            }
            return new PageResult<List<RaldalinUploadBillModel>>() { pageSize = param.pageSize, data = billList, pageCount = pageCount, rowCount = rows };
        }
    }
}
