/*
 * Serves the inbound-bill upload endpoints for the current shop: summary counts, a paged bill list
 * filtered by upload status, a manual reload and resync, a check of whether bills were changed,
 * and a re-push. Every method starts from the inherited shop member and opens that shop's database
 * through DataBaseHelper, keyed by the shop ID as a string. The list and summary methods load the
 * shop's RaldalinConfig and narrow its UpOrderBillConfig to entries in use with OrderType 1 before
 * querying. Request input arrives as JSON in the "data" and "filterCriteria" request parameters,
 * and bad input raises ApiException. The actual reading and pushing is done by the IUpInOrder from
 * SyncFactory and by RaldalinUpInOrderDal.
 */
using RALDALIN.Client.Business.Sync;
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Business.Sync.ERP.Version;
using RALDALIN.Client.Business.Sync.MyDBHelper;
using RALDALIN.Client.Business.Sync.RALDALIN;
using RALDALIN.Client.Business.Sync.WinServiceWork.SyncHelper;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.APIParam;
using RALDALIN.Client.Model.Enum;
using RALDALIN.Client.Model.LANMENEX;
using RALDALIN.Client.Model.QueryParam;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace RALDALIN.Client.UI.API
{
    /// <summary>
    /// Relies on APIBase for the shop and pageHelper members used throughout, and returns anonymous
    /// objects that are serialized as the API response.
    /// </summary>
    public class UploadInBill : APIBase
    {
        #region 总览信息
        /// <summary>
        /// 获取入库单总览信息
        /// </summary>
        /// <returns></returns>
        public object GetOverviewInfo()
        {
            int shopId = shop.ID;
            IDataBase db = DataBaseHelper.GetDB(shopId.ToString());
            IUpInOrder upInOrder = SyncFactory.GetUpInOrder(shopId.ToString());

            // The table is expected to hold IsSync and SyncCount columns, one row per sync state,
            // and is read below with DataTable filter expressions.
            DataTable dtCount = upInOrder.GetOverviewInfo(db, shopId);
            int noSyncCount = 0;
            int syncSuccessCount = 0;
            int upTodayCount = 0;

            if (dtCount != null && dtCount.Rows.Count > 0)
            {

                #region 统计信息
                // A negative IsSync marks bills not yet synced, and only the first such row is
                // read.
                DataRow dr = dtCount.Select("IsSync<0").FirstOrDefault();
                if (dr != null)
                {
                    noSyncCount = dr["SyncCount"].ToInt32IfNull(0);
                }
                // Sums every row with IsSync zero or above. For example, rows (IsSync -1, 4), (0,
                // 2) and (1, 5) give noSyncCount 4 and syncSuccessCount 7.
                syncSuccessCount = dtCount.Compute("sum(SyncCount)", "IsSync>=0").ToInt32IfNull(0);
                #endregion
            }
            string dbName = WebConfigHelper.GetappSettings(shopId.ToString(), "dbname");
            RaldalinDal raldalinDal = new RaldalinDal();
            RaldalinConfig raldalinConfig = raldalinDal.GetRaldalinConfig(db, shopId.ToString());
            // Keeps only bill configs that are switched on and have OrderType 1. The
            // null-conditional operators turn a missing list into null, which the next check
            // treats like an empty one.
            List<RaldalinUpOrderBillConfig> upBillconfig = raldalinConfig.UpOrderBillConfig?.Where(p => p.OrderUsing && p.OrderType == 1)?.ToList();
            if (upBillconfig == null || upBillconfig.Count == 0)
            {
                // With no usable config, the pending query is skipped and upTodayCount is returned
                // as 0.
                return new
                {
                    shopId = shopId,
                    shopName = shop.EcshopName,
                    noSyncCount = noSyncCount,
                    syncSuccessCount = syncSuccessCount,
                    upTodayCount = upTodayCount
                };
            }
            else
            {
                // Swaps the filtered list into the loaded config so that GetBillIndex sees only
                // these entries.
                raldalinConfig.UpOrderBillConfig = upBillconfig;
            }
            var query = new QueryPageParam()
            {
                shopId = shopId,
                pageIndex = 1,
                pageSize = 10,
                keyword = "",
                cfg = raldalinConfig,
            };
            // The query asks for only the first page of 10 because only the total row count,
            // filled in through out, is used here; the rows themselves are discarded.
            int rowCount = 0;
            var list = upInOrder.GetBillIndex(db, query, out rowCount);
            // upTodayCount is left at 0 unless both a list and a nonzero count come back.
            if (list != null && rowCount != 0)
            {
                upTodayCount = rowCount;
            }

            return new
            {
                shopId = shopId,
                shopName = shop.EcshopName,
                noSyncCount = noSyncCount,
                syncSuccessCount = syncSuccessCount,
                upTodayCount = upTodayCount
            };
        }
        #endregion

        #region 单据列表

        /// <summary>
        /// Reads a ParamUpBill from "data". Status 1 lists bills still waiting from GetBillIndex, 2
        /// the success list, 3 the fail list, and 0 stands for all three.
        /// </summary>
        public object GetBillList()
        {
            int shopId = shop.ID;
            IDataBase db = DataBaseHelper.GetDB(shopId.ToString());
            string data = WebHelper.GetRequestParam("data");
            if (string.IsNullOrEmpty(data))
            {
                throw new ApiException("请传入data数据");
            }
            var parm = data.ParseFormJson<ParamUpBill>();
            if (parm == null)
            {
                throw new ApiException("传入参数有误");
            }
            // A missing or empty status defaults to the fail list.
            if (parm.Status == null || parm.Status.Length == 0)
            {
                parm.Status = new int[] { 3 };
            }
            // This check runs before 0 is expanded, so a client can send only one status, and
            // allStatus below is true only when that status was 0.
            if (parm.Status.Length > 1)
            {
                throw new ApiException("现只支持单个状态查询");
            }

            #region 查询数据
            if (parm.Status.Contains(0))
            {
                parm.Status = new int[] { 1, 2, 3 };
            }

            RaldalinDal raldalinDal = new RaldalinDal();
            RaldalinConfig raldalinConfig = raldalinDal.GetRaldalinConfig(db, shopId.ToString());
            List<RaldalinUpOrderBillConfig> upBillconfig = raldalinConfig.UpOrderBillConfig?.Where(p => p.OrderUsing && p.OrderType == 1)?.ToList();
            if (upBillconfig == null || upBillconfig.Count == 0)
            {
                // Unlike GetOverviewInfo, which returns zero counts, the list refuses to run
                // without an active OrderType 1 config.
                throw new ApiException("没有配置单据上载");
            }
            else
            {
                raldalinConfig.UpOrderBillConfig = upBillconfig;
            }
            var query = new QueryPageParam()
            {
                shopId = shopId,
                pageIndex = parm.pageIndex,
                pageSize = parm.pageSize,
                keyword = parm.erpBillNo,
                cfg = raldalinConfig,
            };

            int rowcount = 0;
            int pageTotal = 0;
            int totalCount = 0;
            bool allStatus = parm.Status.Length > 1;
            if (allStatus)
            {
                // For example, pageIndex 3 with pageSize 10 queries each source for page 1 with 30
                // rows, which covers every row up to the requested page.
                query.pageIndex = 1;
                query.pageSize = parm.pageIndex * parm.pageSize;
            }
            List<UpBillList> upBillList = new List<UpBillList>();
            // Waiting bills have no WMS number yet, so that field is blank, SyncCount is 0 and the
            // status text is fixed.
            if (parm.Status.Where(p => p == 1).Any())
            {

                var wList = SyncFactory.GetUpInOrder(shopId.ToString()).GetBillIndex(db, query, out rowcount);
                if (wList != null && rowcount != 0)
                {
                    // totalCount adds up across the branches, while rowcount and pageTotal are
                    // overwritten by each later branch. For a single status they therefore
                    // describe that one source.
                    totalCount += rowcount;
                    pageTotal = pageHelper.getPageCount(rowcount, query.pageSize);
                    wList.ForEach(n =>
                    {
                        upBillList.Add(new UpBillList()
                        {
                            WMSBillNo = "",
                            ERPBillNo = n.ErpOrderNo,
                            Status = "待上载",
                            OrderType = n.ErpOrderType,
                            OrderTypeName = n.ErpOrderTypeName,
                            UploadTime = n.BillUpdateTime.ToString("yyyy-MM-dd HH:mm:ss"),
                            SyncCount = 0
                        });
                    });
                }
            }
            RaldalinUpInOrderDal raldalin = new RaldalinUpInOrderDal();
            PageResult<List<RaldalinUpInOrder>> raldalinModels = new PageResult<List<RaldalinUpInOrder>>();
            // Successful bills carry the third-party number as WMSBillNo, and their status text is
            // the description of their IsSync value in EnumUpOrderStatus.
            if (parm.Status.Where(p => p == 2).Any())
            {
                raldalinModels = raldalin.GetSuccessList(db, query);
                if (raldalinModels != null && raldalinModels.data != null && raldalinModels.data.Count > 0)
                {
                    rowcount = raldalinModels.rowCount;
                    totalCount += rowcount;
                    pageTotal = pageHelper.getPageCount(rowcount, query.pageSize);
                    raldalinModels.data.ForEach(n =>
                    {
                        upBillList.Add(new UpBillList()
                        {
                            WMSBillNo = n.ThirdOrderNo,
                            ERPBillNo = n.ErpOrderNo,
                            Status = EnumHelper.GetMemberDescription<EnumUpOrderStatus>(n.IsSync),
                            OrderType = n.ErpOrderType,
                            OrderTypeName = n.ErpOrderTypeName,
                            UploadTime = n.BillUpdateTime.ToString("yyyy-MM-dd HH:mm:ss"),
                            SyncCount = n.SyncCount,
                            Message = n.Message
                        });
                    });
                }
            }

            // When several statuses run, each branch reads its rows up to the requested page, and
            // the merged rows are paged again below with the summed totals.
            if (parm.Status.Where(p => p == 3).Any())
            {
                // Reuses the same query and raldalinModels variable as the success branch. Failed
                // bills are shown without a WMS number.
                raldalinModels = raldalin.GetFailList(db, query);
                if (raldalinModels != null && raldalinModels.data != null && raldalinModels.data.Count > 0)
                {
                    rowcount = raldalinModels.rowCount;
                    totalCount += rowcount;
                    pageTotal = pageHelper.getPageCount(rowcount, query.pageSize);
                    raldalinModels.data.ForEach(n =>
                    {
                        upBillList.Add(new UpBillList()
                        {
                            WMSBillNo = "",
                            ERPBillNo = n.ErpOrderNo,
                            Status = EnumHelper.GetMemberDescription<EnumUpOrderStatus>(n.IsSync),
                            OrderType = n.ErpOrderType,
                            OrderTypeName = n.ErpOrderTypeName,
                            UploadTime = n.BillUpdateTime.ToString("yyyy-MM-dd HH:mm:ss"),
                            SyncCount = n.SyncCount,
                            Message = n.Message
                        });
                    });
                }
            }
            // The merged list is ordered waiting, then success, then failed, not by time. For
            // example, with totals 12, 30 and 5 and a request for page 3 of size 10, rowcount
            // becomes 47, and the first 20 merged rows are skipped before 10 are taken.
            if (allStatus)
            {
                query.pageIndex = parm.pageIndex;
                query.pageSize = parm.pageSize;
                rowcount = totalCount;
                pageTotal = pageHelper.getPageCount(rowcount, query.pageSize);
                upBillList = upBillList.Skip((query.pageIndex - 1) * query.pageSize).Take(query.pageSize).ToList();
            }
            #endregion
            // For status 2 or 3 with no rows, rowcount and pageTotal stay 0. For status 1,
            // rowcount is whatever GetBillIndex reported.
            return new
            {
                shopId = shopId,
                shopName = shop.EcshopName,
                pageSize = query.pageSize,
                pageIndex = query.pageIndex,
                pageTotal = pageTotal,
                rowCount = rowcount,
                upBillList = upBillList
            };
        }
        #endregion

        #region 同步
        /// <summary>
        /// 刷取单据
        /// </summary>
        /// <returns></returns>
        public object Sync()
        {
            int shopId = shop.ID;
            IDataBase db = DataBaseHelper.GetDB(shopId.ToString());
            // "data" is optional here. An absent or unparsable value falls back to a default
            // ParamSync, so parm is never null below.
            var data = WebHelper.GetRequestParam("data");
            ParamSync parm = new ParamSync();
            if (!string.IsNullOrEmpty(data)) {
                parm = data.ParseFormJson<ParamSync>() ?? new ParamSync();
            }
            string erpOrderNo = string.Empty;
            // A blank ErpOrderNo leaves erpOrderNo empty. Together with IsAll, this decides what
            // ReloadInOrder reloads.
            if (parm != null && !parm.ErpOrderNo.IsNullOrWhiteSpace()) {
                erpOrderNo = parm.ErpOrderNo;
            }
            RaldalinUpInOrderDal raldalinIn = new RaldalinUpInOrderDal();
            IDataBase erpdb = DataBaseHelper.GetDB(shopId.ToString());
            // The extraction runs only when ReloadInOrder reports success. It is called with the
            // full, unfiltered config and the same order number.
            if (raldalinIn.ReloadInOrder(erpdb, shopId, erpOrderNo,parm.IsAll))
            {
                RaldalinDal raldalinDal = new RaldalinDal();
                RaldalinConfig raldalinConfig = raldalinDal.GetRaldalinConfig(db, shopId.ToString());
                new SyncExtractUpInStock(raldalinConfig).TimeCallBack(raldalinConfig, erpOrderNo,"","");
            }

            // The caller gets an empty object either way, so the outcome of the reload and
            // extraction is not reported.
            return new
            {
            };
        }
        #endregion


        #region 单据状态由"是否已修改过单据"判断是否下推

        /// <summary>
        /// 单据状态由"是否已修改过单据"判断是否下推
        /// </summary>
        /// <returns></returns>
        public object IsUpdate()
        {
            int shopId = shop.ID;
            string data = WebHelper.GetRequestParam("data");
            if (string.IsNullOrEmpty(data))
            {
                throw new ApiException("请传入data参数的数据");
            }
            List<ParamUpIsUpdate> ParamErp = new List<ParamUpIsUpdate>();
            if (!string.IsNullOrEmpty(data))
            {
                // Expects a JSON array of ParamUpIsUpdate. A parse that yields null or no items is
                // rejected just below.
                ParamErp = data.ParseFormJson<List<ParamUpIsUpdate>>();
            }

            if (ParamErp == null || ParamErp.Count == 0)
            {
                throw new ApiException("传入data参数的格式错误");
            }
            // Each call is limited to 20 bills.
            if (ParamErp.Count > 20)
            {
                throw new ApiException("传入data参数的数量不能大于20");
            }

            #region filterCriteria参数

            // filterCriteria is optional. When present, it must be a JSON array of strings, and it
            // is handed to GetIsUpdateBill unchanged.
            string filterCriteria = WebHelper.GetRequestParam("filterCriteria");

            List<string> eCriterias = new List<string>();
            if (!string.IsNullOrEmpty(filterCriteria))
            {
                eCriterias = filterCriteria.ParseFormJson<List<string>>();
            }

            #endregion

            IUpInOrder upInOrder = SyncFactory.GetUpInOrder(shopId.ToString());
            IDataBase db = DataBaseHelper.GetDB(shopId.ToString());

            // The result of GetIsUpdateBill is returned as it is, with no shop fields wrapped
            // around it.
            return upInOrder.GetIsUpdateBill(db, shopId,ParamErp, eCriterias);
        }
        #endregion

        #region 重新推送

        /// <summary>
        /// 推送到第三方
        /// </summary>
        /// <returns></returns>
        public object PushAgain()
        {
            int shopId = shop.ID;
            //传入的data参数
            string data = WebHelper.GetRequestParam("data");
            // Applies the same checks as IsUpdate: data is required, must parse to a non-empty
            // list and may hold at most 20 bills.
            if (string.IsNullOrEmpty(data))
            {
                throw new ApiException("请传入data参数的数据");
            }

            //请求的data参数
            List<ParamUpIsUpdate> ParamErp = new List<ParamUpIsUpdate>();
            if (!string.IsNullOrEmpty(data))
            {
                ParamErp = data.ParseFormJson<List<ParamUpIsUpdate>>();
            }

            if (ParamErp == null || ParamErp.Count == 0)
            {
                throw new ApiException("传入data参数的格式错误");
            }
            if (ParamErp.Count > 20)
            {
                throw new ApiException("传入data参数的数量不能大于20");
            }

            #region 移除的eCriterias参数,要求请求的必须挨个顺序请求,保证第一单能同步

            // eCriterias保留，后面可能会有ID数组作为判断，现作废
            string filterCriteria = WebHelper.GetRequestParam("filterCriteria");
            List<string> eCriterias = new List<string>();
            if (!string.IsNullOrEmpty(filterCriteria))
            {
                eCriterias = filterCriteria.ParseFormJson<List<string>>();
            }
                       
            #endregion

            IDataBase db = DataBaseHelper.GetDB(shopId.ToString());
            RaldalinDal raldalinDal = new RaldalinDal();
            // Unlike the list methods, the config is passed on complete, without narrowing
            // UpOrderBillConfig to OrderType 1.
            var raldalin = raldalinDal.GetRaldalinConfig(db, shopId.ToString());
            IUpInOrder upInOrder = SyncFactory.GetUpInOrder(shopId.ToString());
            // PushAgain decides per bill what is sent, and its result is returned to the caller as
            // it is.
            return upInOrder.PushAgain(db, shopId,ParamErp, raldalin);
        }
        #endregion
    }
}
