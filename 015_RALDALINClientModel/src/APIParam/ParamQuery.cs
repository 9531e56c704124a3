using System.Collections.Generic;

namespace RALDALIN.Client.Model.APIParam
{
    /// <summary>
    /// 查询配置信息
    /// </summary>
    public class ParamConfig
    {
        /// <summary>
        /// 商城店铺ID
        /// </summary>
        ///<value>不能缺少</value>
        public int shopId { get; set; }
        /// <summary>
        /// 仓库编号（门店仓编码），本字段必须存在最少一条，上传门店单据时根据该字段自动选取门店，如果匹配不到会报错，匹配不到店铺
        /// </summary>
        public string storageNo { get; set; }

        /// <summary>
        /// 员工编号
        /// </summary>
        public string empNo { get; set; }

        /// <summary>
        /// 客户编号
        /// </summary>
        public string userNo { get; set; }

        /// <summary>
        /// 客户ID
        /// </summary>
        public string userID { get; set; }

        /// <summary>
        /// 客户名
        /// </summary>
        public string userName { get; set; }

        ///// <summary>
        ///// ERP单号，没有则不传
        ///// </summary>
        ///// <value>选传</value>
        public string erpBillKtypeId { get; set; }

        /// <summary>
        /// WMS出库单取
        /// </summary>
        public string OwnerName { get; set; }
    }

    /// <summary>
    /// 盘点单
    /// </summary>
    public class ParamInventoryBill
    {
        /// <summary>
        /// WMS单号（新增时不传，关闭时回传新增时返回的单号，作为更新时使用）
        /// </summary>
        public string WMSBillNo { get; set; }
        /// <summary>
        /// 营运机构名称（新增时必传）
        /// </summary>
        public string OwnerName { get; set; }
        /// <summary>
        /// 业务单据编码（必传，回传由ERP生成的单据编码，用于通知ERP对本单或生成销售订单）
        /// </summary>
        public string ERPBillNo { get; set; }
        /// <summary>
        /// 弃用
        /// </summary>    
        public string storageNo { get; set; }
        /// <summary>
        /// 弃用
        /// </summary>    
        public string storageName { get; set; }
        /// <summary>
        /// 弃用
        /// </summary>    
        public string isDraft { get; set; }
        /// <summary>
        /// 单据日期 yyyy-MM-dd HH:mm:ss（新增时必传）
        /// </summary>    
        public string billDate { get; set; }
        /// <summary>
        /// 结束日期 yyyy-MM-dd HH:mm:ss（关闭时必传）
        /// </summary>    
        public string endDate { get; set; }
        /// <summary>
        /// 经办人编号（员工编号）（新增时必传）
        /// </summary>    
        public string empNo { get; set; }

        /// <summary>
        /// 经办人名称（新增时必传）
        /// </summary>    
        public string empName { get; set; }
        /// <summary>
        /// 备注
        /// </summary>    
        public string remark { get; set; }

        /// <summary>
        /// 单据明细(关闭时需必传单据明细列表 计数之前传新增时传的所有明细，数量在原有基础上增加)
        /// </summary>    
        public List<ParamInventoryBillDetail> detail { get; set; }
    }
    /// <summary>
    /// 盘点单详细
    /// </summary>
    public class ParamInventoryBillDetail
    {
        /// <summary>
        /// 库存ID，ERPSKU编码(ERPSKU和skuId两字段至少提供一个)
        /// </summary>    
        public string skuId { get; set; }
        /// <summary>
        /// 货号(skuId和skuNo两字段至少提供一个)
        /// </summary>    
        public string skuNo { get; set; }

        /// <summary>
        /// 品名
        /// </summary>    
        public string skuName { get; set; }
        /// <summary>
        /// 数量
        /// </summary>    
        public string qty { get; set; }
        /// <summary>
        /// 基本单位名称
        /// </summary>    
        public string unit { get; set; }

        ///// <summary>
        ///// 基本计量单位，ERPUnitMeasureUnitNumber(单位和计量单位两字段至少提供一个)   
        ///// </summary>    
        public int unitId { get; set; }
        /// <summary>
        /// 库存数量
        /// </summary>    
        public string bookQty { get; set; }
        /// <summary>
        /// 弃用
        /// </summary>    
        public string diffQty { get; set; }

        /// <summary>
        /// 销售单位数量(没有填Null)
        /// </summary>    
        public string mqty { get; set; }
        /// <summary>
        /// 销售单位名称(没有填Null)
        /// </summary>    
        public string munit { get; set; }
        /// <summary>
        ///销售计量单位，ERPSkuMeasureUnitNumber(没有填0)
        /// </summary>    
        public int munitId { get; set; }
        /// <summary>
        /// 库存数
        /// </summary>    
        public string mBookQty { get; set; }
        /// <summary>
        /// 弃用
        /// </summary>    
        public string mDiffQty { get; set; }
        /// <summary>
        /// 销售单位数量与基本单位的换算关系(没有填Null)
        /// </summary>    
        public string mrate { get; set; }

        /// <summary>
        /// 颜色ID，ERPAssistantNumber(没有填0)    
        /// </summary>    
        public int ErpColorId { get; set; }
        /// <summary>
        /// 尺码ID，ERPAssistantNumber(没有填0)    
        /// </summary>    
        public int ErpSizeId { get; set; }
        /// <summary>
        /// 保税仓批号 
        /// </summary>    
        public string batchNumber { get; set; }
        /// <summary>
        /// 保税仓失效日期格式 yyyy-MM-dd HH:mm:ss 
        /// </summary>    
        public string validityDate { get; set; }
        /// <summary>
        /// 保税仓生产日期格式 yyyy-MM-dd HH:mm:ss 
        /// </summary>    
        public string manufactureDate { get; set; }
        /// <summary>
        /// 保税仓原批次号(无可为空) 
        /// </summary>    
        public List<string> bookSerialNo { get; set; }
        /// <summary>
        /// 保税仓现批次号(无可为空) 
        /// </summary>    
        public List<string> serialNo { get; set; }


        /// <summary>
        /// 弃用
        /// </summary>    
        public string storageNo { get; set; }
        /// <summary>
        /// 弃用
        /// </summary>    
        public string storageName { get; set; } 
        /// <summary>
        /// 备注 没有填Null
        /// </summary>    
        public string remark { get; set; }
    }
}
