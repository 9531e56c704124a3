/*
 * Reuses YY.T1126.Customer2 unchanged under YouJia.T1195, so the factory's lookup for a Customer2
 * class in this version namespace succeeds.
 */
using System;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Model;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Model.QueryParam;

namespace RALDALIN.Client.Business.Sync.ERP.Version.YouJia.T1195
{
    public class Customer2 : YY.T1126.Customer2 {
        public Customer2() : base()
        {
            
        }

    }
}
