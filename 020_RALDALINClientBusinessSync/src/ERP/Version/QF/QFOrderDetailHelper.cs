using System;

namespace RALDALIN.Client.Business.Sync.ERP.Version.QF
{
    /// <summary>
    /// Holds one order line's figures in both the small unit (qty, Price) and the large unit (MQty,
    /// MPrice), linked by unitRate.
    /// </summary>
    public class  QFOrderDetailHelper
    { 
        /// <summary>
        ///小单位 数量
        /// </summary>
        public decimal  qty { get; set; }
        /// <summary>
        /// 大单位数量
        /// </summary>  
        public decimal  MQty { get; set; }

        /// <summary>
        /// 增值税
        /// </summary>    
        public decimal tax { get; set; }

        /// <summary>
        /// 小单位 价格
        /// </summary>       
        public decimal  Price { get; set; }
        /// <summary>
        /// 大单位ID
        /// </summary>      
        public string unitId { get; set; }
        /// <summary>
        /// 大单位转化率
        /// </summary>      
        public decimal unitRate { get; set; }


        /// <summary>
        /// 大单位价格
        /// </summary>     
        public decimal  MPrice { get; set; }

        /// <summary>
        /// 小单位价格*小单位数量 金额
        /// </summary>       
        public decimal  Money { get; set; }

        /// <summary>
        ///  大单位价格*大单位数量 金额
        /// </summary>       
        public decimal MMoney { get; set; }
        /// <summary>
        ///小单位折后总价  Price * qty * disCount 
        /// </summary>       
        public decimal  disMoney { get; set; }
        /// <summary>
        /// 大单位折后总价 MPrice * Mqty * disCount
        /// </summary>       
        public decimal MdisMoney { get; set; }
        /// <summary>
        /// 折扣比例-10 - 100
        /// </summary>       
        public decimal  disCount { get; set; }
        /// <summary>
        /// 折扣金额=disMoney - Money(disMoney 与 Money > 0,disMoney < Money)
        /// </summary>       
        public decimal  disAmount { get; set; }
        /// <summary>
        /// //0:折后 小单位价格 disMoney / qty
        /// </summary>       
        public decimal  disPrice { get; set; }
        /// <summary>
        /// //1:折后 大单位价格 MdisMoney / Mqty
        /// </summary>       
        public decimal MdisPrice { get; set; }

        /// <summary>
        /// 折后含税总价 
        /// </summary>     
        public decimal TaxMoney{ get; set; }
        /// <summary>
        /// 折后含税单价  
        /// </summary>     
        public decimal TaxedPrice { get; set; }

        /// <summary>
        /// 折后含税单价  (小转大) 
        /// </summary>     
        public decimal MTaxedPrice { get; set; }

        /// <summary>
        /// (TaxedPrice*qty)
        /// </summary>       
        public decimal  TaxedMoney{ get; set; }
        /// <summary>
        /// 零售价  产品档案的零售价
        /// </summary>      
        public decimal  RetailPrice{ get; set; }
        /// <summary>
        /// Barcode of the matched unit.
        /// </summary>
        public string UBarCode{ get; set; }
        public string comment{ get; set; }
        /// <summary>
        /// 是否匹配上辅助单位
        /// </summary>       
        public bool MatchedUnit { get; set; }
        /// <summary>
        /// Status flag carried with the line; its values are set elsewhere.
        /// </summary>
        public int nPstatus{ get; set; }
    }
}
