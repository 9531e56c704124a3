/*
 * Extracts sales and purchase bills for this ERP through stored procedures in raldalin_sys_data.
 * GetSalesWarehousingReceiptList runs once for each bill type in _mutitleOrderType and pages
 * through GetBillList until the reported page count is reached, then returns all rows as one
 * result. GetBillList calls an index procedure, or its _redo variant, for one page of headers and
 * then a detail procedure for those headers' lines. It keeps only headers whose type is a mapper
 * key and that have at least one line. The two methods share _erpDbName and pageParam.pageIndex.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RALDALIN.Client.Business.Sync.ERP.Version.MiddleETL.Base;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.Enum;
using RALDALIN.Client.Model.QueryParam;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Business.Sync.ERP.Version.MiddleETL.JSMRJ;
using System.Threading;


namespace RALDALIN.Client.Business.Sync.ERP.Version.MiddleETL.HBRJ
{
    public class ExtractOrder : Base.ExtractOrder
    {
        /// <summary>
        /// 与erp的单据类型(电商单据类型映射表)
        /// 注:以erp的单据类型类型为准
        /// </summary>
        protected override Dictionary<string, EnumUpOrderType> _dicBillTypeMapper
        {
            get
            {
                // Built anew on each read. GetBillList matches its keys against each header's
                // OrderTypeCode, and 采购单 maps to EnumUpOrderType.进货单.
                return new Dictionary<string, EnumUpOrderType>()
                {
                    { "销售单",EnumUpOrderType.销售单},  {"销售退货单",EnumUpOrderType.销售退货单},  
                    { "采购单",EnumUpOrderType.进货单},
                    { "采购退货单",EnumUpOrderType.采购退货单}
                };
            }
        }

        #region Public Methods

        /// <summary>
        /// 获取erp数据库名称
        /// </summary>
        /// <param name="shopId"></param>
        /// <returns></returns>
        protected override string GetErpDbName(int shopId)
        {
            // Looked up with the shop id as text and the key "dbname".
            // GetSalesWarehousingReceiptList stores the result in _erpDbName for GetBillList.
            return WebConfigHelper.GetappSettings(shopId.ToString(), "dbname");
        }

        /// <summary>
        /// 设置采集数据库名称
        /// </summary>
        protected override string _dbFullName
        {
            get
            {
                // Prepended to both procedure names that GetBillList calls.
                return "raldalin_sys_data..";
            }
        }

        /// <summary>
        /// erp多个单据类型号
        /// </summary>
        protected override List<string> _mutitleOrderType
        {
            get
            {
                // Each name is passed to the procedures as bsType, one bill type per paging loop.
                return new List<string>() { "送货单", "进货单" };//一个值的时候返回null或者空set
            }
        }

        /// <summary>
        /// 销售和采购入库
        /// 补偿红冲：订单通过异常重传方式重新提取之后再次进行提取，如果提取后表体金额和数量都为0的话，则判定为红冲，红冲标识为“订单状态-单据类型”
        /// </summary>
        /// <param name="db"></param>
        /// <param name="pageParam"></param>
        /// <returns></returns>
        public override PageResult<List<RaldalinExtractOrder>> GetSalesWarehousingReceiptList(IDataBase db, ExtractQueryPageParam pageParam)
        {
            // Must be set before any GetBillList call, because GetBillList adds dbName only when
            // this value is non-empty.
            _erpDbName = GetErpDbName(pageParam.shopId);
            PageResult<List<RaldalinExtractOrder>> result = new PageResult<List<RaldalinExtractOrder>>();
            var data = new List<RaldalinExtractOrder>();
            //销售单如果只有一种类型这个要为null
            if (!_mutitleOrderType.Any())
            {
                // With no types, a single unfiltered page is returned as it is, and pageIndex is
                // left unchanged.
                return GetBillList(db, pageParam, "");
            }
            _mutitleOrderType.ForEach(orderType =>
            {
                // Every type starts again at page 1, because pageParam is shared and its pageIndex
                // would otherwise carry over from the previous type.
                pageParam.pageIndex = 1;
                // The do-while fetches at least one page per type. With pageCount 3 it reads pages
                // 1, 2 and 3, and pageIndex 4 ends the loop. An empty result has pageCount 0, so
                // the loop stops after page 1.
                do
                {
                    result = GetBillList(db, pageParam, orderType);
                    if (result.data != null)
                    {
                        data.AddRange(result.data);
                    }
                    pageParam.pageIndex = pageParam.pageIndex + 1;
                    // Pauses 10 ms after each page.
                    Thread.Sleep(10);
                } while (pageParam.pageIndex <= result.pageCount);
            });
            // result still holds the last page's object, so its data is replaced with the rows
            // gathered over all types and pages.
            result.data = data;
            result.rowCount = data.Count();
            //完成当前设置页数 需要设置大于当前erp总数 (排除持续提取)
            result.pageCount = 1;
            // With pageCount 1 and pageIndex 251, pageIndex already lies past the page count, so
            // the combined set counts as one finished page.
            pageParam.pageIndex = 250 + 1;

            return result;

        }

        /// <summary>
        /// 销售和采购入库
        /// </summary>
        /// <param name="db"></param>
        /// <param name="pageParam"></param>
        /// <returns></returns>
        private PageResult<List<RaldalinExtractOrder>> GetBillList(IDataBase db, ExtractQueryPageParam pageParam, string bsType)
        {
            // Starts with pageCount 0 and rowCount 0. This empty page is what comes back when the
            // index procedure returns no rows.
            var pageResult = new PageResult<List<RaldalinExtractOrder>>() { pageSize = pageParam.pageSize, pageCount = 0, rowCount = 0 };
            string orderNo = null, beginTime = null, endTime = null;
            // A missing BeginTime or EndTime key leaves sTime or eTime null.
            pageParam.dicWhere.TryGetValue("orderNo", out orderNo);
            pageParam.dicWhere.TryGetValue("BeginTime", out beginTime);
            pageParam.dicWhere.TryGetValue("EndTime", out endTime);

            // dbName and bsType are added only when non-empty, so the procedure receives no
            // parameter rather than an empty one.
            if (!string.IsNullOrEmpty(_erpDbName))
            {
                db.AddInParam("dbName", _erpDbName);
            }
            if (!string.IsNullOrEmpty(bsType))
            {
                db.AddInParam("bsType", bsType);
            }
            db.AddInParam("shopId", pageParam.shopId);
            db.AddInParam("sTime", beginTime);
            db.AddInParam("eTime", endTime);
            db.AddInParam("pageIndex", pageParam.pageIndex);
            db.AddInParam("pageSize", pageParam.pageSize);
            // isRedo picks the _redo variant of the index procedure. The first result table holds
            // the headers and the second holds the total row count.
            var ds = db.GetDataSetByProc(pageParam.isRedo ? this._dbFullName + "RALDALIN_Extract_OrderIndexList_redo" : this._dbFullName + "RALDALIN_Extract_OrderIndexList");
            // If there is no table or no header row, the empty page built above is returned.
            if (ds == null || ds.Tables == null || ds.Tables.Count == 0 || ds.Tables[0].Rows == null || ds.Tables[0].Rows.Count == 0)
            {
                return pageResult;
            }

            //主表
            var masterList = ds.Tables[0].ToEntitiyList<RaldalinUploadExtractOrder>();
            // The distinct header ids are joined into one SQL list string for the detail
            // procedure.
            var orderNos = masterList.Select(p => p.ErpOrderId).Distinct();
            if (!string.IsNullOrEmpty(_erpDbName))
            {
                // dbName and bsType are added again for the detail procedure, along with orderNos.
                db.AddInParam("dbName", _erpDbName);
            }
            if (!string.IsNullOrEmpty(bsType))
            {
                db.AddInParam("bsType", bsType);
            }
            db.AddInParam("orderNos", orderNos.ToJoinSqlString());
            //详表
            var detailList = db.GetDataTableByProc(this._dbFullName + "RALDALIN_Extract_OrderDetailList").ToEntitiyList<RaldalinUploadExtractOrderItem>();
            var list = new List<RaldalinExtractOrder>();
            foreach (var item in masterList)
            {
                // A header is dropped if its OrderTypeCode is not a mapper key or if it has no
                // detail lines. As a result, data may hold fewer rows than rowCount.
                if (_dicBillTypeMapper.Keys.Contains(item.OrderTypeCode))
                {
                    // Lines are matched to their header by ErpOrderId, with a scan of the whole
                    // detail list for each header.
                    var bodyList = detailList.Where(p => p.ErpOrderId == item.ErpOrderId).ToList();
                    if (bodyList != null && bodyList.Any())
                    {
                        item.OrderDetail = new List<RaldalinUploadExtractOrderItem>();
                        item.OrderDetail.AddRange(bodyList);
                        // The lines and bill type info are put on item before Copy, so the copied
                        // model is built from the completed item.
                        BillExtractHelper.SetBillTypeInfo(item, _dicBillTypeMapper);
                        var extractModel = item.Copy<RaldalinExtractOrder>();
                        extractModel.ShopId = pageParam.shopId;

                        // The header's RedWord becomes the order state.
                        extractModel.OrderState = item.RedWord;
                        // The header is also kept both as JSON and as the original object.
                        extractModel.OriginalInfo = item.GetJsonByObj();
                        extractModel.UploadExtractOrder = item;
                        list.Add(extractModel);
                    }
                }
            }
            pageResult.data = list;
            // rowCount is the first cell of the second result table, or 0 if that cell is null.
            // pageCount is derived from rowCount and pageSize and ends the paging loop above.
            pageResult.rowCount = ds.Tables[1].Rows[0][0].ToInt32IfNull(0);
            pageResult.pageCount = pageHelper.getPageCount(pageResult.rowCount, pageResult.pageSize);
            return pageResult;
        }

        #endregion

    }
}
