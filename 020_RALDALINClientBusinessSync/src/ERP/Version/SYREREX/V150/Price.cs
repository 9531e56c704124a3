/*
 * Declares Price for this version. It inherits everything from HH.V133.Price and adds no members
 * of its own.
 */
using RALDALIN.Client.Infrastructure.Extension;
using HHPrice = RALDALIN.Client.Business.Sync.ERP.Version.HH.V133.Price;
using RALDALIN.Client.Business.Sync.ERP.Version.HH;
using System;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model;

namespace RALDALIN.Client.Business.Sync.ERP.Version.SYREREX.V150
{
    public class Price : HHPrice
    {

    }
}
