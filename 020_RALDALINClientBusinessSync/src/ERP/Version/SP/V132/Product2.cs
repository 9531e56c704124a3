/*
 * Builds and runs the product SQL for one shop against ptype and its side tables, returning pages
 * of rows wrapped in QueryListResult. Each query is handed to the IDataBase paging calls in a
 * fixed order: set PageSize, then AddSelect with the derived table `y`, then any filters, then
 * GetResultToTable. GetAddProduct only builds an extra filter and passes it to ProductSPHelper,
 * which runs the query and adds sku data. GetPtypeList supplies the picker and
 * AddRaldalinSyncProduct stores the picked ids in RaldalinProductSelect. GetProductCanNot merges
 * eight kinds of pending or failed changes, each with a Reason code.
 */
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using System;
using System.Collections.Generic;
using System.Linq;
using RALDALIN.Client.Infrastructure;

namespace RALDALIN.Client.Business.Sync.ERP.Version.SP.V132
{
    public class Product2 : IProduct2
    {
        /// <summary>
        /// 获取新增商品列表信息
        /// </summary>
        public override QueryListResult<RaldalinProductRelations> GetAddProduct(IDataBase db, RaldalinConfig raldalinConfig, int pageIndex, int pageSize)
        {
            // Two filters. The first drops any product whose pusercode also belongs to another
            // psonnum=0, non-deleted ptype row with a different prec. The second keeps only
            // products covered by a qctproductSelect row for this shop: erpProductId must equal
            // ptypeid or be a prefix of ParId. For example, erpProductId '00001' matches ParId
            // '0000100003', because LEFT(ParId, 5) = '00001'.
            var sqlWhere = $@" and not EXISTS( select pusercode as num from ptype p1 where p1.deleted=0 and p1.psonnum=0 and p1.pusercode=p.pusercode and p1.prec!=p.prec )
                                 and exists(
                                 select ID from qctproductSelect where ( erpProductId=p.ptypeid or erpProductId=LEFT(p.ParId,len(erpProductId)) ) and shopId={raldalinConfig.shopID}
                                )";
            // The helper appends this text directly after its own WHERE clause, so the text must
            // begin with "and".
            return ProductSPHelper.GetAddProduct(db, raldalinConfig, pageIndex, pageSize, sqlWhere);
        }
        /// <summary>
        /// 获取商品列表（用于商品选择）
        /// </summary>
        public override QueryListResult<PtypeInfo> GetPtypeList(IDataBase db, int shopId, int pageIndex, int pageSize, string pareId, string keyword)
        {
            string sqlWhere = "";
            // With no pareId given, the listing falls back to rows whose ParId is '00000'.
            if (pareId.IsNullOrEmpty())
            {
                pareId = "00000";
            }
            // Single quotes are doubled so the value stays inside its SQL string literal. Deleted
            // and stopped rows are never listed.
            sqlWhere = $" and ParId = '{pareId.Replace("'", "''")}' and  a.deleted=0 and a.isStop=0  ";
            if (!keyword.IsNullOrEmpty())
            {
                // The keyword is matched anywhere in pfullname. For example, "tea" becomes like
                // '%tea%'.
                sqlWhere += $" and pfullname like '%{keyword.Replace("'", "''")}%'";
            }
            // Products already chosen for this shop in RaldalinProductSelect are left out, so the
            // picker offers each product only once.
            string sql = $"select ptypeid as PtypeID,ParId as ParID,psonnum as Soncount,pname,pfullname as PFullName,pusercode as PUserCode from ptype a where not exists(select erpproductid from RaldalinProductSelect where a.ptypeid = erpProductId and shopId = {shopId}) {sqlWhere} ";
            var count = 0;
            var pagecount = 0;
            db.PageSize = pageSize;
            // The query is wrapped as derived table `y`, so the paging layer refers to the aliased
            // columns, here y.PtypeID.
            db.AddSelect($"({ sql})y", "y.PtypeID");
            // The total row count and page count come back through out parameters and are copied
            // into the result, together with the requested page index and size.
            var dt = db.GetResultToTable(pageIndex, out count, out pagecount);
            return new QueryListResult<PtypeInfo>()
            {
                list = dt.ToEntitiyList<PtypeInfo>(),
                count = count,
                pagecount = pagecount,
                pageindex = pageIndex,
                pagesize = pageSize
            };
        }

        /// <summary>
        /// 获取不能同步商品
        /// </summary>
        public override QueryListResult<RaldalinProductRelations> GetProductCanNot(IDataBase db, RaldalinConfig raldalinConfig, string ErpProductNo,
           string ErpProductName, string ReasonType, int pageCurrent, int pageSize)
        {
            // sqlWhereP is the duplicate-pusercode exclusion and sqlWhereP2 is the shop-selection
            // filter. New rows get both, modified rows only sqlWhereP, and duplicate-code and
            // duplicate-name groups only sqlWhereP2. Deletions and failure rows get neither.
            var sqlWhereP = @" and not EXISTS( select pusercode as num from ptype p1 where p1.deleted=0 and p1.psonnum=0 and p1.pusercode=p.pusercode and p1.prec!=p.prec )";
            var sqlWhereP2 = $@"and exists(
                                 select ID from qctproductSelect where (erpProductId = p.ptypeid or erpProductId = LEFT(p.ParId, len(erpProductId)) ) and shopId = {raldalinConfig.shopID}
                                )";
            // Reason codes: 1 = new (no relation, no state-1 failure); 2 = modified (pusercode,
            // pfullname or first unit-0 barcode differs from the relation, no state-2 failure); 3
            // = deleted (prec missing, deleted or stopped, no state-3 failure); 4 and 5 =
            // duplicate code and duplicate name; 6–8 = RaldalinProductFail rows for states 1–3
            // with their stored message. A product whose add failed therefore shows as 6 instead
            // of 1 until its failure row is removed.
            var sql = $@"
                            (--新增
                            select p.prec as ErpProductID,p.pusercode as ErpProductNo,p.pfullname as ErpProductName,1 as Reason,'新增' as message
                            from ptype p LEFT JOIN RaldalinProductRelations qp on qp.ErpProductID=p.prec and qp.shopID={ raldalinConfig.shopID}
                            left join RaldalinProductFail qpf on qpf.ErpProductID=p.prec and qpf.shopID={ raldalinConfig.shopID} and qpf.state=1
                            
                            where p.deleted=0 and p.psonnum=0 and p.isStop=0 and qp.ErpProductID is NULL  and qpf.ErpProductID is null
                            {sqlWhereP}
                            {sqlWhereP2}
                            union ALL--修改
                            select p.prec as ErpProductID,p.pusercode as ErpProductNo,p.pfullname as ErpProductName,2 as Reason,'修改' as message
                            from ptype p LEFT JOIN RaldalinProductRelations qp on qp.ErpProductID=p.prec and qp.shopID={raldalinConfig.shopID}
                            left join RaldalinProductFail qpf on qpf.ErpProductID=p.prec and qpf.shopID={raldalinConfig.shopID} and qpf.state=2
                            
                            where p.deleted=0 and p.psonnum=0 and qp.ErpProductID is not NULL  and qpf.ErpProductID is null
                            and (p.pUserCode!=qp.ErpProductNo or p.pFullName!=qp.ErpProductName 
                            or (SELECT top 1 BarCode FROM xw_PtypeBarCode where UnitID=0 and PTypeId=p.ptypeid)!=isnull(qp.barCode,'')
                            --OR  p.IsStop!=ISNULL(qp.IsStop,0)
                            )
                            {sqlWhereP}
                            union all--删除
                            select qp.ErpProductID,qp.ErpProductNo,qp.ErpProductName,3 as Reason,'删除' as message
                            from RaldalinProductRelations qp LEFT JOIN ptype p on qp.ErpProductID=p.prec and qp.shopID={raldalinConfig.shopID}
                            left join raldalinProductFail qpf on qpf.ErpProductID=qp.ErpproductID and qpf.shopID={raldalinConfig.shopID} and qpf.state=3
                            where (p.prec is NULL or p.deleted=1 or p.isStop=1) and qpf.ErpProductID is null and qp.shopID={raldalinConfig.shopID}
                            UNION all--编号重复
                            select (select top 1 p1.prec from ptype p1 where p1.pUserCode=p.pUserCode) as ErpProductID,
                            p.pUserCode as ErpProductNo,
                            (select top 1 p1.pfullname from ptype p1 where p1.pUserCode=p.pUserCode) as ErpProductName,
                            4 as Reason,'编号重复' as message
                             from ptype p 
                            where p.deleted=0 and p.psonnum=0 
                            {sqlWhereP2}
                            GROUP BY p.pUserCode HAVING count(1)>1
                            UNION all--名称重复
                            select (select top 1 p1.prec from ptype p1 where p1.pFullName=p.pFullName) as ErpProductID,
                            (select top 1 p1.pUserCode from ptype p1 where p1.pFullName=p.pFullName) as ErpProductNo,
                            p.pFullName as ErpProductName,
                            5 as Reason,'名称重复' as message
                             from ptype p 
                            where p.deleted=0 and p.psonnum=0 
                           {sqlWhereP2}
                            GROUP BY p.pFullName HAVING count(1)>1
                            union all --新增失败
                            select p.prec as ErpProductID,p.pUserCode as ErpProductNo, p.pFullName as ErpProductName,6 as Reason ,qpf.message 
                            from RaldalinProductFail qpf
                            LEFT JOIN ptype p on p.prec=qpf.ErpProductID 
                            where qpf.ShopID={raldalinConfig.shopID} and qpf.state=1
                            union all --修改失败
                            select p.prec as ErpProductID,p.pUserCode as ErpProductNo, p.pFullName as ErpProductName,7 as Reason ,qpf.message 
                            from RaldalinProductFail qpf
                            LEFT JOIN ptype p on p.prec=qpf.ErpProductID 
                            where qpf.ShopID={raldalinConfig.shopID} and qpf.state=2
                            union all --删除失败
                            select qp.ErpProductID,qp.ErpProductNo,qp.ErpProductName,8 as Reason ,qpf.message 
                            from RaldalinProductFail qpf
                            LEFT JOIN RaldalinProductRelations qp on qp.ErpProductID=qpf.ErpProductID and qp.shopID={raldalinConfig.shopID}
                            where qpf.ShopID={raldalinConfig.shopID} and qpf.state=3) y";
            var list = new List<RaldalinProductRelations>();
            db.PageSize = pageSize;
            // Reason, number and name filters are added after AddSelect so they apply to the
            // combined columns of `y`.
            db.AddSelect(sql, "y.ErpProductID");
            // ReasonType is passed to AddInWhere on y.Reason, so callers choose categories by the
            // codes 1–8.
            db.AddInWhere("y.Reason", ReasonType);
            db.AddWhereByTextBox("y.ErpProductNo", ErpProductNo, QueryOperator.Like);
            db.AddWhereByTextBox("y.ErpProductName", ErpProductName, QueryOperator.Like);
            int pagecount;
            int count = 0;
            list = db.GetResultToTable(pageCurrent, out count, out pagecount).ToEntitiyList<RaldalinProductRelations>();
            return new QueryListResult<RaldalinProductRelations>()
            {
                list = list,
                pagecount = pagecount,
                count = count,
                pageindex = pageCurrent,
                pagesize = pageSize
            };
        }

        /// <summary>
        /// pIds is a comma-separated list of ptypeid values. The page's rows are copied into
        /// RaldalinProductSelect under this shop, and the ExecSQL result is returned.
        /// </summary>
        public override bool AddRaldalinSyncProduct(IDataBase db, int shopId, string pIds)
        {
            // Wrapping both sides in commas makes only whole ids match. With pIds "001,00102",
            // ptypeid "001" matches because ',001,' appears in ',001,00102,'. Ptypeid "0010" does
            // not match.
            var sql = $@"insert into RaldalinProductSelect (erpProductId, erpProductNo, ErpProductName, shopId)  select ptypeid, pusercode, pfullname,{shopId} from ptype where CHARINDEX(',' + ptypeid + ',', ',' + '{pIds?.Replace("'", "''")}' + ',') > 0";
            return db.ExecSQL(sql);
        }
    }
}
