namespace RALDALIN.Client.Business.Sync.ERP.Version.RALDALINWindows.HPHNS3
{
    /// <summary>
    /// 抽取单据明细的使用类型（UsedType）：可使用为1（入库），使用中为2（消耗）
    /// </summary>
    public enum EnumSphBillUserType
    {
        /// <summary>
        /// Values are stored in UsedType, so their numbers must not change.
        /// </summary>
        可使用 = 1,
        使用中 = 2,
    }
}
