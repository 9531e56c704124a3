namespace RALDALIN.Client.Business.Sync.ERP.Version.CM.C3200
{
    /// <summary>
    /// 3200版本(直运账套)
    /// 客户信息
    /// </summary>
    public class Customer : C9200.Customer
    {
    }
}
