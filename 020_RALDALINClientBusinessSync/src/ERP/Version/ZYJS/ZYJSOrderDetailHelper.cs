using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Infrastructure.Log;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.APIResult;
using System;

namespace RALDALIN.Client.Business.Sync.ERP.Version.ZYJS
{
    public class ZYJSOrderDetailHelper
    {
        /// <summary>
        /// 计价数量
        /// </summary>
        public decimal qty { get; set; }
        /// <summary>
        /// 辅数量
        /// </summary>
        public decimal MQty { get; set; }

        /// <summary>
        /// 税额（绿色通道）
        /// </summary>
        public decimal tax { get; set; }

        /// <summary>
        /// 计价单价
        /// </summary>
        public decimal Price { get; set;}

        /// <summary>
        /// 单位ID
        /// </summary>
        public string unitId { get; set; }
        /// <summary>
        /// 单位名
        /// </summary>
        public string unitName { get; set; }
        /// <summary>
        /// 单位备注
        /// </summary>
        public string unitNote { get; set; }
        /// <summary>
        /// 换算比
        /// </summary>
        public decimal unitRate { get; set; }
        /// <summary>
        /// 辅单价
        /// </summary>
        public decimal MPrice { get; set;}
        /// <summary>
        ///计价金额
        /// </summary>
        public decimal Money { get; set;}
        /// <summary>
        /// 辅金额
        /// </summary>
        public decimal MMoney { get;set;}
        /// <summary>
        /// 优惠金额
        /// </summary>
        public decimal disMoney { get;set;}
        /// <summary>
        /// 辅助优惠金额
        /// </summary>
        public decimal MdisMoney { get; set;}
        /// <summary>
        /// 折扣
        /// </summary>
        public decimal disCount { get;set;}
        /// <summary>
        /// 实际折金金额
        /// </summary>
        public decimal disAmount { get; set;}
        /// <summary>
        /// 折后价
        /// </summary>
        public decimal disPrice { get;set;}
        /// <summary>
        /// 辅助折后价
        /// </summary>
        public decimal MdisPrice { get;set;}
        /// <summary>
        /// 税额(绿色通道)
        /// </summary>
        public decimal TaxMoney { get;set;}
        /// <summary>
        /// 含税单价(绿色通道)
        /// </summary>
        public decimal TaxedPrice { get;set;}
        /// <summary>
        /// 辅助含税单价(绿色通道)
        /// </summary>
        public decimal MTaxedPrice { get; set; }
        /// <summary>
        /// 价税合计(绿色通道)
        /// </summary>
        public decimal TaxedMoney { get;set;}

        public decimal RetailPrice { get;set;}

        /// <summary>
        /// 是否赠品
        /// </summary>
        public bool isGift { get; set; }
        /// <summary>
        /// 表体备注
        /// </summary>
        public string comment { get; set; }
        /// <summary>
        /// 是否匹配到单位
        /// </summary>
        public bool MatchedUnit { get; set; }
        /// <summary>
        /// 入库单价
        /// </summary>
        public decimal costPrice { get; set; }

        /// <summary>
        ///表金入库额
        /// </summary>
        public decimal costMoney
        {
            // costMoney and RetailTotal are computed on every read from qty, so they are never
            // stored and always follow the current qty.
            get { return costPrice * qty; }
        }
        /// <summary>
        /// 表头用到的
        /// </summary>
        public decimal RetailTotal
        {
            get { return qty * RetailPrice; }
        }


        public string GetSpecValue(RaldalinConfig cfg, OrderDetailResult item)
        {
            string specValue = "";
            // Spec text is added only when multi-goods matching is enabled and props is non-blank
            // and not "无". Otherwise the result is an empty string.
            if (cfg.IsOpenMatchMutiGoods && !string.IsNullOrWhiteSpace(item.props) && item.props != "无")
            {
                specValue += " 规格：" + item.props;
            }

            return specValue;
        }
        /// <summary>
        /// 商品编码 标志前缀
        /// </summary>
        public string UBarCode { get; set; }

        /// <summary>
        /// 赠品为6，退赠为7
        /// </summary>
        public int aoid
        {
            // A gift with a positive price gives 7 and a gift with zero or negative price gives 6.
            // Non-gifts always give 0.
            get
            {
                int giftFlag = 0;
                if (isGift)
                {
                    if (Price > 0)
                    {
                        giftFlag = 7;
                    }
                    else
                    {
                        giftFlag = 6;
                    }
                }
                return giftFlag;
            }
        }
    }
}
