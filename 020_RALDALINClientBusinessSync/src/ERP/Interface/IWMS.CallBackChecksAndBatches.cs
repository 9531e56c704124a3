/*
 * Decides whether a warehouse callback may go ahead for assembly, sales-exchange and
 * purchase-exchange bills, and splits a returned quantity across stock batches. Each check method
 * loads the shop's upload configuration and the bill's outbound and inbound upload statuses,
 * throws WMSException for states it refuses, then returns true only when each configured side has
 * a status that counts. GetGoodsBatchInfo keeps batch lists per shop, product and warehouse in
 * goodsBatchDic, takes an exact batch match first through GetGoodsBatchInfoByNone, then passes the
 * shortfall to one of four allocators chosen by the configured BillGoodsBatchTypeEnum. The
 * allocators lower cached batch quantities in place, so later calls with the same key see the
 * reduced stock, and they lower param.Qty to the part still unallocated.
 */
using RALDALIN.Client.Business.Sync.CustomEx;
using RALDALIN.Client.Business.Sync.RALDALIN;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.APIParam;
using RALDALIN.Client.Model.Enum;
using RALDALIN.Client.Model.QueryParam;
using RALDALIN.Client.Model.QueryResult;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace RALDALIN.Client.Business.Sync.ERP.Interface
{
    public abstract partial class IWMS
    {
        /// <summary>
        /// 组装单校验是否允许回调
        /// 手工回调：出入库时还未确认出库并且还未上载出库（调用之前人工校验）
        /// 上载回调：上载出库的时候还未确认出库并且还未上载出库；上载入库的时候还未确认出库还未上载入库（调用之前统一校验）
        /// 订阅回调：确认出库没有单据则直接通过；确认出入库有回调则直接通过（调用之前人工校验）
        /// </summary>
        /// <param name="db">数据库</param>
        /// <param name="shopId">公司ID</param>
        /// <param name="ERPBillNo">单据编号</param>
        /// <param name="vchType">业务单据类型</param>
        /// <param name="orderType">出入库类型</param>
        /// <returns></returns>
        public virtual bool CheckDisAndAssOrderToPass(IDataBase db, int shopId, string ERPBillNo, int vchType, int orderType)
        {
            // Config rows are fetched for the whole shop with both filters passed as -1, and are
            // narrowed to vchType only after the status checks, so an empty list returns false
            // before any status query runs.
            RaldalinDal raldalinDal = new RaldalinDal();
            List<RaldalinUpOrderBillConfig> list = raldalinDal.GetRaldalinUpOrderBillConfig(db, shopId, -1, -1);
            if (list == null || list.Count == 0)
            {
                //未维护业务单据没有回调出库的情况下无需校验，可直接通过，也不进行回写状态
                return false;
            }

            // Clears parameters left on the shared db object by the config query before the status
            // query adds its own.
            db.ClearParam();
            RaldalinUpOutOrderDal upDal = new RaldalinUpOutOrderDal();
            // Table 0 holds the outbound upload status and table 1 the inbound one.
            DataSet outData = upDal.GetUpOrderDataSet(db, shopId, ERPBillNo, 16, 0);

            // A missing row leaves its status at -1, which the checks below report as an upload
            // failure.
            Int32 oStatus = -1;
            if (outData.Tables[0] != null && outData.Tables[0].Rows.Count > 0)
            {
                oStatus = outData.Tables[0].Rows[0][0].ToInt32IfNull(0);
            }
            Int32 cStatus = -1;
            if (outData.Tables[1] != null && outData.Tables[1].Rows.Count > 0)
            {
                cStatus = outData.Tables[1].Rows[0][0].ToInt32IfNull(0);
            }

            // An outbound callback is refused when there is no outbound row or when the outbound
            // status is already 1 or 2. Any other status, such as 0 or 3, falls through to the
            // configuration check.
            if (orderType == 2)
            {
                if (oStatus == -1)
                {
                    throw new WMSException(-2, string.Format("组装单：{0},出库上载失败，不允回调出库。", ERPBillNo));
                }
                if (oStatus == 1 || oStatus == 2)
                {
                    throw new WMSException(-2, "组装单：" + ERPBillNo + ",已确认出库回调，不允回调出库。");
                }
            }
            // An inbound callback needs an outbound status of 1 or 2 and an inbound row. It also
            // refuses a repeat when cStatus is 1 and oStatus is 2.
            if (orderType == 1)
            {
                if (outData == null || outData.Tables.Count == 0)
                {
                    throw new WMSException(-2, "组装单：" + ERPBillNo + ",还未确认出库回调，不允回调入库。");
                }
                if (oStatus == -1)
                {
                    throw new WMSException(-2, "组装单：" + ERPBillNo + ",出库上载失败，不允回调入库。");
                }
                if (oStatus != 1 && oStatus != 2)
                {
                    throw new WMSException(-2, "组装单：" + ERPBillNo + ",还未确认出库回调，不允回调入库。");
                }
                if (cStatus == -1)
                {
                    throw new WMSException(-2, "组装单：" + ERPBillNo + ",入库上载失败，不允回调入库。");
                }
                if (cStatus == 1 && oStatus == 2)
                {
                    throw new WMSException(-2, "组装单：" + ERPBillNo + ",已确认入库回调，不允回调入库。");
                }
            }

            //维护了出入库单据，在单据存在回调出库时才进行校验
            //有维护出库的单据，在调用出入库API时，出库单据没有确认出库时不允许确认入库
            List<RaldalinUpOrderBillConfig> RaldalinUpList = list.Where(p => p.OrderCode == vchType.ToString()).ToList();
            // With an outbound config, outResult is true when oStatus is above 0 and an inbound
            // row exists. It is also true when oStatus is 0 and cStatus is above 0 but not 3.
            // Example: oStatus 2 with cStatus 0 gives true, and oStatus 0 with cStatus 3 gives
            // false.
            var outConfig = RaldalinUpList.Where(p => p.OrderCode == vchType.ToString() && p.OrderType == 2).FirstOrDefault();
            bool outResult = false;
            if (outConfig != null)
            {
                if (oStatus > 0 && cStatus > -1)
                {
                    outResult = true;
                }
                else if (oStatus == 0 && cStatus > 0 && cStatus != 3)
                {
                    outResult = true;
                }
            }
            // This is the same rule as outResult with the two statuses swapped. Example: oStatus 1
            // with cStatus 0 passes through the second branch, and oStatus -1 never passes either
            // branch.
            var inConfig = RaldalinUpList.Where(p => p.OrderCode == vchType.ToString() && p.OrderType == 1).FirstOrDefault();
            bool inResult = false;
            if (inConfig != null)
            {
                if (cStatus > 0 && oStatus > -1)
                {
                    inResult = true;
                }
                else if (cStatus == 0 && oStatus > 0 && oStatus != 3)
                {
                    inResult = true;
                }
            }

            // Two matching configs require both sides, and exactly one match uses only its own
            // side. If both rows share one OrderType, the missing side's result stays false, so
            // the method returns false. Zero or more than two matches also return false.
            if (RaldalinUpList.Count == 2)
            {
                return outResult && inResult;
            }
            else if (RaldalinUpList.Count == 1)
            {
                if (outConfig != null)
                {
                    return outResult;
                }
                if (inConfig != null)
                {
                    return inResult;
                }
            }
            return false; 
        }

        /// <summary>
        /// 销售换货单校验是否允许回调
        /// 手工回调：出入库时还未确认出库并且还未上载出库（调用之前人工校验）
        /// 上载回调：上载出库的时候还未确认出库并且还未上载出库；上载入库的时候还未确认出库还未上载入库（调用之前统一校验）
        /// 订阅回调：确认出库没有单据则直接通过；确认出入库有回调则直接通过（调用之前人工校验）
        /// </summary>
        /// <param name="db">数据库</param>
        /// <param name="shopId">公司ID</param>
        /// <param name="ERPBillNo">单据编号</param>
        /// <param name="vchType">业务单据类型</param>
        /// <param name="orderType">出入库类型</param>
        /// <returns></returns>
        public virtual bool CheckSaleGoodsExchangeToPass(IDataBase db, int shopId, string ERPBillNo, int vchType, int orderType)
        {
            // Follows the same flow as the assembly check, with 160 passed to GetUpOrderDataSet as
            // the bill kind.
            RaldalinDal raldalinDal = new RaldalinDal();
            List<RaldalinUpOrderBillConfig> list = raldalinDal.GetRaldalinUpOrderBillConfig(db, shopId, -1, -1);
            if (list == null || list.Count == 0)
            {
                //未维护业务单据没有回调出库的情况下无需校验，可直接通过，也不进行回写状态
                return false;
            }

            db.ClearParam();
            RaldalinUpOutOrderDal upDal = new RaldalinUpOutOrderDal();
            DataSet outData = upDal.GetUpOrderDataSet(db, shopId, ERPBillNo, 160, 0);

            // A missing row in either table keeps that status at -1.
            Int32 oStatus = -1;
            if (outData.Tables[0] != null && outData.Tables[0].Rows.Count > 0)
            {
                oStatus = outData.Tables[0].Rows[0][0].ToInt32IfNull(0);
            }
            Int32 cStatus = -1;
            if (outData.Tables[1] != null && outData.Tables[1].Rows.Count > 0)
            {
                cStatus = outData.Tables[1].Rows[0][0].ToInt32IfNull(0);
            }
            // The outbound guards match the assembly check: there must be an outbound row, and its
            // status must not already be 1 or 2.
            if (orderType == 2)
            {
                if (oStatus == -1)
                {
                    throw new WMSException(-2, string.Format("销售换货单：{0},出库上载失败，不允回调出库。", ERPBillNo));
                }
                if (oStatus == 1 || oStatus == 2)
                {
                    throw new WMSException(-2, "销售换货单：" + ERPBillNo + ",已确认出库回调，不允回调出库。");
                }
            }
            // Unlike the assembly check, this branch does not require the outbound side to be
            // uploaded or confirmed. It only refuses a missing inbound row and the repeat case of
            // cStatus 1 with oStatus 2.
            if (orderType == 1)
            {
                if (cStatus == -1)
                {
                    throw new WMSException(-2, "销售换货单：" + ERPBillNo + ",入库上载失败，不允回调入库。");
                }
                if (cStatus == 1 && oStatus == 2)
                {
                    throw new WMSException(-2, "销售换货单：" + ERPBillNo + ",已确认入库回调，不允回调入库。");
                }
            }

            //维护了出入库单据，在单据存在回调出库时才进行校验
            //有维护出库的单据，在调用出入库API时，出库单据没有确认出库时不允许确认入库
            List<RaldalinUpOrderBillConfig> RaldalinUpList = list.Where(p => p.OrderCode == vchType.ToString()).ToList();
            // outResult and inResult use the same thresholds as the assembly check.
            var outConfig = RaldalinUpList.Where(p => p.OrderCode == vchType.ToString() && p.OrderType == 2).FirstOrDefault();
            bool outResult = false;
            if (outConfig != null)
            {
                if (oStatus > 0 && cStatus > -1)
                {
                    outResult = true;
                }
                else if (oStatus == 0 && cStatus > 0 && cStatus != 3)
                {
                    outResult = true;
                }
            }
            var inConfig = RaldalinUpList.Where(p => p.OrderCode == vchType.ToString() && p.OrderType == 1).FirstOrDefault();
            bool inResult = false;
            if (inConfig != null)
            {
                if (cStatus > 0 && oStatus > -1)
                {
                    inResult = true;
                }
                else if (cStatus == 0 && oStatus > 0 && oStatus != 3)
                {
                    inResult = true;
                }
            }

            // Example with only an inbound config, oStatus -1 and cStatus 1: the inbound guards
            // above pass, but inResult stays false because oStatus > -1 fails, so the method
            // returns false.
            if (RaldalinUpList.Count == 2)
            {
                return outResult && inResult;
            }
            else if (RaldalinUpList.Count == 1)
            {
                if (outConfig != null)
                {
                    return outResult;
                }
                if (inConfig != null)
                {
                    return inResult;
                }
            }
            return false;
        }

        /// <summary>
        /// 采购换货单校验是否允许回调
        /// 手工回调：出入库时还未确认出库并且还未上载出库（调用之前人工校验）
        /// 上载回调：上载出库的时候还未确认出库并且还未上载出库；上载入库的时候还未确认出库还未上载入库（调用之前统一校验）
        /// 订阅回调：确认出库没有单据则直接通过；确认出入库有回调则直接通过（调用之前人工校验）
        /// </summary>
        /// <param name="db">数据库</param>
        /// <param name="shopId">公司ID</param>
        /// <param name="ERPBillNo">单据编号</param>
        /// <param name="vchType">业务单据类型</param>
        /// <param name="orderType">出入库类型</param>
        /// <returns></returns>
        public virtual bool CheckBuyGoodsExchangeToPass(IDataBase db, int shopId, string ERPBillNo, int vchType, int orderType)
        {
            // Follows the same flow as the sales-exchange check, with 161 passed to
            // GetUpOrderDataSet.
            RaldalinDal raldalinDal = new RaldalinDal();
            List<RaldalinUpOrderBillConfig> list = raldalinDal.GetRaldalinUpOrderBillConfig(db, shopId, -1, -1);
            if (list == null || list.Count == 0)
            {
                //未维护业务单据没有回调出库的情况下无需校验，可直接通过，也不进行回写状态
                return false;
            }
            db.ClearParam();//校验之前先清空参数
            RaldalinUpOutOrderDal upDal = new RaldalinUpOutOrderDal();
            DataSet outData = upDal.GetUpOrderDataSet(db, shopId, ERPBillNo, 161, 0);

            // Statuses default to -1 when their table has no row.
            Int32 oStatus = -1;
            if (outData.Tables[0] != null && outData.Tables[0].Rows.Count > 0)
            {
                oStatus = outData.Tables[0].Rows[0][0].ToInt32IfNull(0);
            }
            Int32 cStatus = -1;
            if (outData.Tables[1] != null && outData.Tables[1].Rows.Count > 0)
            {
                cStatus = outData.Tables[1].Rows[0][0].ToInt32IfNull(0);
            }

            if (orderType == 2)
            {
                if (oStatus == -1)
                {
                    throw new WMSException(-2, string.Format("采购换货单：{0},出库上载失败，不允回调出库。", ERPBillNo));
                }
                if (oStatus == 1 || oStatus == 2)
                {
                    throw new WMSException(-2, "采购换货单：" + ERPBillNo + ",已确认出库回调，不允回调出库。");
                }
            }
            // As in the sales-exchange check, an inbound callback does not depend on the outbound
            // status except in the repeat case of cStatus 1 with oStatus 2.
            if (orderType == 1)
            {
                if (cStatus == -1)
                {
                    throw new WMSException(-2, "采购换货单：" + ERPBillNo + ",入库上载失败，不允回调入库。");
                }
                if (cStatus == 1 && oStatus == 2)
                {
                    throw new WMSException(-2, "采购换货单：" + ERPBillNo + ",已确认入库回调，不允回调入库。");
                }
            }

            //维护了出入库单据，在单据存在回调出库时才进行校验
            //有维护出库的单据，在调用出入库API时，出库单据没有确认出库时不允许确认入库
            List<RaldalinUpOrderBillConfig> RaldalinUpList = list.Where(p => p.OrderCode == vchType.ToString()).ToList();
            // A config row counts as outbound when OrderType is 2 and as inbound when it is 1.
            var outConfig = RaldalinUpList.Where(p => p.OrderCode == vchType.ToString() && p.OrderType == 2).FirstOrDefault();
            bool outResult = false;
            if (outConfig != null)
            {
                if (oStatus > 0 && cStatus > -1)
                {
                    outResult = true;
                }
                else if (oStatus == 0 && cStatus > 0 && cStatus != 3)
                {
                    outResult = true;
                }
            }
            var inConfig = RaldalinUpList.Where(p => p.OrderCode == vchType.ToString() && p.OrderType == 1).FirstOrDefault();
            bool inResult = false;
            if (inConfig != null)
            {
                if (cStatus > 0 && oStatus > -1)
                {
                    inResult = true;
                }
                else if (cStatus == 0 && oStatus > 0 && oStatus != 3)
                {
                    inResult = true;
                }
            }

            // Example with both configs and both statuses at 3: the first branch of each rule
            // holds (3 > 0 and 3 > -1), so the method returns true.
            if (RaldalinUpList.Count == 2)
            {
                return outResult && inResult;
            }
            else if (RaldalinUpList.Count == 1)
            {
                if (outConfig != null)
                {
                    return outResult;
                }
                if (inConfig != null)
                {
                    return inResult;
                }
            }
            return false;
        }

        /// <summary>
        /// 获取仓储返回批次详情信息
        /// </summary>
        /// <param name="db"></param>
        /// <param name="shopId"></param>
        /// <param name="row"></param>
        /// <param name="orderTypeCode"></param>
        /// <param name="vchtype"></param>
        /// <param name="backDetail"></param>
        /// <returns></returns>
        public virtual List<GoodsBatchQuery> GetGoodsBatchInfoList(IDataBase db, int shopId, DataRow row, string orderTypeCode, int vchtype, ParamCallBackDetail backDetail)
        {
            // The base version yields no batches. Because the method is virtual, it can be
            // overridden.
            return new List<GoodsBatchQuery>();
        }

        /// <summary>
        /// 根据商品ID，获取仓储返回的批次信息
        /// </summary>
        /// <param name="db"></param>
        /// <param name="shopId">公司ID</param>
        /// <param name="erpVchType">ERP单据类型</param>
        /// <param name="orderType">出入库类型 1入，2出</param>
        /// <param name="param">查询条件</param>
        /// <returns></returns>
        public virtual List<GoodsBatchQuery> GetGoodsBatchInfo(IDataBase db, int shopId, string erpVchType, int orderType, QueryGoodsBatchParam param)
        {
            // Stays None, which skips the strategy step, unless the upload setup names another
            // strategy.
            BillGoodsBatchTypeEnum type = BillGoodsBatchTypeEnum.None;

            // Example key: shopId 5, ptypeId 101 and ktypeId 3 give "5_101_3". Entries in
            // goodsBatchDic persist across calls, so stock used by one call stays used for the
            // next call with the same key.
            string key = string.Format("{0}_{1}_{2}", shopId, param.ptypeId, param.ktypeId);
            List<GoodsBatchQuery> queryGoodsBatch = null;
            if (goodsBatchDic.ContainsKey(key))
            {
                queryGoodsBatch = goodsBatchDic[key];
            }

            List<GoodsBatchQuery> goodsBatch = new List<GoodsBatchQuery>();
            // An empty cached list is treated like a miss and reloaded.
            if (queryGoodsBatch == null || queryGoodsBatch.Count == 0)//如果内存没有查库
            {
                // The base GetGoodsBatchInfoByPtype returns null, so without an override this path
                // ends in the fallback entry below.
                queryGoodsBatch = GetGoodsBatchInfoByPtype(db, param, erpVchType.ToInt32IfNull(0));
                if (queryGoodsBatch == null || queryGoodsBatch.Count == 0)
                {
                    // Fallback: the whole request is reported as not found under the requested
                    // batch fields, and nothing is cached on this path.
                    goodsBatch.Add(new GoodsBatchQuery()
                    {
                        JobNumber = param.jobNumber,
                        UsefulEndDate = param.usefulEndDate,
                        OutFactoryDate = param.outFactoryDate,
                        qty = param.Qty,
                        notFoundQty = param.Qty,
                        ptypeId = param.ptypeId,
                        ktypeId = param.ktypeId,
                        productIsUpdate = true
                    });
                    return goodsBatch;//没有找到库存,默认返回一笔
                }
            }

            // oldQty keeps the requested amount because param.Qty is lowered below and by the
            // allocators. The final remainder is measured against oldQty.
            decimal oldQty = param.Qty;
            GoodsBatchQuery goodsBatchQuery = GetGoodsBatchInfoByNone(db, param, queryGoodsBatch);//首先_按同时符合批号,生产日期与有效之期的库存扣库
            // A full exact match ends here. The list stored under the key is the same object whose
            // quantities were just lowered.
            if (goodsBatchQuery != null && goodsBatchQuery.qty == param.Qty)
            {
                goodsBatchDic.Remove(key);
                goodsBatchDic.Add(key, queryGoodsBatch);

                goodsBatch.Add(goodsBatchQuery);
                return goodsBatch;
            }
            if (goodsBatchQuery == null)
            {
                goodsBatchQuery = new GoodsBatchQuery();
            }

            // A match with quantity 0 is left out of the output.
            if (goodsBatchQuery.qty > 0)
            {
                goodsBatch.Add(goodsBatchQuery);
            }

            // Example: a request of 10 with 4 matched leaves param.Qty at 6 for the strategy. The
            // caller's param object keeps this change.
            param.Qty = param.Qty - goodsBatchQuery.qty;
            // GetUpOrderConfig supplies the strategy for this bill type and direction. A missing
            // setup or a blank value keeps None, and None is also the fallback passed to ToEnum.
            UpOrderSetup setup = GetUpOrderConfig(db, shopId, erpVchType, orderType);
            if (setup != null && !setup.BillGoodsBatchType.IsNullOrEmpty())
            {
                type = setup.BillGoodsBatchType.ToEnum<BillGoodsBatchTypeEnum>(BillGoodsBatchTypeEnum.None);
            }

            List<GoodsBatchQuery> result = new List<GoodsBatchQuery>();
            // Go by the helpers, not the case names. OrderByQtyASC walks batches by descending
            // qty, OrderByUsefulEndDateASC by ascending GoodsOrderID, OrderByUsefulEndDateDESC by
            // ascending UsefulEndDate, and OrderByOutFactoryDateASC by ascending OutFactoryDate.
            // None allocates nothing, so the whole shortfall goes to the remainder step.
            switch (type)
            {
                case BillGoodsBatchTypeEnum.None:
                    break;
                case BillGoodsBatchTypeEnum.OrderByQtyASC:
                    result = GetGoodsBatchInfoByQtyMax(db, param, queryGoodsBatch);
                    break;
                case BillGoodsBatchTypeEnum.OrderByUsefulEndDateASC:
                    result = GetGoodsBatchInfoByEarliest(db, param, queryGoodsBatch);
                    break;
                case BillGoodsBatchTypeEnum.OrderByUsefulEndDateDESC:
                    result = GetGoodsBatchInfoByEndDate(db, param, queryGoodsBatch);
                    break;
                case BillGoodsBatchTypeEnum.OrderByOutFactoryDateASC:
                    result = GetGoodsBatchInfoByOutDate(db, param, queryGoodsBatch);
                    break;
            }
            if (result != null && result.Count > 0)
            {
                goodsBatch.AddRange(result);
            }
            // The list is stored after allocation, so the next call for this key starts from the
            // reduced quantities.
            goodsBatchDic.Remove(key);
            goodsBatchDic.Add(key, queryGoodsBatch);

            // Example: a request of 10, an exact match of 4 and 5 more from the strategy sum to 9.
            // That leaves a remainder of 1 that no batch could cover.
            decimal remainder = goodsBatch.Sum(p => p.qty);//计算使用过的库存数量
            remainder = oldQty - remainder;//应发 - 使用数量 = 剩余数量 
            if (remainder > 0)//如果大于0，把剩余数量补入批次
            {
                goodsBatch = goodsBatch == null ? new List<GoodsBatchQuery>() : goodsBatch;

                //解决批号，生产日期，有效之期，任意有值为空时，可能造成对应产品出现负库存
                var c = goodsBatch.FirstOrDefault(p => p.JobNumber == param.jobNumber && p.UsefulEndDate == param.usefulEndDate && p.OutFactoryDate == param.outFactoryDate);
                if (c == null)
                {
                    goodsBatch.Add(new GoodsBatchQuery()
                    {
                        JobNumber = param.jobNumber,
                        UsefulEndDate = param.usefulEndDate,
                        OutFactoryDate = param.outFactoryDate,
                        qty = remainder,
                        notFoundQty = remainder,
                        ptypeId = param.ptypeId,
                        ktypeId = param.ktypeId,
                        productIsUpdate = true
                    });
                }
                else
                {
                    c.qty = c.qty + remainder; //解决借10个，借不出，多减库存问题                    
                    c.notFoundQty = remainder; //标记没有借出库存笔数
                    c.productIsUpdate = true;  //标记没有更新过库存

                    // Removing and re-adding the entry moves it to the end of the list.
                    goodsBatch.Remove(c);
                    goodsBatch.Add(c);
                }
            }
            return goodsBatch;
        }

        /// <summary>
        /// 根据商品ID，仓位ID，查询进仓储系统的库存信息
        /// </summary>
        /// <param name="db"></param>
        /// <param name="param"></param>
        /// <param name="vchtype">用于查询单据对应的库存</param>
        /// <returns></returns>
        public virtual List<GoodsBatchQuery> GetGoodsBatchInfoByPtype(IDataBase db, QueryGoodsBatchParam param, int vchtype = 0)
        {
            return null;
        }

        /// <summary>
        /// Finds the entry matching the requested batch fields through CheckGoodsBatch. It then
        /// charges the full requested quantity against every cached entry with the same JobNumber,
        /// OutFactoryDate and UsefulEndDate, floored at 0, and caps the returned qty at the
        /// request. Example: a request of 10 against a cached batch of 15 leaves 5 in the cache,
        /// and against a batch of 4 it leaves 0.
        /// </summary>
        public virtual GoodsBatchQuery GetGoodsBatchInfoByNone(IDataBase db, QueryGoodsBatchParam param, List<GoodsBatchQuery> queryGoodsBatch)
        {
            //解决批号，生产日期，有效之期，任意有值为空时，可能造成对应产品出现负库存
            GoodsBatchQuery goodsBatch = CheckGoodsBatch(db, param, queryGoodsBatch);
            // The cache is charged only when CheckGoodsBatch reports stock above 0.
            if (goodsBatch.qty > 0)
            {
                queryGoodsBatch.ForEach(p =>
                {
                    if (p.JobNumber == goodsBatch.JobNumber && p.OutFactoryDate == goodsBatch.OutFactoryDate && p.UsefulEndDate == goodsBatch.UsefulEndDate)
                    {
                        p.qty = p.qty - param.Qty;
                        p.qty = p.qty < 0 ? 0 : p.qty;
                    }
                });
            }
            // The returned qty never exceeds param.Qty. GetGoodsBatchInfo treats equality as a
            // full match.
            if (goodsBatch.qty >= param.Qty)
            {
                goodsBatch.qty = param.Qty;
            }
            return goodsBatch;
        }

        /// <summary>
        /// 按库存笔数最多，从大到小分配批次
        /// </summary>
        /// <param name="db"></param>
        /// <param name="param"></param>
        /// <param name="queryGoodsBatch"></param>
        /// <returns></returns>
        public virtual List<GoodsBatchQuery> GetGoodsBatchInfoByQtyMax(IDataBase db, QueryGoodsBatchParam param, List<GoodsBatchQuery> queryGoodsBatch)
        {
            List<GoodsBatchQuery> goodsBatch = new List<GoodsBatchQuery>();
            decimal oldQty;
            // Batches are taken largest first. OrderByDescending sorts the whole list before the
            // loop, so changing qty inside it does not reorder anything. This allocator does not
            // skip batches with qty 0 or less, so an empty batch adds an entry of qty 0 and leaves
            // param.Qty unchanged.
            foreach (GoodsBatchQuery batch in queryGoodsBatch.OrderByDescending(p => p.qty))
            {
                GoodsBatchQuery bat = new GoodsBatchQuery();
                // bat is the entry handed back, while batch is the cached object, which is reduced
                // in place.
                bat = batch.Copy<GoodsBatchQuery>();

                oldQty = batch.qty;
                // Example: with batches 5 and 3 and a request of 7, the 5 goes fully (bat 5, cache
                // 0, param.Qty 2). The 3 then covers the remaining 2 (bat 2, cache 1), and the
                // loop stops.
                batch.qty = batch.qty - param.Qty; ;
                if (batch.qty >= 0)//如果库存大于等于数量
                {
                    bat.qty = param.Qty;
                    goodsBatch.Add(bat);//插入
                    break;//如果库存大于等于数量，结束外层for循环
                }

                //因为批次库存没有数量大，恢复成初始值
                bat.qty = oldQty;
                // The overshoot, now negative in batch.qty, becomes the quantity still owed.
                param.Qty = Math.Abs(batch.qty);

                batch.qty = batch.qty < 0 ? 0 : batch.qty;
                goodsBatch.Add(bat);
            }

            // If stock runs out, the loop ends with param.Qty holding the shortfall. The caller's
            // remainder step covers that amount.
            return goodsBatch;
        }

        /// <summary>
        /// 按流水号最小，从小到大分配批次
        /// </summary>
        /// <param name="db"></param>
        /// <param name="param"></param>
        /// <param name="queryGoodsBatch"></param>
        /// <returns></returns>
        public virtual List<GoodsBatchQuery> GetGoodsBatchInfoByEarliest(IDataBase db, QueryGoodsBatchParam param, List<GoodsBatchQuery> queryGoodsBatch)
        {
            List<GoodsBatchQuery> goodsBatch = new List<GoodsBatchQuery>();
            decimal oldQty;
            // Batches are walked by GoodsOrderID converted with ToInt, skipping any with no stock
            // left. Each batch is taken up to the request, and the rest is carried forward, as in
            // GetGoodsBatchInfoByQtyMax.
            foreach (GoodsBatchQuery batch in queryGoodsBatch.OrderBy(p => p.GoodsOrderID.ToInt()))
            {
                if (batch.qty <= 0)
                {
                    continue;
                }
                GoodsBatchQuery bat = new GoodsBatchQuery();
                bat = batch.Copy<GoodsBatchQuery>();

                oldQty = batch.qty;
                batch.qty = batch.qty - param.Qty; ;
                // A batch that covers the rest receives exactly param.Qty and stops the walk.
                if (batch.qty >= 0)//如果库存大于等于数量
                {
                    bat.qty = param.Qty;
                    goodsBatch.Add(bat);//插入
                    break;//如果库存大于等于数量，结束外层for循环
                }

                //因为批次库存没有数量大，恢复成初始值
                bat.qty = oldQty;
                // Example: a batch of 2 against a request of 6 leaves -4, so 4 is carried to the
                // next batch and this batch is floored to 0.
                param.Qty = Math.Abs(batch.qty);

                batch.qty = batch.qty < 0 ? 0 : batch.qty;
                goodsBatch.Add(bat);
            }

            return goodsBatch;
        }

        /// <summary>
        /// 按有效期最小，从小到大分配批次
        /// </summary>
        /// <param name="db"></param>
        /// <param name="param"></param>
        /// <param name="queryGoodsBatch"></param>
        /// <returns></returns>
        public virtual List<GoodsBatchQuery> GetGoodsBatchInfoByEndDate(IDataBase db, QueryGoodsBatchParam param, List<GoodsBatchQuery> queryGoodsBatch)
        {
            List<GoodsBatchQuery> goodsBatch = new List<GoodsBatchQuery>();
            decimal oldQty;
            // Batches are walked from the earliest UsefulEndDate, skipping any with no stock left.
            foreach (GoodsBatchQuery batch in queryGoodsBatch.OrderBy(p => p.UsefulEndDate))
            {
                if (batch.qty <= 0)
                {
                    continue;
                }
                GoodsBatchQuery bat = new GoodsBatchQuery();
                bat = batch.Copy<GoodsBatchQuery>();

                oldQty = batch.qty;
                batch.qty = batch.qty - param.Qty; ;
                if (batch.qty >= 0)//如果库存大于等于数量
                {
                    bat.qty = param.Qty;
                    goodsBatch.Add(bat);//插入
                    break;//如果库存大于等于数量，结束外层for循环
                }

                //因为批次库存没有数量大，恢复成初始值
                bat.qty = oldQty;
                // The negative difference turns into the amount still owed, and the batch is then
                // floored to 0.
                param.Qty = Math.Abs(batch.qty);

                batch.qty = batch.qty < 0 ? 0 : batch.qty;
                goodsBatch.Add(bat);
            }

            // Any amount left in param.Qty after the last batch is covered by the caller's
            // remainder step.
            return goodsBatch;
        }

        /// <summary>
        /// 按出厂日期最小，从小到大分配批次
        /// </summary>
        /// <param name="db"></param>
        /// <param name="param"></param>
        /// <param name="queryGoodsBatch"></param>
        /// <returns></returns>
        public virtual List<GoodsBatchQuery> GetGoodsBatchInfoByOutDate(IDataBase db, QueryGoodsBatchParam param, List<GoodsBatchQuery> queryGoodsBatch)
        {
            List<GoodsBatchQuery> goodsBatch = new List<GoodsBatchQuery>();
            decimal oldQty;
            // Batches are walked from the earliest OutFactoryDate, skipping any with no stock
            // left.
            foreach (GoodsBatchQuery batch in queryGoodsBatch.OrderBy(p => p.OutFactoryDate))
            {
                if (batch.qty <= 0)
                {
                    continue;
                }
                GoodsBatchQuery bat = new GoodsBatchQuery();
                bat = batch.Copy<GoodsBatchQuery>();

                oldQty = batch.qty;
                // Example: a batch of 8 against a request of 3 leaves 5 in the cache and returns
                // an entry of 3.
                batch.qty = batch.qty - param.Qty; ;
                if (batch.qty >= 0)//如果库存大于等于数量
                {
                    bat.qty = param.Qty;
                    goodsBatch.Add(bat);//插入
                    break;//如果库存大于等于数量，结束外层for循环
                }

                //因为批次库存没有数量大，恢复成初始值
                bat.qty = oldQty;
                param.Qty = Math.Abs(batch.qty);

                batch.qty = batch.qty < 0 ? 0 : batch.qty;
                goodsBatch.Add(bat);
            }

            // The returned entries sum to what was allocated, and param.Qty holds whatever stock
            // could not cover.
            return goodsBatch;
        }
    }
}
