/*
 * Makes the QP3SV41 configuration available, unchanged, under the QP2S.QP1SV41 namespace, so a
 * reflection lookup for a Config class there succeeds.
 */
using System;
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.QueryParam;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model.APIResult;

namespace RALDALIN.Client.Business.Sync.ERP.Version.QP2S.QP1SV41
{
    public class Config : QP.QP3SV41.Config
    {
        public Config() : base() { 
            
        }
    }
}
