/*
 * Declares Price3 for this namespace with no members of its own, so all behavior comes from the
 * V133 Price3 base.
 */
using System;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model.QueryParam;
using RALDALIN.Client.Business.Sync.RALDALIN;
using RALDALIN.Client.Model.Price;

namespace RALDALIN.Client.Business.Sync.ERP.Version.HHPG.V150
{
    public class Price3 :Version.HH.V133.Price3
    {
    }
}
