using System;

namespace RALDALIN.Client.Business.Sync.ERP.Version.GM.T9V185
{
    /// <summary>
    /// Inherits T9V180's OrderM2 rather than the base class.
    /// </summary>
    public partial class OrderM2 : T9V180.OrderM2
    {
    }
}
