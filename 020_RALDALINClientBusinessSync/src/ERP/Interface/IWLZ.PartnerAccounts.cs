/*
 * Default partner-account queries on this abstract partial class, all virtual except GetWLZList,
 * so derived classes can replace them. GetWLZPageList optionally maps shop user ids to ERP partner
 * ids and passes the query to GetWLZList. GetWLZList picks a filtered or unfiltered lookup.
 * GetWLZPageList then tags each returned row with the matching shop store id. The other members
 * return empty pages, a fixed number or an exception until a derived class overrides them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.QueryParam;

namespace RALDALIN.Client.Business.Sync.ERP.Interface
{
    public abstract partial class IWLZ
    {
        /// <summary>
        /// 获取ERP仓库分页数据
        /// </summary>
        /// <param name="db">数据库连接</param>
        /// <param name="model">查询参数</param>
        /// <returns></returns>
        public virtual global::RALDALIN.Client.Model.PageListModleEntity GetList(IDataBase db, WLZQueryParam model)
        {
            // Runs no query; returns an empty page that only echoes the requested page size and
            // index.
            return new PageListModleEntity { list = null, pageCount = 0, pageSize = model.pageSize, pageIndex = model.pageIndex, total = 0 };
        }

        /// <summary>
        /// 获取往来客户往来单位往来账户列表 
        /// </summary>
        /// <param name="db"></param>
        /// <param name="query"></param>
        /// <returns></returns>
        public virtual global::RALDALIN.Client.Model.LANMENEX.BTypeWLZApiPageResult<global::RALDALIN.Client.Model.LANMENEX.BTypeWLZModel> GetWLZPageList(IDataBase db, RaldalinConfig raldalinConfig, global::RALDALIN.Client.Model.LANMENEX.BTypeWLZQueryParam query)
        {
            var result = new global::RALDALIN.Client.Model.LANMENEX.BTypeWLZApiPageResult<global::RALDALIN.Client.Model.LANMENEX.BTypeWLZModel> { pageIndex = query.pageIndex, pageSize = query.pageSize };

            // Starts as the empty result, so a userIds filter that resolves to no partner ids
            // returns an empty page instead of the unfiltered list.
            var updateData = result;
            List<Client.Model.BtypeRelations> btypeList = null;

            if (string.IsNullOrWhiteSpace(query.userIds))
            {
                updateData = GetWLZList(db, query);
            }
            else
            {
                // The returned relations are kept in btypeList, because the loop below reuses them
                // to assign shop store ids.
                btypeList = Client.Business.Sync.ERP.Version.CustomerMemberRouter.GetErpBtypeByEcShopUserIds(db, raldalinConfig, query.userIds);
                // For example, BtypeIDs 12 and 15 become "12,15". A null list makes the whole
                // chain null, so the query is skipped.
                var bTypeIds = btypeList?.Select(i => i.BtypeID).ToJoinString(',');
                if (!string.IsNullOrWhiteSpace(bTypeIds))
                {
                    // This writes into the caller's query object, and the non-empty bTypeIds makes
                    // GetWLZList take its filtered branch.
                    query.bTypeIds = bTypeIds;
                    updateData = GetWLZList(db, query);
                }
            }

            // When userIds was blank, btypeList stays null, so every row gets ecShopUserId 0.
            updateData.list?.ForEach(i =>
            {
                // Rows are matched on user code, and the first matching relation supplies the
                // store id.
                var val = btypeList?.Find(j => j.BUserCode.Equals(i.userCode));
                if (val == null)
                {
                    i.ecShopUserId = 0;
                }
                else
                {
                    i.ecShopUserId = val.EcShopStoreID;
                }
            });
            return updateData;
        }

        /// <summary>
        /// 分页获取往来客户往来单位往来账户列表 
        /// </summary>
        /// <param name="db">数据库连接</param>
        /// <param name="model">查询参数</param>
        /// <returns></returns>
        public global::RALDALIN.Client.Model.LANMENEX.BTypeWLZApiPageResult<global::RALDALIN.Client.Model.LANMENEX.BTypeWLZModel> GetWLZList(IDataBase db, global::RALDALIN.Client.Model.LANMENEX.BTypeWLZQueryParam model)
        {
            // A non-blank userName or userCode, or any non-empty bTypeIds, selects the filtered
            // lookup. Only bTypeIds uses IsNullOrEmpty, so a whitespace-only value still counts as
            // a filter.
            if (!string.IsNullOrWhiteSpace(model.userName) || !string.IsNullOrWhiteSpace(model.userCode) || !string.IsNullOrEmpty(model.bTypeIds))
            {
                return GetWLZListByUser(db, model);
            }
            else
            {
                return GetWLZListAll(db, model);
            }
        }

        /// <summary>
        ///获取指定客户的销售账户
        /// </summary>
        /// <param name="db">数据库连接</param>
        /// <param name="model">查询参数</param>
        /// <returns></returns>
        public virtual global::RALDALIN.Client.Model.LANMENEX.BTypeWLZByUserApiPageResult<global::RALDALIN.Client.Model.QCTWLZSaleAccountModel> GetSaleAccountList(IDataBase db, global::RALDALIN.Client.Model.QueryParam.WLZQueryParam model)
        {
            // Empty page with zero totals, echoing the requested paging.
            return new global::RALDALIN.Client.Model.LANMENEX.BTypeWLZByUserApiPageResult<Client.Model.QCTWLZSaleAccountModel>
            {
                list = null,
                pageCount = 0,
                pageSize = model.pageSize,
                pageIndex = model.pageIndex,
                total = 0
            };
        }

        /// <summary>
        ///获取往来单位欠款下限
        /// </summary>
        /// <param name="db">数据库连接</param>
        /// <param name="model">查询参数</param> 
        /// <returns></returns> 
        public virtual decimal GetArlimitByUser(IDataBase db, global::RALDALIN.Client.Model.QueryParam.WLZQueryParam model) 
        {
            // Returns -9999 for every input unless a derived class overrides this method.
            return -9999;
        }

        /// <summary>
        /// 往来单位自定义查询
        /// </summary>
        public virtual global::RALDALIN.Client.Model.LANMENEX.BTypeWLZCustomModel GetWLZCustom(IDataBase db, RaldalinConfig raldalinConfig, global::RALDALIN.Client.Model.LANMENEX.BTypeWLZCustomQueryParam query)
        {
            // The base version always throws, so callers need a derived class that overrides it.
            throw new NotImplementedException();
        }
    }
}
