namespace RALDALIN.Client.Model.Enum
{
    /// <summary>
    /// 商品自定义字段的设置方式 (RaldalinProductCustomFieldLog.SyncState): not set yet, set from the ERP's
    /// data, or set from the shop's own data.
    /// </summary>
    public enum EnumProductCustomFiledAction
    {
        None = 0,
        SetByErpData = 1,
        SetByEcShopData = 2,
    }
}
