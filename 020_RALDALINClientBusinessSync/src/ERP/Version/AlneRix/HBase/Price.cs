/*
 * Declares Price under IPrice with no members of its own, so all its behaviour comes from IPrice.
 */
using System;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Model.QueryParam;

namespace RALDALIN.Client.Business.Sync.ERP.Version.AlneRix.HBase
{
    public class Price : global::RALDALIN.Client.Business.Sync.ERP.Interface.IPrice
    {
    }
}
