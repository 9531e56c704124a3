namespace RALDALIN.Client.Model.RALDALINClientResult
{
    /// <summary>
    /// 添加qct单据返回结果集
    /// </summary>
    public abstract class AddErpBillResultBase
    {
        /// <summary>
        /// 添加是否成功
        /// </summary>
        public bool success { get { return this.code == 1; } }

        /// <summary>
        /// success is read from this field, so only code 1 counts as success; any other value,
        /// including the default 0, counts as failure.
        /// </summary>
        private int _code = 0;
        /// <summary>
        /// 错误代码：1成功,0失败
        /// </summary>
        public int code
        {
            get { return this._code; }
            set { this._code = value; }
        }

        /// <summary>
        /// 新增的付款单单据Id
        /// </summary>
        public string erpBillId { set; get; }

        /// <summary>
        /// 反馈消息
        /// </summary>
        public string message { set; get; }

        /// <summary>
        /// 新增付款单单据编号
        /// </summary>
        public string erpBillNo { set; get; }
    }
}
