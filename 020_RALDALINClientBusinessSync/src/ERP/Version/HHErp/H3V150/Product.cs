/*
 * Creates a product in the ERP database from an online SKU, then writes that product's units,
 * barcodes and prices. AddProductToERP runs the stored procedure p_hh_BasicInsertP and checks its
 * return code. It then reloads the new product by the returned type id and calls
 * AddProductBarCode. Each BusinessException thrown on that path is caught and turned into a failed
 * ImportProductResult instead of escaping. AddProductBarCode first deletes the product's existing
 * unit, barcode and price rows, then rebuilds them as one batched SQL string, so it needs the
 * product's type id to exist already. SqlText prepares each value that is embedded in that SQL.
 */
using System;
using System.Globalization;
using System.Data;
using RALDALIN.Client.Business.Sync.CustomEx;
using RALDALIN.Client.Business.Sync.Utils;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.APIResult;
using RALDALIN.Client.Model.MethodResult;
using RALDALIN.Client.Model.Price;

namespace RALDALIN.Client.Business.Sync.ERP.Version.HHErp.H3V150
{
    public class Product : global::RALDALIN.Client.Business.Sync.ERP.Version.HH.V150.Product
    {
        /// <summary>
        /// Overrides the HH V150 insert. Business failures come back as a result object. ExecProc
        /// and the out-parameter reads sit outside the try, so exceptions from them still
        /// propagate, as does any exception that is not a BusinessException.
        /// </summary>
        protected override ImportProductResult AddProductToERP(IDataBase db, RaldalinConfig cfg, Sku sku)
        {
            string parentid = getInsertProductParentId(cfg);//获取父类id
            db.AddInParam("Parid", parentid);
            db.AddInParam("FullName", sku.skuName);
            db.AddInParam("UserCode", sku.skuNo);
            db.AddInParam("Name", sku.skuName);
            db.AddInParam("NamePy", PinyinHelper.GetPYString(sku.skuName));
            db.AddInParam("Replace", "");
            db.AddInParam("Type", "");
            db.AddInParam("Standard", "");
            db.AddInParam("Area", "");
            db.AddInParam("CostMode", 0);
            db.AddInParam("property", 0);
            db.AddInParam("LifeDay", 0);
            // Tags each auto-created product with its source shop; a shopID of 12 gives the fixed
            // prefix followed by 12.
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
            db.AddInParam("syncRec", 0);
            db.AddInParam("CreateOperID", "00000");
            db.AddInParam("ModifyOperID", "");
            // Both out parameters are read right after ExecProc, before the return code is
            // checked. On failure errorValue is added to the error message, and on success it is
            // passed back as the result message.
            db.AddOutParam("RltTypeID", DbType.String, 50);
            db.AddOutParam("errorValue", DbType.String, 50);
            db.AddInParam("uErueMode", 0);
            db.AddInParam("LifeMonth", 0);
            db.AddInParam("PreWarningDay", 0);
            // Registered before ExecProc; GetReturnValue below reads the procedure's return code
            // through it.
            db.AddReturnParam();
            db.ExecProc("p_hh_BasicInsertP");
            string typeId = db.GetOutParamValue<string>("RltTypeID");
            string errorValue = db.GetOutParamValue<string>("errorValue");
            try
            {
                int reslut = db.GetReturnValue<int>();
                // Only negative codes count as failure; zero and positive codes go on to the
                // reload step.
                if (reslut < 0)
                {
                    string message;
                    // Known codes get a readable prefix. -1134 and -103 mean the parent category
                    // no longer exists. -109, -108 and -102 mean the parent is already in use and
                    // cannot be subdivided. Any other negative code gets no prefix.
                    switch (reslut)
                    {
                        case -1134:
                        case -103:
                            message = "父目录已不存在";
                            break;
                        case -109:
                        case -108:
                        case -102:
                            message = "父目录已经被使用，不能再分类";
                            break;
                        default:
                            message = "";
                            break;
                    }
                    // Example: code -108 with errorValue "dup" gives the in-use prefix +
                    // ";rt=-108;errorValue=dup". An unknown code -5 with a blank errorValue gives
                    // just ";rt=-5".
                    message += string.Format(";rt={0}", reslut);
                    if (!string.IsNullOrWhiteSpace(errorValue))
                    {
                        message += ";errorValue=" + errorValue;
                    }
                    // Every procedure failure carries code -100; the catch at the end of this
                    // method converts it into the returned result.
                    throw new BusinessException(message, -100);
                }
                else
                {
                    // Reloads the product just created so its Prec can be returned. A null lookup
                    // fails with code -1 and puts the typeId in the message.
                    PtypeInfo productInfo = GetErpPtypeByTypeId(db, typeId);
                    if (productInfo == null)
                    {
                        throw new BusinessException("获取商品信息失败，商品typeid=" + typeId, -1);
                    }
                    else
                    {
                        // Units, barcodes and prices are written only once the product row has
                        // been confirmed; a false result becomes a -100 failure.
                        if (!AddProductBarCode(db, typeId, sku, cfg))
                        {
                            throw new BusinessException("添加条码失败", -100);
                        }
                        else
                        {
                            // On success the message carries errorValue, so any text the procedure
                            // put there still reaches the caller; prec is Prec turned into a
                            // string.
                            return new ImportProductResult { IsSuccess = true, code = 0, ptypeId = typeId, prec = productInfo.Prec.ToString(), message = errorValue };
                        }
                    }
                }
            }
            catch (BusinessException ex)
            {
                // Only code and message are set, so IsSuccess, ptypeId and prec keep their
                // defaults on every failure path.
                return new ImportProductResult { code = ex.Code, message = ex.Message };
            }
        }

        /// <summary>
        /// 添加条码
        /// </summary>
        protected override bool AddProductBarCode(IDataBase db, string pTypeId, Sku sku, RaldalinConfig cfg)
        {
            // Three price configs are resolved once, before the loop. A null config skips that
            // kind of price for every unit.
            PriceFieldConfig priceTypeCfg = GetPriceFieldConfigByRaldalinIndex(db, cfg.PriceType);//零售价
            PriceFieldConfig marketPriceCfg = GetPriceFieldConfigByRaldalinIndex(db, cfg.MktPriceType);//市场价
            // The cost price type is looked up with GetMktPriceType, unlike retail and market,
            // which use GetPriceFieldConfigByRaldalinIndex.
            PriceFieldConfig costPriceCfg = GetMktPriceType(db, cfg.CostPriceType);
            //先把之前的删除
            db.ExecSQL("delete from xw_PtypeUnit where PTypeId = '" + SqlText(pTypeId) + "'; delete from xw_PtypeBarCode where PTypeId = '" + SqlText(pTypeId) + "';delete from xw_P_PtypePrice where PTypeId = '" + SqlText(pTypeId) + "'");
            // Every insert for every unit is appended to this one string. The single ExecSQL call
            // at the end runs the whole batch, and its result is this method's result.
            string sql = "";
            // j links the tables. It is the unit row's Ordid and the UnitID of that unit's barcode
            // and price rows, so the order of sku.units decides which unit each price belongs to.
            // With no units, no insert is added.
            for (int j = 0; j < sku.units.Count; j++)
            {
                Unit unit = sku.units[j];
                // Each inserted row gets its own brace-wrapped GUID as keyid; unitKeyId is
                // reassigned before every later insert, so no two rows share one.
                string unitKeyId = "{" + System.Guid.NewGuid().ToString() + "}";
                // Name, rate and baseUnit pass through SqlText, so a null becomes an empty literal
                // and single quotes are doubled; j is formatted in directly.
                sql += string.Format("INSERT  INTO xw_PtypeUnit (PTypeId, Unit1,URate, IsBase,Comment, Ordid , keyid, isInputDef, isOutputDef ) VALUES ('{0}', '{1}', '{2}', '{3}', '', '{4}', '{5}', 0, 0);", SqlText(pTypeId), SqlText(unit.name), SqlText(unit.rate), SqlText(unit.baseUnit), j, unitKeyId);
                #region 添加条码
                // A blank or whitespace barcode adds no barcode row; the unit row and its prices
                // are still written.
                if (!string.IsNullOrWhiteSpace(unit.barCode))
                {
                    unitKeyId = "{" + System.Guid.NewGuid().ToString() + "}";
                    sql += string.Format("INSERT INTO xw_PtypeBarCode(PTypeId, UnitID, BarCode, Ordid, keyid, kwtypeid) VALUES ('{0}', '{1}', '{2}', '0', '{3}', ''); ", SqlText(pTypeId), j, SqlText(unit.barCode), unitKeyId);
                }
                #endregion
                #region 零售价
                if (priceTypeCfg != null)
                {
                    unitKeyId = "{" + System.Guid.NewGuid().ToString() + "}";
                    decimal retailPrice;
                    // Example: sku.price 10, unit.rate 12 and a blank unit.price give 120. A
                    // unit.price of "115" gives 115 whatever the rate. This scaling ignores
                    // baseUnit, unlike market and cost.
                    if (string.IsNullOrWhiteSpace(unit.price))
                    {
                        retailPrice = sku.price.ToDecimalIfNull() * unit.rate.ToDecimalIfNull(1);
                    }
                    else
                    {
                        retailPrice = unit.price.ToDecimalIfNull();
                    }
                    // InvariantCulture keeps a dot as the decimal separator. UpDateDt is the local
                    // time in yyyyMMdd HH:mm:ss form.
                    sql += string.Format("INSERT INTO xw_P_PtypePrice(PTypeId, UnitID, PRTypeId, Price, UpDateDt, KeyId) VALUES ('{0}', '{1}', '{2}','{3}', '{4}', '{5}'); ", SqlText(pTypeId), j, priceTypeCfg.PriceTypeId, retailPrice.ToString(CultureInfo.InvariantCulture), DateTime.Now.ToString("yyyyMMdd HH:mm:ss", CultureInfo.InvariantCulture), unitKeyId);
                }
                #endregion
                #region 市场价
                if (marketPriceCfg != null)
                {
                    unitKeyId = "{" + System.Guid.NewGuid().ToString() + "}";
                    decimal marketPrice = sku.mktPrice.ToDecimalIfNull();
                    // Market price is scaled only when baseUnit is the string "0". Example:
                    // mktPrice 8 with rate 6 becomes 48 on such a unit and stays 8 when baseUnit
                    // is "1".
                    if (unit.baseUnit == "0")
                    {
                        marketPrice = marketPrice * unit.rate.ToDecimalIfNull(1);
                    }
                    sql += string.Format("INSERT INTO xw_P_PtypePrice(PTypeId, UnitID, PRTypeId, Price, UpDateDt, KeyId) VALUES ('{0}', '{1}', '{2}','{3}', '{4}', '{5}'); ", SqlText(pTypeId), j, marketPriceCfg.PriceTypeId, marketPrice.ToString(CultureInfo.InvariantCulture), DateTime.Now.ToString("yyyyMMdd HH:mm:ss", CultureInfo.InvariantCulture), unitKeyId);
                }
                #endregion
                #region 成本价
                if (costPriceCfg != null)
                {
                    unitKeyId = "{" + System.Guid.NewGuid().ToString() + "}";
                    // Cost follows the same baseUnit rule as market price, but uses sku.cost and
                    // costPriceCfg's PriceTypeId.
                    decimal costPrice = sku.cost.ToDecimalIfNull();
                    if (unit.baseUnit == "0")
                    {
                        costPrice = costPrice * unit.rate.ToDecimalIfNull(1);
                    }
                    sql += string.Format("INSERT INTO xw_P_PtypePrice(PTypeId, UnitID, PRTypeId, Price, UpDateDt, KeyId) VALUES ('{0}', '{1}', '{2}','{3}', '{4}', '{5}'); ", SqlText(pTypeId), j, costPriceCfg.PriceTypeId, costPrice.ToString(CultureInfo.InvariantCulture), DateTime.Now.ToString("yyyyMMdd HH:mm:ss", CultureInfo.InvariantCulture), unitKeyId);
                }
                #endregion


            }
            // AddProductToERP turns a false result here into the barcode-failure result with code
            // -100.
            return db.ExecSQL(sql);
        }

        /// <summary>
        /// Makes a value fit inside a single-quoted SQL literal. Null gives an empty string;
        /// otherwise each quote in ToString's output is doubled, so it's becomes it''s.
        /// </summary>
        private static string SqlText(object value)
        {
            return value == null ? "" : value.ToString().Replace("'", "''");
        }
    }
}
