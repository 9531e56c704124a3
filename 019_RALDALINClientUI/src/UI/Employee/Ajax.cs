/*
 * Serves AJAX requests for the shop's employee pages. Each handler reads request parameters
 * through WebHelper, works against the database of the logged-in shop, and writes its result back
 * as JSON. Every query and write is scoped by LoginUser.getLoginShopId, which picks both the
 * database connection and the shop filter. Listing methods page ERP employee relations from the
 * local database and salesmen from the remote service, while relation methods set, check and clear
 * ERP-to-salesman links. The upload path reads one page of customer–salesman relations and pushes
 * them one salesman at a time through AddRALDALINEcCustomerautorize, logging each row's outcome
 * for GetSyncEcCustomerautorize to page through.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Web;
using System.Security.Cryptography;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Business.Sync.MyDBHelper;
using RALDALIN.Client.Business.Sync.ERP.Version;
using RALDALIN.Client.UI.Utils;
using RALDALIN.SDK;
using RALDALIN.Client.Model.QueryParam;
using RALDALIN.Client.Model.APIResult;
using RALDALIN.Client.Business.Sync.RALDALIN;

namespace RALDALIN.Client.UI.UI.Employee
{
    /// <summary>
    /// Ajax 的摘要说明
    /// </summary>
    public class Ajax :BaseHandler
    {
        public override void handler(HttpContext context)
        {
            String mth=WebHelper.GetRequestParam("mth");
         }
         public void GetErpEmployee()
         {
             // Filter values go straight to the data layer, even when empty. Page size is fixed at
             // 15, and pageCurrent uses 0 as the fallback given to ToInt.
             String ErpNo = WebHelper.GetRequestParam("ErpNo");
             String ErpName = WebHelper.GetRequestParam("ErpName");
             String RelationsType = WebHelper.GetRequestParam("RelationsType");
             int pageCurrent = WebHelper.GetRequestParam("pageCurrent").ToInt(0);
             int pageSize = 15;
             int pageCount;
             // The same shop ID selects both the database and the sync configuration
             // implementation, so the query runs against one shop only.
             IDataBase Db = DataBaseHelper.GetDB(LoginUser.getLoginShopId.ToString());
             IConfig dal = SyncFactory.GetConfig(LoginUser.getLoginShopId.ToString());
             RaldalinConfig config = GetRaldalinConfig();
             int ShopId = LoginUser.getLoginShopId;
             // pageCount is filled by the data layer through the out parameter and is returned
             // unchanged.
             List<RaldalinEmployeeRelations> items = dal.GetRaldalinEmployeeRelations(Db, ErpNo, ErpName, RelationsType, ShopId, pageCurrent, pageSize, out pageCount);
             // IsSearch carries the config's isSyncEmployee flag to the client together with the
             // page.
             WebHelper.ResponseWrite(new
             {
                 pageSize = pageSize,
                 pageCount = pageCount,
                 items = items,
                 IsSearch=config.isSyncEmployee
             }.GetJsonByObj(), true); 
         }

         /// <summary>
         /// Same paging flow as GetErpEmployee, but over salesman relations and without the
         /// IsSearch flag.
         /// </summary>
         public void GetErpEmployeeSale()
         {
             String ErpNo = WebHelper.GetRequestParam("ErpNo");
             String ErpName = WebHelper.GetRequestParam("ErpName");
             String RelationsType = WebHelper.GetRequestParam("RelationsType");
             int pageCurrent = WebHelper.GetRequestParam("pageCurrent").ToInt(0);
             int pageSize = 15;
             int pageCount;
             IDataBase Db = DataBaseHelper.GetDB(LoginUser.getLoginShopId.ToString());
             IConfig dal = SyncFactory.GetConfig(LoginUser.getLoginShopId.ToString());
             int ShopId = LoginUser.getLoginShopId;
             List<RaldalinEmployeeSalesManRelations> items = dal.GetRaldalinEmployeeSalesManRelations(Db, ErpNo, ErpName, RelationsType, ShopId, pageCurrent, pageSize, out pageCount);
             WebHelper.ResponseWrite(new
             {
                 pageSize = pageSize,
                 pageCount = pageCount,
                 items = items
             }.GetJsonByObj(), true);
         }

         public void GetEcShopSalesMan()
         {
             var EcEmployeeNo = WebHelper.GetRequestParam("EcEmployeeNo");
             var EcEmployeeName = WebHelper.GetRequestParam("EcEmployeeName");
             // pageCurrent stays a string and goes to the API unchanged, while pageSize is
             // converted with 10 as its default.
             var pageCurrent = WebHelper.GetRequestParam("pageCurrent");
             var pageSize = WebHelper.GetRequestParam("pageSize").ToInt32IfNull(10);
              CoreAPIResult<SalesManResult> result = GetEcshopSalesManList(EcEmployeeNo, EcEmployeeName, pageCurrent, pageSize);
              // When the API returns no result body, pageCount becomes "0" and items an empty
              // list, so the JSON keeps the same fields either way.
              WebHelper.ResponseWrite(new
              {
                  pageSize = pageSize,
                  pageCount = result.result == null ? "0" : result.result.total,
                  items = result.result==null?new List<SalesManModel>():result.result.List
              }.GetJsonByObj(), true);
         }

         /// <summary>
         /// 获取商业员列表
         /// </summary>
         /// <param name="EcEmployeeNo"></param>
         /// <param name="EcEmployeeName"></param>
         /// <param name="pageCurrent"></param>
         /// <param name="pageSize"></param>
         /// <returns></returns>
         private CoreAPIResult<SalesManResult> GetEcshopSalesManList(string EcEmployeeNo,string EcEmployeeName, string pageCurrent,int pageSize)
         {
             // Uses the login user's app secret and token, whereas the push below uses the values
             // from RaldalinConfig.
             RaldalinServiceAPI api = new RaldalinServiceAPI(LoginUser.getInfo.appsercet, LoginUser.AccessToken, LoginUser.getLoginShopId);
             // Keys are the query fields sent to GetSalesManList; empty number or name filters are
             // still sent as entries.
             Dictionary<string, string> dic = new Dictionary<string, string>();
             dic["salesmanNo"] = EcEmployeeNo;
             dic["salesmanName"] = EcEmployeeName;
             dic["page"] = pageCurrent;
             dic["pageSize"] = pageSize.ToString();
             return api.GetSalesManList(dic);
         }

         /// <summary>
         /// 设置销售人员关系
         /// </summary>
         public void SetSaleManRelations()
         {
              // Every field comes from the request except shopID, which is taken from the login so
              // the relation is stored under the current shop.
              RaldalinEmployeeSalesManRelations item = new RaldalinEmployeeSalesManRelations();
              item.ErpEtypeID = WebHelper.GetRequestParam("ErpEtypeID").ToInt(0);
              item.ErpEtypeNo = WebHelper.GetRequestParam("ErpEtypeNo");
              item.ErpEtypeName = WebHelper.GetRequestParam("ErpEtypeName");
              item.EcShopSalesManID = WebHelper.GetRequestParam("EcShopSalesManID");
              item.EcShopSalesManName = WebHelper.GetRequestParam("EcShopSalesManName");
              item.EcShopSalesManNo = WebHelper.GetRequestParam("EcShopSalesManNo");
              item.shopID = LoginUser.getLoginShopId;
              // Type is passed unchanged to RaldalinDal.SetSalesManRelations, which decides how it
              // is applied.
              string Type=WebHelper.GetRequestParam("Type");
              IDataBase Db = DataBaseHelper.GetDB(LoginUser.getLoginShopId.ToString());
              WebHelper.ResponseWrite(new
              {
                  isSuccess = new RaldalinDal().SetSalesManRelations(Db, item, Type)
              }.GetJsonByObj(), true);
         }

         /// <summary>
         /// 检查商业员是否存在销售人员对应关系表中
         /// </summary>
         public void CheckEcShopSaleManEmployee()
         {
             string EcShopEmployeeID = WebHelper.GetRequestParam("EcShopEmployeeID");
             DataRow row = CheckEcShopSaleManEmployeeID(EcShopEmployeeID);
             // The default object has the same property names, order and types as the one built
             // below. C# therefore treats both as one anonymous type, which lets the reassignment
             // compile.
             var result = new
              {
                  isExist = 0,
                  ErpEtypeName = "",
                  ErpEtypeNo = "",
                  ErpEtypeID = "",
                  EcShopSalesManID = "",
                  EcShopSalesManName = "",
                  EcShopSalesManNo = ""
              };
             // A null row is treated as "no relation": the client then gets isExist 0 and empty
             // strings.
             if (row != null)
             {
                  // Each column is converted with ToString, so a found relation returns every
                  // value as text, ErpEtypeID included.
                  result = new
                  {
                      isExist = 1, ErpEtypeName = row["ErpEtypeName"].ToString(), ErpEtypeNo = row["ErpEtypeNo"].ToString(), ErpEtypeID = row["ErpEtypeID"].ToString(),
                      EcShopSalesManID = row["EcShopSalesManID"].ToString(),
                      EcShopSalesManName = row["EcShopSalesManName"].ToString(),
                      EcShopSalesManNo = row["EcShopSalesManNo"].ToString()
                  };
             }
             WebHelper.ResponseWrite(result.GetJsonByObj(), true);
         }

         /// <summary>
         /// 检查商业员是否存在销售人员对应关系表中
         /// </summary>
         /// <param name="EcShopEmployeeID"></param>
         /// <returns></returns>
         private DataRow CheckEcShopSaleManEmployeeID(string EcShopEmployeeID)
         {
             // The lookup receives the login shop ID alongside the salesman ID, and the database
             // comes from the same shop.
             int ShopId =LoginUser.getLoginShopId;
             IDataBase db = DataBaseHelper.GetDB(LoginUser.getLoginShopId.ToString());
             return new RaldalinDal().CheckEcShopSaleManEmployee(db,EcShopEmployeeID, ShopId);
         }

         public void CloseSaleManRelations()
         {
             // The relation ID is passed as the raw request string, with the login shop ID sent
             // alongside it to ClearSaleManRelations.
             string ID = WebHelper.GetRequestParam("ID");
             IDataBase Db = DataBaseHelper.GetDB(LoginUser.getLoginShopId.ToString());
             WebHelper.ResponseWrite(new
             {
                 isSuccess=new RaldalinDal().ClearSaleManRelations(Db, ID,LoginUser.getLoginShopId)
             }.GetJsonByObj(), true);
         }

         /// <summary>
         /// 推送客商授权信息
         /// </summary>
         public void UploadCustomerSalesManRelation()
         {
             IDataBase Db = DataBaseHelper.GetDB(LoginUser.getLoginShopId.ToString());
             IConfig dal = SyncFactory.GetConfig(LoginUser.getLoginShopId.ToString());
             int ShopId = LoginUser.getLoginShopId; 
             // Only one page of relations is handled per request: pageIndex defaults to 1 and
             // pageSize to 50.
             QueryPageParam param = new QueryPageParam();
             param.cfg = GetRaldalinConfig();
             param.shopId = ShopId;
             param.pageIndex = WebHelper.GetRequestParam("pageIndex").ToInt32IfNull(1);
             param.pageSize =  WebHelper.GetRequestParam("pageSize").ToInt32IfNull(50); ;
             PageResult<List<RaldalinCustomerSalesManRelationUploadLog>> result = CustomerMemberRouter.GetErpCustomerSalesManRelations(Db, param);

             // Each distinct salesman ID in this page becomes one push. Example: 3 rows for
             // salesman A and 2 for salesman B give two pushes; if A succeeds and B fails, the
             // counts end as 3 and 2.
             List<RaldalinCustomerSalesManRelationUploadLog> list = result.data;
             //根据商业员进行分组
             var departments = from x in list
                               group x by new { x.EcShopEmployeeID } into g
                               select new { g.Key.EcShopEmployeeID };
             // Counts are per relation row, not per salesman, because each group adds its full row
             // count.
             int uploadSuccessCount = 0;
             int uploadFailCount = 0;
             foreach (var item in departments)
             {
                 //取得某个商业员的客商列表
                 List<RaldalinCustomerSalesManRelationUploadLog> items = list.FindAll(x => x.EcShopEmployeeID == item.EcShopEmployeeID);
                 // Every group key comes from list, so FindAll returns at least one row. The check
                 // also protects the items[0] read inside the push.
                 if (items != null && items.Count > 0)
                 {
                     if (AddRALDALINEcCustomerautorize(Db, items))
                     {
                         uploadSuccessCount = uploadSuccessCount + items.Count;
                     }
                     else
                     {
                         uploadFailCount = uploadFailCount + items.Count;
                     }
                 }
             }
             // count and pageCount come from the page query, not from the push results.
             write(  new
             {
                 uploadSuccessCount = uploadSuccessCount,
                 uploadFailCount = uploadFailCount,
                 count = result.rowCount,
                 pageIndex = param.pageIndex,
                 pageCount = result.pageCount
             });
         }

         /// <summary>
         /// 推送客商授权
         /// </summary>
         /// <param name="db"></param>
         /// <param name="items"></param>
         /// <returns></returns>
         public bool AddRALDALINEcCustomerautorize(IDataBase db, List<RaldalinCustomerSalesManRelationUploadLog> items)
         {
             // Starts true and is cleared only when the API reports failure; an exception bypasses
             // it and returns false.
             bool isSuccess = true;
             try
             {
                 // All store IDs in the group are joined with commas into one customerId, so
                 // stores 11 and 12 become "11,12". The first row's EcShopEmployeeID stands for
                 // the whole group because the caller grouped the rows by it.
                 var ShopId = LoginUser.getLoginShopId;
                 //客商门店ID
                 string customerId = (from o in items  select o.EcShopStoreID).ToJoinString<string>(',');
                 //商业员ID（由于商业分组中已经按相同的商业员进行分组，所以这里取第一条商业员信息）
                 var salesmanId = items[0].EcShopEmployeeID; ;
                 RaldalinConfig config = GetRaldalinConfig();
                 // The push credentials come from RaldalinConfig rather than from the login user.
                 RaldalinServiceAPI api = new RaldalinServiceAPI(config.appSecret, config.AccessToken, ShopId);
                 var data = new Dictionary<string, string>();
                 data.Add("salesmanId",salesmanId);
                 data.Add("customerId", customerId);
                 // A single call links every customer in customerId to the salesman.
                 CoreAPIResult<string> result = api.SetEcCustomerSalesMan(data);
                 // Success needs both code 0 and a result that converts to 1. For example, code 0
                 // with result "0" still counts as a failure.
                 if (result.code != 0 || result.result.ToInt32IfNull(0) != 1)
                 {
                     // 提示上推失败
                     isSuccess = false;
                 }
                 // msg is empty at the check, so it receives the error text only when the push
                 // failed; successful rows are logged with an empty message.
                 string msg = "";
                 if (!isSuccess || !string.IsNullOrEmpty(msg))
                 {
                     msg = "上传失败，错误原因：" + result.message;
                 }
                 // Every row of the group is logged with the same state ("1" on success, "0" on
                 // failure) and the same message.
                 RaldalinCustomerSalesManRelationUploadLogDal dal = new RaldalinCustomerSalesManRelationUploadLogDal();
                 //保存授权客户及日志
                foreach (var item in items)
                {
                    item.ShopId =ShopId.ToString();
                    item.State = isSuccess ? "1" : "0";
                    item.Message = msg;
                    dal.AddUploadLog(db, item);
                }
             }
             catch (Exception)
             {
                 // Any exception, whether from the API call or from writing logs, makes the caller
                 // count the whole group as failed.
                 return false;
             }
             return isSuccess;
         }

         /// <summary>
         /// 获取商客授权推送日志
         /// </summary>
         public void GetSyncEcCustomerautorize()
         {
             IDataBase Db = DataBaseHelper.GetDB(LoginUser.getLoginShopId.ToString());
             var dal = new RaldalinCustomerSalesManRelationUploadLogDal();
             int shopId = LoginUser.getLoginShopId;
             // pageIndex defaults to 0 here, whereas the upload starts at 1. The keyword goes to
             // the log query as a filter.
             int pageIndex = WebHelper.GetRequestParam("pageIndex").ToInt32IfNull(0);
             int pageSize = WebHelper.GetRequestParam("pageSize").ToInt32IfNull(15);
             string keyword = WebHelper.GetRequestParam("keyWord");
             QueryPageParam param = new QueryPageParam() { pageIndex = pageIndex, pageSize = pageSize,shopId= shopId,keyword= keyword };
             QueryListResult<RaldalinCustomerSalesManRelationUploadLog> result = dal.GetUploadLog(Db, param);
             WebHelper.ResponseWrite(new
             {
                 data = result.list,
                 count = result.count,
                 pageIndex = pageIndex
             }.GetJsonByObj(), true);
         }

        
    }
}
