/*
 * Overrides the product-insert step of the V99 product sync so that an online SKU becomes an ERP
 * product record. It first maps the SKU's units to ERP unit ids for the shop. It then queues every
 * parameter of the QP_Gp_InsertP stored procedure on the shared db object and runs it. Afterwards
 * it finds the new record by the SKU number and inserts its unit conversions. Any failure on this
 * path is returned as a failed ImportProductResult with a code and message rather than thrown.
 */
using RALDALIN.Client.Infrastructure.DataBase;
using System;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using System.Linq;
using RALDALIN.Client.Business.Sync.Utils;
using RALDALIN.Client.Business.Sync.CustomEx;
using RALDALIN.Client.Model.APIResult;
using RALDALIN.Client.Model.MethodResult;
using RALDALIN.Client.Business.Sync.ERP.Version.A8.V99;

namespace RALDALIN.Client.Business.Sync.ERP.Version.A8.V991
{
    public class Product : V99.Product
    {
        protected override ImportProductResult AddProductToERP(IDataBase db, RaldalinConfig cfg, Sku sku)
        {
            try
            {
                // Replaces the SKU's units with the list returned for this shop; a unit still
                // lacking an ErpUnitId stops the import with code -1.
                sku.units = this.GetErpUnitsId(db, sku.units, cfg.shopID);

                if (sku.units.Where(p => string.IsNullOrWhiteSpace(p.ErpUnitId)).Any())
                {
                    throw new BusinessException("商品的单位下载错误。", -1);
                }
                // Brackets become parentheses and outer whitespace is dropped, e.g. " Cat food
                // [2kg] " becomes "Cat food (2kg)"; a null name throws here and is reported with
                // code -1.
                sku.skuName = sku.skuName.Replace('[', '(').Replace(']', ')').Trim();

                // The SKU number is both the ERP user code and the key used after the insert to
                // find the created record.
                var puserCode = sku.skuNo;
                var parId = getInsertProductParentId(cfg);
                // Parameters accumulate on db and are consumed by the ExecProc call below, so
                // every one must be added before it.
                db.AddInParam("customitemid",null);              // 来往单位编号
                db.AddInParam("customitemfrom", null);            //来往单位来源类型 0-来往供应商 1-来往经销商
                db.AddInParam("customitemname", null);            //来往单位名称,该参数为空表示来往单位是宠物店
                db.AddInParam("customitemrefid", null);             //入仓员工编号
                db.AddInParam("dbname", "Ptype");                 // TypeName 还有Atype和Ctype


                db.AddInParam("ParId", parId);
                db.AddInParam("UserCode", puserCode);
                db.AddInParam("FullName", sku.skuName);
                // Pycode is the pinyin string PinyinHelper builds from the cleaned name,
                // uppercased.
                db.AddInParam("Pycode", PinyinHelper.GetPYString(sku.skuName).ToUpper());
                db.AddInParam("Name", sku.skuName);
                // A null or empty package spec is sent as an empty string rather than null.
                var Standard = string.IsNullOrEmpty(sku.packageSpec) ? "" : sku.packageSpec;
                db.AddInParam("Standard", Standard);
                db.AddInParam("Type", "");
                db.AddInParam("Area", "");
                db.AddInParam("UnitsType", 1);
                db.AddInParam("UnitRate1", "0");
                db.AddInParam("UnitRate2", "0");
                db.AddInParam("UsefulLifeMonth", "0");
                db.AddInParam("UsefulLifeDay", "0");
                // Tags the record with the source shop id so downloaded products can be told
                // apart.
                db.AddInParam("Comment", "线上自动下载商品shopId:" + cfg.shopID.ToString());
                db.AddInParam("ColorGroupID", "0");
                db.AddInParam("SizeGroupID", "0");
                db.AddInParam("EntryCode", sku.barCode);
                db.AddInParam("IfSerial", "0");
                db.AddInParam("SerialCount", "0");
                db.AddInParam("ValidDays", "0");
                db.AddInParam("DwgNo", "");
                db.AddInParam("PreBuyPrice1", 0);
                db.AddInParam("PreBuyPrice2", 0);
                db.AddInParam("PreBuyPrice3", 0);
                db.AddInParam("PreBuyPrice4", 0);
                db.AddInParam("PreBuyPrice5", 0);
                db.AddInParam("TopBuyPrice", 0);
                db.AddInParam("PreSalePrice1", 0);
                db.AddInParam("PreSalePrice2", 0);
                db.AddInParam("PreSalePrice3", 0);
                db.AddInParam("PreSalePrice4", 0);
                db.AddInParam("PreSalePrice5", 0);
                db.AddInParam("PreSalePrice6", 0);
                db.AddInParam("PreSalePrice7", 0);
                db.AddInParam("PreSalePrice8", 0);
                db.AddInParam("PreSalePrice9", 0);
                db.AddInParam("PreSalePrice10", 0);
                db.AddInParam("RetailPrice", 0);
                db.AddInParam("TopSalePrice", 0);
                db.AddInParam("LowSalePrice", 0);
                db.AddInParam("Brand", "");
                db.AddInParam("Import", "");
                db.AddInParam("GeneralType", "");
                db.AddInParam("GeneralDwgNo", "");
                db.AddInParam("Property", "");
                db.AddInParam("PackageQty", "");
                db.AddInParam("Weight", "0");
                db.AddInParam("TaxNumber", "");
                db.AddInParam("Taxrate", "0");
                db.AddInParam("BTypeID", "");
                db.AddInParam("FcUnit", "");
                db.AddInParam("FcPrice", "0");
                db.AddInParam("integral", "0");
                db.AddInParam("autotypepycode", "");



             



                // 下面是1品牌仓库默认单位。
                //baseUnitid               基本单位 unit.rate 1 
                //StockUnitId               库存单位 =baseUnitid          1 
                //BuyUnitId               采购单位 =baseUnitid          1 
                //SaleUnitId               销售单位-小单位   unit.baseUnit = 1                                  
                //AssistantUnitId          辅助单位                 0
                //ProduceUnitId            生产基本单片  unit.rate 1   


              





                var baseUnitid = sku.units.Where(p => p.rate.ToDecimalIfNull() == 1).FirstOrDefault()?.ErpUnitId;
                // The sale unit is the first unit flagged baseUnit "1", which need not be the
                // rate-1 unit; it is null when no unit carries the flag.
                var SaleUnitId = sku.units.Where(p => p.baseUnit == "1").FirstOrDefault()?.ErpUnitId;


                // baseUnitid is the first unit whose rate is 1, e.g. units with rates 1 and 12
                // give the rate-1 unit's id. It also fills the stock, buy and produce units, and
                // all four get null if no unit has rate 1.
                db.AddInParam("baseUnitid", baseUnitid);
                db.AddInParam("StockUnitId", baseUnitid);
                db.AddInParam("BuyUnitId", baseUnitid);
                db.AddInParam("SaleUnitId", SaleUnitId);
                db.AddInParam("AssistantUnitId", "");
                db.AddInParam("ProduceUnitId", baseUnitid);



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
                db.AddInParam("yjkptype", "");
                // Registered after all inputs so that the procedure's return value can be read
                // once it has run.
                db.AddReturnParam();





                db.ExecProc("QP_Gp_InsertP");



                // A non-blank return other than "0" is the procedure's error text and fails the
                // import with code -100; null, blank or "0" counts as success.
                var re = db.GetReturnValue<string>();
                if (!string.IsNullOrWhiteSpace(re) && re != "0")
                {
                    throw new BusinessException(re, -100);
                }

                // The insert gives no id back here, so the new product is looked up by its user
                // code to get PtypeID and Prec.
                var pinfo = this.GetErpPtypeByEcshopSkuNo(db, cfg, puserCode);

                if (pinfo == null || string.IsNullOrWhiteSpace(pinfo.PUserCode))
                {
                    throw new BusinessException("线上自动下载商品错误", -100);
                }

                // Unit conversions need the new PtypeID, so this step can only follow the lookup;
                // a false result fails the import with code -100.
                if (!this.AddGp_InsertUnitConvertSet(db, cfg, sku, pinfo.PtypeID))
                {
                    throw new BusinessException("线上自动下载商品单位相关信息错误", -100);
                }

                return new ImportProductResult()
                {
                    IsSuccess = true,
                    code = 0,
                    ptypeId = pinfo.PtypeID,
                    prec = pinfo.Prec.ToString(),
                    message = ""
                };
            }
            catch (Exception ex)
            {
                // A BusinessException keeps its own code (-1 for unit errors, -100 for procedure,
                // lookup and conversion failures); any other exception is reported as -1.
                int code = -1;
                if (ex is BusinessException)
                {
                    code = ((BusinessException)ex).Code;
                }

                return new ImportProductResult()
                {
                    IsSuccess = false,
                    code = code,
                    message = ex.Message,
                };
            }
        }

    }
}
