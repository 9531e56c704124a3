/*
 * Reuses the HH V133 Customer unchanged for H7V150. The only member it declares is an empty
 * parameterless constructor, so all behaviour is inherited.
 */
using System;
using RALDALIN.Client.Business.Sync.ERP.Version.HH.V133;
using RALDALIN.Client.Model;
using RALDALIN.Client.Business.Sync.CustomEx;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model.MethodResult;

namespace RALDALIN.Client.Business.Sync.ERP.Version.HHErp.H7V150
{
    public class Customer : HH.V133.Customer
    {
        public Customer() { }
    }
}
