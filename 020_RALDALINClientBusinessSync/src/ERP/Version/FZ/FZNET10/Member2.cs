/*
 * Builds SQL over VipCards, RaldalinCustomerRelations, RaldalinCustomerFail and
 * RaldalinCustomerSelect for one shop's card sync. It finds cards that differ from what was last
 * recorded, lists cards not yet chosen for the shop, adds chosen cards and removes relation rows
 * whose card is gone. Read methods wrap their SQL as a derived table and page it through IDataBase
 * AddSelect and GetResultToTable. Write methods run their SQL with ExecSQL. Parameters are added
 * with AddInParam on the same db instance before the SQL that names them runs, while shopId is
 * written into the SQL text directly.
 */
using RALDALIN.Client.Business.Sync.ERP.Interface;
using System;
using System.Collections.Generic;
using System.Linq;
using RALDALIN.Client.Model;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model.QueryParam;
using System.Text;
using RALDALIN.Client.Infrastructure;

using RALDALIN.Client.Infrastructure.Extension;

namespace RALDALIN.Client.Business.Sync.ERP.Version.FZ.FZNET10
{
    /// <summary>
    /// Member cards in VipCards take the place of customers here, with card columns aliased to the
    /// ErpBtype and Btype names the relation and result models use.
    /// </summary>
    public class Member2 : IMember2
    {
        /// <summary>
        /// 此处根据你们erp数据库而定
        /// </summary>
        public override PageResult<List<RaldalinCustomerRelations>> GetCustomerNotSyncList(IDataBase db, QueryPageParam query)
        {
            // A missing key or a null dicWhere leaves these null, and the matching Like filter
            // further down is then skipped.
            string erpCustomerNo = null;
            string erpCustomerName = null;
            string reasonType = null;
            query.dicWhere?.TryGetValue("ErpCustomerNo", out erpCustomerNo);
            query.dicWhere?.TryGetValue("ErpCustomerName", out erpCustomerName);
            query.dicWhere?.TryGetValue("ReasonType", out reasonType);
            var shopId = query.shopId;

             // Splitting an empty string yields one empty element, so a missing ReasonType selects
             // every group. For example, "1,3" selects only the new and delete groups, while
             // "2,,4" selects all because of the empty entry.
             var reasonArr = (reasonType ?? "").Split(',');

            var allReturn = reasonArr.Length == 0 || reasonArr.Contains("0") || reasonArr.Contains("");//全部    
            // Limits rows to cards picked for this shop in RaldalinCustomerSelect. Only the new and
            // duplicate-number groups apply it.
            var shopWhere = $" and  EXISTS( select ID from RaldalinCustomerSelect where erpCustomerId=b.CardID and shopId={shopId})";
            StringBuilder sql = new StringBuilder();
            // Active, undeleted cards with no relation row and no failure row for this shop, whose
            // number no other active card shares. Balances come from btype through the card's
            // BtypeID.
            if (allReturn || reasonArr.Contains("1"))//1.新增
            {

                sql.Append($@" select b.CardID as ErpBtypeID,b.CardNo as ErpBtypeNo,b.HolderName as ErpBtypeName,
                b.HolderTel as ErpBtypeTel,b1.ARTotal as YsTotal,b1.APTotal as YfTotal,1 as Reason,0 as EcShopStoreID,'新增' as message
                from VipCards b 
                LEFT JOIN RaldalinCustomerRelations qc on qc.ErpBtypeID=b.CardID and qc.shopID={shopId}
                left join RaldalinCustomerFail qpf on qpf.ErpBtypeID=b.CardID and qpf.shopID={shopId}
                left join btype b1 on b1.typeid=b.BtypeID
                where b.CardState=1 and b.deleted=0 and qc.ErpBtypeID is NULL  and qpf.ErpBtypeID is null
                and Not EXISTS(select CardNo from VipCards where CardState=1 and deleted=0 and CardNo=b.CardNo and CardID!=b.CardID )
                {shopWhere}
                ");
            }

            // Cards that already have a relation row where the name, number or receivable or
            // payable total now differs. Null totals count as 0 on both sides, and the
            // EcShopStoreID already recorded is carried through.
            if (allReturn || reasonArr.Contains("2"))//2.修改
            {
                // Only groups after the first get a UNION ALL in front. Every group returns the
                // same nine columns in the same order, which the union relies on.
                if (sql.Length > 0) sql.AppendLine(" union ALL ");
                sql.Append($@" 
                --修改 
                select b.CardID as ErpBtypeID,b.CardNo as ErpBtypeNo,b.HolderName as ErpBtypeName,
                b.HolderTel as ErpBtypeTel,b1.ARTotal as YsTotal,b1.APTotal as YfTotal,2 as Reason,qc.EcShopStoreID,'修改' as message
                from VipCards b LEFT JOIN RaldalinCustomerRelations qc on qc.ErpBtypeID=b.CardID and qc.shopID={shopId}
                left join RaldalinCustomerFail qpf on qpf.ErpBtypeID=b.CardID and qpf.shopID={shopId}
                left join btype b1 on b1.typeid=b.BtypeID
                where b.CardState=1 and b.deleted=0 and qc.ErpBtypeID is not NULL and qpf.ErpBtypeID is null
                and (b.HolderName!= qc.ErpBtypeName Or b.CardNo!=qc.ErpBtypeNo or isnull(b1.ARTotal,0)!=isnull(qc.YsTotal,0) or isnull(b1.APTotal,0)!=isnull(qc.YfTotal,0) )
                and Not EXISTS(select CardNo from VipCards where CardState=1 and deleted=0 and CardNo=b.CardNo and CardID!=b.CardID )
                ");
            }

            // Relation rows for this shop with no undeleted card behind them. The join checks only
            // the deleted flag, so a card that is inactive but not deleted is not listed here.
            if (allReturn || reasonArr.Contains("3"))//3.删除
            {
                if (sql.Length > 0) sql.AppendLine(" union ALL ");
                sql.Append($@" 
                --删除
                select qc.ErpBtypeID,qc.ErpBtypeNo,qc.ErpBtypeName,'' as ErpBtypeTel,0 as YsTotal ,0 as YfTotal,3 as Reason,qc.EcShopStoreID,'删除' as message
                from RaldalinCustomerRelations qc 
                LEFT JOIN VipCards b on qc.ErpBtypeID = b.CardID and b.deleted=0  and qc.shopID ={shopId} 
                left join RaldalinCustomerFail qpf on qpf.ErpBtypeID=qc.ErpBtypeID and qpf.shopID={shopId} 
                where b.CardID is NULL and qpf.ErpBtypeID is  null and qc.shopID ={shopId}");
            }
            if (allReturn || reasonArr.Contains("4"))//4.编号重复
            {
                if (sql.Length > 0) sql.AppendLine(" union ALL ");
                // Appended by concatenation rather than interpolation because shopWhere is already
                // built. One row comes back per card number shared by more than one active card.
                // ID and name come from the first undeleted card with that number. Cards with a
                // failure row for this shop are left out.
                sql.Append(@" 
                --编号重复
                select(select top 1 b1.CardID from VipCards b1 where b1.CardNo = b.CardNo and b1.deleted=0) as ErpBtypeID,
                b.CardNo as ErpBtypeNo,
                (select top 1 b1.HolderName from VipCards b1 where b1.CardNo = b.CardNo and b1.deleted=0) as ErpBtypeName,'' as ErpBtypeTel,0 as YsTotal ,0 as YfTotal,
                4 as Reason,0 as EcShopStoreID,'编号重复' as message
                 from VipCards b
                where b.CardState = 1 and b.deleted=0
                " + shopWhere + @"
                and not exists (select 1 from RaldalinCustomerFail qpf where qpf.ErpBtypeID=b.CardID and qpf.shopID=" + shopId + @") 
                GROUP BY b.CardNo HAVING count(1) > 1
                ");
            }



            // Every failure row stored for this shop, with its own message. Card number and name
            // come from a left join, so they are null when the card no longer exists.
            if (allReturn || reasonArr.Contains("5"))//5.失败列表
            {
                if (sql.Length > 0) sql.AppendLine(" union ALL ");
                sql.Append($@"
                ---失败列表
                select qpf.ErpBtypeID,b.CardNo as ErpBtypeNo,b.HolderName as ErpBtypeName,'' as ErpBtypeTel,0 as YsTotal ,0 as YfTotal,5 as Reason,0 as EcShopStoreID,qpf.message
                from RaldalinCustomerFail qpf
                left join VipCards b on qpf.ErpBtypeID=b.CardID 
                where qpf.shopID={shopId}
                ");
            }


            List<RaldalinCustomerRelations> list = new List<RaldalinCustomerRelations>();
            // Empty only when ReasonType holds no code from 0 to 5, for example "9". In that case
            // an empty page is returned without querying.
            if (string.IsNullOrEmpty(sql.ToString()))
            {
                return new PageResult<List<RaldalinCustomerRelations>>
                {
                    data = list,
                    pageSize = query.pageSize,
                    rowCount = 0,
                    pageCount = 0
                };
            }
            db.PageSize = query.pageSize;
            // The union becomes derived table y, keyed on ErpBtypeID, so the filters and the sort
            // below act on the unified columns.
            db.AddSelect($"({sql.ToString()}) y", "y.ErpBtypeID");
            if (!string.IsNullOrEmpty(erpCustomerNo))
            {
                db.AddWhereByTextBox("y.ErpBtypeNo", erpCustomerNo, QueryOperator.Like);

            }
            if (!string.IsNullOrEmpty(erpCustomerName))
            {
                db.AddWhereByTextBox("y.ErpBtypeName", erpCustomerName, QueryOperator.Like);

            }
            // Sorting by Reason keeps rows of one kind together, from new (1) to failures (5).
            db.SortColumnNames = "y.Reason asc";
            int pageRows, pageCount;
            // The first out value is stored as rowCount and the second as pageCount.
            list = db.GetResultToTable(query.pageIndex, out pageRows, out pageCount).ToEntitiyList<RaldalinCustomerRelations>();
            return new PageResult<List<RaldalinCustomerRelations>>
            {
                data = list,
                pageSize = query.pageSize,
                rowCount = pageRows,
                pageCount = pageCount
            };
        }
        /// <summary>
        /// Lists active, undeleted cards that have not yet been chosen for the shop. Each is shaped
        /// as a flat BtypeInfo with no parent and zero children, optionally narrowed by holder
        /// name.
        /// </summary>
        public override QueryListResult<BtypeInfo> GetSelectCustomerList(IDataBase db, QueryPageParam query)
        {
            var shopId = query.shopId;
            var keyWhere = "";
            if (!query.keyword.IsNullOrEmpty())
            {
                keyWhere += " and HolderName like @HolderName";
                // The % wildcards go inside the parameter value, so the keyword "Li" matches any
                // holder name containing "Li".
                db.AddInParam("HolderName", "%" + query.keyword + "%");
            }

            var sql = $@"select 
                                    CardID as BtypeID,
                                    '' as ParID,
                                    0 as Soncount,
                                    CardNo as BUserCode,
                                    HolderName as BFullName 
                                from VipCards a where a.CardState=1 and a.deleted=0
                               and not exists(select ErpCustomerId from RaldalinCustomerSelect where a.CardID=ErpCustomerId and shopId={shopId}) and a.CardState=1 {keyWhere} ";
            int pageCount = 0;
            int pageRows = 0;
            db.PageSize = query.pageSize;
            db.AddSelect("(" + sql + ")y", "y.BtypeID");
            // The out variables are passed in the opposite order from GetCustomerNotSyncList. As a
            // result, count receives the first out value and pagecount the second, the same
            // positions the other method maps to rowCount and pageCount.
            var dt = db.GetResultToTable(query.pageIndex, out pageCount, out pageRows);
            return new QueryListResult<BtypeInfo>
            {
                list = dt.ToEntitiyList<BtypeInfo>(),
                count = pageCount,
                pagecount = pageRows,
                pageindex = query.pageIndex,
                pagesize = query.pageSize
            };
        }
        public override bool AddRaldalinSyncCustomer(IDataBase db, int shopId, string bIds)
        {
            var idParams = new List<string>();
            // Empty entries are dropped, so "12,,15" gives two IDs.
            var ids = (bIds ?? "").Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
            for (int i = 0; i < ids.Length; i++)
            {
                var paramName = "CardID" + i;
                // Each ID is trimmed of spaces and single quotes and bound as its own parameter.
                // For example, "'12', 15" gives @CardID0 = "12" and @CardID1 = "15", and the IN
                // list becomes (@CardID0,@CardID1).
                db.AddInParam(paramName, ids[i].Trim().Trim('\''));
                idParams.Add("@" + paramName);
            }
            // Number and holder name are copied from VipCards at insert time, alongside the card
            // ID and the shop.
            string sql = $@"insert into RaldalinCustomerSelect (
                            erpCustomerId, erpCustomerNo, ErpCustomerName, shopId
                            )  select 
                            CardID, CardNo, HolderName,{shopId} 
                            from VipCards where CardID in ({string.Join(",", idParams)})";
            return db.ExecSQL(sql);

        }


        /// <summary>
        /// Deletes this shop's relation rows whose card ID no longer exists in VipCards at all. A
        /// row whose card is only flagged deleted stays, unlike in the delete group of
        /// GetCustomerNotSyncList.
        /// </summary>
        public override bool ClearNotExistsCustomerRelations(IDataBase db, int shopId)
        {
            string sql = @"delete RaldalinCustomerRelations where ID in 
                                         (select qc.ID from RaldalinCustomerRelations qc 
                                           left join VipCards  b on b.CardID=qc.ErpBtypeID
                                          where b.CardID is null) and shopId=" + shopId;
            return db.ExecSQL(sql);
        }
    }
}
