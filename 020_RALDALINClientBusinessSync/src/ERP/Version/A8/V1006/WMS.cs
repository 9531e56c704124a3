/*
 * Writes the detail rows of a receipt bill and links the receipt to goods bills. The ERP account
 * list is loaded first, and each payment is turned into a TBType_Gathering row matched by account
 * code. All rows are inserted through one structured-parameter procedure call. If bill numbers are
 * given, the old draft completion rows of the receipt are deleted. The matching posted, non-red
 * bills are then loaded, and a draft completion record is inserted per bill from the running
 * payment total.
 */
using System;
using System.Linq;
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using System.Data.SqlClient;
using System.Data;
using RALDALIN.Client.Model.APIParam;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Business.Sync.CustomEx;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Business.Sync.Utils;
using System.Data.SqlTypes;

namespace RALDALIN.Client.Business.Sync.ERP.Version.A8.V1006
{
    public class WMS : V993.WMS
    {
        /// <summary>
        /// 添加收款单明细
        /// </summary>
        /// <param name="db"></param>
        /// <param name="indexId"></param>
        /// <param name="shopId"></param>
        /// <param name="param"></param>
        public override void AddPayBillDetail(IDataBase db, int indexId, int shopId, ParamPayBill param)
        {
            // A null or empty payment list throws code -2 before anything is written.
            if (param.paymentList == null || param.paymentList.Count < 1)
            {
                throw new WMSException(-2, "无收款明细信息");
            } 
            db.AddInParam("chvQueryType", "bank");
            db.AddInParam("pretype", "ar");
            db.AddInParam("billtype", "4");
            db.AddInParam("chvPOS", "");
            db.AddInParam("chvMode", "usercode");
            db.AddInParam("intPageNo", 1);
            // Only page 1 with size 50 is requested, and an account missing from the returned rows
            // makes the per-payment lookup below throw.
            db.AddInParam("intPageSize", 50);
            db.AddInParam("chrRowsReturn", "");
            db.AddInParam("chvOperatorID", param.raldalinConfigErp.ETypeId);
            db.AddInParam("cid", 1);
            db.AddInParam("stypeid", param.raldalinConfigErp.EtypeInfo.StypeId);
            db.AddInParam("denominated", param.raldalinConfigErp.BTypeId);
            db.AddInOutParam("intRowCount", DbType.Int32, 10, 0);
            db.AddInParam("orderby", "");
            //获取收款账户信息
            var dtAccountInfos = db.GetDataTableByProc("Web_SearchMoreACarpa");
            if (dtAccountInfos == null || dtAccountInfos.Rows.Count == 0)
                throw new WMSException(-1, "获取ERP收款账号错误");
     
           
            // Declaring a variable of the table type and selecting from it yields an empty
            // DataTable with that type's column layout, so NewRow has the columns the structured
            // parameter expects.
            string detailSql = "declare @p1 dbo.TBType_Gathering; select * from @p1";
            var dtGatheringDetail = db.GetDataTable(detailSql);
            DataRow rowAccountInfo = null;
            DataRow rowDetail = null;
            // ShowOrder numbers the payments from 1 in list order.
            int showIndex = 1;
            decimal totalMoney = 0; 
            foreach (var item in param.paymentList)
            {
                rowDetail = dtGatheringDetail.NewRow();
                rowDetail["BillNumberId"] = indexId;

                // The account is found by UserCode equal to the payment's atypeNo. A missing row
                // or a null nId throws -1 naming that code.
                rowAccountInfo = dtAccountInfos.Select("UserCode='" + item.atypeNo + "'").FirstOrDefault();
                if (rowAccountInfo == null || rowAccountInfo["nId"].IsNull())
                    throw new WMSException(-1, $"[{item.atypeNo}]收款账号错误");

                rowDetail["AtypeId"] = rowAccountInfo["nId"];
                rowDetail["Total"] = item.money;
                rowDetail["Comment"] = string.Empty;
                rowDetail["STypeID"] = param.raldalinConfigErp.EtypeInfo.StypeId;
                rowDetail["vipcardid"] = "-1"; //会员卡 donnot modify
                rowDetail["ntotal"] = item.money;
                rowDetail["RelevanceBillId"] = "0";
                rowDetail["ShowOrder"] = showIndex;
                rowDetail["brandartypeid"] = string.Empty;
                rowDetail["preferencemoney"] = "0"; //优惠金额  donnot modify
                rowDetail["npreferencemoney"] = "0"; //优惠金额  donnot modify
                rowDetail["contractid"] = string.Empty;
                dtGatheringDetail.Rows.Add(rowDetail);

                // totalMoney is the sum of all payments, so 100 and 50 give 150. The bill linking
                // below spends it down.
                totalMoney += item.money.ToDecimalIfNull(0);
                showIndex++;
            }

            db.AddInParam("details", SqlDbType.Structured, "TBType_Gathering", dtGatheringDetail);
            db.ExecProc("Gp_InsertGatheringBillDT");


             #region 关联到款单
            // Without bill numbers, the receipt keeps its details and is not linked to any goods
            // bill.
            if (param.ERPBillNos == null || param.ERPBillNos.Count==0)
                   return;

            // Existing draft completion rows of this receipt are deleted first, so running this
            // again does not duplicate the links.
            db.ExecSQL($"Delete From CompleteTotal Where MoneyBillID={indexId} And Draft=1");


//获取单据信息
           string strSql2 = "select * from BillIndex where draft=0 and RedWord=0 and BillCode in (" + RaldalinTableParamHelper.getDefaultInSql() + ")";

            // The bill codes go into the helper's parameter table that the IN clause reads, so
            // they must be added before the query runs. The result reuses dtAccountInfos.
            RaldalinTableParamHelper.addRaldalinParamTable(db, param.ERPBillNos.Select(p => p.erpBillNo).ToList());
           dtAccountInfos = db.GetDataTable(strSql2);
            if (dtAccountInfos == null || dtAccountInfos.Rows.Count == 0)
                return;

             
            // isSelect starts at 1 and is never reset, so once one bill is marked 0, every later
            // bill is marked 0 as well.
            int isSelect = 1; 

            var isOverPay = false;
            decimal nunCompleteTotal = 0; 
            // Bills missing from the query result, or for which GetBalanceQurey returns null, are
            // skipped without using up totalMoney.
            foreach (var item in param.ERPBillNos)
            {
                rowAccountInfo = dtAccountInfos.Select("BillCode='" + item.erpBillNo + "'").FirstOrDefault();
                if (rowAccountInfo == null)
                    continue;
                //【支付宝直接收款-货单合并后，部分订单未能回写】 货单或支付单合并后无法单笔生成关联
                rowAccountInfo = GetBalanceQurey(db, rowAccountInfo, param.raldalinConfigErp);
                if (rowAccountInfo == null)
                    continue;

                //2,5取货单RowId和收款单RowId
                db.AddInParam("intGoodsNumberId", rowAccountInfo["BillNumberId"]);
                db.AddInParam("intMoneyNumberId", indexId);
                db.AddInParam("intGoodsDetailId", 0);
                //1笔完成
                {
                    // A positive payment money is allocated as given, and a mismatch with the
                    // bill's open amount marks the link unselected. Otherwise the bill's open
                    // amount is allocated from the running total. Example: total 150 with open
                    // amounts 100 and 80 allocates 100, then 80 drives the total to -30, so 50 is
                    // allocated, the overpay flag is set and the loop stops.
                    if (item.money.ToDecimalIfNull(0) > 0)
                    {
                        nunCompleteTotal = item.money.ToDecimalIfNull(0);
                        totalMoney -= nunCompleteTotal;
                        if (nunCompleteTotal != rowAccountInfo["nunCompleteTotal"].ToDecimalIfNull(0))
                            isSelect = 0;
                    }
                    else
                    {
                        nunCompleteTotal = rowAccountInfo["nunCompleteTotal"].ToDecimalIfNull(0);
                        totalMoney -= nunCompleteTotal;
                        if (totalMoney < 0)
                        {
                            nunCompleteTotal = nunCompleteTotal - Math.Abs(totalMoney);
                            isSelect = 0;
                            isOverPay = true;
                        }
                    }
                }
                    // The same allocated amount goes into both completion total parameters.
                    db.AddInParam("decCompleteTotal", nunCompleteTotal);
                    db.AddInParam("decNCompleteTotal", nunCompleteTotal);
                    db.AddInParam("IsSelect", isSelect);
                    db.AddInParam("GoodsBillType", rowAccountInfo["BillType"]);
                    db.ExecProc("GP_InsertCompleteTotal_Draft");
                if (isOverPay)
                    break;
                }
              

            return;
            #endregion
        }
    }
}
