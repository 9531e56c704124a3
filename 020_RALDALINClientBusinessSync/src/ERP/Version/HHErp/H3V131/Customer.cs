/*
 * Reuses the HH V131 Customer unchanged under H3V131; it adds no members.
 */
using System;
using RALDALIN.Client.Business.Sync.ERP.Version.HH.V131;

namespace RALDALIN.Client.Business.Sync.ERP.Version.HHErp.H3V131
{
    public class Customer : HH.V131.Customer
    {
        public Customer() { }
    }
}
