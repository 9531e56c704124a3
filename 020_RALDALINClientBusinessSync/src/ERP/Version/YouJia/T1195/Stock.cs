/*
 * Reuses YY.T1126 stock handling unchanged for YouJia.T1195; its empty constructor implicitly
 * calls the base one.
 */
using System;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.QueryParam;
using RALDALIN.Client.Infrastructure.DataBase;

namespace RALDALIN.Client.Business.Sync.ERP.Version.YouJia.T1195
{
    public class Stock : YY.T1126.Stock
    {
        public Stock() {
            
        }
    }
}
