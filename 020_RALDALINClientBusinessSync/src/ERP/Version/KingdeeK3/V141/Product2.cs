/*
 * Lists Kingdee K3 categories and items for one shop, and records the categories that shop
 * selects. It finds items that are ready to go on sale and items that cannot be synchronised. Each
 * query method builds a SQL string over the ERP tables and over the relation, failure and
 * selection tables in raldalin_sys_data. It wraps that string as derived table y and passes it to
 * the shared IDataBase, setting PageSize and AddSelect before GetResultToTable reads one page and
 * the totals. Categories written by AddRaldalinSyncProduct into RaldalinProductSelect drop out of
 * GetPtypeList.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;

namespace RALDALIN.Client.Business.Sync.ERP.Version.KingdeeK3.V141
{
    /// <summary>
    /// 商品信息
    /// </summary>
    public class Product2 : IProduct2
    {
        /// <summary>
        /// 物料类别： K单位 - 物料
        /// </summary>
        public const byte BtypeItemClassID = 1;

        /// <summary>
        /// 物料类别： K单位 - 客户
        /// </summary>
        public const byte DtypeItemClassID = 2;

        /// <summary>
        /// 物料类别： K单位 - 供应商
        /// </summary>
        public const byte EtypeItemClassID = 3;

        /// <summary>
        /// 物料类别： K单位- 类目
        /// </summary>
        public const byte PtypeItemClassID = 4;

        /// <summary>
        /// 物料类别： K单位 - 产品库
        /// </summary>
        public const byte KtypeItemClassID = 5;

        /// <summary>
        /// 物料类别： 人事- 员工
        /// </summary>
        public const byte StypeItemClassID = 10;

        /// <summary>
        /// 系统数据库前缀
        /// </summary>
        private const string RaldalinSysDataDB = "raldalin_sys_data..";

        /// <summary>
        /// Cache behind PriceTypeTest; it stays null until the property is first read.
        /// </summary>
        private Dictionary<int, string> _priceTypeTest;

        /// <summary>
        /// 价格类型
        /// </summary>
        public Dictionary<int, string> PriceTypeTest
        {
            get
            {
                // The map is built once per Product2 instance on first read by taking it from a
                // new Product, and later reads return that same dictionary.
                if (_priceTypeTest == null)
                {
                    _priceTypeTest = new Product().PriceTypeTest;
                }
                return _priceTypeTest;
            }
        }

        /// <summary>
        /// 待开通商品
        /// </summary>
        /// <param name="db"></param>
        /// <param name="raldalinConfig"></param>
        /// <param name="pageIndex"></param>
        /// <param name="pageSize"></param>
        /// <returns></returns>
        public override QueryListResult<RaldalinProductRelations> GetAddProduct(IDataBase db, RaldalinConfig raldalinConfig, int pageIndex, int pageSize)
        {
            Product product = new Product();
            product.CurrentShopId = raldalinConfig.shopID;


            // Two extra filters are appended to the main query. The first drops any item whose
            // FNumber is shared with another live detail item, because GetProductCanNot reports
            // those under reason 4. The second keeps only items selected for this shop in
            // qctproductSelect, by exact number or by prefix. For example, with erpProductId
            // "01.02", LEFT("01.02.003", 5) is "01.02", so every item numbered under it matches.
            string whereStr = string.Format(@" and not EXISTS( select 1 from t_Item p1 where p1.FItemClassID={0} and p1.FDeleted=0 and p1.FDetail=1 and p1.FNumber=p.FNumber and p1.FItemID!=p.FItemID )
                                 and exists(
                                 select ID from {1}qctproductSelect where ( erpProductId=p.FNumber or erpProductId=LEFT(p.FNumber,len(erpProductId)) ) and shopId={2}
                                )", PtypeItemClassID,RaldalinSysDataDB,raldalinConfig.shopID);

            List<RaldalinProductRelations> rList = new List<RaldalinProductRelations>();

            // The three price column names come from PriceTypeTest, looked up by the config's
            // price type keys. A key missing from the map makes the Dictionary indexer throw
            // KeyNotFoundException before any SQL runs. Unit names are looked up in t_MeasureUnit,
            // and bigunit1 is left blank when FSecUnitID is 0. The two left joins tested with IS
            // NULL keep only items that have no relation row for this shop and no add-failure row
            // (state 1). Reason is fixed at '1', the code GetProductCanNot uses for new items.
            string fields = string.Format(@"select 
                p.FItemID as ErpProductID,
                p.FNumber as ErpProductNo,
                p.FName as ErpProductName,
                t.FModel as package,
                t.FBarCode as barCode,
                t.{0} as CostPrice,
                t.{1} as mktPrice,
                t.{2} as Price,   
                (SELECT FName FROM t_MeasureUnit where FMeasureUnitID=t.FUnitID) as Unit,
                case 
	                when t.FSecUnitID=0 then ''
	                else (SELECT FName FROM t_MeasureUnit where FMeasureUnitID=t.FSecUnitID)
                end	as bigunit1,
                t.FSecCoefficient as UnitRate1,
                '' as bigunit2,
                0 as UnitRate2,
                '1' as Reason
                from t_Item p 
                left join t_ICItem t on p.FItemID=t.FItemID
                LEFT JOIN {3}RaldalinProductRelations qp on qp.ErpProductID=p.FItemID and qp.shopID={4}
                left join {5}RaldalinProductFail qpf on qpf.ErpProductID=p.FItemID and qpf.shopID={6} and qpf.state=1
                where p.FItemClassID={7} and p.FDeleted=0 and p.FDetail=1 and qp.ErpProductID is NULL  and qpf.ErpProductID is null
                {8}", PriceTypeTest[raldalinConfig.CostPriceType],
                PriceTypeTest[raldalinConfig.MktPriceType],
                PriceTypeTest[raldalinConfig.PriceType],
                RaldalinSysDataDB,
                raldalinConfig.shopID,
                RaldalinSysDataDB,
                raldalinConfig.shopID, PtypeItemClassID, whereStr);

            int totleRow = 0;
            int pageTotle = 0;
            db.PageSize = pageSize;
            // The query becomes derived table y so the paging layer can order by y.ErpProductID.
            // totleRow and pageTotle receive the total row and page counts from GetResultToTable.
            db.AddSelect("(" + fields + ")y", "y.ErpProductID");
            DataTable ItemTable = db.GetResultToTable(pageIndex, out totleRow, out pageTotle);
            return new QueryListResult<RaldalinProductRelations>()
            {
                list = ItemTable.ToEntitiyList<RaldalinProductRelations>(),
                count = totleRow,
                pagecount = pageTotle,
                pageindex = pageIndex,
                pagesize = pageSize
            };
        }

        /// <summary>
        /// 获取类目列表
        /// </summary>
        /// <param name="db"></param>
        /// <param name="shopId"></param>
        /// <param name="pageIndex"></param>
        /// <param name="pageSize"></param>
        /// <param name="pareId"></param>
        /// <param name="keyword"></param>
        /// <returns></returns>
        public override QueryListResult<PtypeInfo> GetPtypeList(IDataBase db, int shopId, int pageIndex, int pageSize, string pareId, string keyword)
        {
            string wherestr = "";
            // A blank or whitespace pareId lists top-level categories (FParentID 0). Otherwise the
            // method lists the children of the category whose FNumber equals pareId, taking the
            // first match if several share that number.
            if (string.IsNullOrWhiteSpace(pareId))
            {
                //非子类目                
                wherestr += " and a.FParentID=0";
            }
            else
            {
                // Single quotes in pareId are doubled so the value stays inside the SQL string
                // literal.
                wherestr += string.Format(" and FParentId = (select top 1 FItemID from t_Item where FItemClassID={0} and FNumber='{1}' )",
                    PtypeItemClassID, pareId.Replace("'", "''"));
            }

            if (!keyword.IsNullOrEmpty())
            {
                // The keyword is matched anywhere in FName, with quotes doubled as for pareId.
                wherestr += string.Format(" and FName like '%{0}%'", keyword.Replace("'", "''"));
            }

            // Categories this shop already has in RaldalinProductSelect are left out, so a category
            // cannot be chosen twice from this list. Soncount counts all children, including
            // deleted ones.
            string field = string.Format(@"select 
                                    FNumber as PtypeID,
                                    (select FNumber from t_Item where FItemClassID={0} and FItemID=a.FParentID) as ParID,
                                    (select count(0) from t_Item where FItemClassID={1} and FParentID=a.FItemID) as Soncount,
                                    FName as PFullName,
                                    FNumber as PUserCode 
                                from t_Item a 
                                where FItemClassID={2} and FDeleted=0 and not exists(select erpproductid from {3}RaldalinProductSelect where a.FNumber = erpProductId and shopId = {4}) 
                                {5} "
                                    , PtypeItemClassID, PtypeItemClassID, PtypeItemClassID
                                    , RaldalinSysDataDB, shopId, wherestr);

            int totleRow = 0;
            int pageTotle = 0;
            db.PageSize = pageSize;
            // Paging orders by y.PtypeID, which is the category number, not the internal item ID.
            db.AddSelect("(" + field + ")y", "y.PtypeID");
            DataTable ItemTable = db.GetResultToTable(pageIndex, out totleRow, out pageTotle);
            return new QueryListResult<PtypeInfo>()
            {
                list = ItemTable.ToEntitiyList<PtypeInfo>(),
                count = totleRow,
                pagecount = pageTotle,
                pageindex = pageIndex,
                pagesize = pageSize
            };
        }

        /// <summary>
        /// 获取不能上架的商品
        /// </summary>
        /// <param name="db"></param>
        /// <param name="raldalinConfig"></param>
        /// <param name="pageCurrent"></param>
        /// <param name="pageSize"></param>
        /// <returns></returns>
        public override QueryListResult<RaldalinProductRelations> GetProductCanNot(IDataBase db, RaldalinConfig raldalinConfig, string ErpProductNo, string ErpProductName, string ReasonType, int pageCurrent, int pageSize)
        {
            // Uniqueness filter like the one in GetAddProduct. It is inserted into the new (reason
            // 1) and changed (reason 2) branches, so items with a shared number appear only under
            // reason 4.
            string whereStr = string.Format(@" and not EXISTS( select FNumber as num from t_Item p1 where p1.FItemClassID={0} and p1.FDeleted=0 and p1.FDetail=1 and p1.FNumber=p.FNumber and p1.FItemID!=p.FItemID )", PtypeItemClassID);
            // Shop selection filter, matching by exact number or prefix as in GetAddProduct. It is
            // inserted into the new and duplicate branches only, so the changed, deleted and
            // failure branches are not limited to selected categories.
            string phonewhistr = string.Format(@"and exists(
                                 select ID from {0}qctproductSelect where (erpProductId = p.FNumber or erpProductId = LEFT(p.FNumber, len(erpProductId)) ) and shopId = {1}
                                )", RaldalinSysDataDB, raldalinConfig.shopID);
            // Union of problem rows by Reason: 1 new, 2 changed, 3 deleted, 4 duplicate number,
            // and 6/7/8 for stored add, modify and delete failures with their message; no branch
            // yields 5. An item is changed when its number, name, barcode or stop flag differs
            // from its relation row. Branch 2 requires p.FDeleted=0, so the stop test fires only
            // when qp.IsStop is non-null and nonzero. A missing t_Barcode row gives NULL, and that
            // comparison is never true. Placeholders run from {0} to {30} by position, so the
            // argument order must match.
            string str = string.Format(@"
                            (--新增
                            select p.FItemID as ErpProductID,p.FNumber as ErpProductNo,p.FName as ErpProductName,1 as Reason,'新增' as message
                            from t_Item p LEFT JOIN {0}RaldalinProductRelations qp on qp.ErpProductID=p.FItemID and qp.shopID={1}
                            left join {2}RaldalinProductFail qpf on qpf.ErpProductID=p.FItemID and qpf.shopID={3} and qpf.state=1
                            
                            where p.FItemClassID={4} and p.FDeleted=0 and p.FDetail=1 and qp.ErpProductID is NULL  and qpf.ErpProductID is null
                            {5}
                            {6}

                            union ALL--修改
                            select p.FItemID as ErpProductID,p.FNumber as ErpProductNo,p.FName as ErpProductName,2 as Reason,'修改' as message
                            from t_Item p LEFT JOIN {7}RaldalinProductRelations qp on qp.ErpProductID=p.FItemID and qp.shopID={8}
                            left join {9}RaldalinProductFail qpf on qpf.ErpProductID=p.FItemID and qpf.shopID={10} and qpf.state=2
                            
                            where p.FItemClassID={11} and p.FDeleted=0 and p.FDetail=1 and qp.ErpProductID is not NULL  and qpf.ErpProductID is null
                            and (p.FNumber!=qp.ErpProductNo or p.FName!=qp.ErpProductName 
                            or (SELECT top 1 FBarCode FROM t_Barcode where FTypeId={12} and FItemID=p.FItemID)!=isnull(qp.barCode,'')
                            OR  p.FDeleted!=ISNULL(qp.IsStop,0))
                            {13}

                            union all--删除
                            select qp.ErpProductID,qp.ErpProductNo,qp.ErpProductName,3 as Reason,'删除' as message
                            from {14}RaldalinProductRelations qp LEFT JOIN t_Item p on qp.ErpProductID=p.FItemID and qp.shopID={15}
                            left join {16}RaldalinProductFail qpf on qpf.ErpProductID=qp.ErpproductID and qpf.shopID={17} and qpf.state=3
                            where (p.FItemID is NULL or p.FDeleted=1) and qpf.ErpProductID is null and qp.shopID={18}
                            UNION all--编号重复
                            select (select top 1 p1.FItemID from t_Item p1 where p1.FItemClassID={19} and p1.FNumber=p.FNumber) as ErpProductID,
                            p.FNumber as ErpProductNo,
                            (select top 1 p1.FName from t_Item p1 where p1.FItemClassID={20} and p1.FNumber=p.FNumber) as ErpProductName,
                            4 as Reason,'编号重复' as message
                             from t_Item p 
                            where p.FItemClassID={21} and p.FDeleted=0 and p.FDetail=1 
                            {22}
                            GROUP BY p.FNumber HAVING count(1)>1
                           
                            union all --新增失败
                            select p.FItemID as ErpProductID,p.FNumber as ErpProductNo, p.FName as ErpProductName,6 as Reason ,qpf.message 
                            from {23}RaldalinProductFail qpf
                            LEFT JOIN t_Item p on p.FItemID=qpf.ErpProductID 
                            where qpf.ShopID={24} and qpf.state=1

                            union all --修改失败
                            select p.FItemID as ErpProductID,p.FNumber as ErpProductNo, p.FName as ErpProductName,7 as Reason ,qpf.message 
                            from {25}RaldalinProductFail qpf
                            LEFT JOIN t_Item p on p.FItemID=qpf.ErpProductID 
                            where qpf.ShopID={26} and qpf.state=2
                            union all --删除失败
                            select qp.ErpProductID,qp.ErpProductNo,qp.ErpProductName,8 as Reason ,qpf.message 
                            from {27}RaldalinProductFail qpf
                            LEFT JOIN {28}RaldalinProductRelations qp on qp.ErpProductID=qpf.ErpProductID and qp.shopID={29}
                            where qpf.ShopID={30} and qpf.state=3) y",
                                                RaldalinSysDataDB, raldalinConfig.shopID, RaldalinSysDataDB, raldalinConfig.shopID,
                                                PtypeItemClassID, whereStr, phonewhistr,
                                                RaldalinSysDataDB, raldalinConfig.shopID, RaldalinSysDataDB, raldalinConfig.shopID,
                                                PtypeItemClassID,
                                                PtypeItemClassID, whereStr,
                                                RaldalinSysDataDB, raldalinConfig.shopID,
                                                RaldalinSysDataDB, raldalinConfig.shopID,
                                                raldalinConfig.shopID,
                                                PtypeItemClassID, PtypeItemClassID, PtypeItemClassID, phonewhistr,
                                                RaldalinSysDataDB, raldalinConfig.shopID,
                                                RaldalinSysDataDB, raldalinConfig.shopID,
                                                RaldalinSysDataDB, RaldalinSysDataDB, raldalinConfig.shopID, raldalinConfig.shopID);
            List<RaldalinProductRelations> rList = new List<RaldalinProductRelations>();

            db.PageSize = pageSize;
            // The reason, number and name filters below apply to the combined union y. This lets
            // one query serve every reason type.
            db.AddSelect(str, "y.ErpProductID");
            // ReasonType selects which of the Reason codes above appear on the page.
            db.AddInWhere("y.Reason", ReasonType);
            db.AddWhereByTextBox("y.ErpProductNo", ErpProductNo, QueryOperator.LeftLike);
            db.AddWhereByTextBox("y.ErpProductName", ErpProductName, QueryOperator.LeftLike);
            int pageTotle;
            int totleRow = 0;
            // The page is read and mapped to RaldalinProductRelations. Branch rows fill only ID,
            // number, name, Reason and message.
            rList = db.GetResultToTable(pageCurrent, out totleRow, out pageTotle).ToEntitiyList<RaldalinProductRelations>();
            return new QueryListResult<RaldalinProductRelations>() { list = rList, pagecount = pageTotle, count = totleRow, pageindex = pageCurrent, pagesize = pageSize };
        }

        /// <summary>
        /// 指定商品上架
        /// </summary>
        /// <param name="db"></param>
        /// <param name="shopId"></param>
        /// <param name="pIds"></param>
        /// <returns></returns>
        public override bool AddRaldalinSyncProduct(IDataBase db, int shopId, string pIds )
        {
            // pIds is a comma-separated list of category numbers, and null is treated as an empty
            // list. Wrapping both sides in commas makes CHARINDEX match whole entries only. For
            // example, "01,0102" becomes ",01,0102,": number "01" searches for ",01," and matches,
            // while "010" searches for ",010," and does not. Each matching category is inserted
            // with its number as both erpProductId and erpProductNo.
            string addSql = string.Format(@"insert into {0}RaldalinProductSelect 
                                (erpProductId, erpProductNo, ErpProductName, shopId)
                                select FNumber, FNumber, FName,{1} 
                                from t_Item 
                                where FItemClassID={2} and CHARINDEX(',' + FNumber + ',', ',' + '{3}' + ',') > 0", RaldalinSysDataDB, shopId, PtypeItemClassID, (pIds ?? "").Replace("'", "''"));
             return db.ExecSQL(addSql);
        }
    }
}
