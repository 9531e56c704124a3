/*
 * Extracts one page of ERP orders through stored procedures. The index procedure returns order
 * headers and a total row count; the detail procedure is then called once per distinct order type
 * with that type's order ids. Headers are joined to their lines, mapped to an upload order type
 * and wrapped into RaldalinExtractOrder with the shop id and their JSON.
 */
using System;
using System.Collections.Generic;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model.QueryParam;
using RALDALIN.Client.Model;
using System.Data;
using RALDALIN.Client.Infrastructure.Extension;
using System.Linq;
using RALDALIN.Client.Model.Enum;

namespace RALDALIN.Client.Business.Sync.ERP.Version.MiddleETL.LSPJB
{
    public class ExtractOrder : Interface.IExtractOrder
    {
        public override PageResult<List<RaldalinExtractOrder>> GetSalesWarehousingReceiptList(IDataBase db, ExtractQueryPageParam pageParam)
        {
            #region 返回实体
            var pageResult = new PageResult<List<RaldalinExtractOrder>>()
            {
                pageSize = pageParam.pageSize,
                pageCount = 0,
                rowCount = 0
            };
            #endregion
            string orderNo = null;
            pageParam.dicWhere.TryGetValue("orderNo", out orderNo);
            db.AddInParam("pageIndex", pageParam.pageIndex);
            db.AddInParam("pageSize", pageParam.pageSize);
            db.AddInParam("shopId", pageParam.shopId);
            //获取开始时间
            string beginTime = null;
            pageParam.dicWhere.TryGetValue("BeginTime", out beginTime);
            // A missing BeginTime or EndTime leaves null, which is still passed as sTime or eTime.
            db.AddInParam("sTime", beginTime);
            //获取结束时间
            string endTime = null;
            pageParam.dicWhere.TryGetValue("EndTime", out endTime);
            db.AddInParam("eTime", endTime);

            DataSet dts = db.GetDataSetByProc(pageParam.isRedo ? "RALDALIN_Extract_OrderIndexList_redo" : "RALDALIN_Extract_OrderIndexList");//执行存储过程
            // Exactly two tables are required, headers in table 0 and the total count in table 1;
            // anything else, or no headers, gives an empty page with zero counts.
            if (dts == null || dts.Tables == null || dts.Tables.Count != 2 || dts.Tables[0].Rows.Count == 0)
            {
                return pageResult;
            }
            var orderIndexList = dts.Tables[0].ToEntitiyList<RaldalinUploadExtractOrder>();
            // Detail lines for all order types are collected into one list, each call sending that
            // type's distinct ErpOrderId values as orderNos.
            var orderTypes = orderIndexList.Select(p => p.OrderTypeCode).Distinct();
            var list = new List<RaldalinUploadExtractOrderItem>();
            if (orderTypes != null && orderTypes.Count() != 0)
            {
                foreach (var orderTypeCode in orderTypes)
                {
                    var orders = orderIndexList.Where(p => p.OrderTypeCode == orderTypeCode);
                    var orderNos = orders?.Select(p => p.ErpOrderId).Distinct();
                    if (orderNos == null || orderNos.Count() == 0) continue;
                    db.AddInParam("orderNos", orderNos.ToJoinSqlString());
                    DataTable orderItemDt = db.GetDataTableByProc("RALDALIN_Extract_OrderDetailList");
                    if (orderItemDt == null || orderItemDt.Rows.Count == 0) continue;
                    list.AddRange(orderItemDt?.ToEntitiyList<RaldalinUploadExtractOrderItem>());
                }
            }
            //返回结果
            List<RaldalinExtractOrder> lstOrder = new List<RaldalinExtractOrder>();
            EnumUpOrderType enumUp = EnumUpOrderType.XC;
            foreach (var item in orderIndexList)
            {
                // Lines are matched by ErpOrderId alone, and a header with no lines is left out of
                // the page.
                var orderDetail = list.Where(p => p.ErpOrderId == item.ErpOrderId).ToList();
                if (orderDetail == null || !orderDetail.Any()) continue;
                orderDetail.ForEach(p =>
                {
                    // A non-positive TaxMoney is replaced by DisMoney, e.g. TaxMoney 0 and
                    // DisMoney 25.00 give 25.00.
                    if (p.TaxMoney <= 0) p.TaxMoney = p.DisMoney;
                });
                item.OrderDetail = new List<RaldalinUploadExtractOrderItem>();
                item.OrderDetail.AddRange(orderDetail);
                enumUp = getBillTypeCode(item.OrderType);
                // OrderTypeCode becomes the enum's integer value as text and OrderType its
                // description.
                item.OrderTypeCode = ((int)enumUp).ToString();
                item.OrderType = enumUp.ToDescription();
                var po = item.Copy<RaldalinExtractOrder>();
                po.ShopId = pageParam.shopId;
                po.OrderState = item.RedWord;
                // Sum of line quantities, e.g. lines of 2 and 3 give 5.
                item.OrderItems = item.OrderDetail.Sum(p => p.Qty);
                // When WarehouseId converts to 0 the first line's warehouse is used; First() has a
                // line to return because headers without lines were skipped.
                if (item.WarehouseId.ToInt32IfNullOrEmpty() == 0)
                {
                    var orderItem = item.OrderDetail.First();
                    item.WarehouseId = orderItem.WarehouseId;
                    item.WarehouseNo = orderItem.WarehouseNo;
                    item.WarehouseName = orderItem.WarehouseName;
                }
                po.OriginalInfo = item.GetJsonByObj();
                po.UploadExtractOrder = item;
                lstOrder.Add(po);
            }

            #region 返回
            pageResult.data = lstOrder;
            // pageCount is derived from this total and pageSize.
            pageResult.rowCount = dts.Tables[1].Rows[0][0].ToInt32IfNull();
            pageResult.pageCount = pageHelper.getPageCount(pageResult.rowCount, pageResult.pageSize);
            return pageResult;
            #endregion
        }
        /// <summary>
        /// Sales and sales-outbound names give XC, sales-return and return names give XT, and any
        /// other name, including null, falls back to XC.
        /// </summary>
        private EnumUpOrderType getBillTypeCode(string erpBillType)
        {
            switch (erpBillType)
            {
                case "销售单":
                case "销售出库单":
                    return EnumUpOrderType.XC;
                case "销售退货单":
                case "退货单":
                    return EnumUpOrderType.XT;
                default:
                    return EnumUpOrderType.XC;
            }
        }

    }
}
