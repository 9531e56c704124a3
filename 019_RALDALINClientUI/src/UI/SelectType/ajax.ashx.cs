/*
 * Serves the select-type dialogs and settings pages with JSON built from the logged-in shop's
 * data. Each public action reads its inputs with WebHelper.GetRequestParam and opens the shop's
 * database through DataBaseHelper.GetDB. It then gets a data-access object, either from
 * SyncFactory for that shop or by constructing one directly, and writes the result with
 * WebHelper.ResponseWrite or the inherited write. The actions cover type trees browsed by parent
 * ID, customer price tracking, local product specs, the remote shop's product catalog, and
 * importing specs and spec values from the remote shop API into the local database. The class
 * holds no fields, so every action starts again from LoginUser or GetRaldalinConfig.
 */
using System.Collections.Generic;
using System.Web;
using System.Web.Script.Serialization;
using System.Linq;
using RALDALIN.Client.Business.Sync.ERP.Version;
using RALDALIN.Client.Business.Sync.MyDBHelper;
using RALDALIN.Client.Business.Sync.RALDALIN;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.APIResult;
using RALDALIN.Client.Model.Enum;
using RALDALIN.Client.Model.QueryParam;
using RALDALIN.Client.UI.API;
using RALDALIN.Client.UI.Utils;
using RALDALIN.SDK;
using SpecDal = RALDALIN.Client.Business.Sync.RALDALIN.InterFace.RaldalinProductSpecDal;


namespace RALDALIN.Client.UI.UI.SelectType
{
    /// <summary>
    /// Summary description for ajax
    /// </summary>
    public class ajax : BaseHandler
    {

        /// <summary>
        /// The override does nothing; the class's work is done by the public action methods below.
        /// </summary>
        public override void handler(HttpContext context)
        {
        }

        /// <summary>
        /// Returns Atype rows from the shop's SyncFactory DAL, queried with a config copy whose
        /// Srec depends on the ERP version reported by LoginUser.
        /// </summary>
        public void getAtype()
        {
            var dbHelper = DataBaseHelper.GetDB(LoginUser.getLoginShopId.ToString());
            var idal = SyncFactory.GetAtype(LoginUser.getLoginShopId.ToString());
            // Srec is overwritten on this clone rather than on the object GetRaldalinConfig
            // returns.
            var cfg = (RaldalinConfig)GetRaldalinConfig().Clone();

            // For A8 the caller picks the Srec through the stypeId parameter; V3 and V1 use the
            // fixed code below; for any other version the cloned Srec is left as configured.
            if (LoginUser.IsA8())
            {
                //此处要获取需要映射的门店税率
                cfg.Srec = WebHelper.GetRequestParam("stypeId");
            }
            else if (LoginUser.IsV3() || LoginUser.IsV1())
            {
                cfg.Srec = "00001"; // APP获取v3 增值税;
            }
            // Asks for page 1 at a page size of 200; no paging value is read from the request in
            // this action.
            var list = idal.GetList(dbHelper, cfg, 1, 200);
            WebHelper.ResponseWrite(list.GetJsonByObj());
        }

        /// <summary>
        /// 获取客户价格追踪列表（未选中的列表）
        /// </summary>
        public void GetUnSelectCustomerPriceTrackList()
        {
            var cfg = GetRaldalinConfig();
            var db = DataBaseHelper.GetDB(cfg.shopID.ToString());
            var dal = SyncFactory.GetPrice3(LoginUser.getLoginShopId.ToString());
            // ToInt32IfNull is given 1 and 10 as the fallbacks for page index and page size.
            int pageIndex = WebHelper.GetRequestParam("pageIndex").ToInt32IfNull(1);
            int pageSize = WebHelper.GetRequestParam("pageSize").ToInt32IfNull(10);
            string parentId = WebHelper.GetRequestParam("parentId");
            string keywrod = WebHelper.GetRequestParam("keywrod");
            // The unselected customers come from the Price3 implementation SyncFactory returns for
            // this shop's ID; parentId and keywrod are handed on exactly as received.
            var data = dal.GetUnPriceTrackBtypeList(db, cfg.shopID, pageIndex, pageSize, parentId, keywrod);
            WebHelper.ResponseWrite(data.GetJsonByObj());
        }

        /// <summary>
        /// 获取已经选中的客户价格追踪客户列表
        /// </summary>
        public void GetSelectCustomerPriceTrackListChecked()
        {
            var cfg = GetRaldalinConfig();
            var db = DataBaseHelper.GetDB(cfg.shopID.ToString());
            int pageIndex = WebHelper.GetRequestParam("pageIndex").ToInt32IfNull(1);
            int pageSize = WebHelper.GetRequestParam("pageSize").ToInt32IfNull(10);
            string parentId = WebHelper.GetRequestParam("parentId");
            string keywrod = WebHelper.GetRequestParam("keywrod");
            // The selected list is read with a directly constructed RaldalinPriceTraceDal rather
            // than through SyncFactory, with paging and keywrod passed on.
            var data = new RaldalinPriceTraceDal().GetRaldalinSyncCustomerPriceTrackList(db, cfg.shopID, pageIndex, pageSize, keywrod);
            WebHelper.ResponseWrite(data.GetJsonByObj());
        }

        /// <summary>
        /// 添加客户价格追踪
        /// </summary>
        public void AddRaldalinSyncCustomerPriceTrack()
        {
            var cfg = GetRaldalinConfig();
            var db = DataBaseHelper.GetDB(cfg.shopID.ToString());
            // pId is passed through as text to the DAL without parsing.
            string strbtypeid = WebHelper.GetRequestParam("pId");
            var result = SyncFactory.GetPrice3(LoginUser.getLoginShopId.ToString()).AddSyncCustomerPriceTrack(db, cfg.shopID, strbtypeid);
            // Wrapping in an anonymous object makes the reply a JSON object with one result
            // property holding the DAL's return value.
            WebHelper.ResponseWrite(new { result }.GetJsonByObj());
        }


        /// <summary>
        /// 删除客户价格追踪
        /// </summary>
        public void DeleteRaldalinSyncCustomerPriceTrack()
        {
            var cfg = GetRaldalinConfig();
            var db = DataBaseHelper.GetDB(cfg.shopID.ToString());
            string strbtypeid = WebHelper.GetRequestParam("pId");
            // Removal uses RaldalinPriceTraceDal, the same DAL that reads the selected list, while
            // adding goes through the SyncFactory Price3 DAL.
            var result = new RaldalinPriceTraceDal().DeleteRaldalinSyncCustomerPriceTrack(db, cfg.shopID, strbtypeid);
            WebHelper.ResponseWrite(new { result }.GetJsonByObj());
        }

        /// <summary>
        /// 获取所有的商品规格
        /// </summary>
        public void GetProductSpecList()
        {
            var cfg = GetRaldalinConfig();
            var db = DataBaseHelper.GetDB(cfg.shopID.ToString());
            int pageIndex = WebHelper.GetRequestParam("pageIndex").ToInt32IfNull(1);
            int pageSize = WebHelper.GetRequestParam("pageSize").ToInt32IfNull(10);
            // SpecDal is the using-alias for the type in the InterFace namespace; the object
            // assigned is the RaldalinProductSpecDal resolved through the imported namespaces, so
            // the calls below go through SpecDal's members.
            SpecDal dal = new RaldalinProductSpecDal();
            var result = dal.GetProductSpecList(db, cfg.shopID, pageIndex, pageSize);
            WebHelper.ResponseWrite(result.GetJsonByObj());
        }

        /// <summary>
        /// 获取某个规格中的所有值
        /// </summary>
        public void GetProductSpecValueList()
        {
            var cfg = GetRaldalinConfig();
            var db = DataBaseHelper.GetDB(cfg.shopID.ToString());
            int pageIndex = WebHelper.GetRequestParam("pageIndex").ToInt32IfNull(1);
            int pageSize = WebHelper.GetRequestParam("pageSize").ToInt32IfNull(10);
            string strSpecName = WebHelper.GetRequestParam("specName");
            string specvalue = WebHelper.GetRequestParam("specvalue");
            SpecDal dal = new RaldalinProductSpecDal();
            // specName chooses the spec; specvalue travels with the paging values to the DAL
            // unchanged.
            var result = dal.GetProductSpecValueList(db, cfg.shopID, strSpecName, specvalue, pageIndex, pageSize);
            WebHelper.ResponseWrite(result.GetJsonByObj());
        }


        public void GetMoreProductSpecValueList()
        {
            var cfg = GetRaldalinConfig();
            var db = DataBaseHelper.GetDB(cfg.shopID.ToString());
            SpecDal dal = new RaldalinProductSpecDal();
            // The comma list becomes an array, e.g. "a,b" gives ["a","b"]; Split does not trim, so
            // "a, b" gives "a" and " b".
            string[] strSpecName = WebHelper.GetRequestParam("specName").Split(',');
            // This overload takes the name array and no paging arguments.
            var result = dal.GetProductSpecValueList(db, cfg.shopID, strSpecName);
            WebHelper.ResponseWrite(result.GetJsonByObj());
        }

        /// <summary>
        /// 添加某个规格
        /// </summary>
        public void AddProductSpec()
        {
            string strSpecName = WebHelper.GetRequestParam("specName");
            var cfg = GetRaldalinConfig();
            var dbHelper = DataBaseHelper.GetDB(cfg.shopID.ToString());
            SpecDal dalspec = new RaldalinProductSpecDal();
            // Only the database helper and the name reach the DAL here; cfg.shopID is used just to
            // pick the database.
            bool result = dalspec.AddProductSpec(dbHelper, strSpecName);
            // bool.ToString makes the response body the text True or False rather than JSON.
            WebHelper.ResponseWrite(result.ToString());
        }

        /// <summary>
        /// 添加某个规格的值
        /// </summary>
        public void AddProductSpecValue()
        {
            string strSpecName = WebHelper.GetRequestParam("specName");
            string strValue = WebHelper.GetRequestParam("values");
            var cfg = GetRaldalinConfig();
            var dbHelper = DataBaseHelper.GetDB(cfg.shopID.ToString());
            SpecDal dalspec = new RaldalinProductSpecDal();
            // values is forwarded as one string, unsplit.
            bool result = dalspec.AddProductSpecValue(dbHelper, strSpecName, strValue);
            WebHelper.ResponseWrite(result.ToString());
        }

        /// <summary>
        /// 获取ec+所有的规格
        /// </summary>
        public void GetEcPlusSpec()
        {
            // The config is read straight from the database for the logged-in shop rather than
            // through GetRaldalinConfig, so the store credentials used here come from the saved row.
            IDataBase db = DataBaseHelper.GetDB(LoginUser.getLoginShopId.ToString());
            RaldalinDal dal = new RaldalinDal();
            var cfg = dal.GetRaldalinConfig(db, LoginUser.getLoginShopId.ToString());
            Dictionary<string, string> dicParam = new Dictionary<string, string>();
            dicParam.Add("page", WebHelper.GetRequestParam("page"));
            dicParam.Add("pageSize", WebHelper.GetRequestParam("pageSize"));
            // The client is built from the appSecret, AccessToken and shopID of the saved config
            // row.
            var apiClient = new RaldalinServiceAPI(cfg.appSecret, cfg.AccessToken, cfg.shopID);
            CoreAPIResult<EcPlusAPIProductSpecResult> result = apiClient.GetProductSpec(dicParam);
            // A null reply, null result, null list or empty list all throw ApiException; the
            // reply's message is used when there is one, otherwise the fixed text.
            if (result == null || result.result == null || result.result.productSpecList == null || result.result.productSpecList.Count == 0)
            {
                throw new ApiException(result?.message ?? "商城规格信息为空");
            }
            // Only the spec names are saved locally, before the response is written; the client
            // receives the API result as returned, not what was stored.
            List<string> specNameList = result.result.productSpecList.Select(spec => spec.specName).ToList();
            SpecDal dalspec = new RaldalinProductSpecDal();
            dalspec.AddProductSpecList(db, specNameList);
            WebHelper.ResponseWrite(result.GetJsonByObj());
        }

        /// <summary>
        /// 获取ec+某个规格的值数组添加到当前门店
        /// </summary>
        public void GetEcPlusSpecValue()
        {
            IDataBase db = DataBaseHelper.GetDB(LoginUser.getLoginShopId.ToString());
            RaldalinDal dal = new RaldalinDal();
            var cfg = dal.GetRaldalinConfig(db, LoginUser.getLoginShopId.ToString());
            Dictionary<string, string> dicParam = new Dictionary<string, string>();
            dicParam.Add("page", WebHelper.GetRequestParam("page"));
            dicParam.Add("pageSize", WebHelper.GetRequestParam("pageSize"));
            dicParam.Add("specName", WebHelper.GetRequestParam("specName"));
            var apiClient = new RaldalinServiceAPI(cfg.appSecret, cfg.AccessToken, cfg.shopID);
            var result = apiClient.GetEcPlusSpecValue(dicParam);
            // This check stops at specValue being null, so an empty specValue list passes, the
            // loop below runs zero times and the API result is still returned.
            if (result == null || result.result == null || result.result.productSpecValueList == null || result.result.productSpecValueList.specValue == null)
            {
                throw new ApiException(result?.message ?? "开放接口：获取所有的商品规格错误");
            }
            // Each value gets its own AddProductSpecValue call under the specName from the
            // request; a reply with two values leads to two calls with the same name.
            for (int i = 0; i < result.result.productSpecValueList.specValue.Count; i++)
            {
                string strSpecName = WebHelper.GetRequestParam("specName");
                SpecDal dalspec = new RaldalinProductSpecDal();
                dalspec.AddProductSpecValue(db, strSpecName, result.result.productSpecValueList.specValue[i]);
            }

            WebHelper.ResponseWrite(result.GetJsonByObj());
        }

        public void Btype()
        {
            var parid = WebHelper.GetRequestParam("parid");
            var onlyType = WebHelper.GetRequestParam("onlyType");
            // A missing or empty isCustomer becomes 0, which selects the router branch below.
            var isCustomer = WebHelper.GetRequestParam("isCustomer").ToInt32IfNullOrEmpty(0);
            // An empty parid falls back to 00000, the same parent ID the selection pages start
            // from.
            if (string.IsNullOrEmpty(parid))
            {
                parid = "00000";
            }
            // parm carries shop, config and paging, and repeats ParId and OnlyType as strings in
            // dicWhere; the customer branch also gets parid and a bool onlyType as separate
            // arguments.
            QueryPageParam parm = new QueryPageParam()
            {
                shopId = LoginUser.getLoginShopId,
                cfg = this.GetRaldalinConfig(),
                pageIndex = WebHelper.GetRequestParam("pageIndex").ToInt32IfNull(1),
                pageSize = WebHelper.GetRequestParam("pageSize").ToInt32IfNull(10),
                dicWhere = new Dictionary<string, string>() { { "ParId", parid }, { "OnlyType", onlyType } }
            };
            var dbHelper = DataBaseHelper.GetDB(LoginUser.getLoginShopId.ToString());
            PageResult<List<BtypeInfo>> page = null;
            // A positive isCustomer uses the config DAL's paged Btype lookup; zero goes to
            // CustomerMemberRouter.GetCustomerTypeList.
            if (isCustomer > 0)
            {
                page = SyncFactory.GetConfig(LoginUser.getLoginShopId.ToString()).GetBtypeInfoPageListByParID(dbHelper, parm, parid, onlyType.ToBool());
            }
            else
            {
                page = CustomerMemberRouter.GetCustomerTypeList(dbHelper,parm);
            }

            // write is inherited from BaseHandler and receives the PageResult as built.
            write(page);
        }

        public void Ptype()
        {
            var parid = WebHelper.GetRequestParam("parid");
            // onlyType and multiDbId are converted here and travel in QueryPtypeInfoListParam with
            // the shop ID and parent ID.
            var onlyType = WebHelper.GetRequestParam("onlyType").ToBool();
            var multiDbId = WebHelper.GetRequestParam("multiDbId").ToInt32();
            if (string.IsNullOrEmpty(parid))
            {
                parid = "00000";
            }
            var idbhelper = DataBaseHelper.GetDB(LoginUser.getLoginShopId.ToString());
            var idal = SyncFactory.GetConfig(LoginUser.getLoginShopId.ToString());
            QueryPtypeInfoListParam param = new QueryPtypeInfoListParam()
            {
                ShopId = LoginUser.getLoginShopId,
                ParId = parid,
                OnlyType = onlyType,
                MultiDbId = multiDbId
            };
            var list = idal.GetPtypeInfoListByParID(idbhelper, param);
            write(list);
        }

        public void Ktype()
        {
            var parid = WebHelper.GetRequestParam("parid");
            if (string.IsNullOrEmpty(parid))
            {
                parid = "00000";
            }
            var idbhelper = DataBaseHelper.GetDB(LoginUser.getLoginShopId.ToString());
            var idal = SyncFactory.GetConfig(LoginUser.getLoginShopId.ToString());
            var list = idal.GetKtypeInfoListByParID(idbhelper, parid);
            write(list);
        }

        public void Etype()
        {
            var parid = WebHelper.GetRequestParam("parid");
            if (string.IsNullOrEmpty(parid))
            {
                parid = "00000";
            }
            var idbhelper = DataBaseHelper.GetDB(LoginUser.getLoginShopId.ToString());
            var idal = SyncFactory.GetConfig(LoginUser.getLoginShopId.ToString());
            var erptype = LoginUser.GetErpType(LoginUser.getLoginShopId.ToString());
            // For the Hdb ERP type the parent ID from the request is replaced with -999 before the
            // employee query.
            if (LoginUser.GetErpType(LoginUser.getLoginShopId.ToString()) == EnumErpType.Hdb)
            {
                parid = "-999";
            }

            var list = idal.GetEmployeeInfoListByParID(idbhelper, parid);
            write(list);
        }

        public void Dtype()
        {
            var parid = WebHelper.GetRequestParam("parid");
            if (string.IsNullOrEmpty(parid))
            {
                parid = "00000";
            }
            var idbhelper = DataBaseHelper.GetDB(LoginUser.getLoginShopId.ToString());
            var list = SyncFactory.GetConfig(LoginUser.getLoginShopId.ToString()).GetDtypeInfoListByParID(idbhelper, parid);
            write(list);
        }

        public void Stype()
        {
            var parid = WebHelper.GetRequestParam("parid");
            if (string.IsNullOrEmpty(parid))
            {
                parid = "00000";
            }
            var idbhelper = DataBaseHelper.GetDB(LoginUser.getLoginShopId.ToString());
            var list = SyncFactory.GetConfig(LoginUser.getLoginShopId.ToString()).GetStypeInfoListByParID(idbhelper, parid);
            // When a list comes back, the first row whose Srec, as text, equals the config's Srec
            // gets IsSelect; if none matches no row is marked. Example: cfg.Srec "02" marks the
            // first row whose Srec prints as "02".
            if (list != null)
            {
                var cfg = GetRaldalinConfig();
                if (list.Find((x) => x.Srec.ToString() == cfg.Srec) != null) //根据srec，默认选中那行
                {
                    list.Find((x) => x.Srec.ToString() == cfg.Srec).IsSelect = true;
                }
            }

            write(list);
        }

        public void GetEcProductCatalog()
        {
            // Credentials come from LoginUser.getInfo here, not from the saved config row the
            // GetEcPlus actions read.
            var apiClient = new RaldalinServiceAPI(LoginUser.getInfo.appsercet, LoginUser.getInfo.AccessToken, LoginUser.getLoginShopId);
            var result = apiClient.GetEcProductCatalog();
            // A null reply, result or Content becomes an empty list, so the response is always an
            // object with a data array.
            WebHelper.ResponseWrite(new { data = result?.result?.Content ?? new List<ProductCategoryDetail>() }.GetJsonByObj());
        }
    }
}
