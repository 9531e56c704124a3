namespace RALDALIN.Client.Business.Sync.ERP.Version.RALDALINWindows.PELLATRO
{
    /// <summary>
    /// 抽取单据明细的蓝红字（写入 UsedType）：蓝字销售/收货为1，红字为2
    /// </summary>
    public enum RecordType
    {
        /// <summary>
        /// Values are written to UsedType, so their numbers must not change.
        /// </summary>
        SaleOrRece = 1,
        SaleOrReceRed = 2,
    }
}
