/*
 * SSTD3000 customer access, inheriting everything from the SUDA base Customer.
 */
using System;

namespace RALDALIN.Client.Business.Sync.ERP.Version.SUDA.SSTD3000
{
    public class Customer :Version.SUDA.Base.Customer
    {
    }
}
