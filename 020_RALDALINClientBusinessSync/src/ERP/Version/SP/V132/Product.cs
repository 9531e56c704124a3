namespace RALDALIN.Client.Business.Sync.ERP.Version.SP.V132
{
    /// <summary>
    /// 商品操作：SP 的 V132 与 HH 的 V132 同一套库（xw_ 表、价格类型配置），商品逻辑沿用 HH.V132
    /// </summary>
    public class Product : HH.V132.Product
    {
    }
}
