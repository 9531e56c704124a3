/*
 * Overrides two steps of HH.V150.Product's product import for H5V150. AddProductToERP creates the
 * ERP product by calling stored procedure p_hh_BasicInsertP with fixed defaults plus the sku's
 * name and number, turns a negative return code into a BusinessException, reads the new product
 * back by its typeid and then calls AddProductBarCode. That method rewrites the product's unit,
 * barcode and price rows in one SQL batch, one group of rows per sku unit, using SqlText and
 * SqlNumber to build the literals. BusinessExceptions raised after the procedure runs come back as
 * a failed ImportProductResult instead of escaping.
 */
using System;
using System.Globalization;
using System.Linq;

using RALDALIN.Client.Business.Sync.CustomEx;
using RALDALIN.Client.Model;
using RALDALIN.Client.Business.Sync.Utils;
using System.Data;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model.APIResult;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model.Price;
using RALDALIN.Client.Business.Sync.RALDALIN;
using MethodResult = RALDALIN.Client.Model.MethodResult;

namespace RALDALIN.Client.Business.Sync.ERP.Version.HHErp.H5V150
{
    public class Product : HH.V150.Product
    {
        /// <summary>
        /// Reports IsSuccess true with the new typeid and the product's Prec only after the
        /// procedure, the lookup and the barcode step all succeed; the parent category id comes
        /// from getInsertProductParentId for this shop configuration.
        /// </summary>
        protected override MethodResult.ImportProductResult AddProductToERP(IDataBase db, RaldalinConfig cfg, Sku sku)
        {
            string parId = getInsertProductParentId(cfg);

            // Parameter names must match p_hh_BasicInsertP's; the sku supplies only FullName,
            // Name, UserCode and NamePy (PinyinHelper.GetPYString of the sku name), and every
            // other input is a fixed default.
            db.AddInParam("Parid", parId);	//父分类
            db.AddInParam("FullName", sku.skuName);
            db.AddInParam("UserCode", sku.skuNo);
            db.AddInParam("Name", sku.skuName);
            db.AddInParam("NamePy", PinyinHelper.GetPYString(sku.skuName));
            db.AddInParam("Replace", "");	//助记符
            db.AddInParam("Type", "");
            db.AddInParam("Standard", "");
            db.AddInParam("Area", "");
            db.AddInParam("CostMode", 0);
            db.AddInParam("property", 0);
            db.AddInParam("LifeDay", 0);
            // Comment records the shop, so shopID 12 gives the fixed text followed directly by 12.
            db.AddInParam("Comment", "线上自动下载商品shopId:" + cfg.shopID.ToString());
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

            //新增
            db.AddInParam("syncRec", 0);
            db.AddInParam("CreateOperID", "00000");
            db.AddInParam("ModifyOperID", "");

            // RltTypeID carries back the new product's typeid and errorValue a message, each up to
            // 50 characters; both are read after ExecProc.
            db.AddOutParam("RltTypeID", DbType.String, 50);	//输出参数	存储过程返回新增商品的typeid
            db.AddOutParam("errorValue", DbType.String, 50);

            db.AddInParam("uErueMode", 0);     //是否维护保质期
            db.AddInParam("LifeMonth", 0);     //生命周期(月)=0
            db.AddInParam("PreWarningDay", 0); //保质期预警天数=0
            // The return parameter is registered before ExecProc; GetReturnValue reads the
            // procedure's code from it below.
            db.AddReturnParam();

            db.ExecProc("p_hh_BasicInsertP");

            // These reads and ExecProc sit outside the try, so an exception from them is not
            // turned into a failed result here.
            string typeId = db.GetOutParamValue<string>("RltTypeID");
            string errorValue = db.GetOutParamValue<string>("errorValue");

            try
            {
                int rt = db.GetReturnValue<int>();

                // Any negative code is a failure; zero or positive goes on to the product lookup.
                if (rt < 0)
                {
                    string msg = null;
                    // Codes -102, -108 and -109 share one parent-category message, -103 and -1134
                    // share another, and any other negative code gets an empty prefix.
                    switch (rt)
                    {
                        case -102:
                        case -108:
                        case -109:
                            msg = "父目录已经被使用，不能再分类";
                            break;
                        case -103:
                        case -1134:
                            msg = "父目录已不存在";
                            break;
                        default:
                            msg = "";
                            break;
                    }
                    // Worked example: rt = -103 with errorValue X gives the -103 message followed
                    // by ";rt=-103;errorValue=X"; with a blank errorValue the text ends after the
                    // code.
                    msg = msg + string.Format(";rt={0}", rt);
                    if (!string.IsNullOrWhiteSpace(errorValue))
                    {
                        msg = msg + ";errorValue=" + errorValue;
                    }
                    // Caught by the catch below, so the caller receives code -100 with this
                    // message.
                    throw new BusinessException(msg, -100);
                }

                // A missing product row after a successful insert fails with code -1, and the
                // message names the typeid.
                PtypeInfo pInfo = GetErpPtypeByTypeId(db, typeId);
                if (pInfo == null)
                {
                    throw new BusinessException("获取商品信息失败，商品typeid=" + typeId, -1);
                }
                // A false result from AddProductBarCode fails the import with code -100.
                if (!AddProductBarCode(db, typeId, sku, cfg))
                {
                    throw new BusinessException("添加条码失败", -100);
                }
                // message carries errorValue even on success, so a non-blank procedure note still
                // reaches the caller.
                return new MethodResult.ImportProductResult()
                {
                    IsSuccess = true,
                    code = 0,
                    ptypeId = typeId,
                    prec = pInfo.Prec.ToString(),
                    message = errorValue
                };
            }
            catch (BusinessException ex)
            {
                // Only code and message are set here; ptypeId and prec stay unset and IsSuccess is
                // not assigned.
                return new MethodResult.ImportProductResult()
                {
                    code = ex.Code,
                    message = ex.Message
                };
            }

        }

        /// <summary>
        /// Replaces every unit, barcode and price row of pTypeId with rows built from sku.units and
        /// returns ExecSQL's result for the insert batch. Each unit's zero-based position becomes
        /// its Ordid and the UnitID of its barcode and price rows, which links them together.
        /// </summary>
        protected override bool AddProductBarCode(IDataBase db, string pTypeId, Sku sku, RaldalinConfig cfg)
        {
            // Sale and market price configs are looked up by index with
            // GetPriceFieldConfigByRaldalinIndex, the cost config with GetMktPriceType; a null
            // config skips that kind of price row for every unit.
            PriceFieldConfig priceCfg = GetPriceFieldConfigByRaldalinIndex(db, cfg.PriceType);
            PriceFieldConfig mktPriceCfg = GetPriceFieldConfigByRaldalinIndex(db, cfg.MktPriceType);
            PriceFieldConfig costMktPriceCfg = GetMktPriceType(db, cfg.CostPriceType);

            // Single quotes are doubled so the id can sit inside a quoted SQL literal; unit names
            // and barcodes get the same escaping.
            string safeTypeId = SqlText(pTypeId);
            // Old rows are deleted first so a rerun replaces them instead of adding duplicates;
            // this delete is its own ExecSQL call, run before the insert batch.
            db.ExecSQL("delete from xw_PtypeUnit where PTypeId = '" + safeTypeId + "'; delete from xw_PtypeBarCode where PTypeId = '" + safeTypeId + "';delete from xw_P_PtypePrice where PTypeId = '" + safeTypeId + "'");
            // Statements are appended into one batch; with no units it stays empty, so no rows are
            // inserted.
            string sql = "";
            int ordId = 0;
            foreach (var item in sku.units)
            {
                // Every inserted row gets its own fresh GUID in braces as keyid.
                string keyId = "{" + Guid.NewGuid().ToString() + "}";

                // URate falls back to 1 and IsBase to 0 through SqlNumber.
                sql += string.Format("INSERT  INTO xw_PtypeUnit (PTypeId, Unit1,URate, IsBase,Comment, Ordid , keyid, isInputDef, isOutputDef ) VALUES ('{0}', '{1}', {2}, {3}, '', '{4}', '{5}', 0, 0);", safeTypeId, SqlText(item.name), SqlNumber(item.rate, 1), SqlNumber(item.baseUnit, 0), ordId, keyId);
                // A blank barcode writes no barcode row for that unit; barcode rows always use
                // Ordid '0' and point to their unit by UnitID.
                if (!string.IsNullOrWhiteSpace(item.barCode))
                {
                    //barCode
                    keyId = "{" + Guid.NewGuid().ToString() + "}";
                    sql += string.Format("INSERT INTO xw_PtypeBarCode(PTypeId, UnitID, BarCode, Ordid, keyid, kwtypeid) VALUES ('{0}', '{1}', '{2}', '0', '{3}', ''); ", safeTypeId, ordId, SqlText(item.barCode), keyId);
                }

                if (priceCfg != null)
                {
                    keyId = "{" + Guid.NewGuid().ToString() + "}";

                    // Without a unit price the sku price is scaled by the unit rate, so price 2.5
                    // and rate 12 give 30; a unit price is used as given.
                    decimal price = string.IsNullOrWhiteSpace(item.price) ? sku.price.ToDecimalIfNull() * item.rate.ToDecimalIfNull(1) : item.price.ToDecimalIfNull();
                    // Invariant culture keeps '.' as the decimal point and fixes the yyyyMMdd
                    // HH:mm:ss date text whatever the machine's locale.
                    sql += string.Format("INSERT INTO xw_P_PtypePrice(PTypeId, UnitID, PRTypeId, Price, UpDateDt, KeyId) VALUES ('{0}', '{1}', '{2}','{3}', '{4}', '{5}'); ",
                                               safeTypeId, ordId, priceCfg.PriceTypeId,
                                               price.ToString(CultureInfo.InvariantCulture), DateTime.Now.ToString("yyyyMMdd HH:mm:ss", CultureInfo.InvariantCulture), keyId);
                }

                if (mktPriceCfg != null)
                {
                    keyId = "{" + Guid.NewGuid().ToString() + "}";
                    decimal mktPrice = sku.mktPrice.ToDecimalIfNull();
                    // Market price is scaled only when baseUnit is "0": mktPrice 3 and rate 6 give
                    // 18, while a unit with any other baseUnit keeps 3. Unlike the sale price, no
                    // per-unit market price is read.
                    if (item.baseUnit == "0")
                    {
                        mktPrice *= item.rate.ToDecimalIfNull(1);
                    }
                    sql += string.Format("INSERT INTO xw_P_PtypePrice(PTypeId, UnitID, PRTypeId, Price, UpDateDt, KeyId) VALUES ('{0}', '{1}', '{2}','{3}', '{4}', '{5}'); ",
                                               safeTypeId, ordId, mktPriceCfg.PriceTypeId,
                                               mktPrice.ToString(CultureInfo.InvariantCulture), DateTime.Now.ToString("yyyyMMdd HH:mm:ss", CultureInfo.InvariantCulture), keyId);
                }

                if (costMktPriceCfg != null)
                {
                    keyId = "{" + Guid.NewGuid().ToString() + "}";
                    // Cost follows the market-price rule and is scaled by the rate only for units
                    // whose baseUnit is "0".
                    decimal cost = sku.cost.ToDecimalIfNull();
                    if (item.baseUnit == "0")
                    {
                        cost *= item.rate.ToDecimalIfNull(1);
                    }
                    sql += string.Format("INSERT INTO xw_P_PtypePrice(PTypeId, UnitID, PRTypeId, Price, UpDateDt, KeyId) VALUES ('{0}', '{1}', '{2}','{3}', '{4}', '{5}'); ",
                                               safeTypeId, ordId, costMktPriceCfg.PriceTypeId,
                                               cost.ToString(CultureInfo.InvariantCulture), DateTime.Now.ToString("yyyyMMdd HH:mm:ss", CultureInfo.InvariantCulture), keyId);
                }
                // Incremented after all rows of a unit are built, so that unit's barcode and price
                // rows share its Ordid.
                ordId++;
            }
            // The whole insert batch runs in a single ExecSQL call.
            return db.ExecSQL(sql);
        }

        /// <summary>
        /// Doubles single quotes; null stays null, and string.Format renders null as empty text, so
        /// the SQL gets ''.
        /// </summary>
        private static string SqlText(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }

        /// <summary>
        /// Converts through ToDecimalIfNull with the given fallback and formats with invariant
        /// culture, so the number always has a '.' decimal point.
        /// </summary>
        private static string SqlNumber(string value, decimal defaultValue)
        {
            return value.ToDecimalIfNull(defaultValue).ToString(CultureInfo.InvariantCulture);
        }
    }
}
