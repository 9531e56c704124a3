/*
 * Inherits the A8 base AType unchanged, with no overrides for this version.
 */
using System;
using RALDALIN.Client.Business.Sync.ERP.Version.A8.Base;

namespace RALDALIN.Client.Business.Sync.ERP.Version.V3.V395
{
    public class AType : ERP.Version.A8.Base.AType
    {
    }
}
