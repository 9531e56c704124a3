/*
 * Gives the YouJia.T1195 version the YY.T1126 customer behavior as is. Only the namespace and
 * class name differ, and the reflection lookup relies on them.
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
    public class Customer : YY.T1126.Customer
    {
        public Customer() : base() {
            
        }
    }
}
