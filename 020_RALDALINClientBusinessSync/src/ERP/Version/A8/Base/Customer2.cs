/*
 * Lists and records which ERP customers a shop syncs, and builds that shop's queue of customers
 * awaiting sync, all through SQL over the btype table. GetBtypeList pages through one parent level
 * of btype rows the shop has not picked yet, and AddRaldalinSyncCustomer copies picked rows into
 * RaldalinCustomerSelect. GetCustomerCanNot then reads that selection to decide which customers
 * count for the shop. It compares btype with RaldalinCustomerRelations and RaldalinCustomerFail to
 * return new, changed, removed, duplicate-code and failed customers as one paged list.
 */
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace RALDALIN.Client.Business.Sync.ERP.Version.A8.Base
{
    public class Customer2 : ICustomer2
    {
        #region 获取本地数据

        /// <summary>
        /// Returns one page of btype children under pareId that are not deleted and not yet in this
        /// shop's RaldalinCustomerSelect, optionally narrowed by a fullname substring.
        /// </summary>
        public override QueryListResult<BtypeInfo> GetBtypeList(IDataBase db, int shopId,int pageIndex,int pageSize, string pareId, string keyword)
        {
            //获取本店未选
            string where = "";
            if (pareId.IsNullOrEmpty())
            {
                // An empty parent falls back to the '00001' branch, the same root prefix
                // GetCustomerCanNot filters on.
                pareId = "00001";
            }
            where = string.Format(" and ParId = '{0}' ", pareId.Replace("'", "''"));//查询条件
            if (!keyword.IsNullOrEmpty())
            {
                where += string.Format(" and fullname like '%{0}%'", keyword.Replace("'", "''"));//关键字查询
            }
            // The NOT EXISTS excludes customers already chosen for this shop, so a row disappears
            // from this list once AddRaldalinSyncCustomer has stored it.
            string sql = string.Format(@"select typeid BtypeID,parid ParID,soncount Soncount,usercode BUserCode,fullname BFullName 
                from btype a where
                not exists(select erpCustomerId from RaldalinCustomerSelect where a.typeid = erpCustomerId and shopId = {0})  and a.deleted=0 {1} ", shopId, where);

            int count = 0;
            int pcount = 0;

            // PageSize must be set before fetching; the query is wrapped as derived table y so the
            // paging helper treats it as one source.
            db.PageSize = pageSize;
            db.AddSelect("(" + sql + ")y", "y.BtypeID");
            // GetResultToTable fills the total row count and page count through the out
            // parameters, which are copied into the result.
            var dt = db.GetResultToTable(pageIndex, out count, out pcount);
            return new QueryListResult<BtypeInfo>()
            {
                list = dt.ToEntitiyList<BtypeInfo>(),
                count = count,
                pagecount = pcount,
                pageindex = pageIndex,
                pagesize = pageSize
            };
        }

        //增加远程客户到本地
        public override bool AddRaldalinSyncCustomer(IDataBase db, int shopId, string bIds)
        {
            // bIds is a comma-separated list of typeids. Wrapping both sides in commas forces
            // whole-item matches: for bIds "a,b" the text ",a,b," contains ",a," but not ",ab,".
            string sql = "insert into RaldalinCustomerSelect (erpCustomerId, erpCustomerNo, ErpCustomerName, shopId) " +
                " select typeid, usercode, fullname,{0} from btype where CHARINDEX(',' + typeid + ',', ',' + '{1}' + ',') > 0";
            sql = string.Format(sql, shopId, bIds == null ? bIds : bIds.Replace("'", "''"));
            // Ids with no btype row are simply not inserted. Nothing here stops a typeid already
            // selected for the shop from being inserted again.
            return db.ExecSQL(sql);
        }
        #endregion
        /// <summary>
        /// 获取待同步的客户列表
        /// </summary>
        /// <param name="db"></param>
        /// <param name="cfg"></param>
        /// <param name="ReasonType"></param>
        /// <param name="ErpCustomerNo"></param>
        /// <param name="ErpCustomerName"></param>
        /// <param name="pageCurrent"></param>
        /// <param name="pageSize"></param>
        /// <returns></returns>
        public override QueryListResult<RaldalinCustomerRelations> GetCustomerCanNot(IDataBase db, RaldalinConfig cfg, string ReasonType, string ErpCustomerNo, string ErpCustomerName, int pageCurrent, int pageSize)
        {
            QueryListResult<RaldalinCustomerRelations> result = new QueryListResult<RaldalinCustomerRelations>();
            // ReasonType must not be null, since Split would throw. For "1,3" this gives
            // ["1","3"], so only the new and deleted sections are built.
            string[] reasonType = ReasonType.Split(',');
            // An empty ReasonType splits to [""], and any "0" entry also selects all five reason
            // sections.
            bool isAllReason = reasonType.Length == 0 || reasonType.Contains("0") || reasonType.Contains("");
            // A customer counts as selected if its own typeid was chosen, or a chosen id equals
            // the leading part of its ParId. For example, chosen "00001" and ParId "0000100002"
            // give LEFT(ParId,5) = "00001".
            string selectedWhere = string.Format(" and  EXISTS(  select ID from RaldalinCustomerSelect where ( erpCustomerId=b.typeid or erpCustomerId=LEFT(b.ParId,len(erpCustomerId)) ) and shopId={0})", cfg.shopID);
            StringBuilder strSQL = new StringBuilder();
            if (isAllReason || reasonType.Contains("1"))
            {
                // Reason 1 (new) covers leaf, undeleted customers under '00001' with no relation
                // row and no fail row for the shop. Their usercode must be unique among such
                // leaves, and they must be selected.
                strSQL.Append(string.Format(@" select b.bid as ErpBtypeID,b.usercode as ErpBtypeNo,b.fullname as ErpBtypeName,b.tel1 as ErpBtypeTel,
                (select sum(ARTotal) from BType_ArApTotal a where b.typeid=a.btypeid  ) as YsTotal,
                (select sum(APTotal) from BType_ArApTotal a where b.typeid=a.btypeid  ) as YfTotal,
               --0 as YsTotal,0 as YfTotal,
                1 as Reason,0 as EcShopStoreID,'新增' as message,
                '' as Province,'' as city,'' as county,'' as address
                from btype b LEFT JOIN RaldalinCustomerRelations qc on qc.ErpBtypeID=b.bid and qc.shopID={0}
                left join RaldalinCustomerFail qpf on qpf.ErpBtypeID=b.bid and qpf.shopID={1}
                --left join (select usercode,count(0) as num from btype b where b.deleted=0 and b.sonnum=0 and LEFT(b.parid,5)='00001' GROUP BY b.usercode) g1 on g1.usercode=b.usercode and g1.num>1
                --left join (select FullName,count(0) as num from btype b where b.deleted=0 and b.sonnum=0 and LEFT(b.parid,5)='00001' GROUP BY b.FullName) g2 on g2.FullName=b.FullName and g2.num>1
                where b.deleted=0 and b.sonnum=0 and qc.ErpBtypeID is NULL  and qpf.ErpBtypeID is null and LEFT(b.parid,5)='00001'
                and NOT EXISTS (select usercode from btype b1 where b1.deleted=0 and b1.sonnum=0 and LEFT(b1.parid,5)='00001' and b1.bid!=b.bid and b1.usercode=b.usercode)
                --and g1.usercode is null and g2.FullName is null 
                {2}
               ",
                cfg.shopID, cfg.shopID, selectedWhere)
                );

            }
            if (isAllReason || reasonType.Contains("2"))
            {
                // Each later section is joined with UNION ALL only when something is already in
                // the builder, so the SQL never starts with a union.
                if (strSQL.Length > 0)
                {
                    strSQL.AppendLine(" union ALL ");
                }
                // Reason 2 (changed) needs an existing relation whose stored name or code differs
                // from btype. Rows whose usercode or fullname is shared by another leaf are left
                // out through the g1/g2 joins.
                strSQL.AppendFormat(@" 
                --修改
                select b.bid as ErpBtypeID,b.usercode as ErpBtypeNo,b.fullname as ErpBtypeName,b.tel1 as ErpBtypeTel,
                (select sum(ARTotal) from BType_ArApTotal a where b.typeid=a.btypeid  ) as YsTotal,
                (select sum(APTotal) from BType_ArApTotal a where b.typeid=a.btypeid  ) as YfTotal,
               -- 0 as YsTotal,0 as YfTotal,
                2 as Reason,qc.EcShopStoreID,'修改' as message,
                '' as Province,'' as city,'' as county,'' as address
                from btype b 
                LEFT JOIN RaldalinCustomerRelations qc on qc.ErpBtypeID=b.bid and qc.shopID={0}
                left join RaldalinCustomerFail qpf on qpf.ErpBtypeID=b.bid and qpf.shopID={0} 
                left join (select usercode,count(0) as num from btype b where b.deleted=0 and b.sonnum=0 and LEFT(b.parid,5)='00001' GROUP BY b.usercode) g1 on g1.usercode=b.usercode and g1.num>1
                left join (select FullName,count(0) as num from btype b where b.deleted=0 and b.sonnum=0 and LEFT(b.parid,5)='00001' GROUP BY b.FullName) g2 on g2.FullName=b.FullName and g2.num>1
               
                where b.deleted=0 and b.sonnum=0 and qc.ErpBtypeID is not NULL and qpf.ErpBtypeID is null and LEFT(b.parid,5)='00001'
                and (b.FullName!= qc.ErpBtypeName Or b.UserCode!=qc.ErpBtypeNo  
                -- or isnull((select sum(ARTotal) from BType_ArApTotal a where b.typeid=a.btypeid),0)!=ISNULL(qc.YsTotal,0) or 
                -- isnull((select sum(APTotal) from BType_ArApTotal a where b.typeid=a.btypeid),0)!=ISNULL(qc.YfTotal,0)
                )
                and g1.usercode is null and g2.FullName is null                ",
                 cfg.shopID);
            }
            if (isAllReason || reasonType.Contains("3"))
            {
                if (strSQL.Length > 0)
                {
                    strSQL.AppendLine(" union ALL ");
                }
                // Reason 3 (deleted) lists relation rows for the shop whose btype no longer
                // matches as a live '00001' row. The LEFT JOIN leaves b.bid null for those rows.
                strSQL.AppendFormat(@" 
                --删除
                select qc.ErpBtypeID,qc.ErpBtypeNo,qc.ErpBtypeName,'' as ErpBtypeTel,0 as YsTotal,0 as YfTotal,3 as Reason,qc.EcShopStoreID,'删除' as message,
               '' as province,'' as city,'' as county,'' as address
                from RaldalinCustomerRelations qc LEFT JOIN btype b on qc.ErpBtypeID = b.bid and qc.shopID ={0} and LEFT(b.parid,5)='00001' and b.deleted=0
                left join RaldalinCustomerFail qpf on qpf.ErpBtypeID=qc.ErpBtypeID and qpf.shopID={0} 
                where b.bid is NULL and qpf.ErpBtypeID is null and qc.shopID ={0}", cfg.shopID);
            }
            if (isAllReason || reasonType.Contains("4"))
            {
                if (strSQL.Length > 0)
                {
                    strSQL.AppendLine(" union ALL ");
                }
                // Reason 4 groups leaves by usercode with more than one row. ErpBtypeID and name
                // come from an arbitrary first btype row with that code.
                strSQL.Append(@" 
               --编号重复
                select(select top 1 b1.bid from btype b1 where b1.UserCode = b.UserCode) as ErpBtypeID,
                b.UserCode as ErpBtypeNo,
                (select top 1 b1.fullname from btype b1 where b1.UserCode = b.UserCode) as ErpBtypeName,'' as ErpBtypeTel,0 as YsTotal,0 as YfTotal,
                4 as Reason,0 as EcShopStoreID,'编号重复' as message,
                '' as province,'' as city,'' as county,'' as address
                 from btype b
                where b.deleted = 0 and b.sonnum = 0 and LEFT(b.parid,5)='00001'  
                " + selectedWhere + @"
                GROUP BY b.UserCode HAVING count(1) > 1 ");
            }
            if (isAllReason || reasonType.Contains("5"))
            {
                if (strSQL.Length > 0)
                {
                    strSQL.AppendLine(" union ALL ");
                }
                // Reason 5 lists the shop's fail records, carrying the stored failure message
                // instead of a fixed label.
                strSQL.AppendFormat(@"
                 ---失败列表
                 select qpf.ErpBtypeID,b.UserCode as ErpBtypeNo,b.fullname as ErpBtypeName,'' as ErpBtypeTel,0 as YsTotal,
                0 as YfTotal,5 as Reason,0 as EcShopStoreID,qpf.message,
                '' as province,'' as city,'' as county,'' as address
                 from RaldalinCustomerFail qpf
                 left join btype b on qpf.ErpBtypeID=b.bid
                 where  LEFT(b.parid,5)='00001'  and qpf.shopID={0} 
                ", cfg.shopID);
            }
            // If only unknown codes such as "9" were given, no section is built and the result
            // comes back with no list and zero counts.
            if (string.IsNullOrEmpty(strSQL.ToString()))
            {
                return result;
            }
            List<RaldalinCustomerRelations> listReason = new List<RaldalinCustomerRelations>();
            db.PageSize = pageSize;
            // The union becomes derived table y, so filters, sorting and paging apply across all
            // reasons together.
            db.AddSelect(string.Format("({0}) y", strSQL.ToString()), "y.ErpBtypeID");
            // The IN filter is added only when every part is all digits, so nothing but numbers is
            // pasted into the SQL. With "0,1" all sections are built, but the filter keeps only
            // reason 1 rows.
            if (ReasonType != "0" && !string.IsNullOrEmpty(ReasonType) && reasonType.All(r => r.Length > 0 && r.All(char.IsDigit)))
            {
                db.AddFilter("y.Reason in (" + ReasonType + ")");
            }
            if (!string.IsNullOrEmpty(ErpCustomerNo))
            {
                // Code and name searches are substring matches on the combined columns, so they
                // apply to every reason section.
                db.AddWhereByTextBox("y.ErpBtypeNo", ErpCustomerNo, global::RALDALIN.Client.Infrastructure.QueryOperator.Contains);
            }
            if (!string.IsNullOrEmpty(ErpCustomerName))
            {
                db.AddWhereByTextBox("y.ErpBtypeName", ErpCustomerName, global::RALDALIN.Client.Infrastructure.QueryOperator.Contains);
            }
            // Ordering by Reason groups new, changed, deleted, duplicate and failed rows in that
            // order across pages.
            db.SortColumnNames = "y.Reason asc";
            int pcount;
            int rcount = 0;
            // rcount and pcount come back from the paging call and describe the filtered union,
            // not a single section.
            listReason = db.GetResultToTable(pageCurrent, out rcount, out pcount).ToEntitiyList<RaldalinCustomerRelations>();
            result.list = listReason;
            result.count = rcount;
            result.pagecount = pcount;
            result.pageindex = pageCurrent;
            result.pagesize = pageSize;
            return result;
        }
    }
}
