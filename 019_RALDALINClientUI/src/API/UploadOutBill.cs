/*
 * Serves the shop's outbound-bill upload pages: a status summary, a paged bill list, a resend
 * trigger, and two batch endpoints for bills picked for correction or re-push. Each method reads
 * the current shop from the base class, opens that shop's database and gets a shop-specific
 * data-access object from SyncFactory. The summary and the list both load the shop configuration
 * and narrow its upload settings to enabled entries with OrderType 2 before querying, so pending
 * bills are counted only for those entries. Request data arrives as JSON in the "data" parameter
 * and is checked before any query runs.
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
using RALDALIN.SDK;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Web;

namespace RALDALIN.Client.UI.API
{
    /// <summary>
    /// The public methods return an anonymous object or a data-access result; invalid input is
    /// reported by throwing ApiException with a message for the caller.
    /// </summary>
    public class UploadOutBill : APIBase
    {
        /// <summary>
        /// 获取总览信息
        /// </summary>
        /// <returns></returns>
        public object GetOverviewInfo()
        {

            var shopId = shop.ID;
            var db = DataBaseHelper.GetDB(shopId.ToString());
            var dal = SyncFactory.GetUpOutOrder(shopId.ToString());
            // The returned table holds one row per IsSync value with its SyncCount; a null or
            // empty table leaves all counts at zero.
            var data = dal.GetOverviewInfo(db, shopId);
            int failNumber = 0;
            int successNumber = 0;
            int totalNumber = 0;
            if (data != null && data.Rows.Count > 0)
            {
                // Only the first row with a negative IsSync is read, so if several negative values
                // exist only one of their counts goes into failNumber.
                var failRow = data.Select("IsSync < 0").FirstOrDefault();
                if (failRow != null) failNumber = failRow["SyncCount"].ToInt32IfNull();

                // Compute sums SyncCount over rows with IsSync zero or above; rows (IsSync 1,
                // count 5) and (IsSync 0, count 2) give 7.
                successNumber = data.Compute("sum(SyncCount)", "IsSync >= 0").ToInt32IfNull();
            }
            var erpDbName = WebConfigHelper.GetappSettings(shopId.ToString(), "dbname");

            //获取配置
            var raldalinDal = new RaldalinDal();
            var cfg = raldalinDal.GetRaldalinConfig(db, shopId.ToString());
            // Keeps only enabled entries whose OrderType is 2; the null-conditional operators make
            // a missing list behave like an empty one.
            var cfg2 = cfg.UpOrderBillConfig?.Where(p => p.OrderUsing && p.OrderType == 2)?.ToList();

            //如果是空 直接返回
            if (cfg2 == null || cfg2.Count == 0)
            {
                // Without a matching configuration the pending count stays 0, while the sync
                // counts are still returned.
                return new { shopId = shopId, shopName = shop.EcshopName, failNumber = failNumber, successNumber = successNumber, totalNumber = totalNumber };
            }

            //统计明细数据有多少条
            cfg.UpOrderBillConfig = cfg2;
            // The filtered list replaces the configuration's own, so GetBillIndex only sees
            // enabled type-2 entries; page 1 of size 10 with an empty keyword is used just to read
            // the total row count from the out parameter.
            var param = new QueryPageParam { shopId = shopId, pageIndex = 1, pageSize = 10, keyword = "", erpDbName = erpDbName, cfg = cfg };
            var dt = 0;
            var billlist = dal.GetBillIndex(db, param, out dt);
            // totalNumber comes from the out count, not from the size of the returned page.
            if (billlist != null && dt != 0)
            {
                totalNumber = dt;
            }

            return new { shopId = shopId, shopName = shop.EcshopName, failNumber = failNumber, successNumber = successNumber, totalNumber = totalNumber };
        }

        /// <summary>
        /// 获取上载单据列表
        /// </summary>
        /// <returns></returns>
        public object GetBillList()
        {
            var shopId = shop.ID;
            var db = DataBaseHelper.GetDB(shopId.ToString());

            #region 参数验证

            // "data" must be a JSON object matching ParamUpBill, which supplies the status, the
            // paging values and the ERP bill number filter.
            var data = WebHelper.GetRequestParam("data");

            if (string.IsNullOrEmpty(data))
                throw new ApiException("请传入data数据");

            var paraUpBill = data.ParseFormJson<ParamUpBill>();

            if (paraUpBill == null)
                throw new ApiException("传入参数有误");

            // A missing or empty status defaults to failed bills only.
            if (paraUpBill.Status == null || paraUpBill.Status.Length == 0)
                paraUpBill.Status = new int[] { (int)EnumBillStatus.SyncFail };

            // This check runs before the All expansion, so a request may name one status, and All
            // is the only way to query several.
            if (paraUpBill.Status.Length > 1)
                throw new ApiException("现只支持单个状态查询");

            // Expanding All into three statuses is what later makes allStatus true.
            if (paraUpBill.Status.Contains((int)EnumBillStatus.All))
                paraUpBill.Status = new int[] { (int)EnumBillStatus.SyncWaiting, (int)EnumBillStatus.SyncSuccess, (int)EnumBillStatus.SyncFail };

            #endregion

            var erpDbName = WebConfigHelper.GetappSettings(shopId.ToString(), "dbname");

            //获取配置
            var raldalinDal = new RaldalinDal();
            var cfg = raldalinDal.GetRaldalinConfig(db, shopId.ToString());
            var cfg2 = cfg.UpOrderBillConfig?.Where(p => p.OrderUsing && p.OrderType == 2)?.ToList();

            //如果是空 直接返回
            if (cfg2 == null || cfg2.Count == 0)
                throw new ApiException("没有配置单据上载");

            cfg.UpOrderBillConfig = cfg2;
            // The ERP bill number from the request becomes the keyword filter for every source
            // below.
            var param = new QueryPageParam
            {
                shopId = shopId,
                pageIndex = paraUpBill.pageIndex,
                pageSize = paraUpBill.pageSize,
                keyword = paraUpBill.erpBillNo,
                erpDbName = erpDbName,
                cfg = cfg
            };

            int rowCount = 0;  //总记录数
            int pageCount = 0;  //总页数
            int totalCount = 0;
            // True only when All was requested, since any other multi-status request was rejected
            // above.
            bool allStatus = paraUpBill.Status.Length > 1;
            if (allStatus)
            {
                // Each source then returns its rows from the start through the end of the
                // requested page; for pageIndex 3 and pageSize 10 each reads its first 30 rows, so
                // the merged list holds enough rows to cut page 3 out of later.
                param.pageIndex = 1;
                param.pageSize = paraUpBill.pageIndex * paraUpBill.pageSize;
            }

            List<UpBillList> upBillList = new List<UpBillList>();

            //统计待上载
            if (paraUpBill.Status.Where(p => p == (int)EnumBillStatus.SyncWaiting).Any())
            {
                // Pending bills come from the shop's DAL rather than from the sync record queries
                // below, so they carry no WMS number, status text or sync count.
                var dal = SyncFactory.GetUpOutOrder(shopId.ToString());

                var billlist = dal.GetBillIndex(db, param, out rowCount);
                if (billlist != null && rowCount != 0)
                {
                    totalCount += rowCount;
                    // In single-status mode only one of the three blocks runs, so the rowCount and
                    // pageCount set here are the final values.
                    pageCount = pageHelper.getPageCount(rowCount, param.pageSize);
                    billlist.ForEach(n => upBillList.Add(new UpBillList
                    {
                        WMSBillNo = "",
                        ERPBillNo = n.ErpOrderNo,
                        Status = "",
                        OrderType = n.ErpOrderType,
                        OrderTypeName = n.ErpOrderTypeName,
                        UploadTime = n.BillUpdateTime.ToString("yyyy-MM-dd HH:mm:ss"),
                        SyncCount = 0
                    }));
                }
            }

            // Success and fail records are read through this DAL; reslt is reused by both blocks.
            var raldalinDal1 = new RaldalinUpOutOrderDal();
            PageResult<List<RaldalinUpOutOrder>> reslt = new PageResult<List<RaldalinUpOutOrder>>();
            if (paraUpBill.Status.Where(p => p == (int)EnumBillStatus.SyncSuccess).Any())
            {
                // When the status is All, each block reads its rows up to the requested page, and
                // the merged rows are paged again below with the summed totals.
                reslt = raldalinDal1.GetSuccessList(db, param);
                if (reslt != null && reslt.data != null && reslt.data.Count > 0)
                {
                    rowCount = reslt.rowCount;
                    totalCount += rowCount;
                    pageCount = pageHelper.getPageCount(rowCount, param.pageSize);
                    reslt.data.ForEach(n => upBillList.Add(new UpBillList
                    {
                        WMSBillNo = "",
                        ERPBillNo = n.ErpOrderNo,
                        Status = EnumHelper.GetMemberDescription<EnumUpOrderStatus>(n.IsSync),
                        OrderType = n.ErpOrderType,
                        OrderTypeName = n.ErpOrderTypeName,
                        UploadTime = n.BillUpdateTime.ToString("yyyy-MM-dd HH:mm:ss"),
                        SyncCount = n.SyncCount,
                        Message = n.Message
                    }));
                }
            }

            if (paraUpBill.Status.Where(p => p == (int)EnumBillStatus.SyncFail).Any())
            {
                // Same mapping as the success block, applied to rows from the failed-record query.
                reslt = raldalinDal1.GetFailList(db, param);
                if (reslt != null && reslt.data != null && reslt.data.Count > 0)
                {
                    rowCount = reslt.rowCount;
                    totalCount += rowCount;
                    pageCount = pageHelper.getPageCount(rowCount, param.pageSize);
                    reslt.data.ForEach(n => upBillList.Add(new UpBillList
                    {
                        WMSBillNo = "",
                        ERPBillNo = n.ErpOrderNo,
                        Status = EnumHelper.GetMemberDescription<EnumUpOrderStatus>(n.IsSync),
                        OrderType = n.ErpOrderType,
                        OrderTypeName = n.ErpOrderTypeName,
                        UploadTime = n.BillUpdateTime.ToString("yyyy-MM-dd HH:mm:ss"),
                        SyncCount = n.SyncCount,
                        Message = n.Message
                    }));
                }
            }

            // The merged order is pending, then success, then failed, as appended; rowCount
            // becomes the sum of the three totals. Totals of 5, 12 and 8 give rowCount 25, and
            // page 3 with pageSize 10 is Skip(20).Take(10), returning the last 5 failed rows.
            if (allStatus)
            {
                param.pageIndex = paraUpBill.pageIndex;
                param.pageSize = paraUpBill.pageSize;
                rowCount = totalCount;
                pageCount = pageHelper.getPageCount(rowCount, param.pageSize);
                upBillList = upBillList.Skip((param.pageIndex - 1) * param.pageSize).Take(param.pageSize).ToList();
            }

            // pageSize and pageIndex are reported from param, which the All branch has set back to
            // the request values.
            return new
            {
                shopId = shopId,
                shopName = shop.EcshopName,
                pageSize = param.pageSize,
                pageIndex = param.pageIndex,
                pageCount = pageCount,
                rowCount = rowCount,
                upBillList = upBillList
            };
        }

        /// <summary>
        /// 重传
        /// </summary>
        /// <returns></returns>
        public object Sync()
        {
            // The selected order number, or the IsAll flag, goes through ReloadOutOrder before the
            // extract job runs again.
            var shopId = shop.ID;
            var db = DataBaseHelper.GetDB(shopId.ToString());

            // "data" is optional here; without it the default ParamSync is used.
            var data = WebHelper.GetRequestParam("data");
            ParamSync para1 = new ParamSync();
            if (!string.IsNullOrEmpty(data))
            {
                para1 = data.ParseFormJson<ParamSync>();
            }

            string param = string.Empty;
            // An empty param means no single order is targeted.
            if (para1 != null && !para1.ErpOrderNo.IsNullOrWhiteSpace())
                param = para1.ErpOrderNo;

            var raldalinBillDal = new RaldalinUpOutOrderDal();
            var shopid = Convert.ToInt32(shopId);
            var db1 = DataBaseHelper.GetDB(shopId.ToString());
            // The resend only starts when ReloadOutOrder reports success; the configuration is
            // then loaded and the extract job is run directly with the same order number.
            if (raldalinBillDal.ReloadOutOrder(db1, shopid, param, para1.IsAll))
            {
                var raldalinDal = new RaldalinDal();
                var qctconfig = raldalinDal.GetRaldalinConfig(db, shopId.ToString());

                new SyncExtractUpOutStock(qctconfig).TimeCallBack(qctconfig, param, "", "");
            }

            // An empty object is returned whether or not the reload succeeded.
            return new { };
        }


        /// <summary>
        /// 获取更正单据的可选单据
        /// </summary>
        /// <returns></returns>
        public object IsUpdate()
        {
            var shopId = shop.ID;
            var data = WebHelper.GetRequestParam("data");
            if (string.IsNullOrEmpty(data))
                throw new ApiException("请传入data参数的数据");

            List<ParamUpIsUpdate> param = new List<ParamUpIsUpdate>();
            if (!string.IsNullOrEmpty(data))
            {
                param = data.ParseFormJson<List<ParamUpIsUpdate>>();
            }

            // JSON that parses to null or to an empty list is rejected, as is a batch of more than
            // 20 items below.
            if (param == null || param.Count == 0)
                throw new ApiException("传入data参数的格式错误");

            if (param.Count > 20)
                throw new ApiException("传入data参数的数量不能大于20");

            // "filterCriteria" is an optional JSON list of strings; without it an empty list is
            // passed to the query.
            var d1 = WebHelper.GetRequestParam("filterCriteria");
            List<string> categoryList = new List<string>();
            if (!string.IsNullOrEmpty(d1))
            {
                categoryList = d1.ParseFormJson<List<string>>();
            }

            var dal = SyncFactory.GetUpOutOrder(shopId.ToString());
            var db = DataBaseHelper.GetDB(shopId.ToString());
            // The shop's DAL decides which of the given bills may be corrected, and its result is
            // returned unchanged.
            return dal.GetIsUpdateBill(db, shopId, param, categoryList);



        }



        /// <summary>
        /// 重新推送
        /// </summary>
        /// <returns></returns>
        public object PushAgain()
        {
            // Checks input the same way as IsUpdate: 1 to 20 items in "data" and an optional
            // "filterCriteria" list.
            var shopId = shop.ID;
            var data = WebHelper.GetRequestParam("data");
            if (string.IsNullOrEmpty(data))
                throw new ApiException("请传入data参数的数据");

            List<ParamUpIsUpdate> param = new List<ParamUpIsUpdate>();
            if (!string.IsNullOrEmpty(data))
            {
                param = data.ParseFormJson<List<ParamUpIsUpdate>>();
            }

            if (param == null || param.Count == 0)
                throw new ApiException("传入data参数的格式错误");

            if (param.Count > 20)
                throw new ApiException("传入data参数的数量不能大于20");

            var d1 = WebHelper.GetRequestParam("filterCriteria");
            List<string> categoryList = new List<string>();
            if (!string.IsNullOrEmpty(d1))
            {
                categoryList = d1.ParseFormJson<List<string>>();
            }

            var dal = SyncFactory.GetUpOutOrder(shopId.ToString());
            var db = DataBaseHelper.GetDB(shopId.ToString());

            var raldalinDal = new RaldalinDal();
            // The shop configuration is loaded here so the DAL can use it when pushing the
            // selected bills again.
            var qctconfig = raldalinDal.GetRaldalinConfig(db, shopId.ToString());

         
            // The result of the DAL's PushAgain is returned unchanged.
            return dal.PushAgain(db, shopId, param, qctconfig);


        }


    }
}
