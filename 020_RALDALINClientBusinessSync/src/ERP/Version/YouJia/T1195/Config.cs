/*
 * Serves the YouJia.T1195 version with the YY.T1126 configuration unchanged, so a reflection
 * lookup by this namespace and the class name Config finds it.
 */
using System;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.QueryParam;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model.APIResult;
using RALDALIN.Client.Business.Sync.ERP.Interface;

namespace RALDALIN.Client.Business.Sync.ERP.Version.YouJia.T1195
{
    public class Config : YY.T1126.Config
    {
        public Config() : base() {
           
        }
    }
}
