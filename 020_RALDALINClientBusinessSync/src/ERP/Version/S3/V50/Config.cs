/*
 * Declares V50 Config with no members of its own, so it inherits all behaviour from V20.Config
 * unchanged.
 */
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.Log;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model;
using RALDALIN.Msg.Push;
using RALDALIN.SDK;
using System;
using RALDALIN.Client.Model.QueryResult;

namespace RALDALIN.Client.Business.Sync.ERP.Version.S3.V50
{
    public class Config : V20.Config
    {
    }
}
