namespace RALDALIN.Client.Model
{
    /// <summary>
    /// Price list type entry with the same id, name and code shape as BaseModel.
    /// </summary>
    public class PtypePriceTestModel
    {
        /// <summary>
        /// 类型Id
        /// </summary>
        public int Id { get; set; }
        /// <summary>
        /// 价格表类型名称
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// 价格表类型编号
        /// </summary>
        public string Code { get; set; }
    }
}
