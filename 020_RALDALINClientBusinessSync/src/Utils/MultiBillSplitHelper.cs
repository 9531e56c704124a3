/*
 * Splits one order into per-database orders, using the split rule from the shop configuration.
 * Under the customer rule, the whole order goes to the single database linked to the buyer. Under
 * the product rule, order items are grouped by the database linked to each SKU. Each group becomes
 * a copy of the order with its own items and recomputed totals. A missing or ambiguous relation
 * throws a BusinessException with code -1.
 */
using RALDALIN.Client.Business.Sync.CustomEx;
using RALDALIN.Client.Business.Sync.RALDALIN;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.APIResult;
using RALDALIN.Client.Model.Enum;
using System.Collections.Generic;
using System.Linq;

namespace RALDALIN.Client.Business.Sync.Utils
{
    /// <summary>
    /// 多账套拆分订单助手
    /// </summary>
    public class MultiBillSplitHelper
    {
        /// <summary>
        /// 获取拆分后的订单信息 根据多账套配置确定一个新单数和返回单据信息
        /// </summary>
        /// <param name="db"></param>
        /// <param name="cfg"></param>
        /// <param name="order"></param>
        /// <returns></returns>
        public static List<MultiBillSplitResult> getChildList(IDataBase db, RaldalinConfig cfg, OrderIndexResult order)
        {
            var rule = MultiHelper.GetBillSplitRule(cfg); ;
            // None is rejected before the switch. Any other rule value not handled below falls
            // through and returns null.
            if (rule == EnumMultiBillSplitType.None)
            {
                throw new BusinessException("请设置订单拆分规则", -1);
            }
            switch (rule)
            {
                case EnumMultiBillSplitType.Customer:
                    return getChildListByCustomer(db, cfg, order);
                case EnumMultiBillSplitType.Product:
                    return getChildListByProduct(db, cfg, order);
            }

            return null;
        }
        #region 按客户拆分账套

        /// <summary>
        /// 按客户拆分账套
        /// </summary>
        /// <param name="cfg"></param>
        /// <param name="order"></param>
        /// <returns></returns>
        private static List<MultiBillSplitResult> getChildListByCustomer(IDataBase db, RaldalinConfig cfg, OrderIndexResult order)
        {

            var factory = new RaldalinMultiCustomerRelationsFactory();
            // Relations are looked up by the buyer's userID within this shop. Exactly one is
            // required: zero throws, and more than one throws listing every database name.
            var relations = factory.getRelations(db, order.userID, cfg.shopID);
            if (relations == null || relations.Count == 0)
            {
                throw new BusinessException($"客户【{order.userName} 】未设置对应关系", -1);
            }
            if (relations.Count > 1)
            {
                var dblist = relations.Select(x => x.dbName.ToString()).ToList(); ;
                throw new BusinessException($"客户【{order.userName} 】在多个账套设置了客户对应关系（{dblist.ToJoinString('、')}）", -1);
            }
            // The result is always a single entry, whose bill is the original order object itself,
            // not a copy.
            var r = relations.FirstOrDefault();
            //账套id，账套名称
            return new List<MultiBillSplitResult>() { new MultiBillSplitResult() { dbId = r.dbInfoId.ToString(), dbName = r.dbName, bill = order } };

        }

        #endregion

        #region 按商品拆分账套

        /// <summary>
        /// 按商品拆分账套
        /// </summary>
        /// <param name="cfg"></param>
        /// <param name="order"></param>
        /// <returns></returns>
        private static List<MultiBillSplitResult> getChildListByProduct(IDataBase db, RaldalinConfig cfg, OrderIndexResult order)
        {
            // SKU ids are turned into strings so all relations can be fetched in one query. Each
            // item is then matched in memory by comparing EcShopSkuID with skuId.
            var ecpids = order.orderItems.Select(x => x.skuId.ToString()).ToList();
            var fac = new RaldalinMultiProductRelationsFactory();
            var list = fac.getList(db, cfg.shopID, ecpids);
            var dlyFee = order.dlyFee;
            List<MultiBillSplitResult> childs = new List<MultiBillSplitResult>();
            MultiBillSplitResult child = null;
            RaldalinMultiProductRelations dbProductRelations =null ;
            for (int i = 0, len = order.orderItems.Count; i < len; i++)
            {
                var orderItem = order.orderItems[i];
                var sr = list.FindAll(x => x.EcShopSkuID == orderItem.skuId);

                if (sr == null || sr.Count == 0)
                {
                    throw new BusinessException($"商品【{orderItem.skuNo}  {orderItem.skuName}】未设置对于商品对应关系", -1);
                }
                if (sr.Count > 1)
                {
                    var dblist = sr.Select(x => x.dbName.ToString()).ToList();
                    throw new BusinessException($"商品【{orderItem.skuNo}  {orderItem.skuName}】已在多个账套设置了商品对应关系（{dblist.ToJoinString('、')}）,请设置唯一的商品对应关系后在同步", -1);
                }

                dbProductRelations = sr.FirstOrDefault();

                // Children are grouped by dbName rather than dbId, so two relations with the same
                // name share one child order.
                var currentChildIndex = childs.FindIndex(x => x.dbName == dbProductRelations.dbName);
                if (currentChildIndex > -1)
                {
                    child = childs[currentChildIndex];
                }
                else
                {
                    child = new MultiBillSplitResult();
                    child.dbId = dbProductRelations.dbInfoId.ToString();
                    child.dbName = dbProductRelations.dbName;
                    // The copied order serves as a header template. Its items are cleared so that
                    // only items mapped to this database are added back.
                    child.bill = order.Copy<OrderIndexResult>();
                    child.bill.orderItems.Clear();

                }
                // Each item is cloned, so later changes to a child's items do not touch the source
                // order's items.
                child.bill.orderItems.Add((OrderDetailResult)orderItem.Clone()); ;
                // Totals are recomputed from all items gathered so far, each time an item is
                // added. For example, item totals 100 and 50, with a coupon face value of 5 at
                // quantity 2 on the first, give itemsFee 150, couponFaceValue 10 and finalFee 140.
                var itemsFee = child.bill.orderItems.Sum(x => x.total.ToDecimalIfNull(decimal.Zero));
                var couponFaceValue = child.bill.orderItems.Sum(x => x.couponFaceValue.ToDecimalIfNull(decimal.Zero) * x.qty.ToDecimalIfNull(decimal.Zero));

                child.bill.itemsFee = itemsFee.ToString();
                child.bill.couponFaceValue = couponFaceValue.ToString();
                // Order-level promotion fees are reset to 0 and are not spread across the
                // children.
                child.bill.pmtFee = "0";
                child.bill.finalFee = (itemsFee - couponFaceValue).ToString();
                child.bill.itemsQty = child.bill.orderItems.Sum(x => x.qty.ToDecimalIfNull(decimal.Zero)).ToString();
                // The fee is zeroed on every child so that, after the loop, only the first child
                // carries the original delivery fee. The first child belongs to the database of
                // the first order item, so the fee is counted once across the split.
                child.bill.dlyFee = "0";
                // Existing children are written back in place and new ones are appended. The list
                // order therefore follows each database's first appearance among the items.
                if (currentChildIndex > -1)
                {
                    childs[currentChildIndex] = child;
                }
                else
                {
                    childs.Add(child);
                }
            }

            //给子单据添加运费
            childs[0].bill.dlyFee = dlyFee;
            return childs;

        }
        #endregion
    }

    /// <summary>
    /// 多账套拆分订单结果封装
    /// </summary>
    public class MultiBillSplitResult
    {
        /// <summary>
        /// 账套标识
        /// </summary>
        public string dbName { get; set; }

        /// <summary>
        /// 账套标识Id
        /// </summary>
        public string dbId { get; set; }

        /// <summary>
        /// 订单信息，商品信息需根据规则拆分后赋值
        /// </summary>
        public OrderIndexResult bill { get; set; }
    }



}
