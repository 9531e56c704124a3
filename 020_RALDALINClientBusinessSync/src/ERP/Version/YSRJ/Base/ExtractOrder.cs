/*
 * Builds one page of extracted ERP orders from two stored procedures in raldalin_sys_data. The
 * first returns order headers plus a table holding the total row count, and the second returns
 * detail lines for those headers' ErpOrderId values. Each header with detail lines gets an order
 * type from its number prefix, a quantity total and a warehouse. It is then copied into a
 * RaldalinExtractOrder that keeps the header both as JSON and as an object.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RALDALIN.Client.Business.Sync.ERP.Interface;
using System.Data;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model.Enum;
using RALDALIN.Client.Model.LANMENEX;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Model.QueryParam;

namespace RALDALIN.Client.Business.Sync.ERP.Version.YSRJ.Base
{
    public class ExtractOrder : IExtractOrder
    {

        public override PageResult<List<RaldalinExtractOrder>> GetSalesWarehousingReceiptList(IDataBase db, ExtractQueryPageParam pageParam)
        {
            return GetBillList(db, pageParam);
        }

        #region 获取单据信息
        private PageResult<List<RaldalinExtractOrder>> GetBillList(IDataBase db, ExtractQueryPageParam pageParam)
        {
            PageResult<List<RaldalinExtractOrder>> pager = new PageResult<List<RaldalinExtractOrder>>()
            {
                pageSize = pageParam.pageSize,
                pageCount = 0,
                rowCount = 0
            };

            String orderNo = null;
            String beginTime = null;
            String endTime = null;
            // The ERP database name is read per shop from app settings and passed to both
            // procedures.
            String dbName = WebConfigHelper.GetappSettings(pageParam.shopId.ToString(), "dbname");
            pageParam.dicWhere.TryGetValue("orderNo", out orderNo);
            pageParam.dicWhere.TryGetValue("BeginTime", out beginTime);
            pageParam.dicWhere.TryGetValue("EndTime", out endTime);

            db.AddInParam("dbName", dbName);//dbName
            db.AddInParam("shopId", pageParam.shopId);
            db.AddInParam("beginTime", beginTime);
            db.AddInParam("endTime", endTime);
            db.AddInParam("pageIndex", pageParam.pageIndex);
            db.AddInParam("pageSize", pageParam.pageSize);


            // isRedo picks the _redo variant of the header procedure, and both variants receive
            // the same six parameters.
            DataSet ds = db.GetDataSetByProc(pageParam.isRedo == true ? "raldalin_sys_data..RALDALIN_Extract_OrderIndexList_redo" : "raldalin_sys_data..RALDALIN_Extract_OrderIndexList");
            if (ds == null
                || ds.Tables == null
                || ds.Tables[0].Rows.Count == 0)
            {
                return pager;
            }
            var allOrders = ds.Tables[0].ToEntitiyList<RaldalinUploadExtractOrder>();
            var erpNOs = allOrders.Select(p => p.ErpOrderId).Distinct();
            db.AddInParam("dbName", dbName);//dbName
            // The detail procedure gets dbName and the distinct ErpOrderId values joined by
            // ToJoinSqlString.
            db.AddInParam("orderNos", erpNOs.ToJoinSqlString());

            var dt = db.GetDataTableByProc("raldalin_sys_data..RALDALIN_Extract_OrderDetailList");
            // If no detail rows come back, an empty page with zero counts is returned even when
            // headers were found.
            if (dt == null || dt.Rows.Count == 0)
            {
                return pager;
            }
            List<RaldalinUploadExtractOrderItem> allOrderItems = dt.ToEntitiyList<RaldalinUploadExtractOrderItem>();

            List<RaldalinExtractOrder> orderList = new List<RaldalinExtractOrder>();
            foreach (var item in allOrders)
            {
                var temp = allOrderItems.Where(p => p.ErpOrderId == item.ErpOrderId).ToList();
                // Headers without detail lines, or with an ErpOrderNo shorter than three
                // characters, are left out. GetErpOrderType takes those three characters, and the
                // warehouse fallback reads the first detail.
                if (temp != null && temp.Count > 0 && item.ErpOrderNo.Length >= 3)
                {
                    //订单类型
                    GetErpOrderType(item, temp);

                    //重赋ErpOrderNo
                    temp.ForEach(n => n.ErpOrderNo = item.ErpOrderNo);
                    item.OrderDetail = new List<RaldalinUploadExtractOrderItem>();
                    item.OrderDetail.AddRange(temp);
                    //订单件数赋值
                    item.OrderItems = item.OrderDetail.Sum(p => p.Qty);
                    //无法通过商品获取仓库(补充订单完全无SKU情况下获取仓库信息)
                    if (item.WarehouseId.ToInt32IfNullOrEmpty(0) == 0)
                    {
                        //从第一个商品中获取，商品无法区分仓库
                        var p = item.OrderDetail.First();
                        item.WarehouseId = p.WarehouseId;
                        item.WarehouseNo = p.WarehouseNo;
                        item.WarehouseName = p.WarehouseName;
                    }
                    //构建提取父类
                    var order = item.Copy<RaldalinExtractOrder>();
                    order.ShopId = pageParam.shopId;
                    order.OrderState = item.RedWord;
                    order.OriginalInfo = item.GetJsonByObj();
                    order.UploadExtractOrder = item;
                    orderList.Add(order);
                }
            }
            pager.data = orderList;
            #region 处理总计数和总页数
            // The row count is the first cell of the second result table, so skipped headers still
            // count toward rowCount and pageCount.
            pager.rowCount = ds.Tables[1].Rows[0][0].ToInt32IfNull(0);
            pager.pageCount = pageHelper.getPageCount(pager.rowCount, pager.pageSize);
            #endregion
            return pager;
        }

        /// <summary>
        /// Picks the type from the first three characters of ErpOrderNo. If a mapper key is
        /// contained in them, that type is used and may be adjusted by GetGennerOrderType.
        /// Otherwise a first detail with UsedType 1 gives 赠品出库 and anything else gives 其它出库. For
        /// example, "XTB01" gives prefix "XTB", which matches "XT" and starts as 销售入库.
        /// </summary>
        private void GetErpOrderType(RaldalinUploadExtractOrder item, List<RaldalinUploadExtractOrderItem> temp)
        {
            //订单类型
            var orderTypeCode = item.ErpOrderNo.Substring(0, 3);
            #region 根据单据头判断类型判断订单类型
            // Contains is case-sensitive here, so "wj" and "WJ" each need their own entry to
            // match.
            var key = _dicBillTypeMapper.Keys.FirstOrDefault(n => orderTypeCode.Contains(n));
            EnumUpOrderType type = EnumUpOrderType.销售出库;
            if (key != null)
            {
                type = GetGennerOrderType(item, _dicBillTypeMapper[key]);
            }
            else if (temp.Select(n => n.UsedType).First() == 1)
            {
                type = EnumUpOrderType.赠品出库;
            }
            else
            {
                type = EnumUpOrderType.其它出库;
            }
            #endregion
            // OrderTypeCode stores the enum's numeric value as text, and OrderType stores its
            // description.
            item.OrderTypeCode = ((int)type).ToString();
            item.OrderType = type.ToDescription();
        }


        #endregion
        /// <summary>
        /// 根据单号RK/CK前缀调整出入库类型
        /// </summary>
        /// <param name="item"></param>
        /// <param name="orderType"></param>
        /// <returns></returns>
        private static EnumUpOrderType GetGennerOrderType(RaldalinUploadExtractOrder item, EnumUpOrderType orderType)
        {
            // Looks at the first two characters of ErpOrderId (not ErpOrderNo), ignoring case.
            // "rk" turns 采购退货出库 or 销售出库 into the matching inbound type, "ck" does the reverse, and
            // any other prefix or type passes through unchanged. For example, a mapped 销售出库 with
            // ErpOrderId "RK88" becomes 销售入库.
            switch (item.ErpOrderId.Substring(0, 2).ToLower())
            {
                case "rk":
                    if (orderType == EnumUpOrderType.采购退货出库)
                        orderType = EnumUpOrderType.采购入库;
                    else if (orderType == EnumUpOrderType.销售出库)
                        orderType = EnumUpOrderType.销售入库;
                    break;
                case "ck":
                    if (orderType == EnumUpOrderType.采购入库)
                        orderType = EnumUpOrderType.采购退货出库;
                    else if (orderType == EnumUpOrderType.销售入库)
                        orderType = EnumUpOrderType.销售出库;
                    break;
                default:
                    break;

            }
            return orderType;
        }

        /// <summary>
        /// Maps number-prefix fragments to order types. Each ExtractOrder instance holds its own
        /// copy.
        /// </summary>
        public Dictionary<string, EnumUpOrderType> _dicBillTypeMapper = new Dictionary<string, EnumUpOrderType>()
    {
        {"XT", EnumUpOrderType.销售入库},
        {"XF", EnumUpOrderType.销售出库},
        {"CD", EnumUpOrderType.采购入库},
        {"CT", EnumUpOrderType.采购退货出库},
        {"wj", EnumUpOrderType.销售入库},
        {"WJ", EnumUpOrderType.销售入库},
    };
    }
}
