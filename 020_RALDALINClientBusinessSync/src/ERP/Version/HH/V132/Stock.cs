/*
 * Reuses V131.Stock unchanged as the V132 Stock class, declaring no members of its own.
 */
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Model.QueryParam;
using System;

namespace RALDALIN.Client.Business.Sync.ERP.Version.HH.V132
{
    public class Stock : V131.Stock
    {
    }
}
