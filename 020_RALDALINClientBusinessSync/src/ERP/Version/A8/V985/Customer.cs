/*
 * Derives straight from the A8 Base Customer rather than V984, adding nothing.
 */
using RALDALIN.Client.Business.Sync.ERP.Version.A8.Base;
using System;


namespace RALDALIN.Client.Business.Sync.ERP.Version.A8.V985
{
    public class Customer : ERP.Version.A8.Base.Customer
    {
    }
}
