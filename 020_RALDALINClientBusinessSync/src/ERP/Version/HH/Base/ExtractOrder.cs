/*
 * Builds one page of sales stock-in/out receipts for a shop and decides whether a product category
 * is shared. The listing first calls an index procedure that returns the order headers and a total
 * count. It then fetches detail lines per order type in batches and attaches them to their
 * headers. Each header is normalised and copied into the result entry, and the header itself is
 * kept alongside it as JSON and as an object.
 */
using System;
using System.Linq;
using System.Data;
using System.Data.SqlClient;
using System.Collections.Generic;

using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.Enum;
using RALDALIN.Client.Model.ErpProductShare;
using RALDALIN.Client.Model.QueryParam;

namespace RALDALIN.Client.Business.Sync.ERP.Version.HH.Base
{
    /// <summary>
    /// 提取单接口
    /// </summary>
    public class ExtractOrder : IExtractOrder
    {
        /// <summary>
        /// 启用由API选择数据
        /// </summary>
        /// <returns></returns>
        public override bool IsSupportByPtypeCategory() => true;

        /// <summary>
        /// 启用由API选择数据
        /// </summary>
        /// <returns></returns>
        public override bool IsSupportByPtypeBrand() => true;

        /// <summary>
        /// 是否支持校验单据网络差异
        /// </summary>
        public override bool isSupportCheckBillChange => true;

        /// <summary>
        /// 销售品类分享规则
        /// </summary>
        /// <param name="filterParams"></param>
        /// <returns></returns>
        public override EnumProductShareStatus ValidateCategory(ShareFilterParams filterParams)
        {
            // A category matches when a rule with IsIncludeReverse equal to 2 has a ProductId that
            // is a prefix of it. For example, rule "0101" matches category "010105". The prefix is
            // cut from the untrimmed id and then trimmed.
            bool isNotNull = filterParams.erpProductCategoryId.Trim().Length > 0;
            bool isInclude = filterParams.rule.SKUShareRuleList.FirstOrDefault(
                x => x.IsIncludeReverse == 2
                     && filterParams.erpProductCategoryId.Trim().Length >= x.ProductId.Trim().Length
                     && x.ProductId.Trim() == filterParams.erpProductCategoryId.Substring(0, x.ProductId.Trim().Length).Trim()) != null;

            // When no rule matches, shareRemark is left unchanged.
            if (isInclude)
            {
                filterParams.shareRemark = "通过品类命中分享";
                return EnumProductShareStatus.True;
            }
            return EnumProductShareStatus.False;
        }
        /// <summary>
        /// 获取销售类出入库单目录
        /// </summary>
        /// <param name="db"></param>
        /// <param name="pageParam"></param>
        /// <returns></returns>
        public override PageResult<List<RaldalinExtractOrder>> GetSalesWarehousingReceiptList(IDataBase db, ExtractQueryPageParam pageParam)
        {
            // On any early return, the page is empty, with zero rows and zero pages.
            PageResult<List<RaldalinExtractOrder>> result = new PageResult<List<RaldalinExtractOrder>>()
            {
                pageSize = pageParam.pageSize,
                pageCount = 0,
                rowCount = 0
            };

            string orderNo = null;
            // A missing key leaves the value null, and null is passed to the procedure.
            pageParam.dicWhere.TryGetValue("orderNo", out orderNo);
            db.AddInParam("orderNo", orderNo);
            db.AddInParam("pageIndex", pageParam.pageIndex);
            db.AddInParam("pageSize", pageParam.pageSize);
            db.AddInParam("shopId", pageParam.shopId);
            string beginTime = null;
            pageParam.dicWhere.TryGetValue("BeginTime", out beginTime);
            db.AddInParam("beginTime", beginTime);
            string endTime = null;
            pageParam.dicWhere.TryGetValue("EndTime", out endTime);
            db.AddInParam("endTime", endTime);

            // The procedure must return two tables: the order headers first, and a single cell
            // holding the total row count second. That count is read at the end.
            DataSet ds = db.GetDataSetByProc(pageParam.isRedo ? "RALDALIN_Extract_OrderIndexList_redo" : "RALDALIN_ExtractOrderIndexList");
            if (ds == null || ds.Tables == null || ds.Tables.Count != 2 || ds.Tables[0].Rows.Count == 0)
                return result;

            List<RaldalinUploadExtractOrder> indexList = ds.Tables[0].ToEntitiyList<RaldalinUploadExtractOrder>();
            // Detail lines are looked up by order type, so the headers are grouped by their
            // distinct OrderTypeCode.
            var orderTypeList = indexList.Select(p => p.OrderTypeCode).Distinct();

            List<RaldalinUploadExtractOrderItem> itemList = new List<RaldalinUploadExtractOrderItem>();
            foreach (var item in orderTypeList)
            {
                List<string> orderList = indexList.Where(p => p.OrderTypeCode == item).Select(p => p.ErpOrderId).ToList();

                // Ids are sent 200 at a time. For example, 450 ids give batches of 200, 200 and
                // 50. The loop exits only when the joined batch string is null or empty.
                int pageIndex = 200, page = 0;
                while (true)
                {
                    string whereEno = orderList.Skip(page * pageIndex).Take(pageIndex).ToJoinSqlString();
                    if (string.IsNullOrEmpty(whereEno))
                        break;
                    db.AddInParam("shopId", pageParam.shopId);
                    db.AddInParam("orderType", item);
                    db.AddInParam("orderIds", whereEno);
                    DataTable dt = db.GetDataTableByProc("RALDALIN_Extract_OrderDetailList");
                    // A batch with no detail rows still moves on to the next page, so the loop
                    // keeps going.
                    if (dt == null || dt.Rows.Count == 0)
                    {
                        page++;
                        continue;
                    }
                    itemList.AddRange(dt != null ? dt.ToEntitiyList<RaldalinUploadExtractOrderItem>() : null);
                    page++;
                }
            }

            List<RaldalinExtractOrder> data = new List<RaldalinExtractOrder>();
            string orderType1 = "";
            foreach (var item in indexList)
            {
                // Headers without any detail lines are left out of the page. rowCount still comes
                // from the procedure's total.
                var find = itemList.Where(p => p.ErpOrderId == item.ErpOrderId).ToList();
                if (!find.Any()) //数据不存在
                    continue;
                orderType1 = item.OrderTypeCode;
                find.ForEach(p =>
                {
                    // A tax amount of zero or less is replaced by DisMoney. For example, TaxMoney
                    // 0 with DisMoney 58.5 becomes 58.5.
                    if (p.TaxMoney <= 0)
                        p.TaxMoney = p.DisMoney;
                });
                //平台取过来的是蓝字，  售后出库类单据正数  售后入库类单据负数  故该处改为返回红字
                if (orderType1 == "142")
                {
                    // For type 142, every line's UsedType is swapped between 1 and 2. Any value
                    // other than 1 becomes 1.
                    find.ForEach(p => p.UsedType = p.UsedType == 1 ? 2 : 1);
                }
                item.OrderDetail = new List<RaldalinUploadExtractOrderItem>();
                item.OrderDetail.AddRange(find);

                // The raw code is kept in orderType1, and the header's code and name are then
                // replaced by their mapped upload values.
                item.OrderTypeCode = HHOrderIndexHelper.UpOrderCode(orderType1);
                item.OrderType = HHOrderIndexHelper.UpOrderName(orderType1);

                // Changes made to item after this copy still appear in OriginalInfo and
                // UploadExtractOrder, because both are taken from item later.
                var newItem = item.Copy<RaldalinExtractOrder>();

                newItem.ShopId = pageParam.shopId;
                newItem.OrderState = item.RedWord;
                item.OrderItems = item.OrderDetail.Sum(p => p.Qty);

                // Red-word lines are swapped again. For example, a type 142 line with UsedType 1
                // becomes 2 and then returns to 1.
                item.OrderDetail.ForEach(p =>
                {
                    if (p.RedWord == "T")
                    {
                        p.UsedType = p.UsedType == 1 ? 2 : 1;
                    }
                });

                if (item.WarehouseId.ToInt32IfNullOrEmpty(0) == 0) // 无仓库时从明细中取仓库信息
                {
                    // OrderDetail is never empty here, because headers without detail lines were
                    // skipped earlier.
                    var firstItem = item.OrderDetail.First();
                    item.WarehouseId = firstItem.WarehouseId;
                    item.WarehouseNo = firstItem.WarehouseNo;
                    item.WarehouseName = firstItem.WarehouseName;
                }

                newItem.OriginalInfo = item.GetJsonByObj();

                newItem.UploadExtractOrder = item;

                data.Add(newItem);

            }
            result.data = data;
            result.rowCount = ds.Tables[1].Rows[0][0].ToInt32IfNull(0);
            // The page count is derived from the total row count and the page size.
            result.pageCount = pageHelper.getPageCount(result.rowCount, result.pageSize);
            return result;
        }
    }
}
