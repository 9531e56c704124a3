using RALDALIN.Client.Business.Sync.ERP.Version.QF.QFIII92;
using System;

namespace RALDALIN.Client.Business.Sync.ERP.Version.QF.QFIII95
{
    /// <summary>
    /// This inherits all behaviour from the QFIII92 version unchanged.
    /// </summary>
    public class UpInOrder : QFIII92.UpInOrder
    {
    }
}
