/*
 * Uses the V992 account-type behaviour unchanged under the V993 namespace.
 */
using System;

using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.APIResult;

using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Business.Sync.ERP.Version.A8.V992;

namespace RALDALIN.Client.Business.Sync.ERP.Version.A8.V993
{
    public class AType : V992.AType
   {
   }
}
