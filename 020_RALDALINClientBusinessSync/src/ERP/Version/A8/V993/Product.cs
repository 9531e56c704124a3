/*
 * Creates ERP goods records from online SKUs, pages through goods that cannot be matched, attaches
 * per-unit barcodes, and works out per-unit bill prices. AddProductToERP runs QP_Gp_InsertP, reads
 * the new record back by its user code, and then stores its unit conversions. GetMultipleBarCodes
 * loads barcode rows in batches and hands each batch to SetBarCodes. GetBillPtypePrice builds one
 * erpKey dictionary of decimal places, default tax and discount, customer price settings and price
 * strategies. SetPtypePrice, the strategy helpers, SetPrice and SetDisCout all read that
 * dictionary. GetPriceStrategy must fill it first, because SetPtypePrice reads "PriceStrategy"
 * through the indexer without checking that the key exists.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model;
using RALDALIN.Client.Business.Sync.CustomEx;
using RALDALIN.Client.Model.MethodResult;
using RALDALIN.Client.Model.APIResult;
using System.Data;
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Business.Sync.Utils;
using RALDALIN.Client.Model.Enum;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model.APIParam;
using RALDALIN.Client.Model.LANMENEX;

namespace RALDALIN.Client.Business.Sync.ERP.Version.A8.V993
{
    /// <summary>
    /// Version-specific product sync that overrides the goods-creation, unmatched-goods, barcode
    /// and bill-price operations of the V992 product class and inherits everything else from it.
    /// </summary>
    public class Product : V992.Product
    {
        #region 虚方法

        /// <summary>
        /// 添加显示ERP中的商品信息
        /// </summary>
        /// <param name="db"></param>
        /// <param name="cfg"></param>
        /// <param name="sku"></param>
        protected override ImportProductResult AddProductToERP(IDataBase db, RaldalinConfig cfg, Model.APIResult.Sku sku)
        {
            // Any exception, including one thrown by a helper call, is caught below and turned
            // into a failed ImportProductResult, so callers get a result object rather than an
            // exception.
            try
            {
                // Each online unit gets its ERP unit id here, and sku.units is replaced with the
                // mapped list. If even one unit comes back without an id, creation stops with code
                // -1 before anything is written to the ERP.
                sku.units = GetErpUnitsId(db, sku.units, cfg.shopID);
                if (sku.units.Where(p => { return string.IsNullOrWhiteSpace(p.ErpUnitId); }).Any())
                {
                    throw new BusinessException("商品的单位下载错误。", -1);
                }
                // Square brackets become parentheses and the name is trimmed. The cleaned name is
                // used for FullName, Name and the pinyin mnemonic. A null skuName throws here and
                // ends up as a failed result with code -1.
                sku.skuName = sku.skuName.Replace('[', '(').Replace(']', ')').Trim();
                // The SKU number becomes the ERP user code. The same value is used after the
                // insert to find the new record again.
                string UserCode = sku.skuNo;
                string ParId = getInsertProductParentId(cfg);
                db.AddInParam("customitemid", null);
                db.AddInParam("customitemfrom", null);
                db.AddInParam("customitemname", null);
                db.AddInParam("customitemrefid", null);

                db.AddInParam("dbname", "Ptype");
                db.AddInParam("ParId", ParId);
                db.AddInParam("UserCode", UserCode);
                db.AddInParam("FullName", sku.skuName);
                // Pycode is the uppercase pinyin string of the cleaned name. For example, a name
                // whose pinyin initials are "kl" is stored as "KL".
                db.AddInParam("Pycode", PinyinHelper.GetPYString(sku.skuName).ToUpper());	//产品助记符
                db.AddInParam("Name", sku.skuName);
                // A null or empty package spec is sent as an empty string, so the Standard column
                // never receives null from this method.
                var packageSpec = string.IsNullOrEmpty(sku.packageSpec) ? "" : sku.packageSpec;
                db.AddInParam("Standard", packageSpec);	//规格
                db.AddInParam("Type", "");	//型号
                db.AddInParam("Area", "");	//产地

                db.AddInParam("UnitsType", 1);	//计量单位类型	1：基本	2：转换
                db.AddInParam("UnitRate1", "0");	//转换率1
                db.AddInParam("UnitRate2", "0");	//转换率2		
                db.AddInParam("UsefulLifeMonth", "0");	//使用期限(月)
                db.AddInParam("UsefulLifeDay", "0");	//使用期限(天)
                db.AddInParam("Comment", "线上自动下载商品shopId:" + cfg.shopID);	//备注
                db.AddInParam("ColorGroupID", "0");	//颜色组
                db.AddInParam("SizeGroupID", "0");	//尺码组
                db.AddInParam("EntryCode", sku.barCode);	//条形码
                db.AddInParam("IfSerial", "0");	//是否跟踪序列号
                db.AddInParam("SerialCount", "0");	//序列号位数
                db.AddInParam("ValidDays", "0");	//有效期预警天数
                db.AddInParam("DwgNo", "");	//自定义编码，货号
                db.AddInParam("PreBuyPrice1", 0);	//采购价格1
                db.AddInParam("PreBuyPrice2", 0);	//采购价格2
                db.AddInParam("PreBuyPrice3", 0);	//采购价格3
                db.AddInParam("PreBuyPrice4", 0);	//采购价格4
                db.AddInParam("PreBuyPrice5", 0);	//采购价格5
                db.AddInParam("TopBuyPrice", 0);	//采购最高限价
                db.AddInParam("PreSalePrice1", 0);	//销售价格1
                db.AddInParam("PreSalePrice2", 0);	//销售价格2
                db.AddInParam("PreSalePrice3", 0);	//销售价格3
                db.AddInParam("PreSalePrice4", 0);	//销售价格4
                db.AddInParam("PreSalePrice5", 0);	//销售价格5
                db.AddInParam("PreSalePrice6", 0);	//销售价格6
                db.AddInParam("PreSalePrice7", 0);	//销售价格7
                db.AddInParam("PreSalePrice8", 0);	//销售价格8
                db.AddInParam("PreSalePrice9", 0);	//销售价格9
                db.AddInParam("PreSalePrice10", 0);	//销售价格10
                db.AddInParam("RetailPrice", 0);	//零售价格
                db.AddInParam("TopSalePrice", 0);	//最高限价
                db.AddInParam("LowSalePrice", 0);	//最低限价
                db.AddInParam("Brand", "");	//品牌
                db.AddInParam("Import", "");	//产商
                db.AddInParam("GeneralType", "");	//通用名
                db.AddInParam("GeneralDwgNo", "");	//通用图号
                db.AddInParam("Property", "");	//商品属性
                db.AddInParam("PackageQty", "");	//包装数
                db.AddInParam("Weight", "0");	//重量
                db.AddInParam("TaxNumber", "");	//税号
                db.AddInParam("Taxrate", "0");	//税率
                db.AddInParam("BTypeID", "");
                db.AddInParam("FcUnit", "");
                db.AddInParam("FcPrice", "0");
                db.AddInParam("integral", "0");
                db.AddInParam("autotypepycode", "");
                // The base unit is the first unit whose conversion rate equals exactly 1. The sale
                // unit is the first unit flagged baseUnit == "1". The two can be different units.
                // When no unit matches, null is passed as that unit id.
                var skuDefaultUnit = sku.units.Where(p => p.rate.ToDecimalIfNull() == Decimal.One).FirstOrDefault();
                var skuMainUnit = sku.units.Where(p => p.baseUnit == "1").FirstOrDefault();
                string baseUnit = skuDefaultUnit?.ErpUnitId;
                string saleUnit = skuMainUnit?.ErpUnitId;
                // The stock, purchase and production unit ids all reuse the base unit. Only
                // SaleUnitId takes the unit flagged as main.
                db.AddInParam("baseUnitid", baseUnit);
                db.AddInParam("StockUnitId", baseUnit);
                db.AddInParam("BuyUnitId", baseUnit);
                db.AddInParam("SaleUnitId", saleUnit);
                db.AddInParam("AssistantUnitId", "");
                db.AddInParam("ProduceUnitId", baseUnit);
                db.AddInParam("IfUseEntryCode", 0);
                db.AddInParam("IfUseGoodsNum", 0);
                db.AddInParam("isservice", 0);
                db.AddInParam("sortid", 0);
                db.AddInParam("Omuse", 0);
                db.AddInParam("omprice", null);
                db.AddInParam("BuyDefaultRate", null);
                db.AddInParam("SaleDefaultRate", null);
                db.AddInParam("PtypeCategoryID", "");
                db.AddInParam("InventoryTypeID", "");
                db.AddInParam("iscombinationproduct", 0);
                db.AddInParam("IsScaleWeight", 0);
                db.AddInParam("ScaleWeightType", 0);
                db.AddInParam("Pweight", 0);
                db.AddInParam("volume", 0);
                db.AddInParam("PtypeBrandarID", "00001");
                db.AddInParam("othercomment1", "");
                db.AddInParam("othercomment2", "");
                db.AddInParam("othercomment3", "");
                db.AddInParam("othercomment4", "");
                db.AddInParam("othercomment5", "");
                db.AddInParam("pluCode", "");
                db.AddInParam("operatorid", "00001");

                // The procedure reports failure through its return value. Null, whitespace or "0"
                // means success. Any other text is treated as the error message and returned with
                // code -100.
                db.AddReturnParam();
                db.ExecProc("QP_Gp_InsertP");
                string message = db.GetReturnValue<string>();
                if (!string.IsNullOrWhiteSpace(message) && message != "0")
                {
                    throw new BusinessException(message, -100);
                }

                // The insert returns no id, so the new record is read back by user code to get its
                // PtypeID and precision. If nothing is found, or the record has no user code, this
                // counts as a failure.
                var resPtype = GetErpPtypeByEcshopSkuNo(db, cfg, UserCode);
                if (resPtype == null || string.IsNullOrWhiteSpace(resPtype.PUserCode))
                {
                    throw new BusinessException("线上自动下载商品错误", -100);
                }
                // The unit conversion rows need the PtypeID that the read-back returned, so they
                // can only be added after the insert has succeeded.
                var resUnit = AddGp_InsertUnitConvertSet(db, cfg, sku, resPtype.PtypeID);
                if (!resUnit)
                {
                    throw new BusinessException("线上自动下载商品单位相关信息错误", -100);
                }
                // On success, code is 0 and prec carries the ERP precision of the new record as a
                // string.
                return new ImportProductResult { IsSuccess = true, code = 0, ptypeId = resPtype.PtypeID, prec = resPtype.Prec.ToString(), message = "" };
            }
            catch (Exception ex)
            {
                // A BusinessException keeps its own code: -1 for missing units, -100 for insert or
                // follow-up failures. Any other exception is reported with -1 and its message.
                int resDicIndex = -1;
                if (ex is BusinessException)
                {
                    resDicIndex = ((BusinessException)ex).Code;
                }
                return new ImportProductResult { IsSuccess = false, code = resDicIndex, message = ex.Message };
            }

        }

        /// <summary>
        /// Calls Raldalin_GetProductCanNot with a fixed empty parent id and isPart = 0. The first
        /// result table holds the page of rows. The single cell of the second table is the total
        /// row count, returned through rowCount.
        /// </summary>
        public override List<RaldalinProductRelations> GetProductCanNot(IDataBase db, RaldalinConfig raldalinConfig, string ErpProductNo, string ErpProductName, string ReasonType, int shopID, int pageCurrent, int pageSize, out int rowCount)
        {
            db.AddInParam("Parid", "");
            db.AddInParam("ReasonType", ReasonType);
            db.AddInParam("usercode", ErpProductNo);
            db.AddInParam("fullname", ErpProductName);
            db.AddInParam("page", pageCurrent);
            db.AddInParam("pageSize", pageSize);
            db.AddInParam("shopId", shopID);
            db.AddInParam("isPart", 0);
            DataSet ds = db.GetDataSetByProc("Raldalin_GetProductCanNot");
            var resList = ds.Tables[0];
            // The count is read as text and converted, so the second table must have at least one
            // row for this line to succeed.
            rowCount = ds.Tables[1].Rows[0][0].ToString().ToInt32IfNull();
            return resList.ToEntitiyList<RaldalinProductRelations>();
        }

        /// <summary>
        /// Fills barcode lists for the given relations and returns them in their original order.
        /// Null or empty input is returned unchanged, without touching the database.
        /// </summary>
        public override List<RaldalinProductRelations> GetMultipleBarCodes(IDataBase db, List<RaldalinProductRelations> list)
        {
            if (list == null || list.Count == 0)
            {
                return list;
            }
            
            List<RaldalinProductRelations> resultProduct = new List<RaldalinProductRelations>();
            
            int pageIndex = 1;
            // The list is processed in chunks of 50 PtypeIDs, so no single IN list grows past 50
            // ids. For example, 120 relations give pages of 50, 50 and 20; the fourth page is
            // empty and ends the loop.
            int pageSize = 50;
            List<RaldalinProductRelations> pageList = null;
            DataTable barCodesTable = new DataTable();
            // Skip/Take followed by ToList never returns null, so the loop actually stops when a
            // page comes back empty.
            while ((pageList = list.Skip((pageIndex - 1) * pageSize).Take(pageSize).ToList()) != null && pageList.Any())
            {
                // Rows are ordered by unit and then with the default barcode first. SetBarCodes
                // keeps that order when it appends barcodes, so the default barcode of a unit
                // comes before its other barcodes.
                barCodesTable = db.GetDataTable("select a.*,b.FullName from PType_Units_EntryCode_Ext a inner join PType_Units b  on a.UnitsId=b.UnitsId  " +
                          " where a.PtypeID in (" + pageList.Select(x => x.ERPType).ToList().ToJoinSqlString() + ") order by UnitsId,IsDefaultEntryCode desc");
                if (barCodesTable != null && barCodesTable.Rows.Count > 0)
                {
                    SetBarCodes(pageList, barCodesTable);
                }
                    // Every item on the page is added to the result, even when no barcode rows
                    // were found for it.
                    resultProduct.AddRange(pageList);
                pageIndex++;
            }
                return resultProduct;
        }
        //编码拼接
        private void SetBarCodes(List<RaldalinProductRelations> list, DataTable barCodesTable)
        {
            // For each relation, rebuilds barCodeList from MultEntryCode plus the table rows whose
            // unit name matches item.unit. The three package-level lists are filled only when
            // their unit name is set and matching rows exist.
            foreach (var item in list)
            {
                // barCodeList is replaced for every item, so barcodes left over from an earlier
                // call are dropped.
                item.barCodeList = new List<BarCodeList>();
                if (!item.MultEntryCode.IsNullOrEmpty())//获取商品下多条码
                {
                    // Multiple barcodes are stored as one string separated by ';'. For "A;B", this
                    // adds "A" and "B". Empty segments, as in "A;;B", are added as empty barcodes.
                    foreach (var barCode in item.MultEntryCode.Split(';'))
                    {
                        item.barCodeList.Add(new BarCodeList { barCode = barCode });
                    }
                }
                // Rows are matched by the unit's name (FullName), not by its id, so a unit is
                // found only if item.unit holds exactly the ERP unit name.
                DataRow[] row = barCodesTable.Select("PTypeId='" + item.ERPType + "' and FullName='" + item.unit + "'");
                if (row != null && row.Count() > 0)
                {
                    foreach (DataRow it in row)
                    {
                        // A barcode already present, either from MultEntryCode or from an earlier
                        // row, is not added a second time.
                        if (!item.barCodeList.Any(p => p.barCode == it["EntryCode"].ToString()))
                        {
                            item.barCodeList.Add(new BarCodeList { barCode = it["EntryCode"].ToString() });
                        }
                    }
                }
                if (!item.bigUnit1.IsNullOrEmpty())//获取中包装箱条码
                {
                    row = barCodesTable.Select("PTypeId='" + item.ERPType + "' and FullName='" + item.bigUnit1 + "'");
                    if (row != null && row.Count() > 0)
                    {
                        // The medium-package list is created only when matching rows exist.
                        // Otherwise bigBarCode1List is left as it was. Unlike the main list, this
                        // list is not checked for duplicates. The same applies to the two larger
                        // package levels below.
                        item.bigBarCode1List = new List<BarCodeList>();
                        foreach (DataRow it in row)
                        {
                            item.bigBarCode1List.Add(new BarCodeList { barCode = it["EntryCode"].ToString() });
                        }
                    }
                }
                if (!item.bigUnit2.IsNullOrEmpty()) //获取大包装箱条码
                {
                    row = barCodesTable.Select("PTypeId='" + item.ERPType + " ' and FullName='" + item.bigUnit2 + "'");
                    if (row != null && row.Count() > 0)
                    {
                        item.bigBarCode2List = new List<BarCodeList>();
                        foreach (DataRow it in row)
                        {
                            item.bigBarCode2List.Add(new BarCodeList { barCode = it["EntryCode"].ToString() });
                        }
                    }
                }
                if (!item.bigUnit3.IsNullOrEmpty()) //获取超大包装箱条码
                {
                    row = barCodesTable.Select("PTypeId='" + item.ERPType + " ' and FullName='" + item.bigUnit3 + "'");
                    if (row != null && row.Count() > 0)
                    {
                        item.bigBarCode3List = new List<BarCodeList>();
                        foreach (DataRow it in row)
                        {
                            item.bigBarCode3List.Add(new BarCodeList { barCode = it["EntryCode"].ToString() });
                        }
                    }
                }
            }
        }
        /// <summary>
        /// 获取预购单价
        /// </summary>
        /// <param name="db"></param>
        /// <param name="shopId"></param>
        /// <param name="cfg"></param>
        /// <param name="queryParam"></param>
        /// <returns></returns>
        public override List<ResultBillPTypeList> GetBillPtypePrice(IDataBase db, int shopId, RaldalinConfig cfg, BillPTypePriceParam queryParam)
        {
            // Returns one entry per requested product, with every ERP unit and its price,
            // discount, tax and taxed price. Any product that cannot be found or priced stops the
            // whole request with a WMSException.
            List<ResultBillPTypeList> result = new List<ResultBillPTypeList>();
            //查询货品价格 简化办法
            EnumUpOrderType orderType = queryParam.orderTypeCode.ToEnum(EnumUpOrderType.AdjustIn);
            // An order type code that cannot be parsed falls back to AdjustIn. Only a code that
            // parses to Other is rejected here.
            if (orderType == EnumUpOrderType.Other)
                throw new WMSException((int)EnumResponseNoType.Business, "单据类型编号错误");
            ParamConfig paramConfig = new ParamConfig { shopId = shopId, storageNo = queryParam.warehouseNo, userNo = queryParam.userNo };
            // The WMS adapter for the shop supplies the warehouse, storage type and customer ids
            // used in the per-product price query. It also maps the order type to the ERP bill
            // type string.
            var wms = SyncFactory.GetWMS(shopId.ToString());
            var erp = wms.GetErpConfig(db, paramConfig, cfg);
            #region erp配置

            var skuNos = queryParam.products.Select(p => p.skuNo).ToList();
            // All requested SKU numbers are mapped to ERP relations in one lookup. Each product is
            // then matched from this list by EcShopSkuNo.
            List<RaldalinProductRelations> raldalinProductRelations = GetErpProductByEcNo(db, shopId, skuNos);
            var orderTypeStr = wms.GetErpBillType(orderType);

            EnumUpInOrOut inOrOut = IWMS.GetOrderType(orderType, true).ToEnum(EnumUpInOrOut.None);
            if ((int)inOrOut == (int)EnumUpOrderType.Other)
                throw new WMSException((int)EnumResponseNoType.Business, "传入的单据类型不正确");
            Dictionary<string, object> erpKey = new Dictionary<string, object>();
            IxsaVanOrderTaxHelper taxHelper = new IxsaVanOrderTaxHelper(db, shopId);
            // Decimal places and defaults come from the tax helper's format settings. When a
            // setting is missing, the fallbacks are 4 price decimals, 2 total decimals, 4 discount
            // decimals, tax 0 and discount 1.
            erpKey.Add("PricePlaces", taxHelper.DitDefFomat["price"].ToInt32IfNull(4));
            erpKey.Add("TotalPlaces", taxHelper.DitDefFomat["total"].ToInt32IfNull(2));
            erpKey.Add("DiscountPlaces", taxHelper.DitDefFomat["discountPlaces"].ToInt32IfNull(4));
            erpKey.Add("Tax", taxHelper.DitDefFomat["Tax"].ToDecimalIfNull(0));
            erpKey.Add("disCount", taxHelper.DitDefFomat["disCount"].ToDecimalIfNull(1));
            // The customer record supplies the price-column number and the sale and purchase
            // discounts. When the customer is not found, these keys stay absent, and SetPtypePrice
            // uses "" for the price number and 0 for the discounts.
            var btypeTable = db.GetDataTable("select top 1 * from btype where typeId='" + (erp.BtypeInfo.BtypeID ?? "").Replace("'", "''") + "'");
            if (btypeTable != null && btypeTable.Rows.Count > 0)
            {
                // These keys exist only when the btype row is found. SetPtypePrice treats
                // missing keys as empty values.
                erpKey.Add("Price", btypeTable.Rows[0]["Price"].ToString());
                erpKey.Add("buyprice", btypeTable.Rows[0]["buyprice"].ToString());
                erpKey.Add("SaleZekou", btypeTable.Rows[0]["SaleZekou"].ToString());
                erpKey.Add("BuyZekou", btypeTable.Rows[0]["BuyZekou"].ToString());
            }
            // GetPriceStrategy adds "PriceStrategy" only when rules exist for the bill's
            // direction. Without it, the request is refused here, before any price is queried.
            GetPriceStrategy(db, inOrOut, erpKey);
            if (!erpKey.ContainsKey("PriceStrategy"))
            {
                throw new WMSException((int)EnumResponseNoType.Business, "请先设置价格策略顺序");
            }
            #endregion
            foreach (var item in queryParam.products)
            {
                // Products are matched by online SKU number. If one number maps to several
                // relations, only the first one is used.
                var product = raldalinProductRelations.Where(p => p.EcShopSkuNo == item.skuNo)?.FirstOrDefault();
                if (product == null)
                {
                    throw new WMSException((int)EnumResponseNoType.Business, "ERP中找不到商品编号:" + item.skuNo);
                }
                // Remove before Add lets each product replace the unit ids left by the previous
                // product, because Dictionary.Add throws on a duplicate key.
                erpKey.Remove("SaleUnit");
                erpKey.Add("SaleUnit", product.SaleUnit);
                erpKey.Remove("BuyUnit");
                erpKey.Add("BuyUnit", product.BuyUnit);
                // unitsid 0 asks the procedure for price rows of all units of the product. Each
                // returned row has the unit id, name, rate, default flag and the price columns
                // used by the strategy helpers.
                db.AddInParam("unitsid", 0);
                db.AddInParam("ptypeid", product.ERPType);
                db.AddInParam("cid", erp.KtypeInfo.CargoId);
                db.AddInParam("stypeid", erp.KtypeInfo.StypeID);
                db.AddInParam("btypeid", erp.BtypeInfo.BtypeID2);
                db.AddInParam("dealbtypeid", erp.BtypeInfo.BtypeID);
                
                db.AddInParam("billtype", orderTypeStr);
                db.AddInParam("ktypeid", erp.KTypeId);
                db.AddInParam("etypeid", "");
                db.AddInParam("billdate", queryParam.billDate.ToDateTimeIfNull(DateTime.Now).ToString());
                db.AddInParam("vipcardno", null);
                db.AddInParam("InputPrice", 0);
                var dataTable = db.GetDataTableByProc("Web_QueryConvertUnitPriceInfo");
                if (dataTable == null || dataTable.Rows.Count == 0)
                {
                    throw new WMSException((int)EnumResponseNoType.Business, "ERP中找不到商品编号:" + item.skuNo + "的价格信息:");
                }
                var resultTtype = new ResultBillPTypeList();
                resultTtype.skuId = item.skuId;
                resultTtype.skuNo = item.skuNo;
                resultTtype.skuName = item.skuName;
                resultTtype.units = new List<ResultPTypeuUitsList>();
                // Rows are handled in the order they are returned. A unit can only borrow prices
                // from the default unit if the default unit's row came earlier.
                foreach (DataRow row in dataTable.Rows)
                {
                    var unit = new ResultPTypeuUitsList();
                    unit.unitId = row["UnitsId"].ToString();
                    unit.unit = row["FullName"].ToString();
                    unit.unitRate = row["Rate"].ToString();
                    unit.isDefault = row["IsDefaultUnit"].ToString();
                    SetPtypePrice(queryParam, row, unit, erpKey);
                    // A unit that has no price or no taxed price after the strategies is derived
                    // from the default unit. For example, with a default price of 10 and a unit
                    // rate of 6, price becomes 60. With discount 0.9, the discounted price is 54.
                    // With tax 13, the taxed price is 54 × 1.13 = 61.02.
                    if (unit.price.ToDecimalIfNull() == 0 ||
                        unit.taxedPrice.ToDecimalIfNull() == 0)
                    {
                        var def = resultTtype.units.Where(p => p.isDefault == "1").FirstOrDefault();
                        if (def != null)
                        {
                            if (unit.price.ToDecimalIfNull() == 0)
                            {
                                unit.price = (def.price.ToDecimalIfNull() * unit.unitRate.ToDecimalIfNull()).ToKeepDecimalPlaces(erpKey["PricePlaces"].ToInt32IfNull(), false).ToString();
                            }
                            // Discount and tax are taken from the default unit only when this
                            // unit's own value is zero. The discounted price is recomputed only if
                            // it is still zero.
                            unit.disCount = unit.disCount.ToDecimalIfNull() == 0 ? def.disCount : unit.disCount;
                            //未传折扣按折扣比例计算
                          if (unit.disPrice.ToDecimalIfNull() == 0)
                            {
                                unit.disPrice = (unit.price.ToDecimalIfNull() * unit.disCount.ToDecimalIfNull(1)).ToKeepDecimalPlaces(erpKey["PricePlaces"].ToInt32IfNull(), false).ToString();
                            }
                            unit.tax = unit.tax.ToDecimalIfNull() == 0 ? def.tax : unit.tax;
                            unit.taxedPrice = (unit.disPrice.ToDecimalIfNull() * (1 + unit.tax.ToDecimalIfNull() / 100)).ToKeepDecimalPlaces(erpKey["PricePlaces"].ToInt32IfNull(), false).ToString();
                        }
                    }
                    resultTtype.units.Add(unit);
                }
                // For sale-side requests, this aligns the discount and tax of all units with the
                // product's sale unit after all units have been priced.
                SetDisCout(queryParam, erpKey, resultTtype);

                result.Add(resultTtype);
            }

            return result;
        }

        /// <summary>
        /// Loads the priority-ordered price rules and the recent-price tracking flag for the bill's
        /// direction into erpKey. If the direction is neither In nor Out, nothing is queried and no
        /// keys are added.
        /// </summary>
        private void GetPriceStrategy(IDataBase db, EnumUpInOrOut inOrOut, Dictionary<string, object> erpKey)
        {
            DataSet dataSet = null;
            // Purchase bills use the buy rules and the RecentlyPriceTrack setting. Sale bills use
            // the sale rules and saleRecentlyPriceTrack. The purchase query takes only the first
            // tracking row.
            if (inOrOut == EnumUpInOrOut.In)
            {
                dataSet = db.GetDataSet("SELECT PriceType,Priority FROM dbo.PriceRules_Order WHERE PriceType IN ('BuyPriceTrack','BuyRecPrice','BuyPrePrice') order by Priority;" +
                    "select top 1 * from PriceTrackConfig where Name='RecentlyPriceTrack'");
            }
            if (inOrOut == EnumUpInOrOut.Out)
            {
                dataSet = db.GetDataSet("SELECT PriceType,Priority FROM dbo.PriceRules_Order WHERE PriceType In ('SalePriceTrack','SaleRecPrice','SalePrePrice') order by Priority;" +
                        "select * from PriceTrackConfig where Name='saleRecentlyPriceTrack'");//新增销售最近进货价预警
            }
            if (dataSet == null || dataSet.Tables.Count == 0)
            {
                return;
            }
            if (dataSet.Tables[0] != null && dataSet.Tables[0].Rows.Count > 0)//价格取价策略
            {
                Dictionary<int, string> priceStrategy = new Dictionary<int, string>();
                // Priority maps to price type. If two rules share a priority, the later row
                // replaces the earlier one. SetPtypePrice tries the strategies in this
                // dictionary's enumeration order.
                foreach (DataRow row in dataSet.Tables[0].Select())
                {
                    priceStrategy.Remove(row["Priority"].ToInt32IfNull());
                    priceStrategy.Add(row["Priority"].ToInt32IfNull(), row["PriceType"].ToString());
                }
                erpKey.Add("PriceStrategy", priceStrategy);
            }
            // Tracking settings are stored as name to integer value. SetPtypePrice treats a value
            // of 1 as enabled.
            if (dataSet.Tables[1] != null && dataSet.Tables[1].Rows.Count > 0)//取价策略
            {
                Dictionary<string, int> PriceTrackConfig = new Dictionary<string, int>();
                foreach (DataRow row in dataSet.Tables[1].Select())
                {
                    PriceTrackConfig.Remove(row["Name"].ToString());
                    PriceTrackConfig.Add(row["Name"].ToString(), row["Value"].ToInt32IfNull());
                }
                erpKey.Add("PriceTrackConfig", PriceTrackConfig);
            }
        }

        /// <summary>
        /// Works only on sale-side requests (userType "1") whose product sale unit appears among
        /// the priced units. Each other unit takes that unit's discount and tax, and its discounted
        /// and taxed prices are recomputed.
        /// </summary>
        private void SetDisCout(BillPTypePriceParam queryParam, Dictionary<string, object> erpKey, ResultBillPTypeList resultTtype)
        {
            ResultPTypeuUitsList defaultUnit = (queryParam.userType == "1" ? resultTtype.units.Where(p => p.unitId == erpKey["SaleUnit"].ToString()).FirstOrDefault() : null);
            if (defaultUnit != null)
            {
                foreach (var erpUnit in resultTtype.units)
                {
                    // Discount and tax are compared as strings, so "0.9" and "0.90" count as
                    // different and trigger a recalculation.
                    if (erpUnit.unitId != defaultUnit.unitId && (erpUnit.disCount != defaultUnit.disCount || erpUnit.tax != defaultUnit.tax))
                    {
                        if (erpUnit.disCount != defaultUnit.disCount)
                        {
                            erpUnit.disCount = defaultUnit.disCount;
                            erpUnit.disPrice = (erpUnit.price.ToDecimalIfNull() * erpUnit.disCount.ToDecimalIfNull(1)).ToKeepDecimalPlaces(erpKey["PricePlaces"].ToInt32IfNull(), false).ToString();
                            // Setting the taxed price to "0" forces the tax step below to run.
                            // That way a changed discount always gives a new taxed price. For
                            // example, price 20 with discount 0.8 gives 16, and with tax 13 the
                            // taxed price is 18.08.
                            erpUnit.taxedPrice = "0";
                        }
                        if (erpUnit.tax != defaultUnit.tax || erpUnit.taxedPrice.ToDecimalIfNull() == 0)
                        {
                            erpUnit.tax = defaultUnit.tax;
                            erpUnit.taxedPrice = (erpUnit.disPrice.ToDecimalIfNull() * (1 + erpUnit.tax.ToDecimalIfNull() / 100)).ToKeepDecimalPlaces(erpKey["PricePlaces"].ToInt32IfNull(), false).ToString();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Fills one unit from the first strategy, in priority order, that yields a price above
        /// zero. userType "1" selects the sale strategies and any other value the buy strategies.
        /// Strategy names that are not known are skipped.
        /// </summary>
        private void SetPtypePrice(BillPTypePriceParam queryParam, DataRow row, ResultPTypeuUitsList unit, Dictionary<string, object> erpKey)
        {
            // Customer discounts default to 0 and the customer price number to "" when the
            // customer record was not found. The configured discount defaults to 1.
            var Tax = erpKey["Tax"].ToDecimalIfNull(); var SaleZekou = erpKey.ContainsKey("SaleZekou") ? erpKey["SaleZekou"].ToDecimalIfNull() : 0;
            var BuyZekou = erpKey.ContainsKey("BuyZekou") ? erpKey["BuyZekou"].ToDecimalIfNull() : 0; var disCount = erpKey["disCount"].ToDecimalIfNull(1);
            var strSalePrice = erpKey.ContainsKey("Price") ? erpKey["Price"].ToString() : ""; var strBuyPrice = erpKey.ContainsKey("buyprice") ? erpKey["buyprice"].ToString() : "";
            var PricePlaces = erpKey["PricePlaces"].ToInt32IfNull(); var DiscountPlaces = erpKey["DiscountPlaces"].ToInt32IfNull();
            var PriceStrategy = erpKey["PriceStrategy"] as Dictionary<int, string>;
            // When no tracking settings were loaded, an empty dictionary is used, which turns the
            // recent-price strategies off.
            var PriceTrackConfig = erpKey.ContainsKey("PriceTrackConfig") ? erpKey["PriceTrackConfig"] as Dictionary<string, int> : new Dictionary<string, int>();
            if (queryParam.userType == "1")
            {
                //销售预警
                foreach (var key in PriceStrategy)
                {
                    switch (key.Value)
                    {
                        //销售业务单据，获取 价格取定义策略表 对应的 PriceStrategy，
                        //如果是售价跟踪表，则用 调价跟踪单 中的 售价预警、预警折扣、销售折扣、预警税率 返回前端
                        case "SalePriceTrack":
                            SetPriceTracking(row, unit, PricePlaces);
                            break;
                        //如果是销售预购价格，则按 促销预购价格表（Presales）中 SalePrice1价格（SalePriceNo）  
                        case "SalePrePrice":
                            SalePrePrice(row, unit, Tax, SaleZekou, disCount, strSalePrice, PricePlaces, DiscountPlaces);
                            break;
                        //如果是促销样卡最低售价，则按 客户促销折扣Btype中，以往促销出货价最低的记录（取具体客户），同款商品取 该记录 的折扣 设置为 折扣预警参考价
                        case "SaleRecPrice":
                            // The recent-sale-price strategy applies only when the track config
                            // flag equals 1. A missing PriceTrackConfig entry (when the second
                            // table is empty) counts as an empty config and skips this strategy.
                            if (PriceTrackConfig.ContainsKey("saleRecentlyPriceTrack") && PriceTrackConfig["saleRecentlyPriceTrack"] == 1)
                            {
                                SaleRecPrice(row, unit, Tax, SaleZekou, disCount, strSalePrice, PricePlaces, DiscountPlaces);
                            }
                            break;
                    }
                    // The loop stops once a strategy gives a positive price. A strategy that gives
                    // 0 falls through to the next priority. Values it already wrote to the unit
                    // stay there, though later strategies may overwrite them.
                    if (unit.price.ToDecimalIfNull() > 0)
                    {
                        //存在优先级，继续遍历，直到存在
                        break;
                    }
                }
            }
            else
            {
                //采购预警
                foreach (var key in PriceStrategy)
                {
                    switch (key.Value)
                    {
                        //采购业务单据，获取 价格取定义策略表 对应的 PriceStrategy=BuyPriceTrack 的 价格，则用 调价跟踪单 中的 进货价预警、预警折扣、进货折扣、预警税率 返回前端
                        case "BuyPriceTrack":
                            SetPriceTracking(row, unit, PricePlaces);
                            break;
                        //如果是采购任务单预购价格，则按 采购预购价格表（PrePrice）中 的BuyPrice价格（ 该价格 也就是 PriceNo）返回前端
                        case "BuyPrePrice":
                            BuyPrePrice(row, unit, Tax, BuyZekou, disCount, strBuyPrice, PricePlaces, DiscountPlaces);
                            break;
                        //如果是最近进货价，则按 最近进货价 设置为 折扣价
                        case "BuyRecPrice":
                            // Recent purchase price is used only when RecentlyPriceTrack is set to
                            // 1.
                            if (PriceTrackConfig.ContainsKey("RecentlyPriceTrack") && PriceTrackConfig["RecentlyPriceTrack"] == 1)
                            {
                                BuyRecPrice(row, unit, Tax, BuyZekou, disCount, strBuyPrice, PricePlaces, DiscountPlaces);
                            }
                            break;
                    }
                    if (unit.price.ToDecimalIfNull() > 0)
                    {
                        //存在优先级，继续遍历，直到存在
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Uses the customer's price column as the list price. For example, Price "3" reads
        /// PreSalePrice3, and an empty or "0" setting reads PreSalePrice1.
        /// </summary>
        private void SalePrePrice(DataRow row, ResultPTypeuUitsList unit, decimal alltaxrate, decimal SaleZekou, decimal zekouvalue, 
            string strSalePrice, int DitPrice, int DiscountPlaces)
        {
            if (strSalePrice.IsNullOrEmpty() || strSalePrice == "0") { strSalePrice = "1"; }
            // The customer's sale discount wins when it is nonzero. Otherwise the configured
            // default discount is used.
            unit.disCount = (SaleZekou == 0 ? zekouvalue : SaleZekou).ToString();
            unit.price = row["PreSalePrice" + strSalePrice].ToString();
            SetPrice(row, unit, alltaxrate, DitPrice, DiscountPlaces);
        }

        /// <summary>
        /// Like SalePrePrice, but the discounted price is preset from the recent sale price column.
        /// SetPrice then keeps that discounted price and works out the discount ratio from it.
        /// </summary>
        private void SaleRecPrice(DataRow row, ResultPTypeuUitsList unit, decimal alltaxrate, decimal SaleZekou, decimal zekouvalue,
            string strSalePrice, int DitPrice, int DiscountPlaces)
        {
            if (strSalePrice.IsNullOrEmpty() || strSalePrice == "0") { strSalePrice = "1"; }
            unit.disCount = (SaleZekou == 0 ? zekouvalue : SaleZekou).ToString();
            unit.disPrice = row["StypeRecSalePrice"].ToString();
            unit.price = row["PreSalePrice" + strSalePrice].ToString();
            SetPrice(row, unit, alltaxrate, DitPrice, DiscountPlaces);
        }

        /// <summary>
        /// Purchase version of SalePrePrice: reads PreBuyPriceN with N taken from the customer's
        /// buyprice setting, defaulting to 1. The customer's purchase discount is used when it is
        /// nonzero.
        /// </summary>
        private void BuyPrePrice(DataRow row, ResultPTypeuUitsList unit, decimal alltaxrate, decimal BuyZekou, decimal zekouvalue, 
            string strBuyPrice, int DitPrice, int DiscountPlaces)
        {
            if (strBuyPrice.IsNullOrEmpty() || strBuyPrice == "0") { strBuyPrice = "1"; }
            unit.disCount = (BuyZekou == 0 ? zekouvalue : BuyZekou).ToString();
            unit.price = row["PreBuyPrice" + strBuyPrice].ToString();
            SetPrice(row, unit, alltaxrate, DitPrice, DiscountPlaces);
        }

        /// <summary>
        /// Purchase version of SaleRecPrice: the discounted price is preset from the recent
        /// purchase price column, and the list price comes from PreBuyPriceN.
        /// </summary>
        private void BuyRecPrice(DataRow row, ResultPTypeuUitsList unit, decimal alltaxrate, decimal BuyZekou, decimal zekouvalue,
            string strBuyPrice, int DitPrice, int DiscountPlaces)
        {
            if (strBuyPrice.IsNullOrEmpty() || strBuyPrice == "0") { strBuyPrice = "1"; }
            unit.disCount = (BuyZekou == 0 ? zekouvalue : BuyZekou).ToString();
            unit.disPrice = row["StypeRecPrice"].ToString();
            unit.price = row["PreBuyPrice" + strBuyPrice].ToString();
            SetPrice(row, unit, alltaxrate, DitPrice, DiscountPlaces);
        }

        //采购或者销售 价格转换系数
        private void SetPrice(DataRow row, ResultPTypeuUitsList unit, decimal alltaxrate, int DitPrice, int DiscountPlaces)
        {
            //如果没有折扣价前面填了一个折扣，则用这个折扣计算
            if (unit.disPrice.ToDecimalIfNull() == 0)
            {
                // If no discounted price is set, it becomes price × discount. For example, price
                // 100 and discount 0.9 give 90. If the list price is zero, the list price is
                // instead rebuilt from the discounted price ÷ discount × the unit's Rate.
                unit.disPrice = (unit.price.ToDecimalIfNull() * unit.disCount.ToDecimalIfNull(1)).ToKeepDecimalPlaces(DitPrice,false).ToString();
            }
            // 折扣价有值，反算折扣比  价格除报价单位
            if (unit.price.ToDecimalIfNull() > 0)
            {
                // With a list price, the discount is recomputed as discounted ÷ list price. For
                // example, 85 / 100 gives 0.85, which replaces the discount. The existing string
                // is kept when the value is numerically the same.
                var rate = (unit.disPrice.ToDecimalIfNull() / unit.price.ToDecimalIfNull()).ToKeepDecimalPlaces(DiscountPlaces, false);
                unit.disCount = rate == unit.disCount.ToDecimalIfNull() ? unit.disCount : rate.ToString();
            }
            else
            {
                //如果单位价格为0，我们根据报价单位*单位转换率计算价格
                unit.price = (unit.disPrice.ToDecimalIfNull() / unit.disCount.ToDecimalIfNull(1) * row["Rate"].ToDecimalIfNull(1)).ToKeepDecimalPlaces(DitPrice, false).ToString();
            }
            // The configured tax rate replaces the unit's tax. The taxed price is then discounted
            // price × (1 + tax/100). For example, 90 at 13 gives 101.7.
            unit.tax = alltaxrate.ToString();
            // 折扣价有值，  折扣价格*（1+税点） 计算完成
            unit.taxedPrice = (unit.disPrice.ToDecimalIfNull() * (1 + alltaxrate / 100)).ToKeepDecimalPlaces(DitPrice,false).ToString();
        }

        /// <summary>
        /// Copies the five price-tracking columns as returned by the procedure. Unlike SetPrice,
        /// this does no rounding and no derivation.
        /// </summary>
        private void SetPriceTracking(DataRow row, ResultPTypeuUitsList unit, int DitPrice)
        {
            unit.price = row["PriceTrack"].ToString();
            unit.disCount = row["DiscountTrack"].ToString();
            unit.disPrice = row["DiscountPriceTrack"].ToString();
            unit.tax = row["TaxTrack"].ToString();
            unit.taxedPrice = row["TaxPriceTrack"].ToString();
        }
        #endregion
    }
}
