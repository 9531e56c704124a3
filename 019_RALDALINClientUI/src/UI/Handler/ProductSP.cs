/*
 * Serves product-assembly requests that link an ERP product's flavor/size entries (the code's
 * 口味尺码) to e-shop SKUs for the logged-in shop. GetErpProductByPid loads an ERP product and its
 * entries, then pairs each entry with any existing relation detail to show the linked SKU and
 * owner. CheckEcShopProduct asks RaldalinDal whether a SKU and owner pair is already matched and,
 * on request, adds SKU details fetched from RaldalinServiceAPI with the login's app secret and
 * access token. CloseProductRelations closes one relation detail by ID and reports whether it
 * succeeded.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Web;
using RALDALIN.Client.Business.Sync.ERP;
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Business.Sync.ERP.Version;
using RALDALIN.Client.Business.Sync.MyDBHelper;
using RALDALIN.Client.Business.Sync.RALDALIN;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.APIResult;
using RALDALIN.Client.UI.API;
using RALDALIN.Client.UI.Utils;
using RALDALIN.SDK;

namespace RALDALIN.Client.UI.UI.Handler
{
    public class ProductSP : BaseHandler
    {
        public override void handler(HttpContext context)
        {
            // The generic entry point is not supported on this class and always throws
            // ApiException.
            throw new ApiException("未实现该方法");
        }

        #region 商品组装
        /// <summary>
        /// 根据商品id获取规格关系集合
        /// </summary>
        public void GetErpProductByPid()
        {
            string erpPid = WebHelper.GetRequestParam("erpPid");
            if (string.IsNullOrWhiteSpace(erpPid))
            {
                throw new ApiException("商品id不能为空");
            }
            int shopId = LoginUser.getLoginShopId;
            var db = DataBaseHelper.GetDB(shopId.ToString());
            IProduct product = SyncFactory.GetProduct(LoginUser.getLoginShopId.ToString());
            var config = SyncFactory.GetConfig(shopId.ToString());
            // The product is looked up by Prec using the request's erpPid, and a null result stops
            // the request with an error.
            PtypeInfo ptype = config.GetPtypeInfoByPrec(db, shopId, erpPid);
            if (ptype == null)
            {
                throw new ApiException("商品不存在");
            }
            List<BaseModel> normsList = null;
            // Both an empty value and "0" mean the product has no flavor/size entries.
            if (!string.IsNullOrWhiteSpace(ptype.ErpKWIds) && ptype.ErpKWIds != "0")//有口味尺码名称
            {
                normsList = product.GetNormList(db);
                List<int> erpKwIds = ptype.ErpKWIds.ToIntList(',',true);                        
                // For example, ErpKWIds "3,7" keeps only the norms with Id 3 or 7, in the order
                // GetNormList returns them, and silently drops ids that the list lacks.
                normsList = normsList.Where(i => erpKwIds.Contains(i.Id))?.ToList();
            }
            else  //无口味尺码名称
            {
                // A single placeholder entry with Id 0 gives the product one output row, which can
                // still match a relation whose ErpKWId is 0.
                normsList = new List<BaseModel>()
                {
                    new BaseModel()
                    {
                        Id = 0,Code ="",Name = "无口味"
                    },
                };
            }

            var productRelationsDetails = product.GetProductRelationsDetails(db, shopId, ptype.Prec.ToInt32IfNullOrEmpty());  //ERP规格关系
                       
            // Select is deferred, so the pairing runs only when baseModel is enumerated during
            // output.
            var baseModel = normsList.Select(i =>
            {
                // Only the first relation with a matching ErpKWId is used, and with no match every
                // SKU and owner field stays null.
                var relation = productRelationsDetails?.FirstOrDefault(j =>j.ErpKWId.ToInt32IfNullOrEmpty() == i.Id);
                return new
                {
                    erpKwId = i.Id,
                    erpKwCode = i.Code,
                    erpKwName = i.Name,
                    erpPid = ptype.Prec,
                    erpPCode = ptype.PUserCode,
                    erpPName = ptype.PFullName,
                    ecShopSkuNO = relation?.EcShopSkuNo,
                    ecShopSkuName = relation?.EcShopSkuName,
                    ownerNo=relation?.OwnerNo,
                    ownerName=relation?.OwnerName
                };
            });
            
            this.write(baseModel, true);
        }

        /// <summary>
        /// 商品关系关闭
        /// </summary>
        public void CloseProductRelations()
        {
            string ID = WebHelper.GetRequestParam("ID");
            var upDb = DataBaseHelper.GetDB(LoginUser.getLoginShopId.ToString());
            // The request's ID is passed on as text, and the boolean result is returned as
            // Success.
            bool result = new RaldalinDal().CloseProductRelationsDetailSP(upDb, ID, LoginUser.getLoginShopId);
            WebHelper.ResponseWrite(new { Success = result }.GetJsonByObj(), false);

        }
        /// <summary>
        /// 检查erp是否已经和Sku匹配啦
        /// </summary>
        public void CheckEcShopProduct()
        {
            string EcShopSkuID = WebHelper.GetRequestParam("EcShopSkuID");
            string ownerID = WebHelper.GetRequestParam("ownerID");
            var checkResult = CheckEcShopProduct(EcShopSkuID, ownerID);
            // Only showSkuInfo equal to 1 triggers the remote SKU fetch, so skuList stays null
            // otherwise.
            int showSkuInfo = WebHelper.GetRequestParam("showSkuInfo").ToInt32IfNull(0);
            CoreAPIResult<SkuListResult> result = null;

            if (showSkuInfo == 1)
            {
                // This fetches page "1" with page size "2", filtered only by the SKU id, with
                // empty number and name.
                result = GetEcShopSkuList("", "", "1", "2", EcShopSkuID);
            }
            // erpKwId 0 marks "not matched". The reassignment below must repeat the same property
            // names and types so that it stays the same anonymous type.
            var baseModel = new
            {
                erpKwId = 0,
                erpKwName = "",
                erpKwNo = "",
                erpKwCode = "",
                erpKwCode1 = "",
                erpKwName1 = "",
                skuList = result,
                ID = "",
            };
            if (checkResult != null)
            {
                // erpKwId 1 marks a match. erpKwCode takes the ErpKWId column and erpKwCode1 takes
                // ErpKWCode, and a DBNull column becomes an empty string through ToString.
                baseModel = new
                {
                    erpKwId = 1,
                    erpKwName = checkResult["ErpProductName"].ToString(),
                    erpKwNo = checkResult["ErpProductNo"].ToString(),
                    erpKwCode = checkResult["ErpKWId"].ToString(),
                    erpKwCode1 = checkResult["ErpKWCode"].ToString(),
                    erpKwName1 = checkResult["ErpKWName"].ToString(),
                    skuList = result,
                    ID = checkResult["ID"].ToString(),
                };
            }
            WebHelper.ResponseWrite(baseModel.GetJsonByObj(), true);

        }
        /// <summary>
        /// 检查erp是否已经和Sku匹配啦
        /// </summary>
        /// <param name="EcShopSkuID"></param>
        /// <returns></returns>
        private DataRow CheckEcShopProduct(string EcShopSkuID, string ownerID)
        {
            var db = DataBaseHelper.GetDB(LoginUser.getLoginShopId.ToString());
            var itemDal = new RaldalinDal();
            int shopId = LoginUser.getLoginShopId;
            var result = itemDal.CheckEcShopProductSP(db, EcShopSkuID, ownerID, shopId);
            return result;
        }
        /// <summary>
        /// 获取sku
        /// </summary>
        /// <param name="EcShopSkuNo">查询参数 编号</param>
        /// <param name="EcShopSkuName">查询参数 名称</param>
        /// <param name="pageCurrent">页码</param>
        /// <param name="pageSize">页大小</param>
        private CoreAPIResult<SkuListResult> GetEcShopSkuList(string EcShopSkuNo, string EcShopSkuName, string pageCurrent, string pageSize, string skuID = "")
        {
            CoreAPIResult<SkuListResult> result = null;
            // Any failure in the remote call is logged and turns into a null result, so the caller
            // shows no SKU list instead of an error.
            try
            {
                var queryInfo = new Dictionary<string, string>();
                var qapi = new RaldalinServiceAPI(RALDALIN.Client.UI.Utils.LoginUser.getInfo.appsercet, LoginUser.AccessToken, LoginUser.getLoginShopId);
                queryInfo["number"] = EcShopSkuNo;
                queryInfo["skuNmae"] = EcShopSkuName;
                queryInfo["page"] = pageCurrent;
                queryInfo["pageSize"] = pageSize.ToString();
                // The skuID filter is added only when it is non-empty, so list queries leave it
                // out.
                if (!string.IsNullOrEmpty(skuID))
                {
                    queryInfo["skuID"] = skuID;
                }
                result = qapi.GetSkuList(queryInfo);
            }
            catch (Exception ex)
            {
                new LogHelper().WriteTraceLog(ex);//只打日志，不抛出异常给前端  
                result = null;
            }
            if (result != null && result.result != null && result.result.skuList != null)
            {
                foreach (var item in result.result.skuList)
                {
                    if (item.specification != null)
                    {
                        // Each ';' segment is split on ':' and its third and fourth parts are
                        // kept. For example, "a:b:Color:Red;c:d:Size:L" becomes
                        // "(Color:Red,Size:L)". Segments with fewer than four parts are skipped,
                        // and if none qualify the result is "()".
                        var arrInfo = item.specification.Split(new char[] { ';' });
                        string newInfo = "(";
                        foreach (var info in arrInfo)
                        {
                            var arr = info.Split(new char[] { ':' });
                            if (arr.Length >= 4)
                            {
                                newInfo = newInfo + arr[2] + ":" + arr[3] + ",";
                            }

                        }
                        // This removes the comma left after the last kept pair before the closing
                        // parenthesis.
                        newInfo = newInfo.TrimEnd(new char[] { ',' });
                        newInfo += ")";
                        item.specification = newInfo;
                    }

                }
            }
            return result;

        }

        #endregion
    }
}
