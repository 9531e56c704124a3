/*
 * Records an e-commerce payment in the ERP as a draft receipt bill by calling stored procedures.
 * AddABillIndex writes the bill header and returns its id from the procedure's nRET output, or -1
 * when a bill with the same number and ABillType already exists. AddPayDetail adds the single
 * amount row, and AddJsDetail links the receipt to each business bill it settles. Both take the
 * header's id (indexId, orderIndexId) to tie their rows to it. All three fill parameters on the
 * shared db object, run one procedure per call or per loop pass, and clear the parameters
 * afterwards so the next call starts empty.
 */
using RALDALIN.Client.Business.Sync.ERP.Version.ZYJS.Base;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.APIResult;
using System;
using System.Data;
using System.Linq;
 

namespace RALDALIN.Client.Business.Sync.ERP.Version.ZYJS.T7V906
{
    public class ABill : Base.ABill
    {
        /// <summary>
        /// 生成单据索引
        /// </summary>
        /// <param name="db"></param>
        /// <param name="cfg"></param>
        /// <param name="erpcfg"></param>
        /// <param name="index"></param>
        /// <param name="erpOrderNo"></param>
        /// <returns></returns>
        public override int AddABillIndex(IDataBase db, RaldalinConfig cfg, RaldalinConfigErp erpcfg, PayListItemResult index, string erpOrderNo="")
        {
            // A caller-supplied ERP number is used as given. Only when it is null or empty is a
            // number derived from the payment's payNo.
            string localBillNo = erpOrderNo;
            if (string.IsNullOrEmpty(erpOrderNo))
            {
                localBillNo = BillNumberHelper.GetErpABillNumber(index.payNo);
            }

            // The duplicate check runs before any parameter is added. A match returns -1 at once,
            // so nothing is inserted and no parameters are left on db.
            DataTable datatable = ExistsBill(db, localBillNo, ABillType);
            if (datatable != null && datatable.Rows.Count > 0)
            {
                return -1;
            }

            string proc = "Ts_b_InsertBillIndexDraft";

            string strPeriod = GetPeriod(db);
            // The payment's text is turned into the bill note, with 400 passed as the length
            // limit.
            string comment = ABillImportUtil.GetCommentStr(index, 400);
            // The same amount is sent as both ysmoney and ssmoney further down.
            decimal total = index.money.ToDecimalIfNull();
            // nRET is declared as a 1000-character string output and is converted to int only at
            // the end.
            db.AddOutParam("nRET", DbType.String, 1000);
            db.AddInParam("nVchCode", 0);
            db.AddInParam("nTableTag", 3);
            db.AddInParam("billid", 0);
            db.AddInParam("billdate", index.createTime);
            db.AddInParam("billnumber", localBillNo);
            db.AddInParam("billtype", ABillType);
            db.AddInParam("a_id", 0); 
            db.AddInParam("c_id", erpcfg.BTypeId);
            db.AddInParam("e_id", erpcfg.ETypeId);
            db.AddInParam("sout_id", 0);
            db.AddInParam("sin_id", 0);
            db.AddInParam("auditman", 0);
            // inputman reuses the configured ETypeId, the same value sent as e_id.
            db.AddInParam("inputman", erpcfg.ETypeId);
            db.AddInParam("ysmoney", total);
            db.AddInParam("ssmoney", total);
            db.AddInParam("quantity", 0);
            db.AddInParam("taxrate", 0);
            db.AddInParam("period", strPeriod);
            db.AddInParam("billstates", "2");
            db.AddInParam("order_id", 0);
            db.AddInParam("department_id", erpcfg.DTypeId);
            db.AddInParam("posid", 0);
            db.AddInParam("region_id", 0);
            db.AddInParam("auditdate", "1899-12-30 00:00:00");
            db.AddInParam("skdate", "1899-12-30 00:00:00");
            db.AddInParam("jsye", 0);
            db.AddInParam("jsflag", "B");
            db.AddInParam("note", comment);
            db.AddInParam("summary", "");
            db.AddInParam("invoice", 0);
            db.AddInParam("invoiceNO", "");
            db.AddInParam("invoiceTotal", 0);
            db.AddInParam("businesstype", 0);
            db.AddInParam("m_id", 0);
            db.AddInParam("note1", localBillNo);//电商支付单号，前面会查下，做判断，不允许重复。
            db.AddInParam("note2", "");
            db.AddInParam("note3", "");
            db.AddInParam("OldHisBill_ID", "0");
            db.AddInParam("Startdate", "1900-01-01 00:00:00");
            db.AddInParam("Enddate", "1900-01-01 00:00:00");
            db.AddInParam("BillKind", 0);
            db.AddInParam("IDXSubQty", 0);
            db.AddInParam("ComeIDXSub", 0);
            db.AddInParam("IDXBatchNoA", "0");
            db.AddInParam("IDXBatchNoB", "0");
            db.AddInParam("IDXBatchNoC", "0");
            db.AddInParam("SubClient_id", 0);

            // The return parameter is added after all inputs, then the procedure runs and nRET is
            // read before ClearParam wipes the parameter set.
            db.AddReturnParam();
            db.ExecScalarByProc(proc);
            string nRsult = db.GetOutParamValue<string>("nRET");
            db.ClearParam();
            // The string result becomes the method's int result; for example, an nRET of "125"
            // returns 125 as the new bill id.
            return nRsult.ToInt32IfNull();
        }
        
        /// <summary>
        /// 生成单据明细
        /// </summary>
        /// <param name="db"></param>
        /// <param name="cfg"></param>
        /// <param name="erpcfg"></param>
        /// <param name="indexId"></param>
        /// <param name="details"></param>
        /// <param name="billDate"></param>
        /// <returns></returns>
        public override string AddPayDetail(IDataBase db, RaldalinConfig cfg, RaldalinConfigErp erpcfg, int indexId, PayListItemResult details, DateTime billDate)
        {
            // Without a configured receipt account the method returns an error message before
            // touching db, so no parameters are added or left behind.
            if (string.IsNullOrEmpty(erpcfg.AtypeId))
            {
                return "未配置收款科目信息";
            }
            string proc = "Ts_b_InsertBillDetailDraft";
            decimal total = details.money.ToDecimalIfNull();
            // Here nRET is an Int32 output, unlike the string output used for the header.
            db.AddOutParam("nRET", DbType.Int32, 10000);

            db.AddInParam("nTableTAG", 3);  
            db.AddInParam("nID", 0);
            // bill_id ties this row to the header created by AddABillIndex.
            db.AddInParam("bill_id", indexId);
            db.AddInParam("a_id", erpcfg.AtypeId);
            db.AddInParam("p_id", 0);
            db.AddInParam("batchno", "");
            db.AddInParam("quantity", 0);
            db.AddInParam("costprice", 0);
            db.AddInParam("costtotal", 0);
            db.AddInParam("price", 0);
            // total carries the payment amount. Every other price and amount field is sent as 0.
            db.AddInParam("total", total);
            db.AddInParam("discount", 0);
            db.AddInParam("discountprice", 0);
            db.AddInParam("totalmoney", 0);
            db.AddInParam("taxprice", 0);
            db.AddInParam("taxtotal", 0);
            db.AddInParam("taxmoney", 0);
            db.AddInParam("retailprice", 0);
            db.AddInParam("retailtotal", 0);
            db.AddInParam("makedate", "1899-12-30 00:00:00");
            db.AddInParam("validdate", "1899-12-30 00:00:00");
            db.AddInParam("qualitystatus", "");
            db.AddInParam("price_id", 0);
            db.AddInParam("ss_id", 0);
            db.AddInParam("sd_id", 0);
            db.AddInParam("order_id", 0);
            db.AddInParam("location_id", 0);
            db.AddInParam("b_id", 2);
            db.AddInParam("commissionflag", 0);
            db.AddInParam("comment", "");
            db.AddInParam("unitid", 0);
            db.AddInParam("taxrate", 0);
            db.AddInParam("location_id2", 0);
            db.AddInParam("iotag", 0);
            db.AddInParam("invoiceno", "");
            db.AddInParam("invoice", 0);
            db.AddInParam("invoiceTotal", 0);
            db.AddInParam("OrgBillID", 0);
            db.AddInParam("ColorID", 0);
            db.AddInParam("SizeID", 0);
            db.AddInParam("Status", 0);
            db.AddInParam("aoid", 0);
            db.AddInParam("businessType", 0);
            db.AddInParam("jsPrice", 0);
            db.AddInParam("ComeQty", 0);
            db.AddInParam("RowTag", 0);
            db.AddInParam("Memo1", "");
            db.AddInParam("Memo2", "");
            db.AddInParam("Memo3", "");
            db.AddInParam("EditMode", 1);
            db.AddInParam("BatchNoA", "");
            db.AddInParam("BatchNoB", "");
            db.AddInParam("BatchNoC", "");
            db.AddInParam("Sub_Qty", 0);
            // A new GUID is generated on every call, so two detail rows never share a BillGUID.
            string guid = Guid.NewGuid().ToString();
            db.AddInParam("BillGUID", guid);
            db.AddInParam("SuiteFlag", 0);
            db.AddInParam("SuiteLevel", 0);
            db.AddInParam("SuiteParent", null);
            db.AddInParam("Memo4", "");
            db.AddInParam("Memo5", "");
            db.AddInParam("Memo6", "");
            db.AddInParam("Memo7", "");
            db.AddInParam("Memo8", "");
            db.AddInParam("Memo9", "");
            db.AddInParam("Memo10", "");

            db.AddReturnParam();
            db.ExecScalarByProc(proc);
            // The result is read and the parameters are cleared before the check, so a failed call
            // still leaves db empty.
            int nRsult = db.GetOutParamValue<int>("nRET");
            db.ClearParam();
            // Any nRET of 0 or below counts as failure and returns the error text. An empty string
            // means success.
            if (nRsult < 1)
            {
                return "收款单明细失败";
            }
            return "";
        }

        /// <summary>
        /// 插入收款单结算明细
        /// </summary>
        /// <param name="db"></param>
        /// <param name="cfg"></param>
        /// <param name="erpcfg"></param>
        /// <param name="details"></param>
        ///<param name="orderIndexId">收款单单据ID</param>
        /// <returns></returns>
        public override string AddJsDetail(IDataBase db, RaldalinConfig cfg, RaldalinConfigErp erpcfg, PayListItemResult details, int orderIndexId)
        {
            // One procedure call is made per business number. An empty bizNo list makes no calls
            // and returns success.
            string proc = "ts_b_SaveBillCheck";
            foreach (string businessNo in details.bizNo)
            {
                // Each business number is mapped to its ERP order number using the shop id, then
                // looked up with Billtype rather than ABillType.
                string orderCode = OrderImportUtil.getErpNumber(businessNo, cfg.shopID);
                DataTable datatable = ExistsBillByCollection(db, orderCode, Billtype);
                // A missing or empty lookup stops the loop with a message naming the business
                // number. Links already saved for earlier numbers stay in place.
                if (datatable == null || datatable.Rows.Count < 1)
                {
                    return "当前业务单据号'" + businessNo + "'不存在或未过账";
                }
                // Only the first matching row is used. Its billid, jsye, ysmoney and billtype feed
                // the link call.
                int billid= datatable.Rows[0]["billid"].ToInt32IfNull();
                decimal js = datatable.Rows[0]["jsye"].ToDecimalIfNull();
                decimal ys = datatable.Rows[0]["ysmoney"].ToDecimalIfNull();
                int billtype = datatable.Rows[0]["billtype"].ToInt32IfNull();

                db.AddInParam("nC_ID", erpcfg.BTypeId);
                db.AddInParam("nBillID", orderIndexId);
                db.AddInParam("nSaleID", billid);
                db.AddInParam("nBillType", billtype);
                // jsye is passed as dJS and ysmoney as dYe.
                db.AddInParam("dJS", js);
                db.AddInParam("dYe", ys);
                db.AddOutParam("nRet", DbType.Int32, 1000);
                db.AddInParam("MoveFlag", 0);

                db.AddReturnParam();
                db.ExecScalarByProc(proc);
                int vret = db.GetOutParamValue<int>("nRet");
                // Parameters are cleared on every pass so the next business number starts with an
                // empty set, whether this one succeeded or not.
                db.ClearParam();
                // A result below 1 ends the loop and returns a message naming the failing business
                // number.
                if (vret < 1)
                {
                    return "收款单关联业务号为："+businessNo+ "插入失败";
                }

                   
            }
            return "";
        }
    }
}
