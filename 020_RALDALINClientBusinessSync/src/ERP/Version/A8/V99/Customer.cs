/*
 * Customer sync for this version adds nothing and takes all its behavior from V988.Customer.
 */
using System;
using RALDALIN.Client.Business.Sync.ERP.Version.A8.V989;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.APIResult;

namespace RALDALIN.Client.Business.Sync.ERP.Version.A8.V99
{
    public class Customer : V988.Customer
    {
    }
}
