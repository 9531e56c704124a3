namespace RALDALIN.Client.Business.Sync.ERP.Version.CM.C3196
{
    /// <summary>
    /// 3196版本(直运账套)
    /// 客户信息
    /// </summary>
    public class Customer : C9196.Customer
    {
    }
}
