namespace RALDALIN.Client.Model.APIResult
{
    /// <summary>
    /// 直连指令表
    /// </summary>
    public class RaldalinInstructionList
    {
        /// <summary>
        /// 主键
        /// </summary>
        public long Id { get; set; }

        /// <summary>
        /// 指令名称
        /// </summary>
        public string ILName { get; set; }

        /// <summary>
        /// 指令字符编码
        /// </summary>
        public string ILCode { get; set; }

        /// <summary>
        /// 1 新建指令，2 发送指令成功,-1 发送指令失败,3 执行成功，-2执行失败
        /// </summary>
        public int ILState { get; set; }

        /// <summary>
        /// 统计哪个子系统发的指令
        /// </summary>
        public string Source { get; set; }

        /// <summary>
        /// 目标服务器ip
        /// </summary>
        public string TargetIP { get; set; }

        /// <summary>
        /// 目标服务器主机名
        /// </summary>
        public string TargetHost { get; set; }

        /// <summary>
        /// 目标服务器
        /// </summary>
        public string Target { get; set; }

        /// <summary>
        /// 操作人
        /// </summary>
        public string Operator { get; set; }

        /// <summary>
        /// 创建时间
        /// </summary>
        public string CreateTime { get; set; }

        /// <summary>
        /// 修改时间
        /// </summary>
        public string UpdateTime { get; set; }

        /// <summary>
        /// 错误信息
        /// </summary>
        public string ErrorMsg { get; set; }
    }
}
