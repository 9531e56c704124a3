/*
 * Builds paged lists that compare the ERP's member cards (nVipCardSign) with one shop's relation,
 * selection and failure tables, and maintains those tables. GetCustomerNotSyncList joins up to
 * five reason branches with UNION ALL into one SQL subquery. It then gives that subquery to the
 * IDataBase helper for name filters, sorting by reason and paging. GetSelectCustomerList pages
 * live cards that the shop has not yet selected, and AddRaldalinSyncCustomer copies chosen cards
 * into RaldalinCustomerSelect. That selection table gates the new and duplicate-code branches, so
 * a card must be selected before it can appear there. ClearNotExistsCustomerRelations removes
 * relation rows whose card row no longer exists.
 */
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.QueryParam;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace RALDALIN.Client.Business.Sync.ERP.Version.A8.V993
{
    public class Member2 : IMember2
    {
        #region 拉取云客户
        /// <summary>
        /// 获取云微会员和erp的差异客户
        /// </summary>
        /// <param name="db"></param>
        /// <param name="query"></param>
        /// <returns></returns>
        public override PageResult<List<RaldalinCustomerRelations>> GetCustomerNotSyncList(IDataBase db, QueryPageParam query)
        {
            // The three text filters stay null when dicWhere is null or lacks the key, and a null
            // filter adds no condition later.
            string ErpCustomerNo = null; string ErpCustomerName = null; string ReasonType = null;
            query.dicWhere?.TryGetValue("ErpCustomerNo", out ErpCustomerNo);
            query.dicWhere?.TryGetValue("ErpCustomerName", out ErpCustomerName);
            query.dicWhere?.TryGetValue("ReasonType", out ReasonType);
            var shopId = query.shopId;
            // A missing ReasonType is treated as an empty value.
            // Split never returns an empty array, so a missing or empty value only means "all"
            // through the "" or "0" entries.
            var tp = (ReasonType ?? "").Split(',');
            var search_all = tp.Length == 0 || tp.Contains("0") || tp.Contains("");
            // Only cards already recorded in RaldalinCustomerSelect for this shop count as "new" or
            // "duplicate code". The changed, deleted and failed lists do not apply this filter.
            var SelectCustomer = string.Format(" and  EXISTS( select ID from RaldalinCustomerSelect where erpCustomerId=b.VipCardID and shopId={0})", shopId);
            var sbSql = new StringBuilder();
            // A branch is built only when requested. For example, ReasonType "1,3" gives
            // {"1","3"}, so only the new and deleted branches run. Entries are not trimmed, so "1,
            // 3" yields " 3", which matches no branch.
            if (search_all || tp.Contains("1"))
            {
                // Reason 1, new: live cards with no relation row and no failure row for this shop,
                // a code unique among live cards, and a selection row. Balances come from the
                // linked btype row, so they are null when that row is missing.
                sbSql.Append(string.Format(@" select b.VipCardID as ErpBtypeID,b.VipCardCode as ErpBtypeNo,b.BName as ErpBtypeName,
                b.Btel as ErpBtypeTel,b1.ARTotal as YsTotal,b1.APTotal as YfTotal,1 as Reason,0 as EcShopStoreID,'新增' as message
                from nVipCardSign b 
                LEFT JOIN RaldalinCustomerRelations qc on qc.ErpBtypeID=b.VipCardID and qc.shopID={0}
                left join RaldalinCustomerFail qpf on qpf.ErpBtypeID=b.VipCardID and qpf.shopID={1}
                left join btype b1 on b1.typeid=b.BtypeID
                where b.deleted=0 and qc.ErpBtypeID is NULL  and qpf.ErpBtypeID is null
                and Not EXISTS(select VipCardCode from nVipCardSign where deleted=0 and VipCardCode=b.VipCardCode and VipCardID!=b.VipCardID )
                {2}
                ", shopId, shopId, SelectCustomer));
            }
            if (search_all || tp.Contains("2"))
            {
                // The separator goes only between branches, so the first branch built needs none.
                // Every branch returns the same nine columns in the same order, which the union
                // requires.
                if (sbSql.Length > 0)
                {
                    sbSql.AppendLine(" union ALL ");
                }
                // Reason 2, changed: cards that have a relation row, no failure row and a unique
                // code, where the name, the code or either balance differs from the relation row.
                // Null balances compare as 0 on both sides, so null against 0 is not counted as a
                // change.
                sbSql.Append(string.Format(@" 
                --修改 
                select b.VipCardID as ErpBtypeID,b.VipCardCode as ErpBtypeNo,b.BName as ErpBtypeName,
                b.Btel as ErpBtypeTel,b1.ARTotal as YsTotal,b1.APTotal as YfTotal,2 as Reason,qc.EcShopStoreID,'修改' as message
                from nVipCardSign b LEFT JOIN RaldalinCustomerRelations qc on qc.ErpBtypeID=b.VipCardID and qc.shopID={0}
                left join RaldalinCustomerFail qpf on qpf.ErpBtypeID=b.VipCardID and qpf.shopID={1}
                left join btype b1 on b1.typeid=b.BtypeID
                where b.deleted=0 and qc.ErpBtypeID is not NULL and qpf.ErpBtypeID is null
                and (b.BName!= qc.ErpBtypeName Or b.VipCardCode!=qc.ErpBtypeNo or isnull(b1.ARTotal,0)!=isnull(qc.YsTotal,0) or isnull(b1.APTotal,0)!=isnull(qc.YfTotal,0) )
                and Not EXISTS(select VipCardCode from nVipCardSign where deleted=0 and VipCardCode=b.VipCardCode and VipCardID!=b.VipCardID )
                ", shopId, shopId));
            }
            if (search_all || tp.Contains("3"))
            {
                if (sbSql.Length > 0)
                {
                    sbSql.AppendLine(" union ALL ");
                }
                // Reason 3, deleted: this shop's relation rows whose card is missing or marked
                // deleted. Values come from the relation row itself, with zero balances and an
                // empty phone.
                sbSql.Append(string.Format(@" 
                --删除
                select qc.ErpBtypeID,qc.ErpBtypeNo,qc.ErpBtypeName,'' as ErpBtypeTel,0 as YsTotal ,0 as YfTotal,3 as Reason,qc.EcShopStoreID,'删除' as message
                from RaldalinCustomerRelations qc 
                LEFT JOIN nVipCardSign b on qc.ErpBtypeID = b.VipCardID and b.deleted=0  and qc.shopID ={0} 
                left join RaldalinCustomerFail qpf on qpf.ErpBtypeID=qc.ErpBtypeID and qpf.shopID={1} 
                where b.VipCardID is NULL and qpf.ErpBtypeID is  null and qc.shopID ={2}", shopId, shopId, shopId));
            }
            // Reason 4, duplicate code: one row per code shared by two or more live cards. The ID
            // and name come from an arbitrary live card with that code. The failure check here is
            // limited to this shop.
            if (search_all || tp.Contains("4"))
            {
                if (sbSql.Length > 0)
                {
                    sbSql.AppendLine(" union ALL ");
                }
                // Selection and failure filters apply before grouping, so a code is listed only
                // when at least two of its cards pass them. If cards A and B share code X but only
                // A is selected, the count is 1 and X is not listed.
                sbSql.Append(@" 
                --编号重复
                select(select top 1 b1.VipCardID from nVipCardSign b1 where b1.VipCardCode = b.VipCardCode and b1.deleted=0) as ErpBtypeID,
                b.VipCardCode as ErpBtypeNo,
                (select top 1 b1.BName from nVipCardSign b1 where b1.VipCardCode = b.VipCardCode and b1.deleted=0) as ErpBtypeName,'' as ErpBtypeTel,0 as YsTotal ,0 as YfTotal,
                4 as Reason,0 as EcShopStoreID,'编号重复' as message
                 from nVipCardSign b
                where b.deleted=0
                " + SelectCustomer + @"
                and not exists (select 1 from RaldalinCustomerFail qpf where qpf.ErpBtypeID=b.VipCardID and qpf.shopID=" + shopId + @") 
                GROUP BY b.VipCardCode HAVING count(1) > 1
                ");
            }
            if (search_all || tp.Contains("5"))
            {
                if (sbSql.Length > 0)
                {
                    sbSql.AppendLine(" union ALL ");
                }
                // Reason 5, failed: every failure row of the shop with its stored message. The
                // card join has no deleted condition, so code and name are filled whenever the
                // card row exists, deleted or not, and are null otherwise.
                sbSql.Append(string.Format( @"
                ---失败列表
                select qpf.ErpBtypeID,b.VipCardCode as ErpBtypeNo,b.BName as ErpBtypeName,'' as ErpBtypeTel,0 as YsTotal ,0 as YfTotal,5 as Reason,0 as EcShopStoreID,qpf.message
                from RaldalinCustomerFail qpf
                left join nVipCardSign b on qpf.ErpBtypeID=b.VipCardID 
                where qpf.shopID={0}
                ", shopId));
            }

            var dataList = new List<RaldalinCustomerRelations>();
            // The builder is empty only when no branch matched, for example ReasonType "9". Then
            // an empty page with zero counts is returned without querying.
            if (string.IsNullOrEmpty(sbSql.ToString())) return new PageResult<List<RaldalinCustomerRelations>>() { data = dataList, pageSize = query.pageSize, rowCount = 0, pageCount = 0 };
            db.PageSize = query.pageSize;
            // The union is wrapped as derived table y so the name filters and the sort below can
            // address its aliased columns.
            db.AddSelect($"({sbSql.ToString()}) y", "y.ErpBtypeID");
            if (!string.IsNullOrEmpty(ErpCustomerNo))
            {
                db.AddWhereByTextBox("y.ErpBtypeNo", ErpCustomerNo, QueryOperator.LikeRight);
            }
            if (!string.IsNullOrEmpty(ErpCustomerName))
            {
                db.AddWhereByTextBox("y.ErpBtypeName", ErpCustomerName, QueryOperator.LikeRight);
            }
            // Sorting by Reason groups rows by branch in order 1 to 5; the order within one reason
            // is left to the database.
            db.SortColumnNames = "y.Reason asc";
            var dt = db.GetResultToTable(query.pageIndex, out int recordCount, out int pageCount);
            dataList = dt.ToEntitiyList<RaldalinCustomerRelations>();
            return new PageResult<List<RaldalinCustomerRelations>>() { data = dataList, pageSize = query.pageSize, rowCount = recordCount, pageCount = pageCount };
        }

        /// <summary>
        /// 获取可以选择的erp客户列表
        /// </summary>
        /// <param name="db"></param>
        /// <param name="query"></param>
        /// <returns></returns>
        public override QueryListResult<BtypeInfo> GetSelectCustomerList(IDataBase db, QueryPageParam query)
        {
            var shopId = query.shopId;
            var whereSql = "";
            // The keyword is bound as a parameter with % on both sides, so "Li" matches any name
            // containing Li. With no keyword, every unselected live card is listed.
            if (!query.keyword.IsNullOrEmpty())
            {
                whereSql += @" and BName like @BName";
                db.AddInParam("BName", "%" + query.keyword + "%");
            }
            // ParID and Soncount are constants, so every row comes back as a leaf with no parent.
            var selectSql = string.Format(@"select 
                                    VipCardID as BtypeID,
                                    '' as ParID,
                                    0 as Soncount,
                                    VipCardCode as BUserCode,
                                    BName as BFullName 
                                from nVipCardSign a where a.deleted=0
                               and not exists(select ErpCustomerId from RaldalinCustomerSelect where a.VipCardID=ErpCustomerId and shopId={0}) {1} ", shopId, whereSql);
            var recordCount = 0;
            var pageCount = 0;
            db.PageSize = query.pageSize;
            db.AddSelect("(" + selectSql + ")y", "y.BtypeID");
            var dtData = db.GetResultToTable(query.pageIndex, out recordCount, out pageCount);
            var ls = dtData.ToEntitiyList<BtypeInfo>();
            return new QueryListResult<BtypeInfo>() { list = ls, count = recordCount, pagecount = pageCount, pageindex = query.pageIndex, pagesize = query.pageSize };
        }
        public override bool AddRaldalinSyncCustomer(IDataBase db, int shopId, string bIds)
        {
            var idParams = new List<string>();
            // Empty pieces are dropped and each id is stripped of spaces and single quotes before
            // it is bound as its own parameter. For example, "'12', 15" gives @bId0=12 and
            // @bId1=15, and the clause in (@bId0,@bId1).
            var ids = (bIds ?? "").Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
            for (var i = 0; i < ids.Length; i++)
            {
                var paramName = "bId" + i;
                db.AddInParam(paramName, ids[i].Trim().Trim('\''));
                idParams.Add("@" + paramName);
            }
            // One row is inserted for each card whose ID matches, with its code, its name and the
            // shop id; an id with no card row inserts nothing.
            var sql = string.Format(@"insert into RaldalinCustomerSelect (
                            erpCustomerId, erpCustomerNo, ErpCustomerName, shopId
                            )  select 
                            VipCardID, VipCardCode, BName,{0} 
                            from nVipCardSign where VipCardID in ({1})", shopId, string.Join(",", idParams));
            return db.ExecSQL(sql);
        }
        /// <summary>
        /// 清除各平台客户本系统不存在的客户记录
        /// </summary>
        /// <param name="db"></param>
        /// <returns></returns>
        public override bool ClearNotExistsCustomerRelations(IDataBase db, int shopId)
        {
            // Only relation rows whose card row is gone entirely are removed. A card marked
            // deleted still has a row, so its relation stays here, while the not-synced list
            // reports it as deleted.
            var sql = @"delete RaldalinCustomerRelations where ID in 
                                         (select qc.ID from RaldalinCustomerRelations qc 
                                           left join nVipCardSign  b on b.VipCardID=qc.ErpBtypeID
                                          where b.VipCardID is null) and shopId=" + shopId;
            return db.ExecSQL(sql);
        }
        #endregion

    }
}
