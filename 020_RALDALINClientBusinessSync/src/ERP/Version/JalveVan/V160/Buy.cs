/*
 * Creates a purchase arrival voucher in the ERP from a shop purchase order, using the SDK. The
 * method first checks the order's external code, so a repeat call returns erpBillId "-1" and
 * creates nothing. The ERP config's warehouse, partner, clerk and optional department mappings
 * fill the voucher header, and each order line is resolved to an ERP product, unit and warehouse.
 * After the SDK call succeeds, the bill is looked up again by external code to read its ERP id and
 * code. Missing mappings and SDK errors are thrown to the caller; nothing here runs in a database
 * transaction.
 */
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.APIResult;
using RALDALIN.Client.Model.RALDALINClientResult;
using RALDALIN.SDK;
using RALDALIN.SDK.JalveVan;
using RALDALIN.SDK.JalveVan.Param;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace RALDALIN.Client.Business.Sync.ERP.Version.JalveVan.V160
{
    public class Buy : V120.Buy
    {
        /// <summary>
        /// 添加采购单
        /// </summary>
        /// <param name="db"></param>
        /// <param name="cfg"></param>
        /// <param name="erpcfg"></param>
        /// <param name="index"></param>
        /// <param name="ErpOrderNo"></param>
        public override AddErpBuyBillResult addBuyIndexByApi(IDataBase db, RaldalinConfig cfg, RaldalinConfigErp erpcfg,
    BuyIndexResult index, string ErpOrderNo = "")
        {
            AddErpBuyBillResult dealresult = new AddErpBuyBillResult();
            string olderpBillNo = ErpOrderNo;
            // ExistsBill, from the base class, searches for this external code both before and
            // after creation. The code is built from buyID and shopID, so it must stay the same
            // for the same order.
            string ExternalCode = OrderImportUtil.getBuyNumber(index.buyID, cfg.shopID);


            DataTable dtBill = ExistsBill(db, ExternalCode);//检测订单是否已经存在

            if (dtBill != null && dtBill.Rows.Count > 0)
            {
                dealresult.erpBillId = "-1"; 
                return dealresult;
            }

            global::RALDALIN.SDK.JalveVan.JalveVanSDK2 sdk = RaldalinConfigHelper.GetSDK(db, cfg.shopID);
            // Only the warehouse mapping is required. If the partner, clerk or department is
            // absent, the voucher gets a null partner code, an empty clerk code, or no Department
            // at all.
            if (erpcfg.KtypeInfo == null || StringExtension.IsNullOrWhiteSpace(erpcfg.KtypeInfo.KUserCode))
            {
                throw new Exception("仓库未做对应：【" + index.storageName + "】未设置对应关系");
            }



            var addobj = new
            {
                dto = new PurchaseArrivalCreateParam()
                {
                    BusinessType = new PurchaseArrivalBusinesstype() { Code = "01" },
                    InvoiceType = JalveVanOrderTaxHelper.getInvoiceType(cfg, "09"),
                    Warehouse = new PurchaseArrivalWarehouse() { Code = erpcfg.KtypeInfo?.KUserCode },
                    VoucherDate = index.billDate,
                    ExternalCode = ExternalCode,
                    Code = olderpBillNo,
                    Partner = new PurchaseArrivalPartner() { Code = erpcfg.BtypeInfo?.BUserCode },
                    Memo = index.memo,
                    VoucherDetails = new List<PurchaseArrivalVoucherdetail>(),
                    Clerk = new CodeDTO() { Code = erpcfg.EtypeInfo?.EUserCode ?? "" }
                }
            };
            if (!string.IsNullOrEmpty(erpcfg.DtypeInfo?.DUserCode))
            {
                addobj.dto.Department = new CodeDTO() { Code = erpcfg.DtypeInfo?.DUserCode };
            }

            var erpPidAndRate = JalveVanOrderIndexHelper.GetErpPidAndTaxRate(db, cfg.shopID.ToString(), erpcfg.BTypeId, index);


            // Entries of type 1 map shop SKUs to ERP product ids. Those ids are loaded in one
            // batch here, and the loaded rows are reused for each line below.
            var pidstr = erpPidAndRate.Where(n => n.type == 1).Select(n => n.keyId).ToList();

            var ptypeList = JalveVanOrderIndexHelper.getPtype(db, pidstr, cfg);


            foreach (var item in index.buyItems)
            {
                // An item with no owner is matched with owner "0", so its mapping row must hold
                // "0" in ecKeyId2. A resulting Pid of "", "-1" or "-2" counts as unmapped and
                // stops the whole order.
                string ownerId = item.skuOwnerID ?? "0";

                string Pid = erpPidAndRate.FirstOrDefault(N => N.ecKeyId1 == item.skuId && N.ecKeyId2 == ownerId && N.type == 1)?.keyId??"";
                if (string.IsNullOrEmpty(Pid) || Pid == "-1" || Pid == "-2")
                {
                    throw new Exception("商品：【" + item.skuName + "】未设置商品对应关系");
                }
              
                DataRow ptypeRow = JalveVanOrderIndexHelper.getPtype(ptypeList, Pid);
                if (ptypeRow == null)
                {
                    throw new Exception("商品：【" + item.skuName + "】在erp系统中不存在");
                }

                string itemno = "";
                string unitname = "";
                bool rate = false;
                JalveVanOrderIndexHelper.getPtypeUnit(ptypeRow, item.skuUnit, cfg, null, out  itemno, out unitname, out rate);



                // getPtypeUnit resolves the ERP item code and unit name from the shop unit. When
                // its rate flag is true the line quantity is qty, otherwise maxQty, and either
                // falls back to 0 when null.
                decimal num =  rate ? item.qty.ToDecimalIfNull(0) : item.maxQty.ToDecimalIfNull(0);
                PurchaseArrivalVoucherdetail line = new PurchaseArrivalVoucherdetail()
                {
                    Inventory = new PurchaseArrivalInventory() { Code = itemno },
                    Unit = new PurchaseArrivalUnit() { Name = unitname },
                    Quantity = num,
                    OrigTaxAmount = item.taxedMoney.ToDecimalIfNull(0),

                };

                // Each line chooses its own warehouse from the mapping list using the line's
                // storageID; the order-level warehouse code is also passed in.
                line.Warehouse =  JalveVanOrderIndexHelper.GetErpWarehouseCode(cfg, erpPidAndRate, item.storageID, erpcfg.KtypeInfo?.KUserCode);

                addobj.dto.VoucherDetails.Add(line);

            }




            string json = addobj.GetJsonByObj();
            string ret = sdk.PurchaseArrivalCreate(json);


            // Any response text that contains "message" is treated as an error, and the raw
            // response is included in the thrown exception.
            if (ret.Contains("message")) { throw new Exception("添加采购单失败！" + ret); }

            // If this second lookup finds nothing, the result is returned with erpBillId and
            // erpBillNo left unset.
            dtBill = ExistsBill(db, ExternalCode); //检测订单是否已经存在

            if (dtBill != null && dtBill.Rows.Count > 0)
            {

                dealresult.erpBillId = dtBill.Rows[0]["id"].ToString();
                dealresult.erpBillNo = dtBill.Rows[0]["code"].ToString();

            }


            return dealresult;
        }


    }
}
