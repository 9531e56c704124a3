/*
 * Converts order line prices and amounts between tax-inclusive and tax-exclusive forms, matches a
 * line's sale unit to its auxiliary quantity, and manages the access token used to build a
 * JalveVanSDK2 client for a shop. JalveVanOrderTaxHelper is both a set of static converters and
 * the result object they fill. RaldalinConfigHelper caches each shop's token settings, which it
 * reads from extended config rows. GetSDK holds a lock while it optionally renews and saves the
 * token, then builds the SDK from fixed app settings and the current access token. The remaining
 * classes are plain data shapes for a sales delivery voucher and its parts.
 */
using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Configuration;
using System.Data;
using System.Linq;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.APIParam;
using RALDALIN.Client.Model.QueryParam;
using RALDALIN.SDK.JalveVan;
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Business.Sync.RALDALIN;
using RALDALIN.SDK.JalveVan.Model;
using RALDALIN.SDK.JalveVan.Param;
using RALDALIN.Client.Infrastructure.DataBase;

namespace RALDALIN.Client.Business.Sync.ERP.Version.JalveVan
{
    internal class JalveVanErpEntityRates
    {
        public int type { get; set; }
        public string keyId { get; set; }
        public string ecKeyId1 { get; set; }
        public string ecKeyId2 { get; set; }
        public string taxRate { get; set; }
    }

    /// <summary>
    /// Each instance carries one detail line's quantities, unit, prices and amounts; the static
    /// methods create one, fill it and return it.
    /// </summary>
    public class JalveVanOrderTaxHelper
    {
        /// <summary>
        /// An invoice type is returned only for tax type none; every other type gets null.
        /// </summary>
        public static CodeReferenceDTO getInvoiceType(RaldalinConfig cfg, string defaultCode = "02")
        {
            if (cfg.OrderTaxType != (int)OrderTaxType.none) return null;
            return new CodeReferenceDTO { Code = defaultCode };
        }

        /// <summary>
        /// Builds a line from the callback detail, the ERP detail row and the unit row. When the
        /// row's sale unit or quantity does not match the callback, checkUnit chooses the unit, and
        /// the quantities and money are recomputed in that unit.
        /// </summary>
        public static JalveVanOrderTaxHelper GetBackTaxHelper(ParamCallBackDetail param, DataRow row, DataRow unitRow)
        {
            JalveVanOrderTaxHelper result = new JalveVanOrderTaxHelper();
            result.qty = param.qty.ToDecimalIfNull(0);
            result.MQty = param.assQty.ToDecimalIfNull(0);
            result.unitName = unitRow["unitName"].ToString();
            result.unitRate = unitRow["unitRate"].ToDecimalIfNull();
            if (IWMS.GoodsIsGift(param.goodsStatus)) return result;//赠品不含税
            result.TaxedPrice = row["taxPrice"].ToDecimalIfNull();
            result.TaxedMoney = row["OrigTaxAmount"].ToDecimalIfNull();
            result.disAmount = row["OrigDiscount"].ToDecimalIfNull();

            //计量单位转换。YYT的销售单位是系统单位，非销售单位
            decimal quantity = row["quantity"].ToDecimalIfNull();
            decimal unitRate = row["UnitRate"].ToDecimalIfNull(1);
            // Example: qty 12, assQty 12, row UnitRate 6, row SaleUnitName box, unit row pcs.
            // checkUnit keeps box at rate 6, so MQty becomes 2. The rates match, so TaxedPrice is
            // kept, and TaxedMoney becomes 2 times TaxedPrice.
            if (row["SaleUnitName"].ToString() != result.unitName || result.MQty != Math.Abs(quantity))
            {
                var unitDict = checkUnit(result.MQty, result.unitName, row);
                result.unitName = unitDict["unitName"].ToString();
                result.unitRate = unitDict["unitRate"].ToDecimalIfNull();
                // MQty is derived again from qty, so it is expressed in the chosen unit whatever
                // assQty the callback sent.
                result.MQty = result.qty / result.unitRate;
                // Reached when checkUnit fell back to rate 1 while the row uses another rate.
                // Example: assQty 10 with UnitRate 6 gives rate 1 and MQty 12. TaxedMoney 120 over
                // quantity 2 and rate 6 gives a price of 10, and TaxedMoney is again 12 times 10 =
                // 120.
                if (result.unitRate != unitRate)
                {
                    result.TaxedPrice = result.TaxedMoney / quantity / unitRate;
                }
                result.TaxedMoney = result.MQty * result.TaxedPrice;
            }
            return result;
        }

        /// <summary>
        /// tax is a fraction as returned by GeEcTax. With no tax, zero tax or tax type none, price and
        /// amount pass through unchanged.
        /// </summary>
        public static JalveVanOrderTaxHelper GetBackTaxHelper(RaldalinConfig cfg, decimal? tax, decimal amount, decimal price)
        {
            JalveVanOrderTaxHelper result = new JalveVanOrderTaxHelper();
            var type = (OrderTaxType)cfg.OrderTaxType;
            // Both price pairs are set to the same values, so callers can read either pair.
            if (!tax.HasValue || tax == 0 || type == OrderTaxType.none)
            {
                result.disPrice = result.TaxedPrice = price;
                result.disAmount = result.TaxedMoney = amount;
                return result;
            }
            // Positive treats the inputs as pre-tax and adds the tax: amount 100 at tax 0.13 gives
            // TaxedMoney 113.
            if (type == OrderTaxType.Positive)
            {
                result.disAmount = amount;
                result.disPrice = price;
                result.TaxedMoney = amount + amount * tax.Value;
                result.TaxedPrice = price + price * tax.Value;
            }
            else
            {
                // Any other type treats the inputs as tax-inclusive and strips the tax: 113 at
                // 0.13 gives disAmount 100. Only this branch sets disMoney.
                result.TaxedMoney = amount;
                result.TaxedPrice = price;
                result.disAmount = result.disMoney = amount / (1 + tax.Value);
                result.disPrice = price / (1 + tax.Value);
            }

            return result;
        }

        /// <summary>
        /// Turns a tax rate string into a fraction. Values of 1 or more are read as percent, so
        /// "13" gives 0.13, while "0.13" stays 0.13. A result of -1, the default passed to the
        /// conversion, yields null, and GetBackTaxHelper treats null as no tax.
        /// </summary>
        public static decimal? GeEcTax(string tax)
        {
            var _d = tax.ToDecimalIfNull(-1);
            if (_d != -1)
            {
                if (_d >= 1) _d = _d / 100;//如此传4则是表示4%，1则是表示1%
                return _d;
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Keeps the row's sale unit and UnitRate when it equals assUnit or when assQty divides
        /// evenly by UnitRate. Otherwise it uses the base unit at rate 1. Example: assQty 12 with
        /// rate 6 keeps the sale unit; assQty 10 with rate 6 falls back. The result always holds
        /// the keys unitRate and unitName.
        /// </summary>
        private static Dictionary<string, object> checkUnit(decimal assQty, string assUnit, DataRow rowDetail)
        {
            var r = new Dictionary<string, object>();
            decimal rateQty = rowDetail["UnitRate"].ToDecimalIfNull();
            string unitName = rowDetail["SaleUnitName"].ToString();
            if (unitName == assUnit)
            {
                r.Add("unitRate", rateQty);
                r.Add("unitName", unitName);
                return r;
            }

            if (assQty % rateQty != 0) //如果不能整除，则使用主计量单位
            {
                rateQty = 1;
                unitName = rowDetail["BaseUnitName"].ToString();
            }

            r.Add("unitRate", rateQty);
            r.Add("unitName", unitName);
            return r;
        }

        /// <summary>
        /// Of these properties, the shown methods fill only qty, MQty, unitName, unitRate,
        /// TaxedPrice, TaxedMoney, disAmount, disPrice and disMoney; the others keep their default
        /// values as far as these methods go.
        /// </summary>
        public decimal qty { get; set; }
        public decimal MQty { get; set; }
        public decimal tax { get; set; }
        public decimal Price { get; set; }
        public string unitName { get; set; }
        public decimal unitRate { get; set; }
        public decimal MPrice { get; set; }
        public decimal Money { get; set; }
        public decimal MMoney { get; set; }
        public decimal disMoney { get; set; }
        public decimal MdisMoney { get; set; }
        public decimal disCount { get; set; }
        public decimal disAmount { get; set; }
        public decimal disPrice { get; set; }
        public decimal MdisPrice { get; set; }
        public decimal TaxMoney { get; set; }
        public decimal TaxedPrice { get; set; }
        public decimal MTaxedPrice { get; set; }
        public decimal TaxedMoney { get; set; }
        public decimal RetailPrice { get; set; }
        public string UBarCode { get; set; }
        public string comment { get; set; }
        public bool MatchedUnit { get; set; }
        public int nPstatus { get; set; }
    }

    public class RaldalinConfigHelper
    {
        /// <summary>
        /// _lock makes concurrent GetSDK calls refresh the token and build the SDK one at a time;
        /// _dic caches token settings by shop id.
        /// </summary>
        static object _lock = new object();
        private static Dictionary<int, AuthRaldalinConfig> _dic = new Dictionary<int, AuthRaldalinConfig>();
        private static ConcurrentDictionary<string, AppSettingsSection> keys = new ConcurrentDictionary<string, AppSettingsSection>();
        /// <summary>
        /// The refresh runs first so that the token copied onto cloudConfig is current.
        /// GetTCloudConfig returns a fresh object, so when the refresh is skipped or leaves
        /// OpenToken empty, the cached or reloaded AccessToken is used.
        /// </summary>
        public static JalveVanSDK2 GetSDK(IDataBase db, int shopId, bool isRefreshToken = true)
        {
            lock (_lock)
            {
                TCloudConfig cloudConfig = GetTCloudConfig();
                if (isRefreshToken)
                {
                    RefreshToken(db, shopId, cloudConfig);
                }

                if (cloudConfig.OpenToken.IsNullOrEmpty())
                    cloudConfig.OpenToken = GetAuthRaldalinConfig(db, shopId).AccessToken;
                return new JalveVanSDK2(cloudConfig.AppUrl, cloudConfig.AppKey, cloudConfig.AppSecret, cloudConfig.Signkey, cloudConfig.OpenToken, cloudConfig.CallBackUrl);
            }
        }

        public static AuthRaldalinConfig GetAuthRaldalinConfig(IDataBase db, int shopId)
        {
            // Reloads from storage when the shop has no entry or its ExpireTime has passed. The
            // cached instance itself is returned, so the token updates that RefreshToken makes on
            // it are seen by later callers.
            if (!_dic.TryGetValue(shopId, out var config) || config.ExpireTime < DateTime.Now)
            {
                _dic[shopId] = config = GetRaldalinConfig(db, shopId);
            }
            return config;
        }

        private static AuthRaldalinConfig GetRaldalinConfig(IDataBase db,int shopId)
        {
            return GetRaldalinConfig(FactoryQCTDB.GetRaldalinDal(shopId).GetRaldalinExtConfigList(db,shopId));
        }
        /// <summary>
        /// Find returns the first row for each KeyWord, and a missing key leaves that property
        /// null.
        /// </summary>
        public static AuthRaldalinConfig GetRaldalinConfig(List<RaldalinExtConfig> cfList)
        {
            //刷新Token时用
            string RefreshToken = cfList.Find(i => i.KeyWord == "RefreshToken")?.KeyValue;
            string AccessToken = cfList.Find(i => i.KeyWord == "AccessToken")?.KeyValue;
            string ExpiresIn = cfList.Find(i => i.KeyWord == "ExpiresIn")?.KeyValue;
            return new AuthRaldalinConfig
            {
                RefreshToken = RefreshToken,
                AccessToken = AccessToken,
                ExpiresIn = ExpiresIn,
            };
        }

        /// <summary>
        /// Builds a new object on every call, so token fields that RefreshToken or GetSDK set on it
        /// do not carry over to later calls.
        /// </summary>
        public static TCloudConfig GetTCloudConfig()
        {
            return new TCloudConfig()
            {
                AppKey = "YOUR_APP_KEY",
                Signkey = "YOUR_SIGN_KEY",
                AppSecret = "YOUR_APP_SECRET",
                AppUrl = "https://openapi.chanjet.com",
                AppOpenUrl = "https://market.chanjet.com/app/v2/openApp",
                CallBackUrl = "http://erp-callback.example/callback.aspx",
                MeassageUrl = "http://erp-callback.example/tplus.as"
            };
        }

        /// <summary>
        /// Renews the tokens only when ExpiresIn and RefreshToken are both present and the current
        /// time is within one day of ExpiresIn. With ExpiresIn at noon, any call from noon the day
        /// before onward renews them.
        /// </summary>
        public static void RefreshToken(IDataBase db, int shopId, TCloudConfig cloudConfig)
        {
            AuthRaldalinConfig authConfig = GetAuthRaldalinConfig(db,shopId);
            //表示有刷新的时间，然后是过期时间到，需要刷新
            if (!authConfig.ExpiresIn.IsNullOrEmpty() && !authConfig.RefreshToken.IsNullOrEmpty())
            {
                if (DateTime.Now >= authConfig.ExpiresIn.ToDateTimeIfNull().AddDays(-1))//过期前1天刷新
                {
                    // The renewal uses an SDK built with an empty access token; only the refresh
                    // token is passed to GetRefreshToken.
                    var Service = new JalveVanSDK2(cloudConfig.AppUrl, cloudConfig.AppKey, cloudConfig.AppSecret,
                        cloudConfig.Signkey, string.Empty, cloudConfig.CallBackUrl);
                    ResultBase<TokenResult> tokenResultBase = Service.GetRefreshToken(authConfig.RefreshToken);
                    // A null result or a code other than "200" throws before anything is saved, so
                    // the stored tokens stay as they were.
                    if (tokenResultBase == null)
                    {
                        throw new Exception("获取用户访问Token失败，请重新获取企业授权码");
                    }

                    if (tokenResultBase.code != "200")
                    {
                        throw new Exception("获取用户访问Token失败," + tokenResultBase.message + "，请重新获取企业授权码");
                    }

                    // Saves all four token settings for the shop. Both expiry times are now plus
                    // the returned seconds, stored as strings.
                    var dal = new RaldalinDal();
                    List<RaldalinExtConfig> configs = new List<RaldalinExtConfig>
                    {
                        new RaldalinExtConfig
                        {
                            KeyWord = "RefreshToken",
                            KeyValue = tokenResultBase.result.refresh_token,
                            KeyDesc = "T+刷新Token",
                            ShopId=shopId
                        },
                        new RaldalinExtConfig
                        {
                            KeyWord = "AccessToken",
                            KeyValue = tokenResultBase.result.access_token,
                            KeyDesc = "T+会话Token",
                            ShopId = shopId
                        },
                        new RaldalinExtConfig
                        {
                            KeyWord = "ExpiresIn",
                            KeyValue = DateTime.Now.AddSeconds(tokenResultBase.result.expires_in.ToInt32IfNull()).ToString(),
                            KeyDesc = "T+会话过期时间",
                            ShopId = shopId

                        },
                        new RaldalinExtConfig
                        {
                            KeyWord = "RefreshExpiresIn",
                            KeyValue = DateTime.Now.AddSeconds(tokenResultBase.result.refresh_expires_in.ToInt32IfNull()).ToString(),
                            KeyDesc = "T+更新令牌过期时间",
                            ShopId = shopId

                        }
                    };
                    dal.SaveExtConfig(db,configs);
                    // Writes the new tokens into the cached config object so that later calls in
                    // this process use them without reloading.
                    authConfig.RefreshToken = tokenResultBase.result.refresh_token;
                    authConfig.AccessToken = tokenResultBase.result.access_token;
                }
            }
            // Runs whether or not a renewal happened, so cloudConfig always leaves with the latest
            // known tokens.
            cloudConfig.RefreshToken = authConfig.RefreshToken;
            cloudConfig.OpenToken = authConfig.AccessToken;
        }


        /// <summary>
        /// Reads the first MaxBillNumberLength setting. A missing row becomes an empty string,
        /// which falls back to the 1000 default passed to the conversion.
        /// </summary>
        public static int GetMaxBillNumberLength(List<RaldalinExtConfig> cfList)
        {
            string bullMaxLength = cfList.FirstOrDefault(n => n.KeyWord == "MaxBillNumberLength")?.KeyValue ?? "";
            return bullMaxLength.ToInt32IfNullOrEmpty(1000);
        }
    }

    /// <summary>
    /// Holds the app credentials and endpoints plus the two tokens. GetTCloudConfig fills the app
    /// fields, and RefreshToken fills RefreshToken and OpenToken.
    /// </summary>
    public class TCloudConfig
    {
        public string AppKey { get; set; }
        public string AppSecret { get; set; }
        public string AppUrl { get; set; }
        public string AppOpenUrl { get; set; }
        public string Signkey { get; set; }
        public string CallBackUrl { get; set; }
        public string MeassageUrl { get; set; }
        public string RefreshToken { get; set; }
        public string OpenToken { get; set; }
    }

    /// <summary>
    /// GetRaldalinConfig fills only RefreshToken, AccessToken and ExpiresIn. ExpiresIn stays a string
    /// and is parsed where it is used.
    /// </summary>
    public class AuthRaldalinConfig
    {
        public string ApiUrl { get; set; }
        public string AppUserName { get; set; }
        public string AppId { get; set; }
        public string AppSecret { get; set; }
        public string Signkey { get; set; }
        public string RefreshToken { get; set; }
        public string AccessToken { get; set; }
        public string ExpiresIn { get; set; }
        public string GroupName { get; set; }
        public string AccountId { get; set; }
        public DateTime ExpireTime { get; set; }
    }
    public class Issaleout
    {
        public string Id { get; set; }
        public string Code { get; set; }
        public string Name { get; set; }
    }

    public class Iscancel
    {
        public string Id { get; set; }
        public string Code { get; set; }
        public string Name { get; set; }
    }

    public class Invoicetype
    {
        public string Id { get; set; }
        public string Code { get; set; }
        public string Name { get; set; }        
    }

    public class Datasource
    {
        public string Id { get; set; }
        public string Code { get; set; }
        public string Name { get; set; }
        public string ExternalVoucherCode { get; set; }
    }

    public class Recivetype
    {
        public string Id { get; set; }
        public string Code { get; set; }
        public string Name { get; set; }
    }

    /// <summary>
    /// Holds detail lines in column and row form: cols lists the column names, and rows holds one
    /// list of untyped values for each line.
    /// </summary>
    public class Saledeliverydetails
    {
        public string __type { get; set; }
        public string type { get; set; }
        public List<string> cols { get; set; }
        public List<List<object>> rows { get; set; }
    }

    /// <summary>
    /// Header of a sales delivery voucher. Several references appear twice, as an id string and as
    /// a nested object, for example idissaleout and issaleout.
    /// </summary>
    public class Data
    {
        public string idvoucherstate { get; set; }
        public string idwarehouse { get; set; }
        public string voucherstate { get; set; }
        public string idissaleout { get; set; }
        public Issaleout issaleout { get; set; }

        public string idiscancel { get; set; }
        public int idclerk { get; set; }
        public int iddepartment { get; set; }
        public Iscancel iscancel { get; set; }
        public bool ismodifiedcode { get; set; }
        public string voucherdate { get; set; }
        public string code { get; set; }
        public int idbusinesstype { get; set; }
        public string idinvoicetype { get; set; }
        public Invoicetype invoicetype { get; set; }
        public string saleinvoiceno { get; set; }
        public int idcustomer { get; set; }
        public int idsettlecustomer { get; set; }
        /// <summary>
        /// 联系人手机号
        /// </summary>
        public string mobilephone { get; set; }
        /// <summary>
        /// 联系人地址
        /// </summary>
        public string memberaddress { get; set; }
        public string idcollaborateupvouchertype { get; set; }
        public string idcollaborateupvoucher { get; set; }
        public int idcurrency { get; set; }
        public int exchangerate { get; set; }
        public string deliverydate { get; set; }
        public string address { get; set; }
        public string linkman { get; set; }
        public string contactphone { get; set; }
        public int idrdstyle { get; set; }
        public int discountrate { get; set; }
        public int origprereceiveamount { get; set; }       
        public int origsettleamount { get; set; }      
        public bool iscounteractdelivery { get; set; }
        public bool ispricetrace { get; set; }
        public bool isautogenerateinvoice { get; set; }
        public bool isseparatebywarehouse { get; set; }
        public string iddatasource { get; set; }

        public Datasource datasource { get; set; }
        public string sourcevouchercode { get; set; }
        public string sourcevoucherdate { get; set; }
        public bool isautogeneratesaleout { get; set; }
        public string isnomodify { get; set; }
        public decimal origamount { get; set; }
        public decimal origtaxamount { get; set; }
        public decimal amount { get; set; }
        public decimal taxamount { get; set; }
        public bool isnoarapbookkeeping { get; set; }
        public string collaboratevouchercode { get; set; }
        public string memo { get; set; }
        public string maker { get; set; }
        public string reviser { get; set; }
        public string auditor { get; set; }
        public string auditeddate { get; set; }
        public int printcount { get; set; }
        public string changer { get; set; }
        public string changedate { get; set; }
        public int idmarketingorgan { get; set; }
        public string idrecivetype { get; set; }
        public Recivetype recivetype { get; set; }
        public string id { get; set; }
        public Saledeliverydetails saledeliverydetails { get; set; }
        public string __type { get; set; }
        public string name { get; set; }
        public string status { get; set; }
    }

    /// <summary>
    /// Envelope that pairs a type marker with the voucher header and its detail lines.
    /// </summary>
    public class OrderJSON
    {
        public string __type { get; set; }
        public string type { get; set; }
        public Data data { get; set; }
    }



    /// <summary>
    /// These classes repeat the shapes of the classes above under separate names; Datasourcereturn
    /// has no ExternalVoucherCode.
    /// </summary>
    public class Issaleoutreturn
    {
        public string Id { get; set; }
        public string Code { get; set; }
        public string Name { get; set; }
    }

    public class Iscancelreturn
    {
        public string Id { get; set; }
        public string Code { get; set; }
        public string Name { get; set; }
    }

    public class Invoicetypereturn
    {
        public string Id { get; set; }
        public string Code { get; set; }
        public string Name { get; set; }
    }


    public class Datasourcereturn
    {
        public string Id { get; set; }
        public string Code { get; set; }
        public string Name { get; set; }
    }

    public class Recivetypereturn
    {
        public string Id { get; set; }
        public string Code { get; set; }
        public string Name { get; set; }
    }

    public class Saledeliverydetailsreturn
    {
        public string __type { get; set; }
        public string type { get; set; }
        public List<string> cols { get; set; }
        public List<List<object>> rows { get; set; }
    }
}
