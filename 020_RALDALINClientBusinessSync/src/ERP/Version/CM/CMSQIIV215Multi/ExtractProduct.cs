/*
 * Inherits straight from the shared CM Base ExtractProduct rather than a CMSQIIV215 class and adds
 * nothing of its own.
 */
using System;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.Enum;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Business.Sync.CustomEx;
using RALDALIN.Client.Business.Sync.ERP.Version.CM.Base;

namespace RALDALIN.Client.Business.Sync.ERP.Version.CM.CMSQIIV215Multi
{
    public class ExtractProduct : global::RALDALIN.Client.Business.Sync.ERP.Version.CM.Base.ExtractProduct
    {
       
    }
}
