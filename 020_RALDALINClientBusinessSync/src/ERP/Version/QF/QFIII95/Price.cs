/*
 * Reuses the QFIII92 Price class unchanged, adding no members for QFIII95.
 */
namespace RALDALIN.Client.Business.Sync.ERP.Version.QF.QFIII95
{
    using global::RALDALIN.Client.Business.Sync.ERP.Version.QF.QFIII92;
    using System;

    public class Price : global::RALDALIN.Client.Business.Sync.ERP.Version.QF.QFIII92.Price
    {
    }
}
