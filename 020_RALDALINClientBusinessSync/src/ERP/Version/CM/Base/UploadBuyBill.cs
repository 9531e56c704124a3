/*
 * Reads purchase inbound bills and purchase orders from the ERP tables one page at a time and
 * attaches their line items for upload. Each page method sets up the shared db object and calls
 * GetResultToTable for one page. It then collects the page's Vchcode values as ErpOrderId and
 * passes them to a detail query that reuses the same db. Headers and lines are matched in memory
 * by ErpOrderId. Both page queries skip bills already recorded in RaldalinUploadBill for the shop
 * as synced or as failing more than five times.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.QueryParam;

namespace RALDALIN.Client.Business.Sync.ERP.Version.CM.Base
{
    /// <summary>
    /// C9 基础版本 采购入库单
    /// </summary>
    public class UploadBuyBill : IUploadBuyBill
    {
        /// <summary>
        /// 进货入库单类型
        /// </summary>
        public const string buyBillType = "34";

        /// <summary>
        /// 进货订单入库单类型
        /// </summary>
        public const string buyOrderBillType = "150";

        /// <summary>
        /// 进货入库单获取订单
        /// </summary>
        /// <param name="db"></param>
        /// <param name="param"></param>
        /// <returns></returns>
        public override PageResult<List<RaldalinUploadBillModel>> BuyGetPageList(IDataBase db, QueryPageParam param)
        {
            // pageSize is echoed from the request; pageCount and rowCount are filled only after
            // the query has run.
            PageResult<List<RaldalinUploadBillModel>> result = new PageResult<List<RaldalinUploadBillModel>>();
            result.pageSize = param.pageSize;
            // Headers come from DlyNdx, left-joined to btype for partner fields, so a bill with no
            // btype row still appears with those fields null.
            db.AddSelect(@"DlyNdx a
                           left join btype b on a.btypeid = b.typeId", "a.Vchcode");
            // shopId is written into the column list as a literal, so every returned row carries
            // the requesting shop without a join.
            db.ColumnNames = $@"a.Vchcode as ErpOrderId,
                                a.DATE as BillCreateTime,
                                a.NUMBER as OrderNo,
                                b.UserCode ,
                                b.FullName as UserName,
                                b.TelAndAddress as DetailAddress,
                                b.Area as Tel,
                                b.Mobile as Mobile,
                                {param.shopId} as ShopId";
            // A bill is skipped when RaldalinUploadBill has a row for the same shop and OrderNo
            // that is synced, or unsynced with SyncCount above 5. For example, SyncCount 5 still
            // lists the bill and 6 drops it, and a bill with no record is always listed. Only
            // buyBillType vouchers with draft=2 pass.
            db.AddFilter($@"NOt Exists (
		                            select * from RaldalinUploadBill where shopId={param.shopId} and OrderNo=a.NUMBER and (isSync=1 or (isSync!=1 and SyncCount>5 ))
	                            )
	                            and a.VchType={buyBillType} and draft=2");
            int total = 0;
            int pageCount = 0;
            // PageSize is set on db before GetResultToTable, which returns the row total and page
            // count through its out parameters.
            db.PageSize = param.pageSize;
            List<RaldalinUploadBillModel> list = db.GetResultToTable(param.pageIndex, out total, out pageCount).ToEntitiyList<RaldalinUploadBillModel>();

            // ErpOrderId holds a.Vchcode, so these are the keys the detail query filters on.
            List<string> billNumberId = list.Select(x => x.ErpOrderId).ToList();
            List<RaldalinUploadBillDetail> listDetail = GetBuyBillDetail(db, billNumberId);
            //关联订单详情
            foreach (RaldalinUploadBillModel item in list)
            {
                //关联详情列表
                item.BillDetail = listDetail.FindAll(x => x.ErpOrderId == item.ErpOrderId);
            }
            result.data = list;
            result.pageCount = pageCount;
            result.rowCount = total;
            return result;
        }

        /// <summary>
        /// 获取采购单据详情列表
        /// </summary>
        /// <param name="db"></param>
        /// <param name="billNumberId"></param>
        /// <returns></returns>
        protected virtual List<RaldalinUploadBillDetail> GetBuyBillDetail(IDataBase db, List<string> billNumberId)
        {
            // A null or empty key list returns an empty list without querying, which also keeps
            // the IN clause below from being empty.
            if (billNumberId == null || billNumberId.Count == 0) { return new List<RaldalinUploadBillDetail>(); }
            string billNumberIdsStr = billNumberId.ToJoinSqlString();
            // Lines come from DlyBuy. Repeating a.PtypeId=p.typeId in the where clause drops lines
            // with no ptype row, while a missing CommonUnit row only leaves unit null. UnitID
            // keeps the raw unit key next to the unit name.
            string dsSql = @"select 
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
                            where a.PtypeId=p.typeId and a.Vchcode in (" + billNumberIdsStr + @")
                            order by a.Vchcode asc";
            return db.GetEntityList<RaldalinUploadBillDetail>(dsSql);
        }

        /// <summary>
        /// 进货入库单获取订单
        /// </summary>
        /// <param name="db"></param>
        /// <param name="param"></param>
        /// <returns></returns>
        public override PageResult<List<RaldalinUploadBillModel>> BuyOrderGetPageList(IDataBase db, QueryPageParam param)
        {
            // These are the same header columns as BuyGetPageList, built as the select list of a
            // derived table instead of through ColumnNames.
            string strSelect = $@"a.Vchcode as ErpOrderId,a.DATE as BillCreateTime,a.NUMBER as OrderNo,b.UserCode,
                           b.FullName as UserName,b.TelAndAddress as DetailAddress,b.Area as Tel,b.Mobile as Mobile,
                           {param.shopId} as ShopId ";
            // Headers come from Dlyndxorder filtered to buyOrderBillType and draft=2, with the
            // same RaldalinUploadBill exclusion as BuyGetPageList, and the whole query is wrapped
            // as y.
            string strFrom = $@"( select {strSelect} from Dlyndxorder a 
                              left join Btype b  on b.typeid=a.btypeid 
                              where a.vchtype='{buyOrderBillType}' and draft=2 
                              and not Exists (
                            select * from RaldalinUploadBill where shopId ={param.shopId}
                            and OrderNo = a.NUMBER and(isSync = 1 or(isSync != 1 and SyncCount > 5))
	                            ))y  ";

            // Because filtering lives inside y, no AddFilter call is needed, and the key is named
            // through the alias y, since a.Vchcode is not visible outside the derived table.
            db.AddSelect(strFrom, "y.ErpOrderId");
            db.PageSize = param.pageSize;
            int totalCount = 0;
            int pageCount = 0;
            List<RaldalinUploadBillModel> list = db.GetResultToTable(param.pageIndex, out totalCount, out pageCount).ToEntitiyList<RaldalinUploadBillModel>();
            List<string> orderIds = list.Select(s => s.ErpOrderId).ToList();
            List<RaldalinUploadBillDetail> detailList = BuyOrderGetPageListDetail(db, orderIds);
            //填充订单详情
            foreach (var item in list)
            {
                // A header with no matching lines gets an empty list from FindAll, not null.
                item.BillDetail = detailList.FindAll(x => x.ErpOrderId == item.ErpOrderId);
            }

            return new PageResult<List<RaldalinUploadBillModel>>()
            {
                data = list,
                pageCount = pageCount,
                pageSize = param.pageSize,
                rowCount = totalCount
            };
        }

        /// <summary>
        /// 进货入库单获取订单明细数据
        /// </summary>
        /// <param name="db"></param>
        /// <param name="billNumberId"></param>
        /// <returns></returns>
        protected virtual List<RaldalinUploadBillDetail> BuyOrderGetPageListDetail(IDataBase db, List<string> billNumberId)
        {
            if (billNumberId == null || billNumberId.Count == 0) { return new List<RaldalinUploadBillDetail>(); }
            string billNumberIdsStr = billNumberId.ToJoinSqlString();
            string selectStr = @"p.UserCode as skuNo,p.FullName as SkuName,a.Vchcode as ErpOrderId,a.Qty,a.DiscountPrice as DiscountPrice,
                          a.price as SalePrice,a.unit as UnitID,pu.Unit as unit ";
            StringBuilder sqlString = new StringBuilder();
            sqlString.Append("select ");
            sqlString.Append(selectStr);
            // Order lines come from BakDlyOrder with the same joins and ptype filter as the bill
            // detail query.
            sqlString.Append("from BakDlyOrder a ");
            sqlString.Append("left join ptype p on a.PtypeId=p.typeId ");
            sqlString.Append("left join CommonUnit pu on a.unit=pu.Rec ");
            sqlString.Append("where a.PtypeId=p.typeId and a.Vchcode in (" + billNumberIdsStr + ") ");
            // The literal '150' equals buyOrderBillType; UploadSaleBill reads the same table with
            // '151', so this filter keeps the two order kinds apart.
            sqlString.Append("and  a.vchtype='150' ");
            sqlString.Append("order by a.Vchcode asc ");
            return db.GetEntityList<RaldalinUploadBillDetail>(sqlString.ToString());

        }

    }
}
