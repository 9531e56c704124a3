/*
 * Posts a shop purchase return to the ERP as a purchase arrival voucher with negative quantities
 * and amounts, overriding the V120 version. addBuyIndexByApi checks for an existing bill keyed by
 * the return number and builds the header from the ERP config. It maps each returned item to an
 * ERP product and unit, sends the voucher through the SDK, then looks the bill up again to report
 * its id and code. Mapping and SDK errors are thrown to the caller rather than returned.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.APIResult;
using RALDALIN.Client.Business.Sync.RALDALIN;
using System.Data;
using RALDALIN.Client.Model.MethodResult;
using RALDALIN.SDK.JalveVan;
using RALDALIN.SDK.JalveVan.Param;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model.RALDALINClientResult;
using RALDALIN.Client.Business.Sync.Utils;

namespace RALDALIN.Client.Business.Sync.ERP.Version.JalveVan.V160
{
    public class BuyReturn : V120.BuyReturn
    {
        /// <summary>
        /// Returns erpBillId '-1' when the bill already exists. ErpOrderNo becomes the voucher
        /// Code, so an empty value leaves Code empty.
        /// </summary>
        public override AddErpBuyBillResult addBuyIndexByApi(IDataBase db, RaldalinConfig cfg, RaldalinConfigErp erpcfg, BuyReturnIndexResult index, string ErpOrderNo = "")
        {
            var resultMsg = new AddErpBuyBillResult();
            var billCode = ErpOrderNo;
            // 2019/12/26 升级 易仓采购退货单防重加入财务类型防止订单号冲突影响采退单的生成（财务类型42：采购退货出库单）
            var returnID = OrderImportUtil.getBuyReturnNumber(index.returnID, cfg.shopID);
            // The derived return number is both the duplicate key and the voucher's ExternalCode.
            var exists_table = ExistsBill(db, returnID);
            if (exists_table != null && exists_table.Rows.Count != 0)
            {
                resultMsg.erpBillId = "-1";
                return resultMsg;
            }

            var sdk = RaldalinConfigHelper.GetSDK(db, cfg.shopID, false);
            // Business type '02' and the invoice type derived from '09' fix the voucher kind.
            // Header codes use null-conditional access, so a missing config part sends a null
            // code, except Clerk, which falls back to an empty string.
            var prOrder = new
            {
                dto = new PurchaseArrivalCreateParam()
                {
                    BusinessType = new PurchaseArrivalBusinesstype { Code = "02" },
                    InvoiceType = JalveVanOrderTaxHelper.getInvoiceType(cfg, "09"),
                    Warehouse = new PurchaseArrivalWarehouse { Code = erpcfg.KtypeInfo?.KUserCode },
                    VoucherDate = index.billDate,
                    ExternalCode = returnID,
                    Code = billCode,
                    Partner = new PurchaseArrivalPartner { Code = erpcfg.BtypeInfo?.BUserCode },
                    Memo = index.memo,
                    VoucherDetails = new List<PurchaseArrivalVoucherdetail>(),
                    Clerk = new CodeDTO { Code = erpcfg.EtypeInfo?.EUserCode ?? "" }
                }
            };
            // Department is set only when a department code is configured.
            if (!string.IsNullOrEmpty(erpcfg.DtypeInfo?.DUserCode))
            {
                prOrder.dto.Department = new CodeDTO { Code = erpcfg.DtypeInfo?.DUserCode };
            }

            // Mappings and tax rates for all items are fetched once, with '00' as the partner code
            // when none is configured.
            var allErpIds = JalveVanOrderIndexHelper.GetErpPidAndTaxRate(db, cfg.shopID.ToString(), erpcfg.BtypeInfo?.BUserCode ?? "00", index);
            var ptypeRows = JalveVanOrderIndexHelper.getPtype(db, allErpIds.Where(n => n.type == 1).Select(n => n.keyId).ToList(), cfg);

            foreach (var item in index.buyItems)
            {
                // Items without an owner id match the mapping under '0'. An empty, '-1' or '-2'
                // mapping id counts as unmapped and aborts the whole voucher by throwing.
                string ownerId = item.skuOwnerID ?? "0";
                var erpPid = allErpIds.FirstOrDefault(N => N.ecKeyId1 == item.skuId && N.ecKeyId2 == ownerId && N.type == 1)?.keyId ?? "";
                if (String.IsNullOrEmpty(erpPid) || erpPid == "-1" || erpPid == "-2")
                {
                    throw new Exception("商品：【" + item.skuName + "】未设置商品对应关系");
                }
                var ptypeRow = JalveVanOrderIndexHelper.getPtype(ptypeRows, erpPid);
                if (ptypeRow == null)
                {
                    throw new Exception("商品：【" + item.skuName + "】在erp系统中不存在");
                }
                // Unit resolution reports whether skuUnit is the minimum unit, which decides
                // between qty and maxQty.
                JalveVanOrderIndexHelper.getPtypeUnit(ptypeRow, item.skuUnit, cfg, null, out var pubuserdefnvc2, out var PtypeUnit, out var isMinUnit);

                // Quantities and taxed amounts are negated, e.g. qty 3 and taxedMoney 30 are sent
                // as -3 and -30.
                var addProduct = new PurchaseArrivalVoucherdetail
                {
                    Inventory = new PurchaseArrivalInventory() { Code = pubuserdefnvc2 },
                    Unit = new PurchaseArrivalUnit() { Name = PtypeUnit },
                    Quantity = -(isMinUnit ? item.qty.ToDecimalIfNull() : item.maxQty.ToDecimalIfNull()),
                    OrigTaxAmount = -item.taxedMoney.ToDecimalIfNull()
                };

                // Each line may get its own warehouse from the item's storage mapping; the header
                // warehouse code is passed as well.
                addProduct.Warehouse = JalveVanOrderIndexHelper.GetErpWarehouseCode(cfg, allErpIds, item.storageID, erpcfg.KtypeInfo?.KUserCode);
                prOrder.dto.VoucherDetails.Add(addProduct);
            }

            var post_json = prOrder.GetJsonByObj();
            var sync_result = sdk.PurchaseArrivalCreate(post_json);
            //采购退货单同步--返回值异常
            if (sync_result.Contains("message"))
            {
                throw(new Exception("添加采购退货单失败！" + sync_result));
            }
            //采购退货单同步--返回值正常
            exists_table = ExistsBill(db, returnID);

            // If the re-query finds nothing, erpBillId and erpBillNo stay unset even though the
            // SDK reported no error.
            if (exists_table != null && exists_table.Rows.Count != 0)
            {
                resultMsg.erpBillId = exists_table.Rows[0]["id"].ToString();
                resultMsg.erpBillNo = exists_table.Rows[0]["code"].ToString();
            }

            return resultMsg;
        }
    }
}
