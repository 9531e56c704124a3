/*
 * Reuses V98's Buy unchanged for V984; the class adds nothing.
 */
using System;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model;

namespace RALDALIN.Client.Business.Sync.ERP.Version.A8.V984
{
    public class Buy : V98.Buy
    {
    }
}
