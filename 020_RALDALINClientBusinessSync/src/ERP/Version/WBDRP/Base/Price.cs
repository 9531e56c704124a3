/*
 * Declares Price for this ERP version; it adds no members to IPrice.
 */
using System;
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.QueryParam;

namespace RALDALIN.Client.Business.Sync.ERP.Version.WBDRP.Base
{
    public class Price : IPrice
    {
    }
}
