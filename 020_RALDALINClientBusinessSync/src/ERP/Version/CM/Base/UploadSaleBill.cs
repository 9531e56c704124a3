/*
 * Reads sale outbound bills and sale orders from the ERP tables one page at a time and attaches
 * their line items for upload. Each page method sets up the shared db object and runs one page
 * query. It then passes the page's ErpOrderId values to a detail query on the same db and assigns
 * each header its lines by matching ErpOrderId in memory. Both page queries leave out bills that
 * RaldalinUploadBill records for the shop as synced, or as unsynced with more than five attempts.
 * Bill detail quantities are made non-negative, but order detail quantities are returned as
 * stored.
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
    /// C9 基础版本 销售出库单
    /// 
    /// 销售单 版本 CM 的销售单默认使用基础版
    /// </summary>
    public class UploadSaleBill : IUploadSaleBill
    {

        /// <summary>
        /// Voucher type for sale bills in SaleGetPageList, filtered together with LLCKBillType.
        /// </summary>
        protected const string SaleBillType = "11";
        /// <summary>
        /// Voucher type matched in DlyndxOrder by SaleOrderGetPageList; SaleOrderGetPageListDetail
        /// repeats it as the literal '151'.
        /// </summary>
        protected const string SaleVchtype = "151";
        /// <summary>
        /// 零零出库单类型 表示无订单
        /// </summary>
        protected const string LLCKBillType = "172";

        /// <summary>
        /// 销售出库单 获取销售订单
        /// </summary>
        /// <param name="db"></param>
        /// <param name="param"></param>
        /// <returns></returns>
        public override PageResult<List<RaldalinUploadBillModel>> SaleGetPageList(IDataBase db, QueryPageParam param)
        {
            PageResult<List<RaldalinUploadBillModel>> result = new PageResult<List<RaldalinUploadBillModel>>();
            result.pageSize = param.pageSize;
            // Headers come from DlyNdx left-joined to btype, so bills without a btype row keep
            // null partner fields.
            db.AddSelect(@"DlyNdx a
                           left join btype b on a.btypeid = b.typeId", "a.Vchcode");
            // BillType is returned here because two voucher types are listed, letting the caller
            // tell sale bills from LLCKBillType bills.
            db.ColumnNames = $@"a.Vchcode as ErpOrderId,a.VchType as BillType,
                                a.DATE as BillCreateTime,
                                a.NUMBER as OrderNo,
                                b.UserCode ,
                                b.FullName as UserName,
                                b.TelAndAddress as DetailAddress,
                                b.Area as Tel,
                                b.Mobile as Mobile,
                                {param.shopId} as ShopId";
            // A bill is skipped when the shop already has a RaldalinUploadBill row for its OrderNo
            // that is synced or has SyncCount above 5. For example, SyncCount 5 is still listed
            // and 6 is not. Only draft=2 vouchers of the two types pass.
            db.AddFilter($@"NOt Exists (
		                            select * from RaldalinUploadBill where shopId={param.shopId} and OrderNo=a.NUMBER and (isSync=1 or (isSync!=1 and SyncCount>5 ))
	                            )
	                            and a.VchType in ({SaleBillType},{LLCKBillType}) and draft=2");
            int total = 0;
            int pageCount = 0;
            // PageSize is set before GetResultToTable, which returns the row total and page count
            // through its out parameters.
            db.PageSize = param.pageSize;
            List<RaldalinUploadBillModel> list = db.GetResultToTable(param.pageIndex, out total, out pageCount).ToEntitiyList<RaldalinUploadBillModel>();

            List<string> billNumberId = list.Select(x => x.ErpOrderId).ToList();
            // ErpOrderId holds a.Vchcode, the key that GetSaleBillDetail filters DlySale on.
            List<RaldalinUploadBillDetail> listDetail = GetSaleBillDetail(db, billNumberId);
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
        /// 获取销售单据详情列表
        /// </summary>
        /// <param name="db"></param>
        /// <param name="billNumberId"></param>
        /// <returns></returns>
        public virtual List<RaldalinUploadBillDetail> GetSaleBillDetail(IDataBase db, List<string> billNumberId)
        {
            // A null or empty key list returns an empty list without querying, which also avoids
            // an empty IN clause.
            if (billNumberId == null || billNumberId.Count == 0) { return new List<RaldalinUploadBillDetail>(); }
            string billNumberIdsStr = billNumberId.ToJoinSqlString();
            // ABS turns stored quantities non-negative, so a line stored as -3 is returned as 3.
            // The where clause repeats the ptype join condition, dropping lines without a ptype
            // row.
            string dsSql = @"select 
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
                            where a.PtypeId=p.typeId and a.Vchcode in (" + billNumberIdsStr + @")
                            order by a.Vchcode asc";
            return db.GetEntityList<RaldalinUploadBillDetail>(dsSql);
        }

        /// <summary>
        /// 销售单 获取销售订单
        /// </summary>
        /// <param name="db"></param>
        /// <param name="param"></param>
        /// <returns></returns>
        public override PageResult<List<RaldalinUploadBillModel>> SaleOrderGetPageList(IDataBase db, QueryPageParam param)
        {
            //strSelect字段注释 BillCreateTime 订单时间 OrderNo 订单号
            string strSelect = $@"a.Vchcode as ErpOrderId,a.DATE as BillCreateTime,a.NUMBER as OrderNo,b.UserCode ,
                                b.FullName as UserName, b.TelAndAddress as DetailAddress,b.Area as Tel,b.Mobile as Mobile,
                                {param.shopId} as ShopId ";
            // Headers come from DlyndxOrder for SaleVchtype and draft=2, with the same upload
            // exclusion, wrapped as the derived table y.
            string strFrom = $@"(select {strSelect} from DlyndxOrder a left join Btype b  on b.typeid=a.btypeid 
                            where a.vchtype = '{SaleVchtype}' and draft=2 
                            and not Exists (
                            select * from RaldalinUploadBill where shopId ={param.shopId}
                            and OrderNo = a.NUMBER and(isSync = 1 or(isSync != 1 and SyncCount > 5))
	                            ) )y ";
            // The key is named through the alias y, because inner column names are not visible
            // outside the derived table.
            db.AddSelect(strFrom, "y.ErpOrderId");
            db.PageSize = param.pageSize;
            int totalCount = 0;
            int pageCount = 0;
            List<RaldalinUploadBillModel> list = db.GetResultToTable(param.pageIndex, out totalCount, out pageCount).ToEntitiyList<RaldalinUploadBillModel>();
            List<string> orderIds = list.Select(s => s.ErpOrderId).ToList();
            // Order lines are read from BakDlyOrder rather than DlySale, and their Qty is not
            // passed through ABS.
            List<RaldalinUploadBillDetail> detailList = SaleOrderGetPageListDetail(db, orderIds);
            //填充订单详情
            foreach (var item in list)
            {
                // Headers without lines get an empty list.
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
        /// 销售单,订单明细
        /// </summary>
        /// <param name="db"></param>
        /// <param name="billNumberId"></param>
        /// <returns></returns>
        protected virtual List<RaldalinUploadBillDetail> SaleOrderGetPageListDetail(IDataBase db, List<string> billNumberId)
        {
            // This is the same empty-key guard as GetSaleBillDetail.
            if (billNumberId == null || billNumberId.Count == 0) { return new List<RaldalinUploadBillDetail>(); }
            string billNumberIdsStr = billNumberId.ToJoinSqlString();
            string selectStr = @"p.UserCode as skuNo,p.FullName as SkuName,a.Vchcode as ErpOrderId,a.Qty,a.DiscountPrice as DiscountPrice,
                          a.price as SalePrice,a.unit as UnitID,pu.Unit as unit ";
            StringBuilder sqlString = new StringBuilder();
            sqlString.Append("select ");
            sqlString.Append(selectStr);
            sqlString.Append("from BakDlyOrder a ");
            sqlString.Append("left join ptype p on a.PtypeId=p.typeId ");
            sqlString.Append("left join CommonUnit pu on a.unit=pu.Rec ");
            sqlString.Append("where a.PtypeId=p.typeId and a.Vchcode in (" + billNumberIdsStr + ") ");
            // '151' equals SaleVchtype and keeps out the purchase order rows that UploadBuyBill
            // reads from this table with '150'.
            sqlString.Append("and  a.vchtype='151' ");
            sqlString.Append("order by a.Vchcode asc ");
            return db.GetEntityList<RaldalinUploadBillDetail>(sqlString.ToString());

        }
    }
}
