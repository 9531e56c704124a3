/*
 * Subclass of CMSQIIV208.Price for C9208, adding no members.
 */
using System;
using RALDALIN.Client.Model;


namespace RALDALIN.Client.Business.Sync.ERP.Version.CM.C9208
{
    public class Price : CMSQIIV208.Price
    {
       

    }
}
