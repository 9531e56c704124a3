/*
 * Lets a shop pick which ERP customers take part in syncing and lists the picked customers that
 * need attention, with a reason for each. The picked set lives in RaldalinCustomerSelect:
 * GetBtypeList hides customers already picked for the shop, AddRaldalinSyncCustomer adds rows to
 * it, and GetCustomerCanNot uses it to limit its new and duplicate groups. GetCustomerCanNot
 * compares BD_Btype against the shop's RaldalinCustomerRelations and RaldalinCustomerFail rows,
 * joins the requested reason groups with UNION ALL and pages the result. The shop id and the ids
 * are written into the SQL text directly.
 */
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Infrastructure.Log;
using RALDALIN.Client.Model;
using RALDALIN.SDK.JalveVan;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace RALDALIN.Client.Business.Sync.ERP.Version.D9.V62
{
    public class Customer2 : ICustomer2
    {
        public override QueryListResult<BtypeInfo> GetBtypeList(IDataBase db, int shopId, int pageIndex, int pageSize, string pareId, string keyword)
        {
            var conditionFmt = "";
            if (!keyword.IsNullOrEmpty())
            {
                // Single quotes are doubled so a keyword such as O'Neil stays inside the quoted
                // literal. The filter matches a name substring or an exact type name.
                var safeKeyword = keyword.Replace("'", "''");
                conditionFmt = $" and (BTypeName like '%{safeKeyword}%' or t.TypeName ='{safeKeyword}')";
            }
            // Only active (stt=1) customers with a matching BD_Btype_Type row are listed. The
            // display name joins name and type, e.g. 'Acme' of type 'X' shows as 'Acme【X】'.
            var sql = $@"select BtypeID,BTypeCode as BUserCode,a.BTypeName+'【'+t.TypeName+'】' as BFullName 
                from BD_Btype a join BD_Btype_Type t on a.BtypeTypeID=t.BtypeTypeID where
                not exists(select erpCustomerId from RaldalinCustomerSelect where a.BTypeID = erpCustomerId and shopId = {shopId})  and a.stt=1 {conditionFmt} ";
            int recordCount = 0;
            int pageCount = 0;
            db.PageSize = pageSize;
            // Paged by y.BtypeID.
            db.AddSelect("(" + sql + ")y", "y.BtypeID");
            var entitiy = db.GetResultToTable(pageIndex, out recordCount, out pageCount);
            return new QueryListResult<BtypeInfo>()
            {
                list = entitiy.ToEntitiyList<BtypeInfo>(),
                count = recordCount,
                pagecount = pageCount,
                pageindex = pageIndex,
                pagesize = pageSize
            };
        }

        public override bool AddRaldalinSyncCustomer(IDataBase db, int shopId, string bIds)
        {
            // Blank input returns false before any database work.
            if (string.IsNullOrWhiteSpace(bIds)) return false;
            // Duplicates are removed before building the statement, e.g. "5,5,7" selects 5 and 7
            // once each.
            var idList = bIds.ToInt64List().Distinct().ToList();
            if (idList == null || !idList.Any()) return false;
            // The code and name are copied from BD_Btype as they stand when picked, together with
            // the shop id.
            var sql = $"insert into RaldalinCustomerSelect (erpCustomerId, erpCustomerNo, ErpCustomerName, shopId)  select BTypeID, BTypeCode, BTypeName,{shopId} from BD_Btype ";
            // A single id uses equality; several ids go into an IN list joined with commas.
            if (idList.Count == 1)
            {
                sql += $" where BTypeID = {idList[0]}";
            }
            else
            {
                sql += $" where BTypeID in ({idList.ToJoinString(',')})";
            }
            return db.ExecSQL(sql);
        }

        public override QueryListResult<RaldalinCustomerRelations> GetCustomerCanNot(IDataBase db, RaldalinConfig cfg, string ReasonType, string ErpCustomerNo, string ErpCustomerName, int pageCurrent, int pageSize)
        {
            var result = new QueryListResult<RaldalinCustomerRelations>();
            // Reason codes come as a comma list. "0" or any empty entry means all groups, so "" or
            // "0,2" builds every group, while "1,3" builds only groups 1 and 3.
            var ReasonTypes = ReasonType.Split(',');
            var IsAll = ReasonTypes.Length == 0 || ReasonTypes.Contains("0") || ReasonTypes.Contains("");
            // Limits the new and duplicate groups to customers picked for this shop in
            // RaldalinCustomerSelect.
            var conditionFmt = string.Format(@" and  EXISTS(  select ID from RaldalinCustomerSelect where erpCustomerId=b.BTypeID and shopId={0})", cfg.shopID);
            StringBuilder unionSql = new StringBuilder();
            if (IsAll || ReasonTypes.Contains("1"))
            {
                // Reason 1: active picked customers with no relation and no failure row for this
                // shop, whose code no other active customer uses.
                var sql1 = $@" select b.BTypeID as ErpBtypeID,b.BTypeCode as ErpBtypeNo,b.BTypeName as ErpBtypeName,b.MTel as ErpBtypeTel,
                0 as YsTotal,0 as YfTotal,
                1 as Reason,0 as EcShopStoreID,'新增' as message
                from BD_Btype b LEFT JOIN RaldalinCustomerRelations qc on qc.ErpBtypeID=b.BTypeID and qc.shopID={cfg.shopID}
                left join RaldalinCustomerFail qpf on qpf.ErpBtypeID=b.BTypeID and qpf.shopID={cfg.shopID}
                where b.Stt=1 and qc.ErpBtypeID is NULL and qpf.ErpBtypeID is null 
                and NOT EXISTS (select BTypeCode from BD_Btype b1 where b1.Stt=1 and b1.BTypeID!=b.BTypeID and b1.BTypeCode=b.BTypeCode)
                {conditionFmt} ";
                unionSql.Append(sql1);
            }
            if (IsAll || ReasonTypes.Contains("2"))
            {
                // The UNION ALL separator goes in only when an earlier group was added.
                if (unionSql.Length > 0) unionSql.AppendLine(" union ALL ");
                // Reason 2: linked, not failed, and the current name or code differs from the one
                // stored in the relation. Customers whose code or name is shared by another active
                // row are left out.
                unionSql.AppendFormat($@" 
                --修改
                select b.BTypeID as ErpBtypeID,b.BTypeCode as ErpBtypeNo,b.BTypeName as ErpBtypeName,b.MTel as ErpBtypeTel,
                0 as YsTotal,0 as YfTotal,
                2 as Reason,qc.EcShopStoreID,'修改' as message
                from BD_Btype b 
                LEFT JOIN RaldalinCustomerRelations qc on qc.ErpBtypeID=b.BTypeID and qc.shopID={cfg.shopID}
                left join RaldalinCustomerFail qpf on qpf.ErpBtypeID=b.BTypeID and qpf.shopID={cfg.shopID} 
                left join (select BTypeCode,count(0) as num from BD_Btype b where b.Stt=1 GROUP BY b.BTypeCode) g1 on g1.BTypeCode=b.BTypeCode and g1.num>1
                left join (select BTypeName,count(0) as num from BD_Btype b where b.Stt=1 GROUP BY b.BTypeName) g2 on g2.BTypeName=b.BTypeName and g2.num>1
               
                where b.Stt=1 and qc.ErpBtypeID is not NULL and qpf.ErpBtypeID is null
                and (b.BTypeName!= qc.ErpBtypeName Or b.BTypeCode!=qc.ErpBtypeNo )
                and g1.BTypeCode is null and g2.BTypeName is null ");
            }
            if (IsAll || ReasonTypes.Contains("3"))
            {
                if (unionSql.Length > 0) unionSql.AppendLine(" union ALL ");
                // Reason 3: relation rows for this shop whose ERP customer no longer exists and
                // that have no failure row; code and name come from the relation.
                unionSql.AppendFormat($@" 
                --删除
                select qc.ErpBtypeID,qc.ErpBtypeNo,qc.ErpBtypeName,'' as ErpBtypeTel,0 as YsTotal,0 as YfTotal,3 as Reason,qc.EcShopStoreID,'删除' as message
                from RaldalinCustomerRelations qc LEFT JOIN BD_Btype b on qc.ErpBtypeID = b.BTypeID and qc.shopID ={cfg.shopID} 
                left join RaldalinCustomerFail qpf on qpf.ErpBtypeID=qc.ErpBtypeID and qpf.shopID={cfg.shopID} 
                where b.BTypeID is NULL and qpf.ErpBtypeID is null and qc.shopID ={cfg.shopID}");
            }
            if (IsAll || ReasonTypes.Contains("4"))
            {
                if (unionSql.Length > 0) unionSql.AppendLine(" union ALL ");
                // Reason 4: one row per code and one per name shared by more than one active
                // picked customer. The id and the other column come from the first BD_Btype row
                // with that code or name.
                unionSql.Append($@" 
               --编号重复
                select(select top 1 b1.BTypeID from BD_Btype b1 where b1.BTypeCode = b.BTypeCode) as ErpBtypeID,
                b.BTypeCode as ErpBtypeNo,
                (select top 1 b1.BTypeName from BD_Btype b1 where b1.BTypeCode = b.BTypeCode) as ErpBtypeName,'' as ErpBtypeTel,0 as YsTotal,0 as YfTotal,
                4 as Reason,0 as EcShopStoreID,'编号重复' as message
                 from BD_Btype b
                where b.Stt = 1  
                {conditionFmt}
                GROUP BY b.BTypeCode HAVING count(1) > 1

                UNION all
                --名称重复
                select(select top 1 b1.BTypeID from BD_Btype b1 where b1.BTypeName = b.BTypeName) as ErpBtypeID,
                (select top 1 b1.BTypeCode from BD_Btype b1 where b1.BTypeName = b.BTypeName) as ErpBtypeNo,
                b.BTypeName as ErpBtypeName,'' as ErpBtypeTel,0 as YsTotal,0 as YfTotal,
                4 as Reason,0 as EcShopStoreID,'名称重复' as message
                 from BD_Btype b
                where b.Stt = 1 
                {conditionFmt}
                GROUP BY b.BTypeName HAVING count(1) > 1");
            }
            if (IsAll || ReasonTypes.Contains("5"))
            {
                if (unionSql.Length > 0) unionSql.AppendLine(" union ALL ");
                // Failed rows come from RaldalinCustomerFail with their stored message; code and
                // name are NULL if the customer was deleted.
                unionSql.Append($@"
                 ---失败列表
                 select qpf.ErpBtypeID,b.BTypeCode as ErpBtypeNo,b.BTypeName as ErpBtypeName,'' as ErpBtypeTel,0 as YsTotal,0 as YfTotal,5 as Reason,0 as EcShopStoreID,qpf.message
                 from RaldalinCustomerFail qpf
                 left join BD_Btype b on qpf.ErpBtypeID=b.BTypeID
                 where qpf.shopID={cfg.shopID} 
                ");
            }
            // When no group was chosen, e.g. ReasonType "6", the empty result is returned without
            // a query.
            if (string.IsNullOrEmpty(unionSql.ToString())) return result;

            List<RaldalinCustomerRelations> list = new List<RaldalinCustomerRelations>();
            db.PageSize = pageSize;
            db.AddSelect($"({unionSql.ToString()}) y", "y.ErpBtypeID");
            if (ReasonType != "0" && !string.IsNullOrEmpty(ReasonType))
            {
                // Only all-digit entries are kept for the Reason filter, so "1,x" filters on
                // Reason in (1).
                var reasonIds = string.Join(",", ReasonTypes.Where(x => x.Length > 0 && x.All(char.IsDigit)).ToArray());
                if (reasonIds.Length > 0) db.AddFilter("y.Reason in (" + reasonIds + ")");
            }
            if (!string.IsNullOrEmpty(ErpCustomerNo))
            {
                // Code and name filters apply to the combined columns, so they cover every group.
                db.AddWhereByTextBox("y.ErpBtypeNo", ErpCustomerNo, QueryOperator.Like);
            }
            if (!string.IsNullOrEmpty(ErpCustomerName))
            {
                db.AddWhereByTextBox("y.ErpBtypeName", ErpCustomerName, QueryOperator.Like);
            }
            // Sorting by Reason lists the groups in order 1 to 5; paging is keyed on y.ErpBtypeID.
            db.SortColumnNames = "y.Reason asc";
            int recordCount;
            int pageCount = 0;
            var entity = db.GetResultToTable(pageCurrent, out recordCount, out pageCount);
            list = entity.ToEntitiyList<RaldalinCustomerRelations>();
            result.list = list;
            result.count = recordCount;
            result.pagecount = pageCount;
            result.pageindex = pageCurrent;
            result.pagesize = pageSize;
            return result;
        }

    }
}
