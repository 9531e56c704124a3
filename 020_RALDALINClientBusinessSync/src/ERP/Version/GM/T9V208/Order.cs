/*
 * Lists sale delivery vouchers (VchType 11) and sale return vouchers (VchType 45) one page at a
 * time, each with its item lines, in place of the T9V205 versions. Both list methods first call
 * GetQueryWhere. It returns an extra WHERE fragment and also registers that fragment's parameters
 * on the shared db. The list methods then add @ShopId, set the page size and let db page the
 * wrapped query newest first. The IsDraft flag picks both the draft value in the header filter and
 * the item source: BakDly for drafts, dlysale otherwise. Items for a whole page are loaded in one
 * query and then assigned to their headers in memory.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.LANMENEX;
using System.Data;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Model.QueryParam;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model.APIResult;
using RALDALIN.Client.Business.Sync.Utils;
using RALDALIN.Client.Business.Sync.CustomEx;
using RALDALIN.Client.Business.Sync.ERP.Version.CM;

namespace RALDALIN.Client.Business.Sync.ERP.Version.GM.T9V208
{
    public class Order : T9V205.Order
    {
        public override PageResult<List<OrderPageResult>> GetSaleDeliveryList(IDataBase db, QueryOrderParam param)
        {
            // Must run before the query executes because it adds its parameters to db; the
            // fragment is empty or starts with " and", so it can follow the VchType test directly.
            var where = GetQueryWhere(db, param);
            // RedWord turns the flag pair into a code: RedOld T with RedWord F gives 1, both T
            // gives 2, anything else 0, the same codes GetQueryWhere filters on. ItemsQty is the
            // absolute sum of dlysale quantities, pmtFee the sum of DlyA debit totals with
            // usedtype 6 (NULL when there are none), and ErpOrderCode the number of the source
            // order voucher, or an empty string when none matches.
            var sql = $@"SELECT bi.Vchcode AS OrderId,bi.Date AS OrderDate,bi.Number AS OrderCode,b.Rec AS CustomerId,b.UserCode AS CustomerNo,b.FullName AS CustomerName,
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
                                     WHERE bi.VchType='11' {where}
                                ";
            // Without the draft flag only vouchers with draft=2 are listed. With it, only vouchers
            // with draft=1 are listed.
            if (!param.IsDraft)
            {
                sql += " and bi.draft=2 ";
            }
            else
            {
                sql += " and bi.draft=1";
            }

            // Added in every case, since both relation joins reference @ShopId even when no EC
            // filter is set.
            db.AddInParam("ShopId", param.ShopId);
            db.PageSize = param.PageSize;
            // db does the paging: the built SQL becomes derived table y and rows are sorted by
            // OrderDate descending, so the newest vouchers come first.
            db.AddSelect($"({sql}) y ", "y.OrderDate desc");
            // Returns only page PageIndex and reports total rows and pages through the out
            // parameters; the list can be null.
            var list = db.GetResultToList<OrderPageResult>(param.PageIndex, out int rowCount, out int pageCount);
            if (list != null && list.Count > 0)
            {
                // The page's voucher ids are collected so that all item lines load in one query
                // rather than one per order.
                var ids = list.Select(s => s.OrderId).ToList();
                // Drafts keep their lines in a different table from posted vouchers, so this
                // choice must follow the same IsDraft flag that filtered the headers.
                var orderItems = param.IsDraft ? GetDraftSaleDeliveryOrderItems(db, ids) : GetSaleDeliveryOrderItems(db, ids);
                foreach (var item in list)
                {
                    // FindAll gives an empty list, never null, for an order without lines; it
                    // scans all lines for each order, so n orders and m lines cost n times m
                    // comparisons.
                    item.OrderItems = orderItems.FindAll(f => f.OrderId == item.OrderId);
                }
            }

            // data is whatever the query returned, possibly null or empty; pageSize echoes the
            // request.
            return new PageResult<List<OrderPageResult>>()
            {
                data = list,
                rowCount = rowCount,
                pageCount = pageCount,
                pageSize = param.PageSize,
            };
        }

        /// <summary>
        /// 获取零售出库单单据商品明细
        /// </summary>
        public virtual List<OrderItems> GetDraftSaleDeliveryOrderItems(IDataBase db, List<string> ids)
        {
            var lstOrderItem = new List<OrderItems>();
            // Returns the empty list when ids is null or empty, which also keeps an empty IN ()
            // list out of the SQL.
            if (ids == null || ids.Count < 1) return lstOrderItem;
            var strkIds = ids.ToJoinSqlString();

            // Draft lines come from BakDly with the base unit (IsBase=1) from xw_PtypeUnit. No ABS
            // is applied here, and DiscountTotal is computed as Qty times DiscountPrice, e.g. 3 x
            // 12.5 = 37.5. Unit and MUnit, Price and MPrice, Qty and MQty carry the same values.
            var sql = $@"SELECT 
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
                            WHERE s.Vchcode in({strkIds})";
            // A null result from GetEntityList becomes the empty list, so callers can run FindAll
            // on it.
            return db.GetEntityList<OrderItems>(sql) ?? lstOrderItem;
        }

        /// <summary>
        /// 获取零售出库单商品明细
        /// </summary>
        public virtual List<OrderItems> GetSaleDeliveryOrderItems(IDataBase db, List<string> ids)
        {
            var lst = new List<OrderItems>();
            // Same empty-input guard as the draft query, with the same effect on the IN list.
            if (ids == null || ids.Count < 1) return lst;
            var strkIds = ids.ToJoinSqlString();
            // Posted lines come from dlysale with the unit where nUnit=1 in T_Jxc_PtypeUnit.
            // Quantities, cost totals and discount totals pass through ABS, so a line stored with
            // Qty -4 is reported as 4.
            var sql = $@"SELECT 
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
                            WHERE s.Vchcode in({strkIds})";
            // Null from the query becomes an empty list here as well.
            return db.GetEntityList<OrderItems>(sql) ?? lst;
        }

        /// <summary>
        /// Builds the optional filters as " and ..." clauses and registers each parameter on db as
        /// it goes, so it must be called once per query, on the db that then runs that query.
        /// </summary>
        private string GetQueryWhere(IDataBase db, QueryOrderParam param)
        {
            var strBuilder = new StringBuilder();
            // The ERP customer id takes precedence; the customer number is used only when the id
            // is empty.
            if (!string.IsNullOrEmpty(param.ErpCustomerId))
            {
                db.AddInParam("Bid", param.ErpCustomerId);
                strBuilder.Append(" and b.Bid=@Bid ");
            }
            else if (!string.IsNullOrEmpty(param.ErpCustomerNo))
            {
                db.AddInParam("UserCode", param.ErpCustomerNo);
                strBuilder.Append(" and b.UserCode=@UserCode ");
            }
            // Applied independently of the ERP filters; it tests the relation row joined for
            // @ShopId, so only customers linked for that shop match.
            if (!string.IsNullOrEmpty(param.EcCustomerId))
            {
                db.AddInParam("EcShopStoreID", param.EcCustomerId);
                strBuilder.Append(" and qr.EcShopStoreID=@EcShopStoreID ");
            }

            // Same precedence for employees: id first, number only as a fallback.
            if (!string.IsNullOrEmpty(param.ErpEmployeeId))
            {
                db.AddInParam("Eid", param.ErpEmployeeId);
                strBuilder.Append("and e.Eid=@Eid ");
            }
            else if (!string.IsNullOrEmpty(param.ErpEmployeeNo))
            {
                db.AddInParam("EUserCode", param.ErpEmployeeNo);
                strBuilder.Append("and e.UserCode=@EUserCode ");
            }
            if (!string.IsNullOrEmpty(param.EcEmployeeId))
            {
                db.AddInParam("EcShopEmployeeID", param.EcEmployeeId);
                strBuilder.Append("and qer.EcShopEmployeeID=@EcShopEmployeeID ");
            }
            // Dates are written into the SQL as yyyy-MM-dd text, only their date part is kept, and
            // both bounds are inclusive.
            if (param.StartDate != null)
            {
                strBuilder.Append(" and bi.Date>='" + param.StartDate.Value.ToString("yyyy-MM-dd") + "'");
            }
            if (param.EndDate != null)
            {
                strBuilder.Append(" and bi.Date<='" + param.EndDate.Value.ToString("yyyy-MM-dd") + "'");
            }
            // Search type 1 matches the bill number exactly; any other value matches it as a
            // substring, e.g. "0123" finds "XS-0123-01".
            if (!string.IsNullOrEmpty(param.ErpBillNo))
            {
                db.AddInParam("ErpBillNo", param.ErpBillNo);
                if (param.ErpBillNoSearchType == 1)
                {
                    strBuilder.Append(" and bi.Number =@ErpBillNo ");
                }
                else
                {
                    strBuilder.Append(" and bi.Number like '%'+@ErpBillNo+'%' ");
                }
            }

            // Only 1 and 2 add a filter, using the same flag pairs as the RedWord column; any
            // other positive value adds nothing.
            if (param.RedWord > 0)
            {
                if (param.RedWord == 1)
                {
                    strBuilder.Append(" and bi.RedOld='T' and bi.RedWord='F'");
                }
                else if (param.RedWord == 2)
                {
                    strBuilder.Append(" and bi.RedOld='T' and bi.RedWord='T'");
                }
            }

            // Empty when no filter is set, which leaves only the voucher type and draft tests.
            return strBuilder.ToString();
        }

        /// <summary>
        /// Lists sale return vouchers (VchType 45). As for deliveries, the draft flag selects
        /// draft=1 and not drafts select draft=2.
        /// </summary>
        public override PageResult<List<OrderPageResult>> GetReturnedList(IDataBase db, QueryOrderParam param)
        {
            // Called first for the same reason as in GetSaleDeliveryList: it registers its
            // parameters on db.
            var where = GetQueryWhere(db, param);
            // Return headers have no RedWord or ErpOrderCode column. ItemsMoney is BillTotal, and
            // TotalMoney subtracts the usedtype 6 DlyA sum, taken as 0 when absent: BillTotal 100
            // with fees of 10 gives 90, and with no fee rows it gives 100.
            var sql = $@"SELECT bi.Vchcode AS OrderId,bi.Date AS OrderDate,bi.Number AS OrderCode,b.Rec AS CustomerId,b.UserCode AS CustomerNo,b.FullName AS CustomerName,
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
                                     WHERE bi.VchType='45' {where}
                                ";
            if (!param.IsDraft)
            {
                sql += " and bi.draft=2 ";
            }
            else
            {
                sql += " and bi.draft=1";
            }

            // Required as in the delivery list because both relation joins use @ShopId.
            db.AddInParam("ShopId", param.ShopId);
            db.PageSize = param.PageSize;
            db.AddSelect($"({sql}) y ", "y.OrderDate desc");
            var list = db.GetResultToList<OrderPageResult>(param.PageIndex, out int rowCount, out int pageCount);
            if (list != null && list.Count > 0)
            {
                var ids = list.Select(s => s.OrderId).ToList();
                // Return lines are read with the same item methods as deliveries and are matched
                // only by Vchcode.
                var orderItems = param.IsDraft ? GetDraftSaleDeliveryOrderItems(db, ids) : GetSaleDeliveryOrderItems(db, ids);
                foreach (var item in list)
                {
                    item.OrderItems = orderItems.FindAll(f => f.OrderId == item.OrderId);
                }
            }

            return new PageResult<List<OrderPageResult>>()
            {
                data = list,
                rowCount = rowCount,
                pageCount = pageCount,
                pageSize = param.PageSize,
            };
        }
    }
}
