/*
 * Reads and writes RaldalinProductDefDefStorageLog, a per-shop log whose rows hold store product,
 * SKU and storage fields beside ERP product and storage fields, plus a message and a state.
 * GetUploadLog pages through one shop's rows, with an optional keyword search. AddUploadLog works
 * as an upsert keyed on shop, product id and SKU id: it looks up an existing Id and hands off to
 * UpdateUploadLog when one is found, and inserts otherwise. Table names carry no prefix here, and
 * parameters are written in the @ form.
 */
using System;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using System.Data;
using System.Data.SqlTypes;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.QueryParam;

namespace RALDALIN.Client.Business.Sync.RALDALIN.InterFace
{
    //添加默认仓库关系的日志
    public abstract class RaldalinProductDefDefStorageLogDal
    {
        /// <summary>
        /// 获取默认仓库关系的日志
        /// </summary>
        /// <param name="param"></param>
        /// <returns></returns>
        public virtual QueryListResult<RaldalinProductDefDefStorageLog> GetUploadLog(IDataBase db, QueryPageParam param)
        {
            // shopId is inlined as a number, so every result is limited to one shop.
            string sql =
                $@"select *
                                FROM  RaldalinProductDefDefStorageLog q 
                                WHERE q.shopId={param.shopId}
                                ";
            if (!string.IsNullOrEmpty(param.keyword))
            {
                // One parameter with % on both sides is reused for four LIKE tests, so a keyword
                // matches any part of the SKU number, SKU name, storage number or storage name.
                db.AddInParam("keyword", "%" + param.keyword + "%");
                sql = $@"{sql} and ( q.EcShopSkuNo like @keyword  
                                or q.EcShopSkuName like @keyword 
                                or q.EcShopStorageNo like @keyword
                                or q.EcShopStorageName like @keyword
                               ) ";
            }
            db.PageSize = param.pageSize;
            // Paging runs over the filter wrapped as derived table y, with y.Id passed to
            // AddSelect and the page size set just above.
            db.AddSelect($"({sql})y", "y.Id");
            int rowCount;
            int pageCount;
            // The out arguments are passed in the order (pageCount, rowCount), which is swapped
            // compared with GetRaldalinSyncProductList. Below, count receives the first one and
            // pagecount the second.
            var dt = db.GetResultToTable(param.pageIndex, out pageCount, out rowCount);
            return new QueryListResult<RaldalinProductDefDefStorageLog>
            {
                list = dt.ToEntitiyList<RaldalinProductDefDefStorageLog>(),
                count = pageCount,
                pageindex = param.pageIndex,
                pagesize = param.pageSize,
                pagecount = rowCount
            };
        }


        /// <summary>
        /// 添加默认仓库关系的日志
        /// </summary>
        /// <param name="param"></param>
        /// <returns></returns>
        public virtual bool AddUploadLog(IDataBase db, RaldalinProductDefDefStorageLog param)
        {
            // The lookup values use Query-prefixed names, separate from the EcShopProductId and
            // EcShopSkuId parameters later added for the insert, and are turned into strings by
            // interpolation.
            db.AddInParam("QueryEcShopProductId", $"{param.EcShopProductId}");
            db.AddInParam("QueryEcShopSkuId", $"{param.EcShopSkuId}");
            var sql = $@"SELECT Id FROM RaldalinProductDefDefStorageLog q 
                                       WHERE  q.EcShopProductId=@QueryEcShopProductId AND q.EcShopSkuId=@QueryEcShopSkuId and ShopID={param.ShopID} ";
            // Only a positive Id counts as an existing row; anything else falls through to the
            // insert.
            var id = db.GetInt32(sql);
            if (id > 0)
            {
                // The found Id is written into the caller's object before the update, so the
                // caller sees it afterwards.
                param.ID = id;
                // The update replaces every stored field with the values in param, so fields left
                // empty in param overwrite the data already stored.
                return UpdateUploadLog(db, param);
            }
            // The insert lists no UpdateTime, so that column is written only by UpdateUploadLog.
            string insertSql = $@"INSERT RaldalinProductDefDefStorageLog(
                                ShopID,			  
                                EcShopProductId,  
                                EcShopSkuId,      
                                EcShopSkuNo,       
                                EcShopSkuName,     
                                EcShopStorageID,    
                                EcShopStorageNo,    
                                EcShopStorageName,  
                                ErpProductId,       
                                ErpProductNo,       
                                ErpProductName,     
                                ErpStorageID,       
                                ErpStorageNo,      
                                ErpStorageName,     
                                [Message],         
                                [State]
                             ) VALUES (
                                @ShopID,			  
                                @EcShopProductId,    
                                @EcShopSkuId,      
                                @EcShopSkuNo,       
                                @EcShopSkuName,     
                                @EcShopStorageID,    
                                @EcShopStorageNo,    
                                @EcShopStorageName,  
                                @ErpProductId,       
                                @ErpProductNo,       
                                @ErpProductName,     
                                @ErpStorageID,       
                                @ErpStorageNo,      
                                @ErpStorageName,     
                                @Message,         
                                @State
                            )
                                ";

            db.AddInParam("ShopID", param.ShopID);
            db.AddInParam("EcShopProductId", param.EcShopProductId);
            db.AddInParam("EcShopSkuId", param.EcShopSkuId);
            db.AddInParam("EcShopSkuNo", param.EcShopSkuNo);
            db.AddInParam("EcShopSkuName", param.EcShopSkuName);
            db.AddInParam("EcShopStorageID", param.EcShopStorageID);
            db.AddInParam("EcShopStorageNo", param.EcShopStorageNo);
            db.AddInParam("EcShopStorageName", param.EcShopStorageName);
            db.AddInParam("ErpProductId", param.ErpProductId);
            db.AddInParam("ErpProductNo", param.ErpProductNo);
            db.AddInParam("ErpProductName", param.ErpProductName);
            db.AddInParam("ErpStorageID", param.ErpStorageID);
            db.AddInParam("ErpStorageNo", param.ErpStorageNo);
            db.AddInParam("ErpStorageName", param.ErpStorageName);
            db.AddInParam("Message", param.Message);
            db.AddInParam("State", param.State);

            return db.ExecSQL(insertSql);
        }

        /// <summary>
        /// 更新默认仓库关系的日志
        /// </summary>
        /// <param name="param"></param>
        /// <returns></returns>
        public virtual bool UpdateUploadLog(IDataBase db, RaldalinProductDefDefStorageLog param)
        {
            // Matches on Id alone; ShopID, EcShopProductId and EcShopSkuId are rewritten from
            // param as well, so a changed key in param moves the row to that key.
            string updateSql = $@"Update RaldalinProductDefDefStorageLog set
                                ShopID=@ShopID,			  
                                EcShopProductId=@EcShopProductId,   
                                EcShopSkuId=@EcShopSkuId,      
                                EcShopSkuNo=@EcShopSkuNo,       
                                EcShopSkuName=@EcShopSkuName,     
                                EcShopStorageID=@EcShopStorageID,    
                                EcShopStorageNo=@EcShopStorageNo,    
                                EcShopStorageName=@EcShopStorageName,  
                                ErpProductId=@ErpProductId,       
                                ErpProductNo=@ErpProductNo,       
                                ErpProductName=@ErpProductName,     
                                ErpStorageID=@ErpStorageID,       
                                ErpStorageNo=@ErpStorageNo,      
                                ErpStorageName=@ErpStorageName,     
                                Message=@Message,         
                                State=@State,
                                UpdateTime=@UpdateTime 
                               where Id=@Id
                                ";
            db.AddInParam("Id", param.ID);
            db.AddInParam("ShopID", param.ShopID);
            db.AddInParam("EcShopProductId", param.EcShopProductId);
            db.AddInParam("EcShopSkuId", param.EcShopSkuId);
            db.AddInParam("EcShopSkuNo", param.EcShopSkuNo);
            db.AddInParam("EcShopSkuName", param.EcShopSkuName);
            db.AddInParam("EcShopStorageID", param.EcShopStorageID);
            db.AddInParam("EcShopStorageNo", param.EcShopStorageNo);
            db.AddInParam("EcShopStorageName", param.EcShopStorageName);
            db.AddInParam("ErpProductId", param.ErpProductId);
            db.AddInParam("ErpProductNo", param.ErpProductNo);
            db.AddInParam("ErpProductName", param.ErpProductName);
            db.AddInParam("ErpStorageID", param.ErpStorageID);
            db.AddInParam("ErpStorageNo", param.ErpStorageNo);
            db.AddInParam("ErpStorageName", param.ErpStorageName);
            db.AddInParam("Message", param.Message);
            db.AddInParam("State", param.State);
            // UpdateTime takes the application's local clock, not the database server's.
            db.AddInParam("UpdateTime", DateTime.Now);

            return db.ExecSQL(updateSql);
        }
    }
}
