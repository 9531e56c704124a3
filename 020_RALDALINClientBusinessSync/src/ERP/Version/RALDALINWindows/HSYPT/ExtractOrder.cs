/*
 * Pulls sale and purchase bill lines for one shop from HSYPTDataHelper and stages them as order
 * headers and order lines in RaldalinExtractOrderOriginal and RaldalinExtractOrderItemsOriginal.
 * DoWhileOrder runs only when the shop's ETL bill switch is on. It records start, finish or error
 * status, empties both tables, then calls addSaleInfo and clearBillChange in that order.
 * addSaleInfo hands both lists to Insert, which groups lines into bills by BILLCODE. Insert maps
 * bill type text through getBillTypeCode and line direction through getUsedType, then bulk-writes
 * headers before lines. Each run replaces the previously staged data.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.QueryParam;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Model.Enum;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Business.Sync.ERP.Version.RALDALINWindows.HSYPT.Model;

namespace RALDALIN.Client.Business.Sync.ERP.Version.RALDALINWindows.HSYPT
{
    public class ExtractOrder : Base.ExtractOrder
    {
        /// <summary>
        /// 提取单据数据并写入本地原始数据表
        /// </summary>
        /// <param name="db">数据库连接</param>
        /// <param name="pageParam">条件参数</param>
        public override void DoWhileOrder(IDataBase db, ExtractQueryPageParam pageParam)
        {
            // 检测用户是不是开启了ETL上传单据功能  如果没开启无法执行
            if (!ETLSyncTimesHelper.getSyncExtractState(pageParam.shopId, EnumETLSyncTimesType.bill)) return;
            // Failures are caught and stored as an error status holding the message and stack
            // trace; the exception does not reach the caller.
            try
            {
                ETLSyncTimesHelper.setInfo(pageParam.shopId, EnumETLSyncTimesType.bill, EnumETLSyncTimesStatus.start);
                //清空本地单据原始数据表
                db.ExecSQL("delete from RaldalinExtractOrderItemsOriginal;delete from RaldalinExtractOrderOriginal;");


                addSaleInfo(db, pageParam);
                clearBillChange(db);
                ETLSyncTimesHelper.setInfo(pageParam.shopId, EnumETLSyncTimesType.bill, EnumETLSyncTimesStatus.finshed);

            }
            catch (Exception ex)
            {
                ETLSyncTimesHelper.setInfo(pageParam.shopId, EnumETLSyncTimesType.bill, EnumETLSyncTimesStatus.error, ex.Message + "---" + ex.StackTrace);
            }

        }


        public void addSaleInfo(IDataBase db, ExtractQueryPageParam pageParam)
        {
            //销售
            var saleList = Model.HSYPTDataHelper.GetSaleList(pageParam.shopId.ToString());
            var buyList = Model.HSYPTDataHelper.GetBuyList(pageParam.shopId.ToString());
            var allList = saleList.Concat(buyList).ToList();
            Insert(db, pageParam.shopId, allList);
            // All data arrives in one call, so the paging fields report a single page; rowCount is
            // the number of source lines, not the number of bills.
            pageParam.pageIndex = 1;
            pageParam.pageCount = 1;
            pageParam.rowCount = allList.Count();
        }

        /// <summary>
        /// Maps the sale-out, sale-return, purchase-in and purchase-return labels to order types;
        /// any other text, null included, falls back to OutStock.
        /// </summary>
        private EnumUpOrderType getBillTypeCode(string erpBillType)
        {
            switch (erpBillType)
            {
                case "01-销售出库":
                    return EnumUpOrderType.OutStock;
                case "02-销售退货":
                    return EnumUpOrderType.InReturnStock;
                case "01-采购入库":
                    return EnumUpOrderType.InStock;
                case "02-采购退货":
                    return EnumUpOrderType.OutReturnStock;
                default:
                    return EnumUpOrderType.OutStock;
            }
            
           
        }

        protected int Insert(IDataBase db, int shopId, List<DmsDataBillItem> data)
        {
            // FilterCustomerNames is a semicolon-separated list per shop with empty entries
            // dropped; a blank setting filters nothing. Names are matched whole and case-sensitive
            // against the counterparty name.
            string customerFilters = WebConfigHelper.GetappSettings(shopId.ToString(), "FilterCustomerNames");

            //定义最终需要上传的 订单列表
            List<RaldalinUploadExtractOrder> orderList = new List<RaldalinUploadExtractOrder>();

            string[] filterNames = string.IsNullOrWhiteSpace(customerFilters) ? new string[0] : customerFilters.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries);

            // Each distinct BILLCODE becomes one header. Header fields come from the group's first
            // line, and the total is the sum of PRODAMOUNT over every line in the group, with null
            // amounts read as 0.
            foreach (var soItem in data.GroupBy(d => d.BILLCODE))
            {
                var item = soItem.FirstOrDefault();
                var total = soItem.Sum(s => s.PRODAMOUNT.ToDecimalIfNull(0));//实收
                // The counterparty uses the store fields, falling back to the supplier fields when
                // they are blank; code and name are chosen separately, then null becomes an empty
                // string.
                var userCode = item.STORECODE.IsNullOrWhiteSpace() ? item.SUPPLIERCODE : item.STORECODE;//ERP方的往来单位ID
                var userName = item.STORENAME.IsNullOrWhiteSpace() ? item.SUPPLIERNAME : item.STORENAME;
                userCode = userCode ?? "";
                userName = userName ?? "";
                if (filterNames.Contains(userName)) continue;

                // TXNDATE becomes the update time, and BILLDATE becomes the bill and create time;
                // a missing date is replaced by the current time.
                var date = item.TXNDATE.ToDateTimeIfNullOrEmpty(DateTime.Now).ToDateTimeStr();
                var dateTime = item.BILLDATE.ToDateTimeIfNullOrEmpty(DateTime.Now).ToDateTimeStr();

                var billType = getBillTypeCode(item.BILLTYPE);
                //对象实例化
                var modelItem = new RaldalinUploadExtractOrder();
                modelItem.BillCreateTime = dateTime;
                modelItem.BillUpdateTime = date;
                modelItem.BillDate = dateTime;
                modelItem.EcOrderNo = "";//暂无 
                modelItem.EcUserCode = "";//暂无
                modelItem.EcUserId = "";//暂无
                modelItem.EcUserName = "";//暂无
                modelItem.ErpOrderId = item.BILLCODE;//ERP单据唯一ID
                modelItem.ErpOrderNo = item.BILLCODE;//单据单号
                modelItem.ErpUserCode = userCode;//需要上传的往来单位
                modelItem.ErpUserId = userCode;//需要上传的往来单位id
                modelItem.ErpUserName = userName;//需要上传的往来单位名称
                modelItem.OrderDetail = new List<RaldalinUploadExtractOrderItem>();
                modelItem.OrderFreight = 0;//总运费
                modelItem.OrderItems = 1;
                modelItem.OrderPreferentialTotal = 0;//总优惠额度
                modelItem.OrderTaxTotal = total;//总金额=成交价
                modelItem.OrderTotal = total;
                modelItem.OrderTradeTotal = total;

                modelItem.OrderType = billType.ToDescription(); //单据分类名称
                // OrderTypeCode holds the numeric enum value as text, and OrderType holds its
                // description.
                modelItem.OrderTypeCode = ((int)billType).ToString(); //单据分类
                modelItem.RedWord = "F";
                // STOCKTYPE serves as warehouse id, number and name; only number and name get null
                // replaced by an empty string.
                modelItem.WarehouseId = item.STOCKTYPE;
                modelItem.WarehouseName = item.STOCKTYPE ?? "";
                modelItem.WarehouseNo = item.STOCKTYPE ?? "";
                modelItem.WarehouseId2 = "";
                modelItem.WarehouseName2 = "";
                modelItem.WarehouseNo2 = "";
                //循环生成表体数据
                foreach (var child in soItem)
                {
                    //取表体数据
                    RaldalinUploadExtractOrderItem itembase = new RaldalinUploadExtractOrderItem();
                    // The product code doubles as id and number, and the unit text is used for
                    // both the current and the sale unit, with rate 1.
                    itembase.ErpProductNo = itembase.ErpProductId = child.PRODCODE;//商品编码
                    itembase.ErpOrderId = item.BILLCODE;
                    itembase.ErpOrderNo = item.BILLCODE;
                    itembase.ErpProductName = child.PRODNAME;//商品名称
                    itembase.UnitId = child.PRODUNIT;//当前选择的货品单位.id 
                    itembase.UnitName = child.PRODUNIT;
                    itembase.UnitRate = 1; //当前选择的货品单位的换算比率
                    itembase.UnitBarCode = "";
                    itembase.SaleUnitId = child.PRODUNIT;//销售(基础)单位ID
                    itembase.SaleUnitName = child.PRODUNIT;
                    itembase.SaleUnitBarCode = "";

                    //对数据上传状态设置和上传的数量问题做个说明，目前处理为一样相同
                    itembase.Qty = itembase.SaleQty = child.PRODQUANTITY.ToDecimalIfNull(0);
                    // Zero-quantity lines are not staged; negative quantities are kept and decide
                    // UsedType below.
                    if (itembase.Qty == 0) continue; //无数量不需要上传 

                    itembase.Price = itembase.DisPrice = itembase.TaxedPrice = child.PRODPRICE.ToDecimalIfNull(0);
                    itembase.Money = itembase.DisMoney = itembase.TaxMoney = child.PRODAMOUNT.ToDecimalIfNull(0);
                    itembase.RedWord = "F";
                    itembase.WarehouseId = item.STOCKTYPE;
                    itembase.WarehouseNo = item.STOCKTYPE;
                    itembase.WarehouseName = item.STOCKTYPE;
                    itembase.UsedType = getUsedType(billType, itembase.Qty);//使用类型
                    itembase.ProductType = "0";//固定字段0

                    modelItem.OrderDetail.Add(itembase);
                }
                //确定最终数据中包括明细的时候添加 ，否则不添加
                if (modelItem.OrderDetail.Count > 0)
                {
                    // A bill whose lines were all zero-quantity has no detail and is left out
                    // entirely.
                    orderList.Add(modelItem);
                }
            }

            //写入本地数据
            var etlSQLite = new ETLSQLiteHelper(db);

            //组装表头数据
            string insertItem = @"INSERT INTO RaldalinExtractOrderOriginal (ErpOrderId, ErpOrderNo, OrderTypeCode, OrderType, ErpUserId, ErpUserCode, ErpUserName, BillDate, BillCreateTime, BillUpdateTime, RedWord, OrderTradeTotal, OrderTotal, OrderTaxTotal, WarehouseId, WarehouseNo, WarehouseName, AddTime) VALUES (?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?);";
            // Each object array is one row, and its order must match the column list and the ?
            // placeholders: 18 values per header, 36 per line.
            List<Object[]> Params = new List<object[]>();
            foreach (var dr in orderList)
            {
                // AddTime is the staging time in the sortable "s" format, yyyy-MM-ddTHH:mm:ss.
                Params.Add(new object[] { dr.ErpOrderId, dr.ErpOrderNo, dr.OrderTypeCode, dr.OrderType, dr.ErpUserId, dr.ErpUserCode, dr.ErpUserName, dr.BillDate, dr.BillCreateTime, dr.BillUpdateTime, dr.RedWord, dr.OrderTradeTotal, dr.OrderTotal, dr.OrderTaxTotal, dr.WarehouseId, dr.WarehouseNo, dr.WarehouseName, DateTime.Now.ToString("s") });
            }
            etlSQLite.SubmitSqliteListDataFast(insertItem, Params);
            // Headers are submitted before lines, and the lines get a fresh parameter list.
            Params = new List<object[]>();
            //明细表插入
            string insertItems = @"INSERT INTO RaldalinExtractOrderItemsOriginal (ErpOrderId, ErpOrderNo, ErpProductId, ErpProductNo, ErpProductName, ErpProductBrandName, UnitId, UnitName, UnitBarCode, SaleUnitId, SaleUnitName, SaleUnitBarCode, Qty, SaleQty, UnitRate, Price, Money, Discount, DisPrice, DisMoney, TaxRate, Tax, TaxedPrice, TaxMoney, WarehouseId, WarehouseNo, WarehouseName, ProductType, RedWord, Standard, Model, JobNumber, OutFactoryDate, UsefulEndDate, UsedType, AddTime) 
                        VALUES (?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?);";
            // error2 counts the staged line rows, and that count is what Insert returns;
            // addSaleInfo does not use it.
            int error2 = 0;
            foreach (var dr in orderList)
            {
                foreach (var dt in dr.OrderDetail)
                {
                    Params.Add(new object[] { dt.ErpOrderId, dt.ErpOrderNo, dt.ErpProductId, dt.ErpProductNo, dt.ErpProductName, dt.ErpProductBrandName, dt.UnitId, dt.UnitName, dt.UnitBarCode, dt.SaleUnitId, dt.SaleUnitName, dt.SaleUnitBarCode, dt.Qty, dt.SaleQty, dt.UnitRate, dt.Price, dt.Money, dt.Discount, dt.DisPrice, dt.DisMoney, dt.TaxRate, dt.Tax, dt.TaxedPrice, dt.TaxMoney, dt.WarehouseId, dt.WarehouseNo, dt.WarehouseName, dt.ProductType, dt.RedWord, dt.Standard, dt.Model, dt.JobNumber, dt.OutFactoryDate, dt.UsefulEndDate, dt.UsedType, DateTime.Now.ToString("s") });
                    error2++;
                }
            }
            etlSQLite.SubmitSqliteListDataFast(insertItems, Params);
            return error2;
        }




        /// <summary>
        /// Returns 1 or 2 from the bill type and the quantity sign. OutStock and InReturnStock give
        /// 1 for a positive quantity and 2 for a negative one; OutReturnStock and InStock give the
        /// reverse. For example, an InStock line of 5 gives 2 and one of -5 gives 1. Zero counts as
        /// positive, and any other type keeps 1.
        /// </summary>
        private int getUsedType(EnumUpOrderType billType, decimal qty)
        {
            var usedType = 1;
            switch (billType)
            {
                case EnumUpOrderType.OutStock:
                    usedType = qty < 0 ? 2 : 1;
                    break;

                case EnumUpOrderType.OutReturnStock:
                    usedType = qty < 0 ? 1 : 2;
                    break;
                case EnumUpOrderType.InReturnStock:
                    usedType = qty < 0 ? 2 : 1;
                    break;
                case EnumUpOrderType.InStock:
                    usedType = qty < 0 ? 1 : 2;
                    break;
            }
            return usedType;

        }
    }
}
