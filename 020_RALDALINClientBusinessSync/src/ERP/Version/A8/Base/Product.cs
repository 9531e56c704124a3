/*
 * Reads the ERP product tables (ptype, PType_Price, PType_Units, PType_Units_Ext and related stock
 * and combination tables) and compares them with the per-shop mapping table
 * RaldalinProductRelations and the failure table RaldalinProductFail. Most list methods set up one
 * query on the shared IDataBase object: parameters with AddInParam, the source with AddSelect,
 * extra conditions with AddFilter, the projection with ColumnNames and the page size with
 * PageSize. Only then do they call GetResultToTable, GetDataTable or GetEntityList and map the
 * rows into entities, so that order of calls matters. Per-shop price columns come from the
 * RaldalinDal configuration through PriceTypeTest and GetPriceColumn. Other methods pick out
 * products to add, update, delete or re-status, and read units, combination lines and custom
 * fields.
 */
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Business.Sync.RALDALIN;
using RALDALIN.Client.Business.Sync.Utils;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.CustomField;
using RALDALIN.Client.Model.QueryParam;
using RALDALIN.Client.Model.QueryResult;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
namespace RALDALIN.Client.Business.Sync.ERP.Version.A8.Base
{
    /// <summary>
    /// ERP-side product access for the A8 layout; every public query member is an override of the
    /// IProduct base, and the class keeps only two lazily built dictionaries as state.
    /// </summary>
    public class Product : IProduct
    {
        /// <summary>
        /// 获取ERP时间戳
        /// </summary>
        /// <param name="db"></param>
        /// <returns></returns>
        public override string GetDBTS(IDataBase db)
        {
            // @@DBTS is SQL Server's current rowversion value for the database; it comes back as
            // bytes, and RaldalinDal turns those bytes into a string.
            var sql = @"SELECT top 1 @@DBTS from  PriceTrack_Sale";
            return new RaldalinDal().ConvertToTimeSpanString(db.GetBytes(sql));
        }
        /// <summary>
        /// Convenience overload: it packs the loose arguments into a QueryPageParam, runs the
        /// QueryPageParam overload and copies the total row count back into the out parameter.
        /// </summary>
        public override List<RaldalinProductRelations> GetRaldalinProductRelations(IDataBase db, string EcShopSkuNo, string RelationsType, int shopID, int pageCurrent, int pageSize, out int rowCount)
        {

            // nameof yields the literal keys "EcShopSkuNo" and "RelationsType", which are exactly
            // the keys GetProductWhereByDicWhere looks up, so renaming these parameters would
            // silently drop the filters.
            var dicWhere = new Dictionary<string, string>();
            dicWhere.Add(nameof(EcShopSkuNo), EcShopSkuNo);
            dicWhere.Add(nameof(RelationsType), RelationsType);
            var queryPageParam = new QueryPageParam
            {
                shopId = shopID,
                pageIndex = pageCurrent,
                pageSize = pageSize,
                dicWhere = dicWhere
            };
            var result = GetRaldalinProductRelations(db, queryPageParam);
            // The inner overload reports its totals by writing them into queryPageParam, so
            // rowCount can only be read after that call returns.
            rowCount = queryPageParam.rowCount;
            return result;
        }
        /// <summary>
        /// Paged list of ERP products, each with its mapping for the shop where one exists;
        /// unmapped products still appear, with null qp columns, because RaldalinProductRelations
        /// is left-joined.
        /// </summary>
        public override List<RaldalinProductRelations> GetRaldalinProductRelations(IDataBase db, QueryPageParam query)
        {
            // The shop's configuration decides which PType_Price columns become MktPrice, Price
            // and CostPrice.
            var config = new RaldalinDal().GetRaldalinConfig(db, query.shopId.ToString());
            // Must run before AddSelect and the query: it registers its @ parameters on db and
            // returns an " and ..." fragment that refers to the aliases p and qp.
            var sWhere = GetProductWhereByDicWhere(db, query.dicWhere);
            // Placeholders {0}-{2} take a price column name, or the SQL literal '' when the
            // configured type has no entry in PriceTypeTest. {3} is the shop id and {4} is the
            // where fragment. The PType_Price join keeps only the IsDefaultUnit=1 row, and only
            // rows with sonnum=0 are listed.
            var strSql = string.Format(@"select
                                qp.ID,
                                qp.EcShopProductID,
                                qp.EcShopSkuID,
                                qp.EcShopSkuNo,
                                qp.EcShopSkuName,
                                qp.EcShopSpecification,
                                p.pid as ErpProductID,
                                p.usercode as ErpProductNo,
                                p.fullname as ErpProductName, 
                                p.deleted as IsStop,
                                qp.CreateTime,
                                qp.OwnerID,
                                qp.OwnerNo,
                                qp.OwnerName, 
                                {0} as MktPrice,
                                {1} as Price,
                                {2} as CostPrice,
                                qp.IsSpec,
                                qp.SpecJson,
                                qp.IsEcDelete,
                                p.Standard as package,
                                p.Type as modelType,
                                p.EntryCode as barCode 
                            from ptype p 
                            left join PType_Price d on d.ptypeid=p.typeId and d.IsDefaultUnit=1
                            LEFT JOIN RaldalinProductRelations qp on p.pid=qp.ErpProductID and qp.shopID={3}
                            where sonnum=0 {4}", PriceTypeTest.ContainsKey(config.MktPriceType) ? PriceTypeTest[config.MktPriceType] : "''", PriceTypeTest.ContainsKey(config.PriceType) ? PriceTypeTest[config.PriceType] : "''", PriceTypeTest.ContainsKey(config.CostPriceType) ? PriceTypeTest[config.CostPriceType] : "''", query.shopId, sWhere);
            // The whole statement is wrapped as derived table y, so paging and counting run over
            // its output, with y.ErpProductID passed as the column argument.
            db.AddSelect($"({strSql})y", "y.ErpProductID");
            db.PageSize = query.pageSize;
            // GetResultToTable returns only the requested page and reports the total rows and
            // pages through its out parameters.
            var result = db.GetResultToTable(query.pageIndex, out int rowCount, out int pageCount).ToEntitiyList<RaldalinProductRelations>();
            // Totals are written back into the caller's QueryPageParam; the convenience overload
            // above reads rowCount from there.
            query.rowCount = rowCount;
            query.pageCount = pageCount;
            return result;
        }
        /// <summary>
        /// 根据查询条件获取SQL
        /// </summary>
        /// <param name="dicWhere"></param>
        /// <returns></returns>
        protected string GetProductWhereByDicWhere(IDataBase db, Dictionary<string, string> dicWhere)
        {

            // A null or empty dictionary returns before the isShowStop check at the end, so in
            // that case no p.deleted condition is added and stopped products are listed too.
            if (dicWhere == null || !dicWhere.Any()) return string.Empty;
            string EcShopSkuNo_tmp = null, ErpProductId_tmp = null; string strReasonType = null; string ecShopState = null; string ParID = null; string OnlySibling = null;
            string strStandard = null;
            string strModelType = null;
            string strisShowStop = null;
            StringBuilder sWhere = new StringBuilder();
            if (dicWhere.TryGetValue("EcShopSkuNo", out EcShopSkuNo_tmp) && !string.IsNullOrWhiteSpace(EcShopSkuNo_tmp))
            {
                // Wildcards go into the parameter value, not the SQL text. A search for "AB"
                // becomes "%AB%" and is matched against the ERP code, the ERP name, the shop SKU
                // number and the shop SKU name.
                db.AddInParam("EcShopSkuNo", $"%{EcShopSkuNo_tmp}%");
                // The fragment uses both p and qp, so it only works in statements that alias ptype
                // as p and RaldalinProductRelations as qp.
                sWhere.Append(" and (p.usercode like @EcShopSkuNo or p.fullname like @EcShopSkuNo or qp.EcShopSkuNo like @EcShopSkuNo or qp.EcShopSkuName like @EcShopSkuNo)");
            }
            if (dicWhere.TryGetValue("ErpProductId", out ErpProductId_tmp) && !string.IsNullOrWhiteSpace(ErpProductId_tmp))
            {
                db.AddInParam("ErpProductId", ErpProductId_tmp);
                sWhere.Append(" and p.pid=@ErpProductId");
            }
            // RelationsType "1" keeps only mapped products (qp.ID present) and "2" keeps only
            // unmapped ones; any other value adds nothing.
            if (dicWhere.TryGetValue("RelationsType", out strReasonType) && !string.IsNullOrWhiteSpace(strReasonType))
            {
                switch (strReasonType)
                {
                    case "1":
                        sWhere.Append(" and qp.ID is not null");
                        break;
                    case "2":
                        sWhere.Append(" and qp.ID is null");
                        break;
                }
            }
            // Exactly three states are recognised, each becoming a "> 0" test on a flag column;
            // any other value is ignored.
            if (dicWhere.TryGetValue("EcShopState", out ecShopState) && !string.IsNullOrWhiteSpace(ecShopState))
            {
                switch (ecShopState)
                {
                    case "IsSpec":
                        sWhere.Append(" and qp.IsSpec > 0");
                        break;
                    case "IsStop":
                        sWhere.Append(" and p.deleted > 0");
                        break;
                    case "IsEcDelete":
                        sWhere.Append(" and qp.IsEcDelete > 0");
                        break;
                }
            }
            // The ParID parameter is registered once and used by either branch below.
            if (dicWhere.TryGetValue("ParID", out ParID) && !string.IsNullOrWhiteSpace(ParID))
            {
                db.AddInParam("ParID", ParID);
                if (dicWhere.TryGetValue("OnlySibling", out OnlySibling) && !string.IsNullOrWhiteSpace(OnlySibling) && OnlySibling.ToBool())
                {
                    // With OnlySibling true, only products whose parid equals ParID exactly are
                    // kept.
                    sWhere.Append(" and p.parid=@ParID");
                }
                else
                {
                    // Otherwise the match is on a prefix of the stored parid, so the whole subtree
                    // is kept. For example, ParID "0001" has length 4, so a parid of "00010002"
                    // matches because left(parid,4) is "0001". The length is written into the SQL
                    // as a number.
                    sWhere.Append($" and left(p.parid,{ParID.Length})=@ParID");
                }

            }
            if (dicWhere.TryGetValue("Standard", out strStandard) && !string.IsNullOrWhiteSpace(strStandard))
            {
                db.AddInParam("Standard", strStandard);
                sWhere.Append(" and p.Standard=@Standard");
            }
            if (dicWhere.TryGetValue("ModelType", out strModelType) && !string.IsNullOrWhiteSpace(strModelType))
            {
                // The dictionary key is ModelType, but the SQL parameter is named Type.
                db.AddInParam("Type", strModelType);
                sWhere.Append(" and p.Type=@Type");
            }
            // Stopped products are hidden unless isShowStop is present and ToBool gives true. As a
            // result, EcShopState "IsStop" (p.deleted > 0) only returns rows when isShowStop is
            // also true, because otherwise p.deleted=0 is appended as well.
            if (!dicWhere.TryGetValue("isShowStop", out strisShowStop) || string.IsNullOrWhiteSpace(strisShowStop) || !strisShowStop.ToBool())
            {
                sWhere.Append(" and p.deleted=0");
            }
            return sWhere.ToString();
        }
        /// <summary>
        /// 根据商品获取对应编码
        /// </summary>
        /// <param name="db"></param>
        /// <param name="ecShopSkuNo"></param>
        /// <param name="shopId"></param>
        /// <returns></returns>
        public override List<RaldalinProductRelations> GetRaldalinProductRelations(IDataBase db, string ecShopSkuNo, int shopId)
        {
            var pageCurrent = 1;
            db.PageSize = 10;
            // shopId is concatenated into the join condition, so only mappings for this shop are
            // attached to each product.
            var tablename = @"ptype p 
                left join PType_Price d on d.ptypeid=p.typeId 
                LEFT JOIN RaldalinProductRelations qp on p.pid=qp.ErpProductID and qp.shopID=" + shopId;
            db.AddSelect(tablename, "p.pid");
            // The filters deleted=0 and sonnum=0 are unqualified column names and resolve against
            // the joined tables.
            db.AddFilter("deleted=0");
            db.AddFilter("sonnum=0");
            var raldalinConfig = new RaldalinDal().GetRaldalinConfig(db, shopId.ToString());
            // The price expressions come from GetPriceColumn, so an unknown price type turns into
            // the literal '' in that column.
            db.ColumnNames = string.Format($@"qp.ID,qp.EcShopProductID,qp.EcShopSkuID,qp.EcShopSkuNo,qp.EcShopSkuName,qp.EcShopSpecification,p.pid as ErpProductID,
                    p.usercode as ErpProductNo,p.fullname as ErpProductName,qp.CreateTime,qp.OwnerID,qp.OwnerNo,qp.OwnerName, 
                    {GetPriceColumn(raldalinConfig.MktPriceType)} as MktPrice,{GetPriceColumn(raldalinConfig.PriceType)} as Price,{GetPriceColumn(raldalinConfig.CostPriceType)} as CostPrice,qp.IsSpec,qp.SpecJson ");
            db.AddInParam("ecShopSkuNo", ecShopSkuNo);
            db.AddFilter("(p.usercode = @ecShopSkuNo)");
            var resultList = db.GetResultToTable(pageCurrent, out int rowCount, out int pageCount).ToEntitiyList<RaldalinProductRelations>();
            return resultList;
        }
        /// <summary>
        /// 通过商品查询商品ID(适用于组合商品查询，仅限ERP使用)
        /// </summary>
        /// <param name="shopId"></param>
        /// <param name="skuID"></param>
        /// <returns></returns>
        public override string GetPtypeTypeIDBySkuID(IDataBase db, int shopID, string skuID, string skuOwnerID)
        {
            // All three values are bound as parameters, and the lookup needs SKU, owner and shop
            // to match together.
            db.AddInParam("EcShopSkuID", skuID);
            db.AddInParam("OwnerID", skuOwnerID);
            db.AddInParam("shopID", shopID);
            // top(1) picks one mapping when several match, and its ErpProductID is turned into the
            // ptype typeid.
            var sql = @"select typeid from ptype where pid in (select top(1) ErpProductID from RaldalinProductRelations where EcShopSkuID=@EcShopSkuID and OwnerID=@OwnerID and shopID=@shopID)";
            var typeid = db.GetString(sql);
            string strTypeID;
            // "-2" is the value returned when no mapping or no ptype row is found, so callers can
            // tell "not found" apart from a real typeid.
            if (string.IsNullOrEmpty(typeid))
            {
                strTypeID = "-2";
            }
            else
            {
                strTypeID = typeid;
            }
            return strTypeID;
        }
        /// <summary>
        /// Despite its name, this method deletes: it removes the shop's mappings whose ErpProductID
        /// no longer exists in ptype.
        /// </summary>
        public override void GetErpDeleteRaldalinProductRelations(IDataBase db, int shopId)
        {
            // The subquery collects orphan mapping IDs across all shops, and the outer shopId
            // condition then limits the delete to this shop.
            var sql = @"delete RaldalinProductRelations where ID in 
                                         (select qp.ID from RaldalinProductRelations qp left join ptype p on p.pid=qp.ErpProductID
                                          where p.pid is null) and shopId=" + shopId;
            db.ExecSQL(sql);
        }
        /// <summary>
        /// 获取能匹配的商品
        /// </summary>
        /// <param name="db"></param>
        /// <param name="ErpProductNo"></param>
        /// <param name="ErpProductName"></param>
        /// <param name="shopID"></param>
        /// <param name="pageCurrent"></param>
        /// <param name="pageSize"></param>
        /// <param name="rowCount"></param>
        /// <returns></returns>
        public override List<RaldalinProductRelations> GetProductCan(IDataBase db, string ErpProductNo, string ErpProductName, int shopID, int pageCurrent, int pageSize, out int rowCount)
        {
            // Paged list of mapped ERP products for the shop, filtered with LIKE on ERP code and
            // name.
            List<RaldalinProductRelations> dt = new List<RaldalinProductRelations>();
            db.PageSize = pageSize;
            // shopID sits in the ON clause of the left join, so mappings from other shops get a
            // null p. The p.pid is not null filter then drops them, which in effect limits the
            // rows to this shop and to products that still exist.
            var tablename = @"RaldalinProductRelations qp LEFT JOIN ptype p on p.pid=qp.ErpProductID and qp.shopID=" + shopID;
            db.AddSelect(tablename, "qp.ErpProductID");
            db.AddFilter("p.pid is not null");
            db.ColumnNames = "p.pid as ErpProductID,p.usercode as ErpProductNo,p.fullname as ErpProductName ";
            db.AddWhereByTextBox("p.usercode", ErpProductNo, QueryOperator.Like);
            db.AddWhereByTextBox("p.fullname", ErpProductName, QueryOperator.Like);
            var result = db.GetResultToTable(pageCurrent, out rowCount, out int pageCount).ToEntitiyList<RaldalinProductRelations>();
            return result;
        }
        /// <summary>
        /// 获取不能直接匹配的商品
        /// </summary>
        /// <param name="raldalinConfig"></param>
        /// <returns></returns>
        public override List<RaldalinProductRelations> GetProductCanNot(IDataBase db, RaldalinConfig raldalinConfig, string ErpProductNo, string ErpProductName, string ReasonType, int shopID, int pageCurrent, int pageSize, out int rowCount)
        {
            List<RaldalinProductRelations> dt = new List<RaldalinProductRelations>();
            // rowCount is assigned first so the out parameter is set even on the early return when
            // no reason branch is chosen.
            rowCount = 0;
            db.PageSize = pageSize;
            var sql = "";
            // ReasonType is scanned character by character with IndexOf. A value such as "1,3"
            // chooses branches 1 and 3, and they are joined with UNION ALL. Only the digits 1, 2,
            // 3, 4, 6, 7 and 8 choose a branch, and ReasonType must not be null.
            if (ReasonType.IndexOf('1') > -1)
            {
                // Reason 1: active products with sonnum=0 that have no mapping and no state-1
                // failure for the shop. The g1/g2 joins only match codes or names that occur more
                // than once, so "is null" keeps products whose code and full name are each unique
                // among active rows.
                sql = @"
                            select p.pid as ErpProductID,p.usercode as ErpProductNo,p.fullname as ErpProductName,1 as Reason,'新增' as message
                            from ptype p LEFT JOIN RaldalinProductRelations qp on qp.ErpProductID=p.Pid and qp.shopID={0}
                            left join RaldalinProductFail qpf on qpf.ErpProductID=p.pid and qpf.shopID={0} and qpf.state=1
                            left join (select usercode,count(0) as num from ptype p where p.deleted=0 and p.sonnum=0 GROUP BY p.usercode) g1 on g1.usercode=p.usercode and g1.num>1
                            left join (select FullName,count(0) as num from ptype p where p.deleted=0 and p.sonnum=0 GROUP BY p.FullName) g2 on g2.FullName=p.FullName and g2.num>1
                            where p.deleted=0 and p.sonnum=0 and qp.ErpProductID is NULL  and qpf.ErpProductID is null
                            and g1.usercode is null and g2.fullname is null
                   ";
            }
            // Each branch after the first prefixes "union ALL" only if something is already in
            // sql, so any subset of branches still gives valid SQL.
            if (ReasonType.IndexOf('2') > -1)
            {
                if (!string.IsNullOrEmpty(sql)) sql += @" union ALL ";
                // Reason 2: mapped products whose current code, name or barcode differs from what
                // the mapping stored (a null stored barcode is compared as ''), excluding
                // shop-deleted mappings, state-2 failures and duplicate codes or names.
                sql += @"
                            select p.pid as ErpProductID,p.usercode as ErpProductNo,p.fullname as ErpProductName,2 as Reason,'修改' as message
                            from ptype p LEFT JOIN RaldalinProductRelations qp on qp.ErpProductID=p.Pid and qp.shopID={0}
                            left join PType_Price d on d.ptypeid=p.typeId 
                            left join RaldalinProductFail qpf on qpf.ErpProductID=p.pid and qpf.shopID={0} and qpf.state=2
                            left join (select usercode,count(0) as num from ptype p where p.deleted=0 and p.sonnum=0 GROUP BY p.usercode) g1 on g1.usercode=p.usercode and g1.num>1
                            left join (select FullName,count(0) as num from ptype p where p.deleted=0 and p.sonnum=0 GROUP BY p.FullName) g2 on g2.FullName=p.FullName and g2.num>1
                            where p.deleted=0 and p.sonnum=0 and qp.ErpProductID is not NULL  and qpf.ErpProductID is null
                            and (p.UserCode!=qp.ErpProductNo or p.FullName!=qp.ErpProductName or p.EntryCode!=isnull(qp.barCode,'')
                            ) 
                            and qp.IsEcDelete=0
                            and g1.usercode is null and g2.fullname is null";//编号 名称 条码不符

            }
            if (ReasonType.IndexOf('3') > -1)
            {
                if (!string.IsNullOrEmpty(sql)) sql += @" union ALL ";
                // Reason 3: mappings for the shop whose ERP product no longer exists and which
                // have no state-3 failure; the ids come from the mapping, because there is no
                // ptype row left to read them from.
                sql += @"
                    select qp.ErpProductID,qp.ErpProductNo,qp.ErpProductName,3 as Reason,'删除' as message
                   from RaldalinProductRelations qp LEFT JOIN ptype p on qp.ErpProductID = p.Pid and qp.shopID ={0}
                left join raldalinProductFail qpf on qpf.ErpProductID = qp.ErpproductID and qpf.shopID ={0}
                and qpf.state = 3
                where p.Pid is NULL and qpf.ErpProductID is null and qp.shopID ={0}
                ";
            }
            if (ReasonType.IndexOf('4') > -1)
            {
                if (!string.IsNullOrEmpty(sql)) sql += @" union ALL ";
                // Reason 4: one row per ERP code used by more than one active row; the top 1
                // subqueries pick one pid and full name for that code. This branch does not depend
                // on the shop.
                sql += @" select (select top 1 p1.pid from ptype p1 where p1.UserCode=p.UserCode) as ErpProductID,
                            p.UserCode as ErpProductNo,
                            (select top 1 p1.fullname from ptype p1 where p1.UserCode=p.UserCode) as ErpProductName,
                            4 as Reason,'编号重复' as message
                             from ptype p 
                            where p.deleted=0 and p.sonnum=0 GROUP BY p.UserCode HAVING count(1)>1
                ";
            }
            if (ReasonType.IndexOf('6') > -1)
            {
                if (!string.IsNullOrEmpty(sql)) sql += @" union ALL ";
                // Reasons 6, 7 and 8 list the stored failures of states 1, 2 and 3 for the shop,
                // with the failure's own message. Reason 8 reads its ids from the mapping table,
                // because the ERP product may be gone.
                sql += @"  select p.pid as ErpProductID,p.UserCode as ErpProductNo, p.FullName as ErpProductName,6 as Reason ,qpf.message 
                            from RaldalinProductFail qpf
                            LEFT JOIN ptype p on p.pid=qpf.ErpProductID 
                            where qpf.ShopID={0} and qpf.state=1
                ";
            }
            if (ReasonType.IndexOf('7') > -1)
            {
                if (!string.IsNullOrEmpty(sql)) sql += @" union ALL ";
                sql += @"   select p.pid as ErpProductID,p.UserCode as ErpProductNo, p.FullName as ErpProductName,7 as Reason ,qpf.message 
                            from RaldalinProductFail qpf
                            LEFT JOIN ptype p on p.pid=qpf.ErpProductID 
                            where qpf.ShopID={0} and qpf.state=2
                ";
            }
            if (ReasonType.IndexOf('8') > -1)
            {
                if (!string.IsNullOrEmpty(sql)) sql += @" union ALL ";
                sql += @"   select qp.ErpProductID,qp.ErpProductNo,qp.ErpProductName,8 as Reason ,qpf.message 
                            from RaldalinProductFail qpf
                            LEFT JOIN RaldalinProductRelations qp on qp.ErpProductID=qpf.ErpProductID and qp.shopID={0}
                            where qpf.ShopID={0} and qpf.state=3
                ";
            }
            // No chosen branch means no query is run and an empty list is returned.
            if (string.IsNullOrWhiteSpace(sql)) return dt;
            sql = "(" + sql + ")y";
            // In string.Format, {0} is replaced by shopID in every branch; the formatted union
            // becomes derived table y.
            db.AddSelect(string.Format(sql, shopID, GetPriceColumn(raldalinConfig.PriceType), GetPriceColumn(raldalinConfig.MktPriceType), GetPriceColumn(raldalinConfig.CostPriceType)), "y.ErpProductID");
            // After the union, the rows are filtered again by y.Reason against the same ReasonType
            // value, and by LIKE on code and name.
            db.AddInWhere("y.Reason", ReasonType);
            db.AddWhereByTextBox("y.ErpProductNo", ErpProductNo, QueryOperator.Like);
            db.AddWhereByTextBox("y.ErpProductName", ErpProductName, QueryOperator.Like);
            dt = db.GetResultToTable(pageCurrent, out rowCount, out int pageCount).ToEntitiyList<RaldalinProductRelations>();
            return dt;
        }
        /// <summary>
        /// 获取新增商品
        /// </summary>
        /// <param name="db"></param>
        /// <param name="raldalinConfig"></param>
        /// <param name="shopID"></param>
        /// <param name="top">取前几条</param>
        /// <returns></returns>
        public override List<RaldalinProductRelations> GetAddProduct(IDataBase db, RaldalinConfig raldalinConfig, int shopID, int top = 0)
        {
            // Builds the candidate list for creating new shop products; top 0 means no row limit,
            // and any other value becomes "top N".
            List<RaldalinProductRelations> dt = new List<RaldalinProductRelations>();
            // Same selection as reason 1 in GetProductCanNot, plus p.StopBuy=0. The unit
            // subqueries take the default unit (isdefaultunit=1) and up to three other units, in
            // the order the rows come back. With non-default units B, C and D returned in that
            // order, bigUnit1 is B, bigUnit2 is the first unit not in {B}, i.e. C, and bigUnit3 is
            // the first not in {B, C}, i.e. D; each rate is read the same way.
            string sql = @"select {1}  p.pid as ErpProductID,p.usercode as ErpProductNo,p.fullname as ErpProductName,p.EntryCode as barCode,[Standard] package,p.[Type] AS modelType,
                (SELECT x.fullname FROM PType_Units x LEFT JOIN PType_Units_Ext y ON x.UnitsId=y.UnitsId where y.ptypeid=p.typeId and y.isdefaultunit=1) as unit,
                (select top 1 x.fullname FROM PType_Units x LEFT JOIN PType_Units_Ext y ON x.UnitsId=y.UnitsId where y.ptypeid=p.typeId and y.isdefaultunit=0) as bigUnit1,
                (select top 1 y.rate FROM PType_Units x LEFT JOIN PType_Units_Ext y ON x.UnitsId=y.UnitsId where y.ptypeid=p.typeId and y.isdefaultunit=0) as UnitRate1,
                (select top 1 x.fullname FROM PType_Units x LEFT JOIN PType_Units_Ext y ON x.UnitsId=y.UnitsId where y.ptypeid=p.typeId and y.isdefaultunit=0 AND
                 y.UnitsId not in (select top 1 y.UnitsId FROM PType_Units x LEFT JOIN PType_Units_Ext y ON x.UnitsId=y.UnitsId where y.ptypeid=p.typeId and y.isdefaultunit=0)) as bigUnit2,
                (select top 1 y.rate FROM PType_Units x LEFT JOIN PType_Units_Ext y ON x.UnitsId=y.UnitsId where y.ptypeid=p.typeId and y.isdefaultunit=0 AND
                 y.UnitsId not in (select top 1 y.UnitsId FROM PType_Units x LEFT JOIN PType_Units_Ext y ON x.UnitsId=y.UnitsId where y.ptypeid=p.typeId and y.isdefaultunit=0)) as UnitRate2,
                (select top 1 x.fullname FROM PType_Units x LEFT JOIN PType_Units_Ext y ON x.UnitsId=y.UnitsId where y.ptypeid=p.typeId and y.isdefaultunit=0 AND
                 y.UnitsId not in (select top 2 y.UnitsId FROM PType_Units x LEFT JOIN PType_Units_Ext y ON x.UnitsId=y.UnitsId where y.ptypeid=p.typeId and y.isdefaultunit=0)) as bigUnit3,
                (select top 1 y.rate FROM PType_Units x LEFT JOIN PType_Units_Ext y ON x.UnitsId=y.UnitsId where y.ptypeid=p.typeId and y.isdefaultunit=0 AND
                 y.UnitsId not in (select top 2 y.UnitsId FROM PType_Units x LEFT JOIN PType_Units_Ext y ON x.UnitsId=y.UnitsId where y.ptypeid=p.typeId and y.isdefaultunit=0)) as UnitRate3,
                {3} as MktPrice,{2} as Price,
                {4} as CostPrice,'1' as Reason
                from ptype p LEFT JOIN RaldalinProductRelations qp on qp.ErpProductID=p.Pid and qp.shopID={0}
                left join PType_Price d on d.ptypeid=p.typeId 
                left join RaldalinProductFail qpf on qpf.ErpProductID=p.pid and qpf.shopID={0} and qpf.state=1
                left join (select usercode,count(0) as num from ptype p where p.deleted=0 and p.sonnum=0 GROUP BY p.usercode) g1 on g1.usercode=p.usercode and g1.num>1
                left join (select FullName,count(0) as num from ptype p where p.deleted=0 and p.sonnum=0 GROUP BY p.FullName) g2 on g2.FullName=p.FullName and g2.num>1
                where p.deleted=0 and  p.StopBuy=0 and p.sonnum=0 and qp.ErpProductID is NULL  and qpf.ErpProductID is null
                and g1.usercode is null and g2.fullname is null

";

            var strTop = "";
            if (top != 0) strTop = @"top " + top.ToString();

            // Argument order matters: {0} is the shop, {1} the optional top clause, {2} Price, {3}
            // MktPrice and {4} CostPrice, which matches how the placeholders are used in the SQL
            // above.
            return db.GetEntityList<RaldalinProductRelations>(string.Format(sql, shopID, strTop, GetPriceColumn(raldalinConfig.PriceType), GetPriceColumn(raldalinConfig.MktPriceType), GetPriceColumn(raldalinConfig.CostPriceType)));
        }
        /// <summary>
        /// 获取修改商品
        /// </summary>
        /// <param name="db"></param>
        /// <param name="raldalinConfig"></param>
        /// <param name="shopID"></param>
        /// <param name="top">取前几条</param>
        /// <returns></returns>
        public override List<RaldalinProductRelations> GetUpdateProduct(IDataBase db, RaldalinConfig raldalinConfig, int shopID, int top = 0)
        {
            List<RaldalinProductRelations> dt = new List<RaldalinProductRelations>();
            // Same unit and price layout as GetAddProduct, for mapped products whose code, name or
            // barcode changed. Unlike reason 2 in GetProductCanNot, it has no qp.IsEcDelete
            // filter, and it skips state-2 failures and duplicate codes or names. It also returns
            // the shop product and SKU ids needed to address the existing item.
            string sql = @"select {1} qp.EcShopProductID,qp.EcShopSkuID,p.pid as ErpProductID,p.usercode as ErpProductNo,p.fullname as ErpProductName,p.EntryCode as barCode,[Standard] package,p.[Type] AS modelType,
            (SELECT x.fullname FROM PType_Units x LEFT JOIN PType_Units_Ext y ON x.UnitsId=y.UnitsId where y.ptypeid=p.typeId and y.isdefaultunit=1) as unit,
            (select top 1 x.fullname FROM PType_Units x LEFT JOIN PType_Units_Ext y ON x.UnitsId=y.UnitsId where y.ptypeid=p.typeId and y.isdefaultunit=0) as bigUnit1,
            (select top 1 y.rate FROM PType_Units x LEFT JOIN PType_Units_Ext y ON x.UnitsId=y.UnitsId where y.ptypeid=p.typeId and y.isdefaultunit=0) as UnitRate1,
            (select top 1 x.fullname FROM PType_Units x LEFT JOIN PType_Units_Ext y ON x.UnitsId=y.UnitsId where y.ptypeid=p.typeId and y.isdefaultunit=0 AND
             y.UnitsId not in (select top 1 y.UnitsId FROM PType_Units x LEFT JOIN PType_Units_Ext y ON x.UnitsId=y.UnitsId where y.ptypeid=p.typeId and y.isdefaultunit=0)) as bigUnit2,
            (select top 1 y.rate FROM PType_Units x LEFT JOIN PType_Units_Ext y ON x.UnitsId=y.UnitsId where y.ptypeid=p.typeId and y.isdefaultunit=0 AND
             y.UnitsId not in (select top 1 y.UnitsId FROM PType_Units x LEFT JOIN PType_Units_Ext y ON x.UnitsId=y.UnitsId where y.ptypeid=p.typeId and y.isdefaultunit=0)) as UnitRate2,
            (select top 1 x.fullname FROM PType_Units x LEFT JOIN PType_Units_Ext y ON x.UnitsId=y.UnitsId where y.ptypeid=p.typeId and y.isdefaultunit=0 AND
             y.UnitsId not in (select top 2 y.UnitsId FROM PType_Units x LEFT JOIN PType_Units_Ext y ON x.UnitsId=y.UnitsId where y.ptypeid=p.typeId and y.isdefaultunit=0)) as bigUnit3,
            (select top 1 y.rate FROM PType_Units x LEFT JOIN PType_Units_Ext y ON x.UnitsId=y.UnitsId where y.ptypeid=p.typeId and y.isdefaultunit=0 AND
             y.UnitsId not in (select top 2 y.UnitsId FROM PType_Units x LEFT JOIN PType_Units_Ext y ON x.UnitsId=y.UnitsId where y.ptypeid=p.typeId and y.isdefaultunit=0)) as UnitRate3,           
            {3} as MktPrice,{2} as Price,
            {4} as CostPrice,'2' as Reason
            from ptype p LEFT JOIN RaldalinProductRelations qp on qp.ErpProductID=p.Pid and qp.shopID={0}
            left join PType_Price d on d.ptypeid=p.typeId 
            left join RaldalinProductFail qpf on qpf.ErpProductID=p.pid and qpf.shopID={0} and qpf.state=2
            left join (select usercode,count(0) as num from ptype p where p.deleted=0 and p.sonnum=0 GROUP BY p.usercode) g1 on g1.usercode=p.usercode and g1.num>1
            left join (select FullName,count(0) as num from ptype p where p.deleted=0 and p.sonnum=0 GROUP BY p.FullName) g2 on g2.FullName=p.FullName and g2.num>1
            where p.deleted=0 and p.sonnum=0 and qp.ErpProductID is not NULL  and qpf.ErpProductID is null
            and (p.UserCode!=qp.ErpProductNo or p.FullName!=qp.ErpProductName or p.EntryCode!=isnull(qp.barCode,'') 
             ) 
            and g1.usercode is null and g2.fullname is null";

            var strTop = "";
            if (top != 0) strTop = @"top " + top.ToString();

            return db.GetEntityList<RaldalinProductRelations>(string.Format(sql, shopID, strTop, GetPriceColumn(raldalinConfig.PriceType), GetPriceColumn(raldalinConfig.MktPriceType), GetPriceColumn(raldalinConfig.CostPriceType)));
        }
        /// <summary>
        /// 获取商品删除的商品
        /// </summary>
        /// <param name="db"></param>
        /// <param name="shopID"></param>
        /// <param name="top">取前几条</param>
        /// <returns></returns>
        public override List<RaldalinProductRelations> GetDeleteProduct(IDataBase db, int shopID, int top = 0)
        {
            List<RaldalinProductRelations> dt = new List<RaldalinProductRelations>();
            // Orphaned mappings, i.e. mappings whose ERP product no longer exists, without a
            // state-3 failure; only the shop-side ids and reason '3' are returned.
            string sql = @"select {1} qp.ErpProductID,qp.EcShopProductID,qp.EcShopSkuID,'3' as Reason
            from RaldalinProductRelations qp LEFT JOIN ptype p on qp.ErpProductID=p.Pid and qp.shopID={0}
            left join raldalinProductFail qpf on qpf.ErpProductID=qp.ErpproductID and qpf.shopID={0} and qpf.state=3
            where p.Pid is NULL and qpf.ErpProductID is null and qp.shopID={0}";

            var strTop = "";
            if (top != 0) strTop = @"top " + top.ToString();

            return db.GetEntityList<RaldalinProductRelations>(string.Format(sql, shopID, strTop));
        }
        /// <summary>
        /// 获取标记停用的商品
        /// </summary>
        /// <param name="db"></param>
        /// <param name="shopID"></param>
        /// <param name="top"></param>
        /// <returns></returns>
        public override List<RaldalinProductRelations> GetProductStatus(IDataBase db, int shopID, int top = 0)
        {
            List<RaldalinProductRelations> dt = new List<RaldalinProductRelations>();
            // Mappings whose stored IsStop differs from the ERP deleted flag, with reason '10',
            // skipping state-10 failures. If the ERP product is missing, p.deleted is null, the <>
            // test is not true, and the row is left out.
            string sql = @"select {1} qp.Id,qp.shopId,qp.ErpProductID,qp.EcShopProductID,qp.EcShopSkuID,p.deleted as IsStop,'10' as Reason
            from RaldalinProductRelations qp LEFT JOIN ptype p on qp.ErpProductID=p.Pid and qp.shopID={0}
            left join raldalinProductFail qpf on qpf.ErpProductID=qp.ErpproductID and qpf.shopID={0} and qpf.state=10
            where qpf.ErpProductID is null and qp.shopID={0} and p.deleted<>qp.IsStop ";

            var strTop = "";
            if (top != 0) strTop = @"top " + top.ToString();

            return db.GetEntityList<RaldalinProductRelations>(string.Format(sql, shopID, strTop));
        }

        public override Dictionary<int, string> PriceFieldNameList
        {
            get
            {
                // The dictionary is built on first access and then reused through _priceFieldName.
                if (_priceFieldName != null) return _priceFieldName;
                Dictionary<int, string> dic = new Dictionary<int, string>();
                // Keys are the numeric price types held in the shop configuration. Keys 14 and 15
                // have labels here but no entry in PriceTypeTest, so GetPriceColumn returns '' for
                // them.
                dic[0] = "零售价";
                dic[1] = "最高售价";
                dic[2] = "成本价(预设进价1)";
                dic[3] = "预设售价1";
                dic[4] = "预设售价2";
                dic[5] = "预设售价3";
                dic[6] = "预设售价4";
                dic[7] = "预设售价5";
                dic[8] = "预设售价6";
                dic[9] = "预设售价7";
                dic[10] = "预设售价8";
                dic[11] = "预设售价9";
                dic[12] = "预设售价10";
                dic[13] = "最低售价";
                dic[14] = "最近售价";
                dic[15] = "最近进价";
                dic[16] = "成本均价";
                _priceFieldName = dic;
                return _priceFieldName;
            }
        }
        private Dictionary<int, string> _priceTypeTest;
        public Dictionary<int, string> PriceTypeTest
        {
            get
            {
                // Built once and cached in _priceTypeTest, then shared by GetPriceColumn, the
                // first paged query and GetPriceTypeTest.
                if (_priceTypeTest != null) return _priceTypeTest;
                // Values are column names written straight into the SQL, taken from the tables
                // joined in those queries. Key 16 maps to the literal 0, so that price comes out
                // as zero.
                _priceTypeTest = new Dictionary<int, string>()
                {
                    { 0,"RetailPrice"},//零售价
                    { 1,"TopSalePrice"},//最高售价
                    { 13,"LowSalePrice"},//最低售价
                    {2,"PreBuyPrice1"},//预设进价1
                    {3,"PreSalePrice1"},//预设售价1
                    {4,"PreSalePrice2"},//预设售价2
                    {5,"PreSalePrice3"},//预设售价3
                    {6,"PreSalePrice4"},//预设售价4
                    {7,"PreSalePrice5"},//预设售价5
                    {8,"PreSalePrice6"},//预设售价6
                    {9,"PreSalePrice7"},//预设售价7
                    {10,"PreSalePrice8"},//预设售价8
                    {11,"PreSalePrice9"},//预设售价9
                    {12,"PreSalePrice10"},//预设售价10
                    {16,"0"},//成本均价
                };
                return _priceTypeTest;
            }
        }

        protected string GetPriceColumn(int priceType)
        {
            // For example, type 3 gives "PreSalePrice1", while 14 or any other missing key gives
            // "''", an empty SQL string literal, so the query still parses.
            return PriceTypeTest.ContainsKey(priceType) ? PriceTypeTest[priceType] : "''";
        }

        public override Dictionary<int, string> GetPriceTypeTest()
        {
            return PriceTypeTest;
        }
        /// <summary>
        /// Paged list of active products with sonnum=0 that have no row in
        /// RaldalinProductSpecAIResult yet; shopID does not take part in the query.
        /// </summary>
        public override List<PtypeInfo> GetErpUnAnalysisSpec(IDataBase db, string keyword, int shopID, int pageCurrent, int pageSize, out int rowCount)
        {
            List<PtypeInfo> dt = new List<PtypeInfo>();
            db.PageSize = pageSize;
            var tablename = @"ptype  p left join RaldalinProductSpecAIResult raldalin on p.Pid=raldalin.ErpPtypeID";
            db.AddSelect(tablename, "p.pid");
            db.AddFilter("deleted=0");
            db.AddFilter("sonnum=0");
            db.AddFilter("raldalin.ID is null");//未识别排除
            db.ColumnNames = "typeid as PtypeID,usercode as PUserCode,fullname as PFullName,sonnum as Soncount,ParID,pid as Prec ";

            if (!string.IsNullOrEmpty(keyword))
            {
                db.AddInParam("keyword", keyword);
                // The raw keyword is bound, and the % wildcards are concatenated in SQL, so both
                // code and name are matched as substrings.
                db.AddFilter($"(p.usercode like '%'+@keyword+'%' or p.fullname like '%'+@keyword+'%')");
            }
            var result = db.GetResultToTable(pageCurrent, out rowCount, out int pageCount).ToEntitiyList<PtypeInfo>();
            return result;
        }
        /// <summary>
        /// Counterpart of GetErpUnAnalysisSpec that keeps only products that do have a
        /// RaldalinProductSpecAIResult row.
        /// </summary>
        public override List<PtypeInfo> GetErpAnalysisSpec(IDataBase db, string keyword, int shopID, int pageCurrent, int pageSize, out int rowCount)
        {
            List<PtypeInfo> dt = new List<PtypeInfo>();
            db.PageSize = pageSize;
            var tablename = @"ptype  p left join RaldalinProductSpecAIResult raldalin on p.Pid=raldalin.ErpPtypeID";
            db.AddSelect(tablename, "p.pid");
            db.AddFilter("deleted=0");
            db.AddFilter("sonnum=0");
            db.AddFilter("raldalin.ID is not null");//识别过
            db.ColumnNames = "typeid as PtypeID,usercode as PUserCode,fullname as PFullName,sonnum as Soncount,ParID,pid as Prec ";

            if (!string.IsNullOrEmpty(keyword))
            {
                db.AddInParam("keyword", keyword);
                db.AddFilter($"(p.usercode like '%'+@keyword+'%' or p.fullname like '%'+@keyword+'%')");
            }
            var result = db.GetResultToTable(pageCurrent, out rowCount, out int pageCount).ToEntitiyList<PtypeInfo>();
            return result;
        }
        /// <summary>
        /// 根据条件查询规格商品列表(ERP商品分组)
        /// </summary>
        /// <param name="db"></param>
        /// <param name="param"></param>
        /// <returns></returns>
        public override QueryListResult<PtypeInfo> GetErpProductSpecList(IDataBase db, QueryPageParam param)
        {
            var keyword = param.keyword;
            var shopId = param.shopId;
            int pageindex = param.pageIndex;
            int pagesize = param.pageSize;
            var rowCount = 0;

            db.PageSize = pagesize;
            // Derived table b holds each ErpGroupPtypeId with more than one result row, along with
            // its member count specNum; groups with a single member never appear.
            string tableName =
                $"(select ErpGroupPtypeId,COUNT(id) as specNum from RaldalinProductSpecAIResult GROUP BY ErpGroupPtypeId HAVING COUNT(id)>1) b\r\n                            left join ptype p on b.ErpGroupPtypeId=p.pid";
            // c counts, for each group, the members that have a mapping for this shop, so SyncNum
            // is the number of synced specs (null when none, treated as 0).
            tableName += $" left join (select a.ErpGroupPtypeID,COUNT(b.ErpProductID) SyncNum from RaldalinProductSpecAIResult a inner join RaldalinProductRelations b on a.ErpPtypeID = b.ErpProductID and b.shopId={shopId} group by a.ErpGroupPtypeID) c on b.ErpGroupPtypeID = c.ErpGroupPtypeID ";
            db.AddSelect(tableName, "p.pid");
            db.AddFilter("deleted=0");
            db.AddFilter("sonnum=0");
            //同步情况  0 全部未同步 1 已同步 2-部分同步
            if (param.extParam.ContainsKey("SyncState"))
            {
                switch (param.extParam["SyncState"].ToString())
                {
                    case "0":
                        db.AddFilter($"isnull(c.SyncNum,0) = 0");
                        break;
                    case "1":
                        db.AddFilter($"specNum = isnull(c.SyncNum,0)");
                        break;
                    case "2":
                        db.AddFilter($"specNum > isnull(c.SyncNum,0) and isnull(c.SyncNum,0) > 0 ");
                        break;
                }

            }
            // ParID is filled with the group id, so callers can pass it back as prec to
            // GetErpProductSpecResultListByPrec.
            db.ColumnNames = "typeid as PtypeID,usercode as PUserCode,fullname as PFullName,sonnum as Soncount,pid as Prec,specNum,b.ErpGroupPtypeId as ParID,isnull(c.SyncNum,0) as SyncNum  ";

            if (!string.IsNullOrEmpty(keyword))
            {
                db.AddInParam("keyword", keyword);
                // Unlike the other keyword searches here, this one only matches the full name.
                db.AddFilter($"(p.fullname like '%'+@keyword+'%')");
            }
            var pProductIdTable = db.GetResultToTable(pageindex, out rowCount, out int pagecount);

            return new QueryListResult<PtypeInfo>()
            {
                pagesize = pagesize,
                count = rowCount,
                pageindex = pageindex,
                list = pProductIdTable.ToEntitiyList<PtypeInfo>(),
                pagecount = pagecount
            };
        }

        /// <summary>
        /// 通过前缀值获取ERP商品列表
        /// </summary>
        /// <param name="db"></param>
        /// <returns></returns>
        public override List<RaldalinProductRelations> GetErpProductSpecResultListByPrec(IDataBase db, int shopID, int prec, bool haveSetRelation = false)
        {
            // Lists the members of spec group prec with the shop's configured price columns.
            var config = new RaldalinDal().GetRaldalinConfig(db, shopID.ToString());
            string sql = $@"
                select p.pid as ErpProductID,p.usercode as ErpProductNo,p.fullname as ErpProductName
                ,{GetPriceColumn(config.MktPriceType)} as MktPrice,{GetPriceColumn(config.PriceType)} as Price,{GetPriceColumn(config.CostPriceType)} as CostPrice
                from  ptype p
                left join PType_Price d on d.ptypeid=p.typeId 
                where p.pid in
                (
                select ErpPtypeId from RaldalinProductSpecAIResult  where ErpGroupPtypeId={prec}
                )
               
               ";
            // By default only members not yet mapped for this shop are returned; with
            // haveSetRelation true, all members are returned.
            if (!haveSetRelation)//未关联
            {
                sql += $" AND Not EXISTS (select ErpProductID from RaldalinProductRelations where ErpProductID=p.Pid and shopId={shopID}) ";
            }
            List<RaldalinProductRelations> dt = new List<RaldalinProductRelations>();
            return db.GetDataTable(sql).ToEntitiyList<RaldalinProductRelations>();
        }
        public override PtypeQuery GetProductByEcshopSkuIds(IDataBase db, QueryPtypeParam queryParam)
        {
            var shopID = queryParam.shopID;
            var skuIds = queryParam.skuIds;
            // A null or empty SKU list returns null rather than an empty PtypeQuery.
            if (skuIds == null || skuIds.Count == 0)
            {
                return null;
            }
            // The SKU ids are turned into a list by ToJoinSqlString and placed in each IN clause.
            var skuStr = skuIds.ToJoinSqlString();
            // Four statements run as one batch. The first gives the products mapped to the SKUs,
            // with tax falling back to the alltaxrate user setting when SaleDefaultRate is not
            // above 0. The second gives in-use units, with IsDefaultUnit set when the unit is the
            // sale unit. The third gives the base unit rows. The fourth gives in-use
            // assistant-unit rows with RateType 1.
            var ptypeSql = $@"
            select p.typeid as Ptypeid,p.usercode as Pusercode,p.fullname as Pfullname,p.sonnum as soncount,p.parid,p.pid as Prec,raldalin.shopID,raldalin.EcShopSkuID,
            case when isnull(SaleDefaultRate,0)>0 then SaleDefaultRate
			else (select top 1 isnull(value,0) from Userconfig where ConfigName='alltaxrate') end as tax,
            EntryCode,BuyDefaultRate as buytax,iscombinationproduct as IsComboProduct
            from Ptype p 
            LEFT JOIN  RaldalinProductRelations raldalin on p.pid=raldalin.ErpProductID and raldalin.shopID='{shopID}'
            where p.pid=raldalin.ErpProductID  and raldalin.shopID='{shopID}'
            and raldalin.EcShopSkuID in ({skuStr});
            
            select  p1.UnitsId,p1.Rate,Pu.fullname as unit,p1.ptypeid,p1.IsUse,
            case when p.SaleUnitId=p1.UnitsId then 1 else 0 end as  IsDefaultUnit
            from PType_Units_Ext p1
            left JOIN  PType_Units pu on p1.UnitsId=pu.UnitsId
            left join ptype p on p1.PtypeID=p.typeId
            where  p1.UnitsId=pu.UnitsId and IsUse=1 and p1.ptypeid in (
            select p.typeid 
            from Ptype p 
            LEFT JOIN  RaldalinProductRelations raldalin on p.pid=raldalin.ErpProductID and raldalin.shopID='{shopID}'
            where p.pid=raldalin.ErpProductID  and raldalin.shopID='{shopID}'
            and raldalin.EcShopSkuID in ({skuStr}));

            select  p1.UnitsId,p1.Rate,p2.baseUnitId,p1.ptypeid from PType_Units_Ext p1, ptype p2 
            where  p1.ptypeid=p2.typeid  and p2.baseUnitId=p1.UnitsId
            and p1.ptypeid in (
            select p.typeid 
            from Ptype p 
            LEFT JOIN  RaldalinProductRelations raldalin on p.pid=raldalin.ErpProductID and raldalin.shopID='{shopID}'
            where p.pid=raldalin.ErpProductID  and raldalin.shopID='{shopID}'
            and raldalin.EcShopSkuID in ({skuStr}));
            
            -- 浮动单位

            select  p1.* from PType_Units_Ext p1
            inner join ptype p2  on p1.ptypeid=p2.typeid  and p2.AssistantUnitId=p1.UnitsId and p1.RateType=1 and p1.IsUse=1
            LEFT JOIN  RaldalinProductRelations raldalin on p2.pid=raldalin.ErpProductID and raldalin.shopID='{shopID}'
            where raldalin.EcShopSkuID in ({skuStr});  
            ";

            //订单商品相关

            var dateset = db.GetDataSet(ptypeSql);

            // Tables are taken by position, so the order of the four statements above must match
            // ptype, ptypeUnits, Ext1 and Ext2.
            return new PtypeQuery
            {
                ptype = dateset.Tables[0],
                ptypeUnits = dateset.Tables[1],
                Ext1 = dateset.Tables[2],
                Ext2 = dateset.Tables[3]
            };
        }
        /// <summary>
        /// 通过组合商品ptypeid获取组合商品详情
        /// </summary>
        /// <param name="ptypeid"></param>
        /// <returns></returns>
        public override List<ComboPtypeInfo> GetComboProductByTypeId(IDataBase db, string ptypeid)
        {
            // A blank ptypeid returns null rather than an empty list.
            if (string.IsNullOrWhiteSpace(ptypeid))
            {
                return null;
            }
            // Uses the first active (IsStop=0), checked (IsCheck=1) combination whose product is
            // @ptypeid, and returns one row per detail line with its unit, price, quantity and
            // total, together with the component's tax data.
            var ptypeSql = $@"
             select 
                p.typeid as Ptypeid,p.usercode as Pusercode,p.fullname as Pfullname,p.sonnum as soncount,p.parid,p.pid as Prec,
                case when isnull(SaleDefaultRate,0)>0 then SaleDefaultRate
                else (select top 1 isnull(value,0) from Userconfig where ConfigName='alltaxrate') end as tax,
                EntryCode,BuyDefaultRate as buytax,
                cpd.Unit,cpd.Price,cpd.Qty,cpd.Total
            from Ptype p 
            inner join  CombinationProductDetail cpd on cpd.Ptypeid=p.typeid
            where cpd.CombinationProductID = (select top 1 CombinationProductID from CombinationProductIndex where IsStop=0 and IsCheck=1 and CombinationProductPtypeId=@ptypeid);
            ";
            // The parameter is added after the SQL text is built but before GetDataTable runs it.
            db.AddInParam("ptypeid", ptypeid);
            return db.GetDataTable(ptypeSql).ToEntitiyList<ComboPtypeInfo>();
        }

        /// <summary>
        /// 获取ERP自定义字段配置
        /// </summary>
        /// <param name="db"></param>
        /// <returns></returns>
        public override List<CustomFieldData> GetCustomFieldData(IDataBase db)
        {
            string strSql = "select Id,configKind,profile,userId,elementId,content\r\n" +
                            "                            from customFieldData a where a.configKind = 'BaseInfo' and elementid='ptype';";
            // Only one configuration row is read; if it is missing, the dictionary stays null and
            // an empty list is returned.
            var dr = db.GetDataRow(strSql);
            Dictionary<string, object> defaultCustomInputContentDic = dr == null ? null : dr["content"].ToString().getJsonDicStr();
            List<CustomFieldData> customFieldDataList = new List<CustomFieldData>();

            if (defaultCustomInputContentDic == null) return customFieldDataList;

            // Each value of the content JSON is serialized again and parsed as one
            // CustomFieldData, so the list follows the order of the dictionary entries.
            customFieldDataList.AddRange(defaultCustomInputContentDic.Select(item => item.Value.GetJsonByObj().ParseFormJson<CustomFieldData>()));

            return customFieldDataList;
        }
        /// <summary>
        /// 获取商品自定义字段同步信息
        /// </summary>
        /// <param name="db"></param>
        /// <param name="query"></param>
        /// <returns></returns>
        public override List<RaldalinProductCustomFieldLog> GetProductCustomFieldLogList(IDataBase db, QueryPageParam query)
        {
            var sWhere = new StringBuilder();
            // A keyword is matched exactly against the ERP code or as a substring of the ERP name,
            // using two parameters because the wildcards differ.
            if (query.dicWhere.TryGetValue("keyword", out string keyword) && !string.IsNullOrWhiteSpace(keyword))
            {
                sWhere.Append(" and (qp.ErpProductNo=@ErpProductNo or qp.ErpProductName like @ErpProductName)");
                db.AddInParam("ErpProductNo", keyword);
                db.AddInParam("ErpProductName", $"%{keyword}%");
            }
            //ERPSKUID 搜索
            if (query.dicWhere.TryGetValue("erpProductId", out string erpProductId) && !string.IsNullOrWhiteSpace(erpProductId))
            {
                sWhere.Append(" and qp.ErpProductId=@ErpProductId");
                db.AddInParam("ErpProductId", erpProductId);
            }
            //是否同步
            if (query.dicWhere.TryGetValue("selectType", out string selectType) && !string.IsNullOrWhiteSpace(selectType))
            {
                switch (selectType)
                {
                    case "1"://已同步
                        sWhere.Append(" and qpcf.Id is not null");
                        break;
                    case "2"://未同步
                        sWhere.Append(" and qpcf.Id is null");
                        break;
                }
            }
            //父ID
            if (query.dicWhere.TryGetValue("parID", out string parID) && !string.IsNullOrWhiteSpace(parID))
            {
                db.AddInParam("parID", parID);
                // Same prefix rule as in GetProductWhereByDicWhere: the parid must start with the
                // given value, compared over its length.
                sWhere.Append($" and left(p.parid,{parID.Length})=@ParID");
            }
            //同步状态 不传时为显示失败及未同步
            if (query.dicWhere.TryGetValue("syncState", out string syncState) && !string.IsNullOrWhiteSpace(syncState))
            {
                // A value that is not a number is treated as 0. State 0 means "no log row yet";
                // any other number must equal qpcf.SyncState.
                int tmpNum = syncState.ToInt32IfNullOrEmpty(0);
                db.AddInParam("syncState", tmpNum);
                if (tmpNum == 0)
                {
                    sWhere.Append($" and qpcf.Id is null");
                }
                else
                {
                    sWhere.Append($" and qpcf.SyncState=@syncState");
                }
            }
            else
            {
                // With no syncState given, rows without a log or with SyncState other than 2 are
                // listed, so state-2 rows only appear when asked for explicitly.
                sWhere.Append($" and (qpcf.Id is null or qpcf.SyncState<>2)");
            }
            // The INNER JOIN to Ptype drops mappings whose ERP product is gone, and the log is
            // joined per product and shop.
            var sql = string.Format(@"select 
                                qp.Id,
                                qp.ShopId,
                                qp.ErpProductId,
                                qp.ErpProductNo,
                                qp.ErpProductName,
                                qp.EcShopProductId,
                                qpcf.CustomFields,
                                qpcf.SyncState,
                                qpcf.ErrorMsg,
                                qpcf.CreateTime,
                                qpcf.UpdateTime
                                from RaldalinProductRelations qp
                            INNER JOIN Ptype p on p.Pid = qp.ErpProductId
                            LEFT JOIN [RaldalinProductCustomFieldLog] qpcf on qpcf.ErpProductId=qp.ErpProductID and qpcf.ShopId=@ShopId
                            where qp.ShopId=@ShopId
            {0}", sWhere);
            // ShopId is bound after the optional parameters; it only has to be registered before
            // the query runs.
            db.AddInParam("ShopId", query.shopId);
            int rowCount = 0;
            int pageCount = 0;
            db.PageSize = query.pageSize;
            db.AddSelect($"({sql})y", "y.Id");
            var result = db.GetResultToTable(query.pageIndex, out rowCount, out pageCount).ToEntitiyList<RaldalinProductCustomFieldLog>();
            query.rowCount = rowCount;
            query.pageCount = pageCount;
            return result;
        }
        /// <summary>
        /// 获取ERP商品自定义字段
        /// </summary>
        /// <param name="db"></param>
        /// <param name="productIdList"></param>
        /// <param name="shopId"></param>
        /// <returns></returns>
        public override List<ERPCustomField> GetERPCustomFieldList(IDataBase db, List<string> productIdList, int shopId)
        {
            var config = new RaldalinDal().GetRaldalinConfig(db, shopId.ToString());
            // Returns null, not an empty list, when the shop has no ExtInfo, no product ids, or no
            // CustomColumns entry.
            if (config?.ExtInfo == null || config.ExtInfo.Count <= 0) return null;
            if (productIdList == null || !productIdList.Any()) return null;
            // Ids are converted to integers (values that fail become 0) and de-duplicated before
            // being joined into the IN list.
            var ptypeids = productIdList.ToList().Select(i => i.ToInt32IfNullOrEmpty(0)).Distinct();
            // The column list is the KeyValue of the ExtInfo entry whose KeyWord parses to
            // CustomColumns.
            var customColumns = config.ExtInfo.Find(x => x.KeyWord.ToEnum(EnumIdentification.MatchKeys) == EnumIdentification.CustomColumns)?.KeyValue;
            if (string.IsNullOrEmpty(customColumns)) return null;

            // Each of these three names is replaced by a subquery over GOODSSTOCKS_QTY restricted
            // to stock with qty>0 in the warehouses mapped to this shop, taking the row with the
            // earliest ProduceDate; the original name is kept as the alias.
            if (customColumns.Contains("OutFactoryDate"))
            {
                customColumns = customColumns.Replace("OutFactoryDate", $@"(select  top 1 CONVERT(varchar(100),ProduceDate, 23)  from [dbo].[GOODSSTOCKS_QTY]  Where PtypeId=p.typeId 
                    and KTypeId in (select b.typeId from RaldalinStorageRelations a
                                            inner join stock b on  a.ErpStorageID=b.Kid where shopID={shopId})
                    and qty>0 order by ProduceDate ASC ) as OutFactoryDate");
            }
            if (customColumns.Contains("JobNumber"))
            {
                customColumns = customColumns.Replace("JobNumber", $@"(select  top 1 GoodsNumber  from [dbo].[GOODSSTOCKS_QTY]  Where PtypeId=p.typeId 
                    and KTypeId in (select b.typeId from RaldalinStorageRelations a
                                            inner join stock b on  a.ErpStorageID=b.Kid where shopID={shopId})  
                        and qty>0 order by ProduceDate ASC ) as JobNumber");
            }
            if (customColumns.Contains("ValidityPeriod"))
            {
                customColumns = customColumns.Replace("ValidityPeriod", $@"(select  top 1 ValidDate from [dbo].[GOODSSTOCKS_QTY]  Where PtypeId=p.typeId 
                    and KTypeId in (select b.typeId from RaldalinStorageRelations a
                                            inner join stock b on  a.ErpStorageID=b.Kid where shopID={shopId})  
                                       and qty>0 order by ProduceDate ASC ) as ValidityPeriod");
            }

            db.AddInParam("ProductIds", string.Join(",", ptypeids));
            db.AddInParam("filed", customColumns);

            // The customised column list is spliced into the select, so its columns must exist on
            // ptype or Ptype_CustomColumns or be one of the replaced subqueries.
            var sql = @"select 
                                p.pid as ErpProductId,
                                " + customColumns + @"
                            from ptype p
                            LEFT JOIN   Ptype_CustomColumns pc ON p.typeId=pc.typeid
                            where p.pid in(" + string.Join(",", ptypeids) + ")";
            DataTable dt = db.GetDataTable(sql);

            Dictionary<string, object> dicColumn = new Dictionary<string, object>();
            List<ERPCustomField> lt = new List<ERPCustomField>();
            // Each row becomes a typed ERPCustomField, and every column is also kept in
            // OtherColumn so fields the entity lacks are still available.
            foreach (DataRow row in dt.Rows)
            {
                dicColumn = row.ToDictionary(false, false);
                ERPCustomField erpCustomField = row.ToEntity<ERPCustomField>();
                erpCustomField.OtherColumn = dicColumn;
                lt.Add(erpCustomField);
            }

            return lt;
        }

        public override QueryListResult<PtypeInfo> GetErpProductSpecByNameList(IDataBase db, QueryPageParam param)
        {
            var keyword = param.keyword;
            var shopId = param.shopId;
            int pageindex = param.pageIndex;
            int pagesize = param.pageSize;
            var rowCount = 0;

            db.PageSize = pagesize;
            var where = "";
            // The keyword is bound and matched as a substring of code or name inside the grouped
            // subquery.
            if (!string.IsNullOrEmpty(keyword))
            {
                db.AddInParam("keyword", keyword);
                where = $"and (p.usercode like '%'+@keyword+'%' or p.fullname like '%'+@keyword+'%')";
            }

            // Groups products by full name and gives one row per name, with the lowest pid and
            // code and the number of rows as specNum; unlike GetErpProductSpecList, names with a
            // single row are included.
            string tableName =
                $@"
                        select min(pid) as pid,FullName as PFullName,MIN(UserCode) as PUserCode,COUNT(0) as specNum from ptype p
                        where  soncount=0 and deleted=0  {where}
                        group  by  FullName  ";
            db.AddSelect($"({tableName})y", "y.pid");

            var pProductIdTable = db.GetResultToTable(pageindex, out rowCount, out int pagecount);

            return new QueryListResult<PtypeInfo>()
            {
                pagesize = pagesize,
                count = rowCount,
                pageindex = pageindex,
                list = pProductIdTable.ToEntitiyList<PtypeInfo>(),
                pagecount = pagecount
            };
        }
        /// <summary>
        /// 根据skuid、账号id、店铺id获取关联信息
        /// </summary>
        /// <param name="db"></param>
        /// <param name="shopId"></param>
        /// <param name="skuId"></param>
        /// <param name="ownerId"></param>
        public override RaldalinProductRelations GetPtypeBySkuID(IDataBase db, int shopId, string skuId, string ownerId)
        {
            // Returns one mapped, active product with sonnum=0 for the SKU, owner and shop,
            // together with its default unit and up to two other units read in row order.
            string sql = @"select
	                            p.typeid as ErpType,
	                            p.Pid as ErpProductID,
	                            p.usercode as ErpProductNo,
	                            p.fullname as ErpProductName,
	                            p.EntryCode as barCode,
	                            (SELECT x.fullname FROM PType_Units x LEFT JOIN PType_Units_Ext y ON x.UnitsId=y.UnitsId where y.ptypeid=p.typeId and y.isdefaultunit=1) as unit,
	                            (select top 1 x.fullname FROM PType_Units x LEFT JOIN PType_Units_Ext y ON x.UnitsId=y.UnitsId where y.ptypeid=p.typeId and y.isdefaultunit=0) as bigUnit1,
	                            (select top 1 y.rate FROM PType_Units x LEFT JOIN PType_Units_Ext y ON x.UnitsId=y.UnitsId where y.ptypeid=p.typeId and y.isdefaultunit=0) as UnitRate1,
	                            (select top 1 x.fullname FROM PType_Units x LEFT JOIN PType_Units_Ext y ON x.UnitsId=y.UnitsId where y.ptypeid=p.typeId and y.isdefaultunit=0 AND
                                 y.UnitsId not in (select top 1 y.UnitsId FROM PType_Units x LEFT JOIN PType_Units_Ext y ON x.UnitsId=y.UnitsId where y.ptypeid=p.typeId and y.isdefaultunit=0)) as bigUnit2,
	                            (select top 1 y.rate FROM PType_Units x LEFT JOIN PType_Units_Ext y ON x.UnitsId=y.UnitsId where y.ptypeid=p.typeId and y.isdefaultunit=0 AND
                                 y.UnitsId not in (select top 1 y.UnitsId FROM PType_Units x LEFT JOIN PType_Units_Ext y ON x.UnitsId=y.UnitsId where y.ptypeid=p.typeId and y.isdefaultunit=0)) as UnitRate2,
	                            '1' as Reason
                            from ptype p 
                            INNER JOIN RaldalinProductRelations qp on qp.ErpProductID=p.Pid and qp.shopID=@shopID
                            where p.deleted=0 and p.sonnum=0 and qp.ErpProductID=p.Pid  and qp.shopID=@shopID 
                            and qp.EcShopSkuId=@EcShopSkuID and  OwnerID=@OwnerID";
            db.AddInParam("EcShopSkuID", skuId);
            db.AddInParam("OwnerID", ownerId);
            db.AddInParam("shopID", shopId);
            // GetEntity returns a single mapped object from the query result.
            return db.GetEntity<RaldalinProductRelations>(sql);
        }

        public override DataTable GetProductUnitByPtypeId(IDataBase db, string ptypeid)
        {
            // The IN list is filled by the helper's table parameter rather than by text, and every
            // unit of each listed product is returned with its rate, rate type and default flag.
            string sql = @"select a.PtypeID,c.FullName UnitName,a.Rate UnitRate,b.UserCode PUserCode,b.FullName PFullName,a.UnitsId,a.IsDefaultUnit,a.RateType from PType_Units_Ext a inner join ptype b on a.PtypeID = b.typeId inner join PType_Units c on a.UnitsId = c.UnitsId where a.PtypeID"+ " in ("+ RaldalinTableParamHelper.getDefaultInSql() + ");";
            // The comma list is first split back into plain values, so callers can pass the output
            // of ToJoinSqlString.
            RaldalinTableParamHelper.addRaldalinParamTable(db, SplitSqlInList(ptypeid));
            return db.GetDataTable(sql);
        }

        /// <summary>
        /// Splits a comma list and strips single quotes around each item, undoing doubled quotes:
        /// "'12', 'A''B',7" gives 12, A'B and 7. Blank input gives an empty list.
        /// </summary>
        private static List<string> SplitSqlInList(string list)
        {
            var values = new List<string>();
            if (string.IsNullOrWhiteSpace(list)) return values;
            foreach (var part in list.Split(','))
            {
                var item = part.Trim();
                if (item.Length >= 2 && item[0] == '\'' && item[item.Length - 1] == '\'')
                {
                    item = item.Substring(1, item.Length - 2).Replace("''", "'");
                }
                values.Add(item);
            }
            return values;
        }

        public override List<RaldalinProductRelations> GetErpProductByEcNo(IDataBase db, int shopId, List<String> skuNoList)
        {
            // Parameters are cleared first so parameters left on db by an earlier call do not
            // enter this query.
            db.ClearParam();

            List<RaldalinProductRelations> lstAll = new List<RaldalinProductRelations>();
            // Step one: SKU numbers that have a mapping for the shop, with sale and buy unit ids
            // and the flags read from ptype.
            var sql = $@"select a.*,p.SaleUnitId as SaleUnit,p.BuyUnitId as BuyUnit,p.typeid as ERPType,p.IfUseGoodsNum as IsJobNumber,p.IfSerial as IsEnableSerial  from RaldalinProductRelations a inner join ptype p on p.pid=a.ErpProductID and a.shopId={shopId}  where a.shopId={shopId} and a.EcShopSkuNo in ({RaldalinTableParamHelper.getDefaultInSql()})";

            RaldalinTableParamHelper.addRaldalinParamTable(db, skuNoList);

            var result = db.GetDataTable(sql)?.ToEntitiyList<RaldalinProductRelations>();
            if (result != null && result.Count > 0) lstAll.AddRange(result);
            result = result ?? new List<RaldalinProductRelations>();
            List<string> lstErpExist = result.Select(e => e.EcShopSkuNo).ToList();

            List<string> lstErpLeft = new List<string>(); ;

            // Step two handles the SKU numbers with no mapping. Except is a set difference, so
            // duplicates in skuNoList collapse. For example, ["A","B","B"] with "A" mapped leaves
            // ["B"].
            lstErpLeft = skuNoList.Except(lstErpExist).ToList();
            if (lstErpLeft != null && lstErpLeft.Count > 0)
            {
                // Unmapped numbers are looked up directly as ERP codes, and EcShopSkuNo is set to
                // the code so the result lines up with the requested numbers.
                sql = @"select typeId as ErpType,
	                            Pid as ErpProductID,
	                            Usercode as ErpProductNo,
                                Usercode as EcShopSkuNo,
	                            Fullname as ErpProductName,
                                IfUseGoodsNum as IsJobNumber,
                                IfSerial as IsEnableSerial
                                from ptype where usercode in ("+ RaldalinTableParamHelper.getDefaultInSql() +")";
                RaldalinTableParamHelper.addRaldalinParamTable(db, lstErpLeft);

                result = db.GetDataTable(sql)?.ToEntitiyList<RaldalinProductRelations>();
                if (result != null && result.Count > 0) lstAll.AddRange(result);
            }

            // Step three loads the units for all distinct ptype typeids found in both steps in one
            // query.
            List<string> lstERPTypeTmp = lstAll.Select(p => p.ERPType)
                 .Distinct()
                 .ToList();

            DataTable unitResult = GetProductUnitByPtypeId(db, lstERPTypeTmp.ToJoinSqlString());
            // With no unit rows, the products are returned without unit data.
            if (unitResult == null || unitResult.Rows.Count == 0) return lstAll;

            foreach (RaldalinProductRelations tmp in lstAll)
            {
                // The default unit fills unit and unitId.
                DataRow dr = unitResult?.Select("ptypeid='" + tmp.ERPType + "' and IsDefaultUnit=1").FirstOrDefault();
                if (dr != null)
                {
                    tmp.unit = dr["UnitName"].ToString();
                    tmp.unitId = dr["UnitsId"].ToInt32IfNull(0);
                }
                // Up to three non-default units fill the numbered properties in row order, by name
                // through SetFiledValue. i starts at 1, and after the third row it becomes 4,
                // which ends the loop, so bigUnit1-3, bigUnitId1-3, UnitRate1-3 and RateType1-3
                // are the only properties written.
                DataRow[] drlist = unitResult?.Select("ptypeid='" + tmp.ERPType + "' and IsDefaultUnit<>1").ToArray();
                int i = 1;
                foreach (DataRow row in drlist)
                {
                    tmp.SetFiledValue("bigUnit" + i.ToString(), row["UnitName"].ToString(), false);
                    tmp.SetFiledValue("bigUnitId" + i.ToString(), row["UnitsId"].ToString(), false);
                    tmp.SetFiledValue("UnitRate" + i.ToString(), row["UnitRate"].ToString(), false);
                    tmp.SetFiledValue("RateType" + i.ToString(), row["RateType"].ToString(), false);
                    i += 1;
                    if (i > 3) break;
                }
            }
            return lstAll;
        }

        /// <summary>
        /// Removes the shop's mappings that point to products with soncount &gt; 0 or to products
        /// that no longer exist, and returns the result of ExecSQL.
        /// </summary>
        public override bool DeleteInvalidProductRelations(IDataBase db, int shopId)
        {
            var sql = $@"delete from RaldalinProductRelations where shopid={shopId} 
and(erpproductid in (select pid from ptype p where p.soncount > 0 ) or
not exists(select 1 from ptype p where p.Pid = ErpProductID))";
            return db.ExecSQL(sql);
        }
    }
}
