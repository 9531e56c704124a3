/*
 * Stores WMS upload bills in the RaldalinUploadBill table and queries the WMS for consignors and
 * storages. The two lookup methods each open the shop's database and read the API address, app id
 * and secret from its extension config. They then call the SDK and map the reply into short view
 * models, logging and returning null on failure. The save path first finds stored rows to reuse
 * their Id, then builds one SQL batch of updates, deletes and a single multi-row insert, with all
 * parameters on the caller's db. GetList, DeleteRaldalinUploadBill and ResetSyncCount run their
 * statements against the same table on a db the caller supplies.
 */
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.SELDAZO;
using RALDALIN.Client.Model.QueryParam;
using RALDALIN.SDK;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
namespace RALDALIN.Client.Business.Sync.RALDALIN.InterFace
{
    /// <summary>
    /// 财捷lWMS接口逻辑处理类
    /// </summary>
    public abstract class RaldalinUploadBillDal
    {
        /// <summary>
        /// 获取货主列表（调用WMS接口）
        /// </summary>
        /// <param name="shopId">店铺ID</param>
        /// <returns></returns>
        public virtual List<WMSConsignorShort> GetConsignorList(int shopId)
        {
            // The database is picked by the shop id as a string. This call and the config read sit
            // outside the try below, so their failures reach the caller instead of being logged.
            IDataBase db = MyDBHelper.DataBaseHelper.GetDB(shopId.ToString());
            var config = new RALDALIN.RaldalinDal().GetRaldalinExtConfigList(db, shopId);
            // Each setting is matched by converting the row's KeyWord to the enum and comparing
            // numeric values. A null config list or a missing row leaves the value null, which the
            // checks below turn into an exception.
            var wmsApi = config?.Find(i => ((int)i.KeyWord.ToEnum<EnumIdentification>()) == (int)EnumIdentification.财捷lWMS接口API)?.KeyValue;
            var wmsAppId = config?.Find(i => ((int)i.KeyWord.ToEnum<EnumIdentification>()) == (int)EnumIdentification.财捷lWMS接口API用户ID)?.KeyValue;
            var wmsAppSecret = config?.Find(i => ((int)i.KeyWord.ToEnum<EnumIdentification>()) == (int)EnumIdentification.财捷lWMS接口API用户密钥)?.KeyValue;
            // Stays null on any failure inside the try, so callers must treat null as failure. An
            // empty data array gives an empty list instead.
            List<WMSConsignorShort> result = null;
            try
            {
                // Each empty or whitespace setting throws, and the catch below logs only that
                // message.
                if (string.IsNullOrWhiteSpace(wmsApi))
                {
                    throw new Exception("接口地址不能为空");                    
                }
                if (string.IsNullOrWhiteSpace(wmsAppId))
                {
                    throw new Exception("AppId不能为空");                    
                }
                if (string.IsNullOrWhiteSpace(wmsAppSecret))
                {
                    throw new Exception("AppSecret不能为空");                
                }
                // The SDK constructor takes the secret before the app id, unlike the order in
                // which they were read above.
                var response = new global::RALDALIN.SDK.SELDAZO.CJLWMSSDK(wmsApi, wmsAppSecret, wmsAppId).GetConsignorList();
                // A reply without data counts as a failure, and its msg, when present, becomes the
                // logged text.
                if (response == null || response.data == null)
                {
                    throw new Exception(response?.msg ?? "获取货主列表失败");
                }
                // Only id, code and name are copied from each consignor record.
                result = response.data.Select(i => new WMSConsignorShort
                {
                    Consignor_Id = i.consignor_Id,
                    ConsignorCode = i.consignorCode,
                    ConsignorName = i.consignorName,
                }).ToList();
            }
            catch (Exception ex)
            {
                // The exception is swallowed after logging, so the method returns result as null.
                var log = LogHelper.GetLogger();
                log.Caption = "=获取货主列表失败=";
                log.Content.AppendNewLine(ex.Message);
                log.WriteLog(LogType.Error);
            }           
            return result;
        }

        /// <summary>
        /// 获取仓库列表
        /// </summary>
        /// <param name="shopId"></param>
        /// <param name="name"></param>
        /// <returns></returns>
        public virtual List<StorageViewModel> GetStorageList(int shopId, string name)
        {
            // Same config lookup as in GetConsignorList. The database and config read are outside
            // the try, so their failures propagate to the caller.
            IDataBase db = MyDBHelper.DataBaseHelper.GetDB(shopId.ToString());
            var config = new RALDALIN.RaldalinDal().GetRaldalinExtConfigList(db, shopId);
            var wmsApi = config?.Find(i => ((int)i.KeyWord.ToEnum<EnumIdentification>()) == (int)EnumIdentification.财捷lWMS接口API)?.KeyValue;
            var wmsAppId = config?.Find(i => ((int)i.KeyWord.ToEnum<EnumIdentification>()) == (int)EnumIdentification.财捷lWMS接口API用户ID)?.KeyValue;
            var wmsAppSecret = config?.Find(i => ((int)i.KeyWord.ToEnum<EnumIdentification>()) == (int)EnumIdentification.财捷lWMS接口API用户密钥)?.KeyValue;
            List<StorageViewModel> result = null;
            try
            {
                if (string.IsNullOrWhiteSpace(wmsApi))
                {
                    throw new Exception("接口地址不能为空");
                }
                if (string.IsNullOrWhiteSpace(wmsAppId))
                {
                    throw new Exception("AppId不能为空");
                }
                if (string.IsNullOrWhiteSpace(wmsAppSecret))
                {
                    throw new Exception("AppSecret不能为空");
                }
                // name is handed to the SDK's storage query unchanged, and any filtering by it
                // happens there.
                var response = new global::RALDALIN.SDK.SELDAZO.CJLWMSSDK(wmsApi, wmsAppSecret, wmsAppId).GetStorageList(name);
                if (response == null || response.data == null)
                {
                    throw new Exception(response?.msg ?? "获取仓库信息失败");
                }
                result = response.data.Select(i => new StorageViewModel
                {
                    Storage_Id = i.storage_Id,
                    StorageCode = i.storageCode,
                    StorageName = i.storageName,
                }).ToList();
            }
            catch (Exception ex)
            {
                // Logged and swallowed, so the method then returns null.
                var log = LogHelper.GetLogger();
                log.Caption = "=获取仓库信息失败=";
                log.Content.AppendNewLine(ex.Message);
                log.WriteLog(LogType.Error);
            }
            return result;
        }
        /// <summary>
        /// 保存QCT实单
        /// </summary>
        /// <param name="db">数据库操作接口</param>
        /// <param name="model">财捷WMS实单模型</param>
        public void SaveRaldalinUploadBill(IDataBase db, RaldalinUploadBillModel model)
        {
            // Wraps the single model in a one-element list so the batch overload does all the
            // work.
            SaveRaldalinUploadBill(db, new List<RaldalinUploadBillModel>() { model });
        }

        /// <summary>
        /// 保存QCT实单
        /// </summary>
        /// <param name="db">数据库操作接口</param>
        /// <param name="list">财捷WMS实单模型列表</param>
        public virtual void SaveRaldalinUploadBill(IDataBase db, List<RaldalinUploadBillModel> list)
        {
            // Null or empty input returns before any parameter is added to db.
            if (list == null || !list.Any())
                return;
            int shopId = list[0].ShopId;//每次Save的时候必定都是一个店铺的数据。
            db.AddInParam("ShopId", shopId);//先全局将shoapI加进来，我决定一次只保存一个店铺的单据。
            #region  重复性实单判断，并加载对应的主键Id。
            // One placeholder per item keeps the values bound rather than inlined. For example,
            // three items give "in (@ErpOrderId_0,@ErpOrderId_1,@ErpOrderId_2)".
            List<string> erpOrderIdList = new List<string>();
            for (int i = 0; i < list.Count; i++)
            {
                RaldalinUploadBillModel item = list[i];
                erpOrderIdList.Add($"@ErpOrderId_{i}");
                db.AddInParam($"ErpOrderId_{i}", item.ErpOrderId);
            }
            string addSql = $@"select 
                                    Id,
                                    ShopId,
                                    ErpOrderId, 
                                    OrderNo, 
                                    ThirdOrderNo, 
                                    UserCode, 
                                    UserName, 
                                    Province, 
                                    City, 
                                    District, 
                                    DetailAddress, 
                                    SaleTotal, 
                                    DiscountTotal, 
                                    Tel, 
                                    IsSync, 
                                    SyncCount, 
                                    BillType, 
                                    BillCreateTime, 
                                    UpdateTime, 
                                    CreateTime, 
                                    ReqParam, 
                                    Message, 
                                    Result
                              from RaldalinUploadBill
                              where ShopId=@ShopId and ErpOrderId in ({String.Join(",", erpOrderIdList)});";
            // Returns the stored rows of the first item's shop whose ErpOrderId is among the
            // incoming ones. Only their Id is used below.
            List<RaldalinUploadBillModel> existOrderList = db.GetEntityList<RaldalinUploadBillModel>(addSql);
            if (existOrderList != null && existOrderList.Any())
            {
                list.ForEach(i =>
                {
                    // Rows are fetched by ErpOrderId but matched to items by ShopId and OrderNo,
                    // so an item gets an Id only if a fetched row also has the same OrderNo. The
                    // matched item in the caller's list is changed in place.
                    var f = existOrderList.Find(j => i.ShopId == j.ShopId && j.OrderNo == i.OrderNo);
                    if (f != null)
                    {
                        i.Id = f.Id;
                    }
                });
            }
            #endregion
            // sb collects update and delete statements in item order. strValue collects one VALUES
            // tuple per new item for a single INSERT appended at the end.
            var sb = new StringBuilder();
            List<string> strValue = new List<string>();//存放批量操作数据的集合。
            for (int i = 0; i < list.Count; i++)
            {
                RaldalinUploadBillModel item = list[i];
                // Each item's values are bound under names suffixed with its index, so all items
                // share one parameter set on db without clashing.
                db.AddInParam($"ShopId_{i}", item.ShopId);
                db.AddInParam($"ErpOrderId_{i}", item.ErpOrderId);
                db.AddInParam($"OrderNo_{i}", item.OrderNo);
                db.AddInParam($"ThirdOrderNo_{i}", item.ThirdOrderNo);
                db.AddInParam($"UserCode_{i}", item.UserCode);
                db.AddInParam($"UserName_{i}", item.UserName);
                db.AddInParam($"Province_{i}", item.Province);
                db.AddInParam($"City_{i}", item.City);
                db.AddInParam($"District_{i}", item.District);
                db.AddInParam($"DetailAddress_{i}", item.DetailAddress);
                db.AddInParam($"SaleTotal_{i}", item.SaleTotal);
                db.AddInParam($"DiscountTotal_{i}", item.DiscountTotal);
                db.AddInParam($"Tel_{i}", item.Tel);
                db.AddInParam($"IsSync_{i}", item.IsSync);
                // New rows start at SyncCount 1. The update statement does not use this parameter
                // and increments the stored count instead.
                db.AddInParam($"SyncCount_{i}", 1);
                db.AddInParam($"BillType_{i}", item.BillType);
                // BillDetail is stored as JSON text, and GetList turns it back into a detail list
                // through ColumnToOjbect.
                db.AddInParam($"BillDetail_{i}", item.BillDetail.GetJsonByObj());
                db.AddInParam($"BillCreateTime_{i}", item.BillCreateTime);
                db.AddInParam($"ReqParam_{i}", item.ReqParam);
                db.AddInParam($"Message_{i}", item.Message);
                db.AddInParam($"Result_{i}", item.Result);
                // An Id above zero selects the update path, whether the lookup found it or the
                // caller set it. Zero or less means delete-then-insert.
                if (item.Id > 0)
                {
                    // Updates key on Id alone and leave ShopId, ErpOrderId and CreateTime
                    // untouched. They add one to SyncCount and set UpdateTime to the database
                    // server's time.
                    sb.Append($@"UPDATE RaldalinUploadBill SET  
                                                            OrderNo=@OrderNo_{i}, 
                                                            ThirdOrderNo=@ThirdOrderNo_{i}, 
                                                            UserCode=@UserCode_{i}, 
                                                            UserName=@UserName_{i}, 
                                                            Province=@Province_{i}, 
                                                            City=@City_{i}, 
                                                            District=@District_{i}, 
                                                            DetailAddress=@DetailAddress_{i}, 
                                                            SaleTotal=@SaleTotal_{i}, 
                                                            DiscountTotal=@DiscountTotal_{i}, 
                                                            Tel=@Tel_{i}, 
                                                            IsSync=@IsSync_{i}, 
                                                            SyncCount=SyncCount+1, 
                                                            BillType=@BillType_{i}, 
                                                            BillDetail=@BillDetail_{i}, 
                                                            BillCreateTime=@BillCreateTime_{i}, 
                                                            UpdateTime=GETDATE(), 
                                                            ReqParam=@ReqParam_{i}, 
                                                            Message=@Message_{i}, 
                                                            Result=@Result_{i}
                                                where Id=@Id_{i};");
                    db.AddInParam($"Id_{i}", item.Id);
                }
                else
                {
                    // Before the insert, any stored row with the same shop and OrderNo is deleted,
                    // so the new row replaces it rather than sitting beside it.
                    sb.Append($"DELETE FROM RaldalinUploadBill WHERE ShopId=@ShopId_{i} and OrderNo=@OrderNo_{i};");
                    strValue.Add($@"(
                                    @ShopId_{i},
                                    @ErpOrderId_{i},
                                    @OrderNo_{i},
                                    @ThirdOrderNo_{i},
                                    @UserCode_{i}, 
                                    @UserName_{i}, 
                                    @Province_{i}, 
                                    @City_{i}, 
                                    @District_{i}, 
                                    @DetailAddress_{i}, 
                                    @SaleTotal_{i}, 
                                    @DiscountTotal_{i}, 
                                    @Tel_{i}, 
                                    @IsSync_{i}, 
                                    @SyncCount_{i}, 
                                    @BillType_{i}, 
                                    @BillDetail_{i}, 
                                    @BillCreateTime_{i}, 
                                    GETDATE(), 
                                    GETDATE(), 
                                    @ReqParam_{i}, 
                                    @Message_{i}, 
                                    @Result_{i}
                                    )");
                }
            }

            // The INSERT is appended after every DELETE, so the deletes in the same batch do not
            // remove the new rows. Example: three items where only item 1 has an Id give DELETE 0,
            // UPDATE 1, DELETE 2, then one INSERT with the tuples of items 0 and 2.
            if (strValue.Any())
            {
                sb.Append($@"
                            INSERT INTO RaldalinUploadBill (
                                                            ShopId,
                                                            ErpOrderId, 
                                                            OrderNo, 
                                                            ThirdOrderNo, 
                                                            UserCode, 
                                                            UserName, 
                                                            Province, 
                                                            City, 
                                                            District, 
                                                            DetailAddress, 
                                                            SaleTotal, 
                                                            DiscountTotal, 
                                                            Tel, 
                                                            IsSync, 
                                                            SyncCount, 
                                                            BillType, 
                                                            BillDetail, 
                                                            BillCreateTime, 
                                                            UpdateTime, 
                                                            CreateTime, 
                                                            ReqParam, 
                                                            Message, 
                                                            Result
                                                            ) VALUES 
                                                    {string.Join(",", strValue)}");
            }
            // All statements run in one ExecSQL call on the caller's db, using every parameter
            // added above.
            if (sb.Length > 0)
            {
                db.ExecSQL(sb.ToString());
            }
        }

        /// <summary>
        /// 获取财捷lWMS实单表数据
        /// </summary>
        /// <param name="db">数据库操作接口</param>
        /// <param name="shopId">店铺Id</param>
        /// <param name="param">分页查询参数</param>
        /// <returns></returns>
        public virtual PageResult<List<RaldalinUploadBillModel>> GetList(IDataBase db, int shopId, QueryPageParam param)
        {
            // pageSize is echoed from the request, while data, pageCount and rowCount are filled
            // after the query.
            PageResult<List<RaldalinUploadBillModel>> result = new PageResult<List<RaldalinUploadBillModel>>() { pageSize = param.pageSize };
            // The table is aliased as a, and the filters below refer to that alias.
            db.AddSelect("RaldalinUploadBill a", "a.Id");
            // ReqParam and Result are not in the selected columns, so they are not filled from the
            // table.
            db.ColumnNames = @"ID,shopId,ErpOrderId,OrderNo,ThirdOrderNo,UserCode,UserName,
                            Province,City,District,DetailAddress,SaleTotal,DiscountTotal,Tel,
                            isSync,SyncCount,BillType,BillDetail,BillCreateTime,UpdateTime,CreateTime,Message";
            if (param.dicWhere != null)
            {
                if (param.dicWhere.ContainsKey("IsSync"))
                {
                    // IsSync is converted to an integer and written into the filter text, as is
                    // the BillType value below. Only OrderNo is bound as a parameter.
                    int isSync = param.dicWhere["IsSync"].ToInt32IfNull();
                    db.AddFilter(string.Format(" a.IsSync={0} ", isSync));
                }
                if (param.dicWhere.ContainsKey("BillType"))
                {
                    // The BillType text is parsed into the enum and filtered by its numeric value.
                    var billType = param.dicWhere["BillType"].ToEnum<RaldalinUploadBillType>();
                    db.AddFilter(string.Format(" a.BillType={0} ", (int)billType));
                }
                if (param.dicWhere.ContainsKey("OrderNo"))
                {
                    db.AddFilter(" a.OrderNo=@OrderNo ");
                    db.AddInParam("OrderNo", param.dicWhere["OrderNo"]);
                }
            }
            // The shop filter is added whatever dicWhere holds, so results are limited to shopId.
            db.AddFilter(string.Format("a.shopId={0}",shopId));
            int pageIndex = 0;
            int pageCount = 0;
            db.PageSize = param.pageSize;
            // Both out values are written by the paging call. ColumnToOjbect is passed as the
            // per-column converter when rows become models.
            List<RaldalinUploadBillModel> list = db.GetResultToTable(param.pageIndex, out pageIndex, out pageCount).ToEntitiyList<RaldalinUploadBillModel>(ColumnToOjbect);
            result.data = list;
            result.pageCount = pageCount;
            // The out value held in pageIndex is what is returned as the row count.
            result.rowCount = pageIndex;
            return result;
        }

        /// <summary>
        /// Converter for GetList. For the BillDetail column it parses the stored JSON, as written
        /// by GetJsonByObj in SaveRaldalinUploadBill, back into a detail list. For any other column
        /// it returns null.
        /// </summary>
        private List<RaldalinUploadBillDetail> ColumnToOjbect(string fileName, string json)
        {
            if (fileName != "BillDetail")
                return null;
            return json.ParseFormJson<List<RaldalinUploadBillDetail>>();
        }

        /// <summary>
        /// 清空店铺下所有的QCT实单
        /// </summary>
        /// <param name="db">数据库操作接口</param>
        /// <param name="shopId">店铺</param> 
        public virtual void DeleteRaldalinUploadBill(IDataBase db, int shopId)
        {
            // Removes every bill of the shop in one statement, whatever its type or sync state.
            // shopId is an int, so it is written into the SQL text directly.
            string dSql = $"delete from RaldalinUploadBill where ShopId={shopId};";
            db.ExecSQL(dSql);
        }

        /// <summary>
        /// 重置同步次数
        /// </summary>
        /// <param name="db">数据库操作接口</param>
        /// <param name="shopId">店铺</param>
        /// <param name="id">财捷wms实单Id</param>
        /// <param name="billType">单据类型</param>
        public virtual void ResetSyncCount(IDataBase db, int shopId, int? id, RaldalinUploadBillType billType)
        {
            string sql;
            // When an id is given, only that row is reset, and shopId and billType are not used.
            if (id.HasValue)
            {
                sql = $"update RaldalinUploadBill set SyncCount=0 where Id={id.Value};";
            }
            else
            {
                // Without an id, every row of the shop with IsSync -1 and the given bill type gets
                // SyncCount 0. Rows with other IsSync values keep their count.
                sql = $"update RaldalinUploadBill set SyncCount=0 where ShopId={shopId} and IsSync={-1} and BillType={(int)billType};";
            }
            db.ExecSQL(sql);
        }
    }
}
