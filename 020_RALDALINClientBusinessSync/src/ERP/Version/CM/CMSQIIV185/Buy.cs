/*
 * Overrides addBuyIndex to write one purchase bill header row into DlyNdx. The bill number is
 * either passed in or built from the buy ID and shop ID. It is then checked with ExistsBill so the
 * same number is not inserted twice, and a hit returns "-1" without writing. Otherwise the header
 * is filled from the order index and the ERP config and inserted as a draft. The new row's
 * identity and the bill number come back in the result.
 */
using RALDALIN.Client.Business.Sync.ERP.Version.CM.Base;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.APIResult;
using RALDALIN.Client.Model.RALDALINClientResult;
using System;
using System.Data;
using RALDALIN.Client.Infrastructure.Extension;
using System.Transactions;
using RALDALIN.Client.Business.Sync.ERP.Version.CM.CMSQIIV180;

namespace RALDALIN.Client.Business.Sync.ERP.Version.CM.CMSQIIV185
{
    public class Buy : CMSQIIV180.Buy
    {
        /// <summary>
        /// 添加订单主表
        /// </summary>
        public override AddErpBuyBillResult addBuyIndex(IDataBase db, RaldalinConfig cfg, RaldalinConfigErp erpcfg, BuyIndexResult index, string ErpOrderNo = "")
        {
            // On success both erpBillId and erpBillNo are set. On the duplicate path only
            // erpBillId is set.
            AddErpBuyBillResult result = new AddErpBuyBillResult();
            string _orderNo = ErpOrderNo;
            #region 获取单号
            // A null or empty ErpOrderNo means the caller has no number yet, so one is derived
            // from index.buyID and cfg.shopID. A given number is used as is.
            if (string.IsNullOrEmpty(_orderNo))
            {
                _orderNo = OrderImportUtil.getBuyNumber(index.buyID, cfg.shopID);
            }

            // Any row found for this number and buyBillType means the bill already exists. The
            // method then returns the sentinel "-1" and skips the insert. A null table counts as
            // not existing.
            DataTable dt = ExistsBill(db, _orderNo, buyBillType);
            if (dt != null && dt.Rows.Count != 0)
            {
                result.erpBillId = "-1";
                return result;
            }
            #endregion
            // The column list and the VALUES list must stay in the same order, and each @name
            // needs a matching AddInParam below, or the insert fails.
            string sSql = @"INSERT INTO [DlyNdx] 
	                                                                 (	 
	                                                                 [Date],
	                                                                 [number],
	                                                                 [VchType],
	                                                                 [summary], 
	                                                                 [btypeid],
	                                                                 [etypeid],
	                                                                 [ktypeid],
	                                                                 [ktypeid2],
	                                                                 [ifcheck],
	                                                                 [period],
	                                                                 [inputno],
	                                                                 [draft],
	                                                                 [redword],
                                                                     [redold],
	                                                                 [GatheringDate],
	                                                                 [projectid],
	                                                                 [ETypeID2],
	                                                                 [sourcevchcode],
	                                                                 [sourcevchtype],
	                                                                 [BillTotal],
	                                                                 [Total],
	                                                                 [Acc],
	                                                                 [UserDefined01],
	                                                                 [UserDefined02],
	                                                                 [UserDefined03],
	                                                                 [AuditLeveal],
	                                                                 [BTypeID2],
                                                                     [DifAtype],
                                                                     [settlebtypeid]
                                                                ) 
 
                                                                VALUES 
	                                                                (	 
	                                                                 @Date,
	                                                                 @number,
	                                                                 @VchType,
	                                                                 @summary,
	                                                           
	                                                                 @btypeid,
	                                                                 @etypeid,
	                                                                 @ktypeid,
	                                                                 @ktypeid2,
	                                                                 @ifcheck,
	                                                                 
	                                                                 @Period,
	                                                                 
	                                                                 @inputno,
	                                                                 @draft,
	                                                                 @redword,@redold,
	                                                                  
	                                                                 @GatheringDate,
	                                                                 @projectid, @ETypeID2,
	                                                                 
	                                                                 
	                                                                 @SourceVchcode,
	                                                                 @SourceVchtype,
	                                                                 @BillTotal,
	                                                                 @Total,
	                                                                 @Acc,
	                                                                 @UserDefined01,
	                                                                 @UserDefined02,
	                                                                 @UserDefined03,
	                                                                 @AuditLeveal,
	                                                                 @BTypeID2,
                                                                     @DifAtype,
                                                                     @settlebtypeid
                                                                );";
            // Because this SELECT is appended, the one ExecSQLReturnObj call both runs the insert
            // and returns the new row's identity as its scalar result.
            sSql += "select @@IDENTITY;" ;

            // The period comes from the inherited getPeriod and is bound to @Period.
            string period = getPeriod();
            //插入默认人员,备注
            string _summary = "供应商信息：" + index.ownerName + "  备注：" + index.memo;
            // A missing createTime falls back to the current time. Only the date part is sent, as
            // a yyyy-MM-dd string.
            db.AddInParam("Date", index.createTime.ToDateTimeIfNull(DateTime.Now).ToString("yyyy-MM-dd"));
            db.AddInParam("Number", _orderNo);
            db.AddInParam("VchType", buyBillType);
            db.AddInParam("Summary", _summary);

            db.AddInParam("btypeid", erpcfg.BTypeId);
            db.AddInParam("etypeid", erpcfg.ETypeId);
            db.AddInParam("ktypeid", erpcfg.KTypeId);
            db.AddInParam("ktypeid2", "");
            db.AddInParam("Period", period);
            db.AddInParam("inputno", erpcfg.EtypeInfo?.EFullName);
            // The header is stored with draft = 1. redword and RedOld are both "F".
            db.AddInParam("draft", 1);
            db.AddInParam("redword", "F");
            db.AddInParam("RedOld", "F");	//全新单据将redold默认为F

            // Null amounts count as 0. Total adds the cut-off back, so finalFee 100 with
            // cutOffMoney 5 gives Total 105.
            decimal cutOffMoney = index.cutOffMoney.ToDecimalIfNull(0);
            decimal total = index.finalFee.ToDecimalIfNull(0) + cutOffMoney;

            db.AddInParam("Total", total);
            db.AddInParam("ifcheck", "");   //审核人
            db.AddInParam("DifAtype", "0"); //进货性质 
            db.AddInParam("GatheringDate", "");
            db.AddInParam("Projectid", "");
            db.AddInParam("ETypeID2", "");
            db.AddInParam("SourceVchcode", 0);
            db.AddInParam("SourceVchtype", 0);
            // BillTotal gets index.finalFee as is, without ToDecimalIfNull. In the example above
            // it is 100 while Total is 105.
            db.AddInParam("BillTotal", index.finalFee);
            db.AddInParam("UserDefined01", "");
            db.AddInParam("UserDefined02", "");
            // UserDefined03 repeats the bill number that is also stored in number.
            db.AddInParam("UserDefined03", _orderNo);
            db.AddInParam("AuditLeveal", 0);
            db.AddInParam("BTypeID2", "");
            db.AddInParam("Acc", 1);
            // The settlement unit is set to the same configured BTypeId as btypeid.
            db.AddInParam("settlebtypeid",erpcfg.BTypeId);
         
            object str2 = db.ExecSQLReturnObj(sSql);
            // The returned identity goes through ToInt32IfNull with 0 as fallback, then to a
            // string. erpBillNo echoes the number that was used.
            result.erpBillId = str2.ToInt32IfNull(0).ToString();
            result.erpBillNo = _orderNo;

            return result;
        }
    }
}
