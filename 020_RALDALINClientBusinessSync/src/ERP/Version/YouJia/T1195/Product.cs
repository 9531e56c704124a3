/*
 * Reuses YY.T1126 product handling unchanged for YouJia.T1195. When it is created through
 * GetProduct, the factory sets its CurrentShopId afterwards.
 */
using System;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.QueryParam;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Model.APIResult;

namespace RALDALIN.Client.Business.Sync.ERP.Version.YouJia.T1195
{
    public class Product : YY.T1126.Product
    {
        public Product() : base() { 
            
        }
    }
}
