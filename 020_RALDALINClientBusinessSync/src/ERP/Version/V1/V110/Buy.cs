/*
 * Buy adds nothing here; it inherits A8.V98.Buy unchanged for this version.
 */
using System;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.APIResult;

namespace RALDALIN.Client.Business.Sync.ERP.Version.V1.V110
{
    public class Buy : A8.V98.Buy
    {
    }
}
