/*
 * Builds the list of customer matching problems for one shop, like Config.GetCustomerCanNot, but
 * takes the shop ID from the RaldalinConfig and limits new customers to those picked in
 * RaldalinCustomerSelect. Up to five reason blocks are joined with UNION ALL, wrapped as one
 * derived table, filtered by code and name, sorted by reason and paged through the IDataBase. The
 * page returns in a QueryListResult together with its paging figures.
 */
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;



namespace RALDALIN.Client.Business.Sync.ERP.Version.QF.QFIII92
{
    /// <summary>
    /// 客户
    /// </summary>
    public class Customer2:Base.Customer2
    {
        #region 查询


        /// <summary>
        /// 获取客户对照不成功列表（包含新增，修改，删除,失败列表)
        /// </summary>
        /// <param name="db">数据库接口</param>
        /// <param name="cfg">平台配置</param>
        /// <param name="ReasonType">原因类型</param>
        /// <param name="ErpCustomerNo">原系统客户编号</param>
        /// <param name="ErpCustomerName">原系统客户名称</param>
        /// <param name="pageCurrent">当前页</param>
        /// <param name="pageSize">页大小</param>
        /// <returns>返回客户对照</returns>
        public override QueryListResult<RaldalinCustomerRelations> GetCustomerCanNot(IDataBase db,RaldalinConfig cfg, string ReasonType, string ErpCustomerNo, string ErpCustomerName, int pageCurrent, int pageSize)
        {
            QueryListResult<RaldalinCustomerRelations> result = new QueryListResult<RaldalinCustomerRelations>();
            int shopID = cfg.shopID;

            // Example: "2" selects only the changed block, while "0,3" or a trailing comma as in
            // "1," selects all five, since an empty item counts as all.
            string[] arrReaSonType = ReasonType.Split(',');
            bool flag = arrReaSonType.Length == 0 || arrReaSonType.Contains("0") || arrReaSonType.Contains("");

            // 限定已选择的客户范围
            string sqlinPurge=string.Format(" and  EXISTS(select erpCustomerId from RaldalinCustomerSelect where (erpCustomerId=b.typeId or erpCustomerId=LEFT(b.ParId,len(erpCustomerId)) ) and shopId={0})", shopID);

            StringBuilder unionSql = new StringBuilder();
            StringBuilder bWheresql = new StringBuilder();
            // bWheresql is used by the new, changed and duplicate-code blocks; the deleted and
            // failed blocks ignore it.
            if (QFHelper.IsReaderShop(db, shopID))
            {
                //零售POS，为终端类型
                bWheresql.Append(" and left(b.typeid,1)<>'0'  and b.Rec in (select PosToBTypeRec from PosInfo where deleted=0)");
            }
            else
            {
                //门市POS，为基本客户类型
                bWheresql.Append(" and left(b.typeid,1)='0'");
            }
            // Here {1} is the RaldalinCustomerSelect scope and {2} the POS or prefix scope, so the
            // duplicate-count subquery uses only the selection scope while the main filter uses
            // both. The selection keeps a row whose typeId is a selected ID or whose ParId starts
            // with one; e.g. selecting 00001 also takes a row with ParId 0000100002.
            if (flag || arrReaSonType.Contains("1")) //新增
            {
                unionSql.AppendFormat(@" select b.rec as ErpBtypeID,b.usercode as ErpBtypeNo,b.fullname as ErpBtypeName,
                b.ARTotal as YsTotal ,b.APTotal as YfTotal,1 as Reason,0 as EcShopStoreID,'新增' as message,b.LinkPhone as  ErpBtypeTel,b.address as address,b.comment Remark,isnull(bp.FullName,'') parName
                from btype b LEFT JOIN RaldalinCustomerRelations qc on qc.ErpBtypeID=b.rec and qc.shopID={0}
                left join btype bp on bp.soncount > 0 and bp.leveal <> 0 and b.parid = bp.typeid 
                left join RaldalinCustomerFail qpf on qpf.ErpBtypeID=b.rec and qpf.shopID={0} 
                left join (select usercode,count(0) as num from btype b where b.deleted=0 and b.sonnum=0{1} GROUP BY b.usercode) g1 on g1.usercode=b.usercode and g1.num>1
                where b.deleted=0 and b.sonnum=0 and qc.ErpBtypeID is NULL  and qpf.ErpBtypeID is null and b.StopSale=0
                and b.ifUnitType<>1
                and g1.usercode is null
                {1}{2}
               ", shopID, sqlinPurge, bWheresql);
            }
            // In this block {1} is bWheresql, so changed customers are not limited to the
            // RaldalinCustomerSelect scope.
            if (flag || arrReaSonType.Contains("2")) //修改
            {
                if (unionSql.Length > 0)
                {
                    unionSql.AppendLine(" union ALL ");
                }
                unionSql.AppendFormat(@" 
                --修改
                select b.rec as ErpBtypeID,b.usercode as ErpBtypeNo,b.fullname as ErpBtypeName,
                b.ARTotal as YsTotal ,b.APTotal as YfTotal,2 as Reason,qc.EcShopStoreID,'修改' as message,b.LinkPhone as  ErpBtypeTel,b.address as address,b.comment Remark,isnull(bp.FullName,'') parName
                from btype b LEFT JOIN RaldalinCustomerRelations qc on qc.ErpBtypeID=b.rec and qc.shopID={0}
                left join btype bp on bp.soncount > 0 and bp.leveal <> 0 and b.parid = bp.typeid 
                left join RaldalinCustomerFail qpf on qpf.ErpBtypeID=b.rec and qpf.shopID={0} 
                left join (select usercode,count(0) as num from btype b where b.deleted=0 and b.sonnum=0{1} GROUP BY b.usercode) g1 on g1.usercode=b.usercode and g1.num>1
                where b.deleted=0 and b.sonnum=0 and qc.ErpBtypeID is not NULL and qpf.ErpBtypeID is null and b.StopSale=0
                and b.ifUnitType<>1
                and g1.usercode is null 
                and (b.FullName!= qc.ErpBtypeName Or b.UserCode!=qc.ErpBtypeNo or isnull(b.ARTotal,0)!=isnull(qc.YsTotal,0) or isnull(b.APTotal,0)!=isnull(qc.YfTotal,0)){1}
                 ", shopID, bWheresql);
            }
            // Rows come from the relation table, so a relation whose btype row is missing,
            // deleted, a category or stopped qualifies; neither scope applies here.
            if (flag || arrReaSonType.Contains("3")) //删除
            {
                if (unionSql.Length > 0)
                {
                    unionSql.AppendLine(" union ALL ");
                }
                unionSql.AppendFormat(@" 
                --删除
                select qc.ErpBtypeID,qc.ErpBtypeNo,qc.ErpBtypeName,0 as YsTotal ,0 as YfTotal,3 as Reason,qc.EcShopStoreID,'删除' as message,'' as  ErpBtypeTel,'' as address,'' Remark,'' parName
                from RaldalinCustomerRelations qc LEFT JOIN btype b on qc.ErpBtypeID = b.rec AND b.deleted=0 and b.sonnum=0 and b.StopSale=0 and qc.shopID ={0}
                left join RaldalinCustomerFail qpf on qpf.ErpBtypeID=qc.ErpBtypeID and qpf.shopID={0} 
                where b.rec is NULL and qpf.ErpBtypeID is null and qc.shopID ={0}", shopID);
              
            }
            // One row per leaf code used more than once in scope, with ID and name taken from TOP
            // 1 lookups that filter neither deleted rows nor scope.
            if (flag || arrReaSonType.Contains("4")) //编号重复
            {
                if (unionSql.Length > 0)
                {
                    unionSql.AppendLine(" union ALL ");
                }

                unionSql.Append(string.Format(@" 
               --编号重复
                select(select top 1 b1.rec from btype b1 where b1.UserCode = b.UserCode) as ErpBtypeID,
                b.UserCode as ErpBtypeNo,
                (select top 1 b1.fullname from btype b1 where b1.UserCode = b.UserCode) as ErpBtypeName,0 as YsTotal ,0 as YfTotal,
                4 as Reason,0 as EcShopStoreID,'编号重复' as message,
                '' as  ErpBtypeTel,'' as address,'' Remark,'' parName
                 from btype b
                where b.deleted = 0 and b.sonnum = 0 {0} GROUP BY b.UserCode HAVING count(1) > 1", bWheresql));
            }
            // Every failure record of the shop with its stored message; code and name are null
            // when the btype row is gone.
            if (flag || arrReaSonType.Contains("5"))// 失败记录
            {
                if (unionSql.Length > 0)
                {
                    unionSql.AppendLine(" union ALL ");
                }
                unionSql.AppendFormat(@"
                 ---失败列表
                 select qpf.ErpBtypeID,b.UserCode as ErpBtypeNo,b.fullname as ErpBtypeName,0 as YsTotal ,0 as YfTotal,5 as Reason,0 as EcShopStoreID,qpf.message,
                 b.LinkPhone as  ErpBtypeTel,b.address as address,b.comment Remark,isnull(bp.FullName,'') parName
                 from RaldalinCustomerFail qpf
                 left join btype b on qpf.ErpBtypeID=b.rec
                 left join btype bp on bp.soncount > 0 and bp.leveal <> 0 and b.parid = bp.typeid 
                 where qpf.shopID={0}
                ", shopID);
            }



            List<RaldalinCustomerRelations> list = new List<RaldalinCustomerRelations>();
            db.PageSize = pageSize;
            // Wrapping the union as y lets the filters below, the sort and the paging cover all
            // blocks at once.
            db.AddSelect(string.Format("({0}) y", unionSql.ToString()), "y.ErpBtypeID");
            if (!string.IsNullOrEmpty(ErpCustomerNo))
            {
                db.AddWhereByTextBox("y.ErpBtypeNo", ErpCustomerNo, QueryOperator.StartLike);
            }
            if (!string.IsNullOrEmpty(ErpCustomerName))
            {
                db.AddWhereByTextBox("y.ErpBtypeName", ErpCustomerName, QueryOperator.StartLike);
            }

            // Reasons 1 to 5 order the blocks by kind; rows sharing a reason get no order here.
            db.SortColumnNames = "y.Reason asc";
            int pageCount;
            var dt = db.GetResultToTable(pageCurrent, out int rowCount, out pageCount);
            list = dt.ToEntitiyList<RaldalinCustomerRelations>();
           
            // pageindex and pagesize echo the request, while count and pagecount come from the
            // query.
            result.list = list;
            result.count = rowCount;
            result.pagecount = pageCount;
            result.pageindex = pageCurrent;
            result.pagesize = pageSize;

            return result;
        }




    }
}
#endregion
