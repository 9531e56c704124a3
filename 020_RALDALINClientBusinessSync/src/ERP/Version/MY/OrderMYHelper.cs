/*
 * Exposes one lazily created OrderMYHelper through Instance. The class adds nothing to
 * OrderFZHelper, so every call through it runs the inherited behavior. The instance is built on
 * the first read of Instance and reused afterwards.
 */
using System;
using RALDALIN.Client.Business.Sync.ERP.Version.FZ;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;

using RALDALIN.Client.Business.Sync.ERP.Interface;

namespace RALDALIN.Client.Business.Sync.ERP.Version.MY
{
    public class OrderMYHelper : OrderFZHelper
    {
        private static OrderMYHelper _instance;
        public static OrderMYHelper Instance {
            get {
                if (_instance == null)
                {
                    _instance = new OrderMYHelper();
                }
                return OrderMYHelper._instance;
            }
        }
    }
}
