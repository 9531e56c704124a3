using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model.Enum;
using System.Collections.Generic;

namespace RALDALIN.Client.Model.APIParam
{
    /// <summary>
    /// Bill callback exchanged between the WMS, the ERP and the online store. Both config objects
    /// are created up front, so they are never null after construction.
    /// </summary>
    public class ParamCallBack
    {
        /// <summary>
        /// 扩展信息
        /// </summary>
        public RaldalinConfig RaldalinConfig { get; set; } = new RaldalinConfig();
        /// <summary>
        /// ERP信息
        /// </summary>
        public RaldalinConfigErp raldalinConfigErp { get; set; } = new RaldalinConfigErp();
        /// <summary>
        /// WMS编号
        /// </summary>
        public string WMSBillNo { get; set; }
        /// <summary>
        /// ERP编号
        /// </summary>
        public string ERPBillNo { get; set; }
        /// <summary>
        /// TMS编号
        /// </summary>
        public string TMSBillNo { get; set; }
        /// <summary>
        /// TMS快递方编号
        /// </summary>
        public string TMSBillCode { get; set; }
        /// <summary>
        /// TMS快递公司名称
        /// </summary>
        public string TMSBillCompany { get; set; }
        /// <summary>
        /// 仓库编号（WMS给EC仓库编号，EC查询仓库编号）
        /// </summary>
        public string storageNo { get; set; }
        /// <summary>
        /// 仓库名称（非必填）
        /// </summary>
        public string storageName { get; set; }
        /// <summary>
        /// 类型编码
        /// </summary>
        public string orderTypeCode { get; set; }
        /// <summary>
        /// 是否单据暂存
        /// </summary>
        public string isDraft { get; set; }
        /// <summary>
        /// ERP类型
        /// </summary> 
        public EnumErpType ErpType { get; set; }    
        /// <summary>
        /// 司机姓名
        /// </summary>
        public string driver { get; set; }
        /// <summary>
        /// 司机电话
        /// </summary>
        public string driverPhone { get; set; }
        /// <summary>
        /// 车牌号
        /// </summary>
        public string driverNumber { get; set; }
        /// <summary>
        /// 发货日期
        /// </summary>
        public string billDate { get; set; }
        /// <summary>
        /// 单据备注
        /// </summary>
        public string remark { get; set; }
        /// <summary>
        /// 明细
        /// </summary>
        public List<ParamCallBackDetail> detail { get; set; }
        /// <summary>
        /// 是否更新商品信息
        /// </summary>
        public bool IsUpdateProuct { get; set; }
        /// <summary>
        /// 单据处理结果
        /// 已WMS自己确定为准，忽略ERP回调
        /// </summary>
        public string Message { get; set; } = "";
    }

    /// <summary>
    /// One bill line. Discount, discounted and taxed amounts fill themselves in from the base price
    /// when they are left at zero.
    /// </summary>
    public class ParamCallBackDetail
    { 
        /// <summary>
        /// 外码
        /// </summary>
        public string erpdetailId { get; set; } = "0";
        /// <summary>
        /// 商品ID
        /// </summary>

        public string skuId { get; set; }
        /// <summary>
        /// 商品编号
        /// </summary>
        public string skuNo { get; set; }
        /// <summary>
        /// 商品名称
        /// </summary>
        public string skuName{get;set;}
        /// <summary>
        /// 主数量
        /// </summary>
        public string qty{get;set; }
        /// <summary>
        /// 主单位
        /// </summary>
        public string unit { get; set; } 
        /// <summary>
        /// 主单位ID
        /// </summary>
        public int unitId { get; set; } 
        /// <summary>
        /// 子数量
        /// </summary>
        public string assQty { get; set; }
        /// <summary>
        /// 子单位
        /// </summary>
        public string assUnit { get; set; }
        /// <summary>
        /// 子单位ID
        /// </summary>

        public int assUnitId { get; set; } 
        /// <summary>
        /// 主单位和子单位的换算关系（子单位=主单位*单位换算）
        /// </summary>
        public string unitRate { get; set; }



        /// <summary>
        /// 折扣
        /// </summary>
        private string _discount;
        /// <summary>
        /// Reading this property normalises the value and writes it back into the field. An empty
        /// or zero value becomes "1", meaning no discount. A value above 1 is taken as a
        /// percentage, so "85" becomes "0.85".
        /// </summary>
        public string discount
        {
            get
            {
                if (_discount.IsNullOrEmpty() || _discount.ToDecimalIfNull(0) == 0)
                    _discount = "1";
                if (_discount.ToDecimalIfNull(1) > 1)
                    _discount = (_discount.ToDecimalIfNull(1) / 100).ToString();
                return _discount;
            }
            set => _discount = value;
        }

        /// <summary>
        /// 折后单价
        /// </summary>
        private string _disPrice;
        /// <summary>
        /// Falls back to price only when no discounted price was set and the stored discount field
        /// reads as 1. That field is the raw one, so this check does not depend on the discount
        /// getter having run first.
        /// </summary>
        public string disPrice
        {
            get
            {
                if (_disPrice.ToDecimalIfNull(0) == 0 && _discount.ToDecimalIfNull(1) == 1)
                    _disPrice = price;
                return _disPrice;
            }
            set => _disPrice = value;
        }
        /// <summary>
        /// 折后副计量单价
        /// </summary>
        private string _mDisPrice;
        /// <summary>
        /// Same fallback as disPrice, but for the secondary unit, copying assPrice.
        /// </summary>
        public string mDisPrice
        {
            get
            {
                if (_mDisPrice.ToDecimalIfNull(0) == 0 && _discount.ToDecimalIfNull(1) == 1)
                    _mDisPrice = assPrice;
                return _mDisPrice;
            }
            set => _mDisPrice = value;
        }

        /// <summary>
        /// 折后金额
        /// </summary>
        private string _disMoney;
        /// <summary>
        /// With no discount and no amount set, the line total is used as the discounted amount.
        /// </summary>
        public string disMoney
        {
            get
            {
                if (_disMoney.ToDecimalIfNull(0) == 0 && _discount.ToDecimalIfNull(1) == 1)
                    _disMoney = total;
                return _disMoney;
            }
            set => _disMoney = value; 
        }

        /// <summary>
        /// 税率
        /// </summary>
        private string _tax;
        /// <summary>
        /// Reading this property normalises the value and writes it back into the field. An empty
        /// value becomes "0", and a value below 1 is scaled up to a percentage, so "0.13" becomes
        /// "13". A rate already given as 13 stays 13.
        /// </summary>
        public string tax
        {
            get
            {
                if (_tax.IsNullOrEmpty())
                    _tax = "0";
                if (_tax.ToDecimalIfNull(0) < 1)
                    _tax = (_tax.ToDecimalIfNull(0) * 100).ToString();
                return _tax;
            }
            set => _tax = value; 
        }

        /// <summary>
        /// 含税单价
        /// </summary>
        private string _taxedPrice;
        /// <summary>
        /// Used as the taxed price only when the tax rate reads as zero, in which case it equals
        /// the discounted price.
        /// </summary>
        public string taxedPrice
        {
            get
            {
                if (_taxedPrice.ToDecimalIfNull(0) == 0 && _tax.ToDecimalIfNull(0) == 0)
                    _taxedPrice = disPrice;
                return _taxedPrice;
            }
            set => _taxedPrice = value;
        }
        /// <summary>
        /// 含税副计量单价
        /// </summary>
        private string _mTaxedPrice;
        /// <summary>
        /// Secondary-unit counterpart of taxedPrice, falling back to mDisPrice.
        /// </summary>
        public string mTaxedPrice
        {
            get
            {
                if (_mTaxedPrice.ToDecimalIfNull(0) == 0 && _tax.ToDecimalIfNull(0) == 0)
                    _mTaxedPrice = mDisPrice;
                return _mTaxedPrice;
            }
            set => _mTaxedPrice = value;
        }

        /// <summary>
        /// 含税金额
        /// </summary>
        private string _taxedMoney;
        /// <summary>
        /// With a zero tax rate and no amount set, the taxed amount equals disMoney, which may
        /// itself have fallen back to total.
        /// </summary>
        public string taxedMoney
        {
            get
            {
                if (_taxedMoney.ToDecimalIfNull(0) == 0 && _tax.ToDecimalIfNull(0) == 0)
                    _taxedMoney = disMoney;
                return _taxedMoney;
            }
            set => _taxedMoney = value;
        }

        /// <summary>
        /// 仓库编号
        /// </summary>
        public string storageNo { get; set; }
        /// <summary>
        /// 仓库名称
        /// </summary>
        public string storageName { get; set; }

        /// <summary>
        /// 单价
        /// </summary>
        public string price { get; set; } = "0";
        /// <summary>
        /// 副计量价格
        /// </summary>
        public string assPrice { get; set; } = "0";
        /// <summary>
        /// 价格
        /// </summary>
        public string total { get; set; }

        /// <summary>
        /// 类型
        /// </summary>
        public string goodsStatus { get; set; }

        /// <summary>
        /// 增值税
        /// </summary>
        public string taxMoney { get; set; } = "0";

        /// <summary>
        /// 备注
        /// </summary>
        public string remark { get; set; }

        /// <summary>
        /// 序列号
        /// </summary>
        public List<string> serialNo { get; set; }

        /// <summary>
        /// 批号
        /// </summary>
        public string batchNumber { get; set; } = "";

        /// <summary>
        /// 保质期
        /// </summary>
        public string validityDate { get; set; } = "";

        /// <summary>
        /// 生产日期
        /// </summary>
        public string manufactureDate { get; set; } = "";

        /// <summary>
        /// 颜色类型ID（ERP）
        /// </summary>
        public int ErpColorId { get; set; }
        /// <summary>
        /// 序列类型ID（ERP）
        /// </summary>
        public int ErpSizeId { get; set; }

    }

    /// <summary>
    /// Groups lines under one SKU. Detail carries loss and overflow lines, and Detail1 carries
    /// stocktake lines.
    /// </summary>
    public class ParamCallBackDetailGouyp
    {
        /// <summary>
        /// 外码
        /// </summary>
        public string erpdetailId { get; set; }
        /// <summary>
        /// 商品编号
        /// </summary>
        public string skuNo { get; set; }
        /// <summary>
        /// 商品ID
        /// </summary>
        public string skuId { get; set; }
        /// <summary>
        /// 商品名称
        /// </summary>
        public string skuName { get; set; }
        /// <summary>
        /// 副计量单位
        /// </summary>
        public string assUnit { get; set; }
        /// <summary>
        /// 商品价格
        /// </summary> 
        public string price { get; set; }
        /// <summary>
        /// 折扣
        /// </summary>
        public string discount { get; set; }
        /// <summary>
        /// 税率
        /// </summary>
        public string tax { get; set; }
        /// <summary>
        /// 颜色类型ID（ERP）
        /// </summary>
        public int ErpColorId { get; set; }
        /// <summary>
        /// 报损/报溢单详细
        /// </summary>
        public List<ParamCallBackDetail> Detail { get; set; }
        /// <summary>
        /// 盘点单详细
        /// </summary>
        public List<ParamInventoryBillDetail> Detail1 { get; set; }


    }

    /// <summary>
    /// 消息通知
    /// </summary>
    public class ParamUpIsUpdate : ParamUpBillBase
    {
        /// <summary>
        /// 外部单号
        /// </summary>
        public string thirdOrderNo { get; set; }

        /// <summary>
        /// 单据类型
        /// </summary>
        public string orderTypeCode { get; set; }

        /// <summary>
        /// 版本Id
        /// </summary>
        public string dataVersion { get; set; }
    }

    public class ParamUpBillBase
    {
        /// <summary>
        /// 订单编号
        /// </summary>
        public string erpBillNo { get; set; }

        /// <summary>
        /// 订单ID
        /// </summary>
        public string erpOrderId { get; set; }
    }

    /// <summary>
    /// Query for bills by status with paging. Status defaults to an empty array rather than null.
    /// </summary>
    public class ParamUpBill : ParamUpBillBase
    {
        public int[] Status { get; set; } = new int[0];

        public int pageIndex { get; set; } = 1;

        private int _pageSize;

        /// <summary>
        /// Reads are capped at 50, while the stored value keeps whatever was set. Setting 200
        /// stores 200 but reads back as 50. A value left unset reads as 0.
        /// </summary>
        public int pageSize
        {
            get
            {
                if (_pageSize > 50)
                    return 50;
                else
                    return _pageSize;
            }
            set
            {
                _pageSize = value;
            }
        }
    }
}
