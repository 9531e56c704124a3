/*
 * Inherits T9V190.Customer, so its price-mapping query and AddBtype partner creation apply here
 * unchanged.
 */
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.APIResult;
using System;
using RALDALIN.Client.Infrastructure.Extension;
using System.Data.OleDb;
using RALDALIN.Client.Business.Sync.Utils;

namespace RALDALIN.Client.Business.Sync.ERP.Version.GM.T9V200
{
    public class Customer : T9V190.Customer
    {
    }
}
