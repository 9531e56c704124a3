/*
 * Looks up goods batches and adds stock delivery bills in the ERP for this CM version, building on
 * the V210 stock handler. The three batch lookups run the same stored procedure for one product
 * and warehouse and keep a single row. That row is the earliest ProDate, the first row as
 * returned, or the largest Qty, and BatchToEntity maps it and queries the names of two custom
 * fields. AddStockDelivery resolves the customer and ERP settings, then builds the header in
 * GetIndexParam and the lines in GetDetialParam. It sends the bill through the SDK. It returns an
 * empty string when the bill is sent or already exists, and otherwise the error text.
 */
using RALDALIN.Client.Business.Sync.CustomEx;
using RALDALIN.Client.Business.Sync.ERP.Version.CM.CMSQIIV210;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.Common;
using RALDALIN.Client.Model.LANMENEX;
using RALDALIN.Client.Model.QueryParam;
using RALDALIN.Client.Model.QueryResult;
using RALDALIN.SDK.RENMETRA;
using RALDALIN.SDK.RENMETRA.ModelParam;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using RALDALIN.Client.Model.APIResult;

namespace RALDALIN.Client.Business.Sync.ERP.Version.CM.CMSQIIV215
{
    public class Stock : CMSQIIV210.Stock
    {
        /// <summary>
        /// Passed to ExistsBill when checking whether a delivery bill number is already in the ERP.
        /// </summary>
        public const string billtype = "47";

        /// <summary>
        /// Only cMode, ptypeId and ktypeId come from the caller. The voucher type, operator id and
        /// the empty filter strings are fixed.
        /// </summary>
        protected virtual DataTable getGoodsBatch(IDataBase db, QueryGoodsBatchParam param)
        {
            db.AddInParam("Vchtype", 11);
            db.AddInParam("cMode", param.cMode);
            db.AddInParam("sPtypeID", param.ptypeId);
            db.AddInParam("sKtypeID", param.ktypeId);
            db.AddInParam("sBWTypeID", "");
            db.AddInParam("sCustom1", "");
            db.AddInParam("sCustom2", "");
            db.AddInParam("sCustom3", "");
            db.AddInParam("sCustom4", "");
            db.AddInParam("sProDate", "");
            db.AddInParam("sPSTypeID", "");
            db.AddInParam("operatorid", "00001");

            return db.GetDataTableByProc("P_XIWA_PTypeCustomQtyList");
        }



        public override GoodsBatchQuery GetGoodsBatchInfoByEndDate(IDataBase db, QueryGoodsBatchParam param)
        {
            DataTable data = getGoodsBatch(db, param);
            // With no batch rows, the caller gets null and the delivery line's batch fields fall
            // back to empty strings.
            if (data == null || data.Rows.Count == 0)
            {
                return null;
            }
            // Sorting the view does not reorder Rows, so ToTable copies the rows in sorted order.
            // Rows[0] is then the row with the earliest ProDate.
            data.DefaultView.Sort = "ProDate ASC";
            data = data.DefaultView.ToTable();

            DataRow dr = data.Rows[0];

            return BatchToEntity(db, dr);
        }

        public override GoodsBatchQuery GetGoodsBatchInfoByEarliest(IDataBase db, QueryGoodsBatchParam param)
        {
            DataTable data = getGoodsBatch(db, param);
            if (data == null || data.Rows.Count == 0)
            {
                return null;
            }

            // No sort is applied, so the result depends on the order the stored procedure returns.
            DataRow dr = data.Rows[0];

            return BatchToEntity(db, dr);
        }

        public override GoodsBatchQuery GetGoodsBatchInfoByQtyMax(IDataBase db, QueryGoodsBatchParam param)
        {
            DataTable data = getGoodsBatch(db, param);
            if (data == null || data.Rows.Count==0)
            {
                return null;
            }
            // Sorts descending so the batch with the largest quantity comes first.
            data.DefaultView.Sort = "Qty desc";
            data = data.DefaultView.ToTable();
            DataRow dr = data.Rows[0];

            return BatchToEntity(db, dr);
        }

        /// <summary>
        /// Maps one procedure row. The DataRow indexer throws ArgumentException if any of the named
        /// columns is missing. ProDate is stored as the useful end date and BlockNo as the job
        /// number.
        /// </summary>
        protected virtual GoodsBatchQuery BatchToEntity(IDataBase db, DataRow dr)
        {
            GoodsBatchQuery result = new GoodsBatchQuery();
            result.UsefulEndDate = dr["ProDate"].ToString();
            result.JobNumber = dr["BlockNo"].ToString();
            string  FTypeID = dr["FTypeID"].ToString();
            if (!string.IsNullOrWhiteSpace(FTypeID))
            {
                // Each custom-field lookup adds its own parameter right before its query and runs
                // only when the row carries an id.
                db.AddInParam("FTypeID", FTypeID);
                result.Custom1 = db.GetDataTable("Select TypeId as Id,UserCode as [No],FullName as [Name] From Custom1 where TypeId=@FTypeID").ToEntity<NoAndName>();

            }
            string STypeID = dr["STypeID"].ToString();
            if (!string.IsNullOrWhiteSpace(STypeID))
            {
                db.AddInParam("STypeID", STypeID);
                result.Custom2 = db.GetDataTable("Select TypeId as Id,UserCode as [No],FullName as [Name] From Custom2 where TypeId=@STypeID").ToEntity<NoAndName>();

            }
            // Custom3 and Custom4 are copied as the raw ids, with no name lookup.
            result.Custom3 = dr["c3TypeId"].ToString();
            result.Custom4 = dr["c4TypeId"].ToString();

            return result;
        }
        public override string AddStockDelivery(IDataBase db, RaldalinConfig cfg, StockDelivery bill)
        {
            try
            {
                RaldalinConfigErp erpsetting = SyncFactory.GetConfig(cfg.shopID.ToString()).GetErpType(db, cfg);
                // The customer is found by the online user id. If none is found, the configured
                // default BTypeId is used.
                BtypeInfo btype = CustomerMemberRouter.GetErpBtypeByEcShopUserId(db, cfg, bill.userId);
                if (btype == null)
                {
                    btype = CustomerMemberRouter.GetBtypeInfoByBTypeID(db, cfg, erpsetting.BTypeId);
                }
                // Rebuilds the ERP settings for this customer, employee and storage. Its customer,
                // warehouse and employee infos fill the bill header.
                erpsetting = OrderImportUtil.GetOrderErpCfg(db, erpsetting, btype, cfg, bill.empId, bill.storageId);
                ParamStockDeliveryAdd param = GetIndexParam(db, cfg, erpsetting, bill);
                if (param == null)
                {
                    // GetIndexParam returns null when the bill number already exists, so a
                    // repeated bill returns without error and is not sent again.
                    return "";
                }
                string errInfo = "";
                param.detail = GetDetialParam(db, cfg, erpsetting, bill.billDetail, out errInfo);
                // Any line without a product relation stops the whole bill before the SDK is
                // called.
                if (!string.IsNullOrEmpty(errInfo))
                {
                    return errInfo;
                }
                RENMETRAApiHelper renmetraApi = new RENMETRAApiHelper();
                CMSQAPI cmSdk = renmetraApi.GetCMSQSDK(db, cfg);
                //添加出库单
                int billtype = 0;
                global::RALDALIN.SDK.RENMETRA.ModelResult.RENMETRAResutBase<global::RALDALIN.SDK.RENMETRA.ModelResult.RENMETRAResultResponse> result = cmSdk.StockDeliveryAdd(param, billtype);
                // Failure text combines the API message with all response error messages joined by
                // commas.
                if (result == null || result.code <= 0)
                {
                    //单据新增失败
                    return "单据新增失败，错误消息:" + (result.message) + "，API返回信息：" + (result.response?.Select(i => i.errormessage).ToJoinString(','));


                }
                // An empty string tells the caller the bill was added.
                return result.code <= 0 ? "" : "";
            }
            catch (Exception ex)
            {
                // Every exception is logged and its message returned, including the missing bill
                // number error from GetIndexParam.
                OrderImportUtil.WriteLog(cfg,"新增仓库出库单异常", ex);
                return ex.Message;
            }

        }

        /// <summary>
        /// Builds the bill header. It throws CMSQAPIException on an empty bill number and returns
        /// null if ExistsBill finds that number under this class's bill type.
        /// </summary>
        protected virtual ParamStockDeliveryAdd GetIndexParam(IDataBase db, RaldalinConfig cfg, RaldalinConfigErp erpcfg, StockDelivery index)
        {
            string burecode = index.billNo;
            if (string.IsNullOrEmpty(burecode))
            {
                throw new CMSQAPIException("单据编号不能为空");
            }
            //判断是否存在
            Order erp = new Order();
            var existsBuRec = erp.ExistsBill(db, burecode, billtype);
            if (existsBuRec != null && existsBuRec.Rows.Count > 0)
            {
                //单据已存在
                return null;
            }
            // The remark is cut to 250 characters before special characters are filtered out.
            string userdefined01 = OrderImportUtil.SubOrderCommentLength(index.remark, 250);
            // A missing or unparsable bill date becomes today's date, formatted yyyy-MM-dd. It
            // fills both date and LogOnDate.
            string date = index.billDate.ToDateTimeIfNull(DateTime.Now).ToString("yyyy-MM-dd");

            ParamStockDeliveryAdd param = new ParamStockDeliveryAdd();
            // Any missing customer, warehouse or employee info becomes an empty string instead of
            // failing. The bill number fills both number and userdefined03.
            param.busercode = erpcfg.BtypeInfo?.BUserCode??"";
            param.bfullname = erpcfg.BtypeInfo?.BFullName??"";
            param.userdefined03 = burecode;
            param.date = date;
            param.number = burecode;
            param.summary = CMOrderImportUtil.SpecialCharactersFilter(userdefined01);
            param.kusercode = erpcfg.KtypeInfo?.KUserCode??"";
            param.kfullname = erpcfg.KtypeInfo?.KFullName??"";
            param.eusercode = erpcfg.EtypeInfo?.EUserCode??"";
            param.efullname = erpcfg.EtypeInfo?.EFullName??"";
            param.dusercode = erpcfg.EtypeInfo?.DUserCode??"";
            param.dfullname = erpcfg.EtypeInfo?.DFullName??"";
            param.inputno = erpcfg.EtypeInfo?.EFullName??"";
            param.billtype = 0;
            param.LogOnDate = date;

            return param;
        }

        /// <summary>
        /// Loads the storage relations and product relations for all lines at once, then builds one
        /// detail per line. It returns null and sets errInfo at the first line with no product
        /// relation.
        /// </summary>
        protected virtual List<ParamStockDeliveryAddDetail> GetDetialParam(IDataBase db, RaldalinConfig cfg, RaldalinConfigErp erpcfg, List<StockDeliveryDetail> details, out string errInfo)
        {
            errInfo = "";
            List<ParamStockDeliveryAddDetail> listDetail = new List<ParamStockDeliveryAddDetail>();
            //把订单里的仓库取出来，去找对应的ERP仓库对应关系表
            List<RaldalinStorageRelations> ktypeInfoList = OrderImportUtil.GetKTypeList(db, cfg, details.Select(s=>s.storageId).ToList());
            List<RaldalinProductRelations> spe = SyncFactory.GetProduct(cfg.shopID.ToString()).GetProductByEcshopSkuIds(db, new QueryPtypeParam() { BtypeId = erpcfg.BTypeId, shopID = cfg.shopID, skuIds = details.Select(x => x.skuId).ToList(), cfg = cfg }).ptype.ToEntitiyList<RaldalinProductRelations>();
            foreach (StockDeliveryDetail stockDeliveryDetail in details)
            {
                // EcShopSkuID is converted to a string so it can be compared with the line's
                // skuId.
                RaldalinProductRelations orderpty = spe.Find(x => x.EcShopSkuID.ToString() == stockDeliveryDetail.skuId);
                if (orderpty == null || string.IsNullOrEmpty(orderpty.ERPType))
                {
                    errInfo = "商品：【" + stockDeliveryDetail.skuName + "】未设置商品对应关系";
                    return null;
                }

                // Chooses the ERP warehouse for this line from the storage relations, keyed by the
                // line's storage id.
                KtypeInfo matchKtype = CMOrderImportUtil.GetMatchWarehouseInfo(cfg, erpcfg, orderpty, ktypeInfoList, new OrderDetailResult() { StorageId = stockDeliveryDetail.storageId});

                // 查询商品批次
                QueryGoodsBatchParam batchParam = new QueryGoodsBatchParam()
                {
                    cfg = cfg,
                    ptypeId = orderpty.ERPType,
                    ktypeId = matchKtype.KtypeID,
                    cMode="F"
                };
                // Asks for the product's batch in the matched warehouse with cMode F. A null
                // result leaves all batch fields as empty strings.
                GoodsBatchQuery batchInfo = GetGoodsBatchInfo(db, batchParam);
                // Each line goes out with nunit 1 and serialno empty, and a missing qty becomes 0.
                ParamStockDeliveryAddDetail newDetail = new ParamStockDeliveryAddDetail()
                {
                    pusercode = orderpty.ErpProductNo,
                    pfullname = orderpty.ErpProductName,
                    kusercode = matchKtype.KUserCode,
                    kfullname = matchKtype.KFullName,
                    psusercode = batchInfo?.CargoId??"",
                    psfullname = batchInfo?.CargoName??"",
                    nunit = 1,
                    qty = stockDeliveryDetail.qty.ToDecimalIfNull(0),
                    blockno = batchInfo?.JobNumber??"",
                    prodate = batchInfo?.UsefulEndDate??"",
                    c1usercode = batchInfo?.Custom1?.No??"",
                    c1fullname = batchInfo?.Custom1?.Name??"",
                    c2usercode = batchInfo?.Custom2?.No??"",
                    c2fullname = batchInfo?.Custom2?.Name??"",
                    custom3 = batchInfo?.Custom3??"",
                    custom4 = batchInfo?.Custom4??"",
                    comment = CMOrderImportUtil.SpecialCharactersFilter(stockDeliveryDetail.comment),
                    usedtype = 1,
                    pdetail = 0,
                    serialno = new List<ParamSerialNo>()
                };
                listDetail.Add(newDetail);
            }
            return listDetail;
        }
    }
}
