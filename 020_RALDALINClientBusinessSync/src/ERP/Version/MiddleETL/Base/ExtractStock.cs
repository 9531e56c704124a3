/*
 * Reads sellable stock rows and warehouses from the ERP for one shop, plus the list of stocks to
 * delete. Stock comes from a stored procedure that returns one page of rows and a total. Date
 * fields before a cutoff are blanked, and each row is wrapped as a RaldalinExtractStock with its
 * original JSON. Warehouses are paged through IDataBase over SQL supplied by a subclass. The
 * keyword filter from shop settings is read once per instance and shared by all three queries.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Model;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using Models = RALDALIN.Client.Model.LANMENEX;
using RALDALIN.Client.Infrastructure.Extends;
using RALDALIN.Client.Model.QueryParam;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Business.Sync.RALDALIN;

namespace RALDALIN.Client.Business.Sync.ERP.Version.MiddleETL.Base
{
    public class ExtractStock : IExtractStock
    {
        /// <summary>
        /// Procedure prefix. It is empty in the base, so the procedure names are used bare.
        /// </summary>
        protected virtual string _dbFullName { get; private set; } = "";
        /// <summary>
        /// A null value means not yet read. After the first read it stays set, possibly to "", for
        /// the life of the instance.
        /// </summary>
        private string _querySpecialKeyWords = null;

        #region 固定方式实现
        protected virtual string GetQuerySpecialKeyWords(string shopId)
        {
            if (_querySpecialKeyWords != null)
                return _querySpecialKeyWords;

            string str = WebConfigHelper.GetShopAppSettings(shopId, "querySpecialKeyWords");
            _querySpecialKeyWords = "";
            if (str == "")
                return _querySpecialKeyWords;

            // The comma-separated setting is joined by ToJoinSqlString into the value sent as the
            // keywords parameter.
            _querySpecialKeyWords = str.Split(',').ToJoinSqlString();
            return _querySpecialKeyWords;
        }
        #endregion

        /// <summary>
        /// erp数据库名称
        /// </summary>
        /// <param name="shopId"></param>
        /// <returns></returns>
        private string _erpDbName { get; set; }
        protected virtual string GetErpDbName(int shopId)
        {
            // The base returns an empty name, so no dbName parameter is sent unless a subclass
            // overrides this.
            return "";
        }

        #region 获取可售库存
        /// <summary>
        /// Warehouse SQL wrapped as derived table A. It must expose a warehouseId column. It has no
        /// value in the base.
        /// </summary>
        protected virtual string _queryWarehouseSql { get; }

        /// <summary>
        /// Sends the page, product number and optional database name and keywords to the stock
        /// procedure. It expects exactly two tables back: the rows, and a single cell holding the
        /// total count.
        /// </summary>
        public override PageResult<List<RaldalinExtractStock>> GetExtractStockCan(IDataBase db, ExtractQueryPageParam param)
        {
            string ErpProductNo = null;
            param.dicWhere.TryGetValue("ErpProductNo", out ErpProductNo);

            _erpDbName = GetErpDbName(param.shopId);

            if (!string.IsNullOrEmpty(_erpDbName))
                db.AddInParam("dbName", _erpDbName);
            db.AddInParam("shopId", param.shopId);
            db.AddInParam("ErpProductNo", ErpProductNo);
            db.AddInParam("pageIndex", param.pageIndex);
            db.AddInParam("pageSize", param.pageSize);
            string querySpecialKeyWords = GetQuerySpecialKeyWords(param.shopId.ToString());
            if (querySpecialKeyWords != "")
                db.AddInParam("keywords", querySpecialKeyWords);
            // When isRedo is set, the _redo variant of the procedure is called.
            DataSet resultDataSet = db.GetDataSetByProc(param.isRedo ? _dbFullName + "RALDALIN_Extract_StockList_redo" : _dbFullName + "RALDALIN_Extract_StockList");

            PageResult<List<RaldalinExtractStock>> emptyResult = new PageResult<List<RaldalinExtractStock>>()
            {
                pageSize = param.pageSize,
                pageCount = 0,
                rowCount = 0
            };

            // Any other shape, for example one table or three, or a page with no rows, returns
            // rowCount 0 and pageCount 0.
            if (resultDataSet == null || resultDataSet.Tables == null || resultDataSet.Tables.Count != 2 || resultDataSet.Tables[0].Rows.Count == 0)
                return emptyResult;

            List<RaldalinExtractStock> items = new List<RaldalinExtractStock>();


            List<RaldalinUploadExtractStock> uploadItems = resultDataSet.Tables[0].ToEntitiyList<RaldalinUploadExtractStock>();

            //过滤掉错误的时间数据
            var emptyDateTime = DateTime.Parse("1900-01-01");
            // OutFactoryDate and UsefulEndDate are blanked when they are at or before 1900-01-01,
            // the fallback given to ToDateTimeNullable. For example, "1900-01-01 00:00:00" becomes
            // "". These changes are made before the copy and the JSON snapshot, so both carry the
            // blank.
            foreach (var item in uploadItems)
            {
                //出厂日期
                if (item.OutFactoryDate.ToDateTimeNullable(emptyDateTime) <= emptyDateTime)
                    item.OutFactoryDate = "";

                //保质期结束时间
                if (item.UsefulEndDate.ToDateTimeNullable(emptyDateTime) <= emptyDateTime)
                    item.UsefulEndDate = "";

                var t = item.Copy<RaldalinExtractStock>();
                t.OriginalInfo = item.GetJsonByObj();
                t.ShopId = param.shopId;
                items.Add(t);
            }


            emptyResult.data = items;
            // The total comes from the first cell of the second table, and pageCount is worked out
            // from it and pageSize.
            emptyResult.rowCount = resultDataSet.Tables[1].Rows[0][0].ToInt32IfNull();
            emptyResult.pageCount = pageHelper.getPageCount(emptyResult.rowCount, emptyResult.pageSize);


            return emptyResult;
        }
        #endregion

        #region 仓库列表
        public override PageResult<List<Models.ErpWarehouseInfo>> GetWarehousePageList(IDataBase db, QueryPageParam query)
        {
            // Rows with an empty warehouseId are always excluded.
            string whereSql = " A.warehouseId<>'' ";
            string warehouseCode = query.dicWhere["warehouseCode"].ToStringIfNull("");
            // When warehouseCode is given, it is bound as a parameter and must equal warehouseId
            // exactly.
            if (!string.IsNullOrEmpty(warehouseCode))
            {
                whereSql += " and (A.warehouseId = @warehouseCode)";
                db.AddInParam("warehouseCode", warehouseCode);
            }
            db.PageSize = query.pageSize;

            string wareHouseSql = $@"
                             SELECT 
                               A.*
                              FROM (
                                   { _queryWarehouseSql}
                              ) AS A 
                              WHERE { whereSql}                            
                            ";
            // The wrapped query and warehouseId are handed to AddSelect. GetResultToTable returns
            // the page at query.pageIndex along with the total counts.
            db.AddSelect("(" + wareHouseSql + ")y", "y.warehouseId");
            int rowcount;
            int pagecount;
            DataTable resultDataTable = db.GetResultToTable(query.pageIndex, out rowcount, out pagecount);
            var result = new PageResult<List<Models.ErpWarehouseInfo>>()
            {
                data = resultDataTable.ToEntitiyList<Models.ErpWarehouseInfo>(),
                pageCount = pagecount,
                rowCount = rowcount,
                pageSize = query.pageSize
            };
            return result;
        }
        #endregion

        /// <summary>
        /// Uses the shop's FactoryQCTDB space for the procedure prefix. dbName is sent only when
        /// that space has its own RALDALIN database.
        /// </summary>
        public override List<RaldalinExtractDeleteStockInfo> GetDeleteStockInfo(IDataBase db, QueryPageParam pageParam)
        {
            

            db.AddInParam("shopId", pageParam.shopId);
            var bllDBSpace = FactoryQCTDB.GetDBSpaceName(pageParam.shopId.ToString());
            string erpDBFullName = bllDBSpace.QCTDBFullName;
            if (bllDBSpace.IsCreateRALDALINDataBase)
                db.AddInParam("dbName", bllDBSpace.ERPDBName);

            string querySpecialKeyWords = GetQuerySpecialKeyWords(pageParam.shopId.ToString());
            if (querySpecialKeyWords != "")
                db.AddInParam("keywords", querySpecialKeyWords);

            return db.GetDataTableByProc(erpDBFullName + "RALDALIN_Extract_GetDeleteStocks").ToList<RaldalinExtractDeleteStockInfo>();
        }
    }
}
