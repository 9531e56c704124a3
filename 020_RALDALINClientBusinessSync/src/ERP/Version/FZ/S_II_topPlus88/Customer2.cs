/*
 * Manages which ERP customers (btype rows) are chosen for syncing to a shop, and reports where
 * each chosen customer stands. AddRaldalinSyncCustomer copies the chosen rows into
 * RaldalinCustomerSelect. GetBtypeList browses one tree level of customers and leaves out those
 * already chosen for the shop. GetCustomerCanNot uses that selection table to limit new-customer
 * and duplicate checks to chosen customers and their descendants. It joins up to five categories
 * of rows into one paged list: new, changed, deleted, duplicate and failed.
 */
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using System;
using System.Linq;
using System.Text;
using System.Data;
using RALDALIN.Client.Model;
using RALDALIN.Client.Infrastructure.Extension;

namespace RALDALIN.Client.Business.Sync.ERP.Version.FZ.S_II_topPlus88
{
    public class Customer2 : ICustomer2
    {
        public override bool AddRaldalinSyncCustomer(IDataBase db, int shopId, string bIds)
        {
            // Commas are added around both the list and each typeid, so only whole ids match. For
            // example, bIds "00001,00003" becomes ",00001,00003,", which contains ",00001," but
            // not ",0000,".
            string strSql = "insert into RaldalinCustomerSelect (erpCustomerId, erpCustomerNo, ErpCustomerName, shopId)" +
                "  select typeid, usercode, fullname,{0} from btype where CHARINDEX(',' + typeid + ',', ',' + @bIds + ',') > 0";
            // The shop id is an int and is formatted straight into the SQL. The id list stays a
            // parameter.
            strSql = string.Format(strSql, shopId);
            db.AddInParam("bIds", bIds);
            return db.ExecSQL(strSql);
        }

        /// <summary>
        /// 获取树形结构的客户LIST
        /// </summary>
        /// <param name="shopId"></param>
        /// <param name="pageIndex"></param>
        /// <param name="pageSize"></param>
        /// <param name="pareId"></param>
        /// <param name="keyword"></param>
        /// <returns></returns>
        public override QueryListResult<BtypeInfo> GetBtypeList(IDataBase db, int shopId, int pageIndex, int pageSize, string pareId, string keyword)
        {
            string extWhere = "";
            // A null or empty parent id falls back to "00000", so rows whose ParId is "00000" are
            // listed.
            if (pareId.IsNullOrEmpty())
            {
                pareId = "00000";
            }
            // Single quotes are doubled before the values go inside the SQL string literals. The
            // keyword does a contains match on fullname.
            extWhere = string.Format(" and ParId = '{0}' ", pareId.Replace("'", "''"));
            if (!keyword.IsNullOrEmpty())
            {
                extWhere += string.Format(" and fullname like '%{0}%'", keyword.Replace("'", "''")); 
            }
            // Only undeleted customers (UserType 2) are listed, and only those not yet in
            // RaldalinCustomerSelect for this shop, so a customer drops out of this list once it
            // is added.
            string query = string.Format(@"select typeid as BtypeID,parid as ParID,soncount as Soncount,usercode as BUserCode,fullname as BFullName 
                                    from btype a 
                                    where a.UserType=2 AND a.Deleted=0
                                    and not exists(select erpCustomerId from RaldalinCustomerSelect where a.typeid = erpCustomerId and shopId = {0})  and a.deleted=0 {1} ", shopId, extWhere);
            var count = 0;
            var pagecout = 0;
            db.PageSize = pageSize;
            // The query is wrapped as derived table y and paged with PageSize, with y.BtypeID
            // passed as the key column.
            db.AddSelect("(" + query + ")y", "y.BtypeID");
            var table = db.GetResultToTable(pageIndex, out count, out pagecout);
            return new QueryListResult<BtypeInfo>
            {
                list = table.ToEntitiyList<BtypeInfo>(),
                count = count,
                pagecount = pagecout,
                pageindex = pageIndex,
                pagesize = pageSize
            };
        }
        
        public override QueryListResult<RaldalinCustomerRelations> GetCustomerCanNot(IDataBase db, RaldalinConfig cfg, string ReasonType, string ErpCustomerNo, string ErpCustomerName, int pageCurrent, int pageSize)
        {
            // ReasonType is split on commas. For example, "1,3" builds only the new and deleted
            // sections, while "0" or "" (or any empty item such as in "1,") builds all five. A
            // null ReasonType throws at Split.
            string[] ReasonTypes = ReasonType.Split(',');
            bool IsAllReasonType = ReasonTypes.Length == 0 || ReasonTypes.Contains("0")||ReasonTypes.Contains("");
            // A btype row qualifies when it is chosen itself, or when its ParId starts with a
            // chosen id. For example, chosen "00001" and ParId "0000100002" give LEFT(ParId,5) =
            // "00001", which is a match.
            string wheretmp = string.Format(" and  EXISTS(  select ID from RaldalinCustomerSelect where ( erpCustomerId=b.typeId or erpCustomerId=LEFT(b.ParId,len(erpCustomerId)) ) and shopId={0})", cfg.shopID);

            StringBuilder sb = new StringBuilder();
            // Reason 1 (new) covers leaf, undeleted customers in the selection that have no
            // relation row and no failure row for the shop. A customer is left out when another
            // leaf customer shares its usercode or fullname, and such customers surface under
            // reason 4 instead.
            if (IsAllReasonType || ReasonTypes.Contains("1"))
            {
                sb.Append(string.Format(@" select b.rec as ErpBtypeID,b.usercode as ErpBtypeNo,b.fullname as ErpBtypeName,
                ARTotal as YsTotal ,APTotal as YfTotal,1 as Reason,0 as EcShopStoreID,'新增' as message,b.tel1 as  ErpBtypeTel
                from btype b LEFT JOIN RaldalinCustomerRelations qc on qc.ErpBtypeID=b.rec and qc.shopID={0}
                left join RaldalinCustomerFail qpf on qpf.ErpBtypeID=b.rec and qpf.shopID={1} 
                --left join (select usercode,count(0) as num from btype b where b.deleted=0 and b.sonnum=0 and b.usertype = 2 GROUP BY b.usercode) g1 on g1.usercode=b.usercode and g1.num>1
               -- left join (select FullName,count(0) as num from btype b where b.deleted=0 and b.sonnum=0 and b.usertype = 2 GROUP BY b.FullName) g2 on g2.FullName=b.FullName and g2.num>1
                where b.deleted=0 and b.sonnum=0 and qc.ErpBtypeID is NULL  and qpf.ErpBtypeID is null AND b.usertype = 2
               -- and g1.usercode is null and g2.fullname is null
                and not EXISTS (select usercode from btype b1 where b1.deleted=0 and b1.sonnum=0 and b1.usertype = 2 and b1.usercode=b.usercode and b1.rec!=b.rec) 
                and not EXISTS (select usercode from btype b1 where b1.deleted=0 and b1.sonnum=0 and b1.usertype = 2 and b1.fullname=b.fullname and b1.rec!=b.rec) 
               {2}
               ", cfg.shopID, cfg.shopID, wheretmp));
            }
            // Reason 2 (changed) covers related customers whose current name, code, receivable or
            // payable differs from the copy stored in the relation row. isnull turns a null total
            // into 0, so null and 0 count as equal.
            if (IsAllReasonType || ReasonTypes.Contains("2"))
            {
                if (sb.Length > 0)
                {
                    sb.AppendLine(" union ALL ");
                }
                sb.Append(string.Format(@" 
                --修改
                select b.rec as ErpBtypeID,b.usercode as ErpBtypeNo,b.fullname as ErpBtypeName,
                ARTotal as YsTotal ,APTotal as YfTotal,2 as Reason,qc.EcShopStoreID,'修改' as message,b.tel1 as  ErpBtypeTel
                from btype b LEFT JOIN RaldalinCustomerRelations qc on qc.ErpBtypeID=b.rec and qc.shopID={0}
                left join RaldalinCustomerFail qpf on qpf.ErpBtypeID=b.rec and qpf.shopID={1} 
                --left join (select usercode,count(0) as num from btype b where b.deleted=0 and b.sonnum=0 and b.usertype = 2 GROUP BY b.usercode) g1 on g1.usercode=b.usercode and g1.num>1
                --left join (select FullName,count(0) as num from btype b where b.deleted=0 and b.sonnum=0 and b.usertype = 2 GROUP BY b.FullName) g2 on g2.FullName=b.FullName and g2.num>1
                where b.deleted=0 and b.sonnum=0 and qc.ErpBtypeID is not NULL and qpf.ErpBtypeID is null AND b.usertype = 2
                and (b.FullName!= qc.ErpBtypeName Or b.UserCode!=qc.ErpBtypeNo or isnull(b.ARTotal,0)!=isnull(qc.YsTotal,0) or isnull(b.APTotal,0)!=isnull(qc.YfTotal,0))
                --and g1.usercode is null and g2.fullname is null
                and not EXISTS (select usercode from btype b1 where b1.deleted=0 and b1.sonnum=0 and b1.usertype = 2 and b1.usercode=b.usercode and b1.rec!=b.rec)
                and not EXISTS (select usercode from btype b1 where b1.deleted=0 and b1.sonnum=0 and b1.usertype = 2 and b1.fullname=b.fullname and b1.rec!=b.rec)  
                ", cfg.shopID, cfg.shopID));
            }
            // Reason 3 (deleted) covers this shop's relation rows whose btype is gone, deleted or
            // no longer user type 2. The left join finds no b row for these, so b.rec is null.
            if (IsAllReasonType || ReasonTypes.Contains("3"))
            {
                if (sb.Length > 0)
                {
                    sb.AppendLine(" union ALL ");
                }
                sb.Append(string.Format(@" 
                --删除
                select qc.ErpBtypeID,qc.ErpBtypeNo,qc.ErpBtypeName,0 as YsTotal ,0 as YfTotal,3 as Reason,qc.EcShopStoreID,'删除' as message,'' as  ErpBtypeTel
                from RaldalinCustomerRelations qc 
                LEFT JOIN btype b on qc.ErpBtypeID = b.rec AND b.usertype = 2 and b.deleted=0 and qc.shopID ={0} 
                left join RaldalinCustomerFail qpf on qpf.ErpBtypeID=qc.ErpBtypeID and qpf.shopID={1} 
                where b.rec is NULL and qpf.ErpBtypeID is null and qc.shopID ={2}", cfg.shopID, cfg.shopID, cfg.shopID));
            }

            // Reason 4 yields one row for each usercode shared by more than one chosen leaf
            // customer, and one row for each fullname shared that way. The reported id and the
            // other field come from the first btype row with that value, whether or not that row
            // is deleted.
            if (IsAllReasonType || ReasonTypes.Contains("4"))
            {
                if (sb.Length > 0)
                {
                    sb.AppendLine(" union ALL ");
                }
                sb.Append(@" 
               --编号重复
                select(select top 1 b1.rec from btype b1 where b1.UserCode = b.UserCode) as ErpBtypeID,
                b.UserCode as ErpBtypeNo,
                (select top 1 b1.fullname from btype b1 where b1.UserCode = b.UserCode) as ErpBtypeName,0 as YsTotal ,0 as YfTotal,
                4 as Reason,0 as EcShopStoreID,'编号重复' as message,'' as  ErpBtypeTel
                 from btype b
                where b.deleted = 0 and b.sonnum = 0 AND b.usertype = 2 " + wheretmp + @" GROUP BY b.UserCode HAVING count(1) > 1

                UNION all--名称重复
                select(select top 1 b1.rec from btype b1 where b1.FullName = b.FullName) as ErpBtypeID,
                (select top 1 b1.UserCode from btype b1 where b1.FullName = b.FullName) as ErpBtypeNo,
                b.FullName as ErpBtypeName,0 as YsTotal ,0 as YfTotal,
                4 as Reason,0 as EcShopStoreID,'名称重复' as message,'' as  ErpBtypeTel
                 from btype b
                where b.deleted = 0 and b.sonnum = 0 AND b.usertype = 2 " + wheretmp + " GROUP BY b.FullName HAVING count(1) > 1");
            }

            // Reason 5 lists every failure row for the shop. Code and name are null when the btype
            // row no longer exists. Rows with a failure record are kept out of reasons 1 to 3, so
            // they appear only here.
            if (IsAllReasonType || ReasonTypes.Contains("5"))
            {
                if (sb.Length > 0)
                {
                    sb.AppendLine(" union ALL ");
                }
                sb.Append(string.Format(@"
                 ---失败列表
                 select qpf.ErpBtypeID,b.UserCode as ErpBtypeNo,b.fullname as ErpBtypeName,0 as YsTotal ,0 as YfTotal,5 as Reason,0 as EcShopStoreID,qpf.message,'' as  ErpBtypeTel
                 from RaldalinCustomerFail qpf
                 left join btype b on qpf.ErpBtypeID=b.rec
                 where qpf.shopID={0}
                ", cfg.shopID));
            }
            QueryListResult<RaldalinCustomerRelations> list = new QueryListResult<RaldalinCustomerRelations>();
            // No section was built when ReasonType names no known category, for example "6". An
            // empty result is then returned without querying.
            if (string.IsNullOrEmpty(sb.ToString()))
            {
                return list;
            }
            db.PageSize = pageSize;
            // The union is wrapped as derived table y, so the number and name filters below apply
            // to every category alike.
            db.AddSelect(string.Format("({0}) y", sb.ToString()), "y.ErpBtypeID");

            if (!string.IsNullOrEmpty(ErpCustomerNo))
            {
                db.AddWhereByTextBox("y.ErpBtypeNo", ErpCustomerNo, QueryOperator.Like);
            }
            if (!string.IsNullOrEmpty(ErpCustomerName))
            {
                db.AddWhereByTextBox("y.ErpBtypeName", ErpCustomerName, QueryOperator.Like); 
            }
            // Sorting by Reason puts new rows first and failures last, before paging.
            db.SortColumnNames = "y.Reason asc";
            DataTable dt = db.GetResultToTable(pageCurrent, out int count, out int pagecout);
            var result = dt.ToEntitiyList<RaldalinCustomerRelations>();
            list.list = result;
            list.count = count;
            list.pagecount = pagecout;
            list.pageindex = pageCurrent;
            list.pagesize = pageSize;
            return list;
        }
    }
}
