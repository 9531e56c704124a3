/*
 * Account-set lookup and the customer mismatch report for this ERP version; everything else comes
 * from the QFIII92 Config base. GetAccounting opens the server's master database and reads the
 * account-set registry table into ZTModel items. GetCustomerCanNot builds one SQL text per
 * requested reason (new, modified, deleted, duplicate code, failed), joining them with UNION ALL.
 * It then hands the union to the db object as a derived table with optional name and code filters,
 * sorting and paging. The caller's db object carries the paging state (PageSize, sort columns,
 * where clauses) that the final query uses.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using RALDALIN.Client.Business.Sync.MyDBHelper;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.APIResult;
using System.Transactions;

namespace RALDALIN.Client.Business.Sync.ERP.Version.QFQX.QFQXII93
{
    public class Config : Sync.ERP.Version.QF.QFIII92.Config
    {
        /// <summary>
        /// 获取账套数据
        /// </summary>
        /// <param name="dbServer"></param>
        /// <param name="dbUser"></param>
        /// <param name="dbPsw"></param>
        /// <returns></returns>
        public override List<ZTModel> GetAccounting(string dbServer, string dbUser, string dbPsw)
        {
            // Connects to the master database on the given server, then reads the account-set
            // table by its three-part name.
            IDataBase db = global::RALDALIN.Client.Business.Sync.MyDBHelper.DataBaseHelper.GetDataBase(global::RALDALIN.Client.Business.Sync.MyDBHelper.DataBaseHelper.GetConnStr(dbServer, dbUser, dbPsw, "master", 30));
            string sql = "SELECT [ztid],[dbname],[ztname] FROM [QFMASTER].[dbo].[ZtDb]";
            var dt = db.GetDataTable(sql);
            List<ZTModel> ztlist = new List<ZTModel>();
            ZTModel tempZt;
            // Each row becomes one ZTModel: dbname goes into ZT and ztname into ZTName. An empty
            // table gives an empty list.
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                tempZt = new ZTModel
                {
                    ZT = dt.Rows[i]["dbname"].ToString(),
                    ZTName = dt.Rows[i]["ztname"].ToString()
                };
                ztlist.Add(tempZt);
            }
            return ztlist;
        }
        /// <summary>
        /// 获取不能匹配到的客户
        /// </summary>
        /// <param name="db"></param>
        /// <param name="ReasonType">1新增，2修改，3删除，4编号重复，5失败列表，0或空为全部</param>
        /// <returns></returns>
        public override List<RaldalinCustomerRelations> GetCustomerCanNot(IDataBase db, string ErpCustomerNo, string ErpCustomerName, string ReasonType, int shopID, int pageCurrent, int pageSize, out int rowCount)
        {
            // ReasonType must not be null, since Split is called on it. For example, "1,3" gives
            // ["1","3"], so only the add and delete branches run. "" gives [""], which makes
            // isreaderShop true and runs every branch.
            string[] reasonTypes = ReasonType.Split(',');//1新增、2修改、3删除、4编号重复、5失败列表
            var isreaderShop = reasonTypes.Length == 0 || reasonTypes.Contains("0") || reasonTypes.Contains("");
            // 查询语句
            StringBuilder sqlAdd = new StringBuilder();
            StringBuilder sqlWhere = new StringBuilder();
            // The shop decides which btype rows count. The first branch keeps rows whose typeid
            // does not start with '0' and that are linked from an undeleted PosInfo row. The
            // second keeps rows whose typeid starts with '0'. This filter is reused in the add,
            // modify and duplicate branches.
            if (Sync.ERP.Version.QF.QFHelper.IsReaderShop(db, shopID))
            {
                //添加门店
                sqlWhere.Append(" and left(b.typeid,1)<>'0' and b.Rec in (select PosToBTypeRec from PosInfo where deleted=0)");
            }
            else
            {
                //添加客户
                sqlWhere.Append(" and left(b.typeid,1)='0'");
            }

            //添加
            if (isreaderShop || reasonTypes.Contains("1"))
            {
                // New rows are leaf, undeleted, not stopped btype rows with ifUnitType other than
                // 1. They have no relation row and no failure row for this shop. The g1 join drops
                // any usercode shared by more than one leaf under the same filter, so those rows
                // appear only in the duplicate branch.
                sqlAdd.AppendFormat(@" select b.rec as ErpBtypeID,b.usercode as ErpBtypeNo,b.fullname as ErpBtypeName,
                b.ARTotal as YsTotal ,b.APTotal as YfTotal,1 as Reason,0 as EcShopStoreID,'新增' as message,b.ContactMobile as  ErpBtypeTel,b.address as address,b.comment Remark,isnull(bp.FullName,'') parName
                from btype b LEFT JOIN RaldalinCustomerRelations qc on qc.ErpBtypeID=b.rec and qc.shopID={0}
                left join btype bp on bp.soncount > 0 and bp.leveal <> 0 and b.parid = bp.typeid 
                left join RaldalinCustomerFail qpf on qpf.ErpBtypeID=b.rec and qpf.shopID={0} 
                left join (select usercode,count(0) as num from btype b where b.deleted=0 and b.sonnum=0{1} GROUP BY b.usercode) g1 on g1.usercode=b.usercode and g1.num>1
                where b.deleted=0 and b.sonnum=0 and qc.ErpBtypeID is NULL  and qpf.ErpBtypeID is null and b.ifUnitType<>1 and b.StopSale=0
                and g1.usercode is null  {1}
               ", shopID, sqlWhere);
            }
            // 修改
            if (isreaderShop || reasonTypes.Contains("2"))
            {
                // UNION ALL is written only after an earlier branch has added text, so the first
                // SELECT never starts with a stray UNION.
                if (sqlAdd.Length > 0)
                {
                    sqlAdd.AppendLine(" union ALL ");
                }
                // Modified rows already have a relation and no failure row. They differ from it in
                // full name, code, receivable or payable total, with a null total counted as 0.
                sqlAdd.AppendFormat(@" 
                --修改
                select b.rec as ErpBtypeID,b.usercode as ErpBtypeNo,b.fullname as ErpBtypeName,
                b.ARTotal as YsTotal ,b.APTotal as YfTotal,2 as Reason,qc.EcShopStoreID,'修改' as message,b.ContactMobile as  ErpBtypeTel,b.address as address,b.comment Remark,isnull(bp.FullName,'') parName
                from btype b LEFT JOIN RaldalinCustomerRelations qc on qc.ErpBtypeID=b.rec and qc.shopID={0}
                left join btype bp on bp.soncount > 0 and bp.leveal <> 0 and b.parid = bp.typeid 
                left join RaldalinCustomerFail qpf on qpf.ErpBtypeID=b.rec and qpf.shopID={0} 
                left join (select usercode,count(0) as num from btype b where b.deleted=0 and b.sonnum=0{1} GROUP BY b.usercode) g1 on g1.usercode=b.usercode and g1.num>1
                where b.deleted=0 and b.sonnum=0 and qc.ErpBtypeID is not NULL and qpf.ErpBtypeID is null and b.ifUnitType<>1 and b.StopSale=0
                and (b.FullName!= qc.ErpBtypeName Or b.UserCode!=qc.ErpBtypeNo or isnull(b.ARTotal,0)!=isnull(qc.YsTotal,0) or isnull(b.APTotal,0)!=isnull(qc.YfTotal,0))
                and g1.usercode is null  {1}"
    , shopID, sqlWhere);
            }
            // 删除
            if (isreaderShop || reasonTypes.Contains("3"))
            {
                if (sqlAdd.Length > 0)
                {
                    sqlAdd.AppendLine(" union ALL ");
                }

                // Deleted rows come from the relation table when no active, leaf, non-stopped
                // btype row matches. The shop/customer filter is not applied in this branch.
                sqlAdd.AppendFormat(@" 
                --删除
                select qc.ErpBtypeID,qc.ErpBtypeNo,qc.ErpBtypeName,0 as YsTotal ,0 as YfTotal,3 as Reason,qc.EcShopStoreID,'删除' as message,'' as  ErpBtypeTel,'' as address,'' Remark,'' parName
                from RaldalinCustomerRelations qc LEFT JOIN btype b on qc.ErpBtypeID = b.rec  and  b.deleted=0 and b.sonnum=0 and b.StopSale=0 and qc.shopID ={0}
                left join RaldalinCustomerFail qpf on qpf.ErpBtypeID=qc.ErpBtypeID and qpf.shopID={0} 
                where b.rec is NULL and qpf.ErpBtypeID is null and qc.shopID ={0}", shopID);
            }
            //添加编号重复的
            if (isreaderShop || reasonTypes.Contains("4"))
            {
                if (sqlAdd.Length > 0)
                {
                    sqlAdd.AppendLine(" union ALL ");
                }

                // One row per leaf UserCode that occurs more than once under the filter. The ID
                // and name come from the first btype row found with that code.
                sqlAdd.Append(string.Format(@" 
               --编号重复
                select(select top 1 b1.rec from btype b1 where b1.UserCode = b.UserCode) as ErpBtypeID,
                b.UserCode as ErpBtypeNo,
                (select top 1 b1.fullname from btype b1 where b1.UserCode = b.UserCode) as ErpBtypeName,0 as YsTotal ,0 as YfTotal,
                4 as Reason,0 as EcShopStoreID,'编号重复' as message,
                '' as  ErpBtypeTel,'' as address,'' Remark,'' parName
                 from btype b
                where b.deleted = 0 and b.sonnum = 0 {0} GROUP BY b.UserCode HAVING count(1) > 1", sqlWhere));
            }

            //失败列表
            if (isreaderShop || reasonTypes.Contains("5"))
            {
                if (sqlAdd.Length > 0)
                {
                    sqlAdd.AppendLine(" union ALL ");
                }
                // Every failure row for the shop, with its stored message. The btype fields come
                // from a left join, so they are null when the btype row is gone.
                sqlAdd.AppendFormat(@"
                 ---失败列表
                 select qpf.ErpBtypeID,b.UserCode as ErpBtypeNo,b.fullname as ErpBtypeName,0 as YsTotal ,0 as YfTotal,5 as Reason,0 as EcShopStoreID,qpf.message,
                 b.ContactMobile as  ErpBtypeTel,b.address as address,b.comment Remark,isnull(bp.FullName,'') parName
                 from RaldalinCustomerFail qpf
                 left join btype b on qpf.ErpBtypeID=b.rec
                 left join btype bp on bp.soncount > 0 and bp.leveal <> 0 and b.parid = bp.typeid 
                 where qpf.shopID={0}
                ", shopID);
            }
            List<RaldalinCustomerRelations> data = new List<RaldalinCustomerRelations>();
            db.PageSize = pageSize;
            // The whole union becomes derived table y, with y.ErpBtypeID passed as the key column
            // for the paged select.
            db.AddSelect(string.Format("({0}) y"
                , sqlAdd.ToString())
                , "y.ErpBtypeID"
                );
            if (!string.IsNullOrEmpty(ErpCustomerNo))
            {
                db.AddWhereByTextBox("y.ErpBtypeNo", ErpCustomerNo, QueryOperator.Like);
            }
            if (!string.IsNullOrEmpty(ErpCustomerName))
            {
                db.AddWhereByTextBox("y.ErpBtypeName", ErpCustomerName, QueryOperator.Like);
            }
            // Sorting by Reason groups the results in the order new, modified, deleted, duplicate,
            // failed.
            db.SortColumnNames = "y.Reason asc";
            int pageCount;
            // Runs the paged query for pageCurrent and fills rowCount with the total row count
            // before paging. The page count is discarded.
            data = db.GetResultToTable(pageCurrent, out rowCount, out pageCount).ToEntitiyList<RaldalinCustomerRelations>();
            return data;
        }
    }
}
