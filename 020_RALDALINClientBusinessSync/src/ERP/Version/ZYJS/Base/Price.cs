/*
 * Reads and writes the sync data that links ERP sale prices, base prices and preset price fields
 * to the shop's mapped customers, products and SKUs. Most query methods build one SQL text with
 * the shop id formatted in and user filters bound as parameters on db. They wrap it as derived
 * table y and page it through db.GetResultToTable. GetPriceTrack and GetDeletePriceTrack compare
 * salepricehis with RaldalinPriceTrace to find prices that changed or disappeared. The preset
 * price methods share one rule: the shop's price relations, in listed order, map to slots
 * PrePrice1, PrePrice2 and so on, which GetUnSyncPreSalePrice selects, SetRaldalinProductPrice
 * writes and GetSyncPreSalePrice reads back.
 */
namespace RALDALIN.Client.Business.Sync.ERP.Version.ZYJS.Base
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Linq;
    using System.Text;
    using global::RALDALIN.Client.Business.Sync.ERP.Interface;
    using global::RALDALIN.Client.Business.Sync.RALDALIN;
    using global::RALDALIN.Client.Infrastructure;
    using global::RALDALIN.Client.Infrastructure.Extension;
    using global::RALDALIN.Client.Infrastructure.DataBase;
    using global::RALDALIN.Client.Model;
    using global::RALDALIN.Client.Model.QueryParam;

    /// <summary>
    /// 网商ERP  价格数据提供者
    /// </summary>
    public class Price : IPrice
    {
        /// <summary>
        /// 当前生成测试价格逻辑相关的价格类型数据集
        /// </summary>
        private Dictionary<int, string> _priceTypeTest = null;
        /// <summary>
        /// Maps a configured price type number to the Price table column holding that price.
        /// GetUnSyncProductPrice indexes it with cfg.PriceType, MktPriceType and CostPriceType, so
        /// a type with no entry throws KeyNotFoundException there. Subclasses can override it to
        /// supply another map.
        /// </summary>
        protected virtual Dictionary<int, string> PriceTypeTest
        {
            get
            {
                // Built from a new Product on the first read and cached in the field. If Product
                // yields null, the field stays null and the map is built again on the next read.
                return this._priceTypeTest??(this._priceTypeTest=new Product().PriceTypeTest);
            }
        }
        /// <summary>
        /// 重写祖类方法，指定日志表字段名
        /// </summary>
        public override string GetPreSalePriceColName()
        {
            // This is the column name prefix for the preset sale price slots. RaldalinProductPrice
            // stores them as PrePrice1, PrePrice2 and so on.
            return "PrePrice";
        }


        /// <summary>
        /// 异常报告
        /// </summary>
        /// <param name="db"></param>
        /// <param name="keyword"></param>
        /// <param name="cfg"></param>
        /// <param name="pageCurrent"></param>
        /// <param name="pageSize"></param>
        /// <returns></returns>
        public override QueryListResult<RaldalinPriceTrace> GetPriceTrack(IDataBase db, string keyword, RaldalinConfig cfg, int pageCurrent, int pageSize)
        {
            db.AddInParam("sid", cfg.Srec);
            string where = "";
            // A null or empty keyword adds no filter and no parameter. With keyword tea, only rows
            // whose product name or customer name contains tea are kept.
            if (!string.IsNullOrEmpty(keyword))
            {
                where = " and(p.name like '%'+@keyword+'%' or b.name like '%'+@keyword+'%')";
                db.AddInParam("keyword", keyword);
            }

            // Each row is a current salepricehis price for a customer and product that both have a
            // shop mapping (store id and SKU id), in one of the product's four units. A row is
            // kept when no RaldalinPriceTrace row exists for the same customer, product, shop,
            // store and unit. It is also kept when the traced price differs from the current price
            // and is not one of the marker values -1 to -4. The is null branch is needed because
            // comparing a NULL traced price is unknown in SQL and would drop untraced prices.
            string sql = string.Format(@"
                --更新价格列表
                select a.salePrice as Price,b.client_id as ErpBtypeId,b.Name as ErpBtypeName,p.product_id as ErpProductID,
                 P.Name as ErpProductName,c.EcShopStoreID as storeId,d.EcShopSkuID as skuId,d.OwnerID as SkuOwnerId,
                 d.EcShopProductID as ProductID,b.Name as storeName,a.unit_id as ErpUnitId,pu.name as ErpUnit 
                from 
                salepricehis a
                left join Clients b on a.c_id=b.client_id
                left join Products p on a.P_ID=p.product_id
                left join RaldalinCustomerRelations c on b.client_id=c.ErpBtypeID and c.shopId={0}
                left join RaldalinProductRelations  d on p.product_id=d.ErpProductID and d.shopId={1}
                left JOIN Unit pu ON a.unit_id = pu.unit_id
                left join RaldalinPriceTrace raldalin on raldalin.ErpBtypeId=b.client_id and raldalin.ErpProductID=p.product_id and raldalin.ShopID={2} 
                        and c.EcShopStoreID=raldalin.storeId AND raldalin.ErpUnitId=a.unit_id
                where  b.client_id is not null and p.product_id is not NULL
                and d.EcShopSkuID is not null and c.EcShopStoreID is  not null 
                and (a.unit_id=p.unit1_id OR a.unit_id=p.unit2_id OR a.unit_id=p.unit3_id OR a.unit_id=p.unit4_id) 
                and (
                       (raldalin.Price!=a.SalePrice and raldalin.Price not in ('-1','-2','-3','-4')) 
                        or raldalin.Price is null
                     )
                {3}
                "
                , cfg.shopID, cfg.shopID, cfg.shopID, where);

            int count = 0;
            int pagecount = 0;
            db.ColumnNames = "*";
            db.PageSize = pageSize;
            // Wrapping the SQL as derived table y lets the outer paged select use the aliased
            // column names; y.ErpProductID is passed as the second argument.
            db.AddSelect(string.Format("({0})y ", sql), "y.ErpProductID");
            // The total and page count filled here are returned in the result together with the
            // mapped list.
            DataTable dt = db.GetResultToTable(pageCurrent, out count, out pagecount);
            var list = dt.ToEntitiyList<RaldalinPriceTrace>();
            return new QueryListResult<RaldalinPriceTrace> { pagesize = pageSize, count = count, pagecount = pagecount, list = list };

        }

        /// <summary>
        /// 查询已删除价格绑定
        /// </summary>
        /// <param name="db"></param>
        /// <param name="keyword"></param>
        /// <param name="cfg"></param>
        /// <param name="pageCurrent"></param>
        /// <param name="pageSize"></param>
        /// <returns></returns>
        public override QueryListResult<RaldalinPriceTrace> GetDeletePriceTrack(IDataBase db, string keyword, RaldalinConfig cfg, int pageCurrent, int pageSize)
        {
            string where = "";
            // Same optional name filter as GetPriceTrack, matching the product name or the
            // customer name.
            if (!string.IsNullOrEmpty(keyword))
            {
                where = " and(p.name like '%'+@keyword+'%' or b.name like '%'+@keyword+'%')";
                db.AddInParam("keyword", keyword);
            }

            //删除
            string priceTrackSql = string.Format(@"
            ----同步删除
                select -1 as Price,raldalin.ErpBtypeId,raldalin.ErpBtypeName,raldalin.ErpProductID,raldalin.ErpProductName,
                 raldalin.storeId,raldalin.SkuId,d.OwnerID as SkuOwnerId, d.EcShopProductID as ProductID,b.Name as storeName,raldalin.ErpUnitId as ErpUnitId,pu.name as ErpUnit 
                   from RaldalinPriceTrace raldalin
                    left join Clients b on b.client_id=raldalin.ErpBtypeId and raldalin.shopId={0}      
                    left join Products p on p.product_id=raldalin.ErpProductID and raldalin.shopId={0}      
                    left join RaldalinCustomerRelations c on b.client_id=c.ErpBtypeID and c.shopId={0}
                    left join RaldalinProductRelations  d on p.product_id=d.ErpProductID and d.shopId={0}
                    left join salepricehis a on a.c_ID=b.client_id and a.P_ID=p.product_id and a.unit_id=raldalin.ErpUnitId 
                    left JOIN Unit pu ON raldalin.ErpUnitId = pu.Unit_Id 
                  where   		 
                  b.client_id is not null and p.product_id is not NULL
		          and d.EcShopSkuID is not null and c.EcShopStoreID is  not null 
                  and a.salePrice is null  and raldalin.Price!=-1 and raldalin.shopId={0} {2}
            ", cfg.shopID, cfg.PriceTraceTime, where);

            int count = 0;
            int pagecount = 0;
            db.ColumnNames = "*";
            db.PageSize = pageSize;
            // Paged the same way as GetPriceTrack, over derived table y.
            db.AddSelect(string.Format("({0})y ", priceTrackSql), "y.ErpProductID");
            DataTable dt = db.GetResultToTable(pageCurrent, out count, out pagecount);
            var list = dt.ToEntitiyList<RaldalinPriceTrace>();
            return new QueryListResult<RaldalinPriceTrace> { pagesize = pageSize, count = count, pagecount = pagecount, list = list };

        }
        /// <summary>
        /// 获取同步到商城的商品价格
        /// </summary>
        /// <param name="pageIndex"></param>
        /// <param name="rowCount"></param>
        /// <param name="pageCount"></param>
        public override List<RaldalinProductRelations> GetProductPrice(IDataBase db, RaldalinConfig cfg, Dictionary<string, string> dicWhere, int pageIndex, int pageSize, out Int32 rowCount, out Int32 pageCount)
        {
            string maxTime = new RaldalinDal().GetMaxSyncProductPriceTime(db, cfg.shopID).LongToMSSqlTimeSpan();
            string where = this.GetProductWhereByDcWhere(db, dicWhere);

            // Lists this shop's stored base prices with product number, name and a barcode. The
            // subquery picks the barcode with the highest BarcodeType for the product. Repeating
            // the relation match in the where clause drops rows with no product relation, and
            // p.deleted=0 drops rows with no product, so both left joins act as inner joins.
            string baseSql = string.Format(@"
                select  p.product_id as ErpProductID,p.serial_number as ErpProductNo,p.name as ErpProductName,(select top 1 barcode from barcode b where p.product_id=b.p_id order by BarcodeType desc) as barCode,
                qbp.Price,qbp.MktPrice,qbp.CostPrice,qbp.unit,qbp.unitId,qbp.remark
                from raldalinProductBasePrice qbp
                left join Products p on p.product_id=qbp.erpProductId  and qbp.shopId={0}
                LEFT JOIN RaldalinProductRelations qp on qp.ErpProductID=p.product_id and qp.shopID={0}
                where p.deleted=0 and qp.ErpProductID=p.product_id and qp.shopID={0}
                {1}
                ", cfg.shopID, where);

            db.AddSelect(string.Format(@"({0})y", baseSql), "y.ErpProductID");
            db.PageSize = pageSize;
            return db.GetResultToTable(pageIndex, out rowCount, out pageCount).ToEntitiyList<RaldalinProductRelations>();
        }


        /// <summary>
        /// 获取已同步的价格
        /// </summary>
        /// <param name="db"></param>
        /// <param name="keyWord"></param>
        /// <param name="pageCurrent"></param>
        /// <param name="pageSize"></param>
        /// <param name="rowCount"></param>
        /// <returns></returns>
        public override List<RaldalinPriceRelations> GetRaldalinPriceRelations(IDataBase db, string keyWord, string RelationsType, int shopID, int pageCurrent, int pageSize, out Int32 rowCount)
        {
            //新增获取门店预设类型数量
            RaldalinDal raldalinDal = new RaldalinDal();
            // This is the number of preset price slots for the shop. It falls back to 7, as in
            // SetRaldalinProductPrice, when the config row is missing or its value is empty.
            int count = raldalinDal.GetRaldalinExtConfig(db, shopID, EnumIdentification.ShopPreSalePriceCount.ToString())?.KeyValue?.ToInt32IfNullOrEmpty(7) ?? 7;
            // Takes the first count price fields of Fieldcfgrec in id order, for table price and
            // with an old name starting with the preset sale price label. It attaches the shop's
            // relation row where one exists. With count 3 and fields 10 to 13, only 10, 11 and 12
            // are listed. The outer select lets the filters below refer to the aliases through
            // tmp, and where 1=1 lets each filter start with and.
            StringBuilder strSql = new StringBuilder(string.Format(@"
                                select * from                                
                                (select top {0}
                                    qp.ID,
                                    p.id as ErpPriceID,
                                    p.fieldname as ErpPriceCode,
                                    p.oldname as ErpPriceOldName,
                                    p.newname as ErpPriceNewName,
                                    qp.EcshopPriceID,
                                    qp.EcshopPriceName,
                                    qp.CreateTime
                                from Fieldcfgrec p
                                LEFT JOIN RaldalinPriceRelations qp on p.id=qp.ErpPriceID and qp.shopID={1}
                                where p.tableName='price' and oldname like '预设售价%' 
                                order by p.id) tmp where 1=1", count, shopID));
            // RelationsType 1 keeps fields already bound to a shop price, 2 keeps unbound fields,
            // and any other value keeps both. The test uses the relation's ID, which is null when
            // the left join finds no row.
            if (RelationsType == "1")
            {
                strSql.Append(" and tmp.ID is not null");
            }
            else if (RelationsType == "2")
            {
                strSql.Append(" and tmp.ID is null");
            }
            if (!string.IsNullOrWhiteSpace(keyWord))
            {
                // The % wildcards are placed in the parameter value, so the keyword matches
                // anywhere in the old name, the new name or the shop price name.
                db.AddInParam("keyWord","%" + keyWord + "%");
                strSql.Append(" and (tmp.ErpPriceOldName like @keyWord or tmp.ErpPriceNewName like @keyWord or tmp.EcshopPriceName like @keyWord)");
            }
            int pageCount;
            db.AddSelect(string.Format("({0}) y", strSql), "y.ErpPriceID");
            db.PageSize = pageSize;
            return db.GetResultToTable(pageCurrent, out rowCount, out pageCount).ToEntitiyList<RaldalinPriceRelations>();
        }

        /// <summary>
        /// 获取没同步的商品预设售价列表
        /// </summary>
        /// <param name="db"></param>
        /// <param name="pageIndex"></param>
        /// <param name="pageSize"></param>
        /// <param name="rowCount"></param>
        /// <returns></returns>
        public override DataTable GetUnSyncPreSalePrice(IDataBase db, RaldalinConfig cfg, string ErpProductNo, string ErpProductName, int pageIndex, int pageSize, out int rowCount)
        {
            // Set first so that the early null return still leaves rowCount at 0.
            rowCount = 0;
            RaldalinDal raldalinDal = new RaldalinDal();
            List<RaldalinPriceRelations> list = raldalinDal.GetPriceRelations(db, cfg.shopID);
            // With no price relations for the shop there are no preset columns to read, so null is
            // returned rather than an empty table.
            if (list == null || list.Count == 0) return null;
            int shopID = cfg.shopID;
            string tableFilname = "";
            // Adds one Price table column per relation, named by its ERP code. Codes A and B give
            // ,pp.A,pp.B after qpr.shopID in the select list. The result columns keep these names,
            // which is how SetRaldalinProductPrice reads each value through ErpPriceCode.
            foreach (var priceRelations in list)
            {
                tableFilname += string.Format(",pp.{0}", priceRelations.ErpPriceCode);
            }
            // The latest stored preset price update time for the shop; Price rows modified after
            // it count as changed.
            long maxsyso = new RaldalinDal().GetMaxPreSalePriceUpdateTime(db, shopID);
            var where = "";
            // Each filter is added only for a non-empty value, which is bound as a parameter and
            // matched anywhere in the product number or name.
            if (!string.IsNullOrEmpty(ErpProductNo))
            {
                db.AddInParam("ErpProductNo", ErpProductNo);
                where += " AND p.serial_number like '%'+@ErpProductNo+'%' ";
            }
            if (!string.IsNullOrEmpty(ErpProductName))
            {
                db.AddInParam("ErpProductName", ErpProductName);
                where += " AND p.name like '%'+@ErpProductName+'%'";
            }
            // Returns one row per Price row whose product has a relation for this shop. qpp.ID is
            // null when RaldalinProductPrice has no row yet for that product, unit and relation,
            // and such rows are included whatever their modify date. Rows that already have one
            // are included only when the Price row changed after maxsyso. The selected ID column
            // is what SetRaldalinProductPrice uses to choose between insert and update.
            string baseQuery = string.Format(@"
            select 
                qpp.ID,
                p.product_id as ErpProductID, 
                qpr.ErpProductNo,
                qpr.ErpProductName,
                qpr.ID as ProductRelationsID,
                qpr.EcshopSkuID,
                qpr.EcShopSkuNo,
                qpr.EcShopSkuName,
                pu.unit_id as ErpUnitId,
                pu.name as ErpUnit,
                convert(bigint,pp.ModifyDate) RaldalinUpdateTime,
                qpr.shopID{0}
            from price pp
            left join unit pu on pp.u_id=pu.unit_id
            LEFT JOIN Products p on pp.p_id=p.product_id
            LEFT JOIN RaldalinProductRelations qpr on p.product_id=qpr.erpproductid and qpr.shopId={1}
            LEFT JOIN RaldalinProductPrice qpp on qpp.ErpProductId=p.product_id and pp.u_id=qpp.ErpUnitId and qpp.ProductRelationsID=qpr.ID and qpp.shopId={2}
            where qpr.ID is not NULL 
            and ( qpp.ID is NULL or pp.ModifyDate>{3})
            and qpr.shopID={4}
            {5}", tableFilname, shopID, shopID, maxsyso, shopID, where);
            int pageCount;
            db.AddSelect("(" + baseQuery + ") y", "y.Id");
            // Sorting by y.Id ascending lists rows without a stored preset price first, because
            // SQL Server sorts null lowest.
            db.SortColumnNames = "y.Id asc";
            db.PageSize = pageSize;
            return db.GetResultToTable(pageIndex, out rowCount, out pageCount);
        }

        /// <summary>
        /// 获取已同步的预设价
        /// </summary>
        /// <param name="db"></param>
        /// <param name="shopID"></param>
        /// <param name="query"></param>
        public override DataTable GetSyncPreSalePrice(IDataBase db, int shopID, QuerySyncPreSalePriceParam query)
        {
            // A missing query yields an empty table, while a shop without price relations yields
            // null with rowCount 0.
            if (query == null)
            {
                return new DataTable();
            }
            RaldalinDal raldalinDal = new RaldalinDal();
            List<RaldalinPriceRelations> list = raldalinDal.GetPriceRelations(db, shopID);
            if (list == null || !list.Any())
            {
                query.rowCount = 0;
                return null;
            }

            string tableFilname = "";
            List<string> filnames = new List<string>();
            int rowCount;
            int pageCount;
            for (int i = 0, len = list.Count; i < len; i++)
            {
                var priceRelations = list[i];
                // Slot i+1 is read back under the relation's ERP code. For relations [X,Y] this
                // gives ",PrePrice1 as X,PrePrice2 as Y". The relation order must match the order
                // SetRaldalinProductPrice used when it wrote the slots.
                tableFilname += string.Format(",PrePrice{0} as {1}", i + 1, priceRelations.ErpPriceCode);
                // Keeps the bare slot names for the price type filter below.
                filnames.Add(string.Format("PrePrice{0}", i + 1));
            }
            db.PageSize = query.pageSize;
            db.AddSelect(string.Format("RaldalinProductPrice qpp LEFT JOIN RaldalinProductRelations qpr on qpp.ErpProductId=qpr.ErpProductId and qpp.ProductRelationsID=qpr.ID and qpr.shopID={0} and qpp.shopId={1}", shopID, shopID), "qpp.ID");
            // Repeats the join conditions and also requires the SKU ids to match, so stored rows
            // without a matching relation for this shop are dropped.
            db.AddFilter(string.Format(" qpp.ErpProductId=qpr.ErpProductId and qpp.EcshopSkuId=qpr.EcshopSkuId and qpr.shopID={0} and qpp.shopId={1}", shopID, shopID));
            // A PriceType other than 0 keeps rows where any slot holds that value. With two
            // relations and PriceType 5, the filter text is PrePrice1=5 OR PrePrice2=5.
            if (query.PriceType != 0) db.AddFilter(string.Join(" OR ", filnames.Select(i => string.Format("{0}={1}", i, query.PriceType))));
            // The slot columns come after the product, unit and SKU columns, under the ERP code
            // aliases built above.
            db.ColumnNames = "qpr.ErpProductID,qpr.ErpProductNo,qpr.ErpProductName,qpp.erpunit,qpp.erpunitId,qpr.EcShopSkuNo,qpr.EcShopSkuName" + tableFilname;
            db.AddWhereByTextBox("qpr.ErpProductNo", query.ErpProductNo, QueryOperator.Like);
            db.AddWhereByTextBox("qpr.ErpProductName", query.ErpProductName, QueryOperator.Like);
            var dt = db.GetResultToTable(query.pageIndex, out rowCount, out pageCount);
            // Totals are written back into the query object, which is how this method reports
            // them.
            query.rowCount = rowCount;
            query.pageCount = pageCount;
            return dt;
        }
        #region 商品 价格 库存 上传

        /// <summary>
        /// 同步商品价格
        /// 返回是否需要更新 之后需要更新修改时间
        /// </summary>
        /// <param name="db"></param>
        /// <param name="dr"></param>
        public override bool SetRaldalinProductPrice(IDataBase db, DataRow dr)
        {
           
            RaldalinDal qcDal = new RaldalinDal();
            var list = qcDal.GetPriceRelations(db, dr["shopID"].ToInt32IfNull(0));
            // Without price relations there are no slots to write, so nothing is stored and false
            // is returned.
            if (list == null || list.Count == 0) return false;
            // A row whose ID reads as 0 has no RaldalinProductPrice row yet and is inserted. Any
            // other ID leads to an update.
            bool IsNew = dr["ID"].ToInt32IfNull(0) == 0;
            string updateFilname = "";
            string addFilname = "";
            // Caps how many slots are written. It is 7 unless the shop's ShopPreSalePriceCount
            // setting supplies a value.
            var number = 7;
            RaldalinExtConfig extConfig = new RaldalinDal().GetRaldalinExtConfig(db, dr["shopID"].ToInt32IfNull(0), EnumIdentification.ShopPreSalePriceCount.ToString());
            if (extConfig != null)
            {
                number = extConfig.KeyValue.ToInt32IfNullOrEmpty(7);
            }
            // These column names match those that GetUnSyncPreSalePrice selects, including ID from
            // the stored preset row.
            db.AddInParam("ID", dr["ID"]);
            db.AddInParam("ProductRelationsID", dr["ProductRelationsID"]);
            db.AddInParam("ErpProductId", dr["ErpProductID"]);
            db.AddInParam("EcshopSkuId", dr["EcshopSkuId"]);
            db.AddInParam("ErpUnitId", dr["ErpUnitId"]);
            db.AddInParam("ErpUnit", dr["ErpUnit"]);
            db.AddInParam("shopId", dr["shopId"]);
            db.AddInParam("RaldalinUpdateTime", dr["RaldalinUpdateTime"]);
            for (int i = 0, len = list.Count; i < len; i++)
            {
                var priceRelations = list[i];
                var filname = string.Format("PrePrice{0}", i + 1);
                var columnName = priceRelations.ErpPriceCode;
                // Slots past number are skipped before any parameter is bound. With 9 relations
                // and number 7, PrePrice8 and PrePrice9 are neither bound nor written, and on
                // update they keep their stored values.
                if (i + 1 > number) continue; //限制数量                
                // Read from the row column named by the relation's ERP code; a row without that
                // column makes the DataRow indexer throw.
                var value = dr[columnName];
                //循环模式 也可以拼接sql 这样方便日志查看
                db.AddInParam(filname, value);
                // For an insert, addFilname collects the column names and updateFilname the
                // matching parameter names. Two slots give ,PrePrice1,PrePrice2 and
                // ,@PrePrice1,@PrePrice2.
                if (IsNew)
                {
                    addFilname += "," + filname;
                    updateFilname += ",@" + filname;
                }
                else
                {
                    // For an update, each slot becomes an assignment such as
                    // ,PrePrice1=@PrePrice1.
                    updateFilname += string.Format(",{0}=@{0}", filname);
                }
            }
            String updateSql;
            //插入价格
            if (IsNew)
            {
                // The slot columns and values are appended after EcshopSkuId on both sides, so the
                // column and value positions line up.
                updateSql = string.Format("INSERT INTO [RaldalinProductPrice](shopId,[ProductRelationsID],ErpProductId,ErpUnitId,ErpUnit,RaldalinUpdateTime,EcshopSkuId {0}) VALUES(@shopId,@ProductRelationsID,@ErpProductId,@ErpUnitId,@ErpUnit,@RaldalinUpdateTime,@EcshopSkuId {1}); ", addFilname, updateFilname);
            }
            else
            {
                // Finds the stored row by product, unit, shop and SKU rather than by ID, and
                // rewrites the fixed columns together with the written slots.
                updateSql = string.Format("update RaldalinProductPrice set shopId=@shopId,ProductRelationsID=@ProductRelationsID,ErpProductId=@ErpProductId,ErpUnitId=@ErpUnitId,ErpUnit=@ErpUnit,RaldalinUpdateTime=@RaldalinUpdateTime {0} where ErpProductId=@ErpProductId and ErpUnitId=@ErpUnitId and shopId=@shopId and EcshopSkuId=@EcshopSkuId;", updateFilname);
            }
            return db.ExecSQL(updateSql);
        }

        /// <summary>
        /// 获取不包含价格的商品
        /// </summary> 
        public override List<RaldalinProductRelations> GetUnSyncProductPrice(IDataBase db, RaldalinConfig cfg, Dictionary<string, string> dicWhere, int pageIndex, int pageSize, out Int32 rowCount, out Int32 pageCount)
        {
            // The latest base price sync time for the shop, converted to text and placed in the
            // SQL as the lower bound for Price.ModifyDate.
            string strTime = new RaldalinDal().GetMaxSyncProductPriceTime(db, cfg.shopID).LongToMSSqlTimeSpan();
            string where = this.GetProductWhereByDcWhere(db, dicWhere);
            // Lists each Price row of a related, non-deleted product that changed after the last
            // sync, or that has no base price row for the same product, unit and shop. The price,
            // market price and cost columns are chosen through PriceTypeTest from the configured
            // types. PriceUpdateTime carries the modify date as a number.
            string baseSql = string.Format(@"
                select  p.product_id as ErpProductID,p.serial_number as ErpProductNo,p.name as ErpProductName,(select top 1 barcode from barcode b where p.product_id=b.p_id order by BarcodeType desc) as barCode,
                d.{1} as Price,d.{2} as MktPrice,d.{3} as CostPrice,convert(bigint,d.ModifyDate) PriceUpdateTime,
                qp.EcShopProductID,qp.EcShopSkuID,qp.ShopId,u.unit_id as UnitID,u.name as unit
                from Products p 
                LEFT JOIN RaldalinProductRelations qp on qp.ErpProductID=p.product_id and qp.shopID={0}
                left join Price d on d.p_id=p.product_id 
                LEFT JOIN unit u ON d.u_id=u.unit_id 
                LEFT join raldalinProductBasePrice qbp on p.product_id=qbp.erpProductId AND u.unit_id=qbp.unitId and qbp.shopId={0}
                where p.deleted=0  and qp.ErpProductID=p.product_id AND (d.ModifyDate>{4} or qbp.id is null  )
                {5}
                ", cfg.shopID, PriceTypeTest[cfg.PriceType], PriceTypeTest[cfg.MktPriceType], PriceTypeTest[cfg.CostPriceType], strTime, where);

            db.AddSelect(string.Format("({0})y", baseSql), "y.ErpProductID");
            // The oldest price changes come first, so paging walks them in modification order.
            db.SortColumnNames = "y.PriceUpdateTime asc";
            db.PageSize = pageSize;
            return db.GetResultToTable(pageIndex, out rowCount, out pageCount).ToEntitiyList<RaldalinProductRelations>();
        }


        /// <summary>
        /// This adds its parameters to db as it builds the filter, so it must run on the same db
        /// before the query executes. A product number or name key that is present always adds a
        /// like filter, even when its value is empty. State is added only when it is not blank. The
        /// State filter refers to the qbp alias, so the calling query must join
        /// raldalinProductBasePrice as qbp.
        /// </summary>
        protected string GetProductWhereByDcWhere(IDataBase db, Dictionary<string, string> dicWhere)
        {
            string where = "";
            // A null dictionary adds no filters and returns an empty string.
            if (dicWhere != null)
            {
                if (dicWhere.ContainsKey("ErpProductNo"))
                {
                    db.AddInParam("ErpProductNo", dicWhere["ErpProductNo"]);
                    where += " AND p.serial_number like '%'+@ErpProductNo+'%' ";
                }
                if (dicWhere.ContainsKey("ErpProductName"))
                {
                    db.AddInParam("ErpProductName", dicWhere["ErpProductName"]);
                    where += " AND p.name like '%'+@ErpProductName+'%'";
                }
                if (dicWhere.ContainsKey("State") && !string.IsNullOrWhiteSpace(dicWhere["State"]))
                {
                    db.AddInParam("State", dicWhere["State"]);
                    where += " AND qbp.state = @State";
                }
            }
            return where;
        }


        #endregion
    }
}
