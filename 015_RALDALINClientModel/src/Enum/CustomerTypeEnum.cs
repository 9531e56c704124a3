namespace RALDALIN.Client.Model.Enum
{
    /// <summary>
    /// 客户同步方式（isSyncCustomer）：0为不同步
    /// </summary>
    public enum CustomerTypeEnum
    {
        /// <summary>
        /// ToString returns the Chinese member name, so renaming it changes that text.
        /// </summary>
        不同步 = 0,
    }
}
