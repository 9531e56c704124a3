/*
 * Backs customer selection and sync-discrepancy queries for one shop. They run against t_Item rows
 * of item class BtypeItemClassID and against the selection, relation and failure tables under the
 * "raldalin_sys_data.." prefix. AddRaldalinSyncCustomer copies chosen customers into the selection
 * table, and GetBtypeList pages through customers not yet selected, one tree level at a time.
 * GetCustomerCanNot unions up to five kinds of discrepancy, some of them limited by that
 * selection. Paging goes through the shared IDataBase, so PageSize, AddSelect and any filters or
 * sort order must be set before GetResultToTable runs.
 */
using RALDALIN.Client.Model;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Business.Sync.ERP.Interface;

namespace RALDALIN.Client.Business.Sync.ERP.Version.KingdeeK3.V141
{
    /// <summary>
    /// 客户2
    /// </summary>
    public class Customer2 : ICustomer2
    {
        /// <summary>
        /// Of these constants, only BtypeItemClassID is used by this class's queries.
        /// </summary>
        public const Byte BtypeItemClassID = 1;  //客户
        public const Byte DtypeItemClassID = 2;//供应商
        public const Byte EtypeItemClassID = 3; //员工
        public const Byte PtypeItemClassID = 4;  //其他
        public const Byte KtypeItemClassID = 5;  //部门
        public const Byte StypeItemClassID = 10; //仓库

        public override bool AddRaldalinSyncCustomer(IDataBase db, int shopId, string bIds)
        {
            // Commas are wrapped around both FNumber and the list so that only whole entries
            // match. With bIds "01,02", "01" matches inside ",01,02," but "0" does not. A null
            // list becomes empty and matches nothing, and doubled quotes keep the list a valid SQL
            // literal. FNumber is stored as both the id and the number.
            string sql = string.Format(@"insert into {0}RaldalinCustomerSelect 
            (erpCustomerId, erpCustomerNo, ErpCustomerName, shopId)  
            select FNumber, FNumber, FName,{1} from t_Item where FItemClassID={2} and CHARINDEX(',' + FNumber + ',', ',' + '{3}' + ',') > 0", "raldalin_sys_data..", shopId, Customer2.BtypeItemClassID, (bIds ?? "").Replace("'", "''"));
            return db.ExecSQL(sql);
        }

        public override QueryListResult<BtypeInfo> GetBtypeList(IDataBase db, int shopId, int pageIndex, int pageSize, string pareId, string keyword)
        {

            string whereSql = "";

            //查询父类
            if (string.IsNullOrWhiteSpace(pareId))
            {
                // With no parent number, only top-level customers (FParentID 0) are listed.
                whereSql += " and a.FParentID=0";
            }    //查询子类
            else
            {
                // Otherwise the children of the first item of this class numbered pareId are
                // listed. If no item has that number, the subquery yields NULL and no rows come
                // back.
                whereSql += string.Format(" and FParentId = (select top 1 FItemID from t_Item where FItemClassID={0} and FNumber='{1}' )", Customer2.BtypeItemClassID, pareId.Replace("'", "''"));
            }
            //检索关键字
            if (!keyword.IsNullOrEmpty())
            {
                // The keyword may match anywhere in the name.
                whereSql += string.Format(" and FName like '%{0}%'", keyword.Replace("'", "''"));
            }



            // Each row carries its parent's number as ParID and its child count as Soncount, so a
            // caller can tell which nodes expand. Deleted items are left out, and so are items
            // already in this shop's selection. FNumber serves as both BtypeID and BUserCode.
            string sql = string.Format(@"select 
                        FNumber as BtypeID,
                        (select FNumber from t_Item where FItemClassID={0} and FItemID=a.FParentId) as ParID,
                        (select count(0) from t_Item where FItemClassID={1} and FParentId=a.FItemID) as Soncount,
                        FNumber as BUserCode,
                        FName as BFullName 
                        from t_Item a 
                        where FItemClassID={2} and not exists(select erpCustomerId from {3}RaldalinCustomerSelect where a.FNumber = erpCustomerId and shopId = {4})  and a.FDeleted=0
                        {5} ", Customer2.BtypeItemClassID, Customer2.BtypeItemClassID, Customer2.BtypeItemClassID, "raldalin_sys_data..", shopId, whereSql);


            int TotalCnt = 0;
            int PageTotalCnt = 0;
            db.PageSize = pageSize;
            // The query becomes derived table y, keyed on y.BtypeID. GetResultToTable returns the
            // requested page and sets the row and page totals through its out parameters.
            db.AddSelect("(" + sql + ")y", "y.BtypeID");
            var queryTable = db.GetResultToTable(pageIndex, out TotalCnt, out PageTotalCnt);

            return new QueryListResult<BtypeInfo>()
            {
                list = queryTable.ToEntitiyList<BtypeInfo>(),
                count = TotalCnt,
                pagecount = PageTotalCnt,
                pageindex = pageIndex,
                pagesize = pageSize
            };

        }


        /// <summary>
        /// 获取不同步的客户
        /// </summary>
        /// <param name="ReasonType">过滤类型 0所有类型』1新增客户』2修改客户』3删除客户』4客户编号重复5同步失败</param>
        /// <param name="ErpCustomerName"></param>
        /// <param name="ErpCustomerNo"></param>
        /// <param name="pageCurrent"></param>
        /// <param name="pageSize"></param>
        /// <returns></returns>
        public override QueryListResult<RaldalinCustomerRelations> GetCustomerCanNot(IDataBase db, RaldalinConfig cfg, string ReasonType, string ErpCustomerNo, string ErpCustomerName, int pageCurrent, int pageSize)
        {
            // This object is returned empty only when no reason branch gets built.
            QueryListResult<RaldalinCustomerRelations> query = new QueryListResult<RaldalinCustomerRelations>();

            var shopid = cfg.shopID;
            // Reason codes are comma separated, and "0" or an empty entry selects every branch.
            // For example, "1,3" builds only the new and deleted branches, while "" splits into
            // one empty entry and selects all five.
            var types = ReasonType.Split(',');

            var IsSelectAll = types.Length == 0 || types.Contains("0") || types.Contains("");

            // This limits rows to customers in the selection, either by exact number or by having
            // a selected number followed by "." as a prefix. For example, a selected "01" admits "01.003". This
            // allows whole groups to be chosen by their parent number.
            string strWriteSql = string.Format(" and  EXISTS(  select ID from {0}RaldalinCustomerSelect where ( erpCustomerId=b.FNumber or erpCustomerId+'.'=LEFT(b.FNumber,len(erpCustomerId)+1) ) and shopId={1})", "raldalin_sys_data..", cfg.shopID);


            //查询
            StringBuilder sbSelect = new StringBuilder();
            //新增客户

            #region 新增客户
            if (IsSelectAll || types.Contains("1"))
            {

                // New customers are undeleted detail items with no relation row and no failure row
                // for this shop. Their number must be unique among such items, and they must pass
                // the selection filter. EcShopStoreID is 0 because no store is linked yet, and the
                // phone comes from t_Organization.
                sbSelect.Append(string.Format(@" select b.FItemID as ErpBtypeID,b.FNumber as ErpBtypeNo,b.FName as ErpBtypeName,
                t.FMobilePhone as ErpBtypeTel,0 as YsTotal,0 as YfTotal,1 as Reason,0 as EcShopStoreID,'新增' as message
                from t_Item b 
                left join t_Organization t on t.FItemID=b.FItemID
                LEFT JOIN {0}RaldalinCustomerRelations qc on qc.ErpBtypeID=b.FItemID and qc.shopID={1}
                left join {2}RaldalinCustomerFail qpf on qpf.ErpBtypeID=b.FItemID and qpf.shopID={3}
                where b.FItemClassID={4} and b.FDeleted=0 and b.FDetail=1 and qc.ErpBtypeID is NULL  and qpf.ErpBtypeID is null
                and Not EXISTS(select 1 from t_Item where FItemClassID={5} and FDeleted=0 and FDetail=1 and FNumber=b.FNumber and b.FItemID!=FItemID )
                {6}", "raldalin_sys_data..", shopid, "raldalin_sys_data..", shopid, Customer2.BtypeItemClassID, Customer2.BtypeItemClassID, strWriteSql));
            }
            #endregion


            #region 修改客户
            // Modified customers already have a relation row, but their current name or number
            // differs from the one stored there. qc.EcShopStoreID is kept so the caller knows
            // which store entry they map to. Unlike the new branch, this one is not limited by the
            // selection.
            if (IsSelectAll || types.Contains("2"))
            {
                if (sbSelect.Length > 0)
                {
                    // " union ALL " is added only after an earlier branch, so the combined SQL
                    // never starts with UNION.
                    sbSelect.AppendLine(" union ALL ");
                }
                sbSelect.Append(string.Format(@" 
                --修改 
                 select b.FItemID as ErpBtypeID,b.FNumber as ErpBtypeNo,b.FName as ErpBtypeName,
                 t.FMobilePhone as ErpBtypeTel,0 as YsTotal,0 as YfTotal,2 as Reason,qc.EcShopStoreID,'修改' as message
                 from t_Item b 
                left join t_Organization t on t.FItemID=b.FItemID
                LEFT JOIN {0}RaldalinCustomerRelations qc on qc.ErpBtypeID=b.FItemID and qc.shopID={1}
                 left join {2}RaldalinCustomerFail qpf on qpf.ErpBtypeID=b.FItemID and qpf.shopID={3}
                 where FItemClassID={4} and b.FDeleted=0 and b.FDetail=1 and qc.ErpBtypeID is not NULL and qpf.ErpBtypeID is null
                 and (b.FName!= qc.ErpBtypeName Or b.FNumber!=qc.ErpBtypeNo )
                 and Not EXISTS(select 1 from t_Item where FItemClassID={5} and FDeleted=0 and FDetail=1 and FNumber=b.FNumber and b.FItemID!=FItemID )", "raldalin_sys_data..", shopid, "raldalin_sys_data..", shopid, Customer2.BtypeItemClassID, Customer2.BtypeItemClassID));
            }
            #endregion

            #region 删除客户
            if (IsSelectAll || types.Contains("3"))
            {
                if (sbSelect.Length > 0)
                {
                    sbSelect.AppendLine(" union ALL ");
                }
                // Deleted customers are this shop's relation rows whose item is gone or marked
                // deleted. The item columns come from the relation row itself, and rows that
                // already have a failure record are skipped.
                sbSelect.Append(string.Format(@" 
                --删除
                select qc.ErpBtypeID,qc.ErpBtypeNo,qc.ErpBtypeName,'' as ErpBtypeTel,0 as YsTotal ,0 as YfTotal,3 as Reason,qc.EcShopStoreID,'删除' as message
                from {0}RaldalinCustomerRelations qc 
                LEFT JOIN t_Item b on qc.ErpBtypeID = b.FItemID  and  b.FDeleted=0  and qc.shopID ={1} 
                left join {2}RaldalinCustomerFail qpf on qpf.ErpBtypeID=qc.ErpBtypeID and qpf.shopID={3} 
                where b.FItemID is NULL and qpf.ErpBtypeID is  null and qc.shopID ={4}", "raldalin_sys_data..", shopid, "raldalin_sys_data..", shopid, shopid));
            }
            #endregion

            #region 客户编号重复
            // An item that shares both its number and its name appears once in each half. Failed
            // items are removed before grouping. For example, two items numbered "A01", one of
            // which has a failure row, leave a group of one, and that number is not reported.
            if (IsSelectAll || types.Contains("4"))
            {
                if (sbSelect.Length > 0)
                {
                    sbSelect.AppendLine(" union ALL ");
                }
                // Groups sharing a number, and separately groups sharing a name, appear once each.
                // The id and the other field come from an arbitrary first row. These failure
                // checks are filtered by shop.
                sbSelect.Append(string.Format(@" 
               --编号重复
                select(select top 1 b1.FItemID from t_Item b1 where b1.FNumber = b.FNumber and b1.FItemClassID={0} ) as ErpBtypeID,
                b.FNumber as ErpBtypeNo,
                (select top 1 b1.FName from t_Item b1 where b1.FNumber = b.FNumber and b1.FItemClassID={1} ) as ErpBtypeName,'' as ErpBtypeTel,0 as YsTotal ,0 as YfTotal,
                4 as Reason,0 as EcShopStoreID,'编号重复' as message
                 from t_Item b
                where FItemClassID={2} and b.FDeleted=0 and b.FDetail=1 
                {3}
                and not exists (select 1 from {4}RaldalinCustomerFail qpf where qpf.ErpBtypeID=b.FItemID and qpf.shopID={10}) 
                GROUP BY b.FNumber HAVING count(1) > 1

                UNION all--名称重复
                select(select top 1 b1.FItemID from t_Item b1 where b1.FName = b.FName and b1.FItemClassID={5} ) as ErpBtypeID,
                (select top 1 b1.FNumber from t_Item b1 where b1.FName = b.FName and b1.FItemClassID={6} ) as ErpBtypeNo,
                b.FName as ErpBtypeName,'' as ErpBtypeTel,0 as YsTotal ,0 as YfTotal,
                4 as Reason,0 as EcShopStoreID,'名称重复' as message
                 from t_Item b
                where FItemClassID={7} and b.FDeleted=0 and b.FDetail=1
                {8}
                and not exists (select 1 from {9}RaldalinCustomerFail qpf where qpf.ErpBtypeID=b.FItemID and qpf.shopID={10})
                GROUP BY b.FName HAVING count(1) > 1", Customer2.BtypeItemClassID, Customer2.BtypeItemClassID, Customer2.BtypeItemClassID,

                strWriteSql,
                "raldalin_sys_data..", Customer2.BtypeItemClassID, Customer2.BtypeItemClassID, Customer2.BtypeItemClassID,
                strWriteSql, "raldalin_sys_data..", shopid));
            }
            #endregion

            #region 失败列表
            if (IsSelectAll || types.Contains("5"))
            {
                if (sbSelect.Length > 0)
                {
                    sbSelect.AppendLine(" union ALL ");
                }

                // This branch lists every failure row for the shop, with no selection filter, and
                // uses the stored message. Because of the left join, a failure whose item no
                // longer exists shows a null number and name.
                sbSelect.Append(string.Format(@"
                 ---失败列表
                 select qpf.ErpBtypeID,b.FNumber as ErpBtypeNo,b.FName as ErpBtypeName,'' as ErpBtypeTel,0 as YsTotal ,0 as YfTotal,5 as Reason,0 as EcShopStoreID,qpf.message
                 from {0}RaldalinCustomerFail qpf
                 left join t_Item b on qpf.ErpBtypeID=b.FItemID 
                 where qpf.shopID={1}", "raldalin_sys_data..", shopid));
            }
            #endregion

            // The SQL stays empty only when none of the codes 0 to 5 was given, for example "7".
            if (string.IsNullOrEmpty(sbSelect.ToString()))
            {
                return query;
            }

            List<RaldalinCustomerRelations> list = new List<RaldalinCustomerRelations>();

            db.PageSize = pageSize;
            // The union is wrapped as derived table y and keyed on ErpBtypeID. The number and name
            // filters then use Like on the outer columns, and sorting by Reason returns the groups
            // in reason order from 1 to 5.
            db.AddSelect(string.Format("({0}) y", sbSelect.ToString()), "y.ErpBtypeID"); 


            if (!string.IsNullOrEmpty(ErpCustomerNo))
            {
                db.AddWhereByTextBox("y.ErpBtypeNo", ErpCustomerNo, QueryOperator.Like); 
            }
            if (!string.IsNullOrEmpty(ErpCustomerName))
            {
                db.AddWhereByTextBox("y.ErpBtypeName", ErpCustomerName, QueryOperator.Like); 
            }
            db.SortColumnNames = "y.Reason asc";
            int pageCnt;
            int TotalCnt = 0;
            var dt = db.GetResultToTable(pageCurrent, out TotalCnt, out pageCnt);

            list = dt.ToEntitiyList<RaldalinCustomerRelations>();
             
            query.list = list;
            query.count = TotalCnt;
            query.pagecount = pageCnt;
            query.pageindex = pageCurrent; 
            query.pagesize = pageSize;

           

            return query;
        }

    }
}
