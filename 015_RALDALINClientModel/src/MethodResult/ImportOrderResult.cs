namespace RALDALIN.Client.Model.MethodResult
{
    /// <summary>
    /// Counts from one order import run; success, fail and exist are kept as separate counts here.
    /// </summary>
    public class ImportOrderResult
    {
        /// <summary>
        /// 导入成功数
        /// </summary>
        public int successCount { get; set; }

        /// <summary>
        /// 导入失败记录数
        /// </summary>
        public int failCount { get; set; }

        /// <summary>
        /// 存在记录数
        /// </summary>
        public int existCount { get; set; }

        /// <summary>
        /// 反馈内容
        /// </summary>
        public string message { get; set; }


    }
}
