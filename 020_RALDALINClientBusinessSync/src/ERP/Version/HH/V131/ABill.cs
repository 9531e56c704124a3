/*
 * Inserts one payment detail row into BakDly for a bill, and otherwise keeps everything the V130
 * ABill class provides. The method reports its outcome as a string: empty on success, or a Chinese
 * message naming the failure.
 */
using System;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.APIResult;
using RALDALIN.Client.Model.Common;
using RALDALIN.Client.Model.QueryParam;
using RALDALIN.Client.Model.LANMENEX;

namespace RALDALIN.Client.Business.Sync.ERP.Version.HH.V131
{
    public class ABill : V130.ABill
    {
        /// <summary>
        /// 新增明细报表
        /// </summary>
        /// <param name="db"></param>
        /// <param name="cfg"></param>
        /// <param name="erpcfg"></param>
        /// <param name="indexId"></param>
        /// <param name="details"></param>
        /// <param name="BillDate"></param>
        /// <returns></returns>
        public override string addPayDetail(IDataBase db, RaldalinConfig cfg, RaldalinConfigErp erpcfg, int indexId, PayListItemResult details, DateTime BillDate)
        {
            // If AtypeId is missing, the method returns before any parameter is added to db, so
            // nothing is queued and no SQL runs.
            if (String.IsNullOrEmpty(erpcfg.AtypeId))
            {
                return "未配置收款科目信息";
            }

            string result = @"
                insert into BakDly 
                (vchCode,atypeid,btypeid,etypeId,ktypeid,total,usedtype,Vchtype,unitRate,[date],[comment],fctotal,fcrate)
                values(@vchCode,@atypeid,@btypeid,@etypeId,@ktypeid,@total,@usedtype,@Vchtype,@unitRate,@date,@comment,@fctotal,@fcrate);";
            db.AddInParam("vchcode", indexId);
            db.AddInParam("atypeid", erpcfg.AtypeId);
            db.AddInParam("btypeid", erpcfg.BTypeId);
            db.AddInParam("etypeId", erpcfg.ETypeId);
            db.AddInParam("ktypeid", "");
            db.AddInParam("total", details.money);
            // The amount fills both total and fctotal, with fcrate fixed at 1, so the two columns
            // always match; a money value of 120.50 writes 120.50 to each.
            db.AddInParam("fctotal", details.money);
            db.AddInParam("fcrate", 1);
            db.AddInParam("usedtype", 1);
            db.AddInParam("Vchtype", "4");
            db.AddInParam("unitRate", 1);
            // Only the day reaches the database, as a yyyy-MM-dd string, so any time part of
            // BillDate is dropped.
            db.AddInParam("date", BillDate.ToString("yyyy-MM-dd"));
            // The detail text is built by GetDetailCommentStr, with 255 passed as its second
            // argument.
            db.AddInParam("comment", ABillImportUtil.GetDetailCommentStr(details, 255));
            // If ExecSQL reports false, the method returns a failure message instead of the empty
            // success string.
            if (!db.ExecSQL(result))
            {
                return "插入明细失败";
            }
            return "";
        }


    }
}
