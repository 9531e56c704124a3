/*
 * Takes V984 Customer2 unchanged; this version declares nothing of its own.
 */
using System;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Log;
using RALDALIN.SDK;


namespace RALDALIN.Client.Business.Sync.ERP.Version.A8.V985
{
    public class Customer2 : V984.Customer2
    {
    }
}
