namespace RALDALIN.Client.Model.APIParam
{
    /// <summary>
    /// Defines one business scope entry. Type is a string code from 0 to 2, as listed.
    /// </summary>
    public class ParamStoreAddScope
    {
        /// <summary>
        /// 名称
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// 描述
        /// </summary>
        public string Remark { get; set; }

        /// <summary>
        /// 类型
        /// 0.允许销售
        /// 1.不允许销售
        /// 2.病种负面清单
        /// </summary>
        public string Type { get; set; }

    }
}
