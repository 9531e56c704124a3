namespace RALDALIN.Client.Business.Sync.ERP.Version.RALDALINWindows.PELLATRO
{
    /// <summary>
    /// 抽取单据明细的红字标记（RedWord）：蓝字销售/收货为0，红字为1
    /// </summary>
    public enum RecordType
    {
        SaleOrRece = 0,
        SaleOrReceRed = 1,
    }
}
