/*
 * Reuses YY.T1126 price handling unchanged for the YouJia.T1195 version, found by class name.
 */
using System;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Model;
using RALDALIN.Client.Infrastructure.DataBase;

namespace RALDALIN.Client.Business.Sync.ERP.Version.YouJia.T1195
{
    public class Price : YY.T1126.Price
    {
        public Price() : base() { 
            
        }
    }
}
