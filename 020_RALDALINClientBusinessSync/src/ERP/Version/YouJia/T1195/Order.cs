/*
 * Maps the YouJia.T1195 version onto YY.T1126 order handling unchanged; its empty constructor
 * still runs the base one.
 */
using System;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.QueryParam;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model.APIResult;

namespace RALDALIN.Client.Business.Sync.ERP.Version.YouJia.T1195
{
    public class Order : YY.T1126.Order
    {
        public Order() { 
            
        }
    }
}
