using RALDALIN.Client.Business.Sync.ERP.Version.QF.QFIII92;

namespace RALDALIN.Client.Business.Sync.ERP.Version.QF.QFIII95
{
    /// <summary>
    /// This inherits all behaviour from the QFIII92 version unchanged.
    /// </summary>
    public class WMS : QFIII92.WMS
    {
    }
}
