/*
 * Builds a purchase order addressed to the supplier of a split sale order and sends it through the
 * shop's ERP purchase import. SyncImportBuyBill accepts only orders that have both a parent order
 * ID and an owner ID. It builds at most one BuyIndexResult, priced at settlement cost, then
 * subscribes addBuyBillCallBack to the ERP bill's importBuyEvent. Finally it passes the list to
 * SyncAddBuy.insertIntoDb with batch ID 0. The callback writes the ERP bill number and success
 * flag back against the sale order.
 */
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Business.Sync.ERP.Version;
using RALDALIN.Client.Business.Sync.MyDBHelper;
using RALDALIN.Client.Business.Sync.RALDALIN;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.APIResult;
using RALDALIN.Client.Model.RALDALINClientResult;
using System.Collections.Generic;
using System.Linq;
namespace RALDALIN.Client.Business.Sync.WinServiceWork.SyncUtils
{
    /// <summary>
    /// 根据销售单生成采购单
    /// </summary>
    public class SyncImportBuyBillBySaleBillHelper
    {
        public void SyncImportBuyBill(RaldalinConfig cfg, OrderIndexResult index)
        {
            // Orders that are not children of a split (no ParentOrderId) or that lack an ownerID
            // are skipped.
            if (index == null || string.IsNullOrEmpty(index.ParentOrderId) || string.IsNullOrEmpty(index.ownerID))
            {
                return;
            }
            Business.Sync.WinServiceWork.SyncHelper.SyncAddBuy syncAddBuy = new Sync.WinServiceWork.SyncHelper.SyncAddBuy(cfg);
        var db = DataBaseHelper.GetDB(cfg.shopID.ToString());
            var list = GetBuyIndexResult(cfg,  index);
            IBuy erpbill = SyncFactory.GetBuy(cfg.shopID.ToString());
            //委托监听写成功事件
            erpbill.importBuyEvent += addBuyBillCallBack;
            // An order whose supplier ID is not a positive number yields an empty list here.
            syncAddBuy.insertIntoDb(erpbill, list, cfg, 0);
            return;
        }
        /// <summary>
        /// 添加采购单事件回调函数
        /// </summary>
        /// <param name="cfg"></param>
        /// <param name="order"></param>
        /// <param name="result"></param>
        public void addBuyBillCallBack(RaldalinConfig cfg, BuyIndexResult order, AddErpBuyBillResult result)
        {
            //更新同步状态
            var db = DataBaseHelper.GetDB(cfg.shopID.ToString());
            // The purchase order's buyID is the sale order's orderID, so the relation update lands
            // on the originating order.
            new Sync.RALDALIN.RaldalinOrderDal().UpdateImportBuyBillRelationByOrderId(db, cfg.shopID, order.buyID, result.erpBillNo, result.success);

        }
        /// <summary>
        /// 获取采购单的对象
        /// </summary>
        /// <param name="cfg"></param>
        /// <param name="item"></param>
        /// <returns></returns>
        private static List<BuyIndexResult> GetBuyIndexResult(RaldalinConfig cfg, OrderIndexResult item)
        {
            List<BuyIndexResult> temp = new List<BuyIndexResult>();
            // A supplier ID that is missing or not numeric converts to 0, and the method returns
            // an empty list.
            if (item.SupplierId.ToInt32IfNull(0) < 1)
            {
                return temp;
            }
            BuyIndexResult model = new BuyIndexResult
            {
                buyID = item.orderID,
                billDate = item.createTime.ToDateTimeIfNull(new System.DateTime()).ToString("yyyy-MM-dd"),

                createTime = item.createTime.ToDateTimeIfNull(new System.DateTime()).ToString("yyyy-MM-dd HH:mm:ss"),

                discount = "1",                         //折扣
                dlyFee = item.dlyFee,                     //物流费用
                employeeID = item.salesmanID,
                employeeName = item.salesmanName,
                storageID = item.StorageId,              //入库仓库Id
                qty = item.itemsQty,
                memo = "本单由销售单【" + item.orderID + "】生成",
                tax = "0",

                modifyTime = item.modifyTime,//修改时间
                finalFee = item.finalFee,
                buyItems = GetbuyItemResult(item.orderItems),
                ownerID = item.SupplierId,
                ownerName = "",
                ownerCode = "",
                taxedMoney = item.itemsFee,
                cutOffMoney = item.pmtFee
            };
            // The header figures set above are replaced by line sums; lines of 3 × 10 and 2 × 5
            // give finalFee and taxedMoney "40", and cutOffMoney "0". dlyFee keeps the sale
            // order's value.
            model.finalFee = model.buyItems.Sum(x => x.total.ToDecimal()).ToString();
            model.taxedMoney = model.finalFee;
            model.cutOffMoney = "0";
            temp.Add(model);
            return temp;
        }
        private static List<buyItemResult> GetbuyItemResult(List<OrderDetailResult> orderItems)
        {
            List<buyItemResult> list = new List<buyItemResult>();
            if (orderItems == null || orderItems.Count < 1)
            {
                return list;
            }
            foreach (var item in orderItems)
            {
                // A null or unparsable costPrice becomes 0. Example: qty 3 at cost 12.5 gives 37.5
                // for total, taxedMoney and discountTotal, because tax is 0 and discount is 1.
                decimal barePrice = item.costPrice.ToDecimalIfNull(0);// 裸价采用结算成本价
                decimal barMoney = barePrice * item.qty.ToDecimalIfNull(0);
                list.Add(new buyItemResult
                {
                    buyItemID = item.orderItemID,
                    price = barePrice.ToString(),                 //采购价 采用结算成本价
                    qty = item.qty,
                    maxQty = item.maxQty,
                    total = barMoney.ToString(),                   //采用 结算成本
                    skuId = item.skuId,
                    skuName = item.skuName,
                    skuNo = item.skuNo,
                    skuOwnerID = item.skuOwnerID,
                    skuOwnerType = item.skuOwnerType,
                    productID = item.productID,
                    productName = item.productName,
                    productNo = item.productNo,
                    productType = item.productType,
                    skuUnit = item.maxUnit,
                    taxedPrice = barePrice.ToString(),                 //行含税金额--->单价
                    taxedMoney = barMoney.ToString(),              //行含税金额   -->含税商品总金额
                    taxMoney = "0",
                    discountPrice = barePrice.ToString(),              //折扣单价--->单价
                    discountTotal = barMoney.ToString(),            //折扣总额--->含税商品总金额
                    discount = "1",
                    maxPrice = item.maxPrice,
                    baseUnit = item.unit,
                    remark = item.buyerMemo,
                    tax = "0"
                });
            }
            return list;
        }
    }

}
