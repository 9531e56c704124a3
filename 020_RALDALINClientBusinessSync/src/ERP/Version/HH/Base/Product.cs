/*
 * Reads and writes this ERP's product data for the shop sync layer. It maps integer price indices
 * to ERP price-type codes, pages through ptype rows joined to RaldalinProductRelations for one
 * shop, and picks the products to add, update or delete. It also reads spec groupings and custom
 * fields, and creates new ERP products with their units, barcodes and prices. The shared state is
 * the lazily built price map and the IDataBase passed to each method: parameters, filters, select
 * text and page size pile up on it, and the following Get or Exec call runs them. Creating a
 * product runs the insert procedure first, then re-reads the new row, then rewrites its units.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using RALDALIN.Client.Business.Sync.CustomEx;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.APIResult;
using RALDALIN.Client.Model.Price;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.Extension;
using System.Data;
using System.Globalization;
using RALDALIN.Client.Business.Sync.RALDALIN;
using RALDALIN.Client.Business.Sync.Utils;
using RALDALIN.Client.Model.CustomField;
using RALDALIN.Client.Model.MethodResult;
using RALDALIN.Client.Model.Enum;
using RALDALIN.Client.Model.QueryParam;
using RALDALIN.Client.Model.QueryResult;

namespace RALDALIN.Client.Business.Sync.ERP.Version.HH.Base
{
    /// <summary>
    /// Overrides Interface.IProduct members for the ptype, xw_PtypeUnit, xw_PtypeBarCode and
    /// xw_P_PtypePrice tables. Each method takes the IDataBase it works on and keeps no connection
    /// of its own.
    /// </summary>
    public class Product : Interface.IProduct
    {
        /// <summary>
        /// 使用这个版本时，需要这个属性。。如果方法GetPriceType()是根据模块表的价格模块表_phh来推算QCT的修改单价的价格类型，会存在，对应关系查不出来，然后同步失败
        /// </summary>
        private Dictionary<int, string> _priceTypeTest;

        /// <summary>
        /// Maps an integer price index, such as RaldalinConfig.PriceType or MktPriceType, to the
        /// PRTypeId code that xw_P_PtypePrice uses. Eight built-in pairs apply unless the shop's
        /// config file lists its own pairs, and then only the file's pairs are used.
        /// </summary>
        public Dictionary<int, string> PriceTypeTest
        {
            get
            {
                // The map is built only on first access and the same instance is returned
                // afterwards, so the config file is read at most once per Product instance through
                // this property.
                if (_priceTypeTest == null)
                {
                    _priceTypeTest = new Dictionary<int, string>
                    {
                        {0, "0001"},
                        {3, "0002"},
                        {4, "0003"},
                        {5, "0004"},
                        {6, "0104"},
                        {7, "0105"},
                        {8, "0106"},
                        {9, "0107"}
                    };
                    // A non-empty custom list replaces the built-in pairs entirely rather than
                    // merging with them. Callers that fall back to PriceTypeTest[0] therefore need
                    // the file to contain an Id of 0, and a duplicate Id in the file makes
                    // Dictionary.Add throw.
                    List<PtypePriceTestModel> userCustomPrice = GetUserCustomPrices();
                    // An empty file result keeps the eight built-in pairs as the cached map.
                    if (!userCustomPrice.Any()) return _priceTypeTest;
                    _priceTypeTest.Clear();
                    userCustomPrice.ForEach(d => { _priceTypeTest.Add(d.Id, d.Code); });
                }
                return _priceTypeTest;
            }
        }

        /// <summary>
        /// Hands the same cached map to the base class, so overrides and callers all see one set of
        /// price codes.
        /// </summary>
        public override Dictionary<int, string> GetPriceTypeTest()
        {
            return PriceTypeTest;
        }

        /// <summary>
        /// Never returns null. With no positive CurrentShopId there is no shop-specific file to
        /// read, and a null read from the helper also becomes an empty list.
        /// </summary>
        private List<PtypePriceTestModel> GetUserCustomPrices()
        {
            if (CurrentShopId <= 0)
                return new List<PtypePriceTestModel>();
            return WebConfigHelper.GetShopAppOtherConfigFlie<List<PtypePriceTestModel>>(CurrentShopId, Encoding.UTF8,
                    PriceTypeTestFileName) ??
                   new List<PtypePriceTestModel>();
        }

        /// <summary>
        /// Lists the selectable price fields. Entries from the custom file come back as not fixed
        /// and keep their names. Without a custom file, each key of the price map becomes a fixed
        /// entry with an empty name.
        /// </summary>
        public override List<PriceFieldConfig> GetPriceFieldList(IDataBase db)
        {
            List<PriceFieldConfig> result = new List<PriceFieldConfig>();
            List<PtypePriceTestModel> daList = GetUserCustomPrices();
            // This check reads the file directly, so a file that now has entries wins even if the
            // cached map was built earlier without them.
            if (daList.Any())
            {
                daList.ForEach(d =>
                {
                    result.Add(new PriceFieldConfig()
                    {
                        RaldalinIndex = d.Id,
                        IsFixed = false,
                        PriceTypeId = d.Code,
                        PriceTypeName = d.Name,
                    });
                });
                return result;
            }
            // Reached only when the file has no entries. If the cached map was built from an
            // earlier non-empty file, those cached pairs are returned here with IsFixed set to
            // true.
            var _priceTypeTest = GetPriceTypeTest();

            if (_priceTypeTest == null || !_priceTypeTest.Any())
                return result;
            foreach (var pt in _priceTypeTest.Keys)
            {
                result.Add(new PriceFieldConfig()
                {
                    RaldalinIndex = pt,
                    IsFixed = true,
                    PriceTypeId = _priceTypeTest[pt],
                    PriceTypeName = ""
                });
            }
            return result;
        }

        #region Product


        #region 价格相关

        /// <summary>
        /// 获取价格时间戳（本地语言）
        /// </summary>
        /// <param name="db"></param>
        /// <returns></returns>
        public override string GetDBTS(IDataBase db)
        {
            // @@DBTS is SQL Server's last-used rowversion for the whole database, not a value of
            // this table. Selecting it top 1 from xw_P_PriceFollow only yields a single row, and
            // yields none if that table is empty. RaldalinDal then turns the bytes into a string.
            string sqlDBTS = @"SELECT top 1 @@DBTS from  xw_P_PriceFollow";
            RaldalinDal dal = new RaldalinDal();
            return dal.ConvertToTimeSpanString(db.GetBytes(sqlDBTS));
        }

        #endregion

        #region 同步数据初始化


        /// <summary>
        /// 商品同步关系
        /// </summary>
        /// <param name="ecShopSkuNo">ERP中商品的编码</param>
        /// <param name="RelationsType">关联类型</param>
        /// <returns></returns>
        public override List<RaldalinProductRelations> GetRaldalinProductRelations(IDataBase db,string EcShopSkuNo, string RelationsType, int shopID, int pageCurrent, int pageSize, out int rowCount)
        {
            // Packs the positional arguments into dicWhere so the paged overload and
            // GetProductWhereByDicWhere do all the filtering. No isShowStop key is set, so stopped
            // products are left out.
            Dictionary<string, string> dic = new Dictionary<string, string>();
            dic.Add("EcShopSkuNo", EcShopSkuNo);
            dic.Add("RelationsType", RelationsType);
            QueryPageParam query = new QueryPageParam()
            {
                shopId = shopID,
                pageIndex=pageCurrent,
                pageSize=pageSize,
                dicWhere=dic
            };
            List<RaldalinProductRelations> result = GetRaldalinProductRelations(db, query);
            // The paged overload writes its counts onto the query object, so the row count is
            // copied out from there.
            rowCount = query.rowCount;
            return result;
        }
        /// <summary>
        /// 商品同步关系
        /// </summary>
        /// <param name="query">查询条件</param>
        /// <returns></returns>
        public override List<RaldalinProductRelations> GetRaldalinProductRelations(IDataBase db,QueryPageParam query)
        {
            // The filter has to be built on the same db before the query runs, because building it
            // also registers its SQL parameters on db. Each fragment starts with " and", so it is
            // appended straight after the fixed where clause.
            string filter = GetProductWhereByDicWhere(db, query.dicWhere);

            // Lists every non-deleted leaf product (psonnum=0). The left join keeps products with
            // no relation for this shop, and their qp columns come back null. The barcode comes
            // from unit 0.
            string sql = string.Format(@"select
                                qp.ID,
                                qp.EcShopProductID,
                                qp.EcShopSkuID,
                                qp.EcShopSkuNo,
                                qp.EcShopSkuName,
                                qp.EcShopSpecification,
                                p.prec as ErpProductID,
                                p.pusercode as ErpProductNo,
                                p.pfullname as ErpProductName,
                                p.isStop as IsStop,
                                qp.CreateTime,
                                qp.OwnerID,
                                qp.OwnerNo,
                                qp.OwnerName,
                                qp.IsSpec,
                                qp.IsEcDelete,
                                p.Standard as package,
                                p.Type as modelType,
                                (SELECT top 1 BarCode FROM xw_PtypeBarCode where UnitID=0 and PTypeId=p.ptypeid) as barCode
                            from ptype p 
                            LEFT JOIN RaldalinProductRelations qp on p.prec=qp.ErpProductID and shopID={0}
                            where p.deleted=0 and p.psonnum=0 {1}", query.shopId, filter);
            // Wraps the query as derived table y so the paging helper can page and sort on
            // y.ErpProductID. PageSize must be set before GetResultToTable runs.
            db.AddSelect("("+ sql+")y", "y.ErpProductID");
            db.PageSize = query.pageSize;
            int pageC;
            int rowC;
            var dt = db.GetResultToTable(query.pageIndex, out rowC, out pageC);
            // Total rows and total pages go back to the caller through the query object.
            query.rowCount = rowC;
            query.pageCount = pageC;
            return dt.ToEntitiyList<RaldalinProductRelations>();
        }

        protected virtual string GetProductWhereByDicWhere(IDataBase db, Dictionary<string, string> dicWhere)
        {
            if (dicWhere == null||!dicWhere.Any())
                return string.Empty;
            string EcShopSkuNo = null;
            string ErpProductId = null;
            string RelationsType = null;
            string EcShopState = null;
            string parID = null;
            string standard = null;
            string modelType = null;
            string isShowStop = null;
            StringBuilder filter = new StringBuilder();
            // One %-wrapped parameter is matched as a substring against the ERP code and name and
            // the shop SKU code and name.
            if (dicWhere.TryGetValue("EcShopSkuNo", out EcShopSkuNo) && !string.IsNullOrWhiteSpace(EcShopSkuNo))
            {
                db.AddInParam("EcShopSkuNo", "%" + EcShopSkuNo + "%");
                filter.Append(
                    " and (p.pusercode like @EcShopSkuNo or p.pfullname like @EcShopSkuNo or qp.EcShopSkuNo like @EcShopSkuNo or qp.EcShopSkuName like @EcShopSkuNo)");
            }
            if (dicWhere.TryGetValue("ErpProductId", out ErpProductId) && !string.IsNullOrWhiteSpace(ErpProductId))
            {
                db.AddInParam("ErpProductId", ErpProductId);
                filter.Append(" and p.prec=@ErpProductId");
            }
            // "1" keeps only products that have a relation for the shop and "2" keeps only those
            // without one. Any other value adds no condition.
            if (dicWhere.TryGetValue("RelationsType", out RelationsType) && !string.IsNullOrWhiteSpace(RelationsType))
            {
                switch (RelationsType)
                {
                    case "1":
                        filter.Append(" and qp.ID is not null");
                        break;
                    case "2":
                        filter.Append(" and qp.ID is null");
                        break;
                }
            }
            // Narrows to spec rows, stopped products or products deleted on the shop side. The
            // IsStop choice returns nothing unless isShowStop is true, because the default stop
            // filter below also adds p.isStop=0.
            if (dicWhere.TryGetValue("EcShopState", out EcShopState) && !string.IsNullOrWhiteSpace(EcShopState))
            {
                switch (EcShopState)
                {
                    case "IsSpec":
                        filter.Append(" and qp.IsSpec > 0");
                        break;
                    case "IsStop":
                        filter.Append(" and p.isStop > 0");
                        break;
                    case "IsEcDelete":
                        filter.Append(" and qp.IsEcDelete > 0");
                        break;
                }
            }
            // Matches the category tree by prefix of the parid code. With parID "00001", the
            // default form left(p.parid,5)=@ParID matches "00001" and any longer parid that starts
            // with it. OnlySibling=true narrows this to products whose parid equals it exactly.
            if (dicWhere.TryGetValue("ParID", out parID) && !string.IsNullOrWhiteSpace(parID))
            {
                db.AddInParam("ParID", parID);
                string OnlySibling;
                if (dicWhere.TryGetValue("OnlySibling", out OnlySibling) &&
                    !string.IsNullOrWhiteSpace(OnlySibling) && OnlySibling.ToBool())
                {
                    filter.Append(" and p.parid=@ParID");
                }
                else
                {
                    // The prefix length is the length of the supplied parID, written into the SQL
                    // as a number.
                    filter.Append(string.Format(" and left(p.parid,{0})=@ParID", parID.Length));
                }
            }

            if (dicWhere.TryGetValue("Standard", out standard) && !string.IsNullOrWhiteSpace(standard))
            {
                db.AddInParam("Standard", standard);
                filter.Append(" and p.Standard=@Standard");
            }
            if (dicWhere.TryGetValue("ModelType", out modelType) && !string.IsNullOrWhiteSpace(modelType))
            {
                // The key is ModelType, but the SQL parameter is named Type to match the p.Type
                // column.
                db.AddInParam("Type", modelType);
                filter.Append(" and p.Type=@Type");
            }
            // Stopped products are hidden unless isShowStop is present and converts to true. A
            // missing, blank or false value all add p.isStop=0.
            if (!dicWhere.TryGetValue("isShowStop", out isShowStop) ||
                string.IsNullOrWhiteSpace(isShowStop) || !isShowStop.ToBool())
            {
                filter.Append(" and p.isStop=0");
            }
            return filter.ToString();
        }

        /// <summary>
        /// 搜索线上商品
        /// </summary>
        /// <param name="ecShopSkuNo"></param>
        /// <param name="shopId"></param>
        /// <returns></returns>
        public override List<RaldalinProductRelations> GetRaldalinProductRelations(IDataBase db, string ecShopSkuNo, int shopId)
        {
            // Looks up products whose ERP code equals the shop SKU code exactly and returns at
            // most the first page of 10. pageCount starts at 1 and is used as the page index, and
            // the out argument then overwrites it.
            int count;
            int pageCount = 1;
            db.PageSize = 10;
            // The left join keeps an ERP product whose code matches even when the shop has no
            // relation for it, and its qp columns are then null.
            db.AddSelect("ptype p LEFT JOIN RaldalinProductRelations qp on p.prec=qp.ErpProductID and shopID=" + shopId,
                "p.prec");
            db.AddFilter("deleted=0");
            db.AddFilter("psonnum=0");
            db.ColumnNames = @"qp.ID,qp.EcShopProductID,qp.EcShopSkuID,qp.EcShopSkuNo,qp.EcShopSkuName,qp.EcShopSpecification,p.prec as ErpProductID,
                               p.pusercode as ErpProductNo,p.pfullname as ErpProductName,qp.CreateTime,qp.OwnerID,qp.OwnerNo,qp.OwnerName";
            db.AddFilter("p.pusercode =@ecShopSkuNo");
            // The code is trimmed before matching, so surrounding spaces in the shop SKU code do
            // not prevent a match. A null ecShopSkuNo throws here.
            db.AddInParam("ecShopSkuNo", ecShopSkuNo.Trim());
            DataTable dt = db.GetResultToTable(pageCount, out count, out pageCount);
            return dt.ToEntitiyList<RaldalinProductRelations>();
        }

        /// <summary>
        /// 根据线上商品ID获取ERP的类型ID
        /// </summary>
        /// <param name="skuID">线上商品ID</param>
        /// <returns></returns>
        public override string GetPtypeTypeIDBySkuID(IDataBase db, int shopID, string skuID, string skuOwnerID)
        {
            // Finds one relation row for this shop, SKU id and owner, then returns the ptypeid of
            // the product whose prec equals that relation's ErpProductID.
            string result;
            db.AddInParam("EcShopSkuID", skuID);
            db.AddInParam("OwnerID", skuOwnerID);
            db.AddInParam("shopID", shopID);
            string sql =
                "select ptypeid from ptype where Prec in (select top(1) ErpProductID from RaldalinProductRelations where EcShopSkuID=@EcShopSkuID and OwnerID=@OwnerID and shopID=@shopID)";

            // Both null and empty results are treated as not found.
            string _result = db.GetString(sql);
            if (string.IsNullOrEmpty(_result))
                result = "-2"; //跟wms约定，没有查询到返回-2，这个值不会与ptype表的ptypeid冲突，
            else
                result = _result;
            return result;
        }

        /// <summary>
        /// 删除ERP中已经不存在的商品的同步关系
        /// </summary>
        /// <returns></returns>
        public override void GetErpDeleteRaldalinProductRelations(IDataBase db, int shopId)
        {
            // Removes this shop's relations whose ErpProductID matches no ptype.prec at all. A
            // product that is only flagged deleted=1 still matches, so its relation stays. The
            // inner select spans every shop and the outer shopId condition limits the delete.
            string sql = "delete RaldalinProductRelations where ID in " +
                         "(select qp.ID from RaldalinProductRelations qp left join ptype p on p.prec=qp.ErpProductID\r\n" +
                         @" where p.prec is null) and shopId=" + shopId;
            db.ExecSQL(sql);

        }

        /// <summary>
        /// 获取需要同步或修改或删除的商品
        /// </summary>
        /// <param name="ErpProductNo">ERP商品编码</param>
        /// <param name="ErpProductName">ERP商品名称</param>
        /// <param name="pageCurrent">同步页码</param>
        /// <returns></returns>
        public override List<RaldalinProductRelations> GetProductCan(IDataBase db, string ErpProductNo,
            string ErpProductName, int shopID, int pageCurrent, int pageSize, out int rowCount)
        {
            // The relation table drives the query. Because the shop condition sits in the join's
            // ON clause, relations of other shops get a null p, and the p.prec filter below drops
            // them. The result is therefore this shop's relations whose ERP product still exists.
            db.PageSize = pageSize;
            db.AddSelect("RaldalinProductRelations qp LEFT JOIN ptype p on p.prec=qp.ErpProductID and qp.shopID=" + shopID,
                "qp.ErpProductID");
            db.AddFilter("p.prec is not null");

            db.ColumnNames =
                "p.prec as ErpProductID,p.pusercode as ErpProductNo,p.pfullname as ErpProductName ";
            // ERP code and name filters are added as Like conditions through the text-box helper.
            db.AddWhereByTextBox("p.pusercode", ErpProductNo, QueryOperator.Like);
            db.AddWhereByTextBox("p.pfullname", ErpProductName, QueryOperator.Like);
            int c;
            DataTable dt = db.GetResultToTable(pageCurrent, out rowCount, out c);
            return dt.ToEntitiyList<RaldalinProductRelations>();
        }
        /// <summary>
        /// 获取同步不成功的商品
        /// </summary>
        /// <param name="ErpProductNo">ERP商品编码</param>
        /// <param name="ErpProductName">ERP商品名称</param>
        /// <param name="pageCurrent">同步页码</param>
        /// <returns></returns>
        public override List<RaldalinProductRelations> GetProductCanNot(IDataBase db, RaldalinConfig raldalinConfig, string ErpProductNo,
            string ErpProductName, string ReasonType, int shopID, int pageCurrent, int pageSize, out int rowCount)
        {

            // Filtering and paging are done in the Raldalin_GetProductCanNot procedure. Parid is
            // passed empty and isPart as 0.
            db.AddInParam("Parid", "");
            db.AddInParam("ReasonType", ReasonType);
            db.AddInParam("usercode", ErpProductNo);
            db.AddInParam("fullname", ErpProductName);
            db.AddInParam("page", pageCurrent);
            db.AddInParam("pageSize", pageSize);
            db.AddInParam("shopId", shopID);
            db.AddInParam("isPart", 0);
            DataSet ds = db.GetDataSetByProc("Raldalin_GetProductCanNot");
            var dt = ds.Tables[0];
            // The procedure returns two result sets: the page of rows first, then a single cell
            // that holds the total count.
            rowCount = ds.Tables[1].Rows[0][0].ToString().ToInt32IfNull();
            return dt.ToEntitiyList<RaldalinProductRelations>();
        }
        /// <summary>
        /// 添加适合同步的商品
        /// </summary>
        /// <param name="db"></param>
        /// <param name="raldalinConfig"></param>
        /// <param name="shopID"></param>
        /// <param name="top">数量</param>
        public override List<RaldalinProductRelations> GetAddProduct(IDataBase db, RaldalinConfig raldalinConfig, int shopID,
            int top = 0)
        {
            // Turns the configured price indices into codes and falls back to the code at index 0
            // when an index is not in the map. With the built-in map, PriceType 3 gives "0002",
            // while PriceType 2 is absent and gives PriceTypeTest[0], which is "0001".
            db.AddInParam("shopId", shopID.ToString());
            db.AddInParam("PriceField", PriceTypeTest.ContainsKey(raldalinConfig.PriceType) ? PriceTypeTest[raldalinConfig.PriceType] : PriceTypeTest[0]);
            db.AddInParam("MktPriceField", PriceTypeTest.ContainsKey(raldalinConfig.MktPriceType) ? PriceTypeTest[raldalinConfig.MktPriceType] : PriceTypeTest[0]);
            db.AddInParam("costPriceField", "-");
            // Only uploadType separates this call from GetUpdateProduct's call to the same
            // procedure: 0 here, 1 there.
            db.AddInParam("uploadType", 0);
            db.AddInParam("pageIndex", 1);
            // top defaults to 0 and is passed through unchanged as the size argument.
            db.AddInParam("size", top);
            DataTable dt = db.GetDataTableByProc("Raldalin_GetUnSyncProduct");
            // The unsynced rows are enriched with volume and weight before they are returned.
            return GetVolumeAndWeight(db, raldalinConfig, shopID, dt);
        }

        /// <summary>
        /// 根据ERP商品统计字段自定义扩展字段填充体积和重量
        /// </summary>
        /// <param name="db"></param>
        /// <param name="raldalinConfig"></param>
        /// <param name="shopID"></param>
        /// <param name="dt"></param>
        /// <returns></returns>
        public List<RaldalinProductRelations> GetVolumeAndWeight(IDataBase db, RaldalinConfig raldalinConfig, int shopID, DataTable dt)
        {
            // Maps the rows to entities and then fills Volume and Weight from the ERP's custom
            // base-field table. A single query covers every ERPType in the list. The config
            // decides which columns to read: each ExtInfo KeyValue names a column in that table.
            var raldalinProduct = dt.ToEntitiyList<RaldalinProductRelations>();

            if (raldalinProduct != null && raldalinProduct.Count > 0)
            {
                // The ERPType values of all rows are joined into the text of the IN list.
                string typeId = raldalinProduct.Select(p => p.ERPType).ToJoinSqlString();
                string baseSQl = "select * from Xw_BS_BaseBsf where typeid in(" + typeId + ") and Mode='P'";

                // HH editions keep product fields in Xw_BS_BaseBsf rows with Mode 'P'. Any edition
                // whose enum name lacks "HHErp" reads Xw_BaseBsf instead.
                EnumErpType erptype = ErpVersion.GetErpType(shopID.ToString());
                if (!erptype.ToString().Contains("HHErp"))
                {
                    baseSQl = "select * from Xw_BaseBsf where typeid in(" + typeId + ")";
                }
                System.Data.DataTable dtpbsf = db.GetDataTable(baseSQl);
                if (dtpbsf != null && dtpbsf.Rows.Count > 0)
                {
                    string volumefiled = "";

                    //获取体积对应的ERP字段
                    RaldalinExtConfig volumeExtconfig = raldalinConfig.ExtInfo.Where(p => p.KeyWord == EnumIdentification._raldalin_product_volume.ToString()).FirstOrDefault();
                    // The configured KeyValue has to be a column of the base-field table, because
                    // dr[volumefiled] throws if that column does not exist.
                    if (volumeExtconfig != null && !volumeExtconfig.KeyValue.IsNullOrEmpty())
                    {
                        volumefiled = volumeExtconfig.KeyValue;
                    }

                    string weightfiled = "";

                    //获取重量对应的ERP字段
                    RaldalinExtConfig weightExtconfig = raldalinConfig.ExtInfo.Where(p => p.KeyWord == EnumIdentification._raldalin_product_weight.ToString()).FirstOrDefault();
                    if (weightExtconfig != null && !weightExtconfig.KeyValue.IsNullOrEmpty())
                    {
                        weightfiled = weightExtconfig.KeyValue;
                    }

                    // Each product is matched to its base-field row by typeid. A product with no
                    // row, or a field that is not configured, keeps whatever Volume or Weight it
                    // already had.
                    foreach (RaldalinProductRelations raldalin in raldalinProduct)
                    {
                        DataRow dr = dtpbsf.Select("typeid='" + raldalin.ERPType + "'").FirstOrDefault();
                        if (!volumefiled.IsNullOrEmpty())
                        {
                            if (dr != null)
                            {
                                raldalin.Volume = dr[volumefiled].ToString();
                            }
                        }
                        if (!weightfiled.IsNullOrEmpty())
                        {
                            if (dr != null)
                            {
                                raldalin.Weight = dr[weightfiled].ToString();
                            }
                        }
                    }

                }
            }

            return raldalinProduct;
        }

        /// <summary>
        /// 需要更新更新的商品
        /// </summary>
        /// <param name="db"></param>
        /// <param name="raldalinConfig"></param>
        /// <param name="shopID"></param>
        /// <param name="top"></param>
        /// <returns></returns>
        public override List<RaldalinProductRelations> GetUpdateProduct(IDataBase db, RaldalinConfig raldalinConfig, int shopID,
            int top = 0)
        {
            // Uses the same price-code fallback as GetAddProduct, including the reliance on index
            // 0 existing in the map.
            db.AddInParam("shopId", shopID.ToString());
            db.AddInParam("PriceField", PriceTypeTest.ContainsKey(raldalinConfig.PriceType) ? PriceTypeTest[raldalinConfig.PriceType] : PriceTypeTest[0]);
            db.AddInParam("MktPriceField", PriceTypeTest.ContainsKey(raldalinConfig.MktPriceType) ? PriceTypeTest[raldalinConfig.MktPriceType] : PriceTypeTest[0]);
            db.AddInParam("costPriceField", "-");
            // uploadType 1 asks the shared procedure for products to update rather than products
            // to add.
            db.AddInParam("uploadType", 1);
            db.AddInParam("pageIndex", 1);
            db.AddInParam("size", top);
            DataTable dt = db.GetDataTableByProc("Raldalin_GetUnSyncProduct");
            return GetVolumeAndWeight(db, raldalinConfig, shopID, dt);
        }

        /// <summary>
        /// 获取需要再次删除的商品
        /// </summary>
        /// <param name="db"></param>
        /// <param name="shopID"></param>
        /// <param name="top"></param>
        /// <returns></returns>
        public override List<RaldalinProductRelations> GetDeleteProduct(IDataBase db, int shopID, int top = 0)
        {
            // Selects this shop's relations whose ERP product is gone or flagged deleted=1. It
            // skips any that already have a raldalinProductFail row with state 3 for the shop.
            // Every row is tagged Reason '3'. Placeholder {0} is the shop and {1} the optional top
            // clause.
            string sql =
                @"select {1} qp.ID,qp.shopID,qp.ErpProductID,qp.ErpProductNo,qp.ErpProductName,qp.EcShopProductID,qp.EcShopSkuID,qp.EcShopSkuNo,qp.EcShopSkuName,qp.EcShopSpecification,qp.OwnerID,qp.OwnerNo,qp.OwnerName,'3' as Reason
            from RaldalinProductRelations qp LEFT JOIN ptype p on qp.ErpProductID=p.prec and qp.shopID={0}
            left join raldalinProductFail qpf on qpf.ErpProductID=qp.ErpproductID and qpf.shopID={0} and qpf.state=3
            where (p.prec is NULL or p.deleted=1) and qpf.ErpProductID is null and qp.shopID={0}";
            string topEntity = "";
            // top 0 leaves the clause empty, so there is no row limit. top=50 gives "select top 50
            // qp.ID,...".
            if (top != 0)
            {
                topEntity = "top " + top;
            }
            List<RaldalinProductRelations> qProductRelationsList = db.GetEntityList<RaldalinProductRelations>(string.Format(sql, shopID, topEntity));
            return qProductRelationsList;

        }

        /// <summary>
        /// 获取ERP未分析的商品
        /// </summary>
        /// <param name="keyword"></param>
        /// <returns></returns>
        public override List<PtypeInfo> GetErpUnAnalysisSpec(IDataBase db, string keyword, int shopID, int pageCurrent,
            int pageSize, out int rowCount)
        {
            // Pages through non-deleted leaf products that have no row in
            // RaldalinProductSpecAIResult, keyed on p.prec.
            db.PageSize = pageSize;
            db.AddSelect("ptype  p left join RaldalinProductSpecAIResult raldalin on p.prec=raldalin.ErpPtypeID", "p.prec");
            db.AddFilter("deleted=0");
            db.AddFilter("psonnum=0");
            db.AddFilter("raldalin.ID is null");
            db.ColumnNames =
                "ptypeid as PtypeID,pusercode as PUserCode,pfullname as PFullName,psonnum as Soncount,ParID,p.prec as Prec ";
            // The keyword is passed as a parameter and wrapped in % inside the SQL, which matches
            // it as a substring of the code or the name.
            if (!string.IsNullOrEmpty(keyword))
            {
                db.AddInParam("keyword", keyword);
                db.AddFilter(
                    $"(p.pusercode like '%'+@keyword+'%' or p.pfullname like '%'+@keyword+'%')");
            }

            int c;
            DataTable dt = db.GetResultToTable(pageCurrent, out rowCount, out c);
            return dt.ToEntitiyList<PtypeInfo>();
        }

        /// <summary>
        /// 获取ERP分析过的商品
        /// </summary>
        /// <param name="keyword"></param>
        /// <returns></returns>
        public override List<PtypeInfo> GetErpAnalysisSpec(IDataBase db, string keyword, int shopID, int pageCurrent,
            int pageSize, out int rowCount)
        {
            // The inverse of GetErpUnAnalysisSpec: only products that already have a spec result
            // row.
            db.PageSize = pageSize;
            db.AddSelect("ptype  p left join RaldalinProductSpecAIResult raldalin on p.prec=raldalin.ErpPtypeID", "p.prec");
            db.AddFilter("deleted=0");
            db.AddFilter("psonnum=0");
            db.AddFilter("raldalin.ID is not null");
            db.ColumnNames =
                "ptypeid as PtypeID,pusercode as PUserCode,pfullname as PFullName,psonnum as Soncount,ParID,p.prec as Prec ";
            if (!string.IsNullOrEmpty(keyword))
            {
                db.AddInParam("keyword", keyword);
                db.AddFilter(
                    $"(p.pusercode like '%'+@keyword+'%' or p.pfullname like '%'+@keyword+'%')");
            }

            int c;
            DataTable dt = db.GetResultToTable(pageCurrent, out rowCount, out c);
            return dt.ToEntitiyList<PtypeInfo>();
        }

        /// <summary>
        /// Pages through spec groups, meaning ErpGroupPtypeId values with more than one result row.
        /// Subquery b gives specNum per group, and each group id is joined to ptype as a prec.
        /// Subquery c counts how many group members have a relation for this shop (SyncNum), so the
        /// list shows each group's own product with its sync progress.
        /// </summary>
        public override QueryListResult<PtypeInfo> GetErpProductSpecList(IDataBase db, QueryPageParam param)
        {
            var keyword = param.keyword;
            int shopID = param.shopId;
            int pageCurrent = param.pageIndex;
            int pageSize = param.pageSize;

            int rowCount = 0;
            db.PageSize = pageSize;
            string sql = @"(select ErpGroupPtypeId,COUNT(id) as specNum from RaldalinProductSpecAIResult GROUP BY ErpGroupPtypeId HAVING COUNT(id)>1) b
                            left join ptype p on b.ErpGroupPtypeId=p.prec";
            sql += $@" left join (select a.ErpGroupPtypeID,COUNT(b.ErpProductID) SyncNum from RaldalinProductSpecAIResult a inner join RaldalinProductRelations b on a.ErpPtypeID = b.ErpProductID and b.shopId={shopID} group by a.ErpGroupPtypeID) c on b.ErpGroupPtypeID = c.ErpGroupPtypeID ";
            db.AddSelect(sql, "p.prec");
            db.AddFilter("deleted=0");
            db.AddFilter("isstop = 0");
            db.AddFilter("psonnum=0");
            string SyncState = "";
            // "0" means no member is synced, "1" means all are synced and "2" means partly synced.
            // For example, specNum 3 with SyncNum 1 matches only "2". A group with no c row counts
            // as 0 through isnull. extParam is read without a null check.
            if (param.extParam.ContainsKey("SyncState"))
            {
                SyncState = param.extParam["SyncState"].ToString();
                switch (SyncState)
                {
                    case "0":
                        db.AddFilter("isnull(c.SyncNum,0) = 0");
                        break;
                    case "1":
                        db.AddFilter("specNum = isnull(c.SyncNum,0)");
                        break;
                    case "2":
                        db.AddFilter("specNum > isnull(c.SyncNum,0) and isnull(c.SyncNum,0) > 0 ");
                        break;
                }
            }
            // ParID is filled with the group id, so callers get the group key in that field.
            db.ColumnNames =
                "ptypeid as PtypeID,pusercode as PUserCode,pfullname as PFullName,psonnum as Soncount,p.prec as Prec,specNum,b.ErpGroupPtypeId as ParID,isnull(c.SyncNum,0) as SyncNum ";
            if (!string.IsNullOrEmpty(keyword))
            {
                db.AddInParam("keyword", keyword);
                db.AddFilter(
                    $"(p.pfullname like '%'+@keyword+'%')");
            }

            int pageCount;
            var dt = db.GetResultToTable(pageCurrent, out rowCount, out pageCount);
            var result = new QueryListResult<PtypeInfo>()
            {
                pagesize = pageSize,
                count = rowCount,
                pageindex = pageCurrent,
                list = dt.ToEntitiyList<PtypeInfo>(),
                pagecount = pageCount
            };
            return result;
        }

        /// <summary>
        /// Lists the members of one spec group with their prices for the configured price and
        /// market-price types, unit names and rates for Ordid 0 to 2, and CostPrice fixed at -1.00.
        /// The price map is indexed directly here without the index-0 fallback, so an index missing
        /// from the map throws KeyNotFoundException.
        /// </summary>
        public override List<RaldalinProductRelations> GetErpProductSpecResultListByPrec(IDataBase db, int shopID, int prec, bool haveSetRelation = false)
        {
            var raldalinConfig = new RaldalinDal().GetRaldalinConfig(db, shopID.ToString());
            string sql = $@"
                select p.prec as ErpProductID,p.pusercode as ErpProductNo,p.pfullname as ErpProductName,[Standard] package,p.[Type] as modelType,
                    -1.00 as CostPrice,
                (select top 1 price from xw_P_PtypePrice where PRTypeId='{PriceTypeTest[raldalinConfig.MktPriceType]}' AND UnitID=0 and Ptypeid=p.ptypeid) as mktPrice,
                (select top 1 price from xw_P_PtypePrice where PRTypeId='{PriceTypeTest[raldalinConfig.PriceType]}' AND UnitID=0 and Ptypeid=p.ptypeid) as Price,
                (SELECT Unit1 FROM xw_PtypeUnit where PTypeId=p.ptypeid and Ordid=0) as Unit,
                (SELECT Unit1 FROM xw_PtypeUnit where PTypeId=p.ptypeid and Ordid=1) as bigunit1,
                (SELECT URate FROM xw_PtypeUnit where PTypeId=p.ptypeid and Ordid=1) as UnitRate1,
                (SELECT Unit1 FROM xw_PtypeUnit where PTypeId=p.ptypeid and Ordid=2) as bigunit2,
                (SELECT URate FROM xw_PtypeUnit where PTypeId=p.ptypeid and Ordid=2) as UnitRate2
                from  ptype p
                where p.prec in
                (
                select ErpPtypeId from RaldalinProductSpecAIResult  where ErpGroupPtypeId={prec}
                )
               ";
            // By default, members that already have a relation for this shop are left out.
            // haveSetRelation=true keeps them.
            if (!haveSetRelation)
            {
                sql += $@" AND Not EXISTS (select ErpProductID from RaldalinProductRelations where ErpProductID=p.prec and shopId={shopID}) ";
            }
            return db.GetDataTable(sql).ToEntitiyList<RaldalinProductRelations>();
        }

        /// <summary>
        /// Returns null for a null or empty SKU list. Otherwise it runs two statements in one
        /// batch: related products for the shop whose EcShopSkuID is in the list, then those
        /// products' units with the price stored under '0001' and each unit's barcode.
        /// </summary>
        public override PtypeQuery GetProductByEcshopSkuIds(IDataBase db, QueryPtypeParam queryParam)
        {
            int shopID = queryParam.shopID;
            List<string> skuIds = queryParam.skuIds;
            if (skuIds == null || skuIds.Count == 0)
                return null;
            // getDefaultInSql supplies the IN-list text and addRaldalinParamTable registers the
            // values it reads. Both statements in the batch reuse that same text and therefore the
            // same values.
            string skus = RaldalinTableParamHelper.getDefaultInSql();
            RaldalinTableParamHelper.addRaldalinParamTable(db, skuIds);
            // The where clause repeats the relation's shop and prec conditions, so the left join
            // returns only related products, the same rows an inner join would give.
            string sql = $@"
            select a.ptypeid,a.prec,a.pfullname,b.EcShopSkuID,b.EcShopProductID,0 as PjobManCode,a.costMode,
            (SELECT top 1 BarCode FROM xw_PtypeBarCode where UnitID=0 and PTypeId=a.ptypeid) as barCode
           from 
            ptype a
            left JOIN RaldalinProductRelations b on a.prec=b.ErpProductID and b.shopID='{shopID}'
            where a.prec=b.ErpProductID and b.shopID='{shopID}' and b.EcShopSkuID in ({skus});
            
           SELECT xwp.Unit1, xwp.URate,xwp.Ordid,xwp.IsBase,xwp.PTypeId,isnull(b.price,0) as RetailPrice,
            (SELECT top 1 BarCode FROM xw_PtypeBarCode where UnitID=xwp.OrdId and PTypeId=xwp.ptypeid) as barCode
           FROM xw_PtypeUnit xwp
           left join  xw_P_PtypePrice b on xwp.ptypeid=b.ptypeid and xwp.OrdId=b.UnitId and b.PRtypeid='0001'
           where xwp.PTypeId in (
	            select a.ptypeid from ptype a
	            left JOIN RaldalinProductRelations b on a.prec=b.ErpProductID and b.shopID='{shopID}'
	            where a.prec=b.ErpProductID and b.shopID='{shopID}' and b.EcShopSkuID in ({skus})
            );";
            var ds = db.GetDataSet(sql);
            // Tables[0] and Tables[1] follow the order of the two statements in the batch.
            return new PtypeQuery
            {
                ptype = ds.Tables[0],
                ptypeUnits = ds.Tables[1],
            };
        }

        /// <summary>
        /// Pages through this shop's relations whose ERP product exists in Ptype (inner join), with
        /// each one's custom-field sync log where one exists. The filter fragment is added inside
        /// the derived table y, and paging runs on y.Id.
        /// </summary>
        public override List<RaldalinProductCustomFieldLog> GetProductCustomFieldLogList(IDataBase db,
            QueryPageParam query)
        {
            var filter = new StringBuilder();
            string keyword = null;
            // The keyword matches the ERP code exactly or the ERP name as a substring.
            if (query.dicWhere.TryGetValue("keyword", out keyword) && !string.IsNullOrWhiteSpace(keyword))
            {
                filter.Append(" and (qp.ErpProductNo=@ErpProductNo or qp.ErpProductName like @ErpProductName)");
                db.AddInParam("ErpProductNo", keyword);
                db.AddInParam("ErpProductName", "%" + keyword + "%");
            }
            string erpProductId = null;
            if (query.dicWhere.TryGetValue("erpProductId", out erpProductId) && !string.IsNullOrWhiteSpace(erpProductId))
            {
                filter.Append(" and qp.ErpProductId=@ErpProductId");
                db.AddInParam("ErpProductId", erpProductId);
            }
            string selectType = null;
            // "1" keeps relations that have a log row and "2" keeps those without one. Other
            // values add nothing.
            if (query.dicWhere.TryGetValue("selectType", out selectType) && !string.IsNullOrWhiteSpace(selectType))
            {
                switch (selectType)
                {
                    case "1":
                        filter.Append(" and qpcf.Id is not null");
                        break;
                    case "2":
                        filter.Append(" and qpcf.Id is null");
                        break;
                }
            }
            string parID = null;
            // Unlike GetProductWhereByDicWhere, this is always a prefix (subtree) match, with no
            // OnlySibling option.
            if (query.dicWhere.TryGetValue("parID", out parID) && !string.IsNullOrWhiteSpace(parID))
            {
                db.AddInParam("parID", parID);
                filter.Append(string.Format(" and left(p.parid,{0})=@ParID", parID.Length));
            }

            string syncState;
            if (query.dicWhere.TryGetValue("syncState", out syncState) && !string.IsNullOrWhiteSpace(syncState))
            {
                // Sync state 0 means no log row yet. Any other value must equal the log's
                // SyncState.
                int _syncState = syncState.ToInt32IfNullOrEmpty();
                db.AddInParam("syncState", _syncState);
                if (_syncState == 0)
                {
                    filter.Append(" and qpcf.Id is null");
                }
                else
                    filter.Append(" and qpcf.SyncState=@syncState");
            }
            else
                filter.Append(" and (qpcf.Id is null or qpcf.SyncState<>2)");

            string sql = $@"select 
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
                            INNER JOIN Ptype p on p.prec = qp.ErpProductId
                            LEFT JOIN [RaldalinProductCustomFieldLog] qpcf on qpcf.ErpProductId=qp.ErpProductID and qpcf.ShopId=@ShopId
                            where qp.ShopId=@ShopId
            {filter}";
            db.AddInParam("ShopId", query.shopId);
            db.PageSize = query.pageSize;
            db.AddSelect("(" + sql + ")y", "y.Id");
            int pageC;
            int rowC;
            var dt = db.GetResultToTable(query.pageIndex, out rowC, out pageC);
            query.rowCount = rowC;
            query.pageCount = pageC;
            return dt.ToEntitiyList<RaldalinProductCustomFieldLog>();
        }

        /// <summary>
        /// Returns the product custom fields with display labels. HH editions take every visible
        /// field with its caption from Xw_BaseInfoCustomFields. Other editions take only visible
        /// xw_bsf* fields, then look up captions in xw_fieldconfig by the field name the switch
        /// assigns.
        /// </summary>
        public override List<CustomFieldData> GetCustomFieldData(IDataBase db, int shopId)
        {
            EnumErpType type = ErpVersion.GetErpType(shopId.ToString());
            List<CustomFieldData> dataList = null;
            if (type.ToString().Contains("HHErp"))
            {
                string sql = @"SELECT x.ControlName AS DataField,b.DisplayCaption AS Label 
            FROM Xw_CustomFields x
                LEFT JOIN Xw_BaseInfoCustomFields b ON x.ControlName = b.ControlName
            WHERE x.Visible = 1;";
                dataList = db.GetDataTable(sql).ToEntitiyList<CustomFieldData>();
            }
            else
            {
                string sql = "select ControlName AS DataField from Xw_CustomFields " +
                             " where Visible=1 and ControlName like 'xw_bsf%'";
                var dt = db.GetDataTable(sql);
                dataList = dt.ToEntitiyList<CustomFieldData>();
                if (dataList != null && dataList.Count > 0)
                {

                    dt = db.GetDataTable("select * from xw_fieldconfig");
                    if (dt != null && dt.Rows.Count > 0)
                    {
                        string fieldname = "";
                        // xw_bsf1 to xw_bsf4 are mapped to fixed field names. The row whose
                        // fieldname equals that name supplies displaycaption as the label.
                        dataList.ForEach(x =>
                        {
                            switch (x.DataField)
                            {
                                case "xw_bsf1":
                                    fieldname = "商品自定义一";
                                    break;
                                case "xw_bsf2":
                                    fieldname = "商品自定义二";
                                    break;
                                case "xw_bsf3":
                                    fieldname = "商品自定义三";
                                    break;
                                case "xw_bsf4":
                                    fieldname = "商品自定义四";
                                    break;
                            }
                            DataRow row = dt.Select("fieldname='" + fieldname + "'").FirstOrDefault();
                            if (row != null)
                            {
                                x.Label = row["displaycaption"].ToString();
                            }
                        });
                    }
                }
            }
            // Any field still without a label gets one derived from its column name. For example,
            // "xw_bsf7" becomes "商品自定义7".
            if (dataList != null && dataList.Count > 0)
            {
                dataList.ForEach(x =>
                {
                    if (x.Label.IsNullOrEmpty())
                    {
                        x.Label = x.DataField.Replace("xw_bsf", "商品自定义");
                    }
                });
            }
            return dataList;
        }

        /// <summary>
        /// Reads the columns listed in the shop's _raldalin_addEcShopSku_customField setting for
        /// the given products. It returns null when the config has no ExtInfo, no product ids are
        /// given, the setting is empty, or the query returns no table. Each row becomes an
        /// ERPCustomField, and all its columns are kept in OtherColumn.
        /// </summary>
        public override List<ERPCustomField> GetERPCustomFieldList(IDataBase db, List<string> productIdList, int shopId)
        {

            // The base-field join follows the same edition rule as GetVolumeAndWeight:
            // Xw_BS_BaseBsf with Mode 'P' for HH editions and Xw_BaseBsf otherwise.
            string join = "LEFT JOIN Xw_BS_BaseBsf pc ON p.ptypeid=pc.typeid and pc.Mode='P'";
            EnumErpType type = ErpVersion.GetErpType(shopId.ToString());
            if (!type.ToString().Contains("HHErp"))
            {
                join = "LEFT JOIN Xw_BaseBsf pc ON p.ptypeid=pc.typeid";
            }

            var raldalinDal = new RaldalinDal();
            var raldalinConfig = raldalinDal.GetRaldalinConfig(db, shopId.ToString());

            if (raldalinConfig?.ExtInfo == null || raldalinConfig.ExtInfo.Count <= 0)
                return null;
            if (productIdList == null || !productIdList.Any())
                return null;
            // Ids are converted to integers and de-duplicated, so ["12","12","7"] gives 12 and 7
            // in the IN list.
            var ids = productIdList.Select(i => i.ToInt32IfNullOrEmpty()).ToList().Distinct();
            var fileds =
                raldalinConfig.ExtInfo.Find(x => x.KeyWord.ToEnum<EnumIdentification>() == EnumIdentification._raldalin_addEcShopSku_customField)?
                    .KeyValue;
            if (string.IsNullOrEmpty(fileds))
                return null;

            // The setting is select-list text. The names OutFactoryDate, JobNumber and
            // ValidityPeriod are swapped for subqueries on fn_GoodsStocks. Each subquery is
            // limited to the stocks linked to this shop through RaldalinStorageRelations and takes
            // the row with the earliest OutFactoryDate.
            if (fileds.Contains("OutFactoryDate"))
            {
                fileds = fileds.Replace("OutFactoryDate", string.Format(@"(select  top 1 CONVERT(varchar(100),OutFactoryDate, 23)  
                                            from fn_GoodsStocks() 
                                            Where PtypeId=p.ptypeid 
                                            and  ktypeid in 
                                            (
                                            select b.ktypeid from RaldalinStorageRelations a
                                            inner join stock b on  a.ErpStorageID=b.krec where shopID={0})
                                            order by OutFactoryDate ASC
                                            ) as OutFactoryDate", shopId));
            }
            if (fileds.Contains("JobNumber"))
            {
                fileds = fileds.Replace("JobNumber", string.Format(@"(select  top 1 JobNumber  
                                            from fn_GoodsStocks() 
                                            Where PtypeId=p.ptypeid 
                                            and  ktypeid in 
                                            (
                                            select b.ktypeid from RaldalinStorageRelations a
                                            inner join stock b on  a.ErpStorageID=b.krec where shopID={0})
                                            order by OutFactoryDate ASC
                                            ) as JobNumber", shopId));
            }
            if (fileds.Contains("ValidityPeriod"))
            {
                fileds = fileds.Replace("ValidityPeriod", string.Format(@"(select  top 1 UsefulEndDate
                                            from fn_GoodsStocks() 
                                            Where PtypeId=p.ptypeid 
                                            and  ktypeid in 
                                            (
                                            select b.ktypeid from RaldalinStorageRelations a
                                            inner join stock b on  a.ErpStorageID=b.krec where shopID={0})
                                            order by OutFactoryDate ASC
                                            ) as ValidityPeriod", shopId));
            }
            db.AddInParam("ProductIds", string.Join(",", ids));
            db.AddInParam("filed", fileds);

            // The setting's text goes straight after p.prec in the select list, so it must be
            // valid column-list SQL for ptype p and the joined pc table.
            string sql = @"select 
                                p.prec as ErpProductId,
                                " + fileds + @"
                            from ptype p
                            " + join + @"
                            where p.prec in(" + string.Join(",", ids) + ")";
            var dt = db.GetDataTable(sql);
            if (dt == null)
                return null;
            var dic = new Dictionary<string, object>();
            var result = new List<ERPCustomField>();
            foreach (DataRow row in dt.Rows)
            {
                // A fresh dictionary of every column in the row is made for each row, so each
                // result carries its own OtherColumn.
                dic = row.ToDictionary(false, false);
                ERPCustomField obj = row.ToEntity<ERPCustomField>();
                obj.OtherColumn = dic;
                result.Add(obj);
            }
            return result;
        }

        /// <summary>
        /// Groups non-deleted, non-stopped leaf products by full name. specNum is the group size,
        /// syncNum counts products with that name that have a relation for this shop, and rec, the
        /// group's smallest prec, serves as the paging key.
        /// </summary>
        public override QueryListResult<PtypeInfo> GetErpProductSpecByNameList(IDataBase db, QueryPageParam param)
        {

            var keyword = param.keyword;
            int shopID = param.shopId;
            int pageCurrent = param.pageIndex;
            int pageSize = param.pageSize;

            int rowCount = 0;
            db.PageSize = pageSize;
            string where = "";
            if (!string.IsNullOrEmpty(keyword))
            {
                db.AddInParam("keyword", keyword);
                where = $@" and ( p.pfullname like '%'+@keyword+'%')";

            }
            // These filters go through AddFilter and so apply to the outer paged select over y,
            // where specNum and SyncNum are plain columns. "0" means none synced, "1" all synced
            // and "2" partly synced.
            if (param.extParam.ContainsKey("SyncState"))
            {
                string SyncState = param.extParam["SyncState"].ToString();
                switch (SyncState)
                {
                    case "0":
                        db.AddFilter("SyncNum=0");
                        break;
                    case "1":
                        db.AddFilter("specNum = SyncNum");
                        break;
                    case "2":
                        db.AddFilter("specNum >SyncNum and SyncNum > 0 ");
                        break;
                }
            }
            string having = "";
            string IsSepc;
            // "0" keeps names used by a single product and "1" keeps names shared by several.
            // Other values add no having clause.
            if (param.dicWhere.TryGetValue("IsSepc", out IsSepc) && !string.IsNullOrWhiteSpace(IsSepc))
            {
                switch (IsSepc)
                {
                    case "0":
                        having = " having COUNT(0)=1";
                        break;
                    case "1":
                        having = " having COUNT(0)>1";
                        break;
                }
            }
            string sql = $@"
                       select * from (  select min(prec) as rec,pFullName as PFullName,MIN(pUserCode) as PUserCode,COUNT(0) as specNum,
                          (
                             SELECT COUNT(0) FROM ptype a  
                             INNER JOIN RaldalinProductRelations b ON a.prec=b.erpProductId AND b.shopId={shopID}
                             WHERE a.PFullName=p.PFullName
                           ) AS syncNum
                        from ptype p
                        where  soncount=0 and deleted=0 and isStop=0  {where}
                        group  by  pFullName {having} ) c

                    ";
            // The grouped query is wrapped as derived table y and paged on y.rec.
            db.AddSelect("(" + sql + ")y", "y.rec");

            int pageCount;
            var dt = db.GetResultToTable(pageCurrent, out rowCount, out pageCount);
            var result = new QueryListResult<PtypeInfo>()
            {
                pagesize = pageSize,
                count = rowCount,
                pageindex = pageCurrent,
                list = dt.ToEntitiyList<PtypeInfo>(),
                pagecount = pageCount
            };

            return result;
        }

        /// <summary>
        /// Lists the non-deleted leaf products whose full name equals the given name exactly, with
        /// barcode, configured prices, units and rates. The price map is indexed directly, so a
        /// configured index missing from the map throws.
        /// </summary>
        public override List<RaldalinProductRelations> GetErpProductSpecResultListByName(IDataBase db, QuerySpecParam param)
        {
            int ShopId = param.ShopId;
            string ErpProductName = param.ErpProductName;
            bool HaveSetRelation = param.HaveSetRelation;
            var raldalinConfig = new RaldalinDal().GetRaldalinConfig(db, ShopId.ToString());
            string sql = $@"
                select p.prec as ErpProductID,p.pusercode as ErpProductNo,p.pfullname as ErpProductName,[Standard] package,p.[Type] as modelType,
                (SELECT top 1 BarCode FROM xw_PtypeBarCode where UnitID=0 and PTypeId=p.ptypeid) as barCode,
                    -1.00 as CostPrice,
                (select top 1 price from xw_P_PtypePrice where PRTypeId='{PriceTypeTest[raldalinConfig.MktPriceType]}' AND UnitID=0 and Ptypeid=p.ptypeid) as mktPrice,
                (select top 1 price from xw_P_PtypePrice where PRTypeId='{PriceTypeTest[raldalinConfig.PriceType]}' AND UnitID=0 and Ptypeid=p.ptypeid) as Price,
                (SELECT Unit1 FROM xw_PtypeUnit where PTypeId=p.ptypeid and Ordid=0) as Unit,
                (SELECT Unit1 FROM xw_PtypeUnit where PTypeId=p.ptypeid and Ordid=1) as bigunit1,
                (SELECT URate FROM xw_PtypeUnit where PTypeId=p.ptypeid and Ordid=1) as UnitRate1,
                (SELECT Unit1 FROM xw_PtypeUnit where PTypeId=p.ptypeid and Ordid=2) as bigunit2,
                (SELECT URate FROM xw_PtypeUnit where PTypeId=p.ptypeid and Ordid=2) as UnitRate2
                from  ptype p
                where p.pfullname=@pfullname and  p.soncount=0 and p.deleted=0
               ";
            // Products that already have a relation for this shop are left out unless
            // HaveSetRelation is true.
            if (!HaveSetRelation)
            {
                sql += $@" AND Not EXISTS (select ErpProductID from RaldalinProductRelations where ErpProductID=p.prec and shopId={ShopId}) ";
            }
            db.AddInParam("pfullname", ErpProductName);
            return db.GetDataTable(sql).ToEntitiyList<RaldalinProductRelations>();
        }

        #endregion



        #region 创建商品

        /// <summary>
        /// 创建ERP商品基本信息
        /// </summary>
        /// <param name="cfg"></param>
        /// <param name="sku"></param>
        /// <returns></returns>
        protected override ImportProductResult AddProductToERP(IDataBase db, RaldalinConfig cfg, Sku sku)
        {
            // The new product goes under the parent category set in the config, or "00000" when
            // none is set. Its name and SKU code come from the shop SKU, and most other fields get
            // blank or zero defaults.
            string parId = getInsertProductParentId(cfg);
            #region SQL参数赋值

            db.AddInParam("Parid", parId);
            db.AddInParam("FullName", sku.skuName);
            db.AddInParam("UserCode", sku.skuNo);
            db.AddInParam("Name", sku.skuName);
            // NamePy gets PinyinHelper's conversion of the SKU name.
            db.AddInParam("NamePy", PinyinHelper.GetPYString(sku.skuName));
            db.AddInParam("Replace", "");
            db.AddInParam("Type", "");
            db.AddInParam("Standard", "");
            db.AddInParam("Area", "");
            db.AddInParam("CostMode", 0);
            db.AddInParam("property", 0);
            db.AddInParam("LifeDay", 0);
            // The comment records which shop the product was created for.
            db.AddInParam("Comment", "线上自动下载商品shopId:" + cfg.shopID);
            db.AddInParam("IsStop", 0);
            db.AddInParam("SideUnit", "");
            db.AddInParam("pgManCode", 0);
            db.AddInParam("snManCode", 0);
            db.AddInParam("PJobManCode", 0);
            db.AddInParam("Pgholunit", "");
            db.AddInParam("Pgholunitrate", 1);
            db.AddInParam("PPTypeid", "");
            db.AddInParam("KWManCode", 0);
            db.AddInParam("IsWeight", 0);
            db.AddInParam("DefBtypeID", "");
            db.AddInParam("PoolDiscount", 0);
            db.AddInParam("DefaultTax", 0);
            db.AddInParam("AllowModifyPrice", 0);
            db.AddInParam("SourceWayZZ", -1);
            db.AddInParam("SourceWayWG", -1);
            db.AddInParam("SourceWayWW", -1);
            // The procedure reports the new ptypeid and an error text through these 50-character
            // output parameters.
            db.AddOutParam("RltTypeID", DbType.String, 50);
            db.AddOutParam("errorValue", DbType.String, 50);
            db.AddInParam("uErueMode", 0);//是否客户网店相关相关字段

            #endregion

            // The return parameter must be registered before ExecProc so that GetReturnValue can
            // read the procedure's result code afterwards.
            db.AddReturnParam();
            db.ExecProc("p_hh_BasicInsertP");
            // Both outputs are read straight after the call and before the return code is checked,
            // so errorValue can be added to a failure message.
            string typeId = db.GetOutParamValue<string>("RltTypeID");
            string errorValue = db.GetOutParamValue<string>("errorValue");
            try
            {
                int rt = db.GetReturnValue<int>();
                // A negative return code means failure. Known codes get a message prefix and
                // unknown ones an empty prefix, then the code and any errorValue are appended. For
                // example, rt=-103 with errorValue "E" gives "父目录已不存在;rt=-103;errorValue=E".
                if (rt < 0)
                {
                    string message = null;
                    switch (rt)
                    {
                        case -102:
                        case -108:
                        case -109:
                            message = "父目录已经被使用，不能再分类";
                            break;
                        case -103:
                        case -1134:
                            message = "父目录已不存在";
                            break;
                        case -1052:
                            message = "";
                            break;
                        default:
                            message = "";
                            break;
                    }
                    message += $";rt={rt}";
                    if (!string.IsNullOrWhiteSpace(errorValue))
                    {
                        message += ";errorValue=" + errorValue;
                    }
                    // The exception is caught below and turned into a result with code -100.
                    throw new BusinessException(message, -100);
                }
                // The new product is read back and must be active, non-deleted and a leaf. If it
                // is not found, the result has code -1 and names the typeid.
                PtypeInfo ptypeInfo = GetErpPtypeByTypeId(db, typeId);
                if (ptypeInfo == null)
                {
                    throw new BusinessException("获取商品信息失败，商品typeid=" + typeId, -1);
                }
                // Units, barcodes and prices are written only after the product row is confirmed.
                // If that write fails, the result has code -100.
                if (!AddProductBarCode(db, typeId, sku, cfg))
                {
                    throw new BusinessException("添加条码失败", -100);
                }
                // On success, message carries errorValue, which can be non-empty even though the
                // call succeeded.
                return new ImportProductResult()
                {
                    IsSuccess = true,
                    code = 0,
                    ptypeId = typeId,
                    prec = ptypeInfo.Prec.ToString(),
                    message = errorValue
                };
            }
            catch (BusinessException ex)
            {
                // Only BusinessException becomes a result object. Any other exception propagates
                // to the caller.
                return new ImportProductResult()
                {
                    code = ex.Code,
                    message = ex.Message
                };
            }
        }

        /// <summary>
        /// Finds a product by ptypeid, but only if it is active, non-deleted and a leaf.
        /// </summary>
        protected virtual PtypeInfo GetErpPtypeByTypeId(IDataBase db, string typeId)
        {
            string sql = @"select prec,pusercode,pfullname,ptypeid,soncount 
                        from ptype where  isStop=0 and deleted=0 and soncount=0 and ptypeid=@typeId";
            db.AddInParam("typeId", typeId);
            return db.GetDataRow(sql).ToEntity<PtypeInfo>();
        }

        /// <summary>
        /// 适合添加的ERP商品父类ID
        /// </summary>
        /// <returns></returns>
        protected string getInsertProductParentId(RaldalinConfig config)
        {

            // The parent category comes from the _raldalin_erp_add_product setting, and a missing
            // or empty value becomes "00000".
            string parId = config.ExtInfo.Find(x => x.KeyWord == EnumIdentification._raldalin_erp_add_product.ToString())?.KeyValue;
            if (string.IsNullOrEmpty(parId))
            {
                parId = "00000";
            }

            return parId;
        }


        /// <summary>
        /// 通过条码查询ERP中符合商品
        /// </summary>
        /// <param name="barcode"></param>
        /// <returns></returns>
        protected override PtypeInfo GetErpPtypeByEcshopBarcode(IDataBase db, RaldalinConfig cfg, string barcode)
        {
            // Joins the barcode table so that a barcode on any unit of an active, non-deleted leaf
            // product can match.
            string sql = @"select a.prec,a.pusercode,a.pfullname,a.ptypeid,a.soncount 
                        from  ptype a inner join  xw_PtypeBarCode b on b.PTypeId=a.ptypeid where  a.isStop=0 and a.deleted=0 and a.soncount=0 and b.BarCode=@BarCode";
            db.AddInParam("BarCode", barcode);
            return db.GetDataRow(sql).ToEntity<PtypeInfo>();
        }

        protected override PtypeInfo GetErpPtypeByEcshopSkuNo(IDataBase db, RaldalinConfig cfg, string skuNo)
        {
            // Exact match on the ERP user code, limited to active, non-deleted leaf products.
            string sql = @"select prec,pusercode,pfullname,ptypeid,soncount 
                        from ptype where  isStop=0 and deleted=0 and soncount=0 and pusercode=@pusercode";
            db.AddInParam("pusercode", skuNo);
            return db.GetDataRow(sql).ToEntity<PtypeInfo>();
        }

        protected override PtypeInfo GetErpPtypeByEcshopName(IDataBase db, RaldalinConfig cfg, string skuName)
        {
            // Exact match on the full name, with the same active, non-deleted leaf conditions.
            string sql = @"select prec,pusercode,pfullname,ptypeid,soncount 
                        from ptype where  isStop=0 and deleted=0 and soncount=0 and pfullname=@pfullname";
            db.AddInParam("pfullname", skuName);
            return db.GetDataRow(sql).ToEntity<PtypeInfo>();
        }

        /// <summary>
        /// 添加商品条码
        /// </summary>
        /// <param name="sku"></param>
        /// <param name="pTypeId"></param>
        /// <returns></returns>
        protected virtual bool AddProductBarCode(IDataBase db, string pTypeId, Sku sku, RaldalinConfig cfg)
        {
            // Resolves the price-type configs for the sale, market and cost prices. The cost price
            // uses GetMktPriceType, which knows only indices 1 and 2. A null config means no price
            // row of that kind is written.
            PriceFieldConfig priceConfig = GetPriceFieldConfigByRaldalinIndex(db, cfg.PriceType);
            PriceFieldConfig mktPriceConfig = GetPriceFieldConfigByRaldalinIndex(db, cfg.MktPriceType);
            var costPrice = GetMktPriceType(db, cfg.CostPriceType);
            // Clears the product's existing units, barcodes and prices first, so the rebuild
            // replaces rows instead of adding duplicates. This runs as its own statement before
            // the insert batch.
            db.ExecSQL("delete from xw_PtypeUnit where PTypeId = '" + pTypeId +
                       "'; delete from xw_PtypeBarCode where PTypeId = '" + pTypeId +
                       "';delete from xw_P_PtypePrice where PTypeId = '" + pTypeId + "'");
            string sql = "";
            // ordId is the unit's position in sku.units and becomes both Ordid and the price and
            // barcode UnitID. The first unit is 0, the unit other queries in this class read with
            // Ordid=0 or UnitID=0.
            int ordId = 0;
            foreach (Unit unit in sku.units)
            {
                string keyid = "{" + Guid.NewGuid().ToString() + "}";
                // Parameter names are suffixed with ordId so that every unit's values can share
                // one batch without clashing.
                db.AddInParam("UnitName" + ordId, unit.name);
                db.AddInParam("URate" + ordId, unit.rate);
                db.AddInParam("IsBase" + ordId, unit.baseUnit);
                sql +=
                    $"INSERT  INTO xw_PtypeUnit (PTypeId, Unit1,URate, IsBase,Comment, Ordid , keyid) VALUES ('{pTypeId}', @UnitName{ordId}, @URate{ordId}, @IsBase{ordId}, '', '{ordId}', '{keyid}');";
                // A barcode row is added only when the unit has a non-blank barcode, and its Ordid
                // is written as '0'.
                if (!string.IsNullOrWhiteSpace(unit.barCode))
                {
                    keyid = "{" + Guid.NewGuid().ToString() + "}";
                    db.AddInParam("BarCode" + ordId, unit.barCode);
                    sql +=
                        $"INSERT INTO xw_PtypeBarCode(PTypeId, UnitID, BarCode, Ordid, keyid, kwtypeid) VALUES ('{pTypeId}', '{ordId}', @BarCode{ordId}, '0', '{keyid}', ''); ";
                }
                if (priceConfig != null)
                {
                    keyid = "{" + Guid.NewGuid().ToString() + "}";
                    // A unit's own price wins. Otherwise the SKU price is multiplied by the unit
                    // rate, and a missing rate counts as 1. For example, sku.price 2.5, rate 12
                    // and a blank unit price give 30. The value is written with invariant culture.
                    var price = string.IsNullOrWhiteSpace(unit.price) ? sku.price.ToDecimalIfNull() * unit.rate.ToDecimalIfNull(1m) : unit.price.ToDecimalIfNull();
                    sql +=
                        $"INSERT INTO xw_P_PtypePrice(PTypeId, UnitID, PRTypeId, Price, UpDateDt, KeyId) VALUES ('{pTypeId}', '{ordId}', '{priceConfig.PriceTypeId}','{price.ToString(CultureInfo.InvariantCulture)}', '{DateTime.Now.ToString("yyyyMMdd HH:mm:ss", CultureInfo.InvariantCulture)}', '{keyid}'); ";
                }
                if (mktPriceConfig != null)
                {
                    keyid = "{" + Guid.NewGuid().ToString() + "}";
                    var mktPrice = sku.mktPrice.ToDecimalIfNull();
                    // The market price is multiplied by the rate only when baseUnit is "0".
                    // Otherwise the SKU's market price is stored as-is. For example, mktPrice 3,
                    // rate 6 and baseUnit "0" give 18.
                    if (unit.baseUnit == "0")
                    {
                        mktPrice *=
                        unit.rate.ToDecimalIfNull(1m);
                    }
                    sql +=
                        $"INSERT INTO xw_P_PtypePrice(PTypeId, UnitID, PRTypeId, Price, UpDateDt, KeyId) VALUES ('{pTypeId}', '{ordId}', '{mktPriceConfig.PriceTypeId}','{mktPrice.ToString(CultureInfo.InvariantCulture)}', '{DateTime.Now.ToString("yyyyMMdd HH:mm:ss", CultureInfo.InvariantCulture)}', '{keyid}'); ";
                }
                if (costPrice != null)
                {
                    keyid = "{" + Guid.NewGuid().ToString() + "}";
                    var cost = sku.cost.ToDecimalIfNull();
                    // Cost follows the same rule: it is scaled by the unit rate only when baseUnit
                    // is "0".
                    if (unit.baseUnit == "0")
                    {
                        cost *=
                        unit.rate.ToDecimalIfNull(1m);
                    }
                    sql +=
                        $"INSERT INTO xw_P_PtypePrice(PTypeId, UnitID, PRTypeId, Price, UpDateDt, KeyId) VALUES ('{pTypeId}', '{ordId}', '{costPrice.PriceTypeId}','{cost.ToString(CultureInfo.InvariantCulture)}', '{DateTime.Now.ToString("yyyyMMdd HH:mm:ss", CultureInfo.InvariantCulture)}', '{keyid}'); ";
                }
                ordId++;
            }
            // All inserts for all units run as a single batch, and its outcome is the method's
            // return value.
            return db.ExecSQL(sql);
        }

        /// <summary>
        /// Turns a cost-price index into a fixed price code: 1 gives "0005" and 2 gives "0102". Any
        /// other index returns null, which turns off cost price rows in AddProductBarCode.
        /// </summary>
        protected virtual PriceFieldConfig GetMktPriceType(IDataBase db, int raldalinIndex)
        {
            switch (raldalinIndex)
            {
                case 1:
                    return new PriceFieldConfig()
                    {
                        RaldalinIndex = 1,
                        IsFixed = true,
                        PriceTypeId = "0005",
                        PriceTypeName = ""
                    };
                case 2:
                    return new PriceFieldConfig()
                    {
                        RaldalinIndex = 2,
                        IsFixed = true,
                        PriceTypeId = "0102",
                        PriceTypeName = ""
                    };
            }
            return null;
        }

        #endregion

        #endregion

        public override RaldalinProductRelations GetPtypeBySkuID(IDataBase db, int shopId, string skuId, string ownerId)
        {
            // Returns the non-deleted leaf product linked to this shop, SKU id and owner, with its
            // barcode, unit names and rates for Ordid 0 to 2, and Reason fixed at '1'.
            string sql = @"select
	                            p.ptypeid as ErpType,
	                            p.prec as ErpProductID,
	                            p.pusercode as ErpProductNo,
	                            p.pfullname as ErpProductName,
	                            (SELECT top 1 BarCode FROM xw_PtypeBarCode where UnitID=0 and PTypeId=p.ptypeid) as barCode,
	                            (SELECT Unit1 FROM xw_PtypeUnit where PTypeId=p.ptypeid and Ordid=0) as Unit,
	                            (SELECT Unit1 FROM xw_PtypeUnit where PTypeId=p.ptypeid and Ordid=1) as bigunit1,
	                            (SELECT URate FROM xw_PtypeUnit where PTypeId=p.ptypeid and Ordid=1) as UnitRate1,
	                            (SELECT Unit1 FROM xw_PtypeUnit where PTypeId=p.ptypeid and Ordid=2) as bigunit2,
	                            (SELECT URate FROM xw_PtypeUnit where PTypeId=p.ptypeid and Ordid=2) as UnitRate2,
	                            '1' as Reason
                            from ptype p 
                            INNER JOIN RaldalinProductRelations qp on qp.ErpProductID=p.prec and qp.shopID=@shopID
                            where p.deleted=0 and p.psonnum=0 and qp.ErpProductID=p.prec  and qp.shopID=@shopID 
                            and qp.EcShopSkuId=@EcShopSkuID and  OwnerID=@OwnerID ";
            db.AddInParam("EcShopSkuID", skuId);
            db.AddInParam("OwnerID", ownerId);
            db.AddInParam("shopID", shopId);
            return db.GetEntity<RaldalinProductRelations>(sql);
        }

        /// <summary>
        /// Returns three fixed options with ids 0, 1 and 2 and the descriptions of the matching
        /// ECostPriceType members. The database and shop are not consulted.
        /// </summary>
        public override List<PriceItemResult> GetCostPriceItemResult(IDataBase db, int shopId)
        {
            List<PriceItemResult> prices = new List<PriceItemResult>();

            int priceId = 0;
            string priceName = EnumHelper.GetMemberDescription<ECostPriceType>(ECostPriceType.OutSync);
            prices.Add(new PriceItemResult() { PriceId = priceId, priceName = priceName });
            priceId = 1;
            priceName = EnumHelper.GetMemberDescription<ECostPriceType>(ECostPriceType.RealTimeCostPrice);
            prices.Add(new PriceItemResult() { PriceId = priceId, priceName = priceName });
            priceId = 2;
            priceName = EnumHelper.GetMemberDescription<ECostPriceType>(ECostPriceType.LatestBuyPrice);
            prices.Add(new PriceItemResult() { PriceId = priceId, priceName = priceName });
            return prices;
        }

        public override DataTable GetProductUnitByPtypeId(IDataBase db, string ptypeid)
        {
            // Lists units for the given ptypeids, each with its price under '0001' (0 when absent)
            // and its barcode ('' when absent). A unit with more than one barcode row gives one
            // row per barcode.
            string sql = @"select a.*,ISNULL(b.Price,0) as RetailPrice,ISNULL(c.BarCode,'') as BarCode from xw_PtypeUnit a WITH (NOLOCK)";
            sql += @" left join  xw_P_PtypePrice b WITH (NOLOCK) on a.PTypeId=b.ptypeid and a.OrdId=b.UnitId and b.PRtypeid='0001'";
            sql += @" left join xw_PtypeBarCode c WITH (NOLOCK) on a.PTypeId=c.PTypeId and a.Ordid=c.UnitID";
            sql += @" where a.PTypeId in (" + RaldalinTableParamHelper.getDefaultInSql() + ")";
            // The comma-separated ptypeid text is split into values for the table parameter behind
            // the IN list.
            RaldalinTableParamHelper.addRaldalinParamTable(db, SplitInList(ptypeid));
            return db.GetDataTable(sql);
        }

        /// <summary>
        /// Splits on commas, trims spaces and then single quotes, and drops empty pieces. For
        /// example, "'001', 002 ,,'003'" gives ["001","002","003"], and null or empty input gives
        /// an empty list.
        /// </summary>
        private static List<string> SplitInList(string values)
        {
            if (string.IsNullOrEmpty(values))
                return new List<string>();
            return values.Split(',').Select(v => v.Trim().Trim('\'')).Where(v => v.Length > 0).ToList();
        }

        /// <summary>
        /// Resolves shop SKU codes to ERP products in two stages. First come the shop's existing
        /// relations by EcShopSkuNo. Codes still unresolved are then matched to active, non-deleted
        /// products by pusercode, with EcShopSkuNo set to that code. Both stages compute
        /// IsJobNumber and Tax in the same way.
        /// </summary>
        public override List<RaldalinProductRelations> GetErpProductByEcNo(IDataBase db, int shopId, List<string> skuNoList)
        {
            // Clears any parameters left on db before this method registers its own.
            db.ClearParam();
            var result = new List<RaldalinProductRelations>();
            #region 从已存的QctProductRelations
            // IsJobNumber is 1 when PJobManCode is 1 or costmode is neither 0 nor 4. Tax is the
            // product's DefaultTax when positive, otherwise the first non-empty SysDefTax in
            // sysdata, otherwise 0.
            string sqlRaldalinPRelations =
            $@"select a.*,p.ptypeid as ERPType,case when p.PJobManCode=1 or (p.costmode<>0 and p.costmode<>4) then 1 else 0 end as IsJobNumber,p.CostMode as CostMode,
             (case when ISNULL(p.DefaultTax,0)>0 then p.DefaultTax else ISNULL((select top 1 SubValue from sysdata where SubName='SysDefTax' and SubValue!=''),0) end ) as Tax from RaldalinProductRelations a inner join ptype p on p.prec=a.ErpProductID and a.shopId={shopId} where a.shopId={shopId} and a.EcShopSkuNo in ({RaldalinTableParamHelper.getDefaultInSql()})";

            RaldalinTableParamHelper.addRaldalinParamTable(db,skuNoList);
            var dataTableRelations = db.GetDataTable(sqlRaldalinPRelations);

            var raldalinProductRelationList = dataTableRelations?.ToEntitiyList<RaldalinProductRelations>();
            if (raldalinProductRelationList != null && raldalinProductRelationList.Count > 0)
            {
                result.AddRange(raldalinProductRelationList);
            }

            //已找到的商品编码，根据计算数组
            var existSKuNo = new List<string>();
            // Except removes codes already found and also drops duplicates, so ["A","B","B","C"]
            // with "A" found leaves ["B","C"].
            var exceptProduceNo = raldalinProductRelationList.Select(e => e.EcShopSkuNo).ToList();
            existSKuNo = skuNoList.Except(exceptProduceNo).ToList();

            // When every code was found through relations, the ptype lookup is skipped.
            if (existSKuNo == null || existSKuNo.Count == 0)
                return result;
            #endregion
            // Unlike the relation stage, this stage skips stopped and deleted products.
            string sqlPtype = $@"select ptypeid as ErpType,
	                            prec as ErpProductID,
	                            pusercode as ErpProductNo,
                                pusercode as EcShopSkuNo,
	                            pfullname as ErpProductName,
                                case when p.PJobManCode=1 or (p.costmode<>0 and p.costmode<>4) then 1 else 0 end as IsJobNumber,
                                CostMode as CostMode,(case when ISNULL(p.DefaultTax,0)>0 then p.DefaultTax else ISNULL((select top 1 SubValue from sysdata where SubName='SysDefTax' and SubValue!=''),0) end ) as Tax
                                from ptype p where p.isStop=0 and p.deleted=0 and p.pusercode  in ({RaldalinTableParamHelper.getDefaultInSql()}) ";

            // The same IN-list text is reused, now with the list of codes still unresolved.
            RaldalinTableParamHelper.addRaldalinParamTable(db,existSKuNo);

            var dataTablePtype = db.GetDataTable(sqlPtype);
            var ptypeList = dataTablePtype?.ToEntitiyList<RaldalinProductRelations>();
            if (ptypeList != null && ptypeList.Count > 0)
            {
                result.AddRange(ptypeList);
            }

            return result;
        }
    }
}
