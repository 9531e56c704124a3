/*
 * Reuses the QFIII92 WLZ class unchanged, adding no members for QFIII95.
 */
namespace RALDALIN.Client.Business.Sync.ERP.Version.QF.QFIII95
{
    using global::RALDALIN.Client.Business.Sync.ERP.Version.QF.QFIII92;
    using System;

    public class WLZ : global::RALDALIN.Client.Business.Sync.ERP.Version.QF.QFIII92.WLZ
    {
    }
}
