/*
 * For this version, reports that extracting orders by product brand or by product category is not
 * supported. All other behaviour is inherited from V133.ExtractOrder.
 */
using System;
using RALDALIN.Client.Business.Sync.ERP;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.QueryParam;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Business.Sync.ERP.Version.HH.V133;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Business.Sync.CustomEx;

namespace RALDALIN.Client.Business.Sync.ERP.Version.HH.V92
{
    public class ExtractOrder : V133.ExtractOrder
    {
        public override bool IsSupportByPtypeBrand()
        {
            return false;
        }

        public override bool IsSupportByPtypeCategory()
        {
            return false;
        }
    }
}
