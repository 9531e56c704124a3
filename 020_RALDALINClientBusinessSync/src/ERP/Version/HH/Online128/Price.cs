/*
 * Online128 price sync reuses the V127 Price class without changes.
 */
using System;
using RALDALIN.Client.Model;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Business.Sync.ERP.Version.HH.V127;

namespace RALDALIN.Client.Business.Sync.ERP.Version.HH.Online128
{
    public class Price : V127.Price
    {
    }

}
