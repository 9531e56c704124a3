/*
 * Inherits every price behavior from the CMSQIIV205 Price class unchanged.
 */
using System;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model.LANMENEX;

namespace RALDALIN.Client.Business.Sync.ERP.Version.CM.CMSQIIV208
{
    public class Price : CMSQIIV205.Price
    {
    }
}
