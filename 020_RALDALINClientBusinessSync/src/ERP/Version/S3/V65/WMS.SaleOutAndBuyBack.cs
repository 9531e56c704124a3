/*
 * Writes warehouse-confirmed sale-out and purchase-return bills back into the S3 ERP. Each
 * callback loads the ERP bill's header and detail tables and resolves the warehouse configuration
 * into param.raldalinConfigErp, which must be set before the bill is built because the builder
 * reads the warehouse from it. It then builds an S3 index from the WMS detail lines, decides
 * whether to post or keep a draft, and saves through the S3 SDK. The raldalinUpOrder passed in is
 * shared state: every failure path sets its Message and sets IsSync to 3 before a WMSException
 * leaves the method, and success records the callback numbers and a combined message.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using RALDALIN.Client.Business.Sync.CustomEx;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.APIParam;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Web;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.SDK;
using RALDALIN.SDK.JalveVan;
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Business.Sync;
using RALDALIN.Client.Business.Sync.ERP;
using RALDALIN.SDK.FxS3;
using RALDALIN.SDK.FxS3.ModelParam;
using RALDALIN.SDK.FxS3.ModelResult;
namespace RALDALIN.Client.Business.Sync.ERP.Version.S3.V65
{
    public partial class WMS : IWMS
    {
        #region 销售出库回调

        /// <summary>
        /// Returns param.ERPBillNo both when the header's draft column reads "0" (nothing is
        /// rebuilt or saved) and after a successful save; every other outcome ends in a
        /// WMSException.
        /// </summary>
        public override string SaleWarehouseCallBack(IDataBase db, int shopID, RaldalinUpOrderBase raldalinUpOrder, ParamCallBack param)
        {
            try
            {
                string ERPBillNo = param.ERPBillNo;
                DataSet ds = GetBillIndex(db, param.ERPBillNo, SaleBilltype);
                // The data set must hold exactly two tables, header first and detail second; any
                // other shape stops the callback with the StopCallBack code before any table is
                // read.
                if (ds == null || ds.Tables.Count != 2)
                    throw new WMSException(StopCallBack, "ERP单号：" + param.ERPBillNo + ",未找到单据信息");
                DataTable dtIndex = ds.Tables[0];
                if (dtIndex == null || dtIndex.Rows.Count == 0)
                {
                    throw new WMSException(-1, "ERP单据编号不正确!");
                }
                var billId = dtIndex.Rows[0]["BillNumberId"].ToString();
                // Early exit: when the header's draft column reads "0", the bill is left untouched
                // and the ERP number is returned as if the callback had succeeded, with no message
                // or sync state written.
                if (dtIndex.Rows[0]["draft"].ToString() == "0")
                {
                    return param.ERPBillNo;
                }

                //单据明细
                DataTable dtDetail = ds.Tables[1];
                if (dtDetail == null || dtDetail.Rows.Count == 0)
                {
                    throw new WMSException(-1, "ERP单据明细不存在!");
                }

                ParamConfig paramConfig = new ParamConfig();
                paramConfig.shopId = shopID;
                paramConfig.storageNo = param.storageNo;
                // The header's KOutID is passed into the configuration lookup, and the warehouse
                // it resolves (KtypeInfo) later fills both the header KOutID and every detail KID
                // in AddSaleBill.
                paramConfig.erpBillKtypeId = dtIndex.Rows[0]["KOutID"].ToString();

                // Must run before AddSaleBill, which dereferences
                // param.raldalinConfigErp.KtypeInfo for the warehouse id and name.
                param.raldalinConfigErp = new WMS().GetErpConfig(db, paramConfig, param.RaldalinConfig);
                //添加销售单
                FxERPS3SaleIndex fxs3Index = AddSaleBill(db, shopID, dtIndex, dtDetail, param);
                //回写检查
                bool isPass = IsBackToPass(db, param.isDraft, shopID, SaleBilltype.ToInt(), (int)QueryObject.Sale);
                //如果商品档案有调整 回调待审核
                if (isPass)
                {
                    // Only when posting is allowed does product state decide the draft flag: if
                    // AddSaleBill added a product, the bill is saved as a draft, isPass turns
                    // false and "未过账。" is appended; when isPass is already false, Draft keeps the
                    // value AddSaleBill read from the header.
                    fxs3Index.Draft = fxs3Index.productIsUpdate ? true : false;
                    if (fxs3Index.Draft)
                    {
                        isPass = false;
                        fxs3Index.productUpdateMessage += "未过账。";
                    }
                }
                //保存销售单
                FxERPS3APIBaseResult<FxERPS3SaleOrderSuccessResult> result = ToS3APISaleBill(db, raldalinUpOrder.ShopId, fxs3Index, isPass);
                // An SDK error list takes precedence; only its first entry's message is recorded
                // and used in the thrown exception, whose code comes from result.Code.
                if (result.Errors != null && result.Errors.Count > 0)
                {
                    raldalinUpOrder.Message = result.Errors[0].ErrorMessage;
                    raldalinUpOrder.IsSync = 3;

                    throw new WMSException(result.Code, "单据回调失败。" + result.Errors[0].ErrorMessage);
                }
                // A response without errors but with BillNumberid 0 is also treated as a failed
                // save, using the result's own message.
                if (result.Result.BillNumberid == 0)
                {
                    raldalinUpOrder.Message = result.Result.Message;
                    raldalinUpOrder.IsSync = 3;
                    throw new WMSException(result.Code, "单据回调失败。" + result.Result.Message);
                }
                raldalinUpOrder.CallBackOrderNo = param.WMSBillNo;
                raldalinUpOrder.CallBackErpNewOrderNo = param.ERPBillNo;
                // The success message prefixes any product notes to the SDK message, for example
                // "有新增商品未过账。" followed by the text the save returned.
                raldalinUpOrder.Message = fxs3Index.productUpdateMessage + result.Result.Message;
                return param.ERPBillNo;
            }
            catch (WMSException ex)
            {
                // WMSExceptions keep their code and are rethrown unchanged, but Message is
                // overwritten with the exception text, replacing the plainer error message stored
                // just before the throw.
                raldalinUpOrder.Message = ex.Message;
                raldalinUpOrder.IsSync = 3;
                throw;
            }
            catch (Exception ex)
            {
                // Any other exception (for example a missing column in a DataRow) is wrapped as a
                // WMSException with code -1 so callers see a single exception type.
                raldalinUpOrder.Message = ex.Message;
                raldalinUpOrder.IsSync = 3;
                throw new WMSException(-1, "单据回调失败。" + ex.Message);
            }

        }

        /// <summary>
        /// 添加销售单据
        /// </summary>
        /// <param name="db"></param>
        /// <param name="dtIndex"></param>
        /// <param name="dtDetail"></param>
        /// <returns></returns>
        public FxERPS3SaleIndex AddSaleBill(IDataBase db, int shopID, DataTable dtIndex, DataTable dtDetail, ParamCallBack param)
        {
            // Builds the S3 sale index from the first header row, then adds one detail for each
            // WMS line in param.detail, not for each ERP row. The header money and quantity totals
            // start at zero and are accumulated from the details at the end of the loop.
            List<ParamCallBackDetail> paramDetailList = param.detail;
            FxERPS3SaleIndex fxs3Index = new FxERPS3SaleIndex();
            //单据编号
            fxs3Index.BillNumberId = dtIndex.Rows[0]["BillNumberId"].ToString();
            //单据编码
            fxs3Index.BillCode = dtIndex.Rows[0]["BillCode"].ToString();
            //往来单位ID
            fxs3Index.EID = dtIndex.Rows[0]["EID"].ToString();
            //往来单位名称
            fxs3Index.EFullName = dtIndex.Rows[0]["EFullName"].ToString();
            //是否期初
            fxs3Index.IsIni = false;
            //初始化单据类型
            fxs3Index.BillType = dtIndex.Rows[0]["BillType"].ToString();
            //往来单位ID
            fxs3Index.SID = dtIndex.Rows[0]["SID"].ToString();
            //往来单位
            fxs3Index.SFullName = dtIndex.Rows[0]["SFullName"].ToString();
            //仓库ID
            fxs3Index.KOutID = param.raldalinConfigErp.KtypeInfo.Krec;
            //仓库全名
            fxs3Index.KOutFullName = param.raldalinConfigErp.KtypeInfo.KFullName;
            //日期
            dtIndex.Rows[0]["BillDate"] = GetBillDate(param.RaldalinConfig.ExtInfo, param.billDate, dtIndex.Rows[0]["BillDate"].ToString());
            // The date chosen by GetBillDate is written back into the header row first, so the
            // caller's dtIndex also carries the adjusted BillDate afterwards.
            fxs3Index.BillDate = dtIndex.Rows[0]["BillDate"].ToString();
            //制单人
            fxs3Index.Maker = dtIndex.Rows[0]["Maker"].ToString();
            //制单人姓名
            fxs3Index.MakerName = dtIndex.Rows[0]["MakerName"].ToString();
            //购货员ID
            fxs3Index.DID = dtIndex.Rows[0]["DID"].ToString();
            //购货员姓名
            fxs3Index.DFullName = dtIndex.Rows[0]["DFullName"].ToString();
            //备注
            Dictionary<string, string> dicRemarks = GetSummaryOrComment(param.RaldalinConfig.SummaryOrComment, strBackRemark + param.remark,dtIndex.Rows[0]["Comment"].ToString(),  dtIndex.Rows[0]["Explain"].ToString());
            // The remark passed to GetSummaryOrComment is strBackRemark followed by param.remark;
            // Explain takes the dictionary's "Comment" entry and Comment takes its "Summary"
            // entry, so both keys must be present or the indexer throws.
            fxs3Index.Explain = dicRemarks["Comment"];
            //摘要
            fxs3Index.Comment = dicRemarks["Summary"];
            //回写检查
            fxs3Index.CheckIndex = dtIndex.Rows[0]["CheckIndex"].ToInt32IfNull();
            // Draft starts from the ERP header value; SaleWarehouseCallBack may later override it
            // when posting is allowed.
            fxs3Index.Draft = dtIndex.Rows[0]["Draft"].ToBoolean();
            //账号
            fxs3Index.BID = dtIndex.Rows[0]["BID"].ToString();
            //账号名
            fxs3Index.BFullName = dtIndex.Rows[0]["BFullName"].ToString();
            //肯定结算账户ID
            fxs3Index.DealBID = dtIndex.Rows[0]["DealBID"].ToString();
            //肯定结算账户名
            fxs3Index.DealBName = dtIndex.Rows[0]["DealBName"].ToString();
            //二级核算ID
            fxs3Index.AID = dtIndex.Rows[0]["AID"].ToString();
            //客户ID
            fxs3Index.CID = dtIndex.Rows[0]["CID"].ToString();
            //客户名
            fxs3Index.CFullName = dtIndex.Rows[0]["CFullName"].ToString();
            //当前已收(已含税已折扣的金额)
            fxs3Index.TotalInMoney = 0;
            //当前已收(不含税已折扣的金额)
            fxs3Index.NTotalInMoney = 0;
            //期初转入已完成收款
            fxs3Index.IniCompleteTotal = 0;
            //期初转入未完成收款
            fxs3Index.IniNCompleteTotal = 0;
            //含税收入(含税已折扣的应收金额)
            fxs3Index.TotalMoney = 0;
            //不含税收入(不含税已折扣的应收金额)
            fxs3Index.NTotalMoney = 0;
            //明细优惠合计（含税）
            fxs3Index.PreferenceMoney = dtIndex.Rows[0]["PreferenceMoney"].ToDecimalIfNull();
            //优惠合计（不含税）
            fxs3Index.NPreferenceMoney = dtIndex.Rows[0]["NPreferenceMoney"].ToDecimalIfNull();
            //明细合计税额
            fxs3Index.Tax = dtIndex.Rows[0]["Tax"].ToDecimalIfNull();
            //明细优惠合计（含税）
            fxs3Index.Discount = dtIndex.Rows[0]["Discount"].ToDecimalIfNull();
            //单据汇率
            fxs3Index.Rate = "1";
            //单据数量汇总
            fxs3Index.TotalQty = 0;
            //核算承担开关
            fxs3Index.IfMulAccount = dtIndex.Rows[0]["IfMulAccount"].ToString();
            //核算承担类型
            fxs3Index.MultAType = dtIndex.Rows[0]["MultAType"].ToString();
            //是否已经校验库存预警
            fxs3Index.IsStockAlarmCheckPass = false;
            //会员ID
            fxs3Index.VipId = "0";
            //含税单据折扣金额
            fxs3Index.DiscountMoney = 0;
            //不含税折扣单据折扣金额
            fxs3Index.NDiscountMoney = 0;
            //含税整单优惠金额
            fxs3Index.ServiceDiscountMoney = 0;
            //不含税整单优惠金额
            fxs3Index.NServiceDiscountMoney = 0;
            //含税单据税额
            fxs3Index.TaxMoney = 0;
            //不含税单据税额
            fxs3Index.NTaxMoney = 0;
            //是否销售成本
            fxs3Index.CostSale = false;
            //到期提醒天数
            fxs3Index.AlertDay = dtIndex.Rows[0]["AlertDay"].ToString();
            fxs3Index.PrePriceNum = dtIndex.Rows[0]["PrePriceNum"].ToString();
            //单据明细
            fxs3Index.Details = new List<FxERPS3SaleDetail>();

            //新加字段，v65版本0218加的字段
            //是否跳过虚拟库存检查
            fxs3Index.SkipVirtualStock = false;
            //是否跳过成本价合法性检查
            fxs3Index.SkipCostPrice = false;
            //定义接口IProduct单位列表类
            IProduct h3Product;
            // Gathers the product ids of the ERP detail rows so that unit data for all of them is
            // fetched in one query.
            List<string> ptyeList = new List<string>();
            foreach (DataRow row in dtDetail.Select())
            {
                if (!ptyeList.Contains(row["PID"]))
                {
                    ptyeList.Add(row["PID"].ToString());
                }
            }
            // The product service is chosen by the shop id as a string; its unit table is shared
            // by every line, including products added through GetAddRow.
            h3Product = SyncFactory.GetProduct(shopID.ToString());
            DataTable proUnit = h3Product.GetProductUnitByPtypeId(db, ptyeList.ToJoinSqlString());
            // An empty unit result aborts the whole bill with code -2 before any detail is built.
            if (proUnit == null || proUnit.Rows.Count == 0)
                throw new WMSException(-2, "未找到商品的单位信息");
            // isUserDate decides whether products without batch tracking still carry the WMS
            // manufacture and validity dates.
            bool isUserDate = IsSetDate(param.RaldalinConfig.ExtInfo);
            //处理明细
            int index = 0;
            List<string> pidList = new List<string>();
            foreach (var detail in paramDetailList)
            {

                // Each WMS line is matched first by ERP detail id and SKU; the SKU goes through
                // EscapeFilterLiteral because it is embedded in a DataTable filter string.
                // Example: a line with erpdetailId 15 and skuNo "A1", where the ERP row for "A1"
                // has Id 12, fails here and is resolved by the SKU-only search below.
                DataRow[] dataRows = dtDetail.Select(" Id=" + detail.erpdetailId + " and UserCode='" + EscapeFilterLiteral(detail.skuNo) + "'");
                DataRow detailRow = dataRows.FirstOrDefault();
                if (detailRow == null)
                {

                    // The SKU-only fallback takes the first ERP row with that UserCode, so several
                    // rows sharing a code always resolve to the earliest one.
                    DataRow[] dataRows2 = dtDetail.Select("UserCode='" + EscapeFilterLiteral(detail.skuNo) + "'");
                    detailRow = dataRows2.FirstOrDefault();
                }
                DataRow unitRow;
                // A SKU absent from the ERP bill gets its detail and unit rows from GetAddRow and
                // marks the bill as changed; the message is assigned rather than appended, so
                // several added products still give one note.
                if (detailRow == null)
                {
                    GetAddRow(db, shopID, dtDetail, param, h3Product, proUnit, detail, out detailRow, out unitRow);
                    fxs3Index.productIsUpdate = true;
                    fxs3Index.productUpdateMessage = "有新增商品";
                }
                else
                {

                    // For an existing row the unit is resolved from the shared unit table using
                    // only this WMS line.
                    unitRow = GetUnit(detailRow["PID"].ToString(), proUnit, new List<ParamCallBackDetail>() { detail });
                }

                //处理重复明细
                if (pidList.Contains(detailRow["Id"].ToString()))
                {
                    detailRow["Id"] = 0;
                }
                else
                {
                    pidList.Add(detailRow["Id"].ToString());
                }



                //检查商品档案效期信息
                if (detailRow["IfUseGoodsNum"].ToBoolean())//判断商品管理资料是否启用效期
                {
                    // 判断效期是否变更
                    if (detail.batchNumber != detailRow["GoodsNumber"].ToString()
                        || detail.manufactureDate != detailRow["ProduceDate"].ToString()
                        || detail.validityDate != detailRow["ValidDate"].ToString())
                    {
                        // CheckBatch runs only for batch-tracked products whose WMS batch number,
                        // manufacture date or validity date differs from the ERP row.
                        CheckBatch(db, dtIndex, detailRow, detail);
                    }
                }

                //获取价格
                IxsaVanS3PriceHelper ixsaVanPriceHelper = new IxsaVanS3PriceHelper(db, shopID).GetBuyBillPrice(detail, detailRow, unitRow);

                //对应明细
                FxERPS3SaleDetail fxs3Detail = new FxERPS3SaleDetail();
                //索引号，与WMS侧保持一致方便查找
                fxs3Detail.__RowIndex = index.ToString();
                // __RowIndex is zero-based and follows the order of the WMS lines, not of the ERP
                // rows.
                index++;
                //单据编号
                fxs3Detail.BillNumberId = detailRow["BillNumberId"].ToString();
                //单据明细编号
                fxs3Detail.Id = detailRow["Id"].ToString();
                //仓库ID
                fxs3Detail.KID = param.raldalinConfigErp.KtypeInfo.Krec;
                //仓库全名
                fxs3Detail.KFullName = param.raldalinConfigErp.KtypeInfo.KFullName;
                //货位ID
                fxs3Detail.CargoID = detailRow["CargoID"].ToString();
                //货位全名
                fxs3Detail.CargoFullName = detailRow["CargoFullName"].ToString();
                //商品ID
                fxs3Detail.PID = detailRow["PID"].ToString();
                //成本核算方式
                fxs3Detail.CostingMethod = "0";
                //商品编码
                fxs3Detail.UserCode = detailRow["UserCode"].ToString();
                //商品名
                fxs3Detail.FullName = detailRow["FullName"].ToString();
                //是否服务
                fxs3Detail.IsService = detailRow["IsService"].ToString();
                //实际数量（基本单位的数量）
                fxs3Detail.Qty = ixsaVanPriceHelper.Qty;
                //使用业务单位的数量
                fxs3Detail.MQty = ixsaVanPriceHelper.MQty;
                //明细税额
                fxs3Detail.Tax = ixsaVanPriceHelper.Tax;
                //明细折扣金额
                fxs3Detail.Discount = detailRow["Discount"].ToString();
                //含税折扣金额
                fxs3Detail.DiscountTotal = ixsaVanPriceHelper.DiscountTotal;
                //不含税折扣金额
                fxs3Detail.NDiscountTotal = ixsaVanPriceHelper.NDiscountTotal;
                //含税总额
                fxs3Detail.TaxTotal = ixsaVanPriceHelper.TaxTotal;
                //不含税总额
                fxs3Detail.NTaxTotal = ixsaVanPriceHelper.NTaxTotal;
                //含折扣不含税金额
                fxs3Detail.Total = ixsaVanPriceHelper.Total;
                //无折扣不含税金额
                fxs3Detail.NTotal = ixsaVanPriceHelper.NTotal;
                //含税折扣税额
                fxs3Detail.TaxMoney = ixsaVanPriceHelper.TaxMoney;
                //不含税折扣税额
                fxs3Detail.NTaxMoney = ixsaVanPriceHelper.NTaxMoney;
                //含税价（基本单位）
                fxs3Detail.Price = ixsaVanPriceHelper.Price;
                //不含税价（基本单位）
                fxs3Detail.NPrice = ixsaVanPriceHelper.NPrice;
                //含税价（使用业务单位的价格）
                fxs3Detail.MPrice = ixsaVanPriceHelper.MPrice;
                //不含税价（基本单位）
                fxs3Detail.NMPrice = ixsaVanPriceHelper.NMPrice;
                //折扣金额（基本单位的含折扣价）
                fxs3Detail.DiscountPrice = ixsaVanPriceHelper.DiscountPrice;
                //折扣金额（使用业务单位的含折扣价）
                fxs3Detail.MDiscountPrice = ixsaVanPriceHelper.MDiscountPrice;
                //折扣金额（基本单位的不含折扣价）
                fxs3Detail.NDiscountPrice = ixsaVanPriceHelper.NDiscountPrice;
                //折扣金额（使用业务单位的不含折扣价）
                fxs3Detail.NMDiscountPrice = ixsaVanPriceHelper.NMDiscountPrice;
                //含税价（基本单位的含折扣价）
                fxs3Detail.TaxPrice = ixsaVanPriceHelper.TaxPrice;
                //含税价（使用业务单位的）
                fxs3Detail.MTaxPrice = ixsaVanPriceHelper.MTaxPrice;
                //含税价（基本单位的不含折扣价）
                fxs3Detail.NTaxPrice = ixsaVanPriceHelper.NTaxPrice;
                //含税价（基本单位的含折扣价）
                fxs3Detail.NMTaxPrice = ixsaVanPriceHelper.NMTaxPrice;
                //使用的业务单位
                fxs3Detail.MUID = ixsaVanPriceHelper.MUID;
                //使用的业务单位的换算率
                fxs3Detail.MUnitRate = ixsaVanPriceHelper.MUnitRate;
                //使用的业务单位的时间
                fxs3Detail.MUnitMsg = detailRow["MUnitMsg"].ToString();
                fxs3Detail.ItemId = detailRow["ItemId"].ToString();
                // Batch-tracked products take the WMS batch and dates; others send an empty batch
                // and carry dates only when isUserDate is set, otherwise empty strings.
                if (detailRow["IfUseGoodsNum"].ToBoolean())//判断商品管理资料是否启用效期
                {
                    //批次编号
                    fxs3Detail.GoodsNumber = detail.batchNumber;
                    //生产日期
                    fxs3Detail.ProduceDate = detail.manufactureDate;
                    //失效日期
                    fxs3Detail.ValidDate = detail.validityDate;
                }
                else
                {
                    //批次编号
                    fxs3Detail.GoodsNumber = "";
                    //生产日期
                    fxs3Detail.ProduceDate = isUserDate ? detail.manufactureDate : "";
                    //失效日期
                    fxs3Detail.ValidDate = isUserDate ? detail.validityDate : "";
                }
                //备注
                fxs3Detail.Remarks = detailRow["Remarks"].ToString();
                //商品单位选项卡中编码首位
                fxs3Detail.UID = detailRow["UID"].ToString();
                //浮动单位
                fxs3Detail.FloatUID = detailRow["FloatUID"].ToString();
                //浮动单位及商品信息以字段保存
                fxs3Detail.FloatUnitMsg = detailRow["FloatUnitMsg"].ToString();
                //浮动单位名
                fxs3Detail.FloatUnit = detailRow["FloatUnit"].ToString();
                //浮动单位数量
                fxs3Detail.FloatQty = ixsaVanPriceHelper.nQty.ToString();
                //浮动单位相对商品主数据的换算率
                fxs3Detail.FloatUnitRate = detailRow["FloatUnitRate"].ToString();

                //是否启动批次成本录入
                fxs3Detail.IsInputCostPrice = detailRow["IsInputCostPrice"].ToBoolean();
                //批次成本
                fxs3Detail.InputCostPrice = detailRow["InputCostPrice"].ToDecimalIfNull().ToString();

                fxs3Detail.GoodsCostPrice = detailRow["GoodsCostPrice"].ToDecimalIfNull().ToString();
                //是否赠品
                fxs3Detail.IsGift = GoodsIsGift(detail.goodsStatus);
                //价格来源
                fxs3Detail.PriceSource = detailRow["PriceSource"].ToString();
                //行商品资料的入库码
                fxs3Detail.EntryCode = detailRow["EntryCode"].ToString();
                //促销优惠活动ID，用字符串保存多个ID时用“,”半角逗号分隔，样式“1,2,3”
                fxs3Detail.PromotionIDs = "";
                //是否参加促销优惠活动
                fxs3Detail.IfPromotion = false;
                //参照成本价
                fxs3Detail.ReferCostPrice = 0;
                //优惠规则ID
                fxs3Detail.PriceRuleID = 0;
                //活动ID
                fxs3Detail.PriceDetailID = "0";
                //是否有序列号
                fxs3Detail.IfSerial = 0;
                //来源单ID
                fxs3Detail.OrderBillID = detailRow["OrderBillID"].ToInt32IfNull();
                //来源单编号
                fxs3Detail.OrderBillNumberID = detailRow["OrderBillNumberID"].ToInt32IfNull();
                //来源单单据类型
                fxs3Detail.OrderBillType = detailRow["OrderBillType"].ToInt32IfNull();
                // Header totals are sums over the built details. Example: two lines with TaxTotal
                // 100 and 50 give TotalMoney 150, and Qty 3 and 2 give TotalQty 5; the
                // received-money and opening-balance fields stay at 0.
                fxs3Index.Details.Add(fxs3Detail);
                fxs3Index.TotalMoney += fxs3Detail.TaxTotal;
                fxs3Index.NTotalMoney += fxs3Detail.NTaxTotal;
                fxs3Index.DiscountMoney += fxs3Detail.DiscountTotal;
                fxs3Index.NDiscountMoney += fxs3Detail.NDiscountTotal;
                fxs3Index.TaxMoney += fxs3Detail.TaxMoney;
                fxs3Index.NTaxMoney += fxs3Detail.NTaxMoney;
                fxs3Index.TotalQty += fxs3Detail.Qty;
            }
            return fxs3Index;
        }
        #endregion

        #region 采购退货保存
        /// <summary>
        /// Builds an SDK client from the shop's configuration for version "2.0" and saves the
        /// purchase-return index, passing isPass through as the post-or-draft choice.
        /// </summary>
        protected FxERPS3APIBaseResult<FxERPS3SaleOrderSuccessResult> ToS3APIBuyBackBill(IDataBase db, int shopID, FxERPS3BuyBackIndex fxs3Index, bool isPass)
        {
            return new IxsaVanS3SDKV2(new IxsaVanS3Helper().GetFxSDKCfgInfo(db, shopID, "2.0")).BuyBackBillSave(fxs3Index, isPass);
        }
        #endregion

        #region 采购退货回调

        /// <summary>
        /// 采购退货回调
        /// </summary>
        /// <returns></returns>
        public override string BuyOrderReturnCallBack(IDataBase db, int shopID, RaldalinUpOrderBase raldalinUpOrder, ParamCallBack param)
        {
            // Same flow as the sale callback but for bill type "6": load the bill, resolve the
            // warehouse, build the index with AddBuyBackBill, decide whether to post, save, and
            // record the result on raldalinUpOrder.
            try
            {
                string ERPBillNo = param.ERPBillNo;
                //获取采购退货ERP单据信息
                DataSet ds = GetBillIndex(db, ERPBillNo, "6");
                // 主表
                DataTable dtIndex = ds.Tables[0];
                // Unlike the sale path, the table count is not checked here, so a data set with no
                // tables fails at the Tables[0] access and ends in the generic -1 handler.
                if (dtIndex == null || dtIndex.Rows.Count == 0)
                {
                    throw new WMSException(-1, "ERP单据编号不正确!");
                }
                var billId = dtIndex.Rows[0]["BillNumberId"].ToString();
                // Here the early return compares the draft column with "False" rather than "0"; a
                // header showing "False" is returned as done without saving.
                if (dtIndex.Rows[0]["draft"].ToString() == "False")
                {
                    return param.ERPBillNo;
                }

                //单据明细
                DataTable dtDetail = ds.Tables[1];
                if (dtDetail == null || dtDetail.Rows.Count == 0)
                {
                    throw new WMSException(-1, "ERP单据明细不存在!");
                }

                ParamConfig paramConfig = new ParamConfig();
                paramConfig.shopId = shopID;
                paramConfig.storageNo = param.storageNo;
                paramConfig.erpBillKtypeId = dtIndex.Rows[0]["KOutID"].ToString();

                param.raldalinConfigErp = new WMS().GetErpConfig(db, paramConfig, param.RaldalinConfig);
                //添加采购退货
                FxERPS3BuyBackIndex fxs3Index = AddBuyBackBill(db, shopID, dtIndex, dtDetail, param);
                // The bill type is "6" converted with ToInt, while the query object passed is
                // QueryObject.Sale, the same one the sale callback uses.
                bool isPass = IsBackToPass(db, param.isDraft, shopID, "6".ToInt(), (int)QueryObject.Sale);
                if (isPass)
                {
                    fxs3Index.Draft = fxs3Index.productIsUpdate ? true : false;
                }

                // The draft check sits outside the isPass branch, so whenever the built index
                // carries Draft true, from the header or from added products, isPass becomes false
                // and "未过账。" is appended.
                if (fxs3Index.Draft)
                {
                    isPass = false;
                    fxs3Index.productUpdateMessage += "未过账。";
                }

                //保存采购退货单
                FxERPS3APIBaseResult<FxERPS3SaleOrderSuccessResult> result = ToS3APIBuyBackBill(db, raldalinUpOrder.ShopId, fxs3Index, isPass);
                // Same error handling as the sale save: the first SDK error wins, and the order is
                // marked IsSync 3 before the throw.
                if (result.Errors != null && result.Errors.Count > 0)
                {
                    raldalinUpOrder.Message = result.Errors[0].ErrorMessage;
                    raldalinUpOrder.IsSync = 3;
                    throw new WMSException(result.Code, "单据回调失败。" + result.Errors[0].ErrorMessage);
                }
                // A zero BillNumberid counts as a failed save even without errors.
                if (result.Result.BillNumberid == 0)
                {
                    raldalinUpOrder.Message = result.Result.Message;
                    raldalinUpOrder.IsSync = 3;
                    throw new WMSException(result.Code, "单据回调失败。" + result.Result.Message);
                }
                // On success the WMS number and ERP number are recorded, and the message joins any
                // product notes with the SDK message.
                raldalinUpOrder.CallBackOrderNo = param.WMSBillNo;
                raldalinUpOrder.CallBackErpNewOrderNo = param.ERPBillNo;
                raldalinUpOrder.Message = fxs3Index.productUpdateMessage + result.Result.Message;
                return param.ERPBillNo;
            }
            catch (WMSException ex)
            {
                // Existing WMSExceptions are rethrown with their code, and Message is replaced
                // with the exception text.
                raldalinUpOrder.Message = ex.Message;
                raldalinUpOrder.IsSync = 3;
                throw;
            }
            catch (Exception ex)
            {
                // Other exceptions are wrapped as WMSException code -1 after the order is marked
                // as failed.
                raldalinUpOrder.Message = ex.Message;
                raldalinUpOrder.IsSync = 3;
                throw new WMSException(-1, "单据回调失败。" + ex.Message);
            }

        }
        #endregion


    }
}
