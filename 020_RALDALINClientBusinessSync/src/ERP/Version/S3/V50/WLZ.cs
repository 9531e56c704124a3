/*
 * WLZ for V50 adds nothing and inherits everything from V20.WLZ.
 */
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using System;
using RALDALIN.Client.Model;

namespace RALDALIN.Client.Business.Sync.ERP.Version.S3.V50
{
    public class WLZ : V20.WLZ
    {
    }
}
