/*
 * HTTP API handlers for trading partners and their links to online shop customers. Each public
 * method parses the JSON in the request's "data" field into a query object and rejects a null
 * result with an ApiException. It then opens this shop's database through DataBaseHelper and takes
 * ERP-version-specific helpers from SyncFactory, both keyed by the same shop ID. It runs one query
 * or update and reshapes the result for the caller. The methods share only this.shop and the
 * Raldalin config from the base class, so they can be called in any order.
 */
using RALDALIN.Client.Business.Sync.ERP.Version;
using RALDALIN.Client.Business.Sync.MyDBHelper;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.LANMENEX;
using RALDALIN.Client.Business.Sync.Utils;
using RALDALIN.Client.Business.Sync.RALDALIN;
using RALDALIN.Client.Model.ErpProductShare;
using RALDALIN.Client.Model.QueryParam;
using RALDALIN.Client.UI.Models.Guide;
using RALDALIN.Client.UI.Utils;
using System;
using System.Collections.Generic;
using System.Linq;

namespace RALDALIN.Client.UI.API
{
    /// <summary>
    /// 往来单位
    /// </summary>
    public class BType : APIBase
    {
        #region 往来单位 - 往来单位
        /// <summary>
        /// 往来单位获取往来单位
        /// </summary>
        /// <returns></returns>
        public object GetWLZ()
        {
            // A null parse result stops the request with code 3000001 before any database access.
            BTypeWLZQueryParam queryParam = WebHelper.GetRequestParam("data").ParseFormJson<BTypeWLZQueryParam>() ?? throw new ApiException(3000001, "请传入data参数信息");

            // A blank start date becomes "1970-01-01", so a request with no range covers all
            // history.
            if (string.IsNullOrWhiteSpace(queryParam.startDate))
            {
                queryParam.startDate = new DateTime(1970, 1, 1).ToString("yyyy-MM-dd");
            }

            // A blank end date becomes today's date in yyyy-MM-dd form, with no time part.
            if (string.IsNullOrWhiteSpace(queryParam.endDate))
            {
                queryParam.endDate = DateTime.Now.ToString("yyyy-MM-dd");
            }

            var dal = DataBaseHelper.GetDB(this.shop.ID.ToString().ToString());

            // The statement handler comes from the same shop ID as the database above, so the two
            // always refer to the same shop.
            var wlz = SyncFactory.GetWLZ(this.shop.ID.ToString().ToString());

            var cfg = this.GetRaldalinConfig();

            // The query object passed here already has both dates filled in.
            var result = wlz.GetWLZPageList(dal, cfg, queryParam);

            //QMS读取的列
            List<KeyAndValue> guiclist = RaldalinModuleXMLHelper.Instance(this.shop.ID).GetKayAndValueList("GJPERPBTypeGetWLZ");
            // The shop's module XML holds KeyAndValue items under "GJPERPBTypeGetWLZ", and only
            // the listShowField item is copied to the result. If the list or that item is missing,
            // listShowField stays null.
            result.listShowField = guiclist?.FirstOrDefault(i => i.Key == "listShowField")?.Value;

            return result;

        }
        #endregion

        #region 往来单位 - 往来单位对账明细
        /// <summary>
        /// 获取往来单位对账明细（登录用户 收款金额，当前分公司销售额，当前分公司欠款额）
        /// </summary>
        /// <returns></returns>
        public object GetWLZByUser()
        {
            // Same parse-or-reject step as GetWLZ, using the per-user query type.
            BTypeWLZByUserQueryParam queryParam = WebHelper.GetRequestParam("data").ParseFormJson<BTypeWLZByUserQueryParam>() ?? throw new ApiException(3000001, "请传入data参数信息");

            if (string.IsNullOrWhiteSpace(queryParam.startDate))
            {
                queryParam.startDate = new DateTime(1970, 1, 1).ToString("yyyy-MM-dd");
            }

            if (string.IsNullOrWhiteSpace(queryParam.endDate))
            {
                queryParam.endDate = DateTime.Now.ToString("yyyy-MM-dd");
            }

            // The dates are defaulted first, and then at least one of userId or userNo must be
            // non-blank.
            if (string.IsNullOrWhiteSpace(queryParam.userId) && string.IsNullOrWhiteSpace(queryParam.userNo))
            {
                throw new ApiException(3000001, "请传入userId或userNo参数信息");
            }

            var dal = DataBaseHelper.GetDB(this.shop.ID.ToString());

            var wlz = SyncFactory.GetWLZ(this.shop.ID.ToString());
            // The ERP config is needed only for the branch lookup by sid further down.
            var config = SyncFactory.GetConfig(this.shop.ID.ToString());

            // This object collects every filter that the handler calls below receive.
            var msQueryParams = new WLZQueryParam();

            var cfg = this.GetRaldalinConfig();

            string btypeId = null;
            // userId takes priority and userNo is used only when userId is blank. Both branches
            // take the ERP partner ID and its ParID from the mapped record, and a missing mapping
            // stops the request with a different message in each branch.
            if (!string.IsNullOrWhiteSpace(queryParam.userId))
            {
                var btype = CustomerMemberRouter.GetErpBtypeByEcShopUserId(dal, cfg, queryParam.userId);
                if (btype == null)
                {
                    throw new ApiException("客户未设置对应关系");
                }
                btypeId = btype.BtypeID;
                msQueryParams.ParID = btype.ParID;
            }
            else
            {
                var btype = CustomerMemberRouter.GetErpBtypeByEcShopUserCode(dal, cfg, queryParam.userNo);
                if (btype == null)
                {
                    throw new ApiException("Erp客户不存在");
                }
                btypeId = btype.BtypeID;
                msQueryParams.ParID = btype.ParID;
            }


            msQueryParams.btypeId = btypeId;
            msQueryParams.shopId = this.shop.ID.ToString();
            // The dates become full yyyy-MM-dd HH:mm:ss strings. The fallbacks given here (three
            // months ago and now) are separate from the 1970 and today defaults applied earlier.
            msQueryParams.startTime = queryParam.startDate.ToDateTimeIfNull(DateTime.Now.AddMonths(-3)).ToString("yyyy-MM-dd HH:mm:ss");
            msQueryParams.endTime = queryParam.endDate.ToDateTimeIfNull(DateTime.Now).ToString("yyyy-MM-dd HH:mm:ss");
            // Paging values from the caller are passed through unchanged.
            msQueryParams.pageIndex = queryParam.pageIndex;
            msQueryParams.pageSize = queryParam.pageSize;


            var result = new BTypeWLZByUserApiPageResult<QCTWLZSaleAccountModel>
            {
                pageIndex = queryParam.pageIndex,
                pageSize = queryParam.pageSize
            };

            //强制指定销售单归属 属性
            var stypeId = cfg.ExtInfo.Find(x => x.KeyWord == EnumIdentification.ChangeOilFillSubCompany.ToString())?.KeyValue ?? "";
            // A non-blank stypeId from the caller overrides the ChangeOilFillSubCompany value from
            // the config. If neither is set, StypeId is an empty string.
            msQueryParams.StypeId = string.IsNullOrWhiteSpace(queryParam.stypeId) ? stypeId : queryParam.stypeId;

            //分支机构最终条件，sid优先
            if ((ErpVersion.IsA8(this.shop.ID.ToString()) || ErpVersion.IsV1(this.shop.ID.ToString()) || ErpVersion.IsV3(this.shop.ID.ToString())) && !string.IsNullOrWhiteSpace(queryParam.sid))
            {
                // This runs only for A8, V1 or V3 ERP versions with a non-blank sid. The branch
                // found by sid replaces the StypeId chosen above, so sid wins over both other
                // sources, and an unknown sid stops the request.
                var stype = config.GetStypeInfoBySrec(dal, queryParam.sid);

                if (stype == null)
                {
                    throw new ApiException("分支机构不存在");
                   
                }
                msQueryParams.StypeId = stype.StypeID;
            }

            // Sale account rows for the partner within the date range and branch filter.
            result = wlz.GetSaleAccountList(dal, msQueryParams);

            //获取排除金额
            result.arlimit = wlz.GetArlimitByUser(dal, msQueryParams);

            //是否开启按门店查询
            result.hasStype = RaldalinModuleXMLHelper.Instance(this.shop.ID).GetSetItemValue("IsStype").ToBoolean(false);

            #region 添加全程通订单编号相关

            // The online order codes are looked up only when isShowEcBillCode is positive and
            // there are rows. All bill codes go into one batch query instead of one query per row.
            if (queryParam.isShowEcBillCode > 0 && result.list != null && result.list.Count > 0)
            {
                var codes = result.list.Select(i => i.BillCode).ToList();
                var raldalinDal = new RaldalinOrderDal();
                var existsList = raldalinDal.GetExistsRaldalinNewOrderByErpOrderNo(dal, shop.ID, codes);
                result.list.ForEach(i =>
                {
                    // A row with no matching order gets a null ecBillCode. If several orders share
                    // one ERP number, Find takes the first.
                    i.ecBillCode = existsList?.Find(j => j.ErpOrderNo == i.BillCode)?.orderID;
                });
            }

            #endregion

            // The result carries rows, arlimit and the hasStype flag read from the module XML
            // setting "IsStype".
            return result;
        }

        #endregion

        #region 往来单位 - 共享往来单位列表
        /// <summary>
        /// 获取共享往来单位列表
        /// </summary>
        /// <returns></returns>
        public object GetShareList()
        {
            // Same parse-or-reject step as the other methods, reusing the per-user query type for
            // paging and filters.
            BTypeWLZByUserQueryParam queryParam = WebHelper.GetRequestParam("data").ParseFormJson<BTypeWLZByUserQueryParam>() ?? throw new ApiException(3000001, "请传入data参数信息");

            var cfg = this.GetRaldalinConfig();

            // The CommonSetting entry in the config holds ErpShareProductRules as JSON. A missing
            // entry, a null parse, or IsAllowGetAllCustomer being false all give error 5000001.
            var setting = cfg.ExtInfo.Find(x => x.KeyWord == EnumIdentification.CommonSetting.ToString());

            if (setting == null)
            {
                throw new ApiException(5000001);
            }

            var model = setting.KeyValue.ParseFormJson<ErpShareProductRules>();

            if (model == null || !model.IsAllowGetAllCustomer)
            {
                throw new ApiException(5000001);
            }

            // userNo acts as the keyword, and userName is added as an extra filter only when it is
            // non-empty.
            var param = new QueryPageParam
            {
                pageIndex = queryParam.pageIndex,
                pageSize = queryParam.pageSize,
                keyword = queryParam.userNo,
                shopId = this.shop.ID,
                cfg = cfg,
            };
            if (!queryParam.userName.IsNullOrEmpty())
            {
                param.dicWhere.Add("userName", queryParam.userName);
            }
            var result = CustomerMemberRouter.GetRaldalinCustomerRelationList(DataBaseHelper.GetDB(this.shop.ID.ToString()), param);

            // pageIndex is echoed from the request rather than taken from the result. The list is
            // null when the result has no data.
            return new
            {
                rowCount = result.rowCount,
                pageSize = result.pageSize,
                pageCount = result.pageCount,
                pageIndex = queryParam.pageIndex,
                list = result.data?.Select(n => new
                {
                    userId = n.ErpBtypeID,
                    userNo = n.ErpBtypeNo,
                    userName = n.ErpBtypeName,
                    deleted = n.Deleted,
                    address = n.Address
                })
            };
        }
        #endregion

        #region 往来单位 - 获取往来单位分类
        /// <summary>
        /// 获取往来单位分类
        /// </summary>
        /// <returns></returns>
        public object GetCategoryList()
        {
            // Parse-or-reject step; only parId is used from the parsed query.
            var queryParam = WebHelper.GetRequestParam("data").ParseFormJson<CategoryQueryParam>() ?? throw new ApiException(3000001, "请传入data参数信息");

            IDataBase dal = DataBaseHelper.GetDB(shop.ID.ToString());
            var erpCfg = SyncFactory.GetConfig(shop.ID.ToString());

            // The page is fixed at index 1 with size 200, so at most 200 children of parId come
            // back and the caller cannot page further.
            var pageParams = new QueryPageParam
            {
                pageIndex = 1,
                pageSize = 200,
                shopId = shop.ID,
            };

            // Child partner categories under parId, read through the ERP-version-specific config.
            var result = erpCfg.GetBtypeInfoPageListByParID(dal, pageParams, queryParam.parId, true);

            // A null result or null data is reported as a failure, while an empty list is returned
            // as is.
            if (result == null || result.data == null)
            {
                throw new ApiException("获取往来单位分类失败");
            }

            // Partner fields are mapped to the generic CategoryInfo shape: BtypeID to id,
            // BUserCode to code, BFullName to name.
            var list = result.data.Select(x => new CategoryInfo
            {
                id = x.BtypeID,
                parId = x.ParID,
                code = x.BUserCode,
                name = x.BFullName,
                hasChild = x.IsHasChild
            }).ToList();

            return list;
        }
        #endregion

        #region 往来单位 - 往来单位客户管理
        /// <summary>
        /// 往来单位 - 往来单位客户管理
        /// </summary>
        /// <returns></returns>
        public object GetWLZCustom()
        {
            // Unlike the other methods, a null parse here throws without a numeric error code.
            var queryParam = WebHelper.GetRequestParam("data").ParseFormJson<BTypeWLZCustomQueryParam>();
            if (null == queryParam)
            {
                throw new ApiException("请传入data参数信息");
            }

            // Any one of the four customer identifiers is enough to continue.
            if (string.IsNullOrWhiteSpace(queryParam.cusId) && string.IsNullOrWhiteSpace(queryParam.cusNo) && string.IsNullOrWhiteSpace(queryParam.erpCusId) && string.IsNullOrWhiteSpace(queryParam.erpCusNo))
            {
                throw new ApiException("请传入客户信息");
            }

            // The same 1970-to-today date defaults are applied as in the other statement queries.
            if (string.IsNullOrWhiteSpace(queryParam.startDate))
            {
                queryParam.startDate = new DateTime(1970, 1, 1).ToString("yyyy-MM-dd");
            }

            if (string.IsNullOrWhiteSpace(queryParam.endDate))
            {
                queryParam.endDate = DateTime.Now.ToString("yyyy-MM-dd");
            }

            var dal = DataBaseHelper.GetDB(this.shop.ID.ToString());

            var wlz = SyncFactory.GetWLZ(this.shop.ID.ToString());

            var cfg = this.GetRaldalinConfig();

            var result = wlz.GetWLZCustom(dal, cfg, queryParam);

            // A null result covers both an unknown partner and a partner with no mapping, and both
            // give the same message.
            if (null == result)
            {
                throw new ApiException("往来单位不存在，或未在全程通创建对应关系");
            }

            return result;

        }

        /// <summary>
        /// 往来单位 - 获取往来单位用户关系列表
        /// </summary>
        /// <returns></returns>
        public object GetRALDALINCutomerRelation()
        {
            // Parse-or-reject step for a paged query over customer relations.
            var queryParam = WebHelper.GetRequestParam("data").ParseFormJson<BTypeWLZByUserQueryParam>() ?? throw new ApiException(3000001, "请传入data参数信息");

            var cfg = this.GetRaldalinConfig();
            QueryPageParam param = new QueryPageParam
            {
                pageIndex = queryParam.pageIndex,
                pageSize = queryParam.pageSize,
                keyword = queryParam.userNo,
                shopId = this.shop.ID,
                cfg = cfg,
            };
            if (!queryParam.userName.IsNullOrEmpty())
            {
                param.dicWhere.Add("userName", queryParam.userName);
            }
            // userNo is both the keyword and a userCode filter, so it narrows the search in two
            // ways.
            if (!queryParam.userNo.IsNullOrEmpty())
            {
                param.dicWhere.Add("userCode", queryParam.userNo);
            }
            // Only relation records are read here, with no extra ERP partner details.
            var result = CustomerMemberRouter.GetRaldalinCustomerListOnly(DataBaseHelper.GetDB(shop.ID.ToString()), param);

            // Each item pairs the ERP partner (userId, userNo, userName) with the shop store it
            // maps to (cusId, cusName, cusNo), plus the relation's own id.
            return new
            {
                rowCount = result.rowCount,
                pageSize = result.pageSize,
                pageCount = result.pageCount,
                pageIndex = queryParam.pageIndex,
                list = result.data?.Select(n => new
                {
                    id = n.ID,
                    userId = n.ErpBtypeID,
                    userNo = n.ErpBtypeNo,
                    userName = n.ErpBtypeName,
                    cusId = n.EcShopStoreID,
                    cusName = n.EcShopStoreName,
                    cusNo = n.EcShopStoreNo,
                })
            };
        }

        /// <summary>
        /// 往来单位 - 设置往来单位客户映射关系 
        /// </summary>
        /// <returns></returns>
        public object SetRALDALINCutomerRelation()
        {
            // The body must be a JSON array of relations, and a null or empty array is rejected.
            var queryParam = WebHelper.GetRequestParam("data").ParseFormJson<List<RaldalinCustomerRelations>>();
            if (queryParam == null || !queryParam.Any())
            {
                throw new ApiException(3000001, "请传入data参数信息");
            }


            var cfg = this.GetRaldalinConfig();

            var dal = DataBaseHelper.GetDB(this.shop.ID.ToString());
            // A new data-access object is created on each call, and its return value goes straight
            // back to the caller.
            var raldalinDal = new RaldalinDal();
            // The shop ID comes from the Raldalin config rather than from this.shop, so the
            // relations are stored under cfg.shopID.
            return raldalinDal.AddCustomerRelations(dal, cfg.shopID, queryParam);
        }

        /// <summary>
        /// 往来单位 - 解除往来单位客户映射关系 
        /// </summary>
        /// <returns></returns>
        public object RemoveRALDALINCutomerRelation()
        {
            // Same input rule as SetRALDALINCutomerRelation: a non-empty JSON array of relations.
            var queryParam = WebHelper.GetRequestParam("data").ParseFormJson<List<RaldalinCustomerRelations>>();
            if (queryParam == null || !queryParam.Any())
            {
                throw new ApiException(3000001, "请传入data参数信息");
            }

            var cfg = this.GetRaldalinConfig();
            var dal = DataBaseHelper.GetDB(this.shop.ID.ToString());
            var raldalinDal = new RaldalinDal();
            // Relations are removed under cfg.shopID, the same key the set method writes under, so
            // removal finds what was stored.
            return raldalinDal.RemoveCustomerRelations(dal, cfg.shopID, queryParam);
        }

        #endregion

        #region 往来单位 - 获取地区足迹分类

        /// <summary>
        /// 获取地区足迹分类
        /// </summary>
        /// <returns></returns>
        public object GetAreaList()
        {
            // Parse-or-reject step; only parId is read.
            var queryParam = WebHelper.GetRequestParam("data").ParseFormJson<CategoryQueryParam>() ?? throw new ApiException(3000001, "请传入data参数信息");

            IDataBase dal = DataBaseHelper.GetDB(shop.ID.ToString());
            var erpCfg = SyncFactory.GetConfig(shop.ID.ToString());

            var pageParams = new QueryPageParam
            {
                pageIndex = 1,
                pageSize = 200,
                shopId = shop.ID,
            };

            // Same fixed first page of 200 as GetCategoryList, here for area children of parId.
            var result = erpCfg.GetAreaList(dal, pageParams, queryParam.parId);

            if (result == null || result.data == null)
            {
                throw new ApiException("获取地区分类失败");
            }
            // Area rows carry partner-style field names and are mapped into the same CategoryInfo
            // shape, so clients read categories and areas alike.
            var list = result.data.Select(x => new CategoryInfo
            {
                id = x.BtypeID,
                parId = x.ParID,
                code = x.BUserCode,
                name = x.BFullName,
                hasChild = x.IsHasChild
            }).ToList();

            return list;
        }
        #endregion

    }
}
