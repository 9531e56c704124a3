/*
 * Empty subclass of CMSQIIV200.Order; all order behaviour is inherited, so edits to it belong in
 * that base.
 */
using RALDALIN.Client.Business.Sync.ERP.Version.CM.CMSQIIV170;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model.APIParam;
using RALDALIN.Client.Model.APIResult;
using System;
using RALDALIN.Client.Model;
using RALDALIN.Client.Infrastructure.Extension;

namespace RALDALIN.Client.Business.Sync.ERP.Version.CM.C9200
{
    public class Order : CMSQIIV200.Order
    {

    }
}
