/*
 * Builds, without running it, the SQL text that lists a shop's ERP customers (btype rows) by sync
 * status. Each reason code is one SELECT branch: 1 new, 2 changed, 3 deleted, 4 duplicate code, 5
 * recorded failure. The requested branches are joined with UNION ALL. The code and name filters
 * are bound as parameters on the passed db object rather than written into the text, so the caller
 * must run the returned SQL on that same db instance. The shop id is written directly into the
 * text.
 */
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.MethodResult;
using RALDALIN.Client.Model.QueryParam;
using System;
using System.Data;
using System.Linq;
using System.Text;

namespace RALDALIN.Client.Business.Sync.ERP.Version.A8.V993
{
    public class IxsaVanCustomerHelper
    {
        /// <summary>
        /// With isPart set, every btype-based branch except the failure list only returns customers
        /// chosen for the shop in RaldalinCustomerSelect. query.ReasonType must not be null,
        /// because it is split before any check.
        /// </summary>
        public static string GetCustomerCanNotSql(IDataBase db, GetCustomerCanNotQuery query,bool isPart = false)
        {
            // All UNION ALL branches must return the same column list. These three columns are
            // empty strings unless btype has a sheng column, in which case the real province, city
            // and county are read. Branches 3 to 5 always use literal empty strings.
            var province = "'' as Province,'' as city,'' as county,";
            if (db.GetBoolean("SELECT 1 FROM sysCOLUMNs WHERE id =object_id('btype') and name = 'sheng'"))
            {
                province = "b.sheng as Province,b.shi as city,b.xian as county,";
            }

            string joinTpl = "";
            if (isPart)
            {
                // A selection matches the customer's own typeid, or a ParId prefix as long as the
                // selected id, so picking a parent class also covers its descendants. For example,
                // erpCustomerId '00001' matches ParId '0000100005'.
                joinTpl = $" and  EXISTS(  select ID from RaldalinCustomerSelect where ( erpCustomerId=b.typeid or erpCustomerId=LEFT(b.ParId,len(erpCustomerId)) ) and shopId={query.shopId})";
            }

            // There are two filter builders because branches 1, 2, 4 and 5 filter on btype (alias
            // b), while the deleted branch has only the relation row qc to filter on.
            StringBuilder searchWhere1 = new StringBuilder();
            StringBuilder searchWhere2 = new StringBuilder();
            if (!string.IsNullOrWhiteSpace(query.ErpCustomerNo))
            {
                // The value is wrapped as %value%, so "A1" matches any code containing A1.
                db.AddInParam("ErpCustomerNo", "%" + query.ErpCustomerNo + "%");
                searchWhere1.Append(" and b.usercode like @ErpCustomerNo");
                searchWhere2.Append(" and qc.ErpBtypeNo like @ErpCustomerNo");
            }
            if (!string.IsNullOrWhiteSpace(query.ErpCustomerName))
            {
                db.AddInParam("ErpCustomerName", "%" + query.ErpCustomerName + "%");
                searchWhere1.Append(" and b.fullname like @ErpCustomerName");
                searchWhere2.Append(" and qc.ErpBtypeName like @ErpCustomerName");
            }
            // Split never yields an empty array, so "0" or an empty entry is what selects every
            // branch. For example, "" becomes [""] and selects all five branches, while "1,3"
            // builds only the new and deleted branches.
            var reasonTypeArray = query.ReasonType.Split(',');
            var isAll = reasonTypeArray.Length == 0 || reasonTypeArray.Contains("0") || reasonTypeArray.Contains("");

            var strSql = new StringBuilder();
            // New: an undeleted leaf customer (sonnum=0) under parid prefix 00001, with no
            // relation and no failure record for this shop. Its usercode must also be unique among
            // such customers, since duplicates go to reason 4.
            if (isAll || reasonTypeArray.Contains("1"))
            {
                strSql.Append($@" 
                select b.bid as ErpBtypeID,b.usercode as ErpBtypeNo,b.fullname as ErpBtypeName,b.tel1 as ErpBtypeTel,
                (select sum(ARTotal) from BType_ArApTotal a where b.typeid=a.btypeid  ) as YsTotal,
                (select sum(APTotal) from BType_ArApTotal a where b.typeid=a.btypeid  ) as YfTotal,
                ar.FullName as Area,1 as Reason,0 as EcShopStoreID,'新增' as message,
                {province}b.TelAndAddress as address,b.Comment Remark,isnull(bp.fullname,'') parName 
                from btype b LEFT JOIN RaldalinCustomerRelations qc on qc.ErpBtypeID=b.bid and qc.shopID={query.shopId} 
                left join btype bp on bp.soncount > 0 and bp.parid not in ('root','00000')  and b.parid = bp.typeId 
                left join RaldalinCustomerFail qpf on qpf.ErpBtypeID=b.bid and qpf.shopID={query.shopId}
                left join AreaType ar on ar.typeId=b.AreaTypeID
                where b.deleted=0 and b.sonnum=0 and qc.ErpBtypeID is NULL  and qpf.ErpBtypeID is null and LEFT(b.parid,5)='00001'
                and NOT EXISTS (select usercode from btype b1 where b1.deleted=0 and b1.sonnum=0 and LEFT(b1.parid,5)='00001' and b1.bid!=b.bid and b1.usercode=b.usercode)
                {searchWhere1}
                {joinTpl}
               ");
            }
            if (isAll || reasonTypeArray.Contains("2"))
            {
                // The separator is only needed when an earlier branch has already been written.
                if (strSql.Length > 0)
                {
                    strSql.AppendLine(" union ALL ");
                }

                // Changed: a related customer whose current name or code differs from what the
                // relation stored. The g1 join drops customers whose usercode is shared by more
                // than one live leaf, leaving those to reason 4.
                strSql.Append($@" 
                -- 修改
                select b.bid as ErpBtypeID,b.usercode as ErpBtypeNo,b.fullname as ErpBtypeName,b.tel1 as ErpBtypeTel,
                (select sum(ARTotal) from BType_ArApTotal a where b.typeid=a.btypeid  ) as YsTotal,
                (select sum(APTotal) from BType_ArApTotal a where b.typeid=a.btypeid  ) as YfTotal,
                 ar.FullName as Area,2 as Reason,qc.EcShopStoreID,'修改' as message,
                {province}b.TelAndAddress as address,b.Comment Remark,isnull(bp.fullname,'') parName 
                from btype b 
                left join btype bp on bp.soncount > 0 and bp.parid not in ('root','00000')  and b.parid = bp.typeId 
                LEFT JOIN RaldalinCustomerRelations qc on qc.ErpBtypeID=b.bid and qc.shopID={query.shopId}
                left join RaldalinCustomerFail qpf on qpf.ErpBtypeID=b.bid and qpf.shopID={query.shopId} 
                left join (select usercode,count(0) as num from btype b where b.deleted=0 and b.sonnum=0 and LEFT(b.parid,5)='00001' GROUP BY b.usercode) g1 on g1.usercode=b.usercode and g1.num>1 
                left join AreaType ar on ar.typeId=b.AreaTypeID
                where b.deleted=0 and b.sonnum=0 and qc.ErpBtypeID is not NULL and qpf.ErpBtypeID is null and LEFT(b.parid,5)='00001'
                and (b.FullName!= qc.ErpBtypeName Or b.UserCode!=qc.ErpBtypeNo)
                and g1.usercode is null 
                {searchWhere1}
                {joinTpl}
                ");
               
            }

            if (isAll || reasonTypeArray.Contains("3"))
            {
                if (strSql.Length > 0)
                {
                    strSql.AppendLine(" union ALL ");
                }

                // Deleted: a relation for this shop whose customer is no longer found live under 00001.
                // Customers with a failure record are excluded.
                strSql.Append($@" 
                --删除
                select qc.ErpBtypeID,qc.ErpBtypeNo,qc.ErpBtypeName,'' as ErpBtypeTel,0 as YsTotal,0 as YfTotal,'' Area,3 as Reason,qc.EcShopStoreID,'删除' as message,
                '' as province,'' as city,'' as county,'' as address,'' Remark,'' parName 
                from RaldalinCustomerRelations qc LEFT JOIN btype b on qc.ErpBtypeID = b.bid and qc.shopID ={query.shopId} and LEFT(b.parid,5)='00001' and b.deleted=0
                left join RaldalinCustomerFail qpf on qpf.ErpBtypeID=qc.ErpBtypeID and qpf.shopID={query.shopId} 
                where b.bid is NULL and qpf.ErpBtypeID is null and qc.shopID ={query.shopId}
                {searchWhere2}
                ");
            }

            if (isAll || reasonTypeArray.Contains("4"))
            {
                if (strSql.Length > 0)
                {
                    strSql.AppendLine(" union ALL ");
                }

                // Duplicate code: one row per usercode held by two or more live leaf customers
                // under 00001. The id and name come from a top 1 lookup with no ordering and no
                // deleted or parid filter, so which same-code row supplies them is not fixed.
                strSql.Append($@" 
               --编号重复
                select(select top 1 b1.bid from btype b1 where b1.UserCode = b.UserCode) as ErpBtypeID,
                b.UserCode as ErpBtypeNo,
                (select top 1 b1.fullname from btype b1 where b1.UserCode = b.UserCode) as ErpBtypeName,'' as ErpBtypeTel,0 as YsTotal,0 as YfTotal,'' Area,
                4 as Reason,0 as EcShopStoreID,'编号重复' as message,
                '' as province,'' as city,'' as county,'' as address,'' Remark,'' parName 
                 from btype b 
                where b.deleted = 0 and b.sonnum = 0 and LEFT(b.parid,5)='00001' 
                {searchWhere1}
                {joinTpl}
                GROUP BY b.UserCode HAVING count(1) > 1");
            }
            if (isAll || reasonTypeArray.Contains("5"))
            {
                if (strSql.Length > 0)
                {
                    strSql.AppendLine(" union ALL ");
                }

                // Failures: the message comes from the failure record itself. Because the parid
                // test sits in WHERE, failure rows whose btype row is missing fall out of the
                // result.
                strSql.Append($@"
                 ---失败列表
                 select qpf.ErpBtypeID,b.UserCode as ErpBtypeNo,b.fullname as ErpBtypeName,'' as ErpBtypeTel,0 as YsTotal,0 as YfTotal,'' Area,5 as Reason,
                 0 as EcShopStoreID,qpf.message,
                 '' as province,'' as city,'' as county,'' as address,'' Remark,'' parName 
                 from RaldalinCustomerFail qpf
                 left join btype b on qpf.ErpBtypeID=b.bid
                 where  LEFT(b.parid,5)='00001'  and qpf.shopID={query.shopId} 
                {searchWhere1}                
                ");
            }

            // Branches without a matching reason code are never appended, so an unknown code such
            // as "9" yields an empty string.
            return strSql.ToString();
        }
    }
}
