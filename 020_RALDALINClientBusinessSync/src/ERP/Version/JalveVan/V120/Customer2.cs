/*
 * Reads ERP partners from AA_Partner and AA_PartnerClass. Tracks which of them a shop syncs
 * through the RaldalinCustomerSelect, RaldalinCustomerRelations and RaldalinCustomerFail tables.
 * AddRaldalinSyncCustomer copies one partner into the shop's selection. GetBtypeList pages through
 * enabled partners not yet selected. GetCustomerCanNot pages through partners by the reason they
 * need attention. The paging methods pass a SQL subquery to the IDataBase, set its page size,
 * filters and sort, then read back one page plus the totals.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;

namespace RALDALIN.Client.Business.Sync.ERP.Version.JalveVan.V120
{
    public  class Customer2 : global::RALDALIN.Client.Business.Sync.ERP.Interface.ICustomer2
    {
        private const string SysBaseDataName = "raldalin_sys_data..";

        /// <summary>
        /// bIds must parse as a single integer; anything else, a comma list included, returns false
        /// without touching the database. An id absent from AA_Partner makes the insert-select copy
        /// no row.
        /// </summary>
        public override bool AddRaldalinSyncCustomer(IDataBase db, int shopId, string bIds)
        {
            int bId;
            if (!int.TryParse(bIds, out bId))
            {
                return false;
            }
            // Placeholders are out of order: {0} is the shop id, {1} the partner id and {2} the
            // database prefix, matching the Format call below.
            string sql = "insert into {2}RaldalinCustomerSelect (erpCustomerId, erpCustomerNo, ErpCustomerName, shopId)  select id, code, name,{0} from AA_Partner where id={1}";
            sql = string.Format(sql, shopId, bId, SysBaseDataName);
            return db.ExecSQL(sql);
        }

        public override QueryListResult<BtypeInfo> GetBtypeList(IDataBase db, int shopId, int pageIndex, int pageSize, string pareId, string keyword)
        {
            if (pareId.IsNullOrEmpty())
            {
                pareId = "00001";
            }
            string sqlKeyword = "";
            if (!keyword.IsNullOrEmpty())
            {
                // Single quotes are doubled so the keyword stays inside the SQL literal. It
                // matches any part of the partner name.
                sqlKeyword += string.Format(" and a.name like '%{0}%'", keyword.Replace("'", "''"));
            }
            // Lists only enabled partners of types 211 or 228 in enabled classes, and leaves out
            // any partner already in this shop's selection.
            string sql = string.Format(@"SELECT a.id AS BtypeID, p.id AS ParID,a.code AS BUserCode,a.name AS BFullName 
                FROM AA_PartnerClass p LEFT JOIN AA_Partner a ON a.idpartnerclass=p.id 
                WHERE a.partnerType IN(211,228) and a.disabled=0 and p.disabled=0
                and not exists(select erpCustomerId from {0}RaldalinCustomerSelect where a.id = erpCustomerId and shopId = {1}) {2} ", SysBaseDataName, shopId, sqlKeyword);
            int total = 0;
            int count = 0;
            db.PageSize = pageSize;
            // The query goes to AddSelect as derived table y along with y.BtypeID.
            // GetResultToTable then returns the requested page and fills total and count, which
            // become count and pagecount of the result.
            db.AddSelect("(" + sql + ")y", "y.BtypeID");
            var dt = db.GetResultToTable(pageIndex, out total, out count);
            return new QueryListResult<BtypeInfo>
            {
                list = dt.ToEntitiyList<BtypeInfo>(),
                count = total,
                pagecount = count,
                pageindex = pageIndex,
                pagesize = pageSize
            };
        }
        /// <summary>
        /// 同步不了的客户
        /// </summary>
        public override QueryListResult<RaldalinCustomerRelations> GetCustomerCanNot(IDataBase db,RaldalinConfig cfg, string ReasonType, string ErpCustomerNo, string ErpCustomerName, int pageCurrent, int pageSize)
        {
            // ReasonType is a comma list of reason codes 1 to 5. A '0' or an empty token, which
            // includes an empty ReasonType, selects every branch.
            var arr = ReasonType.Split(',');
            bool flagAll = arr.Length == 0 || arr.Contains("0") || arr.Contains("");
            // Limits a branch to partners this shop has selected. Only the reason 1 and reason 4
            // queries use it.
            string sqlShopSelected = string.Format(" and  EXISTS(  select ID from {0}RaldalinCustomerSelect where erpCustomerId=b.id and shopId={1})", SysBaseDataName, cfg.shopID);
            StringBuilder sbSql = new StringBuilder();
            // Reason 1, new: an enabled, selected partner that has no relation or failure row for
            // this shop and whose code no other enabled partner shares.
            if (flagAll || arr.Contains("1"))
            {
                sbSql.Append(string.Format(@" SELECT b.id as ErpBtypeID,b.code as ErpBtypeNo,b.name as ErpBtypeName,b.customeraddressphone as ErpBtypeTel,
                 0 as YsTotal,0 as YfTotal,
                1 as Reason,0 as EcShopStoreID,'新增' as message
                from AA_Partner b LEFT JOIN {0}RaldalinCustomerRelations qc on qc.ErpBtypeID=b.id and qc.shopID={1}
                left join {2}RaldalinCustomerFail qpf on qpf.ErpBtypeID=b.id and qpf.shopID={3}
                --left join (select usercode,count(0) as num from btype b where b.deleted=0 and b.sonnum=0 and LEFT(b.parid,5)='00001' GROUP BY b.usercode) g1 on g1.usercode=b.usercode and g1.num>1
                --left join (select FullName,count(0) as num from btype b where b.deleted=0 and b.sonnum=0 and LEFT(b.parid,5)='00001' GROUP BY b.FullName) g2 on g2.FullName=b.FullName and g2.num>1
                WHERE b.disabled=0 and qc.ErpBtypeID is NULL  and qpf.ErpBtypeID is null 
                and NOT EXISTS (select code from AA_Partner b1 where b1.disabled=0 and b1.id!=b.id and b1.code=b.code)
                --and g1.usercode is null and g2.FullName is null 
                {4}
               ", SysBaseDataName, cfg.shopID, SysBaseDataName, cfg.shopID, sqlShopSelected));
            }
            // Reason 2, modified: a linked partner whose current name or code differs from what
            // the relation stores, with no failure row. Joins g1 and g2 find codes and names
            // shared by several enabled partners, and requiring both to be null leaves those
            // partners out.
            if (flagAll || arr.Contains("2"))
            {
                if (sbSql.Length > 0)
                {
                    sbSql.AppendLine(" union ALL ");
                }
                sbSql.Append(string.Format(@" 
                --修改
                select b.id as ErpBtypeID,b.code as ErpBtypeNo,b.name as ErpBtypeName,b.customeraddressphone as ErpBtypeTel,
                0 as YsTotal,0 as YfTotal,
                2 as Reason,qc.EcShopStoreID,'修改' as message
                from AA_Partner b 
                LEFT JOIN {0}RaldalinCustomerRelations qc on qc.ErpBtypeID=b.id and qc.shopID={1}
                left join {2}RaldalinCustomerFail qpf on qpf.ErpBtypeID=b.id and qpf.shopID={3} 
                left join (select code,count(0) as num from AA_Partner b where b.disabled=0 GROUP BY b.code) g1 on g1.code=b.code and g1.num>1
                left join (select Name,count(0) as num from AA_Partner b where b.disabled=0 GROUP BY b.Name) g2 on g2.Name=b.Name and g2.num>1               
                where b.disabled=0  and qc.ErpBtypeID is not NULL and qpf.ErpBtypeID is null
                and (b.Name!= qc.ErpBtypeName Or b.Code!=qc.ErpBtypeNo  
                )
                and g1.code is null and g2.Name is null ", SysBaseDataName, cfg.shopID, SysBaseDataName, cfg.shopID));
            }
            // Reason 3, deleted: a relation row of this shop whose partner no longer exists in
            // AA_Partner. Its id, code and name come from the relation itself.
            if (flagAll || arr.Contains("3"))
            {
                if (sbSql.Length > 0)
                {
                    sbSql.AppendLine(" union ALL ");
                }
                sbSql.Append(string.Format(@" 
                --删除
                select qc.ErpBtypeID,qc.ErpBtypeNo,qc.ErpBtypeName,'' as ErpBtypeTel,0 as YsTotal,0 as YfTotal,3 as Reason,qc.EcShopStoreID,'删除' as message
                from {0}RaldalinCustomerRelations qc LEFT JOIN AA_Partner b on qc.ErpBtypeID = b.id and qc.shopID ={1}
                left join {2}RaldalinCustomerFail qpf on qpf.ErpBtypeID=qc.ErpBtypeID and qpf.shopID={3} 
                where b.id is NULL and qpf.ErpBtypeID is null and qc.shopID ={4}", SysBaseDataName, cfg.shopID, SysBaseDataName, cfg.shopID, cfg.shopID));
            }
            // Reason 4 adds two selects. They give one row per code and one per name used by more
            // than one enabled, selected partner, each showing the first matching partner's id and
            // its other field.
            if (flagAll || arr.Contains("4"))
            {
                if (sbSql.Length > 0)
                {
                    sbSql.AppendLine(" union ALL ");
                }
                sbSql.Append(@" 
               --编号重复
                select(select top 1 b1.id from AA_Partner b1 where b1.Code = b.Code) as ErpBtypeID,
                b.Code as ErpBtypeNo,
                (select top 1 b1.name from AA_Partner b1 where b1.Code = b.Code) as ErpBtypeName,'' as ErpBtypeTel,0 as YsTotal,0 as YfTotal,
                4 as Reason,0 as EcShopStoreID,'编号重复' as message
                 from AA_Partner b
                where b.disabled = 0 
                " + sqlShopSelected + @"
                GROUP BY b.Code HAVING count(1) > 1

                UNION all--名称重复
                select(select top 1 b1.id from AA_Partner b1 where b1.Name = b.Name) as ErpBtypeID,
                (select top 1 b1.Code from AA_Partner b1 where b1.Name = b.Name) as ErpBtypeNo,
                b.Name as ErpBtypeName,'' as ErpBtypeTel,0 as YsTotal,0 as YfTotal,
                4 as Reason,0 as EcShopStoreID,'名称重复' as message
                 from AA_Partner b
                where b.disabled = 0 
                " + sqlShopSelected + @"
                GROUP BY b.Name HAVING count(1) > 1");
            }
            // Reason 5 lists every failure row of the shop with its stored message and the
            // partner's current code and name.
            if (flagAll || arr.Contains("5"))
            {
                if (sbSql.Length > 0)
                {
                    sbSql.AppendLine(" union ALL ");
                }
                sbSql.Append(string.Format(@"
                 ---失败列表
                 select qpf.ErpBtypeID,b.Code as ErpBtypeNo,b.name as ErpBtypeName,'' as ErpBtypeTel,0 as YsTotal,0 as YfTotal,5 as Reason,0 as EcShopStoreID,qpf.message
                 from {0}RaldalinCustomerFail qpf
                 left join AA_Partner b on qpf.ErpBtypeID=b.id
                 where qpf.shopID={1} 
                ", SysBaseDataName, cfg.shopID));
            }
            // Empty only when no token names a branch, e.g. ReasonType '7', which returns an empty
            // result without querying.
            if (string.IsNullOrEmpty(sbSql.ToString()))
            {
                return new QueryListResult<RaldalinCustomerRelations>();
            }
            db.PageSize = pageSize;
            db.AddSelect(string.Format("({0}) y", sbSql.ToString()), "y.ErpBtypeID");
            // Numeric tokens become a Reason filter. So '0,2' builds every branch through flagAll
            // but keeps only reason 2 rows, while a plain '0' or an empty ReasonType skips the
            // filter.
            List<int> reasonIds = new List<int>();
            foreach (var item in arr)
            {
                int reason;
                if (int.TryParse(item, out reason))
                {
                    reasonIds.Add(reason);
                }
            }
            if (ReasonType != "0" && !string.IsNullOrEmpty(ReasonType) && reasonIds.Any())
            {
                db.AddFilter("y.Reason in (" + string.Join(",", reasonIds) + ")");
            }
            if (!string.IsNullOrEmpty(ErpCustomerNo))
            {
                db.AddWhereByTextBox("y.ErpBtypeNo", ErpCustomerNo, QueryOperator.Like);
            }
            if (!string.IsNullOrEmpty(ErpCustomerName))
            {
                db.AddWhereByTextBox("y.ErpBtypeName", ErpCustomerName, QueryOperator.Like);
            }
            // Sorting by reason places new partners before modified, deleted, duplicate and failed
            // ones.
            db.SortColumnNames = "y.Reason asc";
            int total = 0;
            int count = 0;
            var list = db.GetResultToTable(pageCurrent, out total, out count).ToEntitiyList<RaldalinCustomerRelations>();
            return new QueryListResult<RaldalinCustomerRelations>
            {
                list = list,
                count = total,
                pagecount = count,
                pageindex = pageCurrent,
                pagesize = pageSize
            };
        }
    }
}
