namespace RALDALIN.Client.Business.Sync.ERP.Version.QF.QFIII95
{
    using RALDALIN.Client.Business.Sync.ERP.Version.QF.QFIII92;
    using System;

    /// <summary>
    /// Reuses the QFIII92 WLZ behaviour unchanged for this version.
    /// </summary>
    public class WLZ : RALDALIN.Client.Business.Sync.ERP.Version.QF.QFIII92.WLZ
    {
    }
}
