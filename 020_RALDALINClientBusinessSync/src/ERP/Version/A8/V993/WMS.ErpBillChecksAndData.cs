/*
 * Supports writing results from a warehouse system back into ERP bills. GetErpBillInfo loads a
 * bill's index row and detail rows into a DataSet, picking the tables by order type.
 * VerifyErpOrder and CheckErpOrder then read the first index row and throw a WMSException carrying
 * StopCallBack for terminated, red-offset or posted bills. SetAddData builds the index row for the
 * new or updated bill, either edited in place or created by GetDlyNdex, and merges in detail rows
 * from GetBakDly. The two IxsaVanOrderTaxHelper methods fill price, discount and tax fields on a
 * helper from either the taxed amount or a price table.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Data;
using System.Data.SqlClient;
using RALDALIN.Client.Model.Enum;
using RALDALIN.Msg;
using RALDALIN.Client.Business.Sync.CustomEx;
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model.APIParam;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.QueryResult;

namespace RALDALIN.Client.Business.Sync.ERP.Version.A8.V993
{
    public partial class WMS : global::RALDALIN.Client.Business.Sync.ERP.Version.A8.V992.WMS
    {
        /// <summary>
        /// Appends detail rows to the table that owns rowNew, one row per batch query; rowNew
        /// serves only as a template for header values such as BillType, STypeID and BillNumberId.
        /// When the product does not use batch numbers, a single query is built with empty batch
        /// fields and the callback quantity, so exactly one row is added.
        /// </summary>
        public virtual void AddNewCommissionbillDetail(IDataBase db, int shopId, ParamCallBackDetail detail, DataRow rowNew)
        {
            Dictionary<string, string> dict = GetBillNewDetailParam(db, shopId, detail.skuNo, detail.storageNo, detail.assUnit);

            List<GoodsBatchQuery> queryList = new List<GoodsBatchQuery>();
            // For batch-tracked products, a scratch row from the same table carries the product,
            // stock, cargo and partner ids into GetGoodsBatchInfoList, which splits the quantity
            // into the batch queries looped below.
            if (dict["IfUseGoodsNum"].ToBoolean(false))
            {
                DataRow row = rowNew.Table.NewRow();
                row["PtypeId"] = dict["ptypeid"];
                row["ktypeid"] = dict["ktypeid"];
                row["cargoid"] = dict["cargoid"];
                row["btypeid"] = rowNew["BTypeID"];

                queryList = GetGoodsBatchInfoList(db, shopId, row, "", rowNew["BillType"].ToInt32IfNull(), detail);
            }
            else
            {
                queryList.Add(new GoodsBatchQuery()
                {
                    JobNumber = "",
                    OutFactoryDate = "",
                    UsefulEndDate = "",
                    ptypeId = dict["PtypeId"].ToString(),
                    ktypeId = dict["ktypeId"].ToString(),
                    qty = detail.qty.ToDecimalIfNull(0)
                });
            }

            string remark = "";
            // The remark is reset from detail.remark on each pass, so every added row gets the
            // callback remark in its comment.
            foreach (var query in queryList)
            {
                remark = detail.remark;
                DataRow rowNew2 = rowNew.Table.NewRow();
                rowNew2["BillType"] = rowNew["BillType"];
                rowNew2["STypeID"] = rowNew["STypeID"];
                rowNew2["BillNumberId"] = rowNew["BillNumberId"];
                // When a batch covers a different quantity than the one requested, the shared
                // detail and dict are rewritten: both quantities become the batch quantity, the
                // assist unit falls back to the base unit with rate 1, and unitid/unitrate switch
                // to the default unit so the M columns match. Because detail and dict persist
                // across iterations, each later batch is compared against the quantity written by
                // the previous one. For example, 10 requested as batches of 6 and 4 gives rows of
                // 6 and then 4.
                if (dict["IfUseGoodsNum"].ToBoolean(false))
                {
                    if (!query.qty.Equals(detail.qty.ToDecimalIfNull(0)))
                    {
                        detail.qty = query.qty.ToString();
                        detail.assQty = query.qty.ToString();
                        detail.assUnit = detail.unit;
                        detail.unitRate = "1";

                        dict["unitid"] = dict["defaultUnit"];
                        dict["unitrate"] = "1";
                    }
                }
                rowNew2["PtypeId"] = dict["ptypeid"];
                rowNew2["Qty"] = detail.qty;
                rowNew2["SalePrice"] = "0";
                rowNew2["Discount"] = 0;
                rowNew2["DiscountPrice"] = "0";
                rowNew2["Jobno"] = "";
                rowNew2["Total"] = 0;
                rowNew2["TaxPrice"] = 0;
                rowNew2["TaxTotal"] = 0;

                // The comment records the assist quantity and unit plus the remark, and is cut to
                // 255 characters.
                rowNew2["Comment"] = OrderImportUtil.SubOrderCommentLength(" 回写新增：" + detail.assQty + detail.assUnit + " " + remark, 255);

                //批号
                rowNew2["OrderID"] = "-1";
                // Batch number, production date and expiry come from the batch query; on the
                // non-batch path all three are empty strings.
                rowNew2["GoodsNumber"] = query.JobNumber;
                rowNew2["ProduceDate"] = query.OutFactoryDate;
                rowNew2["ValidDate"] = query.UsefulEndDate;

                rowNew2["GoodsBTypeID"] = "";
                rowNew2["GoodsCostPrice"] = "0";
                rowNew2["HandZeroCost"] = "0";

                //tax
                rowNew2["Tax"] = 0;
                rowNew2["SaleTotal"] = 0;
                rowNew2["KTypeID"] = dict["ktypeid"];
                rowNew2["TaxMoney"] = 0;
                rowNew2["NSalePrice"] = 0;
                rowNew2["NSaleTotal"] = 0;
                rowNew2["NDiscountPrice"] = 0;
                rowNew2["NTotal"] = 0;
                rowNew2["NTaxPrice"] = 0;
                rowNew2["NTaxTotal"] = 0;
                rowNew2["NTaxMoney"] = 0;
                rowNew2["CargoId"] = dict["cargoid"];
                rowNew2["UnitId"] = dict["defaultUnit"];

                rowNew2["NUnitId"] = dict["nUnitid"];
                // NQty converts the base quantity into the nUnit using its rate, and falls back to
                // 0 when the rate is missing or not positive, which avoids dividing by zero. For
                // example, qty 24 with nUnitrate 12 gives NQty 2.
                rowNew2["NQty"] = dict["nUnitrate"].ToDecimalIfNull(0m) > 0
                    ? detail.qty.ToDecimalIfNull(0m) / dict["nUnitrate"].ToDecimalIfNull(0m) : 0;
                rowNew2["UnitRate"] = dict["nUnitrate"];
                rowNew2["NUnitMsg"] = "";
                //其他字段						
                rowNew2["MUnitId"] = dict["unitid"];
                rowNew2["MQty"] = detail.assQty;
                rowNew2["MUnitRate"] = dict["unitrate"];
                rowNew2["MUnitMsg"] = "";
                rowNew2["MSalePrice"] = "0";
                rowNew2["MDiscountPrice"] = "0";
                rowNew2["MTaxPrice"] = "0";
                rowNew2["CurMSalePrice"] = "0";
                rowNew2["CurMDiscountPrice"] = "0";
                rowNew2["CurMTaxPrice"] = "0";
                rowNew2["ItemId"] = 0;
                rowNew2["IsCombined"] = "0";
                rowNew2["PriceSource"] = "";
                rowNew2["ReferPrice"] = "0";
                rowNew2["PriceStyle"] = "0";
                rowNew2["PromoType"] = "0";
                rowNew2["ShowOrder"] = "0";
                rowNew["IsUnit2"] = 0;

                rowNew["OldID"] = 0;
                rowNew["OldBillNumberId"] = 0;
                // A serial is looked up only for products flagged IfSerial; it is passed the
                // current batch query and the bill's STypeId.
                rowNew2["Serial"] = dict["IfSerial"].ToBoolean(false) ? GetSerial(db, 1, detail.serialNo, query, rowNew["STypeId"].ToString()) : "";
                // Only the new row is added to the table; the template row is not added here.
                rowNew.Table.Rows.Add(rowNew2);
            }
        }
        /// <summary>
        /// Derives the helper's prices working backwards from TaxedMoney. The tax-free amount is
        /// TaxedMoney/(1+tax), and the pre-discount amount is that divided by the discount rate.
        /// Example: TaxedMoney 113, qty 10, tax 13, discount 1 gives tax 0.13, disMoney 100,
        /// TaxMoney 13, Money 100, Price 10, TaxedPrice 11.3. qty, MQty and the resulting disCount
        /// must be nonzero for these divisions.
        /// </summary>
        public void RecalculateIxsaVanOrderTaxHelper(IxsaVanOrderTaxHelper helper, decimal tax = 0, decimal disCount = 0)
        {
            // DitDefFomat supplies decimal-place counts: "price" for unit prices and "total" for
            // amounts, both passed to ToKeepDecimalPlaces.
            int price = helper.DitDefFomat["price"].ToInt32IfNull(0);
            int total = helper.DitDefFomat["total"].ToInt32IfNull(0);

            helper.TaxedPrice = (helper.TaxedMoney / helper.qty).ToKeepDecimalPlaces(price);
            helper.MTaxedPrice = (helper.TaxedMoney / helper.MQty).ToKeepDecimalPlaces(price);

            // A positive tax argument wins; otherwise the default is read from DitDefFomat as an
            // integer. Values of 1 or more are treated as a percentage and turned into a fraction,
            // so 13 becomes 0.13 while 0.13 stays as it is.
            helper.tax = tax > 0 ? tax : helper.DitDefFomat["Tax"].ToInt32IfNull(0);
            helper.tax = helper.tax >= 1 ? helper.tax / 100 : helper.tax;

            helper.disMoney = helper.TaxedMoney / (1 + helper.tax);
            helper.TaxMoney = helper.TaxedMoney - helper.disMoney;
            helper.MdisPrice = (helper.disMoney / helper.MQty).ToKeepDecimalPlaces(price);
            helper.disPrice = (helper.disMoney / helper.qty).ToKeepDecimalPlaces(price);

            // disCount is a multiplier, not a percentage off. With disMoney 90 and disCount 0.9,
            // Money becomes 100.
            helper.disCount = disCount > 0 ? disCount : helper.DitDefFomat["disCount"].ToDecimalIfNull(0);

            helper.Money = helper.disMoney / helper.disCount;
            helper.Price = (helper.Money / helper.qty).ToKeepDecimalPlaces(price);
            helper.MPrice = (helper.Money / helper.MQty).ToKeepDecimalPlaces(price);
            helper.SaleTotal = helper.Money;
            helper.NSalePrice = helper.MPrice;
            helper.NSaleTotal = helper.Money.ToKeepDecimalPlaces(total);
            helper.NDiscountPrice = helper.disPrice;
            helper.NTaxMoney = helper.TaxMoney;
            helper.NTaxPrice = helper.TaxedPrice;
            helper.NTaxTotal = helper.TaxedMoney.ToKeepDecimalPlaces(total);
            helper.NTotal = helper.disMoney.ToKeepDecimalPlaces(total);
            helper.CurMSalePrice = helper.MPrice;
            helper.CurMDiscountPrice = helper.MdisPrice;
            helper.CurMTaxPrice = helper.MTaxedPrice;

            // disMoney and Money are rounded only after the prices and N fields were computed from
            // the unrounded values. Tax is then turned back into a percentage, so 0.13 leaves as
            // 13.
            helper.disMoney = helper.disMoney.ToKeepDecimalPlaces(total);
            helper.Money = helper.Money.ToKeepDecimalPlaces(total);
            helper.tax = helper.tax < 1 ? helper.tax * 100 : helper.tax;
        }
        /// <summary>
        /// Fills the helper from a price table whose rows are keyed by unit id in the UId column.
        /// The base-unit row sets the base prices, and the MUnitID row sets the assist-unit prices.
        /// When both exist, discount, tax and Money come from the assist row because it is applied
        /// second. Nothing changes when the table is null or empty, or when neither unit has a row.
        /// </summary>
        public void PositiveIxsaVanOrderTaxHelper(IxsaVanOrderTaxHelper helper, DataTable priceTable)
        {
            int price = helper.DitDefFomat["price"].ToInt32IfNull(0);
            int total = helper.DitDefFomat["total"].ToInt32IfNull(0);

            if (priceTable != null && priceTable.Rows.Count > 0)
            {
                DataRow row = priceTable.Select("UId=" + helper.baseUnitId).FirstOrDefault();
                DataRow row2 = priceTable.Select("UId=" + helper.MUnitID).FirstOrDefault();
                if (row == null && row2 == null)
                {
                    return;
                }
                if (row != null)
                {
                    helper.Price = row["Price"].ToDecimalIfNull(0);
                    helper.disPrice = row["DiscountPrice"].ToDecimalIfNull(0);
                    helper.TaxedPrice = row["TaxPrice"].ToDecimalIfNull(0);
                    helper.disCount = row["DiscountRate"].ToDecimalIfNull(0);
                    helper.tax = row["Tax"].ToDecimalIfNull(0);
                    helper.Money = helper.Price * helper.qty;
                }
                if (row2 != null)
                {
                    helper.MPrice = row2["Price"].ToDecimalIfNull(0);
                    helper.MdisPrice = row2["DiscountPrice"].ToDecimalIfNull(0);
                    helper.MTaxedPrice = row2["TaxPrice"].ToDecimalIfNull(0);
                    helper.disCount = row2["DiscountRate"].ToDecimalIfNull(0);
                    helper.tax = row2["Tax"].ToDecimalIfNull(0);
                    helper.Money = helper.MPrice * helper.MQty;
                }

                // A missing base price is derived from the assist price divided by MUnitRate, and
                // vice versa below. For example, MPrice 120 with rate 12 gives Price 10. Each fill
                // runs only when the other side's price is positive.
                if (helper.Price.IsNull() || helper.Price == 0)
                {
                    if (helper.MPrice > 0)
                    {
                        helper.Price = helper.MPrice / helper.MUnitRate;
                        helper.disPrice = helper.MdisPrice / helper.MUnitRate;
                        helper.TaxedPrice = helper.MTaxedPrice / helper.MUnitRate;
                    }
                }
                if (helper.MPrice.IsNull() || helper.MPrice == 0)
                {
                    if (helper.Price > 0)
                    {
                        helper.MPrice = helper.Price * helper.MUnitRate;
                        helper.MdisPrice = helper.disPrice * helper.MUnitRate;
                        helper.MTaxedPrice = helper.TaxedPrice * helper.MUnitRate;
                    }
                }

                //金额默认通过单价*数量
                helper.disMoney = helper.Money * helper.disCount;
                // Amounts run forward from Money: disMoney = Money × disCount, then tax is
                // normalised to a fraction and applied. Example: Money 100, disCount 0.9, tax 13
                // gives disMoney 90, TaxedMoney 101.7 and TaxMoney 11.7. A DiscountRate of 0 in
                // the table therefore zeroes every amount.
                helper.tax = helper.tax >= 1 ? helper.tax / 100 : helper.tax;
                helper.TaxedMoney = helper.disMoney * (helper.tax + 1);
                helper.TaxMoney = helper.TaxedMoney - helper.disMoney;

                helper.SaleTotal = helper.Money;
                helper.NSalePrice = helper.MPrice;
                helper.NSaleTotal = helper.Money.ToKeepDecimalPlaces(total);
                helper.NDiscountPrice = helper.disPrice;
                helper.NTaxMoney = helper.TaxMoney;
                helper.NTaxPrice = helper.TaxedPrice;
                helper.NTaxTotal = helper.TaxedMoney.ToKeepDecimalPlaces(total);
                helper.NTotal = helper.disMoney.ToKeepDecimalPlaces(total);
                helper.CurMSalePrice = helper.MPrice;
                helper.CurMDiscountPrice = helper.MdisPrice;
                helper.CurMTaxPrice = helper.MTaxedPrice;

                // Rounding comes after the N and CurM fields have been set, and tax is returned as
                // a percent, the same as in RecalculateIxsaVanOrderTaxHelper.
                helper.Money = helper.Money.ToKeepDecimalPlaces(total);
                helper.disMoney = helper.disMoney.ToKeepDecimalPlaces(total);
                helper.TaxedMoney = helper.TaxedMoney.ToKeepDecimalPlaces(total);
                helper.tax = helper.tax < 1 ? helper.tax * 100 : helper.tax;
            }
        }
        /// <summary>
        /// Reports whether BillIndex has a bill with this code, judged by a non-empty Number on the
        /// first match. The code is bound as a SQL parameter rather than concatenated.
        /// </summary>
        public override bool ExistsErpBill(IDataBase db, string billCode)
        {
            string sql = "select top 1 Number from BillIndex where Billcode=@Billcode";
            db.ClearParam();
            db.AddInParam("Billcode", billCode);
            string number = db.GetString(sql);
            if (!number.IsNullOrEmpty())
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// Returns a bill's rows for the given order type. The default tables are BillIndex and
        /// OrderBill. Cancelled and rejected orders read OrderIndex, and the other listed types
        /// keep BillIndex but switch the detail table. The batch yields three result sets: the
        /// first index row with the stock user code and Comment aliased as Remark, the detail rows
        /// in id order joined to product, unit and stock data, and the BillMulAccount rows.
        /// </summary>
        public override DataSet GetErpBillInfo(IDataBase db, string erpBillBumber, EnumUpOrderType upOderType, out string erpVchType)
        {
            string indexTable = "BillIndex";
            string bodyTable = "OrderBill";
            switch (upOderType)
            {
                case EnumUpOrderType.OrderCanceled:
                case EnumUpOrderType.OrderReject:
                    indexTable = "OrderIndex";
                    bodyTable = "OrderBill";
                    break;
                case EnumUpOrderType.LossOrder:
                    bodyTable = "losebill";
                    break;
                case EnumUpOrderType.OverflowOrder:
                    bodyTable = "overflowbill";
                    break;
                case EnumUpOrderType.MovingOrder:
                    bodyTable = "movebill";
                    break;
                case EnumUpOrderType.SaleOrder:
                    bodyTable = "SaleBill";
                    break;
                case EnumUpOrderType.BuyOrder:
                    bodyTable = "BuyBill";
                    break;
                case EnumUpOrderType.RemoveAddProduct:
                    bodyTable = "disassemblebill";
                    break;
            }
            string sql = $@"select top 1 s.UserCode kusercode,a.Comment as Remark,a.* from {indexTable} a 
                                    left join Stock s on s.typeId=a.ktypeid 
                                    where a.Billcode=@ERPBillNo ;

                                    SELECT p.usercode PUserCode,p.fullName PFullName,pu.FullName as SaleUnitName,s.usercode,b.etypeid,b.btypeid,b.ATypeID,p.IfUseGoodsNum,p.IfSerial,b.STypeID,a.* 
                                    FROM {bodyTable} a 
	                                inner join {indexTable} b on a.billNumberId=b.billNumberId
                                    left join ptype p on a.ptypeid=p.typeid
                                    left join PType_Units pu ON a.MUnitID = pu.UnitsId 
                                    left join Stock s on s.typeid=a.ktypeid 
	                                where b.Billcode=@ERPBillNo 
	                                order by a.id asc;
                                    select a.* from BillMulAccount a inner join {indexTable} b on a.billNumberId=b.billNumberId and a.Billtype=b.Billtype
                                    where b.Billcode=@ERPBillNo";
            db.ClearParam();
            // erpVchType is set to empty before any query, so every null return leaves it empty.
            erpVchType = "";
            // Moving orders need the bill type before the detail table is known, so the index row
            // is fetched alone first. The ERPBillNo parameter added here stays in place for the
            // second query, because parameters are not cleared between them. This path returns
            // null when either part is empty, does not rename the tables, and joins the unit on
            // UnitID instead of MUnitID.
            if (upOderType == EnumUpOrderType.MovingOrder)
            {
                sql = $@"select top 1 s.UserCode kusercode,a.Comment as Remark,a.* from {indexTable} a 
                                left join Stock s on s.typeId=a.ktypeid 
                                where a.Billcode=@ERPBillNo;";
                db.AddInParam("ERPBillNo", erpBillBumber);
                DataTable indexDt = db.GetDataTable(sql);
                if (indexDt == null || indexDt.Rows.Count == 0)
                {
                    return null;
                }
                erpVchType = indexDt.Rows[0]["BillType"].ToString();
                DataSet resultDataSet = new DataSet();
                resultDataSet.Tables.Add(indexDt.Copy());

                // Bills of the transfer type read movebill; any other moving bill type reads
                // MoveBjBill.
                bodyTable = erpVchType == TransferOrderBilltype ? "movebill" : "MoveBjBill";
                sql = $@" SELECT p.usercode PUserCode,p.fullName PFullName,pu.FullName as SaleUnitName,s.usercode,b.etypeid,b.btypeid,p.IfUseGoodsNum,p.IfSerial,b.STypeID,a.* 
                                    FROM {bodyTable} a 
	                                inner join {indexTable} b on a.billNumberId=b.billNumberId
                                    left join ptype p on a.ptypeid=p.typeid
                                    left join PType_Units pu ON a.UnitID = pu.UnitsId 
                                    left join Stock s on s.typeid=a.ktypeid 
	                                where b.Billcode=@ERPBillNo 
	                                order by a.id asc;
                                    select a.* from BillMulAccount a inner join {indexTable} b on a.billNumberId=b.billNumberId and a.Billtype=b.Billtype
                                    where b.Billcode=@ERPBillNo;";
                DataTable bodyDt = db.GetDataTable(sql);
                if (bodyDt == null || bodyDt.Rows.Count == 0)
                {
                    return null;
                }
                resultDataSet.Tables.Add(bodyDt.Copy());
                return resultDataSet;
            }
            db.AddInParam("ERPBillNo", erpBillBumber);
            DataSet ds = db.GetDataSet(sql);
            erpVchType = "";
            // Tables are renamed to indexTableName and detailTableName only when an index row
            // exists. With no match, the DataSet is returned under its default table names and
            // erpVchType stays empty.
            if (ds != null && ds.Tables.Count > 0 && ds.Tables[0] != null && ds.Tables[0].Rows.Count > 0)
            {
                erpVchType = ds.Tables[0].Rows[0]["BillType"].ToString();
                ds.Tables[0].TableName = indexTableName;
                ds.Tables[1].TableName = detailTableName;
            }
            return ds;
        }
        /// <summary>
        /// Expects table 0 to hold at least one row. A BillOver flag that is true means the order
        /// was stopped, so writeback is refused with StopCallBack; a null or unparseable flag
        /// counts as false.
        /// </summary>
        public override void VerifyErpOrder(IDataBase db, int shopId, DataSet erpDataSet, string erpVchType)
        {
            if (erpDataSet.Tables[0].Rows[0]["BillOver"].ToBoolean(false))
            {
                throw new WMSException(StopCallBack, "订单已终止执行，不能回写！");
            }
        }
        /// <summary>
        /// Refuses red-offset bills, meaning any nonzero RedWord. It also refuses posted bills
        /// (draft 0), except for the sale-order and buy-order bill types. Both columns are cast
        /// straight to int, so they must hold integer values and not DBNull.
        /// </summary>
        public override void CheckErpOrder(IDataBase db, int shopId, DataSet erpDataSet, string erpVchType)
        {
            DataTable dt = erpDataSet.Tables[0];
            //红冲检查
            if ((int)dt.Rows[0]["RedWord"] != 0)
            {
                throw new WMSException(StopCallBack, "单据已红冲，不能回写！");
            }
            if (erpVchType != SaleOrderBilltype.ToString() && erpVchType != BuyOrderBilltype.ToString() && (int)dt.Rows[0]["draft"] == 0)
            {
                throw new WMSException(StopCallBack, "订单已过账，不能回写！");
            }
        }
        /// <summary>
        /// Resolves the ERP config from the shop, storage number and the index row's ktypeid, and
        /// stores it on ParamCallBack first, because GetDlyNdex reads its KTypeId. Inbound and
        /// outbound rejects get a new bill of the buy or sale bill type. Other types edit the
        /// original index row. The index row is merged before the details; when GetBakDly returns
        /// null, only the index is merged.
        /// </summary>
        public override void SetAddData(IDataBase db, ERP.Interface.AddDataParam addDataParam, DataSet addDataSet)
        {
            DataTable indexDt = addDataParam.ErpDataSet.Tables[indexTableName];
            ParamConfig paramConfig1 = new ParamConfig();
            paramConfig1.shopId = addDataParam.ShopId;
            paramConfig1.storageNo = addDataParam.ParamCallBack.storageNo;
            paramConfig1.erpBillKtypeId = indexDt.Rows[0]["ktypeid"].ToString();
            addDataParam.ParamCallBack.raldalinConfigErp = GetErpConfig(db, paramConfig1, addDataParam.ParamCallBack.RaldalinConfig);
            if (addDataParam.UpOderType == EnumUpOrderType.PurchaseInBoundReject || addDataParam.UpOderType == EnumUpOrderType.SaleOutBoundReject)
            {
                if (addDataParam.UpOderType == EnumUpOrderType.PurchaseInBoundReject)
                {
                    addDataParam.ErpVchType = BuyBilltype.ToString();
                }
                if (addDataParam.UpOderType == EnumUpOrderType.SaleOutBoundReject)
                {
                    addDataParam.ErpVchType = SaleBilltype.ToString();
                }
                indexDt = GetDlyNdex(db, addDataParam);
            }
            else
            {
                // The writeback marker is added only if neither explain nor Comment already
                // contains it, and a single space is used in its place otherwise.
                // GetSummaryOrComment's Summary goes into the Comment column and its Comment into
                // explain.
                string remark = (indexDt.Rows[0]["explain"].ToString().Contains(strBackRemark)
                    || indexDt.Rows[0]["Comment"].ToString().Contains(strBackRemark) ? " " : strBackRemark);
                var ct = GetSummaryOrComment(addDataParam.ParamCallBack.RaldalinConfig.SummaryOrComment
                    , remark + addDataParam.ParamCallBack.remark
                    , indexDt.Rows[0]["Comment"].ToString()
                    , indexDt.Rows[0]["explain"].ToString());
                indexDt.Rows[0]["Comment"] =ct["Summary"];
                indexDt.Rows[0]["explain"] = ct["Comment"];
            }
            addDataSet.Tables[indexTableName].Merge(indexDt);
            DataSet borrowDataSet = GetBakDly(db, addDataParam);
            if (borrowDataSet == null)
            {
                return;
            }
            if (borrowDataSet.Tables.Count > 0 && borrowDataSet.Tables[0].Rows.Count > 0)
            {
                addDataSet.Tables[detailTableName].Merge(borrowDataSet.Tables[0]);
            }
            // A second detail table only exists on the combination-return path of GetBakDly, since
            // the ordinary path returns a one-table DataSet.
            if (borrowDataSet.Tables.Count > 1 && borrowDataSet.Tables[1].Rows.Count > 0)
            {
                addDataSet.Tables[detailTableName2].Merge(borrowDataSet.Tables[1]);
            }
        }
        /// <summary>
        /// Builds a one-row index table for the bill generated by the writeback. The source schema
        /// is cloned and AlertDay, UF5 and ATypeID1 are added when missing. The original first row
        /// is copied, then code, date, type, stock, remarks and derived values are overridden. The
        /// row is marked as a draft, and UF5 repeats the new bill number.
        /// </summary>
        public virtual DataTable GetDlyNdex(IDataBase db, ERP.Interface.AddDataParam addDataParam)
        {
            DataTable indexDt = addDataParam.ErpDataSet.Tables[indexTableName];
            DataTable newIndexDt = indexDt.Clone();
            if (!newIndexDt.Columns.Contains("AlertDay"))
            {
                newIndexDt.Columns.Add("AlertDay", typeof(int));
            }
            if (!newIndexDt.Columns.Contains("UF5"))
            {
                newIndexDt.Columns.Add("UF5", typeof(string));
            }
            if (!newIndexDt.Columns.Contains("ATypeID1"))
            {
                newIndexDt.Columns.Add("ATypeID1", typeof(string));
            }
            DataRow newRow = newIndexDt.NewRow();
            DataRow oldRow = indexDt.Rows[0];
            // The copy comes first so that the assignments below overwrite the inherited values.
            CopyDataRow(oldRow, newRow);
            // The stock comes from the resolved ERP config when it names one; otherwise the
            // original bill's stock is kept.
            newRow["ktypeid"] = addDataParam.ParamCallBack.raldalinConfigErp.KTypeId.IsNullOrEmpty() ?
                oldRow["ktypeid"].ToString() : addDataParam.ParamCallBack.raldalinConfigErp.KTypeId;
            // The callback bill date is written as yyyy-MM-dd, with new DateTime() as the fallback
            // when it cannot be converted.
            newRow["BillDate"] = addDataParam.ParamCallBack.billDate.ToDateTimeIfNull(new DateTime()).ToString("yyyy-MM-dd");
            newRow["Billcode"] = addDataParam.NewErpNumber;
            newRow["BillType"] = addDataParam.ErpVchType;
            string remark = "原单:" + addDataParam.ParamCallBack.ERPBillNo + " 第三方回写生成 " + addDataParam.ParamCallBack.remark;
            var ct = GetSummaryOrComment(addDataParam.ParamCallBack.RaldalinConfig.SummaryOrComment, remark, oldRow["Comment"].ToString(), oldRow["explain"].ToString());
            newRow["Comment"] = ct["Summary"];
            newRow["explain"] = ct["Comment"];
            newRow["draft"] = true;
            newRow["UF5"] = addDataParam.NewErpNumber;
            // The alert day is derived from the original bill's DealBTypeID and the callback bill
            // date, and ATypeID1 from its Stypeid and the new bill type.
            int alertday = new Order().GetAlertday(db, indexDt.Rows[0]["DealBTypeID"].ToString(), addDataParam.ParamCallBack.billDate);
            newRow["AlertDay"] = alertday;
            string ATypeID = GetAtypeid(db, indexDt.Rows[0]["Stypeid"].ToString(), addDataParam.ErpVchType);
            newRow["ATypeID1"] = ATypeID;
            newRow["checkTime"] = DateTime.Now;
            newIndexDt.Rows.Add(newRow);
            return newIndexDt;
        }
        /// <summary>
        /// Builds the detail rows for a new bill from the callback's SKU numbers. It throws
        /// WMSException -2 when none of them resolve to ERP products. The combination-return type
        /// and type "12" are delegated to UpdateCombinationProductSaleBillDetail with type "12",
        /// and its DataSet is returned as it is. Every other type gets a one-table DataSet from
        /// GetDetialTableByOrder.
        /// </summary>
        public virtual DataSet GetBakDly(IDataBase db, ERP.Interface.AddDataParam addDataParam)
        {
            int erpVchType = addDataParam.ErpVchType.ToInt32IfNull();
            int shopId = addDataParam.ShopId;
            List<string> skuNoList = addDataParam.ParamCallBack.detail.Select(p => p.skuNo).ToList();
            IProduct product = SyncFactory.GetProduct(shopId.ToString());
            List<RaldalinProductRelations> productRelList = GetRaldalinProductRelations(db, product, shopId, skuNoList);
            if (productRelList == null || productRelList.Count == 0)
            {
                throw new WMSException(-2, "ERP中找不到相关商品编号");
            }
            var productUnitDt = GetUintTable(productRelList);

            DataSet ds = new DataSet();

            if (addDataParam.ErpVchType == CombinationProductSaleReturnType || addDataParam.ErpVchType == "12")
            {
                var dt1 = GetReturnTable(db, addDataParam.ErpVchType);
                bool bHaveFactoryRule = true;
                decimal productPrice, totalMoney;
                DataSet dt2 = UpdateCombinationProductSaleBillDetail(db, shopId, addDataParam.ParamCallBack, "12", out bHaveFactoryRule, out productPrice, out totalMoney);
                return dt2;
            }

            DataTable dt = GetDetialTableByOrder(db, product, shopId, addDataParam, productRelList, productUnitDt);
            ds.Tables.Add(dt);
            return ds;
        }
        /// <summary>
        /// Maps SKU numbers to ERP product relations through IProduct.GetErpProductByEcNo. A null
        /// or empty list returns an empty list without a lookup, and a null product is resolved
        /// from the shop id. Up to 50 SKUs go in one call, whose result is returned as it is and
        /// may be null; longer lists are queried in pages of 50 and gathered into a non-null list.
        /// </summary>
        public virtual List<RaldalinProductRelations> GetRaldalinProductRelations(IDataBase db, IProduct product, int shopId, List<string> skuNoList)
        {
            List<RaldalinProductRelations> result = new List<RaldalinProductRelations>();

            if (skuNoList == null || skuNoList.Count == 0)
            {
                return result;
            }

            if (product == null)
            {
                product = SyncFactory.GetProduct(shopId.ToString());
            }

            if (skuNoList.Count > 50)
            {
                // With 120 SKUs the pages cover items 0–49, 50–99 and 100–119. After page 3, page
                // becomes 4 and 150 < 120 fails, which ends the loop. Pages returning null or no
                // rows are skipped without stopping.
                int page = 1;
                int pageCount = 50;
                List<RaldalinProductRelations> list = new List<RaldalinProductRelations>();
                do
                {
                    var s = skuNoList.Skip((page - 1) * pageCount).Take(pageCount);
                    var ls = s == null ? null : s.ToList();
                    if (ls == null || !ls.Any())
                    {
                        break;
                    }
                    list = product.GetErpProductByEcNo(db, shopId, ls);
                    if (list != null && list.Count > 0)
                    {
                        result.AddRange(list);
                    }
                    page++;
                } while ((page - 1) * pageCount < skuNoList.Count);
            }
            else
            {
                result = product.GetErpProductByEcNo(db, shopId, skuNoList);
            }

            return result;
        }

        public event WMS.SetDetialTable SyncEvent;

        public event WMS.SetNewDetialTable SyncEvent2;

        public event WMS.AddDetialTable SyncEvent3;
    }
}
