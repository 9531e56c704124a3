/*
 * Declares no members, so every Product operation in this namespace runs the inherited CMSQIIV185
 * Product code unchanged.
 */
using RALDALIN.Client.Business.Sync.ERP.Version.CM.Base;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.RALDALINClientResult;
using RALDALIN.Client.Business.Sync.Utils;
using System;
using RALDALIN.Client.Infrastructure.Extension;
using Newtonsoft.Json;
using RALDALIN.Client.Model.APIResult;

namespace RALDALIN.Client.Business.Sync.ERP.Version.CM.CMSQIIV190
{
    public class Product : CMSQIIV185.Product
    {
    }
}
