/*
 * Plain holder of four settable strings: an ERP product ID, a shop SKU ID, skuId1 and skuId2.
 */
using System;

using RALDALIN.Client.Model;

namespace RALDALIN.Client.Business.Sync.ERP.Version.FZDRP.Model
{
    public class FZDRPPtypeInfo
    {
        public string ErpProductID { get; set; }
        public string EcShopSkuID { get; set; }

        public string skuId1 { get; set; }
        public string skuId2 { get; set; }
    }
}
