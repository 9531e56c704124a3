using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Business.Sync.MyDBHelper;
using RALDALIN.Client.Business.Sync.RALDALIN;
using RALDALIN.Client.Business.Sync.Utils;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.APIResult;
using RALDALIN.Client.Model.MethodResult;

namespace RALDALIN.Client.Business.Sync.ERP.Version.GM.Base
{
    /// <summary>
    /// 销售单 - the GM sale bill (DlyNdx, VchType 11) and its return bill (VchType 45). The
    /// versions override addErpOrder/addErpReturnedOrder; this base runs the batches and holds the
    /// lookups they share.
    /// </summary>
    public class Order : IOrder
    {
        /// <summary>销售单 voucher type.</summary>
        public const string billtype = "11";

        /// <summary>销售退货单 voucher type.</summary>
        public const string returnedBilltype = "45";

        /// <summary>
        /// Imports each order under a mutex keyed by its orderID: "1" imported, "" already in the
        /// ERP, anything else failed.
        /// </summary>
        public override ImportOrderResult ImportOrder(RaldalinConfig cfg, int JobbatchId, List<OrderIndexResult> orders)
        {
            ImportOrderResult importOrderResult = new ImportOrderResult();
            if (orders == null || orders.Count == 0)
                return importOrderResult;
            foreach (OrderIndexResult order in orders)
            {
                var flag = MutexHelper.GetMutexExec(order.orderID, new MutexHelperAction(addErpOrder), cfg, JobbatchId, order);
                switch (flag)
                {
                    case "1":
                        importOrderResult.successCount++;
                        break;
                    case "":
                        importOrderResult.existCount++;
                        break;
                    default:
                        importOrderResult.failCount++;
                        break;
                }
                callEvent(cfg, order, flag == "1" || flag == "");
            }
            return importOrderResult;
        }

        /// <summary>
        /// Returns already in the ERP count as done; the rest go through addErpReturnedOrder.
        /// </summary>
        public override string ImportReturnedOrder(RaldalinConfig raldalinConfig, int JobbatchId, List<returnedOrderListResult> returnedOrders)
        {
            if (returnedOrders == null || returnedOrders.Count == 0)
                return "退货单列表为空信息为空";
            int success = 0;
            int count = returnedOrders.Count;
            IDataBase db = DataBaseHelper.GetDB(raldalinConfig.shopID.ToString());
            foreach (returnedOrderListResult returned in returnedOrders)
            {
                DataTable dt = ExistsBill(db, OrderImportUtil.getTH_ErpNumber(returned.returnedOrderID, raldalinConfig.shopID), returnedBilltype);
                if ((dt != null && dt.Rows.Count != 0) || addErpReturnedOrder(raldalinConfig, JobbatchId, returned) == "1")
                    success++;
            }
            new RaldalinReturnedOrderDal().UpdateJobBatch(db, JobbatchId, success, count - success, raldalinConfig.shopID);
            return "1";
        }

        /// <summary>
        /// Accounting period of the header, year and month of the import (yyyyMM).
        /// </summary>
        public virtual string getPeriod()
        {
            return DateTime.Now.ToString("yyyyMM");
        }

        /// <summary>
        /// A bill exists when its Number or UserDefined03 (both carry the imported number) matches.
        /// </summary>
        public virtual DataTable ExistsBill(IDataBase db, string billCode, string billType)
        {
            // Sale and purchase bills both stand in DlyNdx: the purchase bill's lookup.
            return new Buy().ExistsBill(db, billCode, billType);
        }

        /// <summary>
        /// Voucher number of a header id.
        /// </summary>
        public virtual string GetErpOrderNoById(IDataBase db, int vchcode)
        {
            db.AddInParam("Vchcode", vchcode);
            return db.GetString("select Number from DlyNdx where Vchcode=@Vchcode");
        }

        /// <summary>
        /// GM keeps one system-wide tax rate (allrate); 0 when it is not set.
        /// </summary>
        public virtual decimal GetOrderTax(IDataBase db)
        {
            // The order bill (OrderM2) reads the same rate.
            return new OrderM2().GetOrderTax(db);
        }

        /// <summary>
        /// Tax rate of each product rec; with one system-wide rate every rec gets the same one.
        /// </summary>
        public virtual Dictionary<string, decimal> GetOrderTaxByRecs(IDataBase db, IEnumerable<string> recs)
        {
            decimal tax = GetOrderTax(db);
            return recs.Where(r => r != null).Distinct().ToDictionary(r => r, r => tax);
        }

        /// <summary>
        /// Unit 1 unless the shop matches units (then by name and rate).
        /// </summary>
        public virtual int GetUnitID(RaldalinConfig cfg, RaldalinProductRelations ptype, string MaxUnitName, decimal rate)
        {
            if (OrderImportUtil.isMatchUnit(cfg)) return GetUnitID(ptype, MaxUnitName, rate);
            else return 1;
        }

        /// <summary>
        /// Unit 3 is bigUnit2, unit 2 bigUnit1 (name and rate must both match), else the base unit 1:
        /// the order bill's (OrderM2) rule.
        /// </summary>
        public virtual int GetUnitID(RaldalinProductRelations ptype, string MaxUnitName, decimal rate)
        {
            return new OrderM2().GetUnitID(ptype, MaxUnitName, rate);
        }

        /// <summary>
        /// Cuts a bill comment to the length the ERP column takes.
        /// </summary>
        public virtual string SubOrderCommentLength(string comment, int length)
        {
            return OrderImportUtil.SubOrderCommentLength(comment, length);
        }
    }
}
