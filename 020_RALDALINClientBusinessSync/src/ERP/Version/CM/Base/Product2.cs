namespace RALDALIN.Client.Business.Sync.ERP.Version.CM.Base
{
    /// <summary>
    /// Base product business: CM has GM's database tables, so it is GM's.
    /// </summary>
    public class Product2 : GM.Base.Product2
    {
    }
}
