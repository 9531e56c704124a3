/*
 * Lists sales orders of VchType 151 from DlyNdxOrder page by page and attaches their lines from
 * bakdlyorder. GetSaleOrderList calls its own private GetQueryWhere, which adds parameters to db
 * and returns the filter text. It then adds @ShopId, pages the wrapped query by OrderDate
 * descending, and groups the lines of the page's orders back onto each header.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.LANMENEX;
using RALDALIN.Client.Model.QueryParam;

namespace RALDALIN.Client.Business.Sync.ERP.Version.CM.CMSQIIV208
{
    /// <summary>
    /// Overrides only the sales order list of CMSQIIV205.OrderM2; everything else is inherited.
    /// </summary>
    public class OrderM2 : CMSQIIV205.OrderM2
    {

        /// <summary>
        /// 获取国际版销售订单
        /// </summary>
        /// <param name="db"></param>
        /// <param name="param"></param>
        /// <returns></returns>
        public override PageResult<List<OrderPageResult>> GetSaleOrderList(IDataBase db, QueryOrderParam param)
        {

            var queryWhere = this.GetQueryWhere(db, param);

            // Relation tables are joined on b.Bid and e.Eid here, not on rec as in the delivery
            // query. ItemsQty is fixed at 0 and Totalmoney is bi.Total.
            var sql = $@"SELECT bi.Vchcode AS OrderId,bi.Date AS OrderDate,bi.Number AS OrderCode,b.rec AS CustomerId,b.usercode AS CustomerNo,b.fullname AS CustomerName,
                                        e.rec AS EmployeeId,e.usercode AS EmployeeNo,e.fullname AS EmployeeName,s.rec AS WarehouseId,s.usercode AS WarehouseNo,s.fullname AS WarehouseName,
                                        bi.summary AS Comment,'' AS Waybillcode,'' AS DlyCorpCode,'' AS DlyCorpName,bi.Total AS Totalmoney,'' AS DlyFee,
                                        0 AS ItemsQty,'' AS AddName,'' AS AddProvince,'' AS AddCity,'' AS AddDistrict,'' AS AddAddr 
                                     FROM DlyNdxOrder bi 
                                     LEFT JOIN btype b ON b.typeid=bi.btypeid
                                     LEFT JOIN employee e ON e.typeid=bi.etypeid
                                     LEFT JOIN Stock s ON s.typeid=bi.ktypeid 
                                     left join RaldalinCustomerRelations qr on qr.ErpBtypeID=b.Bid and qr.ShopId=@ShopId
                                     left join RaldalinEmployeeRelations qer on qer.ErpEtypeID=e.Eid and qer.ShopId=@ShopId
                                     WHERE 1=1 and  bi.VchType='151' {queryWhere}
                                ";
            // Only the non-draft case is filtered, to draft=0; with IsDraft set no draft condition
            // is added, so draft and non-draft orders both come back.
            if (!param.IsDraft)
            {
                sql += " and bi.draft=0 ";
            }

            db.AddInParam("ShopId", param.ShopId);

            db.PageSize = param.PageSize;

            db.AddSelect($"({sql}) y ", "y.OrderDate desc");
            var result = db.GetResultToList<OrderPageResult>(param.PageIndex, out int rowCount, out int pageCount);

            if (result != null && result.Count > 0)
            {
                var orderIds = result.Select(s => s.OrderId).ToList();

                // One query loads lines for the whole page; orders without lines get an empty list
                // from FindAll.
                var items = this.GetSaleOrderItems(db, orderIds);

                foreach (var item in result)
                {
                    item.OrderItems = items.FindAll(f => f.OrderId == item.OrderId);
                }

            }

            return new PageResult<List<OrderPageResult>>() { data = result, rowCount = rowCount, pageCount = pageCount, pageSize = param.PageSize };

        }

        /// <summary>
        /// CostPrice here is the line's price, and DiscountTotal is Qty times DiscountPrice (4 at
        /// 2.5 gives 10). Unit is Unit1 of the base unit row, and the M-prefixed fields are
        /// returned as empty strings. Null or empty ids return an empty list without a query, and a
        /// null query result also becomes that empty list.
        /// </summary>
        public virtual List<OrderItems> GetSaleOrderItems(IDataBase db, List<string> ids)
        {
            var result = new List<OrderItems>();


            if (ids == null || ids.Count < 1)
            {
                return result;
            }

            var sIds = ids.ToJoinSqlString();

            var sql = $@"SELECT s.Vchcode AS OrderId,s.DlyOrder AS ItemId,p.rec AS ProductId,p.usercode AS ProductNo,p.fullname AS ProductName,
                                      s.price AS CostPrice,s.total AS CostTotal,s.TaxPrice AS TaxPrice,s.TaxTotal AS TaxTotal,s.discount AS Discount,s.DiscountPrice AS DiscountPrice,
                                      (s.Qty * s.DiscountPrice) AS DiscountTotal,pu.Unit1 AS Unit,s.Qty AS Qty,'' AS MUnit,'' AS MQty,'' AS MPrice
                                    FROM bakdlyorder s
                                    LEFT JOIN ptype p ON p.typeid=s.PtypeId
                                    LEFT JOIN xw_PtypeUnit pu ON pu.PTypeId=p.typeid AND pu.IsBase=1
                                WHERE s.Vchcode in({sIds})";

            return db.GetEntityList<OrderItems>(sql) ?? result;
        }

        /// <summary>
        /// Applies the same customer and employee filters as the delivery variant, with id taking
        /// precedence over number. Dates keep the time to the second, and there are no bill number
        /// or red-word filters.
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
            if (param.StartDate != null)
            {
                sb.Append(" and bi.Date>='" + param.StartDate.Value.ToString("yyyy-MM-dd HH:mm:ss") + "'");
            }
            if (param.EndDate != null)
            {
                sb.Append(" and bi.Date<='" + param.EndDate.Value.ToString("yyyy-MM-dd HH:mm:ss") + "'");
            }
            return sb.ToString();
        }
    }
}
