/*
 * Reads purchase bills and purchase orders that have not yet been uploaded for a shop, one page at
 * a time, and attaches their line items. Each list method builds a paged query on the supplied
 * IDataBase and maps the rows to upload models. It then makes one detail query for all the page's
 * ErpOrderId values and hands each bill the details with its id. Bills are skipped once
 * RaldalinUploadBill marks them synced for that shop or records more than five attempts.
 */
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.QueryParam;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace RALDALIN.Client.Business.Sync.ERP.Version.A8.Base
{
    public class UploadBuyBill : ERP.Interface.IUploadBuyBill
    {
        /// <summary>
        /// The bill-index query keeps rows with this BillType; the order query instead filters
        /// OrderIndex by buyOrderBillType.
        /// </summary>
        public const string buyBillType = "34";
        public const string buyOrderBillType = "301";

        public override PageResult<List<RaldalinUploadBillModel>> BuyGetPageList(IDataBase db, QueryPageParam param)
        {
            PageResult<List<RaldalinUploadBillModel>> result = new PageResult<List<RaldalinUploadBillModel>>()
            {
                pageSize = param.pageSize
            };

            db.AddSelect(@"Billindex a
                           left join btype b on a.btypeid = b.typeId", "a.BillNumberId");
            // @shopId is selected as a column so each mapped model carries the requesting shop id.
            db.ColumnNames = $@"a.BillNumberId as ErpOrderId,
                                a.BillDate as BillCreateTime,
                                a.BillCode as OrderNo,
                                b.UserCode ,
                                b.FullName as UserName,
                                b.sheng as Province,
                                b.shi as City,
                                b.xian as District,
                                b.TelAndAddress as DetailAddress,
                                b.Tel1 as Tel,
                                @shopId as ShopId";
            // Example: a bill whose RaldalinUploadBill row has isSync 0 and SyncCount 5 is
            // returned again, while SyncCount 6 or isSync 1 drops it. The draft=0 test keeps only
            // non-draft bills.
            db.AddFilter($@"NOt Exists (
		                            select * from RaldalinUploadBill where shopId=@shopId and OrderNo=a.BillCode and (isSync=1 or (isSync!=1 and SyncCount>5 ))
	                            )
	                            and a.BillType={buyBillType} and draft=0");

            db.AddInParam("shopId", param.shopId);
            int rowCount = 0;
            int pageCount = 0;
            db.PageSize = param.pageSize;
            List<RaldalinUploadBillModel> list = db.GetResultToTable(param.pageIndex, out rowCount, out pageCount).ToEntitiyList<RaldalinUploadBillModel>();
            //getBillDetails
            var billNumberIds = list.Select(x => x.ErpOrderId).ToList();
            // One detail query serves the whole page; for an empty page the helper returns an
            // empty list without touching the database.
            List<RaldalinUploadBillDetail> allDetails = GetBuyBillDetail(db, billNumberIds);

            foreach(var bill in list)
            {
                // FindAll returns an empty list rather than null, so a bill with no matching
                // details gets an empty BillDetail.
                bill.BillDetail = allDetails.FindAll(x => x.ErpOrderId == bill.ErpOrderId);
            }

            result.data = list;
            result.pageCount = pageCount;
            result.rowCount = rowCount;

            return result;
        }

        protected virtual List<RaldalinUploadBillDetail> GetBuyBillDetail(IDataBase db,List<string> billNumberId)
        {
            if (billNumberId == null || billNumberId.Count == 0)
            {
                return new List<RaldalinUploadBillDetail>();
            }
            string str = billNumberId.ToJoinSqlString();
            // The page's ids are joined into the IN list. Because the WHERE clause repeats
            // PtypeId=p.typeId, lines whose product has no ptype row are discarded, so the ptype
            // join acts as an inner join. A missing unit row only leaves unit null.
            string sql = $@" 
                        select p.UserCode as skuNo,p.FullName as SkuName,
                        a.BillNumberId as ErpOrderId,
                        a.Qty,a.DiscountPrice as DiscountPrice,a.SalePrice as SalePrice,
                        a.UnitID,pu.FullName as unit 
                        from BuyBill a
                        left join ptype p on a.PtypeId=p.typeId
                        left join PType_Units pu on a.UnitID=pu.UnitsId
                        where a.PtypeId=p.typeId and a.BillNumberId in ({str})
                        order by a.BillNumberId asc";
            return db.GetEntityList<RaldalinUploadBillDetail>(sql);
        }



        public override PageResult<List<RaldalinUploadBillModel>> BuyOrderGetPageList(IDataBase db, QueryPageParam param)
        {
            //获取采购订单
            string s1 = $@"a.billNumberId as ErpOrderId,a.checkTime as BillCreateTime,a.Billcode as OrderNo,b.UserCode,
                              b.FullName as UserName,b.TelAndAddress as DetailAddress,b.Area as Tel,b.Tel1 as Mobile,
                                @shopId as ShopId ";
            // Unlike the bill-index query, orders come from OrderIndex with no draft test.
            // BillCreateTime is taken from checkTime, Tel from Btype.Area and Mobile from Tel1.
            string sql = $@"( select {s1} from OrderIndex a 
                              left join Btype b  on b.typeid=a.btypeid 
                              where a.billtype = '{buyOrderBillType}' 
                              and not Exists (
                            select * from RaldalinUploadBill where shopId =@shopId
                            and OrderNo = a.Billcode and(isSync = 1 or(isSync != 1 and SyncCount > 5))
	                            ))y  ";
            // The whole selection is wrapped as derived table y and passed to AddSelect with
            // y.ErpOrderId, so the outer query sees only the aliased columns. No ColumnNames or
            // AddFilter is set here.
            db.AddSelect(sql, "y.ErpOrderId");
            db.AddInParam("shopId", param.shopId);
            db.PageSize = param.pageSize;

            int rowCount, pageCount;
            List<RaldalinUploadBillModel> list = db.GetResultToTable(param.pageIndex, out rowCount, out pageCount).ToEntitiyList<RaldalinUploadBillModel>();
            List<string> billNumberIds = list.Select(s => s.ErpOrderId).ToList();
            // Details come from OrderBill and are matched back to orders by ErpOrderId, as in the
            // bill path.
            List<RaldalinUploadBillDetail> allDetails = BuyOrderGetPageListDetail(db, billNumberIds);
            foreach (var item in list)
            {
                item.BillDetail = allDetails.FindAll(x => x.ErpOrderId == item.ErpOrderId);
            }

            return new PageResult<List<RaldalinUploadBillModel>>
            {
                data = list,
                pageCount = pageCount,
                pageSize = param.pageSize,
                rowCount = rowCount
            };
        }

        protected virtual List<RaldalinUploadBillDetail> BuyOrderGetPageListDetail(IDataBase db,List<string> billNumberId)
        {
            if (billNumberId == null || billNumberId.Count == 0)
            {
                return new List<RaldalinUploadBillDetail>();
            }
            string str = billNumberId.ToJoinSqlString();
            // SalePrice is read from OrderBill.price here, whereas the bill detail query reads a
            // SalePrice column. The same WHERE test on ptype drops lines with no product row.
            string s1 = $@"p.UserCode as skuNo,p.FullName as SkuName,a.billNumberID as ErpOrderId,a.Qty,a.DiscountPrice as DiscountPrice,
                          a.price as SalePrice,a.UnitID,pu.fullname as unit ";
            StringBuilder sql = new StringBuilder();
            sql.Append("select ");
            sql.Append(s1);
            sql.Append("from OrderBill a ");
            sql.Append("left join ptype p on a.PtypeId=p.typeId ");
            sql.Append("left join dbo.PType_Units pu on a.UnitID=pu.UnitsID ");
            sql.Append($"where a.PtypeId=p.typeId and a.billNumberID in ({str}) ");
            sql.Append("order by a.billNumberID asc ");
            return db.GetEntityList<RaldalinUploadBillDetail>(sql.ToString());

        }
    }
}
