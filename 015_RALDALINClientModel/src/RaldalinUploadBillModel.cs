using Newtonsoft.Json;
using RALDALIN.Client.Model.Common;
using RALDALIN.Client.Model.QueryResult;
using System;
using System.Collections.Generic;
using System.Linq;

namespace RALDALIN.Client.Model
{
    /// <summary>
    /// 前端订单同步上传模型
    /// </summary>
    public class RaldalinUploadBillModel
    {
        /// <summary>
        /// Local record key of the upload row. ErpOrderId, OrderNo and ThirdOrderNo are separate
        /// identifiers and are not derived from it.
        /// </summary>
        public int Id { set; get; }

        /// <summary>
        /// 关联s_shop表ID
        /// </summary>
        public int ShopId { set; get; }

        /// <summary>
        /// 二开过来的销售单ID
        /// </summary>
        public string ErpOrderId { set; get; }

        /// <summary>
        /// 订单单号
        /// </summary>
        public string OrderNo { set; get; }

        /// <summary>
        /// 外部单号
        /// </summary>
        public string ThirdOrderNo { set; get; }

        /// <summary>
        /// 经销客户ID
        /// </summary>
        public string UserCode { set; get; }

        /// <summary>
        /// 客户名称
        /// </summary>
        public string UserName { set; get; }

        /// <summary>
        /// 0:未同步，1：已同步；2：同步异常
        /// </summary>
        public int IsSync { set; get; }

        /// <summary>
        /// 同步次数
        /// </summary>
        public int SyncCount { set; get; }

        /// <summary>
        /// -1：作废，2：默认详单
        /// </summary>
        public int BillType { set; get; }

        /// <summary>
        /// 商品详单
        /// </summary>
        public List<RaldalinUploadBillDetail> BillDetail { set; get; }

        /// <summary>
        /// 订单创建时间
        /// </summary>
        public DateTime BillCreateTime { set; get; }

        /// <summary>
        /// 客户erp系统的单据修改时间
        /// </summary>
        public DateTime UpdateTime { set; get; }

        /// <summary>
        /// 本地数据创建时间
        /// </summary>
        public DateTime CreateTime { set; get; }

        /// <summary>
        /// 请求参数
        /// </summary>
        public string ReqParam { set; get; }

        /// <summary>
        /// 软件返回结果
        /// </summary>
        public string Message { set; get; }
        /// <summary>
        /// 返回订单ID
        /// </summary>
        public string Result { set; get; }

        /// <summary>
        /// Address fields start as "-" so an upload never carries an empty address part.
        /// </summary>
        private string _province = "-";
        /// <summary>
        /// 省份
        /// </summary>
        public string Province
        {
            // Returns "-" until a non-blank value has been assigned.
            get => _province;
            // Null, empty or whitespace assignments are ignored, so a blank ERP column keeps the
            // previous value instead of clearing it. Once set, a field can only be replaced by
            // another non-blank value.
            set
            {
                if (!string.IsNullOrWhiteSpace(value))
                    _province = value;
            }
        }

        /// <summary>
        /// Same rule as Province: defaults to "-" and ignores blank assignments.
        /// </summary>
        private string _city = "-";
        /// <summary>
        /// 城市
        /// </summary>
        public string City
        {
            get => _city;
            set
            {
                if (!string.IsNullOrWhiteSpace(value))
                    _city = value;
            }
        }

        /// <summary>
        /// Same rule as Province: defaults to "-" and ignores blank assignments.
        /// </summary>
        private string _district = "-";
        /// <summary>
        /// 地区
        /// </summary>
        public string District
        {
            get => _district;
            set
            {
                if (!string.IsNullOrWhiteSpace(value))
                    _district = value;
            }
        }

        /// <summary>
        /// Same rule as Province: defaults to "-" and ignores blank assignments.
        /// </summary>
        private string _detailAddress = "-";
        /// <summary>
        /// 详细地址
        /// </summary>
        public string DetailAddress
        {
            get => _detailAddress;
            set
            {
                if (!string.IsNullOrWhiteSpace(value))
                    _detailAddress = value;
            }
        }

        /// <summary>
        /// Null means "not set yet". An explicit value always wins over the sum of the lines.
        /// </summary>
        private decimal? _saleTotal;
        /// <summary>
        /// 销售合计
        /// </summary>
        public decimal SaleTotal
        {
            // Setting any value, including 0, stops the total from being derived from BillDetail.
            set => _saleTotal = value;
            // The derived sum is cached on first read. Lines added to BillDetail afterwards are
            // not picked up unless SaleTotal is reset. For lines with SalePrice 10.5 and 4.5, the
            // first read gives 15.0.
            get
            {
                // With BillDetail null the sum stays null, the getter returns 0, and the next read
                // tries again. An empty list caches 0.
                if (!_saleTotal.HasValue)
                    _saleTotal = BillDetail?.Sum(i => i.SalePrice);
                return _saleTotal ?? 0;
            }
        }

        /// <summary>
        /// Same lazy rule as SaleTotal, summed over DiscountPrice.
        /// </summary>
        private decimal? _discountTotal;

        /// <summary>
        /// 折扣合计
        /// </summary>
        public decimal DiscountTotal
        {
            // Any explicit assignment, including 0, overrides the derived sum.
            set => _discountTotal = value;
            // Cached on first read. For lines with DiscountPrice 9 and 4, it returns 13 until
            // reset.
            get
            {
                // A null BillDetail returns 0 without caching, so a later read can still compute
                // the sum.
                if (!_discountTotal.HasValue)
                    _discountTotal = BillDetail?.Sum(i => i.DiscountPrice);
                return _discountTotal ?? 0;
            }
        }

        /// <summary>
        /// 座机号码
        /// </summary>
        public string Tel { set; get; }

        /// <summary>
        /// 手机号码
        /// </summary>
        public string Mobile { set; get; }
    }

    /// <summary>
    /// One line of an upload bill. Only SalePrice and DiscountPrice feed the parent's totals. qty
    /// is kept as text, not as a number.
    /// </summary>
    public class RaldalinUploadBillDetail
    {
        /// <summary>
        /// 订单ID
        /// </summary>
        public string ErpOrderId { set; get; }

        /// <summary>
        /// 企业商品编码
        /// </summary>
        public string skuNo { set; get; }

        /// <summary>
        /// 企业商品名称
        /// </summary>
        public string skuName { set; get; }

        /// <summary>
        /// 数量
        /// </summary>
        public string qty { set; get; }

        /// <summary>
        /// 单位名称
        /// </summary>
        public string unit { set; get; }

        /// <summary>
        /// 折后总价
        /// </summary>
        public decimal DiscountPrice { set; get; }

        /// <summary>
        /// 销售总价
        /// </summary>
        public decimal SalePrice { set; get; }
    }

    public class RaldalinUpOrderBillConfig
    {
        /// <summary>
        /// Record key of this configuration row.
        /// </summary>
        public int ID { get; set; }
        /// <summary>
        /// 门店Id
        /// </summary>
        public int shopID { get; set; }
        /// <summary>
        /// 单据类型
        /// </summary>
        public int OrderType { get; set; }
        /// <summary>
        /// 平台订单类型
        /// </summary>
        public string OrderCode { get; set; }
        /// <summary>
        /// 平台订单名称
        /// </summary>
        public string OrderName { get; set; }
        /// <summary>
        /// 平台订单状态
        /// </summary>
        public string OrderStatus { get; set; } = "2";
        /// <summary>
        /// 开单时间
        /// </summary>
        public string BeginTime { get; set; }
        /// <summary>
        /// 是否上传
        /// </summary>
        public bool OrderUsing { get; set; }
        /// <summary>
        /// 指定订单
        /// </summary>
        public List<object> OrderStatusRadioGroup { get; set; }
        /// <summary>
        /// 次单据类型
        /// </summary>
        public List<object> BackBillType { get; set; }= new List<object>();
        /// <summary>
        /// 备注
        /// </summary>
        public string Condition { get; set; }
        /// <summary>
        /// 创建时间
        /// </summary>
        public DateTime CreateTime { set; get; }

        /// <summary>
        /// Group key used to bucket configurations. Its values are not defined here.
        /// </summary>
        public string Group { get; set; }
        /// <summary>
        /// 采购单入库
        /// </summary>
        public bool IsCpBackInStock { get; set; }
        /// <summary>
        /// 次单据类型
        /// </summary>
        public bool IsBackBillType { get; set; }
        /// <summary>
        /// 代收款
        /// </summary>
        public bool IsCollectionMoney { get; set; }
        /// <summary>
        /// 物流单号
        /// </summary>
        public bool IsBackLogisticsNo { get; set; }
        /// <summary>
        /// Wms自定义字段
        /// </summary>
        public bool IsWMSCustomFields { get; set; }
        /// <summary>
        /// Wms自定义字段2
        /// </summary>
        public bool IsWMSCustomFields2 { get; set; }
        /// <summary>
        /// 金蝶K3单据明细自定义
        /// </summary>
        public bool IsErpBodyCustomFields { get; set; }
        /// <summary>
        /// 商品批号
        /// </summary>
        public bool IsGoodsBatch { get; set; }
        /// <summary>
        /// 显示异步单号
        /// </summary>
        public bool ShowSyncWaveOrder { get; set; }
        /// <summary>
        /// 回传设置
        /// </summary>
        public UpOrderSetup CallBackSetting { get; set; }
        /// <summary>
        /// 金蝶K3写入自定义字段
        /// </summary>
        public bool IsCustomFieldsWrite { get; set; }
        /// <summary>
        /// 金蝶K3写入数量自定义字段
        /// </summary>
        public bool IsQtyCustomFieldsWrite { get; set; }
        /// <summary>
        /// 用数量列
        /// </summary>
        public bool IsUploadQtySet { get; set; }
        /// <summary>
        /// 部分业务订单按仓库区分
        /// </summary>
        public bool ShowBtypeMatchWarehouse { get; set; }
    }

    /// <summary>
    /// Callback and writeback values. Several string members pair with a boolean switch of the same
    /// name in RaldalinUpOrderBillConfig.
    /// </summary>
    public class UpOrderSetup
    {
        /// <summary>
        /// 采购单入库
        /// </summary>
        public string CpBackInStock { get; set; }
        /// <summary>
        /// 后端订单是否转草稿
        /// </summary>
        public int BackIsDraft { get; set; }
        /// <summary>
        /// 上传数量设置
        /// </summary>
        public int UploadQtySet { get; set; }
        /// <summary>
        ///  明细商品数据不匹配时上传为草稿单
        /// </summary>
        public bool PrdouctDiffIsNoDraft { get; set; }

        /// <summary>
        /// 次单据类型
        /// </summary>
        public string BackBillType { get; set; }

        /// <summary>
        /// 商品批号设置类型
        /// </summary>
        public string BillGoodsBatchType { get; set; }

        /// <summary>
        /// 部分业务订单按仓库区分开启
        /// </summary>
        public bool IsBtypeMatchWarehouse { get; set; }
        /// <summary>
        /// 回传标识
        /// </summary>
        public string CallBackMark { get; set; }
        /// <summary>
        /// 移动方式
        /// </summary>
        public string MoveMode { get; set; }
        /// <summary>
        /// 代收款
        /// </summary>
        public string CollectionMoney { get; set; }
        /// <summary>
        /// 联系人
        /// </summary>
        public string ContactsName { get; set; }
        /// <summary>
        /// 联系手机
        /// </summary>
        public string ContactsMobile { get; set; }
        /// <summary>
        /// 联系地址
        /// </summary>
        public string ContactsAdd { get; set; }
        /// <summary>
        /// 物流单号
        /// </summary>
        public string LogisticsNo { get; set; }
        /// <summary>
        /// Wms自定义请求字段
        /// </summary>
        public Dictionary<string, string> WMSCustomFields { get; set; }
        /// <summary>
        /// 金蝶K3自定义写入数量字段
        /// </summary>
        public string ErpBoyCustomFieldQty { get; set; }
        /// <summary>
        /// 金蝶K3写入自定义字段
        /// </summary>
        public string ErpBoyCustomFieldNumber { get; set; }
        /// <summary>
        /// 回传异步单号
        /// </summary>
        public bool IsSyncWaveOrder { get; set; }
        /// <summary>
        /// 单号返回设置
        /// </summary>
        public Dictionary<string, string> BillCode { get; set; }
        /// <summary>
        /// 备注映射
        /// </summary>
        public Dictionary<string, string> BillRemark { get; set; }
        /// <summary>
        /// 客户名称映射
        /// </summary>
        public Dictionary<string, string> BillCustomer { get; set; }
        /// <summary>
        /// WMS状态同步
        /// </summary>
        public string WmsStatus { get; set; }

        /// <summary>
        /// 拣货员
        /// </summary>
        public string Picking { get; set; }
        /// <summary>
        /// 审核员
        /// </summary>
        public string Reviewer { get; set; }
        /// <summary>
        /// 物流公司
        /// </summary>
        public string Driver { get; set; }
        /// <summary>
        /// 出货人
        /// </summary>
        public string DeliverMan { get; set; }
        /// <summary>
        /// Names of the custom fields that receive the inbound and outbound quantities.
        /// </summary>
        public string InQtyCustomField { get; set; }
        public string OutQtyCustomField { get; set; }
    }
}
