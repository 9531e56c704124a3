namespace RALDALIN.Client.Model
{
    /// <summary>
    /// 客户关系变更原因（Reason）：1新增，2修改，3删除
    /// </summary>
    public enum EnumCustomerType
    {
        /// <summary>
        /// Values start at 1, so default(EnumCustomerType) matches no reason.
        /// </summary>
        Add = 1,
        Update = 2,
        Del = 3,
    }
}
