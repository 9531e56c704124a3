/*
 * Reads one page of a shop's order headers from a stored procedure and fetches their line items
 * with one detail call per order type. Each header that has lines becomes a RaldalinExtractOrder,
 * and its upload payload carries a remapped type code, the summed quantity and a JSON snapshot.
 * The header page and the total row count come from two tables of the same result set.
 * ValidateCategory decides whether a product is shared by matching category rules as prefixes of
 * its category id.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RALDALIN.Client.Model;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Model.Enum;
using RALDALIN.Client.Model.ErpProductShare;
using RALDALIN.Client.Model.QueryParam;
using System.Data;
using RALDALIN.Client.Infrastructure;

namespace RALDALIN.Client.Business.Sync.ERP.Version.CM.Base
{
    public class ExtractOrder : IExtractOrder
    {

        public override PageResult<List<RaldalinExtractOrder>> GetSalesWarehousingReceiptList(IDataBase db, ExtractQueryPageParam pageParam)
        {
            // Counts start at zero, so an empty query returns this object with only pageSize
            // filled.
            var result = new PageResult<List<RaldalinExtractOrder>> { pageSize=pageParam.pageSize,pageCount=0,rowCount=0};

            string orderNo = null;
            string beginTime = null;
            string endTime = null;
            // A missing filter key leaves its variable null, and that null is still passed to the
            // procedure.
            pageParam.dicWhere.TryGetValue("orderNo", out orderNo);
            pageParam.dicWhere.TryGetValue("BeginTime", out beginTime);
            pageParam.dicWhere.TryGetValue("EndTime", out endTime);
            db.AddInParam("shopId", pageParam.shopId);
            db.AddInParam("beginTime", beginTime);
            db.AddInParam("endTime", endTime);
            db.AddInParam("orderNo", orderNo);
            db.AddInParam("pageIndex", pageParam.pageIndex);
            db.AddInParam("pageSize", pageParam.pageSize);
            // isRedo picks the second procedure. Both take the same six parameters and are read
            // the same way: table 0 holds the header page and table 1 the total row count.
            var dataSet = db.GetDataSetByProc(pageParam.isRedo? "RALDALIN_Extract_OrderIndexList_redo" : "RALDALIN_Extract_OrderIndexList");
            if (dataSet == null || dataSet.Tables == null || dataSet.Tables[0].Rows.Count == 0)
                return result;
            var orderInfos = dataSet.Tables[0].ToEntitiyList<RaldalinUploadExtractOrder>();
            var orderTypes = orderInfos.Select(p => p.OrderTypeCode).Distinct();
            var orderDetails = new List<RaldalinUploadExtractOrderItem>();
            foreach (var item in orderTypes)
            {
                // Distinct means an order id listed twice on the page is sent to the detail call
                // only once.
                var ids = orderInfos.Where(p => p.OrderTypeCode == item).Select(p => p.ErpOrderId).Distinct();
                if (ids == null || ids.Count() == 0)
                    continue;
                // Parameters are added again before each detail call, and there is one call for
                // each distinct order type on the page.
                db.AddInParam("shopId", pageParam.shopId);
                db.AddInParam("orderType", item);
                db.AddInParam("orderIds", ids.ToJoinSqlString());
                var dtDetail = db.GetDataTableByProc("RALDALIN_Extract_OrderDetailList");
                if (dtDetail == null || dtDetail.Rows.Count == 0)
                    continue;
                orderDetails.AddRange(dtDetail?.ToEntitiyList<RaldalinUploadExtractOrderItem>());
            }

            var list = new List<RaldalinExtractOrder>();
            var oldorderType = "";
            foreach (var item in orderInfos)
            {
                var details = orderDetails.Where(p => p.ErpOrderId == item.ErpOrderId).ToList();
                // Headers without detail lines are dropped, so data can hold fewer orders than the
                // page, while rowCount still counts them.
                if (details == null || !details.Any())
                    continue;
                item.OrderDetail = new List<RaldalinUploadExtractOrderItem>();
                item.OrderDetail.AddRange(details);

                // The copy is taken before the type code and name are remapped below.
                var o1 = item.Copy<RaldalinExtractOrder>();
                o1.ShopId = pageParam.shopId;

                oldorderType = item.OrderTypeCode;
                // oldorderType keeps the ERP code, so both the upload code and the name are
                // derived from it and not from the field already overwritten.
                item.OrderTypeCode = CMOrderIndexHelper.UpOrderCode(oldorderType);
                item.OrderType = CMOrderIndexHelper.UpOrderName(oldorderType);
                // A mapped code of "240" is sent as "11" with the sales-order name.
                if (item.OrderTypeCode == "240")
                {
                    item.OrderTypeCode = "11";
                    item.OrderType = "销售单";
                }
                o1.OrderState = item.RedWord;
                // OrderItems is the total quantity over the lines; for example, lines of 2 and 3
                // give 5.
                item.OrderItems = item.OrderDetail.Sum(p => p.Qty);
                o1.UploadExtractOrder = item;  //调换了 upOrderCode orderItems 也经过upOrderCode
                item.OrderDetail.ForEach(p =>
                {
                    if(p.RedWord == "T")
                    {
                        // On red-word lines a UsedType of 1 becomes 2, and any other value becomes
                        // 1; for example, 2 or 0 both give 1.
                        p.UsedType = p.UsedType==1?2:1;
                    }
                });
                // A header whose warehouse id is empty or 0 takes the warehouse of its first line.
                // First cannot fail here, because headers without lines were skipped.
                if (item.WarehouseId.ToInt32IfNullOrEmpty(0)==0)
                {
                    var firstDetails = item.OrderDetail.First();
                    item.WarehouseId = firstDetails.WarehouseId;
                    item.WarehouseNo = firstDetails.WarehouseNo;
                    item.WarehouseName = firstDetails.WarehouseName;
                }
                // The JSON is taken after all edits, so it holds the remapped codes, the flipped
                // UsedType values and the filled warehouse.
                o1.OriginalInfo = item.GetJsonByObj();
                list.Add(o1);
            }
            result.data = list;
            // The total is the first cell of table 1, with 0 as fallback, and pageHelper derives
            // pageCount from it and pageSize.
            result.rowCount = dataSet.Tables[1].Rows[0][0].ToInt32IfNull(0);
            result.pageCount = pageHelper.getPageCount(result.rowCount, result.pageSize);
            return result;
        }

        public override bool IsSupportByPtypeCategory()
        {
            return true;
        }

        public override EnumProductShareStatus ValidateCategory(ShareFilterParams filterParams)
        {
            int categoryIdLength = filterParams.erpProductCategoryId.Trim().Length;

            // A rule matches when IsIncludeReverse is 2 (the value getPtypeCategory also filters
            // on) and its trimmed ProductId is a prefix of the category id. For example, rule "01"
            // against category "0105" compares Substring(0, 2) = "01" and shares. The length test
            // keeps Substring in range.
            if (filterParams.rule.SKUShareRuleList.FirstOrDefault(x => x.IsIncludeReverse == 2 && filterParams.erpProductCategoryId.Trim().Length >= x.ProductId.Trim().Length && x.ProductId.Trim() == filterParams.erpProductCategoryId.Substring(0, x.ProductId.Trim().Length).Trim()) != null)
            {
                filterParams.shareRemark = "通过品类命中分享";
                return EnumProductShareStatus.Yes;
            }
            // With no matching rule, or an empty rule list, the result is No and no remark is set.
            return EnumProductShareStatus.No;
        }
    }
}
