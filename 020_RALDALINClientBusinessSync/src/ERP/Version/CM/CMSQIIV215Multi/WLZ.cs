/*
 * Merges current account ledger results from every child account set into one result. For each
 * entry in db.MultiDbList, the code opens a connection to that account set through
 * RaldalinMultiXMLHelper, runs the CMSQIIV210 query on it, adds the totals and appends the rows
 * into a single result object. In the party ledger list, any exception ends the whole call. The
 * sale account list first resolves the requesting user's ERP btype in each set through
 * getWLZBtypeId, and it skips any set whose lookup or query throws a BusinessException. Both
 * methods need a non-empty MultiDbList that includes a master entry, meaning one with IsMaster
 * greater than 0.
 */
using System;
using System.Collections.Generic;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Business.Sync.MyDBHelper;
using RALDALIN.Client.Business.Sync.CustomEx;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.DataBase.Param;
using RALDALIN.Client.Model.QueryParam;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.LANMENEX;

namespace RALDALIN.Client.Business.Sync.ERP.Version.CM.CMSQIIV215Multi
{
    public class WLZ : CMSQIIV210.WLZ
    {
        /// <summary>
        /// CMSQ系列多账套 获得往来账往来单位列表数据
        /// </summary>
        /// <param name="db"></param>
        /// <param name="model"></param>
        /// <returns></returns>
        protected override BTypeWLZApiPageResult<BTypeWLZModel> GetWLZListByUser(IDataBase db, BTypeWLZQueryParam model)
        {
            // All six totals start at 0 so that each set's values can be added with +=, and the
            // list starts empty so AddRange works from the first set on.
            BTypeWLZApiPageResult<BTypeWLZModel> result = new BTypeWLZApiPageResult<BTypeWLZModel>();
            result.apTotal = 0;
            result.arTotal = 0;
            result.ypTotal = 0;
            result.yrTotal = 0;
            result.total = 0;
            result.balanceTotal = 0;
            result.list = new List<BTypeWLZModel>();

            // A missing or empty list fails at once, before any connection is opened.
            if (db.MultiDbList == null || db.MultiDbList.Count == 0)
            {
                throw new BusinessException("子账套数据为空", -1);
            }

            List<MultiDBInfo> Dbs = db.MultiDbList;
            // The master entry is looked up once, outside the loop; Find returns the first entry
            // whose IsMaster is above 0.
            RaldalinMultiDBInfo masterDBInfo = Dbs.Find(i => i.IsMaster > 0).Copy<RaldalinMultiDBInfo>();
            for (int i = 0; i < Dbs.Count; i++)
            {
                // Two copies of the same entry are made. The RaldalinMultiDBInfo copy opens the
                // child connection, and the MultiDBInfo copy carries that connection as DB and is
                // attached to the master connection's MultiDb.
                RaldalinMultiDBInfo childdbInfo = Dbs[i].Copy<RaldalinMultiDBInfo>();
                MultiDBInfo childdbInfo2 = Dbs[i].Copy<MultiDBInfo>();

                IDataBase mdb = RaldalinMultiXMLHelper.Instance.GetDataBase(masterDBInfo);
                IDataBase cdb = RaldalinMultiXMLHelper.Instance.GetDataBase(childdbInfo);
                childdbInfo2.DB = cdb;
                mdb.MultiDb = childdbInfo2;

                // The base query runs on the child connection cdb, so each pass reads one account
                // set; if two sets report arTotal values of 100 and 50, result.arTotal ends at
                // 150.
                BTypeWLZApiPageResult<BTypeWLZModel> list = base.GetWLZListByUser(cdb, model);

                // A null result from a set adds nothing, and a null row list still lets that set's
                // totals count.
                if (list != null)
                {
                    result.apTotal += list.apTotal;
                    result.arTotal += list.arTotal;
                    result.ypTotal += list.ypTotal;
                    result.yrTotal += list.yrTotal;
                    result.total += list.total;
                    result.balanceTotal = result.balanceTotal + list.balanceTotal;
                    if (list.list != null)
                    {
                        // Rows are appended in MultiDbList order with no merging, so a party
                        // present in two sets appears twice and total is the sum across the sets.
                        result.list.AddRange(list.list);
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// CMSQ系列多账套 获得销货单往来账往来单位列表数据
        /// </summary>
        /// <param name="db"></param>
        /// <param name="model"></param>
        /// <returns></returns>
        public override BTypeWLZByUserApiPageResult<QCTWLZSaleAccountModel> GetSaleAccountListRENMETRA(IDataBase db, WLZQueryParam model)
        {
            // Totals start at 0 and are filled in by getChildDBSaleAccountListRENMETRA, which adds
            // into the same result object.
            BTypeWLZByUserApiPageResult<QCTWLZSaleAccountModel> result = new BTypeWLZByUserApiPageResult<QCTWLZSaleAccountModel>();
            result.list = new List<QCTWLZSaleAccountModel>();
            result.balance = 0;
            result.total = 0;
            result.noCompleteTotal = 0;

            if (db.MultiDbList == null || db.MultiDbList.Count == 0)
            {
                throw new BusinessException("子账套数据为空", -1);
            }

            List<MultiDBInfo> Dbs = db.MultiDbList;
            RaldalinMultiDBInfo masterDBInfo = Dbs.Find(i => i.IsMaster > 0).Copy<RaldalinMultiDBInfo>();
            // Every entry is processed, the master included, and a set whose lookup fails is
            // skipped inside the helper instead of ending the loop.
            for (int i = 0; i < Dbs.Count; i++)
            {
                getChildDBSaleAccountListRENMETRA(Dbs[i], masterDBInfo, model, result);
            }
            return result;
        }


        /// <summary>
        /// 获取WLZModel.btypeId and WLZModel.ParID
        /// </summary>
        /// <param name="db"></param>
        /// <param name="model"></param>
        protected void getWLZBtypeId(IDataBase db, WLZQueryParam model)
        {
            // The fresh RaldalinConfig carries only the shop id, converted from model.shopId by
            // ToInt32IfNull with 0 as its argument, for the customer lookups.
            RaldalinConfig cfg = new RaldalinConfig();
            cfg.shopID = (model.shopId).ToInt32IfNull(0);
            // The user comes from the current request's data parameter rather than from model, so
            // this method depends on the request carrying that JSON.
            var param = WebHelper.GetRequestParam("data").ParseFormJson<BTypeWLZByUserQueryParam>();
            // A non-blank userId takes precedence, and userNo is used only when userId is null,
            // empty or whitespace.
            if (!string.IsNullOrWhiteSpace(param.userId))
            {
                //查询客户ID对应的往来单位
                BtypeInfo btype = CustomerMemberRouter.GetErpBtypeByEcShopUserId(db, cfg, param.userId);
                // An unmapped user id throws. getChildDBSaleAccountListRENMETRA catches it, and that
                // set then adds nothing.
                if (btype == null)
                {
                    throw new BusinessException("客户未设置对应关系", -1);
                }
                // btypeId and ParID are written into the shared model, so each account set
                // overwrites the previous set's values before its own query runs.
                model.btypeId = btype.BtypeID;
                model.ParID = btype.ParID;
            }
            else
            {
                BtypeInfo btype = CustomerMemberRouter.GetErpBtypeByEcShopUserCode(db, cfg, param.userNo);
                if (btype == null)
                {
                    throw new BusinessException("Erp客户不存在", -1);
                }
                model.btypeId = btype.BtypeID;
                model.ParID = btype.ParID;
            }
        }
        /// <summary>
        /// Handles one account set: it opens the set's connection, resolves btypeId on it, runs the
        /// query and adds the figures into result. Because model is shared and changed here, the
        /// lookup must come before GetMultiSaleAccountListRENMETRA for every set.
        /// </summary>
        protected virtual void getChildDBSaleAccountListRENMETRA(MultiDBInfo dbInfo, RaldalinMultiDBInfo masterDBInfo, WLZQueryParam model, BTypeWLZByUserApiPageResult<QCTWLZSaleAccountModel> result)
        {
            // Only BusinessException is swallowed, which leaves that set out of result; any other
            // exception propagates and stops the remaining sets.
            try
            {
                RaldalinMultiDBInfo childdbInfo = dbInfo.Copy<RaldalinMultiDBInfo>();
                MultiDBInfo childdbInfo2 = dbInfo.Copy<MultiDBInfo>();

                IDataBase mdb = RaldalinMultiXMLHelper.Instance.GetDataBase(masterDBInfo);
                IDataBase cdb = RaldalinMultiXMLHelper.Instance.GetDataBase(childdbInfo);
                childdbInfo2.DB = cdb;
                mdb.MultiDb = childdbInfo2;

                // The lookup uses the child connection, so a customer who is mapped only in
                // another set throws here and this set is skipped.
                getWLZBtypeId(childdbInfo2.DB, model);

                var list = GetMultiSaleAccountListRENMETRA(cdb, model);



                // A null list returns early and leaves the totals untouched.
                if (list == null)
                {
                    return;
                }
                result.balance += list.balance;
                result.total += list.total;
                result.noCompleteTotal += list.noCompleteTotal;

                if (list.list != null)
                {
                    result.list.AddRange(list.list);
                }

            }
            catch (BusinessException)
            { 
            }
        }
        /// <summary>
        /// This is a hook that subclasses can override to change the per-set query. By default it
        /// calls the CMSQIIV210 GetSaleAccountListRENMETRA directly, which bypasses this class's
        /// multi-set override and so does not recurse.
        /// </summary>
        protected virtual BTypeWLZByUserApiPageResult<QCTWLZSaleAccountModel> GetMultiSaleAccountListRENMETRA(IDataBase db, WLZQueryParam model)
        {
            return  base.GetSaleAccountListRENMETRA(db, model);
        }
    }
}
