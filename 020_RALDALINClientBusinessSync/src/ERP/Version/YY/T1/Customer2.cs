/*
 * Backs the customer selection and sync-problem screens. GetBtypeList pages through ERP Units rows
 * classed as customers that have not yet been chosen for the shop. AddRaldalinSyncCustomer copies
 * chosen Units rows into RaldalinCustomerSelect. GetCustomerCanNot uses that selection to list
 * customers waiting for sync or blocked from it, each tagged with a reason code. Both list methods
 * follow the same steps: build a SQL text, set PageSize and AddSelect on the IDataBase, then call
 * GetResultToTable for one page and the row and page totals.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using RALDALIN.Client.Model;
using RALDALIN.Client.Infrastructure;
using RALDALIN.SDK;
using RALDALIN.Msg.Push;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Business.Sync.ERP.Interface;
using System.Data;

namespace RALDALIN.Client.Business.Sync.ERP.Version.YY.T1
{
    /// <summary>
    /// 2.客户数据
    /// </summary>
    public class Customer2 : ICustomer2
    {
        /// <summary>
        /// 客户档案
        /// </summary>
        /// <param name="db"></param>
        /// <param name="shopId"></param>
        /// <param name="pareId"></param>
        /// <param name="keyword"></param>
        /// <returns></returns>
        public override QueryListResult<BtypeInfo> GetBtypeList(IDataBase db, int shopId, int pageIndex, int pageSize, string pareId, string keyword)
        {
            #region  条件
            
            string condition = "";
            // With no parent id given, the listing starts under the parent id "00000".
            if (pareId.IsNullOrEmpty())
            {
                pareId = "00000";
            }
            // Single quotes are doubled, so a value like O'Neil stays inside the SQL literal. The
            // keyword becomes a contains-match on u_Name.
            condition = $" and s_ParentID = '{pareId.Replace("'", "''")}' ";
            if (!keyword.IsNullOrEmpty())
            {
                condition += $" and u_Name like '%{keyword.Replace("'", "''")}%'";
            }
            #endregion
            // The NOT EXISTS excludes units already in RaldalinCustomerSelect for this shop.
            // Repeated calls therefore list only what has not been picked yet. Rows with s_Syb =
            // -1 are left out, and the class must be customer or both.
            string btypeInfoSql = $@"select s_FullID BtypeID,s_ParentID ParID,s_SonCount Soncount,u_Code BUserCode,u_Name BFullName from Units a 
                        where not exists(select erpCustomerId from raldalin_sys_data..RaldalinCustomerSelect where a.s_FullID = erpCustomerId and shopId = {shopId})  {condition} 
                        and (a.UnitClass = '客户' or a.UnitClass = '两者皆是')
                        and a.s_Syb != -1
                        ";
            #region 执行查询
            int count = 0;
            int pagecount = 0;
            // PageSize and the derived-table select, keyed on y.BtypeID, are set on db before
            // GetResultToTable. That call returns the requested page and fills in the total rows
            // and pages.
            db.PageSize = pageSize;
            db.AddSelect($"({btypeInfoSql})y", "y.BtypeID");
            DataTable bTable = db.GetResultToTable(pageIndex, out count, out pagecount);
            #endregion
            return new QueryListResult<BtypeInfo>()
            {
                list = bTable.ToEntitiyList<BtypeInfo>(),
                count = count,
                pagecount = pagecount,
                pageindex = pageIndex,
                pagesize = pageSize
            };
        }
        /// <summary>
        /// 客户同步失败清单
        /// </summary>
        /// <param name="db"></param>
        /// <param name="cfg"></param>
        /// <param name="ReasonType"></param>
        /// <param name="ErpCustomerNo"></param>
        /// <param name="ErpCustomerName"></param>
        /// <param name="pageCurrent"></param>
        /// <param name="pageSize"></param>
        /// <returns></returns>
        public override QueryListResult<RaldalinCustomerRelations> GetCustomerCanNot(IDataBase db, RaldalinConfig cfg, string ReasonType,
            string ErpCustomerNo,
            string ErpCustomerName,
            int pageCurrent, int pageSize)
        {
            var pageReault = new QueryListResult<RaldalinCustomerRelations>();
            //所选店铺
            int shopId = cfg.shopID;
            //失败原因，默认所有
            string[] stype = ReasonType.Split(',');
            // ReasonType is a comma list of reason codes 1–5. An empty string splits into one
            // empty element, so it selects every reason, as does a "0" anywhere in the list. For
            // example, "1,3" builds only the new and deleted blocks.
            bool issex = stype.Length == 0 || stype.Contains("0") || stype.Contains("");


            //关联客户
            var relCustomer = $" and  EXISTS(  select ID from raldalin_sys_data..RaldalinCustomerSelect where ( erpCustomerId=b.s_FullID or erpCustomerId=LEFT(b.s_ParentID,len(erpCustomerId)) ) and shopId={cfg.shopID})";
            //存在重复编码
            var repeatedCodes = " and NOT  EXISTS( select u_Code from Units b1 where b1.s_Syb != -1 and b1.s_SonCount=0 and (b1.UnitClass = '客户' or b1.UnitClass = '两者皆是') and b.u_code=b1.u_code and b.s_id!=b1.s_id )";
            System.Text.StringBuilder btypeInfoSql = new System.Text.StringBuilder();
            // Reason 1 (new): a leaf customer with no relation and no failure row for this shop.
            // It must not share its code with another live leaf customer. It must also be
            // selected, either directly or through an ancestor whose erpCustomerId is a prefix of
            // its s_ParentID.
            bool reasonParam = (issex || (stype.Contains("1")));
            if (reasonParam)
            {
                btypeInfoSql.Append($@" select b.S_ID as ErpBtypeID,b.u_Code as ErpBtypeNo,b.u_Name as ErpBtypeName,b.mobileTel as ErpBtypeTel,
                b.Areceive as YsTotal,b.APayDue as YfTotal,1 as Reason,0 as EcShopStoreID,'新增' as message
                from Units b LEFT JOIN raldalin_sys_data..RaldalinCustomerRelations qc on qc.ErpBtypeID=b.S_ID and qc.shopID={shopId}
                left join raldalin_sys_data..RaldalinCustomerFail qpf on qpf.ErpBtypeID=b.S_ID and qpf.shopID={shopId}
                where b.s_Syb != -1 and b.s_SonCount=0 and qc.ErpBtypeID is NULL  and qpf.ErpBtypeID is null
             
                and (b.UnitClass = '客户' or b.UnitClass = '两者皆是')
                 {repeatedCodes}
                {relCustomer}
               ");
            }
            // Reason 2 (changed): the unit is already related, but its name, code, receivable or
            // payable differs from the stored relation. Null amounts count as 0. Units with a
            // failure row or a duplicated code are left out.
            if (issex || (stype.Contains("2")))
            {
                if (btypeInfoSql.Length > 0)
                {
                    // Each block returns the same nine columns in the same order, which lets UNION
                    // ALL stack them.
                    btypeInfoSql.AppendLine(" union ALL ");
                }
                btypeInfoSql.Append($@" 
                --修改 
                 select b.S_ID as ErpBtypeID,b.u_Code as ErpBtypeNo,b.u_Name as ErpBtypeName,'' as ErpBtypeTel,
                 b.Areceive as YsTotal,b.APayDue as YfTotal,2 as Reason,qc.EcShopStoreID,'修改' as message
                 from Units b LEFT JOIN raldalin_sys_data..RaldalinCustomerRelations qc on qc.ErpBtypeID=b.S_ID and qc.shopID={shopId}
                 left join raldalin_sys_data..RaldalinCustomerFail qpf on qpf.ErpBtypeID=b.S_ID and qpf.shopID={shopId}
                 where b.s_Syb != -1 and b.s_SonCount=0 and qc.ErpBtypeID is not NULL and qpf.ErpBtypeID is null
                 and (b.u_Name!= qc.ErpBtypeName Or b.u_Code!=qc.ErpBtypeNo or isnull(b.Areceive,0)!=isnull(qc.YsTotal,0) or isnull(b.APayDue,0)!=isnull(qc.YfTotal,0) )
                  {repeatedCodes}
                 and(b.UnitClass = '客户' or b.UnitClass = '两者皆是')
                 ");
            }
            // Reason 3 (deleted): a relation row for this shop whose unit no longer exists or has
            // s_Syb = -1. Totals are reported as 0.
            if (issex || (stype.Contains("3")))
            {
                if (btypeInfoSql.Length > 0)
                {
                    btypeInfoSql.AppendLine(" union ALL ");
                }
                btypeInfoSql.Append($@" 
                --删除
                select qc.ErpBtypeID,qc.ErpBtypeNo,qc.ErpBtypeName,'' as ErpBtypeTel,0 as YsTotal ,0 as YfTotal,3 as Reason,qc.EcShopStoreID,'删除' as message
                from raldalin_sys_data..RaldalinCustomerRelations qc 
                LEFT JOIN Units b on qc.ErpBtypeID = b.S_ID  and  b.s_Syb != -1  and qc.shopID ={shopId} 
                left join raldalin_sys_data..RaldalinCustomerFail qpf on qpf.ErpBtypeID=qc.ErpBtypeID and qpf.shopID={shopId} 
                where b.S_ID is NULL and qpf.ErpBtypeID is  null and qc.shopID ={shopId}");
            }

            // Reason 4 (duplicate code): one row per code shared by more than one live leaf
            // customer. The id and name come from an arbitrary top 1 unit with that code. This
            // block is not filtered by shop or by selection.
            if (issex || (stype.Contains("4")))
            {
                if (btypeInfoSql.Length > 0)
                {
                    btypeInfoSql.AppendLine(" union ALL ");
                }
                btypeInfoSql.Append(@" 
               --编号重复
                select(select top 1 b1.S_ID from Units b1 where b1.u_Code = b.u_Code) as ErpBtypeID,
                b.u_Code as ErpBtypeNo,
                (select top 1 b1.u_name from Units b1 where b1.u_Code = b.u_Code) as ErpBtypeName,'' as ErpBtypeTel,0 as YsTotal ,0 as YfTotal,
                4 as Reason,0 as EcShopStoreID,'编号重复' as message
                 from Units b
                where b.s_Syb != -1 and b.s_SonCount = 0  and(b.UnitClass = '客户' or b.UnitClass = '两者皆是') GROUP BY b.u_Code HAVING count(1) > 1 ");
            }
            // Reason 5 lists this shop's failure rows with their stored message. The left join
            // keeps a row even when its unit is gone, with a null code and name.
            if (issex || (stype.Contains("5")))
            {
                if (btypeInfoSql.Length > 0)
                {
                    btypeInfoSql.AppendLine(" union ALL ");
                }
                btypeInfoSql.Append($@"
                 ---失败列表
                 select qpf.ErpBtypeID,b.u_Code as ErpBtypeNo,b.u_Name as ErpBtypeName,'' as ErpBtypeTel,0 as YsTotal ,0 as YfTotal,5 as Reason,0 as EcShopStoreID,qpf.message
                 from raldalin_sys_data..RaldalinCustomerFail qpf
                 left join Units b on qpf.ErpBtypeID=b.S_ID 
                 where qpf.shopID={shopId}
                ");
            }
            // When the list holds only unknown codes such as "6", no block is built. An empty
            // result is then returned without querying.
            if (string.IsNullOrEmpty(btypeInfoSql.ToString())) return pageReault;
            List<RaldalinCustomerRelations> lists = new List<RaldalinCustomerRelations>();
            db.PageSize = pageSize;
            db.AddSelect($"({btypeInfoSql.ToString()}) y", "y.ErpBtypeID");
            // Code and name filters apply to the combined derived table y, so they narrow every
            // reason at once.
            if (!string.IsNullOrEmpty(ErpCustomerNo)) db.AddWhereByTextBox("y.ErpBtypeNo", ErpCustomerNo, QueryOperator.Like);
            if (!string.IsNullOrEmpty(ErpCustomerName)) db.AddWhereByTextBox("y.ErpBtypeName", ErpCustomerName, QueryOperator.Like);
            // Sorting by Reason groups the page as new, changed, deleted, duplicate, then failed.
            db.SortColumnNames = "y.Reason asc";
            int pagecount;
            int count = 0;
            lists = db.GetResultToTable(pageCurrent, out count, out pagecount).ToEntitiyList<RaldalinCustomerRelations>();
            pageReault.list = lists;
            pageReault.count = count;
            pageReault.pagecount = pagecount;
            pageReault.pageindex = pageCurrent;
            pageReault.pagesize = pageSize;

            return pageReault;
        }

        /// <summary>
        /// 添加待同步的客户
        /// </summary>
        /// <param name="db"></param>
        /// <param name="shopId"></param>
        /// <param name="bIds"></param>
        /// <returns></returns>
        public override bool AddRaldalinSyncCustomer(IDataBase db, int shopId, string bIds)
        {
            // Wrapping both sides in commas matches whole ids only. For bIds "A1,B2" the search
            // text is ",A1,B2,", so ",A1," matches but a unit "A" (",A,") does not. A null bIds is
            // treated as an empty string. The shop id is written into every inserted row.
            string sql = string.Format("insert into {0}RaldalinCustomerSelect (erpCustomerId, erpCustomerNo, ErpCustomerName, shopId)  select s_FullID, u_Code, u_Name,{1} from Units where CHARINDEX(',' + s_FullID + ',', ',' + '{2}' + ',') > 0", "raldalin_sys_data..", shopId, (bIds ?? string.Empty).Replace("'", "''"));
            return db.ExecSQL(sql);
        }
    }
}
