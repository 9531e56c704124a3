/*
 * Declares Price3 for this version. It inherits everything from HH.V133.Price3 and adds no members
 * of its own.
 */
using RALDALIN.Client.Infrastructure.Extension;
using HHPrice3 = RALDALIN.Client.Business.Sync.ERP.Version.HH.V133.Price3;
using RALDALIN.Client.Business.Sync.ERP.Version.HH;
using System;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model;

namespace RALDALIN.Client.Business.Sync.ERP.Version.SYREREX.V150
{
    public class Price3 : HHPrice3
    {

    }
}
