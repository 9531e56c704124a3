/*
 * Serves the AJAX calls for multi-spec products: it builds a multi-spec product from posted JSON
 * or from ERP items found by name, uploads it to the remote service, and saves one local relation
 * row per returned SKU. It also serves listing and auto-analysis calls. AddProduct and
 * AddProductByName both go through AddProductToServer. That method calls AddMoreSpecProduct, then
 * GetEcShopSkuList for the first returned SKU, then setErpAddMoreSpecProduct, in that order,
 * because each step needs the previous result. Each public action reads its input with
 * WebHelper.GetRequestParam and writes a JSON reply, and the database is picked by the logged-in
 * shop id. The analysis mode is kept as a shop ext-config entry and is read as Level_3 when it is
 * missing.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Linq;
using RALDALIN.SDK;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.APIParam;
using RALDALIN.Client.Model.APIResult;
using RALDALIN.Client.Model.QueryParam;
using RALDALIN.Client.UI.Utils;
using RALDALIN.Client.Business.Sync.WinServiceWork.SyncHelper;
namespace RALDALIN.Client.UI.UI.Products
{
    /// <summary>
    ///  多规格商品接口
    /// </summary>
    public class SpecAjax : BaseHandler
    {
        /// <summary>
        /// Left empty, so no request is handled here.
        /// </summary>
        public override void handler(HttpContext context)
        {
        }
               
        /// <summary>
        /// Validation failures reply with code 0 and a message; otherwise the reply reports the
        /// outcome of AddProductToServer as code 1 or code 0 with its error text.
        /// </summary>
        public void AddProduct()
        {
            string paramproducts = WebHelper.GetRequestParam("products");
            string dataproducts = WebHelper.GetRequestParam("RaldalinProductRelationsList");

            ParamProducts products = paramproducts.ParseFormJson<ParamProducts>();
            // The relation list is not validated and may be null; setErpAddMoreSpecProduct looks
            // it up with null-conditional access, so missing data only leaves the extra attributes
            // empty.
            List<RaldalinProductRelations> raldalinProductRelationsList = dataproducts.ParseFormJson<List<RaldalinProductRelations>>();

            if (products == null)
            {
                WebHelper.ResponseWrite(new { code = 0, message = "输入参数错误" }.GetJsonByObj(), true);
                return;
            }
            if (string.IsNullOrEmpty(products.productName) || string.IsNullOrEmpty(products.productNo))
            {
                WebHelper.ResponseWrite(new { code = 0, message = "请输入商品编号和名称" }.GetJsonByObj(), true);
                return;
            }
            // Both lists must be non-empty, because AddProductToServer reads goods[0] without
            // checking.
            if (products.Specification == null || !products.Specification.Any()
                || products.goods == null || !products.goods.Any())
            {
                WebHelper.ResponseWrite(new { code = 0, message = "请选择商品信息" }.GetJsonByObj(), true);
                return;
            }
            string retMessage = AddProductToServer(products, raldalinProductRelationsList);
            // AddProductToServer returns an empty string on success and error text otherwise.
            bool success = string.IsNullOrEmpty(retMessage);           
            WebHelper.ResponseWrite(new { code = success ? 1 : 0, message = success ? "成功" : retMessage }.GetJsonByObj(), true);
        }

        /// <summary>
        /// 将多规格商品上传到服务器
        /// </summary>
        public string AddProductToServer(ParamProducts paramProducts, List<RaldalinProductRelations> raldalinProductRelationsList)
        {
            #region 上传多规格商品到服务器
            // The product is sent as not on sale, and its top-level prices come from the first
            // SKU: with goods priced "12" and "15", price becomes "12".
            paramProducts.isOnsale = "0";
            paramProducts.price = paramProducts.goods[0].price;
            paramProducts.mktPrice = paramProducts.goods[0].mktPrice;
            paramProducts.cost = paramProducts.goods[0].Cost;

            Dictionary<string, string> param = new Dictionary<string, string>();
            // The whole product, including Specification and goods, is sent as one JSON string
            // under the "Products" key.
            param["Products"] = paramProducts.GetJsonByObj();
            var qctconfig = GetRaldalinConfig();
            RALDALIN.SDK.RaldalinServiceAPI api = new RALDALIN.SDK.RaldalinServiceAPI(qctconfig.appSecret, qctconfig.AccessToken, qctconfig.shopID);
            CoreAPIResult<MoreSpecUpdateProductResult> APIResul = api.AddMoreSpecProduct(param);
            // When the call fails or returns a non-zero code, the service's message is returned if
            // present, otherwise the default text.
            if (APIResul == null || APIResul.code != 0) return APIResul?.message ?? "添加多规格商品失败！";
            // A state of "0" or an empty goods list counts as failure even when the code is 0.
            if (APIResul.result == null || APIResul.result.state == "0" || APIResul.result.goods == null
                || APIResul.result.goods.Count == 0) return APIResul.result?.message ?? "添加多规格商品失败！";
            // Only the first returned SKU ID is queried; that list's first entry later supplies
            // the owner fields for every saved row.
            CoreAPIResult<SkuListResult> APIResul_2 = this.GetEcShopSkuList(APIResul.result.goods[0].skuID.ToString(), qctconfig);
            // The product already exists remotely at this point, so the message says the upload
            // worked and the relations must be set by hand.
            if (APIResul_2 == null || APIResul_2.code != 0 || APIResul_2.result == null || APIResul_2.result.skuList == null
                || APIResul_2.result.skuList.Count == 0) return "上传成功！获取sku信息失败！请手动设置对应关系";
            #endregion

            #region 保存到本地
            var db = RALDALIN.Client.Business.Sync.MyDBHelper.DataBaseHelper.GetDB(LoginUser.getLoginShopId.ToString());
            // Local rows are written only after the remote upload and the SKU lookup both succeed.
            if (!this.setErpAddMoreSpecProduct(db, paramProducts, raldalinProductRelationsList, APIResul.result, APIResul_2.result.skuList, qctconfig)) return "关系保存失败请手动设置对应关系";
            #endregion

            return "";
        }

        /// <summary>
        /// 通过商品名称添加多规格商品
        /// </summary>
        public void AddProductByName()
        {
            //商品名称
            string goodName = WebHelper.GetRequestParam("erpProductName");
            // SRec is passed straight into the spec query below.
            string serverRecord = WebHelper.GetRequestParam("SRec");
            if (string.IsNullOrEmpty(goodName))
            {
                // Every validation failure in this method replies with the same bare false, with
                // no message.
                write(false, true);
                return;
            }
            //商品规格名称
            string specCheckedListJson = WebHelper.GetRequestParam("specCheckedList");
            List<string> specCheckedListStr = specCheckedListJson.ParseFormJson<List<string>>();
            if (specCheckedListStr == null || !specCheckedListStr.Any())
            {
                write(false, true);
                return;
            }

            // 商品规格名称--去重
            List<EProductSpecType> specCheckedList = specCheckedListStr.Distinct().Select(i => i.ToEnum(EProductSpecType.无)).Distinct().ToList();
            // Each string is mapped with ToEnum with 无 as the fallback, then 无 entries are
            // dropped, and the second Distinct merges duplicates: ["型号","型号",unknown] becomes
            // [型号].
            specCheckedList.RemoveAll(i => i == EProductSpecType.无);
            if (!specCheckedList.Any())
            {
                write(false, true);
                return;
            }
            // 获取规格信息
            List<RaldalinProductRelations> raldalinProducts = ProductHelper.GetErpProductSpecResultList(new QuerySpecParam()
            {
                AnlysisType = productSpecAutoAnlysisTypeEnum.Level_3,
                HaveSetRelation = false,
                ErpProductName = goodName,
                Prec = 0,
                SRec = serverRecord
            });
            // 多规格商品至少2个
            if (raldalinProducts == null || raldalinProducts.Count < 2)
            {
                write(false, true);
                return;
            }
            // 是否存在规格属性异常的情况
            if (specCheckedList.Contains(EProductSpecType.规格值))
            {
                // When 规格值 is chosen, every item needs a non-blank package; otherwise some SKU
                // would get an empty spec value.
                var c1 = raldalinProducts.FindAll(x => x.package.Trim() != "").Count();
                if (c1 != raldalinProducts.Count)
                {
                    write(false, true);
                    return;
                }
            }
            if (specCheckedList.Contains(EProductSpecType.型号))
            {
                // The same rule applies to modelType when 型号 is chosen.
                var c2 = raldalinProducts.FindAll(x => x.modelType.Trim() != "").Count();
                if (c2 != raldalinProducts.Count)
                {
                    write(false, true);
                    return;
                }
            }
            if (specCheckedList.Contains(EProductSpecType.规格值) && specCheckedList.Contains(EProductSpecType.型号))
            {
                // With both specs chosen, each item's package+modelType string must be unique; two
                // items that both have "10ml" and "A" fail the check.
                var c1 = raldalinProducts.GroupBy(i => i.package + i.modelType).Count();
                if (c1 != raldalinProducts.Count)
                {
                    write(false, true);
                    return;
                }
            }
            // 获取Param参数
            ParamProducts products = new ParamProducts();
            // Product-level name, number and units are taken from the first item only.
            products.productName = raldalinProducts[0].ErpProductName;
            products.productNo = raldalinProducts[0].ErpProductNo;
            products.unit = raldalinProducts[0].unit;
            // Big units are stored as "name:rate", for example "box:10", which
            // setErpAddMoreSpecProduct splits back apart.
            products.bigUnit1 = raldalinProducts[0].bigUnit1 + ":" + raldalinProducts[0].UnitRate1.ToString();
            products.bigUnit2 = raldalinProducts[0].bigUnit2 + ":" + raldalinProducts[0].UnitRate2.ToString();
            // 多规格类型
            products.Specification = specCheckedList.Select(i => new ParamSpecification
            {
                Name = EnumHelper.GetMemberDescription<EProductSpecType>(i),
            }).ToList();
            // sku信息
            products.goods = new List<ParamGoods>();
            ParamGoods goods = null;
            foreach (var item in raldalinProducts)
            {
                goods = new ParamGoods();
                goods.barCode = item.barCode;
                goods.goodsNo = item.ErpProductNo;
                goods.goodsName = item.ErpProductName;
                // outID carries the ERP product id; setErpAddMoreSpecProduct matches the returned
                // goods back to these entries by outID.
                goods.outID = item.ErpProductID.ToString();
                goods.Cost = item.CostPrice.ToString();
                goods.price = item.Price.ToString();
                goods.mktPrice = item.MktPrice.ToString();
                goods.SpecValue = specCheckedList.Select(j =>
                {
                    string name = EnumHelper.GetMemberDescription<EProductSpecType>(j);
                    string value = null;
                    // Only 规格值 and 型号 map to item fields; any other spec type throws ApiException
                    // and aborts the whole request.
                    switch (j)
                    {
                        case EProductSpecType.规格值:
                            value = item.package;
                            break;
                        case EProductSpecType.型号:
                            value = item.modelType;
                            break;
                        default:
                            throw new API.ApiException("不支持该规格信息");
                    }
                    return new ParamSpecValue()
                    {
                        Name = name,
                        Value = value
                    };
                }).ToList();
                products.goods.Add(goods);
            }
            // The ERP items themselves serve as the relation list; the error text is dropped and
            // only a boolean is written.
            bool success = string.IsNullOrEmpty(AddProductToServer(products, raldalinProducts));
            write(success, true);
        }

        /// <summary>
        /// 添加服务器成功后保存多规格商品到本地
        /// </summary>
        private bool setErpAddMoreSpecProduct(IDataBase db, ParamProducts param, List<RaldalinProductRelations> raldalinList, MoreSpecUpdateProductResult result, List<SkuModel> skuList, RaldalinConfig qctconfig)
        {
            RALDALIN.Client.Business.Sync.RALDALIN.RaldalinDal dal = new RALDALIN.Client.Business.Sync.RALDALIN.RaldalinDal();
            bool success = true;
            // Writes one relation row per goods entry returned by the service, not per posted
            // entry.
            foreach (var item in result.goods)
            {
                // The match is by outID; all rows share the returned productID and the owner data
                // of the first SKU.
                var goods = param.goods.Find(x => x.outID == item.outID);
                var samel = raldalinList?.Find(x => x.ErpProductID == item.outID);
                RaldalinProductRelations specProduct = new RaldalinProductRelations();
                specProduct.state = result.state;//接口返回结果
                specProduct.message = result.message;//接口返回结果
                specProduct.ErpProductNo = goods.goodsNo;
                specProduct.ErpProductName = goods.goodsName;
                specProduct.ErpProductID = item.outID;
                specProduct.OwnerID = skuList[0].ownerID.ToInt32IfNull(0);
                specProduct.OwnerNo = skuList[0].ownerNo;
                specProduct.OwnerName = skuList[0].ownerName;
                specProduct.EcShopProductID = result.productID;
                specProduct.EcShopSkuNo = goods.goodsNo;
                specProduct.EcShopSkuName = goods.goodsName;
                specProduct.EcShopSpecification = SyncTool.GetEcShopSpecification(goods.SpecValue);
                specProduct.EcShopSkuID = item.skuID.ToString();
                specProduct.SpecJson = goods.SpecValue.GetJsonByObj();
                specProduct.IsSpec = 1;
                specProduct.unit = param.unit;
                // Descriptive attributes are copied from the matching ERP relation when one
                // exists; ExpireMonth falls back to 0.
                specProduct.GeneralName = samel?.GeneralName;
                specProduct.ApprovalNumber = samel?.ApprovalNumber;
                specProduct.PackSpec = samel?.PackSpec;
                specProduct.ExpireMonth = samel?.ExpireMonth ?? 0;
                specProduct.Factory = samel?.Factory;
                specProduct.GSPAttr = samel?.GSPAttr;
                specProduct.MedType = samel?.MedType;
                // "box:10" sets bigUnit1 "box" and UnitRate1 10; "box", "a:b:c" or a rate that is
                // not a number leave both fields unset.
                if (!string.IsNullOrWhiteSpace(param.bigUnit1) && param.bigUnit1.IndexOf(":") > -1)
                {
                    var temp = param.bigUnit1.Split(':').Select(i => i.Trim()).ToList();
                    if (temp.Count == 2 && decimal.TryParse(temp[1], out decimal tmp1))
                    {
                        specProduct.bigUnit1 = temp[0];
                        specProduct.UnitRate1 = tmp1;
                    }
                }
                if (!string.IsNullOrWhiteSpace(param.bigUnit2) && param.bigUnit2.IndexOf(":") > -1)
                {
                    var temp = param.bigUnit2.Split(':').Select(i => i.Trim()).ToList();
                    if (temp.Count == 2 && decimal.TryParse(temp[1], out decimal tmp2))
                    {
                        specProduct.bigUnit2 = temp[0];
                        specProduct.UnitRate2 = tmp2;
                    }
                }
                // Short-circuit: after the first failed insert, AddProduct is not called for the
                // rows that follow, and the method returns false.
                success = success && dal.AddProduct(db, specProduct, qctconfig);
            }
            return success;
        }

        /// <summary>
        /// 获取商品SKU信息
        /// </summary>
        private CoreAPIResult<SkuListResult> GetEcShopSkuList(string skuID, RaldalinConfig qctconfig)
        {
            RALDALIN.SDK.RaldalinServiceAPI api = new RALDALIN.SDK.RaldalinServiceAPI(qctconfig.appSecret, qctconfig.AccessToken, qctconfig.shopID);
            Dictionary<string, string> param = new Dictionary<string, string>();
            param["skuID"] = skuID;
            CoreAPIResult<SkuListResult> APIResul = api.GetSkuList(param);
            if (APIResul?.result?.skuList != null)
            {
                foreach (var item in APIResul.result.skuList)
                {
                    if (item.specification != null)
                    {
                        // Needs at least four colon-separated parts and keeps the third and fourth
                        // in brackets: "a:b:颜色:红" becomes "(颜色:红)".
                        var srcS = item.specification.Split(':');
                        item.specification = "(" + srcS[2] + ":" + srcS[3] + ")";
                    }
                }
            }
            return APIResul;
        }
        /// <summary>
        /// 自动分析单品
        /// </summary>
        public void SetAnalysisList()
        {

            // Fetches one page of 150 unanalysed ERP items with no keyword, then compares each
            // posted ptype against that same page.
            var db = RALDALIN.Client.Business.Sync.MyDBHelper.DataBaseHelper.GetDB(LoginUser.getLoginShopId.ToString());
            var qctconfig = GetRaldalinConfig();
            int shopId = LoginUser.getLoginShopId;
            int pageIndex = WebHelper.GetRequestParam("pageCurrent").ToInt(0);
            int pageSize = 150;
            int pageCount;
            List<PtypeInfo> pInfo = RALDALIN.Client.Business.Sync.ERP.Version.SyncFactory.GetProduct(LoginUser.getLoginShopId.ToString()).GetErpUnAnalysisSpec(db, "", shopId, pageIndex, pageSize, out pageCount);
            var ptypeInfos = WebHelper.GetRequestParam("ptype").ParseFormJson<List<PtypeInfo>>();
            foreach (var ptypeInfo in ptypeInfos)
            {
                Analysis(db, qctconfig, pInfo, ptypeInfo.PUserCode, ptypeInfo.PFullName, ptypeInfo.Prec.ToInt32IfNullOrEmpty(0));
            }
            // The reply holds only paging numbers; the analysis results are stored in the
            // database.
            WebHelper.ResponseWrite(new { count = pageSize, rowCount = pageCount, pagecount = pageHelper.getPageCount(pageCount, pageSize) }.GetJsonByObj(), true);
        }

        /// <summary>
        /// 自动分析单品
        /// </summary>
        public void Analysis(IDataBase db, RaldalinConfig qctconfig, List<PtypeInfo> pInfo, string PUserCode, string PFullName, int Prec)
        {
            // Makes sure the posted ptype has a group record, then adds each page item whose
            // scaled Levenshtein value reaches the threshold as a member of that group.
            RALDALIN.Client.Business.Sync.RALDALIN.RaldalinDal dal = new RALDALIN.Client.Business.Sync.RALDALIN.RaldalinDal();
            RaldalinProductSpecAIResult target = new RaldalinProductSpecAIResult();
            target = dal.GetProductAnalysisByPtypeId(db, Prec.ToString(), qctconfig.shopID);
            // A null result or an ErpPtypeID of 0 means no record exists yet, so the ptype becomes
            // its own group leader.
            if (target == null || target.ErpPtypeID == 0)
            {
                target = new RaldalinProductSpecAIResult
                {
                    ErpPtypeID = Prec,
                    ErpPtypeName = PFullName,
                    ErpPtypeNo = PUserCode,
                    ErpGroupPtypeID = Prec,
                    ErpGroupPtypeName = PFullName,
                    ErpGroupPtypeNo = PUserCode,
                };
                dal.AddProductAnalysis(db, target, true);
            }

            foreach (var item in pInfo)
            {
                // The test keeps items whose value × 100 is at least 50: 0.62 gives 62 and is
                // added, 0.4 gives 40 and is skipped.
                if (!((TFIDFMeasure.Levenshtein(PFullName, item.PFullName) * 100) < 50))
                {
                    target = new RaldalinProductSpecAIResult
                    {
                        ErpPtypeID = item.Prec.ToInt32IfNullOrEmpty(0),
                        ErpPtypeName = item.PFullName,
                        ErpPtypeNo = item.PUserCode,
                        ErpGroupPtypeID = Prec,
                        ErpGroupPtypeName = PFullName,
                        ErpGroupPtypeNo = PUserCode,
                    };
                    dal.AddProductAnalysis(db, target, true);
                }
            }
        }

        /// <summary>
        /// 获取近似规格单品列表
        /// </summary>
        public void AnalysisList()
        {
            IDataBase db = RALDALIN.Client.Business.Sync.MyDBHelper.DataBaseHelper.GetDB(LoginUser.getLoginShopId.ToString());
            var ierp = RALDALIN.Client.Business.Sync.ERP.Version.SyncFactory.GetProduct(LoginUser.getLoginShopId.ToString());
            // When isSyncDeleteProduct is false, deleted ERP items are synced into the relation
            // data before the page is read; the other list calls do the same.
            if (!this.GetRaldalinConfig().isSyncDeleteProduct)
            {
                ierp.GetErpDeleteRaldalinProductRelations(db, LoginUser.getLoginShopId);//同步已删除的单品
            }
            string keyword = WebHelper.GetRequestParam("keyword");
            int pageIndex = WebHelper.GetRequestParam("pageCurrent").ToInt(0);
            // The page size here is fixed at 15, and full PtypeInfo rows are returned.
            int pageSize = 15;
            int pageCount;
            List<PtypeInfo> pInfo = ierp.GetErpAnalysisSpec(db, keyword, LoginUser.getLoginShopId, pageIndex, pageSize, out pageCount);
            WebHelper.ResponseWrite(new { count = pageSize, rowCount = pageCount, rows = pInfo }.GetJsonByObj(), true);
        }

        /// <summary>
        /// 获取待手动关联单品列表
        /// </summary>
        public void UnAnalysisList()
        {
            IDataBase db = RALDALIN.Client.Business.Sync.MyDBHelper.DataBaseHelper.GetDB(LoginUser.getLoginShopId.ToString());
            var ierp = RALDALIN.Client.Business.Sync.ERP.Version.SyncFactory.GetProduct(LoginUser.getLoginShopId.ToString());
            if (!this.GetRaldalinConfig().isSyncDeleteProduct)
            {
                ierp.GetErpDeleteRaldalinProductRelations(db, LoginUser.getLoginShopId);//同步已删除的单品
            }
            string keyword = WebHelper.GetRequestParam("keyword");
            int pageIndex = WebHelper.GetRequestParam("pageCurrent").ToInt(0);
            // The page size comes from the request and defaults to 15.
            int pageSize = WebHelper.GetRequestParam("pageSize").ToInt32IfNull(15);
            int pageCount;
            List<PtypeInfo> pInfo = ierp.GetErpUnAnalysisSpec(db, keyword, LoginUser.getLoginShopId, pageIndex, pageSize, out pageCount);
            WebHelper.ResponseWrite(new
            {
                count = pageSize,
                rowCount = pageCount,
                pagecount = pageHelper.getPageCount(pageCount, pageSize),
                rows = pInfo.Select(q => new
                {
                    Prec = q.Prec,
                    PUserCode = q.PUserCode,
                    PFullName = q.PFullName
                })
            }.GetJsonByObj(), true);
        }

        /// <summary>
        /// 获取多规格商品列表
        /// </summary>
        public void GetProductSpecList()
        {
            IDataBase db = RALDALIN.Client.Business.Sync.MyDBHelper.DataBaseHelper.GetDB(LoginUser.getLoginShopId.ToString());
            var ierp = RALDALIN.Client.Business.Sync.ERP.Version.SyncFactory.GetProduct(LoginUser.getLoginShopId.ToString());
            RaldalinConfig qctconfig = GetRaldalinConfig();
            if (!qctconfig.isSyncDeleteProduct)
            {
                ierp.GetErpDeleteRaldalinProductRelations(db, LoginUser.getLoginShopId);//同步已删除的单品
            }

            string keyword = WebHelper.GetRequestParam("keyword");
            int pageIndex = WebHelper.GetRequestParam("pageCurrent").ToInt(0);
            int pageSize = WebHelper.GetRequestParam("pageSize").ToInt32IfNull(15);
            int shopId = LoginUser.getLoginShopId;

            QueryPageParam param = new QueryPageParam()
            {
                shopId = shopId,
                pageIndex = pageIndex,
                pageSize = pageSize,
                keyword = keyword,

                dicWhere = new Dictionary<string, string>() { { "IsSepc", WebHelper.GetRequestParam("isSepc") } }
            };
            param.extParam.Add("SyncState", WebHelper.GetRequestParam("Sync"));
            // The stored analysis mode, Level_3 when absent, goes into the query and is echoed in
            // the reply.
            string AnalysisType = qctconfig.ExtInfo?.Find(x => x.KeyWord == EnumIdentification.productSpecAutoAnlysisType.ToString())?.KeyValue;
            AnalysisType = string.IsNullOrEmpty(AnalysisType) ? productSpecAutoAnlysisTypeEnum.Level_3.ToString() : AnalysisType;
            param.extParam.Add("anlysisType", AnalysisType);

            QueryListResult<PtypeInfo> result = ierp.GetErpProductSpec(db, param);
            WebHelper.ResponseWrite(new
            {
                count = result.pagesize,
                pageindex = result.pageindex,
                pagecount = result.pagecount,
                list = result.list,
                rows_count = result.count,
                anlysisType = AnalysisType
            }.GetJsonByObj(), true);
        }

        /// <summary>
        /// 获取分组多规格商品列表
        /// </summary>
        public void GetErpProductSpecListByPrec()
        {
            List<RaldalinProductRelations> result = null;
            int groupId = WebHelper.GetRequestParam("groupId").ToInt32IfNull(0);
            bool haveRelation = WebHelper.GetRequestParam("haveRelation").ToBoolean(true);

            string keyword = WebHelper.GetRequestParam("erpProductName");
            string serverRecord = WebHelper.GetRequestParam("SRec");
            string AnalysisType = GetRaldalinConfig().ExtInfo?.Find(x => x.KeyWord == EnumIdentification.productSpecAutoAnlysisType.ToString())?.KeyValue;
            AnalysisType = string.IsNullOrEmpty(AnalysisType) ? productSpecAutoAnlysisTypeEnum.Level_3.ToString() : AnalysisType;

            // The query runs only when a positive groupId or a non-blank name is given; otherwise
            // an empty list is written.
            if (groupId > 0 || !string.IsNullOrEmpty(keyword.Trim()))
            {
                result = ProductHelper.GetErpProductSpecResultList(new QuerySpecParam()
                {
                    HaveSetRelation = haveRelation,
                    ErpProductName = keyword,
                    Prec = groupId,
                    AnlysisType = AnalysisType.ToEnum(productSpecAutoAnlysisTypeEnum.Level_3),
                    SRec = serverRecord
                });
            }
            if (result == null)
            {
                result = new List<RaldalinProductRelations>();
            }
            write(result, true);
        }

        /// <summary>
        /// 设置多规格自动关联分析模式
        /// </summary>
        public void SetproductSpecAutoAnlysisType()
        {
            string AnalysisType = WebHelper.GetRequestParam("AnlysisType");
            RaldalinExtConfig config = new RaldalinExtConfig()
            {
                ShopId = LoginUser.getLoginShopId,
                KeyWord = EnumIdentification.productSpecAutoAnlysisType.ToString(),
                KeyValue = AnalysisType.ToEnum(productSpecAutoAnlysisTypeEnum.Level_3).ToString(),
                KeyDesc = "商品规格自动分析类型"
            };

            IDataBase db = RALDALIN.Client.Business.Sync.MyDBHelper.DataBaseHelper.GetDB(LoginUser.getLoginShopId.ToString());
            RALDALIN.Client.Business.Sync.RALDALIN.RaldalinDal dal = new RALDALIN.Client.Business.Sync.RALDALIN.RaldalinDal();
            bool success = dal.SaveExtConfig(db, config);
            // Replies 1 when the config was saved and 0 otherwise.
            write(success ? 1 : 0, true);
        }
    }
}
