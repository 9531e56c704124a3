/*
 * Pulls bill headers and lines out of the ERP through stored procedures and turns them into
 * RaldalinExtractOrder records ready for upload. GetSalesWarehousingReceiptList either fetches the
 * one page the caller asked for, or, when a subclass lists several bill types, reads every page of
 * every type and merges them into one result. Each fetch goes through GetBillList, which calls a
 * header procedure, then a detail procedure for those header ids, and joins the two. Subclasses
 * supply the database name, procedure prefix, bill-type mapper and type list by overriding the
 * virtual members, which are empty in the base. The keyword filter from shop settings is read once
 * per instance and reused by every query.
 */
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Business.Sync.RALDALIN;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extends;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.Enum;
using RALDALIN.Client.Model.QueryParam;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace RALDALIN.Client.Business.Sync.ERP.Version.MiddleETL.Base
{
    public class ExtractOrder : IExtractOrder
    {
        /// <summary>
        /// Set from GetErpDbName at the start of each GetSalesWarehousingReceiptList call and read
        /// by GetBillList. When it is empty, no dbName parameter is sent.
        /// </summary>
        protected string _erpDbName { get; set; }

        /// <summary>
        /// erp数据库名称
        /// </summary>
        /// <param name="shopId"></param>
        /// <returns></returns>
        protected virtual string GetErpDbName(int shopId)
        {
            // The base returns an empty name, so the dbName parameter is left out unless a
            // subclass overrides this.
            return "";
        }

        /// <summary>
        /// 业务单据映射关系
        /// </summary>
        protected virtual Dictionary<string, EnumUpOrderType> _dicBillTypeMapper { get; private set; } = new Dictionary<string, EnumUpOrderType>();

        /// <summary>
        /// 支持多个订单类型抓单
        /// </summary>
        protected virtual List<string> _mutitleOrderType { get; private set; } = new List<string>();

        /// <summary>
        /// Prefix put in front of every procedure name. It is empty in the base, so the procedure
        /// names are used bare.
        /// </summary>
        protected virtual string _dbFullName { get; private set; } = "";



        /// <summary>
        /// A null value means the setting has not been read yet. After the first read it stays set,
        /// possibly to "", for the life of the instance.
        /// </summary>
        private string _querySpecialKeyWords = null;
        protected virtual string GetQuerySpecialKeyWords(string shopId)
        {
            if (_querySpecialKeyWords != null)
                return _querySpecialKeyWords;

            string str = WebConfigHelper.GetShopAppSettings(shopId, "querySpecialKeyWords");
            // The cache is filled before the empty check, so an empty setting is cached as "" and
            // is not read again. Callers then skip the keywords parameter.
            _querySpecialKeyWords = "";
            if (str == "")
                return _querySpecialKeyWords;

            // The setting is a comma-separated list. ToJoinSqlString turns the parts into the
            // single string sent as the keywords parameter.
            _querySpecialKeyWords = str.Split(',').ToJoinSqlString();
            return _querySpecialKeyWords;
        }

        public override PageResult<List<RaldalinExtractOrder>> GetSalesWarehousingReceiptList(IDataBase db, ExtractQueryPageParam pageParam)
        {
            _erpDbName = GetErpDbName(pageParam.shopId);
            PageResult<List<RaldalinExtractOrder>> result = new PageResult<List<RaldalinExtractOrder>>();
            var items = new List<RaldalinExtractOrder>();
            // With no bill types configured, one page is fetched exactly as the caller asked, with
            // no bsType parameter.
            if (!_mutitleOrderType.Any())
            {
                return GetBillList(db, pageParam, "");
            }

            _mutitleOrderType.ForEach(orderType =>
            {
                // Each bill type is read from page 1. The loop stops on an empty page or once
                // pageIndex passes pageCount; for example, pageCount 3 reads pages 1, 2 and 3.
                pageParam.pageIndex = 1;
                do
                {
                    result = GetBillList(db, pageParam, orderType);
                    if (result == null || result.data == null || result.data.Count == 0)
                        break;
                    items.AddRange(result.data);
                    pageParam.pageIndex += 1;
                    // Waits 10 ms between page requests.
                    System.Threading.Thread.Sleep(10);
                } while (pageParam.pageIndex <= result.pageCount);
            });

            // All types' orders come back as a single page: rowCount is the merged count and
            // pageCount is 1.
            result.data = items;
            result.rowCount = items.Count();
            result.pageCount = 1;
            // The caller's pageParam is changed in place, so its pageIndex ends at this fixed
            // value rather than at the last page read.
            pageParam.pageIndex = 251;
            return result;
        }

        /// <summary>
        /// Runs the header procedure for one page and one bill type, then the detail procedure for
        /// the ids it returned. Headers whose type is not mapped, and headers with no lines, are
        /// dropped.
        /// </summary>
        private PageResult<List<RaldalinExtractOrder>> GetBillList(IDataBase db, ExtractQueryPageParam pageParam, string bsType)
        {
            PageResult<List<RaldalinExtractOrder>> emptyResult = new PageResult<List<RaldalinExtractOrder>>()
            {
                pageSize = pageParam.pageSize,
                pageCount = 0,
                rowCount = 0
            };
            string orderNo = null;
            string beginTime;
            string endTime;
            pageParam.dicWhere.TryGetValue("orderNo", out orderNo);
            // A missing key leaves the value at its out default, and that default is passed as the
            // time parameter.
            pageParam.dicWhere.TryGetValue("BeginTime", out beginTime);
            pageParam.dicWhere.TryGetValue("EndTime", out endTime);
            if (!string.IsNullOrEmpty(_erpDbName))
                db.AddInParam("dbName", _erpDbName);
            if (!string.IsNullOrEmpty(bsType))
                db.AddInParam("bsType", bsType);

            db.AddInParam("shopId", pageParam.shopId);
            db.AddInParam("sTime", beginTime);
            db.AddInParam("eTime", endTime);
            db.AddInParam("pageIndex", pageParam.pageIndex);
            db.AddInParam("pageSize", pageParam.pageSize);

            string querySpecialKeyWords = GetQuerySpecialKeyWords(pageParam.shopId.ToString());
            if (querySpecialKeyWords != "")
                db.AddInParam("keywords", querySpecialKeyWords);

            // When isRedo is set, the _redo variant of the header procedure is called.
            DataSet resultDataSet = db.GetDataSetByProc(pageParam.isRedo ? _dbFullName + "RALDALIN_Extract_OrderIndexList_redo" : _dbFullName + "RALDALIN_Extract_OrderIndexList");
            // An empty header result returns rowCount 0 and pageCount 0, which ends the caller's
            // paging loop.
            if (resultDataSet == null || resultDataSet.Tables == null || resultDataSet.Tables.Count == 0 || resultDataSet.Tables[0].Rows == null || resultDataSet.Tables[0].Rows.Count == 0)
                return emptyResult;
            
            List<RaldalinUploadExtractOrder> orders = resultDataSet.Tables[0].ToEntitiyList<RaldalinUploadExtractOrder>();

            // Ids are made distinct before they are joined, so the detail procedure gets each
            // header id only once.
            var ordernos = orders.Select(p => p.ErpOrderId).Distinct();
            if (!string.IsNullOrEmpty(_erpDbName))
                db.AddInParam("dbName", _erpDbName);
            if (!string.IsNullOrEmpty(bsType))
                db.AddInParam("bsType", bsType);
            db.AddInParam("orderNos", ordernos.ToJoinSqlString());

            if (querySpecialKeyWords != "")
                db.AddInParam("keywords", querySpecialKeyWords);
            DataTable orderDetails = db.GetDataTableByProc(_dbFullName + "RALDALIN_Extract_OrderDetailList");
            // If no lines come back, the whole page is returned empty even though headers existed.
            if (orderDetails == null || orderDetails.Rows.Count==0)
                return emptyResult;

            List<RaldalinUploadExtractOrderItem> orderItems = orderDetails.ToEntitiyList<RaldalinUploadExtractOrderItem>();
            List<RaldalinExtractOrder> resultOrders = new List<RaldalinExtractOrder>();
            foreach (var item in orders)
            {
                // With the base's empty mapper, every header is skipped here.
                if (!_dicBillTypeMapper.Keys.Contains(item.OrderTypeCode))
                    continue;
                var detail = orderItems.Where(p => p.ErpOrderId == item.ErpOrderId).ToList();
                if (detail == null || detail.Any() == false)
                    continue;

                item.OrderDetail = new List<RaldalinUploadExtractOrderItem>();
                item.OrderDetail.AddRange(detail);
                // Type info is applied only after the lines are attached to the header.
                BillExtractHelper.SetBillTypeInfo(item, _dicBillTypeMapper);
                var t = item.Copy<RaldalinExtractOrder>();
                t.ShopId = pageParam.shopId;
                t.OrderState = item.RedWord;
                // The JSON snapshot is taken from the upload item with its OrderDetail already
                // filled.
                t.OriginalInfo = item.GetJsonByObj();
                t.UploadExtractOrder = item;
                resultOrders.Add(t);

            }


            emptyResult.data = resultOrders;
            // Needs the header procedure to return a second table holding the total. That total is
            // counted before the mapper and detail filters, so data can hold fewer rows than
            // rowCount implies.
            emptyResult.rowCount = resultDataSet.Tables[1].Rows[0][0].ToInt32IfNull();
            emptyResult.pageCount = pageHelper.getPageCount(emptyResult.rowCount, emptyResult.pageSize);
            return emptyResult;
        }

        /// <summary>
        /// Works out the target database from the shop's FactoryQCTDB space rather than from
        /// _dbFullName, and reads the lower-case beginTime and endTime keys.
        /// </summary>
        public override List<RaldalinExtractDeleteOrderInfo> GetDeleteOrderInfo(IDataBase db, QueryPageParam pageParam)
        {
            string beginTime, endTime;
            pageParam.dicWhere.TryGetValue("beginTime", out beginTime);
            pageParam.dicWhere.TryGetValue("endTime", out endTime);

            db.AddInParam("shopId", pageParam.shopId);
            db.AddInParam("beginTime", beginTime);
            db.AddInParam("endTime", endTime);

            var bllDBSpace = FactoryQCTDB.GetDBSpaceName(pageParam.shopId.ToString());

            string erpDBFullName = bllDBSpace.QCTDBFullName;
            // dbName is sent only when the space has its own RALDALIN database.
            if (bllDBSpace.IsCreateRALDALINDataBase)
                db.AddInParam("dbName", bllDBSpace.ERPDBName);

            string querySpecialKeyWords = GetQuerySpecialKeyWords(pageParam.shopId.ToString());
            if (querySpecialKeyWords != "")
                db.AddInParam("keywords", querySpecialKeyWords);

            return db.GetDataTableByProc(erpDBFullName + "RALDALIN_Extract_GetDeleteErpOrders").ToList<RaldalinExtractDeleteOrderInfo>();
        }
    }
}
