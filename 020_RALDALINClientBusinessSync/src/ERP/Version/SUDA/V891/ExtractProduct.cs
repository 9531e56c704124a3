/*
 * Uses the SUDA base product extraction unchanged for version V891.
 */
using RALDALIN.Client.Business.Sync.ERP.Version.SUDA.Base;
using RALDALIN.Client.Infrastructure.DataBase;
using System;

namespace RALDALIN.Client.Business.Sync.ERP.Version.SUDA.V891
{
    public class ExtractProduct : Base.ExtractProduct
    {
    }

}
