/*
 * Writes a payment bill's rows into the ERP database through stored procedures, and turns a draft
 * bill into a formal one. AddPayBillDetail turns every payment item into one position in many
 * separator-joined strings and sends them all in a single call to Z_InsertBakdly.
 * AddPayBillDiscountTotal sends a single extra row for the bill's discount through the same
 * procedure, keyed by the same bill id. BackToPassDraftDly calls Z_createDraftDly and returns the
 * id of the new bill. Each method works by adding parameters to the shared IDataBase and then
 * running one procedure on it.
 */
using RALDALIN.Client.Business.Sync.CustomEx;
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.APIParam;
using RALDALIN.SDK;
using RALDALIN.SDK.HH;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace RALDALIN.Client.Business.Sync.ERP.Version.HH.V130
{
    public partial class WMS : IWMS
    {
        #region 收款单
        ///单详情方法
        public virtual void AddPayBillDetail(IDataBase db, int indexId, int shopId, ParamPayBill param)
        {
            // A payment bill with no items is rejected with code -2 before anything is read from
            // or written to the database.
            if (param.paymentList == null || param.paymentList.Count < 1)
                throw new WMSException(-2, "无收款明细信息");
            List<PaymentListItem> detailList = param.paymentList;

            if (detailList == null || detailList.Count < 1)
                throw new WMSException(-2, "单据无明细信息。");
            // Each string below becomes one column of the procedure's input. Every payment item
            // appends exactly one entry to each string, so the n-th entry of every string
            // describes the n-th row. Entries are prefixed by the separator rather than followed
            // by it, so a string always starts with a separator and has no trailing one. A new
            // column must be appended for every item in the loop, or its positions will no longer
            // line up with the other columns.
            string szrowid = "",//明细流水
                szcolrowno = "",///明细ID
                sztypeid1 = "",///收款科目
                sztypeid2 = "",///客户
                sztypeid3 = "",///职员
                sztypeid4 = "",///库房1
                sztypeid5 = "",///库房2
                sztypeid6 = "",///库位
                sztypeid7 = "",///商品编码
                qty = "",///数量
                discount = "",///折扣率
                discountprice = "",///折后单价
                costtotal = "",///金额
                costprice = "",///进货价
                blockno = "",///区位
                goodsorderid = "",///采购单明细ID
                price = "",///单价
                total = "",///总额
                prodate = "",///生产日期
                taxprice = "",///含税单价
                taxtotal = "",///含税总额
                comment = "",///备注
                date = "",///单据日期
                usedtype = "",///有效天数
                period = "",///保质期
                tax_total = "",///税额合计
                tax = "",///税额
                discount_total = "",///折后金额合计
                dAssQty = "",///辅信息 辅数量
                dAssPrice = "",///辅信息 辅 单位成本或进价
                dAssDiscountPrice = "",///辅信息 辅 F单位实际售价 
                dAssTaxPrice = "",///辅信息 辅 F单位含税单价 
                dUnitRate = "",///辅信息 辅/主单位换算率 
                nCostMode = "",///成本核算方式  1-先进先出（进价计算成本）2-加权平均（进价计算成本）3-移动加权平均（进价计算成本）4-售价计算成本 
                unit = "",///商品的辅助单位
                nOrderCode = "",///订单单据号
                nOrderDlyCode = "",///订单单据号对应的商品信息
                nOrderVchType = "",///订单类型
                dInvoceTotal = "",///发票金额（开单时刷新）
                szProjectId = "",///项目id
                RetailPrice = "",///零售价
                nHandInputZero = "",///零售价
                nPStatus = "",///促销状态 0=正常 1=赠送
                nVipCardID = "",///会员ID
                nPromoVchCode = "",///促销单据号码
                dFeeTotal = "",///税额
                dstuffTotal = "",///集装箱数量合计
                dMenTotal = "",///折后单价
                dProdureTotal = "",///生产数量合计
                dInPrice = "",///含税单价
                dInTotal = "",///含税总额
                SideQty = "",///副数量 该值为修正状态
                pgManCode = "",///计价方式
                SnManCode = "",///是否启用序列号 Y N
                KwManCode = "",///是否启用货位=Y 不启用=Nmm
                PjobManCode = "",///是否计件
                pgholqty = "",///实际计件数量
                dpgholInqty = "",///实际计件数量
                ndlyorder = "",///订单排序
                OrderuniqueID = "",///唯一标识符
                UsefulEndDate = "",///有效截止日期
                upNumber = "",///修改次数
                GoodsBatchID = "",///批次ID
                szUbarcode = "",///验收识别码
                AcceptQty = "",///验收数量
                AcceptPgHolQty = "",///验收计件数量
                AcceptPhHolInQty = "",///验收进价计件数量
                AcceptSideQty = "",///验收辅数量
                uniqueID = "",///唯一标识符 关联物流信息通知单
                AssAcceptQty = "",///验收辅数量
                sltypeid = "",///二次计量单位
                sltypeid2 = "",///辅助单位/二次计量单位关系
                prodPrice = "",///生产单价
                otherTotal = "",///其它费用合计
                backqty = "",///补充数量
                fctypeid = "",///外汇代码
                fcrate = "",///币种汇率
                fctotal = "",///外汇价
                ProTaxRate = "",
                ProTaxAmount = "",
                ProInTaxPrice = "",///含税单价
                ProInTaxTotal = "";///含税总额


            RaldalinStorageRelations RaldalinProBatchMode = new RaldalinStorageRelations();
            ParamConfig conf = new ParamConfig();
            conf.shopId = shopId;
            var stork = SyncFactory.GetStock(shopId.ToString());
            var proDataTable = SyncFactory.GetProduct(shopId.ToString());

            Order order = new Order();
            // This table translates each item's account number into the internal atypeid: the loop
            // matches atypeNo against the ausercode column and reads atypeid from the matching
            // row.
            var typeDatatable = GetAtype(db);




            // Row numbers are 1-based and the same counter feeds both the row serial and the
            // column row number, so three items give entries 1, 2 and 3 in both strings.
            int detailIndex = 1;
            foreach (var r in detailList)
            {
                // With two items, szcolrowno ends as separator, "1", separator, "2", and szrowid
                // gets exactly the same text.
                szcolrowno += detailSplitCode + detailIndex;
                szrowid += detailSplitCode + detailIndex;


                // The account number is placed between single quotes inside the filter expression,
                // and the first matching row is used. An unknown number aborts with code -1. No
                // parameters from this method have been added at that point, because the procedure
                // call comes only after the loop.
                DataRow row = typeDatatable.Select("ausercode='" + r.atypeNo + "'").FirstOrDefault();
                if (row == null)
                    throw new WMSException(-1, "[" + r.atypeNo + "]收款账号错误");
                // The receiving account is the looked-up atypeid. The customer column repeats the
                // configured BTypeId, so every row of the bill carries the same customer.
                sztypeid1 += detailSplitCode + row["atypeid"]?.ToString();
                sztypeid2 += detailSplitCode + param.raldalinConfigErp.BTypeId;
                // Handler, both warehouses, location and product get empty entries: a payment row
                // refers to no goods, but an entry must still be appended to keep the positions
                // aligned.
                sztypeid3 += detailSplitCode;
                sztypeid4 += detailSplitCode;
                sztypeid5 += detailSplitCode;
                sztypeid6 += detailSplitCode;
                sztypeid7 += detailSplitCode;
                // Goods-related columns such as quantity, discount and cost get a fixed literal
                // prefix followed by 0 for every item, instead of detailSplitCode plus a value.
                qty += "ǒǜ0";
                discount += "ǒǜ0";
                discountprice += "ǒǜ0";
                costtotal += "ǒǜ0";
                costprice += "ǒǜ0";
                blockno += "ǒǜ0";
                goodsorderid += "ǒǜ0";
                // The item's money is the row amount. It is the only per-item value apart from the
                // account and the row numbers, and it is written again into fctotal below.
                total += detailSplitCode + r.money;
                prodate += detailSplitCode;
                taxprice += "ǒǜ0";
                taxtotal += "ǒǜ0";
                comment += detailSplitCode;
                // DateTime.Now is read once per item, so rows are dated with the local date at the
                // moment each is built, formatted as yyyy-MM-dd, rather than with any date taken
                // from the request.
                date += detailSplitCode + DateTime.Now.ToString("yyyy-MM-dd");
                // Payment rows carry usedtype 1, while the discount row written by
                // AddPayBillDiscountTotal carries 2. That value is the only place the two kinds of
                // row differ in this column.
                usedtype += detailSplitCode + (1).ToString();
                period += detailSplitCode + (0).ToString();
                tax_total += detailSplitCode + (0).ToString();
                tax += detailSplitCode + (0).ToString();
                discount_total += detailSplitCode + (0).ToString();
                dAssQty += detailSplitCode + (0).ToString();
                dAssPrice += detailSplitCode + (0).ToString();
                dAssDiscountPrice += detailSplitCode + (0).ToString();
                dAssTaxPrice += detailSplitCode + (0).ToString();
                // The unit conversion rate is 1 for each payment row, while the discount row
                // passes 0.
                dUnitRate += detailSplitCode + (1).ToString();
                nCostMode += "ǒǜ0";
                unit += detailSplitCode + (0).ToString();
                nOrderCode += detailSplitCode + (0).ToString();
                nOrderDlyCode += "ǒǜ0";
                nOrderVchType += detailSplitCode;
                dInvoceTotal += "ǒǜ0";
                // The project column repeats the configured DTypeId for every row, while the
                // discount row sends an empty project.
                szProjectId += detailSplitCode + param.raldalinConfigErp.DTypeId;
                RetailPrice += "ǒǜ0";
                nHandInputZero += "ǒǜ0";
                nPStatus += "ǒǜ0";
                nVipCardID += "ǒǜ0";
                nPromoVchCode += "ǒǜ0";
                dFeeTotal += detailSplitCode + (0).ToString();
                dstuffTotal += detailSplitCode + (0).ToString();
                dMenTotal += detailSplitCode + (0).ToString();
                dProdureTotal += detailSplitCode + (0).ToString();
                dInPrice += "ǒǜ0";
                dInTotal += "ǒǜ0";
                SideQty += detailSplitCode + (0).ToString();
                pgManCode += detailSplitCode + (0).ToString();
                SnManCode += "ǒǜ0";
                KwManCode += "ǒǜ0";
                PjobManCode += "ǒǜ0";
                pgholqty += detailSplitCode + (0).ToString();
                dpgholInqty += detailSplitCode + (0).ToString();
                ndlyorder += "ǒǜ0";
                OrderuniqueID += detailSplitCode;
                UsefulEndDate += detailSplitCode;
                upNumber += detailSplitCode;
                GoodsBatchID += detailSplitCode;
                szUbarcode += detailSplitCode;
                AcceptQty += "ǒǜ0";
                AcceptPgHolQty += "ǒǜ0";
                AcceptPhHolInQty += "ǒǜ0";
                AcceptSideQty += "ǒǜ0";
                uniqueID += detailSplitCode;
                AssAcceptQty += "ǒǜ0";
                sltypeid += detailSplitCode;
                sltypeid2 += detailSplitCode;
                prodPrice += detailSplitCode + (0).ToString();
                otherTotal += detailSplitCode + (0).ToString();
                backqty += "ǒǜ0";
                // Each row gets a fixed currency code literal and a rate of 1. Together with
                // fctotal, which repeats the item's money, the foreign amount equals the row
                // amount, so a payment of 120 gives a total of 120 and fctotal of 120 at rate 1.
                fctypeid += "ǒǜ00001";
                fcrate += "ǒǜ" + (1).ToString();
                fctotal += "ǒǜ" + r.money;
                ProTaxRate += detailSplitCode + (0).ToString(); ;
                ProTaxAmount += detailSplitCode + (0).ToString();
                ProInTaxPrice += detailSplitCode + (0).ToString();
                ProInTaxTotal += detailSplitCode + (0).ToString();

                // The counter moves on only after all columns have been appended, so entry n of
                // every column carries row number n.
                detailIndex++;
            }


            // All rows reach the database in this single parameter set, so the procedure receives
            // the whole list of items at once rather than one call per item.
            db.AddInParam("szRowId", szrowid);                              ///明细流水

            // vchcode ties every row to the bill id the caller passes in as indexId. The discount
            // row uses the same id, so it joins these rows on the same bill.
            db.AddInParam("vchcode", indexId);                              ///单据ID
            db.AddInParam("ColRowNo", szcolrowno);                          ///明细ID
            db.AddInParam("atypeid", sztypeid1);                            ///收款科目
            db.AddInParam("btypeid", sztypeid2);                            ///客户
            db.AddInParam("etypeid", sztypeid3);                            ///经手人
            db.AddInParam("ktypeid", sztypeid4);                            ///仓库
            db.AddInParam("ktypeid2", sztypeid5);                           ///对方仓库
            db.AddInParam("kwtypeid", sztypeid6);                           ///库位
            db.AddInParam("PtypeId", sztypeid7);                            ///商品
            db.AddInParam("Qty", qty);                                   ///进货数量
            db.AddInParam("discount", discount);                       ///折扣率
            db.AddInParam("DiscountPrice", discountprice);     ///折扣单价
            db.AddInParam("CostTotal", costtotal);                  ///成本总额
            db.AddInParam("CostPrice", costprice);                  ///进货单价
            db.AddInParam("Blockno", blockno);                              ///批号
            db.AddInParam("goodsorderID", goodsorderid);   ///采购单明细
            // price is never appended to in the loop, so the Price column is sent as an empty
            // string.
            db.AddInParam("Price", price);                                  ///零售价
            db.AddInParam("total", total);                                  ///金额
            db.AddInParam("Prodate", prodate);                              ///生产日期
            db.AddInParam("TaxPrice", taxprice);                       ///含税单价
            db.AddInParam("TaxTotal", taxtotal);                       ///含税金额
            db.AddInParam("Comment", comment);                              ///备注
            db.AddInParam("date", date);                                    ///单据日期
            db.AddInParam("usedtype", usedtype);                            ///有效天数
            db.AddInParam("period", period);                                ///保质期
            db.AddInParam("Tax_total", tax_total);                 ///税额
            db.AddInParam("tax", tax);                             ///税率
            db.AddInParam("discounttotal", discount_total);    ///折后金额
            db.AddInParam("dAssQty", dAssQty);                              ///辅信息 辅数量
            db.AddInParam("dAssPrice", dAssPrice);                          ///辅信息 辅 单位成本或进价
            db.AddInParam("dAssDiscountPrice", dAssDiscountPrice);          ///辅信息 辅 F单位实际售价 
            db.AddInParam("dAssTaxPrice", dAssTaxPrice);                    ///辅信息 辅 F单位含税单价 
            db.AddInParam("dUnitRate", dUnitRate);                          ///辅信息 辅/主单位换算率 
            // The bill type is fixed at 4 here and for the discount row.
            db.AddInParam("vchtype", 4);                                    ///单据类型，进货入库={1} ，销售出库={2},进价调整={3}，销售开单={4}"
            db.AddInParam("nCostMode", nCostMode);                          ///成本核算方式  1-先进先出（进价计算成本）2-加权平均（进价计算成本）3-移动加权平均（进价计算成本）4-售价计算成本 
            db.AddInParam("unit", unit);                                    ///商品的辅助单位
            db.AddInParam("nOrderCode", nOrderCode);                        ///订单单据号
            db.AddInParam("nOrderDlyCode", nOrderDlyCode);                  ///订单单据号对应的商品信息
            db.AddInParam("nOrderVchtype", nOrderVchType);                  ///订单类型
            db.AddInParam("dInvoceTotal", dInvoceTotal);                    ///发票金额（开单时刷新）
            db.AddInParam("szProjectid", szProjectId);                      ///项目id
            db.AddInParam("RetailPrice", RetailPrice);                      ///零售价
            db.AddInParam("nHandInputZero", nHandInputZero);                ///零售价
            db.AddInParam("nPstatus", nPStatus);                            ///促销状态 0=正常 1=赠送
            db.AddInParam("nVipCardID", nVipCardID);                        ///会员ID
            db.AddInParam("nPromoVchCode", nPromoVchCode);                  ///促销单据号码
            db.AddInParam("dFeeTotal", dFeeTotal);                          ///税额
            db.AddInParam("dstuffTotal", dstuffTotal);                      ///集装箱数量合计
            db.AddInParam("dMenTotal", dMenTotal);                          ///折后单价
            db.AddInParam("dProdureTotal", dProdureTotal);                  ///生产数量合计
            db.AddInParam("dInPrice", dInPrice);                            ///含税单价
            db.AddInParam("dInTotal", dInTotal);                            ///含税总额
            db.AddInParam("SideQty", SideQty);                              ///副数量 该值为修正状态
            db.AddInParam("pgManCode", pgManCode);                          ///计价方式
            db.AddInParam("SnManCode", SnManCode);                          ///是否启用序列号 Y N
            db.AddInParam("KwManCode", KwManCode);                          ///是否启用货位=Y 不启用=Nmm
            db.AddInParam("PjobManCode", PjobManCode);                      ///是否计件
            db.AddInParam("pgholqty", pgholqty);                            ///实际计件数量
            db.AddInParam("dpgholInqty", dpgholInqty);                      ///实际计件数量
            db.AddInParam("ndlyorder", ndlyorder);                          ///订单排序
            db.AddInParam("OrderuniqueID", OrderuniqueID);                  ///唯一标识符
            db.AddInParam("UsefulEndDate", UsefulEndDate);                  ///有效截止日期
            db.AddInParam("upNumber", upNumber);                            ///修改次数
            db.AddInParam("GoodsBatchID", GoodsBatchID);                    ///批次ID
            db.AddInParam("szUbarcode", szUbarcode);                        ///验收识别码
            db.AddInParam("AcceptQty", AcceptQty);                          ///验收数量
            db.AddInParam("AcceptPgHolQty", AcceptPgHolQty);                ///验收计件数量
            db.AddInParam("AcceptPhHolInQty", AcceptPhHolInQty);            ///验收进价计件数量
            db.AddInParam("AcceptSideQty", AcceptSideQty);                  ///验收辅数量
            db.AddInParam("uniqueID", uniqueID);                            ///唯一标识符 关联物流信息通知单
            db.AddInParam("AssAcceptQty", AssAcceptQty);                    ///验收辅数量
            db.AddInParam("sltypeid", sltypeid);                            ///二次计量单位
            db.AddInParam("sltypeid2", sltypeid2);                          ///辅助单位/二次计量单位关系
            db.AddInParam("prodPrice", prodPrice);                          ///生产单价
            db.AddInParam("otherTotal", otherTotal);                        ///其它费用合计
            db.AddInParam("backqty", backqty);                              ///补充数量
            db.AddInParam("fctypeid", fctypeid);                            ///外汇代码
            db.AddInParam("fcrate", fcrate);                                ///币种汇率
            db.AddInParam("fctotal", fctotal);                              ///外汇价
            db.AddInParam("ProTaxRate", ProTaxRate);
            db.AddInParam("ProTaxAmount", ProTaxAmount);
            db.AddInParam("ProInTaxPrice", ProInTaxPrice);                  ///含税单价
            db.AddInParam("ProInTaxTotal", ProInTaxTotal);                  ///含税总额

            // The return parameter must be registered before the procedure runs so that its return
            // code can be read afterwards.
            db.AddReturnParam();
            // The table result of Z_InsertBakdly is not used; only the return code decides whether
            // the save worked.
            db.GetDataTableByProc("Z_InsertBakdly");

            //返回值
            var result = db.GetReturnValue<int>();
            // Any negative return code is turned into a -2 exception, while zero and positive
            // codes count as success.
            if (result < 0)
                throw new WMSException(-2, "单据明细保存失败");
        }

        public virtual void AddPayBillDiscountTotal(IDataBase db, int indexId, int shopId, ParamPayBill param)
        {
            // The bill-level discount is converted with ToDecimalIfNull. A zero or negative
            // discount writes no row and returns without adding any parameters to db. For example,
            // a discount of 5.5 writes one row with total 5.5, and 0 writes nothing.
            decimal discount = param.discountTotal.ToDecimalIfNull();
            if (discount <= 0)
            {
                return;
            }

            // Exactly one row is written, with row serial "1" and column row number 0, whereas
            // detail rows are numbered from 1. The values here are plain scalars, not
            // separator-joined lists.
            db.AddInParam("szRowId", "1");                              ///明细流水

            db.AddInParam("vchcode", indexId);                              ///单据ID
            db.AddInParam("ColRowNo", 0);                          ///明细ID
            // The receiving account is a fixed atypeid literal rather than a lookup, so no account
            // table is read for the discount row, and the customer is the same configured BTypeId
            // used by the payment rows.
            db.AddInParam("atypeid", "000040000390000");                            ///收款科目
            db.AddInParam("btypeid", param.raldalinConfigErp.BTypeId);                            ///客户
            db.AddInParam("etypeid", "");                            ///经手人
            db.AddInParam("ktypeid", "");                            ///仓库
            db.AddInParam("ktypeid2", "");                           ///对方仓库
            db.AddInParam("kwtypeid", "");                           ///库位
            db.AddInParam("PtypeId", "");                            ///商品
            db.AddInParam("Qty", 0);                                   ///进货数量
            db.AddInParam("discount", 0);                       ///折扣率
            db.AddInParam("DiscountPrice", 0);     ///折扣单价
            db.AddInParam("CostTotal", 0);                  ///成本总额
            db.AddInParam("CostPrice", 0);                  ///进货单价
            db.AddInParam("Blockno", "");                              ///批号
            db.AddInParam("goodsorderID", 0);   ///采购单明细
            db.AddInParam("Price", 0);                                  ///零售价
            // The row amount is the discount as a decimal, whereas payment rows pass their money
            // as text inside a list.
            db.AddInParam("total", discount);                                  ///金额
            db.AddInParam("Prodate", "");                              ///生产日期
            db.AddInParam("TaxPrice", 0);                       ///含税单价
            db.AddInParam("TaxTotal", 0);                       ///含税金额
            db.AddInParam("Comment", "");                              ///备注
            db.AddInParam("date", DateTime.Now.ToString("yyyy-MM-dd"));                                    ///单据日期
            // usedtype 2 is what distinguishes this discount row from payment rows, which carry 1.
            db.AddInParam("usedtype", 2);                            ///有效天数
            db.AddInParam("period", 0);                                ///保质期
            db.AddInParam("Tax_total", 0);                 ///税额
            db.AddInParam("tax", 0);                             ///税率
            db.AddInParam("discounttotal", 0);    ///折后金额
            db.AddInParam("dAssQty", 0);                              ///辅信息 辅数量
            db.AddInParam("dAssPrice", 0);                          ///辅信息 辅 单位成本或进价
            db.AddInParam("dAssDiscountPrice", 0);          ///辅信息 辅 F单位实际售价 
            db.AddInParam("dAssTaxPrice", 0);                    ///辅信息 辅 F单位含税单价 
            db.AddInParam("dUnitRate", 0);                          ///辅信息 辅/主单位换算率 
            // The same bill type 4 as the payment rows, so both kinds of row belong to the same
            // type of bill.
            db.AddInParam("vchtype", 4);                                    ///单据类型，进货入库={1} ，销售出库={2},进价调整={3}，销售开单={4}"
            db.AddInParam("nCostMode", 0);                          ///成本核算方式  1-先进先出（进价计算成本）2-加权平均（进价计算成本）3-移动加权平均（进价计算成本）4-售价计算成本 
            db.AddInParam("unit", 0);                                    ///商品的辅助单位
            db.AddInParam("nOrderCode", 0);                        ///订单单据号
            db.AddInParam("nOrderDlyCode", 0);                  ///订单单据号对应的商品信息
            db.AddInParam("nOrderVchtype", null);                  ///订单类型
            db.AddInParam("dInvoceTotal", 0);                    ///发票金额（开单时刷新）
            db.AddInParam("szProjectid", "");                      ///项目id
            db.AddInParam("RetailPrice", 0);                      ///零售价
            db.AddInParam("nHandInputZero", 0);                ///零售价
            db.AddInParam("nPstatus", 0);                            ///促销状态 0=正常 1=赠送
            db.AddInParam("nVipCardID", 0);                        ///会员ID
            db.AddInParam("nPromoVchCode", 0);                  ///促销单据号码
            db.AddInParam("dFeeTotal", 0);                          ///税额
            db.AddInParam("dstuffTotal", 0);                      ///集装箱数量合计
            db.AddInParam("dMenTotal", 0);                          ///折后单价
            db.AddInParam("dProdureTotal", 0);                  ///生产数量合计
            db.AddInParam("dInPrice", 0);                            ///含税单价
            db.AddInParam("dInTotal", 0);                            ///含税总额
            db.AddInParam("SideQty", 0);                              ///副数量 该值为修正状态
            db.AddInParam("pgManCode", 0);                          ///计价方式
            db.AddInParam("SnManCode", 0);                          ///是否启用序列号 Y N
            db.AddInParam("KwManCode", 0);                          ///是否启用货位=Y 不启用=Nmm
            db.AddInParam("PjobManCode", 0);                      ///是否计件
            db.AddInParam("pgholqty", 0);                            ///实际计件数量
            db.AddInParam("dpgholInqty", 0);                      ///实际计件数量
            db.AddInParam("ndlyorder", 0);                          ///订单排序
            db.AddInParam("OrderuniqueID", "");                  ///唯一标识符
            db.AddInParam("UsefulEndDate", "");                  ///有效截止日期
            db.AddInParam("upNumber", 0);                            ///修改次数
            db.AddInParam("GoodsBatchID", "");                    ///批次ID
            db.AddInParam("szUbarcode", null);                        ///验收识别码
            db.AddInParam("AcceptQty", null);                          ///验收数量
            db.AddInParam("AcceptPgHolQty", null);                ///验收计件数量
            db.AddInParam("AcceptPhHolInQty", null);            ///验收进价计件数量
            db.AddInParam("AcceptSideQty", null);                  ///验收辅数量
            db.AddInParam("uniqueID", null);                            ///唯一标识符 关联物流信息通知单
            db.AddInParam("AssAcceptQty", null);                    ///验收辅数量
            db.AddInParam("sltypeid", null);                            ///二次计量单位
            db.AddInParam("sltypeid2", null);                          ///辅助单位/二次计量单位关系
            db.AddInParam("prodPrice", null);                          ///生产单价
            db.AddInParam("otherTotal", null);                        ///其它费用合计
            db.AddInParam("backqty", null);                              ///补充数量
            db.AddInParam("fctypeid", null);                            ///外汇代码
            db.AddInParam("fcrate", "");                                ///币种汇率
            db.AddInParam("fctotal", "");                              ///外汇价
            db.AddInParam("ProTaxRate", null);
            db.AddInParam("ProTaxAmount", null);
            db.AddInParam("ProInTaxPrice", null);                  ///含税单价
            db.AddInParam("ProInTaxTotal", null);                  ///含税总额

            db.AddReturnParam();
            // It is the same procedure as the payment rows, so one call here adds one row to the
            // bill identified by indexId.
            db.GetDataTableByProc("Z_InsertBakdly");

            //返回值
            var result = db.GetReturnValue<int>();
            // A negative return code aborts with -2; note that by this point the payment rows may
            // already have been saved by an earlier call.
            if (result < 0)
                throw new WMSException(-2, "保存优惠信息失败");
        }

        #endregion


        #region 报损单方法		

        /// <summary>
        /// 将临时单转正式
        /// </summary>
        /// <param name="db"></param>
        /// <param name="Vchcode">草稿编号</param>
        /// <param name="newCode"></param>
        /// <param name="btypeId"></param>
        /// <returns>新单编号</returns>
        public virtual int BackToPassDraftDly(IDataBase db, int Vchcode,
            int newCode, string btypeId)
        {
            //库存单据	描述
            //-3	销售出库冲单
            //-2	进货退货
            //-1	销售退货
            //=1	进货入库
            //=2	销售出库
            //=3 库存调整单
            //= 4	销售开单



            db.AddInParam("modiDly", 0);
            // oldVchcode identifies the draft to convert, and nAdraft and modiDly are fixed values
            // for every call.
            db.AddInParam("nAdraft", 4);
            db.AddInParam("oldVchcode", Vchcode);
            // The new bill id is passed in and out: newCode is the starting value and the
            // procedure writes the resulting id back. Its size argument is the SalenVchtype field.
            db.AddInOutParam("newvchcode", DbType.Int32, SalenVchtype, newCode);
            // The counterpart id goes in as btypeId, while the warehouse, handler, product and
            // account ids and RetMsg start empty. All of them are in/out strings sized 1000.
            db.AddInOutParam("szBTypeID", DbType.String, 1000, btypeId);//往来单位ID
            db.AddInOutParam("szKTypeID", DbType.String, 1000, "");
            db.AddInOutParam("szETypeID", DbType.String, 1000, "");
            db.AddInOutParam("szPtypeid", DbType.String, 1000, "");
            db.AddInOutParam("szAtypeid", DbType.String, 1000, "");
            db.AddInOutParam("RetMsg", DbType.String, 1000, "");

            db.AddReturnParam();
            // ExecProc runs Z_createDraftDly without reading a result table; results come only
            // from the output and return parameters.
            db.ExecProc("Z_createDraftDly");

            // The new bill id is taken from the output parameter, not from the procedure's return
            // code.
            var vchCode = db.GetOutParamValue<int>("newvchcode");
            var result = db.GetReturnValue<int>();

            // Parameters are cleared only after both values have been read from them.
            db.ClearParam();
            // Any id of zero or below is turned into 0, so callers can treat 0 as "no new bill".
            // For example, -1 returns 0 and 37 returns 37.
            if (vchCode <= 0)
            {
                return 0;
            }
            return vchCode;
        }

        #endregion

    }
}
