/*
 * Maps seven fixed ERP price levels, keyed 1 to 7 with labels 价A to 价G, onto a shop's saved
 * price-relation records, and reads and writes per-product pre-sale prices for that shop. Two
 * lazily built dictionaries hold the shared state: PriceDic drives the relation listing, and
 * PriceFieldRelation tells SetRaldalinProductPrice which DataRow column feeds each SQL parameter.
 * The labels in both dictionaries match the column aliases that GetSyncPreSalePrice selects. Each
 * method adds its parameters and query parts to the passed IDataBase and then runs the query on
 * it.
 */
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.QueryParam;
using System;
using System.Collections.Generic;
using System.Data;


namespace RALDALIN.Client.Business.Sync.ERP.Version.BelvaLix.Base
{
    /// <summary>
    /// Price-level logic for the BelvaLix ERP version, reached through IPrice.
    /// </summary>
    public class Price : IPrice
    {

        //关联字段
        protected Dictionary<Int32, string> _priceDic = null;
        /// <summary>
        /// Built on first use by PriceFieldRelation.
        /// </summary>
        protected Dictionary<string, string> _priceFieldRelation;

        /// <summary>
        /// Built on first read and kept for the life of the instance; for example, key 3 gives the
        /// label 价C.
        /// </summary>
        protected Dictionary<Int32, string> PriceDic
        {
            get
            {
                if (_priceDic == null)
                {
                    _priceDic = new Dictionary<int, string>
        {
            {1,"价A"},
            {2,"价B"},
            {3,"价C"},
            {4,"价D"},
            {5,"价E"},
            {6,"价F"},
            {7,"价G"}
        };
                }
                return _priceDic;
            }
        }

        /// <summary>
        /// Keys are the SQL parameter names and values are the DataRow columns they read from, so
        /// PreSalePrice3 takes dr["价C"] and ShopId takes dr["ShopId"].
        /// </summary>
        private Dictionary<string, string> PriceFieldRelation
        {
            get
            {
                if (_priceFieldRelation == null)
                {
                    _priceFieldRelation = new Dictionary<string, string>
                    {
                        {"ID","ID"},
                        {"ProductRelationsID", "ProductRelationsID"}, //货品表关联ID
                        {"PreSalePrice1", "价A"},
                        {"PreSalePrice2", "价B"},
                        {"PreSalePrice3", "价C"},
                        {"PreSalePrice4", "价D"},
                        {"PreSalePrice5", "价E"},
                        {"PreSalePrice6", "价F"},
                        {"PreSalePrice7", "价G"},
                        {"ShopId", "ShopId"},
                        {"ErpProductId", "ErpProductId"}
                    };
                }

                return _priceFieldRelation;
            }
        }

        /// <summary>
        /// Loads every relation row saved for the shop, then walks the seven levels in key order
        /// and matches each on ErpPriceID. For example, if the shop has rows for levels 1 and 4,
        /// type "1" returns those two rows, type "2" returns five new placeholders for levels 2, 3,
        /// 5, 6 and 7, and any other value returns all seven.
        /// </summary>
        public override List<RaldalinPriceRelations> GetRaldalinPriceRelations(IDataBase db, string keyWord, string RelationsType, int shopID, int pageCurrent, int pageSize, out int rowCount)
        {
            var result = new List<RaldalinPriceRelations>();
            // This is always the number of levels, seven, whatever RelationsType filters out.
            rowCount = PriceDic.Count;

            var sql = " SELECT * FROM RaldalinPriceRelations Where ShopId =@ShopId";
            db.AddInParam("ShopId", shopID);
            var shopPriceList = db.GetDataTable(sql).ToEntitiyList<RaldalinPriceRelations>();
            switch (RelationsType)
            {
                case "1": //已关联
                    foreach (var item in PriceDic)
                    {
                        // Find returns the first match, so a second saved row for the same level
                        // is not returned.
                        RaldalinPriceRelations pri = shopPriceList.Find(y => y.ErpPriceID == item.Key);
                        if (pri != null) { result.Add(pri); }
                    }
                    break;
                case "2": //未关联
                    foreach (var item in PriceDic)
                    {
                        var pri = shopPriceList.Find(y => y.ErpPriceID == item.Key);
                        // Placeholders are built in memory only, with the level label used as new
                        // name, old name and code.
                        if (pri == null) { result.Add(new RaldalinPriceRelations() { ErpPriceID = item.Key, ErpPriceNewName = item.Value, ErpPriceOldName = item.Value, ErpPriceCode = item.Value, ShopID = shopID }); }
                    }
                    break;
                // Any RelationsType other than "1" or "2", null included, lands here.
                default:
                    foreach (var item in PriceDic)
                    {
                        var pri = shopPriceList.Find(y => y.ErpPriceID == item.Key);
                        if (pri != null) { result.Add(pri); }
                        else
                        {
                            result.Add(new RaldalinPriceRelations() { ErpPriceID = item.Key, ErpPriceNewName = item.Value, ErpPriceOldName = item.Value, ErpPriceCode = item.Value, ShopID = shopID });
                        }
                    }
                    break;
            }
            return result;
        }
        /// <summary>
        /// Builds a paged query on db and writes the row and page totals back into query for the
        /// caller.
        /// </summary>
        public override DataTable GetSyncPreSalePrice(IDataBase db, int shopID, QuerySyncPreSalePriceParam query)
        {
            db.PageSize = query.pageIndex;
            // The shop is tested in the ON clause, and the filter below keeps only rows whose
            // relation matched, so the LEFT JOIN works as an inner join limited to this shop's
            // products.
            db.AddSelect("RaldalinProductPrice qpp LEFT JOIN RaldalinProductRelations qpr on qpp.ProductRelationsID=qpr.ID and qpr.shopID=" + shopID, "qpp.ID");
            db.AddFilter("qpr.ID is not null");
            // Aliases use the level labels, so the result columns carry the same names as the
            // values in PriceDic.
            db.ColumnNames = @"qpp.PreSalePrice1 as 价A,
                               qpp.PreSalePrice2 as 价B,
                               qpp.PreSalePrice3 as 价C,
                               qpp.PreSalePrice4 as 价D,
                               qpp.PreSalePrice5 as 价E,
                               qpp.PreSalePrice6 as 价F,
                               qpp.PreSalePrice7 as 价G,
                               qpr.ErpProductNo,qpr.ErpProductName";
            db.AddWhereByTextBox("qpr.ErpProductNo", query.ErpProductNo);
            db.AddWhereByTextBox("qpr.ErpProductName", query.ErpProductName);
            int rowCount = 0;
            int pageCount = 0;
            db.PageSize = 15;
            DataTable dt = db.GetResultToTable(query.pageIndex, out rowCount, out pageCount);

            // The totals go back through the query object because the method returns only the
            // table.
            query.rowCount = rowCount;
            query.pageCount = pageCount;

            return dt;
        }
        /// <summary>
        /// The stored procedure returns two tables: the first holds the page of rows, and the
        /// second holds the total row count in its first cell.
        /// </summary>
        public override DataTable GetUnSyncPreSalePrice(IDataBase db, RaldalinConfig cfg, string ErpProductNo, string ErpProductName, int pageCurrent, int pageSize, out int rowCount)
        {
            db.AddInParam("ErpProductNo", ErpProductNo);
            db.AddInParam("ErpProductName", ErpProductName);
            db.AddInParam("page", pageCurrent);
            db.AddInParam("pageSize", pageSize);
            db.AddInParam("shopId", cfg.shopID.ToString());
            DataSet ds = db.GetDataSetByProc("Raldalin_GetUnSyncPreSalePrice");
            // The count is read as text from that cell and converted to an integer.
            rowCount = ds.Tables[1].Rows[0][0].ToString().ToInt32IfNull(0);
            return ds.Tables[0];
        }
        /// <summary>
        /// Binds every price parameter from the row, then chooses an insert or an update based on
        /// the row's ID.
        /// </summary>
        public override Boolean SetRaldalinProductPrice(IDataBase db, DataRow dr)
        {
            db.AddInParam("ID", dr["ID"]);
            db.AddInParam("ProductRelationsID", dr[PriceFieldRelation["ProductRelationsID"]]);
            db.AddInParam("PreSalePrice1", dr[PriceFieldRelation["PreSalePrice1"]]);
            db.AddInParam("PreSalePrice2", dr[PriceFieldRelation["PreSalePrice2"]]);
            db.AddInParam("PreSalePrice3", dr[PriceFieldRelation["PreSalePrice3"]]);
            db.AddInParam("PreSalePrice4", dr[PriceFieldRelation["PreSalePrice4"]]);
            db.AddInParam("PreSalePrice5", dr[PriceFieldRelation["PreSalePrice5"]]);
            db.AddInParam("PreSalePrice6", dr[PriceFieldRelation["PreSalePrice6"]]);
            db.AddInParam("PreSalePrice7", dr[PriceFieldRelation["PreSalePrice7"]]);
            // Levels 8 to 10 are always bound as "0", so an update also resets them to zero.
            db.AddInParam("PreSalePrice8", "0");
            db.AddInParam("PreSalePrice9", "0");
            db.AddInParam("PreSalePrice10", "0");
            db.AddInParam("ShopId", dr[PriceFieldRelation["ShopId"]]);
            db.AddInParam("ErpProductId", dr[PriceFieldRelation["ErpProductId"]]);

            string sql = "";
            // A row whose ID converts to 0 is inserted as new; for example, ID 42 updates the
            // existing record 42, and that update leaves ProductRelationsID unchanged.
            if (dr["ID"].ToInt32IfNull(0) == 0)
            {
                sql = @"INSERT INTO [RaldalinProductPrice]
                             ([ProductRelationsID], [PreSalePrice1], [PreSalePrice2], [PreSalePrice3], [PreSalePrice4], [PreSalePrice5],
                            [PreSalePrice6],[PreSalePrice7],[PreSalePrice8],[PreSalePrice9],[PreSalePrice10],ShopId,[ErpProductId]) 
                            VALUES (@ProductRelationsID,@PreSalePrice1,@PreSalePrice2,@PreSalePrice3,@PreSalePrice4,@PreSalePrice5,
                            @PreSalePrice6,@PreSalePrice7,@PreSalePrice8,@PreSalePrice9,@PreSalePrice10,@ShopId,@ErpProductId);";
            }
            else
            {
                sql = @"update RaldalinProductPrice set 
                            PreSalePrice1=@PreSalePrice1,PreSalePrice2=@PreSalePrice2,PreSalePrice3=@PreSalePrice3,PreSalePrice4=@PreSalePrice4,
                            PreSalePrice5=@PreSalePrice5,PreSalePrice6=@PreSalePrice6,PreSalePrice7=@PreSalePrice7,PreSalePrice8=@PreSalePrice8,
                            PreSalePrice9=@PreSalePrice9,PreSalePrice10=@PreSalePrice10,ShopId=@ShopId,ErpProductId=@ErpProductId    
                            where ID=@ID";
            }
            // Returns whatever ExecSQL reports for the single statement.
            return db.ExecSQL(sql);
        }


    }
}
