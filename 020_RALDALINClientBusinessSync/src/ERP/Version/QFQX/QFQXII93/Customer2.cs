/*
 * Builds one page of ERP customer records that need attention when syncing to a shop, each tagged
 * with a Reason: 1 new, 2 changed, 3 deleted, 4 duplicate user code, 5 recorded failure.
 * ReasonType selects the categories, and each selected category appends one SELECT with the same
 * column list, joined by UNION ALL. The union becomes derived table y, which the database helper
 * filters, sorts and pages. A shop-type test picks the typeid filter that most branches share.
 */
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.APIResult;
using RALDALIN.Client.Model.CustomField;
using RALDALIN.SDK;
using RALDALIN.SDK.FxS3;
using RALDALIN.SDK.HH;
using RALDALIN.SDK.SymeVia;
using RALDALIN.SDK.BelvaLix;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using RALDALIN.Client.Business.Sync.ERP.Version.QF;
using RALDALIN.Client.Infrastructure.Log;
using RALDALIN.SDK.AlneRix;
using RALDALIN.SDK.SELDAZO;
using System.Web.UI;
using System.Security.Cryptography;
using System.Collections.Immutable;
using RALDALIN.SDK.JalveVan;
using RALDALIN.SDK.RENMETRA;

namespace RALDALIN.Client.Business.Sync.ERP.Version.QFQX.QFQXII93
{
    /// <summary>
    /// 客户
    /// </summary>
    public class Customer2 : QF.QFIII92.Customer2
    {

        #region 查询客户(传入要查询的类型，客户编号，客户名称)
        /// <summary>
        /// 查询客户(传入要查询的类型，客户编号，客户名称)    
        /// </summary>
        /// <param name="db"></param>
        /// <param name="cfg"></param>
        /// <returns></returns>
        public override QueryListResult<RaldalinCustomerRelations> GetCustomerCanNot(IDataBase db, RaldalinConfig cfg, string ReasonType, string ErpCustomerNo, string ErpCustomerName, int pageCurrent, int pageSize)
        {
            QueryListResult<RaldalinCustomerRelations> lr = new QueryListResult<RaldalinCustomerRelations>();
            int shopId = cfg.shopID;
            string[] reasons = ReasonType.Split(',');
            // ReasonType must not be null. An empty ReasonType splits to a single "" and so
            // selects every category, as does a "0" anywhere in the list; "1,3" selects only the
            // new and deleted branches.
            bool getall = reasons.Length == 0 || reasons.Contains("0") || reasons.Contains("");
            // Limits rows to customers whose typeId is a selected erpCustomerId, or whose ParId
            // starts with one. For example, selected id 00001 matches a row whose ParId is
            // 0000100002. Only the new-customer branch uses this filter.
            string where = string.Format(" and  EXISTS(select erpCustomerId from RaldalinCustomerSelect where (erpCustomerId=b.typeId or erpCustomerId=LEFT(b.ParId,len(erpCustomerId)) ) and shopId={0})", shopId);
            StringBuilder sbQuery = new StringBuilder();
            StringBuilder reaWhere = new StringBuilder();
            // A reader shop takes customers whose typeid does not start with '0' and whose Rec is
            // the PosToBTypeRec of an undeleted PosInfo row; any other shop takes only typeids
            // starting with '0'.
            if (QF.QFHelper.IsReaderShop(db, shopId))
            {
                reaWhere.Append(" and left(b.typeid,1)<>'0'  and b.Rec in (select PosToBTypeRec from PosInfo where deleted=0)");
            }
            else
            {
                reaWhere.Append(" and left(b.typeid,1)='0'");
            }
            //新增
            if (getall || reasons.Contains("1"))
            {
                // New customers are active leaf records (sonnum=0, not deleted, not stopped,
                // ifUnitType<>1) with no relation row and no failure row for this shop. The g1
                // join drops any user code held by more than one such record, counted under the
                // selection filter. The parent's full name comes from bp, and EcShopStoreID is 0.
                sbQuery.AppendFormat(@" select b.rec as ErpBtypeID,b.usercode as ErpBtypeNo,b.fullname as ErpBtypeName,
                b.ARTotal as YsTotal ,b.APTotal as YfTotal,1 as Reason,0 as EcShopStoreID,'新增' as message,b.ContactMobile as  ErpBtypeTel,b.address as address,b.comment Remark,isnull(bp.FullName,'') parName
                from btype b LEFT JOIN RaldalinCustomerRelations qc on qc.ErpBtypeID=b.rec and qc.shopID={0}
                left join btype bp on bp.soncount > 0 and bp.leveal <> 0 and b.parid = bp.typeid 
                left join RaldalinCustomerFail qpf on qpf.ErpBtypeID=b.rec and qpf.shopID={0} 
                left join (select usercode,count(0) as num from btype b where b.deleted=0 and b.sonnum=0{1} GROUP BY b.usercode) g1 on g1.usercode=b.usercode and g1.num>1
                where b.deleted=0 and b.sonnum=0 and qc.ErpBtypeID is NULL  and qpf.ErpBtypeID is null and b.StopSale=0
                and b.ifUnitType<>1
                and g1.usercode is null
                {1}{2}
               ", shopId, where, reaWhere);
            }
            //修改
            if (getall || reasons.Contains("2"))
            {
                // UNION ALL goes in only after an earlier branch, so the first SELECT is never
                // preceded by a separator.
                if (sbQuery.Length > 0)
                {
                    sbQuery.AppendLine(" union ALL ");
                }
                // Changed customers are mapped records where the name, the code, or the AR or AP
                // total differs from the snapshot in RaldalinCustomerRelations. isnull makes a
                // NULL total compare as 0. This branch applies the shop-type filter but not the
                // selection filter.
                sbQuery.AppendFormat(@" 
                --修改
                select b.rec as ErpBtypeID,b.usercode as ErpBtypeNo,b.fullname as ErpBtypeName,
                b.ARTotal as YsTotal ,b.APTotal as YfTotal,2 as Reason,qc.EcShopStoreID,'修改' as message,b.ContactMobile as  ErpBtypeTel,b.address as address,b.comment Remark,isnull(bp.FullName,'') parName
                from btype b LEFT JOIN RaldalinCustomerRelations qc on qc.ErpBtypeID=b.rec and qc.shopID={0}
                left join btype bp on bp.soncount > 0 and bp.leveal <> 0 and b.parid = bp.typeid 
                left join RaldalinCustomerFail qpf on qpf.ErpBtypeID=b.rec and qpf.shopID={0} 
                left join (select usercode,count(0) as num from btype b where b.deleted=0 and b.sonnum=0{1} GROUP BY b.usercode) g1 on g1.usercode=b.usercode and g1.num>1
                where b.deleted=0 and b.sonnum=0 and qc.ErpBtypeID is not NULL and qpf.ErpBtypeID is null and b.StopSale=0
                and b.ifUnitType<>1
                and g1.usercode is null 
                and (b.FullName!= qc.ErpBtypeName Or b.UserCode!=qc.ErpBtypeNo or isnull(b.ARTotal,0)!=isnull(qc.YsTotal,0) or isnull(b.APTotal,0)!=isnull(qc.YfTotal,0)){1}
                 ", shopId, reaWhere);
            }
            //删除
            if (getall || reasons.Contains("3"))
            {
                if (sbQuery.Length > 0)
                {
                    sbQuery.AppendLine(" union ALL ");
                }
                // Deleted customers are relation rows for which no active, non-stopped leaf btype
                // row matches. Because those tests sit in the ON clause, a non-matching record
                // leaves b.rec NULL. Totals are 0 and contact fields are empty.
                sbQuery.AppendFormat(@" 
                --删除
                select qc.ErpBtypeID,qc.ErpBtypeNo,qc.ErpBtypeName,0 as YsTotal ,0 as YfTotal,3 as Reason,qc.EcShopStoreID,'删除' as message,'' as  ErpBtypeTel,'' as address,'' Remark,'' parName
                from RaldalinCustomerRelations qc LEFT JOIN btype b on qc.ErpBtypeID = b.rec AND b.deleted=0 and b.sonnum=0 and b.StopSale=0 and qc.shopID ={0}
                left join RaldalinCustomerFail qpf on qpf.ErpBtypeID=qc.ErpBtypeID and qpf.shopID={0} 
                where b.rec is NULL and qpf.ErpBtypeID is null and qc.shopID ={0}", shopId);
            }
            //编号重复
            if (getall || reasons.Contains("4"))
            {
                if (sbQuery.Length > 0)
                {
                    sbQuery.AppendLine(" union ALL ");
                }
                // Returns one row per user code held by more than one non-deleted leaf record. The
                // ID and name come from the first btype row the subquery returns for that code,
                // and that subquery does not filter out deleted rows.
                sbQuery.Append(string.Format(@" 
               --编号重复
                select(select top 1 b1.rec from btype b1 where b1.UserCode = b.UserCode) as ErpBtypeID,
                b.UserCode as ErpBtypeNo,
                (select top 1 b1.fullname from btype b1 where b1.UserCode = b.UserCode) as ErpBtypeName,0 as YsTotal ,0 as YfTotal,
                4 as Reason,0 as EcShopStoreID,'编号重复' as message,
                '' as  ErpBtypeTel,'' as address,'' Remark,'' parName
                 from btype b
                where b.deleted = 0 and b.sonnum = 0 {0} GROUP BY b.UserCode HAVING count(1) > 1", reaWhere));
            }
            //失败列表
            if (getall || reasons.Contains("5"))
            {
                if (sbQuery.Length > 0)
                {
                    sbQuery.AppendLine(" union ALL ");
                }
                // Lists every failure row for the shop with its stored message. Because btype is
                // left-joined, the code and name are NULL when the ERP record is gone.
                sbQuery.AppendFormat(@"
                 ---失败列表
                 select qpf.ErpBtypeID,b.UserCode as ErpBtypeNo,b.fullname as ErpBtypeName,0 as YsTotal ,0 as YfTotal,5 as Reason,0 as EcShopStoreID,qpf.message,
                 b.ContactMobile as  ErpBtypeTel,b.address as address,b.comment Remark,isnull(bp.FullName,'') parName
                 from RaldalinCustomerFail qpf
                 left join btype b on qpf.ErpBtypeID=b.rec
                 left join btype bp on bp.soncount > 0 and bp.leveal <> 0 and b.parid = bp.typeid 
                 where qpf.shopID={0}
                ", shopId);
            }
            List<RaldalinCustomerRelations> lstResult = new List<RaldalinCustomerRelations>();

            db.PageSize = pageSize;
            // Wrapping the union as derived table y lets the filters and sort below address its
            // columns. y.ErpBtypeID is handed to the helper alongside it.
            db.AddSelect(string.Format("({0}) y", sbQuery.ToString()), "y.ErpBtypeID");

            if (!string.IsNullOrEmpty(ErpCustomerNo))
            {
                // The LIKE filters apply to the union result, so they narrow every selected
                // category alike.
                db.AddWhereByTextBox("y.ErpBtypeNo", ErpCustomerNo, QueryOperator.Like);
            }
            if (!string.IsNullOrEmpty(ErpCustomerName))
            {
                db.AddWhereByTextBox("y.ErpBtypeName", ErpCustomerName, QueryOperator.Like);
            }
            // Sorting on Reason ascending lists the categories in code order, new first and
            // failures last.
            db.SortColumnNames = "y.Reason asc";
            int pageCount = 0;
            int totalCount = 0;
            // The helper returns the requested page and reports the total row count and page count
            // through out parameters; the rows are then mapped to RaldalinCustomerRelations.
            lstResult = db.GetResultToTable(pageCurrent, out totalCount, out pageCount).ToEntitiyList<RaldalinCustomerRelations>();
            lr.list = lstResult;
            lr.count = totalCount;
            lr.pagecount = pageCount;
            lr.pageindex = pageCurrent;
            lr.pagesize = pageSize;
            return lr;
        }
        #endregion





    }
}
