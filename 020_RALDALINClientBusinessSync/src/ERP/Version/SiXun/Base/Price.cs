/*
 * Declares the SiXun Price type with no members, so it relies entirely on what pri.IPrice
 * provides.
 */
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model.QueryParam;
using System;
using pri = RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Model;
using RALDALIN.Client.Infrastructure.Extension;

namespace RALDALIN.Client.Business.Sync.ERP.Version.SiXun.Base
{
    public class Price : pri.IPrice
    {
    }
}
