/*
 * Detail result for a combo line, carrying the parent index id and the parent line's tax figures.
 */
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.APIResult;
using System;

namespace RALDALIN.Client.Business.Sync.ERP.Version
{
    public class ComboOrderDetailResult: OrderDetailResult
    {
        public string erpPIndexId { get; set; }
        public IxsaVanOrderTaxHelper erpTaxInfo { get; set; }
    }
}
