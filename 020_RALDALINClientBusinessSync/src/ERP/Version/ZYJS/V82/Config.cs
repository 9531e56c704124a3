/*
 * Uses the shared base configuration unchanged for V82, adding no members.
 */
using RALDALIN.Client.Business.Sync.ERP.Version.ZYJS.Base;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using System;

namespace RALDALIN.Client.Business.Sync.ERP.Version.ZYJS.V82
{
    public class Config:Base.Config
    {
    }
}
