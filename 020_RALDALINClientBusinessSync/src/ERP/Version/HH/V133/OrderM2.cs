/*
 * Writes sale orders from a shop into an ERP's order tables and reads them back. addOrderIndex
 * inserts the header row into DlyNdxOrder and returns its identity. addOrderDetail and
 * addOrderDetailDlyFee each build one dictionary of column strings, where every row's value is
 * appended after detailSplitCode, and pass each entry as a parameter of the stored procedure
 * z_insertbakdlyorder. Afterwards, addOrderFcDetail may copy the rows into the foreign-currency
 * table, and custom fields go through the optional procedures Xw_UpdateXwVsf and
 * XW_BS_UpdateXwDsf. Each method adds its parameters to db with AddInParam just before running its
 * own statement or procedure, so a step that returns early must do so before adding any
 * parameters.
 */
using RALDALIN.Client.Business.Sync.ERP;
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Business.Sync.RALDALIN;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extends;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.APIResult;
using RALDALIN.Client.Model.LANMENEX;
using RALDALIN.Client.Model.QueryParam;
using RALDALIN.Client.Model.QueryResult;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;

namespace RALDALIN.Client.Business.Sync.ERP.Version.HH.V133
{
    /// <summary>
    /// Builds on the V132 OrderM2, replacing the header, detail, freight and query members and
    /// adding the custom-field and foreign-currency steps.
    /// </summary>
    public class OrderM2 : ERP.Version.HH.V132.OrderM2
    {
        /// <summary>
        /// Separator placed before every row's value in a multi-row parameter; two rows with qty 2
        /// and 5 give the qty value separator+"2"+separator+"5". Literal strings below that begin
        /// with the same two characters are this separator already joined to a fixed value.
        /// </summary>
        protected const string detailSplitCode = "ǒǜ";

        /// <summary>
        /// Returns -1 when a voucher of type "8" with the chosen number already exists, otherwise
        /// the identity of the inserted header row, after writing the custom header fields for it.
        /// </summary>
        public override int addOrderIndex(IDataBase db, RaldalinConfig cfg, RaldalinConfigErp erpcfg, OrderIndexResult index, string period, string ErpOrderNo = "")
        {
            string Number = ErpOrderNo;
            // A caller-supplied ERP number wins; otherwise the number is derived from the shop
            // order id and shop id, so re-importing the same order hits the duplicate check below.
            if (string.IsNullOrEmpty(ErpOrderNo))
            {
                Number = OrderImportUtil.getErpNumber(index.orderID, cfg.shopID);
            }
            // Any returned row means the bill is already in the ERP, so nothing is inserted and
            // the caller gets -1 instead of an id.
            DataTable dt = this.ExistsBill(db, Number, "8");
            if (dt != null && dt.Rows.Count != 0)
            {
                return -1;
            }
            // Read before parameters are added, so this query runs with an empty parameter list
            // and does not consume the insert's parameters.
            bool isOpenAudit = GetIsOpenAudit(db);
            string sql = @"INSERT INTO [DlyNdxOrder] 
	                                                     (	 
	                                                     [Date],[number],[VchType],[summary],[Comment],
	                                                     [btypeid],[etypeid],[ktypeid],[ktypeid2],[ifcheck],
	                                                     [checke],[period],[accounte],[inputno],[draft],
	                                                     [DefDiscount],[redword],[ToDate],[Total],[YearPeriod],
	                                                     [DeptID],fcrate,fctotal,fctypeid,btypetel,btypeholder,
	                                                     [province],[city],[region],[address],[AuditState]
                                                    ) 
                                                    VALUES 
	                                                    (	 
	                                                     @Date,@number,@VchType,@summary,@Comment,
	                                                     @btypeid,@etypeid,@ktypeid,@ktypeid2, @ifcheck,
	                                                     @checke,@Period,@accounte,	@inputno,@draft,
	                                                     @DefDiscount,@redword,@szGatheringDate,@nTotal,@nYearPeriod,
	                                                     @DeptID,@fcrate,@fctotal,@fctypeid,@btypetel,@btypeholder,
                                                         @province,@city,@region,@address,@AuditState
                                                    );";
            // Running the identity select in the same batch makes ExecSQLReturnObj return the new
            // Vchcode of the header just inserted.
            sql += "select @@IDENTITY;";
            // Only the date part of the order's creation time is stored.
            db.AddInParam("Date", index.createTime.ToDateTimeIfNull().ToString("yyyy-MM-dd"));
            db.AddInParam("Number", Number);
            db.AddInParam("VchType", "8");
            string Summary;
            Summary = "366ec:";
            // The summary is built by GetCommentStr with 255 passed as the length argument.
            Summary = OrderImportUtil.GetCommentStr(index, cfg, 255);
            db.AddInParam("Summary", Summary);
            // The buyer memo goes into Comment, shortened by SubOrderCommentLength with a 255
            // limit.
            db.AddInParam("Comment", OrderImportUtil.SubOrderCommentLength(index.buyerMemo, 255));
            db.AddInParam("btypeid", erpcfg.BTypeId);
            db.AddInParam("etypeid", erpcfg.ETypeId);
            db.AddInParam("ktypeid", erpcfg.KTypeId);
            db.AddInParam("ktypeid2", "");
            db.AddInParam("ifcheck", "");
            db.AddInParam("checke", "");
            db.AddInParam("Period", period);
            db.AddInParam("accounte", "");
            // The input operator is the same configured employee id used for etypeid.
            db.AddInParam("inputno", erpcfg.ETypeId);
            db.AddInParam("draft", 0);
            db.AddInParam("DefDiscount", 0);
            db.AddInParam("redword", "F");
            // ToDate receives the delivery time, or today's date when the order has none,
            // formatted without time.
            db.AddInParam("szGatheringDate", index.DeliveryTime.ToDateTimeIfNullOrEmpty(DateTime.Now).ToString("yyyy-MM-dd"));

            // The order total comes from the helper and is written both as Total and as the
            // foreign-currency total, with an exchange rate of 1.
            HHOrderIndexHelper hlp = new HHOrderIndexHelper(cfg, erpcfg, index);

            decimal total = hlp.total;
            db.AddInParam("nTotal", total);
            db.AddInParam("nYearPeriod", 1);
            // A missing department id in the ERP configuration becomes an empty string rather than
            // null.
            string DeptID = string.IsNullOrEmpty(erpcfg.DTypeId) ? "" : erpcfg.DTypeId;
            db.AddInParam("DeptID", DeptID);
            db.AddInParam("fcrate", 1);
            db.AddInParam("fctotal", total);
            db.AddInParam("fctypeid", "00001");
            // Each address part is coalesced to "" so the concatenation below never contains
            // "null" text.
            string province = index.addProvince ?? "";
            string city = index.addCity ?? "";
            string district = index.addDistrict ?? "";
            string street = index.addStreet ?? "";
            string addr = index.addAddr ?? "";
            db.AddInParam("province", province);
            db.AddInParam("city", city);
            // District is cut to 50 characters for region, while the full address is cut to 255.
            db.AddInParam("region", OrderImportUtil.SubOrderCommentLength(district, 50));
            // Parts are joined with two spaces; province "A", city "B" and an empty district give
            // "A  B    " followed by the rest, so empty parts leave longer runs of spaces.
            string address = province + "  " + city + "  " + district + "  " + street + "  " + addr;
            db.AddInParam("address", OrderImportUtil.SubOrderCommentLength(address, 255));
            db.AddInParam("btypeholder", index.addName ?? "");
            db.AddInParam("btypetel", index.addMobile ?? "");
            // AuditState 1 is stored when the ERP has audit levels above 1 for this voucher type,
            // otherwise -1.
            if (isOpenAudit)
            {
                db.AddInParam("AuditState", 1);
            }
            else
            {
                db.AddInParam("AuditState", -1);
            }
            int indexId = db.ExecSQLReturnObj(sql).ToInt32IfNull();

            // Runs after the insert because the procedure needs the new header id.
            Xw_UpdateXwVsf(db, indexId, index, cfg, erpcfg);
            return indexId;
        }

        /// <summary>
        /// True when any InputLevel row for VchType 8 has a level above 1.
        /// </summary>
        public virtual bool GetIsOpenAudit(IDataBase db)
        {
            string sql = @"select 1 from InputLevel where VchType=8 and InputLevel>1";
            return db.GetBoolean(sql);
        }

        /// <summary>
        /// 更新表头自定义
        /// </summary>
        public virtual void Xw_UpdateXwVsf(IDataBase db, int indexId, OrderIndexResult index, RaldalinConfig cfg, RaldalinConfigErp erpcfg)
        {
            // Xw_UpdateXwVsf, a procedure that sets custom header fields, is optional in the ERP
            // database; without it the method does nothing.
            string sql = @"select 1 from dbo.sysobjects where id =object_id('Xw_UpdateXwVsf') and OBJECTPROPERTY(id,'IsProcedure')=1";
            if (!db.GetBoolean(sql))
            {
                return;
            }

            // For a procedure, syscolumns lists its parameters, so this yields the names of the
            // declared @Xw_Vsf parameters.
            string sqlParamList = @" select  name   from   dbo.syscolumns 
								where   id=object_id('Xw_UpdateXwVsf') and name like '@Xw_Vsf%'
								order by name ";
            DataTable dtParams = db.GetDataTable(sqlParamList);

            // Returning here, before any AddInParam, leaves no parameters behind for the next
            // statement when there is no custom data.
            HHOrderIndexUserdefinedHelper hlp = new HHOrderIndexUserdefinedHelper(db, index, cfg, erpcfg, "8");
            if (hlp.DicData == null || hlp.DicData.Count == 0)
            {
                return;
            }

            string proctName = "Xw_UpdateXwVsf";
            // These three fixed parameters identify the header row created by addOrderIndex.
            db.AddInParam("nModi", 0);
            db.AddInParam("nvchcode", indexId);
            db.AddInParam("nvchtype", "8");
            if (hlp.DicData != null && hlp.DicData.Count > 0)
            {
                foreach (string key in hlp.DicData.Keys)
                {
                    // A key is passed only if the procedure declares a parameter of the same name;
                    // key Xw_Vsf1 is matched against "@Xw_Vsf1". Key + "_name" is added with the
                    // same value without its own lookup.
                    DataTable dt = dtParams.FilterDataTable(" name ='@" + key + "'");
                    if (dt != null && dt.Rows.Count > 0)
                    {
                        db.AddInParam(key, hlp.DicData[key]);
                        db.AddInParam(key + "_name", hlp.DicData[key]);
                    }
                }
            }
            db.ExecProc(proctName);
        }

        /// <summary>
        /// 更新明细自定义
        /// </summary>
        public virtual void XW_BS_UpdateXwDsf(IDataBase db, int indexId, Dictionary<string, string> dicDetailsUserdefined, RaldalinConfig cfg, RaldalinConfigErp erpcfg)
        {
            // Same pattern as Xw_UpdateXwVsf, for per-row custom fields; the method returns
            // silently when XW_BS_UpdateXwDsf does not exist.
            string sql = @"select 1 from dbo.sysobjects where id =object_id('XW_BS_UpdateXwDsf') and OBJECTPROPERTY(id,'IsProcedure')=1";
            if (!db.GetBoolean(sql))
            {
                return;
            }

            // Accepts @xwDsf parameters and @ndlyorder, which receives the detail row ids built
            // below.
            string sqlParamList = @"select  name   from   syscolumns 
								where   id=object_id('XW_BS_UpdateXwDsf') and (name like '@xwDsf%' or name = '@ndlyorder')
								order by name";
            DataTable dtParams = db.GetDataTable(sqlParamList);


            // Reads the detail rows already inserted for this header, so this must run after
            // z_insertbakdlyorder succeeded.
            DataTable dltOut = db.GetDataTable("select DlyOrder,ColRowNo from bakdlyorder where vchcode=" + indexId.ToString());
            // Reset first so the entry exists, and stays empty when no detail rows are found; each
            // DlyOrder id is then appended after a separator in the order the query returns them.
            dicDetailsUserdefined["ndlyorder"] = "";
            foreach (DataRow dr in dltOut.Rows)
            {
                dicDetailsUserdefined["ndlyorder"] += detailSplitCode + dr["DlyOrder"]?.ToString();
            }

            string proctName = "XW_BS_UpdateXwDsf";
            db.AddInParam("nmodi", 0);
            db.AddInParam("nvchcode", indexId);
            db.AddInParam("nvchtype", "8");
            // As for the header procedure, only dictionary keys that match a declared parameter
            // are passed, including szrowid.
            foreach (KeyValuePair<string, string> item in dicDetailsUserdefined)
            {
                DataTable dt = dtParams.FilterDataTable(" name ='@" + item.Key + "' ");
                if (dt != null && dt.Rows.Count > 0)
                {
                    db.AddInParam(item.Key, item.Value);
                }
            }
            db.ExecProc(proctName);
        }

        /// <summary>
        /// Creates a fresh dictionary holding every column passed to z_insertbakdlyorder; all
        /// values start empty except vchtype. Since every entry becomes a parameter of the same
        /// name, adding a key here adds a procedure parameter, and a new dictionary per call keeps
        /// rows from separate calls apart.
        /// </summary>
        protected Dictionary<string, string> GetDetailDic()
        {
            return new Dictionary<string, string>()
            {

                ["szrowid"] = ""
                ,["vchcode"] = ""
                ,["colrowno"] = ""
                ,["atypeid"] = ""
                ,["btypeid"] = ""
                ,["etypeid"] = ""
                ,["fcrate"] = ""
                ,["fctotal"] = ""
                ,["customer"] = ""
                ,["bomtype"] = ""
                ,["bomvchcode"] = ""
                ,["sltypeid"] = ""
                ,["sltypeid2"] = ""
                ,["promovchcode"] = ""
                ,["olddlyorder"] = ""
                ,["forceover"] = ""
                ,["fctypeid"] = ""
                ,["pjobmancode"] = ""
                ,["pgholqty"] = ""
                ,["dpgholinqty"] = ""
                ,["usefulenddate"] = ""
                ,["goodsbatchid"] = ""
                ,["szubarcode"] = ""
                ,["npstatus"] = ""
                ,["nyearperiod"] = ""
                ,["sideqty"] = ""
                ,["pgmancode"] = ""
                ,["snmancode"] = ""
                ,["kwmancode"] = ""
                ,["vchtype"] = "8"
                ,["ncostmode"] = ""
                ,["unit"] = ""
                ,["ordercode"] = ""
                ,["orderdlycode"] = ""
                ,["ordervchtype"] = ""
                ,["discounttotal"] = ""
                ,["dassqty"] = ""
                ,["dassprice"] = ""
                ,["dassdiscountprice"] = ""
                ,["dasstaxprice"] = ""
                ,["dunitrate"] = ""
                ,["comment"] = ""
                ,["date"] = ""
                ,["usedtype"] = ""
                ,["period"] = ""
                ,["tax_total"] = ""
                ,["tax"] = ""
                ,["price"] = ""
                ,["total"] = ""
                ,["prodate"] = ""
                ,["jhdate"] = ""
                ,["taxprice"] = ""
                ,["taxtotal"] = ""
                ,["discount"] = ""
                ,["discountprice"] = ""
                ,["costtotal"] = ""
                ,["costprice"] = ""
                ,["blockno"] = ""
                ,["goodsorderid"] = ""
                ,["szprojectid"] = ""
                ,["ktypeid"] = ""
                ,["ktypeid2"] = ""
                ,["kwtypeid"] = ""
                ,["ptypeid"] = ""
                ,["qty"] = ""
            };
        }

        /// <summary>
        /// Appends every order line to one set of separator-joined column strings and inserts them
        /// all with one procedure call. Returns "" on success or a message; an unmapped product or
        /// an overlong ptypeid list returns before anything is written.
        /// </summary>
        public override string addOrderDetail(IDataBase db, RaldalinConfig cfg, RaldalinConfigErp erpcfg, int indexId, string period, List<OrderDetailResult> details, DateTime BillDate, int lastTimeColRowNum = 0)
        {
            RaldalinDal dal = new RaldalinDal();
            string detailsql = detailSql;

            // Warehouse relations and product data are fetched once for all lines; each line then
            // filters the loaded tables by its skuId.
            List<RaldalinStorageRelations> KTypeList = OrderImportUtil.GetKTypeList(db, cfg, details);
            string DeptID = string.IsNullOrEmpty(erpcfg.DTypeId) ? "" : erpcfg.DTypeId;
            var pQuery = SyncFactory.GetProduct(cfg.shopID.ToString()).GetProductByEcshopSkuIds(db, cfg.shopID, details);

            IStock bll = SyncFactory.GetStock(cfg.shopID.ToString());
            GoodsBatchQuery goodsbatch;

            Dictionary<string, string> dic = GetDetailDic();
            Dictionary<string, string> dicDetailsUserdefined = new Dictionary<string, string>()
            {
                ["szrowid"] = "",
            };
            for (int i = 0, len = details.Count; i < len; i++)
            {
                var dpt = pQuery.ptype.FilterDataTable("EcShopSkuID='" + details[i].skuId + "'");
                string PtypeId = dpt == null || dpt.Rows.Count == 0 ? "" : dpt.Rows[0]["ptypeid"].ToString();
                // A line whose SKU has no product row, an empty ptypeid, or one of these two
                // values stops the import with a message naming the item.
                if (string.IsNullOrEmpty(PtypeId) || PtypeId == "-1" || PtypeId == "-2")
                {
                    return "商品：【" + details[i].skuName + "】未设置商品对应关系";
                }

                // The product's tax rate, with 0.0M as the fallback value, feeds HHOrderTaxHelper,
                // which supplies prices, amounts, units and status for the line.
                decimal tax = dpt.Rows[0]["tax"].ToString().ToDecimalIfNull(0.0M);
                HHOrderTaxHelper taxHelper = new HHOrderTaxHelper(PtypeId, details[i], tax, cfg, pQuery.ptypeUnits);
                // The warehouse comes from the line's StorageId through the preloaded relations,
                // then batch data is looked up for that product and warehouse.
                string KType = OrderImportUtil.GetKType(cfg, erpcfg, KTypeList, details[i].StorageId);
                goodsbatch = bll.GetGoodsBatchInfo(db, new QueryGoodsBatchParam()
                {
                    cfg = cfg,
                    ptypeId = PtypeId,
                    ktypeId = KType
                });

                // szrowid counts from 0 while colrowno is offset by lastTimeColRowNum; with an
                // offset of 3 and three lines, szrowid holds 0,1,2 and colrowno 3,4,5.
                dic["szrowid"] += detailSplitCode + i.ToString();
                // vchcode is assigned, not appended, so it carries the single header id for all
                // rows.
                dic["vchcode"] = indexId.ToString();
                dic["colrowno"] += detailSplitCode + (lastTimeColRowNum + i).ToString();
                dic["atypeid"] += "ǒǜ0000100001";
                dic["btypeid"] += detailSplitCode + erpcfg.BTypeId;
                dic["etypeid"] += detailSplitCode + erpcfg.ETypeId;
                dic["fcrate"] += "ǒǜ1";
                dic["fctotal"] += detailSplitCode + taxHelper.Money;
                // Appending a bare separator keeps one empty slot for this row, so every column
                // string has the same number of slots as there are lines.
                dic["customer"] += detailSplitCode;
                dic["bomtype"] += detailSplitCode;
                dic["bomvchcode"] += "ǒǜ0";
                dic["sltypeid"] += detailSplitCode;
                dic["fctypeid"] += "ǒǜ00001";
                dic["pjobmancode"] += detailSplitCode + (dpt.Rows[0]["PjobManCode"].ToString());
                dic["pgholqty"] += "ǒǜ0";
                dic["dpgholinqty"] += "ǒǜ0";

                // The helper's UBarCode is used, with the product row's barCode passed as the
                // fallback value.
                string barCode = (taxHelper.UBarCode).ToStringIfNull(dpt.Rows[0]["barCode"].ToString());

                dic["prodate"] += detailSplitCode + goodsbatch.OutFactoryDate;
                dic["usefulenddate"] += detailSplitCode + goodsbatch.UsefulEndDate;
                dic["goodsbatchid"] += detailSplitCode + goodsbatch.GoodsBatchID;
                dic["szubarcode"] += detailSplitCode + barCode;
                dic["npstatus"] += detailSplitCode + taxHelper.nPstatus.ToString();
                dic["nyearperiod"] += detailSplitCode + period;
                dic["sideqty"] += "ǒǜ0";
                dic["pgmancode"] += detailSplitCode + (dpt.Rows[0]["pgManCode"].ToString());
                dic["snmancode"] += "ǒǜ0";
                dic["kwmancode"] += detailSplitCode;
                // Like vchcode, vchtype stays a single value instead of one per row.
                dic["vchtype"] = "8";
                dic["ncostmode"] += "ǒǜ0";
                dic["unit"] += detailSplitCode + taxHelper.unitId;
                dic["ordercode"] += "ǒǜ0";
                dic["orderdlycode"] += "ǒǜ0";
                dic["ordervchtype"] += "ǒǜ0";
                dic["discounttotal"] += detailSplitCode + taxHelper.disMoney.ToString();
                dic["dassqty"] += detailSplitCode + taxHelper.MQty.ToString();
                dic["dassprice"] += detailSplitCode + taxHelper.MPrice.ToString();
                dic["dassdiscountprice"] += detailSplitCode + taxHelper.MdisPrice.ToString();
                dic["dasstaxprice"] += detailSplitCode + taxHelper.MTaxedPrice.ToString();
                dic["dunitrate"] += detailSplitCode + taxHelper.unitRate.ToString();
                dic["comment"] += detailSplitCode + taxHelper.comment;
                dic["date"] += detailSplitCode + BillDate.ToString("yyyy-MM-dd");
                dic["usedtype"] += "ǒǜ1";
                dic["period"] += "ǒǜ0";
                dic["tax_total"] += detailSplitCode + taxHelper.TaxedMoney.ToString();
                dic["tax"] += detailSplitCode + taxHelper.tax.ToString();
                dic["price"] += detailSplitCode + taxHelper.Price.ToString();
                dic["total"] += detailSplitCode + taxHelper.Money.ToString();
                dic["jhdate"] += detailSplitCode + BillDate.ToString("yyyy-MM-dd");
                dic["taxprice"] += detailSplitCode + taxHelper.TaxedPrice.ToString();
                dic["taxtotal"] += detailSplitCode + taxHelper.TaxMoney.ToString();
                dic["discount"] += detailSplitCode + taxHelper.disCount.ToString();
                dic["discountprice"] += detailSplitCode + taxHelper.disPrice.ToString();
                dic["costtotal"] += "ǒǜ0";
                // A batch without a GoodsOrderID stores "0" for this row.
                string GoodsOrderID = string.IsNullOrEmpty(goodsbatch.GoodsOrderID) ? "0" : goodsbatch.GoodsOrderID;
                dic["costprice"] += "ǒǜ0";
                dic["blockno"] += detailSplitCode + (goodsbatch.JobNumber);
                dic["goodsorderid"] += detailSplitCode + GoodsOrderID;
                dic["szprojectid"] += detailSplitCode;
                dic["ktypeid"] += detailSplitCode + KType;
                dic["ktypeid2"] += detailSplitCode;
                dic["kwtypeid"] += detailSplitCode;
                dic["ptypeid"] += detailSplitCode + PtypeId;
                dic["qty"] += detailSplitCode + details[i].qty;

                // Custom detail values are collected per key; a key seen for the first time starts
                // with this line's value, and later lines append to it.
                HHOrderDetailsUserdefinedHelper hlpUser = new HHOrderDetailsUserdefinedHelper(db, details[i], cfg, "8");
                dicDetailsUserdefined["szrowid"] += detailSplitCode + i.ToString();
                foreach (string key in hlpUser.DicData.Keys)
                {
                    if (dicDetailsUserdefined.ContainsKey(key))
                    {
                        dicDetailsUserdefined[key] += detailSplitCode + hlpUser.DicData[key];
                    }
                    else
                    {
                        dicDetailsUserdefined[key] = detailSplitCode + hlpUser.DicData[key];
                    }
                }
            }

            // The check runs on the joined string, separators included; if every id had 5
            // characters, each row would add 7, so 1071 rows give 7497 and pass while 1072 rows
            // give 7504 and fail.
            if ((dic["ptypeid"]).Length > 7500)
            {
                return string.Format("商品ptypeid长度{0}超出ERP明细保存最大长度", dic["ptypeid"].Length);
            }


            int actResult;
            // Every dictionary entry becomes one parameter of the same name.
            foreach (KeyValuePair<string, string> item in dic)
            {
                db.AddInParam(item.Key, item.Value);
            }
            // A return value other than 0 from z_insertbakdlyorder ends the method with a message,
            // before the custom-field and foreign-currency steps.
            db.AddReturnParam();
            db.ExecProc("z_insertbakdlyorder");
            actResult = db.GetReturnValue<int>();
            if (actResult != 0)
            {
                return "导入订单明细失败";
            }

            // Custom detail fields are written only after the rows exist, because that step reads
            // their DlyOrder ids.
            XW_BS_UpdateXwDsf(db, indexId, dicDetailsUserdefined, cfg, erpcfg);
            // The foreign-currency step receives the same column strings, and its result becomes
            // this method's result.
            return addOrderFcDetail(db, dic);

        }

        /// <summary>
        /// Inserts the order's delivery fee as one extra detail row using the configured freight
        /// product. It returns "" without writing when there is no extended config, dlyFeePrec is
        /// empty, or the fee is 0 or less.
        /// </summary>
        public override string addOrderDetailDlyFee(IDataBase db, RaldalinConfig cfg, RaldalinConfigErp erpcfg, int indexId, string period, OrderIndexResult index, DateTime BillDate)
        {
            decimal dlyFee = index.dlyFee.ToDecimalIfNull();

            if (cfg.extCfg == null || string.IsNullOrEmpty(cfg.extCfg.dlyFeePrec) || dlyFee <= 0.0M)
            {
                return "";
            }

            // A fresh dictionary, so the procedure call carries only the freight row.
            Dictionary<string, string> dic = GetDetailDic();
            QueryGoodsBatchParam goodsbatchparam = new QueryGoodsBatchParam();
            goodsbatchparam.cfg = cfg;
            goodsbatchparam.ptypeId = erpcfg.DlyFeePTypeId;
            goodsbatchparam.ktypeId = erpcfg.KTypeId;

            GoodsBatchQuery goodsbatch;
            goodsbatch = SyncFactory.GetStock(cfg.shopID.ToString()).GetGoodsBatchInfo(db, goodsbatchparam);

            // The row number is the count of order items, the next position after product lines
            // counted from 0; three items give 3.
            dic["szrowid"] += detailSplitCode + index.orderItems.Count();
            dic["vchcode"] = indexId.ToString();
            dic["colrowno"] += detailSplitCode + index.orderItems.Count();
            dic["atypeid"] += "ǒǜ0000100001";
            // These are assigned rather than appended, but each dictionary entry starts empty, so
            // the result is the same single slot.
            dic["btypeid"] = detailSplitCode + erpcfg.BTypeId;
            dic["etypeid"] = detailSplitCode + erpcfg.ETypeId;
            dic["fcrate"] += "ǒǜ1";
            dic["fctotal"] = detailSplitCode + dlyFee.ToString();
            dic["customer"] += detailSplitCode;
            dic["bomtype"] += detailSplitCode;
            dic["bomvchcode"] += "ǒǜ0";
            dic["sltypeid"] += detailSplitCode;
            dic["fctypeid"] += "ǒǜ00001";
            dic["pjobmancode"] += "ǒǜ0";
            dic["pgholqty"] += "ǒǜ0";
            dic["dpgholinqty"] += "ǒǜ0";

            // The fee row has no barcode, status 0 and unit 0. Quantity and unit rate are 1, and
            // each price and amount field carries the fee, so a fee of 12.5 gives price, total and
            // tax_total of 12.5 with tax 0.
            string barCode = "";

            string GoodsOrderID = "0";
            // Expiry date and batch id are left as empty slots, while production date, block
            // number and goods order id come from the batch queried for the freight product.
            dic["usefulenddate"] += detailSplitCode;
            dic["goodsbatchid"] += detailSplitCode;
            dic["szubarcode"] += detailSplitCode + barCode;
            dic["npstatus"] += detailSplitCode + "0";
            dic["nyearperiod"] += detailSplitCode + period;
            dic["sideqty"] += "ǒǜ0";
            dic["pgmancode"] += "ǒǜ0";
            dic["snmancode"] += "ǒǜ0";
            dic["kwmancode"] += detailSplitCode;
            dic["vchtype"] = "8";
            dic["ncostmode"] = "ǒǜ0";
            dic["unit"] += detailSplitCode + 0;
            dic["ordercode"] += "ǒǜ0";
            dic["orderdlycode"] += "ǒǜ0";
            dic["ordervchtype"] += "ǒǜ0";
            dic["discounttotal"] += detailSplitCode + dlyFee.ToString();
            dic["dassqty"] += detailSplitCode + 1;
            dic["dassprice"] += detailSplitCode + dlyFee.ToString();
            dic["dassdiscountprice"] += detailSplitCode + dlyFee.ToString();
            dic["dasstaxprice"] += detailSplitCode + dlyFee.ToString();
            dic["dunitrate"] += detailSplitCode + 1;
            dic["comment"] += detailSplitCode;
            dic["date"] += detailSplitCode + BillDate.ToString("yyyy-MM-dd");
            dic["usedtype"] += "ǒǜ1";
            dic["period"] += "ǒǜ0";
            dic["tax_total"] += detailSplitCode + dlyFee.ToString();
            dic["tax"] += detailSplitCode + "0";
            dic["price"] += detailSplitCode + dlyFee.ToString();
            dic["total"] += detailSplitCode + dlyFee.ToString();
            dic["prodate"] += detailSplitCode + goodsbatch.OutFactoryDate;
            dic["jhdate"] += detailSplitCode + BillDate.ToString("yyyy-MM-dd");
            dic["taxprice"] += detailSplitCode + dlyFee.ToString();
            dic["taxtotal"] += "ǒǜ0";
            // Discount 1 keeps the discounted price equal to the fee.
            dic["discount"] += "ǒǜ1";
            dic["discountprice"] += detailSplitCode + dlyFee.ToString();
            dic["costtotal"] += "ǒǜ0";
            GoodsOrderID = string.IsNullOrEmpty(goodsbatch.GoodsOrderID) ? "0" : goodsbatch.GoodsOrderID;
            dic["costprice"] += "ǒǜ0";
            dic["blockno"] += detailSplitCode + (goodsbatch.JobNumber);
            dic["goodsorderid"] += detailSplitCode + GoodsOrderID;
            dic["szprojectid"] += detailSplitCode;
            dic["ktypeid"] += detailSplitCode + erpcfg.KTypeId;
            dic["ktypeid2"] += detailSplitCode;
            dic["kwtypeid"] += detailSplitCode;
            dic["ptypeid"] += detailSplitCode + erpcfg.DlyFeePTypeId;
            dic["qty"] += detailSplitCode + 1;


            // Same procedure and return-code check as for product lines.
            foreach (KeyValuePair<string, string> item in dic)
            {
                db.AddInParam(item.Key, item.Value);
            }
            db.AddReturnParam();
            db.ExecProc("z_insertbakdlyorder");
            int actResult = db.GetReturnValue<int>();
            if (actResult != 0)
            {
                return "导入订单明细运费失败";
            }

            return addOrderFcDetail(db, dic);
        }

        /// <summary>
        /// Runs only when IsOpenFc reports foreign currency as enabled. It returns "" when disabled
        /// or successful, otherwise a message.
        /// </summary>
        protected virtual string addOrderFcDetail(IDataBase db, Dictionary<string, string> dic)
        {

            if (!IsOpenFc(db))
            {
                return "";
            }
            db.AddInParam("szrowid", dic["szrowid"]);
            db.AddInParam("vchcode", dic["vchcode"]);
            db.AddInParam("atypeid", dic["atypeid"]);
            db.AddInParam("atypeid", dic["atypeid"]);
            db.AddInParam("ptypeid", dic["ptypeid"]);
            db.AddInParam("qty", dic["qty"]);
            db.AddInParam("price", dic["price"]);
            db.AddInParam("vchtype", dic["vchtype"]);
            db.AddInParam("date", dic["date"]);
            db.AddInParam("usedtype", dic["usedtype"]);
            db.AddInParam("fctypeid", dic["fctypeid"]);
            db.AddInParam("fcrate", dic["fcrate"]);
            db.AddInParam("date", dic["date"]);
            // The procedure receives the row numbers as ndlyorder, so FcBakdlyOrder.dlyorder first
            // holds ColRowNo values, which the update below replaces.
            db.AddInParam("ndlyorder", dic["colrowno"]);
            db.AddInParam("discounttotal", dic["discounttotal"]);
            db.AddInParam("dassprice", dic["dassprice"]);
            db.AddInParam("dassdiscountprice", dic["dassdiscountprice"]);
            db.AddInParam("dasstaxprice", dic["dasstaxprice"]);
            // Both cost parameters take the costtotal column, which the callers fill with 0 for
            // every row.
            db.AddInParam("dscprice", dic["costtotal"]);
            db.AddInParam("dsctotal", dic["costtotal"]);
            db.AddInParam("total", dic["total"]);
            db.AddInParam("taxprice", dic["taxprice"]);
            db.AddInParam("taxtotal", dic["taxtotal"]);
            db.AddInParam("tax_total", dic["tax_total"]);
            db.AddInParam("tax", dic["tax"]);
            db.AddInParam("discountprice", dic["discountprice"]);
            db.AddReturnParam();
            db.ExecProc("Z_InsertFcBakdlyOrder");
            if (db.GetReturnValue<int>() != 0)
            {
                return "导入外币信息错误";
            }
            // Replaces each foreign-currency row's dlyorder, still holding a ColRowNo, with the
            // DlyOrder id of the detail row having the same voucher, ColRowNo and ptypeid;
            // ColRowNo 4 becomes the id of the detail row numbered 4. Only rows whose value
            // matches a ColRowNo of this voucher are changed.
            string sql = @"
            update FcBakdlyOrder  set 
                dlyorder=(
                select a.dlyorder from bakdlyorder a 
                where 
                    a.ColRowNo=FcBakdlyOrder.dlyorder and a.Vchcode=FcBakdlyOrder.vchcode 
                    and a.PtypeId=FcBakdlyOrder.ptypeid and a.Vchcode='" + dic["vchcode"] + @"'
                ) 
            where 
                vchcode = '" + dic["vchcode"] + @"' 
                and dlyorder in (select ColRowNo from bakdlyorder where vchcode ='" + dic["vchcode"] + @"')";
            // A failed update returns its own message, after the insert procedure has already
            // succeeded.
            if (!db.ExecSQL(sql))
            {
                return "更新外币明细错误";
            }
            return "";


        }

        /// <summary>
        /// Filter parameters are added to db while the where clause is built, before ShopId, and
        /// the query runs through the paging support of db.
        /// </summary>
        public override PageResult<List<OrderPageResult>> GetSaleOrderList(IDataBase db, QueryOrderParam param)
        {
            string where = GetQueryWhere(db, param);
            string sqlOrder = @"SELECT bi.Vchcode AS OrderId,bi.Date AS OrderDate,bi.Number AS OrderCode,b.brec AS CustomerId,b.busercode AS CustomerNo,b.bfullname AS CustomerName,
                                        e.erec AS EmployeeId,e.eusercode AS EmployeeNo,e.efullname AS EmployeeName,s.krec AS WarehouseId,s.kusercode AS WarehouseNo,s.kfullname AS WarehouseName,
                                        bi.[Comment] AS Comment,'' AS Waybillcode,'' AS DlyCorpCode,'' AS DlyCorpName,bi.Total AS Totalmoney,'' AS DlyFee,
                                        0 AS ItemsQty,'' AS AddName,'' AS AddProvince,'' AS AddCity,'' AS AddDistrict,'' AS AddAddr 
                                     FROM DlyNdxOrder bi 
                                     LEFT JOIN btype b ON b.btypeid=bi.btypeid
                                     LEFT JOIN employee e ON e.etypeid=bi.etypeid
                                     LEFT JOIN Stock s ON s.ktypeid=bi.ktypeid 
                                     left join RaldalinCustomerRelations qr on qr.ErpBtypeID=b.Bid and qr.ShopId=@ShopId
                                     left join RaldalinEmployeeRelations qer on qer.ErpEtypeID=e.Eid and qer.ShopId=@ShopId
                                     WHERE 1=1 and  bi.VchType='8' " + where + @"
                                ";
            db.AddInParam("ShopId", param.ShopId);
            db.PageSize = param.PageSize;
            // The order query is wrapped as the derived table y so paging can sort on OrderDate
            // newest first.
            db.AddSelect("(" + sqlOrder + ") y ", "y.OrderDate desc");
            List<OrderPageResult> list = db.GetResultToList<OrderPageResult>(param.PageIndex, out int count, out int pageCount);
            //明细
            if (list != null && list.Count > 0)
            {
                // Items for the whole page come from one query; FindAll gives an order without
                // items an empty list rather than null.
                List<string> ids = list.Select(s => s.OrderId).ToList();
                List<OrderItems> itemlist = GetSaleOrderItems(db, ids);
                foreach (OrderPageResult item in list)
                {
                    item.OrderItems = itemlist.FindAll(f => f.OrderId == item.OrderId);
                }

            }
            return new PageResult<List<OrderPageResult>>
            {
                data = list,
                rowCount = count,
                pageCount = pageCount,
                pageSize = param.PageSize
            };
        }

        /// <summary>
        /// Returns an empty list without querying when there are no ids; otherwise the ids are
        /// joined into the IN list.
        /// </summary>
        public virtual List<OrderItems> GetSaleOrderItems(IDataBase db, List<string> ids)
        {
            List<OrderItems> list = new List<OrderItems>();
            if (ids == null || ids.Count < 1)
            {
                return list;
            }
            string target = ids.ToJoinSqlString();

            // DiscountTotal is computed as Qty × DiscountPrice, so 3 at 9.5 gives 28.5; Unit comes
            // from the product's base unit row.
            string sqlsd = @"SELECT s.Vchcode AS OrderId,s.DlyOrder AS ItemId,p.prec AS ProductId,p.pusercode AS ProductNo,p.pfullname AS ProductName,
                                      s.costprice AS CostPrice,s.total AS CostTotal,s.TaxPrice AS TaxPrice,s.TaxTotal AS TaxTotal,s.discount AS Discount,s.DiscountPrice AS DiscountPrice,
                                      (s.Qty * s.DiscountPrice) AS DiscountTotal,pu.Unit1 AS Unit,s.Qty AS Qty,'' AS MUnit,'' AS MQty,'' AS MPrice
                                    FROM bakdlyorder s
                                    LEFT JOIN ptype p ON p.ptypeid=s.PtypeId
                                    LEFT JOIN xw_PtypeUnit pu ON pu.PTypeId=p.ptypeid AND pu.IsBase=1
                                WHERE s.Vchcode in(" + target + ")";
            // A null result from GetEntityList becomes the empty list.
            return db.GetEntityList<OrderItems>(sqlsd) ?? list;
        }

        /// <summary>
        /// The customer id takes precedence over the customer number, and the employee id over the
        /// employee number. Shop-side ids are filtered independently, and the date bounds are
        /// written into the text as yyyy-MM-dd HH:mm:ss.
        /// </summary>
        private string GetQueryWhere(IDataBase db, QueryOrderParam param)
        {
            StringBuilder builder = new StringBuilder();
            if (!string.IsNullOrEmpty(param.ErpCustomerId))
            {
                db.AddInParam("Bid", param.ErpCustomerId);
                builder.Append(" and b.Bid=@Bid ");
            }
            else if (!string.IsNullOrEmpty(param.ErpCustomerNo))
            {
                db.AddInParam("UserCode", param.ErpCustomerNo);
                builder.Append(" and b.UserCode=@UserCode ");
            }

            if (!string.IsNullOrEmpty(param.EcCustomerId))
            {
                db.AddInParam("EcShopStoreID", param.EcCustomerId);
                builder.Append(" and qr.EcShopStoreID=@EcShopStoreID ");
            }

            if (!string.IsNullOrEmpty(param.ErpEmployeeId))
            {
                db.AddInParam("Eid", param.ErpEmployeeId);
                builder.Append("and e.Eid=@Eid ");
            }
            else if (!string.IsNullOrEmpty(param.ErpEmployeeNo))
            {
                db.AddInParam("EUserCode", param.ErpEmployeeNo);
                builder.Append("and e.UserCode=@EUserCode ");
            }
            if (!string.IsNullOrEmpty(param.EcEmployeeId))
            {
                db.AddInParam("EcShopEmployeeID", param.EcEmployeeId);
                builder.Append("and qer.EcShopEmployeeID=@EcShopEmployeeID ");
            }

            if (param.StartDate.HasValue)
            {
                builder.Append(" and bi.Date>='" + param.StartDate.Value.ToString("yyyy-MM-dd HH:mm:ss") + "'");
            }
            if (param.EndDate.HasValue)
            {
                builder.Append(" and bi.Date<='" + param.EndDate.Value.ToString("yyyy-MM-dd HH:mm:ss") + "'");
            }
            // The draft flag is always applied, so a query returns either only drafts or only
            // non-drafts.
            if (param.IsDraft)
            {
                builder.Append(" and bi.draft=1 ");
            }
            else
            {
                builder.Append(" and bi.draft=0 ");
            }

            return builder.ToString();
        }

        /// <summary>
        /// Returns two tables. The first gives the quantity of the ERP voucher not yet recorded for
        /// the shop order, per product and gift flag; the second lists the shop order lines whose
        /// erpQty is still below qty.
        /// </summary>
        public override OrderCallBackParam GetEshopOrderDetailItem(IDataBase db, RaldalinConfig cfg, string orderId, string erpOrder)
        {
            // Gift rows are those with Pstutas 1. Open quantity is toqty minus the recorded
            // erpQty, or minus 0 when none is recorded; toqty 10 and erpQty 4 give 6, while erpQty
            // 10 drops the row through qty>0.
            string cmdText = @"
                select * from (
                    select  
                        o.Number as ErpOrderId,
                        o.PtypeId,
                        (o.toqty-ISNULL(c.erpQty, 0)) as Qty,
                        b.prec as Pid,
                        q.EcShopSkuID,
                        o.IsGift,
                        q.OwnerID,
                        0 as itemID
                    from( 
                        select a.PtypeId,case when a.Pstutas=1 then 1 else 0 end AS IsGift,a.vchcode,b.Number,SUM(toqty) as toqty
                        from BakDlyOrder a
                        left JOIN DlyNdxOrder b on  a.vchcode=b.vchcode and b.vchtype='8'
                        where b.Number=@erpBillcode
                        group by a.PtypeId,a.Pstutas,a.vchcode,b.Number
                    ) o
                    left join ptype b on  o.PtypeId=b.ptypeid
                    left join RaldalinProductRelations q on b.prec=q.ErpProductID  and q.shopID=@shopId
                    left join(
                        select goodsID, goodsOwnerID, goodsType, SUM(erpQty) as erpQty
                        from RaldalinNewOrderItems
                        where orderID = @orderId and shopID = @shopID
                        group by goodsID,goodsOwnerID,goodsType
                    ) c on c.goodsID = q.EcShopSkuID and c.goodsOwnerID = q.OwnerID and c.goodsType = o.IsGift
                ) y where qty>0;";
            cmdText += @" select * from  RaldalinNewOrderItems where  orderID=@orderId and erpQty<qty  and shopID=@shopID order BY itemID asc,goodsType asc;";
            db.AddInParam("shopID", cfg.shopID);
            db.AddInParam("orderId", orderId);
            db.AddInParam("erpBillcode", erpOrder);
            DataSet ds = db.GetDataSet(cmdText);
            OrderCallBackParam model = new OrderCallBackParam
            {
                ErpDt = ds.Tables[0],
                ecdt = ds.Tables[1]
            };
            // The copy is taken before GetOrderItemsM2 and put back afterwards, so the caller
            // receives the ERP rows as queried, whatever that call does to the table it was given.
            DataTable orgDt = ds.Tables[0].Copy();
            model.ecdt = OrderCallBackUtil.GetOrderItemsM2(model);
            model.ErpDt = orgDt;
            return model;
        }
    }
}
