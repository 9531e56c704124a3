/*
 * Creates the ERP bill index for a returned order, unless a return bill with the same derived bill
 * number already exists. The number comes from OrderImportUtil, built from the returned order id
 * and the shop, and is written as both BillCode and Explain. The other parameters are gathered
 * from the returned order, the local config and the ERP config, then Gp_InsertBillIndex runs and
 * its return value is handed back; -1 means the bill was skipped.
 */
using System;
using System.Linq;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.QueryParam;
using RALDALIN.Client.Model.QueryResult;
using RALDALIN.Client.Model.APIResult;


namespace RALDALIN.Client.Business.Sync.ERP.Version.QFQX.QFQXII95
{
    public class Order : QFQXII93.Order
    {
        /// <summary>
        /// 新增退单单据主索引
        /// </summary>
        /// <param name="db">数据库链接</param>
        /// <param name="cfg">本地配置文件</param>
        /// <param name="index">退单主索引数据</param>
        /// <returns></returns>
        public override int addReturnedOrderIndex(IDataBase db, RaldalinConfig cfg, RaldalinConfigErp erpcfg, returnedOrderListResult index)
        {
            var erpNumber = OrderImportUtil.getTH_ErpNumber(index.returnedOrderID, cfg.shopID);
            //判断E3中是否存在这个退单
            var r = ExistsReturnBill(db, erpNumber, returnedBilltype);
            // The existence check runs before any insert parameter is added, so a skipped
            // duplicate leaves no bound insert parameters behind.
            if (r != null && r.Rows.Count != 0)
            {
                //如果单据存在则跳过
                return -1;
            }

            // Employee id prefers EtypeInfo.Erec and falls back to ETypeId; it is reused for ERec,
            // BillE, LoginUserID and CheckE.
            string eRec = erpcfg.EtypeInfo?.Erec ?? erpcfg.ETypeId;

            // BillDate is passed as a date-only string, while MoneyDate gets the raw createTime.
            db.AddInParam("BillDate", index.createTime.ToDateTimeIfNull().ToString("yyyy-MM-dd"));
            db.AddInParam("BillCode", erpNumber);
            db.AddInParam("BillType", returnedBilltype);
            // The comment is built from the returned order and config, with 255 passed along as
            // the size argument.
            var comment = SaleReturnUtil.GetCommentStr(index, cfg, 255);
            db.AddInParam("Comment", comment);//备注
            db.AddInParam("ARec", 0);
            db.AddInParam("BREc", (erpcfg.BtypeInfo?.Brec ?? erpcfg.BTypeId));//退货客户
            db.AddInParam("ERec", (erpcfg.EtypeInfo?.Erec ?? erpcfg.ETypeId));//出库医院
            db.AddInParam("KRec", (erpcfg.KtypeInfo?.Krec ?? erpcfg.KTypeId));//来源库房
            db.AddInParam("KRec2", 0);//来往库房
            // When IsSkipErpBillAudit is set, CheckE is 0; otherwise it is the employee id
            // converted to an int.
            db.AddInParam("CheckE", cfg.IsSkipErpBillAudit ? 0 : eRec.ToInt32IfNullOrEmpty());
            db.AddInParam("ifchecked", 0);
            db.AddInParam("BillE", eRec);
            db.AddInParam("TotalMoney", index.returnedFee);
            // TotalQty sums returnedQty over every returned item; TotalMoney and jsyetotal both
            // carry returnedFee.
            db.AddInParam("TotalQty", index.returnedItems.Sum(x => x.returnedQty.ToDecimal()));
            db.AddInParam("TotalInMoney", 0);
            db.AddInParam("BenefitMoney", 0);
            db.AddInParam("jsyetotal", index.returnedFee);
            db.AddInParam("Tax", 0);

            db.AddInParam("Explain", erpNumber);
            db.AddInParam("OrderId", 0);
            // posid comes from the third customer setting, BTypeId3, converted to an int.
            db.AddInParam("posid", erpcfg.BTypeId3.ToInt32IfNullOrEmpty());
            db.AddInParam("MoneyDate", index.createTime);
            db.AddInParam("QualityStatus", 0);
            db.AddInParam("GSPID", 0);
            db.AddInParam("UniqueBillid", Guid.NewGuid().ToString());
            db.AddInParam("BillStatus", 0);
            db.AddInParam("PrintTime", 0);
            db.AddInParam("nSysFlag", 0);
            db.AddInParam("NextBillId", null);
            db.AddInParam("OfficeId", 0);
            db.AddInParam("OutStockLaw", 0);
            db.AddInParam("SendWay", "");
            db.AddInParam("RedBillid", null);
            db.AddInParam("BillDetailCount", index.returnedItems.Count);
            db.AddInParam("InvoiceID", null);
            db.AddInParam("HandOverTime", null);
            db.AddInParam("invoice", "");
            db.AddInParam("JsFlag", "");
            db.AddInParam("BillID", 0);
            db.AddInParam("KeepBillID", 0);
            db.AddInParam("flag", 0);
            // DRec is bound only when a department id is configured; otherwise the parameter is
            // left out of the procedure call.
            if (!string.IsNullOrWhiteSpace(erpcfg.DTypeId))
            {
                db.AddInParam("DRec", (erpcfg.DtypeInfo?.Drec ?? erpcfg.DTypeId));//部门
            }
            db.AddInParam("VipCardID", 0);
            db.AddInParam("BTYPEAttorneyid", 0);
            db.AddInParam("YS_Weway", "");
            db.AddInParam("YS_ADDR", "");
            db.AddInParam("YS_DW", "");
            db.AddInParam("YS_Date", null);
            db.AddInParam("YS_WKFS", "");
            db.AddInParam("YS_WKZT", "");
            db.AddInParam("YS_DHWD", "");
            db.AddInParam("CGJLSinge", "");
            db.AddInParam("ZGJLSinge", "");

            db.AddInParam("TSChecker", 0);
            db.AddInParam("IPAddress", "");
            db.AddInParam("ComputerName", "");
            db.AddInParam("LoginUserID", eRec);
            db.AddInParam("Auditid", 0);
            db.AddInParam("WTPosid", 0);
            db.AddInParam("pricetype", 0);
            db.AddInParam("costrate", 0);
            db.AddInParam("JSBRec", (erpcfg.BtypeInfo2?.Brec ?? erpcfg.BTypeId2));//单位日退单调价 单位为空，
            db.AddInParam("DealBlackJGM", 0);
            // The return parameter has to be registered before ExecProc so that GetReturnValue can
            // read what Gp_InsertBillIndex returns.
            db.AddReturnParam();
            db.ExecProc("Gp_InsertBillIndex");

            return db.GetReturnValue<int>();

        }
    }
}
