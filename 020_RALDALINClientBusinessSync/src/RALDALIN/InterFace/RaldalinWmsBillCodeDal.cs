using System.Collections.Generic;
using System.Linq;
using System.Text;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model.QueryParam;
using System.Data;
namespace RALDALIN.Client.Business.Sync.RALDALIN.InterFace
{
    /// <summary>
    /// Data access for links between shop orders and warehouse and courier bill numbers, with their
    /// sync state and attempt count.
    /// </summary>
    public abstract class RaldalinWmsBillCodeDal
    {
        /// <summary>
        /// 表名前缀(系统库)
        /// </summary>
        protected virtual string dbName => "";

        /// <summary>
        /// 保存wms订单关系
        /// </summary>
        /// <param name="db"></param>
        /// <param name="model"></param>
        public virtual void SavWmsBillCode(IDataBase db, RaldalinWmsBillCode model)
        {
            // A record without an order number or a warehouse bill code is dropped silently rather
            // than saved or reported.
            if (model == null || model.EcOrderNo.IsNullOrEmpty() || model.WmsBillCode.IsNullOrEmpty())
            {
                return;
            }

            db.AddInParam("ShopId", model.ShopId);
            db.AddInParam("SourceShopId", model.SourceShopId);
            db.AddInParam("EcOrderNo", model.EcOrderNo);
            db.AddInParam("ErpOrderNo", model.ErpOrderNo);
            db.AddInParam("WmsBillCode", model.WmsBillCode);
            db.AddInParam("TMSBillCode", model.TMSBillCode);
            db.AddInParam("SyncType", model.SyncType);
            StringBuilder sb = new StringBuilder();
            sb.Append(@"select top 1 *
                              from {0}RaldalinWmsBillCode where ShopId=@ShopId and SourceShopId=@SourceShopId and EcOrderNo=@EcOrderNo and (ErpOrderNo=@ErpOrderNo or (ErpOrderNo is null and @ErpOrderNo is null)) and WmsBillCode=@WmsBillCode and (TMSBillCode=@TMSBillCode or (TMSBillCode is null and @TMSBillCode is null)) and SyncType=@SyncType;");
            string strSql = string.Format(sb.ToString(), dbName);
            var wmsBill = db.GetEntity<RaldalinWmsBillCode>(strSql);
            // An identical link for this shop, source shop, order, bill codes and sync type
            // already exists, so saving again is a no-op; the check and insert are not atomic, so
            // two concurrent saves can both insert.
            if (wmsBill != null && wmsBill.Id > 0)
            {
                return;
            }
            // Parameters are added again before the insert, so the lookup's parameter set is
            // evidently not kept for the next statement.
            db.AddInParam("ShopId", model.ShopId);
            db.AddInParam("SourceShopId", model.SourceShopId);
            db.AddInParam("EcOrderNo", model.EcOrderNo);
            db.AddInParam("ErpOrderNo", model.ErpOrderNo);
            db.AddInParam("ErpBillType", model.ErpBillType);
            db.AddInParam("WmsBillCode", model.WmsBillCode);
            db.AddInParam("TMSName", model.TMSName);
            db.AddInParam("TMSBillCode", model.TMSBillCode);
            db.AddInParam("IsSync", model.IsSync);
            db.AddInParam("SyncCount", model.SyncCount);
            db.AddInParam("Message", model.Message);
            db.AddInParam("UpdateTime", model.UpdateTime);
            db.AddInParam("CreateTime", model.CreateTime);
            db.AddInParam("SyncType", model.SyncType);
            // SignUrl and WmsStatus go in as empty strings, never NULL, when the model leaves them
            // unset.
            db.AddInParam("SignUrl", model.SignUrl ?? "");
            db.AddInParam("WmsStatus", model.WmsStatus ?? "");
            sb.Clear();
            sb.Append("INSERT INTO  {0}[RaldalinWmsBillCode] ([ShopId],[SourceShopId],[EcOrderNo],[ErpOrderNo],[ErpBillType],[WmsBillCode],[TMSName],[TMSBillCode],[IsSync],[SyncCount],[Message],[UpdateTime],[CreateTime],[SyncType],[SignUrl],[WmsStatus]) VALUES (@ShopId,@SourceShopId,@EcOrderNo,@ErpOrderNo,@ErpBillType,@WmsBillCode,@TMSName,@TMSBillCode,@IsSync,@SyncCount,@Message,@UpdateTime,@CreateTime,@SyncType,@SignUrl,@WmsStatus);");
            db.ExecSQL(string.Format(sb.ToString(), dbName));
        }

        /// <summary>
        ///  获取需要同步wms订单关系
        /// </summary>
        /// <param name="db"></param>
        /// <param name="shopId"></param>
        public virtual List<RaldalinWmsBillCode> GetSyncWmsBillCodes(IDataBase db, int shopId)
        {
            StringBuilder sb = new StringBuilder();
            // At most 200 unsynced rows per call, oldest id first; a row stops being picked once
            // SyncCount passes 5, so it gets six attempts in all.
            sb.Append(@"select top 200 * from {0}RaldalinWmsBillCode where ShopId=@ShopId and IsSync<1 and SyncCount<=5 order by id");
            string strSql = string.Format(sb.ToString(), dbName);
            db.AddInParam("ShopId", shopId);
            return db.GetEntityList<RaldalinWmsBillCode>(strSql);
        }

        /// <summary>
        /// 获取需要同步wms订单关系
        /// </summary>
        /// <param name="db"></param>
        /// <param name="pageParam"></param>
        /// <returns></returns>
        public virtual PageResult<List<RaldalinWmsBillCode>> GetSyncWmsBillCodes(IDataBase db, QueryPageParam pageParam)
        {
            PageResult<List<RaldalinWmsBillCode>> result = new PageResult<List<RaldalinWmsBillCode>>()
            {
                pageSize = pageParam.pageSize,
                pageCount = 0,
                rowCount = 0
            };
            db.AddInParam("shopId", pageParam.shopId);
            db.AddFilter("p.shopId=@shopId");
            string keyWord = pageParam.keyword;
            if (!keyWord.IsNullOrWhiteSpace())
            {
                db.AddInParam("orderNo", keyWord);
                // The keyword matches as a substring of the ERP order number, shop order number or
                // courier bill code.
                db.AddFilter("(p.ErpOrderNo like '%'+@orderno+'%' or p.EcOrderNo like '%'+@orderno+'%' or p.TMSBillCode like '%'+@orderno+'%')");
            }
            string Id = string.Empty;
            string SyncStatus = string.Empty;
            string SyncCount = string.Empty;
            if (pageParam.dicWhere != null && pageParam.dicWhere.Any())
            {
                pageParam.dicWhere.TryGetValue("Id", out Id);
                pageParam.dicWhere.TryGetValue("SyncStatus", out SyncStatus);
                pageParam.dicWhere.TryGetValue("SyncCount", out SyncCount);
                if (!Id.IsNullOrWhiteSpace())
                {
                    db.AddInParam("Id", Id);
                    db.AddFilter("p.Id=@Id");
                }
                // Only the literal value "Sync" narrows to unsynced rows; any other status value
                // adds no filter.
                if (SyncStatus == "Sync")
                {
                    db.AddFilter("p.IsSync<1");
                }
                // A SyncCount that is missing, non-numeric or zero adds no cap.
                if (SyncCount.ToInt32IfNull(0) > 0)
                {
                    db.AddInParam("SyncCount", SyncCount);
                    db.AddFilter("SyncCount<=@SyncCount");
                }
            }
            db.AddSelect(dbName + "RaldalinWmsBillCode p ", "p.Id");
            db.ColumnNames = "p.*";
            db.PageSize = pageParam.pageSize;
            db.SortColumnNames = "p.UpdateTime desc";
            int rowCount = 0;
            int pageCount = 0;
            var dt = db.GetResultToTable(pageParam.pageIndex, out rowCount, out pageCount);
            if (dt == null || dt.Rows.Count == 0)
            {
                // An empty page returns null, not a result with zero rows, so callers must check
                // for null.
                return null;
            }
            result.rowCount = rowCount;
            result.pageCount = pageCount;
            result.data = dt.ToEntitiyList<RaldalinWmsBillCode>();
            return result;
        }

        /// <summary>
        /// 完成WmsCode和tms订单的关系
        /// </summary>
        /// <param name="db"></param>
        /// <param name="shopId"></param>
        /// <param name="listCode"></param>
        /// <param name="dicTms"></param>
        /// <param name="isSync"></param>
        /// <param name="message"></param>
        /// <returns></returns>
        public virtual bool UpdateSyncWmsBillCodes(IDataBase db, int shopId, List<RaldalinWmsBillCode> listCode, Dictionary<string, string> dicTms, int isSync, string message = "")
        {
            // Nothing to update reports false without touching the database.
            if (listCode == null || listCode.Count == 0)
            {
                return false;
            }
            string sql = "";
            // Without courier numbers every listed row is updated in one statement; with them,
            // only rows whose shop order number has an entry get their own update, and the rest
            // are left unchanged.
            if (dicTms == null || dicTms.Count == 0)
            {
                var lstId = listCode.Select(p => p.Id).ToList();
                sql = @"update {0}RaldalinWmsBillCode set IsSync=@IsSync,SyncCount=SyncCount+1,Message=@Message,UpdateTime=GETDATE() where Id in(" + RaldalinDal.AddInParams(db, "p", lstId) + ") and ShopId=@ShopId";
                sql = string.Format(sql, dbName);
            }
            else
            {
                // The index gives each row its own courier parameter name, e.g. @TmsBillCode0 and
                // @TmsBillCode1 for two matched rows.
                int index = 0;
                foreach (var item in listCode)
                {
                    if (dicTms.ContainsKey(item.EcOrderNo))
                    {
                        db.AddInParam("TmsBillCode" + index, dicTms[item.EcOrderNo]);
                        db.AddInParam("Id" + index, item.Id);
                        sql += string.Format(@"update {0}RaldalinWmsBillCode set TmsBillCode=@TmsBillCode{1},IsSync=@IsSync,SyncCount=SyncCount+1,Message=@Message,UpdateTime=GETDATE() where Id =@Id{1} and ShopId=@ShopId;", dbName, index);
                        index++;
                    }
                }
            }

            // These shared parameters are added after the SQL is built but before it runs, and
            // every statement in the batch uses them.
            db.AddInParam("ShopId", shopId);
            db.AddInParam("IsSync", isSync);
            db.AddInParam("Message", message);
            return db.ExecSQL(sql);
        }
        /// <summary>
        /// 获取wms订单关系
        /// </summary>
        /// <param name="db"></param>
        /// <param name="shopId"></param>
        /// <param name="sourceShopId"></param>
        /// <param name="ecOrderNo"></param>
        /// <param name="erpOrderNo"></param>
        /// <returns></returns>
        public virtual List<RaldalinWmsBillCode> GetListWmsBill(IDataBase db, int shopId,int sourceShopId,List<string> ecOrderNo,List<string> erpOrderNo)
        {
            // "1=1" lets each optional filter be appended with "and"; a zero or negative id and a
            // null or empty list skip that filter, so no arguments select the whole table.
            string sql = "select * from {0}RaldalinWmsBillCode where 1=1";
            if (shopId > 0)
            {
                sql += " and ShopId=@ShopId";
                db.AddInParam("ShopId", shopId);
            }
            if (sourceShopId > 0)
            {
                sql += " and SourceShopId=@SourceShopId";
                db.AddInParam("SourceShopId", sourceShopId);
            }
            if (ecOrderNo != null && ecOrderNo.Count>0)
            {
                sql += " and EcOrderNo in (" + RaldalinDal.AddInParams(db, "EcOrderNo", ecOrderNo) + ")";
            }
            if (erpOrderNo != null && erpOrderNo.Count > 0)
            {
                sql += " and ErpOrderNo in (" + RaldalinDal.AddInParams(db, "ErpOrderNo", erpOrderNo) + ")";
            } 
            sql = string.Format(sql, dbName);
            DataTable dt = db.GetDataTable(sql);
            if (dt == null || dt.Rows.Count == 0)
            {
                // No match returns null rather than an empty list.
                return null;
            }
            return dt.ToEntitiyList<RaldalinWmsBillCode>();
        }
    }
}
