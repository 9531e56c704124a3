/*
 * Reuses YY.T1126.Product2 unchanged under the YouJia.T1195 namespace.
 */
using System;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Model;
using RALDALIN.Client.Infrastructure.DataBase;

namespace RALDALIN.Client.Business.Sync.ERP.Version.YouJia.T1195
{
    public class Product2 : YY.T1126.Product2
    {
        public Product2() : base() { 
            
        }
    }
}
