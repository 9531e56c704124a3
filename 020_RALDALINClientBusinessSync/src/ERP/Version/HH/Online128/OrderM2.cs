/*
 * Online128 OrderM2 sync adds nothing of its own. Every member comes from V127 OrderM2, so changes
 * there reach this edition too.
 */
using System;
using RALDALIN.Client.Model;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model.QueryParam;
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Model.Common;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Model.LANMENEX;
using RALDALIN.Client.Infrastructure.Log;
using RALDALIN.Client.Business.Sync.ERP.Version.HH.V127;

namespace RALDALIN.Client.Business.Sync.ERP.Version.HH.Online128
{
    public class OrderM2 : V127.OrderM2
    {
    }
}
