/*
 * Overrides two V129 queries of receivable and payable balances per trading unit for the V130
 * layout. GetWLZListByUser looks up units in btype by name, code or id filters and fetches
 * balances from RALDALIN_p_hh_GetBTypeIni2 through GetQM2. It keeps only the balance rows whose
 * unit matched, then sums and pages them in memory. GetWLZListAll takes balances from the
 * inherited GetQM, sums and pages them, and only then looks up codes and names for the units on
 * the returned page. Both return a default empty result when there is nothing to show.
 */
using RALDALIN.Client.Model;
using System;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using System.Data;
using System.Collections.Generic;
using RALDALIN.Client.Model.LANMENEX;
using System.Linq;
using RALDALIN.Client.Infrastructure.Extension;


namespace RALDALIN.Client.Business.Sync.ERP.Version.HH.V130
{
    /// <summary>
    /// 往来账
    /// </summary>
    public class WLZ : V129.WLZ
    {
        protected override BTypeWLZApiPageResult<BTypeWLZModel> GetWLZListByUser(IDataBase db, BTypeWLZQueryParam model)
        {
            // These defaults are returned unchanged on null input or when no unit matches: page 1,
            // size 50, null list.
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

            //获取往来单位信息
             string getBTypeSql = @"select 
                                    btypeid as BtypeId,
                                    busercode as userCode,
                                    bfullname as userName
                                from btype where 1=1 ";

            // Name and code filters are substring matches bound as parameters, e.g. userCode 'C1'
            // matches C10 and AC1.
            if (!string.IsNullOrWhiteSpace(model.userName))
            {
                getBTypeSql += " and bfullname like @FullName ";
                db.AddInParam("FullName", "%" + model.userName + "%");
            }

            if (!string.IsNullOrWhiteSpace(model.userCode))
            {
                getBTypeSql += " and busercode like @UserCode ";
                db.AddInParam("UserCode", "%" + model.userCode + "%");
            }

            string btypeids = string.Empty;
            // btypeids keeps a quoted joined list for the procedure, while the btype query binds
            // each id as its own parameter (@BTypeId0, @BTypeId1 ...); with no ids given, btypeids
            // stays empty.
            if (!string.IsNullOrWhiteSpace(model.bTypeIds))
            {
                btypeids = model.bTypeIds.Replace("'", "''").ToStringList(',').ToJoinSqlString();
                List<string> btypeParamNames = new List<string>();
                int btypeParamIndex = 0;
                foreach (string btypeId in model.bTypeIds.ToStringList(','))
                {
                    string paramName = "BTypeId" + btypeParamIndex++;
                    btypeParamNames.Add("@" + paramName);
                    db.AddInParam(paramName, btypeId);
                }
                getBTypeSql += " and btypeid in(" + string.Join(",", btypeParamNames.ToArray()) + ") ";
            }

            // If no unit passes the filters, the procedure is not called.
            DataTable btypeDt = db.GetDataTable(getBTypeSql);
            if (btypeDt == null || btypeDt.Rows == null || btypeDt.Rows.Count == 0)
            {
                return result;
            }

            // GetQM2 receives only the id list, not the name or code filters, so its rows are
            // matched back against btypeDt below.
            DataTable dtQM2 = GetQM2(db, btypeids);

            foreach (DataRow qm in dtQM2.Rows)
            {
                string btypeid = qm["btypeid"].ToStringIfNull("");

                // This is a linear search per balance row; balance rows whose unit is absent from
                // btypeDt are skipped, and code and name are read from the balance row itself.
                var currentBtype = btypeDt.AsEnumerable().FirstOrDefault(r => r["btypeid"].ToStringIfNull("") == btypeid);

                if (currentBtype != null)
                {
                    list.Add(new BTypeWLZModel()
                    {
                        erpBTypeId = btypeid,
                        userCode = qm["busercode"].ToStringIfNull(""),
                        userName = qm["bfullname"].ToStringIfNull(""),
                        amountReceivable = qm["ArTotal"].ToDecimalIfNull(0),
                        amountsPayable = qm["ApTotal"].ToDecimalIfNull(0),
                        yReceivable = qm["YrTotal"].ToDecimalIfNull(0),
                        yPay = qm["YpTotal"].ToDecimalIfNull(0),
                        balance = null
                    });
                }
            }

            result.pageIndex = model.pageIndex;
            result.pageSize = model.pageSize;
            // Totals cover every matched unit, not just the returned page; balance is always null
            // here, so balanceTotal comes out as 0 under LINQ's nullable Sum.
            result.arTotal = list.Sum(i => i.amountReceivable);
            result.apTotal = list.Sum(i => i.amountsPayable);
            result.yrTotal = list.Sum(i => i.yReceivable);
            result.ypTotal = list.Sum(i => i.yPay);
            result.balanceTotal = list.Sum(i => i.balance);
            result.total = list.Count;
            result.pageCount = pageHelper.getPageCount(result.total, result.pageSize);

            // Paging is done in memory: pageIndex 2 with pageSize 50 skips 50 rows and takes rows
            // 51 to 100.
            result.list = list.Skip((result.pageIndex - 1) * result.pageSize).Take(result.pageSize).ToList();

            return result;
        }

        /// <summary>
        /// 新的启用期初余额算法
        /// </summary>
        /// <param name="db"></param>
        /// <param name="btypeids"></param>
        /// <returns></returns>
        private DataTable GetQM2(IDataBase db, string btypeids)
        {
            // The procedure receives the id list as @btypeids; its other four arguments are fixed
            // literals.
            string sp = "exec RALDALIN_p_hh_GetBTypeIni2 '00000','%','00000',@btypeids,'00000'";
            db.AddInParam("btypeids", btypeids);

            return db.GetDataTable(sp);
        }

        /// <summary>
        /// 获取往来账的列表
        /// </summary>
        /// <param name="db"></param>
        /// <param name="model"></param>
        /// <returns></returns>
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

            // GetQM is inherited and is called with null here; its rows supply the unit id and the
            // four totals.
            DataTable dtQM = GetQM(db, null);

            if (dtQM == null || dtQM.Rows == null || dtQM.Rows.Count == 0)
            {
                return result;
            }

            foreach (DataRow row in dtQM.Rows)
            {
                // Here ToDecimalIfNull is called without a fallback, unlike the by-user path,
                // which passes 0.
                BTypeWLZModel model1 = new BTypeWLZModel()
                {
                    erpBTypeId = row["Btypeid"].ToStringIfNull(""),
                    amountReceivable = row["ArTotal"].ToDecimalIfNull(),
                    amountsPayable = row["ApTotal"].ToDecimalIfNull(),
                    yReceivable = row["YrTotal"].ToDecimalIfNull(),
                    yPay = row["YpTotal"].ToDecimalIfNull(),
                    balance = null
                };

                list.Add(model1);
            }

            result.pageIndex = model.pageIndex;
            result.pageSize = model.pageSize;
            result.arTotal = list.Sum(i => i.amountReceivable);
            result.apTotal = list.Sum(i => i.amountsPayable);
            result.yrTotal = list.Sum(i => i.yReceivable);
            result.ypTotal = list.Sum(i => i.yPay);
            result.balanceTotal = list.Sum(i => i.balance);

            // total and the sums count every row from GetQM, before paging.
            result.total = list.Count;
            result.pageCount = pageHelper.getPageCount(result.total, result.pageSize);
            result.list = list.Skip((result.pageIndex - 1) * result.pageSize).Take(result.pageSize).ToList();

            //获取往来单位信息

            List<string> idlist = result.list.Select(i => i.erpBTypeId).Distinct().ToList();

            // Codes and names are fetched only for units on the current page, with their ids
            // joined into the IN list by ToJoinSqlString.
            string getBTypeSql = @"select 
                                    btypeid as BtypeID,
                                    busercode as BUserCode,
                                    bfullname as BFullName 
                                from btype 
                                where btypeid in (" + idlist.ToJoinSqlString() + ");";
            List<BtypeInfo> btypeList = db.GetDataTable(getBTypeSql).ToEntitiyList<BtypeInfo>();

            // If the lookup finds nothing, the page is returned with userCode and userName left
            // unset.
            if (btypeList == null || !btypeList.Any())
            {
                return result;
            }

            result.list.ForEach(i =>
            {
                // A page entry with no matching btype row keeps its code and name unset; the
                // return only leaves this lambda.
                BtypeInfo BTypeInfo = btypeList.Find(j => j.BtypeID == i.erpBTypeId);

                if (BTypeInfo == null)
                {
                    return;
                }

                i.userCode = BTypeInfo.BUserCode;
                i.userName = BTypeInfo.BFullName;
            });

            return result;
        }



    }
}
