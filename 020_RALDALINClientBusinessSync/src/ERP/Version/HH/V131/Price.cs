/*
 * Keeps the V130 Price behaviour unchanged for V131, adding no members.
 */
using System;
using RALDALIN.Client.Infrastructure.DataBase;

namespace RALDALIN.Client.Business.Sync.ERP.Version.HH.V131
{
    public class Price : global::RALDALIN.Client.Business.Sync.ERP.Version.HH.V130.Price
    {
    }
}
