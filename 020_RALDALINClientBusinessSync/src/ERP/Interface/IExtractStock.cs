/*
 * Base class for one ERP's product-extraction behaviour, in which every member can be overridden
 * by a subclass. Reading extract-stock pages and warehouses throws until a subclass supplies them.
 * Saving sync results and deleting extract rows are handed to RaldalinExtractStockDal. Three
 * builders turn a list or a redo parameter into a form dictionary: the payload is serialized to
 * JSON, AES-encrypted with the config's appSecret and appKey, and paired with IsEncrypt=1.
 * GetDeleteStockInfo adds parameters to the caller's db object before it calls a stored procedure
 * whose name carries the shop's database prefix.
 */
using System;
using System.Collections.Generic;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extends;
using RALDALIN.Client.Business.Sync.RALDALIN;
using RALDALIN.Client.Model;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model.LANMENEX;
using RALDALIN.Client.Model.QueryParam;


namespace RALDALIN.Client.Business.Sync.ERP.Interface
{
    /// <summary>
    ///  商品抓取EC接口
    /// </summary>
    public abstract class IExtractStock
    {

        /// <summary>
        /// 默认执行删除 继承的不执行删除
        /// </summary>
        public virtual bool isDescExecDeleteTask { get { return false; } }
        /// <summary>
        /// 获取执行任务的页码
        /// 保持控制在40个任务之内
        /// 百度：四核cpu下的任务数最多40个
        /// </summary>
        public virtual int GetMaxPageIndex()
        {
            // Default cap on the task page index, which keeps extraction within the 40-task limit
            // noted above; a subclass overrides it to change that cap.
            return 40;
        }

        /// <summary>
        /// 获取商品提取库数据
        /// </summary>
        /// <param name="db"></param>
        /// <param name="param"></param>
        /// <returns></returns>
        public virtual PageResult<List<RaldalinExtractStock>> GetExtractStockCan(IDataBase db, ExtractQueryPageParam param)
        {
            // Throws unless a subclass overrides it, so extraction only works with an ERP
            // implementation that supplies this query.
            throw new NotImplementedException("该Erp不支持该功能");

        }

        /// <summary>
        /// 商品抓取的报错了的话  需要sync 获取到提取库商品的信息给EC
        /// 
        /// 
        /// 
        ///  NOTE:  错误信息写EC端的报错日志去
        /// </summary>
        /// <param name="list"></param>
        /// <param name="isSync"></param>
        /// <param name="message"></param>
        /// <returns></returns>
        public virtual bool AddRaldalinEcShopStock(IDataBase db, List<RaldalinExtractStock> list, int isSync, string message)
        {
            // isSync and message are passed to the data-access call unchanged; this class adds no
            // logic of its own.
            return new RaldalinExtractStockDal().AddRaldalinExtractStock(db, list, isSync, message);

        }


        /// <summary>
        /// 新增商品
        /// </summary>
        /// <param name="cfg"></param>
        /// <param name="list"></param>
        /// <returns></returns>
        public virtual Dictionary<string, string> GetAddExtractStock(RaldalinConfig cfg, List<RaldalinExtractStock> list)
        {
            // A null result, not an empty dictionary, means there is nothing to send, so callers
            // must check for null.
            if (list == null || list.Count == 0)
            {
                return null;
            }
            List<RaldalinUploadExtractStock> upLoadlist = new List<RaldalinUploadExtractStock>();
            foreach (RaldalinExtractStock item in list)
            {
                // Each row's OriginalInfo is parsed as JSON into the upload type, so what is
                // uploaded is the stored original payload and not the row's other fields.
                upLoadlist.Add(item.OriginalInfo.ParseFormJson<RaldalinUploadExtractStock>());

            }

            // The whole list becomes one JSON string, which is encrypted once with appSecret and
            // appKey; IsEncrypt=1 marks the ExtractStock value as encrypted.
            Dictionary<string, string> dic = new Dictionary<string, string>
                {
                    {"IsEncrypt", "1"},//新增是否加密
                    {
                        "ExtractStock",
                        EncryptHelper.EncryptAES(upLoadlist.GetJsonByObj(), cfg.appSecret, cfg.appKey)
                    }
                };
            return dic;
        }

        /// <summary>
        /// 获取删除商品
        /// </summary>
        /// <returns></returns>
        public virtual Dictionary<string, string> GetDelExtractStockParam(RaldalinConfig cfg, List<RaldalinExtractDeleteStockInfo> list)
        {
            if (list == null || list.Count == 0)
            {
                return null;
            }
            // Same encrypted-form layout as GetAddExtractStock, but the value goes under the
            // stocks key.
            Dictionary<string, string> dic = new Dictionary<string, string>
                {
                    {"IsEncrypt", "1"},
                    {
                        "stocks",
                        EncryptHelper.EncryptAES(list.GetJsonByObj(), cfg.appSecret, cfg.appKey)
                    }
                };
            return dic;
        }

        public virtual Dictionary<string, string> GetRemoveServiceExtratStocksParam(RaldalinConfig cfg, ErpExtractRedoParam param)
        {
            // A shopId of 0 is treated like a missing parameter and also yields null.
            if ((param == null) || (param.shopId == 0))
            {
                return null;
            }
            // The whole redo parameter object, not a list, is serialized and encrypted under
            // redoParams.
            Dictionary<string, string> dic = new Dictionary<string, string>
                {
                    {"IsEncrypt", "1"}, {
                        "redoParams",
                        EncryptHelper.EncryptAES(param.GetJsonByObj(), cfg.appSecret, cfg.appKey)
                    }
                };
            return dic;
        }

        /// <summary>
        /// 获取仓库
        /// </summary>
        /// <param name="db"></param>
        /// <param name="param"></param>
        /// <returns></returns>
        public virtual PageResult<List<ErpWarehouseInfo>> GetWarehousePageList(IDataBase db, QueryPageParam param)
        {
            throw new NotImplementedException();
        }



        /// <summary>
        /// 获取被删除
        /// </summary>
        /// <param name="pageParam"></param>
        /// <returns></returns>
        public virtual List<RaldalinExtractDeleteStockInfo> GetDeleteStockInfo(IDataBase db, QueryPageParam pageParam)
        {
            // Parameters build up on the db object that was passed in, so shopId, and possibly
            // dbName, must be added before the procedure runs.
            db.AddInParam("shopId", pageParam.shopId);
            // The shop's namespace decides two things: the prefix for the procedure name and
            // whether a dbName parameter is needed.
            ERPVersionDBNameSpace space = FactoryQCTDB.GetDBSpaceName(pageParam.shopId.ToString());
            string erpDbName = space.QCTDBFullName;
            // dbName is sent only when a separate RALDALIN database exists; otherwise the
            // procedure gets shopId alone.
            if (space.IsCreateRALDALINDataBase)
            {
                db.AddInParam("dbName", space.ERPDBName);
            }
            //指定为调用存储过程
            return db.GetDataTableByProc(erpDbName + "RALDALIN_Extract_GetDeleteStocks").ToList<RaldalinExtractDeleteStockInfo>(false);
        }

        /// <summary>
        /// 将被删除的商品从电商平台提取库中删除
        /// </summary>
        /// <param name="db"></param>
        /// <param name="shopId"></param>
        /// <param name="deleInfos"></param>
        /// <returns></returns>
        public virtual bool DeleteRaldalinExtractStockInfo(IDataBase db, int shopId, List<RaldalinExtractDeleteStockInfo> deleInfos)
        {
            // Deletion is handed entirely to the data-access class, with the same shopId and list.
            return new RaldalinExtractStockDal().DeleteRaldalinExtractStockInfo(db, shopId, deleInfos);
        }
    }

}
