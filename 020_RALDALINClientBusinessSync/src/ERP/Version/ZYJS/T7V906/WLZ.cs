/*
 * Builds receivable and payable balance views per trading partner from two stored procedures.
 * GetQM runs TS_K_ArAp for a date range and an optional partner id, and the other methods all
 * build on it. GetWLZListByUser first filters partners in the Clients table, then calls GetQM once
 * for each one. GetWLZListAll instead calls GetQM once and maps every returned row.
 * GetSaleAccountList reads bill detail from ts_K_ArapDetail, drops summary rows, keeps one row per
 * bill code and pages in memory, then calls GetQM for the closing balance. Every query's
 * parameters are added to the shared IDataBase before it executes.
 */
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.LANMENEX;
using RALDALIN.Client.Model.QueryParam;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace RALDALIN.Client.Business.Sync.ERP.Version.ZYJS.T7V906
{
    /// <summary>
    /// 往来账
    /// </summary>
    public class WLZ : Base.WLZ
    {
        /// <summary>
        /// 获取期末往来账汇总数据
        /// </summary>
        /// <param name="db"></param>
        /// <param name="model"></param>
        /// <returns></returns>
        public override DataTable GetQM(IDataBase db, WLZQueryParam model)
        {
            // Only the dates and the partner id are parameters; every other procedure argument is
            // a fixed literal.
            string sql = "exec TS_K_ArAp '000000',1,3,@QMStartTime,@QMEndTime,@QMBTypeId,'','','','',2,0,NULL";
            // The object cast lets ?? substitute an empty string for a null value, so the
            // procedure receives '' instead of NULL for a missing date or partner.
            db.AddInParam("QMStartTime", (object)model.startTime ?? "");
            db.AddInParam("QMEndTime", (object)model.endTime ?? "");
            // GetWLZListAll passes an empty id here and reads one row per partner from the result.
            db.AddInParam("QMBTypeId", (object)model.btypeId ?? "");
            return db.GetDataTable(sql);
        }

        protected override BTypeWLZApiPageResult<BTypeWLZModel> GetWLZListByUser(IDataBase db, BTypeWLZQueryParam model)
        {
            // This default is returned unchanged when model is null or no partner matches: page 1,
            // size 50, no list, total 0.
            BTypeWLZApiPageResult<BTypeWLZModel> result = new BTypeWLZApiPageResult<BTypeWLZModel>()
            {
                list = null,
                pageCount = 0,
                pageIndex = 1,
                pageSize = 50,
                total = 0
            };
            if (model == null)
            {
                return result;
            }
            List<BTypeWLZModel> list = new List<BTypeWLZModel>();
            // Only undeleted rows with no children and a csflag of 0 or 2 are candidates. The
            // optional filters below are appended to this text.
            string sql = $@"select 
                                    b.class_id as BtypeId,
                                    b.serial_number as BUserCode,
                                    b.[name] as BFullName
                                from Clients b where b.deleted=0 and b.child_count=0 and b.csflag in (0,2) ";
            if (!string.IsNullOrWhiteSpace(model.userName))
            {
                sql += @" and b.[name] like @FullName ";
                // Wildcards on both sides make this a substring match. For example, "abc" becomes
                // "%abc%".
                db.AddInParam("FullName", "%" + model.userName + "%");
            }
            if (!string.IsNullOrWhiteSpace(model.userCode))
            {
                sql += @" and b.serial_number like @UserCode ";
                db.AddInParam("UserCode", "%" + model.userCode + "%");
            }
            if (!string.IsNullOrWhiteSpace(model.bTypeIds))
            {
                // The comma-separated ids are split and then joined into the literal text of an IN
                // list.
                var ids = model.bTypeIds.ToStringList(',').ToJoinSqlString();
                sql += $" and b.class_id in({ids}) ";
            }
            var btypeList = db.GetEntityList<BtypeInfo>(sql);
            if (btypeList == null || !btypeList.Any())
                return result;
            foreach (var item in btypeList)
            {
                // Partners without an id are skipped, because GetQM would receive an empty id and
                // query every partner.
                if (string.IsNullOrWhiteSpace(item.BtypeID))
                    continue;
                var modeWLZParam = new WLZQueryParam()
                {
                    btypeId = item.BtypeID,
                    startTime = model.startDate,
                    endTime = model.endDate
                };
                var viewM = new BTypeWLZModel()
                {
                    erpBTypeId = item.BtypeID,
                    userCode = item.BUserCode.ToStringIfNull(""),
                    userName = item.BFullName.ToStringIfNull("")
                };
                // This runs one procedure call per partner, so 40 matching partners mean 40 calls.
                var wlzData = GetQM(db, modeWLZParam);
                // Amounts are filled only when exactly one row comes back. Otherwise the partner
                // is still listed, with its amount fields left unset.
                if (wlzData != null && wlzData.Rows != null && wlzData.Rows.Count == 1)
                {
                    var dr = wlzData.Rows[0];
                    viewM.amountReceivable = dr["EndArTotal"].ToDecimalIfNull();
                    viewM.amountsPayable = dr["EndApTotal"].ToDecimalIfNull();
                    viewM.yReceivable = dr["EndPreArTotal"].ToDecimalIfNull();
                    viewM.yPay = dr["EndPreApTotal"].ToDecimalIfNull();
                    viewM.balance = 0;
                }
                list.Add(viewM);
            }
            // The totals below cover every partner that matched, not just the returned page,
            // because paging happens afterwards in memory.
            result.pageIndex = model.pageIndex;
            result.pageSize = model.pageSize;
            result.arTotal = list.Sum(i => i.amountReceivable);
            result.apTotal = list.Sum(i => i.amountsPayable);
            result.yrTotal = list.Sum(i => i.yReceivable);
            result.ypTotal = list.Sum(i => i.yPay);
            result.balanceTotal = list.Sum(i => i.balance);
            result.total = list.Count;
            result.pageCount = pageHelper.getPageCount(result.total, result.pageSize);
            // For example, pageIndex 2 and pageSize 50 skip 50 items and take the next 50, so
            // items 51–100 are returned.
            result.list = list.Skip((result.pageIndex - 1) * result.pageSize).Take(result.pageSize).ToList();
            return result;
        }

        protected override BTypeWLZApiPageResult<BTypeWLZModel> GetWLZListAll(IDataBase db, BTypeWLZQueryParam model)
        {
            BTypeWLZApiPageResult<BTypeWLZModel> result = new BTypeWLZApiPageResult<BTypeWLZModel>()
            {
                list = null,
                pageCount = 0,
                pageIndex = 1,
                pageSize = 50,
                total = 0
            };
            if (model == null)
            {
                return result;
            }
            List<BTypeWLZModel> list = new List<BTypeWLZModel>();

            var wlzTotalParam = new WLZQueryParam()
            {
                btypeId = "",
                startTime = model.startDate,
                endTime = model.endDate
            };
            // The empty btypeId asks for all partners in a single call, instead of one call per
            // partner as in GetWLZListByUser.
            var arr = GetQM(db, wlzTotalParam);
            // An empty result returns the default page with a null list.
            if (arr == null || arr.Rows == null || arr.Rows.Count == 0)
            {
                return result;
            }
            foreach (DataRow row in arr.Rows)
            {
                // Partner id, code and name come from the procedure's own columns, so no separate
                // Clients query is needed.
                var BtypeInfo = new BTypeWLZModel()
                {
                    erpBTypeId = row["Class_ID"].ToStringIfNull(""),
                    amountReceivable = row["EndArTotal"].ToDecimalIfNull(),
                    amountsPayable = row["EndApTotal"].ToDecimalIfNull(),
                    yReceivable = row["EndPreArTotal"].ToDecimalIfNull(),
                    yPay = row["EndPreApTotal"].ToDecimalIfNull(),
                    balance = 0,
                    userCode = row["Serial_number"].ToString(),
                    userName = row["Name"].ToString()
                };
                list.Add(BtypeInfo);
            }
            result.pageIndex = model.pageIndex;
            result.pageSize = model.pageSize;
            result.arTotal = list.Sum(i => i.amountReceivable);
            result.apTotal = list.Sum(i => i.amountsPayable);
            result.yrTotal = list.Sum(i => i.yReceivable);
            result.ypTotal = list.Sum(i => i.yPay);
            result.balanceTotal = list.Sum(i => i.balance);
            result.total = list.Count;
            result.pageCount = pageHelper.getPageCount(result.total, result.pageSize);
            result.list = list.Skip((result.pageIndex - 1) * result.pageSize).Take(result.pageSize).ToList();
            return result;
        }

        /// <summary>
        /// 销售往来对账单
        /// </summary>
        /// <param name="db"></param>
        /// <param name="model"></param>
        /// <returns></returns>
        public override BTypeWLZByUserApiPageResult<QCTWLZSaleAccountModel> GetSaleAccountList(IDataBase db, WLZQueryParam model)
        {
            BTypeWLZByUserApiPageResult<QCTWLZSaleAccountModel> result = new BTypeWLZByUserApiPageResult<QCTWLZSaleAccountModel>();
            // The parameters are added before the procedure text that refers to them is executed.
            db.AddInParam("StartDate", model.startTime);
            db.AddInParam("EndDate", model.endTime);
            db.AddInParam("BTypeId", model.btypeId);
            string sql = "exec ts_K_ArapDetail 5,@BTypeId,'',0,'','',NULL,@StartDate,@EndDate,2,0";
            var dt = db.GetDataTable(sql);
            List<QCTWLZSaleAccountModel> listData = new List<QCTWLZSaleAccountModel>();
            decimal currentTotal = 0;
            foreach (DataRow dr in dt.Rows)
            {
                string note = dr["note"].ToString();
                // The opening-balance and year-to-date rows are skipped. The current-total row
                // only sets currentMoney, and every other row becomes a bill entry.
                if (note != "期   初" && note != "当年累计")
                {
                    if (note == "当前合计")
                    {
                        result.currentMoney = dr["DebitAmount"].ToDecimalIfNull().ToKeepDecimalPlaces(2);
                    }
                    else
                    {
                        //先取单据对应的数据信息
                        QCTWLZSaleAccountModel m = new QCTWLZSaleAccountModel();
                        m.BillCode = dr["BillNumber"].ToString();
                        m.TotalMoney = (dr["DebitAmount"].ToString()).ToDecimalIfNull();
                        // The running total uses the signed amount before the sign flip below. A
                        // sale of 100 and a return of -30 give 70, while the listed amounts show
                        // 100 and 30.
                        currentTotal += m.TotalMoney;
                        // An empty date gives "". Otherwise the text is parsed with DateTime.Now
                        // passed as the fallback.
                        m.BillDate = string.IsNullOrEmpty(dr["BillDate"].ToString()) ? "" : (dr["BillDate"].ToString()).ToDateTimeIfNull(DateTime.Now).ToString("yyyy-MM-dd");
                        m.JSState = "";
                        // Bill type codes missing from BillTypeName display as "其它".
                        m.billType = BillTypeName.ContainsKey(dr["BillType"].ToString()) ? BillTypeName[dr["BillType"].ToString()] : "其它";
                        // NoCompleteTotal keeps the signed amount, even when TotalMoney is flipped
                        // to positive below.
                        m.NoCompleteTotal = m.TotalMoney;
                        //销售退货金额为负数，需要转为正数
                        if (m.TotalMoney < 0)
                        {
                            m.TotalMoney = m.TotalMoney * -1;
                        }
                        listData.Add(m);
                    }
                }
            }

            var pageData = new List<QCTWLZSaleAccountModel>();
            // GroupBy keeps groups in order of each bill code's first appearance, so each bill is
            // represented by its first detail row.
            foreach (var goup in listData.GroupBy(i => i.BillCode))
            {
                pageData.Add(goup.FirstOrDefault());
            }

            result.pageSize = model.pageSize;
            result.pageIndex = model.pageIndex;
            result.total = pageData.Count;
            result.pageCount = pageHelper.getPageCount(result.total, result.pageSize);
            result.list = pageData.Skip((result.pageIndex - 1) * result.pageSize).Take(result.pageSize).ToList();
            // This replaces the value read from the current-total row with the signed sum of every
            // detail row. The sum is taken before duplicates were collapsed.
            result.currentMoney = currentTotal.ToKeepDecimalPlaces(2);

            // The same query parameters are reused for the closing balance, so its date range and
            // partner match the detail query.
            var dtbalancedata = GetQM(db, model);
            if (dtbalancedata != null)
            {
                if (dtbalancedata.Rows.Count > 0)
                {
                    // Only the first row's QM column is read, rounded to two places.
                    result.noCompleteTotal = dtbalancedata.Rows[0]["QM"].ToDecimalIfNull().ToKeepDecimalPlaces(2);
                    result.balance = 0;
                }
            }
            return result;
        }

        /// <summary>
        /// Maps bill type codes, matched as the string form of the BillType column, to the display
        /// names used in the sales statement.
        /// </summary>
        public readonly Dictionary<string, string> BillTypeName = new Dictionary<string, string>()
        {
            {"10","销售单"},
            {"11","销售退货单"},
            {"15","收款单"},
            {"16","销售结算调价"},
            {"17","销售退货结算调价"},
            {"18","销售退换货单"},
            {"20","采购单"},
            {"21","采购退货单"},
            {"23","付款单"},
            {"24","采购结算调价"},
            {"25","采购退货结算调价"},
            {"28","采购退换货单"},
            {"32","借出转销售单"},
            {"35","借进转采购单"},
            {"61","费用单"},
            {"62","其它收入单"},
            {"64","应收增加"},
            {"65","应收减少"},
            {"66","应付增加"},
            {"67","应付减少"},
            {"80","固定资产购置"},
            {"112","委托代销结算单"},
            {"122","受托代销结算单"},
            {"146","预付款单"},
            {"147","预收款单"}
        };
    }
}
