/*
 * Reads inbound stock bills from the ERP database and turns them into upload records. GetBillIndex
 * pages bill headers through a stored procedure. GetBillDetail loads detail rows for the headers
 * of one order type. GetUpInOrder then joins those headers and details with the original out
 * orders and custom fields fetched through the shop's order class. Each call takes its input from
 * the previous one's output. GetErpBill looks up ERP bills by bill code with parameterised SQL.
 * Every method works through the IDataBase passed in, adding its parameters before running a
 * query.
 */
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.QueryParam;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace RALDALIN.Client.Business.Sync.ERP.Version.QF.QFIII92
{
    public class UpInOrder : IUpInOrder
    {
        /// <summary>
        /// 获取入库类单据
        /// </summary>
        /// <returns></returns>
        public override List<UploadInStock> GetBillIndex(IDataBase db, QueryPageParam pageParam, out int rowCount)
        {
            rowCount = 0;
            var result = new List<UploadInStock>();
            db.AddInParam("shopId", pageParam.shopId);
            db.AddInParam("orderNo", pageParam.keyword);
            db.AddInParam("top", pageParam.top);
            db.AddInParam("pageIndex", pageParam.pageIndex);
            db.AddInParam("pageSize", pageParam.pageSize);
            var ds = db.GetDataSetByProc("RALDALIN_Upload_InOrderIndex");
            if (ds == null || ds.Tables == null || ds.Tables[0].Rows.Count == 0)
            {
                return result;
            }
            result = ds.Tables[0].ToEntitiyList<UploadInStock>();
            // With one result table, the count is this page's row count. With a second table, its
            // first cell holds the total, or 0 if that cell is null. For example, 20 rows returned
            // with 135 in the second table gives rowCount 135.
            rowCount = ds.Tables.Count == 1 ? result.Count : ds.Tables[1].Rows[0][0].ToInt32IfNull(0);
            return result;
        }

        /// <summary>
        /// 获取入库类单据详情
        /// </summary>
        /// <param name="pageParam"></param>
        /// <returns></returns>
        public override List<RaldalinUploadStockInDetail> GetBillDetail(IDataBase db, QueryPageParam pageParam, List<RaldalinUpOrderBillConfig> listConfig, List<UploadInStock> billIndexList, string orderType)
        {
            var result = new List<RaldalinUploadStockInDetail>();
            // Only the first config whose OrderCode equals orderType is used. Without one, no
            // detail is loaded for that type.
            var configForOrderType = listConfig.Where(p => p.OrderCode == orderType).FirstOrDefault();//erp中各种订单配置
            if (configForOrderType == null)//根据erp订单配置获取erp订单详情
            {
                return result;
            }
            // Distinct ids keep a bill that appears on several index rows from being sent twice to
            // the detail procedure.
            var ids = billIndexList.Where(p => p.ErpOrderType == orderType)?.Select(p => p.ErpOrderId).Distinct();
            if (ids == null || ids.Count() == 0)
            {
                return result;
            }
            db.AddInParam("shopId", pageParam.shopId);
            db.AddInParam("orderType", orderType);
            db.AddInParam("orderIds", ids.ToJoinSqlString());
            var ds = db.GetDataSetByProc("RALDALIN_Upload_InOrderDetail");
            result.AddRange(ds.Tables[0]?.ToEntitiyList<RaldalinUploadStockInDetail>());
            return result;
        }

        public override List<RaldalinUpInOrder> GetUpInOrder(IDataBase db, QueryPageParam pageParam, List<RaldalinUpOrderBillConfig> listConfig, List<UploadInStock> billIndexList, List<RaldalinUploadStockInDetail> detailsList, List<string> erpOrderType)
        {
            var result = new List<RaldalinUpInOrder>();
            List<string> erpNoList = new List<string>();
            List<string> erpIdList = new List<string>();
            // Distinct order numbers and ids let the order lookups below run once for the whole
            // batch rather than once per bill.
            erpNoList.AddRange(billIndexList.Select(p => p.RaldalinErpOrderNo).Distinct().ToList());
            erpIdList.AddRange(billIndexList.Select(p => p.ErpOrderId).Distinct().ToList());
            var Cfg = pageParam.cfg;
            // The order implementation is resolved from the shop id of the page's config. It
            // supplies the original out orders and the ERP custom-field table matched below.
            var orderBLL = SyncFactory.GetOrder(Cfg.shopID.ToString());
            var config = new Config();
            List<RaldalinNewOrder> orderList = orderBLL.GetShopOriginalOutOrder(db, erpNoList);
            DataTable dt = orderBLL.GetErpOrderCustomFields(db, erpIdList, erpOrderType);
            string ordertype = string.Empty;
            foreach (var item in billIndexList)
            {
                // Details are matched on both id and order type, because the same id may occur
                // under different types. Headers with no details are skipped and never reach the
                // result.
                var erpDetailList = detailsList.Where(p => p.ErpOrderId == item.ErpOrderId && p.ErpOrderType == item.ErpOrderType).ToList();
                if (erpDetailList == null || erpDetailList.Count == 0)
                {
                    continue;
                }
                item.Detail = new List<RaldalinUploadStockInDetail>();
                item.Detail.AddRange(erpDetailList);
                if (string.IsNullOrEmpty(item.ErpOrderType))
                {
                    // The type is defaulted only after detail matching, so matching used the
                    // original, empty type.
                    item.ErpOrderType = "0";
                    item.ErpOrderTypeName = "入库类单据";
                }
                item.OrderItems = item.Detail.Sum(p => p.Qty);
                if (item.WarehouseNo.IsNullOrEmpty())
                {
                    // First() cannot fail here, because bills without details were skipped above.
                    // All six warehouse fields come from the first detail line.
                    var queryDetail = item.Detail.First();
                    item.WarehouseId = queryDetail.WarehouseId;
                    item.WarehouseNo = queryDetail.WarehouseNo;
                    item.WarehouseName = queryDetail.WarehouseName;
                    item.Warehouse_Id = queryDetail.Warehouse_Id;
                    item.Warehouse_No = queryDetail.Warehouse_No;
                    item.Warehouse_Name = queryDetail.Warehouse_Name;
                }
                // The copy is taken before SetUplodOrder changes item. OriginalInfo, set later,
                // serialises item after that call.
                var ordernewList = item.Copy<RaldalinUpInOrder>();
                var orderCfg = orderList.Find(p => p.ErpOrderNo == item.RaldalinErpOrderNo);
                var orderbillCfg = listConfig.Find(p => p.OrderType == 1 && p.OrderCode == item.ErpOrderType);
                DataRow Number = null;
                if (dt != null && dt.Rows.Count > 0)
                {
                    // The custom-field row is chosen by bill id and by the group id that Config
                    // maps from the order type. It stays null when the table is empty or nothing
                    // matches.
                    Number = dt?.Select("BillID=" + item.ErpOrderId + " and IDFlag=" + config.GetGroupID(item.ErpOrderType))?.FirstOrDefault();
                }
                SetUplodOrder(Cfg, item, orderCfg, orderbillCfg, Number);
                ordernewList.OriginalInfo = item.GetJsonByObj();
                ordertype = item.ErpOrderType;
                // The ERP type is changed into the upload code and name through QFHelper. It uses
                // the possibly defaulted type, such as "0".
                ordernewList.ErpOrderType = QFHelper.UpOrderCode(ordertype);
                ordernewList.ErpOrderTypeName = QFHelper.UpOrderName(ordertype);
                ordernewList.BillCreateTime = ordernewList.BillCreateTime;
                result.Add(ordernewList);
            }
            return result;
        }


        /// <summary>
        /// 获取erp单据数据
        /// </summary>
        /// <param name="db"></param>
        /// <param name="list"></param>
        /// <param name="orderType"></param>
        /// <returns></returns>
        public override DataTable GetErpBill(IDataBase db, List<string> list, int orderType)
        {
            // Parameters left over from an earlier call on the shared db are cleared before the
            // billCode parameters are added.
            db.ClearParam();
            var paramNames = new List<string>();
            if (list != null)
            {
                for (int i = 0; i < list.Count; i++)
                {
                    string paramName = "billCode" + i;
                    db.AddInParam(paramName, list[i]);
                    paramNames.Add("@" + paramName);
                }
            }
            // Each code gets its own parameter, so two codes give "@billCode0,@billCode1" inside
            // the IN clause.
            string inList = string.Join(",", paramNames);
            string sql = $"select Billcode as Number,* from OrderIndex where BillCode in ({inList}) and checked='1'";
            // Type 150 reads checked rows from OrderIndex. Every other type reads vBillIndex rows
            // whose RedWord is '0'.
            if (orderType != 150)
            {
                sql = $"select Billcode as Number,* from vBillIndex where BillCode in ({inList}) and RedWord='0'";
            }
            return db.GetDataTable(sql);
        }
    }
}
