/*
 * Writes stock-count bills into the ERP database and provides the lookups and checks used when WMS
 * results are written back. AddStkBill inserts the StkBill header, and AddStkDetail then inserts
 * its StkDetail rows in batches before writing the summed quantity and totals back onto that
 * header by the same billno, so the two must run in that order. GetOrderInfo loads a bill's header
 * and detail tables by bill code, using the table pair GetErpTableNameInfo picks for the bill
 * type, and CheckBill rejects results that are missing, executed, stopped or without details. The
 * other members map e-commerce SKUs to ERP products, read receivable, payable and settlement
 * values, and decide from upload flags whether a transfer bill's callback may proceed. All of them
 * work through the IDataBase passed in, whose parameter list is shared by successive commands.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model;
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Business.Sync.CustomEx;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model.APIParam;
using RALDALIN.Client.Business.Sync.RALDALIN;
using RALDALIN.Client.Business.Sync.ERP.Version.FZDERP;

namespace RALDALIN.Client.Business.Sync.ERP.Version.FZDRP.V58
{
    /// <summary>
    /// ERP V58回写
    /// </summary>
    public partial class WMS : global::RALDALIN.Client.Business.Sync.ERP.Interface.IWMS
    {


        #region 单据创建

        /// <summary>
        /// 添加事务表
        /// </summary>
        /// <param name="param">当前处理的订单</param>
        /// <returns></returns>
        protected virtual string AddStkBill(IDataBase db, long billno, string newBillcode, ParamInventoryBill param, RaldalinConfigErp raldalinConfigErp, int stkId)
        {
            // The header is created unchecked and unposted: editor, checker, stock and stop
            // columns are null, the ifcheck, ifstk, ifstop and printnum flags are 0, and alterguid
            // gets a fresh newid() for each inserted row.
            string sql = @"Insert Into StkBill(billno,billcode,typeno,billdate,stkid,cnlid,whsid,elyid,stdprice,discount,traitid,creator,createtime,editor,edittime,checker,checktime,stkman,stktime,stopman,stoptime,ifcheck,ifstk,ifstop,printnum,remark,viewtype,ogncode,alterguid,binid,deptid,referprice) values(@billno,@billcode,@typeno,@billdate,@stkid,@cnlid,@whsid,@elyid,@stdprice,@discount,null,@creator,@createtime,null,null,null,null,null,null,null,null,0,0,0,0,@remark,12,'',newid(),null,0,@referprice)";
            db.AddInParam("billno", billno);
            db.AddInParam("billcode", newBillcode);
            // KCPDD is the same bill-type key that GetErpTableNameInfo maps to StkBill and
            // StkDetail, so bills created here can be read back through GetOrderInfo.
            db.AddInParam("typeno", KCPDD);
            db.AddInParam("billdate", param.billDate.ToDateStr());
            db.AddInParam("StkId", stkId);
            // Channel and warehouse come from the configured warehouse info (SId becomes cnlid and
            // Krec becomes whsid), and the creator is the configured employee's Erec.
            db.AddInParam("cnlid", raldalinConfigErp.KtypeInfo.SId);
            db.AddInParam("whsid", raldalinConfigErp.KtypeInfo.Krec);
            db.AddInParam("elyid", 0);
            db.AddInParam("stdprice", 0);
            db.AddInParam("discount", 1);
            db.AddInParam("creator", raldalinConfigErp.EtypeInfo.Erec);
            db.AddInParam("createtime", System.DateTime.Now);
            db.AddInParam("referprice", 4);
            // The remark records the WMS bill number behind a fixed prefix and is cut to 255
            // characters by SubOrderCommentLength.
            db.AddInParam("remark", OrderImportUtil.SubOrderCommentLength("第三方回写生成 :" + param.WMSBillNo, 255));

            // A false result from ExecSQL becomes a WMSException with code -2, so callers see
            // failure only as an exception; on success the method returns an empty string.
            if (!db.ExecSQL(sql))
            {
                throw new WMSException(-2, "添加主表失败！");
            }

            return "";
        }

        /// <summary>
        /// 添加单据明细
        /// </summary>
        /// <param name="param">当前处理的订单</param>
        /// <returns></returns>
        protected virtual string AddStkDetail(IDataBase db, int shoId, long billno, ParamInventoryBill param, RaldalinConfigErp raldalinConfigErp, List<RaldalinProductRelationsDetail> raldalinProductList, DataTable priceTable)
        {
            // Each detail item becomes one StkDetail row, numbered from 1 in the order the items
            // appear.
            var detial = param.detail;
            string sql = "Insert Into StkDetail (billno,goodsid,sku1id,sku2id,rowid,qty,stdprice,discount,price,total,stdtotal,remark,stockqty,binid,batchno,productdate,expirydate,rfid,referprice) Values ";
            // Running sums over every item, written to the header once all rows are inserted.
            decimal qty = 0, stdTotal = 0, total = 0, price = 0, referprice = 0;
            int i = 1;
            StringBuilder builder = new StringBuilder();

            System.Data.DataRow[] drArr = null;
            // The shop's DitDefFomat settings give the decimal places (DitPrice, 0 when null) and
            // the type (DitPriceType) passed to ToDecimalPlaces for price, referprice and total.
            FZDRPOrderTaxHelper helper = new FZDRPOrderTaxHelper(db, shoId);

            int dit = helper.DitDefFomat["DitPrice"].ToInt32IfNull(0);
            string dittype = helper.DitDefFomat["DitPriceType"].ToString();
            foreach (var item in detial)
            {
                // The item is matched to an ERP product by EcShopSkuID, and the first match wins;
                // an unmatched SKU stops the whole method with code -2, although batches already
                // executed stay in the database.
                var productRelationWithSku = raldalinProductList.Where(p => p.EcShopSkuID == item.skuId).FirstOrDefault();
                if (productRelationWithSku == null)
                {
                    throw new WMSException(-2, "商品编号:" + item.skuNo + ",skuId:" + item.skuId + ",找不到对应规格");
                }
                // Only the price rows for this ERP product are kept; when priceTable is null or
                // empty, drArr stays null and every price is 0.
                if (priceTable != null && priceTable.Rows.Count > 0)
                {
                    drArr = priceTable.Select("GoodsId=" + productRelationWithSku.ErpProductID);
                }

                // Every placeholder carries the row index as a suffix so rows in one statement
                // never share parameter names, e.g. the third item uses @qty_3 and @rowid_3; each
                // tuple ends with a comma that is trimmed before execution.
                builder.Append(string.Format("(@billno_{0},@goodsid_{1},@sku1id_{2},@sku2id_{3},@rowid_{4},@qty_{5},@stdprice_{6},@discount_{7},@price_{8},@total_{9},@stdtotal_{10},@remark_{11},@stockqty_{12},@binid_{13},@batchno_{14},@productdate_{15},@expirydate_{16},@rfid_{17},@referprice_{18}),", i, i, i, i, i, i, i, i, i, i, i, i, i, i, i, i, i, i, i));
                db.AddInParam(string.Format("billno_{0}", i), billno);
                db.AddInParam(string.Format("goodsid_{0}", i), productRelationWithSku.ErpProductID);
                db.AddInParam(string.Format("sku1id_{0}", i), productRelationWithSku.ErpColorId);
                db.AddInParam(string.Format("sku2id_{0}", i), productRelationWithSku.ErpSizeId);
                db.AddInParam(string.Format("rowid_{0}", i), i);
                db.AddInParam(string.Format("qty_{0}", i), item.qty.ToDecimalIfNull(0M));

                price = 0;
                referprice = 0;

                // The row with Typeid 0 supplies the price and the row with Typeid 4 supplies the
                // referprice; a type with no row leaves its value at 0, and Field<int> needs
                // Typeid to be a non-null int column.
                if (drArr != null && drArr.Count() > 0)
                {
                    DataRow imtObj = drArr.Where(p => p.Field<int>("Typeid") == 0).FirstOrDefault();
                    if (imtObj != null)
                    {
                        price = imtObj["price"].ToDecimalIfNull(0);
                    }

                    imtObj = drArr.Where(p => p.Field<int>("Typeid") == 4).FirstOrDefault();
                    if (imtObj != null)
                    {
                        referprice = imtObj["price"].ToDecimalIfNull(0);
                    }
                }

                // stdprice and stdtotal use the price as read, while price, referprice and total
                // use the value after ToDecimalPlaces with the shop's settings, so the standard
                // and actual totals can differ.
                db.AddInParam(string.Format("stdprice_{0}", i), price);
                db.AddInParam(string.Format("price_{0}", i), price.ToDecimalPlaces(dit, dittype));
                db.AddInParam(string.Format("referprice_{0}", i), referprice.ToDecimalPlaces(dit, dittype));
                db.AddInParam(string.Format("discount_{0}", i), 1);
                db.AddInParam(string.Format("total_{0}", i), price.ToDecimalPlaces(dit, dittype) * item.qty.ToDecimalIfNull(0M));
                db.AddInParam(string.Format("stdtotal_{0}", i), price * item.qty.ToDecimalIfNull(0M));
                db.AddInParam(string.Format("remark_{0}", i), OrderImportUtil.SubOrderCommentLength(item.remark, 255));
                db.AddInParam(string.Format("stockqty_{0}", i), 0);
                // Every row goes to the configured CargoId bin; empty manufacture or validity
                // dates are stored as null instead of empty strings.
                db.AddInParam(string.Format("binid_{0}", i), raldalinConfigErp.KtypeInfo.CargoId);
                db.AddInParam(string.Format("batchno_{0}", i), item.batchNumber);
                db.AddInParam(string.Format("productdate_{0}", i), item.manufactureDate.IsNullOrEmpty() ? null : item.manufactureDate);
                db.AddInParam(string.Format("expirydate_{0}", i), item.validityDate.IsNullOrEmpty() ? null : item.validityDate);
                db.AddInParam(string.Format("rfid_{0}", i), "");

                // A statement is sent every 20 rows and after the last item, e.g. with 45 items it
                // runs at i=20 for rows 1–20, at i=40 for rows 21–40, and at i=45 for rows 41–45.
                if (i % 20 == 0 || i == detial.Count)
                {
                    if (!db.ExecSQL(sql + builder.ToString().TrimEnd(',') + ";"))
                    {
                        throw new WMSException(-2, "添加明细失败！");
                    }
                }
                // The builder is reset only after a full batch of 20, so the next statement holds
                // only the new tuples.
                if (i % 20 == 0)
                {
                    builder = new StringBuilder();
                }
                i++;
                // The sums use the same price forms as the rows, so BillStdTotal is the sum of the
                // stdtotal values and BillTotal is the sum of the total values.
                qty += item.qty.ToDecimalIfNull(0M);
                stdTotal += price * item.qty.ToDecimalIfNull(0M);
                total += price.ToDecimalPlaces(dit, dittype) * item.qty.ToDecimalIfNull(0M);
            }
            // The header row must already exist under this billno, which is why AddStkBill has to
            // run first.
            db.ExecSQL(string.Format("update StkBill set BillQty={0},BillStdTotal={1},BillTotal={2} where BillNo='{3}'", qty, stdTotal, total, billno));

            return "";
        }


        /// <summary>
        /// 获取单据信息
        /// </summary>
        /// <param name="ERPBillNo">单据编号</param>
        /// <param name="vchType">单据类型</param>
        /// <param name="isSelectDetial">是否查询明细</param>
        /// <returns></returns>
        public virtual DataSet GetOrderInfo(IDataBase db, string ERPBillNo, string vchType, bool isSelectDetial = true)
        {
            // GetErpTableNameInfo returns an empty model for an unknown type, not null, so the
            // empty-name check is what turns an unknown type into a null result.
            var model = GetErpTableNameInfo(vchType);
            if (model == null || model.TableIndexName.IsNullOrEmpty())
            {
                return null;
            }
            // Table names come only from the fixed map, and the bill code is passed as a
            // parameter. Result set 0 is the header (top 1), and result set 1, added only when
            // isSelectDetial is true, holds the detail rows joined to the header through BillNo.
            string commandTxt = "select top 1 * from " + model.TableIndexName + " where BillCode=@BillCode;";
            if (isSelectDetial)
            {
                commandTxt += "SELECT a.* FROM " + model.TableDetialName + " a inner join " + model.TableIndexName + " b on a.BillNo=b.BillNo where b.BillCode=@BillCode;";
            }
            // Clearing first keeps parameters left by earlier commands on the same db out of this
            // query.
            db.ClearParam();
            db.AddInParam("BillCode", ERPBillNo);
            return db.GetDataSet(commandTxt);
        }

        /// <summary>
        /// 获取ERP表名信息
        /// </summary>
        /// <param name="upOrderCode">订单类型</param>
        /// <returns></returns>
        public override ErpTableInfo GetErpTableNameInfo(string upOrderCode)
        {
            // Each known bill-type constant selects a header and detail table pair; any other code
            // returns the model with both names unset.
            var model = new ErpTableInfo();
            switch (upOrderCode)
            {
                case WMS.PFXSTZD://批发销售通知单
                    model.TableIndexName = "WslNtfBill";
                    model.TableDetialName = "WslNtfDetail";
                    break;
                case WMS.PFXSCKD://批发销售出库单
                    model.TableIndexName = "WslBill";
                    model.TableDetialName = "WslDetail";
                    break;
                case WMS.PFTHTZD://批发退货通知单
                    model.TableIndexName = "WslNtfBillRet";
                    model.TableDetialName = "WslNtfDetailRet";
                    break;
                case WMS.PFTHRKD://批发退货入库单
                    model.TableIndexName = "WslBillRet";
                    model.TableDetialName = "WslDetailRet";
                    break;
                case WMS.QDDBTZD://渠道调拨通知单
                    model.TableIndexName = "AltNtfBill";
                    model.TableDetialName = "AltNtfDetail";
                    break;
                case WMS.QDDBFHD://渠道调拨发货单
                    model.TableIndexName = "AltBill";
                    model.TableDetialName = "AltDetail";
                    break;
                case WMS.SPJHTZD://商品进货通知单
                    model.TableIndexName = "PchNtfBill";
                    model.TableDetialName = "PchNtfDetail";
                    break;
                case WMS.SPJHRKD://商品进货入库单
                    model.TableIndexName = "PchBill";
                    model.TableDetialName = "PchDetail";
                    break;
                case WMS.SPTHTZD://商品退货通知单
                    model.TableIndexName = "PchNtfBillRet";
                    model.TableDetialName = "PchNtfDetailRet";
                    break;
                case WMS.SPTHCKD://商品退货出库单
                    model.TableIndexName = "PchBillRet";
                    model.TableDetialName = "PchDetailRet";
                    break;
                case WMS.KCPDD://库存盘点单
                    model.TableIndexName = "StkBill";
                    model.TableDetialName = "StkDetail";
                    break;
                case WMS.KCYKD://库存移库单
                    model.TableIndexName = "PALBill";
                    model.TableDetialName = "PALDetail";
                    break;
                case WMS.SPYCTZD://商品移仓通知单
                    model.TableIndexName = "TransNtfBill";
                    model.TableDetialName = "TransNtfDetail";
                    break;
                case WMS.SPYCD://商品移仓单
                    model.TableIndexName = "TransBill";
                    model.TableDetialName = "TransDetail";
                    break;
            }
            return model;
        }

        /// <summary>
        /// 检查单据状态
        /// </summary>
        /// <param name="dataSet">单据主表及明细</param>
        private void CheckBill(DataSet dataSet)
        {
            // A null dataset fails with code -2, while every other failure uses StopCallBack as
            // the code.
            if (dataSet == null)
            {
                throw new WMSException(-2, "未找到单据相关信息！");
            }
            DataTable dt = dataSet.Tables[0];
            if (dt == null || dt.Rows.Count <= 0)
            {
                throw new WMSException(this.StopCallBack, "未找到单据相关信息！");
            }
            // The first header row's ifExec and ifStop flags are read with false as the fallback,
            // so a bill that is executed or stopped cannot be written back again.
            if (dt.Rows[0]["ifExec"].ToBoolean(false))
            {
                throw new WMSException(this.StopCallBack, "单据已执行，不能再次回写！");
            }
            if (dt.Rows[0]["ifStop"].ToBoolean(false))
            {
                throw new WMSException(this.StopCallBack, "单据已终止执行，不能再次回写！");
            }
            // A second result set with at least one row is required, so the dataset should come
            // from GetOrderInfo with isSelectDetial left true.
            if (dataSet.Tables[1] == null || dataSet.Tables[1].Rows.Count == 0)
            {
                throw new WMSException(this.StopCallBack, "未找到单据明细相关信息！");
            }
        }

        /// <summary>
        /// 获取QCTProduct ERPProduct 信息表
        /// </summary>
        /// <param name="param"></param>
        /// <returns></returns>
        private static List<RaldalinProductRelationsDetail> GetRaldalinProductList(IDataBase db, int shopID, ParamCallBack param)
        {
            // skip is a 1-based page number; each page takes 40 detail lines, e.g. 95 lines give
            // pages of 40, 40 and 15, and the fourth page is empty and ends the loop.
            int skip = 1;//第一步访问
            int takeNum = 40;//每次处理40个skuid
            var productRelation = SyncFactory.GetProduct(shopID.ToString());
            List<RaldalinProductRelationsDetail> productList = new List<RaldalinProductRelationsDetail>();
            List<RaldalinProductRelationsDetail> curWhileProductRelation = new List<RaldalinProductRelationsDetail>();
            while (true)
            {
                // Duplicates are removed only within one page, so a SKU that appears on two pages
                // is looked up twice and can appear twice in the result.
                var skuIds = param.detail.Skip((skip - 1) * takeNum).Take(takeNum)?.Select(p => p.skuId).Distinct().ToList();
                if (skuIds == null || skuIds.Any() == false)
                {
                    break;
                }
                curWhileProductRelation = productRelation.GetErpProductByEcSkuId(db, shopID, skuIds).ToList();

                if (curWhileProductRelation != null && curWhileProductRelation.Count > 0)
                {
                    productList.AddRange(curWhileProductRelation);
                }
                skip++;
            }
            if (productList == null || productList.Count == 0)
            {
                // Only a completely empty result fails here; individual SKUs without a match are
                // not reported by this method.
                throw new WMSException(-2, "未找到商品的信息");
            }
            return productList;
        }


        /// <summary>
        /// 回写接口 更新过账
        /// </summary>
        public virtual void BackToPass(IDataBase db, long billNo, string billCode, string billType, int shopId)
        {
            // Posting is not done here: every call throws with the StopCallBack code and leaves
            // posting to be done in the ERP.
            throw new WMSException(this.StopCallBack, "未实现过账功能，请在ERP中手动过账。");
        }


        /// <summary>
        /// 获取往来单位应收
        /// </summary>
        /// <param name="ctmid">客户单位</param>
        /// <param name="deptId">部门ID</param>
        /// <returns></returns>
        public virtual decimal GetArrears(IDataBase db, int ctmid, int deptId)
        {
            // Sums RcvTotal - ImpTotal - PayTotal over the customer's rows in the department, and
            // ISNULL turns an empty set into 0, e.g. a single row with 1000, 200 and 300 yields
            // 500.
            string commandString = string.Format("SELECT top 1 ISNULL(Sum(RcvTotal - ImpTotal - PayTotal),0) AS DueTotal FROM RcvBillList WHERE  DeptId ={0} AND ctmid = {1} ", deptId, ctmid);
            return db.GetDecimal(commandString);

        }

        /// <summary>
        /// 获取往来单位应付
        /// </summary>
        /// <param name="splid">往来单位</param>
        /// <param name="deptId">部门ID</param>
        /// <returns></returns>
        public virtual decimal GetSupplierArrears(IDataBase db, int splid, int deptId)
        {
            // Same calculation for a supplier, using PabTotal in PabBillList in place of RcvTotal.
            string commandString = string.Format("SELECT top 1 ISNULL(SUM(PabTotal - ImpTotal - PayTotal),0) AS DueTotal FROM PabBillList WHERE  DeptId ={0} AND splid = {1} ", deptId, splid);
            return db.GetDecimal(commandString);
        }

        /// <summary>
        /// 获取是否发票登记
        /// </summary>
        /// <param name="db">数据连接</param>
        /// <param name="userId">客户或供应商编号</param>
        /// <param name="uType">1客户2供货商</param>
        /// <returns></returns>
        public virtual int GetStlTag(IDataBase db, int userId, int uType)
        {
            // For customers (uType 1) the text StlPpt maps to 1 only when it equals "J" and to 0
            // otherwise; for suppliers (uType 2) StlPpt is read as an integer; any other uType
            // returns 0.
            string sql = "";
            int stlPpt = 0;
            if (uType == 1)
            {
                sql = string.Format("select top 1 StlPpt from Customer where CtmId={0} ", userId);
                stlPpt = db.GetString(sql) == "J" ? 1 : 0;
            }
            else if (uType == 2)
            {
                sql = string.Format("select top 1 StlPpt from Supplier where SplId={0} ", userId);
                stlPpt = db.GetInt32(sql);
            }
            return stlPpt;
        }

        /// <summary>
        /// 检查能否回调单据发货
        /// </summary>
        /// <param name="ERPBillNo"></param>
        /// <param name="vchType"></param>
        /// <returns></returns>
        public override bool CheckTransferOrderToPass(IDataBase db, int shopId, string ERPBillNo, string vchType, int orderType)
        {
            var raldalinDal = new RaldalinDal();
            // Without any upload-bill configuration for the shop, the transfer is never allowed.
            var configs = raldalinDal.GetRaldalinUpOrderBillConfig(db, shopId, -1, -1);
            if (configs == null || configs.Count == 0)
            {
                return false;
            }
            db.ClearParam();
            //获取单据出入库上载信息
            var dataSet = new RaldalinUpOutOrderDal().GetUpOrderDataSet(db, shopId, ERPBillNo, 300301, 0);
            int outWmsUploadFlag = -1;
            if (dataSet.Tables[0] != null && dataSet.Tables[0].Rows.Count > 0)
            {
                outWmsUploadFlag = dataSet.Tables[0].Rows[0][0].ToInt32IfNull(0);
            }
            int inWmsUploadFlag = -1;
            if (dataSet.Tables[1] != null && dataSet.Tables[1].Rows.Count > 0)
            {
                inWmsUploadFlag = dataSet.Tables[1].Rows[0][0].ToInt32IfNull(0);
            }
            // An outbound callback (orderType 2) needs an outbound upload record whose flag is
            // neither 1 nor 2.
            if (orderType == 2)
            {
                if (outWmsUploadFlag == -1)
                {
                    throw new WMSException(-2, "调拨单：" + ERPBillNo + ",出库上载失败，不允回调出库。");
                }
                if (outWmsUploadFlag == 1 || outWmsUploadFlag == 2)
                {
                    throw new WMSException(-2, "调拨单：" + ERPBillNo + ",已确认出库回调，不允回调出库。");
                }
            }
            // An inbound callback (orderType 1) needs an outbound flag of 1 or 2 and an inbound
            // record, and it is refused when the inbound flag is 1 while the outbound flag is 2.
            if (orderType == 1)
            {
                if (dataSet == null || dataSet.Tables.Count == 0)
                {
                    throw new WMSException(-2, "调拨单：" + ERPBillNo + ",还未确认出库回调，不允回调入库。");
                }
                if (outWmsUploadFlag == -1)
                {
                    throw new WMSException(-2, "调拨单：" + ERPBillNo + ",出库上载失败，不允回调入库。");
                }
                if (outWmsUploadFlag != 1 && outWmsUploadFlag != 2)
                {
                    throw new WMSException(-2, "调拨单：" + ERPBillNo + ",还未确认出库回调，不允回调入库。");
                }
                if (inWmsUploadFlag == -1)
                {
                    throw new WMSException(-2, "调拨单：" + ERPBillNo + ",入库上载失败，不允回调入库。");
                }
                if (inWmsUploadFlag == 1 && outWmsUploadFlag == 2)
                {
                    throw new WMSException(-2, "调拨单：" + ERPBillNo + ",已确认入库回调，不允回调入库。");
                }
            }
            // outConfig is the configuration with OrderType 2 for this bill type and inConfig the
            // one with OrderType 1.
            var allNeedUploadOrders = configs.Where(p => p.OrderCode == vchType).ToList();
            var outConfig = allNeedUploadOrders.Where(p => p.OrderCode == vchType && p.OrderType == 2).FirstOrDefault();
            bool canTransferOut = false;
            if (outConfig != null)
            {
                // Outbound is possible when the outbound flag is positive and an inbound record
                // exists, or when the outbound flag is 0 and the inbound flag is positive but not
                // 3.
                if (outWmsUploadFlag > 0 && inWmsUploadFlag > -1)
                {
                    canTransferOut = true;
                }
                else if (outWmsUploadFlag == 0 && inWmsUploadFlag > 0 && inWmsUploadFlag != 3)
                {
                    canTransferOut = true;
                }
            }

            var inConfig = allNeedUploadOrders.Where(p => p.OrderCode == vchType && p.OrderType == 1).FirstOrDefault();
            bool canTransferIn = false;
            if (inConfig != null)
            {
                // Mirrors the outbound rule with the two flags swapped.
                if (inWmsUploadFlag > 0 && outWmsUploadFlag > -1)
                {
                    canTransferIn = true;
                }
                else if (inWmsUploadFlag == 0 && outWmsUploadFlag > 0 && outWmsUploadFlag != 3)
                {
                    canTransferIn = true;
                }
            }
            // With two configurations, both directions must pass, e.g. outbound flag 1 with
            // inbound flag 0 makes both true, so the result is true; if the two configurations
            // share one OrderType, the missing direction stays false.
            if (allNeedUploadOrders.Count == 2)
            {
                return canTransferOut && canTransferIn;
            }
            else if (allNeedUploadOrders.Count == 1)
            {
                // With a single configuration, only that configuration's direction decides the
                // result.
                if (outConfig != null)
                {
                    return canTransferOut;
                }
                else if (inConfig != null)
                {
                    return canTransferIn;
                }
            }
            return false;
        }
        #endregion
    }
}
