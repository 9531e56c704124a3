/*
 * Records shop payment records as receipt vouchers in the ERP tables. addABillIndex inserts one
 * Dlyndx header and returns its vchcode, or -1 when the number already exists for this voucher
 * type. That vchcode is then passed as indexId to the methods that write BakDly detail rows, link
 * the receipt to a sale bill through a stored procedure, and copy usedtype '1' rows into FcBakdly
 * when foreign currency is enabled. saleBillIsGathering and clearOrderExistPayInfo look up whether
 * sale bills already carry a gathering. Every statement collects its parameters on the IDataBase
 * instance through AddInParam before running.
 */
using RALDALIN.Client.Business.Sync.ERP.Version.HH.Base;
using RALDALIN.Client.Business.Sync.ERP.Version.HH.V150;
using RALDALIN.Client.Business.Sync.MyDBHelper;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.APIResult;
using System;
using System.Collections.Generic;
using System.Linq;

namespace RALDALIN.Client.Business.Sync.ERP.Version.HHPG.V150
{
    /// <summary>
    /// Overrides the HH V150 receipt-bill steps with SQL for this database.
    /// </summary>
    public class ABill : HH.V150.ABill
    {
        /// <summary>
        /// Declared with new, so it hides the base constant rather than overriding it: methods here
        /// use this value, while code compiled against HH.V150.ABill reads that class's own value.
        /// </summary>
        public new const int VchType = 4;

        /// <summary>
        /// A non-empty result means a Dlyndx header with this number and voucher type already
        /// exists. billType goes through ToInt32IfNullOrEmpty so it is compared as an integer.
        /// </summary>
        public override System.Data.DataTable ExistsBill(IDataBase db, string billCode, string billType)
        {
            db.AddInParam("billcode", billCode);
            db.AddInParam("BillType", billType.ToInt32IfNullOrEmpty());
            var dt = db.GetDataTable("select number from Dlyndx where number=@billcode and VchType=@BillType");
            return dt;
        }

        /// <summary>
        /// Returns the new header's vchcode for the detail methods, or -1 without inserting when
        /// ExistsBill finds the number already used under this class's VchType.
        /// </summary>
        public override int addABillIndex(IDataBase db, RaldalinConfig cfg, RaldalinConfigErp erpcfg, PayListItemResult index, string ErpOrderNo = "")
        {

            #region 字段填充
            string billCode = ErpOrderNo;
            if (string.IsNullOrEmpty(ErpOrderNo))
            {
                // Without an explicit ERP order number, the bill number is derived from payNo and
                // the shop ID.
                billCode = OrderImportUtil.getErpABillNumber(index.payNo, cfg.shopID);
            }
            var exit = ExistsBill(db, billCode, VchType.ToString());
            if (exit != null && exit.Rows.Count > 0)
            {
                return -1;
            }

            // date and comment are double-quoted so they are read as column identifiers.
            string sql = @" INSERT INTO Dlyndx 
	                                                     (	 
	                                                     ""date"",
	                                                     number,
	                                                     VchType,
	                                                     summary,
	                                                     ""comment"",
	                                                     btypeid,
	                                                     etypeid,
	                                                     ktypeid,
	                                                     ktypeid2,
	                                                     ifcheck,
	                                                     checke,
	                                                     period,
	                                                     accounte,
	                                                     inputno,
	                                                     draft,
	                                                     DefDiscount,
	                                                     redword,
	                                                     GatheringDate,
	                                                     Total,
	                                                     YearPeriod,
                                                        VchtypeState
                                                    ) 
                                                    VALUES 
	                                                    (	 
	                                                     @Date,
	                                                     @number,
	                                                     @VchType,
	                                                     @summary,
	                                                     @Comment,
	                                                     @btypeid,
	                                                     @etypeid,
	                                                     @ktypeid,
	                                                     @ktypeid2,
	                                                     @ifcheck,
	                                                     @checke,
	                                                     @Period,
	                                                     @accounte,	
	                                                     @inputno,
	                                                     @draft,
	                                                     @DefDiscount,
	                                                     @redword,
	                                                     @szGatheringDate,
	                                                     @Total,
	                                                     @YearPeriod,@VchtypeState
                                                    )";
            // RETURNING makes the insert yield the generated vchcode, which ExecSQLReturnObj reads
            // back as a single value.
            sql += "RETURNING vchcode;";
            db.AddInParam("Date", index.createTime.ToDateTimeIfNull().ToString("yyyy-MM-dd"));
            db.AddInParam("Number", billCode);
            db.AddInParam("VchType", VchType);
            // The generated text, built with 255 as its second argument, is stored in summary,
            // while the raw payNo goes into comment.
            string comment = ABillImportUtil.GetCommentStr(index, 255);

            // A null createTime falls back to DateTime.Now, so a record without a time is dated
            // today, formatted like 2024-01-31.
            db.AddInParam("Date", index.createTime.ToDateTimeIfNull(DateTime.Now).ToString("yyyy-MM-dd"));
            db.AddInParam("Number", billCode);
            db.AddInParam("VchType", VchType);
            db.AddInParam("VchtypeState", 2);
            db.AddInParam("Summary", comment);
            db.AddInParam("Comment", index.payNo);
            db.AddInParam("btypeid", erpcfg.BTypeId);
            db.AddInParam("etypeid", erpcfg.ETypeId);
            db.AddInParam("ktypeid", "");
            db.AddInParam("ktypeid2", "");
            db.AddInParam("ifcheck", "");
            db.AddInParam("checke", "");
            db.AddInParam("Period", 0);
            db.AddInParam("accounte", "");
            // inputno is filled with the same employee ID as etypeid.
            db.AddInParam("inputno", erpcfg.ETypeId);
            db.AddInParam("draft", 1);
            db.AddInParam("DefDiscount", 0);
            db.AddInParam("redword", "F");
            db.AddInParam("szGatheringDate", "");
            // A null amount becomes 0, so the header is still inserted with Total 0.
            decimal money = index.money.ToDecimalIfNull(decimal.Zero);
            db.AddInParam("Total", money);
            db.AddInParam("YearPeriod", 1);
            // The converted vchcode is what callers pass as indexId to addPayDetail,
            // addYsPayDetail, addSaleBillGathering and addFcBakdly.
            var indexId = db.ExecSQLReturnObj(sql).ToInt32IfNull();

            return indexId;

            #endregion

        }

        /// <summary>
        /// Writes one BakDly row under header indexId with the configured account and the payment
        /// amount. It returns an empty string on success and a message otherwise, so callers check
        /// for empty text rather than a bool.
        /// </summary>
        public override string addPayDetail(IDataBase db, RaldalinConfig cfg, RaldalinConfigErp erpcfg, int indexId, PayListItemResult details,DateTime BillDate)
        {
            //明细科目
            if (string.IsNullOrEmpty(erpcfg.AtypeId))
            {
                // Returning here happens before any parameter is added to db.
                return "未配置收款科目信息";
            }

            string detailSql = @"
                insert into BakDly 
                (vchCode,atypeid,btypeid,etypeId,ktypeid,total,usedtype,Vchtype,unitRate,""date"",""comment"",fctotal,fcrate)
                values(@vchCode,@atypeid,@btypeid,@etypeId,@ktypeid,@total,@usedtype,@Vchtype,@unitRate,@date,@comment,@fctotal,@fcrate);";
            db.AddInParam("vchcode", indexId);
            db.AddInParam("atypeid", erpcfg.AtypeId);
            db.AddInParam("btypeid", erpcfg.BTypeId);
            db.AddInParam("etypeId", erpcfg.ETypeId);
            db.AddInParam("ktypeid", "");
            // total and fctotal get the same amount with fcrate 1, so 12.50 is stored as 12.50 in
            // both columns.
            db.AddInParam("total", details.money.ToDecimalIfNull(0));
            db.AddInParam("fctotal", details.money.ToDecimalIfNull(0));
            db.AddInParam("fcrate", 1);
            // usedtype '1' marks the rows that addFcBakdly later copies into FcBakdly.
            db.AddInParam("usedtype", '1');
            db.AddInParam("Vchtype", VchType);
            db.AddInParam("unitRate", 1);
            db.AddInParam("date", BillDate.ToString("yyyy-MM-dd"));
            db.AddInParam("comment", ABillImportUtil.GetDetailCommentStr(details, 255));
            // A failed insert is reported as a message string, not an exception.
            if (!db.ExecSQL(detailSql))
            {
                return "插入明细失败";
            }
            return "";

        }

        /// <summary>
        /// Takes a comma-separated list of vchcodes, quoted or not, and reports whether any of them
        /// appears in the gathering tables or as a matching sale-bill row in BakDly.
        /// </summary>
        public override bool saleBillIsGathering(IDataBase db, string GatheringVchCode)
        {
            var codeParams = new List<string>();
            // A null argument becomes an empty string, which splits into one empty part that fails
            // to parse.
            foreach (var part in (GatheringVchCode ?? string.Empty).Split(','))
            {
                int code;
                // Whitespace is trimmed, then quotes, then whitespace again, so " ' 7 ' " becomes
                // 7. A part that does not parse, such as abc, is skipped.
                if (int.TryParse(part.Trim().Trim('\'').Trim(), out code))
                {
                    // Suffixing the running count keeps names unique: "'12', 15" yields
                    // @gatheringVchCode0=12 and @gatheringVchCode1=15.
                    var name = "gatheringVchCode" + codeParams.Count;
                    db.AddInParam(name, code);
                    codeParams.Add("@" + name);
                }
            }
            // With no parsed code the IN list would be empty, so the answer is false and no query
            // runs.
            if (codeParams.Count == 0)
            {
                return false;
            }
            // Only the generated parameter names are spliced into the SQL. The same list is reused
            // in all three union branches, while the values travel as parameters.
            string inList = string.Join(",", codeParams);
            string sql = @"
                    select VchCode,GatheringVchCode from BakGathering where VchCode in(" + inList + @")
                    union all 
                    select VchCode,GatheringVchCode from GatheringDly where  VchCode in(" + inList + @")
                    union all 
                    /*销售单草稿单没过账*/
                    select VchCode,0 as  GatheringVchCode
                    from BakDly where  
                    usedtype='2' and Vchtype=11 and atypeid not in ('0000100001','000040000390000')
                    and VchCode in(" + inList + ")";

            var dt = db.GetDataTable(sql);
            return dt != null && dt.Rows.Count > 0;
        }

        /// <summary>
        /// Links receipt indexId to the one sale bill named in details.bizNo through
        /// p_hh_SaveToBakGathering. The empty string is returned both on success and when the link
        /// is skipped because of settlement mode, missing bizNo, or a match count other than one.
        /// </summary>
        public override string addSaleBillGathering(IDataBase db, RaldalinConfig cfg, RaldalinConfigErp erpcfg, int indexId, PayListItemResult details, DateTime BillDate)
        {
            //餐卷不用做收款单
            if (erpcfg.SettlementModes.ToInt32IfNull(0) != 0)
            {
                return "";
            }
            if (details.bizNo == null || details.bizNo.Count == 0)
            {
                return "";
            }
            for (int i = 0, l = details.bizNo.Count; i < l; i++)
            {
                // Each bizNo entry is overwritten in place with its ERP number, so the caller's
                // object keeps the converted values after this call.
                details.bizNo[i] = OrderImportUtil.getErpNumber(details.bizNo[i], cfg.shopID);
            }
            var bizs = getSaleBillIndexId(db, details.bizNo);
            // Zero or several matching sale bills skip the link silently instead of guessing which
            // one to use.
            if (bizs.Count != 1)
            {
                return "";
            }
            var vchCode = bizs[0];
            //收款单算在销售单里
            decimal total = details.money.ToDecimalIfNull();
            // The output parameter must be registered before ExecProc so its value can be read
            // afterwards.
            db.AddOutParam("po_returnvalue", System.Data.DbType.Int32, 22);
            db.AddInParam("p_szbtypeid", erpcfg.BTypeId);
            db.AddInParam("p_nvchcode", vchCode.ToInt32IfNullOrEmpty());
            db.AddInParam("p_ngatheringvchcode", indexId);
            db.AddInParam("p_dtotal", total);
            db.AddInParam("p_ntype", 1);
            db.AddInParam("p_lsfee", 0);
            db.AddInParam("p_dfctotal", total);
            db.AddInParam("p_nfcrate", 1);
            db.AddInParam("p_szfctypeid", "");
            db.AddInParam("p_lsretail", 0);
            db.AddInParam("p_dpendtotal", 0);
            db.AddInParam("p_szworkuniqueid", "");
            db.ExecProc("p_hh_SaveToBakGathering");
            // The output value is read before ClearParam is called.
            var resultCode = db.GetOutParamValue<int>("po_returnvalue");
            db.ClearParam();
            // Only -100 counts as failure: a result of 0 or 1 returns empty, while -100 returns
            // the failure message.
            if (resultCode != -100)
            {
                return "";
            }

            return "按单收款失败";

        }

        /// <summary>
        /// Builds the same kind of BakDly row as addPayDetail, but with a fixed account, usedtype
        /// '2' and no fcrate column. The configured AtypeId must still be present for the insert to
        /// run.
        /// </summary>
        public override string addYsPayDetail(IDataBase db, RaldalinConfig cfg, RaldalinConfigErp erpcfg, int indexId, PayListItemResult details, DateTime BillDate)
        {
            //明细科目
            if (string.IsNullOrEmpty(erpcfg.AtypeId))
            {
                return "未配置收款科目信息";
            }

            string detailSql = @"
                insert into BakDly 
                (vchCode,atypeid,btypeid,etypeId,ktypeid,total,usedtype,Vchtype,unitRate,""date"",""comment"",fctotal)
                values(@vchCode,@atypeid,@btypeid,@etypeId,@ktypeid,@total,@usedtype,@Vchtype,@unitRate,@date,@comment,@fctotal);";
            db.AddInParam("vchcode", indexId);
            var atypeId = "0000200005";//应付账款
            db.AddInParam("atypeid", atypeId);
            db.AddInParam("btypeid", erpcfg.BTypeId);
            db.AddInParam("etypeId", erpcfg.ETypeId);
            db.AddInParam("ktypeid", "");
            db.AddInParam("total", details.money.ToDecimalIfNull(0));
            // usedtype '2' rows fall outside addFcBakdly's usedtype '1' filter, so they are not
            // copied into FcBakdly.
            db.AddInParam("usedtype", '2');
            db.AddInParam("Vchtype", VchType);
            db.AddInParam("unitRate", 1);
            db.AddInParam("date", BillDate.ToString("yyyy-MM-dd"));
            db.AddInParam("fctotal", details.money.ToDecimalIfNull(0));
            db.AddInParam("comment", ABillImportUtil.GetDetailCommentStr(details, 255));

            if (!db.ExecSQL(detailSql))
            {
                return "插入明细失败";
            }
            return "";

        }

        /// <summary>
        /// When syscon has no active row for foreign-currency accounting, returns empty and writes
        /// nothing. Otherwise copies every usedtype '1' BakDly row of voucher indexId and type
        /// vchType into FcBakdly.
        /// </summary>
        public override string addFcBakdly(IDataBase db, RaldalinConfig cfg, int indexId, string vchType)
        {
            string foreignCurrencyEnabledSQL = "select * from syscon where NAME = '启用外币核算' and stats = 1";
            var sysconRow = db.GetDataRow(foreignCurrencyEnabledSQL);

            if (sysconRow == null)
            {
                return "";
            }
            // indexId is an int formatted straight into the text, while vchType is bound as a
            // parameter.
            string sql = string.Format(@"
                    insert into FcBakdly (
                    vchcode,atypeid,ptypeid,qty,price,total,discountprice,discounttotal,vchtype,""date"",usedtype,
                    taxprice,taxtotal,tax_total,tax,assprice,assdiscountprice,retailprice,
                    costprice,costtotal,feetotal,inprice,intotal,InvoceTotal,fctypeid,fcrate,dlyorder
                    )
                    select 
                    vchcode,atypeid,ptypeid,qty,price,total,discountprice,discounttotal,vchtype,""date"",usedtype,
                    taxprice,taxtotal,tax_total,tax,assprice,assdiscountprice,retailprice,
                    costprice,costtotal,feetotal,inprice,intotal,InvoceTotal,fctypeid,fcrate,dlyorder
                    from BakDly  where Vchcode={0} and Vchtype=@vchType and usedtype='1' ", indexId);//后期要用usedtype，所以这边先用单引号括起来
            // The voucher type arrives as a string and is bound as an integer.
            db.AddInParam("vchType", vchType.ToInt32IfNullOrEmpty());
                          if (!db.ExecSQL(sql))
            {
                return "插入外币失败";
            }
            return "";
        }

        /// <summary>
        /// 过滤明细组合明细信息里已存在的支付宝推送信息
        /// </summary>
        /// <param name="pays"></param>
        /// <returns></returns>
        public override List<PayListItemResult> clearOrderExistPayInfo(List<PayListItemResult> pays, RaldalinConfig cfg)
        {
            // Moves each payment whose orders are found in dlyndx without any gathering out of
            // pays and into the returned list, so pays is edited in place. A null or empty input
            // returns an empty list without opening a database.
            var results = new List<PayListItemResult>();
            if (pays == null || pays.Count == 0)
            {
                return results;
            }
            var bizNoCodes = new List<HHBakGatheringInfo>();
            for (int i = 0, l = pays.Count; i < l; i++)
            {
                if (pays[i].bizNo == null)
                {
                    continue;
                }
                // Each original order number is kept as ECOrderNo beside its converted ERP number,
                // so query rows can be matched back to the payments.
                bizNoCodes.AddRange(pays[i].bizNo.Select(x => new HHBakGatheringInfo() { Number = OrderImportUtil.getErpNumber(x, cfg.shopID), ECOrderNo = x }));
            }
            var shopId = cfg.shopID;
            // The connection is taken from the shop ID here, not passed in by the caller.
            var db = MyDBHelper.DataBaseHelper.GetDB(shopId.ToString());
            var numberParams = new List<string>();
            // Distinct binds each ERP number once: orders A, A, B yield @bizNumber0 and
            // @bizNumber1.
            foreach (var number in bizNoCodes.Select(i => i.Number).Distinct())
            {
                var name = "bizNumber" + numberParams.Count;
                db.AddInParam(name, number);
                numberParams.Add("@" + name);
            }
            // With no numbers, IN (NULL) matches no row, yet the statement stays valid.
            string numberList = numberParams.Count == 0 ? "NULL" : string.Join(",", numberParams);
            // Draft sale bills that pass the BakDly filter report their own vchcode as
            // GatheringVchCode. Posted bills (draft=2) report the BakGathering or GatheringDly
            // code, or 0 through COALESCE when no gathering row joins.
            string sql = @"
                    select b.number,b.vchcode as GatheringVchCode 
                    from dlyndx b
                    inner join BakDly a on b.Vchcode=a.Vchcode and a.usedtype='2' and a.Vchtype=11 and a.atypeid not in ('0000100001','000040000390000')
                    where b.Number in (" + numberList + @") and b.draft=1
                    union all 
                    select b.number,COALESCE(a.GatheringVchCode,0) 
                    from  dlyndx b
                    left join  BakGathering a on a.vchcode=b.Vchcode and b.vchtype=11
                    where b.Number in (" + numberList + @") and b.vchtype=11 and b.draft=2
                    union all 
                    select b.number,COALESCE(a.GatheringVchCode,0) 
                    from  dlyndx b
                    left join  GatheringDly a on a.vchcode=b.Vchcode and b.vchtype=11
                    where b.Number in (" + numberList + @") and b.draft=2
                    ";
            var bills = db.GetEntityList<HHBakGatheringInfo>(sql);
            if (bills == null || bills.Count == 0)
            {
                return results;
            }
            bills.ForEach(i =>
            {
                // Find takes the first entry with that number, so when two orders map to the same
                // ERP number, the first one's ECOrderNo is used.
                var iinfo = bizNoCodes.Find(j => j.Number == i.Number);
                i.ECOrderNo = iinfo?.ECOrderNo;
            });
            // Walking backwards keeps RemoveAt from shifting entries not yet visited. As a result,
            // the returned list is in reverse order of pays.
            for (int i = pays.Count - 1; i > -1; i--)
            {
                var exitOrders = bills.FindAll(x => pays[i].bizNo != null && pays[i].bizNo.Contains(x.ECOrderNo));
                // Unposted drafts come back with their own vchcode, which is positive, so a record
                // is moved only when none of its bills has a gathering code above 0.
                if (exitOrders.Count > 0 && !exitOrders.Any(x => x.GatheringVchCode > 0))
                {
                    results.Add(pays[i]);
                    pays.RemoveAt(i);
                }
            }
            return results;
        }

    }
}
