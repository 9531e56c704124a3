/*
 * Uses the base A8 configuration unchanged; the empty constructor adds no setup.
 */
using System;
using RALDALIN.Client.Business.Sync.ERP.Version.A8.Base;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model;
using RALDALIN.Client.Infrastructure.Extension;

namespace RALDALIN.Client.Business.Sync.ERP.Version.A8.V36
{
    public class Config:Base.Config
    {
        public Config()
        {
        }
    }
}
