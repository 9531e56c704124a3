/*
 * Reads stock batches from the local ERP database and creates warehouse delivery bills through the
 * remote API. The three batch lookups share one stored-procedure call, pick a single row by their
 * own ordering, and turn it into a GoodsBatchQuery with BatchToEntity. AddStockDelivery first
 * resolves the ERP settings and customer, then builds the header with GetIndexParam and the lines
 * with GetDetialParam, and only then submits. Results and failures come back as strings, where an
 * empty string means there is nothing to report.
 */
using RALDALIN.Client.Business.Sync.ERP.Version.CM;
using RALDALIN.Client.Business.Sync.ERP.Version.GM.T9V208;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Infrastructure.Log;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.APIResult;
using RALDALIN.Client.Model.Common;
using RALDALIN.Client.Model.LANMENEX;
using RALDALIN.Client.Model.QueryParam;
using RALDALIN.Client.Model.QueryResult;
using RALDALIN.SDK.RENMETRA;
using RALDALIN.SDK.RENMETRA.ModelParam;
using RALDALIN.SDK.RENMETRA.ModelResult;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace RALDALIN.Client.Business.Sync.ERP.Version.GM.T9V210
{
    public class Stock : T9V208.Stock
    {
        /// <summary>
        /// Passed to the existence check in GetIndexParam, so a bill number already stored under
        /// this type is not submitted a second time.
        /// </summary>
        public const string billtype = "47"; //单据类型
        /// <summary>
        /// Every parameter is added to db before the procedure runs, so the same db instance must
        /// not carry parameters left over from another call. The supplier, expiry-range and
        /// location filters are sent as empty strings.
        /// </summary>
        protected virtual DataTable getGoodsBatch(IDataBase db, QueryGoodsBatchParam param)
        {
            // The value is fixed at 11, so every lookup is made as a sales delivery, whatever bill
            // the caller is building.
            db.AddInParam("Vchtype", 11); //查询条件 11 表示销售出库 22 退货入库
            db.AddInParam("cMode", param.cMode); //数量模式
            db.AddInParam("sPtypeID", param.ptypeId); //商品内码，多个用逗号连接
            db.AddInParam("sKtypeID", param.ktypeId); //仓库内码，多个用逗号连接
            //这几个字段是判断供应商，暂时不用
            db.AddInParam("sBWTypeID", ""); //供应商类型 ID查询
            db.AddInParam("sCustom1", ""); //A供应商 
            db.AddInParam("sCustom2", ""); //B供应商 
            db.AddInParam("sCustom3", ""); //C供应商 
            db.AddInParam("sCustom4", ""); //D供应商 
            db.AddInParam("sProDate", ""); //有效批号时间范围:"", "1"判断商品过期,"2"判断商品是否近效,‘3’只读取过期数据
            db.AddInParam("sPSTypeID", ""); //查询仓位数量ID列表，多个逗号连接
            db.AddInParam("operatorid", "00001"); //工号，本系统传默认“00001”
            // Returns every matching batch row with its quantity. Callers treat null and an empty
            // table the same way.
            return db.GetDataTableByProc("P_XIWA_PTypeCustomQtyList"); //获取商品批次和对应的数量
        }
        /// <summary>
        /// Picks the batch whose ProDate sorts first in ascending order, which is the earliest
        /// expiry.
        /// </summary>
        public override GoodsBatchQuery GetGoodsBatchInfoByEndDate(IDataBase db, QueryGoodsBatchParam param)
        {
            DataTable dt = getGoodsBatch(db, param);
            if (dt == null || dt.Rows.Count == 0)
            {
                return null;
            }
            dt.DefaultView.Sort = "ProDate ASC"; //按有效期从早到晚排序
            // DefaultView.Sort only orders the view, and the table's Rows keep their old order.
            // Copying the view into a new table makes Rows[0] the first row after sorting.
            dt = dt.DefaultView.ToTable();
            DataRow dr = dt.Rows[0];
            return BatchToEntity(db, dr);
        }

        /// <summary>
        /// Uses the procedure's own row order with no re-sort, taking whichever row comes back
        /// first.
        /// </summary>
        public override GoodsBatchQuery GetGoodsBatchInfoByEarliest(IDataBase db, QueryGoodsBatchParam param)
        {
            DataTable dt = getGoodsBatch(db, param); //按系统默认返回
            if (dt == null || dt.Rows.Count == 0)
            {
                return null;
            }
            DataRow dr = dt.Rows[0];
            return BatchToEntity(db, dr);
        }

        public override GoodsBatchQuery GetGoodsBatchInfoByQtyMax(IDataBase db, QueryGoodsBatchParam param)
        {
            DataTable dt = getGoodsBatch(db, param);
            if (dt == null || dt.Rows.Count == 0)
            {
                return null;
            }
            // For example, rows with Qty 5, 12 and 8 are reordered to 12, 8, 5, so the batch
            // holding 12 is chosen.
            dt.DefaultView.Sort = "Qty desc"; //按库存数从大到小排序
            dt = dt.DefaultView.ToTable();
            DataRow dr = dt.Rows[0];
            return BatchToEntity(db, dr);
        }
        /// <summary>
        /// Maps one procedure row to the result. The two auxiliary properties need one extra query
        /// each, and only when their id column is not blank.
        /// </summary>
        protected virtual GoodsBatchQuery BatchToEntity(IDataBase db, DataRow dr)
        {
            GoodsBatchQuery model = new GoodsBatchQuery
            {
                UsefulEndDate = dr["ProDate"].ToString(), //批次截止日期
                JobNumber = dr["BlockNo"].ToString(), //批次号
            };
            //辅助属性1
            string Custom1 = dr["FTypeID"].ToString();
            if (!string.IsNullOrWhiteSpace(Custom1))
            {
                // Doubling single quotes keeps the id inside the SQL string literal. For example,
                // an id of a'b becomes a''b.
                model.Custom1 = db.GetDataTable("Select TypeId as Id,UserCode as [No],FullName as [Name] From Custom1 where TypeId='" + Custom1.Replace("'", "''") + "'").ToEntity<NoAndName>();
            };
            //辅助属性2
            string Custom2 = dr["STypeID"].ToString();
            if (!string.IsNullOrWhiteSpace(Custom2))
            {
                model.Custom2 = db.GetDataTable("Select TypeId as Id,UserCode as [No],FullName as [Name] From Custom2 where TypeId='" + Custom2.Replace("'", "''") + "'").ToEntity<NoAndName>();
            };
            // Custom3 and Custom4 are copied as raw id strings, with no lookup like the one used
            // for the first two properties.
            model.Custom3 = dr["c3TypeId"].ToString();
            model.Custom4 = dr["c4TypeId"].ToString();
            return model;
        }

        public override string AddStockDelivery(IDataBase db, RaldalinConfig cfg, StockDelivery bill)
        {
            try
            {
                // The shop's ERP config is loaded first, because its BTypeId is the fallback
                // customer when the e-shop user has no matched ERP customer.
                RaldalinConfigErp erpcfg = SyncFactory.GetConfig(cfg.shopID.ToString()).GetErpType(db, cfg);
                BtypeInfo btype = CustomerMemberRouter.GetErpBtypeByEcShopUserId(db, cfg, bill.userId);
                if (btype == null)
                {
                    btype = CustomerMemberRouter.GetBtypeInfoByBTypeID(db, cfg, erpcfg.BTypeId); //无匹配的则用默认
                }
                // Returns the config that the header and detail builders read, with its customer,
                // warehouse and employee info filled in.
                erpcfg = OrderImportUtil.GetOrderErpCfg(db, erpcfg, btype, cfg, bill.empId, bill.storageId);
                // A null header means this bill number already exists. The method then returns "",
                // the same value as a successful add, so callers cannot tell the two cases apart.
                var index = GetIndexParam(db, cfg, erpcfg, bill); //指接返回空(已存在生成的出库记录时)，所以要判断
                if (index == null)
                {
                    return "";
                }
                var errInfo = "";
                // Details are built only after the duplicate check passes. If any line fails, the
                // error text is returned and the API is never called.
                index.detail = GetDetialParam(db, cfg, erpcfg, bill.billDetail, out errInfo); //有错误信息则返回
                if (!string.IsNullOrEmpty(errInfo))
                {
                    return errInfo;
                }
                RENMETRAApiHelper helper = new RENMETRAApiHelper();
                var api = helper.GetCMSQSDK(db, cfg);
                // An isDraft of 0 selects template 0, and any other value selects 6.
                int tmpId = bill.isDraft == 0 ? 0 : 6;
                var result = api.StockDeliveryAdd(index, tmpId);
                // Both a null result and a code of zero or less count as failure.
                if (result == null || result.code <= 0)
                {
                    return "单据新增失败，错误消息:" + result?.message + "，API返回信息：" + result?.response?.Select(i => i.errormessage).ToJoinString(',');
                }
                return "";
            }
            catch (Exception ex)
            {
                // Exceptions, including the one thrown for an empty bill number, are logged and
                // their message is returned, so nothing is rethrown to the caller.
                OrderImportUtil.WriteLog(cfg, $"新增仓库出库单异常", ex);
                return ex.Message;
            }
        }
        /// <summary>
        /// 转换参数对象
        /// </summary>
        /// <param name="cfg"></param>
        /// <param name="erpcfg"></param>
        /// <param name="index"></param>
        /// <returns>返回null，则存在相同单据</returns>
        protected virtual ParamStockDeliveryAdd GetIndexParam(IDataBase db, RaldalinConfig cfg, RaldalinConfigErp erpcfg, StockDelivery index)
        {
            // Throws when the number is missing, before any database work is done.
            var billNo = index.billNo;
            if (string.IsNullOrEmpty(billNo))
            {
                throw new CMSQAPIException("单据编号不能为空");
            }
            //检查该单是否存在
            DataTable dt1 = new Order().ExistsBill(db, billNo, billtype);
            // Any matching row means the bill was already created, so null is returned and nothing
            // else is built.
            if (dt1 != null && dt1.Rows.Count > 0)
            {
                return null;
            }
            // The remark is cut to a limit of 250 and then filtered for special characters before
            // it goes into summary.
            var remark = OrderImportUtil.SubOrderCommentLength(index.remark, 250);
            // A null billDate falls back to the current date, and the same yyyy-MM-dd string fills
            // both date and LogOnDate.
            var tradeid = index.billDate.ToDateTimeIfNull(DateTime.Now).ToString("yyyy-MM-dd");
            var indexParam = new ParamStockDeliveryAdd
            {
                busercode = erpcfg.BtypeInfo?.BUserCode ?? "",
                bfullname = erpcfg.BtypeInfo?.BFullName ?? "",
                userdefined03 = billNo, //自定义属性3，modocde网店单据号
                date = tradeid,
                number = billNo,
                summary = CMOrderImportUtil.SpecialCharactersFilter(remark),
                kusercode = erpcfg.KtypeInfo?.KUserCode ?? "",
                kfullname = erpcfg.KtypeInfo?.KFullName ?? "",
                eusercode = erpcfg.EtypeInfo?.EUserCode ?? "",
                efullname = erpcfg.EtypeInfo?.EFullName ?? "",
                dusercode = erpcfg.EtypeInfo?.DUserCode ?? "",
                dfullname = erpcfg.EtypeInfo?.DFullName ?? "",
                inputno = erpcfg.EtypeInfo?.EFullName ?? "",
                billtype = 0,// 单据类型。0、仓库出库单；10、仓库入库单；20、仓库调拨单；30、销售出库单；40、采购销退单；50、采购入库单；60、销售退货单；70、采购退货单；80、盘点单；90、零售开单；100、零售退货单；。
                LogOnDate = tradeid,
            };
            return indexParam;
        }
        /// <summary>
        /// Returns null with errInfo set at the first line whose SKU has no product mapping, and
        /// any lines already built are dropped. Otherwise errInfo stays "".
        /// </summary>
        protected virtual List<ParamStockDeliveryAddDetail> GetDetialParam(IDataBase db, RaldalinConfig cfg, RaldalinConfigErp erpcfg,
            List<StockDeliveryDetail> details, out string errInfo)
        {
            errInfo = "";
            var ret = new List<ParamStockDeliveryAddDetail>();
            //匹配本地仓库
            var ks = OrderImportUtil.GetKTypeList(db, cfg, details.Select(s => s.storageId).ToList());
            // Loads the warehouses and product relations for all lines in one batch each, instead
            // of querying per line.
            var ps = SyncFactory.GetProduct(cfg.shopID.ToString()).GetProductByEcshopSkuIds(db, new QueryPtypeParam() { BtypeId = erpcfg.BTypeId, shopID = cfg.shopID, skuIds = details.Select(x => x.skuId).ToList(), cfg = cfg }).ptype.ToEntitiyList<RaldalinProductRelations>();
            foreach (var d in details)
            {
                // The SKU id is compared as a string, and the first matching relation is used.
                var ptype = ps.Find(x => x.EcShopSkuID.ToString() == d.skuId);
                if (ptype == null || string.IsNullOrEmpty(ptype.ERPType))
                {
                    {
                        errInfo = $"商品：【{d.skuName}】未设置商品对应关系";
                        return null;
                    }
                }

                // Chooses the warehouse from the line's storageId together with the product and
                // config, so lines in one bill can draw from different warehouses.
                var ktype = CMOrderImportUtil.GetMatchWarehouseInfo(cfg, erpcfg, ptype, ks, new OrderDetailResult() { StorageId = d.storageId });
                var param = new QueryGoodsBatchParam
                {
                    cfg = cfg,
                    ptypeId = ptype.ERPType,
                    ktypeId = ktype.KtypeID,
                    cMode = "F",
                };
                // The batch lookup is inherited and may return null.
                var gbInfo = GetGoodsBatchInfo(db, param); //先采效期，在库存数量
                // Each batch-derived field falls back to "" when no batch is found. The unit is
                // fixed at 1, and a null quantity becomes 0.
                var item = new ParamStockDeliveryAddDetail
                {
                    pusercode = ptype.ErpProductNo,
                    pfullname = ptype.ErpProductName,
                    kusercode = ktype.KUserCode,
                    kfullname = ktype.KFullName,
                    psusercode = gbInfo?.CargoId ?? "",
                    psfullname = gbInfo?.CargoName ?? "",
                    nunit = 1,
                    qty = d.qty.ToDecimalIfNull(0),
                    blockno = gbInfo?.JobNumber ?? "",
                    prodate = gbInfo?.UsefulEndDate ?? "",
                    c1usercode = gbInfo?.Custom1?.No ?? "",
                    c1fullname = gbInfo?.Custom1?.Name ?? "",
                    c2usercode = gbInfo?.Custom2?.No ?? "",
                    c2fullname = gbInfo?.Custom2?.Name ?? "",
                    custom3 = gbInfo?.Custom3 ?? "",
                    custom4 = gbInfo?.Custom4 ?? "",
                    comment = CMOrderImportUtil.SpecialCharactersFilter(d.comment),
                    usedtype = 1, //单据行状态。0、现存量不足；1、销售出库 ，可以退货；2、销售出库 不可以退货；3、仓库出库；4、仓库调拨；5、零售订单；6、缺货；7、销货退回；8、客户现货退货 ；
                    pdetail = 0, //选配项 ；0、无。
                };
                // An empty list is sent rather than null, so the API receives no serial numbers.
                item.serialno = new List<ParamSerialNo>();
                ret.Add(item);
            }
            return ret;
        }
    }
}
