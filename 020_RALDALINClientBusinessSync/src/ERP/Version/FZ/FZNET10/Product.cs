/*
 * Reads ERP product rows from ptype together with their per-shop link rows in
 * RaldalinProductRelations and RaldalinProductRelationsDetail, and turns them into
 * RaldalinProductRelations lists for paged screens, for change detection and for custom-field
 * sync. Most methods build their SQL in steps on the shared IDataBase object (AddSelect,
 * AddFilter, AddInParam, PageSize, ColumnNames) and then call GetResultToTable, so every setup
 * call must happen before that execute call. Page totals go back to the caller through out
 * parameters or are written onto the QueryPageParam that was passed in. GetUpdateProduct expands
 * each changed product into one detail per size and color, reusing stored detail IDs and
 * EcShopSkuID values where they exist. The custom-field methods list AssistType entries as "fz"
 * keys and later turn a configured key list back into per-product attribute columns.
 */
using RALDALIN.Client.Business.Sync.RALDALIN;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.CustomField;
using RALDALIN.Client.Model.QueryParam;
using RALDALIN.SDK;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Text;
namespace RALDALIN.Client.Business.Sync.ERP.Version.FZ.FZNET10
{
    /// <summary>
    /// Inherits from FZNET97.Product and overrides the relation, change-detection and custom-field
    /// queries below.
    /// </summary>
    public  class Product:FZNET97.Product
    {
        /// <summary>
        ///      获取已对接的列表
        /// </summary>
        /// <param name="db"></param>
        /// <param name="EcShopSkuNo"></param>
        /// <param name="shopID"></param>
        /// <param name="pageCurrent"></param>
        /// <param name="pageSize"></param>
        /// <param name="rowCount"></param>
        /// <returns></returns>
        public override List<RaldalinProductRelations> GetRaldalinProductRelations(IDataBase db, string EcShopSkuNo, string RelationsType, int shopID, int pageCurrent, int pageSize, out int rowCount)
        {
            // The keys come from nameof, so they are exactly "EcShopSkuNo" and "RelationsType",
            // and the where builder in the QueryPageParam overload receives those strings.
            Dictionary<string, string> dicWhere = new Dictionary<string, string>();
            dicWhere.Add(nameof(EcShopSkuNo), EcShopSkuNo);
            dicWhere.Add(nameof(RelationsType), RelationsType);

            // The flat arguments are wrapped so the QueryPageParam overload does the work; that
            // overload writes rowCount and pageCount back onto this same object.
            QueryPageParam query = new QueryPageParam()
            {
                shopId = shopID,
                pageIndex = pageCurrent,
                pageSize = pageSize,
                dicWhere = dicWhere,
            };
            var list = GetRaldalinProductRelations(db, query);

            // This must be read after the call, because the overload is what sets query.rowCount.
            rowCount = query.rowCount;

            return list;
        }

        public override List<RaldalinProductRelations> GetRaldalinProductRelations(IDataBase db, QueryPageParam query)
        {
            // The returned fragment is appended directly after p.typeflag=0 in the SQL below, so
            // it has to be empty or begin with a connective such as " and".
            string whereTxt = GetProductWhereByDicWhere(db, query.dicWhere);

            // ptype drives the query and the relation table is LEFT JOINed with the shop filter in
            // the ON clause, so every qualifying ERP product appears whether or not it is linked;
            // unlinked products come back with null qp columns. IsEcDelete is a count of detail
            // rows for the product whose IsEcDelete flag is above zero.
            string lastSql = $@"select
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
                                (SELECT COUNT(0) FROM RaldalinProductRelationsDetail qq WHERE qq.ErpProductID=qp.ErpProductID AND qq.IsEcDelete>0) as IsEcDelete
                            from ptype p 
                            LEFT JOIN RaldalinProductRelations qp on p.rec=qp.ErpProductID and qp.shopID={query.shopId}
                            where deleted=0 and sonnum=0 and p.typeid!='00000' and p.typeflag=0 {whereTxt}";
            // The whole select is wrapped as derived table y so the outer paging query can refer
            // to the aliased column names, such as ErpProductID, instead of the p./qp.
            // expressions.
            db.AddSelect("(" + lastSql + ")y", "y.ErpProductID");
            db.PageSize = query.pageSize;
            // Only the requested page is returned. The total row and page counts are copied onto
            // query so the caller can read them.
            DataTable dt = db.GetResultToTable(query.pageIndex, out int rowCount, out int pageCount);
            query.rowCount = rowCount;
            query.pageCount = pageCount;
            var pList = dt.ToEntitiyList<RaldalinProductRelations>();
            // When the page is null or empty, detail loading is skipped and pList is returned as
            // it is.
            if (pList != null && pList.Any())
            {
                // Builds a single comma-separated id list so the details for the whole page are
                // loaded in one GetItems call. For example, ids 5 and 9 give "5,9," and TrimEnd
                // turns that into "5,9".
                string productIds = "";
                for (int i = 0; i < pList.Count; i++)
                {
                    productIds += pList[i].ErpProductID + ",";
                }
                List<RaldalinProductRelationsDetail> list = GetItems(db, productIds.TrimEnd(','), query.shopId);
                for (int i = 0; i < pList.Count; i++)
                {
                    // Details are matched to their product in memory by ErpProductID.
                    // HasNotEqualsECChildSPUId counts the matched details whose
                    // HasNotEqualsECMianSPUId is above zero; for example, three details with two
                    // flagged gives 2.
                    pList[i].items = list.FindAll(x => x.ErpProductID == pList[i].ErpProductID);
                    if (pList[i].items != null)
                        pList[i].HasNotEqualsECChildSPUId = pList[i].items.FindAll(x => x.HasNotEqualsECMianSPUId > 0).Count;
                }
            }
            return pList;
        }

        public override List<RaldalinProductRelations> GetRaldalinProductRelations(IDataBase db, string ecShopSkuNo, int shopId)
        {
            // This overload is not paged by the caller: it always fetches page 1 with a fixed page
            // size of 10.
            int pageCount = 1;
            int pageCurrent = 1;
            db.PageSize = 10;
            // Same join and row conditions as the paged overload, but set up piece by piece on db
            // instead of as one inline SQL string.
            db.AddSelect($"ptype p LEFT JOIN RaldalinProductRelations qp on p.rec=qp.ErpProductID and qp.shopID={shopId}", "p.rec");
            db.AddFilter("deleted=0");
            db.AddFilter("sonnum=0");
            db.AddFilter("p.typeid!='00000'");
            db.AddFilter("p.typeflag=0");
            db.ColumnNames = @"qp.ID,qp.EcShopProductID,qp.EcShopSkuID,qp.EcShopSkuNo,qp.EcShopSkuName,qp.EcShopSpecification,p.rec as ErpProductID,
                        p.usercode as ErpProductNo,p.fullname as ErpProductName,p.colorIdList as ErpColorIds, p.sizeIdList as ErpSizeIds,
                        qp.CreateTime,qp.OwnerName,qp.OwnerNo,qp.OwnerID ";
            // With a null or empty search term no match filter is added, so this simply returns
            // the first 10 qualifying products.
            if (!string.IsNullOrEmpty(ecShopSkuNo))
            {
                db.AddInParam("EcShopSkuNo", ecShopSkuNo);
                // The one bound value must equal one of four columns: the ERP code, the ERP name,
                // the linked platform SKU code or the linked platform SKU name.
                db.AddFilter("(p.usercode = @EcShopSkuNo or p.fullname = @EcShopSkuNo or qp.EcShopSkuNo = @EcShopSkuNo or qp.EcShopSkuName = @EcShopSkuNo)");
            }

            DataTable dt = db.GetResultToTable(pageCurrent, out pageCount, out int rowCount);
            List<RaldalinProductRelations> list = dt.ToEntitiyList<RaldalinProductRelations>();
            string productIds = "";
            for (int i = 0, ic = list.Count; i < ic; i++)
            {
                productIds += list[i].ErpProductID + ",";
            }

            // Details for all returned products are loaded together, the same way as in the paged
            // overload. Unlike that overload, no HasNotEqualsECChildSPUId count is set here.
            List<RaldalinProductRelationsDetail> items = GetItems(db, productIds.TrimEnd(','), shopId);
            for (int i = 0, ic = list.Count; i < ic; i++)
            {
                list[i].items = items.FindAll(x => x.ErpProductID == list[i].ErpProductID);
            }
            return list;
        }

        /// <summary>
        /// 系统SKU中可选的平台SKU
        /// sonnum=0表示SKU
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
            List<RaldalinProductRelations> list = new List<RaldalinProductRelations>();
      
            // The page size is set on db before the query is built, and GetResultToTable uses it.
            db.PageSize = pageSize;
            // Starts from RaldalinProductRelations, so only products that already have a link row
            // are listed. The "p.rec is not null" filter drops links whose product row no longer
            // matches.
            db.AddSelect($"RaldalinProductRelations qp LEFT JOIN ptype p on p.rec=qp.ErpProductID and qp.shopID={shopID}", "qp.ErpProductID");
            db.AddFilter("p.rec is not null");
            // Only rows with typeflag 0 are kept, matching the other product queries in this
            // class.
            db.AddFilter("p.typeflag=0");
            db.ColumnNames = "p.rec as ErpProductID,p.usercode as ErpProductNo,p.fullname as ErpProductName ";
            // The caller's ERP code and name search values are turned into conditions on
            // p.usercode and p.fullname.
            db.AddWhereByTextBox("p.usercode", ErpProductNo);
            db.AddWhereByTextBox("p.fullname", ErpProductName);
            // rowCount is passed straight through to the caller's out parameter.
            DataTable dt = db.GetResultToTable(pageCurrent, out rowCount, out int pageCount);
            var pList = dt.ToEntitiyList<RaldalinProductRelations>();
            return pList;
        }

        /// <summary>
        /// Lists products that need a sync action, as one union of branches. Each branch tags its
        /// rows with a numeric Reason: 1 new, 2 changed, 3 deleted, 4 duplicate code, 6/7/8 failed
        /// add/update/delete. No branch produces Reason 5.
        /// </summary>
        public override List<RaldalinProductRelations> GetProductCanNot(IDataBase db, RaldalinConfig raldalinConfig, string ErpProductNo, string ErpProductName, string ReasonType, int shopID, int pageCurrent, int pageSize, out int rowCount)
        {
            List<RaldalinProductRelations> list = new List<RaldalinProductRelations>();
            db.PageSize = pageSize;
            var priceField = PriceTypeTest[raldalinConfig.PriceType];
            //查找未对接的商品信息
            int pageCount = 0;
            // Excludes a product when another non-deleted row with sonnum=0 has the same usercode
            // but a different typeid. Duplicate codes are reported by the Reason 4 branch instead.
            string notExists = " and not EXISTS( select usercode  from ptype p1 where p1.deleted=0 and p1.sonnum=0 and p1.usercode=p.usercode and p1.typeid!=p.typeid )";
            // Excludes a product whose detail rows in this shop point to a different
            // EcShopProductID than its relation row. It refers to the qp alias, so it can only be
            // appended to a branch that joins RaldalinProductRelations as qp, which is the 修改
            // branch.
            string notExistsRaldalinRelations = $@" and not EXISTS( select Id  from RaldalinProductRelationsDetail raldalin1 where raldalin1.ErpProductID=p.rec and raldalin1.EcShopProductID!=qp.EcShopProductID and raldalin1.shopId={shopID}) ";

            #region 获取未对接信息
            // Reason 1 lists active, unlinked products with no state-1 failure. Reason 2 lists
            // linked products whose code, name, barcode, color list or size list differs from the
            // stored link and that have no state-2 failure. Reason 3 lists links whose ptype row
            // has deleted=1. Reason 4 gives one row per duplicated code, taking the rec and name
            // from an unordered top 1. Reasons 6 to 8 list the failure records with their stored
            // message.
            db.AddSelect($@"
                            (--新增
                            select p.rec as ErpProductID,p.usercode as ErpProductNo,p.fullname as ErpProductName,1 as Reason,'新增' as message
                            from ptype p LEFT JOIN RaldalinProductRelations qp on qp.ErpProductID=p.rec and qp.shopID={shopID}
                            left join RaldalinProductFail qpf on qpf.ErpProductID=p.rec and qpf.shopID={shopID} and qpf.state=1
                            where p.deleted=0 and p.sonnum=0 and p.stop=0 and qp.ErpProductID is NULL  and qpf.ErpProductID is null and p.typeflag=0
                            {notExists}
                            union ALL--修改
                            select p.rec as ErpProductID,p.usercode as ErpProductNo,p.fullname as ErpProductName,2 as Reason,'修改' as message
                            from ptype p LEFT JOIN RaldalinProductRelations qp on qp.ErpProductID=p.rec and qp.shopID={shopID}
                            left join RaldalinProductFail qpf on qpf.ErpProductID=p.rec and qpf.shopID={shopID} and qpf.state=2
                             
                            where p.deleted=0 and p.sonnum=0 and p.stop=0 and qp.ErpProductID is not NULL and qpf.ErpProductID is null and p.typeflag=0
                            and (p.UserCode!=qp.ErpProductNo or p.FullName!=qp.ErpProductName or p.barCode!=isnull(qp.barCode,'') 
                            or p.coloridList!=qp.ErpColorIds or p.sizeidList!=qp.ErpSizeIds)
                            {notExists}
                            {notExistsRaldalinRelations}
                            union all--删除
                            select qp.ErpProductID,qp.ErpProductNo,qp.ErpProductName,3 as Reason,'删除' as message
                            from RaldalinProductRelations qp LEFT JOIN ptype p on qp.ErpProductID=p.rec and qp.shopID={shopID} and p.deleted=1
                            left join raldalinProductFail qpf on qpf.ErpProductID=qp.ErpproductID and qpf.shopID={shopID} and qpf.state=3
                            where p.rec is not NULL and qpf.ErpProductID is null and qp.shopID={shopID}
                            UNION all--编号重复
                            select (select top 1 p1.rec from ptype p1 where p1.UserCode=p.UserCode) as ErpProductID,
                            p.UserCode as ErpProductNo,
                            (select top 1 p1.fullname from ptype p1 where p1.UserCode=p.UserCode) as ErpProductName,
                            4 as Reason,'编号重复' as message
                             from ptype p 
                            where p.deleted=0 and p.sonnum=0 and p.stop=0 GROUP BY p.UserCode HAVING count(1)>1

                            union all --新增失败
                            select p.rec as ErpProductID,p.UserCode as ErpProductNo, p.FullName as ErpProductName,6 as Reason ,qpf.message 
                            from RaldalinProductFail qpf
                            LEFT JOIN ptype p on p.rec=qpf.ErpProductID 
                            where qpf.ShopID={shopID} and qpf.state=1
                            union all --修改失败
                            select p.rec as ErpProductID,p.UserCode as ErpProductNo, p.FullName as ErpProductName,7 as Reason ,qpf.message 
                            from RaldalinProductFail qpf
                            LEFT JOIN ptype p on p.rec=qpf.ErpProductID 
                            where qpf.ShopID={shopID} and qpf.state=2
                            union all --删除失败
                            select qp.ErpProductID,qp.ErpProductNo,qp.ErpProductName,8 as Reason ,qpf.message 
                            from RaldalinProductFail qpf
                            LEFT JOIN RaldalinProductRelations qp on qp.ErpProductID=qpf.ErpProductID and qp.shopID={shopID}
                            where qpf.ShopID={shopID} and qpf.state=3) y", "y.ErpProductID");
            #endregion
            // ReasonType limits the union to the rows whose Reason value it names. The two text
            // boxes then filter on the outer aliases ErpProductNo and ErpProductName.
            db.AddInWhere("y.Reason", ReasonType);
            db.AddWhereByTextBox("y.ErpProductNo", ErpProductNo);
            db.AddWhereByTextBox("y.ErpProductName", ErpProductName);
            DataTable dt = db.GetResultToTable(pageCurrent, out rowCount, out pageCount);
            var pList = dt.ToEntitiyList<RaldalinProductRelations>();
            return pList;
        }

        /// <summary>
        /// 可获取的新增商品列表
        /// </summary>
        /// <param name="db"></param>
        /// <param name="shopID"></param>
        /// <returns></returns>
        public override List<RaldalinProductRelations> GetAddProduct(IDataBase db, RaldalinConfig raldalinConfig, int shopID, int top = 0)
        {
            // Drops a product when another active, non-deleted row with sonnum=0 shares its
            // usercode. This compares rec, whereas GetProductCanNot compares typeid.
            string filterWhereSql = " and NOT EXISTS(select usercode from ptype p1 where p1.deleted=0 and p1.sonnum=0 and p1.stop=0 and p1.usercode=p.usercode and p1.rec<>p.rec)";
       
            // A top below 1 falls back to 1000 rows. For example, top 0 gives 1000 and top 50
            // gives 50.
            int recordCount = top < 1 ? 1000 : top;
            ProductFZHelper fzHelper = new ProductFZHelper();
            // The helper is always asked for page 1, and only its list is returned; its paging
            // information is discarded.
            return fzHelper.GetAddProduct(db,raldalinConfig,1, recordCount, filterWhereSql).list;
        }

        public override List<RaldalinProductRelations> GetUpdateProduct(IDataBase db, RaldalinConfig raldalinConfig, int shopID, int top = 0)
        {
            

            // These are the same two exclusions the 修改 branch of GetProductCanNot uses: shared
            // codes across typeids, and details tied to a different platform product. shopID is
            // already interpolated here, so no braces remain for the later string.Format.
            string filterWhereSql = $@" 
                                and not EXISTS( select usercode  from ptype p1 where p1.deleted=0 and p1.sonnum=0 and p1.usercode=p.usercode and p1.typeid!=p.typeid ) 
                                and not EXISTS( select Id  from RaldalinProductRelationsDetail raldalin1 
                                    where raldalin1.ErpProductID=p.rec and raldalin1.EcShopProductID!=qp.EcShopProductID and raldalin1.shopId={shopID}) 
                                ";

            List<RaldalinProductRelations> list = new List<RaldalinProductRelations>();
            // Format slots: {0} is the shop id, {1} is "top N" or empty, {2} is the price type id
            // and {3} is the market price type id. Because the filter text is concatenated before
            // string.Format runs, any literal brace added to either part would break the format
            // call.
            string sql = @"
            select {1}  qp.EcShopProductID,qp.EcShopSkuID,p.rec as ErpProductID,p.usercode as ErpProductNo,p.fullname as ErpProductName,p.barCode as barCode,
            isnull((select price from PtypePrice pp where pp.Ptypeid=p.typeid and PriceTypeid='{2}'),0) as Price,
            -1.00 as CostPrice,
            isnull((select price from PtypePrice pp where pp.Ptypeid=p.typeid and PriceTypeid='{3}'),0) as mktPrice,
            p.unit1 as unit,p.unit2 as BigUnit1,p.UnitRate1 as UnitRate1,
            p.colorIdList as ErpColorIds, p.sizeIdList as ErpSizeIds,'2' as Reason
            from ptype p
            LEFT JOIN RaldalinProductRelations qp on qp.ErpProductID=p.rec and qp.shopID={0}
            where p.deleted=0 and p.sonnum=0 and  qp.ErpProductID=p.rec 
            and (p.UserCode!=qp.ErpProductNo or p.FullName!=qp.ErpProductName or p.barCode!=isnull(qp.barCode,'') 
            or p.coloridList!=qp.ErpColorIds or p.sizeidList!=qp.ErpSizeIds)
             and NOT EXISTS(select ID from RaldalinProductFail qpf where qpf.ErpProductID=p.rec and qpf.shopID={0} and qpf.state=2)
            and p.typeflag=0 " + filterWhereSql;

            // A top of 0 leaves out the TOP clause entirely, so every changed product is returned.
            // GetAddProduct handles 0 differently, turning it into 1000.
            string top2 = "";
            if (top != 0)
            {
                top2 = "top " + top;
            }

            list = db.GetEntityList<RaldalinProductRelations>(string.Format(sql, shopID, top2, PriceTypeTest[raldalinConfig.PriceType], PriceTypeTest[raldalinConfig.MktPriceType]));
            // A null or empty result is returned as it is, with no detail expansion.
            if (list == null || list.Count < 1) return list;

            // Looks up the stored detail row for one product, color, size and shop combination.
            // Its ID and EcShopSkuID are reused, so an existing platform SKU keeps its identity.
            string sqlDal = @"select * from RaldalinProductRelationsDetail where erpProductID={0} and 
                                        erpColorID={1} and erpSizeID={2} and shopID={3}";
            foreach (RaldalinProductRelations item in list)
            {
                List<RaldalinProductRelationsDetail> items = new List<RaldalinProductRelationsDetail>();

                // When the color and size lists are both "1" or both "0", the product has a single
                // SKU. One detail is built with size and color id 1, and it takes the ID and
                // EcShopSkuID of the stored detail if one is found, otherwise ID 0 and a null
                // EcShopSkuID.
                if ((item.ErpSizeIds == "1" && item.ErpColorIds == "1") || (item.ErpSizeIds == "0" && item.ErpColorIds == "0"))
                {
                    string sqldals = string.Format(sqlDal, item.ErpProductID, item.ErpColorIds, item.ErpSizeIds, shopID);
                    var model = db.GetEntity<RaldalinProductRelationsDetail>(sqldals);
                    var newItem = new RaldalinProductRelationsDetail()
                    {
                        ID = model?.ID ?? 0,
                        ErpProductID = item.ErpProductID,
                        EcShopSkuID = model?.EcShopSkuID,
                        EcShopSkuNo = item.ErpProductNo,
                        EcShopSkuName = item.ErpProductName,
                        ErpSizeId = 1,
                        ErpSizeCode = "",
                        ErpSizeName = "",
                        ErpColorId = 1,
                        ErpColorCode = "",
                        ErpColorName = "",
                    };
                    items.Add(newItem);
                }

                // Single-SKU products are finished at this point and skip the size/color expansion
                // below.
                if ((item.ErpSizeIds == "1" && item.ErpColorIds == "1") || (item.ErpSizeIds == "0" && item.ErpColorIds == "0"))
                {
                    item.items = items;
                    continue;
                }

                var colorList = new List<Color>();
                var sizeList = new List<Size>();
                string sizeSql = @"select SizeID,barcode as SizeCode,name as SizeName from size where sizeid in ({0})";
                string colorSql = @"select ColorID,barcode as ColorCode,name as ColorName from Color where ColorID in ({0})";
                // "1" and "0" are treated as having no list, so no lookup runs. Any other value is
                // cleaned by ToIdList first; for example, "3,5" loads sizes 3 and 5.
                if (item.ErpSizeIds != "1" && item.ErpSizeIds != "0")
                    sizeList = db.GetEntityList<Size>(string.Format(sizeSql, ToIdList(item.ErpSizeIds)));
                if (item.ErpColorIds != "1" && item.ErpColorIds != "0")
                    colorList = db.GetEntityList<Color>(string.Format(colorSql, ToIdList(item.ErpColorIds)));

                RaldalinProductRelationsDetail data = new RaldalinProductRelationsDetail();
                // newskuId numbers the generated details of one product, starting at 1. It is the
                // fallback EcShopSkuID when no stored detail exists, and the suffix of
                // EcShopSkuNo. For example, 2 sizes by 3 colors are numbered 1 to 6, size by size.
                int newskuId = 1;//SKU新编码
                if (sizeList != null && sizeList.Count > 0)
                {
                    foreach (Size size in sizeList)
                    {
                        // Sizes but no colors: one detail per size, whose color id comes from
                        // converting the color list string with 0 as the fallback.
                        if (colorList == null || colorList.Count < 1)
                        {
                            data = new RaldalinProductRelationsDetail();
                            var model = db.GetEntity<RaldalinProductRelationsDetail>(string.Format(sqlDal, item.ErpProductID, item.ErpColorIds.ToInt32IfNull(0), size.SizeID, shopID));
                            if (model != null)
                            {
                                data.EcShopSkuID = model.EcShopSkuID;
                            }
                            else
                            {
                                data.EcShopSkuID = newskuId.ToString();
                            }
                            data.ID = model == null ? 0 : model.ID;
                            data.ErpProductID = item.ErpProductID;
                            // For example, product code A100, size code S and counter 1 give
                            // EcShopSkuNo "A100-S-1" and a name ending in "[S]" (these values are
                            // illustrative).
                            data.EcShopSkuNo = item.ErpProductNo + "-" + size.SizeCode + "-" + newskuId.ToString();
                            data.EcShopSkuName = item.ErpProductName + "[" + size.SizeName + "]";
                            data.ErpColorId = item.ErpColorIds.ToInt32IfNull(0);
                            data.ErpSizeId = size.SizeID;
                            data.ErpSizeCode = size.SizeCode;
                            data.ErpSizeName = size.SizeName;
                            items.Add(data);
                            //切换编号查找
                            newskuId += 1;

                            // Moves on to the next size without entering the color loop.
                            continue;
                        }

                        // With both sizes and colors, every color within each size gets its own
                        // detail. For example, "A100-S-R-2" is size S, color R, second entry.
                        foreach (Color color in colorList)
                        {
                            data = new RaldalinProductRelationsDetail();
                            var sqlStr = string.Format(sqlDal, item.ErpProductID, color.ColorID, size.SizeID, shopID);
                            var model = db.GetEntity<RaldalinProductRelationsDetail>(sqlStr);
                            if (model != null)
                            {
                                data.EcShopSkuID = model.EcShopSkuID;
                            }
                            else
                            {
                                data.EcShopSkuID = newskuId.ToString();
                            }
                            data.ID = model == null ? 0 : model.ID;
                            data.ErpProductID = item.ErpProductID;
                            data.EcShopSkuNo = item.ErpProductNo + "-" + size.SizeCode + "-" + color.ColorCode + "-" + newskuId.ToString();
                            data.EcShopSkuName = item.ErpProductName + "[" + size.SizeName + "," + color.ColorName + "]";
                            data.ErpSizeId = size.SizeID;
                            data.ErpSizeCode = size.SizeCode;
                            data.ErpSizeName = size.SizeName;
                            data.ErpColorId = color.ColorID;
                            data.ErpColorCode = color.ColorCode;
                            data.ErpColorName = color.ColorName;
                            items.Add(data);
                            //切换编号查找
                            newskuId += 1;
                        }

                    }

                    // Once any sizes were found, the color-only branch below is skipped for this
                    // product.
                    item.items = items;
                    continue;
                }

                // With neither sizes nor colors, for example a size list "1" and a color list "0",
                // the product is skipped and item.items is never assigned.
                if (colorList == null || colorList.Count < 1)
                {
                    continue;
                }

                // Colors only: one detail per color, whose size id comes from converting the size
                // list string with 0 as the fallback.
                foreach (Color color in colorList)
                {
                    data = new RaldalinProductRelationsDetail();
                    var sqlstr1 = string.Format(sqlDal, item.ErpProductID, color.ColorID, item.ErpSizeIds.ToInt32IfNull(0), shopID);
                    var model = db.GetEntity<RaldalinProductRelationsDetail>(sqlstr1);
                    if (model != null)
                    {
                        data.EcShopSkuID = model.EcShopSkuID;
                    }
                    else
                    {
                        data.EcShopSkuID = newskuId.ToString();
                    }
                    data.ID = model == null ? 0 : model.ID;
                    data.ErpProductID = item.ErpProductID;
                    data.EcShopSkuNo = item.ErpProductNo + "-" + color.ColorCode + "-" + newskuId.ToString();
                    data.EcShopSkuName = item.ErpProductName + "[" + color.ColorName + "]";
                    data.ErpSizeId = item.ErpSizeIds.ToInt32IfNull(0);
                    data.ErpColorId = color.ColorID;
                    data.ErpColorCode = color.ColorCode;
                    data.ErpColorName = color.ColorName;
                    items.Add(data);
                    //切换编号查找
                    newskuId += 1;
                }

                item.items = items;

            }

            return list;
        }

        /// <summary>
        /// Keeps only the comma-separated parts that parse as integers, trimmed, and rejoins them.
        /// For example, " 3, x,5" becomes "3,5". A null input, or one with nothing parsable, gives
        /// "NULL", so "in (NULL)" matches no rows and the lookup returns an empty list.
        /// </summary>
        private static string ToIdList(string ids)
        {
            var values = (ids ?? "").Split(',')
                .Select(s => int.TryParse(s.Trim(), out int v) ? v.ToString() : null)
                .Where(s => s != null)
                .ToList();
            return values.Count > 0 ? string.Join(",", values) : "NULL";
        }




        #region 自定义字段
        /// <summary>
        /// 获取对应ERP自定义字段
        /// </summary>
        /// <param name="db"></param>
        /// <returns></returns>
        public override List<CustomFieldData> GetCustomFieldData(IDataBase db)
        {
            // Each AssistType row with Utilize=2 becomes a field keyed "fz" plus its TypeID; for
            // example, TypeID 7 becomes "fz7". GetERPCustomFieldList strips the "fz" prefix again
            // to get back the type id.
            string sql = @"SELECT 'fz'+ cast(x.TypeID AS varchar) AS DataField,x.TypeName AS Label 
                                FROM AssistType x
                                WHERE x.Utilize = 2;";
            return db.GetDataTable(sql).ToEntitiyList<CustomFieldData>();
        }

        /// <summary>
        /// 商品自定义日志数据
        /// </summary>
        /// <param name="db"></param>
        /// <param name="query">查询条件集合</param>
        /// <returns></returns>
        public override List<RaldalinProductCustomFieldLog> GetProductCustomFieldLogList(IDataBase db, QueryPageParam query)
        {
            System.Text.StringBuilder sbWhere = new StringBuilder();
            #region 查询条件处理
            // keyword matches the ERP code exactly, or any ERP name that contains it.
            if (query.dicWhere.TryGetValue("keyword", out string keyword) && !string.IsNullOrWhiteSpace(keyword))
            {
                sbWhere.Append(" and (qp.ErpProductNo=@ErpProductNo or qp.ErpProductName like @ErpProductName)");
                db.AddInParam("ErpProductNo", keyword);
                db.AddInParam("ErpProductName", "%" + keyword + "%");
            }
            // selectType "1" keeps products that have a log row and "2" keeps products that have
            // none. Any other value adds no condition.
            if (query.dicWhere.TryGetValue("selectType", out string selectType) && !string.IsNullOrWhiteSpace(selectType))
            {
                switch (selectType)
                {
                    case "1":
                        sbWhere.Append(" and qpcf.Id is not null");
                        break;
                    case "2":
                        sbWhere.Append(" and qpcf.Id is null");
                        break;
                }
            }
            if (query.dicWhere.TryGetValue("parID", out string parID) && !string.IsNullOrWhiteSpace(parID))
            {
                db.AddInParam("parID", parID);
                // A prefix match on the category path, with the length taken from the input. For
                // example, parID "00012" gives left(p.parid,5)=@ParID.
                sbWhere.Append($" and left(p.parid,{parID.Length})=@ParID");
            }
            if (query.dicWhere.TryGetValue("syncState", out string syncState) && !string.IsNullOrWhiteSpace(syncState))
            {
                // A state of 0, including a value that fails to parse, means products with no log
                // row. Any other state must equal the stored SyncState.
                int state = syncState.ToInt32IfNullOrEmpty(0);
                db.AddInParam("syncState", state);
                if (state == 0)
                {
                    sbWhere.Append(" and qpcf.Id is null");
                }
                else
                {
                    sbWhere.Append(" and qpcf.SyncState=@syncState");
                }
            }
            else
            {
                // With no syncState filter, rows whose log has SyncState 2 are hidden, and
                // products without a log stay visible.
                sbWhere.Append(" and (qpcf.Id is null or qpcf.SyncState<>2)");
            }

            // The INNER JOIN to Ptype drops links whose ERP product row no longer exists. The log
            // is LEFT JOINed per product and shop, so its columns can be null.
            string lasSql = string.Format(@"select 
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
                            INNER JOIN Ptype p on p.Rec = qp.ErpProductId
                            LEFT JOIN [RaldalinProductCustomFieldLog] qpcf on qpcf.ErpProductId=qp.ErpProductID and qpcf.ShopId=@ShopId
                            where qp.ShopId=@ShopId
            {0}"
                , sbWhere);
            // Every parameter has to be added to db before GetResultToTable runs, including this
            // ShopId, which is used twice in the SQL above.
            db.AddInParam("ShopId", query.shopId);
            db.PageSize = query.pageSize;
            // The query is wrapped as derived table y and paged by y.Id. The totals are written
            // back onto query.
            db.AddSelect("(" + lasSql + ")y", "y.Id");
            var pList = db.GetResultToTable(query.pageIndex, out int rowCount, out int pageCount);
            query.rowCount = rowCount;
            query.pageCount = pageCount;
            return pList.ToEntitiyList<RaldalinProductCustomFieldLog>();
            #endregion
        }


        /// <summary>
        /// 获取erp自定义商品
        /// </summary>
        /// <param name="db"></param>
        /// <param name="productIdList"></param>
        /// <param name="shopId"></param>
        /// <returns></returns>

        public override List<ERPCustomField> GetERPCustomFieldList(IDataBase db, List<string> productIdList, int shopId)
        {
            //配置
            var raldalinConfig = new RaldalinDal().GetRaldalinConfig(db, shopId.ToString());
            // Without a shop config or its ExtInfo entries there is nothing to look up, and null
            // is returned, not an empty list.
            if (raldalinConfig?.ExtInfo == null || raldalinConfig.ExtInfo.Count <= 0)
            {
                return null;
            }

            // A null or empty id list also returns null.
            if (productIdList == null || !productIdList.Any())
            {
                return null;
            }
            // Ids that fail to parse become 0, and duplicates are removed. For example,
            // ["5","5","x"] gives 5 and 0.
            var productIds = productIdList.Select(i => i.ToInt32IfNullOrEmpty(0)).ToList().Distinct();


            //自定义配置字段集合
            var filed = raldalinConfig.ExtInfo.Find(x => x.KeyWord.ToEnum(EnumIdentification.OStore连接地址) == EnumIdentification.商品自定义字段)?.KeyValue;

            // When no 商品自定义字段 value is configured, null is returned.
            if (string.IsNullOrEmpty(filed))
            {
                return null;
            }
            //通用
            var txt = filed.IndexOf('f') > 0 ? filed.Substring(0, filed.IndexOf('f') - 1) : "";
            // The value is split at its first 'f'. For example, "p.barcode,fz3,fz7" gives txt
            // "p.barcode" (the character before 'f' is dropped) and fields ["fz3","fz7"]. A value
            // containing no 'f' gives an index of -1, and Substring then throws
            // ArgumentOutOfRangeException.
            var childFields = filed.Substring(filed.IndexOf('f')).Split(',');
            var txt2 = "";
            if (childFields.Length > 0)
            {
                for (int i = 0; i < childFields.Length; i++)
                {
                    // Each field, such as "fz3", binds type id "3" as CustomFieldTypeId0,
                    // CustomFieldTypeId1 and so on. It adds a subquery that reads the attribute
                    // UserName for the product's TypeID, aliased with the field key in brackets,
                    // with any "]" doubled so the alias stays quoted.
                    var f = childFields[i];
                    var fid = f.Replace("fz", "");
                    var paramName = "CustomFieldTypeId" + i;
                    db.AddInParam(paramName, fid);
                    txt2 += @"
                              (SELECT a.UserName FROM PtypeAttribute pa inner JOIN AssistAttribute a on pa.AttributeID=a.AttributeId AND pa.PtypeId=p.TypeID AND a.TypeID=@" + paramName + @"  ) AS [" + f.Trim().Replace("]", "]]") + "],";
                }
            }
            // The trailing comma is removed, and any general columns from txt are placed in front
            // of the attribute columns.
            txt2 = txt2.TrimEnd(',');
            var txt3 = string.IsNullOrEmpty(txt) ? txt2 : txt + "," + txt2;

            db.AddInParam("filed", filed);


            // The product ids are inlined as the integers parsed above, so each result row is
            // keyed by p.rec.
            var sql = @"select 
                                p.rec as ErpProductId,
                                " + txt3 + @"
                            from ptype p
                            where p.rec in(" + string.Join(",", productIds) + ")";
            db.AddInParam("ProductIds", string.Join(",", productIds));
            var dt = db.GetDataTable(sql);

            var dic = new Dictionary<string, object>();
            var list = new List<ERPCustomField>();
            // Each row is mapped twice: the known properties through ToEntity, and the whole row,
            // including the fz columns, as a dictionary in OtherColumn.
            foreach (DataRow dr in dt.Rows)
            {
                dic = dr.ToDictionary();
                var model = dr.ToEntity<ERPCustomField>();
                model.OtherColumn = dic;
                list.Add(model);
            }
            return list;
        }
        #endregion
    }
}
