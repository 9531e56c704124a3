/*
 * Online128 stock sync reuses the V127 Stock class without changes.
 */
using System;
using RALDALIN.Client.Model;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Business.Sync.ERP.Version.HH.V127;

namespace RALDALIN.Client.Business.Sync.ERP.Version.HH.Online128
{
    public class Stock : V127.Stock
    {
    }

}
