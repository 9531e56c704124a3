/*
 * V127 purchase sync adds nothing to the HH Base Buy, and Online128 Buy inherits it in turn.
 */
using System;
using RALDALIN.Client.Model;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model.QueryParam;
using RALDALIN.Client.Business.Sync.ERP.Version.HH.Base;

namespace RALDALIN.Client.Business.Sync.ERP.Version.HH.V127
{
    public class Buy : ERP.Version.HH.Base.Buy
    {
    }
}
