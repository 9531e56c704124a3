/*
 * Reads product master data from the ERP item tables t_Item and t_ICItem and compares it with the
 * per-shop relation table RaldalinProductRelations and the failure table RaldalinProductFail, both
 * named with the SysDataDBName prefix. The results are lists of products to add, update or delete,
 * and paged views of related, unrelated or unsyncable items. Bulk queries build one SQL string
 * with string.Format and hand it to GetEntityList or GetDataSet. Paged queries instead configure
 * the IDataBase builder (PageSize, AddSelect, AddFilter, ColumnNames, parameters) before calling
 * GetResultToTable, so every setup call must come first. Add and update queries pick their price
 * columns through the lazily built PriceTypeTest map.
 */
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.QueryParam;
using RALDALIN.Client.Model.QueryResult;

using System;
using System.Collections.Generic;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Business.Sync.ERP.Interface;
using System.Data;
using System.Linq;

namespace RALDALIN.Client.Business.Sync.ERP.Version.KingdeeKIS.YunV70
{
    public class Product : IProduct
    {
        /// <summary>
        /// Concatenated directly in front of table names with no separator added here, so every
        /// sys-data table reference in this class is written as SysDataDBName + table name.
        /// </summary>
        private static readonly string SysDataDBName = ConstData.DatabaseName_raldalin_sys_data;

        //商品类别typeid：4
        public const byte PtypeItemClassID = 4;

        /// <summary>
        /// Backing cache for PriceTypeTest; it stays null until the property is first read.
        /// </summary>
        private Dictionary<int, string> _priceTypeTest;

        /// <summary>
        /// Returns ERP detail items of class PtypeItemClassID that are not deleted, have no
        /// relation row for this shop and have no add-failure (state 1) row, each tagged with
        /// Reason '1'. The three price columns are chosen by looking up the config's price type
        /// values in PriceTypeTest. With the map built here, any value other than 0 or 2 throws
        /// KeyNotFoundException from the dictionary indexer.
        /// </summary>
        public override List<RaldalinProductRelations> GetAddProduct(IDataBase db, RaldalinConfig raldalinConfig, int shopID, int top = 0)
        {
            // Skips any item whose FNumber is shared by another live detail item of the same
            // class. GetProductCanNot lists such numbers separately under reason 4, so they are
            // never pushed as new products.
            var any2Sql = string.Format(@" and not EXISTS( select FNumber as num from t_Item p1 where p1.FItemClassID={0} and p1.FDeleted=0 and p1.FDetail=1 and p1.FNumber=p.FNumber and p1.FItemID!=p.FItemID )", PtypeItemClassID);
            var addList = new List<RaldalinProductRelations>();
            var topText = "";
            // A top of 0 leaves the row count unlimited. For example, top=50 makes the query start
            // with "select top 50 p.FItemID ...".
            if (top != 0)
            {
                topText = "top " + top;
            }
            // The two LEFT JOINs combined with the IS NULL tests act as anti-joins: an item
            // survives only if it has no relation row for this shop and no state-1 failure row.
            // The barcode subquery uses top 1, so an item with several barcodes still yields a
            // single value. The big-unit columns are filled with fixed empty values.
            var sql = string.Format(@"select {0} p.FItemID as ErpProductID,p.FNumber as ErpProductNo,p.FName as ErpProductName,t.FModel as package,
                (SELECT top 1 FBarCode FROM t_Barcode where FTypeID={1} and FItemID=p.FItemID) as barCode,
                t.{2} as CostPrice,
                t.{3} as mktPrice,
                t.{4} as Price,
                (SELECT FName FROM t_MeasureUnit where FMeasureUnitID=t.FUnitID) as Unit,
                '' as bigunit1,
                0 as UnitRate1,
                '' as bigunit2,
                0 as UnitRate2,
                '1' as Reason
                from t_Item p 
                left join t_ICItem t on p.FItemID=t.FItemID
                LEFT JOIN {5}RaldalinProductRelations qp on qp.ErpProductID=p.FItemID and qp.shopID={6}
                left join {7}RaldalinProductFail qpf on qpf.ErpProductID=p.FItemID and qpf.shopID={8} and qpf.state=1
                where p.FItemClassID={9} and p.FDeleted=0 and p.FDetail=1 and qp.ErpProductID is NULL  and qpf.ErpProductID is null
                {10}", topText, (int)PtypeItemClassID, PriceTypeTest[raldalinConfig.CostPriceType], PriceTypeTest[raldalinConfig.MktPriceType], PriceTypeTest[raldalinConfig.PriceType], SysDataDBName, shopID, SysDataDBName, shopID, PtypeItemClassID, any2Sql);
            return db.GetEntityList<RaldalinProductRelations>(sql);
        }

        public override string GetDBTS(IDataBase db)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Lists relations of this shop whose ERP item no longer exists in t_Item or is flagged
        /// FDeleted=1, each tagged with Reason '3'. The top argument limits the row count in the
        /// same way as in GetAddProduct.
        /// </summary>
        public override List<RaldalinProductRelations> GetDeleteProduct(IDataBase db, int shopID, int top = 0)
        {
            var topText = "";
            if (top != 0)
            {
                topText = "top " + top;
            }
            // A relation is due for deletion when its ErpProductID has no row left in t_Item or
            // that row is marked deleted.
            // Rows that already have a delete failure (state 3) are left out, and the shop filter
            // is repeated in the WHERE because the join condition alone does not restrict qp.
            string sql = string.Format(@"select {0} qp.ErpProductID,qp.EcShopProductID,qp.EcShopSkuID,'3' as Reason
            from {1}RaldalinProductRelations qp 
            LEFT JOIN t_Item p on qp.ErpProductID=p.FItemId and qp.shopID={2} 
            left join {3}raldalinProductFail qpf on qpf.ErpProductID=qp.ErpproductID and qpf.shopID={4} and qpf.state=3
            where (p.FItemId is NULL or p.FDeleted=1) and qpf.ErpProductID is null and qp.shopID={5} ",topText, SysDataDBName, shopID,SysDataDBName,shopID,shopID);
            return db.GetEntityList<RaldalinProductRelations>(sql);
        }

        public override List<PtypeInfo> GetErpAnalysisSpec(IDataBase db, string keyword, int shopID, int pageCurrent, int pageSize, out int rowCount)
        {
            throw new NotImplementedException();
        }

        public override void GetErpDeleteRaldalinProductRelations(IDataBase db, int shopId)
        {

        }

        public override QueryListResult<PtypeInfo> GetErpProductSpecList(IDataBase db, QueryPageParam param)
        {
            throw new NotImplementedException();
        }

        public override List<RaldalinProductRelations> GetErpProductSpecResultListByPrec(IDataBase db, int shopID, int prec, bool haveSetRelation = false)
        {
            throw new NotImplementedException();
        }

        public override List<PtypeInfo> GetErpUnAnalysisSpec(IDataBase db, string keyword, int shopID, int pageCurrent, int pageSize, out int rowCount)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Hands out the same mapping as PriceTypeTest, so callers see the same cached dictionary
        /// instance.
        /// </summary>
        public override Dictionary<int, string> GetPriceTypeTest()
        {
            return PriceTypeTest;
        }

        /// <summary>
        /// Maps a configured price type value to the t_ICItem column whose text is inserted into
        /// the SQL. For example, a CostPriceType of 2 produces "t.FOrderPrice as CostPrice". Only
        /// the keys 0 and 2 are defined here. The property is virtual, so a derived version can
        /// supply other columns.
        /// </summary>
        public virtual Dictionary<int, string> PriceTypeTest
        {
            get
            {
                if (_priceTypeTest == null)
                {
                    _priceTypeTest = new Dictionary<int, string> { { 0, "FSalePrice" },{ 2, "FOrderPrice" } };
                }

                return _priceTypeTest;

            }
        }
        /// <summary>
        /// Pages through relation rows whose ERP item still exists in t_ICItem. Because qp.shopID
        /// is part of the join condition rather than the WHERE clause, rows of other shops join to
        /// a NULL p. The "p.FItemID is not null" filter then drops them, together with rows whose
        /// item is gone.
        /// </summary>
        public override List<RaldalinProductRelations> GetProductCan(IDataBase db, string ErpProductNo, string ErpProductName, int shopID, int pageCurrent, int pageSize, out int rowCount)
        {
            var list = new List<RaldalinProductRelations>();
            db.PageSize = pageSize;
            db.AddSelect(string.Format(@"{0}RaldalinProductRelations qp LEFT JOIN t_ICItem p on p.FItemID=qp.ErpProductID and qp.shopID={1}", SysDataDBName,shopID), "qp.ErpProductID");
            db.AddFilter(@"p.FItemID is not null");
            db.ColumnNames = @"p.FItemID as ErpProductID,p.FNumber as ErpProductNo,p.FName as ErpProductName ";
            db.AddWhereByTextBox("p.FNumber", ErpProductNo, QueryOperator.Contain);
            db.AddWhereByTextBox("p.FName", ErpProductName, QueryOperator.Contain);
        
            // rowCount returns the total match count to the caller; the page count is discarded.
            var tbl = db.GetResultToTable(pageCurrent, out rowCount, out var pageAll);
            return tbl.ToEntitiyList<RaldalinProductRelations>();
        }

        /// <summary>
        /// Pages over a UNION ALL of every item that cannot be synced as-is, each row carrying a
        /// reason code and a message. Reasons 1, 2 and 3 repeat the selection rules of
        /// GetAddProduct, GetUpdateProduct and GetDeleteProduct. Reason 4 lists repeated item
        /// numbers. Reasons 6, 7 and 8 list stored add, update and delete failures with their saved
        /// message. ReasonType narrows the result to the requested codes.
        /// </summary>
        public override List<RaldalinProductRelations> GetProductCanNot(IDataBase db, RaldalinConfig raldalinConfig, string ErpProductNo, string ErpProductName, string ReasonType, int shopID, int pageCurrent, int pageSize, out int rowCount)
        {
            var any2Sql = string.Format(@" and not EXISTS( select FNumber as num from t_Item p1 where p1.FItemClassID={0} and p1.FDeleted=0 and p1.FDetail=1 and p1.FNumber=p.FNumber and p1.FItemID!=p.FItemID )", PtypeItemClassID);
            var list = new List<RaldalinProductRelations>();
            db.PageSize = pageSize;
            // The 31 numbered placeholders are bound by position to the argument list at the end,
            // and many values repeat; for example, {11} reuses PtypeItemClassID as the barcode
            // FTypeID. Inserting or removing a placeholder means renumbering every placeholder
            // after it and keeping the argument list aligned.
            db.AddSelect(string.Format(@"
                            (--新增
                            select p.FItemID as ErpProductID,p.FNumber as ErpProductNo,p.FName as ErpProductName,1 as Reason,'新增' as message
                            from t_Item p LEFT JOIN {0}RaldalinProductRelations qp on qp.ErpProductID=p.FItemID and qp.shopID={1}
                            left join {2}RaldalinProductFail qpf on qpf.ErpProductID=p.FItemID and qpf.shopID={3} and qpf.state=1
                           
                            where p.FItemClassID={4} and p.FDeleted=0 and p.FDetail=1 and qp.ErpProductID is NULL  and qpf.ErpProductID is null
                            {5}
                            union ALL--修改
                            select p.FItemID as ErpProductID,p.FNumber as ErpProductNo,p.FName as ErpProductName,2 as Reason,'修改' as message
                            from t_Item p LEFT JOIN {6}RaldalinProductRelations qp on qp.ErpProductID=p.FItemID and qp.shopID={7}
                            left join {8}RaldalinProductFail qpf on qpf.ErpProductID=p.FItemID and qpf.shopID={9} and qpf.state=2
                            
                            where p.FItemClassID={10} and p.FDeleted=0 and p.FDetail=1 and qp.ErpProductID is not NULL  and qpf.ErpProductID is null
                            and (p.FNumber!=qp.ErpProductNo or p.FName!=qp.ErpProductName 
                            or (SELECT top 1 FBarCode FROM t_Barcode where FTypeID={11} and FItemID=p.FItemID)!=isnull(qp.barCode,'')
                            OR  p.FDeleted!=ISNULL(qp.IsStop,0))
                            {12}
                            union all--删除
                            select qp.ErpProductID,qp.ErpProductNo,qp.ErpProductName,3 as Reason,'删除' as message
                            from {13}RaldalinProductRelations qp LEFT JOIN t_Item p on qp.ErpProductID=p.FItemID and qp.shopID={14}
                            left join {15}raldalinProductFail qpf on qpf.ErpProductID=qp.ErpproductID and qpf.shopID={16} and qpf.state=3
                            where (p.FItemID is NULL or p.FDeleted=1) and qpf.ErpProductID is null and qp.shopID={17}
                            UNION all--编号重复
                            select (select top 1 p1.FItemID from t_Item p1 where p.FItemClassID={18} and p1.FNumber=p.FNumber) as ErpProductID,
                            p.FNumber as ErpProductNo,
                            (select top 1 p1.FName from t_Item p1 where p.FItemClassID={19} and p1.FNumber=p.FNumber) as ErpProductName,
                            4 as Reason,'编号重复' as message
                             from t_Item p 
                            where p.FItemClassID={20} and p.FDeleted=0 and p.FDetail=1 GROUP BY p.FItemClassID,p.FNumber HAVING count(1)>1

                          
                            union all --新增失败
                            select p.FItemID as ErpProductID,p.FNumber as ErpProductNo, p.FName as ErpProductName,6 as Reason ,qpf.message 
                            from {21}RaldalinProductFail qpf
                            LEFT JOIN t_Item p on p.FItemID=qpf.ErpProductID 
                            where p.FItemClassID={22} and qpf.ShopID={23} and qpf.state=1
                            union all --修改失败
                            select p.FItemID as ErpProductID,p.FNumber as ErpProductNo, p.FName as ErpProductName,7 as Reason ,qpf.message 
                            from {24}RaldalinProductFail qpf
                            LEFT JOIN t_Item p on p.FItemID=qpf.ErpProductID 
                            where p.FItemClassID={25} and qpf.ShopID={26} and qpf.state=2
                            union all --删除失败
                            select qp.ErpProductID,qp.ErpProductNo,qp.ErpProductName,8 as Reason ,qpf.message 
                            from {27}RaldalinProductFail qpf
                            LEFT JOIN {28}RaldalinProductRelations qp on qp.ErpProductID=qpf.ErpProductID and qp.shopID={29}
                            where qpf.ShopID={30} and qpf.state=3) y", SysDataDBName,shopID, SysDataDBName, shopID, PtypeItemClassID, any2Sql, SysDataDBName, shopID, SysDataDBName, shopID, PtypeItemClassID, PtypeItemClassID, any2Sql, SysDataDBName, shopID, SysDataDBName, shopID, shopID, PtypeItemClassID, PtypeItemClassID, PtypeItemClassID, SysDataDBName, PtypeItemClassID, shopID, SysDataDBName, PtypeItemClassID, shopID, SysDataDBName, SysDataDBName, shopID, shopID), "y.ErpProductID");
            // Applied to the outer alias y, so this filter and the text filters below act on the
            // combined rows of all branches.
            db.AddInWhere("y.Reason", ReasonType);
            db.AddWhereByTextBox("y.ErpProductNo", ErpProductNo, QueryOperator.Contain);
            db.AddWhereByTextBox("y.ErpProductName", ErpProductName, QueryOperator.Contain);
    
            var tbl = db.GetResultToTable(pageCurrent, out rowCount, out var pageAll);
            return tbl.ToEntitiyList<RaldalinProductRelations>();
        }
        public override string GetPtypeTypeIDBySkuID(IDataBase db, int shopID, string skuID, string ownerId)
        {
            throw new NotImplementedException();
        }
        /// <summary>
        /// Pages over t_ICItem items that are not the FParentID of any other t_ICItem row, each
        /// left-joined to its relation for this shop. RelationsType "1" keeps only related items
        /// and "2" keeps only unrelated ones; any other value keeps both.
        /// </summary>
        public override List<RaldalinProductRelations> GetRaldalinProductRelations(IDataBase db, string EcShopSkuNo, string RelationsType, int shopID, int pageCurrent, int pageSize, out int rowCount)
        {
            var list = new List<RaldalinProductRelations>();
            db.PageSize = pageSize;
            db.AddSelect(string.Format(@"t_ICItem p LEFT JOIN {0}RaldalinProductRelations qp on p.FItemID=qp.ErpProductID and qp.shopID={1}", SysDataDBName, shopID), "p.FItemID");
            // Leaves out any item that another t_ICItem row names as its parent, so only leaf
            // items are listed.
            db.AddFilter(" NOT exists(select FItemID from t_ICItem  where FParentID = p.FItemID) ");
            if (RelationsType == "1")//已关联
            {
                db.AddFilter("qp.ID is not null");
            }
            else if (RelationsType == "2")//未关联
            {
                db.AddFilter("qp.ID is null");
            }
            db.ColumnNames = @"qp.ID,qp.EcShopProductID,qp.EcShopSkuID,qp.EcShopSkuNo,qp.EcShopSkuName,qp.EcShopSpecification,qp.IsEcDelete,
                p.FItemID as ErpProductID,
                p.FNumber as ErpProductNo,p.FName as ErpProductName,
                qp.CreateTime,qp.OwnerID,qp.OwnerNo,qp.OwnerName ";
            if (!string.IsNullOrEmpty(EcShopSkuNo))
            {
                // One parameter feeds all four substring matches. The % wildcards are concatenated
                // inside the SQL, so the caller's text is bound as a parameter value and not
                // written into the statement.
                db.AddFilter(@"(p.FNumber like '%'+@EcShopSkuNo+'%' or p.FName like '%'+@EcShopSkuNo+'%' 
                            or qp.EcShopSkuNo like '%'+@EcShopSkuNo+'%' or qp.EcShopSkuName like '%'+@EcShopSkuNo+'%')");
                db.AddInParam("EcShopSkuNo", EcShopSkuNo);
            }
            var tbl = db.GetResultToTable(pageCurrent, out rowCount, out var pageAll);
            return tbl.ToEntitiyList<RaldalinProductRelations>();
        }
        /// <summary>
        /// Returns null when query is null. Builds its extra conditions from query.dicWhere, which
        /// also registers the parameters on db. The query is wrapped as derived table y so that
        /// paging keys on y.ErpProductID. Total rows and total pages are written back into
        /// query.rowCount and query.pageCount.
        /// </summary>
        public override List<RaldalinProductRelations> GetRaldalinProductRelations(IDataBase db, QueryPageParam query)
        {
            if (query == null)
            {
                return null;
            }
            // Must run on the same db instance before GetResultToTable, because it adds the
            // parameters that wheresql refers to.
            var wheresql = GetProductWhereByDicWhere(db, query.dicWhere);
            var sql = string.Format(@"select
                                qp.ID,
                                qp.EcShopProductID,
                                qp.EcShopSkuID,
                                qp.EcShopSkuNo,
                                qp.EcShopSkuName,
                                qp.EcShopSpecification,
                                p.FItemID as ErpProductID,
                                p.FNumber as ErpProductNo,
                                p.FName as ErpProductName,
                                qp.CreateTime,
                                qp.OwnerID,
                                qp.OwnerNo,
                                qp.OwnerName,
                                qp.IsSpec,
                                qp.IsEcDelete
                            from t_Item p 
                            LEFT JOIN {0}RaldalinProductRelations qp on p.FItemID=qp.ErpProductID and shopID={1}
                            where FItemClassID={2} and FDetail=1 and FDeleted=0 {3}", SysDataDBName,query.shopId, PtypeItemClassID, wheresql);
            db.AddSelect("(" + sql + ")y", "y.ErpProductID");
            db.PageSize = query.pageSize;
            var tbl = db.GetResultToTable(query.pageIndex, out int rowCount, out int pageAll);
            query.rowCount = rowCount;
            query.pageCount = pageAll;
            return tbl.ToEntitiyList<RaldalinProductRelations>();
        }

        /// <summary>
        /// Finds items whose FNumber exactly equals the trimmed ecShopSkuNo, returning only the
        /// first page of up to 10 rows. A null ecShopSkuNo throws NullReferenceException at Trim.
        /// </summary>
        public override List<RaldalinProductRelations> GetRaldalinProductRelations(IDataBase db, string ecShopSkuNo, int shopId)
        {
            int pageAll;
            var pageIndex = 1;
            db.PageSize = 10;

            db.AddSelect("t_Item p LEFT JOIN " + SysDataDBName + "RaldalinProductRelations qp on p.FItemID=qp.ErpProductID and shopID=" + shopId, "p.FItemID");
            db.AddFilter("FDeleted=0");
            db.AddFilter("FDetail=1");
            db.ColumnNames = @"qp.ID,qp.EcShopProductID,qp.EcShopSkuID,qp.EcShopSkuNo,qp.EcShopSkuName,qp.EcShopSpecification,p.FItemID as ErpProductID,
                               p.FNumber as ErpProductNo,p.FName as ErpProductName,qp.CreateTime,qp.OwnerID,qp.OwnerNo,qp.OwnerName";
            db.AddFilter("p.FNumber=@ecShopSkuNo");
            db.AddFilter(string.Format(@"FItemClassID={0}", PtypeItemClassID));
            db.AddInParam("ecShopSkuNo", ecShopSkuNo.Trim());
            var tbl = db.GetResultToTable(pageIndex, out int rowCount, out pageAll);
            return tbl.ToEntitiyList<RaldalinProductRelations>();
        }

        /// <summary>
        /// Returns related items without an update failure (state 2) whose number, name, first
        /// barcode or stop flag differ from the values stored in the relation, each tagged with
        /// Reason '2'. Because p.FDeleted=0 is required, IsStop comes out as 0 on every returned
        /// row. The stop test therefore fires only when the stored IsStop is non-zero; for example,
        /// a stored IsStop of 1 on a live item yields a row with IsStop 0.
        /// </summary>
        public override List<RaldalinProductRelations> GetUpdateProduct(IDataBase db, RaldalinConfig raldalinConfig, int shopID, int top = 0)
        {
            var any2Sql = string.Format(@" and not EXISTS( select FNumber as num from t_Item p1 where p1.FItemClassID={0} and p1.FDeleted=0 and p1.FDetail=1 and p1.FNumber=p.FNumber and p1.FItemID!=p.FItemID )", PtypeItemClassID);
            var updateList = new List<RaldalinProductRelations>();
            var topText = "";
            if (top != 0)
            {
                topText = "top " + top;
            }
            // When an item has no barcode, the subquery yields NULL, and NULL != '' is not true in
            // SQL. A barcode difference alone is therefore detected only when the item has a
            // barcode.
            var sql = string.Format(@"select {0} qp.EcShopProductID,qp.EcShopSkuID,p.FItemID as ErpProductID,p.FNumber as ErpProductNo,p.FName as ErpProductName,t.FModel as package,
            (SELECT top 1 FBarCode FROM t_Barcode where FTypeID={1} and FItemID=p.FItemID) as barCode,
            t.{2} as CostPrice,
            t.{3} as mktPrice,
            t.{4} as Price,
            (SELECT FName FROM t_MeasureUnit where FMeasureUnitID=t.FUnitID) as Unit,
            '' as bigunit1,
            0 as UnitRate1,
            '' as bigunit2,
            0 as UnitRate2,
            '2' as Reason,
            ISNULL(p.FDeleted, 0) as IsStop
            from t_Item p 
            left join t_ICItem t on p.FItemID=t.FItemID
            LEFT JOIN {5}RaldalinProductRelations qp on qp.ErpProductID=p.FItemID and qp.shopID={6}
            left join {7}RaldalinProductFail qpf on qpf.ErpProductID=p.FItemID and qpf.shopID={8} and qpf.state=2
            where p.FItemClassID={9} and p.FDeleted=0 and p.FDetail=1 and qp.ErpProductID is not NULL  and qpf.ErpProductID is null
            and (p.FNumber!=qp.ErpProductNo or p.FName!=qp.ErpProductName 
            or (SELECT top 1 FBarCode FROM t_Barcode where FTypeID={10} and FItemID=p.FItemID)!=isnull(qp.barCode,'') 
            or (p.FDeleted!=ISNULL(qp.IsStop, 0)) 
            ) {11}", topText, (int)PtypeItemClassID, PriceTypeTest[raldalinConfig.CostPriceType], PriceTypeTest[raldalinConfig.MktPriceType], PriceTypeTest[raldalinConfig.PriceType], SysDataDBName, shopID, SysDataDBName, shopID, PtypeItemClassID, (int)PtypeItemClassID, any2Sql);
            return db.GetEntityList<RaldalinProductRelations>(sql);
        }

        public override List<int> GetAllEcShopSkuId(IDataBase db, int shopId)
        {
            var tableName = SysDataDBName + "RaldalinProductRelations";
            // When the RaldalinProductRelationsDetail user table exists, SKU IDs are read from it
            // instead of from RaldalinProductRelations.
            var sql = $"SELECT 1 WHERE OBJECT_ID('{SysDataDBName}RaldalinProductRelationsDetail', 'U') IS NOT NULL";
            if (db.GetBoolean(sql))
            {
                tableName = SysDataDBName + "RaldalinProductRelationsDetail";
            }
            // DISTINCT returns each SKU ID once even when several relation rows share it.
            sql = $"select distinct EcShopSkuID from {tableName} where shopId={shopId};";
            return db.GetDataTable(sql).ToIntList();
        }
        /// <summary>
        /// Clears IsEcDelete on every relation of the shop that currently has it set, and returns
        /// the ExecSQL result.
        /// </summary>
        public override bool ResetAllIsEcDeleteRaldalinProductRelation(IDataBase db, int shopId)
        {
            return _resetAllIsEcDeleteRaldalinProductRelation(db, shopId);
        }
        private bool _resetAllIsEcDeleteRaldalinProductRelation(IDataBase db, int shopId)
        {
            var sql = $@"update {SysDataDBName}RaldalinProductRelations set IsEcDelete=0 where ShopId={shopId} and IsEcDelete=1;";
            return db.ExecSQL(sql);
        }
        /// <summary>
        /// Treats skuIdList as the complete set of SKUs deleted on the shop side. All existing
        /// flags for the shop are cleared first, and then only the listed SKUs are flagged. It
        /// returns false for a null or empty list, or for a list that holds only zeros. RemoveAll
        /// changes the caller's list, so zeros are gone from it afterwards.
        /// </summary>
        public override bool LogicDeleteRaldalinProductRelationByEcShopSkuId(IDataBase db, int shopId, List<int> skuIdList)
        {
            if (skuIdList == null || !skuIdList.Any())
            {
                return false;
            }

            var rst = false;
            //移除 = 0 的数据
            skuIdList.RemoveAll(i => i == 0);
            //去重
            skuIdList = skuIdList.Distinct().ToList();
            if (!skuIdList.Any())
            {
                return false;
            }
            // The reset result is ignored; the return value reflects only the final flagging
            // statement.
            _resetAllIsEcDeleteRaldalinProductRelation(db, shopId);
            // Lists of fewer than 100 IDs go out as one UPDATE. Longer lists are split into
            // batches of 100: for example, 250 IDs produce batches of 100, 100 and 50. The fourth
            // page comes back empty, which ends the loop, and all three statements are sent
            // together in a single ExecSQL call. A list of exactly 100 takes the batched path and
            // yields one statement.
            if (skuIdList.Count < 100)//小于100，直接走更新
            {
                var sql = $@"update {SysDataDBName}RaldalinProductRelations set IsEcDelete=1 where ShopId={shopId} and EcShopSkuID in ({string.Join(",", skuIdList)});";
                rst = db.ExecSQL(sql);
            }
            else//拆分处理
            {
                var sb = new System.Text.StringBuilder(1000);
                var pageNo = 1;
                const int pageSize = 100;
                while (true)
                {
                    var itemList = skuIdList.Skip((pageNo-1) * pageSize).Take(pageSize).ToList();
                    if(itemList == null || !itemList.Any())
                    {
                        break;
                    }
                    sb.Append($@"update {SysDataDBName}RaldalinProductRelations set IsEcDelete=1 where ShopId={shopId} and EcShopSkuID in ({string.Join(",", itemList)});");
                    pageNo++;
                }
                rst = db.ExecSQL(sb.ToString());
            }
            return rst;
        }

        /// <summary>
        /// Turns the known dicWhere keys into " and ..." SQL fragments and returns an empty string
        /// for a null or empty dictionary. EcShopSkuNo and ParID are registered as parameters on db
        /// as a side effect. A RelationsType other than "1" or "2" adds nothing.
        /// </summary>
        protected string GetProductWhereByDicWhere(IDataBase db, Dictionary<string, string> dicWhere)
        {
            if (dicWhere == null || !dicWhere.Any())
            {
                return string.Empty;
            }
            var EcShopSkuNo = default(string);
            var RelationsType = default(string);
            var ParID = default(string);
            var sb = new System.Text.StringBuilder();
            if (dicWhere.TryGetValue("EcShopSkuNo", out EcShopSkuNo) && !string.IsNullOrWhiteSpace(EcShopSkuNo))
            {
                // Here the % wildcards go into the parameter value itself, unlike the other
                // overload, which concatenates them in the SQL.
                db.AddInParam("EcShopSkuNo", "%" + EcShopSkuNo + "%");
                sb.Append(@" and (p.FNumber like @EcShopSkuNo or p.FName like @EcShopSkuNo or qp.EcShopSkuNo like @EcShopSkuNo or qp.EcShopSkuName like @EcShopSkuNo)");
            }
            if (dicWhere.TryGetValue("RelationsType", out RelationsType) && !string.IsNullOrWhiteSpace(RelationsType))
            {
                switch (RelationsType)
                {
                    case "1":
                        sb.Append(@" and qp.ID is not null");
                        break;
                    case "2":
                        sb.Append(@" and qp.ID is null");
                        break;
                    default:
                        break;
                }
            }
            if (dicWhere.TryGetValue("ParID", out ParID) && !string.IsNullOrWhiteSpace(ParID))
            {
                db.AddInParam("ParID", ParID);
                // ParID is matched against an item number (FNumber) and resolved with top 1 to
                // that item's FItemID. The result is then limited to rows whose FParentID is that
                // ID.
                sb.Append($@" and FParentID=(select top 1 FItemId from t_Item where FItemClassID={PtypeItemClassID} and FNumber=@ParID)");
            }            
            return sb.ToString();
        }

        /// <summary>
        /// Returns null when no SKU IDs are given. Otherwise it runs two queries in one batch. The
        /// first links each requested SKU of the shop to its ERP item and first barcode; its LEFT
        /// JOIN acts as an inner join because the WHERE clause repeats the join conditions. The
        /// second returns unit, price, barcode and tax columns from t_ICItem for the same items. In
        /// both result sets, ptypeid carries the item number and prec the item ID.
        /// </summary>
        public override PtypeQuery GetProductByEcshopSkuIds(IDataBase db, QueryPtypeParam queryParam)
        {
            var shopID = queryParam.shopID;
            var skuIds = queryParam.skuIds;
            if (skuIds == null || skuIds.Count == 0)
            {
                return null;
            }
            var skuIdsStr = skuIds.ToJoinSqlString();
            var sql = $@"
            select p.FNumber as ptypeid,p.FItemId as prec,p.FName as pfullname,b.EcShopSkuID,b.EcShopProductID,
            (SELECT top 1 FBarCode FROM t_Barcode where FTypeID={PtypeItemClassID} and FItemID=p.FItemID) as barCode
           from 
            t_Item p
            left JOIN {SysDataDBName}RaldalinProductRelations b on p.FItemID=b.ErpProductID and b.shopID='{shopID}'
            where p.FItemClassID={PtypeItemClassID} and p.FItemID=b.ErpProductID and b.shopID='{shopID}' and b.EcShopSkuID in ({skuIdsStr});
            
           SELECT p.FNumber as ptypeid,p.FItemId as prec, p.FUnitID,p.FOrderPrice,p.FSalePrice,p.FPlanPrice,
            p.FBarcode,FTaxRate as Tax
           FROM t_ICItem p
           where p.FItemID in (
	            select p.FItemID from t_ICItem p
	            inner join {SysDataDBName}RaldalinProductRelations b on p.FItemID=b.ErpProductID and b.shopID='{shopID}'
	            where b.EcShopSkuID in ({skuIdsStr})
            );";
           var ds = db.GetDataSet(sql);
            // The table order follows the statement order in sql: ptype comes from the first
            // SELECT and ptypeUnits from the second.
            return new PtypeQuery()
            {
                ptype = ds.Tables[0],
                ptypeUnits = ds.Tables[1]
            };
        }
    }
}
