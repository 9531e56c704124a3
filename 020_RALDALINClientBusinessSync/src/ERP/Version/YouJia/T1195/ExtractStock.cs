/*
 * Carries YY.T1126 stock extraction over to YouJia.T1195 without changes. Its public parameterless
 * constructor is what Activator.CreateInstance needs to build it.
 */
using System;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Model;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model.QueryParam;
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Model.APIResult;

namespace RALDALIN.Client.Business.Sync.ERP.Version.YouJia.T1195
{
    public class ExtractStock : YY.T1126.ExtractStock
    {
        public ExtractStock() : base() { 
            
        }
    }
}
