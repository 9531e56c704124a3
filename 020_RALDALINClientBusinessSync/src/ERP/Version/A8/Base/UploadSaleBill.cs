/*
 * Reads sale bills and sale orders that have not yet been uploaded for a shop, page by page, and
 * fills each with its line items. It follows the same steps as the purchase counterpart, but with
 * the sale bill types and the SaleBill table. Each list method pages a query on the supplied
 * IDataBase, maps rows to upload models, fetches all details for the page's ErpOrderId values in
 * one query and assigns them per bill. A bill drops out once RaldalinUploadBill marks it synced
 * for the shop or counts more than five sync attempts.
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
    public class UploadSaleBill: ERP.Interface.IUploadSaleBill
    {
        /// <summary>
        /// A8销售单据
        /// </summary>
        protected const string SaleBillType = "11";
        /// <summary>
        /// A8销售订单
        /// </summary>
        protected const string SaleVchtype = "300";
        protected const string LLCKBillType = "172";

        public override PageResult<List<RaldalinUploadBillModel>> SaleGetPageList(IDataBase db, QueryPageParam param)
        {
            PageResult<List<RaldalinUploadBillModel>> result = new PageResult<List<RaldalinUploadBillModel>>()
            {
                pageSize = param.pageSize
            };

            db.AddSelect(@"Billindex a
                           left join btype b on a.btypeid = b.typeId", "a.BillNumberId");
            // @shopId is echoed as ShopId so every mapped model carries the requesting shop.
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
            // Worked case: a bill with isSync 0 and SyncCount 5 stays eligible, while SyncCount 6
            // or isSync 1 removes it. The draft=0 test leaves out draft bills, and BillType limits
            // rows to SaleBillType.
            db.AddFilter($@"NOt Exists (
		                            select * from RaldalinUploadBill where shopId=@shopId and OrderNo=a.BillCode and (isSync=1 or (isSync!=1 and SyncCount>5 ))
	                            )
	                            and a.BillType={SaleBillType} and draft=0");

            db.AddInParam("shopId", param.shopId);
            int rowCount=0;
            int pageCount = 0;
            db.PageSize = param.pageSize;
            // pageIndex picks the page. The call fills rowCount and pageCount, which are copied
            // into the result; the result already holds the requested pageSize.
            List<RaldalinUploadBillModel> list = db.GetResultToTable(param.pageIndex, out rowCount, out pageCount).ToEntitiyList<RaldalinUploadBillModel>();
            //getBillDetails
            var billNumberIds=list.Select(x => x.ErpOrderId).ToList();
            // An empty page gives an empty id list, for which GetSaleBillDetail returns an empty
            // list without running a query.
            List<RaldalinUploadBillDetail> allDetails = GetSaleBillDetail(db, billNumberIds);

            foreach (var bill in list)
            {
                // FindAll yields an empty list, not null, for a bill with no matching detail rows.
                bill.BillDetail = allDetails.FindAll(x => x.ErpOrderId == bill.ErpOrderId);
            }

            result.data = list;
            result.pageCount = pageCount;
            result.rowCount = rowCount;

            return result;
        }

        /// <summary>
        /// 获取单据明细
        /// </summary>
        public virtual List<RaldalinUploadBillDetail> GetSaleBillDetail(IDataBase db, List<string> billNumberId)
        {
            if (billNumberId == null||billNumberId.Count == 0)
            {
                return new List<RaldalinUploadBillDetail>();
            }
            string str = billNumberId.ToJoinSqlString();
            // The page's ids are joined into the IN clause. Because the WHERE clause repeats
            // PtypeId=p.typeId, lines with no ptype row are dropped, while a missing unit row only
            // leaves unit null.
            string sql = $@" 
                        select p.UserCode as skuNo,p.FullName as SkuName,
                        a.BillNumberId as ErpOrderId,
                        a.Qty,a.DiscountPrice as DiscountPrice,a.SalePrice as SalePrice,
                        a.UnitID,pu.FullName as unit 
                        from SaleBill a
                        left join ptype p on a.PtypeId=p.typeId
                        left join PType_Units pu on a.UnitID=pu.UnitsId
                        where a.PtypeId=p.typeId and a.BillNumberId in ({str})
                        order by a.BillNumberId asc";
            return db.GetEntityList<RaldalinUploadBillDetail>(sql);
        }


        public override PageResult<List<RaldalinUploadBillModel>> SaleOrderGetPageList(IDataBase db, QueryPageParam param)
        {
            string s1 = $@"a.billNumberId as ErpOrderId,a.checkTime as BillCreateTime,a.Billcode as OrderNo,b.UserCode,
                              b.FullName as UserName,b.TelAndAddress as DetailAddress,b.Area as Tel,b.Tel1 as Mobile,
                                @shopId as ShopId ";
            // Sale orders come from OrderIndex filtered by SaleVchtype, with no draft test.
            // BillCreateTime is taken from checkTime, Tel is read from Btype.Area and Mobile from
            // Tel1.
            string sql = $@"(select {s1} from OrderIndex a left join Btype b  on b.typeid=a.btypeid 
                            where a.billtype = '{SaleVchtype}' 
                            and not Exists (
                            select * from RaldalinUploadBill where shopId =@shopId
                            and OrderNo = a.Billcode and(isSync = 1 or(isSync != 1 and SyncCount > 5))
	                            ) )y ";

            // The selection is wrapped as derived table y and passed to AddSelect with
            // y.ErpOrderId, so the outer query sees only the aliased columns. No ColumnNames or
            // filter is added here.
            db.AddSelect(sql, "y.ErpOrderId");
            db.AddInParam("shopId", param.shopId);
            db.PageSize = param.pageSize;

            int rowCount, pageCount;
            List<RaldalinUploadBillModel> list = db.GetResultToTable(param.pageIndex, out rowCount, out pageCount).ToEntitiyList<RaldalinUploadBillModel>();
            List<string> billNumberIds = list.Select(s => s.ErpOrderId).ToList();
            // Order lines are fetched from OrderBill for the page's ids and assigned to each order
            // by ErpOrderId.
            List<RaldalinUploadBillDetail> allDetails = SaleOrderGetPageListDetail(db, billNumberIds);
            foreach(var item in list)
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

        protected virtual List<RaldalinUploadBillDetail> SaleOrderGetPageListDetail(IDataBase db, List<string> billNumberId)
        {
            if (billNumberId == null||billNumberId.Count == 0)
            {
                return new List<RaldalinUploadBillDetail>();
            }
            string str = billNumberId.ToJoinSqlString();
            // SalePrice maps to OrderBill.price rather than to a SalePrice column as in the bill
            // detail query. The WHERE test on the product join again drops lines with no ptype
            // row.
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
