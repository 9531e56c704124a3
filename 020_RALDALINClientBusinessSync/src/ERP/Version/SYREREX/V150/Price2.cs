/*
 * Declares Price2 for this version. It inherits everything from HH.V133.Price2 and adds no members
 * of its own.
 */
using RALDALIN.Client.Infrastructure.Extension;
using HHPrice2 = RALDALIN.Client.Business.Sync.ERP.Version.HH.V133.Price2;
using RALDALIN.Client.Business.Sync.ERP.Version.HH;
using System;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model;

namespace RALDALIN.Client.Business.Sync.ERP.Version.SYREREX.V150
{
    public class Price2 : HHPrice2
    {

    }
}
