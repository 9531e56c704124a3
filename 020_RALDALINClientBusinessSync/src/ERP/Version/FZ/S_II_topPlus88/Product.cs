/*
 * Reads and writes the link between ERP goods rows in `ptype` and online-shop products and SKUs
 * for one shop, working through an `IDataBase` that queues parameters and pages results. Listing
 * methods build SQL that joins `ptype` to the relation tables by shop, page it through `AddSelect`
 * and `GetResultToTable`, and then attach the per-SKU detail rows loaded in one batch by
 * `GetItems`. The sync methods pick goods to add, update or delete, and `GetUpdateProduct` expands
 * each goods row into one detail per size, size×colour or colour combination. Matching resolves a
 * shop SKU code to exactly one ERP goods/colour/size row and stores the pair through
 * `SetMoreSpecProduct`. Many queries read parameters queued with `AddInParam` earlier in the same
 * method, so parameters must be added before the query that uses them runs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Data;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.QueryParam;
using RALDALIN.Client.Model.QueryResult;
using RALDALIN.Client.Model.ShopProduct;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Business.Sync.Utils;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Model.APIResult;
using RALDALIN.Client.Business.Sync.RALDALIN;
using RALDALIN.Client.Business.Sync.ERP.Interface;

namespace RALDALIN.Client.Business.Sync.ERP.Version.FZ.S_II_topPlus88
{
    /// <summary>
    /// 公共版T88
    /// </summary>
    public class Product : IProduct
    {
        public override string GetDBTS(IDataBase db)
        {
            string sql = "SELECT  @@DBTS";
            return new RaldalinDal().ConvertToTimeSpanString(db.GetBytes(sql));
        }

        /// <summary>
        /// Names the detail table that links each shop SKU, per owner and shop, to an ERP goods row
        /// plus a colour id and a size id.
        /// </summary>
        public override string RelationsTableName
        {
            get { return "RaldalinProductRelationsDetail"; }
        }

        /// <summary>
        /// Backing field for `PriceTypeTest`; it stays null until the property first builds it, and
        /// it is then kept per instance.
        /// </summary>
        Dictionary<int, string> _priceTypeTest;

        /// <summary>
        /// Resolves a shop SKU, scoped by owner and shop, to the `typeid` of its linked `ptype`
        /// row. `top(1)` means only one relation row is used even if several match. When there is
        /// no relation, or the linked goods have no typeid, the method returns "-2" instead of an
        /// empty string.
        /// </summary>
        public override string GetPtypeTypeIDBySkuID(IDataBase db, int shopID, string skuID, string skuOwnerID)
        {
            // The three parameters are queued on `db` and consumed by the `GetString` call below,
            // so they must be added before the query runs.
            db.AddInParam("EcShopSkuID", skuID);
            db.AddInParam("OwnerID", skuOwnerID);
            db.AddInParam("shopID", shopID);

            string result = "";

            string sql = "select typeid from ptype where rec = (select top(1) ErpProductID from RaldalinProductRelationsDetail where EcShopSkuID=@EcShopSkuID and OwnerID=@OwnerID and shopID=@shopID)";
            string erpproductTypeId = db.GetString(sql);

            // Example: a SKU with no relation row makes the subquery yield nothing, so `GetString`
            // gives an empty value and the method returns "-2"; a linked SKU returns its typeid
            // text unchanged.
            if (string.IsNullOrEmpty(erpproductTypeId))
            {
                return "-2";
            }
            else
            {
                result = erpproductTypeId;
            }
            return result;
        }

        /// <summary>
        /// Lookup in two steps. First it reads the relation detail for the SKU, then the full
        /// `ptype` row of the linked goods, with the relation's colour and size ids added as extra
        /// columns. It returns null when the SKU has no relation row for this owner and shop.
        /// </summary>
        public virtual DataRow GetPtypeBySkuID(IDataBase db, int shopID, string skuID, string skuOwnerID)
        {
            db.AddInParam("EcShopSkuID", skuID);
            db.AddInParam("OwnerID", skuOwnerID);
            db.AddInParam("shopID", shopID);
            // `ISNULL` turns missing colour or size ids into 1 before the C# code below also maps
            // 0 to 1.
            string sql2 = "select ErpProductID,ISNULL(ErpColorId,1) as ErpColorId,ISNULL(ErpSizeId,1) as ErpSizeId, ErpProductName,ErpColorName,ErpSizeName  from RaldalinProductRelationsDetail where EcShopSkuID=@EcShopSkuID and OwnerID=@OwnerID and shopID=@shopID";
            var prow = db.GetDataRow(sql2);

            if (prow == null)
            {
                return null;
            }

            // A colour or size id of 0 is normalised to "1", the id this class uses for goods
            // without a colour or size variant. For example, `ErpColorId` 0 becomes "1", while 7
            // stays "7".
            string ErpColorId = (prow["ErpColorId"].ToString()) == "0" ? "1" : prow["ErpColorId"].ToString();
            string ErpSizeId = (prow["ErpSizeId"].ToString()) == "0" ? "1" : prow["ErpSizeId"].ToString();

            // The normalised ids are sent as parameters only so the second select can echo them
            // back as columns of the returned row.
            db.AddInParam("ErpProductID", prow["ErpProductID"].ToString());
            db.AddInParam("ErpColorId", ErpColorId);
            db.AddInParam("ErpSizeId", ErpSizeId);
            // `select *` plus the two aliases gives a row with every `ptype` column and the
            // normalised `ErpColorId` and `ErpSizeId`. The result is null-checked only by the
            // caller.
            string sql = "select *,@ErpColorId as ErpColorId,@ErpSizeId as ErpSizeId from ptype where rec =@ErpProductID";
            return db.GetDataRow(sql);
        }

        /// <summary>
        /// 获取关联商品列表，条件过滤
        /// </summary>
        /// <param name="db"></param>
        /// <param name="EcShopSkuNo">关联淘宝的名称或者淘宝款式编码或者款式编码或者K3名称</param>
        /// <param name="RelationsType">关联类型,0全部、1已关联、2未关联</param>
        /// <param name="shopID"></param>
        /// <returns></returns>
        public override List<RaldalinProductRelations> GetRaldalinProductRelations(IDataBase db, string EcShopSkuNo, string RelationsType, int shopID, int pageCurrent, int pageSize, out int rowCount)
        {
            // Packs the two filters under the exact keys `GetProductWhereByDicWhere` reads, so
            // this overload is a thin adapter over the `QueryPageParam` version.
            Dictionary<string, string> dicWhere = new Dictionary<string, string>();
            dicWhere.Add("EcShopSkuNo", EcShopSkuNo);
            dicWhere.Add("RelationsType", RelationsType);
            var queryParam = new QueryPageParam
            {
                shopId = shopID,
                pageIndex = pageCurrent,
                pageSize = pageSize,
                dicWhere = dicWhere
            };
            var result = GetRaldalinProductRelations(db, queryParam);
            // The inner call writes `rowCount` into `queryParam`, so it can be read only after
            // that call returns.
            rowCount = queryParam.rowCount;
            return result;
        }

        /// <summary>
        /// Pages through every leaf goods row (`deleted=0`, `sonnum=0`, `typeid` not '00000'),
        /// left-joined to its relation for the shop, so goods without a relation appear with null
        /// relation columns. After paging, a single `GetItems` call loads the details for all goods
        /// on the page, and each result then takes its own subset.
        /// </summary>
        public override List<RaldalinProductRelations> GetRaldalinProductRelations(IDataBase db,QueryPageParam query)
        {
            // This must run before the SQL text is built, because it both returns the extra AND
            // clauses and queues their parameters on `db`.
            string whereSql=GetProductWhereByDicWhere(db, query.dicWhere);
            // The shop id sits in the join condition rather than the WHERE clause, so the `qp.ID
            // is null` filter for reason "2" keeps goods that have no relation for this shop.
            // `{1}` receives the AND-prefixed filter text, or nothing.
            string sql = string.Format(@"select
                                qp.ID,
                                qp.EcShopProductID,
                                qp.EcShopSkuID,
                                qp.EcShopSkuNo,
                                qp.EcShopSkuName,
                                qp.EcShopSpecification,
                                p.rec as ErpProductID,
                                p.usercode as ErpProductNo,
                                p.fullname as ErpProductName,
                                p.colorIdList as ErpColorIds, 
                                p.sizeIdList as ErpSizeIds,
                                qp.CreateTime,
                                qp.OwnerName,
                                qp.OwnerNo,
                                qp.OwnerID,
                                p.Stop as IsStop,
                                qp.IsSpec,
                                qp.IsEcDelete
                            from ptype p 
                            LEFT JOIN RaldalinProductRelations qp on p.rec=qp.ErpProductID and qp.shopID={0}
                            where deleted=0 and sonnum=0 and p.typeid!='00000'  {1}",query.shopId, whereSql);

            //兼容分组查询取记录条数
            db.AddSelect("(" + sql + ")y", "y.ErpProductID");
            // The page size must be set before `GetResultToTable`, which returns the page rows and
            // the total and page counts from the same wrapped select. Both counts are copied into
            // `query` for the caller.
            db.PageSize = query.pageSize;
            int pageCount, count;
            DataTable dt=db.GetResultToTable(query.pageIndex,out count,out pageCount);
            query.rowCount = count;
            query.pageCount = pageCount;
            var result=dt.ToEntitiyList<RaldalinProductRelations>();
            // The detail lookup runs only when the page has rows; an empty page is returned as is.
            if (result != null && result.Any())
            {
                // Builds the id list, e.g. ids 12 and 15 give "12,15," and then "12,15" after
                // `TrimEnd`, which `GetItems` places inside `IN(...)`.
                string productIds = "";
                for (int i = 0; i < result.Count; i++)
                {
                    productIds += result[i].ErpProductID + ",";
                }
                var items = GetItems(db, productIds.TrimEnd(','), query.shopId);
                for (int i = 0; i < result.Count; i++)
                {
                    // `List.FindAll` returns an empty list rather than null, so every product gets
                    // a details list. `HasNotEqualsECChildSPUId` counts the details whose ERP
                    // goods are also linked to a different shop product id.
                    result[i].items = items.FindAll(x => x.ErpProductID == result[i].ErpProductID);
                    if (result[i].items != null)
                    {
                        result[i].HasNotEqualsECChildSPUId = result[i].items.FindAll(x => x.HasNotEqualsECMianSPUId > 0).Count;
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Turns the filter dictionary into AND-prefixed SQL fragments for the base WHERE clause.
        /// Keys that are missing or blank add nothing, and switch values not listed below add
        /// nothing either. A null or empty dictionary yields an empty string.
        /// </summary>
        protected virtual string GetProductWhereByDicWhere(IDataBase db,Dictionary<string,string> dicWhere)
        {
            if (dicWhere==null||!dicWhere.Any())
            {
                return string.Empty;
            }
            string EcShopSkuNo = null;
            string state = null;
            string RelationsType = null;
            string ParID = null;
            StringBuilder sb=new StringBuilder() ;
            if (dicWhere.TryGetValue("EcShopSkuNo",out EcShopSkuNo)&& !string.IsNullOrWhiteSpace(EcShopSkuNo))
            {
                // The search text is wrapped in % wildcards, so "A01" matches any row whose ERP
                // code, ERP name, shop SKU code or shop SKU name contains A01.
                db.AddInParam("EcShopSkuNo", "%" + EcShopSkuNo + "%");
                sb.Append(" and (p.usercode like @EcShopSkuNo or p.fullname like @EcShopSkuNo or qp.EcShopSkuNo like @EcShopSkuNo or qp.EcShopSkuName like @EcShopSkuNo)");

            }
            if (dicWhere.TryGetValue("RelationsType", out RelationsType) && !string.IsNullOrWhiteSpace(RelationsType))
            {
                // "1" keeps only goods with a relation row for the shop and "2" only goods without
                // one. Any other value, such as "0", leaves every row.
                switch (RelationsType)
                {
                    case "1":
                        sb.Append(" and qp.ID is not null");
                        break;
                    case "2":
                        sb.Append(" and qp.ID is null");
                        break;
                }
            }
            // Each recognised state name adds one flag test. The relation flags `IsSpec` and
            // `IsEcDelete` also drop goods without a relation, because null is never greater than
            // 0.
            if (dicWhere.TryGetValue("EcShopState", out state) && !string.IsNullOrWhiteSpace(state))
            {
                switch (state)
                {
                    case "IsSpec":
                        sb.Append(" and qp.IsSpec > 0");
                        break;
                    case "IsStop":
                        sb.Append(" and p.Stop > 0");
                        break;
                    case "IsEcDelete":
                        sb.Append(" and qp.IsEcDelete > 0");
                        break;
                }
            }
            if (dicWhere.TryGetValue("ParID", out ParID) && !string.IsNullOrWhiteSpace(ParID))
            {
                db.AddInParam("ParID", ParID);
                // Compares the leading characters of `parid` with the given prefix, sized by the
                // prefix length. For example, `ParID` "0001" gives `left(p.parid,4)=@ParID`,
                // matching goods whose parent id starts with 0001.
                sb.Append($" and left(p.parid,{ParID.Length})=@ParID");

            }
            return sb.ToString();
        }
        #region "旧分页方式"
        /// <summary>
        /// Older paging: it always returns page 1 with 10 rows and filters by exact code or name
        /// equality instead of a LIKE search. It then attaches details in the same way as the paged
        /// version.
        /// </summary>
        public override List<RaldalinProductRelations> GetRaldalinProductRelations(IDataBase db, string ecShopSkuNo, int shopId)
        {
            int rowCount;
            // `pageCount` starts at 1 and is passed in as the page number to fetch, after which
            // the out argument overwrites it with the real page count.
            int pageCount = 1;
            db.PageSize = 10;
            // Putting the shop id in the join text keeps goods without a relation for this shop in
            // the result.
            db.AddSelect("ptype p LEFT JOIN RaldalinProductRelations qp on p.rec=qp.ErpProductID and qp.shopID=" + shopId, "p.rec");
            db.AddFilter("deleted=0");
            db.AddFilter("sonnum=0");
            db.AddFilter("p.typeid!='00000'");

            db.ColumnNames = @"qp.ID,qp.EcShopProductID,qp.EcShopSkuID,qp.EcShopSkuNo,qp.EcShopSkuName,qp.EcShopSpecification,p.rec as ErpProductID,
                        p.usercode as ErpProductNo,p.fullname as ErpProductName,p.colorIdList as ErpColorIds, p.sizeIdList as ErpSizeIds,
                        qp.CreateTime,qp.OwnerName,qp.OwnerNo,qp.OwnerID ";
            // This is an equality test, so "A01" matches only rows whose code or name is exactly
            // A01, unlike the wildcard search in `GetProductWhereByDicWhere`.
            if (!string.IsNullOrEmpty(ecShopSkuNo))
            {
                db.AddInParam("ecShopSkuNo", ecShopSkuNo);
                string skunoFilter = "(p.usercode = @ecShopSkuNo or p.fullname = @ecShopSkuNo or qp.EcShopSkuNo = @ecShopSkuNo or qp.EcShopSkuName = @ecShopSkuNo)";
                db.AddFilter(skunoFilter);
            }
            var dt = db.GetResultToTable(pageCount, out rowCount, out pageCount);
            var result = dt.ToEntitiyList<RaldalinProductRelations>();
            // There is no empty-page check here. With no rows, `productIds` stays empty, and
            // `GetItems` then returns an empty list without querying.
            string productIds = "";
            for (int i = 0, l = result.Count; i < l; i++)
            {
                productIds += result[i].ErpProductID + ",";
            }
            var items = GetItems(db, productIds.TrimEnd(','), shopId);
            for (int i = 0, l = result.Count; i < l; i++)
            {
                result[i].items = items.FindAll(x => x.ErpProductID == result[i].ErpProductID);
                if (result[i].items != null)
                {
                    result[i].HasNotEqualsECChildSPUId = result[i].items.FindAll(x => x.HasNotEqualsECMianSPUId > 0).Count;
                }
            }
            return result;
        }
        #endregion

        /// <summary>
        /// Loads the detail rows for a comma-separated list of ERP ids within one shop.
        /// `HasNotEqualsECMianSPUId` is the number of relation rows for the same goods and shop
        /// whose shop product id differs from the detail's. A null or empty id list returns an
        /// empty list without a query.
        /// </summary>
        public override List<RaldalinProductRelationsDetail> GetItems(IDataBase db, string erpIds, int shopId)
        {
            if (string.IsNullOrEmpty(erpIds)) return new List<RaldalinProductRelationsDetail>();
            // `erpIds` and `shopId` are inserted into the text as they are, so callers pass
            // numeric ids joined by commas, as the listing methods do.
            string sql = $@"
                            select ID,EcShopProductID,EcShopSkuID,EcShopSkuNo,EcShopSkuName,OwnerNo,OwnerName,ErpProductID,ErpProductName,ErpProductNo,
                            ErpColorCode,ErpColorId,ErpColorName,
                            ErpSizeCode,ErpSizeId,ErpSizeName,CreateTime,IsEcDelete,
                            (
                                select COUNT(0) from RaldalinProductRelations where 
                                ErpProductID=a.ErpProductID and EcShopProductID!=a.EcShopProductID
                                and shopId=a.shopId 
                            ) as HasNotEqualsECMianSPUId
                            from RaldalinProductRelationsDetail a
                            where ErpProductID in({erpIds}) and shopId={shopId}  ";
            var items = db.GetEntityList<RaldalinProductRelationsDetail>(sql);
            return items;
        }
        /// <summary>
        /// Deletes this shop's relation rows whose ERP goods no longer exist in `ptype`; the left
        /// join leaves `p.rec` null for those rows.
        /// </summary>
        public override void GetErpDeleteRaldalinProductRelations(IDataBase db, int shopId)
        {
            string sql = @"delete RaldalinProductRelations where ID in 
                                         (select qp.ID from RaldalinProductRelations qp left join ptype p on p.rec=qp.ErpProductID
                                          where p.rec is null) and shopId=" + shopId;
            db.ExecSQL(sql);
        }

        /// <summary>
        /// Pages through the ERP goods that already have a relation row, with optional LIKE filters
        /// on code and name. The page size must be set before `AddSelect` and `GetResultToTable`
        /// use it.
        /// </summary>
        public override List<RaldalinProductRelations> GetProductCan(IDataBase db, string ErpProductNo, string ErpProductName, int shopID, int pageCurrent, int pageSize, out int rowCount)
        {
            var list = new List<RaldalinProductRelations>();
            db.PageSize = pageSize;
            //兼容分组查询取记录条数
            db.AddSelect("RaldalinProductRelations qp LEFT JOIN ptype p on p.rec=qp.ErpProductID and qp.shopID=" + shopID, "qp.ErpProductID");

            // The shop id is part of the join condition, so relation rows of other shops find no
            // `ptype` match and are removed by this filter too, along with relations whose goods
            // were removed.
            db.AddFilter("p.rec is not null");

            db.ColumnNames = "p.rec as ErpProductID,p.usercode as ErpProductNo,p.fullname as ErpProductName ";
            // The code and name filters are applied to `ptype` columns, not to the copies stored
            // in the relation table.
            db.AddWhereByTextBox("p.usercode", ErpProductNo, QueryOperator.IsLike);
            db.AddWhereByTextBox("p.fullname", ErpProductName, QueryOperator.IsLike);
            int pageCount;
            return db.GetResultToTable(pageCurrent, out rowCount, out pageCount).ToEntitiyList<RaldalinProductRelations>(); ;
        }

        /// <summary>
        /// Builds a `UNION ALL` with one select per reason digit found in `ReasonType`, each giving
        /// id, code, name, `Reason`, update tag and message. It then pages the combined set with
        /// optional code and name filters. Digits are tested with `IndexOf`, so "12" selects
        /// reasons 1 and 2, and digits without a branch, such as 5, add nothing.
        /// </summary>
        public override List<RaldalinProductRelations> GetProductCanNot(IDataBase db, RaldalinConfig raldalinConfig, string ErpProductNo, string ErpProductName, string ReasonType, int shopID, int pageCurrent, int pageSize, out int rowCount)
        {
            var list = new List<RaldalinProductRelations>();
            db.PageSize = pageSize;
            int pageCount;
            string sql = "";

            // Excludes goods whose `usercode` is shared by another active leaf goods row, so goods
            // with duplicate codes are listed under reason 4 instead.
            var repeatSql = @"and NOT EXISTS(
                select usercode from ptype p1 where p1.deleted = 0 and p1.sonnum = 0 and p1.stop=0 and p.rec<> p1.rec and p1.usercode = p.usercode 
                )
                ";
            // Excludes goods whose detail rows for this shop point at a shop product other than
            // the one in their relation row.
            var hasEqualRaldalinProductSql = $@" and not EXISTS( select Id  from RaldalinProductRelationsDetail raldalin1 where raldalin1.ErpProductID=p.rec and raldalin1.EcShopProductID!=qp.EcShopProductID and raldalin1.shopId={shopID}) ";
            // Reason 1 (new): active leaf goods with no relation for this shop and no failure
            // record of state 1 for this shop.
            if (ReasonType.IndexOf('1') > -1)//新增
            {
                sql += $@"
                            select p.rec as ErpProductID,p.usercode as ErpProductNo,p.fullname as ErpProductName,1 as Reason,p.UpdateTag as ProductUpdateTime,'新增' as message
                            from ptype p LEFT JOIN RaldalinProductRelations qp on qp.ErpProductID=p.rec and qp.shopID={shopID}
                            left join RaldalinProductFail qpf on qpf.ErpProductID=p.rec and qpf.shopID={shopID} and qpf.state=1
                            where p.deleted=0 and p.sonnum=0 and p.stop=0 and qp.ErpProductID is NULL  and qpf.ErpProductID is null
                            {repeatSql}";
            }
            // Reason 2 (changed): linked goods whose current `UpdateTag` differs from the
            // `ProductUpdateTime` stored at the last sync, excluding goods with a state-2 failure
            // record for the shop.
            if (ReasonType.IndexOf('2') > -1)//修改
            {
                // Each later branch adds `UNION ALL` only when earlier text exists, so the
                // combined SQL never begins with a union keyword.
                if (!string.IsNullOrEmpty(sql))
                    sql += " union ALL ";

                sql += $@"
                           select p.rec as ErpProductID,p.usercode as ErpProductNo,p.fullname as ErpProductName,2 as Reason,p.UpdateTag as ProductUpdateTime,'修改' as message
                            from ptype p 
                            LEFT JOIN RaldalinProductRelations qp on qp.ErpProductID=p.rec and qp.shopID={shopID} 
                            where p.deleted=0 and p.sonnum=0 and p.stop=0 and qp.ErpProductID is not NULL
                            and (p.UpdateTag!=qp.ProductUpdateTime)
                            AND p.Rec NOT IN( SELECT ErpProductId FROM RaldalinProductFail WHERE shopid={ shopID} AND state=2)
                           {repeatSql}{hasEqualRaldalinProductSql}";
            }
            // Reason 3 (deleted): `deleted=1` is inside the join, so a non-null `p.rec` means the
            // linked goods are marked deleted. Goods with a state-3 failure record are left out.
            if (ReasonType.IndexOf('3') > -1)//删除
            {
                if (!string.IsNullOrEmpty(sql))
                    sql += " union ALL ";

                sql += $@"
                            select qp.ErpProductID,qp.ErpProductNo,qp.ErpProductName,3 as Reason,p.UpdateTag as ProductUpdateTime,'删除' as message
                            from RaldalinProductRelations qp LEFT JOIN ptype p on qp.ErpProductID=p.rec and qp.shopID={shopID} and p.deleted=1
                            left join raldalinProductFail qpf on qpf.ErpProductID=qp.ErpproductID and qpf.shopID={shopID} and qpf.state=3
                            where p.rec is not NULL and qpf.ErpProductID is null and qp.shopID={shopID}";
            }
            // Reason 4 (duplicate code): one row per `usercode` held by more than one active leaf
            // goods row. Id, name and update tag come from a `top 1` row with that code, and this
            // branch is not limited to the shop.
            if (ReasonType.IndexOf('4') > -1)//编码重复
            {
                if (!string.IsNullOrEmpty(sql))
                    sql += " union ALL ";

                sql += @"
                            select (select top 1 p1.rec from ptype p1 where p1.UserCode=p.UserCode) as ErpProductID,
                            p.UserCode as ErpProductNo,
                            (select top 1 p1.fullname from ptype p1 where p1.UserCode=p.UserCode) as ErpProductName,4 as Reason,
                            (select top 1 p1.UpdateTag from ptype p1 where p1.UserCode=p.UserCode) as ProductUpdateTime,'编号重复' as message
                             from ptype p 
                            where p.deleted=0 and p.sonnum=0 and p.stop=0 GROUP BY p.UserCode HAVING count(1)>1
                               ";
            }
            // Reason 6: failure records of state 1 for this shop with their stored message. Reason
            // 1 excludes these same goods, so each goods row appears under only one of the two.
            if (ReasonType.IndexOf('6') > -1)//手工映射
            {
                if (!string.IsNullOrEmpty(sql))
                    sql += " union ALL ";
                
                sql += $@"
                            select p.rec as ErpProductID,p.UserCode as ErpProductNo, p.FullName as ErpProductName,6 as Reason,p.UpdateTag as ProductUpdateTime,qpf.message 
                            from RaldalinProductFail qpf
                            LEFT JOIN ptype p on p.rec=qpf.ErpProductID 
                            where qpf.ShopID={shopID} and qpf.state=1 ";
            }
            // Reason 7: failure records of state 2, the same records that reason 2 excludes from
            // the changed list.
            if (ReasonType.IndexOf('7') > -1)//个性编码
            {
                if (!string.IsNullOrEmpty(sql))
                    sql += " union ALL ";
                sql += $@"
                            select p.rec as ErpProductID,p.UserCode as ErpProductNo, p.FullName as ErpProductName,7 as Reason,p.UpdateTag as ProductUpdateTime,qpf.message 
                            from RaldalinProductFail qpf
                            LEFT JOIN ptype p on p.rec=qpf.ErpProductID 
                            where qpf.ShopID={shopID} and qpf.state=2
                            ";
            }
            // Reason 8: failure records of state 3 joined back to the shop's relation row. Their
            // update time is an empty string.
            if (ReasonType.IndexOf('8') > -1)//已经删除的关联商品
            {
                if (!string.IsNullOrEmpty(sql))
                    sql += " union ALL ";
                sql += $@"
                            select qp.ErpProductID,qp.ErpProductNo,qp.ErpProductName,8 as Reason ,'' as ProductUpdateTime,qpf.message 
                            from RaldalinProductFail qpf
                            LEFT JOIN RaldalinProductRelations qp on qp.ErpProductID=qpf.ErpProductID and qp.shopID={shopID}
                            where qpf.ShopID={shopID} and qpf.state=3";
            }
            //兼容分组查询取记录条数
            sql = "(" + sql + ")y";
            // The union is wrapped as the derived table `y`, so the filters and paging refer to
            // `y` columns. `ReasonType` must therefore contain at least one handled digit, or `y`
            // wraps empty text.
            db.AddSelect(sql, "y.ErpProductID");

            // The filters apply to the code and name selected in each branch; for reasons 3 and 8
            // these are the values stored in the relation table.
            db.AddWhereByTextBox("y.ErpProductNo", ErpProductNo, QueryOperator.IsLike);
            db.AddWhereByTextBox("y.ErpProductName", ErpProductName, QueryOperator.IsLike);
            var result = db.GetResultToTable(pageCurrent, out rowCount, out pageCount).ToEntitiyList<RaldalinProductRelations>();
            return result;
        }

        /// <summary>
        /// Delegates the choice of goods to add to the helper, passing a clause that drops goods
        /// sharing their code with another active leaf row. It always asks for page 1 with `top`
        /// rows, or 1000 when `top` is 0 or negative; for example, `top` 50 gives 50.
        /// </summary>
        public override List<RaldalinProductRelations> GetAddProduct(IDataBase db, RaldalinConfig raldalinConfig, int shopID, int top = 0)
        {
            string repeatSql = @" and NOT EXISTS(select usercode from ptype p1 where p1.deleted=0 and p1.sonnum=0 and p1.stop=0 and p1.usercode=p.usercode and p1.rec<>p.rec)";
            int rawCount = top < 1 ? 1000 : top;
            return new ProductFZHelper().GetAddProductFzCS(db,raldalinConfig, 1, rawCount,repeatSql).list;
        }
        /// <summary>
        /// Virtual pass-through to the helper, so a subclass can replace how details are built from
        /// a colour list. `item` and the counter `i` are passed by ref and updated by the helper.
        /// </summary>
        protected virtual void GetProductItemByColorList(RaldalinProductRelations product, List<RaldalinProductRelationsDetail> items, List<Model.Color> colorList, ref RaldalinProductRelationsDetail item, ref int i)
        {
            new ProductFZHelper().GetProductItemByColorList(product, items, colorList,  ref item, ref i);
        }
        /// <summary>
        /// Same pass-through for the size list; the colour list is passed alongside so the helper
        /// can combine both.
        /// </summary>
        protected virtual void GetProductItemBySizeList(RaldalinProductRelations product, List<RaldalinProductRelationsDetail> items, List<Model.Color> colorList, List<Size> SizeList, ref RaldalinProductRelationsDetail item, ref int i)
        {
            new ProductFZHelper().GetProductItemBySizeList(product, items, colorList, SizeList, ref item, ref i);
        }
        /// <summary>
        /// Selects changed linked goods (reason 2) and fills their retail and market prices from
        /// the configured price types. It then gives each goods row its details: one plain detail
        /// when it has no size or colour, otherwise one per size, size×colour or colour. Brand,
        /// factory, barcodes and stored SKU ids come from three tables loaded once for the whole
        /// list.
        /// </summary>
        public override List<RaldalinProductRelations> GetUpdateProduct(IDataBase db, RaldalinConfig raldalinConfig, int shopID, int top = 0)
        {
            List<RaldalinProductRelations> list = new List<RaldalinProductRelations>();
            // This duplicate-code check, unlike the one in `GetProductCanNot`, does not require
            // `p1.stop=0`, so a stopped goods row with the same code also excludes the goods. Its
            // shop id is already interpolated before the text is passed to `string.Format`.
            string hasEqualRaldalinProductSql = $@"
                     and NOT EXISTS(
                                    select usercode from ptype p1 where p1.deleted=0 and p1.sonnum=0 and p1.rec<>p.rec
                                    and  p1.usercode=p.usercode 
                                    ) 
                    and not EXISTS(select Id  from RaldalinProductRelationsDetail raldalin1 where raldalin1.ErpProductID=p.rec and raldalin1.EcShopProductID!=qp.EcShopProductID and raldalin1.shopId={shopID})";
           
            // Placeholders: `{0}` is the shop id, `{1}` an optional "top n", and `{2}` and `{3}`
            // the price type ids for `Price` and `mktPrice`. `qp.ErpProductID=p.rec` in the WHERE
            // clause makes the left join behave as an inner join, so only linked goods appear.
            string sql = @"select {1}  p.TypeID as ERPType,qp.EcShopProductID,qp.EcShopSkuID,p.rec as ErpProductID,p.usercode as ErpProductNo,p.fullname as ErpProductName,p.barCode as barCode,
            isnull((select price from PtypePrice pp where pp.Ptypeid=p.typeid and PriceTypeid='{2}'),0) as Price,
            0.00 as CostPrice,
            isnull((select price from PtypePrice pp where pp.Ptypeid=p.typeid and PriceTypeid='{3}'),0) as mktPrice,
            p.unit1 as unit,p.unit2 as BigUnit1,p.UnitRate1 as UnitRate1,
            p.colorIdList as ErpColorIds, p.sizeIdList as ErpSizeIds,Standard as package,Type as modelType,(select fullname from ptype where TypeID=p.ParId and leveal>0) as ErpCategoryName,p.UpdateTag as ProductUpdateTime,b.UserCode as SupplierCode,b.FullName as SupplierName,'2' as Reason
            from ptype p left join Btype b on b.TypeId=p.btypeid1
            LEFT JOIN RaldalinProductRelations qp on qp.ErpProductID=p.rec and qp.shopID={0}
            where p.deleted=0 and p.sonnum=0 AND p.stop=0 and qp.ErpProductID=p.rec
            and (p.UpdateTag!=qp.ProductUpdateTime)
             AND p.Rec NOT IN( SELECT ErpProductId FROM RaldalinProductFail WHERE shopid={0} AND state=2)
                "+ hasEqualRaldalinProductSql;
            string topSql = "";
            // `top` 0 means no limit, and any other value, e.g. 20, becomes "top 20" in the
            // select.
            if (top != 0)
            {
                topSql = "top " + top;
            }
            // The configured price type is looked up in `PriceTypeTest`, and unknown keys fall
            // back to key 0. For example, `PriceType` 5 uses its own entry, while `PriceType` 2
            // uses key 0's id.
            list = db.GetEntityList<RaldalinProductRelations>(string.Format(sql, shopID, topSql, PriceTypeTest.ContainsKey(raldalinConfig.PriceType) ? PriceTypeTest[raldalinConfig.PriceType] : PriceTypeTest[0], PriceTypeTest.ContainsKey(raldalinConfig.MktPriceType) ? PriceTypeTest[raldalinConfig.MktPriceType] : PriceTypeTest[0]));
            // A null or empty result returns early, which also keeps the batched `IN` lists below
            // from being empty.
            if (list == null || list.Count < 1) return list;

            // Attribute rows for every goods type in the list, read once and filtered per goods
            // below with `DataTable.Select`.
            var dt = db.GetDataTable("select a.PtypeId,b.TypeName,b.UserName from PtypeAttribute a  left join AssistAttribute b on a.AttributeID=b.AttributeId where a.PtypeId in (" + list.Select(p => p.ERPType).ToJoinSqlString() + ")");

            // Barcode rows keyed by goods type, colour and size, used at the end of each loop
            // pass.
            var dt2 = db.GetDataTable("select * from ptypebar where PtypeId in (" + list.Select(p => p.ERPType).ToJoinSqlString() + ")");

            // The shop's existing detail rows for these goods, used to keep the shop SKU ids
            // already stored instead of generating new ones.
            var dt3 = db.GetDataTable(string.Format("select * from RaldalinProductRelationsDetail where shopId={0} and ErpProductID in ({1})", shopID, list.Select(p => p.ErpProductID).ToJoinSqlString()));

            // `dr_bar` is shared across all goods and reassigned by each lookup before it is read.
            DataRow dr_bar = null;
            foreach (var item in list)
            {
                if (dt != null && dt.Rows.Count > 0)
                {
                    // The two `TypeName` values pick the attribute rows that feed `BrandName` and
                    // `Factory`; only the first matching row is used.
                    var dr = dt.Select("PtypeId='" + item.ERPType + "' and TypeName='品牌'").FirstOrDefault();
                    if (dr != null)
                        item.BrandName = dr["UserName"].ToString();

                    dr = dt.Select("PtypeId='" + item.ERPType + "' and TypeName='厂家'").FirstOrDefault();
                    if (dr != null)
                        item.Factory = dr["UserName"].ToString();
                }
                var items = new List<RaldalinProductRelationsDetail>();
                // Size and colour lists of "1" on both sides, or "0" on both sides, mean the goods
                // have no variants. Mixed values, such as size "1" with colour "3,4", take the
                // variant path.
                bool IsNotHaveSizeAndColor = ((item.ErpSizeIds == "1" && item.ErpColorIds == "1") || (item.ErpSizeIds == "0" && item.ErpColorIds == "0"));

                if (IsNotHaveSizeAndColor)
                {
                    // When a stored detail exists, its SKU id is reused. Otherwise the SKU id is
                    // empty and the shop product id falls back to the ERP id.
                    dr_bar = dt3.Select("ErpProductID='" + item.ErpProductID + "'").FirstOrDefault();
                    var sitem = new RaldalinProductRelationsDetail();
                    sitem.ErpProductID = item.ErpProductID;
                    sitem.EcShopSkuID = dr_bar == null ? "" : dr_bar["EcShopSkuID"].ToString();
                    if (dr_bar == null)
                    {
                        sitem.EcShopProductID = item.ErpProductID;
                    }
                    else
                    {
                        // Takes the shop product id from the stored detail row.
                        sitem.EcShopProductID = dr_bar["EcShopProductID"].ToString() != item.ErpProductID ? dr_bar["EcShopProductID"].ToString() : item.ErpProductID;
                    }
                    sitem.EcShopSkuNo = item.ErpProductNo;
                    sitem.EcShopSkuName = item.ErpProductName;
                    // Size and colour id 1 with empty codes marks the single no-variant detail,
                    // matching the normalisation in `GetPtypeBySkuID`.
                    sitem.ErpSizeId = 1;
                    sitem.ErpSizeCode = "";
                    sitem.ErpSizeName = "";
                    sitem.ErpColorId = 1;
                    sitem.ErpColorCode = "";
                    sitem.ErpColorName = "";
                    items.Add(sitem);
                }
                // `continue` skips variant expansion and the barcode lookup for goods without
                // variants.
                if (IsNotHaveSizeAndColor)
                {
                    item.items = items;
                    continue;
                }
                var colorList = new List<Model.Color>();
                var SizeList = new List<Size>();
                // The id lists are inserted into `IN(...)` as they are, so `ErpSizeIds` and
                // `ErpColorIds` hold comma-separated numeric ids.
                string sz = "select SizeID,barcode as SizeCode,name as SizeName from size where sizeid in ({0})";
                string cr = "select ColorID,barcode as ColorCode,name as ColorName from Color where ColorID in ({0})";
                // Only the value "1" skips the lookup, and an empty result from either query
                // counts as "none" in the branches below.
                if (item.ErpSizeIds != "1")
                {
                    SizeList = db.GetEntityList<Size>(string.Format(sz, item.ErpSizeIds));
                }
                if (item.ErpColorIds != "1")
                {
                    colorList = db.GetEntityList<Model.Color>(string.Format(cr, item.ErpColorIds));
                }
                Model.RaldalinProductRelationsDetail substr = new RaldalinProductRelationsDetail();
                // `i` numbers the generated details of one goods row from 1 across all
                // combinations. It serves as the fallback SKU id and as the suffix of the
                // generated SKU code.
                int i = 1;
                if (SizeList != null && SizeList.Count > 0)
                {
                    foreach (var ss in SizeList)
                    {
                        // Example with sizes S and M and no colours: the details get codes
                        // "P01-S-1" and "P01-M-2" and names "Name[S]" and "Name[M]". Their SKU ids
                        // are "1" and "2" unless a stored detail matches.
                        if (colorList == null || colorList.Count < 1)//尺码多，颜色没有
                        {
                            substr = new RaldalinProductRelationsDetail();
                            // A stored detail is matched by goods and size id, so a shop SKU id
                            // saved earlier survives the resync.
                            dr_bar = dt3.Select($"ErpProductID='{item.ErpProductID}' and ErpSizeId={ss.SizeID}").FirstOrDefault();
                            if (dr_bar != null)
                            {
                                substr.EcShopSkuID = dr_bar["EcShopSkuID"].ToString();
                            }
                            else
                            {
                                substr.EcShopSkuID = i.ToString();
                            }
                            substr.ErpProductID = item.ErpProductID;
                            substr.EcShopSkuNo = item.ErpProductNo + "-" + ss.SizeCode + "-" + i;
                            substr.EcShopSkuName = item.ErpProductName + "[" + ss.SizeName + "]";
                            substr.ErpSizeId = ss.SizeID;
                            substr.ErpSizeCode = ss.SizeCode;
                            substr.ErpSizeName = ss.SizeName;
                            substr.ErpColorId = 1;

                            items.Add(substr);
                            i++;
                        }
                        else//尺码多，颜色也存在
                        {
                            // With 2 sizes and 3 colours this yields 6 details numbered 1 to 6,
                            // with colour varying fastest and codes such as "P01-S-RED-1".
                            foreach (var cc in colorList)
                            {
                                substr = new RaldalinProductRelationsDetail();
                                // Here the stored detail must match goods, colour and size
                                // together.
                                dr_bar = dt3.Select($"ErpProductID='{item.ErpProductID}'  and ErpColorId={cc.ColorID} and ErpSizeId={ss.SizeID}").FirstOrDefault();
                                if (dr_bar != null)
                                {
                                    substr.EcShopSkuID = dr_bar["EcShopSkuID"].ToString();
                                }
                                else
                                {
                                    substr.EcShopSkuID = i.ToString();
                                }
                                substr.ErpProductID = item.ErpProductID;
                                substr.EcShopSkuNo = item.ErpProductNo + "-" + ss.SizeCode + "-" + cc.ColorCode + "-" + i;
                                substr.EcShopSkuName = item.ErpProductName + "[" + ss.SizeName + "," + cc.ColorName + "]";
                                substr.ErpSizeId = ss.SizeID;
                                substr.ErpSizeCode = ss.SizeCode;
                                substr.ErpSizeName = ss.SizeName;
                                substr.ErpColorId = cc.ColorID;
                                substr.ErpColorCode = cc.ColorCode;
                                substr.ErpColorName = cc.ColorName;

                                items.Add(substr);
                                i++;
                            }
                        }
                    }
                }
                else
                {
                    // No sizes and no colours skips the goods without setting `item.items` or
                    // looking up barcodes.
                    if (colorList == null || colorList.Count < 1) continue;//尺码没有，颜色多
                    foreach (var cc in colorList)
                    {
                        substr = new RaldalinProductRelationsDetail();
                        // Colour-only details match stored rows by goods and colour id and take
                        // size id 1.
                        dr_bar = dt3.Select($"ErpProductID='{item.ErpProductID}'  and ErpColorId={cc.ColorID}").FirstOrDefault();
                        if (dr_bar != null)
                        {
                            substr.EcShopSkuID = dr_bar["EcShopSkuID"].ToString();
                        }
                        else
                        {
                            substr.EcShopSkuID = i.ToString();
                        }
                        substr.ErpProductID = item.ErpProductID;
                        // Example: colours RED and BLUE give codes "P01-RED-1" and "P01-BLUE-2"
                        // with names "Name[RED]" and "Name[BLUE]".
                        substr.EcShopSkuNo = item.ErpProductNo + "-" + cc.ColorCode + "-" + i;
                        substr.EcShopSkuName = item.ErpProductName + "[" + cc.ColorName + "]";
                        substr.ErpColorId = cc.ColorID;
                        substr.ErpColorCode = cc.ColorCode;
                        substr.ErpColorName = cc.ColorName;
                        substr.ErpSizeId = 1;
                        items.Add(substr);
                        i++;
                    }
                }
                // Each detail's barcode comes from `ptypebar` by goods type, colour id and size
                // id. Details without a matching row keep their existing `barCode`.
                if (dt2 != null && dt2.Rows.Count > 0)
                {
                    foreach (var item2 in items)
                    {
                        var dr = dt2.Select($"PtypeId='{item.ERPType}' and ColorID='{item2.ErpColorId}' and SizeID='{item2.ErpSizeId}'").FirstOrDefault();
                        if (dr != null)
                        {
                            item2.barCode = dr["FullBarCode"].ToString();
                        }
                    }
                }
                item.items = items;
            }
            return list;
        }
        /// <summary>
        /// Lists one row per detail of the shop's relations whose goods are marked `deleted=1` and
        /// have no state-3 failure record, tagged `Reason` "3". `{1}` holds an optional "top n",
        /// where 0 means no limit.
        /// </summary>
        public override List<RaldalinProductRelations> GetDeleteProduct(IDataBase db, int shopID, int top = 0)
        {
            List<RaldalinProductRelations> list = new List<RaldalinProductRelations>();
            string sql = @"select {1}  qp.ErpProductID,qp.EcShopProductID,qpr.EcShopSkuID,'3' as Reason
            from RaldalinProductRelationsDetail qpr 
            LEFT JOIN RaldalinProductRelations qp on qpr.erpproductid=qp.ErpProductID and qpr.shopid=qp.shopID 
            LEFT JOIN ptype p on qp.ErpProductID=p.rec and qp.shopID={0} and p.deleted=1
            left join raldalinProductFail qpf on qpf.ErpProductID=qp.ErpproductID and qpf.shopID={0} and qpf.state=3
            where p.rec is not NULL and qpf.ErpProductID is null and qp.shopID={0}";
            string topSql = "";
            if (top != 0)
            {
                topSql = "top " + top;
            }
            list = db.GetEntityList<RaldalinProductRelations>(string.Format(sql, shopID, topSql));
            return list;
        }

        /// <summary>
        /// Maps configured price type numbers to `PtypePrice` type ids. Key 0 is the fallback in
        /// `GetUpdateProduct`, and keys 1 and 2 have no entry. The dictionary is built on first
        /// access and the same instance is returned afterwards.
        /// </summary>
        public Dictionary<int, string> PriceTypeTest
        {
            get
            {
                if (_priceTypeTest == null)
                {
                    _priceTypeTest = new Dictionary<int, string>
                    {
                        {0,"LSSJ1"},{3,"YSSJ1"},{4,"YSSJ2"},{5,"YSSJ3"},
                        {6,"YSSJ4"},{7,"YSSJ5"},{8,"YSSJ6"}
                    };
                }
                return _priceTypeTest;
            }
        }

        /// <summary>
        /// Returns the same cached dictionary the property holds, so changes to it are seen by
        /// later `GetUpdateProduct` calls on this instance.
        /// </summary>
        public override Dictionary<int,string> GetPriceTypeTest() {
            return this.PriceTypeTest;
        }

        /// <summary>
        /// Returns every size row, with id, name and barcode as code; `erpId` does not filter the
        /// query.
        /// </summary>
        public override List<BaseModel> GetSizeList(IDataBase db, string erpId)
        {
            string sql = @"select SizeId as Id,Name,BarCode as Code from [Size] ";
            var sizeList = db.GetEntityList<BaseModel>(sql);
            return sizeList;
        }
        /// <summary>
        /// Returns every colour row in the same `BaseModel` shape; `erpId` does not filter this
        /// query either.
        /// </summary>
        public override List<BaseModel> GetColorList(IDataBase db, string erpId)
        {
            string sql = @"select ColorId as Id,Name,BarCode as Code from [Color] ";
            var colorList = db.GetEntityList<BaseModel>(sql);
            return colorList;
        }

        #region 商品匹配
        /// <summary>
        /// Finds goods whose code equals the shop SKU code alone, or joined by "-" or "_" with a
        /// size and/or colour barcode in either order. It returns one row per matching
        /// goods/colour/size combination. The inner joins mean goods with no `PtypeColor` or
        /// `PtypeSize` rows never match.
        /// </summary>
        protected virtual List<RaldalinProductRelationsDetail> GetErpProductByEcShopSkuNo(IDataBase db, string ecShopSkuNo, int shopId)
        {
            string sql = @"
                        select 
                        a.Rec as ErpProductID,a.UserCode as ErpProductNo,a.FullName as ErpProductName,
                        c1.BarCode as ErpColorCode,c1.ColorID as ErpColorId,c1.Name as ErpColorName,
                        s1.BarCode as ErpSizeCode,s1.SizeId as ErpSizeId,s1.Name as ErpSizeName,
                        a.SizeIdList as ErpSizeIds,a.ColorIdList as ErpColorIds
                        from ptype a
                        inner join PtypeColor c on a.TypeID=c.PtypeId
                        left join  Color c1 on c.ColorId=c1.ColorID
                        inner join PtypeSize s on a.TypeID=s.PtypeId 
                        left join  size s1 on s.SizeID=s1.SizeId
                        where  a.SonCount=0
                        and 
                        (
                        a.UserCode=@usercode
                        or a.UserCode+'-'+ISNULL(s1.BarCode,'')=@usercode
                        or a.UserCode+'_'+ISNULL(s1.BarCode,'')=@usercode

                        or a.UserCode+'-'+ISNULL(c1.BarCode,'')=@usercode
                        or a.UserCode+'_'+ISNULL(c1.BarCode,'')=@usercode

                        or a.UserCode+'-'+ISNULL(s1.BarCode,'')+'-'+ISNULL(c1.BarCode,'')=@usercode
                        or a.UserCode+'_'+ISNULL(s1.BarCode,'')+'_'+ISNULL(c1.BarCode,'')=@usercode

                        or a.UserCode+'-'+ISNULL(c1.BarCode,'')+'-'+ISNULL(s1.BarCode,'')=@usercode
                        or a.UserCode+'_'+ISNULL(c1.BarCode,'')+'_'+ISNULL(s1.BarCode,'')=@usercode
                        )";

            //淘宝SKU编码中带规格和颜色，把其角度掉，否则影响默认库存扣减和sku信息查询
            var skuNoparts = new List<string>();
            // A code with more than three parts is cut to its first three, e.g. "A01-S-RED-X"
            // becomes "A01-S-RED", so it fits the forms tested in the SQL. "-" wins when both
            // separators appear, and codes with three or fewer parts pass unchanged.
            string split = "-";
            if (ecShopSkuNo.Contains("-"))
            {
                skuNoparts = ecShopSkuNo.Split('-').ToList();
            }
            else if (ecShopSkuNo.Contains("_"))
            {
                split = "_";
                skuNoparts = ecShopSkuNo.Split('_').ToList();
            }
            if (skuNoparts.Count > 3)
            {
                ecShopSkuNo = skuNoparts[0] + split + skuNoparts[1] + split + skuNoparts[2];
            }
            // The trimmed code is bound as `@usercode`, which every branch of the OR compares
            // against.
            db.AddInParam("usercode", ecShopSkuNo);
            return db.GetEntityList<RaldalinProductRelationsDetail>(sql);
        }

        /// <summary>
        /// Accepts only an unambiguous match. More than one row or no row sets a message and
        /// returns null; otherwise the single row is wrapped as a relation whose one detail is that
        /// row.
        /// </summary>
        protected override RaldalinProductRelations MatchProduct(IDataBase db, int shopId, ShopProductInfoDto skuInfo, out string message)
        {
            message = "";
            List<RaldalinProductRelationsDetail> items = GetErpProductByEcShopSkuNo(db, skuInfo.EcShopSkuNo, shopId);
            // A bare goods code that matches a goods row with two colours returns two rows and is
            // rejected as ambiguous.
            if (items.Count > 1)
            {
                message = "商品规格/编号对应多个ERP商品";
                return null;
            }
            if (items == null || items.Count == 0)
            {
                message = "没有对应的ERP商品";
                return null;
            }

            var item = items[0];
            return new RaldalinProductRelations()
            {
                ErpProductID = item.ErpProductID,
                ErpProductNo = item.ErpProductNo,
                ErpProductName = item.ErpProductName,
                ErpColorIds = item.ErpColorIds,
                ErpSizeIds = item.ErpSizeIds,
                items = new List<RaldalinProductRelationsDetail> { item }
            };
        }

        /// <summary>
        /// Builds a relation with one detail from the shop SKU and the matched ERP row, mapping
        /// colour and size id 0 to 1. It then stores both through `SetMoreSpecProduct` with a
        /// config that carries only the shop id. `erpSkuInfo.items` needs at least one entry, which
        /// `MatchProduct` supplies.
        /// </summary>
        protected override bool SetMatchProductResult(IDataBase db, RaldalinDal raldalinDal, int shopId, ShopProductInfoDto ecSkuInfo, RaldalinProductRelations erpSkuInfo)
        {
            var product = new RaldalinProductRelations
            {
                ErpProductID = erpSkuInfo.ErpProductID,
                ErpProductNo = erpSkuInfo.ErpProductNo,
                ErpProductName = erpSkuInfo.ErpProductName,
                EcShopProductID = ecSkuInfo.EcShopProductID,
                EcShopSkuID = ecSkuInfo.EcShopSkuID,
                EcShopSkuNo = ecSkuInfo.EcShopSkuNo,
                EcShopSkuName = ecSkuInfo.EcShopSkuName,
                EcShopSpecification = ecSkuInfo.EcShopSpecification,
                OwnerID = ecSkuInfo.OwnerID.ToInt32IfNull(0),
                OwnerNo = ecSkuInfo.OwnerNo,
                OwnerName = ecSkuInfo.OwnerName,
                shopID = shopId
            };
            var detail = new RaldalinProductRelationsDetail
            {
                ErpProductID = product.ErpProductID,
                ErpProductNo = product.ErpProductNo,
                ErpProductName = product.ErpProductName,
                ErpColorId = erpSkuInfo.items[0].ErpColorId == 0 ? 1 : erpSkuInfo.items[0].ErpColorId,
                ErpColorCode = erpSkuInfo.items[0].ErpColorCode,
                ErpColorName = erpSkuInfo.items[0].ErpColorName,
                ErpSizeId = erpSkuInfo.items[0].ErpSizeId == 0 ? 1 : erpSkuInfo.items[0].ErpSizeId,
                ErpSizeCode = erpSkuInfo.items[0].ErpSizeCode,
                ErpSizeName = erpSkuInfo.items[0].ErpSizeName,
                EcShopProductID = ecSkuInfo.EcShopProductID,
                EcShopSkuID = ecSkuInfo.EcShopSkuID,
                EcShopSkuName = product.EcShopSkuName,
                EcShopSkuNo = product.EcShopSkuNo,
                OwnerID = product.OwnerID,
                OwnerNo = product.OwnerNo,
                OwnerName = product.OwnerName,
                CreateTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"),
                shopID = product.shopID
            };
            product.items = new List<RaldalinProductRelationsDetail> { detail };
            return raldalinDal.SetMoreSpecProduct(db, product, new RaldalinConfig { shopID = shopId });
        }

        /// <summary>
        /// SKUs returned by `GetMutiNoOperationSku` are counted as successes and removed by
        /// `EcShopSkuID`, so only the rest go on to matching.
        /// </summary>
        protected override List<ShopProductInfoDto> filterExistsSkuRelation(IDataBase db, RaldalinDal raldalinDal, int shopId, List<ShopProductInfoDto> shopSkus, out int successNum)
        {
            successNum = 0;
            //去掉已匹配的记录
            var queryResultList = raldalinDal.GetMutiNoOperationSku(db, shopSkus, shopId);
            successNum += queryResultList.Count;
            // Each remaining SKU is checked against the id list of the query result, so the work
            // grows with the size of both lists.
            shopSkus = shopSkus.Where(item => !queryResultList.Select(y => y.EcShopSkuID).Contains(item.EcShopSkuID)).ToList();

            return shopSkus;
        }
        #endregion

        #region 库存处理通用sql
        /// <summary>
        /// Returns the `ptype` rows for a ready-made `IN` list of type ids, preceded by aliased
        /// columns. `unitId` is always 0, and `bigUnitId1` is '1' when `Unit2` is non-empty and '0'
        /// when it is empty.
        /// </summary>
        public override DataTable GetProductUnitByPtypeId(IDataBase db, string ptypeid)
        {
            string sql = "select TypeId as PTypeId,UserCode as PUserCode,fullName as PFullName,0 as unitId,case Unit2 when '' then '0' else '1' end as bigUnitId1,* from ptype where TypeId in (" + ptypeid + ")";
            return db.GetDataTable(sql);
        }
        //订单：通过商品平台的id获取erp的商品id
        public override List<RaldalinProductRelationsDetail> GetErpProductByEcSkuId(IDataBase db, int shopId, List<string> skuIdList)
        {
            // Starts from an empty parameter set, then adds only the SKU id list parameter used by
            // the `IN` placeholder.
            db.ClearParam();

            // The inner joins return a detail only when its colour id and size id are both
            // registered for the goods in `PtypeColor` and `PtypeSize`.
            string sql = $@"select a.*,p.typeid as ERPType,p.RetailPrice,p.Unit1 as unit,0 as unitId,
            p.Unit2 as bigUnit1,case p.Unit2 when '' then '0' else '1' end  as bigUnitId1,
            p.UnitRate1 as UnitRate1 from RaldalinProductRelationsDetail a 
            inner join ptype p on p.rec=a.ErpProductID 
            inner join PtypeColor c on c.PtypeId=p.TypeID and c.ColorId=a.ErpColorId 
            inner join PtypeSize s on s.PtypeId=p.TypeID  and s.SizeID=a.ErpSizeId
              where a.shopId={shopId} and a.EcShopSkuID in ({RaldalinTableParamHelper.getDefaultInSql()})";
            // Supplies the SKU id list for the placeholder text that `getDefaultInSql` put into
            // the query.
            RaldalinTableParamHelper.addRaldalinParamTable(db, skuIdList);
            DataTable dt = db.GetDataTable(sql);
            // A null table gives null, while an empty table gives whatever `ToEntitiyList` returns
            // for no rows.
            if (dt == null)
            {
                return null;
            }
            else
            {
                return dt.ToEntitiyList<RaldalinProductRelationsDetail>();
            }
        }

        public virtual List<RaldalinProductRelationsDetail> GetErpProductByEcSkuId(IDataBase db, int shopId, List<string> skuIdList, string skuOwnerID)
        {
            db.ClearParam();
            string sql = $@"select a.*,p.typeid as ERPType,p.RetailPrice,p.Unit1 as unit,0 as unitId,
            p.Unit2 as bigUnit1,case p.Unit2 when '' then '0' else '1' end  as bigUnitId1,
            p.UnitRate1 as UnitRate1,p.CostMode,p.RetailPrice from RaldalinProductRelationsDetail a 
            inner join ptype p on p.rec=a.ErpProductID 
            inner join PtypeColor c on c.PtypeId=p.TypeID and c.ColorId=a.ErpColorId 
            inner join PtypeSize s on s.PtypeId=p.TypeID  and s.SizeID=a.ErpSizeId
              where a.shopId={shopId} and OwnerID=@OwnerID and a.EcShopSkuID in ({RaldalinTableParamHelper.getDefaultInSql()})";
            db.AddInParam("OwnerID", skuOwnerID);
            RaldalinTableParamHelper.addRaldalinParamTable(db, skuIdList);
            DataTable dt = db.GetDataTable(sql);
            if (dt == null)
            {
                return null;
            }
            else
            {
                return dt.ToEntitiyList<RaldalinProductRelationsDetail>();
            }
        }
        #endregion

        /// <summary>
        /// Sends one batch off-sale request (state 0) for all listed items, so success or failure
        /// applies to the whole batch. On success every item counts as a success; on failure every
        /// item becomes an error entry with the same message. An empty or null list returns an
        /// empty result without a request.
        /// </summary>
        public override ProductMatchResult ShelvedProducts(RaldalinConfig raldalinConfig, List<ShopProductInfoDto> list)
        {
            ProductMatchResult productMatchResult = new ProductMatchResult();
            if (list == null || list.Count == 0)
            {
                return productMatchResult;
            }
            // SKU ids are sent joined by commas, e.g. "101,102". For the shop type tested next,
            // product ids are sent instead.
            string CombineStr = list.Select(i => i.EcShopSkuID).ToJoinString(',');

            if (raldalinConfig.ecshopType == (int)global::RALDALIN.Client.Model.Enum.EnumShopType.企迈 )
            {
                CombineStr = list.Select(i => i.EcShopProductID).ToJoinString(',');
            }

            int successNum = 0;
            int errorNum = 0;
            List<ShopProductViewModelResult> errorList = new List<ShopProductViewModelResult>();
            // 批量下架商城商品
            var delistingRes = ProductSkuShelved(raldalinConfig, CombineStr, 0);
            // Failure means no response, or a result whose state is not "1". The message is taken
            // from the response first, then from its result, then a fixed text.
            if (delistingRes == null || delistingRes.result?.state != "1")
            {
                errorNum = list.Count;
                list.ForEach(i =>
                {
                    // Each error entry is copied from the input item, so it keeps the item's own
                    // fields next to the shared message.
                    var errInfo = i.Copy<ShopProductViewModelResult>();
                    errInfo.Message = delistingRes?.message ?? delistingRes?.result?.message ?? "批量下架商城商品失败";
                    errorList.Add(errInfo);
                });
            }
            else
            {
                successNum = list.Count;
            }
            productMatchResult.SuccessNum = successNum;
            productMatchResult.ErrorList = errorList;
            productMatchResult.FailNum = errorNum;
            return productMatchResult;
        }
    }
}
