/*
 * Builds the SQL that lists ERP customers (btype rows) not in step with the shop's
 * RaldalinCustomerRelations. The SQL is a UNION ALL of up to five branches, each tagged with a
 * Reason: 1 new, 2 changed, 3 deleted, 4 duplicate user code, 5 recorded failure. Text filters are
 * bound as parameters on the passed db, so the returned string must run on that same instance.
 * Every branch yields the same fifteen columns in the same order, as the union requires.
 */
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.QueryParam;
using RALDALIN.Client.Model.Enum;
using RALDALIN.Client.Infrastructure.Extension;
using System;
using System.Linq;
using System.Text;
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Business.Sync.ERP.Version.HH.V150;
using RALDALIN.Client.Infrastructure;
 



namespace RALDALIN.Client.Business.Sync.ERP.Version.HH.V162
{
    public    class HHCustomerHelper
    {
        /// <summary>
        /// 查询不可以同步的客户
        /// </summary>
        public static string   GetCustomerCanNotSql(IDataBase db, GetCustomerCanNotQuery query, bool isPart = false)
        {
            string swhere = "";
            if (isPart)
            {
                // The selection match accepts either the customer itself or a parent-path prefix.
                // For example, a selected id "0001" matches every customer whose ParId starts with
                // "0001".
                swhere = string.Format(@" and  EXISTS(  select ID from RaldalinCustomerSelect where ( erpCustomerId=b.btypeId or erpCustomerId=LEFT(b.ParId,len(erpCustomerId)) ) and shopId={0})", query.shopId);
            }

            // swhere2 filters live btype columns for branches 1, 2, 4 and 5. swhere3 filters the
            // relation table's stored number and name for the deleted branch, where no btype row
            // exists.
            StringBuilder swhere2 = new StringBuilder();
            StringBuilder swhere3 = new StringBuilder();
            if (!string.IsNullOrWhiteSpace(query.ErpCustomerNo))
            {
                // Wrapping the value in % gives a contains match, and both builders reuse the same
                // parameter.
                db.AddInParam("ErpCustomerNo", "%" + query.ErpCustomerNo + "%");
                swhere2.Append(" and b.busercode like @ErpCustomerNo");
                swhere3.Append(" and qc.ErpBtypeNo like @ErpCustomerNo");
            }
            if (!string.IsNullOrWhiteSpace(query.ErpCustomerName))
            {
                db.AddInParam("ErpCustomerName", "%" + query.ErpCustomerName + "%");
                swhere2.Append(" and b.bfullname like @ErpCustomerName");
                swhere3.Append(" and qc.ErpBtypeName like @ErpCustomerName");
            }
            // ReasonType must be non-null. "0" or any empty entry selects all branches. For
            // example, "1,3" yields the new and deleted branches only, while "2," contains an
            // empty entry and so yields all five.
            var reasonType = query.ReasonType.Split(',');
            bool isAll = reasonType.Length == 0 || reasonType.Contains("0") || reasonType.Contains("");

            StringBuilder sql = new StringBuilder();
            //新增加的客户No
            if (isAll || reasonType.Contains("1"))
            {
                // A row counts as new when it is a leaf, active and undeleted, has no relation or
                // failure record for the shop, and has a user code unique among leaves. Rows with
                // duplicated codes go to branch 4 instead.
                sql.Append(string.Format(@"
                select b.brec as ErpBtypeID,b.busercode as ErpBtypeNo,b.bfullname as ErpBtypeName,
                (select top 1 MobilePhoneNo from BtypeContactManage where OrderBtypeId=b.btypeid and DefAddr=1) as ErpBtypeTel,
                b.ARTotal as YsTotal,b.APTotal as YfTotal,1 as Reason,0 as EcShopStoreID,'新增' as message,
                b.province,b.city,b.region as county,
                (select top 1 DetaileAddr from BtypeContactManage where OrderBtypeId=b.btypeid and DefAddr=1) as address,
                b.bcomment Remark,isnull(bp.bfullname,'') parName 
                from btype b 
                left join btype bp on bp.soncount > 0 and bp.leveal <> 0 and b.parid = bp.btypeid  
                LEFT JOIN RaldalinCustomerRelations qc on qc.ErpBtypeID=b.brec and qc.shopID={0}
                left join RaldalinCustomerFail qpf on qpf.ErpBtypeID=b.brec and qpf.shopID={1}
                where b.deleted=0 and b.isStop = 0 and b.bsonnum=0 and qc.ErpBtypeID is NULL  and qpf.ErpBtypeID is null
                and Not EXISTS(select busercode from btype where deleted=0 and bsonnum=0 and busercode=b.busercode and b.brec!=brec )
                {2}
                {3}
                ", query.shopId, query.shopId, swhere2, swhere));
            }

            //基本资料修改的             
            if (isAll || reasonType.Contains("2"))
            {
                // The separator is added only between branches, so whichever branch is chosen
                // first starts the text.
                if (sql.Length > 0)
                {
                    sql.AppendLine(" union ALL ");
                }
                // Null receivable and payable totals compare as 0, so null against 0 does not
                // count as a change.
                sql.Append(string.Format(@" 
                --修改 
                 select b.brec as ErpBtypeID,b.busercode as ErpBtypeNo,b.bfullname as ErpBtypeName,
                 (select top 1 MobilePhoneNo from BtypeContactManage where OrderBtypeId=b.btypeid and DefAddr=1) as ErpBtypeTel,
                b.ARTotal as YsTotal,b.APTotal as YfTotal,2 as Reason,qc.EcShopStoreID,'修改' as message,
                b.province,b.city,b.region as county,
                (select top 1 DetaileAddr from BtypeContactManage where OrderBtypeId=b.btypeid and DefAddr=1) as address,
                b.bcomment Remark,isnull(bp.bfullname,'') parName 
                 from btype b LEFT JOIN RaldalinCustomerRelations qc on qc.ErpBtypeID=b.brec and qc.shopID={0} 
                 left join btype bp on bp.soncount > 0 and bp.leveal <> 0 and b.parid = bp.btypeid  
                 left join RaldalinCustomerFail qpf on qpf.ErpBtypeID=b.brec and qpf.shopID={1}
                 where b.deleted=0 and b.isStop = 0 and b.bsonnum=0 and qc.ErpBtypeID is not NULL and qpf.ErpBtypeID is null
                 and (b.bFullName!= qc.ErpBtypeName Or b.bUserCode!=qc.ErpBtypeNo or isnull(b.ARTotal,0)!=isnull(qc.YsTotal,0) or isnull(b.APTotal,0)!=isnull(qc.YfTotal,0) )
                 and Not EXISTS(select busercode from btype where deleted=0 and bsonnum=0 and busercode=b.busercode and b.brec!=brec )
                {2}
                {3}
                 ", query.shopId, query.shopId, swhere2, swhere));
            }

            //删除的
            if (isAll || reasonType.Contains("3"))
            {
                if (sql.Length > 0)
                {
                    sql.AppendLine(" union ALL ");
                }
                // This branch is driven from the relation table, so totals are 0 and the address
                // fields are blank. The selection filter swhere is not applied here.
                sql.Append(string.Format(@" 
                --删除
                select qc.ErpBtypeID,qc.ErpBtypeNo,qc.ErpBtypeName,'' as ErpBtypeTel,0 as YsTotal ,0 as YfTotal,3 as Reason,qc.EcShopStoreID,'删除' as message,
                '' as province,'' as city,'' as county,'' as address,'' Remark,'' parName 
                from RaldalinCustomerRelations qc 
                LEFT JOIN btype b on qc.ErpBtypeID = b.brec  and  b.deleted=0  and qc.shopID ={0} 
                left join RaldalinCustomerFail qpf on qpf.ErpBtypeID=qc.ErpBtypeID and qpf.shopID={1} 
                where b.brec is NULL and qpf.ErpBtypeID is  null and qc.shopID ={2}
                {3}
                ", query.shopId, query.shopId, query.shopId, swhere3));
                
            }
            //编号重复
            if (isAll || reasonType.Contains("4"))
            {
                if (sql.Length > 0)
                {
                    sql.AppendLine(" union ALL ");
                }
                // Failed rows are excluded before grouping, so they do not add to a code's count.
                // The ID and name come from TOP 1 without ordering, so which duplicate is shown is
                // not fixed.
                sql.Append(string.Format(@" 
               --编号重复
                select(select top 1 b1.brec from btype b1 where b1.bUserCode = b.bUserCode) as ErpBtypeID,
                b.BUserCode as ErpBtypeNo,
                (select top 1 b1.bfullname from btype b1 where b1.bUserCode = b.bUserCode) as ErpBtypeName,'' as ErpBtypeTel,0 as YsTotal ,0 as YfTotal,
                4 as Reason,0 as EcShopStoreID,'编号重复' as message,
                '' as province,'' as city,'' as county,'' as address,'' as Remark,'' as parName 
                 from btype b 
                left join btype bp on bp.soncount > 0 and bp.parid <> '0' and b.parid = bp.btypeid  
                where b.deleted = 0 and b.bsonnum = 0 
                {0}
                {1}
                and not exists (select 1 from RaldalinCustomerFail qpf where qpf.ErpBtypeID=b.brec and qpf.shopID={2})  
                GROUP BY b.bUserCode HAVING count(1) > 1
                ", swhere2, swhere, query.shopId));
            }
            //同步失败的
            if (isAll || reasonType.Contains("5"))
            {
                if (sql.Length > 0)
                {
                    sql.AppendLine(" union ALL ");
                }
                // Every failure record for the shop is listed with its own message. The btype join
                // is a left join, so records whose ERP row is gone still appear with null number
                // and name.
                sql.Append(string.Format(@"
                 ---失败列表
                select qpf.ErpBtypeID,b.bUserCode as ErpBtypeNo,b.bfullname as ErpBtypeName,'' as ErpBtypeTel,0 as YsTotal ,0 as YfTotal,5 as Reason,0 as EcShopStoreID,qpf.message,
                '' as province,'' as city,'' as county,'' as address,b.bcomment Remark,isnull(bp.bfullname,'') parName 
                 from RaldalinCustomerFail qpf
                 left join btype b on qpf.ErpBtypeID=b.brec 
                left join btype bp on bp.soncount > 0 and bp.leveal <> 0 and b.parid = bp.btypeid  
                 where qpf.shopID={0}
                {1}
                ", query.shopId, swhere2));
            }

            // If no branch was chosen this returns an empty string, which GetCustomerCanNot treats
            // as no data.
            return sql.ToString();
        }


    }
}
