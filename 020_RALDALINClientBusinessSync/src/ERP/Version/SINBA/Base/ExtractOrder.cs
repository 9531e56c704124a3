/*
 * Builds one page of ERP bills for extraction using two stored procedures in raldalin_sys_data.
 * The first returns the header page, or its redo variant, plus a total count. The second returns
 * detail lines for those headers' order ids. Details are grouped onto headers by ErpOrderId, and
 * only headers whose OrderTypeCode is a key of _dicBillTypeMapper are kept. Each kept header is
 * given its bill type info and copied into a RaldalinExtractOrder.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Business.Sync.MyDBHelper;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.APIResult;
using RALDALIN.Client.Model.Enum;
using RALDALIN.Client.Model.Common;
using RALDALIN.Client.Model.QueryParam;

namespace RALDALIN.Client.Business.Sync.ERP.Version.SINBA.Base
{
    public class ExtractOrder : IExtractOrder
    {
        public override PageResult<List<RaldalinExtractOrder>> GetSalesWarehousingReceiptList(IDataBase db, ExtractQueryPageParam pageParam)
        {
            return GetBillList(db, pageParam);
        }
        #region 针对单据处理接口的方法

        private PageResult<List<RaldalinExtractOrder>> GetBillList(IDataBase db, ExtractQueryPageParam pageParam)
        {
            #region 获取提单据信息
            // The zero counts stay in place on the early returns below, so callers get an empty
            // page that still carries the page size.
            PageResult<List<RaldalinExtractOrder>> result = new PageResult<List<RaldalinExtractOrder>>
            {
                pageSize = pageParam.pageSize,
                pageCount = 0,
                rowCount = 0
            };
            string orderNo = null, sTime = null, eTime = null;
            // The ERP database name is looked up through WebConfigHelper with the shop id and
            // "dbname", so each shop can point at its own database.
            string dbName = WebConfigHelper.GetappSettings(pageParam.shopId.ToString(), "dbname");

            // pageParam.dicWhere must be non-null, because TryGetValue is called on it directly;
            // missing keys leave the values null.
            pageParam.dicWhere.TryGetValue("orderNo", out orderNo);
            pageParam.dicWhere.TryGetValue("BeginTime", out sTime);
            pageParam.dicWhere.TryGetValue("EndTime", out eTime);

            db.AddInParam("dbName", dbName);
            db.AddInParam("shopId", pageParam.shopId);
            db.AddInParam("sTime", sTime);
            db.AddInParam("eTime", eTime);
            db.AddInParam("pageIndex", pageParam.pageIndex);
            db.AddInParam("pageSize", pageParam.pageSize);
            //1：存储过程返回：表1：获取的数据集、表2：总记录条数 
            DataSet ds = db.GetDataSetByProc(pageParam.isRedo == true ? "raldalin_sys_data..RALDALIN_Extract_OrderIndexList_redo" : "raldalin_sys_data..RALDALIN_Extract_OrderIndexList");
            if (ds == null || ds.Tables == null || ds.Tables[0].Rows.Count == 0)
            {
                return result;
            }
            //首先获取订单数据
            List<RaldalinUploadExtractOrder> lstOrder = ds.Tables[0].ToEntitiyList<RaldalinUploadExtractOrder>();
            /************************ 开始获取订单详情数据 ***************************************/
            //通过订单数据 组合出条件变量
            string orders = lstOrder.Select(p => p.ErpOrderId).Distinct().ToJoinSqlString();

            // The detail procedure receives the database name again, together with the distinct
            // order ids from the header page.
            db.AddInParam("dbName", dbName);
            db.AddInParam("orderNos", orders);
            DataTable dt = db.GetDataTableByProc("raldalin_sys_data..RALDALIN_Extract_OrderDetailList");
            if (dt == null || dt.Rows.Count == 0)
            {
                return result;
            }
            List<RaldalinUploadExtractOrderItem> lstOrderDetail = dt.ToEntitiyList<RaldalinUploadExtractOrderItem>();

            List<RaldalinExtractOrder> dataList = new List<RaldalinExtractOrder>();

            foreach (var item in lstOrder)
            {
                // Headers with an unmapped type code are skipped, so data can hold fewer items
                // than the page returned, while rowCount still comes from the procedure's total.
                if (!_dicBillTypeMapper.Keys.Contains(item.OrderTypeCode)) { continue; }

                // Detail rows are matched to their header by ErpOrderId; a header with no matching
                // rows gets an empty detail list.
                List<RaldalinUploadExtractOrderItem> details = lstOrderDetail.Where(p => p.ErpOrderId == item.ErpOrderId).ToList();
                if (details != null)
                {
                    item.OrderDetail = new List<RaldalinUploadExtractOrderItem>();
                    item.OrderDetail.AddRange(details);

                    BillExtractHelper.SetBillTypeInfo(item, _dicBillTypeMapper);

                    // OriginalInfo is serialized after the details are attached, so the JSON
                    // includes them. OrderState takes RedWord, and UploadExtractOrder keeps the
                    // header object itself.
                    RaldalinExtractOrder newOrder = item.Copy<RaldalinExtractOrder>();
                    newOrder.ShopId = pageParam.shopId;
                    newOrder.OrderState = item.RedWord;
                    newOrder.OriginalInfo = item.GetJsonByObj();
                    newOrder.UploadExtractOrder = item;
                    dataList.Add(newOrder);

                }
            }
            result.data = dataList;
            // The total row count is read from the first cell of the header procedure's second
            // table.
            result.rowCount = ds.Tables[1].Rows[0][0].ToInt32IfNull();
            result.pageCount = pageHelper.getPageCount(result.rowCount, result.pageSize);
            return result;
            #endregion
        }

        /// <summary>
        /// Maps ERP bill type codes, held as strings, to upload order types. The map acts both as
        /// the filter in GetBillList and as the mapping handed to SetBillTypeInfo.
        /// </summary>
        public Dictionary<string, EnumUpOrderType> _dicBillTypeMapper = new Dictionary<string, EnumUpOrderType>()
        {
            {"112", EnumUpOrderType.SalesOrder },//销售订单->订单 
            {"113", EnumUpOrderType.SalesOut},//销售发货
            {"133", EnumUpOrderType.Transfer},// 直接调拨单 -调拨出库单
            {"134", EnumUpOrderType.BuyerOrder},// 采购订单 -入库订单
            {"115", EnumUpOrderType.SalesOutRefund},//销售退货 -> 退-销售退货
            {"116", EnumUpOrderType.CustomerManualOrder},//采购退货->入-供应商手工入库
            {"120", EnumUpOrderType.OtherIn},//商品组装 -入-组装入库
            {"119", EnumUpOrderType.OtherOutStock},//商品拆分 -出-拆分出库
        };
        #endregion

    }
}
