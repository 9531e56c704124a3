/*
 * Inherits the A8 base order extraction unchanged, adding no members for this version.
 */
using System;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.LANMENEX;
using RALDALIN.Client.Model.QueryParam;
using RALDALIN.Client.Business.Sync.ERP.Version.A8.Base;

namespace RALDALIN.Client.Business.Sync.ERP.Version.V3.V395
{
    public class ExtractOrder : ERP.Version.A8.Base.ExtractOrder
    {
    }
}
