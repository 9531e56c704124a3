/*
 * Serves report requests for the current shop. Most endpoints read one JSON string from the
 * request's data parameter and raise error 3000001 when it parses to null. They then fill missing
 * time bounds and enum choices with defaults, write them back as strings, and pass the parameter
 * to the IReport that SyncFactory returns for the shop, together with the shop's database and
 * GetRaldalinConfig(). In most endpoints a null report result becomes an ApiException, so callers
 * get either data or an error. Several trend endpoints then rebuild the returned statistics list
 * so that each day or month of the range appears once, in calendar order, with zero-valued items
 * for gaps.
 */
using System;
using System.Collections.Generic;
using RALDALIN.Client.Model.LANMENEX;
using RALDALIN.Client.Business.Sync;
using RALDALIN.Client.Model;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Business.Sync.MyDBHelper;
using RALDALIN.Client.Business.Sync.ERP.Version;
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Business.Sync.Utils;
using RALDALIN.Client.Model.LANMENEX.Report;
using RALDALIN.Client.UI.Utils;

namespace RALDALIN.Client.UI.API
{
    /// <summary>
    /// Each endpoint turns the inherited shop's ID into a string and uses it twice: once to pick
    /// the database and once to pick the report implementation. Both lookups must use the same ID.
    /// </summary>
    [CacheStatic(true)]
    public class Report : APIBase
    {
        //时间范围: 1年内
        DateTime defaultTime = DateTime.Now.AddYears(-1);
        /// <summary>
        /// Full date-time format used to write normalized bounds back into the parameter object, so
        /// the report layer gets strings, not DateTime values. A missing start falls back to
        /// defaultTime, which is computed when the Report instance is constructed. A missing end
        /// falls back to DateTime.Now, read during the request.
        /// </summary>
        const string dateTimeFormatStr = "yyyy-MM-dd HH:mm:ss";
        /// <summary>
        /// Date-only format, used only by GetEmployeeSaleSummary, so that endpoint drops the time
        /// of day from both bounds.
        /// </summary>
        const string dateTimeFormatStr2 = "yyyy-MM-dd";
        #region 客情报表

        /// <summary>
        /// 往来单位销售情况报表
        /// </summary>
        /// <returns></returns>
        public object GetBtypeAnalysis()
        {
            // The whole request arrives as one JSON string in the data parameter, and every field
            // used below is read from the parsed object.
            var data_str = WebHelper.GetRequestParam("data");
            var param = data_str.ParseFormJson<ReportGetBtypeAnalysisParam>();
            // A null parse result is the only input check in this method. It raises code 3000001
            // before any database lookup takes place.
            if (param == null)
                throw new ApiException(3000001, "请传入data参数信息");
            var shopId = shop.ID;

            //设置默认时间
            param.startTime = param.startTime.ToDateTimeIfNull(defaultTime).ToString(dateTimeFormatStr);
            // Both bounds are rewritten as strings in dateTimeFormatStr, so the report layer
            // always gets the same textual form. This method makes no start-after-end check.
            param.endTime = param.endTime.ToDateTimeIfNull(DateTime.Now).ToString(dateTimeFormatStr);
            // showStatistics goes through ToInt32IfNull with 1 as the fallback and is stored back
            // as text, so a missing value is sent as "1".
            param.showStatistics = param.showStatistics.ToInt32IfNull(1).ToString();

            // The database handle comes from the shop's ID string, and the same string selects the
            // report implementation on the next line.
            var dataBase = DataBaseHelper.GetDB(shop.ID.ToString());
            // The report call receives the database, the configuration and the normalized
            // parameter. Its result is returned unchanged unless it is null.
            var result = SyncFactory.GetReport(shop.ID.ToString()).GetBtypeAnalysis(dataBase, GetRaldalinConfig(), param);
            // A null from the report layer is treated as failure. It becomes an ApiException with
            // only a message, unlike the coded missing-parameter error.
            if (result == null)
                throw new ApiException("获取客情报表接口异常");
            return result;
        }


        /// <summary>
        /// 商品销售情况报表
        /// </summary>
        /// <returns></returns>
        public object GetProductAnalysis()
        {
            var data_str = WebHelper.GetRequestParam("data");
            var param = data_str.ParseFormJson<ReportGetProductAnalysisParam>();
            if (param == null)
                throw new ApiException(3000001, "请传入data参数信息");
            // The inherited CheckParamPage runs on the paging fields before the time and enum
            // fields are normalized.
            CheckParamPage(param);
            //设置默认时间
            param.startTime = param.startTime.ToDateTimeIfNull(defaultTime).ToString(dateTimeFormatStr);
            param.endTime = param.endTime.ToDateTimeIfNull(DateTime.Now).ToString(dateTimeFormatStr);
            // billType text is mapped to ReportGetAnalysisBillType with 销售发货 as the fallback. It
            // is stored back as the enum's name, so the report layer sees a name that the enum
            // defines.
            param.billType = param.billType.ToEnum<ReportGetAnalysisBillType>(ReportGetAnalysisBillType.销售发货).ToString();
            // sortType is handled the same way, with 销售数量 as its fallback.
            param.sortType = param.sortType.ToEnum<ReportGetAnalysisSortType>(ReportGetAnalysisSortType.销售数量).ToString();

            var dataBase = DataBaseHelper.GetDB(shop.ID.ToString());
            // Dispatches like GetBtypeAnalysis, but with the paged and enum-normalized parameter.
            var result = SyncFactory.GetReport(shop.ID.ToString()).GetProductAnalysis(dataBase, GetRaldalinConfig(), param);
            if (result == null)
                throw new ApiException("获取商品销售情况报表接口异常");
            return result;
        }

        /// <summary>
        ///  商品分类销售情况报表
        /// </summary>
        /// <returns></returns>
        public object GetProductCategoryAnalysis()
        {
            var data_str = WebHelper.GetRequestParam("data");
            var param = data_str.ParseFormJson<ReportGetProductCategoryAnalysisParam>();
            if (param == null)
                throw new ApiException(3000001, "请传入data参数信息");
            var shopId = shop.ID;
            //设置默认时间
            param.startTime = param.startTime.ToDateTimeIfNull(defaultTime).ToString(dateTimeFormatStr);
            // Only the time bounds are defaulted here. This report has no paging check and no enum
            // mapping.
            param.endTime = param.endTime.ToDateTimeIfNull(DateTime.Now).ToString(dateTimeFormatStr);
            var dataBase = DataBaseHelper.GetDB(shop.ID.ToString());
            var result = SyncFactory.GetReport(shop.ID.ToString()).GetProductCategoryAnalysis(dataBase, GetRaldalinConfig(), param);
            if (result == null)
                throw new ApiException("获取商品分类销售情况报表接口异常");
            return result;
        }
        #endregion


        #region 提成报表

        /// <summary>
        /// 获取所有提成信息
        /// </summary>
        /// <returns></returns>
        public object GetEmpBrokerageList()
        {
            var data_str = WebHelper.GetRequestParam("data");
            var param = data_str.ParseFormJson<ReportGetEmpBrokerageParam>();
            if (param == null)
                throw new ApiException(3000001, "请传入data参数信息");
            var shopId = shop.ID;
            //设置默认时间
            param.startTime = param.startTime.ToDateTimeIfNull(defaultTime).ToString(dateTimeFormatStr);
            // Time defaults match the other period reports, and no ordering check is made.
            param.endTime = param.endTime.ToDateTimeIfNull(DateTime.Now).ToString(dateTimeFormatStr);
            var dataBase = DataBaseHelper.GetDB(shop.ID.ToString());
            // Unlike most endpoints, the report result is returned directly with no null check, so
            // a null reaches the caller as it is.
            return SyncFactory.GetReport(shop.ID.ToString()).GetEmpBrokerageList(dataBase, GetRaldalinConfig(), param);
        }

        /// <summary>
        /// 获取销售提成明细
        /// </summary>
        /// <returns></returns>
        public object GetEmpBrokerageDetail()
        {
            var data_str = WebHelper.GetRequestParam("data");
            var param = data_str.ParseFormJson<ReportGetEmpBrokerageParam>();
            if (param == null)
                throw new ApiException(3000001, "请传入data参数信息");
            var shopId = shop.ID;
            //设置默认时间
            param.startTime = param.startTime.ToDateTimeIfNull(defaultTime).ToString(dateTimeFormatStr);
            param.endTime = param.endTime.ToDateTimeIfNull(DateTime.Now).ToString(dateTimeFormatStr);
            var dataBase = DataBaseHelper.GetDB(shop.ID.ToString());
            // Uses the same ReportGetEmpBrokerageParam type and normalization as
            // GetEmpBrokerageList; only the report method differs. Again, no null check is applied
            // to the result.
            return SyncFactory.GetReport(shop.ID.ToString()).GetEmpBrokerageDetail(dataBase, GetRaldalinConfig(), param);
        }
        /// <summary>
        /// Normalizes like GetProductAnalysis: a paging check, default time bounds, and billType
        /// and sortType mapped to their enum fallbacks. A null result becomes an ApiException.
        /// </summary>
        public object GetEmpSalesPerformanceList()
        {
            var data_str = WebHelper.GetRequestParam("data");
            var param = data_str.ParseFormJson<ReportGetEmpSalesPerformanceListParam>();

            if (param == null)
                throw new ApiException(3000001, "请传入data参数信息");
            CheckParamPage(param);
            //设置默认时间
            param.startTime = param.startTime.ToDateTimeIfNull(defaultTime).ToString(dateTimeFormatStr);
            param.endTime = param.endTime.ToDateTimeIfNull(DateTime.Now).ToString(dateTimeFormatStr);
            param.billType = param.billType.ToEnum<ReportGetAnalysisBillType>(ReportGetAnalysisBillType.销售发货).ToString();
            param.sortType = param.sortType.ToEnum<ReportGetAnalysisSortType>(ReportGetAnalysisSortType.销售数量).ToString();

            var dataBase = DataBaseHelper.GetDB(shop.ID.ToString());
            var result = SyncFactory.GetReport(shop.ID.ToString()).GetEmpSalesPerformanceList(dataBase, GetRaldalinConfig(), param);
            if (result == null)
                throw new ApiException("获取业务员销售排行接口异常");
            return result;
        }

        /// <summary>
        /// Only the time bounds are defaulted, with no paging or enum normalization. A null result
        /// is mapped to an ApiException.
        /// </summary>
        public object GetEmpSalesPerformance()
        {
            var data_str = WebHelper.GetRequestParam("data");
            var param = data_str.ParseFormJson<ReportGetEmpSalesPerformanceParam>();
            if (param == null)
                throw new ApiException(3000001, "请传入data参数信息");
            var shopId = shop.ID;
            //设置默认时间
            param.startTime = param.startTime.ToDateTimeIfNull(defaultTime).ToString(dateTimeFormatStr);
            param.endTime = param.endTime.ToDateTimeIfNull(DateTime.Now).ToString(dateTimeFormatStr);
            var dataBase = DataBaseHelper.GetDB(shop.ID.ToString());
            var result = SyncFactory.GetReport(shop.ID.ToString()).GetEmpSalesPerformance(dataBase, GetRaldalinConfig(), param);
            if (result == null)
                throw new ApiException("获取业务员销售业绩接口异常");
            return result;
        }
        #endregion


        #region 客情报表
        /// <summary>
        /// 获取客户业务列表情况
        /// </summary>
        /// <returns></returns>
        public object GetCustomerBizInfoList()
        {
            var data_str = WebHelper.GetRequestParam("data");
            var param = data_str.ParseFormJson<ReportGetCustomerBizInfoListParam>();
            if (param == null)
                throw new ApiException(3000001, "请传入data参数信息");
            // This list endpoint is normalized like GetProductAnalysis, including the same
            // billType and sortType fallbacks.
            CheckParamPage(param);
            //设置默认时间
            param.startTime = param.startTime.ToDateTimeIfNull(defaultTime).ToString(dateTimeFormatStr);
            param.endTime = param.endTime.ToDateTimeIfNull(DateTime.Now).ToString(dateTimeFormatStr);
            param.billType = param.billType.ToEnum<ReportGetAnalysisBillType>(ReportGetAnalysisBillType.销售发货).ToString();
            param.sortType = param.sortType.ToEnum<ReportGetAnalysisSortType>(ReportGetAnalysisSortType.销售数量).ToString();

            var dataBase = DataBaseHelper.GetDB(shop.ID.ToString());
            var result = SyncFactory.GetReport(shop.ID.ToString()).GetCustomerBizInfoList(dataBase, GetRaldalinConfig(), param);
            if (result == null)
                throw new ApiException("获取客户销售往来列表接口异常");
            return result;
        }

        /// <summary>
        /// 获取客户预警情况
        /// </summary>
        /// <returns></returns>
        public object GetCustomerBizWarning()
        {
            var data_str = WebHelper.GetRequestParam("data");
            var param = data_str.ParseFormJson<ReportGetCustomerBizWarningParam>();
            if (param == null)
                throw new ApiException(3000001, "请传入data参数信息");
            var shopId = shop.ID;
            // No time defaults or other normalization apply here; the parsed parameter goes to the
            // report layer as received.
            var dataBase = DataBaseHelper.GetDB(shop.ID.ToString());
            var result = SyncFactory.GetReport(shop.ID.ToString()).GetCustomerBizWarning(dataBase, GetRaldalinConfig(), param);
            if (result == null)
                throw new ApiException("获取客户预警情况接口异常");
            return result;
        }

        /// <summary>
        /// 获取客户下单预警情况列表情况
        /// </summary>
        /// <returns></returns>
        public object GetCustomerBizWarningOrderList()
        {
            var data_str = WebHelper.GetRequestParam("data");
            var param = data_str.ParseFormJson<ReportGetCustomerBizWarningOrderListParam>();
            if (param == null)
                throw new ApiException(3000001, "请传入data参数信息");
            var shopId = shop.ID;
            // Paging is checked, but no time bounds are defaulted for this order-warning list.
            CheckParamPage(param);

            var dataBase = DataBaseHelper.GetDB(shop.ID.ToString());
            var result = SyncFactory.GetReport(shop.ID.ToString()).GetCustomerBizWarningOrderList(dataBase, GetRaldalinConfig(), param);
            if (result == null)
                throw new ApiException("获取客户下单预警情况列表情况接口异常");
            return result;
        }

        /// <summary>
        /// 获取客户收款预警情况列表情况
        /// </summary>
        /// <returns></returns>
        public object GetCustomerBizWarningPayList()
        {
            var data_str = WebHelper.GetRequestParam("data");
            var param = data_str.ParseFormJson<ReportGetCustomerBizWarningPayListParam>();
            if (param == null)
                throw new ApiException(3000001, "请传入data参数信息");
            // This pay-warning list gets neither a paging check nor time defaults before dispatch.
            var dataBase = DataBaseHelper.GetDB(shop.ID.ToString());
            var result = SyncFactory.GetReport(shop.ID.ToString()).GetCustomerBizWarningPayList(dataBase, GetRaldalinConfig(), param);
            if (result == null)
                throw new ApiException("获取客户收款预警情况列表情况接口异常");
            return result;
        }
        #endregion

        #region 新增接口

        /// <summary>
        /// 根据职员获取客情报表总览
        /// </summary>
        /// <returns></returns>
        public object GetBtypeAnalysisByEmp()
        {
            var data_str = WebHelper.GetRequestParam("data");
            var param = data_str.ParseFormJson<ReportGetBtypeAnalysisByEmpParam>();
            if (param == null)
                throw new ApiException(3000001, "请传入data参数信息");
            // The bounds are kept as DateTime values as well as written back as strings, because
            // the daily series below is built from them.
            DateTime startTime = param.startTime.ToDateTimeIfNull(defaultTime);
            DateTime endTime = param.endTime.ToDateTimeIfNull(DateTime.Now);
            param.startTime = startTime.ToString(dateTimeFormatStr);
            param.endTime =endTime.ToString(dateTimeFormatStr);
            // The ordering check compares the defaulted values. For example, a supplied start with
            // no end is checked against the current time.
            if (startTime > endTime)
            {
                throw new ApiException("开始时间大于结束时间");
            }
            var dataBase = DataBaseHelper.GetDB(shop.ID.ToString());
            // The report is held in a typed IReport local, so the result's statistics list can be
            // reworked after the call.
            IReport report = SyncFactory.GetReport(shop.ID.ToString());
            var result = report.GetBtypeAnalysisByEmp(dataBase, GetRaldalinConfig(), param);
            if (result == null)
                throw new ApiException("根据职员获取客情报表总览接口异常");

            // The daily series is rebuilt only when the span is 31 whole days or fewer.
            // TimeSpan.Days drops partial days, and for longer spans statistics is returned as the
            // report produced it.
            if ((endTime-startTime).Days<=31)
            {
                List<ReportGetBtypeAnalysisItem> statisticsList = new List<ReportGetBtypeAnalysisItem>();
                List<string> allDateList = new List<string>();
                // The counter is a double because DateTime.AddDays takes a double; it advances by
                // whole days.
                double i = 0;
                // yyy prints the year with at least three digits, so four-digit years print the
                // same as with yyyy. The keys must equal the date strings in the report result,
                // because matching below uses exact string equality.
                string dateFormat = "yyy-MM-dd";
                // count is the whole-day span, and the loop emits count + 1 keys. For example, a
                // start at midnight and an end three days later at midnight give count 3 and four
                // keys, from the start day through the end day.
                var count = (endTime - startTime).Days;
                // A do-while emits the start day even when count is 0, so two bounds on the same
                // day produce exactly one key.
                do
                {
                    allDateList.Add(startTime.AddDays(i).ToString(dateFormat));
                    i++;
                } while (i <= count);

                // Each generated day is looked up in the report's statistics with List.Find, which
                // returns the first entry whose date string matches, or null.
                allDateList.ForEach(date =>
                {
                    ReportGetBtypeAnalysisItem itemModel = null;
                    ReportGetBtypeAnalysisItem model = result.statistics.Find(j => j.date == date);
                    // Days absent from the report get a zero-filled item, so the client receives
                    // an unbroken series.
                    if (model == null)
                    {
                        //这一天数据不存在
                        itemModel = new ReportGetBtypeAnalysisItem()
                        {
                            date = date,
                            cusCount = 0,
                            orderCount=0,
                            orderTotal=0,
                            returnCount=0,
                            returnTotal=0
                        };
                    }
                    else
                    {
                        itemModel = model;
                    }
                    // Items are appended in generated order, so the output is sorted by day
                    // whatever order the report used.
                    statisticsList.Add(itemModel);
                });
                // The list is replaced as a whole. Report entries whose date matches no generated
                // key are left out, and so are later entries that repeat an already-matched date.
                result.statistics = statisticsList;
            }
            return result;
        }
        /// <summary>
        /// 根据职员获取客情报表总览
        /// </summary>
        /// <returns></returns>
        public object GetBtypeRelationshipByEmp()
        {
            var data_str = WebHelper.GetRequestParam("data");
            var param = data_str.ParseFormJson<ReportGetBtypeRelationshipByEmpParam>();
            if (param == null)
                throw new ApiException(3000001, "请传入data参数信息");
            DateTime startTime = param.startTime.ToDateTimeIfNull(defaultTime);
            DateTime endTime = param.endTime.ToDateTimeIfNull(DateTime.Now);
            param.startTime = startTime.ToString(dateTimeFormatStr);
            param.endTime = endTime.ToString(dateTimeFormatStr);
            // dateType selects daily or monthly buckets, and text that does not map to the enum
            // falls back to 按月. The enum value is kept in a local here, and the parameter's
            // dateType field is not rewritten.
            ReportGetBtypeRelationshipByEmpDateType param_dateType = param.dateType.ToEnum<ReportGetBtypeRelationshipByEmpDateType>(ReportGetBtypeRelationshipByEmpDateType.按月);
            //判断特殊规则:按日最大查询时间跨度是31天,按月是不限制
            if (param_dateType==ReportGetBtypeRelationshipByEmpDateType.按日)
            {
                // Daily queries are capped at 31 whole days. A span of 31 days and 23 hours has
                // Days 31 and passes; 32 full days fails.
                if ((endTime-startTime).Days>31)
                {
                    throw new ApiException("按日查询时间间隔不能超过一个月");
                }
            }
            // This check runs after the daily cap. A reversed range has a negative Days value, so
            // it passes the cap and is rejected here instead.
            if (startTime > endTime)
            {
                throw new ApiException("开始时间大于结束时间");
            }
            var dataBase = DataBaseHelper.GetDB(shop.ID.ToString());
            IReport report = SyncFactory.GetReport(shop.ID.ToString());
            var result = report.GetBtypeRelationshipByEmp(dataBase, GetRaldalinConfig(), param);
            if (result == null)
                throw new ApiException("根据职员获取客情报表总览接口异常");

            // Unlike in GetBtypeAnalysisByEmp, the rebuild below runs for every span, so the
            // returned statistics hold only items for the generated keys.
            List<ReportGetBtypeRelationshipByEmpStatistics> statisticsList = new List<ReportGetBtypeRelationshipByEmpStatistics>();
            List<string> allDateList = new List<string>();
            // A dateType that is neither 按月 nor 按日 leaves allDateList empty, and the statistics
            // list then comes back empty.
            if (param_dateType == ReportGetBtypeRelationshipByEmpDateType.按月)
            {
                // Monthly keys start at the first of the start month, so a start in the middle of
                // a month still includes that month.
                DateTime i = new DateTime(startTime.Year, startTime.Month, 1);//首月初
                DateTime endMonthLastTime = new DateTime(endTime.Year, endTime.Month, 1);//末月的最后一天
                endMonthLastTime=endMonthLastTime.AddMonths(1);//末月+1
                // Stepping back one second from the start of the following month gives the last
                // second of the end month, which is the loop's inclusive upper limit. For example,
                // a start in month 3 and an end in month 5 yield keys for months 3, 4 and 5.
                endMonthLastTime = endMonthLastTime.AddSeconds(-1);//相对与末月包含末月最后一天

                do
                {
                    // The yyy-MM keys must equal the report's month strings exactly for existing
                    // items to be reused.
                    allDateList.Add(i.ToString("yyy-MM"));
                    i = i.AddMonths(1);
                } while (i <= endMonthLastTime);
            }
            else if (param_dateType == ReportGetBtypeRelationshipByEmpDateType.按日)
            {
                // The daily branch repeats the day-key loop of GetBtypeAnalysisByEmp, bounded by
                // the 31-day cap checked above.
                double i = 0;
                string dateFormat = "yyy-MM-dd";
                var count = (endTime - startTime).Days;
                do
                {
                    allDateList.Add(startTime.AddDays(i).ToString(dateFormat));
                    i++;
                } while (i <= count);
            }
            allDateList.ForEach(date =>
            {
                ReportGetBtypeRelationshipByEmpStatistics itemModel = null;
                // Lookup, zero-filling and ordering work as in GetBtypeAnalysisByEmp, here on
                // month or day keys.
                ReportGetBtypeRelationshipByEmpStatistics model = result.statistics.Find(j => j.date == date);
                // A missing bucket gets zero for both the ordering-customer count and the total
                // customer count.
                if (model == null)
                {
                    //这一天数据不存在
                    itemModel = new ReportGetBtypeRelationshipByEmpStatistics()
                    {
                        date = date,
                        downOrderCusCount = 0,
                        cusTotalCount = 0
                    };
                }
                else
                {
                    itemModel = model;
                }
                statisticsList.Add(itemModel);
            });

            result.statistics = statisticsList;
            return result;
        }
        /// <summary>
        /// 获取职员销售业绩列表
        /// </summary>
        /// <returns></returns>
        public object GetEmpSaleResultList()
        {
            var data_str = WebHelper.GetRequestParam("data");
            var param = data_str.ParseFormJson<ReportGetEmpSaleResultList>();
            if (param == null)
                throw new ApiException(3000001, "请传入data参数信息");
            DateTime startTime = param.startTime.ToDateTimeIfNull(defaultTime);
            DateTime endTime = param.endTime.ToDateTimeIfNull(DateTime.Now);
            // Here the ordering check runs before the write-back and before the paging check, so a
            // reversed range fails without reaching paging or the database.
            if (startTime > endTime)
                throw new ApiException("开始时间不能大于结束时间");
            param.startTime = startTime.ToString(dateTimeFormatStr);
            param.endTime = endTime.ToString(dateTimeFormatStr);
            // Paging is validated only after the time fields are normalized and checked.
            CheckParamPage(param);
            var dataBase = DataBaseHelper.GetDB(shop.ID.ToString());
            var result = SyncFactory.GetReport(shop.ID.ToString()).GetEmpSaleResultList(dataBase, GetRaldalinConfig(), param);
            if (result == null)
                throw new ApiException("获取职员销售业绩列表接口异常");
            return result;
        }
        /// <summary>
        /// 获取经营状况
        /// </summary>
        /// <returns></returns>
        public object GetBusinessStatus()
        {
            var data_str = WebHelper.GetRequestParam("data");
            var param = data_str.ParseFormJson<ReportGetBusinessStatus>();
            if (param == null)
                throw new ApiException(3000001, "请传入data参数信息");
            DateTime startTime = param.startTime.ToDateTimeIfNull(defaultTime);
            DateTime endTime = param.endTime.ToDateTimeIfNull(DateTime.Now);
            // Same default, check and format sequence as GetEmpSaleResultList, but without paging.
            if (startTime > endTime)
                throw new ApiException("开始时间不能大于结束时间");
            param.startTime = startTime.ToString(dateTimeFormatStr);
            param.endTime = endTime.ToString(dateTimeFormatStr);
            var dataBase = DataBaseHelper.GetDB(shop.ID.ToString());
            var result = SyncFactory.GetReport(shop.ID.ToString()).GetBusinessStatus(dataBase, GetRaldalinConfig(), param);
            if (result == null)
                throw new ApiException("获取经营状况接口异常");
            return result;
        }
        /// <summary>
        /// 获取资产分布
        /// </summary>
        /// <returns></returns>
        public object GetAssetDistribution()
        {
            var data_str = WebHelper.GetRequestParam("data");
            var param = data_str.ParseFormJson<ReportGetAssetDistribution>();
            if (param == null)
                throw new ApiException(3000001, "请传入data参数信息");
            DateTime startTime = param.startTime.ToDateTimeIfNull(defaultTime);
            DateTime endTime = param.endTime.ToDateTimeIfNull(DateTime.Now);
            if (startTime > endTime)
                throw new ApiException("开始时间不能大于结束时间");
            param.startTime = startTime.ToString(dateTimeFormatStr);
            param.endTime = endTime.ToString(dateTimeFormatStr);
            // Asset distribution receives the same normalized and ordered period as
            // GetBusinessStatus.
            var dataBase = DataBaseHelper.GetDB(shop.ID.ToString());
            var result = SyncFactory.GetReport(shop.ID.ToString()).GetAssetDistribution(dataBase, GetRaldalinConfig(), param);
            if (result == null)
                throw new ApiException("获取资产分布接口异常");
            return result;
        }
        /// <summary>
        /// 获取资产负债表
        /// </summary>
        /// <returns></returns>
        public object GetBalanceSheet()
        {
            var data_str = WebHelper.GetRequestParam("data");
            var param = data_str.ParseFormJson<ReportGetBalanceSheet>();
            if (param == null)
                throw new ApiException(3000001, "请传入data参数信息");
            // No time defaults or ordering check apply; the parsed ReportGetBalanceSheet goes
            // straight to the report layer.
            var dataBase = DataBaseHelper.GetDB(shop.ID.ToString());
            var result = SyncFactory.GetReport(shop.ID.ToString()).GetBalanceSheet(dataBase, GetRaldalinConfig(), param);
            if (result == null)
                throw new ApiException("获取资产负债表接口异常");
            return result;
        }
        /// <summary>
        /// 获取损益表
        /// </summary>
        /// <returns></returns>
        public object GetIncomeStatement()
        {
            var data_str = WebHelper.GetRequestParam("data");
            var param = data_str.ParseFormJson<ReportGetIncomeStatement>();
            if (param == null)
                throw new ApiException(3000001, "请传入data参数信息");
            DateTime startTime = param.startTime.ToDateTimeIfNull(defaultTime);
            DateTime endTime = param.endTime.ToDateTimeIfNull(DateTime.Now);
            // The income statement uses the same period rules as GetBusinessStatus: defaults, then
            // an ordering check, then the write-back.
            if (startTime > endTime)
                throw new ApiException("开始时间不能大于结束时间");
            param.startTime = startTime.ToString(dateTimeFormatStr);
            param.endTime = endTime.ToString(dateTimeFormatStr);
            var dataBase = DataBaseHelper.GetDB(shop.ID.ToString());
            var result = SyncFactory.GetReport(shop.ID.ToString()).GetIncomeStatement(dataBase, GetRaldalinConfig(), param);
            if (result == null)
                throw new ApiException("获取损益表接口异常");
            return result;
        }

        /// <summary>
        /// 获取经营报表
        /// </summary>
        /// <returns></returns>
        public object GetBusinessReport()
        {
            var data_str = WebHelper.GetRequestParam("data");
            var param = data_str.ParseFormJson<ReportGetBusinessReport>();
            if (param == null)
                throw new ApiException(3000001, "请传入data参数信息");
            DateTime startTime = param.startTime.ToDateTimeIfNull(defaultTime);
            DateTime endTime = param.endTime.ToDateTimeIfNull(DateTime.Now);
            if (startTime > endTime)
                throw new ApiException("开始时间不能大于结束时间");
            param.startTime = startTime.ToString(dateTimeFormatStr);
            param.endTime = endTime.ToString(dateTimeFormatStr);
            var dataBase = DataBaseHelper.GetDB(shop.ID.ToString());
            // Dispatch follows the shared pattern, with the period already validated above.
            var result = SyncFactory.GetReport(shop.ID.ToString()).GetBusinessReport(dataBase, GetRaldalinConfig(), param);
            if (result == null)
                throw new ApiException("获取获取经营报表接口异常");
            return result;
        }
        /// <summary>
        /// 获取重要资产
        /// </summary>
        /// <returns></returns>
        public object GetImportantAsset()
        {
            // No request data is read here; the report method takes only the database and
            // configuration.
            var dataBase = DataBaseHelper.GetDB(shop.ID.ToString());
            var result = SyncFactory.GetReport(shop.ID.ToString()).GetImportantAsset(dataBase, GetRaldalinConfig());
            if (result == null)
                throw new ApiException("获取重要资产接口异常");
            return result;
        }
        /// <summary>
        /// 获取资金分布
        /// </summary>
        /// <returns></returns>
        public object GetMoneyDistribution()
        {
            var dataBase = DataBaseHelper.GetDB(shop.ID.ToString());
            // Like GetImportantAsset, this endpoint takes no request parameter.
            var result = SyncFactory.GetReport(shop.ID.ToString()).GetMoneyDistribution(dataBase, GetRaldalinConfig());
            if (result == null)
                throw new ApiException("获取资金分布接口异常");
            return result;
        }
        /// <summary>
        /// 获取职员销售汇总表
        /// </summary>
        /// <returns></returns>
        public object GetEmployeeSaleSummary()
        {
            var data_str = WebHelper.GetRequestParam("data");
            var param = data_str.ParseFormJson<ReportGetEmployeeSaleSummaryParam>();
            if (param == null)
                throw new ApiException(3000001, "请传入data参数信息");
            DateTime startTime = param.startTime.ToDateTimeIfNull(defaultTime);
            DateTime endTime = param.endTime.ToDateTimeIfNull(DateTime.Now);
            if (startTime > endTime)
                throw new ApiException("开始时间不能大于结束时间");
            // Bounds are written in the date-only format, so the report layer receives whole days.
            // For example, an end bound at 15:00 is sent as that day alone.
            param.startTime = startTime.ToString(dateTimeFormatStr2);
            param.endTime = endTime.ToString(dateTimeFormatStr2);
            // The paging check follows the time normalization, as in GetEmpSaleResultList.
            CheckParamPage(param);
            var dataBase = DataBaseHelper.GetDB(shop.ID.ToString());
            var result = SyncFactory.GetReport(shop.ID.ToString()).GetEmployeeSaleSummary(dataBase,GetRaldalinConfig(),param);
            if (result == null)
                throw new ApiException("获取职员销售汇总表接口异常");
            return result;
        }

        /// <summary>
        /// 查询往来单位激活信息
        /// </summary>
        /// <returns></returns>
        public object GetBTypeActiveInfo()
        {
            var data_str = WebHelper.GetRequestParam("data");
            var param = data_str.ParseFormJson<ReportGetBTypeActiveInfoParam>();
            if (param == null)
                throw new ApiException(3000001, "请传入data参数信息");
            // There is no start-after-end check here. With a reversed range, the month loop below
            // still emits the start month once.
            DateTime startTime = param.startTime.ToDateTimeIfNull(defaultTime);
            DateTime endTime = param.endTime.ToDateTimeIfNull(DateTime.Now);
            param.startTime = startTime.ToString(dateTimeFormatStr);
            param.endTime = endTime.ToString(dateTimeFormatStr);
            // dateType is normalized to a ReportGetBTypeActiveInfoDateType name with 月 as the
            // fallback and written back as text for the report layer.
            param.dateType = param.dateType.ToEnum<ReportGetBTypeActiveInfoDateType>(ReportGetBTypeActiveInfoDateType.月).ToString();
            var dataBase = DataBaseHelper.GetDB(shop.ID.ToString());
            IReport report = SyncFactory.GetReport(shop.ID.ToString());
            var result = report.GetBTypeActiveInfo(dataBase, GetRaldalinConfig(), param);
            if (result == null)
                throw new ApiException("查询往来单位激活信息接口异常");
            List<ReportGetBTypeActiveInfoDetail> statisticsList = new List<ReportGetBTypeActiveInfoDetail>();
            // The series below is built by month whatever dateType holds. It uses the same bounds
            // as GetBtypeRelationshipByEmp: from the first of the start month to the last second
            // of the end month.
            DateTime i = new DateTime(startTime.Year, startTime.Month, 1);//首月初
            DateTime endMonthLastTime = new DateTime(endTime.Year, endTime.Month, 1);//末月的最后一天
            endMonthLastTime = endMonthLastTime.AddMonths(1);//末月+1
            endMonthLastTime = endMonthLastTime.AddSeconds(-1);//相对与末月包含末月最后一天
            List<string> allDateList = new List<string>();
            // Each key is the yyy-MM string of one month, so a range inside a single month gives
            // exactly one key.
            do
            {
                allDateList.Add(i.ToString("yyy-MM"));
                i = i.AddMonths(1);
            } while (i <= endMonthLastTime);

            // Months missing from the report get avgActiveDays 0 and matched entries are reused.
            // Report entries that match no key are dropped when statistics is replaced.
            allDateList.ForEach(date =>
            {
                ReportGetBTypeActiveInfoDetail itemModel = null;
                ReportGetBTypeActiveInfoDetail model = result.statistics.Find(j => j.date == date);
                if (model == null)
                {
                    //这一天数据不存在
                    itemModel = new ReportGetBTypeActiveInfoDetail()
                    {
                        date = date,
                        avgActiveDays = 0
                    };
                }
                else
                {
                    itemModel = model;
                }
                statisticsList.Add(itemModel);
            });
            result.statistics = statisticsList;
            return result;
        }
        #endregion

        #region 大数据统计
        /// <summary>
        /// 获取商品大数据商品数据信息
        /// </summary>
        /// <returns></returns>
        public object GetBigDataProductInfo()
        {
            var data_str = WebHelper.GetRequestParam("data");
            var param = data_str.ParseFormJson<ReportGetBigDataProductInfoParam>();
            if (param == null)
            {
                throw new ApiException(3000001, "请传入data参数信息");
            }
            DateTime startTime = param.startTime.ToDateTimeIfNull(defaultTime);
            DateTime endTime = param.endTime.ToDateTimeIfNull(DateTime.Now);
            param.startTime = startTime.ToString(dateTimeFormatStr);
            param.endTime = endTime.ToString(dateTimeFormatStr);
            if (startTime > endTime)
            {
                throw new ApiException("开始时间大于结束时间");
            }
            // A zero or negative unsaleDays is replaced by 60 after the period has been normalized
            // and checked.
            if (param.unsaleDays <= 0)
            {
                param.unsaleDays = 60;
            }
            var dataBase = DataBaseHelper.GetDB(shop.ID.ToString());
            var result = SyncFactory.GetReport(shop.ID.ToString()).GetBigDataProductInfo(dataBase, GetRaldalinConfig(), param);
            if (result == null)
                throw new ApiException("获取商品大数据商品数据信息接口异常");
            return result;
        }
        /// <summary>
        /// 获取订单金额分布信息
        /// </summary>
        /// <returns></returns>
        public object  GetBigDataBillMoneyDistribution()
        {
            var data_str = WebHelper.GetRequestParam("data");
            // Both distribution endpoints parse the same ReportGetBigDataBase type and normalize
            // its period in the same way.
            var param = data_str.ParseFormJson<ReportGetBigDataBase>();
            if (param == null)
            {
                throw new ApiException(3000001, "请传入data参数信息");
            }
            DateTime startTime = param.startTime.ToDateTimeIfNull(defaultTime);
            DateTime endTime = param.endTime.ToDateTimeIfNull(DateTime.Now);
            param.startTime = startTime.ToString(dateTimeFormatStr);
            param.endTime = endTime.ToString(dateTimeFormatStr);
            if (startTime > endTime)
            {
                throw new ApiException("开始时间大于结束时间");
            }
            var dataBase = DataBaseHelper.GetDB(shop.ID.ToString());
            var result = SyncFactory.GetReport(shop.ID.ToString()).GetBigDataBillMoneyDistribution(dataBase, GetRaldalinConfig(), param);
            if (result == null)
                throw new ApiException("获取订单金额分布信息接口异常");
            return result;
        }
        /// <summary>
        /// 获取订单商品购买数量分布信息
        /// </summary>
        /// <returns></returns>
        public object GetBigDatabillQtyDistribution()
        {
            var data_str = WebHelper.GetRequestParam("data");
            var param = data_str.ParseFormJson<ReportGetBigDataBase>();
            if (param == null)
            {
                throw new ApiException(3000001, "请传入data参数信息");
            }
            DateTime startTime = param.startTime.ToDateTimeIfNull(defaultTime);
            DateTime endTime = param.endTime.ToDateTimeIfNull(DateTime.Now);
            param.startTime = startTime.ToString(dateTimeFormatStr);
            param.endTime = endTime.ToString(dateTimeFormatStr);
            if (startTime > endTime)
            {
                throw new ApiException("开始时间大于结束时间");
            }
            var dataBase = DataBaseHelper.GetDB(shop.ID.ToString());
            // Differs from GetBigDataBillMoneyDistribution only in the report method called and
            // its error text.
            var result = SyncFactory.GetReport(shop.ID.ToString()).GetBigDatabillQtyDistribution(dataBase, GetRaldalinConfig(), param);
            if (result == null)
                throw new ApiException("获取订单商品购买数量分布信息接口异常");
            return result;
        }
        /// <summary>
        /// 获取商品滞销列表接口
        /// </summary>
        /// <returns></returns>
        public object GetBigDataUnsaleProductList()
        {
            var data_str = WebHelper.GetRequestParam("data");
            var param = data_str.ParseFormJson<ReportGetBigDataUnsaleProductParam>();
            if (param == null)
                throw new ApiException(3000001, "请传入data参数信息");
            // The same fallback of 60 applies to unsaleDays. This list has no time bounds to
            // default, but it is paged.
            if (param.unsaleDays <= 0)
            {
                param.unsaleDays = 60;
            }
            CheckParamPage(param);
            var dataBase = DataBaseHelper.GetDB(shop.ID.ToString());
            var result = SyncFactory.GetReport(shop.ID.ToString()).GetBigDataUnsaleProductList(dataBase, GetRaldalinConfig(), param);
            if (result == null)
                throw new ApiException("接口异常");
            return result;
        }
        #endregion

    }
}
