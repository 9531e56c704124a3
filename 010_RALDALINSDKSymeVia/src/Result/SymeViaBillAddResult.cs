namespace RALDALIN.SDK.SymeVia.Result
{
    /// <summary>
    /// 单据保存结果
    /// </summary>
    public class SymeViaBillAddResult
    {
        /// <summary>
        /// Outcome of one bill in a batch. A batch whose request succeeded can still contain
        /// individual failures.
        /// </summary>
        public int Vchcode { get; set; }

        public string Number { get; set; }

        /// <summary>
        /// 错误代码
        /// </summary>
        public int Code { get; set; }

        /// <summary>
        /// 是否成功（布尔）
        /// </summary>
        public bool Success { get; set; }

        /// <summary>
        /// 错误说明(可以为空)
        /// </summary>
        public string Message { get; set; }
    }
}
