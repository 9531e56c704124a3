/*
 * Reads end-of-period receivable and payable balances by running a report procedure through GetQM,
 * and turns them into paged API results with column totals. GetWLZListByUser first selects
 * matching units from Clients and then calls GetQM once per unit. GetWLZListAll calls GetQM once
 * with an empty unit id and maps every row it returns. GetSaleAccountList runs a second procedure
 * for one unit's bills and maps type codes to names through BillTypeName. It then drops repeated
 * bill codes and calls GetQM for the closing balances.
 */
using System;
using System.Collections.Generic;
using RALDALIN.Client.Model.LANMENEX;
using System.Data;
using RALDALIN.Client.Business.Sync.ERP.Interface;
using System.Linq;
using RALDALIN.Client.Model;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model.QueryParam;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.Extension;

namespace RALDALIN.Client.Business.Sync.ERP.Version.ZYJS.Base
{
    public class WLZ : IWLZ
    {
        /// <summary>
        /// 销往来-期末
        /// </summary>
        /// <returns></returns>
        public virtual DataTable GetQM(IDataBase db, WLZQueryParam model)
        {
            // Only the start time, end time and unit id vary between calls; the other procedure
            // arguments are fixed literals. Values are interpolated into strings, so a null
            // property is sent as an empty string, the same as an explicit empty id.
            string sql = "exec TS_X_RepClientArAp '000000',1,1,1,@QMStartTime,@QMEndTime,@QMBTypeId,NULL,NULL,1,NULL";
            db.AddInParam("QMStartTime", $"{model.startTime}");
            db.AddInParam("QMEndTime", $"{model.endTime}");
            db.AddInParam("QMBTypeId", $"{model.btypeId}");
            return db.GetDataTable(sql);
        }
        /// <summary>
        /// One Clients query selects units that are not deleted, have a child_count of 0, and have
        /// a csflag of 0 or 2. GetQM then runs once for every matching unit, including units
        /// outside the requested page.
        /// </summary>
        protected override BTypeWLZApiPageResult<BTypeWLZModel> GetWLZListByUser(IDataBase db, BTypeWLZQueryParam model)
        {
            // This default is what a null model or an empty unit list returns: a null list, page
            // 1, size 50 and zero totals.
            var apiPageResult = new BTypeWLZApiPageResult<BTypeWLZModel>
            {
                list = null,
                pageCount = 0,
                pageIndex = 1,
                pageSize = 50,
                total = 0,
            };
            if (model == null)
                return apiPageResult;
            var list = new List<BTypeWLZModel>();
            //销往来（针对业务员）
            //获取往来单位列表
            string sql = @"select 
                                    b.class_id as BtypeId,
                                    b.serial_number as BUserCode,
                                    b.[name] as BFullName
                                from Clients b where b.deleted=0 and b.child_count=0 and b.csflag in (0,2) ";
            // Name and code filters are substring matches, so userCode "01" becomes the pattern
            // %01%; a blank value adds no filter.
            if (!string.IsNullOrWhiteSpace(model.userName))
            {
                sql += " and b.[name] like @FullName ";
                db.AddInParam("FullName", $"%{model.userName}%");
            }

            if (!string.IsNullOrWhiteSpace(model.userCode))
            {
                sql += " and b.serial_number like @UserCode ";
                db.AddInParam("UserCode", $"%{model.userCode}%");
            }

            // Each id gets its own parameter instead of being spliced into the SQL text. For
            // bTypeIds "A,B" this adds @BTypeId0 and @BTypeId1 and appends " and b.class_id
            // in(@BTypeId0,@BTypeId1) ".
            if (!string.IsNullOrWhiteSpace(model.bTypeIds))
            {
                var paramNames = new List<string>();
                int index = 0;
                foreach (var id in model.bTypeIds.ToStringList(','))
                {
                    string paramName = "BTypeId" + index++;
                    db.AddInParam(paramName, id);
                    paramNames.Add("@" + paramName);
                }
                string ids = string.Join(",", paramNames);
                sql += $" and b.class_id in({ids}) ";
            }
            List<BtypeInfo> typeInfoList = db.GetEntityList<BtypeInfo>(sql);
            if (typeInfoList == null || !typeInfoList.Any()) return apiPageResult;
            foreach (var btypeInfo in typeInfoList)
            {
                // A unit without an id is skipped, so it is missing from the list, the totals and
                // the count.
                if (string.IsNullOrWhiteSpace(btypeInfo.BtypeID))
                    continue;
                var eParam = new WLZQueryParam
                {
                    btypeId = btypeInfo.BtypeID,
                    startTime = model.startDate,
                    endTime = model.endDate
                };
                var mods = new BTypeWLZModel
                {
                    erpBTypeId = btypeInfo.BtypeID,
                    userCode = btypeInfo.BUserCode.ToStringIfNull(),
                    userName = btypeInfo.BFullName.ToStringIfNull(),
                };
                // Balances are filled only when the procedure returns exactly one row. With zero
                // rows or several rows, the unit stays in the list with its amounts unset.
                var dt = GetQM(db, eParam);
                if (dt != null && dt.Rows != null && dt.Rows.Count == 1)
                {
                    var row = dt.Rows[0];
                    mods.amountReceivable = row["EndArTotal"].ToDecimalIfNull();
                    mods.amountsPayable = row["EndApTotal"].ToDecimalIfNull();
                    mods.yReceivable = row["EndPreArTotal"].ToDecimalIfNull();
                    mods.yPay = row["EndPreApTotal"].ToDecimalIfNull();
                    mods.balance = 0;
                }
                list.Add(mods);
            }

            // Totals and count cover the whole list, and the page is cut last. For pageIndex 2 and
            // pageSize 50, the list skips 50 items and takes the next 50.
            apiPageResult.pageIndex = model.pageIndex;
            apiPageResult.pageSize = model.pageSize;
            apiPageResult.arTotal = list.Sum(i => i.amountReceivable);
            apiPageResult.apTotal = list.Sum(i => i.amountsPayable);
            apiPageResult.yrTotal = list.Sum(i => i.yReceivable);
            apiPageResult.ypTotal = list.Sum(i => i.yPay);
            apiPageResult.balanceTotal = list.Sum(i => i.balance);
            apiPageResult.total = list.Count;
            apiPageResult.pageCount = pageHelper.getPageCount(apiPageResult.total, apiPageResult.pageSize);
            apiPageResult.list = list.Skip((apiPageResult.pageIndex - 1) * apiPageResult.pageSize)
                .Take(apiPageResult.pageSize).ToList();

            return apiPageResult;
        }
        /// <summary>
        /// This variant makes a single GetQM call and maps each returned row, so the model's name,
        /// code and id filters are not applied.
        /// </summary>
        protected override BTypeWLZApiPageResult<BTypeWLZModel> GetWLZListAll(IDataBase db, BTypeWLZQueryParam model)
        {
            var apiPageResult = new BTypeWLZApiPageResult<BTypeWLZModel>
            {
                list = null,
                pageCount = 0,
                pageIndex = 1,
                pageSize = 50,
                total = 0,
            };
            if (model == null)
                return apiPageResult;
            var list = new List<BTypeWLZModel>();
            var eParam = new WLZQueryParam
            {
                btypeId = "",//为空取全部
                startTime = model.startDate,
                endTime = model.endDate
            };
            var dt = GetQM(db, eParam);
            if (dt == null || dt.Rows == null || dt.Rows.Count == 0)
            {
                return apiPageResult;
            }
            foreach (DataRow row in dt.Rows)
            {
                // Code and name come from ToString on the row values, so a DBNull becomes an empty
                // string; a missing column makes the indexer throw.
                var mods = new BTypeWLZModel
                {
                    erpBTypeId = row["Class_ID"].ToStringIfNull(),
                    amountReceivable = row["EndArTotal"].ToDecimalIfNull(),
                    amountsPayable = row["EndApTotal"].ToDecimalIfNull(),
                    yReceivable = row["EndPreArTotal"].ToDecimalIfNull(),
                    yPay = row["EndPreApTotal"].ToDecimalIfNull(),
                    balance = 0,
                    userCode = row["Serial_number"].ToString(),
                    userName = row["Name"].ToString()
                };
                list.Add(mods);
            }

            apiPageResult.pageIndex = model.pageIndex;
            apiPageResult.pageSize = model.pageSize;
            apiPageResult.arTotal = list.Sum(i => i.amountReceivable);
            apiPageResult.apTotal = list.Sum(i => i.amountsPayable);
            apiPageResult.yrTotal = list.Sum(i => i.yReceivable);
            apiPageResult.ypTotal = list.Sum(i => i.yPay);
            apiPageResult.balanceTotal = list.Sum(i => i.balance);
            apiPageResult.total = list.Count;
            apiPageResult.pageCount = pageHelper.getPageCount(apiPageResult.total, apiPageResult.pageSize);
            apiPageResult.list = list.Skip((apiPageResult.pageIndex - 1) * apiPageResult.pageSize)
                .Take(apiPageResult.pageSize).ToList();
            return apiPageResult;
        }
        /// <summary>
        /// 销售对账单单据类型： 
        /// 10销售单,
        /// 11销售退货,
        /// 15收款单,
        /// 16销售结算调价,
        /// 17销售退货结算调价,
        /// 18销售退换货,
        /// 20采购,
        /// 21采购退货,
        /// 23付款单,
        /// 24采购结算调价,
        /// 25采购退货结算调价,
        /// 28采购退换货,
        /// 32借出转销售单,
        /// 35借进转采购单,
        /// 61费用单,
        /// 62其它收入单,
        /// 64应收增加,
        /// 65应收减少,
        /// 66应付增加,
        /// 67应付减少,
        /// 80固定资产购置,
        /// 112委托代销结算单,
        /// 122受托代销结算单,
        /// 146预付款单,
        /// 147预收款单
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
            {"147","预收款单"},
        };
        /// <summary>
        /// Lists one unit's bills between the two dates from RALDALIN_GetWLZByUser, then adds that
        /// unit's closing balances from GetQM using the same model.
        /// </summary>
        public override BTypeWLZByUserApiPageResult<QCTWLZSaleAccountModel> GetSaleAccountList(IDataBase db, WLZQueryParam model)
        {
            db.AddInParam("StartDate", model.startTime);
            db.AddInParam("EndDate", model.endTime);
            db.AddInParam("BTypeId", model.btypeId);
            var dtSource = db.GetDataTableByProc("RALDALIN_GetWLZByUser");
            var list = new List<QCTWLZSaleAccountModel>();
            QCTWLZSaleAccountModel mods;
            // This is a running sum of the signed amounts over every returned row, including rows
            // whose bill code is dropped later. It is reported as currentMoney.
            decimal totalMoney = 0;
            foreach (DataRow datarow in dtSource.Rows)
            {
                mods = new QCTWLZSaleAccountModel();
                mods.BillCode = datarow["BillNo"].ToString();
                mods.TotalMoney = datarow["ysMoney"].ToString().ToDecimalIfNull(0);
                totalMoney += mods.TotalMoney;
                // An empty date stays empty. Otherwise the value is converted with DateTime.Now
                // passed as the default, then formatted as yyyy-MM-dd.
                mods.BillDate = String.IsNullOrEmpty(datarow["BillDate"].ToString()) ? "" : datarow["BillDate"].ToString().ToDateTimeIfNull(DateTime.Now).ToString("yyyy-MM-dd");
                mods.JSState = "";
                // A code missing from BillTypeName, such as "99", gets the name 其它.
                mods.billType = BillTypeName.ContainsKey(datarow["BillType"].ToString()) ? BillTypeName[datarow["BillType"].ToString()] : "其它";
                // NoCompleteTotal keeps the sign, while TotalMoney is made positive: an amount of
                // -30 gives NoCompleteTotal -30 and TotalMoney 30.
                mods.NoCompleteTotal = mods.TotalMoney;
                if (mods.TotalMoney < 0)
                {
                    mods.TotalMoney = mods.TotalMoney * -1;
                }
                list.Add(mods);
            }
            var entityList = new List<QCTWLZSaleAccountModel>();
            // For each bill code, only the first row in the procedure's order is kept.
            foreach (var groups in list.GroupBy(i => i.BillCode))
            {
                entityList.Add(groups.FirstOrDefault());
            }
            var apiPageResult = new BTypeWLZByUserApiPageResult<QCTWLZSaleAccountModel>();
            // Unlike the two list methods, this result has no defaults: pageSize and pageIndex
            // come straight from the model.
            apiPageResult.pageSize = model.pageSize;
            apiPageResult.pageIndex = model.pageIndex;
            apiPageResult.total = entityList.Count;
            apiPageResult.pageCount = pageHelper.getPageCount(apiPageResult.total, apiPageResult.pageSize);
            apiPageResult.list = entityList.Skip((apiPageResult.pageIndex - 1) * apiPageResult.pageSize)
                .Take(apiPageResult.pageSize).ToList();
            apiPageResult.currentMoney = totalMoney.ToKeepDecimalPlaces(2);
            // Only startTime, endTime and btypeId from the model reach the procedure. The first
            // row's EndArTotal and EndPreArTotal become noCompleteTotal and balance, after passing
            // through ToKeepDecimalPlaces(2).
            var dtMoney = GetQM(db, model);
            if (dtMoney != null && dtMoney.Rows.Count > 0)
            {
                apiPageResult.noCompleteTotal = dtMoney.Rows[0]["EndArTotal"].ToDecimalIfNull().ToKeepDecimalPlaces(2);
                apiPageResult.balance = dtMoney.Rows[0]["EndPreArTotal"].ToDecimalIfNull().ToKeepDecimalPlaces(2);
            }
            return apiPageResult;
        }
    }
}
