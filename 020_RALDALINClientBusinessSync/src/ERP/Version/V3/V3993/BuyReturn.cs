/*
 * Reuses the A8 V993 BuyReturn implementation exactly, since the class body declares no members of
 * its own.
 */
using RALDALIN.Client.Model;
using System;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model.LANMENEX;
using RALDALIN.Client.Model.QueryParam;
using RALDALIN.Client.Business.Sync.ERP.Version.A8.V993;

namespace RALDALIN.Client.Business.Sync.ERP.Version.V3.V3993
{
    public class BuyReturn : ERP.Version.A8.V993.BuyReturn
    {
       
    }
}
