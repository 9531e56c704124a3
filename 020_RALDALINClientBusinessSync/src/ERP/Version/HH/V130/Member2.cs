/*
 * Builds the paged lists used to sync member cards as customers for one shop, and maintains the
 * two tables those lists depend on. GetCustomerNotSyncList unions one SELECT for each requested
 * reason. It reads VipCards, the RaldalinCustomerSelect choice table, the
 * RaldalinCustomerRelations sync record and the RaldalinCustomerFail table, then lets the db
 * helper filter, sort and page the union. GetSelectCustomerList pages the cards not yet chosen,
 * and AddRaldalinSyncCustomer copies chosen cards into RaldalinCustomerSelect.
 * ClearNotExistsCustomerRelations drops relation rows whose card row is gone. The paged methods
 * hand page size, parameters, select and sort to the supplied db object before running it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Data;
using RALDALIN.Client.Model;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model.QueryParam;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Business.Sync.MyDBHelper;

namespace RALDALIN.Client.Business.Sync.ERP.Version.HH.V130
{
    /// <summary>
    /// 会员信息
    /// </summary>
    public class Member2 : ERP.Interface.IMember2
    {
        /// <summary>
        /// 获取 新增|修改|删除|编号重复|失败的 客户列表
        /// </summary>
        /// <param name="query"></param>
        /// <returns></returns>
        public override PageResult<List<RaldalinCustomerRelations>> GetCustomerNotSyncList(IDataBase db, QueryPageParam query)
        {
            // All three filters are optional. A missing dicWhere or key leaves them null, which
            // skips the matching filter or, for ReasonType, selects every reason.
            string ErpCustomerNo = null;
            string ErpCustomerName = null;
            string ReasonType = null;
            query.dicWhere?.TryGetValue("ErpCustomerNo", out ErpCustomerNo);
            query.dicWhere?.TryGetValue("ErpCustomerName", out ErpCustomerName);
            //原因类型1新增,2修改3删除4编号重复5其他
            query.dicWhere?.TryGetValue("ReasonType", out ReasonType);
            int shopId = query.shopId;
            // ReasonType is a comma list of the codes noted below. Null becomes "" and splits into
            // a single empty entry, so it turns on every branch, as do an explicit "0" or a blank
            // entry such as the one in "1,". For "1,3" only the new and delete selects are built,
            // joined by one union ALL.
            string[] strArr = (ReasonType ?? string.Empty).Split(',');
            bool all = strArr.Length == 0 || strArr.Contains("0") || strArr.Contains("");
            //会员卡
            string EXistsVip = string.Format(" and  EXISTS( select ID from RaldalinCustomerSelect where erpCustomerId=b.CardID and shopId={0})", shopId);
            StringBuilder sqlBuild = new StringBuilder();
            //新增 
            if (all || strArr.Contains("1"))
            {
                // Reason 1 covers active, undeleted cards that the shop has chosen and that have
                // no relation row and no failure row yet. Cards whose CardNo is shared by another
                // active card are left out here and are reported only by the duplicate branch.
                sqlBuild.Append(string.Format(@" select b.CardID as ErpBtypeID,b.CardNo as ErpBtypeNo,b.HolderName as ErpBtypeName,
                b.HolderTel as ErpBtypeTel,b1.ARTotal as YsTotal,b1.APTotal as YfTotal,1 as Reason,0 as EcShopStoreID,'新增' as message
                from VipCards b 
                LEFT JOIN RaldalinCustomerRelations qc on qc.ErpBtypeID=b.CardID and qc.shopID={0}
                left join RaldalinCustomerFail qpf on qpf.ErpBtypeID=b.CardID and qpf.shopID={1}
                left join btype b1 on b1.btypeid=b.BtypeID
                where b.CardState=0 and b.deleted=0 and qc.ErpBtypeID is NULL  and qpf.ErpBtypeID is null
                and Not EXISTS(select CardNo from VipCards where CardState=0 and deleted=0 and CardNo=b.CardNo and CardID!=b.CardID )
                {2}
                ", shopId, shopId, EXistsVip));
            }
            //修改
            if (all || strArr.Contains("2"))
            {
                // Every branch after the first checks the builder, so union ALL is placed only
                // between selects, whatever subset of reasons was asked for.
                if (sqlBuild.Length > 0)
                {
                    sqlBuild.AppendLine(" union ALL ");
                }
                // Reason 2 covers related cards whose holder name, number, or AR/AP totals in
                // btype differ from the stored copy. isnull maps missing totals to 0, so null
                // compared with 0 is not a change. The stored EcShopStoreID is carried into the
                // row.
                sqlBuild.Append(string.Format(@" 
                --修改 
                select b.CardID as ErpBtypeID,b.CardNo as ErpBtypeNo,b.HolderName as ErpBtypeName,
                b.HolderTel as ErpBtypeTel,b1.ARTotal as YsTotal,b1.APTotal as YfTotal,2 as Reason,qc.EcShopStoreID,'修改' as message
                from VipCards b LEFT JOIN RaldalinCustomerRelations qc on qc.ErpBtypeID=b.CardID and qc.shopID={0}
                left join RaldalinCustomerFail qpf on qpf.ErpBtypeID=b.CardID and qpf.shopID={1}
                left join btype b1 on b1.btypeid=b.BtypeID
                where b.CardState=0 and b.deleted=0 and qc.ErpBtypeID is not NULL and qpf.ErpBtypeID is null
                and (b.HolderName!= qc.ErpBtypeName Or b.CardNo!=qc.ErpBtypeNo or isnull(b1.ARTotal,0)!=isnull(qc.YsTotal,0) or isnull(b1.APTotal,0)!=isnull(qc.YfTotal,0) )
                and Not EXISTS(select CardNo from VipCards where CardState=0 and deleted=0 and CardNo=b.CardNo and CardID!=b.CardID )
                ", shopId, shopId));
            }
            //删除
            if (all || strArr.Contains("3"))
            {
                if (sqlBuild.Length > 0)
                {
                    sqlBuild.AppendLine(" union ALL ");
                }
                // Reason 3 starts from the relation table: a relation row of this shop whose card
                // is missing or flagged deleted. CardState is not checked, so a card in any state
                // still counts as present. Tel and totals are constants so the columns line up
                // with the other selects.
                sqlBuild.Append(string.Format(@" 
                --删除
                select qc.ErpBtypeID,qc.ErpBtypeNo,qc.ErpBtypeName,'' as ErpBtypeTel,0 as YsTotal ,0 as YfTotal,3 as Reason,qc.EcShopStoreID,'删除' as message
                from RaldalinCustomerRelations qc 
                LEFT JOIN VipCards b on qc.ErpBtypeID = b.CardID and b.deleted=0  and qc.shopID ={0} 
                left join RaldalinCustomerFail qpf on qpf.ErpBtypeID=qc.ErpBtypeID and qpf.shopID={1} 
                where b.CardID is NULL and qpf.ErpBtypeID is  null and qc.shopID ={2}", shopId, shopId, shopId));
            }

            //编号重复
            if (all || strArr.Contains("4"))
            {
                if (sqlBuild.Length > 0)
                {
                    sqlBuild.AppendLine(" union ALL ");
                }
                // Reason 4 groups the active chosen cards by CardNo and reports each number used
                // more than once as a single row. ID and holder name come from top 1 subqueries,
                // so only one of the clashing cards is shown.
                sqlBuild.Append(@" 
                --编号重复
                select(select top 1 b1.CardID from VipCards b1 where b1.CardNo = b.CardNo and b1.deleted=0) as ErpBtypeID,
                b.CardNo as ErpBtypeNo,
                (select top 1 b1.HolderName from VipCards b1 where b1.CardNo = b.CardNo and b1.deleted=0) as ErpBtypeName,'' as ErpBtypeTel,0 as YsTotal ,0 as YfTotal,
                4 as Reason,0 as EcShopStoreID,'编号重复' as message
                 from VipCards b
                where b.CardState = 0 and b.deleted=0
                " + EXistsVip + @"
                and not exists (select 1 from RaldalinCustomerFail qpf where qpf.ErpBtypeID=b.CardID and qpf.shopID=" + shopId + @") 
                GROUP BY b.CardNo HAVING count(1) > 1
                ");
            }

            //客户校验失败列表
            if (all || strArr.Contains("5"))
            {
                if (sqlBuild.Length > 0)
                {
                    sqlBuild.AppendLine(" union ALL ");
                }
                // Reason 5 lists every failure row of the shop with its stored message. The left
                // join keeps rows whose card no longer exists, with null number and name. Branches
                // 1 to 4 all exclude cards that have a failure row, so a failed card appears only
                // here.
                sqlBuild.Append(string.Format(@"
                ---失败列表
                select qpf.ErpBtypeID,b.CardNo as ErpBtypeNo,b.HolderName as ErpBtypeName,'' as ErpBtypeTel,0 as YsTotal ,0 as YfTotal,5 as Reason,0 as EcShopStoreID,qpf.message
                from RaldalinCustomerFail qpf
                left join VipCards b on qpf.ErpBtypeID=b.CardID 
                where qpf.shopID={0}
                ", shopId));
            }
            List<RaldalinCustomerRelations> list = new List<RaldalinCustomerRelations>();
            // The builder is empty only when ReasonType names none of the codes 0 to 5, such as
            // "9". An empty page is then returned without touching the database.
            if (string.IsNullOrEmpty(sqlBuild.ToString()))
            {
                return new PageResult<List<RaldalinCustomerRelations>>()
                {
                    data = list,
                    pageSize = query.pageSize,
                    rowCount = 0,
                    pageCount = 0
                };
            }
            db.PageSize = query.pageSize;
            // The union becomes derived table y, with y.ErpBtypeID passed alongside. The filters
            // and sort below refer to y's columns.
            db.AddSelect(string.Format("({0}) y", sqlBuild.ToString()), "y.ErpBtypeID");
            if (!string.IsNullOrEmpty(ErpCustomerNo))
            {
                // These Like filters apply to the union's output columns, so the number and name
                // filters cover every reason, including failure rows whose number and name come
                // from the card.
                db.AddWhereByTextBox("y.ErpBtypeNo", ErpCustomerNo, QueryOperator.Like);
            }
            if (!string.IsNullOrEmpty(ErpCustomerName))
            {
                db.AddWhereByTextBox("y.ErpBtypeName", ErpCustomerName, QueryOperator.Like);
            }
            // Sorting by Reason lists new rows first and failures last. The order within a reason
            // is not set here.
            db.SortColumnNames = "y.Reason asc";
            int totalRecord, totalPages;
            // Every union branch aliases its columns to the same names, and the resulting rows
            // become RaldalinCustomerRelations entities along with the total row and page counts.
            list = db.GetResultToTable(query.pageIndex, out totalRecord, out totalPages).ToEntitiyList<RaldalinCustomerRelations>();
            return new PageResult<List<RaldalinCustomerRelations>>()
            {
                data = list,
                pageSize = query.pageSize,
                rowCount = totalRecord,
                pageCount = totalPages
            };
        }
        /// <summary>
        /// Pages the active cards that the shop has not yet chosen, shaped as flat BtypeInfo rows
        /// (empty ParID, zero Soncount) with the card number as BUserCode and the holder name as
        /// BFullName.
        /// </summary>
        public override QueryListResult<BtypeInfo> GetSelectCustomerList(IDataBase db, QueryPageParam query)
        {
            int ShopId = query.shopId;
            string where = "";
            // The keyword goes in as a parameter wrapped in %, so "Li" matches any holder name
            // containing Li. Without a keyword, all unchosen cards are listed.
            if (!query.keyword.IsNullOrEmpty())
            {
                where += " and HolderName like @HolderName";
                db.AddInParam("HolderName", "%" + query.keyword + "%");
            }
            string sqlStr = string.Format(@"select 
                                    CardID as BtypeID,
                                    '' as ParID,
                                    0 as Soncount,
                                    CardNo as BUserCode,
                                    HolderName as BFullName 
                                from VipCards a where a.CardState=0 and a.deleted=0
                               and not exists(select ErpCustomerId from RaldalinCustomerSelect where a.CardID=ErpCustomerId and shopId={0}) and a.CardState=0 {1} ", ShopId, where); int totalRecord, totalPages;
            db.PageSize = query.pageSize;
            // The select is wrapped as derived table y with BtypeID as its key, and the page index
            // and size are echoed back in the result.
            db.AddSelect("(" + sqlStr + ")y", "y.BtypeID");
            DataTable dtbTbl = db.GetResultToTable(query.pageIndex, out totalRecord, out totalPages);
            return new QueryListResult<BtypeInfo>()
            {
                list = dtbTbl.ToEntitiyList<BtypeInfo>(),
                count = totalRecord,
                pagecount = totalPages,
                pageindex = query.pageIndex,
                pagesize = query.pageSize
            };

        }
        /// <summary>
        /// 新增关联关系
        /// </summary>
        /// <param name="shopId"></param>
        /// <param name="bIds"></param>
        /// <returns></returns>
        public override bool AddRaldalinSyncCustomer(IDataBase db, int shopId, string bIds)
        {
            // Each id gets its own parameter, with spaces and single quotes stripped and empty
            // entries skipped. Parameter names keep the position in the original list, so "12,
            // '15',,20" yields @bId0, @bId1 and @bId3.
            string[] idArr = (bIds ?? string.Empty).Split(',');
            List<string> paramNames = new List<string>();
            for (int i = 0; i < idArr.Length; i++)
            {
                string id = idArr[i].Trim().Trim('\'');
                if (id.Length == 0)
                {
                    continue;
                }
                db.AddInParam("bId" + i, id);
                paramNames.Add("@bId" + i);
            }
            // Copies the number and holder name of each matching card, plus the shop ID, into
            // RaldalinCustomerSelect. An id listed twice still matches its card only once, and ids
            // with no card insert nothing.
            string sql = string.Format(@"insert into RaldalinCustomerSelect (
                            erpCustomerId, erpCustomerNo, ErpCustomerName, shopId
                            )  select 
                            CardID, CardNo, HolderName,{0} 
                            from VipCards where CardID in ({1})", shopId, string.Join(",", paramNames));
            return db.ExecSQL(sql);
        }

        /// <summary>
        /// Deletes this shop's relation rows whose ErpBtypeID has no VipCards row at all. The
        /// subquery spans all shops, and the shopId condition on the outer delete limits it. A card
        /// that still exists with deleted=1 keeps its relation here, although the delete branch of
        /// GetCustomerNotSyncList lists it.
        /// </summary>
        public override bool ClearNotExistsCustomerRelations(IDataBase db, int shopId)
        {
            string deletesql = @"delete RaldalinCustomerRelations where ID in 
                                         (select qc.ID from RaldalinCustomerRelations qc 
                                           left join VipCards  b on b.CardID=qc.ErpBtypeID
                                          where b.CardID is null) and shopId=" + shopId;
            return db.ExecSQL(deletesql);
        }
    }
}
