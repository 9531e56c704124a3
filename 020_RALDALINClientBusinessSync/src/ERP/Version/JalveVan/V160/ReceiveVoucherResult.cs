/*
 * Holds one element of the voucher-creation response; addErpPayment reads only its Code.
 */
using System;

namespace RALDALIN.Client.Business.Sync.ERP.Version.JalveVan.V160
{
    public class ReceiveVoucherResult
    {
        public string ID { get; set; }
        public string Code { get; set; }

        public string Ts { get; set; }
    }
}
