namespace RALDALIN.Client.Business.Sync.ERP.Version.CM.Base
{
    /// <summary>
    /// 库存: the stock behaviour the version classes take from the shared stock interface.
    /// </summary>
    public class Stock : global::RALDALIN.Client.Business.Sync.ERP.Interface.IStock
    {
    }
}
