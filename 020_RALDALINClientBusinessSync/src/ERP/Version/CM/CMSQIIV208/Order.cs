/*
 * Lists sales delivery notes (VchType 11) and returns (VchType 45) one page at a time, each with
 * its line items attached. Both list methods first call GetQueryWhere, which registers filter
 * parameters on the shared db and returns a SQL fragment. They then add @ShopId, wrap the query as
 * derived table y ordered by OrderDate descending, and fetch the requested page. The page's order
 * ids go to a single item query, from BakDly for drafts or dlysale otherwise, and the rows are
 * grouped back onto their orders. Because parameters accumulate on db, GetQueryWhere and
 * AddInParam must run on the same db before GetResultToList.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.LANMENEX;
using RALDALIN.Client.Model.QueryParam;
using System.Text;

namespace RALDALIN.Client.Business.Sync.ERP.Version.CM.CMSQIIV208
{
    /// <summary>
    /// Overrides the CMSQIIV205 delivery and return listings; all other order behavior is
    /// inherited.
    /// </summary>
    public class Order : CMSQIIV205.Order
    {

        /// <summary>
        /// 获取国际版发货单
        /// </summary>
        /// <param name="db"></param>
        /// <param name="param"></param>
        /// <returns></returns>
        public override PageResult<List<OrderPageResult>> GetSaleDeliveryList(IDataBase db, QueryOrderParam param)
        {

            // Must run before the SQL is built: it both returns the filter text spliced into WHERE
            // and adds its parameters to db.
            var queryWhere = GetQueryWhere(db, param);

            // RedWord is derived from two flags: RedOld='T' with RedWord='F' gives 1, both 'T'
            // gives 2, anything else 0, and GetQueryWhere filters on the same pairs. ItemsQty is
            // the absolute sum of dlysale quantities, e.g. lines of -2 and -3 give 5. pmtFee sums
            // DlyA debit totals with usedtype=6 and is null when there are none, while TotalMoney
            // is BillTotal as is. ErpOrderCode is the number of the source order in DlyndxOrder,
            // or '' when no source row matches.
            string sql = $@"SELECT bi.Vchcode AS OrderId,bi.Date AS OrderDate,bi.Number AS OrderCode,b.Rec AS CustomerId,b.UserCode AS CustomerNo,b.FullName AS CustomerName,
                                        e.Rec AS EmployeeId,e.usercode AS EmployeeNo,e.fullname AS EmployeeName,s.rec AS WarehouseId,s.usercode AS WarehouseNo,s.fullname AS WarehouseName,
                                        bi.summary AS Comment,'' AS Waybillcode,'' AS DlyCorpCode,'' AS DlyCorpName,'' AS DlyFee,
                                        case 
                                            when bi.RedOld='T' and bi.RedWord='F' then 1
                                            when bi.RedOld='T' and bi.RedWord='T' then 2
                                            else 0
                                        end as RedWord,   
                                        (select ABS(SUM(qty)) from dlysale where vchcode=bi.vchcode) AS ItemsQty,
                                        bi.total AS ItemsMoney,
                                        (select sum(debittotal) from DlyA where vchtype=bi.vchtype and vchcode=bi.vchcode and usedtype=6) as pmtFee,
                                        bi.BillTotal as TotalMoney,
                                        '' AS AddName,'' AS AddProvince,'' AS AddCity,'' AS AddDistrict,'' AS AddAddr,isnull(do.Number,'') as ErpOrderCode
                                     FROM dlyndx bi 
                                     LEFT JOIN btype b ON b.typeId=bi.btypeid
                                     LEFT JOIN employee e ON e.typeid=bi.etypeid
                                     LEFT JOIN Stock s ON s.typeId=bi.ktypeid 
                                     left join RaldalinCustomerRelations qr on qr.ErpBtypeID=b.rec and qr.ShopId=@ShopId
                                     left join RaldalinEmployeeRelations qer on qer.ErpEtypeID=e.rec and qer.ShopId=@ShopId
                                     left join DlyndxOrder do on do.Vchcode=bi.SourceVchcode and do.VchType=bi.SourceVchtype
                                     WHERE bi.VchType='11' {queryWhere}
                                ";
            // Without IsDraft only rows with draft=2 are returned; with IsDraft only rows with
            // draft=1 are returned.
            if (!param.IsDraft)
            {
                sql += " and bi.draft=2 ";
            }
            else
            {
                sql += " and bi.draft=1";
            }

            // Added unconditionally because both relation joins reference @ShopId even when no Ec
            // filter is set.
            db.AddInParam("ShopId", param.ShopId);

            db.PageSize = param.PageSize;

            // The whole query becomes derived table y, and y.OrderDate desc sets the page order,
            // newest first.
            db.AddSelect($"({sql}) y ", "y.OrderDate desc");
            // PageIndex selects the page; rowCount and pageCount come back from the same call and
            // are copied into the result.
            var result = db.GetResultToList<OrderPageResult>(param.PageIndex, out int rowCount, out int pageCount);

            // A null or empty page skips the item query and is returned as is.
            if (result != null && result.Count > 0)
            {
                var orderIds = result.Select(s => s.OrderId).ToList();

                // Items for every order on the page are fetched in one query; the draft flag picks
                // the table that matches the draft filter on the headers.
                var items = param.IsDraft ? GetDraftSaleDeliveryOrderItems(db, orderIds) : GetSaleDeliveryOrderItems(db, orderIds);

                foreach (var item in result)
                {
                    // FindAll returns an empty list, not null, for an order without lines.
                    item.OrderItems = items.FindAll(f => f.OrderId == item.OrderId);
                }
            }

            return new PageResult<List<OrderPageResult>>() { data = result, rowCount = rowCount, pageCount = pageCount, pageSize = param.PageSize };
        }

        /// <summary>
        /// Loads lines of draft bills from BakDly for the given voucher codes. DiscountTotal is
        /// computed rather than read: Qty 3 at DiscountPrice 12.5 gives 37.5. Unit comes from the
        /// base unit row (IsBase=1), and the M-prefixed columns repeat Unit, Price and Qty.
        /// </summary>
        public virtual List<OrderItems> GetDraftSaleDeliveryOrderItems(IDataBase db, List<string> ids)
        {
            var result = new List<OrderItems>();

            // Null or empty ids return an empty list without touching the database, which also
            // avoids an empty IN ().
            if (ids == null || ids.Count < 1)
            {
                return result;
            }

            // The ToJoinSqlString output is inlined into IN(...) rather than added as a parameter.
            var sIds = ids.ToJoinSqlString();

            string sql = $@"SELECT 
                                    s.Vchcode AS OrderId,
                                    s.DlyOrder AS ItemId,
                                    p.rec AS ProductId,
                                    p.usercode AS ProductNo,
                                    p.fullname AS ProductName,
                                    s.costprice AS CostPrice,
                                    s.total AS CostTotal,
                                    s.TaxPrice AS TaxPrice,
                                    s.TaxTotal AS TaxTotal,
                                    s.discount AS Discount,
                                    s.DiscountPrice AS DiscountPrice,
                                    (s.Qty * s.DiscountPrice) AS DiscountTotal,
                                    pu.UnitName AS Unit,
                                    s.Price AS Price,
                                    s.Qty AS Qty,
                                    pu.UnitName AS MUnit,
                                    s.Price AS MPrice,
                                    s.Qty AS MQty
                                FROM BakDly s
                                LEFT JOIN ptype p ON p.typeid=s.PtypeId
                                LEFT JOIN xw_PtypeUnit pu ON pu.PTypeId=p.typeid AND pu.IsBase=1
                            WHERE s.Vchcode in({sIds})";

            // A null result from GetEntityList is replaced by the empty list, so callers can use
            // FindAll without a null check.
            return db.GetEntityList<OrderItems>(sql) ?? result;
        }

        /// <summary>
        /// Loads posted delivery lines from dlysale. CostTotal, DiscountTotal, Qty and MQty pass
        /// through ABS, so a stored quantity of -5 is reported as 5, while prices keep their sign.
        /// Unit comes from T_Jxc_PtypeUnit where nUnit=1, a different unit table from the draft
        /// query.
        /// </summary>
        public virtual List<OrderItems> GetSaleDeliveryOrderItems(IDataBase db, List<string> ids)
        {
            var result = new List<OrderItems>();

            if (ids == null || ids.Count < 1)
            {
                return result;
            }

            var sIds = ids.ToJoinSqlString();

            string sql = $@"SELECT 
	                            s.Vchcode AS OrderId,
	                            s.DlyOrder AS ItemId,
	                            p.rec AS ProductId,
	                            p.usercode AS ProductNo,
	                            p.fullname AS ProductName,
                                s.costprice AS CostPrice,
	                            ABS(s.costtotal) AS CostTotal,
	                            s.TaxPrice AS TaxPrice,
	                            s.TaxTotal AS TaxTotal,
	                            s.discount AS Discount,
	                            s.DiscountPrice AS DiscountPrice,
                                ABS(s.discounttotal) AS DiscountTotal,
	                            pu.UnitName AS Unit,
	                            s.price AS Price,
	                            ABS(s.Qty) AS Qty,
	                            pu.UnitName AS MUnit,
	                            s.price  AS MPrice,
	                            ABS(s.Qty) AS MQty
                            FROM dlysale s
                            LEFT JOIN ptype p ON p.typeid=s.PtypeId
                            LEFT JOIN T_Jxc_PtypeUnit pu ON pu.PTypeId=p.typeid and pu.nUnit=1
                            WHERE s.Vchcode in({sIds})";

            return db.GetEntityList<OrderItems>(sql) ?? result;
        }

        /// <summary>
        /// Builds the shared filter fragment and, as a side effect, registers each used value as a
        /// parameter on db. An ERP customer id wins over a customer number when both are set, and
        /// the employee id likewise wins over the employee number. Every fragment begins with
        /// "and", so an empty result leaves the base WHERE intact.
        /// </summary>
        private string GetQueryWhere(IDataBase db, QueryOrderParam param)
        {
            StringBuilder sb = new StringBuilder();
            if (!string.IsNullOrEmpty(param.ErpCustomerId))
            {
                db.AddInParam("Bid", param.ErpCustomerId);
                sb.Append(" and b.Bid=@Bid ");
            }
            else if (!string.IsNullOrEmpty(param.ErpCustomerNo))
            {
                db.AddInParam("UserCode", param.ErpCustomerNo);
                sb.Append(" and b.UserCode=@UserCode ");
            }
            if (!string.IsNullOrEmpty(param.EcCustomerId))
            {
                db.AddInParam("EcShopStoreID", param.EcCustomerId);
                sb.Append(" and qr.EcShopStoreID=@EcShopStoreID ");
            }
            if (!string.IsNullOrEmpty(param.ErpEmployeeId))
            {
                db.AddInParam("Eid", param.ErpEmployeeId);
                sb.Append("and e.Eid=@Eid ");
            }
            else if (!string.IsNullOrEmpty(param.ErpEmployeeNo))
            {
                db.AddInParam("EUserCode", param.ErpEmployeeNo);
                sb.Append("and e.UserCode=@EUserCode ");
            }
            if (!string.IsNullOrEmpty(param.EcEmployeeId))
            {
                db.AddInParam("EcShopEmployeeID", param.EcEmployeeId);
                sb.Append("and qer.EcShopEmployeeID=@EcShopEmployeeID ");
            }
            // Dates are inlined as literals with the date part only, so any time of day in
            // StartDate or EndDate is dropped.
            if (param.StartDate != null)
            {
                sb.Append(" and bi.Date>='" + param.StartDate.Value.ToString("yyyy-MM-dd") + "'");
            }
            if (param.EndDate != null)
            {
                sb.Append(" and bi.Date<='" + param.EndDate.Value.ToString("yyyy-MM-dd") + "'");
            }

            // ErpBillNoSearchType 1 means exact match; any other value, including 0, gives a
            // contains-match with wildcards on both sides.
            if (!string.IsNullOrEmpty(param.ErpBillNo))
            {
                db.AddInParam("ErpBillNo", param.ErpBillNo);
                //搜索类型（1等于2模糊）
                if (param.ErpBillNoSearchType == 1)
                {
                    sb.Append(" and bi.Number =@ErpBillNo ");
                }
                else
                {
                    sb.Append(" and bi.Number like '%'+@ErpBillNo+'%' ");
                }
            }

            // Values 1 and 2 match the RedWord codes of the delivery SELECT; values above 2 add no
            // filter.
            if (param.RedWord > 0)
            {
                if (param.RedWord == 1)
                {
                    sb.Append(" and bi.RedOld='T' and bi.RedWord='F'");
                }
                else if (param.RedWord == 2)
                {
                    sb.Append(" and bi.RedOld='T' and bi.RedWord='T'");
                }
            }

            return sb.ToString();
        }

        /// <summary>
        /// 获取国际版退货单
        /// </summary>
        /// <param name="db"></param>
        /// <param name="param"></param>
        /// <returns></returns>
        public override PageResult<List<OrderPageResult>> GetReturnedList(IDataBase db, QueryOrderParam param)
        {

            // Returns differ from deliveries: there is no RedWord column and no source order code,
            // yet red-word filters from GetQueryWhere still apply.
            var queryWhere = GetQueryWhere(db, param);//联查条件

            // ItemsMoney here is BillTotal rather than total. TotalMoney subtracts the usedtype=6
            // fee from BillTotal, with isnull turning a missing fee into 0: BillTotal 100 and fee
            // 15 give 85, and no DlyA rows give 100.
            string sql = $@"SELECT bi.Vchcode AS OrderId,bi.Date AS OrderDate,bi.Number AS OrderCode,b.Rec AS CustomerId,b.UserCode AS CustomerNo,b.FullName AS CustomerName,
                                        e.Rec AS EmployeeId,e.usercode AS EmployeeNo,e.fullname AS EmployeeName,s.rec AS WarehouseId,s.usercode AS WarehouseNo,s.fullname AS WarehouseName,
                                        bi.summary AS Comment,'' AS Waybillcode,'' AS DlyCorpCode,'' AS DlyCorpName,'' AS DlyFee,
                                        (select ABS(SUM(qty)) from dlysale where vchcode=bi.vchcode) AS ItemsQty,
                                        bi.BillTotal  AS ItemsMoney,
                                        (select sum(debittotal) from DlyA where vchtype=bi.vchtype and vchcode=bi.vchcode and usedtype=6) as pmtFee,
                                        bi.BillTotal-isnull((select sum(debittotal) from DlyA where vchtype=bi.vchtype and vchcode=bi.vchcode and usedtype=6),0) as TotalMoney,
                                        '' AS AddName,'' AS AddProvince,'' AS AddCity,'' AS AddDistrict,'' AS AddAddr 
                                     FROM dlyndx bi 
                                     LEFT JOIN btype b ON b.typeId=bi.btypeid
                                     LEFT JOIN employee e ON e.typeid=bi.etypeid
                                     LEFT JOIN Stock s ON s.typeId=bi.ktypeid 
                                     left join RaldalinCustomerRelations qr on qr.ErpBtypeID=b.rec and qr.ShopId=@ShopId
                                     left join RaldalinEmployeeRelations qer on qer.ErpEtypeID=e.rec and qer.ShopId=@ShopId
                                     WHERE bi.VchType='45' {queryWhere}
                                ";
            // As with delivery notes, returns filter drafts strictly: draft=2 when not drafting and
            // draft=1 when drafting.
            if (!param.IsDraft)
            {
                sql += " and bi.draft=2 ";
            }
            else
            {
                sql += " and bi.draft=1";
            }

            db.AddInParam("ShopId", param.ShopId);

            db.PageSize = param.PageSize;

            db.AddSelect($"({sql}) y ", "y.OrderDate desc");
            var result = db.GetResultToList<OrderPageResult>(param.PageIndex, out int rowCount, out int pageCount);

            if (result != null && result.Count > 0)
            {
                var orderIds = result.Select(s => s.OrderId).ToList();

                // Return lines use the same item loaders as deliveries, so draft returns read
                // BakDly and posted ones read dlysale.
                var items = param.IsDraft ? GetDraftSaleDeliveryOrderItems(db, orderIds) : GetSaleDeliveryOrderItems(db, orderIds);

                foreach (var item in result)
                {
                    item.OrderItems = items.FindAll(f => f.OrderId == item.OrderId);
                }
            }

            return new PageResult<List<OrderPageResult>>() { data = result, rowCount = rowCount, pageCount = pageCount, pageSize = param.PageSize };
        }
    }
}
