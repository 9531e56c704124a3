namespace RALDALIN.Client.Model.LANMENEX
{
    /// <summary>
    /// Carries only the solledor erp shop id for requests that need nothing else.
    /// </summary>
    public class EcIdParam
    {
        /// <summary>
        /// 弘象erpShopId
        /// </summary>
        public string ecId { get; set; }

    }
}
