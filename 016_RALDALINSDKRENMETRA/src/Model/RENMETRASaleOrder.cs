using RALDALIN.SDK.RENMETRA.ModelParam;
using System.Collections.Generic;

namespace RALDALIN.SDK.RENMETRA.Model
{
    /// <summary>
    /// 表名   p_invoice
    /// 表描述 进出库表
    /// </summary>
    public class RENMETRASaleOrder
    {
        /// <summary>
        /// 单据序号
        /// </summary>
        public int rownum { get; set; }
        /// <summary>
        /// 单号内码
        /// </summary>
        public int vchcode { get; set; }
        /// <summary>
        /// 单据类型
        /// </summary>
        public int vchtype { get; set; }
        /// <summary>
        /// 单据日期
        /// </summary>
        public string date { get; set; }
        /// <summary>
        /// 单据号码
        /// </summary>
        public string number { get; set; }
        /// <summary>
        /// 往来内码
        /// </summary>
        public string btypeid { get; set; }
        /// <summary>
        /// 往来编码
        /// </summary>
        public string busercode { get; set; }
        /// <summary>
        /// 往来名称
        /// </summary>
        public string bfullname { get; set; }
        /// <summary>
        /// 仓库内码
        /// </summary>
        public string ktypeid { get; set; }
        /// <summary>
        /// 仓库编码
        /// </summary>
        public string kusercode { get; set; }
        /// <summary>
        /// 仓库名称
        /// </summary>
        public string kfullname { get; set; }
        /// <summary>
        /// 业务员1内码
        /// </summary>
        public string etypeid { get; set; }
        /// <summary>
        /// 业务员1编码
        /// </summary>
        public string eusercode { get; set; }
        /// <summary>
        /// 业务员1名称
        /// </summary>
        public string efullname { get; set; }
        /// <summary>
        /// 部门内码
        /// </summary>
        public string dtypeid { get; set; }
        /// <summary>
        /// 部门编码
        /// </summary>
        public string dusercode { get; set; }
        /// <summary>
        /// 部门名称
        /// </summary>
        public string dfullname { get; set; }
        /// <summary>
        /// 经手人内码
        /// </summary>
        public string mtypeid { get; set; }
        /// <summary>
        /// 经手人编码
        /// </summary>
        public string musercode { get; set; }
        /// <summary>
        /// 经手人名称
        /// </summary>
        public string mfullname { get; set; }
        /// <summary>
        /// 单据金额
        /// </summary>
        public double total { get; set; }
        /// <summary>
        /// 单据摘要
        /// </summary>
        public string summary { get; set; }
        /// <summary>
        /// 自定义字段01
        /// </summary>
        public string userdefined01 { get; set; }
        /// <summary>
        /// 自定义字段02
        /// </summary>
        public string userdefined02 { get; set; }
        /// <summary>
        /// 自定义字段03
        /// </summary>
        public string userdefined03 { get; set; }
        /// <summary>
        /// 自定义字段04
        /// </summary>
        public string userdefined04 { get; set; }
        /// <summary>
        /// 自定义字段05
        /// </summary>
        public string userdefined05 { get; set; }
        /// <summary>
        /// 自定义字段06
        /// </summary>
        public string userdefined06 { get; set; }
        /// <summary>
        /// 自定义字段07
        /// </summary>
        public string userdefined07 { get; set; }
        /// <summary>
        /// 自定义字段08
        /// </summary>
        public string userdefined08 { get; set; }
        /// <summary>
        /// 自定义字段09
        /// </summary>
        public string userdefined09 { get; set; }
        /// <summary>
        /// 自定义字段10
        /// </summary>
        public string userdefined10 { get; set; }
        /// <summary>
        /// 自定义字段11
        /// </summary>
        public string userdefined11 { get; set; }
        /// <summary>
        /// 自定义字段12
        /// </summary>
        public string userdefined12 { get; set; }
        /// <summary>
        /// 自定义字段13
        /// </summary>
        public string userdefined13 { get; set; }
        /// <summary>
        /// 自定义字段14
        /// </summary>
        public int userdefined14 { get; set; }
        /// <summary>
        /// 自定义字段15
        /// </summary>
        public int userdefined15 { get; set; }
        /// <summary>
        /// 自定义字段16
        /// </summary>
        public int userdefined16 { get; set; }
        /// <summary>
        /// 输入序号
        /// </summary>
        public string inputno { get; set; }
        /// <summary>
        /// 保存时间
        /// </summary>
        public string savetime { get; set; }
        /// <summary>
        /// 来源内码
        /// </summary>
        public string source1 { get; set; }
        /// <summary>
        /// 来源行内码
        /// </summary>
        public string source2 { get; set; }
        /// <summary>
        /// 单据明细
        /// </summary>
        public List<RENMETRASaleOrderDetail> detail { get; set; }
    }

    /// <summary>
    /// 销售订单明细实体
    /// </summary>
    public class RENMETRASaleOrderDetail
    {
        /// <summary>
        /// 单号内码
        /// </summary>
        public int vchcode { get; set; }

        /// <summary>
        /// 单据类型
        /// </summary>
        public int vchtype { get; set; }

        /// <summary>
        /// 单据行序号
        /// </summary>
        public int dlyorder { get; set; }

        /// <summary>
        /// 商品Sku内码
        /// </summary>
        public string ptypeid { get; set; }

        /// <summary>
        /// 商品Sku编码
        /// </summary>
        public string pusercode { get; set; }

        /// <summary>
        /// 商品Sku名称
        /// </summary>
        public string pfullname { get; set; }

        /// <summary>
        /// 商品规格
        /// </summary>
        public string pstandard { get; set; }

        /// <summary>
        /// 商品型号
        /// </summary>
        public string ptype { get; set; }

        /// <summary>
        /// 商品单位类型 1=基本单位2=单位2,3=单位3
        /// </summary>
        public int unit { get; set; }

        /// <summary>
        /// 计量单位名称
        /// </summary>
        public string unitname { get; set; }

        /// <summary>
        /// 条码
        /// </summary>
        public string barcode { get; set; }

        /// <summary>
        /// 仓库内码
        /// </summary>
        public string ktypeid { get; set; }

        /// <summary>
        /// 仓库系统代码
        /// </summary>
        public string kusercode { get; set; }

        /// <summary>
        /// 仓库名称
        /// </summary>
        public string kfullname { get; set; }

        /// <summary>
        /// 商品自定义类目1
        /// </summary>
        public string custom1 { get; set; }

        /// <summary>
        /// 商品自定义类目1代码
        /// </summary>
        public string c1usercode { get; set; }

        /// <summary>
        /// 商品自定义类目1名称
        /// </summary>
        public string c1fullname { get; set; }

        /// <summary>
        /// 商品自定义类目2
        /// </summary>
        public string custom2 { get; set; }

        /// <summary>
        /// 商品自定义类目2代码
        /// </summary>
        public string c2usercode { get; set; }

        /// <summary>
        /// 商品自定义类目2名称
        /// </summary>
        public string c2fullname { get; set; }

        /// <summary>
        /// 商品自定义类目3
        /// </summary>
        public string custom3 { get; set; }

        /// <summary>
        /// 商品自定义类目4
        /// </summary>
        public string custom4 { get; set; }

        /// <summary>
        /// 批号（Sku的批号）如果有多个批次，以 $ 分组
        /// </summary>
        public string blockno { get; set; }

        /// <summary>
        /// 生产日期
        /// </summary>
        public string prodate { get; set; }

        /// <summary>
        /// 行备注(录入批次描述：例如 数量1.00，生产日期2016-09-10，失效日期2016-11-11，供应商批号666，存货批次按$分割。录入其他信息一律不在批次值上带描述。)
        /// </summary>
        public string comment { get; set; }

        /// <summary>
        /// 数量
        /// </summary>
        public int qty { get; set; }

        /// <summary>
        /// 含税单价
        /// </summary>
        public double price { get; set; }

        /// <summary>
        /// 含税金额
        /// </summary>
        public double total { get; set; }

        /// <summary>
        /// 折扣率
        /// </summary>
        public double discount { get; set; }

        /// <summary>
        /// 折扣单价
        /// </summary>
        public double discountprice { get; set; }

        /// <summary>
        /// 折扣金额
        /// </summary>
        public double discounttotal { get; set; }

        /// <summary>
        /// 税率
        /// </summary>
        public double tax { get; set; }

        /// <summary>
        /// 未税单价
        /// </summary>
        public double taxprice { get; set; }

        /// <summary>
        /// 税额
        /// </summary>
        public double taxtotal { get; set; }

        /// <summary>
        /// 不含税金额
        /// </summary>
        public double tax_total { get; set; }

        /// <summary>
        /// 副单位数量
        /// </summary>
        public int qtyother { get; set; }

        /// <summary>
        /// 自定义字段01
        /// </summary>
        public string freedom01 { get; set; }

        /// <summary>
        /// 自定义字段02
        /// </summary>
        public string freedom02 { get; set; }

        /// <summary>
        /// 自定义字段03
        /// </summary>
        public string freedom03 { get; set; }

        /// <summary>
        /// 自定义字段04
        /// </summary>
        public string freedom04 { get; set; }

        /// <summary>
        /// 自定义字段05
        /// </summary>
        public string freedom05 { get; set; }

        /// <summary>
        /// 自定义字段06
        /// </summary>
        public string freedom06 { get; set; }

        /// <summary>
        /// 自定义字段07
        /// </summary>
        public string freedom07 { get; set; }

        /// <summary>
        /// 自定义字段08
        /// </summary>
        public string freedom08 { get; set; }

        /// <summary>
        /// 自定义字段09
        /// </summary>
        public string freedom09 { get; set; }

        /// <summary>
        /// 自定义字段10
        /// </summary>
        public string freedom10 { get; set; }

        /// <summary>
        /// 自定义字段11
        /// </summary>
        public string freedom11 { get; set; }

        /// <summary>
        /// 自定义字段12
        /// </summary>
        public string freedom12 { get; set; }

        /// <summary>
        /// 自定义字段13
        /// </summary>
        public string freedom13 { get; set; }

        /// <summary>
        /// 自定义字段14
        /// </summary>
        public int freedom14 { get; set; }

        /// <summary>
        /// 自定义字段15
        /// </summary>
        public int freedom15 { get; set; }

        /// <summary>
        /// 自定义字段16
        /// </summary>
        public int freedom16 { get; set; }

        /// <summary>
        /// 自定义日期差
        /// </summary>
        public int freedomdatedif { get; set; }

        /// <summary>
        /// 关联明细方式 例：不勾选保存为0，勾选银企联保存为1001，MES保存为1002
        /// </summary>
        public int detailsign { get; set; }

        /// <summary>
        /// 来源单据内码
        /// </summary>
        public string source1 { get; set; }

        /// <summary>
        /// 来源单据行
        /// </summary>
        public string source2 { get; set; }

        /// <summary>
        /// 序列号
        /// </summary>
        public List<string> serialno { get; set; }
    }
}
