namespace RALDALIN.Client.Model.LANMENEX
{
    /// <summary>
    /// 全量重提状态
    /// </summary>
    public class FullRedoStatus
    {
        /// <summary>
        /// 是否全部完成 true完成 false未完成
        /// </summary>
        public bool isFinished { get; set; }

        /// <summary>
        /// 重新提取数据开始日期
        /// </summary>
        public string startDate { get; set; }

        /// <summary>
        /// 正在处理数据的开始日期
        /// </summary>
        public string curDate { get; set; }

        /// <summary>
        /// 重新提取数据结束日期
        /// </summary>
        public string endDate { get; set; }

        /// <summary>
        /// 本次任务开始执行时间
        /// </summary>
        public string exStartTime { get; set; }

        /// <summary>
        /// 本次任务执行完成时间
        /// </summary>
        public string exTime { get; set; }

        /// <summary>
        /// 本次任务执行完成花费的时间
        /// </summary>
        public string costTime { get; set; }

        /// <summary>
        /// 错误异常信息
        /// </summary>
        public string errorMsg { get; set; }

        /// <summary>
        /// 任务是否执行完[true:否 false:完成]
        /// </summary>
        public bool isExecEnd { get; set; } = true;

    }
}
