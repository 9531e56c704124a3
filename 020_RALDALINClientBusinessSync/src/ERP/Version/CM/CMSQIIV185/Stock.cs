/*
 * Stock inherits everything from the CMSQIIV180 Stock and declares no members of its own.
 */
using RALDALIN.Client.Business.Sync.MyDBHelper;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using System;

namespace RALDALIN.Client.Business.Sync.ERP.Version.CM.CMSQIIV185
{
    public class Stock : CMSQIIV180.Stock
    {

    }
}
