/*
 * Delegates for order sync events: one passes a single order with an id, the other a list of
 * orders plus a database.
 */
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.APIResult;
using System.Collections.Generic;

namespace RALDALIN.Client.Business.Sync.WinServiceWork.SyncHelper
{
    public delegate void SyncOrderEventHandler(RaldalinConfig cfg, OrderIndexResult order, string orderid);
    public delegate void MultiSyncOrderEventHandler(IDataBase db, RaldalinConfig cfg, List<RaldalinNewOrder> order);
}
