/*
 * Turns a warehouse callback (param) into ERP purchase-receipt or purchase-return bill parameters,
 * reading the matching ERP order or bill from the database. Each entry method loads a two-table
 * DataSet (header first, detail rows second), checks the bill's state, and stores the raw data as
 * JSON on raldalinUpOrder. It then calls a header builder followed by a detail builder. Both
 * builders return an error string, empty on success, which the entry method turns into a
 * WMSException with code -2. The detail builders mutate the callback detail items they read, and
 * the receipt header builder depends on param.raldalinConfigErp being set first.
 */
using RALDALIN.Client.Business.Sync.CustomEx;
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Business.Sync.ERP.Version.CM;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.APIParam;
using RALDALIN.Client.Model.QueryResult;
using RALDALIN.SDK.RENMETRA.ModelParam;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;

namespace RALDALIN.Client.Business.Sync.ERP.Version.GM.T9V210
{
   /// <summary>
   /// Derives from T9V208.Buy; every method except EscapeFilter is virtual, so a later version
   /// class can replace a single step, such as one SQL query or one builder, without copying the
   /// rest.
   /// </summary>
   public class Buy: T9V208.Buy
    {
        public int erpOrderType = 0;



        /// <summary>
        /// Builds a purchase receipt from a posted purchase order: duplicate check, order load,
        /// state checks, warehouse config, then the header, then the details. Any failure throws a
        /// WMSException instead of returning null, so a non-null result always carries both header
        /// and detail.
        /// </summary>
        public virtual ParamBuyAdd GetParamBuyAdd(IDataBase db, ParamCallBack param, RaldalinUpOrderBase raldalinUpOrder, string billNumber, int shopId)
        {

            // Any row returned for billNumber means a bill with that number already exists, so the
            // method stops with code -5 before touching the order; an empty or null table lets it
            // continue.
            DataTable backDlyOrder = new WMS().GetOrderInfo(db, billNumber, 34);


            if (backDlyOrder != null && backDlyOrder.Rows.Count > 0)
            {
                throw new WMSException(-5, "WMS单号：" + param.WMSBillNo + ",已生成相关单据：" + billNumber);
            }

            // Passes draft 2 so that only an order in that state is found. A missing DataSet and
            // an empty header table both produce the same code -2 error about a missing or
            // unposted order.
            DataSet orderInfo = GetBuyOrderInfo(db, param.ERPBillNo, 2);
            if (orderInfo == null)
            {
                throw new WMSException(-2, "未找到采购订单相关信息或单据未过账！");
            }
            DataTable dlyndxorder = orderInfo.Tables[0];
            if (dlyndxorder == null || dlyndxorder.Rows.Count <= 0)
            {
                throw new WMSException(-2, "未找到采购订单相关信息或单据未过账！");
            }
            // The completed flag (orderover) and the user-terminated flag (userover) are read from
            // the first header row, and either one equal to 1 blocks the write-back with code -5.
            // A DBNull counts as 0, so the flag does not block.
            if (dlyndxorder.Rows[0]["orderover"].ToInt32IfNull(0) == 1)
            {
                throw new WMSException(-5, "采购订单已完成，不能再次回写！");
            }
            if (dlyndxorder.Rows[0]["userover"].ToInt32IfNull(0) == 1)
            {
                throw new WMSException(-5, "采购订单已终止执行，不能再次回写！");
            }
            DataTable bakDlyOrder = orderInfo.Tables[1];

            // The raw order data is stored on raldalinUpOrder before any validation below. It stays
            // set even if a later step throws.
            raldalinUpOrder.ErpBillOriginalInfo = orderInfo.GetJsonByObj();

            ParamBuyAdd buyAdd = new ParamBuyAdd();

            // The header warehouse is resolved once and kept on param.raldalinConfigErp.
            // GetBuyIndexParam reads it to override the order's warehouse.
            ParamConfig paramConfig = new ParamConfig();
            paramConfig.shopId = shopId;
            paramConfig.storageNo = param.storageNo;
            paramConfig.erpBillKtypeId = dlyndxorder.Rows[0]["KTypeID"].ToString();
            param.raldalinConfigErp = new WMS().GetErpConfig(db, paramConfig, param.RaldalinConfig);

            // The header must be built before the details because both fill the same buyAdd. A
            // non-empty string from either builder is rethrown as code -2, with that string as the
            // message.
            string erro = GetBuyIndexParam(db, buyAdd, dlyndxorder, param.WMSBillNo, param, billNumber, shopId);
            if (!string.IsNullOrEmpty(erro))
            {
                throw new WMSException(-2, erro);
            }

            erro = GetBuyDetialParam(db, buyAdd, dlyndxorder, bakDlyOrder, param, shopId);
            if (!string.IsNullOrEmpty(erro))
            {
                throw new WMSException(-2, erro);
            }
            return buyAdd;
        }

        /// <summary>
        /// Runs two statements in one batch: the order header with its joined code and name
        /// columns, and then the order's detail rows with product, unit and stock columns. Both are
        /// filtered by bill number and draft, and the details are ordered by Vchcode.
        /// </summary>
        public virtual DataSet GetBuyOrderInfo(IDataBase db, string ERPBillNo, int draft = 2)
        {
            // SettleUserCode and SettleFullName fall back to the supplier's own code and name when
            // the supplier has no settlement supplier that joins, so the settle fields are empty
            // only when the supplier join itself finds nothing.
            string sqlTx = @"select  a.*,k.UserCode as KUserCode, k.FullName as KFullName,
											  b.UserCode as BUserCode,b.FullName as BFullName,e.UserCode as EUserCode,e.FullName as EFullName,
											  d.UserCode as DUserCode,d.FullName as DFullName,isnull(b1.UserCode,b.UserCode) as SettleUserCode,
											  isnull(b1.FullName,b.FullName) as SettleFullName,m.UserCode as MUserCode,m.FullName as MFullName
                                      from Dlyndxorder a  LEFT JOIN Stock k ON a.KTypeID= k.typeId
											  left join Btype b on a.btypeid=b.typeId
                                      left join Btype b1 on b.SettleBtypeId=b1.typeId
                                      left join Mtype m on m.Typeid=a.mtypeid
											  left join Employee e on a.etypeid=e.typeId
											  left join Department d on a.ProjectID=d.typeid
                                      where a.Number=@ERPBillNo and a.draft=@draft;

                                   SELECT a.RowNo,a.Vchcode,a.Vchtype,a.Date,a.Period,a.BTypeID,a.ETypeID,a.KTypeID,a.PTypeID,a.ProjectID,a.MTypeID,a.BlockNo,a.ProDate,
									a.ProduceDate,a.SourceVchcode,a.SourceVchtype,a.SourceDlyorder,a.Unit,a.Qty,a.Price,a.Total,a.Discount,a.DiscountPrice,
									a.DiscountTotal,a.Tax,a.TaxPrice, a.TaxTotal,a.Tax_Total,a.Comment,a.UsedType,a.QtyOther,a.Dlyorder,a.FreeDomDateDif,a.BomType,a.BtypeOtherCode,a.DetailSign,
                                    p.UserCode AS skuNo,p.FullName AS skuName,pu.nUnit as SaleUnitId,pu.UnitName as SaleUnitName,pu.UnitRate as SaleUnitRate,a.RowNo,k.UserCode as KUserCode,
									k.FullName as KFullName,p.unit1 as baseUnitName,p.unit2 as BigUnit1,p.UnitRate1 as UnitRate1, p.unit3 as BigUnit2,p.Unitrate2 as UnitRate2,a.detailsign,p.bBlockNo,p.manserialnum,a.Custom4 as ManufactureDate,p.bCustom4 as IsFactoryDate
                                    FROM BakDlyOrder a
	                                LEFT JOIN ptype p ON a.PtypeId= p.typeId
                                    LEFT JOIN Stock k ON a.KTypeID= k.typeId
	                                left join T_Jxc_PtypeUnit pu on a.unit=pu.nUnit and a.PtypeId=pu.PtypeId 
	                                left join Dlyndxorder b on a.Vchcode=b.Vchcode
	                                where a.PtypeId=p.typeId AND b.Number=@ERPBillNo and b.draft=@draft
	                                order by a.Vchcode asc ";


            // The db object carries its parameter list between calls, so it is cleared first. Only
            // ERPBillNo and draft are then bound for this batch.
            db.ClearParam();

            db.AddInParam("ERPBillNo", ERPBillNo);
            db.AddInParam("draft", draft);

            return db.GetDataSet(sqlTx);

        }



        /// <summary>
        /// Copies the first header row into buyAdd's header fields and returns an empty string on
        /// success. The only error it returns is for a null or empty table. It writes Date, and
        /// when a warehouse was resolved also KUserCode and KFullName, back into that row before
        /// reading them.
        /// </summary>
        public virtual string GetBuyIndexParam(IDataBase db, ParamBuyAdd buyAdd, DataTable dlyndxorder, string WMSBillNo, ParamCallBack param, string biiNumber, int shopId)
        {
            if (dlyndxorder == null || dlyndxorder.Rows.Count < 1)
            {
                return "未找到采购订单";
            }

            DataRow dr = dlyndxorder.Rows[0];
            // When the configured warehouse lookup found a stock entry, its code and name replace
            // the order's values in the row. The kusercode and kfullname lines below then pick up
            // the replaced values without a separate branch.
            var ktypeInfo = param?.raldalinConfigErp?.KtypeInfo;
            if (ktypeInfo != null)
            {
                dr["KUserCode"] = ktypeInfo.KUserCode;
                dr["KFullName"] = ktypeInfo.KFullName;
            }

            // For vchtype "150" the order row itself becomes the source document, and the bill
            // date comes from the callback's billDate instead of the order's date. For any other
            // type, the source fields the row already holds are passed through.
            if (dr["VchType"].ToString() == "150")
            {
                //采购订单回写上架为采购订单
                buyAdd.sourcevchcode = dr["Vchcode"].ToString();
                buyAdd.sourcevchtype = dr["VchType"].ToString();
                dr["Date"] = param.billDate.ToDateStr(DateTime.Now);
            }
            else
            {
                buyAdd.sourcevchcode = dr["sourcevchcode"].ToString();
                buyAdd.sourcevchtype = dr["sourcevchtype"].ToString();
                var iwms = new WMS();
                // GetBillDate is given the config's ExtInfo, the callback date and the row's own
                // date, and it decides which of them the receipt uses.
                dr["Date"] = iwms.GetBillDate(param.RaldalinConfig.ExtInfo, param.billDate, dr["Date"].ToString());
            }

           buyAdd.date = dr["Date"].ToString();
            // The bill number is the caller-supplied one, not the order's Number column. This is
            // the same number GetParamBuyAdd checked for duplicates.
            buyAdd.number = biiNumber;
            // Example: order PO1 with remark "late" gives "原单:PO1 第三方回写生成 late". Only a text
            // longer than 255 characters is shortened by SubOrderCommentLength.
            buyAdd.summary = OrderImportUtil.SubOrderCommentLength("原单:" + param.ERPBillNo + " 第三方回写生成 " + param.remark, 255);
           buyAdd.busercode = dr["BUserCode"].ToString();
           buyAdd.bfullname = dr["BFullName"].ToString();
           buyAdd.eusercode = dr["EUserCode"].ToString();
           buyAdd.efullname = dr["EFullName"].ToString();
            //仓库编号为参数仓库，如果没有指定参数仓库，就用原单的仓库编号
            buyAdd.kusercode = dr["KUserCode"].ToString();
            buyAdd.kfullname = dr["KFullName"].ToString();

           buyAdd.dfullname = dr["DFullName"].ToString();
           buyAdd.dusercode = dr["DUserCode"].ToString();
           buyAdd.inputno = dr["InputNo"].ToString();
            buyAdd.settlebusercode = dr["SettleUserCode"].ToString();
            buyAdd.settlebfullname = dr["SettleFullName"].ToString();
            buyAdd.billtype = 0;
            // The log-on date is kept equal to the bill date, after the date has already been
            // resolved above.
            buyAdd.LogOnDate = buyAdd.date;

            buyAdd.musercode = (dr["MUserCode"].ToString()) ?? string.Empty;
            buyAdd.mfullname = (dr["MFullName"].ToString()) ?? string.Empty;

            // Starts with an empty settlement list. GetParamBuyAdd2 may replace it later with an
            // entry built from an account row.
            buyAdd.settle = new List<ParamSetle> { };

            //计算对账日期
            buyAdd.gatheringdate = GMOrderIndexHelper.GetGatheringDate(db, dr["btypeid"].ToString(), buyAdd.date);
            // 自定义项
            buyAdd.userdefined01 = dr["UserDefined01"].ToString();
            buyAdd.userdefined02 = dr["UserDefined02"].ToString();
            buyAdd.userdefined03 = dr["UserDefined03"].ToString();
            buyAdd.userdefined04 = dr["UserDefined04"].ToString();
            buyAdd.userdefined05 = dr["UserDefined05"].ToString();
            buyAdd.userdefined06 = dr["UserDefined06"].ToString();
            buyAdd.userdefined07 = dr["UserDefined07"].ToString();
            buyAdd.userdefined08 = dr["UserDefined08"].ToString();
            buyAdd.userdefined09 = dr["UserDefined09"].ToString();
            buyAdd.userdefined10 = dr["UserDefined10"].ToString();
            buyAdd.userdefined11 = dr["UserDefined11"].ToString();
            buyAdd.userdefined12 = dr["UserDefined12"].ToString();
            buyAdd.userdefined13 = dr["UserDefined13"].ToString();
            // The last three custom fields are numeric; a DBNull becomes 0 instead of an empty
            // string.
            buyAdd.userdefined14 = dr["UserDefined14"].ToDecimalIfNull(0);
            buyAdd.userdefined15 = dr["UserDefined15"].ToDecimalIfNull(0);
            buyAdd.userdefined16 = dr["UserDefined16"].ToDecimalIfNull(0);

            return string.Empty;
        }

        /// <summary>
        /// Builds one receipt line per callback item, matched against the order's detail rows, and
        /// returns an error string on the first failure. Callback items are changed in place:
        /// storageNo gets a default, and batch and date fields are cleared when the product does
        /// not use them.
        /// </summary>
        public virtual string GetBuyDetialParam(IDataBase db, ParamBuyAdd buyAdd, DataTable dlyndxorder, DataTable bakDlyOrder, ParamCallBack param, int shopId)
        {
            if (param.detail.Count <= 0)
            {
                return "请传入采购单明细";
            }
            if (bakDlyOrder == null || bakDlyOrder.Rows.Count < 1)
            {
                return "未找到采购单明细";
            }
            //明细行
            List<ParamCallBackDetail> detailList = param.detail;
            DataRow[] rows = null;
            DataRow dr = null;
            ParamBuyAddDetail detail = null;
            buyAdd.detail = new List<ParamBuyAddDetail>();

            string cpBackInStock = string.Empty;
            // The defective-goods stock code is looked up only when at least one line has status
            // "cp", compared without regard to case. If no config is found, or its code is blank,
            // cpBackInStock stays empty.
            if (detailList.Where(p => p.goodsStatus.ToLower() == "cp").Any())
            {
                var upOrderConfig = new WMS().GetUpOrderConfig(db, shopId, "150", 1);
                if (upOrderConfig != null && !upOrderConfig.CpBackInStock.IsNullOrWhiteSpace())
                {
                    cpBackInStock = upOrderConfig.CpBackInStock;
                }
            }

            // Collects the product id of every source row, duplicates included, to fetch unit
            // definitions for all products in the order.
            List<string> ptypeidList = bakDlyOrder.AsEnumerable().Select(p => p.Field<string>("ptypeid")).ToList();
            DataTable dtUnit = new DataTable();
            //分批次拉取
            if (ptypeidList.Count > 100)
            {
                // Fetches in pages of 100. Example: 250 ids are fetched as 0-99, 100-199 and
                // 200-249; after the third page currentIndex is 4, 300 is not below 250, and the
                // loop ends. Each page's rows are merged into dtUnit.
                int currentIndex = 1;
                int pageSize = 100;
                var dtUnitTemp = new DataTable();
                do
                {
                    var currentProductId = ptypeidList.Skip((currentIndex - 1) * pageSize).Take(pageSize).ToList();
                    if (currentProductId == null || !currentProductId.Any())
                    {
                        //没有任何商品信息了，直接跳出
                        break;
                    }
                    dtUnitTemp = SyncFactory.GetProduct(shopId.ToString()).GetProductUnitByPtypeId(db, currentProductId.ToJoinSqlString());
                    if (dtUnitTemp != null && dtUnitTemp.Rows.Count > 0)
                    {
                        dtUnit.Merge(dtUnitTemp);
                    }
                    currentIndex++;
                } while ((currentIndex - 1) * pageSize < ptypeidList.Count);

            }
            else
            {
                // With 100 ids or fewer, a single query fills dtUnit directly.
                dtUnit = SyncFactory.GetProduct(shopId.ToString()).GetProductUnitByPtypeId(db, ptypeidList.ToJoinSqlString());
            }
            // Without any unit rows nothing can be matched, so the method returns an error before
            // building any line.
            if (dtUnit == null || dtUnit.Rows.Count == 0)
            {
                return "未找到商品的单位信息";
            }

            ParamConfig paramConfig = new ParamConfig();
            paramConfig.shopId = shopId;
            var iwms = SyncFactory.GetWMS(shopId.ToString());

            // Lines are processed in storage-number order. OrderBy builds a new list, so
            // param.detail keeps its order, but the items are the same objects and changes to them
            // are visible through param.
            detailList = detailList.OrderBy(p => p.storageNo).ToList();

            foreach (var item in detailList)
            {
                rows = null;
                if (!item.erpdetailId.IsNullOrWhiteSpace())
                {
                    // The first match uses the ERP detail id together with the SKU. EscapeFilter
                    // doubles single quotes so that a value such as A'B becomes 'A''B' inside the
                    // Select expression instead of ending the string literal.
                    rows = bakDlyOrder.Select("Dlyorder='" + EscapeFilter(item.erpdetailId) + "' and skuNo='" + EscapeFilter(item.skuNo) + "'");
                }
                if (rows == null || rows.Count() <= 0)
                {
                    // If there is no id, or the id finds nothing, any source row with the same SKU
                    // is accepted.
                    rows = bakDlyOrder.Select("skuNo='" + EscapeFilter(item.skuNo) + "'");
                }
                if (rows == null || rows.Count() <= 0)
                {
                    //原单中没有的商品，新增明细
                    var product = SyncFactory.GetProduct(shopId.ToString()).GetErpProductByEcNo(db, shopId, new List<string> { item.skuNo })?.FirstOrDefault();
                    // A SKU that is neither in the order nor known as an ERP product stops the
                    // whole build with an error naming that SKU. A known product is added as a new
                    // zero-priced line, and productIsUpdate is set.
                    if (product == null)
                    {
                        return "采购单中找不到商品编号:" + item.skuNo;
                    }
                    ParamBuyAddDetail newGoodsBuyAddDetail = GetParamBuyAddDetail(db, iwms,shopId, product, param, item, cpBackInStock);
                    buyAdd.detail.Add(newGoodsBuyAddDetail);
                    buyAdd.productIsUpdate = true;
                    continue;
                }

                //货品也有单位ID,可以通用
                DataRow unitRow = iwms.GetUnit(rows[0]["ptypeid"].ToString(), dtUnit, new List<ParamCallBackDetail> { item });
                //根据单位找到明细
                dr = rows.Where(p => p["SaleUnitName"].ToString() == unitRow["UnitName"].ToString()).FirstOrDefault();
                if (dr == null)
                {
                    //转换数据后还是没有匹配重新给默认
                    dr = rows[0];
                }

                // GMOrderTaxHelper works out quantity, unit id and every price, discount and tax
                // figure from the callback item, the chosen source row and the unit row. The
                // detail copies those figures field by field below.
                GMOrderTaxHelper detailMoneyInfo = GMOrderTaxHelper.GetBackTaxHelper(item, dr, unitRow);

                // The product's batch flag in the row decides whether batch number and validity
                // date are kept. Clearing them on the callback item itself means the cleared
                // values also flow into the initializer below.
                if (dr["bBlockNo"].ToString() != "1")
                {
                    item.batchNumber = "";
                    item.validityDate = "";
                }

                if (dr["IsFactoryDate"].ToString() == "0")
                {
                    item.manufactureDate = "";
                }

                detail = new ParamBuyAddDetail
                {
                    qtyother = 0,
                    blockno = item.batchNumber,
                    custom4 = item.manufactureDate,
                      prodate = item.validityDate,
                    detailsign = IWMS.GoodsIsGift(item.goodsStatus) ? 1 : dr["detailsign"].ToInt32IfNull(0) == 1 ? 1 : 0,
                    usedtype = 1,
                    pdetail = 0,
                    serialno = new List<ParamSerialNo> { },
                    c1usercode = "",
                    c1fullname = "",
                    c2usercode = "",
                    c2fullname = "",
                    billunit = "",
                    custom3 = "",
                    freedom01 = "",
                    freedom02 = "",
                    freedom03 = "",
                    freedom04 = "",
                    freedom05 = "",
                    freedom06 = "",
                    freedom07 = "",
                    freedom08 = "",
                    freedom09 = "",
                    freedom10 = "",
                    freedom11 = "",
                    freedom12 = "",
                    freedom13 = "",
                    btypeothercode = ""
                };

                // Mirrors the header logic per line: lines of a "150" order point back to the
                // order row and its dlyorder, while lines of other types carry through the source
                // references already stored on the row.
                if (dr["VchType"].ToString() == "150")
                {
                    //采购订单回写上架为采购订单
                    detail.sourcevchcode = dr["Vchcode"].ToInt32IfNull(0);
                    detail.sourcevchtype = dr["VchType"].ToInt32IfNull(0);
                    detail.sourcedlyorder = dr["dlyorder"].ToInt32IfNull(0);
                }
                else
                {
                    detail.sourcevchcode = dr["sourcevchcode"].ToInt32IfNull(0);
                    detail.sourcedlyorder = dr["sourcedlyorder"].ToInt32IfNull(0);
                    detail.sourcevchtype = dr["sourcevchtype"].ToInt32IfNull(0);

                }

                detail.comment = item.remark.SubOrderCommentLength(255);
                detail.pusercode = dr["skuNo"].ToString();
                detail.pfullname = dr["skuName"].ToString();
                // A line without its own storage number inherits the callback's storage number.
                // The value is written back onto the callback item.
                item.storageNo = item.storageNo.IsNullOrEmpty() ? param.storageNo : item.storageNo;
                detail.kusercode = item.storageNo;
                paramConfig.erpBillKtypeId = dr["KTypeID"].ToString();
                // For defective goods the line goes to the configured defective stock, and the
                // order's stock id is cleared so that the lookup only uses the storage number.
                if (item.goodsStatus.ToLower() == "cp")
                {
                    detail.kusercode = cpBackInStock;
                    paramConfig.erpBillKtypeId = "";
                }
                paramConfig.storageNo = detail.kusercode;
                // The final stock code and name always come from this lookup. If it returns no
                // config or no stock info, both fields end up null and not the storage number set
                // above.
                var erpConfig = iwms.GetErpConfig(db, paramConfig, param.RaldalinConfig);
                detail.kusercode = erpConfig?.KtypeInfo?.KUserCode;
                detail.kfullname = erpConfig?.KtypeInfo?.KFullName;

                detail.nunit = detailMoneyInfo.unitId;
                detail.qty = detailMoneyInfo.qty;
                detail.price = detailMoneyInfo.Price;
                detail.total = detailMoneyInfo.Money;
                detail.discount = detailMoneyInfo.disCount;
                detail.discountprice = detailMoneyInfo.disPrice;
                detail.discounttotal = detailMoneyInfo.disMoney;
                detail.tax = detailMoneyInfo.tax;
                detail.taxprice = detailMoneyInfo.TaxedPrice;
                detail.taxtotal = detailMoneyInfo.TaxTotal;
                detail.tax_total = detailMoneyInfo.TaxedMoney;
                detail.price_unit = detailMoneyInfo.MPrice;
                detail.discountprice_unit = detailMoneyInfo.MdisPrice;
                detail.taxprice_unit = detailMoneyInfo.MTaxedPrice;

                // On gift lines every price and money field is zeroed after copying, while
                // quantity, discount rate and tax rate keep the helper's values.
                if (detail.detailsign == 1)
                {
                    detail.price = 0;
                    detail.total = 0;
                    detail.discountprice = 0;
                    detail.discounttotal = 0;
                    detail.taxprice = 0;
                    detail.taxtotal = 0;
                    detail.tax_total = 0;
                    detail.price_unit = 0;
                    detail.discountprice_unit = 0;
                    detail.taxprice_unit = 0;
                }
                // Serial numbers are built from the computed quantity and the callback's serial
                // list.
                detail.serialno = GMOrderIndexHelper.GetSerialNo(detailMoneyInfo.qty, item.serialNo);
                buyAdd.detail.Add(detail);
            }

            // Runs once after the loop, over the full list including lines added for goods not in
            // the order, together with the source rows, so any change it makes to the money can
            // take every line into account.
            WMS.RecalculateMoney(buyAdd.detail, bakDlyOrder);

            return string.Empty;
        }

        /// <summary>
        /// Builds a receipt line for a product that is not in the source order. It uses the ERP
        /// product record for code, name, units and batch flags, and sets every price and money
        /// field to zero.
        /// </summary>
        protected virtual ParamBuyAddDetail GetParamBuyAddDetail(IDataBase db, IWMS wMS, int shopId,RaldalinProductRelations raldalinProduct, ParamCallBack param, ParamCallBackDetail backDetail, string cpBackInStock)
        {
            // Batch number and validity date are kept only when the product's IsJobNumber is 1;
            // the manufacture date is kept unless IsFactoryDate is 0. Both clears change the
            // callback item.
            if (raldalinProduct.IsJobNumber != 1)
            {
                backDetail.batchNumber = "";
                backDetail.validityDate = "";
            }

            if (raldalinProduct.IsFactoryDate == 0)
            {
                backDetail.manufactureDate = "";
            }

            ParamBuyAddDetail detail = new ParamBuyAddDetail
            {
                qtyother = 0,
                blockno = backDetail.batchNumber,
                custom4 = backDetail.manufactureDate,
                prodate = backDetail.validityDate,
                detailsign = IWMS.GoodsIsGift(backDetail.goodsStatus) ? 1 : 0,
                usedtype = 1,
                pdetail = 0,
                serialno = new List<ParamSerialNo> { },
                c1usercode = "",
                c1fullname = "",
                c2usercode = "",
                c2fullname = "",
                billunit = "",
                custom3 = "",
                freedom01 = "",
                freedom02 = "",
                freedom03 = "",
                freedom04 = "",
                freedom05 = "",
                freedom06 = "",
                freedom07 = "",
                freedom08 = "",
                freedom09 = "",
                freedom10 = "",
                freedom11 = "",
                freedom12 = "",
                freedom13 = "",
                btypeothercode = ""
            };
            //单位名   
            if (backDetail.assUnit == raldalinProduct.unit || backDetail.unitRate.ToDecimalIfNull(0m) == 1)
            {
                // Checks run in order and the first match wins, by unit name or by unit rate.
                // Example: base unit "pcs", bigUnit1 "box" with UnitRate1 12; a callback unit
                // "box" with rate "12" gets "box", and any rate of 1 gets "pcs" whatever the name.
                detail.unitname = raldalinProduct.unit;
            }
            else if (backDetail.assUnit == raldalinProduct.bigUnit1 || backDetail.unitRate.ToDecimalIfNull(0m) == raldalinProduct.UnitRate1)
            {
                detail.unitname = raldalinProduct.bigUnit1;
            }
            else if (backDetail.assUnit == raldalinProduct.bigUnit2 || backDetail.unitRate.ToDecimalIfNull(0m) == raldalinProduct.UnitRate2)
            {
                detail.unitname = raldalinProduct.bigUnit2;
            }
            // If neither the unit name nor the rate matches any of the product's three units, the
            // build stops with code -2, naming the SKU and the callback's unit.
            if (detail.unitname.IsNull())
            {
                throw new WMSException(-2, "ERP中找不到商品编号:" + backDetail.skuNo + ",单位:[" + backDetail.unit + "]信息");
            }
            detail.comment = ("回写新增商品 " + backDetail.remark).SubOrderCommentLength(255);
            detail.pusercode = raldalinProduct.ErpProductNo; 
            detail.pfullname = raldalinProduct.ErpProductName;
            backDetail.storageNo = backDetail.storageNo.IsNullOrEmpty() ? param.storageNo : backDetail.storageNo;
            detail.kusercode = backDetail.storageNo;
            // Defective goods are sent to the configured defective stock code, which may be empty
            // when no config was found. The lookup below then resolves the code to the final code
            // and name.
            if (backDetail.goodsStatus.ToLower() == "cp")
            {   //商品状态   xf=新品  ys=展示  cp=残次   jx=机修 zp=赠品
                detail.kusercode = cpBackInStock;
            }
            ParamConfig paramConfig = new ParamConfig
            {
                shopId = shopId  ,
                storageNo = detail.kusercode
            };
            var erpConfig = wMS.GetErpConfig(db, paramConfig, param.RaldalinConfig);
            detail.kusercode = erpConfig?.KtypeInfo?.KUserCode;
            detail.kfullname = erpConfig?.KtypeInfo?.KFullName;
            detail.qty = backDetail.qty.ToDecimalIfNull(0m);
            // New goods carry no price: every money field is 0 and the discount is 1, and the
            // three per-unit prices copy those zeros.
            detail.price = 0m;
            detail.total = 0m;
            detail.discount = 1m;
            detail.discountprice = 0m;
            detail.discounttotal = 0m;
            detail.tax = 0m;
            detail.taxprice = 0m;
            detail.taxtotal = 0m;
            detail.tax_total = 0m;
            detail.price_unit = detail.price;
            detail.discountprice_unit = detail.discountprice;
            detail.taxprice_unit = detail.taxprice;
            // Unlike GetBuyDetialParam, serial numbers here are built from the quantity parsed
            // from the callback, with a non-numeric value counting as 0.
            detail.serialno = CMOrderIndexHelper.GetSerialNo(detail.qty, backDetail.serialNo);
            return detail;
        }


        /// <summary>
        /// Builds a receipt from an existing ERP purchase bill that was uploaded earlier and has
        /// not been posted yet. The header and detail builders are shared with GetParamBuyAdd, and
        /// an optional settlement entry is added afterwards.
        /// </summary>
        public virtual ParamBuyAdd GetParamBuyAdd2(IDataBase db, ParamCallBack param, RaldalinUpOrderBase raldalinUpOrder,string biiNumber, int shopId)
        {
            // The upload record is looked up by the callback's ERP bill number. Without it the
            // callback is refused with code -2, before any bill data is read.
            RaldalinUpOrderBase ct = new WMS().GetUpOrder(db, param.ERPBillNo, shopId, 34, 1);
            if (ct == null)
            {
                throw new WMSException(-2, "单据没有上载或上载失败，不能进行回调写入！");
            }

            // The bill is loaded by the number stored on the upload record, not by the callback's
            // number, and with draft 1, so details come from BakDly with account columns joined.
            DataSet orderInfo = GetBuyInfo(db, ct.ErpOrderNo, 1);
            if (orderInfo == null)
            {
                throw new WMSException(-2, "未找到采购单相关信息或单据未过账！");
            }
            DataTable dlyndx = orderInfo.Tables[0];
            if (dlyndx == null || dlyndx.Rows.Count <= 0)
            {
                throw new WMSException(-2, "未找到采购单相关信息！");
            }
            // GetBuyInfo does not filter the header by draft, so this check is what rejects a bill
            // whose draft is 2 (already posted), with code -5.
            if (dlyndx.Rows[0]["draft"].ToString() == "2")
            {
                throw new WMSException(-5, "采购单已过账！");
            }

            // Serialized before the builders rewrite Date and stock columns in the header row.
            raldalinUpOrder.ErpBillOriginalInfo = orderInfo.GetJsonByObj();
            DataTable bakDly = orderInfo.Tables[1];
            ParamBuyAdd buyAdd = new ParamBuyAdd();

            ParamConfig paramConfig = new ParamConfig();
            paramConfig.shopId = shopId;
            paramConfig.storageNo = param.storageNo;
            paramConfig.erpBillKtypeId = dlyndx.Rows[0]["KTypeID"].ToString();
            param.raldalinConfigErp = new WMS().GetErpConfig(db, paramConfig, param.RaldalinConfig);

            string erro = GetBuyIndexParam(db, buyAdd, dlyndx, param.WMSBillNo, param, biiNumber, shopId);
            if (!string.IsNullOrEmpty(erro))
            {
                throw new WMSException(-2, erro);
            }

            erro = GetBuyDetialParam(db, buyAdd, dlyndx, bakDly, param, shopId);
            if (!string.IsNullOrEmpty(erro))
            {
                throw new WMSException(-2, erro);
            }

            // An account-only row (account id set, zero quantity, empty product id) becomes the
            // single settlement entry, with its code, name and total; only the first such row is
            // used. The AUserCode and AFullName columns exist only because the bill was loaded
            // with draft 1.
            DataRow drAtype = bakDly.Select("atypeid<>'' and Qty=0 and PtypeId=''").FirstOrDefault();
            if (drAtype != null)
            {
                buyAdd.settle = new List<ParamSetle> { new ParamSetle {
                    ausercode=drAtype["AUserCode"].ToString(),
                    afullname=drAtype["AFullName"].ToString(),
                    total=drAtype["total"].ToDecimalIfNull(0),
                    freedom01="",freedom02="",freedom03="",freedom04="",freedom05="",freedom06="",freedom07="",freedom08="",freedom09="",freedom10="",freedom11="",freedom12="",freedom13=""
                } };
            }
            
            return buyAdd;
        }

        /// <summary>
        /// Loads a purchase bill header by number without a draft filter. The detail source depends
        /// on draft: 1 reads BakDly and joins the account table for AFullName and AUserCode, and
        /// any other value reads DlyBuy without those columns.
        /// </summary>
        public virtual DataSet GetBuyInfo(IDataBase db, string ERPBillNo, int draft = 1)
        {
            // The draft value only changes the text of the SQL and is never bound as a parameter,
            // so only ERPBillNo is added below.
            string sqlTx = @"select  a.*,k.UserCode as KUserCode, k.FullName as KFullName,
											  b.UserCode as BUserCode,b.FullName as BFullName,e.UserCode as EUserCode,e.FullName as EFullName,
											  d.UserCode as DUserCode,d.FullName as DFullName,da.Memo as DifAtypeName,b1.UserCode as SettleUserCode,
											  b1.FullName as SettleFullName,m.UserCode as MUserCode,m.FullName as MFullName
                                      from Dlyndx a  LEFT JOIN Stock k ON a.KTypeID= k.typeId
											  left join Btype b on a.btypeid=b.typeId
                                      left join Btype b1 on a.SettleBtypeId=b1.typeId
                                      left join Mtype m on m.Typeid=a.mtypeid
											  left join Employee e on a.etypeid=e.typeId
											  left join Department d on a.ProjectID=d.typeid
                                      left join DifAtype da on da.Rec=a.DifAtype and da.VchType=a.VchType
                                      where a.Number=@ERPBillNo;

                                   SELECT a.RowNo,a.Vchcode,a.Vchtype,a.Date,a.Period,a.BTypeID,a.ETypeID,a.KTypeID,a.PTypeID,a.ProjectID,a.MTypeID,a.BlockNo,a.ProDate,
									a.ProduceDate,a.SourceVchcode,a.SourceVchtype,a.SourceDlyorder,a.Unit,a.Qty,a.Price,a.Total,a.Discount,a.DiscountPrice,
									a.DiscountTotal,a.Tax,a.TaxPrice, a.TaxTotal,a.Tax_Total,a.Comment,a.UsedType,a.QtyOther,a.Dlyorder,a.FreeDomDateDif,a.BomType,a.BtypeOtherCode,a.DetailSign,
                                    p.UserCode AS skuNo,p.FullName AS skuName,pu.nUnit as SaleUnitId,pu.UnitName as SaleUnitName,pu.UnitRate as SaleUnitRate,a.RowNo,k.UserCode as KUserCode,
									k.FullName as KFullName,p.unit1 as baseUnitName,p.unit2 as BigUnit1,p.UnitRate1 as UnitRate1, p.unit3 as BigUnit2,p.Unitrate2 as UnitRate2,p.bBlockNo,a.atypeid" + (draft == 1 ? ",at.FullName as AFullName,at.UserCode as AUserCode" : "") + @",a.Custom4 as ManufactureDate,p.bCustom4 as IsFactoryDate
                                    FROM " + (draft == 1 ? "BakDly" : "DlyBuy") + @" a
	                                LEFT JOIN ptype p ON a.PtypeId= p.typeId
                                    LEFT JOIN Stock k ON a.KTypeID= k.typeId
	                                left join T_Jxc_PtypeUnit pu on a.unit=pu.nUnit and a.PtypeId=pu.PtypeId 
	                                left join Dlyndx b on a.Vchcode=b.Vchcode
                                    " + (draft == 1 ? "left join atypecw at on at.typeId=a.atypeid" : "") + @"  
	                                where a.PtypeId=p.typeId AND b.Number=@ERPBillNo
	                                order by a.Vchcode asc ";


            // Clears parameters left by earlier queries on the same db object before binding
            // ERPBillNo.
            db.ClearParam();

            db.AddInParam("ERPBillNo", ERPBillNo);

            return db.GetDataSet(sqlTx);

        }

        /// <summary>
        /// Builds a purchase return from an unposted return bill loaded with draft 1. It follows
        /// the same order as the receipt path: load, state check, JSON copy, header, details, then
        /// an optional settlement entry.
        /// </summary>
        public virtual ParamBuyOrderReturn GetParamReturnAdd(IDataBase db, ParamCallBack param, RaldalinUpOrderBase raldalinUpOrder,  int shopId)
        {

            // A null DataSet and an empty header table both throw code -2, each with its own
            // message.
            DataSet orderInfo = GetReturnOrderInfo(db, param.ERPBillNo, 1);
            if (orderInfo == null)
            {
                throw new WMSException(-2, "未找到采购退货订单相关信息或单据已过账！");
            }
            DataTable dlyndx = orderInfo.Tables[0];
            if (dlyndx == null || dlyndx.Rows.Count <= 0)
            {
                throw new WMSException(-2, "未找到采购退货单相关信息或单据已过账！");
            }
            // A header whose draft is 2 is refused with code -5.
            if (dlyndx.Rows[0]["draft"].ToString() == "2")
            {
                throw new WMSException(-5, "该单据已过账！");
            }

            DataTable bakDly = orderInfo.Tables[1];

            // Stored before GetReturnIndexParam rewrites Date in the row, so the JSON keeps the
            // bill's own date.
            raldalinUpOrder.ErpBillOriginalInfo = orderInfo.GetJsonByObj();

            ParamBuyOrderReturn buyAdd = new ParamBuyOrderReturn();

            string erro = GetReturnIndexParam(db, buyAdd, dlyndx, param.WMSBillNo, param,shopId);
            if (!string.IsNullOrEmpty(erro))
            {
                throw new WMSException(-2, erro);
            }

            erro = GetReturnDetialParam(db, buyAdd, dlyndx, bakDly, param, shopId);
            if (!string.IsNullOrEmpty(erro))
            {
                throw new WMSException(-2, erro);
            }
            // Same settlement rule as GetParamBuyAdd2: the first row with an account id, zero
            // quantity and empty product id supplies code, name and total. This works only because
            // the bill was loaded with draft 1.
            DataRow drAtype = bakDly.Select("atypeid<>'' and Qty=0 and PtypeId=''").FirstOrDefault();
            if (drAtype != null)
            {
                buyAdd.settle = new List<ParamSetle> { new ParamSetle {
                    ausercode=drAtype["AUserCode"].ToString(),
                    afullname=drAtype["AFullName"].ToString(),
                    total=drAtype["total"].ToDecimalIfNull(0),
                    freedom01="",freedom02="",freedom03="",freedom04="",freedom05="",freedom06="",freedom07="",freedom08="",freedom09="",freedom10="",freedom11="",freedom12="",freedom13=""
                } };
            }

            return buyAdd;
        }

        /// <summary>
        /// Loads a return bill header and its details, filtered by number and draft. Besides the
        /// columns GetBuyInfo selects, it also selects manserialnum, which GetReturnDetialParam
        /// reads to decide on serial numbers.
        /// </summary>
        public virtual DataSet GetReturnOrderInfo(IDataBase db, string ERPBillNo, int draft = 1)
        {
            // Both statements bind @draft, and draft 1 also decides the detail table and the
            // account join, so the header and detail results always come from the same draft
            // state.
            string sqlTx = @"select  a.*,k.UserCode as KUserCode, k.FullName as KFullName,
											  b.UserCode as BUserCode,b.FullName as BFullName,e.UserCode as EUserCode,e.FullName as EFullName,
											  d.UserCode as DUserCode,d.FullName as DFullName,b1.UserCode as SettleUserCode,
											  b1.FullName as SettleFullName,m.UserCode as MUserCode,m.FullName as MFullName
                                      from Dlyndx a  LEFT JOIN Stock k ON a.KTypeID= k.typeId
											  left join Btype b on a.btypeid=b.typeId
                                      left join Btype b1 on a.SettleBtypeId=b1.typeId
                                      left join Mtype m on m.Typeid=a.mtypeid
											  left join Employee e on a.etypeid=e.typeId
											  left join Department d on a.ProjectID=d.typeid
                                      where a.Number=@ERPBillNo and a.draft=@draft;

                                   SELECT a.RowNo,a.Vchcode,a.Vchtype,a.Date,a.Period,a.BTypeID,a.ETypeID,a.KTypeID,a.PTypeID,a.ProjectID,a.MTypeID,a.BlockNo,a.ProDate,
									a.ProduceDate,a.SourceVchcode,a.SourceVchtype,a.SourceDlyorder,a.Unit,a.Qty,a.Price,a.Total,a.Discount,a.DiscountPrice,
									a.DiscountTotal,a.Tax,a.TaxPrice, a.TaxTotal,a.Tax_Total,a.Comment,a.UsedType,a.QtyOther,a.Dlyorder,a.FreeDomDateDif,a.BomType,a.BtypeOtherCode,a.DetailSign,
                                    p.UserCode AS skuNo,p.FullName AS skuName,pu.nUnit as SaleUnitId,pu.UnitName as SaleUnitName,pu.UnitRate as SaleUnitRate,a.RowNo,k.UserCode as KUserCode,
									k.FullName as KFullName,p.unit1 as baseUnitName,p.unit2 as BigUnit1,p.UnitRate1 as UnitRate1, p.unit3 as BigUnit2,p.Unitrate2 as UnitRate2,p.bBlockNo,p.manserialnum,a.atypeid" + (draft == 1 ? ",at.FullName as AFullName,at.UserCode as AUserCode" : "") + @",a.Custom4 as ManufactureDate,p.bCustom4 as IsFactoryDate
                                    FROM " + (draft == 1 ? "BakDly" : "DlyBuy") + @" a
	                                LEFT JOIN ptype p ON a.PtypeId= p.typeId
                                    LEFT JOIN Stock k ON a.KTypeID= k.typeId
	                                left join T_Jxc_PtypeUnit pu on a.unit=pu.nUnit and a.PtypeId=pu.PtypeId 
	                                left join Dlyndx b on a.Vchcode=b.Vchcode
                                    " + (draft == 1 ? "left join atypecw at on at.typeId=a.atypeid" : "") + @"  
	                                where a.PtypeId=p.typeId AND b.Number=@ERPBillNo and b.draft=@draft
	                                order by a.Vchcode asc ";


            // Clears parameters left from earlier calls before binding the bill number and draft.
            db.ClearParam();

            db.AddInParam("ERPBillNo", ERPBillNo);
            db.AddInParam("draft", draft);

            return db.GetDataSet(sqlTx);

        }


        /// <summary>
        /// Copies the first return header row into the return's header fields and returns an error
        /// string only when the table is null or empty. Unlike the receipt builder, it keeps the
        /// row's own warehouse and number.
        /// </summary>
        public virtual string GetReturnIndexParam(IDataBase db, ParamBuyOrderReturn buyAdd, DataTable dlyndxorder, string WMSBillNo, ParamCallBack param,int shopId)
        {
            if (dlyndxorder == null || dlyndxorder.Rows.Count < 1)
            {
                return "未找到采购退货单";
            }

            DataRow dr = dlyndxorder.Rows[0];
            var iwms = new WMS();
            // The bill date is resolved by GetBillDate from ExtInfo, the callback date and the row
            // date, and written back to the row; both date and LogOnDate then read it from there.
            dr["Date"] = iwms.GetBillDate(param.RaldalinConfig.ExtInfo, param.billDate, dr["Date"].ToString());
            buyAdd.sourcevchcode = dr["SourceVchcode"].ToString();
            buyAdd.sourcevchtype = dr["SourceVchType"].ToString();
            buyAdd.date = dr["Date"].ToString();
            // The return keeps the existing bill's Number, since it fills in that bill instead of
            // creating a new one under a caller-given number.
            buyAdd.number = dr["Number"].ToString();
            buyAdd.summary = ("第三方回写生成 " + param.remark).SubOrderCommentLength(255);
            buyAdd.busercode = dr["BUserCode"].ToString();
            buyAdd.bfullname = dr["BFullName"].ToString();
            buyAdd.eusercode = dr["EUserCode"].ToString();
            buyAdd.efullname = dr["EFullName"].ToString();
            buyAdd.kusercode = dr["KUserCode"].ToString();
            buyAdd.kfullname = dr["KFullName"].ToString();

            buyAdd.dfullname = dr["DFullName"].ToString();
            buyAdd.dusercode = dr["DUserCode"].ToString();
            buyAdd.inputno = dr["InputNo"].ToString();
            buyAdd.settlebusercode = dr["SettleUserCode"].ToString();
            buyAdd.settlebfullname = dr["SettleFullName"].ToString();
            buyAdd.billtype = 0;
            buyAdd.LogOnDate = dr["Date"].ToString();
            buyAdd.musercode = dr["MUserCode"].ToString() ?? "";
            buyAdd.mfullname = dr["MFullName"].ToString() ?? "";
            buyAdd.settle = new List<ParamSetle> { };

            // The reconciliation date is copied from the bill as it is and not recalculated,
            // unlike GetBuyIndexParam.
            buyAdd.gatheringdate = dr["GatheringDate"].ToString();
            // 自定义项
            buyAdd.userdefined01 = dr["UserDefined01"].ToString();
            buyAdd.userdefined02 = dr["UserDefined02"].ToString();
            buyAdd.userdefined03 = dr["UserDefined03"].ToString();
            buyAdd.userdefined04 = dr["UserDefined04"].ToString();
            buyAdd.userdefined05 = dr["UserDefined05"].ToString();
            buyAdd.userdefined06 = dr["UserDefined06"].ToString();
            buyAdd.userdefined07 = dr["UserDefined07"].ToString();
            buyAdd.userdefined08 = dr["UserDefined08"].ToString();
            buyAdd.userdefined09 = dr["UserDefined09"].ToString();
            buyAdd.userdefined10 = dr["UserDefined10"].ToString();
            buyAdd.userdefined11 = dr["UserDefined11"].ToString();
            buyAdd.userdefined12 = dr["UserDefined12"].ToString();
            buyAdd.userdefined13 = dr["UserDefined13"].ToString();
            buyAdd.userdefined14 = dr["UserDefined14"].ToDecimalIfNull(0);
            buyAdd.userdefined15 = dr["UserDefined15"].ToDecimalIfNull(0);
            buyAdd.userdefined16 = dr["UserDefined16"].ToDecimalIfNull(0);

            return string.Empty;
        }
        /// <summary>
        /// 获取详细信息
        /// </summary>
        public virtual string GetReturnDetialParam(IDataBase db, ParamBuyOrderReturn buyAdd, DataTable dlyndxorder, DataTable bakDlyOrder, ParamCallBack param, int shopId)
        {
            // Builds return lines, possibly several per callback item, because each batch entry
            // returned for an item becomes its own line. It returns an error string on the first
            // missing product or missing unit data, and changes callback items in place.
            if (param.detail.Count <= 0)
            {
                return "请传入采购退货单明细";
            }
            if (bakDlyOrder == null || bakDlyOrder.Rows.Count < 1)
            {
                return "未找到采购退货明细";
            }
            //明细行
            List<ParamCallBackDetail> detailList = param.detail;
            DataRow[] rows = null;
            DataRow dr = null;
            ParamBuyOrderReturnDetail detail = null;
            buyAdd.detail = new List<ParamBuyOrderReturnDetail>();

            KtypeInfo cpktypeInfo = null;
            // The defective stock is resolved into a full stock record once, only when some line
            // is defective and the config for this shop has a non-blank code. Otherwise
            // cpktypeInfo stays null, and defective lines keep their normal warehouse.
            if (detailList.Where(p => IWMS.GoodsIsCP(p.goodsStatus)).Any())
            {
                var upOrderConfig = new WMS().GetUpOrderConfig(db, shopId, "6", 2);
                if (upOrderConfig != null && !upOrderConfig.CpBackInStock.IsNullOrWhiteSpace())
                {
                    cpktypeInfo = SyncFactory.GetConfig(shopId.ToString()).GetKtypeInfoByUserCode(db, new List<string> { upOrderConfig.CpBackInStock })?.FirstOrDefault();
                }
            }

            List<string> ptypeidList = bakDlyOrder.AsEnumerable().Select(p => p.Field<string>("ptypeid")).ToList();
            DataTable dtUnit = new DataTable();
            //分批次拉取
            int currentIndex = 1;
            int pageSize = 100;
            var dtUnitTemp = new DataTable();
            var product= SyncFactory.GetProduct(shopId.ToString());
            do
            {
                var currentProductId = ptypeidList.Skip((currentIndex - 1) * pageSize).Take(pageSize).ToList();
                if (currentProductId == null || !currentProductId.Any())
                {
                    //没有任何商品信息了，直接跳出
                    break;
                }
                
                dtUnitTemp = product.GetProductUnitByPtypeId(db, currentProductId.ToJoinSqlString());
                if (dtUnitTemp != null && dtUnitTemp.Rows.Count > 0)
                {
                    dtUnit.Merge(dtUnitTemp);
                }
                currentIndex++;
            } while ((currentIndex - 1) * pageSize < ptypeidList.Count);

            // No unit rows for any product means no line can be priced, so an error is returned.
            if (dtUnit == null || dtUnit.Rows.Count == 0)
            {
                return "未找到商品的单位信息";
            }

            ParamConfig paramConfig = new ParamConfig();
            paramConfig.shopId = shopId;
            var iwms = SyncFactory.GetWMS(shopId.ToString());
            string remark = "";
            int detailsign = 0;
            foreach (var item in detailList)
            {
                rows = null;
                // The gift flag is worked out first because the SKU-only fallback match below also
                // filters on it.
                detailsign = IWMS.GoodsIsGift(item.goodsStatus) ? 1 : 0;
                if (!item.erpdetailId.IsNullOrWhiteSpace())
                {
                    rows = bakDlyOrder.Select("Dlyorder='" + EscapeFilter(item.erpdetailId) + "' and skuNo='" + EscapeFilter(item.skuNo) + "'");
                }
                if (rows == null || rows.Count() <= 0)
                {
                    // Example: a gift item with SKU X uses "skuNo='X' and detailsign=1", so gift
                    // and non-gift rows of the same SKU are never mixed up.
                    rows = bakDlyOrder.Select($"skuNo='{EscapeFilter(item.skuNo)}' and detailsign={detailsign}");
                }
                if (rows == null || rows.Count() <= 0)
                {
                    var goodsProduct = SyncFactory.GetProduct(shopId.ToString()).GetErpProductByEcNo(db, shopId, new List<string> { item.skuNo })?.FirstOrDefault();
                    if (goodsProduct == null)
                    {
                        return "采购退货单中找不到商品编号:" + item.skuNo;
                    }
                    // Unmatched but known products may expand into several lines, one per batch
                    // entry, so the whole list is appended.
                    var newGoodsBuyAddDetails = GetParamBuyOrderReturnDetail(db, iwms, shopId, goodsProduct, param, item, cpktypeInfo);
                    buyAdd.detail.AddRange(newGoodsBuyAddDetails);
                    buyAdd.productIsUpdate = true;
                    continue;
                }

                //货品也有单位ID,可以通用
                DataRow unitRow = new WMS().GetUnit(rows[0]["ptypeid"].ToString(), dtUnit, new List<ParamCallBackDetail> { item });
                //根据单位找到明细
                dr = rows.Where(p => p["SaleUnitName"].ToString() == unitRow["UnitName"].ToString()).FirstOrDefault();
                // Prefers the source row whose sale unit name matches the resolved unit, and
                // otherwise falls back to the first matched row.
                if (dr == null)
                {
                    //转换数据后还是没有匹配重新给默认
                    dr = rows[0];
                }
                //回传仓库与原单仓库不同时，改用回传仓库
                if (dr["KUserCode"].ToString() != item.storageNo && !item.storageNo.IsNullOrWhiteSpace())
                {
                    // Applies only when the callback gives a storage number different from the
                    // row's. The lookup uses that number together with the row's stock id.
                    paramConfig.storageNo = item.storageNo.IsNullOrWhiteSpace() ? dr["KUserCode"].ToString() : item.storageNo;
                    paramConfig.erpBillKtypeId = dr["KTypeID"].ToString();
                    var ktypeInfo = iwms.GetErpConfig(db, paramConfig, param.RaldalinConfig)?.KtypeInfo;
                    // The new stock id, code and name are written into the shared source row, so
                    // later callback items matching the same row see the replaced warehouse too. A
                    // failed lookup writes nulls.
                    dr["ktypeid"] = ktypeInfo?.KtypeID;
                    dr["KUserCode"] = ktypeInfo?.KUserCode;
                    dr["KFullName"] = ktypeInfo?.KFullName;
                }

                // Each batch entry returned for the row and item becomes one return line, built
                // from the batch's number and dates.
                foreach (GoodsBatchQuery by in iwms.GetGoodsBatchInfoList(db, shopId, dr, param.orderTypeCode, (int)VchTypeManage.采购退货, item))
                {
                    remark = item.remark;
                    if (dr["bBlockNo"].ToString() == "1")
                    {
                        // When a batch-managed product's batch quantity differs from the item's
                        // quantity, the item is rewritten to that quantity in base units (unit
                        // rate "1") and its unit row is looked up again, so the tax helper below
                        // prices exactly that batch.
                        if (!by.qty.Equals(item.qty.ToDecimalIfNull(0m)))
                        {
                            //重新赋值
                            item.qty = by.qty.ToString();
                            item.assQty = by.qty.ToString();
                            item.assUnit = item.unit;
                            item.unitRate = "1";
                            unitRow = iwms.GetUnit(rows[0]["ptypeid"].ToString(), dtUnit, new List<ParamCallBackDetail> { item });
                        }
                        // productIsUpdate is only ever switched on: once any batch reports an
                        // update, it stays true.
                        buyAdd.productIsUpdate = buyAdd.productIsUpdate || by.productIsUpdate;
                    }
                    else
                    {
                        by.JobNumber = "";
                        by.UsefulEndDate = "" ;
                    }

                    // A product without factory-date tracking gets its manufacture date cleared on
                    // the batch entry before the line reads it.
                    if (dr["IsFactoryDate"].ToString() == "0")
                    {
                        by.OutFactoryDate = "";
                    }

                    // Uses CMOrderTaxHelper with false as the last argument, not the GM helper
                    // used for receipts. It runs after any quantity rewrite, so the figures match
                    // the current batch.
                    CMOrderTaxHelper detailMoneyInfo = CMOrderTaxHelper.GetBackTaxHelper(item, dr, unitRow, false);
                    // Return lines always copy the source references already stored on the row;
                    // there is no "150" branch as in the receipt path.
                    detail = new ParamBuyOrderReturnDetail
                    {
                        qtyother = 0,
                        blockno = by.JobNumber,
                        custom4 = by.OutFactoryDate,
                        prodate = by.UsefulEndDate,
                        comment = remark.SubOrderCommentLength(255),
                        sourcedlyorder = dr["SourceDlyOrder"].ToInt32IfNull(0),
                        sourcevchcode = dr["SourceVchcode"].ToInt32IfNull(0),
                        sourcevchtype = dr["SourceVchType"].ToInt32IfNull(0),
                        usedtype = 1,
                        pdetail = 0,
                        detailsign = detailsign,
                        serialno = new List<ParamSerialNo> { },
                        c1usercode = "",
                        c1fullname = "",
                        c2usercode = "",
                        c2fullname = "",
                        billunit = "",
                        custom3 = "",
                        freedom01 = "",
                        freedom02 = "",
                        freedom03 = "",
                        freedom04 = "",
                        freedom05 = "",
                        freedom06 = "",
                        freedom07 = "",
                        freedom08 = "",
                        freedom09 = "",
                        freedom10 = "",
                        freedom11 = "",
                        freedom12 = "",
                        freedom13 = "",
                        btypeothercode = ""
                    };
                    detail.pusercode = dr["skuNo"].ToString();
                    detail.pfullname = dr["skuName"].ToString();
                    // The warehouse comes from the row, which may have been rewritten above for a
                    // different callback storage number.
                    detail.kusercode = dr["KUserCode"].ToString();
                    detail.kfullname = dr["KFullName"].ToString();
                    //商品状态   xf=新品  ys=展示  cp=残次   jx=机修  zp=赠品
                    if (IWMS.GoodsIsCP(item.goodsStatus) && cpktypeInfo != null)
                    {
                        // Defective goods go to the resolved defective stock only when it was
                        // found. Otherwise they keep the row's warehouse.
                        detail.kusercode = cpktypeInfo.KUserCode;
                        detail.kfullname = cpktypeInfo.KFullName;
                    }

                    detail.nunit = detailMoneyInfo.unitId;
                    detail.qty = detailMoneyInfo.qty;
                    detail.price = detailMoneyInfo.Price;
                    detail.total = detailMoneyInfo.Money;
                    detail.discount = detailMoneyInfo.disCount;
                    detail.discountprice = detailMoneyInfo.disPrice;
                    detail.discounttotal = detailMoneyInfo.disMoney;
                    detail.tax = detailMoneyInfo.tax;
                    detail.taxprice = detailMoneyInfo.TaxedPrice;
                    detail.taxtotal = detailMoneyInfo.TaxTotal;
                    detail.tax_total = detailMoneyInfo.TaxedMoney;
                    detail.price_unit = detailMoneyInfo.MPrice;
                    detail.discountprice_unit = detailMoneyInfo.MdisPrice;
                    detail.taxprice_unit = detailMoneyInfo.MTaxedPrice;

                    // Gift lines keep quantity, discount and tax rate but have every price and
                    // money field set to zero.
                    if (detail.detailsign == 1)
                    {
                        detail.price = 0;
                        detail.total = 0;
                        detail.discountprice = 0;
                        detail.discounttotal = 0;
                        detail.taxprice = 0;
                        detail.taxtotal = 0;
                        detail.tax_total = 0;
                        detail.price_unit = 0;
                        detail.discountprice_unit = 0;
                        detail.taxprice_unit = 0;
                    }

                    // Serial numbers are looked up only for products whose manserialnum is "1",
                    // using the current batch entry. That lookup can also set productIsUpdate.
                    if (dr["manserialnum"].ToString() == "1")
                    {
                        detail.serialno = CMOrderIndexHelper.GetSerialNo(db, (int)VchTypeManage.采购退货, item.serialNo, by);
                        buyAdd.productIsUpdate = buyAdd.productIsUpdate || by.productIsUpdate;
                    }

                    buyAdd.detail.Add(detail);
                }
            }

            // Runs once after every batch line has been added, with the full list and the source
            // rows.
            WMS.RecalculateMoney(buyAdd.detail, bakDlyOrder);

            return string.Empty;
        }

        /// <summary>
        /// 获取明细信息
        /// </summary>
        protected virtual List<ParamBuyOrderReturnDetail> GetParamBuyOrderReturnDetail(IDataBase db, IWMS wMS, int shopId, RaldalinProductRelations raldalinProduct, ParamCallBack param, ParamCallBackDetail backDetail, KtypeInfo cpktypeInfo)
        {

            // The warehouse is resolved once from the item's storage number, or the callback's
            // when the item has none, and is used for every batch line built below.
            ParamConfig paramConfig = new ParamConfig();
            paramConfig.shopId = shopId;
            paramConfig.storageNo = backDetail.storageNo.IsNullOrEmpty() ? param.storageNo : backDetail.storageNo;
            var erpConfig = wMS.GetErpConfig(db, paramConfig, param.RaldalinConfig);

            // A one-row table stands in for a source detail row. It carries the batch flag, the
            // product id and the stock id that GetGoodsBatchInfoList reads.
            DataTable dt = new DataTable
            {
                Columns = { "bBlockNo", "PtypeId", "ktypeid" }
            };

            var dr = dt.NewRow();
            dr["bBlockNo"] = raldalinProduct.IsJobNumber;
            dr["PtypeId"] = raldalinProduct.ERPType;
            dr["ktypeid"] = erpConfig?.KtypeInfo?.KtypeID;

            string remark = "";
            var details = new List<ParamBuyOrderReturnDetail>();
            // One return line per batch entry. The remark is captured inside the loop and used for
            // the comment.
            foreach (GoodsBatchQuery by in wMS.GetGoodsBatchInfoList(db, shopId, dr, param.orderTypeCode, (int)VchTypeManage.采购退货, backDetail))
            {
                remark = backDetail.remark;
                if (dr["bBlockNo"].ToString() == "1")
                {
                    // For batch-managed products, a batch quantity that differs from the item's
                    // turns the item into that quantity in base units. Unlike
                    // GetReturnDetialParam, no unit row is re-resolved here.
                    if (!by.qty.Equals(backDetail.qty.ToDecimalIfNull(0m)))
                    {
                        backDetail.qty = by.qty.ToString();
                        backDetail.assQty = by.qty.ToString();
                        backDetail.assUnit = backDetail.unit;
                        backDetail.unitRate = "1";
                    }
                }
                else
                {
                    by.JobNumber = "";
                    by.UsefulEndDate = "";
                }

                // A product with IsFactoryDate 0 gets its manufacture date cleared on the batch
                // entry.
                if (raldalinProduct.IsFactoryDate == 0)
                {
                    by.OutFactoryDate = "";
                }

                ParamBuyOrderReturnDetail detail = new ParamBuyOrderReturnDetail
                {
                    qtyother = 0,
                    blockno = by.JobNumber,
                    custom4 = by.OutFactoryDate,
                    prodate = by.UsefulEndDate,
                    detailsign = IWMS.GoodsIsGift(backDetail.goodsStatus) ? 1 : 0,
                    usedtype = 1,
                    pdetail = 0,
                    serialno = new List<ParamSerialNo> { },
                    c1usercode = "",
                    c1fullname = "",
                    c2usercode = "",
                    c2fullname = "",
                    billunit = "",
                    custom3 = "",
                    freedom01 = "",
                    freedom02 = "",
                    freedom03 = "",
                    freedom04 = "",
                    freedom05 = "",
                    freedom06 = "",
                    freedom07 = "",
                    freedom08 = "",
                    freedom09 = "",
                    freedom10 = "",
                    freedom11 = "",
                    freedom12 = "",
                    freedom13 = "",
                    btypeothercode = ""
                };

                //单位名    

                if (backDetail.assUnit == raldalinProduct.unit || backDetail.unitRate.ToDecimalIfNull(0m) == 1)
                {
                    // Same first-match unit selection as for new receipt lines, checked for each
                    // batch. After a quantity rewrite, unitRate "1" always selects the base unit.
                    detail.unitname = raldalinProduct.unit;
                }
                else if (backDetail.assUnit == raldalinProduct.bigUnit1 || backDetail.unitRate.ToDecimalIfNull(0m) == raldalinProduct.UnitRate1)
                {
                    detail.unitname = raldalinProduct.bigUnit1;
                }
                else if (backDetail.assUnit == raldalinProduct.bigUnit2 || backDetail.unitRate.ToDecimalIfNull(0m) == raldalinProduct.UnitRate2)
                {
                    detail.unitname = raldalinProduct.bigUnit2;
                }
                // An unresolved unit throws code -2 instead of returning an error string, so it
                // escapes the string-based error handling of the caller.
                if (detail.unitname.IsNull())
                {
                    throw new WMSException(-2, "ERP中找不到商品编号:" + backDetail.skuNo + ",单位:[" + backDetail.unit + "]信息");
                }
                detail.comment = ("回写新增商品 " + remark).SubOrderCommentLength(255);
                detail.pusercode = raldalinProduct.ErpProductNo; 
                detail.pfullname = raldalinProduct.ErpProductName; 
                backDetail.storageNo = backDetail.storageNo.IsNullOrEmpty() ? param.storageNo : backDetail.storageNo;
                detail.kusercode =  backDetail.storageNo;
                // The line's final warehouse is the one resolved before the loop, or null when
                // that lookup found nothing, unless the defective-stock branch below replaces it.
                detail.kusercode = erpConfig?.KtypeInfo?.KUserCode;
                detail.kfullname = erpConfig?.KtypeInfo?.KFullName;
                if (IWMS.GoodsIsCP(backDetail.goodsStatus) && cpktypeInfo != null)
                {   //商品状态   xf=新品  ys=展示  cp=残次   jx=机修 zp=赠品
                    detail.kusercode = cpktypeInfo.KUserCode;
                    detail.kfullname = cpktypeInfo.KFullName;
                }
                
                // New return lines carry the callback quantity and no price: money fields are 0
                // and the discount is 1.
                detail.qty = backDetail.qty.ToDecimalIfNull(0m);
                detail.price = 0m;
                detail.total = 0m;
                detail.discount = 1m;
                detail.discountprice = 0m;
                detail.discounttotal = 0m;
                detail.tax = 0m; 
                detail.taxprice = 0m;
                detail.taxtotal = 0m;
                detail.tax_total = 0m;
                detail.price_unit = detail.price;
                detail.discountprice_unit = detail.discountprice;
                detail.taxprice_unit = detail.taxprice;
                // Serial numbers are looked up only when the product's IsEnableSerial is "1",
                // using the current batch entry.
                if (raldalinProduct.IsEnableSerial == "1")//启用序列号
                {
                    detail.serialno = CMOrderIndexHelper.GetSerialNo(db, 11, backDetail.serialNo, by);
                }
                details.Add(detail);
            }

            return details;
        }

        /// <summary>
        /// Doubles each single quote so the value can sit inside a quoted DataTable.Select literal.
        /// A null input returns null.
        /// </summary>
        private static string EscapeFilter(string value)
        {
            return value?.Replace("'", "''");
        }
    }
}
