/*
 * Reads purchase bills, purchase returns and purchase orders from the ERP tables one page at a
 * time for upload, and marks bills in a date range as synced in RaldalinUploadBill. Each listing
 * method puts its source, its columns and its filter on the shared IDataBase, then calls
 * GetResultToTable to fetch one page. It then loads the detail lines for all of that page's bill
 * ids in one query and hands each header its own lines by ErpOrderId. The sync methods reuse the
 * same NOT EXISTS rule as the listings, so a bill they mark is no longer listed afterwards.
 */
using System;
using System.Data;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.QueryParam;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Business.Sync.ERP.Interface;

namespace RALDALIN.Client.Business.Sync.ERP.Version.GM.Base
{
    public class UploadBuyBill : IUploadBuyBill
    {
        # region 变量定义
        /// <summary>
        /// 采购单
        /// </summary>
        public const string buyBillType = "34";
        /// <summary>
        /// 采购订单
        /// </summary>
        public const string buyOrderBillType = "150";
        /// <summary>
        /// 采购退货单
        /// </summary>
        public const int BuyReturnVchtype = 6;
        #endregion

        #region 采购单相关
        /// <summary>
        /// 获取采购单分页列表
        /// </summary>
        /// <param name="db"></param>
        /// <param name="param"></param>
        /// <returns></returns>
        public override PageResult<List<RaldalinUploadBillModel>> BuyGetPageList(IDataBase db, QueryPageParam param)
        {
            // Only pageSize is known before the query; data, pageCount and rowCount are filled
            // after the page is fetched.
            PageResult<List<RaldalinUploadBillModel>> pageResult = new PageResult<List<RaldalinUploadBillModel>>()
            {
                pageSize = param.pageSize
            };
            // The second argument names the bill id column. Here it is a.Vchcode; the order
            // listing uses y.ErpOrderId, which holds the same value.
            db.AddSelect("DlyNdx a\r\n                           left join btype b on a.btypeid = b.typeId", "a.Vchcode");
            // The shop id is written into the column list as a constant, so every row of the page
            // carries the shop it was listed for.
            db.ColumnNames = $@"a.Vchcode as ErpOrderId,
                                a.DATE as BillCreateTime,
                                a.NUMBER as OrderNo,
                                b.UserCode ,
                                b.FullName as UserName,
                                b.TelAndAddress as DetailAddress,
                                b.Area as Tel,
                                b.Mobile as Mobile,
                                {param.shopId} as ShopId";

            // A bill is left out once RaldalinUploadBill has a row for it in this shop that is either
            // synced or has failed more than 5 times. For example, SyncCount=6 with isSync=0 is no
            // longer listed. Only bills with draft=2 are listed.
            db.AddFilter($@"NOt Exists (
		                            select * from RaldalinUploadBill where shopId={param.shopId} and OrderNo=a.NUMBER and (isSync=1 or (isSync!=1 and SyncCount>5 ))
	                            )
	                            and a.VchType={buyBillType} and draft=2");

            // rowCount and pageCount are only placeholders; GetResultToTable supplies the real
            // values through its out parameters.
            int rowCount = 0;
            int pageCount = 0;
            // PageSize has to be set on db before GetResultToTable runs, because that call reads
            // it.
            db.PageSize = param.pageSize;
            var list = db.GetResultToTable(param.pageIndex, out rowCount, out pageCount).ToEntitiyList<RaldalinUploadBillModel>();

            // The details for the whole page come from one query instead of one query per bill. An
            // empty page gives an empty id list, and GetBuyBillDetail answers that without
            // querying.
            var billIds = list.Select(x => x.ErpOrderId).ToList();
            var billDetailList = GetBuyBillDetail(db, billIds);

            // FindAll always returns a list, so a bill without detail rows gets an empty list, not
            // null. For example, page ids 101 and 102 with detail rows 101, 101, 102 give bill 101
            // two lines and bill 102 one.
            foreach (var item in list)
                item.BillDetail = billDetailList.FindAll(x => x.ErpOrderId == item.ErpOrderId);

            pageResult.data = list;
            pageResult.pageCount = pageCount;
            pageResult.rowCount = rowCount;
            return pageResult;
        }
        /// <summary>
        /// 获取采购单明细
        /// </summary>
        protected virtual List<RaldalinUploadBillDetail> GetBuyBillDetail(IDataBase db, List<string> billNumberId)
        {
            // Returning early also avoids building an empty IN () list, which would not be valid
            // SQL.
            if (billNumberId == null || billNumberId.Count == 0)
                return new List<RaldalinUploadBillDetail>();

            string inStr = $"{billNumberId.ToJoinSqlString()}";
            // The WHERE condition a.PtypeId=p.typeId makes the ptype join act as an inner join, so
            // lines with no matching product are dropped. The CommonUnit join stays outer, so a
            // missing unit only leaves unit null. VchType is not filtered here, which lets the
            // purchase return listing reuse this query.
            string sql = $@"select 
                                p.UserCode as skuNo,
                                p.FullName as SkuName,
                                a.Vchcode as ErpOrderId,
                                a.Qty,
                                a.DiscountPrice as DiscountPrice,
                                a.price as SalePrice,
                                a.unit as UnitID,
                                pu.Unit as unit 
                            from DlyBuy a
                            left join ptype p on a.PtypeId=p.typeId
                            left join CommonUnit pu on a.unit=pu.Rec
                            where a.PtypeId=p.typeId and a.Vchcode in ({inStr})
                            order by a.Vchcode asc";
            // Rows come back ordered by Vchcode. Callers do not rely on that order, because they
            // group the rows with FindAll.
            return db.GetEntityList<RaldalinUploadBillDetail>(sql);
        }
        #endregion

        #region 采购退货单相关
        /// <summary>
        /// 获取采购退货单分页列表
        /// </summary>
        /// <param name="db"></param>
        /// <param name="param"></param>
        /// <returns></returns>
        public override PageResult<List<RaldalinUploadBillModel>> BuyReturnOrderPageList(IDataBase db, QueryPageParam param)
        {
            // The source and columns are the same as in BuyGetPageList. Only the VchType in the
            // filter differs.
            db.AddSelect("DlyNdx a\r\n                           left join btype b on a.btypeid = b.typeId", "a.Vchcode");
            db.ColumnNames = $@"a.Vchcode as ErpOrderId,
                                a.DATE as BillCreateTime,
                                a.NUMBER as OrderNo,
                                b.UserCode ,
                                b.FullName as UserName,
                                b.TelAndAddress as DetailAddress,
                                b.Area as Tel,
                                b.Mobile as Mobile,
                                {param.shopId} as ShopId";

            // The filter uses the same exclusion rule as the purchase bill listing, but for
            // BuyReturnVchtype (6). That value is an int, so it goes into the SQL without quotes.
            db.AddFilter($@"NOt Exists (
		                            select * from RaldalinUploadBill where shopId={param.shopId} and OrderNo=a.NUMBER and (isSync=1 or (isSync!=1 and SyncCount>5 ))
	                            )
	                            and a.VchType={BuyReturnVchtype} and draft=2");

            int rowCount = 0;
            int pageCount = 0;
            db.PageSize = param.pageSize;
            var list = db.GetResultToTable(param.pageIndex, out rowCount, out pageCount).ToEntitiyList<RaldalinUploadBillModel>();

            var billIds = list.Select(x => x.ErpOrderId).ToList();
            // Return lines come from DlyBuy through GetBuyBillDetail, the same detail source used
            // for purchase bills.
            var billDetailList = GetBuyBillDetail(db, billIds);

            foreach (var item in list)
                item.BillDetail = billDetailList.FindAll(x => x.ErpOrderId == item.ErpOrderId);

            return new PageResult<List<RaldalinUploadBillModel>>()
            {
                pageSize = param.pageSize,
                data = list,
                pageCount = pageCount,
                rowCount = rowCount
            };
        }
        #endregion

        #region 采购订单相关
        /// <summary>
        /// 采购订单分页列表
        /// </summary>
        /// <param name="db"></param>
        /// <param name="param"></param>
        /// <returns></returns>
        public override PageResult<List<RaldalinUploadBillModel>> BuyOrderGetPageList(IDataBase db, QueryPageParam param)
        {
           
            // No ColumnNames are set for this listing. The aliases are given inside the derived
            // table, so the outer query sees ErpOrderId, OrderNo and the other names directly.
            string fStr = $@"a.Vchcode as ErpOrderId,a.DATE as BillCreateTime,a.NUMBER as OrderNo,b.UserCode,
                           b.FullName as UserName,b.TelAndAddress as DetailAddress,b.Area as Tel,b.Mobile as Mobile,
                           {param.shopId} as ShopId ";

            StringBuilder builder = new StringBuilder();
            // The whole filtered query is wrapped in parentheses and aliased y, so AddSelect
            // receives it as if it were a table. That is why the filter sits inside it and
            // AddFilter is not called.
            builder.Append("( ");
            builder.Append("select ");
            builder.Append(fStr);
            builder.Append("from  ");
            builder.Append("Dlyndxorder a ");
            builder.Append("left join Btype b  on b.typeid=a.btypeid ");
            // The literal '150' matches buyOrderBillType, and the sync method uses the same value.
            builder.Append("where a.vchtype='150' ");
            builder.Append("and draft=2 ");
            builder.Append($@"and not Exists (
                            select * from RaldalinUploadBill where shopId ={param.shopId}
                            and OrderNo = a.NUMBER and(isSync = 1 or(isSync != 1 and SyncCount > 5))
	                            ) ");
            builder.Append(")y ");

            #region SQL拼接
            db.AddSelect(builder.ToString(), "y.ErpOrderId");
            #endregion

            // As in the other listings, PageSize must be set before GetResultToTable.
            db.PageSize = param.pageSize;
            int rowCount = 0, pageCount = 0;
            var entityList = db.GetResultToTable(param.pageIndex, out rowCount, out pageCount).ToEntitiyList<RaldalinUploadBillModel>();
            var erpOrderIdList = entityList.Select(s => s.ErpOrderId).ToList();
            // Order lines are loaded through BuyOrderGetPageListDetail, not GetBuyBillDetail,
            // because they are stored in BakDlyOrder.
            var detailList = BuyOrderGetPageListDetail(db, erpOrderIdList);

            foreach (var item in entityList)
                item.BillDetail = detailList.FindAll(x => x.ErpOrderId == item.ErpOrderId);
            return new PageResult<List<RaldalinUploadBillModel>>()
            {
                data = entityList,
                pageCount = pageCount,
                pageSize = param.pageSize,
                rowCount = rowCount,

            };
        }
        /// <summary>
        /// 采购单订单详情明细
        /// </summary>
        protected virtual List<RaldalinUploadBillDetail> BuyOrderGetPageListDetail(IDataBase db, List<string> billNumberId)
        {
            // The guard works as in GetBuyBillDetail: no ids means no query and an empty list.
            if (billNumberId == null || billNumberId.Count == 0)
                return new List<RaldalinUploadBillDetail>();

            string inStr = billNumberId.ToJoinSqlString();
            string fStr = $@"p.UserCode as skuNo,p.FullName as SkuName,a.Vchcode as ErpOrderId,a.Qty,a.DiscountPrice as DiscountPrice,
                          a.price as SalePrice,a.unit as UnitID,pu.Unit as unit ";
            StringBuilder builder = new StringBuilder();
            builder.Append("select ");
            builder.Append(fStr);
            // Unlike GetBuyBillDetail, this query also filters on vchtype '150'. That keeps rows
            // of other voucher types that share a Vchcode out of the result.
            builder.Append("from BakDlyOrder a ");
            builder.Append("left join ptype p on a.PtypeId=p.typeId ");
            builder.Append("left join CommonUnit pu on a.unit=pu.Rec ");
            // As in GetBuyBillDetail, a.PtypeId=p.typeId drops lines that have no matching ptype
            // row.
            builder.Append($@"where a.PtypeId=p.typeId and a.Vchcode in ({inStr}) ");
            builder.Append("and  a.vchtype='150' ");
            builder.Append("order by a.Vchcode asc ");

            return db.GetEntityList<RaldalinUploadBillDetail>(builder.ToString());
        }
        #endregion

        #region 同步单据相关
        /// <summary>
        /// 同步采购单信息
        /// </summary>
        /// <param name="db">数据连接</param>
        /// <param name="param">参数模型</param>
        /// <returns></returns>
        public override string SynsDlyNdxBuyBill(IDataBase db, QueryOrderBillParam param)
        {
            // synsCount stays 0 when GetDataTable returns null or no rows, so the message then
            // reports zero.
            int synsCount = 0;
            // Each selected column fills the INSERT column of the same position, so their order
            // must match raldalinUploadBillSql. Every row is written with IsSync=1 and SyncCount=1,
            // which keeps it out of later listings.
            string sql1 = $@"
                         select {param.ShopId} AS ShopId,a.Vchcode AS ErpOrderId,
                                a.NUMBER AS OrderNo,b.UserCode,b.FullName as UserName,
                                (SELECT SUM(b.price)  FROM DlyBuy b WHERE b.Vchcode=a.Vchcode AND b.Vchtype=a.Vchtype) AS SaleTotal,
                                (SELECT COUNT(1)  FROM DlyBuy b WHERE b.Vchcode=a.Vchcode AND b.Vchtype=a.Vchtype) AS DiscountTotal,
                                1 AS IsSync,1 AS SyncCount,
                                a.[VchType] AS BillType,'[]' AS BillDetail,
                                a.DATE as BillCreateTime,GETDATE() AS UpdateTime,GETDATE() AS CreateTime,'手工同步' as Message  
                            from DlyNdx a left join Btype b  on b.typeid=a.btypeid
                            where a.vchtype='{buyBillType}' and draft=2
                            and a.[DATE]<=@EndDate and a.[DATE]>=@BeginDate
                            and not Exists (
                            select * from RaldalinUploadBill where shopId ={param.ShopId}
                            and OrderNo = a.NUMBER and(isSync = 1 or(isSync != 1 and SyncCount > 5)) );";

            // The same select runs twice. The first copy runs alone and its rows are counted
            // below; the second follows the INSERT column list, so it becomes INSERT ... SELECT
            // and writes the same rows into RaldalinUploadBill. The first copy runs before the
            // insert, so it still sees bills that this call is about to mark.
            string sql = $"{sql1}{raldalinUploadBillSql}{sql1}";

            // Both bounds are bound as text with seconds and compared inclusively. For example, an
            // end time of 14:00:00 includes a bill dated exactly 14:00:00 but not one dated
            // 14:00:01.
            db.AddInParam("BeginDate", param.BeginDate.ToString("yyyy-MM-dd HH:mm:ss"));
            db.AddInParam("EndDate", param.EndDate.ToString("yyyy-MM-dd HH:mm:ss"));
            // All three statements run in one GetDataTable call, and the rows counted come from
            // the table it returns.
            var dtExist = db.GetDataTable(sql);
            if (dtExist != null && dtExist.Rows.Count > 0)
                synsCount = dtExist.Rows.Count;

            // The returned text reports how many bills were found and marked in this call.
            return $"成功同步{synsCount}条！";
        }
        /// <summary>
        /// 同步采购订单信息
        /// </summary>
        /// <param name="db">数据连接</param>
        /// <param name="param">参数模型</param>
        /// <returns></returns>
        public override string SynsBuyOrderBill(IDataBase db, QueryOrderBillParam param)
        {
            // This follows SynsDlyNdxBuyBill step by step, but reads order headers from
            // Dlyndxorder and totals from BakDlyOrder, filtered on buyOrderBillType.
            int synsCount = 0;
            // The columns must keep the same order as the INSERT list in raldalinUploadBillSql.
            // IsSync=1 means the inserted rows are left out of every later listing.
            string sql1 = $@"
                         select {param.ShopId} AS ShopId,a.Vchcode AS ErpOrderId,
                                a.NUMBER AS OrderNo,b.UserCode,b.FullName as UserName,
                                (SELECT SUM(b.price)  FROM BakDlyOrder b WHERE b.Vchcode=a.Vchcode AND b.Vchtype=a.Vchtype) AS SaleTotal,
                                (SELECT COUNT(1)  FROM BakDlyOrder b WHERE b.Vchcode=a.Vchcode AND b.Vchtype=a.Vchtype) AS DiscountTotal,
                                1 AS IsSync,1 AS SyncCount,
                                a.[VchType] AS BillType,'[]' AS BillDetail,
                               a.DATE as BillCreateTime,GETDATE() AS UpdateTime,GETDATE() AS CreateTime,'手工同步' as Message 
                            from Dlyndxorder a left join Btype b  on b.typeid=a.btypeid
                            where a.vchtype='{buyOrderBillType}' and draft=2
                            and a.[DATE]>=@BeginDate and a.[DATE]<=@EndDate 
                            and not Exists (
                            select * from RaldalinUploadBill where shopId ={param.ShopId}
                            and OrderNo = a.NUMBER and(isSync = 1 or(isSync != 1 and SyncCount > 5)) );";

            // The batch is select, then INSERT, then select again, as in SynsDlyNdxBuyBill. Only
            // the first select's rows are counted.
            string sql = $"{sql1}{raldalinUploadBillSql}{sql1}";

            // The date range covers the same inclusive bounds as in the purchase bill sync; only
            // the order of the two conditions in the SQL differs.
            db.AddInParam("BeginDate", param.BeginDate.ToString("yyyy-MM-dd HH:mm:ss"));
            db.AddInParam("EndDate", param.EndDate.ToString("yyyy-MM-dd HH:mm:ss"));
            var dtExist = db.GetDataTable(sql);
            if (dtExist != null && dtExist.Rows.Count > 0)
                synsCount = dtExist.Rows.Count;
            // Zero is reported when no unsynced order falls in the range or the query returns no
            // table.
            return $"成功同步{synsCount}条！";
        }
        #endregion

        #region 同步单据模型
        /// <summary>
        /// 同步单据的基础模型Sql
        /// </summary>
        protected virtual string raldalinUploadBillSql => "INSERT INTO RaldalinUploadBill(ShopId,ErpOrderId,OrderNo,UserCode,UserName,SaleTotal,DiscountTotal,IsSync,SyncCount,BillType,BillDetail,BillCreateTime,UpdateTime,CreateTime,Message) ";
        #endregion

    }
}
