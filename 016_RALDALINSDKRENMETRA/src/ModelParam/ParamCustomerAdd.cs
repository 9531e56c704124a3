namespace RALDALIN.SDK.RENMETRA.ModelParam
{
    /// <summary>
    /// 客户信息添加或更新
    /// </summary>
    public class ParamCustomerAdd
    {
        /// <summary>
        /// 上级客户代码
        /// </summary>
        public string parusercode { get; set; }
        /// <summary>
        /// 上级客户名称
        /// </summary>
        public string parfullname { get; set; }
        /// <summary>
        /// 客户代码
        /// </summary>
        public string usercode { get; set; }
        /// <summary>
        /// 客户名称
        /// </summary>
        public string fullname { get; set; }
        /// <summary>
        /// 简称
        /// </summary>
        public string name { get; set; }
        /// <summary>
        /// 拼音缩写
        /// </summary>
        public string namepy { get; set; }
        /// <summary>
        /// 地址
        /// </summary>
        public string address { get; set; }
        /// <summary>
        /// 联系人
        /// </summary>
        public string person { get; set; }
        /// <summary>
        /// 称谓
        /// </summary>
        public string attnid { get; set; }
        /// <summary>
        /// 手机
        /// </summary>
        public string mobile { get; set; }
        /// <summary>
        /// 电话
        /// </summary>
        public string tel { get; set; }
        /// <summary>
        /// 传真
        /// </summary>
        public string fax { get; set; }
        /// <summary>
        /// 分管部门编码
        /// </summary>
        public string arusercode { get; set; }
        /// <summary>
        /// 分管部门名称
        /// </summary>
        public string arfullname { get; set; }
        /// <summary>
        /// 分管业务员_编码
        /// </summary>
        public string eusercode { get; set; }
        /// <summary>
        /// 分管业务员_名称
        /// </summary>
        public string efullname { get; set; }
        /// <summary>
        /// 分管库管员_编码
        /// </summary>
        public string busercode { get; set; }
        /// <summary>
        /// 分管库管员_名称
        /// </summary>
        public string bfullname { get; set; }
       
        /// <summary>
        /// 欠款额度
        /// </summary>
        public decimal arlimit { get; set; }
        /// <summary>
        /// 预收款
        /// </summary>
        public int preprice { get; set; }
       /// <summary>
       /// 结算方式
       /// </summary>
        public string settlemode { get; set; }
        /// <summary>
        /// 账期
        /// </summary>
        public int rdate { get; set; }
        /// <summary>
        /// 税号
        /// </summary>
        public string taxnumber { get; set; }
        /// <summary>
        /// 电子邮件
        /// </summary>
        public string email { get; set; }
        /// <summary>
        /// 开户银行
        /// </summary>
        public string bank { get; set; }
       /// <summary>
       /// 邮政编码
       /// </summary>
        public string postcode { get; set; }
        /// <summary>
        /// 银行账号
        /// </summary>
        public string bankaccount { get; set; }
        /// <summary>
        /// 营业执照号
        /// </summary>
        public string taxregnumber { get; set; }
        /// <summary>
        /// 备注
        /// </summary>
        public string comment { get; set; }
        /// <summary>
        /// 备用1
        /// </summary>
        public string comment1 { get; set; }
        /// <summary>
        /// 备用2
        /// </summary>
        public string comment2 { get; set; }
        /// <summary>
        /// 备用3
        /// </summary>
        public string comment3 { get; set; }
        /// <summary>
        /// 备用4
        /// </summary>
        public string comment4 { get; set; }
        /// <summary>
        /// 备用5
        /// </summary>
        public string comment5 { get; set; }
        /// <summary>
        /// 备用6
        /// </summary>
        public string comment6 { get; set; }
        /// <summary>
        /// 备用7
        /// </summary>
        public string comment7 { get; set; }
        /// <summary>
        /// 备用8
        /// </summary>
        public string comment8 { get; set; }
        /// <summary>
        /// 本地编号
        /// </summary>
        public string inputno { get; set; }
        /// <summary>
        /// 启用禁用
        /// 0启用 1禁用注:如果有负库存商品的情况下,下一次同步过来1禁用时会自动变为启用。
        /// </summary>
        public int deleted { get; set; }
        /// <summary>
        /// 类型
        /// 1客户 2供应商
        /// </summary>
        public string etypeid { get; set; }
    }
}
