/*
 * Lists and records which ERP customer records, the btype rows, a shop syncs, and finds the
 * customers whose sync is due or blocked. GetBtypeList pages through btype rows under one parent
 * and leaves out those already in RaldalinCustomerSelect. AddRaldalinSyncCustomer copies chosen
 * rows into that table. GetCustomerCanNot then compares leaf customers under "00001" against
 * RaldalinCustomerRelations and RaldalinCustomerFail for the shop. All queries are built as SQL
 * text and paged through the shared IDataBase, whose page size, select and filters are set before
 * GetResultToTable runs.
 */
namespace RALDALIN.Client.Business.Sync.ERP.Version.QP.QP3SV41
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Text;
    using global::RALDALIN.Client.Business.Sync.ERP.Interface;
    using global::RALDALIN.Client.Infrastructure;
    using global::RALDALIN.Client.Infrastructure.DataBase;
    using global::RALDALIN.Client.Infrastructure.Extension;
    using global::RALDALIN.Client.Model;
    using global::RALDALIN.SDK;
    using global::RALDALIN.SDK.JalveVan;

    /// <summary>
    /// 客户
    /// </summary>
    public class Customer2 : ICustomer2
    {
        #region 客户
        #region 获取ERP客户档案
        /// <summary>
        /// 获取ERP客户档案
        /// </summary>
        /// <returns></returns>
        public override QueryListResult<BtypeInfo> GetBtypeList(IDataBase db, int shopId, int pageIndex, int pageSize, string pareId, string keyword)
        {
            #region 查询条件
            string sqlWhere = "";
            // With no parent given, the list starts at the "00001" branch, the same root the sync
            // queries below filter on.
            if (pareId.IsNullOrEmpty())
            {
                pareId = "00001";
            }
            // Single quotes are doubled so the value stays inside its SQL string literal, e.g.
            // O'Neil becomes O''Neil.
            sqlWhere = string.Format(" and ParId = '{0}' ", pareId.Replace("'", "''"));

            if (!keyword.IsNullOrEmpty())
            {
                // The keyword matches anywhere in fullname, so "an" finds both "Dan Co" and
                // "Anchor".
                sqlWhere += string.Format(" and fullname like '%{0}%'", keyword.Replace("'", "''"));
            }
            #endregion

            // Customers already in RaldalinCustomerSelect for this shop are left out, so each page
            // shows only customers still free to choose.
            string sql = string.Format(@"select typeid BtypeID,parid ParID,soncount Soncount,usercode BUserCode,fullname BFullName 
                from btype a where
                not exists(select erpCustomerId from RaldalinCustomerSelect where a.typeid = erpCustomerId and shopId = {0})  and a.deleted=0 {1} "
             , shopId, sqlWhere);

            int totalCount = 0;
            int pageCount = 0;
            // The page size is set on db before GetResultToTable, which reads it together with
            // pageIndex to pick the rows.
            db.PageSize = pageSize;
            // The query is wrapped as the derived table y so that db can page over it as if it
            // were a table.
            db.AddSelect("(" + sql + ")y", "y.BtypeID");
            var dt = db.GetResultToTable(pageIndex, out totalCount, out pageCount);

            return new QueryListResult<BtypeInfo>
            {
                list = dt.ToEntitiyList<BtypeInfo>(),
                count = totalCount,
                pagecount = pageCount,
                pageindex = pageIndex,
                pagesize = pageSize
            };
        }
        #endregion

        #region 添加需同步的客户
        /// <summary>
        /// 添加需同步的客户
        /// </summary>
        /// <param name="db"></param>
        /// <param name="shopId"></param>
        /// <param name="bIds"></param>
        /// <returns></returns>
        public override bool AddRaldalinSyncCustomer(IDataBase db, int shopId, string bIds)
        {
            // The commas around both the list and typeid make the match exact: with bIds
            // "00001001,00001002", typeid "00001001" is found as ",00001001," but "0000100" is
            // not, because ",0000100," does not occur.
            string sql = "insert into RaldalinCustomerSelect (erpCustomerId, erpCustomerNo, ErpCustomerName, shopId)  select typeid, usercode, fullname,{0} from btype where CHARINDEX(',' + typeid + ',', ',' + '{1}' + ',') > 0";
            // A null bIds becomes "", so the list reads ",," and no non-empty typeid matches, and
            // nothing is inserted.
            sql = string.Format(sql, shopId, (bIds ?? "").Replace("'", "''"));
            return db.ExecSQL(sql);
        }

        #endregion

        #region 获取客户同步不成功的原因列表
        /// <summary>
        /// 获取客户同步不成功的原因列表
        /// </summary>
        /// <param name="db"></param>
        /// <param name="ReasonType">历史原因类型</param>
        /// <param name="pageCurrent">页数</param>
        /// <param name="pageSize">页条数</param>
        /// <returns></returns>
        public override QueryListResult<RaldalinCustomerRelations> GetCustomerCanNot(IDataBase db,RaldalinConfig cfg, string ReasonType, string ErpCustomerNo, string ErpCustomerName, int pageCurrent, int pageSize)
        {
            QueryListResult<RaldalinCustomerRelations> queryListResult = new QueryListResult<RaldalinCustomerRelations>();
            // Each entry picks one union branch below: 1 new, 2 changed, 3 deleted, 4 duplicate
            // code, 5 failed.
            string[] ReasonTypes = ReasonType.Split(new char[] { ','});
            bool isALL = false;
            // "0" or any empty entry, for example from "" or "1,", turns on all five branches.
            if (ReasonTypes.Length == 0||ReasonTypes.Contains("0")|| ReasonTypes.Contains(""))
            {
                isALL = true;
            }

            // A customer counts as selected when its own typeid is in RaldalinCustomerSelect, or
            // when a selected id is a prefix of its ParId. Selecting the group "00001002"
            // therefore covers a child whose ParId is "00001002001". Only the new-customer branch
            // uses this test.
            string sqlWhere = string.Format(@" and  EXISTS(  select ID from RaldalinCustomerSelect where ( erpCustomerId=b.typeid or erpCustomerId=LEFT(b.ParId,len(erpCustomerId)) ) and shopId={0})"
            , cfg.shopID);

            var alSqlUnion = sqlWhere;
            var alSql = new StringBuilder();
            // A new customer is a live leaf (sonnum=0) under "00001" with no relation row and no
            // fail row for this shop. Its usercode must also be unique among such leaves, because
            // duplicates are reported by branch 4 instead.
            if(isALL||ReasonTypes.Contains("1"))
            {
                alSql.Append(string.Format(@" select b.rec as ErpBtypeID,b.usercode as ErpBtypeNo,b.fullname as ErpBtypeName,
                (select sum(ARTotal) from BType_ArApTotal a where b.typeid=a.btypeid  ) as YsTotal,
                (select sum(APTotal) from BType_ArApTotal a where b.typeid=a.btypeid  ) as YfTotal,
               --0 as YsTotal,0 as YfTotal,
                1 as Reason,0 as EcShopStoreID,'新增' as message,
                b.tel1 as ErpBtypeTel,'' address,b.comment Remark,isnull(bp.FullName,'') parName
                from btype b LEFT JOIN RaldalinCustomerRelations qc on qc.ErpBtypeID=b.rec and qc.shopID={0}
                left join btype bp on bp.soncount > 0 and bp.leveal <> 0 and b.parid = bp.typeid 
                left join RaldalinCustomerFail qpf on qpf.ErpBtypeID=b.rec and qpf.shopID={1}
                -- left join (select usercode,count(0) as num from btype b where b.deleted=0 and b.sonnum=0 and LEFT(b.parid,5)='00001' GROUP BY b.usercode) g1 on g1.usercode=b.usercode and g1.num>1
                -- left join (select FullName,count(0) as num from btype b where b.deleted=0 and b.sonnum=0 and LEFT(b.parid,5)='00001' GROUP BY b.FullName) g2 on g2.FullName=b.FullName and g2.num>1
                where b.deleted=0 and b.sonnum=0 and qc.ErpBtypeID is NULL  and qpf.ErpBtypeID is null and LEFT(b.parid,5)='00001'
                and NOT EXISTS (select usercode from btype b1 where b1.deleted=0 and b1.sonnum=0 and LEFT(b1.parid,5)='00001' and b1.rec!=b.rec and b1.usercode=b.usercode)
                -- and g1.usercode is null and g2.FullName is null 
                {2}
               ", cfg.shopID,cfg.shopID, alSqlUnion));
            }

            // A changed customer already has a relation row, but its current fullname or usercode
            // differs from the name or number stored there. Failed rows are left out here as well.
            if (isALL || ReasonTypes.Contains("2"))
            {
                if (alSql.Length > 0) { alSql.AppendLine(" union ALL "); }
                // Every branch returns the same twelve columns in the same order, because UNION
                // ALL pairs columns by position, not by name.
                alSql.AppendFormat(@" 
                --修改
                select b.rec as ErpBtypeID,b.usercode as ErpBtypeNo,b.fullname as ErpBtypeName,
                (select sum(ARTotal) from BType_ArApTotal a where b.typeid=a.btypeid  ) as YsTotal,
                (select sum(APTotal) from BType_ArApTotal a where b.typeid=a.btypeid  ) as YfTotal,
               -- 0 as YsTotal,0 as YfTotal,
                2 as Reason,qc.EcShopStoreID,'修改' as message,
                b.tel1 as ErpBtypeTel,'' address,b.comment Remark,isnull(bp.FullName,'') parName
                from btype b 
                LEFT JOIN RaldalinCustomerRelations qc on qc.ErpBtypeID=b.rec and qc.shopID={0}
                left join btype bp on bp.soncount > 0 and bp.leveal <> 0 and b.parid = bp.typeid 
                left join RaldalinCustomerFail qpf on qpf.ErpBtypeID=b.rec and qpf.shopID={0} 
                 -- left join (select usercode,count(0) as num from btype b where b.deleted=0 and b.sonnum=0 and LEFT(b.parid,5)='00001' GROUP BY b.usercode) g1 on g1.usercode=b.usercode and g1.num>1
                 --  left join (select FullName,count(0) as num from btype b where b.deleted=0 and b.sonnum=0 and LEFT(b.parid,5)='00001' GROUP BY b.FullName) g2 on g2.FullName=b.FullName and g2.num>1
               
                where b.deleted=0 and b.sonnum=0 and qc.ErpBtypeID is not NULL and qpf.ErpBtypeID is null and LEFT(b.parid,5)='00001'
                and (b.FullName!= qc.ErpBtypeName Or b.UserCode!=qc.ErpBtypeNo  
                -- or isnull((select sum(ARTotal) from BType_ArApTotal a where b.typeid=a.btypeid),0)!=ISNULL(qc.YsTotal,0) or 
                -- isnull((select sum(APTotal) from BType_ArApTotal a where b.typeid=a.btypeid),0)!=ISNULL(qc.YfTotal,0)
                )
                -- and g1.usercode is null and g2.FullName is null             
                  ", cfg.shopID);
            }


            if (isALL || ReasonTypes.Contains("3"))
            {
                // Each branch after the first is joined with UNION ALL, so the text is a valid
                // single query whichever subset of branches is on.
                if (alSql.Length > 0) { alSql.AppendLine(" union ALL "); }
                // Deleted: a relation whose btype row is gone, soft-deleted or has moved out of "00001". The
                // shop test sits in the join, so it is repeated in WHERE to limit the rows to this
                // shop.
                alSql.AppendFormat(@" 
                --删除
                select qc.ErpBtypeID,qc.ErpBtypeNo,qc.ErpBtypeName,0 as YsTotal,0 as YfTotal,3 as Reason,qc.EcShopStoreID,'删除' as message,
                b.tel1 as  ErpBtypeTel,'' as address,'' Remark,'' parName
                from RaldalinCustomerRelations qc LEFT JOIN btype b on qc.ErpBtypeID = b.rec and qc.shopID ={0} and LEFT(b.parid,5)='00001' and b.deleted=0
                left join RaldalinCustomerFail qpf on qpf.ErpBtypeID=qc.ErpBtypeID and qpf.shopID={0} 
                where b.rec is NULL and qpf.ErpBtypeID is null and qc.shopID ={0}", cfg.shopID);
            }

           
            // Duplicate codes are grouped per UserCode with more than one live leaf under "00001",
            // kept only if at least one of those leaves is selected for this shop. One row per
            // code is shown, with the rec and fullname of whichever matching row TOP 1 returns.
            if (isALL || ReasonTypes.Contains("4"))
            {
                if (alSql.Length > 0) { alSql.AppendLine(" union ALL "); }
                alSql.Append(@" 
               --编号重复
                select(select top 1 b1.rec from btype b1 where b1.UserCode = b.UserCode) as ErpBtypeID,
                b.UserCode as ErpBtypeNo,
                (select top 1 b1.fullname from btype b1 where b1.UserCode = b.UserCode) as ErpBtypeName,0 as YsTotal,0 as YfTotal,
                4 as Reason,0 as EcShopStoreID,'编号重复' as message,
                '' as  ErpBtypeTel,'' as address,'' Remark,'' parName
                 from btype b 
                where b.deleted = 0 and b.sonnum = 0 and LEFT(b.parid,5)='00001'  
                and EXISTS(select b2.rec from btype b2 where b2.deleted = 0 and b2.sonnum = 0 and LEFT(b2.parid,5)='00001' and b2.UserCode = b.UserCode
                    and EXISTS(select ID from RaldalinCustomerSelect where ( erpCustomerId=b2.typeid or erpCustomerId=LEFT(b2.ParId,len(erpCustomerId)) ) and shopId=" + cfg.shopID + @"))
                GROUP BY b.UserCode HAVING count(1) > 1 ");
            }

            // Failed rows come from RaldalinCustomerFail with the message stored there. The test
            // on b.parid in WHERE also drops fail rows whose btype row no longer exists, since
            // LEFT of NULL never equals "00001".
            if (isALL || ReasonTypes.Contains("5"))
            {
                if (alSql.Length > 0) { alSql.AppendLine(" union ALL "); }
                alSql.AppendFormat(@"
                 ---失败列表
                 select qpf.ErpBtypeID,b.UserCode as ErpBtypeNo,b.fullname as ErpBtypeName,0 as YsTotal,0 as YfTotal,5 as Reason,0 as EcShopStoreID,qpf.message,
                  b.tel1 as  ErpBtypeTel,'' address,b.comment Remark,isnull(bp.FullName,'') parName
                 from RaldalinCustomerFail qpf
                 left join btype b on qpf.ErpBtypeID=b.rec
                 left join btype bp on bp.soncount > 0 and bp.leveal <> 0 and b.parid = bp.typeid 
                 where  LEFT(b.parid,5)='00001'  and qpf.shopID={0} 
                ", cfg.shopID);
            }
            // When no branch is on, e.g. for ReasonType "7", an empty result is returned without a
            // query.
            if (string.IsNullOrEmpty(alSql.ToString()))
            {
                return queryListResult;
            }
            List<RaldalinCustomerRelations> ecShopStoreRelationsList = new List<RaldalinCustomerRelations>();
            db.PageSize = pageSize;
            db.AddSelect(string.Format("({0}) y", alSql.ToString()), "y.ErpBtypeID");
            // The Reason filter is added only when every entry is all digits, so only digits and
            // commas reach the SQL. For "1,3" it adds Reason in (1,3). For "1," the empty entry
            // fails the check, no filter is added, and all five branches show.
            if (ReasonType!="0" && !string.IsNullOrEmpty(ReasonType) && ReasonTypes.All(t => t.Length > 0 && t.All(char.IsDigit)))
            {
                db.AddFilter("y.Reason in (" + ReasonType + ")");
            }
            if (!string.IsNullOrEmpty(ErpCustomerNo))
            {
                // Number and name filters are applied to the union's output columns, so they work
                // the same for every branch.
                db.AddWhereByTextBox("y.ErpBtypeNo", ErpCustomerNo, QueryOperator.Like);
            }
            if (!string.IsNullOrEmpty(ErpCustomerName))
            {
                db.AddWhereByTextBox("y.ErpBtypeName", ErpCustomerName, QueryOperator.Like);
            }
            // Sorting by Reason groups the rows as new, changed, deleted, duplicate and then
            // failed.
            db.SortColumnNames = "y.Reason asc";
            int pageCount;
            int totalCount =0;
                        
            // Rows are mapped by column name onto RaldalinCustomerRelations, and totalCount and
            // pageCount come from the same paged call.
            ecShopStoreRelationsList = db.GetResultToTable(pageCurrent, out totalCount, out pageCount).ToEntitiyList<RaldalinCustomerRelations>();
             
            queryListResult.list = ecShopStoreRelationsList;
            queryListResult.count = totalCount;
            queryListResult.pagecount = pageCount;
            queryListResult.pageindex = pageCurrent;
            queryListResult.pagesize = pageSize;
            return queryListResult;
        }
        #endregion
        #endregion
    }
}
