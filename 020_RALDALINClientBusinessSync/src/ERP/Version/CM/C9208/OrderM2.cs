/*
 * Subclass of CMSQIIV208.OrderM2 for C9208, adding no members.
 */
using System;
using RALDALIN.Client.Model;


namespace RALDALIN.Client.Business.Sync.ERP.Version.CM.C9208
{
    public class OrderM2 : CMSQIIV208.OrderM2
    {
    }
}
