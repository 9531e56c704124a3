/*
 * Declares the KmJxc price class with an empty body, adding no members to ERP.Interface.IPrice.
 */
using RALDALIN.Client.Business.Sync.ERP.Version.D9;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.QueryParam;
using System;

namespace RALDALIN.Client.Business.Sync.ERP.Version.KmJxc.Base
{
    public class Price : ERP.Interface.IPrice
    {
    }
}
