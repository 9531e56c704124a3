namespace RALDALIN.Client.Model
{
    /// <summary>
    /// Shared id, name and code shape for simple lookup lists.
    /// </summary>
    public class BaseModel
    {
        /// <summary>
        /// 数据ID
        /// </summary>
        public int Id { get; set; }

        /// <summary>
        /// 数据名称
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// 数据编号
        /// </summary>
        public string Code { get; set; }
    }
}
