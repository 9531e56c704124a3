/*
 * Computes per-line prices and totals for purchase bill rows in the S3 ERP sync, and prepares the
 * configuration and SDK used to call the S3 API. A price helper built with a database and shop id
 * loads decimal-place settings from cache or the Sys_DigitConfiguration table. GetBuyBillPrice
 * then uses those settings to rebuild a bill line when the callback quantity or unit differs from
 * the stored row. The API helper reads the master database name and looks up or inserts the
 * FMD_ApiInfo record for the current database. It then builds a V1 or V2 SDK from the API version
 * set by the latest GetFxSDKCfgInfo call, and requests a new token when the stored one is empty or
 * expires within five months. A static map converts ERP bill type codes to EnumUpOrderType values
 * and back.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model.APIParam;
using RALDALIN.Client.Model.Enum;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.SDK.FxS3;
using RALDALIN.SDK.FxS3.Model;

namespace RALDALIN.Client.Business.Sync.ERP.Version.S3
{
    /// <summary>
    /// 保留小数位数;
    /// </summary>
    public class IxsaVanS3PriceHelper
    {
        /// <summary>
        /// Compared with the unit row's UnitsId in GetBuyBillPrice to decide whether the line must
        /// be recalculated.
        /// </summary>
        public string UID { get; set; }

        /// <summary>
        /// 基础单位数量
        /// </summary>
        public decimal Qty { get; set; }

        /// <summary>
        /// 基础单位含税单价
        /// </summary>
        public decimal Price { get; set; }

        /// <summary>
        /// 基础单位不含税单价
        /// </summary>
        public decimal NPrice { get; set; }

        /// <summary>
        /// 基础单位含税金额
        /// </summary>
        public decimal Total { get; set; }

        /// <summary>
        /// 基础单位不含税金额
        /// </summary>
        public decimal NTotal { get; set; }

        /// <summary>
        /// 折扣（折扣率）
        /// price =price *discount
        /// </summary>
        public decimal Discount { get; set; }

        /// <summary>
        /// 折扣后单价
        /// </summary>
        public decimal DiscountPrice { get; set; }

        /// <summary>
        /// 折扣后单价 不含税
        /// </summary>
        public decimal NDiscountPrice { get; set; }

        /// <summary>
        /// 折扣后总金额  含税
        /// =total * discount
        /// </summary>
        public decimal DiscountTotal { get; set; }
        /// <summary>
        /// 折扣后总金额 不含税
        /// =Ntotal * discount
        /// </summary>
        public decimal NDiscountTotal { get; set; }

        /// <summary>
        /// 税率 :1.17 =0.17;一般0.17
        /// </summary>
        public decimal Tax { get; set; }

        /// <summary>
        /// 含税价=折扣后单价（单价*折扣）*(1+税率)
        /// </summary>
        public decimal TaxPrice { get; set; }

        /// <summary>
        ///  不含税价=折扣后单价*(税率)
        /// </summary>
        public decimal NTaxPrice { get; set; }

        /// <summary>
        /// 折扣后  含税总金额
        /// =TaxTotal *（税率） =TaxTotal *（1+TaxRate）
        /// </summary>
        public decimal TaxTotal { get; set; }

        /// <summary>
        /// 折扣后   不 含税总金额
        /// =NTaxTotal *（税率） =NTaxTotal *（1+TaxRate）
        /// </summary>
        public decimal NTaxTotal { get; set; }

        /// <summary>
        /// 金额折扣
        /// FloatTaxMoney
        /// = FloatTaxTotal - FloatDisCountTotal；
        /// </summary>
        public decimal TaxMoney { get; set; }
        /// <summary>
        /// = FloatNTaxTotal - FloatNDisCountTotal；
        /// </summary>
        public decimal NTaxMoney { get; set; }


        #region ErpApi新增接口字段

        /// <summary>
        /// Read from the row's MUID column, and replaced by the unit row's UnitsId when
        /// GetBuyBillPrice recalculates.
        /// </summary>
        public string MUID { get; set; }

        /// <summary>
        /// 是否基础单位
        /// </summary>
        public bool IsBaseUnitID { get; set; }

        /// <summary>
        /// 辅助单位数量
        /// </summary>
        public decimal MQty { get; set; }

        /// <summary>
        /// 辅助基本换算比率
        /// </summary>
        public decimal MUnitRate { get; set; }

        /// <summary>
        /// 辅助单位换算扩展信息(",",1)
        /// </summary>
        public string MUnitMsg { get; set; }

        /// <summary>
        /// 辅助单位含税单价
        /// </summary>
        public decimal MPrice { get; set; }
        /// <summary>
        /// 辅助单位不含税单价
        /// </summary>
        public decimal NMPrice { get; set; }

        /// <summary>
        /// 辅助单位Id
        /// </summary>
        public int nUnitID { get; set; }

        /// <summary>
        /// 辅助单位数量
        /// </summary>
        public decimal nQty { get; set; }

        /// <summary>
        /// 辅助换算比率
        /// </summary>
        public decimal nUnitRate { get; set; }

        /// <summary>
        /// 折扣后辅助单位单价
        /// </summary>
        public decimal MDiscountPrice { get; set; }

        /// <summary>
        /// 折扣后辅助单位单价(不含税)
        /// </summary>
        public decimal NMDiscountPrice { get; set; }

        /// <summary>
        /// 折扣后辅助单位单价(含税)
        /// </summary>
        public decimal MTaxPrice { get; set; }
        /// <summary>
        /// 折扣后辅助单位单价(不含税)
        /// </summary>
        public decimal NMTaxPrice { get; set; }

        #endregion

        /// <summary>
        /// 保留小数位设置
        /// </summary>
        public Dictionary<string, object> DitDefFomat { get; set; }

        /// <summary>
        /// Leaves DitDefFomat null, so an instance made this way can't run GetBuyBillPrice, which
        /// indexes DitDefFomat; GetBuyBillPrice uses it only to create the result object that holds
        /// the values.
        /// </summary>
        public IxsaVanS3PriceHelper()
        {

        }

        /// <summary>
        /// Settings are kept per shop under the key "DitDefFomat_" plus the shop id, and a cached
        /// dictionary with entries is used without touching the database.
        /// </summary>
        public IxsaVanS3PriceHelper(IDataBase db, int shopId)
        {
            DitDefFomat = CacheManager.GetCache<Dictionary<string, object>>("DitDefFomat_" + shopId);
            if (DitDefFomat == null || DitDefFomat.Count == 0)
            {
                //默认值补全
                DitDefFomat = new Dictionary<string, object>() { { "qty", 4 }, { "price", 4 }, { "total", 2 }, { "tax", 0 }, { "discount", 4 } };
                // Starting from the defaults qty 4, price 4, total 2, tax 0 and discount 4, each
                // config row whose ColumnName matches one of the five keys overrides that key;
                // only the first matching row per key counts.
                var sqlFormat = "select * from Sys_DigitConfiguration";
                var dtFormat = db.GetDataTable(sqlFormat);
                if (dtFormat != null && dtFormat.Rows.Count > 0)
                {
                    //数量
                    var var = dtFormat.Select("ColumnName='qty'").FirstOrDefault();
                    if (var != null)
                    {
                        // Remove before Add is needed because the key already holds its default,
                        // and Dictionary.Add throws on a duplicate key; a null DecimalDigit goes
                        // through ToInt32IfNull with 0 as its fallback.
                        DitDefFomat.Remove("qty");
                        DitDefFomat.Add("qty", var["DecimalDigit"].ToInt32IfNull(0));
                    }
                    //单价
                    var = dtFormat.Select("ColumnName='price'").FirstOrDefault();
                    if (var != null)
                    {
                        DitDefFomat.Remove("price");
                        DitDefFomat.Add("price", var["DecimalDigit"].ToInt32IfNull(0));
                    }
                    //总额
                    var = dtFormat.Select("ColumnName='total'").FirstOrDefault();
                    if (var != null)
                    {
                        DitDefFomat.Remove("total");
                        DitDefFomat.Add("total", var["DecimalDigit"].ToInt32IfNull(0));
                    }
                    //税率
                    var = dtFormat.Select("ColumnName='tax'").FirstOrDefault();
                    if (var != null)
                    {
                        DitDefFomat.Remove("tax");
                        DitDefFomat.Add("tax", var["DecimalDigit"].ToInt32IfNull(0));
                    }
                    //折扣率
                    var = dtFormat.Select("ColumnName='discount'").FirstOrDefault();
                    if (var != null)
                    {
                        DitDefFomat.Remove("discount");
                        DitDefFomat.Add("discount", var["DecimalDigit"].ToInt32IfNull(0));
                    }
                }
                // With no table or no rows the defaults are kept but not cached, so each new
                // helper for this shop queries the table again.
                if (dtFormat == null || dtFormat.Rows.Count == 0) return;
                // Any table with rows is cached, even one where none of the five ColumnName values
                // matched.
                CacheManager.SetCache("DitDefFomat_" + shopId, DitDefFomat, 600);
            }
        }

        /// <summary>
        /// Builds a new price object from the bill row, then recalculates it when the callback's
        /// assQty differs from the row's MQty or the row UID differs from the unit row's UnitsId.
        /// Example: non-base unit with UnitRate 12, Price 10, assQty 3, Discount 0.9 and Tax 13
        /// gives MPrice 120, Total 360, DiscountTotal 324, TaxTotal 366.12 and TaxMoney 42.12. This
        /// instance is only read for DitDefFomat, and the result is a separate object.
        /// </summary>
        public IxsaVanS3PriceHelper GetBuyBillPrice(ParamCallBackDetail param, DataRow row, DataRow unitRow)
        {
            //数量精度
            var qtyFormat = DitDefFomat["qty"].ToInt32IfNull(4);
            //单价精度
            var priceFormat = DitDefFomat["price"].ToInt32IfNull(4);
            //金额精度
            var totalFormat = DitDefFomat["total"].ToInt32IfNull(2);
            IxsaVanS3PriceHelper model = new IxsaVanS3PriceHelper();
            model.UID = row["UID"].ToString();
            model.Qty = row["Qty"].ToDecimalIfNull();
            model.Price = row["Price"].ToDecimalIfNull();
            // Optional columns fall back along a chain when absent: NPrice to Price, DiscountPrice
            // to Price, TaxPrice to DiscountPrice, TaxTotal to DiscountTotal, and likewise for the
            // N fields. Discount defaults to 1, meaning no discount, and Tax defaults to 0.
            model.NPrice = GetRowValue(row, "NPrice", model.Price).ToDecimalIfNull();
            model.Total = row["Total"].ToDecimalIfNull();
            model.NTotal = GetRowValue(row, "NTotal", model.Total).ToDecimalIfNull();
            model.Discount = GetRowValue(row, "Discount", 1).ToDecimalIfNull();
            model.DiscountPrice = GetRowValue(row, "DiscountPrice", model.Price).ToDecimalIfNull();
            model.NDiscountPrice = GetRowValue(row, "NDiscountPrice", model.NPrice).ToDecimalIfNull();
            model.DiscountTotal = GetRowValue(row, "DiscountTotal", model.Total).ToDecimalIfNull();
            model.NDiscountTotal = GetRowValue(row, "NDiscountTotal", model.NTotal).ToDecimalIfNull();
            model.Tax = GetRowValue(row, "Tax", 0).ToDecimalIfNull();
            model.TaxPrice = GetRowValue(row, "TaxPrice", model.DiscountPrice).ToDecimalIfNull();
            model.NTaxPrice = GetRowValue(row, "NTaxPrice", model.NDiscountPrice).ToDecimalIfNull();
            model.TaxTotal = GetRowValue(row, "TaxTotal", model.DiscountTotal).ToDecimalIfNull();
            model.NTaxTotal = GetRowValue(row, "NTaxTotal", model.NDiscountTotal).ToDecimalIfNull();
            model.TaxMoney = GetRowValue(row, "TaxMoney", 0).ToDecimalIfNull();
            model.NTaxMoney = GetRowValue(row, "NTaxMoney", 0).ToDecimalIfNull();
            // These columns are read directly, so the row must have them, along with UID, Qty,
            // Price, Total, FloatQty and FloatUnitRate; the DataRow indexer throws
            // ArgumentException for a missing column.
            model.MUID = row["MUID"].ToString();
            model.IsBaseUnitID = row["IsBaseUnitID"].ToBoolean();
            model.MQty = row["MQty"].ToDecimalIfNull();
            model.MUnitRate = row["MUnitRate"].ToDecimalIfNull();
            model.MUnitMsg = row["MUnitMsg"].ToString();
            model.MPrice = row["MPrice"].ToDecimalIfNull();
            // Unlike the other auxiliary prices, a missing NMPrice column falls back to 0 and not
            // to MPrice.
            model.NMPrice = GetRowValue(row, "NMPrice", 0).ToDecimalIfNull();
            model.MDiscountPrice = GetRowValue(row, "MDiscountPrice", model.MPrice).ToDecimalIfNull();
            model.NMDiscountPrice = GetRowValue(row, "NMDiscountPrice", model.NMPrice).ToDecimalIfNull();
            model.MTaxPrice = GetRowValue(row, "MTaxPrice", model.MDiscountPrice).ToDecimalIfNull();
            model.NMTaxPrice = GetRowValue(row, "NMTaxPrice", model.NMDiscountPrice).ToDecimalIfNull();
            // nQty and nUnitRate come from the FloatQty and FloatUnitRate columns.
            model.nQty = row["FloatQty"].ToDecimalIfNull();
            model.nUnitRate = row["FloatUnitRate"].ToDecimalIfNull();

            // When both match, the object is returned exactly as read from the row, with nothing
            // rounded or recomputed.
            if (param.assQty.ToDecimalIfNull() != model.MQty || model.UID != unitRow["UnitsId"].ToString())
            {
                // A null UnitRate becomes 1, so auxiliary prices then equal base prices; the
                // quantities come from the callback and not from the row.
                model.IsBaseUnitID = unitRow["IsBaseUnit"].ToBoolean();
                model.MUID = unitRow["UnitsId"].ToString();
                model.MUnitRate = unitRow["UnitRate"].ToDecimalIfNull(1);
                model.Qty = param.qty.ToDecimalIfNull();
                model.MQty = param.assQty.ToDecimalIfNull();
                
                // For the base unit the auxiliary prices are copied from the base prices
                // unchanged, with no rate applied.
                if (model.IsBaseUnitID)
                {
                    model.MPrice = model.Price;
                    model.MDiscountPrice = model.DiscountPrice; 
                    model.NMDiscountPrice = model.NDiscountPrice;
                    model.MTaxPrice = model.TaxPrice; 
                    model.NMPrice = model.NPrice;
                    model.NMTaxPrice = model.NTaxPrice;
                }
                else if (model.UID != unitRow["UnitsId"].ToString())
                {
                    // Example: DiscountPrice 10 and MUnitRate 12 give MDiscountPrice 120, rounded
                    // to priceFormat places.
                    model.MDiscountPrice = (model.DiscountPrice * model.MUnitRate).ToKeepDecimalPlaces(priceFormat); 
                    model.NMDiscountPrice = (model.NDiscountPrice * model.MUnitRate).ToKeepDecimalPlaces(priceFormat);
                    model.MTaxPrice = (model.TaxPrice * model.MUnitRate).ToKeepDecimalPlaces(priceFormat); 
                    model.NMTaxPrice = (model.NTaxPrice * model.MUnitRate).ToKeepDecimalPlaces(priceFormat);

                    model.MPrice = (model.Price * model.MUnitRate).ToKeepDecimalPlaces(priceFormat); 
                    model.NMPrice = (model.NPrice * model.MUnitRate).ToKeepDecimalPlaces(priceFormat);
                }
                // Totals are auxiliary price times auxiliary quantity, so the base Qty from the
                // callback plays no part here; each result is rounded to totalFormat places.
                model.Total = (model.MPrice * model.MQty).ToKeepDecimalPlaces(totalFormat); 
                model.NTotal = (model.NMPrice * model.MQty).ToKeepDecimalPlaces(totalFormat);

                // The discount rate scales the undiscounted total, for example 360 * 0.9 = 324.
                model.DiscountTotal = (model.Total * model.Discount).ToKeepDecimalPlaces(totalFormat);
                model.NDiscountTotal = (model.NTotal * model.Discount).ToKeepDecimalPlaces(totalFormat);
                // A tax of 1 or more is read as a percentage and one below 1 as a fraction, so 13
                // and 0.13 both give a factor of 1.13, while exactly 1 gives 1.01; 324 * 1.13 =
                // 366.12.
                model.TaxTotal = (model.DiscountTotal * (1 + (model.Tax >= 1 ? model.Tax / 100 : model.Tax))).ToKeepDecimalPlaces(totalFormat);
                model.NTaxTotal = (model.NDiscountTotal * (1 + (model.Tax >= 1 ? model.Tax / 100 : model.Tax))).ToKeepDecimalPlaces(totalFormat);
                // The difference of two values already rounded to totalFormat, so no further
                // rounding is applied.
                model.TaxMoney = model.TaxTotal - model.DiscountTotal;
                model.NTaxMoney = model.NTaxTotal - model.NDiscountTotal;

                // A zero nUnitRate yields 0 instead of dividing by zero; for example Qty 24 and
                // nUnitRate 12 give 2, not rounded.
                model.nQty = model.nUnitRate == 0 ? 0 : model.Qty / model.nUnitRate;
            }

            return model;
        }

        /// <summary>
        /// Falls back only when the column is absent from the row's table. A present cell, even a
        /// null one, goes through ToDecimalIfNull, so a present column always returns a decimal.
        /// </summary>
        private object GetRowValue(DataRow row, string collName, object defaultValue)
        {
            if (!row.Table.Columns.Contains(collName))
            {
                return defaultValue;
            }
            return row[collName].ToDecimalIfNull();
        }
    }

    /// <summary>
    /// apiVerison is stored on the instance by GetFxSDKCfgInfo and read by getSDK and
    /// initDataApiCfgInfo, so those two follow the version of the latest GetFxSDKCfgInfo call on
    /// the same instance.
    /// </summary>
    public class IxsaVanS3Helper
    {
        /// <summary>
        /// The key fields are written as-is into a newly inserted FMD_ApiInfo record by the V1 and
        /// V2 insert methods.
        /// </summary>
        string serverpublickey = "BgIAAACkAABSU0ExAAQAAAEAAQC5IDEF+VxvxRiqCM45XC7ZKgGKXAe/B3oQSs9+sDJZRI0skn5HpNW9/jsVPT3Ag6RuJEjQVgfnpeJsjCvfr1XhtrKDwDm86tKb9k7f3hzFNT23Vv7mHq2Rnpdkj/DTlItOBDdqA2A9Oc/n39afoE+pQ/S9JwPqTw03fnh9AFCipg==";
        string serverPrivatekey = "<SERVER_PRIVATE_KEY>";
        string clientprivatekey = "<CLIENT_PRIVATE_KEY>";
        string clientpublickey = "BgIAAACkAABSU0ExAAQAAAEAAQAJhiLn7du5H+n5Cob7Co+Iutgz7zg543bsjH+Uff/0BM8qrN0k0gPRVv7hoJTZMVnBz/rHJwTIUfxNyYtpkEeOC5I584s6MOnjyIgEpIhIeQdt8jQpYU8alkT9va73Ec8AMSYXDkZs6SyXlJ7Km0y1mcG6Qlk7IpOxvrJiE4aWzQ==";
        string Aeskey = "<AES_KEY>";
        /// <summary>
        /// Stays empty until GetFxSDKCfgInfo runs, and an empty value selects the V1 SDK and V1
        /// insert.
        /// </summary>
        string apiVerison = "";

        protected string appId
        {
            // Each read returns a fresh 32-character hex string, because the default GUID format
            // has four hyphens that are stripped, so two reads never give the same id.
            get { return Guid.NewGuid().ToString().Replace("-", ""); }
        }

        public IxsaVanS3Helper()
        {

        }

        public IxsaVanS3SDKConfig GetFxSDKCfgInfo(IDataBase db, int shopId)
        {
            // Version "1.2" selects V1 behaviour, since only an exact "2.0" selects V2.
            return GetFxSDKCfgInfo(db, shopId, "1.2");
        }
        public IxsaVanS3SDKConfig GetFxSDKCfgInfo(IDataBase db, int shopId, string apiVerison)
        {
            // Returns null when sys_sysdata has no MasterDBName entry, or when no FMD_ApiInfo
            // record exists even after an insert attempt.
            this.apiVerison = apiVerison;

            string select = "select * from sys_sysdata where SubName='MasterDBName'";
            DataRow row = db.GetDataRow(select);
            if (row == null)
            { return null; }
            // The current database name selects this database's record in the master database's
            // FMD_ApiInfo table, and APIUrl comes from the first FXS3APIUrl entry for this shop in
            // raldalinExtConfig.
            string currDBName = db.GetString("SELECT DB_NAME();");
            string MasterDBName = row["SubValue"].ToString();
            select = string.Format(@" select 
                         AppID,AppSecret,ServerPublicKey,ServerPrivateKey,ClientPublicKey,AESKey,Token,TokenExpireDate,
                         (select top 1 keyvalue from raldalinExtConfig  where keyword='FXS3APIUrl' and shopId='{0}') as APIUrl
                         from {1}.dbo.FMD_ApiInfo where DBName='{2}'", shopId, MasterDBName.Trim(), currDBName.Trim().Replace("'", "''"));
            var apiInfo = db.GetEntity<IxsaVanS3SDKConfig>(select);
            if (apiInfo == null)
            {
                // With no record, a default one is inserted, and a failed insert ends the method
                // with null.
                if (!initDataApiCfgInfo(db, currDBName, MasterDBName)) return null;
            }
            // The query is run again whether or not an insert happened, so apiInfo always reflects
            // the table at this point.
            apiInfo = db.GetEntity<IxsaVanS3SDKConfig>(select);
            if (apiInfo == null)
            { return null; }
            // The SDK is built before the token check because the refresh call below needs it.
            IxsaVanS3SDK sdk = getSDK(apiInfo);
            if (apiInfo != null && !String.IsNullOrEmpty(apiInfo.Token))
            {
                // The stored token is kept only while its expiry is more than five months away; an
                // expiry four months ahead means expiry minus five months is already past, so a
                // new token is requested.
                if (apiInfo.TokenExpireDate.AddMonths(-5) > DateTime.Now)
                {
                    return apiInfo;
                }
            }

            // The return value of the call is ignored, and the record is read again, so the
            // returned token is whatever the table holds after the call.
            sdk.ToServer("FxApi.AllocateToken", new GetTokenParam());
            apiInfo = db.GetEntity<IxsaVanS3SDKConfig>(select);
            return apiInfo;
        }

        public IxsaVanS3SDK getSDK(IxsaVanS3SDKConfig model)
        {
            if(apiVerison == "2.0") {
                return new IxsaVanS3SDKV2(model);
            }
            else
            {
                return new IxsaVanS3SDK(model);
            }
        }

        /// <summary>
        /// Inserts one record in a transaction that is committed on success and rolled back on
        /// exception, and DestroyTransaction runs in either case. Parameters are added before the
        /// transaction begins. The new record has an empty Token and an expiry ten years ahead, so
        /// the next token check requests a token.
        /// </summary>
        public bool initDataApiCfgInfo(IDataBase db, string dbName, string MasterDBName)
        {
            if (this.apiVerison == "2.0")
            {
                return initDataApiCfgInfoV2(db, dbName, MasterDBName);
            }
            try
            {
                string insertSql = string.Format(@" insert into  {0}.dbo.FMD_ApiInfo(AppID,AppSecret,ServerPrivateKey,ServerPublicKey,ClientPublicKey,AESKey,Token,TokenExpireDate,DBName)
                            values(@AppID,@AppSecret,@ServerPrivateKey,@ServerPublicKey,@ClientPublicKey,@AESKey,@Token,@TokenExpireDate,@DBName)", MasterDBName);

                db.AddInParam("AppID", appId);
                db.AddInParam("AppSecret", Guid.NewGuid().ToString());
                db.AddInParam("ServerPrivateKey", serverPrivatekey);
                db.AddInParam("ServerPublicKey", serverpublickey);
                db.AddInParam("ClientPublicKey", clientpublickey);
                db.AddInParam("AESKey", Aeskey);
                db.AddInParam("Token", "");
                db.AddInParam("TokenExpireDate", DateTime.Now.AddYears(10));
                db.AddInParam("dbName", dbName);
                db.BeginTransaction();
                var isSuccess = db.ExecSQL(insertSql);
                db.CommitTransaction();
                return isSuccess;
            }
            catch (Exception)
            {
                db.RollbackTransaction();
                return false;
            }
            finally
            {
                db.DestroyTransaction();
            }
        }
        /// <summary>
        /// Matches the V1 insert but adds the AesIV column. A local Aeskey hides the field of the
        /// same name, and that local value is passed for both AESKey and AesIV.
        /// </summary>
        public bool initDataApiCfgInfoV2(IDataBase db, string dbName, string MasterDBName)
        {
            try
            {
                string Aeskey = "<AES_KEY>";
                string insertSql = string.Format(@" insert into  {0}.dbo.FMD_ApiInfo(AppID,AppSecret,ServerPrivateKey,ServerPublicKey,ClientPublicKey,AESKey,Token,TokenExpireDate,DBName,AesIV)
                            values(@AppID,@AppSecret,@ServerPrivateKey,@ServerPublicKey,@ClientPublicKey,@AESKey,@Token,@TokenExpireDate,@DBName,@AesIV)", MasterDBName);

                db.AddInParam("AppID", appId);
                db.AddInParam("AppSecret", Guid.NewGuid().ToString());
                db.AddInParam("ServerPrivateKey", serverPrivatekey);
                db.AddInParam("ServerPublicKey", serverpublickey);
                db.AddInParam("ClientPublicKey", clientpublickey);
                db.AddInParam("AESKey", Aeskey);
                db.AddInParam("Token", "");
                db.AddInParam("TokenExpireDate", DateTime.Now.AddYears(10));
                db.AddInParam("dbName", dbName);
                db.AddInParam("AesIV", Aeskey);
                db.BeginTransaction();
                var isSuccess = db.ExecSQL(insertSql);
                db.CommitTransaction();
                return isSuccess;
            }
            catch (Exception)
            {
                db.RollbackTransaction();
                return false;
            }
            finally
            {
                db.DestroyTransaction();
            }
        }

        /// <summary>
        /// 上传类型
        /// </summary>
        public static readonly Dictionary<string, EnumUpOrderType> _EnumUpOderType = new Dictionary<string, EnumUpOrderType>()
        { 
            {"301",EnumUpOrderType.SObligateBillWEB},//销售预订单Web
            {"34",EnumUpOrderType.SDispatchBill},//销售配货单
            {"6",EnumUpOrderType.SOrderBill},
            {"161",EnumUpOrderType.SBudgetQuotationBill},
            {"126",EnumUpOrderType.SShippingBill},

            {"300",EnumUpOrderType.SObligateBill},
            {"11",EnumUpOrderType.SPurchaseBill},
            {"45",EnumUpOrderType.SReceiveBill},
            {"160",EnumUpOrderType.SPurchaseQuotationBill},
            {"139",EnumUpOrderType.SPackingListBill},
            {"17",EnumUpOrderType.SOtherInStockBill},
            {"21",EnumUpOrderType.SOtherInStockBill},
            {"201",EnumUpOrderType.SDemolitionListBill},//拆装单
            {"202",EnumUpOrderType.SOtherOutStockBill},//委托订单（预出库单）
            
            {"14",EnumUpOrderType.SPurchaseIncomeBill},
            {"9",EnumUpOrderType.SRefundOutStock},//退货单
            {"16",EnumUpOrderType.SReceiptBill},
            {"187",EnumUpOrderType.SPaymentBill},
            {"188",EnumUpOrderType.SCollectionBill},

            {"703",EnumUpOrderType.SExpenseBalance},//费用结算单
            {"704",EnumUpOrderType.SFeeDetails},//收款承兑单
            {"705",EnumUpOrderType.SPaymentAdmittance}//核销单

         };

        /// <summary>
        /// 获取上传单据类型
        /// </summary>
        /// <param name="orderCode"></param>
        /// <returns></returns>
        public static string UpOrderCode(string orderCode)
        {
            // A known code returns its enum's integer value as text, and an unknown code is
            // returned unchanged; codes 17 and 21 both map to SOtherInStockBill.
            return _EnumUpOderType.ContainsKey(orderCode) ? ((int)_EnumUpOderType[orderCode]).ToString() : orderCode;
        }

        /// <summary>
        /// 获取上传单据名称 
        /// </summary>
        /// <param name="orderCode"></param>
        /// <returns></returns>
        public static string UpOrderName(string orderCode)
        {
            // The name comes from the enum member's description through EnumHelper, and an unknown
            // code is returned unchanged.
            return _EnumUpOderType.ContainsKey(orderCode) ? EnumHelper.GetMemberDescription<EnumUpOrderType>(_EnumUpOderType[orderCode]) : orderCode;
        }

        public static string GetErpBillType(EnumUpOrderType orderType)
        {
            // A reverse lookup that returns an empty string for an unmapped type; because 17 and
            // 21 share SOtherInStockBill, that type yields just one of the two codes.
            return _EnumUpOderType.ContainsValue(orderType) ? _EnumUpOderType.Where(x => x.Value == orderType).FirstOrDefault().Key : "";
        }

        /// <summary>
        /// 获取上传单据类型
        /// </summary>
        /// <param name="orderCode"></param>
        /// <returns></returns>
        [Obsolete("接口命名规范，2014.9.6之后全部将不再调用此方法")]
        public static string UploadBillCode(string orderCode)
        {
            // Gives the same result as UpOrderCode for every input.
            return _EnumUpOderType.ContainsKey(orderCode) ? ((int)_EnumUpOderType[orderCode]).ToString() : orderCode;
        }

        /// <summary>
        /// Passed to DataTable.ToList as isFromDescription for the upload bill rows. Their model
        /// (UploadOutStock) carries no Description attributes, so the columns map by property name.
        /// </summary>
        public static bool IsMgRedWord()
        {
            return false;
        }

    }

}
