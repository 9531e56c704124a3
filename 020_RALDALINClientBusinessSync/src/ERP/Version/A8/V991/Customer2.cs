/*
 * Exposes the V99.Customer2 behaviour under the V991 namespace through an empty subclass.
 */
using System;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Infrastructure.Log;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.APIResult;

namespace RALDALIN.Client.Business.Sync.ERP.Version.A8.V991
{
    public class Customer2 : V99.Customer2
    {
    }
}
