/*
 * Builds the ERP customer (btype) queries used to choose which customers sync to a shop and to
 * report how ERP data differs from what was synced. GetBtypeList pages through one parent level of
 * customers not yet chosen. AddRaldalinSyncCustomer records the chosen ones in
 * RaldalinCustomerSelect. GetCustomerCanNot compares btype with RaldalinCustomerRelations and
 * RaldalinCustomerFail for the chosen customers and their descendants, and tags each row with a
 * reason code. All three share RaldalinCustomerSelect keyed by shopId.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Infrastructure.DataBase;
using System.Data;
using RALDALIN.Client.Model;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.Log;
using System.Data.SqlClient;


namespace RALDALIN.Client.Business.Sync.ERP.Version.HH.Base
{
    public class Customer2 : ICustomer2
    {
        public override QueryListResult<BtypeInfo> GetBtypeList(IDataBase db, int shopId
            , int pageIndex, int pageSize, string pareId, string keyword)
        {

            // A null or empty parent falls back to "00000", which lists that level. Quotes are
            // doubled because both values are formatted straight into the SQL text. The keyword is
            // matched anywhere in bfullname.
            if (pareId.IsNullOrEmpty())
            {
                pareId = "00000";
            }
            string sqlWhere = string.Format(" and ParId = '{0}' ", pareId.Replace("'", "''"));
            if (!keyword.IsNullOrEmpty())
            {
                sqlWhere += string.Format(" and bfullname like '%{0}%'", keyword.Replace("'", "''"));
            }
            // Stopped and deleted customers are excluded. So is any customer already in
            // RaldalinCustomerSelect for this shop, so customers that were already chosen do not
            // appear again.
            string sqlSelect = string.Format(@"select btypeid BtypeID,parid ParID,soncount Soncount,busercode BUserCode,bfullname BFullName 
                                from btype a where a.isStop=0 
                               and not exists(select erpCustomerId from RaldalinCustomerSelect where a.btypeid = erpCustomerId and shopId = {0})  and a.deleted=0 {1} ", shopId, sqlWhere);

            int count = 0;
            int pagecount = 0;
            db.PageSize = pageSize;
            db.AddSelect("(" + sqlSelect + ")y", "y.BtypeID");
            DataTable dt = db.GetResultToTable(pageIndex, out count, out pagecount);
            return new QueryListResult<BtypeInfo>()
            {
                list = dt.ToEntitiyList<BtypeInfo>(),
                count = count,
                pagecount = pagecount,
                pageindex = pageIndex,
                pagesize = pageSize
            };
        }

        public override QueryListResult<RaldalinCustomerRelations> GetCustomerCanNot(IDataBase db, RaldalinConfig cfg, string ReasonType, string ErpCustomerNo, string ErpCustomerName, int pageCurrent, int pageSize)
        {
            QueryListResult<RaldalinCustomerRelations> result = new QueryListResult<RaldalinCustomerRelations>();
            int ShopId = cfg.shopID;

            // ReasonType is a comma-separated list of codes 1 to 5, and it must not be null. isAll
            // is set when the list holds "0" or an empty entry. For example, "" splits into one
            // empty string and selects every section. "1,3" builds only the new and deleted
            // sections.
            string[] strSplits = ReasonType.Split(',');
            bool isAll = strSplits.Length == 0 || strSplits.Contains("0") || strSplits.Contains("");//是否获取全部
            // Keeps a customer if it was selected for this shop, or if a selected id is a prefix
            // of its ParId. For example, a selected '00001' and a row whose ParId is '0000100002'
            // give LEFT('0000100002', 5) = '00001', which matches. This is how children of a
            // chosen parent are included.
            string strExistsSql = " and  EXISTS(  select ID from RaldalinCustomerSelect where ( erpCustomerId=b.btypeId or erpCustomerId=LEFT(b.ParId,len(erpCustomerId)) ) and shopId=" + cfg.shopID + ")";

            StringBuilder sb = new StringBuilder();

            //新增   已选父级客户的子级新增客户 也会显示
            if (isAll || strSplits.Contains("1"))
            {
                // Reason 1 (new) covers active, non-deleted leaf customers with neither a relation
                // row nor a fail row for this shop. Their busercode must also be unique among
                // non-deleted leaves; duplicate codes are reported as reason 4 instead.
                sb.Append(string.Format(@" select b.brec as ErpBtypeID,b.busercode as ErpBtypeNo,b.bfullname as ErpBtypeName,
                b.moPhone as ErpBtypeTel,b.ARTotal as YsTotal,b.APTotal as YfTotal,1 as Reason,0 as EcShopStoreID,'新增' as message,
                '' as province,'' as city,'' as county,b.Area as address
                from btype b LEFT JOIN RaldalinCustomerRelations qc on qc.ErpBtypeID=b.brec and qc.shopID={0}
                left join RaldalinCustomerFail qpf on qpf.ErpBtypeID=b.brec and qpf.shopID={1}
                where b.deleted=0 and b.isStop = 0 and b.bsonnum=0 and qc.ErpBtypeID is NULL  and qpf.ErpBtypeID is null
                and Not EXISTS(select busercode from btype where deleted=0 and bsonnum=0 and busercode=b.busercode and b.brec!=brec )
                {2}
               ", cfg.shopID, cfg.shopID, strExistsSql));
            }


            //修改 
            if (isAll || strSplits.Contains("2"))
            {
                // The sections are joined with UNION ALL, so every section must return the same
                // columns in the same order. A new column has to be added to all five.
                if (sb.Length > 0)
                {
                    sb.AppendLine(" union ALL ");
                }
                // Reason 2 (changed) covers mapped customers whose name, code, receivable total or
                // payable total differs from the stored relation. Null totals on either side
                // compare as 0.
                sb.AppendFormat(@" 
                --修改 
                 select b.brec as ErpBtypeID,b.busercode as ErpBtypeNo,b.bfullname as ErpBtypeName,
                 b.moPhone as ErpBtypeTel,b.ARTotal as YsTotal,b.APTotal as YfTotal,2 as Reason,qc.EcShopStoreID,'修改' as message,
                 '' as province,'' as city,'' as county,b.Area as address
                 from btype b LEFT JOIN RaldalinCustomerRelations qc on qc.ErpBtypeID=b.brec and qc.shopID={0}
                 left join RaldalinCustomerFail qpf on qpf.ErpBtypeID=b.brec and qpf.shopID={0}
                 where b.deleted=0 and b.isStop = 0 and b.bsonnum=0 and qc.ErpBtypeID is not NULL and qpf.ErpBtypeID is null
                 and (b.bFullName!= qc.ErpBtypeName Or b.bUserCode!=qc.ErpBtypeNo or isnull(b.ARTotal,0)!=isnull(qc.YsTotal,0) or isnull(b.APTotal,0)!=isnull(qc.YfTotal,0) )
                 and Not EXISTS(select busercode from btype where deleted=0 and bsonnum=0 and busercode=b.busercode and b.brec!=brec )
                ", ShopId);
            }

            //删除
            if (isAll || strSplits.Contains("3"))
            {
                if (sb.Length > 0)
                {
                    sb.AppendLine(" union ALL ");
                }
                // Reason 3 (deleted) covers relation rows with no matching btype. Because
                // b.deleted=0 is part of the join condition, a customer marked deleted counts as
                // missing. This section does not apply the selection filter.
                sb.AppendFormat(@" 
                --删除
                select qc.ErpBtypeID,qc.ErpBtypeNo,qc.ErpBtypeName,'' as ErpBtypeTel,0 as YsTotal ,0 as YfTotal,3 as Reason,qc.EcShopStoreID,'删除' as message,
                '' as province,'' as city,'' as county,'' as address
                from RaldalinCustomerRelations qc 
                LEFT JOIN btype b on qc.ErpBtypeID = b.brec  and  b.deleted=0  and qc.shopID ={0} 
                left join RaldalinCustomerFail qpf on qpf.ErpBtypeID=qc.ErpBtypeID and qpf.shopID={0} 
                where b.brec is NULL and qpf.ErpBtypeID is  null and qc.shopID ={0}", ShopId);
            }
            //编号重复
            if (isAll || strSplits.Contains("4"))
            {
                if (sb.Length > 0)
                {
                    sb.AppendLine(" union ALL ");
                }
                // Reason 4 returns one row per bUserCode shared by more than one non-deleted leaf
                // among the selected customers. The top 1 subqueries have no ORDER BY and no
                // deleted filter, so they take an arbitrary brec and name for that code from all
                // of btype.
                sb.Append(@" 
               --编号重复
                select(select top 1 b1.brec from btype b1 where b1.bUserCode = b.bUserCode) as ErpBtypeID,
                b.BUserCode as ErpBtypeNo,
                (select top 1 b1.bfullname from btype b1 where b1.bUserCode = b.bUserCode) as ErpBtypeName,'' as ErpBtypeTel,0 as YsTotal ,0 as YfTotal,
                4 as Reason,0 as EcShopStoreID,'编号重复' as message,
               '' as province,'' as city,'' as county,'' as address
                 from btype b
                where b.deleted = 0 and b.bsonnum = 0 
                " + strExistsSql + @"
                and not exists (select 1 from RaldalinCustomerFail qpf where qpf.ErpBtypeID=b.brec and qpf.shopID=" + ShopId + @")
                GROUP BY b.bUserCode HAVING count(1) > 1
                ");
            }
            //失败列表  
            if (isAll || strSplits.Contains("5"))
            {
                if (sb.Length > 0)
                {
                    sb.AppendLine(" union ALL ");
                }
                // Reason 5 lists every fail row for the shop together with its stored message. The
                // left join keeps failures whose btype no longer exists; their code and name come
                // back null.
                sb.AppendFormat(@"
                 ---失败列表
                 select qpf.ErpBtypeID,b.bUserCode as ErpBtypeNo,b.bfullname as ErpBtypeName,'' as ErpBtypeTel,0 as YsTotal ,0 as YfTotal,5 as Reason,0 as EcShopStoreID,qpf.message,
                '' as province,'' as city,'' as county,'' as address
                 from RaldalinCustomerFail qpf
                 left join btype b on qpf.ErpBtypeID=b.brec 
                 where qpf.shopID={0}
                ", ShopId);
            }

            // Nothing was built when no known code was requested, for example "6". The result then
            // returns with its default values, without running a query.
            if (string.IsNullOrEmpty(sb.ToString()))
            {
                return result;
            }

            //分页
            List<RaldalinCustomerRelations> list = new List<RaldalinCustomerRelations>();

            db.PageSize = pageSize;
            // The union becomes derived table y. The number and name filters are added as Like
            // conditions on the outer query, and rows are sorted by Reason so each group appears
            // in code order.
            db.AddSelect(string.Format("({0}) y", sb.ToString()), "y.ErpBtypeID");

            if (!string.IsNullOrEmpty(ErpCustomerNo))
            {
                db.AddWhereByTextBox("y.ErpBtypeNo", ErpCustomerNo, QueryOperator.Like);
            }

            if (!string.IsNullOrEmpty(ErpCustomerName))
            {
                db.AddWhereByTextBox("y.ErpBtypeName", ErpCustomerName, QueryOperator.Like);
            }
            
            db.SortColumnNames = "y.Reason asc";
            int pageAcount;
            int totalCount = 0;

            list = db.GetResultToTable(pageCurrent, out totalCount, out pageAcount).ToEntitiyList<RaldalinCustomerRelations>();
            result.list = list;
            result.count = totalCount;
            result.pagecount = pageAcount;
            result.pageindex = pageCurrent;
            result.pagesize = pageSize;
            return result;
        }

        public override bool AddRaldalinSyncCustomer(IDataBase db, int shopId, string bIds)
        {
            // bIds is a comma-separated list of btypeids. Wrapping both sides in commas makes only
            // whole ids match: for bIds "A,B" the search text is ",A,B,", so ",A," is found but
            // ",AB," is not. A null bIds formats as empty text and matches no row.
            string sql = @"insert into RaldalinCustomerSelect (erpCustomerId, erpCustomerNo, ErpCustomerName, shopId)  select btypeid, busercode, bfullname,{0} from btype where CHARINDEX(',' + btypeid + ',', ',' + '{1}' + ',') > 0";

            sql = string.Format(sql, shopId, bIds == null ? bIds : bIds.Replace("'", "''"));
            return db.ExecSQL(sql);
        }
    }
}
