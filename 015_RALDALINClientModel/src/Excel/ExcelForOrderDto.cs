using RALDALIN.Client.Infrastructure.Excel;
using System.Collections.Generic;

namespace RALDALIN.Client.Model.Excel
{
    //订单Excel模型
    public class ExcelForOrderDto
    {
        /// <summary>
        /// 待审核时可以优先分仓的分支机构编号
        /// </summary>
        [ImportExcel(0)]
        public string AssignId { set; get; }
        /// <summary>
        /// 商家ID
        /// </summary>
        [ImportExcel(1)]
        public string SupplierId { set; get; }
        /// <summary>
        ///  是否由第三方代发货
        /// </summary>
        [ImportExcel(2)]
        public string IsSupplierIdDeliver { set; get; }
        /// <summary>
        /// ERP订单
        /// </summary>
        public string ErpOrderNo { get; set; }
        /// <summary>
        ///  订单编号
        /// </summary>
        [ImportExcel(3)]
        public string orderID { get; set; }

        /// <summary>
        ///  订单来源(TaoBao/JD)
        /// </summary>
        [ImportExcel(4)]
        public string source { get; set; }

        /// <summary>
        ///  卖家ID
        /// </summary>
        [ImportExcel(5)]
        public string userID { get; set; }

        /// <summary>
        ///  卖家类型
        /// </summary>
        [ImportExcel(6)]
        public string userType { get; set; }


        /// <summary>
        ///  卖家编号
        /// </summary>
        [ImportExcel(7)]
        public string userCode { get; set; }


        /// <summary>
        ///  卖家姓名
        /// </summary>
        [ImportExcel(8)]
        public string userName { get; set; }

        /// <summary>
        ///  卖家身份证ID
        /// </summary>
        [ImportExcel(9)]
        public string userIdCard { get; set; }

        /// <summary>
        ///  创建日期
        /// </summary>
        [ImportExcel(10)]
        public string createTime { get; set; }

        /// <summary>
        ///  修改日期
        /// </summary>
        [ImportExcel(11)]
        public string modifyTime { get; set; }

        /// <summary>
        ///  总数量
        /// </summary>
        [ImportExcel(12)]
        public string itemsQty { get; set; }

        /// <summary>
        ///  配送信息(收货人地址姓名)
        /// </summary>
        [ImportExcel(13)]
        public string addName { get; set; }

        /// <summary>
        ///  配送信息(收货人地址省份)
        /// </summary>
        [ImportExcel(14)]
        public string addProvince { get; set; }

        /// <summary>
        ///  配送信息(收货人地址城市)
        /// </summary>
        [ImportExcel(15)]
        public string addCity { get; set; }

        /// <summary>
        ///  配送信息(收货人地址区)
        /// </summary>
        [ImportExcel(16)]
        public string addDistrict { get; set; }

        /// <summary>
        ///  配送信息(收货人地址街道)
        /// </summary>
        [ImportExcel(17)]
        public string addStreet { get; set; }

        /// <summary>
        ///  配送信息(收货人地址地址)
        /// </summary>
        [ImportExcel(18)]
        public string addAddr { get; set; }

        /// <summary>
        ///  配送信息(收货人邮编)
        /// </summary>
        [ImportExcel(19)]
        public string addZip { get; set; }

        /// <summary>
        ///  配送信息(收货人电话座机)
        /// </summary>
        [ImportExcel(20)]
        public string addTel { get; set; }

        /// <summary>
        ///  配送信息(收货人手机)
        /// </summary>
        [ImportExcel(21)]
        public string addMobile { get; set; }

        /// <summary>
        ///  物流费用
        /// </summary>
        [ImportExcel(22)]
        public string dlyFee { get; set; }

        /// <summary>
        ///  商品费用
        /// </summary>
        [ImportExcel(23)]
        public string itemsFee { get; set; }

        /// <summary>
        ///  订单优惠
        /// </summary>
        [ImportExcel(24)]
        public string pmtFee { get; set; }

        /// <summary>
        ///  优惠券优惠
        /// </summary>
        [ImportExcel(25)]
        public string couponFaceValue { get; set; }

        /// <summary>
        ///  订单最终付款金额
        /// </summary>
        [ImportExcel(26)]
        public string finalFee { get; set; }

        /// <summary>
        ///  交易状态
        /// </summary>
        [ImportExcel(27)]
        public string tradeStatus { get; set; }

        /// <summary>
        ///  付款状态
        /// </summary>
        [ImportExcel(28)]
        public string payStatus { get; set; }

        /// <summary>
        ///  留言
        /// </summary>
        [ImportExcel(29)]
        public string buyerMemo { get; set; }

        /// <summary>
        ///  卖家备注
        /// </summary>
        [ImportExcel(30)]
        public string sellerMemo { get; set; }

        /// <summary>
        ///  支付编号
        /// </summary>
        [ImportExcel(31)]
        public string payMent { get; set; }

        /// <summary>
        ///  支付类型
        /// </summary>
        [ImportExcel(32)]
        public string payName { get; set; }

        /// <summary>
        ///  发票抬头
        /// </summary>
        [ImportExcel(33)]
        public string taxcompany { get; set; }

        /// <summary>
        ///  付款日期
        /// </summary>
        [ImportExcel(34)]
        public string payedDateTime { get; set; }

        /// <summary>
        ///  订单派单状态(10可领单|11已领单 |20可接单|21已接单|22发货中|23已发货|24已退货|30已签收|31拒收)
        /// </summary>
        [ImportExcel(35)]
        public string logicStatus { get; set; }

        /// <summary>
        ///  物流公司编号
        /// </summary>
        [ImportExcel(36)]
        public string dlyCorpCode { get; set; }

        /// <summary>
        ///  物流公司名称
        /// </summary>
        [ImportExcel(37)]
        public string dlyCorpName { get; set; }

        /// <summary>
        ///  物流运单号
        /// </summary>
        [ImportExcel(38)]
        public string waybill { get; set; }

        /// <summary>
        ///  订单归属分支机构
        /// </summary>
        [ImportExcel(39)]
        public string salesmanID { get; set; }

        /// <summary>
        ///  订单归属分支机构电话
        /// </summary>
        [ImportExcel(40)]
        public string salesmanMobile { get; set; }

        /// <summary>
        ///  订单归属分支机构名称
        /// </summary>
        [ImportExcel(41)]
        public string salesmanName { get; set; }

        /// <summary>
        ///  订单归属仓库ID
        /// </summary>
        [ImportExcel(42)]
        public string StorageId { set; get; }

        /// <summary>
        ///  订单归属仓库名称
        /// </summary>
        [ImportExcel(43)]
        public string StorageName { set; get; }

        /// <summary>
        ///  物流团队订单编号
        /// </summary>
        [ImportExcel(44)]
        public string ParentOrderId { set; get; }

        /// <summary>
        ///  订单归属业务员ID （内部ID）
        /// </summary>
        [ImportExcel(45)]
        public string ownerID { set; get; }


        /// <summary>
        /// 创建人ID
        /// </summary>
        [ImportExcel(46)]
        public string createrId { set; get; }


        /// <summary>
        /// 创建人名称
        /// </summary>
        [ImportExcel(47)]
        public string createrName { set; get; }

        /// <summary>
        ///  订单明细
        /// </summary>
        public List<ExcelForOrderitem> orderItems { get; set; } = new List<ExcelForOrderitem>();

        /// <summary>
        ///  拆分子订单(只有团队订单才会拆分出子订单关系)
        /// </summary>
        public List<ExcelForOrderchildren> orderChildrens { get; set; } = new List<ExcelForOrderchildren>();
    }

    /// <summary>
    /// 订单商品明细
    /// </summary>
    public class ExcelForOrderitem
    {
        /// <summary>
        /// 订单ID 
        /// </summary>
        [ImportExcel(0)]
        public string orderID { get; set; }
        /// <summary>
        /// 订单明细ID
        /// </summary>
        [ImportExcel(1)]
        public string orderItemID { get; set; }

        /// <summary>
        /// SKUID
        /// </summary>
        [ImportExcel(2)]
        public string skuId { get; set; }

        /// <summary>
        /// SKU所属ID
        /// </summary>
        [ImportExcel(3)]
        public string skuOwnerID { get; set; }

        /// <summary>
        /// SKU所属编号
        /// </summary>
        [ImportExcel(4)]
        public string skuOwnerCode { get; set; }


        /// <summary>
        /// SKU所属类型
        /// </summary>
        [ImportExcel(5)]
        public string skuOwnerType { get; set; }


        /// <summary>
        /// SKU编号
        /// </summary>
        [ImportExcel(6)]
        public string skuNo { get; set; }


        /// <summary>
        /// SKU名称（规格属性）
        /// </summary>
        [ImportExcel(7)]
        public string skuName { get; set; }

        /// <summary>
        /// SKU单位
        /// </summary>
        [ImportExcel(8)]
        public string skuUnit { get; set; }

        /// <summary>
        /// 商品编号
        /// </summary>
        [ImportExcel(9)]
        public string productID { get; set; }

        /// <summary>
        ///  商品编号
        /// </summary>
        [ImportExcel(10)]
        public string productNo { get; set; }

        /// <summary>
        ///  商品名称
        /// </summary>
        [ImportExcel(11)]
        public string productName { get; set; }

        /// <summary>
        ///  商品类型
        /// </summary>
        [ImportExcel(12)]
        public string productType { get; set; }

        /// <summary>
        /// 附加属性
        /// </summary>
        [ImportExcel(13)]
        public string props { get; set; }

        /// <summary>
        /// 商品成本
        /// </summary>
        [ImportExcel(14)]
        public string cost { get; set; }

        /// <summary>
        /// 优惠
        /// </summary>
        [ImportExcel(15)]
        public string pmtFee { get; set; }


        /// <summary>
        /// 优惠券优惠
        /// </summary>
        [ImportExcel(16)]
        public string couponFaceValue { get; set; }

        /// <summary>
        /// 商品单价
        /// </summary>
        [ImportExcel(17)]
        public string price { get; set; }

        /// <summary>
        /// 商品零售价
        /// </summary>
        [ImportExcel(18)]
        public string mktPrice { get; set; }

        /// <summary>
        ///  购物数量
        /// </summary>
        [ImportExcel(19)]
        public string qty { get; set; }

        /// <summary>
        /// 应付金额
        /// </summary>
        [ImportExcel(20)]
        public string total { get; set; }

        /// <summary>
        /// 基础单位最大单位
        /// </summary>
        [ImportExcel(21)]
        public string maxUnit { get; set; }

        /// <summary>
        ///  基础单位最大单位转换率
        /// </summary>
        [ImportExcel(22)]
        public string maxUnitRate { get; set; }


        /// <summary>
        ///  基础单位
        /// </summary>
        [ImportExcel(23)]
        public string unit { get; set; }


        /// <summary>
        /// 基础单位商品单价
        /// </summary>
        [ImportExcel(24)]
        public string maxPrice { get; set; }

        /// <summary>
        /// 基础单位商品零售价
        /// </summary>
        [ImportExcel(25)]
        public string maxMktPrice { get; set; }

        /// <summary>
        /// 基础单位购物数量
        /// </summary>
        [ImportExcel(26)]
        public string maxQty { get; set; }

        /// <summary>
        /// 订单归属仓库ID
        /// </summary>
        [ImportExcel(27)]
        public string StorageId { get; set; }

        /// <summary>
        ///  买家留言
        /// </summary>
        [ImportExcel(28)]
        public string buyerMemo { get; set; }

        /// <summary>
        /// 成本价
        /// </summary>
        [ImportExcel(29)]
        public string costPrice { get; set; }

        /// <summary>
        /// 订单金额
        /// </summary>
        [ImportExcel(30)]
        public string feeTotal { get; set; }

    }

    /// <summary>
    /// 父系统商品订单ID和各系统子订单ID的对应关系
    /// </summary>
    public class ExcelForOrderchildren
    {
        /// <summary>
        /// 子订单ID
        /// </summary>
        [ImportExcel(0)]
        public string childOrderID { set; get; }
        /// <summary>
        /// 待审核时可以优先分仓的分支机构编号
        /// </summary>
        [ImportExcel(1)]
        public string assignId { set; get; }
        /// <summary>
        /// 商家ID
        /// </summary>
        [ImportExcel(2)]
        public string supplierId { set; get; }
        /// <summary>
        /// 是否由第三方代发货
        /// </summary>
        [ImportExcel(3)]
        public string isSupplierIdDeliver { set; get; }

        /// <summary>
        /// 订单编号
        /// </summary>
        [ImportExcel(4)]
        public string orderID { set; get; }

        /// <summary>
        /// 订单来源(TaoBao/Mail/Fax/area-JD-Tmall-QP-QY-ZhiXiaoSysJinDie/JinDieShangMao/-Other)
        /// </summary>
        [ImportExcel(5)]
        public string source { get; set; }

        /// <summary>
        /// 卖家ID
        /// </summary>
        [ImportExcel(6)]
        public string userID { get; set; }

        /// <summary>
        /// 卖家类型
        /// </summary>
        [ImportExcel(7)]
        public string userType { set; get; }

        /// <summary>
        /// 卖家编号
        /// </summary>
        [ImportExcel(8)]
        public string userCode { get; set; }


        /// <summary>
        /// 卖家姓名
        /// </summary>
        [ImportExcel(9)]
        public string userName { set; get; }

        /// <summary>
        /// 卖家身份证ID
        /// </summary>
        [ImportExcel(10)]
        public string userIdCard { get; set; }

        /// <summary>
        /// 创建日期
        /// </summary>
        [ImportExcel(11)]
        public string createTime { set; get; }


        /// <summary>
        /// 修改日期
        /// </summary>
        [ImportExcel(12)]
        public string modifyTime { get; set; }


        /// <summary>
        /// 总数量
        /// </summary>
        [ImportExcel(13)]
        public string itemsQty { get; set; }

        /// <summary>
        /// 配送信息(收货人地址姓名)
        /// </summary>
        [ImportExcel(14)]
        public string addName { set; get; }

        /// <summary>
        /// 配送信息(收货人地址省份)
        /// </summary>
        [ImportExcel(15)]
        public string addProvince { set; get; }



        /// <summary>
        /// 配送信息(收货人地址城市)
        /// </summary>
        [ImportExcel(16)]
        public string addCity { set; get; }


        /// <summary>
        /// 配送信息(收货人地址街道)
        /// </summary>
        [ImportExcel(18)]
        public string addStreet { set; get; }

        /// <summary>
        /// 配送信息(收货人地址区)
        /// </summary>
        [ImportExcel(17)]
        public string addDistrict { set; get; }


        /// <summary>
        /// 配送信息(收货人地址地址)
        /// </summary>
        [ImportExcel(19)]
        public string addAddr { set; get; }


        /// <summary>
        /// 配送信息(收货人邮编)
        /// </summary>
        [ImportExcel(20)]
        public string addZip { set; get; }


        /// <summary>
        /// 配送信息(收货人电话座机)
        /// </summary>
        [ImportExcel(21)]
        public string addTel { set; get; }


        /// <summary>
        /// 配送信息(收货人手机)
        /// </summary>
        [ImportExcel(22)]
        public string addMobile { set; get; }

        /// <summary>
        /// 物流费用
        /// </summary>
        [ImportExcel(23)]
        public string dlyFee { set; get; }

        /// <summary>
        /// 商品费用
        /// </summary>
        [ImportExcel(24)]
        public string itemsFee { set; get; }

        /// <summary>
        /// 订单优惠
        /// </summary>
        [ImportExcel(25)]
        public string pmtFee { set; get; }

        /// <summary>
        /// 优惠券优惠
        /// </summary>
        [ImportExcel(26)]
        public string couponFaceValue { set; get; }

        /// <summary>
        /// 订单最终付款金额
        /// </summary>
        [ImportExcel(27)]
        public string finalFee { get; set; }


        /// <summary>
        /// 交易状态
        /// </summary>
        [ImportExcel(28)]
        public string tradeStatus { set; get; }

        /// <summary>
        /// 付款状态
        /// </summary>
        [ImportExcel(29)]
        public string payStatus { set; get; }


        /// <summary>
        /// 买家留言
        /// </summary>
        [ImportExcel(30)]
        public string buyerMemo { set; get; }


        /// <summary>
        /// 卖家备注
        /// </summary>
        [ImportExcel(31)]
        public string sellerMemo { set; get; }

        /// <summary>
        /// 支付编号
        /// </summary>
        [ImportExcel(32)]
        public string payMent { set; get; }

        /// <summary>
        /// 支付类型
        /// </summary>
        [ImportExcel(33)]
        public string payName { set; get; }

        /// <summary>
        /// 发票抬头
        /// </summary>
        [ImportExcel(34)]
        public string taxcompany { set; get; }

        /// <summary>
        /// 付款日期
        /// </summary>
        [ImportExcel(35)]
        public string payedDateTime { set; get; }


        /// <summary>
        /// 订单派单状态(10可领单|11已领单 |20可接单|21已接单|22发货中|23已发货|24已退货|30已签收|31拒收)
        /// </summary>
        [ImportExcel(36)]
        public string logicStatus { set; get; }

        /// <summary>
        /// 物流公司编号
        /// </summary>
        [ImportExcel(37)]
        public string dlyCorpCode { set; get; }

        /// <summary>
        /// 物流公司名称
        /// </summary>
        [ImportExcel(38)]
        public string dlyCorpName { set; get; }

        /// <summary>
        /// 物流运单号
        /// </summary>
        [ImportExcel(39)]
        public string waybill { get; set; }

        /// <summary>
        /// 订单归属分支机构
        /// </summary>
        [ImportExcel(40)]
        public string salesmanID { get; set; }

        /// <summary>
        /// 订单归属分支机构电话
        /// </summary>
        [ImportExcel(41)]
        public string salesmanMobile { set; get; }


        /// <summary>
        /// 订单归属分支机构名称
        /// </summary>
        [ImportExcel(42)]
        public string salesmanName { set; get; }

        /// <summary>
        /// 订单归属仓库ID
        /// </summary>
        [ImportExcel(43)]
        public string StorageId { get; set; }


        /// <summary>
        /// 订单归属仓库名称
        /// </summary>
        [ImportExcel(44)]
        public string StorageName { set; get; }

        /// <summary>
        /// 物流团队订单编号
        /// </summary>
        [ImportExcel(45)]
        public string ParentOrderId { get; set; }


        /// <summary>
        /// 订单归属业务员ID （内部ID）
        /// </summary>
        [ImportExcel(46)]
        public string ownerID { set; get; }


        /// <summary>
        /// 创建人ID
        /// </summary>
        [ImportExcel(47)]
        public string createrId { set; get; }

        /// <summary>
        /// 创建人名称
        /// </summary>
        [ImportExcel(48)]
        public string createrName { set; get; }


        /// <summary>
        /// 客户下单时不可拆分的订单集合
        /// </summary>
        public List<ExcelForChildorderchildren> childOrderChildrens { set; get; } = new List<ExcelForChildorderchildren>();
    }
}
