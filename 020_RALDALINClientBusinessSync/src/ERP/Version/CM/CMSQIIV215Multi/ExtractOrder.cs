/*
 * Reuses the CMSQIIV215 order extraction unchanged under this variant's own type.
 */
using System;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.Enum;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Business.Sync.CustomEx;

namespace RALDALIN.Client.Business.Sync.ERP.Version.CM.CMSQIIV215Multi
{
    public class ExtractOrder : CMSQIIV215.ExtractOrder
    {

    }
}
