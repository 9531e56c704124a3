/*
 * Exposes UpInOrder in the V133 namespace as a subclass of the V132 UpInOrder, with no members of
 * its own.
 */
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.APIResult;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model.QueryParam;
using System;
using RALDALIN.Client.Business.Sync.ERP.Version.HH.V132;

namespace RALDALIN.Client.Business.Sync.ERP.Version.HH.V133
{
    public class UpInOrder : global::RALDALIN.Client.Business.Sync.ERP.Version.HH.V132.UpInOrder
    {
    }
}
