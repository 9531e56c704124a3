/*
 * Pulls order headers and their item lines from the ERP database through stored procedures and
 * turns them into RaldalinExtractOrder records for upload. GetSalesWarehousingReceiptList pages
 * through every header of two business types, 采购单 then 销售单, and gathers them into one result.
 * GetOrderIndexList fetches one page of headers plus the items of those headers, and
 * GetSalesOrderList joins the two by ErpOrderId and sets the upload type. The two dictionaries
 * share the same ERP type keys, one giving the enum and the other its description, so a key added
 * to one must be added to the other.
 */
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.Enum;
using RALDALIN.Client.Model.LANMENEX;
using RALDALIN.Client.Model.QueryParam;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace RALDALIN.Client.Business.Sync.ERP.Version.Macola.Base
{
    /// <summary>
    /// 抽取订单
    /// </summary>
    public class ExtractOrder : IExtractOrder
    {
        /// <summary>
        /// Maps the trimmed ERP type text in OrderTypeCode to the upload enum, and several ERP
        /// types share one enum value; GetSalesOrderList indexes this directly, so a header whose
        /// type is not a key throws KeyNotFoundException.
        /// </summary>
        private Dictionary<string, EnumUpOrderType> orderTypeEnumDic = new Dictionary<string, EnumUpOrderType>()
        {
            { "出库单据",EnumUpOrderType.CKDJ},
            { "入库单据",EnumUpOrderType.RKDJ},
            { "B 赠品",EnumUpOrderType.Z_FHDD},
            { "X 无订单送货",EnumUpOrderType.Z_FHDD},
            { "Z 发货订单",EnumUpOrderType.CKDD_ZSC},
            { "退货",EnumUpOrderType.THRKD},
            { "销售出库",EnumUpOrderType.CKDD_ZSC},
            { "销售退货",EnumUpOrderType.THRKD},
            { "送货差异",EnumUpOrderType.Z_FHDD},
        };

        /// <summary>
        /// Same keys as orderTypeEnumDic, holding the enum description that becomes the order type
        /// name.
        /// </summary>
        private Dictionary<string, string> orderTypeEnumDes = new Dictionary<string, string>()
        {
            { "出库单据",EnumUpOrderType.CKDJ.ToDescription()},
            { "入库单据",EnumUpOrderType.RKDJ.ToDescription()},
            { "B 赠品",EnumUpOrderType.Z_FHDD.ToDescription()},
            { "X 无订单送货",EnumUpOrderType.Z_FHDD.ToDescription()},
            { "Z 发货订单",EnumUpOrderType.CKDD_ZSC.ToDescription()},
            { "退货",EnumUpOrderType.THRKD.ToDescription()},
            { "销售出库",EnumUpOrderType.CKDD_ZSC.ToDescription()},
            { "销售退货",EnumUpOrderType.THRKD.ToDescription()},
            { "送货差异",EnumUpOrderType.Z_FHDD.ToDescription()},
        };
        /// <summary>
        /// 获取订单列表 （单据类型Macola GJPERP系统的“单据类型” 值包含： Z 发货订单 B 赠品 X 无订单送货）
        /// </summary>
        /// <param name="db"></param>
        /// <param name="pageParam"></param>
        /// <returns></returns>
        public override PageResult<List<RaldalinExtractOrder>> GetSalesWarehousingReceiptList(IDataBase db, ExtractQueryPageParam pageParam)
        {
            var pageResult = new PageResult<List<RaldalinExtractOrder>>();
            var tempList = new List<RaldalinExtractOrder>();
            // Page size is forced to 100 whatever the caller sent.
            pageParam.pageSize = 100;
            do
            {
                // Loop ends on the first page with no headers or once pageIndex passes the page count
                // reported by the last fetched page.
                pageResult = this.GetOrderIndexList(db, pageParam, "采购单");
                if (pageResult == null || pageResult.data == null || (pageResult.data.Count <= 0 && pageResult.pageCount <= 0))
                {
                    break;
                }
                tempList.AddRange(pageResult.data);
                // Example: if the last page fetched reports a page count of 3, pages 1, 2 and 3
                // are read and the loop stops when pageIndex becomes 4; this first pass starts
                // from the caller's pageIndex.
                pageParam.pageIndex++;
                System.Threading.Thread.Sleep(10);
            } while (pageParam.pageIndex <= pageResult.pageCount);

            // The second business type restarts at page 1.
            pageParam.pageIndex = 1;
            do
            {
                pageResult = this.GetOrderIndexList(db, pageParam, "销售单");
                if (pageResult == null || pageResult.data == null || (pageResult.data.Count <= 0 && pageResult.pageCount <= 0))
                {
                    break;
                }
                tempList.AddRange(pageResult.data);
                pageParam.pageIndex++;
                System.Threading.Thread.Sleep(10);
            } while (pageParam.pageIndex <= pageResult.pageCount);
            // All rows of both types are returned as a single page, with rowCount the combined
            // total.
            pageResult.data = tempList;
            pageResult.rowCount = tempList.Count();
            pageResult.pageCount = 1;

            // pageIndex is left at 251 on the caller's parameter object, above the single page
            // this result reports.
            pageParam.pageIndex = 251;//后序不再循环
            return pageResult;
        }


        /// <summary>
        /// 获取GJPERP订单数据
        /// </summary>
        /// <param name="db"></param>
        /// <param name="pageParam"></param>
        /// <param name="bsType"></param>
        /// <returns></returns>
        private PageResult<List<RaldalinExtractOrder>> GetOrderIndexList(IDataBase db, ExtractQueryPageParam pageParam, string bsType)
        {
            // Page count and row count start at zero, so an empty fetch returns a result that the
            // caller's loop treats as the end.
            PageResult<List<RaldalinExtractOrder>> result = new PageResult<List<RaldalinExtractOrder>>()
            {
                pageSize = pageParam.pageSize,
                pageCount = 0,
                rowCount = 0
            };
            string orderNo = null;
            string beginTime = null;
            string endTime = null;
            pageParam.dicWhere.TryGetValue("orderNo", out orderNo);
            // A missing BeginTime or EndTime leaves the value null, and it is passed to the
            // procedure that way.
            pageParam.dicWhere.TryGetValue("BeginTime", out beginTime);
            pageParam.dicWhere.TryGetValue("EndTime", out endTime);
            db.AddInParam("shopId", pageParam.shopId);
            db.AddInParam("bsType", bsType);
            db.AddInParam("sTime", beginTime);
            db.AddInParam("eTime", endTime);
            db.AddInParam("pageIndex", pageParam.pageIndex);
            db.AddInParam("pageSize", pageParam.pageSize);
            // isRedo picks the _redo variant of the header procedure with the same parameters; its
            // first table holds this page's headers and its second holds the total row count in
            // its first cell.
            DataSet ds = db.GetDataSetByProc(pageParam.isRedo ? "RALDALIN_Extract_OrderIndexList_redo" : "RALDALIN_Extract_OrderIndexList");
            if (ds == null || ds.Tables == null || ds.Tables[0].Rows.Count == 0)
            {
                return result;
            }
            List<RaldalinUploadExtractOrder> list = ds.Tables[0].ToEntitiyList<RaldalinUploadExtractOrder>();
            list.ForEach(t =>
            {
                // Trimming matters because items are later matched to headers by equal ErpOrderId
                // strings; ErpUserName alone may be null and becomes empty.
                t.ErpOrderId = t.ErpOrderId.Trim();
                t.ErpOrderNo = t.ErpOrderNo.Trim();
                t.OrderType = t.OrderType.Trim();
                t.OrderTypeCode = t.OrderTypeCode.Trim();
                t.ErpUserCode = t.ErpUserCode.Trim();
                t.ErpUserId = t.ErpUserId.Trim();
                t.ErpUserName = (t.ErpUserName ?? "").Trim();

            });
            // The distinct order numbers of this page are joined by ToJoinSqlString into one
            // parameter, so a single procedure call returns the items of all headers on the page.
            var orderNoList = list.Select(p => p.ErpOrderNo).Distinct();

            db.AddInParam("bsType", bsType);
            db.AddInParam("ErpOrderNo", orderNoList.ToJoinSqlString());//订单编号

            var dtList = db.GetDataTableByProc("RALDALIN_Extract_OrderItemList");
            // Headers without any items give no orders but keep the page count, so the paging
            // loop in the caller goes on.
            if (dtList == null || dtList.Rows.Count == 0)
            {
                result.data = new List<RaldalinExtractOrder>();
                result.rowCount = ds.Tables[1].Rows[0][0].ToInt32IfNull(0);
                result.pageCount = pageHelper.getPageCount(result.rowCount, result.pageSize);
                return result;
            }
            List<RaldalinUploadExtractOrderItem> detailsList = dtList.ToEntitiyList<RaldalinUploadExtractOrderItem>();
            detailsList.ForEach(t =>
            {
                // Item keys are trimmed the same way as header keys so the ErpOrderId match in
                // GetSalesOrderList works.
                t.ErpOrderId = t.ErpOrderId.Trim();
                t.ErpOrderNo = t.ErpOrderNo.Trim();
                t.ErpProductId = t.ErpProductId.Trim();
                t.ErpProductNo = t.ErpProductNo.Trim();
                t.SaleUnitName = t.SaleUnitName.Trim();
                t.UnitName = t.UnitName.Trim();
            });


            List<RaldalinExtractOrder> record = GetSalesOrderList(db, pageParam.shopId, bsType, list, detailsList);
            result.data = record;
            // rowCount is the total header count over all pages, not the number of orders in data,
            // since headers without items are dropped in GetSalesOrderList.
            result.rowCount = ds.Tables[1].Rows[0][0].ToInt32IfNull(0);
            result.pageCount = pageHelper.getPageCount(result.rowCount, result.pageSize);
            return result;
        }

        /// <summary>
        /// LANMENEX 销售单，入库，退货，赠送单数据，  订单类型 （单据类型Macola GJPERP系统的“单据类型” 值包含： Z 发货订单 B 赠品 X 无订单送货）
        /// </summary>
        /// <param name="db"></param>
        /// <param name="shopId"></param>
        /// <param name="bsType"></param>
        /// <param name="list"></param>
        /// <param name="detailsList"></param>
        /// <returns></returns>
        protected virtual List<RaldalinExtractOrder> GetSalesOrderList(IDataBase db, int shopId, string bsType, List<RaldalinUploadExtractOrder> list, List<RaldalinUploadExtractOrderItem> detailsList)
        {
            List<RaldalinExtractOrder> record = new List<RaldalinExtractOrder>();
            foreach (var item in list)
            {
                item.ErpOrderId = item.ErpOrderId.Trim();
                item.ErpOrderNo = item.ErpOrderNo.Trim();
                // Only items with the header's ErpOrderId belong to it; a header with no items is
                // left out of the record.
                var res = detailsList.Where(p => p.ErpOrderId == item.ErpOrderId).ToList();
                if (res != null && res.Any())
                {
                    string orderTypeCode = ((int)orderTypeEnumDic[item.OrderTypeCode]).ToString();
                    string orderTypeName = orderTypeEnumDes[item.OrderTypeCode];

                    // 送货差异 is the only type whose upload type depends on its items: quantities 5
                    // and -8 sum to -3, so the order becomes Z_THDD, while a sum of 0 or more
                    // keeps Z_FHDD from the dictionary.
                    if (item.OrderTypeCode == "送货差异")
                    {
                        if (res.Sum(n => n.Qty) < 0)//退货
                        {
                            orderTypeCode = ((int)EnumUpOrderType.Z_THDD).ToString();
                            orderTypeName = EnumUpOrderType.Z_THDD.ToDescription();
                        }
                    }
                    res.ForEach(n =>
                    {
                        // Quantities are made positive once their sign has chosen the type, so
                        // direction is carried by the order type and not by the sign.
                        n.Qty = Math.Abs(n.Qty);
                        n.SaleQty = Math.Abs(n.SaleQty);
                        n.UnitName = n.UnitName.Trim();
                        n.SaleUnitName = n.SaleUnitName.Trim();
                        // UsedType is 2 for codes 34, 45 and 140 and 1 for every other code; the
                        // codes compared here are the enum values chosen above.
                        switch (orderTypeCode)//48 调入  49 调出  54 报损  55 报溢  34 采购入库  45 采购退货  8 收款  20 付款  11 零售出库   107 直运单   104转换开单
                        {
                            case "34":
                            case "45":
                            case "140":
                                n.UsedType = 2; ;
                                break;
                            default:
                                n.UsedType = 1;
                                break;
                        }
                    });

                    item.OrderTypeCode = orderTypeCode;
                    item.OrderType = orderTypeName;
                    item.OrderDetail = new List<RaldalinUploadExtractOrderItem>();
                    item.OrderDetail.AddRange(res);
                    // The header is copied into the upload record only after its type, name and
                    // details are set, so the copy sees the mapped values; OrderState takes the
                    // RedWord value.
                    var exOrder = item.Copy<RaldalinExtractOrder>();
                    exOrder.ShopId = shopId;
                    exOrder.OrderState = item.RedWord;
                    // OrderItems is the sum of the now positive quantities, set before
                    // serialization so the JSON in OriginalInfo includes it; the header itself is
                    // also kept on UploadExtractOrder.
                    item.OrderItems = item.OrderDetail.Sum(p => p.Qty);
                    exOrder.OriginalInfo = item.GetJsonByObj();
                    exOrder.UploadExtractOrder = item;
                    record.Add(exOrder);
                }

            }
            return record;
        }
    }
}
