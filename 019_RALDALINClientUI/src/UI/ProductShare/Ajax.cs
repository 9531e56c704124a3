/*
 * Serves the product-sharing endpoints for the logged-in shop. Each public method gets the shop
 * id, opens that shop's database, reads request parameters, calls a data-layer or sync-factory
 * object, and writes the result back as JSON. The share rules are kept as one JSON string in the
 * shop's ext config under a single key. SaveShareProductConfig, SaveHandleShareConfigChange and
 * UploadProductsShare each read or replace that string, and GetShareProductConfig returns it. The
 * list and log queries pack their filters into QueryPageParam.dicWhere, whose keys must match what
 * the called data method reads.
 */
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Infrastructure.Excel;
using RALDALIN.Client.Model.ErpProductShare;
using RALDALIN.Client.Business.Sync.ERP.Version;
using RALDALIN.Client.Business.Sync.MyDBHelper;
using RALDALIN.Client.Business.Sync.RALDALIN;
using RALDALIN.Client.Model;
using RALDALIN.Client.UI.API;
using RALDALIN.SDK;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Web;
using RALDALIN.Client.Model.APIResult;
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Model.QueryParam;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.UI.Utils;

namespace RALDALIN.Client.UI.UI.ProductShare
{
    /// <summary>
    /// The work is done by the named public methods, each writing its own response. The generic
    /// handler entry point never does any work.
    /// </summary>
    public class Ajax : BaseHandler
    {

        /// <summary>
        /// 配置分享设置
        /// </summary>
        string ShareProductsConfigKey = EnumIdentification.ShareProductsConfig.ToString();
        public override void handler(HttpContext context)
        {
            // Always fails, so callers must target one of the named methods instead.
            throw new ApiException("未实现该方法");
        }
        /// <summary>
        /// 保存商品分享设置
        /// </summary>
        public void SaveShareProductConfig()
        {
            var shopId = LoginUser.getLoginShopId;
            var db = DataBaseHelper.GetDB(shopId.ToString());
            RaldalinDal raldalinDal = new RaldalinDal();
            // The posted JSON is parsed here only to check which filters are switched on. What
            // gets stored below is the raw request string, not this object re-serialized.
            var pRules = StringExtension.ParseFormJson<ErpShareProductRulesNew>(WebHelper.GetRequestParam("data"));
            // Picks the extraction implementation for this shop's ERP type, so the capability
            // checks below vary per shop.
            IExtractOrder extractBusiness = SyncFactory.GetExtractOrder(shopId.ToString());
            var b = extractBusiness.IsSupportByPtypeCategory();
            // The checks run before the save, so a rule set that needs a filter the ERP lacks is
            // never stored.
            if (pRules.IsCheckFilterByProductCategory && !b)
            {
                throw new ApiException($"此ERP系列不支持按照产品分类进行数据抽取");
            }
            b = extractBusiness.IsSupportByPtypeBrand();
            if (pRules.IsCheckFilterByBrandKeywords && !b)
            {
                throw new ApiException($"此ERP系列不支持按照产品品牌进行数据抽取");
            }
            var res = raldalinDal.SaveExtConfig(db, new RaldalinExtConfig
            {
                ShopId = shopId.ToInt32IfNull(0),
                KeyWord = ShareProductsConfigKey,
                KeyValue = WebHelper.GetRequestParam("data").ToString(),
                KeyDesc = "商品数据分享规则设置",
                ext1 = "",
            });
            // SaveExtConfig reports failure as false, and it is turned into an exception here
            // rather than a false response.
            if (!res)
                throw new Exception("请检查您输入的接入信息是否正确");
            write("配置成功", true);
        }
        /// <summary>
        /// 获取SDK 返回的数据列表
        /// </summary>
        public void GetSelectProductListCheckedProductIds()
        {
            var shopId = LoginUser.getLoginShopId.ToString();
            var db = DataBaseHelper.GetDB(shopId);
            // The request parameter really is spelled "KeyWrod", and the client must send it under
            // that name.
            var keyWrod = WebHelper.GetRequestParam("KeyWrod");

            RaldalinExtractProduct raldalinExtractProduct = new RaldalinExtractProduct();
            // No pageIndex or pageSize is set, unlike the paged list methods. This call returns
            // the checked product ids for the given keyword and list type.
            QueryPageParam pageParam = new QueryPageParam
            {
                keyword = keyWrod,
                shopId = shopId.ToInt32IfNull(0),
                dicWhere = new Dictionary<string, string>
                {
                    { "IsIncludeReverse",WebHelper.GetRequestParam("IsIncludeReverse") }
                }
            };
            // A null result is the only failure signal checked, and it becomes a generic
            // exception.
            var pageResult = raldalinExtractProduct.GetRaldalinSyncProductListCheckedProductIds(db, pageParam);
            if (pageResult != null)
            {
                WebHelper.ResponseWrite(pageResult.GetJsonByObj(), true);

            }
            else
            {
                throw new Exception("获取商品信息失败");
            }
        }
        /// <summary>
        /// 获取商品分享设置
        /// </summary>
        public void GetShareProductConfig()
        {
            var shopId = LoginUser.getLoginShopId;
            var db = DataBaseHelper.GetDB(shopId.ToString());
            RaldalinDal raldalinDal = new RaldalinDal();
            // Reads the single stored rule string for this shop, or null when nothing has been
            // saved yet.
            var configInfo = raldalinDal.GetRaldalinExtConfig(db, shopId, ShareProductsConfigKey);
            var configInfoStr = configInfo?.KeyValue;//商品分享配置
            // A missing config is answered with "{}", so the client always gets parseable JSON.
            if (configInfoStr == null)
                configInfoStr = "{}";

            //获取系统黑名单
            var retBlackList = GetSystemKeyWrods();



            // config is sent as a JSON string nested inside the JSON response, so the client has
            // to parse it a second time.
            WebHelper.ResponseWrite(new { config = configInfoStr, keywdList = retBlackList }.GetJsonByObj(), true);
        }



        /// <summary>
        /// Lists products from the ERP itself through the shop's extractor, one level at a time
        /// under parentId. A blank pageIndex falls back to 1 and a blank pageSize to 50, so a
        /// request with neither gets the first 50 items.
        /// </summary>
        public void GetRaldalinExtractSelectProductList()
        {
            var shopId = LoginUser.getLoginShopId.ToString();
            var db = DataBaseHelper.GetDB(shopId);
            var extractProduct = SyncFactory.GetExtractProduct(shopId);
            var pageIndex = WebHelper.GetRequestParam("pageIndex").ToInt32IfNullOrEmpty(1);
            var pageSize = WebHelper.GetRequestParam("pageSize").ToInt32IfNullOrEmpty(50);
            var isIncludeReverse = WebHelper.GetRequestParam("IsIncludeReverse");
            var parentId = WebHelper.GetRequestParam("parentId");
            var keywrod = WebHelper.GetRequestParam("KeyWrod");

            QueryPageParam pageParam = new QueryPageParam
            {
                keyword = keywrod,
                shopId = shopId.ToInt32IfNull(0),
                pageIndex = pageIndex,
                pageSize = pageSize,
                dicWhere = new Dictionary<string, string>
                {
                    {"pareId",parentId },
                    {"IsIncludeReverse",isIncludeReverse }
                }

            };
            var pageResult = extractProduct.GetPtypeListByRoute(db, pageParam);
            if (pageResult != null)
            {
                WebHelper.ResponseWrite(pageResult.GetJsonByObj(), true);

            }
            else
            {
                throw new Exception("获取商品信息失败");
            }
        }
        /// <summary>
        /// Lists products already stored in the local selection table, rather than from the ERP,
        /// filtered by keyword and list type.
        /// </summary>
        public void GetRaldalinExtactSelectProductListChecked()
        {
            var shopId = LoginUser.getLoginShopId.ToString();
            var db = DataBaseHelper.GetDB(shopId);
            RaldalinExtractProduct raldalinExtractProduct = new RaldalinExtractProduct();
            var pageIndex = WebHelper.GetRequestParam("pageIndex").ToInt32IfNullOrEmpty(1);
            var pageSize = WebHelper.GetRequestParam("pageSize").ToInt32IfNullOrEmpty(50);
            var isIncludeReverse = WebHelper.GetRequestParam("IsIncludeReverse");
            var keywrod = WebHelper.GetRequestParam("KeyWrod");

            QueryPageParam pageParam = new QueryPageParam
            {
                keyword = keywrod,
                shopId = shopId.ToInt32IfNull(0),
                pageIndex = pageIndex,
                pageSize = pageSize,
                dicWhere = new Dictionary<string, string>
                {
                    {"IsIncludeReverse",isIncludeReverse }
                }

            };
            var pageResult = raldalinExtractProduct.GetRaldalinSyncProductList(db, pageParam);
            if (pageResult != null)
            {
                WebHelper.ResponseWrite(pageResult.GetJsonByObj(), true);

            }
            else
            {
                throw new Exception("获取商品信息失败");
            }
        }

        /// <summary>
        /// 添加需要上传的商品
        /// </summary>
        public void AddRaldalinExractSyncProductRule()
        {
            var shopId = LoginUser.getLoginShopId.ToString();
            var db = DataBaseHelper.GetDB(shopId);
            var raldalinExtractProduct = new RaldalinExtractProduct();
            var ptypeInfoStr = WebHelper.GetRequestParam("PtypeInfoList");
            // The client posts the selection as a JSON array of RaldalinProductSelectInfo.
            var ptypeInfo = ptypeInfoStr.ParseFormJson<List<RaldalinProductSelectInfo>>();
            // A null or empty list is rejected before anything is written.
            if (ptypeInfo == null || !ptypeInfo.Any())
            {
                throw new Exception("请选择商品数据");
            }
            var clientIpv4 = WebHelper.ClientIP;
            ptypeInfo.ForEach(n =>
            {
                // Stamps each row as "<client ip>:<reason>". OperateType 1 gives the
                // normal-selection text, and any other value, including 0, gives the
                // warning-driven text.
                n.Remark = clientIpv4 + ":" + (n.OperateType == 1 ? "正常选择设置" : "根据预警手动设置");
            });
            var res = raldalinExtractProduct.AddRaldalinSyncProduct(db, shopId.ToInt32IfNull(0), ptypeInfo);
            WebHelper.ResponseWrite(new { IsSucess = res }.GetJsonByObj(), true);

        }
        /// <summary>
        /// 清除数据rule
        /// </summary>
        public void DeleteRaldalinExtractSyncProduct()
        {
            var shopId = LoginUser.getLoginShopId.ToString();
            var db = DataBaseHelper.GetDB(shopId);
            var raldalinExtractProduct = new RaldalinExtractProduct();
            var productId = WebHelper.GetRequestParam("pId");
            // When the parameter is absent it falls back to -1, which is passed on unchanged to
            // the delete.
            var isIncludeReverse = WebHelper.GetRequestParam("IsIncludeReverse").ToInt32IfNull(-1);
            if (string.IsNullOrWhiteSpace(productId))
                throw new Exception("请选择商品数据");
            // pId is a comma-separated id list; for example "12,15" is split into two ids and
            // joined into the SQL list form by ToJoinSqlString.
            var res = raldalinExtractProduct.DeleteRaldalinSyncProduct(db, shopId.ToInt32IfNull(0), productId.Split(',').ToJoinSqlString(), isIncludeReverse);
            WebHelper.ResponseWrite(new { IsSucess = res }.GetJsonByObj(), true);
        }

        /// <summary>
        /// 分享状态
        /// </summary>
        /// <returns></returns>
        private string getShareStatus()
        {
            string shareStatus = WebHelper.GetRequestParam("ShareStatus");
            // The client's ShareStatus filter is honoured only when isDebug parses as true.
            // Otherwise the filter is forced to "1", whatever the client sent.
            shareStatus = WebHelper.GetRequestParam("isDebug").ToBoolean(false)?shareStatus:"1";
            return shareStatus;
        }
        public void GetShareBillLog()
        {
            var shopId = LoginUser.getLoginShopId.ToString();
            var db = DataBaseHelper.GetDB(shopId);
            var pageIndex = WebHelper.GetRequestParam("pageIndex").ToInt32IfNullOrEmpty(1);
            var pageSize = WebHelper.GetRequestParam("pageSize").ToInt32IfNullOrEmpty(50);
            var shareStatus =getShareStatus();
            var keyword = WebHelper.GetRequestParam("keyword");
            var sTime = WebHelper.GetRequestParam("sTime");
            var eTime = WebHelper.GetRequestParam("eTime");

            // Filters are passed as strings exactly as received, so blank sTime or eTime values
            // reach the data layer unconverted.
            QueryPageParam pageParam = new QueryPageParam
            {
                keyword = keyword,
                shopId = shopId.ToInt32IfNull(0),
                pageIndex = pageIndex,
                pageSize = pageSize,
                dicWhere = new Dictionary<string, string>
                {
                    {"sTime",sTime },
                    {"eTime",eTime },
                    { "keyOrderInfo",WebHelper.GetRequestParam("keyOrderInfo")},
                    {"shareStatus",shareStatus }
                }

            };


            var pageResult = RaldalinProductShareLogDal.GetRaldalinExractOrderAllShareLog(db, pageParam);


            WebHelper.ResponseWrite(pageResult.GetJsonByObj(), true);

        }
        public void GetShareBillDetailLog()
        {
            var shopId = LoginUser.getLoginShopId.ToString();
            var db = DataBaseHelper.GetDB(shopId);
            var pageIndex = WebHelper.GetRequestParam("pageIndex").ToInt32IfNullOrEmpty(1);
            var pageSize = WebHelper.GetRequestParam("pageSize").ToInt32IfNullOrEmpty(50);
            var shareStatus =getShareStatus();
            var keyword = WebHelper.GetRequestParam("keyword");
            // IndexId selects the one bill whose per-item share records are listed.
            var indexId = WebHelper.GetRequestParam("IndexId");

            QueryPageParam pageParam = new QueryPageParam
            {
                keyword = keyword,
                shopId = shopId.ToInt32IfNull(0),
                pageIndex = pageIndex,
                pageSize = pageSize,
                dicWhere = new Dictionary<string, string>
                {
                    {"indexId",indexId },
                    {"shareStatus",shareStatus }
                }

            };
            var pageResult = RaldalinProductShareLogDal.GetShareBillDetailLog(db, pageParam);
            WebHelper.ResponseWrite(pageResult.GetJsonByObj(), true);
        }
        public void GetShareProductWaringLog()
        {
            var shopId = LoginUser.getLoginShopId.ToString();
            var db = DataBaseHelper.GetDB(shopId);
            var pageIndex = WebHelper.GetRequestParam("pageIndex").ToInt32IfNullOrEmpty(1);
            var pageSize = WebHelper.GetRequestParam("pageSize").ToInt32IfNullOrEmpty(50);
            var shareRuleType = WebHelper.GetRequestParam("ShareRuleType");
            var sTime = WebHelper.GetRequestParam("sTime");
            var eTime = WebHelper.GetRequestParam("eTime");
            var erpProductNo = WebHelper.GetRequestParam("ErpProductNo");
            var erpProductName = WebHelper.GetRequestParam("ErpProductName");
            var keyword = WebHelper.GetRequestParam("keyword");

            // Unlike the bill logs, this warning log has no share-status filter and adds the ERP
            // product number and name filters.
            QueryPageParam pageParam = new QueryPageParam
            {
                keyword = keyword,
                shopId = shopId.ToInt32IfNull(0),
                pageIndex = pageIndex,
                pageSize = pageSize,
                dicWhere = new Dictionary<string, string>
                {
                    {"sTime",sTime },
                    {"eTime",eTime },
                    {"ShareRuleType",shareRuleType },
                    {"ErpProductNo",erpProductNo },
                    {"ErpProductName",erpProductName }
                }

            };
            var pageResult = RaldalinProductShareLogDal.GetShareProductWaringLog(db, pageParam);
            WebHelper.ResponseWrite(pageResult.GetJsonByObj(), true);

        }
        public void SaveHandleShareConfigChange()
        {
            var shopId = LoginUser.getLoginShopId;
            var db = DataBaseHelper.GetDB(shopId.ToString());
            RaldalinDal raldalinDal = new RaldalinDal();
            var configInfo = raldalinDal.GetRaldalinExtConfig(db, shopId, ShareProductsConfigKey);
            // A missing config becomes an empty string here, not "{}" as in the other readers. The
            // data layer receives it as is.
            var configInfoStr = configInfo?.KeyValue ?? ""; ;
            var changeOperateJson = WebHelper.GetRequestParam("ConfigOperateJson");
            var changeData = changeOperateJson.ToString().ParseFormJson<HandChangeShareConfigDto>();
            // The data layer applies the requested change to the current rules, using the client
            // IP, and returns the new rules. A null result means nothing is written back.
            var newConfig = RaldalinProductShareLogDal.SaveHandleShareConfigChange(db, shopId, configInfoStr, changeData, WebHelper.ClientIP);
            if (newConfig != null)
            {
                // The new rules are serialized from the returned object, so they replace the
                // stored string wholesale.
                raldalinDal.SaveExtConfig(db, new RaldalinExtConfig
                {
                    ShopId = shopId.ToInt32IfNull(0),
                    KeyWord = ShareProductsConfigKey,
                    KeyValue = newConfig.GetJsonByObj(),
                    KeyDesc = "商品数据分享规则设置",
                    ext1 = "",
                });
            }
            // Answers "true" in both branches, whether or not a new config was saved.
            WebHelper.ResponseWrite("true", true);

        }
        /// <summary>
        /// 库存分享记录
        /// </summary>
        public void GetShareStockLog()
        {
            var shopId =LoginUser.getLoginShopId;
            var db = DataBaseHelper.GetDB(shopId.ToString());
            var pageIndex = WebHelper.GetRequestParam("pageIndex").ToInt32IfNullOrEmpty(1);
            var pageSize = WebHelper.GetRequestParam("pageSize").ToInt32IfNullOrEmpty(50);

            var shareStatus =getShareStatus();
            var keyword = WebHelper.GetRequestParam("keyword");
            var sTime = WebHelper.GetRequestParam("sTime");
            var eTime = WebHelper.GetRequestParam("eTime");
            var wareHouseName = WebHelper.GetRequestParam("wareHouseName");

            var erpProductNo = WebHelper.GetRequestParam("ErpProductNo");
            var erpProductName = WebHelper.GetRequestParam("ErpProductName");

            QueryPageParam pageParam = new QueryPageParam
            {
                keyword = keyword,
                shopId = shopId,
                pageIndex = pageIndex,
                pageSize = pageSize,
                dicWhere = new Dictionary<string, string>
                {
                    {"sTime",sTime },
                    {"eTime",eTime },
                    {"ShareStatus",shareStatus },
                    {"wareHouseName",wareHouseName },
                    {"ErpProductNo",erpProductNo },
                    {"ErpProductName",erpProductName }
                }

            };

            WebHelper.ResponseWrite(RaldalinProductShareLogDal.GetShareStockLog(db, pageParam).GetJsonByObj(), true);
        }
        /// <summary>
        /// 会忽略警告预警值
        /// </summary>
        public void IgloreWarning()
        {
            var shopId = LoginUser.getLoginShopId;
            var db = DataBaseHelper.GetDB(shopId.ToString());

            // The posted "datas" JSON is parsed into a single warning record, not a list.
            var datas = WebHelper.GetRequestParam("datas").ToString().ParseFormJson<RaldalinExtractProductShareWarning>();
            bool res = RaldalinProductShareLogDal.IgloreWarning(db, datas, shopId);
            WebHelper.ResponseWrite(res.ToString(), true);
        }
        /// <summary>
        /// 上传EXCEL
        /// </summary>
        public void UploadProductsShare()
        {
            var shopId = LoginUser.getLoginShopId;
            // A shop id of 0 is treated as an expired login.
            if (shopId == 0)
                throw new ApiException("登录失效，请重新登录");

            // Only the first uploaded file is read, and any further files are ignored.
            if (HttpContext.Current.Request.Files.Count < 1)
                throw new ApiException("未检测到上传的文件");
            //读取到DataTable
            var dtPrType = NPOIExcelHelper.ReadToDataTable(HttpContext.Current.Request.Files[0].InputStream);
            // The three ERP product columns must exist by exact header text before any row is
            // read.
            if (!dtPrType.Columns.Contains("ERP商品ID") || !dtPrType.Columns.Contains("ERP商品编号") || !dtPrType.Columns.Contains("ERP商品名称"))
                throw new ApiException("导入的数据格式 EXCEL表头 必须包含列 （“ERP商品ID”，“ERP商品编号”，“ERP商品名称”）");
            if (dtPrType.Rows.Count < 1)
                throw new ApiException("EXCEL 读取失败");
            //获取数据
            var lists = dtPrType.ToEntitiyList<ShareProdutInfo>();
            if (!lists.Any())
                throw new ApiException("数据异常");
            var isIncludeReverse = WebHelper.GetRequestParam("IsIncludeReverse").ToInt32IfNull(0);
            // One blank id, code or name in any row aborts the whole import before anything is
            // written.
            lists.ForEach(p =>
            {
                if (string.IsNullOrWhiteSpace(p.ProductId))
                    throw new ApiException("存在产品ID 空行");
                if (string.IsNullOrWhiteSpace(p.ErpProductCode))
                    throw new ApiException("存在产品编号 空行");
                if (string.IsNullOrWhiteSpace(p.ErpProductName))
                    throw new ApiException("存在产品名称 空行");
                p.ShopId = shopId;
                // Values are trimmed before de-duplication, so "A01 " and "A01" count as the same
                // code.
                p.ProductId = p.ProductId.Trim();
                p.ErpProductCode = p.ErpProductCode.Trim();
                p.ErpProductName = p.ErpProductName.Trim();
                p.IsIncludeReverse = isIncludeReverse;
            });

            // Keeps the first row for each identical (code, id, name) triple. Two rows with the
            // same id but different names both survive.
            lists = lists.GroupBy(n => new { n.ErpProductCode, n.ProductId, n.ErpProductName }).Select(n => n.FirstOrDefault()).ToList();



            var db = DataBaseHelper.GetDB(shopId.ToString());
            // IsClearUpload is passed through to AddRaldalinSyncProducts, which decides what
            // existing rows to clear.
            var IsClearUpload = WebHelper.GetRequestParam("IsClearUpload").ToBool();
            var res = new RaldalinExtractProduct().AddRaldalinSyncProducts(db, shopId, lists, IsClearUpload);
            // A failed insert throws, so the block below only runs after a successful import.
            if (!res)
                throw new ApiException("数据库操作失败，或客户端已离线，请重试...");

            if (res)
            {
                //增加规则信息
                RaldalinDal raldalinDal = new RaldalinDal();
                RaldalinExtConfig configInfo = raldalinDal.GetRaldalinExtConfig(db, shopId, ShareProductsConfigKey);

                // Merges into the stored rules rather than replacing them. A missing or blank
                // config starts from an empty rules object.
                var shareProductRulesInfo = (string.IsNullOrWhiteSpace(configInfo?.KeyValue) ? "{}" : configInfo.KeyValue).ParseFormJson<ErpShareProductRulesNew>();

                switch (isIncludeReverse)
                {
                    // Whitelist import switches on the product-list check and clears
                    // ProductKeyWords.
                    case 0:
                        shareProductRulesInfo.IsCheckProductArray = true;
                        shareProductRulesInfo.ProductKeyWords = "";
                        break;
                    // Blacklist and category imports only switch their flags on; nothing here
                    // switches a flag off. A list type other than 0, 1 or 2 changes no flags.
                    case 1:
                        shareProductRulesInfo.IsCheckBlackProductList = true;
                        break;
                    case 2:
                        shareProductRulesInfo.IsCheckFilterByProductCategory = true;
                        break;
                    default:
                        break;
                }
                // The two customer flags are overwritten from the request on every upload, even
                // though the list-type flags are merged.
                shareProductRulesInfo.IsAllowGetAllCustomer = WebHelper.GetRequestParam("IsAllowGetAllCustomer").ToBool();
                shareProductRulesInfo.IsShareCustomer = WebHelper.GetRequestParam("IsShareCustomer").ToBool();
                raldalinDal.SaveExtConfig(db, new RaldalinExtConfig
                {
                    ShopId = shopId.ToInt32IfNull(0),
                    KeyWord = ShareProductsConfigKey,
                    KeyValue = shareProductRulesInfo.GetJsonByObj(),
                    KeyDesc = "商品数据分享规则设置",
                    ext1 = "",
                });


            }
            // The fixed success message is sent after both the import and the rule update have
            // run.
            WebHelper.ResponseWrite(new { Code = 0, Msg = "操作成功" }.GetJsonByObj(), true);

        }
        /// <summary>
        /// 获取后台黑白名单配置
        /// </summary>
        /// <returns></returns>
        private object GetSystemKeyWrods()
        {
            // Calls the remote service with this shop's app secret, access token and shop id to
            // fetch the system keyword lists.
            var raldalinConfig = GetRaldalinConfig();
            RaldalinServiceAPI bllExt = new RaldalinServiceAPI(raldalinConfig.appSecret, raldalinConfig.AccessToken, raldalinConfig.shopID);
            var result = bllExt.GetDesensitizeData();
            string blackList = "";
            string whiteList = "";
            // Only code 0 fills the lists; any other code returns both lists as empty strings.
            // whiteList is built from result.result, and blackList from result.blackList.
            if (result.code == 0)
            {
                blackList = result.blackList != null ? result.blackList.ToJoinString() : "";
                whiteList = result.result != null ? result.result.ToJoinString() : "";
            }
            return new { blackList, whiteList };
        }
    }
}
