namespace RALDALIN.Client.Business.Sync.ERP.Version.CM.C3205
{
    /// <summary>
    /// 3205版本(返回mall)
    /// 客户信息
    /// </summary>
    public class Customer : C9205.Customer
    {
    }
}
