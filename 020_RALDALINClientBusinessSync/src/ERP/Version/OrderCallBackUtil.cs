/*
 * Turns an ERP shipment feedback table into outbound quantities for each EC order line, by walking
 * the order lines in table order and letting each one take matching ERP quantity. GetOrderItems,
 * GetOrderItemsM2 and GetOrderItemsMulti read both DataTables from OrderCallBackParam and call a
 * GetQty variant for each line. Those variants remove used-up ERP rows from param.ErpDt and write
 * back the remainder of a split row, so ERP quantity given to one line is gone for later lines.
 * GetOrderItemsMultiM2 does the same over entity lists, with removeOutEndProduct trimming the
 * shared ERP list. OrderCallBackParam carries the tables and the ERP column names, and
 * OrderSqlResult collects SQL text and parameters for a database object.
 */
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.APIParam;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
namespace RALDALIN.Client.Business.Sync.ERP.Version
{
    /// <summary>
    /// Static helpers that hold no state of their own; all state lives in the OrderCallBackParam
    /// passed in. The DataTable-based builders change its ErpDt as they run, so a second builder
    /// called on the same param sees only the ERP rows the first one left.
    /// </summary>
    public class OrderCallBackUtil
    {
        /// <summary>
        /// 根据回传类，组装回传Table
        /// </summary>
        public static DataTable GetOrderItems(OrderCallBackParam param)
        {
            // The result columns are fixed: qty is decimal, while maxQty, the prices and
            // productType are string columns, so the numeric values assigned below are converted
            // on assignment.
            DataTable dtReturn = new DataTable();
            dtReturn.Columns.Add(new DataColumn("itemID", typeof(string)));
            dtReturn.Columns.Add(new DataColumn("qty", typeof(decimal)));
            dtReturn.Columns.Add(new DataColumn("maxQty", typeof(string)));
            dtReturn.Columns.Add(new DataColumn("erpOrderId", typeof(string)));
            dtReturn.Columns.Add(new DataColumn("Serial", typeof(string)));
            dtReturn.Columns.Add(new DataColumn("price", typeof(string)));
            dtReturn.Columns.Add(new DataColumn("disPrice", typeof(string)));
            dtReturn.Columns.Add(new DataColumn("taxedPrice", typeof(string)));
            dtReturn.Columns.Add(new DataColumn("unit", typeof(string)));
            dtReturn.Columns.Add(new DataColumn("maxUnit", typeof(string)));
            dtReturn.Columns.Add(new DataColumn("productType", typeof(string)));

            // Both tables are used in place; dtErp is the same table object that GetQty trims as
            // lines are processed.
            DataTable dtEc = param.ecdt;
            DataTable dtErp = param.ErpDt;
            decimal retQty = 0;

            //1.订单订货单明细
            //2.erp反馈的发货单明细
            bool EcHasErpId = dtEc.Columns.Contains("erporderid");
            // Decides once per call where a line's ERP order id comes from: the EC row's own
            // column if it exists, else the first matching ERP row, else an empty string.
            bool ErpHasErpId = dtErp.Columns.Contains("erpOrderId");
            // Lines are handled in table order, and each GetQty call removes or shrinks ERP rows,
            // so an earlier line gets first claim on shared ERP quantity.
            foreach (DataRow dr in dtEc.Rows)
            {
                string sku = dr["GoodsId"].ToString();
                string owner = (dr["goodsOwnerID"].ToString());
                int itemType = (dr["goodsType"]).ToInt32IfNull();
                string itemId = dr["itemId"].ToString();
                // Finds the first ERP row with the same SKU, owner and gift flag, only to copy
                // price and unit data. It runs after earlier lines have trimmed the table, so a
                // row already used up is not found and the defaults apply (-1 prices, empty units,
                // rate 1). The column names in this filter are fixed and do not follow the names
                // set in param.
                DataRow dataRow = dtErp.Select(string.Format(" EcShopSkuID='{0}' and OwnerID='{1}' and IsGift={2} ", sku, owner, itemType)).FirstOrDefault();
                string price = GetPrice(dataRow);
                string disPrice = GetDisPrice(dataRow);
                string taxedPrice = GetTaxedPrice(dataRow);
                string unit = GetUnit(dataRow);
                string maxUnit = GetMaxUnit(dataRow);
                decimal MaxUnitRate = GetMaxUnitRate(dataRow);
                //本次出库数量 = 原始数量-已经出库的数量
                decimal ecShopqty = (dr["qty"]).ToDecimalIfNull(0) - (dr["erpQty"]).ToDecimalIfNull(0);
                //器械编码
                string Serial = "";
                //订货单ID
                string erpOrderId = !EcHasErpId ? (!ErpHasErpId ? "" : dataRow?["erpOrderId"]?.ToString()) : dr?["erpOrderId"]?.ToString();

                // Takes ERP quantity for this line; Serial comes back from the last ERP row that
                // passed the match checks. A line with nothing left to ship gets 0 back and adds
                // no row.
                retQty = GetQty(itemId, ecShopqty, sku, owner, itemType, param, out Serial);
                if (retQty > 0)
                {
                    DataRow drItem = dtReturn.NewRow();
                    drItem["qty"] = retQty;
                    // Converts to the larger unit, e.g. qty 24 with maxUnitRate 12 gives 2; the
                    // rate is 1 when no matching ERP row or column exists.
                    drItem["maxQty"] = retQty / MaxUnitRate;
                    drItem["itemID"] = itemId;
                    // erpOrderId is null when it is read from a matched ERP row that is missing,
                    // hence the empty-string fallback.
                    drItem["erpOrderId"] = erpOrderId ?? "";
                    drItem["Serial"] = Serial;
                    drItem["price"] = price;
                    drItem["disPrice"] = disPrice;
                    drItem["taxedPrice"] = taxedPrice;
                    drItem["unit"] = unit;
                    drItem["maxUnit"] = maxUnit;
                    drItem["productType"] = itemType;
                    dtReturn.Rows.Add(drItem);
                }
            }

            return dtReturn;
        }
        /// <summary>
        /// 根据回传类，组装回传Table
        /// </summary>
        public static DataTable GetOrderItemsM2(OrderCallBackParam param)
        {
            // Builds the same table as GetOrderItems; the only difference is GetQtyM2, which
            // requires an exact gift-flag match instead of letting a line take rows of the other
            // type.
            DataTable dtReturn = new DataTable();
            dtReturn.Columns.Add(new DataColumn("itemID", typeof(string)));
            dtReturn.Columns.Add(new DataColumn("qty", typeof(decimal)));
            dtReturn.Columns.Add(new DataColumn("maxQty", typeof(string)));
            dtReturn.Columns.Add(new DataColumn("erpOrderId", typeof(string)));
            dtReturn.Columns.Add(new DataColumn("Serial", typeof(string)));
            dtReturn.Columns.Add(new DataColumn("price", typeof(string)));
            dtReturn.Columns.Add(new DataColumn("disPrice", typeof(string)));
            dtReturn.Columns.Add(new DataColumn("taxedPrice", typeof(string)));
            dtReturn.Columns.Add(new DataColumn("unit", typeof(string)));
            dtReturn.Columns.Add(new DataColumn("maxUnit", typeof(string)));
            dtReturn.Columns.Add(new DataColumn("productType", typeof(string)));

            DataTable dtEc = param.ecdt;
            DataTable dtErp = param.ErpDt;
            decimal retQty = 0;

            //1.订单订货单明细
            //2.erp反馈的发货单明细
            bool EcHasErpId = dtEc.Columns.Contains("erporderid");
            bool ErpHasErpId = dtErp.Columns.Contains("erpOrderId");
            foreach (DataRow dr in dtEc.Rows)
            {
                string sku = dr["GoodsId"].ToString();
                string owner = (dr["goodsOwnerID"].ToString());
                int itemType = (dr["goodsType"]).ToInt32IfNull();
                string itemId = dr["itemId"].ToString();
                DataRow dataRow = dtErp.Select(string.Format(" EcShopSkuID='{0}' and OwnerID='{1}' and IsGift={2} ", sku, owner, itemType)).FirstOrDefault();
                string price = GetPrice(dataRow);
                string disPrice = GetDisPrice(dataRow);
                string taxedPrice = GetTaxedPrice(dataRow);
                string unit = GetUnit(dataRow);
                string maxUnit = GetMaxUnit(dataRow);
                decimal MaxUnitRate = GetMaxUnitRate(dataRow);
                //本次出库数量 = 原始数量-已经出库的数量
                decimal ecShopqty = (dr["qty"]).ToDecimalIfNull(0) - (dr["erpQty"]).ToDecimalIfNull(0);
                //器械编码
                string Serial = "";
                //订货单ID
                string erpOrderId = !EcHasErpId ? (!ErpHasErpId ? "" : dataRow?["erpOrderId"]?.ToString()) : dr?["erpOrderId"]?.ToString();

                retQty = GetQtyM2(itemId, ecShopqty, sku, owner, itemType, param, out Serial);
                if (retQty > 0)
                {
                    DataRow drItem = dtReturn.NewRow();
                    drItem["qty"] = retQty;
                    drItem["maxQty"] = retQty / MaxUnitRate;
                    drItem["itemID"] = itemId;
                    drItem["erpOrderId"] = erpOrderId ?? "";
                    drItem["Serial"] = Serial;
                    drItem["price"] = price;
                    drItem["disPrice"] = disPrice;
                    drItem["taxedPrice"] = taxedPrice;
                    drItem["unit"] = unit;
                    drItem["maxUnit"] = maxUnit;
                    drItem["productType"] = itemType;
                    dtReturn.Rows.Add(drItem);
                }
            }
            return dtReturn;
        }
        /// <summary>
        /// Variant keyed by the EC row's ErpProductID instead of the SKU. It builds only the id,
        /// quantity, order id and serial columns and takes no price or unit data from the ERP
        /// table.
        /// </summary>
        public static DataTable GetOrderItemsMulti(OrderCallBackParam param)
        {
            DataTable dtReturn = new DataTable();
            dtReturn.Columns.Add(new DataColumn("itemID", typeof(string)));
            dtReturn.Columns.Add(new DataColumn("qty", typeof(decimal)));
            dtReturn.Columns.Add(new DataColumn("erpOrderId", typeof(string)));
            dtReturn.Columns.Add(new DataColumn("Serial", typeof(string)));
            DataTable dtEc = param.ecdt;
            decimal retQty = 0;

            //1.订单订货单明细
            //2.erp反馈的发货单明细
            bool EcHasErpId = dtEc.Columns.Contains("erporderid");
            foreach (DataRow dr in dtEc.Rows)
            {
                string sku = dr["GoodsId"].ToString();
                string owner = (dr["goodsOwnerID"].ToString());
                int itemType = (dr["goodsType"]).ToInt32IfNull();
                string itemId = dr["itemId"].ToString();
                //本次出库数量 = 原始数量-已经出库的数量
                decimal ecShopqty = (dr["qty"]).ToDecimalIfNull(0) - (dr["erpQty"]).ToDecimalIfNull(0);
                //器械编码
                string Serial = "";
                //产品节点ID
                string erpProductid = dr["ErpProductID"].ToString();

                // ERP rows are matched by their Pid column against this line's ErpProductID; they
                // are still removed or shrunk as in GetQty.
                retQty = GetQtyMulti(itemId, ecShopqty, sku, owner, itemType, param, erpProductid, out Serial);
                if (retQty > 0)
                {
                    DataRow drItem = dtReturn.NewRow();
                    drItem["qty"] = retQty;
                    drItem["itemID"] = itemId;
                    // Unlike GetOrderItems, the order id never falls back to the ERP table.
                    drItem["erpOrderId"] = EcHasErpId ? dr["erpOrderId"].ToString() : "";
                    drItem["Serial"] = Serial;
                    dtReturn.Rows.Add(drItem);
                }
            }

            return dtReturn;
        }
        /// <summary>
        /// Entity-list version of the product-keyed pass. The ERP list is built once and shared by
        /// all lines, so quantity assigned to one line is removed before the next line is computed.
        /// Lines that return null or a non-positive qty are dropped from the result.
        /// </summary>
        public static DataTable GetOrderItemsMultiM2(OrderCallBackParam param)
        {
            var Erpdt = param.ErpDt.ToEntitiyList<OrderCallBackParamErpDt>();
            var Ecdt = param.ecdt.ToEntitiyList<OrderCallBackParamEcDt>();
            //出库数据
            List<ParamOrderOutStorageGoods> lastRetQtys = new List<ParamOrderOutStorageGoods>();

            // Lines are processed in list order. Each call looks only at lines with an equal or
            // greater itemID when it decides whether to leave surplus ERP quantity for later
            // lines.
            for (int serialIndex = 0; serialIndex < Ecdt.Count; serialIndex++)
            {
                var quantity = GetQtyMulti(Ecdt[serialIndex], Ecdt, Erpdt);
                if (quantity != null && quantity.qty > 0)
                {
                    lastRetQtys.Add(quantity);
                }
            }

            return lastRetQtys.ToDataTable();
        }
        #region 私有方法

        /// <summary>
        /// 获取发货的数量
        /// </summary>
        /// <param name="itemId">行编码</param>
        /// <param name="ecShopqty">本次需要发</param>
        /// <param name="skuId">sku</param>
        /// <param name="owner">所有者</param>
        /// <param name="goodsType">订单表商品是否为赠品</param>
        /// <returns>返回可发数量</returns>
        private static decimal GetQty(string itemId, decimal ecShopqty, string skuId, string owner, int goodsType, OrderCallBackParam param, out string Serial)
        {
            // Greedy allocation: walks the ERP rows in order and adds up matching quantities until
            // the line's need is met. Rows used in full are removed, and a row that overshoots is
            // cut down to its remainder, unless no later EC line with the same SKU and owner
            // exists; in that case this line takes everything left. E.g. need 5, ERP rows 3 and 4,
            // a later line exists: 3 is taken whole, the 4-row is cut to 2, and 5 is returned.
            // With no later line, both rows go and 7 is returned.
            Serial = "";
            // Nothing left to ship: the method returns before touching ErpDt, so this line claims
            // no ERP rows.
            if (ecShopqty == 0)
                return 0;

            // Serial is read only when the configured serial column exists; otherwise it stays
            // empty.
            bool hasSerialFiled = param.ErpDt.Columns.Contains(param.ErpSerialField);
            decimal total = 0;

            // Indexes are collected and the rows removed after the loop, so row positions stay
            // valid while scanning.
            List<int> DeleteRowIndex = new List<int>();
            DataRow Item = null;

            // j is fixed at the starting row count; no row is removed inside the loop, so every
            // index stays in range.
            for (int i = 0, j = param.ErpDt.Rows.Count; i < j; i++)
            {
                Item = param.ErpDt.Rows[i];
                if (Item[param.ErpGoodsFiled].ToString() != skuId)
                    continue;
                // A gift-flag mismatch is allowed. The row is skipped only when a later EC line
                // (greater itemID, as the filter compares it) with the same SKU and owner has the
                // row's gift type, so that line can take it; otherwise this line absorbs the row.
                int isGift = Item[param.ErpGoodsTypeFiled].ToIntByBoolean();
                if (isGift != goodsType)//货品类型
                {
                    string filter = "";
                    filter = string.Format(" itemID>'{0}' and goodsId='{1}' and goodsOwnerID='{2}' and GoodsType={3} ",
                                    itemId, skuId, owner, isGift);
                    if (param.ecdt.Select(filter).Count() > 0)
                    {
                        continue;
                    }
                }

                if (Item[param.ErpGoodsOwnerFiled].ToString() != owner)
                    continue;

                // Quantities are taken as absolute values, so a negative ERP quantity counts
                // toward the total like a positive one.
                decimal tempQty = (Item[param.ErpQtyFiled].ToString()).ToDecimalIfNull(0);
                tempQty = Math.Abs(tempQty);
                if (hasSerialFiled) { Serial = Item[param.ErpSerialField].ToString(); }

                // Exact fill: when no later line with the same SKU and owner exists, the loop goes
                // on. Because total now equals the need, every further matching row falls into the
                // overshoot branch and is absorbed too. Otherwise the loop stops here.
                if (ecShopqty == (total + tempQty))
                {
                    total += tempQty;
                    DeleteRowIndex.Add(i);
                    String filter = " itemID>'" + itemId + "' and goodsId='" + skuId + "' and goodsOwnerID='" + owner + "'  ";
                    if (param.ecdt.Select(filter).Count() <= 0)
                    {
                        continue;
                    }
                    else
                    {
                        break;
                    }
                }
                else if (ecShopqty > (total + tempQty))
                {
                    // Still short: the whole row is taken and scanning continues.
                    total += tempQty;
                    DeleteRowIndex.Add(i);
                }
                else if (ecShopqty < (total + tempQty))
                {
                    // Overshoot: when a later line is waiting, the row keeps the surplus (total +
                    // tempQty - need) for it and this line gets exactly its need. When no later
                    // line exists, the whole row is taken and the return can exceed the need.
                    String filter = " itemID>'" + itemId + "' and goodsId='" + skuId + "' and goodsOwnerID='" + owner + "'  ";
                    if (param.ecdt.Select(filter).Count() == 0)
                    {
                        total += tempQty;
                        DeleteRowIndex.Add(i);
                    }
                    else
                    {
                        param.ErpDt.Rows[i][param.ErpQtyFiled] = (total + tempQty) - ecShopqty;
                        total = ecShopqty;
                        break;
                    }
                }
            }
            // Indexes are removed in descending order, so removing one row does not shift the rows
            // still to be removed; the count check skips an index past the end.
            DeleteRowIndex.Sort();
            DeleteRowIndex.Reverse();
            foreach (int i in DeleteRowIndex)
            {
                if (param.ErpDt.Rows.Count > i)
                    param.ErpDt.Rows.RemoveAt(i);
            }
            return total;
        }
        /// <summary>
        /// 获取发货的数量
        /// </summary>
        /// <param name="itemId">行编码</param>
        /// <param name="ecShopqty">本次需要发</param>
        /// <param name="skuId">sku</param>
        /// <param name="owner">所有者</param>
        /// <param name="goodsType">订单表商品是否为赠品</param>
        /// <returns>返回可发数量</returns>
        private static decimal GetQtyM2(string itemId, decimal ecShopqty, string skuId, string owner, int goodsType, OrderCallBackParam param, out string Serial)
        {
            // Same greedy allocation as GetQty, but an ERP row must match SKU, gift flag and owner
            // exactly. The later-line checks also require the same goods type, so surplus goes
            // only to a later line of that type.
            Serial = "";
            if (ecShopqty == 0)
                return 0;

            bool hasSerialFiled = param.ErpDt.Columns.Contains(param.ErpSerialField);
            decimal total = 0;

            List<int> DeleteRowIndex = new List<int>();
            DataRow Item = null;

            for (int i = 0, j = param.ErpDt.Rows.Count; i < j; i++)
            {
                Item = param.ErpDt.Rows[i];
                var itemGoodsType = Item[param.ErpGoodsTypeFiled].ToIntByBoolean();
                if (Item[param.ErpGoodsFiled].ToString() != skuId || itemGoodsType != goodsType)
                    continue;

                //分批出分录带出【标签】时，需限定所有者查付数据
                if (Item[param.ErpGoodsOwnerFiled].ToString() != owner)
                    continue;


                decimal tempQty = (Item[param.ErpQtyFiled].ToString()).ToDecimalIfNull(0);
                tempQty = Math.Abs(tempQty);
                if (hasSerialFiled) { Serial = Item[param.ErpSerialField].ToString(); }

                if (ecShopqty == (total + tempQty))
                {
                    total += tempQty;
                    DeleteRowIndex.Add(i);
                    String filter = string.Format(" itemID>'{0}' and goodsId='{1}' and goodsOwnerID='{2}' and GoodsType={3} ",
                                    itemId, skuId, owner, itemGoodsType);
                    if (param.ecdt.Select(filter).Count() <= 0)
                    {
                        continue;
                    }
                    else
                    {
                        break;
                    }
                }
                else if (ecShopqty > (total + tempQty))
                {
                    total += tempQty;
                    DeleteRowIndex.Add(i);
                }
                else if (ecShopqty < (total + tempQty))
                {
                    String filter = string.Format(" itemID>'{0}' and goodsId='{1}' and goodsOwnerID='{2}' and GoodsType={3} ",
                                    itemId, skuId, owner, itemGoodsType);
                    if (param.ecdt.Select(filter).Count() == 0)
                    {
                        total += tempQty;
                        DeleteRowIndex.Add(i);
                    }
                    else
                    {
                        param.ErpDt.Rows[i][param.ErpQtyFiled] = (total + tempQty) - ecShopqty;
                        total = ecShopqty;
                        break;
                    }
                }
            }
            DeleteRowIndex.Sort();
            DeleteRowIndex.Reverse();
            foreach (int i in DeleteRowIndex)
            {
                if (param.ErpDt.Rows.Count > i)
                    param.ErpDt.Rows.RemoveAt(i);
            }
            return total;
        }
        /// <summary>
        /// 获取发货的数量
        /// </summary>
        /// <param name="itemId">行编码</param>
        /// <param name="ecShopqty">本次需要发</param>
        /// <param name="skuId">sku</param>
        /// <param name="owner">所有者</param>
        /// <param name="goodsType">订单表商品是否为赠品</param>
        /// <returns>返回可发数量</returns>
        private static decimal GetQtyMulti(string itemId, decimal ecShopqty, string skuId, string owner, int goodsType, OrderCallBackParam param, string erpProductId, out string Serial)
        {
            // Same allocation as GetQty, keyed by the ERP row's Pid against erpProductId instead
            // of the SKU. The ERP row's owner is not compared; the later-line checks use
            // ErpProductID and owner on the EC side.
            Serial = "";
            if (ecShopqty == 0)
                return 0;
            decimal total = 0;
            bool hasSerialFiled = param.ErpDt.Columns.Contains(param.ErpSerialField);

            List<int> DeleteRowIndex = new List<int>();
            DataRow Item = null;
            for (int i = 0, j = param.ErpDt.Rows.Count; i < j; i++)
            {
                Item = param.ErpDt.Rows[i];
                // Pid is read through a fixed column name, not through a field name set in param.
                if (Item["Pid"].ToString() != erpProductId)
                    continue;

                // As in GetQty, a row of the other gift type is left to a later line of that type
                // for the same product and owner, if such a line exists.
                int isGift = Item[param.ErpGoodsTypeFiled].ToIntByBoolean();
                if (isGift != goodsType)
                {
                    string filter = "";
                    filter = string.Format(" itemID>'{0}' and ErpProductID='{1}' and goodsOwnerID='{2}' and GoodsType={3} ",
                                    itemId, erpProductId, owner, isGift);
                    if (param.ecdt.Select(filter).Count() > 0)
                    {
                        continue;
                    }
                }

                decimal tempQty = (Item[param.ErpQtyFiled].ToString()).ToDecimalIfNull(0);
                tempQty = Math.Abs(tempQty);
                if (hasSerialFiled) { Serial = Item[param.ErpSerialField].ToString(); }

                if (ecShopqty == (total + tempQty))
                {
                    total += tempQty;
                    DeleteRowIndex.Add(i);
                    String filter = " itemID>'" + itemId + "' and ErpProductID='" + erpProductId + "' and goodsOwnerID='" + owner + "'  ";
                    if (param.ecdt.Select(filter).Count() <= 0)
                    {
                        continue;
                    }
                    else
                    {
                        break;
                    }
                }
                else if (ecShopqty > (total + tempQty))
                {
                    total += tempQty;
                    DeleteRowIndex.Add(i);
                }
                else if (ecShopqty < (total + tempQty))
                {
                    String filter = " itemID>'" + itemId + "' and ErpProductID='" + erpProductId + "' and goodsOwnerID='" + owner + "'  ";
                    if (param.ecdt.Select(filter).Count() == 0)
                    {
                        total += tempQty;
                        DeleteRowIndex.Add(i);
                    }
                    else
                    {
                        param.ErpDt.Rows[i][param.ErpQtyFiled] = (total + tempQty) - ecShopqty;
                        total = ecShopqty;
                        break;
                    }
                }
            }

            DeleteRowIndex.Sort();
            DeleteRowIndex.Reverse();
            foreach (int i in DeleteRowIndex)
            {
                if (param.ErpDt.Rows.Count > i)
                    param.ErpDt.Rows.RemoveAt(i);
            }
            return total;
        }
        /// <summary>
        /// 获取发货的数量
        /// </summary>
        /// <param name="ecItem">订货明细项</param>
        /// <returns>返回可发数量</returns>
        private static ParamOrderOutStorageGoods GetQtyMulti(OrderCallBackParamEcDt ecItem, List<OrderCallBackParamEcDt> ecDtList, List<OrderCallBackParamErpDt> erpDtList)
        {
            // Returns null, which the caller drops, when there is no line or no ERP data left.
            if (ecItem == null || erpDtList == null || erpDtList.Count == 0)
            {
                return null;
            }

            //出库计算量 = 当前出库计算量 - 已经出库计算量
            decimal outDocQty = ecItem.qty - ecItem.erpQty;
            //当前EC订单该行商品剩余应出库计算量 <= 0
            if (outDocQty <= 0)
            {
                // The line is already fully shipped, but its shipped quantity is still taken out
                // of the ERP list, so those units are not handed to later lines.
                removeOutEndProduct(erpDtList, ecItem, ecItem.erpQty);
                return null;
            }

            // ERP entries for the same product and gift flag; owner is not compared on this side.
            List<OrderCallBackParamErpDt> erpArray =
                erpDtList.Where(i => i.Pid == ecItem.ErpProductID && i.IsGift == ecItem.goodsType)?.ToList();
            if (erpArray == null || erpArray.Count == 0)
            {
                return null;
            }

            //排序后应发货数据
            List<OrderCallBackParamEcDt> ecItemArray =
                ecDtList.Where(i => i.itemID.ToInt32IfNullOrEmpty(0) >= ecItem.itemID.ToInt32IfNullOrEmpty(0) &&
                 i.ErpProductID == ecItem.ErpProductID && i.goodsOwnerID == ecItem.goodsOwnerID &&
                 i.goodsType == ecItem.goodsType && i.erpQty < i.qty)?.ToList();

            // The EC lines from this one onward that are still short include this line itself,
            // since its outDocQty is positive; itemIDs compare as integers, with 0 for empty. The
            // ERP total minus what those lines already shipped is the quantity newly available.
            // E.g. ERP entries total 15, this line has qty 10 with 4 shipped, and a later line has
            // 2 shipped: available is 15 - 6 = 9.
            decimal erpQty = erpArray.Sum(i => i.qty);
            decimal ecCurOutTotalQty = ecItemArray.Sum(i => i.erpQty);
            var etTempQty = erpQty - ecCurOutTotalQty;
            decimal retQty = 0;
            // Available does not exceed need, so the line takes all of it; a zero or negative
            // result is then dropped by the caller. E.g. need 6 and available 5 returns 5 and
            // trims 4 + 5 = 9 from the ERP list.
            if (etTempQty <= outDocQty)
            {
                retQty = etTempQty;
                removeOutEndProduct(erpDtList, ecItem, ecItem.erpQty + etTempQty);
            }
            else
            {
                //当有后续明细数据时,剩余残货用于后面商品出库
                if (ecItemArray.Find(i => i.itemID.ToInt32IfNullOrEmpty(0) > ecItem.itemID.ToInt32IfNullOrEmpty(0) && i.qty > i.erpQty) != null)
                {
                    // More is available than needed and a later short line exists, so this line
                    // takes exactly its need and leaves the surplus. In the example above, need 6
                    // and available 9 returns 6, and 4 + 6 = 10 is trimmed.
                    retQty = outDocQty;
                    removeOutEndProduct(erpDtList, ecItem, ecItem.erpQty + outDocQty);
                }
                else
                {
                    // This is the last short line, so it takes the whole surplus, which is more
                    // than its need.
                    retQty = etTempQty;
                    removeOutEndProduct(erpDtList, ecItem, ecItem.erpQty + etTempQty);
                }
            }
            // Prices are fixed at "0", units are empty and the rate is 1, so maxQty equals qty.
            // The serial goes into remark, taken from the first matched ERP entry that has one.
            return new ParamOrderOutStorageGoods()
            {
                itemID = ecItem.itemID,
                qty = retQty,
                maxQty = retQty,
                MaxUnitRate = 1,
                unit = "",
                maxUnit = "",
                price = "0",
                disPrice = "0",
                taxedPrice = "0",
                productType = ecItem.goodsType,
                remark = erpArray.Find(i => !string.IsNullOrWhiteSpace(i.Serial))?.Serial ?? ""
            };

        }

        /// <summary>
        /// 去除使回传Dt掉已经处理完数据的行
        /// </summary>
        private static void removeOutEndProduct(List<OrderCallBackParamErpDt> erpDtList, OrderCallBackParamEcDt ecItem, decimal outQty)
        {
            // Trims outQty from the ERP entries for the line's product and gift flag, front to
            // back. An entry at or below the remaining amount is removed and a larger one is
            // reduced; entries with zero or negative qty are dropped without lowering outQty. E.g.
            // entries 3 and 5 with outQty 6: the 3-entry is removed, 5 becomes 2, and outQty ends
            // at -2.
            if (erpDtList == null || erpDtList.Count == 0)
            {
                return;
            }
            // The do-while runs at least once. With outQty 0, a leading zero-or-negative entry is
            // still dropped, while a positive one is left unchanged.
            do
            {
                var iterm = erpDtList.Find(i => i.Pid == ecItem.ErpProductID && i.IsGift == ecItem.goodsType);
                //检查是否含有erp出库待出库数据
                if (iterm == null)
                {
                    break;
                }

                //如果当前出库数据非0时，出库数--后行取出还需要出的数据，负数需要取出
                var temqty = iterm.qty;
                if (temqty > 0)
                {
                    if (outQty >= temqty)
                    {
                        erpDtList.Remove(iterm);
                    }
                    else
                    {
                        erpDtList[erpDtList.IndexOf(iterm)].qty = temqty - outQty;
                    }
                    // outQty can go negative here, which ends the loop.
                    outQty -= temqty;
                }
                else
                {
                    erpDtList.Remove(iterm);
                }
            } while (outQty > 0);
        }
        #region 回传字段处理
        /// <summary>
        /// Price values come back as strings: -1 when there is no matching ERP row or no price
        /// column, and -1 is also the fallback passed to ToDecimalIfNull.
        /// </summary>
        private static string GetPrice(DataRow dr)
        {
            string retStr = "-1";
            if (dr == null)
                return retStr;
            if (!dr.Table.Columns.Contains("price"))
                return retStr;
            retStr = dr["price"].ToDecimalIfNull(-1).ToString();
            return retStr;
        }
        /// <summary>
        /// Same -1 rule as GetPrice, for the disPrice column.
        /// </summary>
        private static string GetDisPrice(DataRow dr)
        {
            string retStr = "-1";
            if (dr == null)
                return retStr;
            if (!dr.Table.Columns.Contains("disPrice"))
                return retStr;
            retStr = dr["disPrice"].ToDecimalIfNull(-1).ToString();
            return retStr;

        }
        /// <summary>
        /// Same -1 rule as GetPrice, for the taxedPrice column.
        /// </summary>
        private static string GetTaxedPrice(DataRow dr)
        {
            string retStr = "-1";
            if (dr == null)
                return retStr;
            if (!dr.Table.Columns.Contains("taxedPrice"))
                return retStr;
            retStr = dr["taxedPrice"].ToDecimalIfNull(-1).ToString();
            return retStr;
        }
        /// <summary>
        /// Empty string when the row or the unit column is missing.
        /// </summary>
        private static string GetUnit(DataRow dr)
        {
            string retStr = "";
            if (dr == null)
                return retStr;
            if (!dr.Table.Columns.Contains("unit"))
                return retStr;
            retStr = dr["unit"].ToStringIfNull("");
            return retStr;
        }
        private static string GetMaxUnit(DataRow dr)
        {
            string retStr = "";
            if (dr == null)
                return retStr;
            if (!dr.Table.Columns.Contains("maxUnit"))
                return retStr;
            retStr = dr["maxUnit"].ToStringIfNull("");
            return retStr;
        }
        /// <summary>
        /// Defaults to 1, so maxQty = qty / rate leaves the quantity unchanged when no rate is
        /// known.
        /// </summary>
        private static decimal GetMaxUnitRate(DataRow dr)
        {
            decimal retDec = 1;
            if (dr == null)
                return retDec;
            if (!dr.Table.Columns.Contains("maxUnitRate"))
                return retDec;
            retDec = dr["maxUnitRate"].ToDecimalIfNull(1);
            return retDec;
        }
        #endregion
        #endregion
    }

    /// <summary>
    /// 回传所需参数
    /// </summary>
    public class OrderCallBackParam
    {
        /// <summary>
        /// 用于回传的Erp数据集
        /// </summary>
        public DataTable ErpDt { get; set; }
        /// <summary>
        /// Ec订单数据集
        /// </summary>
        public DataTable ecdt { get; set; }
        /// <summary>
        /// Erp回传信息
        /// </summary>
        public string ErpCallBackRemark { get; set; }
        /// <summary>
        /// These are the column names the GetQty variants use to read ErpDt, and each can be set to
        /// match a differently named table. Their defaults are the same names used in the fixed
        /// Select filter in GetOrderItems, but that filter does not follow changes made here.
        /// </summary>
        private string _ErpGoodsFiled = "EcShopSkuID";
        public string ErpGoodsFiled
        {
            get { return _ErpGoodsFiled; }
            set { _ErpGoodsFiled = value; }
        }
        private string _erpGoodsOwnerFiled = "OwnerID";
        public string ErpGoodsOwnerFiled
        {
            get { return _erpGoodsOwnerFiled; }
            set { _erpGoodsOwnerFiled = value; }
        }
        private string erpQtyFiled = "qty";
        public string ErpQtyFiled
        {
            get { return erpQtyFiled; }
            set { erpQtyFiled = value; }
        }
        private string erpGoodsTypeFiled = "IsGift";
        public string ErpGoodsTypeFiled
        {
            get { return erpGoodsTypeFiled; }
            set { erpGoodsTypeFiled = value; }
        }
        /// <summary>
        /// If ErpDt lacks this column, no serial is read and Serial stays empty.
        /// </summary>
        private string SerialFieldName = "Serial";
        public string ErpSerialField
        {
            get { return SerialFieldName; }
            set { SerialFieldName = value; }
        }
    }
    /// <summary>
    /// 订单回传验证
    /// </summary>
    public class OrderCallBackParamErpDt: ParamOrderOutStorageGoods
    {
        /// <summary>
        /// 订单ID
        /// </summary>
        public string ErpOrderId { get; set; }
        /// <summary>
        /// 仓库ID
        /// </summary>
        public string PtypeId { get; set; }
        /// <summary>
        /// 产品节点ID
        /// </summary>
        public string Pid { get; set; }
        /// <summary>
        /// SKUID
        /// </summary>
        public string EcShopSkuID { get; set; }
        /// <summary>
        /// 是否赠品
        /// </summary>
        public int IsGift { get; set; }
        /// <summary>
        /// 所有者
        /// </summary>
        public int OwnerID { get; set; }
        /// <summary>
        /// 器械编码
        /// </summary>
        public string Serial { get; set; }
    }
    /// <summary>
    /// 订单回传验证
    /// </summary>
    public class OrderCallBackParamEcDt : RaldalinNewOrderItems
    {
        /// <summary>
        /// 产品节点ID
        /// </summary>
        public string ErpProductID { get; set; }
    }

    /// <summary>
    /// SQL
    /// </summary>
    public class OrderSqlResult
    {
        /// <summary>
        /// SQL语句或存储过程名
        /// </summary>
        public string Sql { get; set; }
        /// <summary>
        /// 校验通过与否
        /// </summary>
        public bool IsSuccess { get; set; }
        /// <summary>
        /// 消息
        /// </summary>
        public string msg { get; set; }
        
        /// <summary>
        /// Created on first add, so GetParams returns null until a parameter has been added.
        /// </summary>
        private System.Collections.Generic.Dictionary<string, object> _sqlParams;
        /// <summary>
        /// 添加参数
        /// </summary>
        public void AddInParam(string name, object value)
        {
            if (_sqlParams == null)
            {
                _sqlParams = new System.Collections.Generic.Dictionary<string, object>();
            }
            // Dictionary.Add throws on a duplicate name, so each parameter name can be added only
            // once.
            _sqlParams.Add(name, value);
        }
        /// <summary>
        /// 批量添加参数
        /// </summary>
        public void AddInParams(System.Collections.Generic.Dictionary<string, object> d)
        {
            if (_sqlParams == null)
            {
                _sqlParams = new System.Collections.Generic.Dictionary<string, object>();
            }
            // Same duplicate rule: a key that is already present throws, and the pairs added
            // before it stay.
            foreach (var items in d)
            {
                _sqlParams.Add(items.Key, items.Value);
            }            
        }
        /// <summary>
        /// 返回SQL参数集合
        /// </summary>
        public System.Collections.Generic.Dictionary<string, object> GetParams { get => _sqlParams; }

        /// <summary>
        /// Copies every collected parameter to db through its AddInParam and does nothing when none
        /// was added, so parameters must be added before this call.
        /// </summary>
        public void InitDBParam(global::RALDALIN.Client.Infrastructure.DataBase.IDataBase db)
        {
            if (_sqlParams == null)
                return;
            foreach (var param in _sqlParams)
            {
                db.AddInParam(param.Key, param.Value);
            }
        }
    }
}
