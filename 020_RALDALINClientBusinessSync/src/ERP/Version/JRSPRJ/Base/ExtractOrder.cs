/*
 * Pulls sales documents and stock from the ERP through stored procedures in raldalin_sys_data and
 * shapes them into paged results for upload. It also lists ERP warehouses together with their
 * mapped EC storage. Order extraction makes two calls: a paged header procedure, then a single
 * detail procedure for every order number on the page, after which details are matched to headers
 * by ErpOrderId. Stock extraction copies each row into the upload type and keeps the raw row as
 * JSON. Each call's parameters are added through db.AddInParam just before the procedure that uses
 * them, and the ERP database name comes from the shop's 'dbname' setting.
 */
using RALDALIN.Client.Business.Sync;
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.APIResult;
using RALDALIN.Client.Model.Enum;
using RALDALIN.Client.Model.LANMENEX;
using RALDALIN.Client.Model.QueryParam;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace RALDALIN.Client.Business.Sync.ERP.Version.JRSPRJ.Base
{
    public class ExtractOrder : IExtractOrder
    {
        public override PageResult<List<RaldalinExtractOrder>> GetSalesWarehousingReceiptList(IDataBase db, ExtractQueryPageParam pageParam)
        {
            // This result is returned unchanged, with no data and zero counts, when either
            // procedure yields no rows.
            PageResult<List<RaldalinExtractOrder>> ret = new PageResult<List<RaldalinExtractOrder>>()
            {
                pageSize = pageParam.pageSize,
                pageCount = 0,
                rowCount = 0,
            };

            string orderNo = null;
            string beginTime = null;
            string endTime = null;
            string dbname = WebConfigHelper.GetappSettings(pageParam.shopId.ToString(), "dbname");//ERP的DB名称
            // A missing filter key leaves its value null, and the null is passed to the procedure
            // as is.
            pageParam.dicWhere.TryGetValue("orderNo", out orderNo);
            pageParam.dicWhere.TryGetValue("BeginTime", out beginTime);
            pageParam.dicWhere.TryGetValue("EndTime", out endTime);
            db.AddInParam("dbName", dbname);
            db.AddInParam("shopId", pageParam.shopId);
            db.AddInParam("beginTime", beginTime);
            db.AddInParam("endTime", endTime);
            db.AddInParam("orderNo", orderNo);
            db.AddInParam("pageIndex", pageParam.pageIndex);
            db.AddInParam("pageSize", pageParam.pageSize);
            // isRedo selects the _redo variant of the procedure. Table 0 holds the page of
            // headers, and the first cell of table 1 holds the total row count.
            DataSet ds = db.GetDataSetByProc(pageParam.isRedo ? "raldalin_sys_data..RALDALIN_Extract_OrderIndexList_redo" : "raldalin_sys_data..RALDALIN_Extract_OrderIndexList");
            if (ds == null || ds.Tables == null || ds.Tables[0].Rows.Count == 0)
            {
                return ret;
            }
            var list = ds.Tables[0].ToEntitiyList<RaldalinUploadExtractOrder>();
            var orderNos = list.Select(p => p.ErpOrderNo).Distinct();
            // The parameters are added again for the second call, which gets the page's distinct
            // order numbers joined into one string by ToJoinSqlString.
            db.AddInParam("dbName", dbname);
            db.AddInParam("shopId", pageParam.shopId);
            db.AddInParam("orderNos", orderNos.ToJoinSqlString());
            DataTable itemTable = db.GetDataTableByProc("raldalin_sys_data..RALDALIN_Extract_OrderDetailList");
            if (itemTable == null || itemTable.Rows.Count == 0)
            {
                return ret;
            }
            List<RaldalinUploadExtractOrderItem> items = itemTable.ToEntitiyList<RaldalinUploadExtractOrderItem>();
            List<RaldalinExtractOrder> resultdata = new List<RaldalinExtractOrder>();
            // ERP type names are mapped to the upload enum. Sales out-bound becomes OppSysklck
            // with UsedType 1, and sales or administrative returns become OppSysthtz with UsedType
            // 2.
            string sysklck = EnumUpOrderType.OppSysklck.ToDescription();//销售出库单
            string systhtz = EnumUpOrderType.OppSysthtz.ToDescription();
            int usedType = 1;
            foreach (var item in list)
            {
                switch (item.OrderType)
                {
                    case "销售出库":
                        item.OrderType = sysklck;
                        item.OrderTypeCode = ((int)EnumUpOrderType.OppSysklck).ToString();
                        usedType = 1;
                        break;
                    case "销售退货":
                    case "行政退货":
                        item.OrderType = systhtz;
                        item.OrderTypeCode = ((int)EnumUpOrderType.OppSysthtz).ToString();
                        usedType = 2;
                        break;
                    // An unknown type keeps the UsedType left by the previous header in the loop,
                    // or 1 if it is the first header.
                    default:
                        item.OrderTypeCode = ((int)EnumUpOrderType.Unknown).ToString();
                        item.OrderType = "未知类型";
                        break;
                }
                // A header with no matching detail rows is left out, so data can hold fewer orders
                // than the page had headers while rowCount still counts all of them.
                List<RaldalinUploadExtractOrderItem> underItems = items.Where(p => p.ErpOrderId == item.ErpOrderId).ToList();
                if (underItems != null && underItems.Any())
                {
                    underItems.ForEach((n) =>
                    {
                        n.UsedType = usedType;
                        return;
                    });
                    item.OrderDetail = new List<RaldalinUploadExtractOrderItem>();
                    item.OrderDetail.AddRange(underItems);
                    // UploadExtractOrder is set to item itself, so the totals and warehouse filled
                    // in on item after this copy are visible through it.
                    var raldalinOrder = item.Copy<RaldalinExtractOrder>();
                    raldalinOrder.ShopId = pageParam.shopId;
                    raldalinOrder.OrderState = item.RedWord;
                    //计算合计信息
                    item.OrderItems = item.OrderDetail.Sum(p => Math.Abs(p.Qty));
                    // Totals add absolute values, so return lines with negative amounts still sum
                    // as positives; quantities -2 and -3 give OrderItems 5. OrderTotal,
                    // OrderTradeTotal and OrderPreferentialTotal all receive the same money sum.
                    item.OrderTaxTotal = item.OrderDetail.Sum(p => Math.Abs(p.TaxedPrice));//含税总金额
                    item.OrderPreferentialTotal = item.OrderTradeTotal = item.OrderTotal = item.OrderDetail.Sum(p => Math.Abs(p.Money));//没优惠的SKU
                    raldalinOrder.UploadExtractOrder = item;
                    // A header whose warehouse is empty, null or zero takes the warehouse of its
                    // first detail line, which exists because underItems is non-empty here.
                    if (item.WarehouseId.ToInt32IfNullOrEmpty(0) == 0)
                    {
                        var firstWarehouse = item.OrderDetail.First();
                        item.WarehouseId = firstWarehouse.WarehouseId;
                        item.WarehouseNo = firstWarehouse.WarehouseNo;
                        item.WarehouseName = firstWarehouse.WarehouseName;
                    }
                    // It is serialized last, so OriginalInfo includes the mapped type, the totals
                    // and any warehouse filled in from the details.
                    raldalinOrder.OriginalInfo = item.GetJsonByObj();
                    resultdata.Add(raldalinOrder);
                }
            }
            ret.data = resultdata;
            // The total counts rows across all pages, and pageHelper derives the page count from
            // it and the page size.
            ret.rowCount = ds.Tables[1].Rows[0][0].ToInt32IfNull(0);
            ret.pageCount = pageHelper.getPageCount(ret.rowCount, ret.pageSize);
            return ret;
        }

    }

    public class ExtractStock : IExtractStock
    {
        public override PageResult<List<RaldalinExtractStock>> GetExtractStockCan(IDataBase db, ExtractQueryPageParam param)
        {
            string erpProductNo = null;
            param.dicWhere.TryGetValue("ErpProductNo", out erpProductNo);
            string dbname = WebConfigHelper.GetappSettings(param.shopId.ToString(), "dbname");//ERP的DB名称
            db.AddInParam("dbName", dbname);
            db.AddInParam("shopId", param.shopId);
            db.AddInParam("ErpProductNo", erpProductNo);
            db.AddInParam("pageIndex", param.pageIndex);
            db.AddInParam("pageSize", param.pageSize);
            DataSet ds = db.GetDataSetByProc(param.isRedo ? "raldalin_sys_data..RALDALIN_Extract_StockList_redo" : "raldalin_sys_data..RALDALIN_Extract_StockList");
            PageResult<List<RaldalinExtractStock>> ret = new PageResult<List<RaldalinExtractStock>>()
            {
                pageSize = param.pageSize,
                pageCount = 0,
                rowCount = 0,
            };
            // Anything other than exactly two tables, or an empty first table, returns the empty
            // result.
            if (ds == null || ds.Tables == null || ds.Tables.Count != 2 || ds.Tables[0].Rows.Count == 0)
            {
                return ret;
            }
            List<RaldalinExtractStock> retData = new List<RaldalinExtractStock>();
            foreach (var item in ds.Tables[0].ToEntitiyList<RaldalinUploadExtractStock>())
            {
                var qctitem = item.Copy<RaldalinExtractStock>();
                // OriginalInfo records the row as it was read, before ShopId is set on the copy.
                qctitem.OriginalInfo = item.GetJsonByObj();//原始数据
                qctitem.ShopId = param.shopId;
                retData.Add(qctitem);
            }
            ret.data = retData;
            ret.rowCount = ds.Tables[1].Rows[0][0].ToInt32IfNull(0);
            ret.pageCount = pageHelper.getPageCount(ret.rowCount, ret.pageSize);
            return ret;
        }

        public override PageResult<List<ErpWarehouseInfo>> GetWarehousePageList(IDataBase db, QueryPageParam query)
        {
            // The base condition skips warehouses with an empty code, and the optional code filter
            // is added as a bound parameter.
            string sqlWhere = " A.cWhCode<>'' ";
            string code = query.dicWhere["warehouseCode"].ToStringIfNull();
            if (!string.IsNullOrEmpty(code))
            {
                sqlWhere += " and (A.cWhCode = @warehouseCode)";
                db.AddInParam("warehouseCode", code);
            }


            db.PageSize = query.pageSize;
            // The left join keeps ERP warehouses that have no mapping, and ISNULL turns their EC
            // columns into empty strings. The join only matches this shop's mappings.
            string tsql = @"
                            select 
                            a.cWhCode warehouseId,
                            a.cWhCode warehouseCode,
                            a.cWhName  warehouseName ,
                            ISNULL(B.EcShopStorageID,'') ecWarehouseId,
                            ISNULL(B.EcShopStorageNo,'') ecWarehouseCode,
                            ISNULL(B.EcShopStorageName,'') ecWarehouseName
                            from Warehouse A
                            LEFT JOIN raldalin_sys_data..RaldalinStorageRelations B ON A.cWhCode=B.ErpStorageID AND shopID='" + query.shopId.ToString() + @"'

                          WHERE " + sqlWhere + @"  
                    ";
            // The query is wrapped as the derived table y and passed with y.warehouseId to the
            // paging helper, which returns the requested page and reports the row and page counts.
            db.AddSelect("("+ tsql + ")y", "y.warehouseId");
            DataTable dt = db.GetResultToTable(query.pageIndex, out int rowCount, out int pageCount);
            return new PageResult<List<ErpWarehouseInfo>>()
            {
                data = dt.ToEntitiyList<ErpWarehouseInfo>(),
                pageCount = pageCount,
                rowCount = rowCount,
                pageSize = query.pageSize,
            };
        }
    }
}
