/*
 * Uses the base A8 order extraction unchanged, including its detail matching and warehouse
 * fallback; the constructor adds no setup.
 */
using RALDALIN.Client.Business.Sync.ERP.Version.A8.Base;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.QueryParam;
using System;

namespace RALDALIN.Client.Business.Sync.ERP.Version.A8.V36
{
    public class ExtractOrder : Base.ExtractOrder
    {
    
        public ExtractOrder()
        {

        }
    }
}
