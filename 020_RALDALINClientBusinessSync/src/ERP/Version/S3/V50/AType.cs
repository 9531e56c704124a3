/*
 * Declares V50 AType with no members of its own, so it inherits all behaviour from V20.AType
 * unchanged.
 */
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Log;
using RALDALIN.Client.Model;
using RALDALIN.Msg.Push;
using RALDALIN.SDK;
using System;

namespace RALDALIN.Client.Business.Sync.ERP.Version.S3.V50
{
    public class AType : V20.AType
    {
    }
}
