/*
 * Reads the ERP ptype table to support syncing products for one shop. It pages through leaf
 * products that are in scope but have no link or fail row yet, and through categories that can
 * still be picked. It also builds one combined report of products to add, change or delete or that
 * are blocked, and stores picked ids in RaldalinProductSelect. Each paged query is built as SQL
 * text and given to IDataBase through PageSize, AddSelect and optional filters, then run by
 * GetResultToTable and mapped into a QueryListResult. Shop ids and price expressions are formatted
 * straight into the text, and user strings formatted into it have single quotes doubled first.
 */
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model;
using System.Collections.Generic;
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.Extension;
using System.Data;
using System.Data.SqlClient;
namespace RALDALIN.Client.Business.Sync.ERP.Version.QF.Base
{
    /// <summary>
    /// 千方系统同步产品类
    /// </summary>
    public class Product2 : IProduct2
    {
        #region 字段
        /// <summary>
        /// 价格类型(物流账套及ERP考试账套和模板账套UFDATABASE_TEST )
        /// </summary>
        public Dictionary<int, string> PriceTypeTest
        {
            get
            {
                // A new Product is built on each read and its PriceTypeTest map is returned. Its
                // values are placed as they are into the SELECT list of GetAddProduct, so each
                // entry must be a valid SQL expression there.
                return new Product().PriceTypeTest;
            }
        }
        #endregion

        #region 获取千帆待选新增产品列表
        /// <summary>
        /// 获取千帆待选新增产品列表
        /// </summary>
        /// <param name="db"></param>
        /// <param name="raldalinConfig"></param>
        /// <param name="pageIndex"></param>
        /// <param name="pageSize"></param>
        /// <returns></returns>
        public override QueryListResult<RaldalinProductRelations> GetAddProduct(IDataBase db, RaldalinConfig raldalinConfig, int pageIndex, int pageSize)
        {
            // The extra filter drops any product whose usercode is shared with another non-deleted
            // leaf row. It keeps only products in scope: those with a qctproductSelect row for
            // this shop whose erpProductId equals the typeid or is a prefix of ParId, so choosing
            // a category covers what lies beneath it. For example, erpProductId '00001' matches
            // ParId '0000100003' because LEFT('0000100003', 5) is '00001'.
            int shopId = raldalinConfig.shopID;
            //去掉已关联及处理失败以外产品
            string isLink = string.Format(@"
                        AND NOT Exists (select usercode from ptype  where deleted=0 and sonnum=0 and rec!=p.rec and UserCode=p.UserCode)
                        and exists(
                                 select ID from qctproductSelect where ( erpProductId=p.typeid or erpProductId=LEFT(p.ParId,len(erpProductId)) ) and shopId={0}
                                )"
                , shopId);

            // Candidates are non-deleted, on-sale leaf rows (sonnum=0) with no relation and no
            // state 1 fail row for this shop. A PriceType, MktPriceType or CostPriceType missing
            // from PriceTypeTest throws KeyNotFoundException before any query runs.
            string sqlStr = string.Format(@"select p.rec as ErpProductID,p.usercode as ErpProductNo,p.fullname as ErpProductName,
                p.barcode as barCode,
                {0} as Price,
                {1} as MktPrice,
                {2} as CostPrice,
                p.Name as GeneralName,p.PermitNo as ApprovalNumber,p.D_Std as PackSpec,p.Standard as package,p.UsefulLifeMonth as ExpireMonth,
                c.fullname as Factory,k.name as GSPAttr,p.type as MedType,
                p.unit1 as Unit,p.unit2 as bigunit1,p.UnitRate1 as UnitRate1,p.unit3 as bigunit2,
                p.UnitRate2 as UnitRate2,
                p.ParId as ErpCategoryId,
			   (select fullname from ptype where typeid=p.ParId) as ErpCategoryName,
                p.Type as modelType,b.UserCode as SupplierCode,b.FullName as SupplierName,p.UsefulLifeDay as ValidityDay,
                p.ValidityDays as nearValidityDay,
               '1' as Reason
                from ptype p
                LEFT JOIN RaldalinProductRelations qp on qp.ErpProductID=p.rec and qp.shopID={3}
                left join RaldalinProductFail qpf on qpf.ErpProductID=p.rec and qpf.shopID={4} and qpf.state=1
                left JOIN KindOFQlyCheckList k on k.kindID=p.KindOfQlyCheck
                left join PtypePrice d on d.prec=p.rec  and d.unit=1
                left JOIN cstype c on c.Rec=p.Area
                left join btype b on b.Rec=p.DefaultSupplier
                where p.deleted=0 and p.sonnum=0 and qp.ErpProductID is NULL  and qpf.ErpProductID is null
                and p.StopSale=0
                 {5}", PriceTypeTest[raldalinConfig.PriceType], PriceTypeTest[raldalinConfig.MktPriceType], PriceTypeTest[raldalinConfig.CostPriceType], shopId, shopId, isLink);

            int totalcount = 0;
            int pagecount = 0;
            // The query is wrapped as the derived table y and passed along with y.ErpProductID.
            // GetResultToTable returns one page of rows and fills in the total row count and the
            // page count.
            db.PageSize = pageSize;
            db.AddSelect("(" + sqlStr + ")y", "y.ErpProductID");
            var dt = db.GetResultToTable(pageIndex, out totalcount, out pagecount);
            // The requested page index and size are echoed back next to the counts.
            return new QueryListResult<RaldalinProductRelations>()
            {
                list = dt.ToEntitiyList<RaldalinProductRelations>(),
                count = totalcount,
                pagecount = pagecount,
                pageindex = pageIndex,
                pagesize = pageSize
            };
        }
        #endregion

        #region 获取要添加关联产品分类
        /// <summary>
        /// 获取要添加关联产品分类
        /// </summary>
        /// <param name="db"></param>
        /// <param name="shopId"></param>
        /// <param name="pageIndex"></param>
        /// <param name="pageSize"></param>
        /// <param name="pareId"></param>
        /// <returns></returns>
        public override QueryListResult<PtypeInfo> GetPtypeList(IDataBase db, int shopId, int pageIndex, int pageSize, string pareId, string keyword)
        {
            string where = "";
            // When IsNullOrEmpty reports no parent id, the fixed value "00000" is used in its
            // place, so the first call lists the rows whose ParId is that value.
            if (pareId.IsNullOrEmpty())
            {
                pareId = "00000";
            }
            where = " and a.StopSale=0 and a.deleted=0 and ParId='" + pareId.Replace("'", "''") + "' ";
            // The keyword narrows the list by a substring match on fullname and is quoted the same
            // way.
            if (!keyword.IsNullOrEmpty())
            {
                where += string.Format(" and fullname like '%{0}%'", keyword.Replace("'", "''"));
            }
            // Rows already in RaldalinProductSelect for this shop are hidden, so a row cannot be
            // picked twice. There is no sonnum filter, so branches and leaves both appear, and
            // Soncount carries each row's child count.
            string sqlStr = string.Format(@"select 
                                typeid as PtypeID,
                                ParId as ParID,
                                sonnum as Soncount,
                                name,
                                fullname as PFullName,
                                usercode as PUserCode 
                            from ptype a 
                            where not exists(select erpproductid from RaldalinProductSelect where a.typeid = erpProductId and shopId={0}) 
                            {1} ", shopId, where);

            int totalcount = 0;
            int pagecount = 0;
            // Paging works as in GetAddProduct, with y.PtypeID passed in place of y.ErpProductID.
            db.PageSize = pageSize;
            db.AddSelect("(" + sqlStr + ")y", "y.PtypeID");
            DataTable dt = db.GetResultToTable(pageIndex, out totalcount, out pagecount);
            return new QueryListResult<PtypeInfo>()
            {
                list = dt.ToEntitiyList<PtypeInfo>(),
                count = totalcount,
                pagecount = pagecount,
                pageindex = pageIndex,
                pagesize = pageSize
            };
        }
        #endregion

        #region 获取不能关联产品
        /// <summary>
        /// 获取不能关联产品
        /// </summary>
        /// <param name="db"></param>
        /// <param name="raldalinConfig"></param>
        /// <param name="ErpProductNo"></param>
        /// <param name="ErpProductName"></param>
        /// <param name="ReasonType"></param>
        /// <param name="pageIndex"></param>
        /// <param name="pageSize"></param>
        /// <returns></returns>
        public override QueryListResult<RaldalinProductRelations> GetProductCanNot(IDataBase db, RaldalinConfig raldalinConfig, string ErpProductNo, string ErpProductName, string ReasonType, int pageCurrent, int pageSize)
        {
            //去掉同步范围以外的产品等
            string isLink = @" and not EXISTS( select usercode as num from ptype p1 where p1.deleted=0 and p1.sonnum=0 and p1.usercode=p.usercode and p1.rec!=p.rec )";
            // isLink drops products that share a usercode with another live leaf, and isSync
            // applies the same qctproductSelect prefix scope as GetAddProduct. Both are used only
            // in the new-product branch.
            string isSync = string.Format(@"and exists(
                                 select ID from qctproductSelect where (erpProductId = p.typeid or erpProductId = LEFT(p.ParId, len(erpProductId)) ) and shopId = {0}
                                )", raldalinConfig.shopID);
            // Reason codes are as follows. Code 1 is new, by the rule of GetAddProduct. Code 2 is
            // a linked product whose usercode, fullname or barcode differs from the values stored
            // in its relation. Code 3 is a relation whose ptype row is gone or marked deleted.
            // Code 4 is a usercode held by more than one live leaf. Codes 6, 7 and 8 are fail rows
            // with state 1, 2 and 3, carrying their stored message. Branches 1 to 3 skip products
            // that have a fail row of the matching state, so those show only as failures.
            string sqlStr = string.Format(@"
                            (--新增
                            select p.rec as ErpProductID,
                            p.usercode as ErpProductNo,
                            p.fullname as ErpProductName,
                            1 as Reason,
                            '新增' as message
                            from ptype p
                            LEFT JOIN RaldalinProductRelations qp on qp.ErpProductID = p.rec and qp.shopID = {0}
                            left join RaldalinProductFail qpf on qpf.ErpProductID = p.rec and qpf.shopID = {1}
                            and qpf.state = 1
                            where p.deleted = 0
                            and p.sonnum = 0
                            and qp.ErpProductID is NULL 
                            and qpf.ErpProductID is null
                            and p.StopSale=0
                                    {2}
                                    {3}
                            union ALL--修改

                            select p.rec as ErpProductID,
                            p.usercode as ErpProductNo,
                            p.fullname as ErpProductName,
                            2 as Reason,
                            '修改' as message
                            from ptype p
                            LEFT JOIN RaldalinProductRelations qp on qp.ErpProductID = p.rec and qp.shopID = {4}
                            left join PtypePrice d on d.prec = p.rec  and d.unit = 1
                            left join RaldalinProductFail qpf on qpf.ErpProductID = p.rec and qpf.shopID = {5}
                            and qpf.state = 2
                            left JOIN KindOFQlyCheckList k on k.kindID = p.KindOfQlyCheck
                            left JOIN cstype c on c.Rec = p.Area
                            where p.deleted = 0 
                            and p.sonnum = 0
                            and qp.ErpProductID is not NULL 
                            and qpf.ErpProductID is null
                            and(
                                p.UserCode != qp.ErpProductNo or
                                p.FullName != qp.ErpProductName or 
                                p.barcode != isnull(qp.barCode, '') 
                                )

                            union all--删除
                            select qp.ErpProductID,
                            qp.ErpProductNo,
                            qp.ErpProductName,
                            3 as Reason,
                            '删除' as message
                            from RaldalinProductRelations qp
                            LEFT JOIN ptype p on qp.ErpProductID = p.rec and qp.shopID = {6}
                            left join raldalinProductFail qpf on qpf.ErpProductID = qp.ErpproductID and qpf.shopID = {7}
                            and qpf.state = 3
                            where(p.rec is NULL or p.deleted = 1)
                            and qpf.ErpProductID is null
                            and qp.shopID = {8}

                            UNION all--编号重复
                            select(select top 1 p1.rec from ptype p1 where p1.UserCode = p.UserCode) as ErpProductID,
                            p.UserCode as ErpProductNo,
                            (select top 1 p1.fullname from ptype p1 where p1.UserCode = p.UserCode) as ErpProductName,
                            4 as Reason,'编号重复' as message
                             from ptype p
                            where p.deleted = 0
                            and p.sonnum = 0 GROUP BY p.UserCode HAVING count(1) > 1

                            union all --新增失败
                            select p.rec as ErpProductID,p.UserCode as ErpProductNo, p.FullName as ErpProductName,6 as Reason ,qpf.message
                            from RaldalinProductFail qpf
                            LEFT JOIN ptype p on p.rec = qpf.ErpProductID
                            where qpf.ShopID = {9}
                            and qpf.state = 1
                            union all --修改失败
                            select p.rec as ErpProductID,p.UserCode as ErpProductNo, p.FullName as ErpProductName,7 as Reason ,qpf.message
                            from RaldalinProductFail qpf
                            LEFT JOIN ptype p on p.rec = qpf.ErpProductID
                            where qpf.ShopID = {10}
                            and qpf.state = 2
                            union all --删除失败
                            select qp.ErpProductID,qp.ErpProductNo,qp.ErpProductName,8 as Reason ,qpf.message
                            from RaldalinProductFail qpf
                            LEFT JOIN RaldalinProductRelations qp on qp.ErpProductID = qpf.ErpProductID and qp.shopID = {11}
                            where qpf.ShopID = {12}
                            and qpf.state = 3) y", raldalinConfig.shopID, raldalinConfig.shopID, isLink, isSync, raldalinConfig.shopID, raldalinConfig.shopID, raldalinConfig.shopID, raldalinConfig.shopID,
                               raldalinConfig.shopID, raldalinConfig.shopID, raldalinConfig.shopID, raldalinConfig.shopID, raldalinConfig.shopID);

            List<RaldalinProductRelations> list = new List<RaldalinProductRelations>();
            db.PageSize = pageSize;
            // This string already carries its own parentheses and alias y, so it is passed without
            // extra wrapping. In code 4 the id and name come from a top 1 lookup without ORDER BY,
            // so which duplicate supplies them is not fixed, and that branch is not limited to the
            // shop.
            db.AddSelect(sqlStr, "y.ErpProductID");
            // The reason, number and name filters are applied to the combined set y, so each one
            // covers every branch at once.
            db.AddInWhere("y.Reason", ReasonType);
            db.AddWhereByTextBox("y.ErpProductNo", ErpProductNo, QueryOperator.LikeRight);
            db.AddWhereByTextBox("y.ErpProductName", ErpProductName, QueryOperator.LikeRight);
            int pagecount = 0;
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
        #endregion

        #region 选择同步产品
        /// <summary>
        /// 选择同步产品
        /// </summary>
        /// <param name="db"></param>
        /// <param name="shopId"></param>
        /// <param name="pIds"></param>
        /// <returns></returns>
        public override bool AddRaldalinSyncProduct(IDataBase db, int shopId, string pIds)
        {
            // Picked ids arrive as one comma-separated string. Wrapping both the typeid and the
            // list in commas makes CHARINDEX match whole ids only. For example, with pIds
            // '00001,00002' the typeid '00001' is found as ',00001,' inside ',00001,00002,', while
            // typeid '0001' is not, because ',0001,' does not occur.
            string sqlStr = @"insert into RaldalinProductSelect (erpProductId, erpProductNo, ErpProductName, shopId) 
                                               select typeid, usercode, fullname,{0} from ptype where CHARINDEX(',' + typeid + ',', ',' + '{1}' + ',') > 0";
            // A null pIds becomes an empty list, and single quotes are doubled so the ids stay
            // inside the SQL literal. Each matching ptype row is inserted once with its usercode
            // and fullname, however often its id repeats in the list.
            sqlStr = string.Format(sqlStr, shopId, (pIds ?? "").Replace("'", "''"));
            return db.ExecSQL(sqlStr);
        }
        #endregion
    }
}
