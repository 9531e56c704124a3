/*
 * Reuses the QFIII92 Price3 class unchanged, adding no members for QFIII95.
 */
namespace RALDALIN.Client.Business.Sync.ERP.Version.QF.QFIII95
{
    using global::RALDALIN.Client.Business.Sync.ERP.Version.QF.QFIII92;
    using System;

    public class Price3 : global::RALDALIN.Client.Business.Sync.ERP.Version.QF.QFIII92.Price3
    {
    }
}
